using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;
using static WelnoTix.MailClient.IxneVio.Sync.GraphConnector;
using System.Text.Json;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Dialog for editing the automatic reply (Microsoft 365 accounts only).
/// </summary>
public partial class AutoReplyDialog : Form
{
    private readonly ProfileSession _session;

    /// <summary>Settings as loaded per account id: persisted state until the field edits of the selected account overwrite it.</summary>
    private readonly Dictionary<string, AutoReplySettings> _settings = new();

    /// <summary>Last message text shown per account (plain text), to detect whether the user edited it.</summary>
    private readonly Dictionary<string, (string Inside, string Outside)> _shownTexts = new();

    /// <summary>Accounts the user changed, saved on OK.</summary>
    private readonly HashSet<string> _modified = new();

    private MailAccount? _current;
    private bool _loading;

    public AutoReplyDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    public AutoReplyDialog(ProfileSession session) : this()
    {
        _session = session;
    }

    private async void AutoReplyDialog_Load(object? sender, EventArgs e)
    {
        if (_session is null) return;

        List<MailAccount> accounts;
        try
        {
            var all = await _session.Accounts.GetAllAsync();
            accounts = [.. all.Where(a => a.Kind == AccountKind.Microsoft365).OrderBy(a => a.SortOrder)];
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Konten laden"), ex);
            return;
        }
        // The dialog may have been closed while accounts were loading.
        if (IsDisposed) return;

        if (accounts.Count == 0)
        {
            lblNoAccounts.Visible = true;
            pnlSettings.Visible = false;
            cboAccount.Enabled = false;
            btnOk.Visible = false;
            btnCancel.Text = L.T("Schließen");
            AcceptButton = btnCancel;
            return;
        }

        // Adding items must not trigger a load; the single selection below loads the first
        // account.
        _loading = true;
        foreach (var a in accounts)
        {
            var text = string.IsNullOrWhiteSpace(a.EmailAddress) || a.EmailAddress == a.DisplayName
                ? a.DisplayName
                : $"{a.DisplayName} ({a.EmailAddress})";
            cboAccount.Items.Add(new ComboEntry<MailAccount>(text, a));
        }
        _loading = false;
        cboAccount.SelectedIndex = 0;
    }

    private async void cboAccount_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (_loading || _session is null) return;
        var account = DialogHelper.SelectedValue<MailAccount>(cboAccount);
        // Reselecting the account already shown does nothing, so its edits are not read back in
        // twice.
        if (account is null || account == _current) return;

        // Keep what was typed for the account that was shown before.
        if (_current is not null && _modified.Contains(_current.Id))
            ReadInto(_current.Id);
        _current = account;

        pnlSettings.Enabled = false;
        try
        {
            // Settings are loaded once per account and then cached, so edits held in the cache
            // survive switching back and forth.
            if (!_settings.TryGetValue(account.Id, out var settings))
            {
                settings = await _session.Store.GetSettingAsync<AutoReplySettings>(GraphConnector.AutoReplyKey(account.Id));
                _settings[account.Id] = settings;
                // Stores the shown text at load time as the baseline for deciding later whether
                // the user edited the message.
                _shownTexts[account.Id] = (ToBoxText(settings.InternalMessage), ToBoxText(settings.ExternalMessage));
            }
            // The load is awaited, so the user may have picked another account or closed the
            // dialog meanwhile; showing these settings then would overwrite the newer page.
            if (IsDisposed || _current != account) return;
            ShowSettings(settings, account.Id);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Automatische Antworten laden"), ex);
        }
        finally
        {
            if (!IsDisposed) pnlSettings.Enabled = true;
        }
    }

    /// <summary>
    /// Shows the settings in the controls without registering as modifications;
    /// marks the account as changed only from here on, once the user edits.
    /// </summary>
    private void ShowSettings(AutoReplySettings s, string accountId)
    {
        // Setting the controls raises their change events; the flag keeps setting_Changed from
        // marking the account as modified.
        _loading = true;
        try
        {
            var on = !string.Equals(s.Status, "disabled", StringComparison.OrdinalIgnoreCase);
            rbOn.Checked = on;
            rbOff.Checked = !on;
            chkScheduled.Checked = string.Equals(s.Status, "scheduled", StringComparison.OrdinalIgnoreCase);

            var now = DateTime.Now;
            // Without a stored start, the default is the next full hour, e.g. 14:25 gives 15:00;
            // the end defaults to one day after the start.
            var start = (s.StartUtc?.ToLocalTime()) ?? new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0).AddHours(1);
            var end = (s.EndUtc?.ToLocalTime()) ?? start.AddDays(1);
            // DateTimePicker throws when Value lies outside its MinDate..MaxDate range, so stored
            // times are clamped first.
            dtStart.Value = Clamp(start);
            dtEnd.Value = Clamp(end);

            var texts = _shownTexts.GetValueOrDefault(accountId);
            txtInternal.Text = texts.Inside ?? string.Empty;
            txtExternal.Text = texts.Outside ?? string.Empty;
            // Unknown or missing audience values show as "all", which matches what ReadInto writes
            // for index 2.
            cboAudience.SelectedIndex = s.ExternalAudience switch
            {
                "none" => 0,
                "contactsOnly" => 1,
                _ => 2
            };

            lblReadUtc.Text = s.ReadUtc is null
                ? L.T("Noch nicht vom Server gelesen – der Stand wird bei der nächsten Synchronisierung abgerufen.")
                : L.T("Stand der letzten Synchronisierung: {0:dd.MM.yyyy HH:mm}", s.ReadUtc.Value.ToLocalTime());
        }
        finally
        {
            _loading = false;
        }
        UpdateEnabled();
    }

    /// <summary>
    /// Plain text for the text boxes: HTML → text, line breaks as carriage return plus line feed so the
    /// boxes show and keep them, and the comparison in <see cref="ReadInto"/> stays fair.
    /// </summary>
    private static string ToBoxText(string? html) =>
        HtmlUtil.ToText(html?.Replace("\r", " ").Replace("\n", " ")).Replace("\n", "\r\n");

    private DateTime Clamp(DateTime value)
    {
        if (value < dtStart.MinDate) return dtStart.MinDate;
        return value > dtStart.MaxDate ? dtStart.MaxDate : value;
    }

    private void UpdateEnabled()
    {
        var on = rbOn.Checked;
        chkScheduled.Enabled = on;
        var scheduled = on && chkScheduled.Checked;
        lblStart.Enabled = dtStart.Enabled = lblEnd.Enabled = dtEnd.Enabled = scheduled;
        tabMessages.Enabled = on;
        // External text is editable only when the audience is not "none" (index 0).
        txtExternal.Enabled = on && cboAudience.SelectedIndex > 0;
    }

    /// <summary>Any change on the page: record the modification, adjust controls.</summary>
    private void setting_Changed(object? sender, EventArgs e)
    {
        if (_loading) return;
        if (_current is not null && _settings.ContainsKey(_current.Id)) _modified.Add(_current.Id);
        UpdateEnabled();
    }

    /// <summary>Reads the controls into the settings of an account, with converted times and plain text reverted to HTML.</summary>
    private void ReadInto(string accountId)
    {
        var s = _settings[accountId];
        s.Status = rbOff.Checked ? "disabled" : chkScheduled.Checked ? "scheduled" : "alwaysEnabled";
        // Times are taken only while scheduling is checked; otherwise the stored start and end
        // stay as they were.
        if (chkScheduled.Checked)
        {
            s.StartUtc = dtStart.Value.ToUniversalTime();
            s.EndUtc = dtEnd.Value.ToUniversalTime();
        }
        var texts = _shownTexts.GetValueOrDefault(accountId);
        // Compares against the text last shown rather than the stored HTML, so an untouched box
        // keeps the original HTML formatting instead of being rebuilt from plain text.
        if (txtInternal.Text != texts.Inside) s.InternalMessage = HtmlUtil.FromText(txtInternal.Text);
        if (txtExternal.Text != texts.Outside) s.ExternalMessage = HtmlUtil.FromText(txtExternal.Text);
        // Records what is now in the boxes, so reading the same page again does not convert an
        // unchanged text a second time.
        _shownTexts[accountId] = (txtInternal.Text, txtExternal.Text);
        s.ExternalAudience = cboAudience.SelectedIndex switch
        {
            0 => "none",
            1 => "contactsOnly",
            _ => "all"
        };
    }

    private async void btnOk_Click(object? sender, EventArgs e)
    {
        if (_session is null) return;
        // Only a modified open page is checked and read; unmodified accounts keep their loaded
        // settings.
        if (_current is not null && _modified.Contains(_current.Id))
        {
            // The range is checked only when it will be used, i.e. replies on and scheduled.
            if (rbOn.Checked && chkScheduled.Checked && dtEnd.Value <= dtStart.Value)
            {
                DialogHelper.Warn(this, L.T("Das Ende des Zeitraums muss nach dem Beginn liegen."), dtEnd);
                return;
            }
            // Must run before the loop, since the open page's edits are not yet in _settings.
            ReadInto(_current.Id); // the account whose page is open
        }
        // Pages read earlier on an account switch are checked from their stored settings.
        foreach (var accountId in _modified)
        {
            var stored = _settings[accountId];
            if (string.Equals(stored.Status, "scheduled", StringComparison.OrdinalIgnoreCase) && stored.EndUtc <= stored.StartUtc)
            {
                DialogHelper.Warn(this, L.T("Das Ende des Zeitraums muss nach dem Beginn liegen."), cboAccount);
                return;
            }
        }
        btnOk.Enabled = false;
        try
        {
            // The settings of every changed account go to the server.
            foreach (var accountId in _modified)
                await _session.EnqueueAsync(new PendingOperation
                {
                    AccountId = accountId,
                    Kind = PendingOperationKind.SetAutoReply,
                    Data = JsonSerializer.Serialize(_settings[accountId])
                });
            DialogResult = DialogResult.OK;
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Automatische Antworten speichern"), ex);
            if (!IsDisposed) btnOk.Enabled = true;
        }
    }
}
