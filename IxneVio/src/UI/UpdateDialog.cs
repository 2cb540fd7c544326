/*
 * Shows the installed and offered version and lets the user download and start the setup, skip
 * this release or postpone it. The download runs from the update button, reports progress through
 * ShowProgress and can be cancelled with the later button or by closing the form. Both use the
 * shared _download source, which is non-null only while a download runs. The dialog closes with OK
 * once the setup has started, Ignore when skipped and Cancel when postponed.
 */
using System.Diagnostics;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;

using WelnoTix.MailClient.IxneVio.Services;



namespace WelnoTix.MailClient.IxneVio.UI;



/// <summary>
/// Hinweis und Download für ein neu verfügbares Update. Die Installation erfolgt über
/// das Setup der neuen Version.
/// </summary>
public partial class UpdateDialog : Form
{

    private readonly ReleaseInfo _release;
    private readonly string _changelogUrl;
    /// <summary>
    /// Non-null only between the start of a download and its finally block, so btnLater_Click and
    /// UpdateDialog_FormClosing can tell whether a download is running.
    /// </summary>
    private CancellationTokenSource? _download;

    /// <summary>
    /// Erstellt den Dialog für die bereitgestellte Version.
    /// </summary>
    /// <param name="release">Das zum Download bereitgestellte Release.</param>
    /// <param name="serverUrl">Aufrufadresse des Update-Servers für die Neuerungsseite.</param>
    public UpdateDialog(ReleaseInfo release, string serverUrl)
    {

        InitializeComponent();
        Localizer.Apply(this);

        _release = release;
        // Surrounding spaces and trailing slashes are removed first, so "a/" becomes
        // "a/changelog/ixnevio" and no double slash appears.
        _changelogUrl = serverUrl.Trim().TrimEnd('/') + "/changelog/ixnevio";

    }

    /// <summary>
    /// Gibt an, ob das Setup der neuen Version gestartet wurde.
    /// </summary>
    public bool SetupStarted { get; private set; }

    /// <inheritdoc />
    protected override void OnShown(EventArgs e)
    {

        base.OnShown(e);

        // TopMost brings the dialog above other applications' windows.
        TopMost = true;
        Activate();
        BringToFront();

    }

    private void UpdateDialog_Load(object? sender, EventArgs e)
    {

        Icon = IxneVioAppContext.WindowIcon;
        picLogo.Image = DialogHelper.Logo(LogicalToDeviceUnits(48));

        lblInstalled.Text = DialogHelper.AppVersion;
        // The date and size are shown only when a size is known; for example, 5242880 bytes is
        // shown as 5.0 MB.
        lblNew.Text = _release.Size > 0
            ? L.T("{0} vom {1:d} ({2:0.0} MB)", _release.Version, _release.PublishedUtc.ToLocalTime(),
                  _release.Size / 1024.0 / 1024.0)
            : _release.Version;

        // The changes link is hidden unless the address starts with "http", so only web addresses
        // are handed to the shell.
        lnkChanges.Visible = _changelogUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase);

    }

    private void lnkChanges_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {

        try
        {
            Process.Start(new ProcessStartInfo(_changelogUrl) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Neuerungen anzeigen"), ex);
        }

    }

    private async void btnUpdate_Click(object? sender, EventArgs e)
    {

        SetBusy(true);

        _download = new CancellationTokenSource();
        var progress = new Progress<long>(ShowProgress);

        try
        {

            var setupPath = await UpdateCheck.DownloadAsync(_release, progress, _download.Token);

            // The form may have been closed while the download was awaited, so its controls must
            // not be touched afterwards.
            if (IsDisposed)
                return;

            lblProgress.Text = L.T("Setup wird gestartet…");

            if (await UpdateCheck.StartSetupAsync(this, setupPath))
            {
                SetupStarted = true;
                // Setting DialogResult closes the modal dialog.
                DialogResult = DialogResult.OK;
            } else
                lblProgress.Text = string.Empty;

        } catch (OperationCanceledException)
        {
            if (!IsDisposed)
                lblProgress.Text = L.T("Download abgebrochen.");
        } catch (Exception ex)
        {

            Log.Error("Update herunterladen", ex);

            if (IsDisposed)
                return;

            lblProgress.Text = string.Empty;
            MessageBox.Show(this, L.T("Das Update konnte nicht geladen werden:{0}{1}", Environment.NewLine, ex.Message),
                            L.T("Update"), MessageBoxButtons.OK, MessageBoxIcon.Warning);

        } finally
        {

            _download?.Dispose();
            _download = null;

            // After a successful setup start, the buttons stay disabled until the dialog closes.
            if (!IsDisposed && !SetupStarted)
                SetBusy(false);

        }

    }

    private void ShowProgress(long bytes)
    {

        if (IsDisposed || _release.Size <= 0)
            return;

        // The progress bar runs from 0 to 1000. For example, 2,500,000 of 10,000,000 bytes gives
        // 250. The product is computed as long, and the clamp keeps the value in range if more
        // bytes arrive than announced.
        progress.Value = (int) Math.Clamp(bytes * progress.Maximum / _release.Size, 0, progress.Maximum);
        lblProgress.Text = L.T("{0:0.0} von {1:0.0} MB geladen",
                               bytes / 1024.0 / 1024.0, _release.Size / 1024.0 / 1024.0);

    }

    private void SetBusy(bool busy)
    {

        btnUpdate.Enabled = !busy;
        btnSkip.Enabled = !busy;
        progress.Visible = busy;

        if (busy)
            progress.Value = 0;

        // While busy, this button cancels the download instead of closing the dialog.
        btnLater.Text = busy ? L.T("Abbrechen") : L.T("&Später");

    }

    private void btnLater_Click(object? sender, EventArgs e)
    {

        // Während des Downloads wird der Vorgang zuerst abgebrochen, sonst wird der Dialog geschlossen.
        if (_download != null)
            _download.Cancel();
        else
            DialogResult = DialogResult.Cancel;

    }

    private void btnSkip_Click(object? sender, EventArgs e)
    {
        UpdateCheck.Skip(_release);
        // Ignore tells the caller that this release was skipped.
        DialogResult = DialogResult.Ignore;
    }

    private void UpdateDialog_FormClosing(object? sender, FormClosingEventArgs e)
    {
        // Cancelling makes the awaited download throw OperationCanceledException, which
        // btnUpdate_Click handles.
        _download?.Cancel();
    }

}
