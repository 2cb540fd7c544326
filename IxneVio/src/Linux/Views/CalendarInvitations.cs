/*
 * Takes the text of an ICS invitation, analyzes it against the profile's calendars and acts on it.
 * A caller-chosen response is sent at once. Otherwise a reply is applied, a cancellation is
 * offered for removal, or a new or changed event is offered for import after confirmation. Each
 * path ends with a dialog, and an exception from any step, including the dialogs themselves, is
 * shown as an error dialog instead of propagating.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Einsortieren einer Einladung, Absage oder Antwort in den Kalender</summary>
public static class CalendarInvitations
{
    /// <summary>
    /// A non-null response takes precedence over the invitation's kind, and accountId is only used
    /// for sending that response or choosing a target calendar.
    /// </summary>
    public static async Task HandleAsync(Window owner, ProfileSession session, string ics, string? accountId = null, AttendeeResponse? response = null)
    {
        try
        {
            var info = await InvitationMessages.AnalyzeAsync(session, ics);
            if (info is null)
            {
                await Dialogs.InfoAsync(owner, L.T("Einladung"), L.T("Die Einladung enthält keinen lesbaren Termin."));
                return;
            }
            // Because this check comes before the switch, a Reply or Cancel document with a
            // response given is still answered rather than applied or removed.
            if (response is { } answer)
            {
                await Dialogs.InfoAsync(owner, L.T("Einladung"), await InvitationMessages.RespondAsync(session, info, answer, accountId));
                return;
            }
            switch (info.Kind)
            {
                case InvitationKind.Reply:
                    await Dialogs.InfoAsync(owner, L.T("Einladung"), await InvitationMessages.ApplyReplyAsync(session, info));
                    return;
                case InvitationKind.Cancel:
                    await CancelAsync(owner, session, info);
                    return;
                default:
                    // An existing event that is unchanged or that was declined is not imported
                    // again. The existing item is opened in the owner if it is a MainWindow, else
                    // in the active window, else in the first window, and only when none exists is
                    // a text message shown.
                    if (info.Existing is not null && (info.Unchanged || info.Existing.MyResponse == AttendeeResponse.Declined))
                    {
                        if ((owner as MainWindow ?? App.Windows.FirstOrDefault(w => w.IsActive) ?? App.Windows.FirstOrDefault()) is { } main)
                        {
                            await main.ShowCalendarItemAsync(info.Existing.Id);
                        }
                        else await Dialogs.InfoAsync(owner, L.T("Einladung"), L.T("Der Termin „{0}“ steht bereits in Ihrem Kalender „{1}“.", info.Existing.Subject, info.ExistingFolder?.Name ?? L.T("Kalender")));
                        return;
                    }
                    string prompt = info.Existing is not null
                        ? L.T("„{0}“ wurde geändert:{1}{2}{3}{4}Die Änderung in den Kalender übernehmen?", info.Event.Subject, Environment.NewLine, StartText(info.Event), Environment.NewLine, Environment.NewLine)
                        : L.T("„{0}“{1}{2}{3}{4}In den Kalender übernehmen?", info.Event.Subject, Environment.NewLine, StartText(info.Event), Environment.NewLine, Environment.NewLine);
                    if (!await Dialogs.ConfirmAsync(owner, L.T("Einladung"), prompt)) return;
                    // A changed event is written back into the folder that already holds it.
                    // Otherwise a target calendar is chosen, and a null folder ends the handling
                    // without any message.
                    var folder = info.ExistingFolder ?? await InvitationMessages.TargetCalendarAsync(session, accountId);
                    if (folder is null) return;
                    var result = await IcsConverter.ImportTextAsync(session, folder, ics);
                    // A result with 0 created and 0 updated means the import changed nothing. Any
                    // warnings are appended after a blank line in both cases.
                    string done = result.Created + result.Updated > 0 ? L.T("Der Termin wurde in „{0}“ übernommen. Antworten (Annehmen/Ablehnen) können Sie im Termin selbst senden.", folder.Name) : L.T("Der Termin ist bereits im Kalender.");
                    if (result.Warnings.Count > 0) done += Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, result.Warnings);
                    await Dialogs.InfoAsync(owner, L.T("Einladung"), done);
                    return;
            }
        }
        catch (Exception error)
        {
            await Dialogs.ErrorAsync(owner, L.T("Einladung übernehmen"), error);
        }
    }

    /// <summary>
    /// Without an existing event this only informs the user. With one, it is deleted only after
    /// confirmation, and declining leaves it untouched.
    /// </summary>
    private static async Task CancelAsync(Window owner, ProfileSession session, InvitationInfo info)
    {
        if (info.Existing is null)
        {
            await Dialogs.InfoAsync(owner, L.T("Absage"), L.T("„{0}“ wurde abgesagt. Der Termin ist nicht (mehr) in Ihrem Kalender.", info.Event.Subject));
            return;
        }
        string prompt = L.T("„{0}“ wurde abgesagt.{1}{2}Den Termin aus dem Kalender „{3}“ entfernen?", info.Event.Subject, Environment.NewLine, Environment.NewLine, info.ExistingFolder?.Name ?? L.T("Kalender"));
        if (await Dialogs.ConfirmAsync(owner, L.T("Absage"), prompt)) await session.Items.DeleteEventAsync(info.Existing);
    }

    /// <summary>
    /// All-day starts are formatted from StartUtc as is, while timed starts are converted to local
    /// time first. The location is appended after a comma only when it is not empty.
    /// </summary>
    private static string StartText(CalendarEvent ev) => (ev.AllDay ? ev.StartUtc.ToString("dddd, dd.MM.yyyy") + L.T(" (ganztägig)") : ev.StartUtc.ToLocalTime().ToString("dddd, dd.MM.yyyy HH:mm")) + (ev.Location.Length > 0 ? ", " + ev.Location : "");
}
