/*
 * Shows a system tray icon for one profile session, but only while that session's coordinator
 * reports it is the sync owner. Start binds a session and subscribes to its role changes. Each
 * change posts Apply to the UI thread, which creates the icon on first need and then only toggles
 * its visibility. Stop detaches the session and disposes the icon, and can be called from any
 * thread. The two static fields are shared state, changed only on the UI thread.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>
/// Tray-Icon. Nur der Sync-Owner zeigt eines.
/// </summary>
public static class TrayService
{
    /// <summary>
    /// The session whose RoleChanged handler is attached. It is null after Stop, so an Apply still
    /// queued at that point returns without doing anything.
    /// </summary>
    private static ProfileSession? _session;
    /// <summary>
    /// Built at most once per started session and kept while hidden, so losing and regaining the
    /// sync role reuses the same icon.
    /// </summary>
    private static TrayIcon? _icon;

    public static void Start(ProfileSession session)
    {
        Dispatcher.UIThread.VerifyAccess();
        // Starting the same session again returns early, which keeps the handler from being
        // attached twice.
        if (ReferenceEquals(_session, session))
            return;

        // The previous session is detached and its icon disposed first, so the new icon gets this
        // session's menu actions and profile name in its tooltip.
        Stop();
        _session = session;
        session.Coordinator.RoleChanged += OnRoleChanged;
        Apply();
    }

    public static void Stop()
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            // The call is re-queued on the UI thread, so a caller on another thread returns before
            // the cleanup has run.
            Dispatcher.UIThread.Post(Stop);
            return;
        }

        if (_session is { } s)
            s.Coordinator.RoleChanged -= OnRoleChanged;
        _session = null;
        if (_icon is not null)
        {
            _icon.IsVisible = false;
            _icon.Dispose();
            _icon = null;
        }
    }

    private static void OnRoleChanged(object? sender, EventArgs e)
        => Dispatcher.UIThread.Post(Apply);

    private static void Apply()
    {
        var session = _session;
        if (session is null)
            return;

        if (!session.Coordinator.IsSyncOwner)
        {
            if (_icon is not null)
                _icon.IsVisible = false;
            return;
        }

        _icon ??= Create(session);
        _icon.IsVisible = true;
    }

    private static TrayIcon Create(ProfileSession session)
    {
        var open = new NativeMenuItem(L.T("Öffnen"));
        open.Click += (_, _) => ActivateWindow();

        var compose = new NativeMenuItem(L.T("Neue E-Mail"));
        compose.Click += (_, _) =>
        {
            var main = App.Windows.FirstOrDefault();
            if (main is not null)
                _ = ComposeWindow.NewAsync(main, session);
        };

        var syncItem = new NativeMenuItem(L.T("Senden/Empfangen"));
        syncItem.Click += (_, _) => _ = session.RequestSyncAsync();

        var quit = new NativeMenuItem(L.T("Beenden"));
        quit.Click += (_, _) => App.CloseAll();

        var menu = new NativeMenu();
        menu.Items.Add(open);
        menu.Items.Add(compose);
        menu.Items.Add(syncItem);
        menu.Items.Add(new NativeMenuItemSeparator());
        menu.Items.Add(quit);

        var icon = new TrayIcon
        {
            Icon = AppIcon.Window,
            ToolTipText = L.T("IxneVio – ") + session.Profile.Name,
            Menu = menu,
        };
        icon.Clicked += (_, _) => ActivateWindow();

        // The icon is added to the application's existing TrayIcons collection, or to a new one if
        // none is set, and the collection is then stored back on the application.
        var icons = TrayIcon.GetIcons(Application.Current!) ?? new TrayIcons();
        icons.Add(icon);
        TrayIcon.SetIcons(Application.Current!, icons);
        return icon;
    }

    private static void ActivateWindow()
    {
        // Ohne Fenster (Headless-Instanz) gibt es nichts zu aktivieren.
        var window = App.Windows.FirstOrDefault();
        if (window is null)
            return;
        if (!window.IsVisible)
            window.Show();
        if (window.WindowState == WindowState.Minimized)
            window.WindowState = WindowState.Normal;
        window.Activate();
    }
}
