/*
 * Handles a text/calendar payload. It is analyzed first, and then one of several things happens: a
 * given attendee response is sent, an incoming reply is applied, a cancelled event can be deleted,
 * or the event is shown or imported. Each step that asks the user or reports a result uses a
 * message box owned by the caller's window. Handle is async void, so every exception is caught
 * inside it and shown through Program.ShowError.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using L = WelnoTix.Localization.L;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Carries one invitation to Handle. A non-null Response means the user has already chosen an
/// answer, so the event is not imported.
/// </summary>
public sealed class CalendarInvitationEventArgs : EventArgs
{
    public CalendarInvitationEventArgs(string ics, string? accountId, AttendeeResponse? response)
    {
        Ics        = ics;
        AccountId  = accountId;
        Response   = response;
    }

    public string Ics { get; }

    public string? AccountId { get; }

    public AttendeeResponse? Response { get; }
}

/// <summary>Einladungen (text/calendar) aufnehmen: in den Kalender eintragen, Absagen entfernen und Antworten senden.</summary>
public static class CalendarInvitations
{
    public static void Handle(IWin32Window owner, ProfileSession session, CalendarInvitationEventArgs e) =>
        Handle(owner, session, e.Ics, e.AccountId, e.Response);

    /// <summary>
    /// As async void, this returns to the caller at the first await, and the caller cannot observe
    /// failures. That is why the whole body sits in one try.
    /// </summary>
    public static async void Handle(IWin32Window owner, ProfileSession session, string ics,
                                    string? accountId = null, AttendeeResponse? response = null)
    {
        try
        {
            var info = await InvitationMessages.AnalyzeAsync(session, ics);
            if (info is null) { Info(owner, L.T("Die Einladung enthält keinen lesbaren Termin.")); return; }

            // With a response given, only the answer is sent and its result reported. Reply,
            // cancel and import handling are skipped entirely.
            if (response is { } r)
            {
                Info(owner, await InvitationMessages.RespondAsync(session, info, r, accountId));
                return;
            }

            switch (info.Kind)
            {
                case InvitationKind.Reply:
                    Info(owner, await InvitationMessages.ApplyReplyAsync(session, info));
                    break;

                case InvitationKind.Cancel:
                    await CancelAsync(owner, session, info);
                    break;

                default:
                    // Ein unveränderter oder bereits angenommener Termin wird nur im Kalender angezeigt.
                    if (info.Existing is not null && (info.Unchanged || info.Existing.MyResponse == AttendeeResponse.Accepted))
                    {
                        // If the owner is a control on a MainForm, that window is restored from
                        // minimized, brought to the front and opened on the event. Otherwise the
                        // application context shows the event.
                        if (owner is Control c && c.FindForm() is MainForm mainForm)
                        {
                            if (mainForm.WindowState == FormWindowState.Minimized)
                                mainForm.WindowState = FormWindowState.Normal;
                            mainForm.Activate();
                            mainForm.ShowItem(AppModule.Calendar, info.Existing.Id);
                        }
                        else IxneVioAppContext.Current.ShowItem(AppModule.Calendar, info.Existing.Id);
                        break;
                    }
                    // The wording depends on whether a matching event already exists, which makes
                    // this a change, or the event is new.
                    var question = info.Existing is null
                        ? L.T("„{0}“{1}{2}{3}{4}In den Kalender übernehmen?", info.Event.Subject, Environment.NewLine, StartText(info.Event), Environment.NewLine, Environment.NewLine)
                        : L.T("„{0}“ wurde geändert:{1}{2}{3}{4}Die Änderung in den Kalender übernehmen?", info.Event.Subject, Environment.NewLine, StartText(info.Event), Environment.NewLine, Environment.NewLine);
                    if (MessageBox.Show(owner, question, L.T("Einladung"), MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question) != DialogResult.Yes) break;
                    // An existing event's folder is reused, so the update lands in the calendar
                    // that already holds it. Otherwise a target calendar is picked for the
                    // account. If there is none, the step ends without a message.
                    var folder = info.ExistingFolder ?? await InvitationMessages.TargetCalendarAsync(session, accountId);
                    if (folder is null) break;
                    var import = await IcsConverter.ImportTextAsync(session, folder, ics);
                    // Zero created and zero updated means the import found the event already
                    // present. Any warnings are appended below the result.
                    var text = import.Created + import.Updated > 0
                        ? L.T("Der Termin wurde in „{0}“ übernommen. Antworten (Annehmen/Ablehnen) können Sie im Termin selbst senden.", folder.Name)
                        : L.T("Der Termin ist bereits im Kalender.");
                    if (import.Warnings.Count > 0) text += Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, import.Warnings);
                    Info(owner, text);
                    break;
            }
        }
        catch (Exception ex) { Program.ShowError(L.T("Einladung übernehmen"), ex); }
    }

    /// <summary>
    /// If the cancelled event isn't stored locally, this only informs the user. Otherwise it asks
    /// before deleting the event from its calendar.
    /// </summary>
    private static async Task CancelAsync(IWin32Window owner, ProfileSession session, InvitationInfo info)
    {
        if (info.Existing is null)
        {
            Info(owner, L.T("„{0}“ wurde abgesagt. Der Termin ist nicht (mehr) in Ihrem Kalender.", info.Event.Subject));
            return;
        }
        var question = L.T("„{0}“ wurde abgesagt.{1}{2}Den Termin aus dem Kalender „{3}“ entfernen?", info.Event.Subject, Environment.NewLine, Environment.NewLine, info.ExistingFolder?.Name ?? L.T("Kalender"));
        if (MessageBox.Show(owner, question, L.T("Absage"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        await session.Items.DeleteEventAsync(info.Existing);
    }

    private static void Info(IWin32Window owner, string text) =>
        MessageBox.Show(owner, text, L.T("Einladung"), MessageBoxButtons.OK, MessageBoxIcon.Information);

    /// <summary>
    /// An all-day start is formatted from its UTC value without local conversion and is marked as
    /// all-day. A timed start is converted to local time first. The location follows after a comma
    /// only when it isn't empty.
    /// </summary>
    private static string StartText(CalendarEvent ev) =>
        (ev.AllDay ? ev.StartUtc.ToString("dddd, dd.MM.yyyy") + L.T(" (ganztägig)") : ev.StartUtc.ToLocalTime().ToString("dddd, dd.MM.yyyy HH:mm"))
        + (ev.Location.Length > 0 ? ", " + ev.Location : "");
}
