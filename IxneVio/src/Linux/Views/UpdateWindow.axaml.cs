/*
 * Offers an available release to the user and lets them install it, skip that version or postpone
 * it. The second constructor stores the release and wires the buttons; UpdateAsync then downloads
 * the release, reports progress through ShowProgress, runs the installer and records the result in
 * Outcome for the caller. A CancellationTokenSource that exists only during a download is shared
 * with the Later button and the Closing handler, so both can stop it.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views
{
    public partial class UpdateWindow : Window
    {
        private readonly ReleaseInfo? _release;
        private readonly string _changelogUrl = string.Empty;
        private CancellationTokenSource? _download;

        public UpdateWindow() { InitializeComponent(); }

        public UpdateWindow(ReleaseInfo release, string serverUrl) : this()
        {
            _release = release;
            _changelogUrl = UpdateService.ChangelogUrl(serverUrl);
            UiText.Apply(this);

            InstalledText.Text = UpdateService.AppVersion;
            // Size is in bytes and shown in MB, e.g. 15728640 / 1024 / 1024 = 15.0 MB; with no
            // known size only the version is shown.
            NewText.Text = release.Size > 0
                ? Localization.L.T("{0} vom {1:d} ({2:0.0} MB)", release.Version, release.PublishedUtc.ToLocalTime(), release.Size / 1024d / 1024d)
                : release.Version;
            // The link is shown only when the changelog URL starts with "http", ignoring case.
            ChangesLink.IsVisible = _changelogUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase);
            ChangesLink.PointerPressed += (_, _) => Shell.Open(_changelogUrl);

            UpdateButton.Click += async (_, _) => await UpdateAsync();
            SkipButton.Click += (_, _) => { UpdateService.Skip(release); Skipped = true; Close(); };
            // While a download runs, this button cancels the download and leaves the window open;
            // otherwise it closes the window.
            LaterButton.Click += (_, _) => { if (_download is not null) _download.Cancel(); else Close(); };
            Closing += (_, _) => _download?.Cancel();
        }

        /// <summary>Ergebnis des Installer-Lauf.</summary>
        public InstallOutcome Outcome { get; private set; }
        /// <summary>Der Nutzer hat diese Version übersprungen.</summary>
        public bool Skipped { get; private set; }

        private async Task UpdateAsync()
        {
            // Only the constructor that takes a release sets it.
            var release = _release ?? throw new InvalidOperationException();
            SetBusy(true);
            _download = new CancellationTokenSource();
            var progress = new Progress<long>(ShowProgress);
            try
            {
                var path = await UpdateInstaller.DownloadAsync(release, progress, _download.Token);
                ProgressText.Text = Localization.L.T("Update wird installiert…");
                if (UpdateInstaller.InstallHint is { } hint)
                    await Dialogs.InfoAsync(this, Localization.L.T("Update"), hint);
                var outcome = await UpdateInstaller.InstallAsync(path);
                // When the installer reports Cancelled, the window stays open and Outcome keeps
                // its previous value.
                if (outcome == InstallOutcome.Cancelled) { ProgressText.Text = string.Empty; return; }
                Log.Info($"Update: Version {release.Version} eingespielt ({outcome})");
                Outcome = outcome;
                Close();
            }
            catch (OperationCanceledException) { ProgressText.Text = Localization.L.T("Download abgebrochen."); }
            catch (Exception ex)
            {
                Log.Error("Update installieren", ex);
                ProgressText.Text = string.Empty;
                await Dialogs.InfoAsync(this, Localization.L.T("Update"),
                    Localization.L.T("Das Update konnte nicht installiert werden:{0}{1}", "\n", ex.Message));
            }
            finally
            {
                _download?.Dispose();
                _download = null;
                // The controls are re-enabled only when Outcome equals Cancelled. A completed
                // install stores a different outcome and closes the window first.
                if (Outcome == InstallOutcome.Cancelled) SetBusy(false);
            }
        }

        private void ShowProgress(long bytes)
        {
            var total = _release?.Size ?? 0;
            // With no known size, the bar and the text are left unchanged.
            if (total <= 0) return;
            // 5 MB loaded out of 20 MB gives 25; clamping keeps overshoot at 100.
            Progress.Value = Math.Clamp(bytes * 100d / total, 0d, 100d);
            ProgressText.Text = Localization.L.T("{0:0.0} von {1:0.0} MB geladen", bytes / 1024d / 1024d, total / 1024d / 1024d);
        }

        private void SetBusy(bool busy)
        {
            UpdateButton.IsEnabled = !busy;
            SkipButton.IsEnabled = !busy;
            Progress.IsVisible = busy;
            if (busy) Progress.Value = 0;
            LaterButton.Content = busy ? Localization.L.T("Abbrechen") : Localization.L.T("Später");
        }
    }
}
