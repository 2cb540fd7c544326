/*
 * Connects the main window's update menu item and update notice to UpdateCoordinator. A manual
 * check asks the configured server for a release, through UpdateInstaller when the coordinator
 * reports Supported and through UpdateService otherwise. Failures, an up-to-date install or an
 * install that cannot update itself each end in an info dialog. A newer release on a supported
 * install is stored in the coordinator and opened in UpdateWindow, whose outcome restarts, quits
 * or, when skipped, clears the stored release.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class MainWindow : Window
{
    private void SetUpUpdates()
    {
        // Only the menu item's visibility depends on the policy; its click handler is attached
        // either way.
        MenuCheckUpdates.IsVisible = UpdateCoordinator.Policy != UpdatePolicy.Off;

        MenuCheckUpdates.Click += async (_, _) => await CheckUpdatesAsync();

        UpdateNotice.Click += async (_, _) =>
        {
            ReleaseInfo? release = UpdateCoordinator.Available;
            if (release != null) await ShowUpdateWindowAsync(release);
        };

        UpdateCoordinator.Changed += RefreshUpdateNotice;
        // Unsubscribing on Closed stops the coordinator from calling RefreshUpdateNotice on a
        // closed window.
        Closed += (_, _) => UpdateCoordinator.Changed -= RefreshUpdateNotice;
        // Sets the notice from the current coordinator state without waiting for a Changed event.
        RefreshUpdateNotice();
    }

    private async Task CheckUpdatesAsync()
    {
        string title = L.T("Nach Updates suchen");
        string server = UpdateCoordinator.ServerUrl;

        if (string.IsNullOrWhiteSpace(server))
        {
            await Dialogs.InfoAsync(this, title, L.T("Es ist kein Lizenzserver eingestellt (Datei → Optionen → Server)."));
            return;
        }

        // Disabled during the request so a second check cannot start; the finally block restores
        // it on every exit path.
        MenuCheckUpdates.IsEnabled = false;
        Cursor = new Cursor(StandardCursorType.Wait);

        ReleaseInfo? release;
        try
        {
            release = UpdateCoordinator.Supported
                ? await UpdateInstaller.GetReleaseAsync(server)
                : await UpdateService.GetReleaseAsync(server);
        }
        catch (Exception ex)
        {
            Log.Error("Nach Updates suchen", ex);
            string reason = ex is OperationCanceledException
                ? L.T("Der Lizenzserver antwortet nicht.")
                : ex.Message;
            await Dialogs.InfoAsync(this, title, L.T("Die Suche nach Updates ist fehlgeschlagen:{0}{1}", "\n", reason));
            return;
        }
        finally
        {
            Cursor = Cursor.Default;
            MenuCheckUpdates.IsEnabled = true;
        }

        // A null release is handled the same as one that is not newer.
        if (release == null || !UpdateService.IsNewer(release))
        {
            await Dialogs.InfoAsync(this, title, L.T(
                "Sie verwenden die neueste Version ({0}).",
                UpdateService.AppVersion));
            return;
        }

        //Bare-bones: nobody replaces the install. The user reads where to get the new version and goes and gets it.
        if (!UpdateCoordinator.Supported)
        {
            await Dialogs.InfoAsync(this, title, L.T(
                "Version {0} ist verfügbar. Diese Installation aktualisiert sich nicht selbst – bitte installieren Sie die neue Version von Hand.",
                release.Version));
            return;
        }

        // Stored before the dialog opens, so the notice can reopen it if the window closes without
        // a decision.
        UpdateCoordinator.Set(release);
        await ShowUpdateWindowAsync(release);
    }

    private async Task ShowUpdateWindowAsync(ReleaseInfo release)
    {
        UpdateWindow window = new UpdateWindow(release, UpdateCoordinator.ServerUrl);
        await window.ShowDialog(this);

        if (window.Outcome == InstallOutcome.Restart)
        {
            await Program.RestartAsync();
        }
        else if (window.Outcome == InstallOutcome.Quit)
        {
            App.CloseAll();
        }
        else if (window.Skipped)
        {
            UpdateCoordinator.Set(null);
        }
    }
}
