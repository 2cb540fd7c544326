using Avalonia.Controls;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Sync;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>
/// Die vom Kern geforderten Aktionen unter Linux und macOS: Benachrichtigungen, Anmeldung und die Befehle
/// aus Regeln.
/// </summary>
public sealed class LinuxHost : ISyncHost
{
    /// <summary>
    /// Shared by every LinuxHost; OpenAsync sets it and CloseAsync clears it, and the callbacks
    /// read it again each time they run.
    /// </summary>
    private static ProfileSession? _session;
    private readonly Window? _owner;
    private readonly ConcurrentDictionary<string, byte> _prompts = new();

    private LinuxHost(Window? owner) => _owner = owner;

    /// <summary>Die Sitzung des aktuellen Profils.</summary>
    public static ProfileSession Session => _session ?? throw new InvalidOperationException("Kein Profil geöffnet.");

    /// <summary>
    /// Öffnet ein Profil außerhalb des Anzeigethreads, bindet die Änderungsmeldungen an den Anzeigethread und
    /// startet den Abruf.
    /// </summary>
    public static async Task<ProfileSession> OpenAsync(Window? owner, MailProfile profile)
    {
        // Preparing secrets and opening the profile run on a pool thread. Task.Run unwraps the
        // returned task, so this awaits the opened session.
        ProfileSession session = await Task.Run(() =>
        {
            SecretProtector.Prepare();
            return ProfileSession.OpenAsync(profile, Program.Settings);
        });
        // Change notifications go to the caller's context. If there is none, a new Avalonia
        // context is used so handlers still run on the UI thread.
        session.Changes.Rebind(SynchronizationContext.Current ?? new AvaloniaSynchronizationContext());
        session.Coordinator.Start(new LinuxHost(owner));
        // Set only after the coordinator has started; until then Session throws.
        _session = session;
        Log.Info($"Profil {profile.Name} geöffnet ({session.Store.Description}), Instanz {session.InstanceId}");
        return session;
    }

    /// <summary>Schließt das aktuelle Profil ab; auf Wunsch (Optionen) werden vorher die gelöschten Elemente geleert.</summary>
    public static async Task CloseAsync()
    {
        ProfileSession? session = _session;
        if (session == null) return;
        // Cleared before disposing, so callbacks that arrive during disposal see no session and
        // return.
        _session = null;
        try
        {
            if ((await AppOptions.LoadAsync(session.Store)).EmptyTrashOnExit)
                await session.Mail.EmptyTrashAsync();
        }
        catch (Exception exception)
        {
            Log.Error("Gelöschte Elemente leeren", exception);
        }
        await session.DisposeAsync();
    }
    /// <summary>Unter Linux und macOS gibt es kein natives Fensterhandle.</summary>
    public nint OwnerWindowHandle => IntPtr.Zero;

    /// <summary>
    /// Spielt den Ton einer Regel, sonst nach den Optionen den Standardton, und zeigt nach den Optionen eine
    /// Desktop-Benachrichtigung: bei einer Nachricht Absender und Betreff, sonst die Anzahl und die ersten drei
    /// Nachrichten.
    /// </summary>
    public void OnNewMail(MailAccount account, IReadOnlyList<MailItem> messages, IReadOnlyList<string> sounds) =>
        Dispatcher.UIThread.Post(async () =>
        {
            ProfileSession? session = _session;
            if (session == null) return;
            AppOptions options;
            try { options = await AppOptions.LoadAsync(session.Store); }
            catch (Exception exception) { Log.Error("Optionen laden", exception); options = new AppOptions(); }
            // A rule's sound plays on its own, whatever the option says; the first file that plays wins, and
            // if none does, the standard sound plays instead.
            if (sounds.Count > 0)
            {
                if (!sounds.Select(Environment.ExpandEnvironmentVariables).Any(f => File.Exists(f) && RuleEditWindow.TryPlay(f)))
                    ReminderService.PlaySound();
            }
            else if (options.PlaySound && messages.Count > 0) ReminderService.PlaySound();
            // An empty batch (only rule sounds) shows no alert.
            if (messages.Count == 0 || !options.DesktopNotification) return;
            // For example, five messages give the title "5 neue Nachrichten" and lines for the first
            // three only.
            string title = messages.Count == 1 ? messages[0].FromDisplay : L.T("{0} neue Nachrichten", messages.Count);
            string text = messages.Count == 1
                ? (string.IsNullOrWhiteSpace(messages[0].Subject) ? L.T("(kein Betreff)") : messages[0].Subject)
                : string.Join("\n", messages.Take(3).Select(m => m.FromDisplay + ": " + m.Subject));
            Notify(title, HtmlUtil.Truncate(text, 250));
        });

    /// <summary>
    /// Führt die externen Befehle aus Regeln im Anzeigethread aus - nur in der Instanz, die den Abruf besitzt.
    /// </summary>
    public void OnRuleCommands(MailAccount account, IReadOnlyList<PreparedCommand> commands) =>
        Dispatcher.UIThread.Post(async () =>
        {
            ProfileSession? session = _session;
            // Checked when the posted work runs, not when it is queued: the profile may have been
            // closed or replaced in between, or this instance may not own the sync.
            if (session == null || !session.Coordinator.IsSyncOwner) return;
            try
            {
                // The first visible window is preferred; the window passed at open is the fallback
                // and may be null.
                Window? owner = App.Windows.FirstOrDefault(w => w.IsVisible) ?? _owner;
                await ExternalCommandUi.RunPreparedAsync(owner, session, commands);
            }
            catch (Exception exception)
            {
                Log.Error("Externe Befehle aus Regeln", exception);
            }
        });

    /// <summary>Eine Desktop-Benachrichtigung; gelingt sie nicht, nur ein Protokolleintrag.</summary>
    private static void Notify(string title, string text)
    {
        if (!DesktopNotifier.Show(title, text, "mail-unread"))
            Log.Info("Keine Desktop-Benachrichtigung (notify-send bzw. osascript fehlt?)");
    }

    /// <summary>
    /// Ein zweiter Aufruf für dasselbe Konto öffnet keinen zweiten Anmeldedialog, sondern meldet "nicht angemeldet".
    /// </summary>
    public Task<bool> RequestLoginAsync(MailAccount account, string reason) =>
        _prompts.TryAdd(account.Id, 0) is false ? Task.FromResult(false)
        : Dispatcher.UIThread.InvokeAsync<bool>(async () =>
        {
            // The key added by TryAdd is removed in finally, so later requests for the account can
            // prompt again. A concurrent request gets false at once and does not wait for this
            // one.
            try
            {
                Window? owner = App.Windows.FirstOrDefault(w => w.IsVisible) ?? _owner;
                // Session throws when no profile is open; the catch below turns that into false.
                return await new LoginFlow(Session, Program.Settings, new LoginPrompts(owner)).PromptAsync(account, reason);
            }
            catch (Exception exception)
            {
                Log.Error("Anmeldung", exception);
                return false;
            }
            finally { _prompts.TryRemove(account.Id, out _); }
        });
}

/// <summary>Die Nachfragen der Anmeldung mit den Linux-Dialogen.</summary>
public sealed class LoginPrompts(Window? owner) : ILoginPrompts
{
    /// <summary>Ja/Nein.</summary>
    public Task<bool> ConfirmAsync(string title, string message) => Dialogs.ConfirmAsync(owner, title, message, null, null);

    /// <summary>Eine Warnung ohne Auswahl.</summary>
    public Task WarnAsync(string title, string message) => Dialogs.InfoAsync(owner, title, message);

    /// <summary>Fragt nach dem Passwort. <c>null</c>, wenn die Nachfrage abgebrochen wird.</summary>
    public Task<string?> AskPasswordAsync(MailAccount account, string reason) =>
        PasswordWindow.AskAsync(owner, account, reason);

    /// <summary>Zeigt die Administratorzustimmung.</summary>
    public Task ShowAdminConsentAsync(MailAccount account) =>
        AdminConsentWindow.ShowForAsync(owner, account, Program.Settings, true);

    /// <summary>Unter Linux und macOS gibt es kein übergeordnetes Fenster für die Anmeldung.</summary>
    public object? LoginParent => null;

    /// <summary>Öffnet eine Internetadresse im Standardbrowser.</summary>
    public void OpenBrowser(string url) => Shell.Open(url);
}
