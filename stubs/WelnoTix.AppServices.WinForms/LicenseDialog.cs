// Stand-in for the licence window of the vendor's WinForms app-services library (WelnoTix.AppServices.WinForms), which no
// registry serves. It asks the licence server stand-in (which refuses: no plans, no request, no activation) and sends
// the licence request by mail through the program, else to the clipboard. No key is made or accepted here.
using System.Drawing;
using System.Net.Mail;
using WelnoTix.Licensing;

namespace WelnoTix.AppServices.WinForms;

/// <summary>Fordert den Lizenzschlüssel an (Lizenzserver, zusätzlich per E-Mail) oder trägt einen erhaltenen ein.</summary>
internal sealed class LicenseDialog : Form
{
    private readonly WelnoTixServices _services;
    private readonly LicenseClient _license;
    private readonly TextBox txtName;
    private readonly TextBox txtCompany;
    private readonly TextBox txtAddress;
    private readonly TextBox txtEmail;
    private readonly ComboBox cboPlan;
    private readonly Label lblPlanInfo;
    private readonly Label lblStatus;
    private readonly Button btnRequest;
    private readonly Button btnHaveKey;
    private readonly Button btnLater;
    private LicenseData _data = new();

    public LicenseDialog(WelnoTixServices services, LicenseClient license)
    {
        _services = services;
        _license = license;
        var options = services.Options;
        Text = L.T("{0} lizenzieren", options.AppName);
        Icon = options.Icon;
        ShowIcon = options.Icon is not null;
        StartPosition = FormStartPosition.CenterParent;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        ShowInTaskbar = false;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;

        var logo = new PictureBox { Image = options.Logo, SizeMode = PictureBoxSizeMode.AutoSize, Visible = options.Logo is not null };
        var title = new Label
        {
            Text = Text, AutoSize = true, ForeColor = options.AccentColor,
            Font = new Font(Font.FontFamily, 14, FontStyle.Bold), Anchor = AnchorStyles.Left
        };
        var hint = new Label
        {
            AutoSize = true, MaximumSize = new Size(460, 0),
            Text = L.T("Die Anforderung wird über Ihr E-Mail-Konto an {0} gesendet, der Lizenzschlüssel kommt an diese Adresse.",
                options.LicenseAddress)
        };
        txtName = new TextBox { Name = "txtName", Width = 320 };
        txtCompany = new TextBox { Name = "txtCompany", Width = 320 };
        txtAddress = new TextBox { Name = "txtAddress", Width = 320, Multiline = true, Height = 48 };
        txtEmail = new TextBox { Name = "txtEmail", Width = 320 };
        cboPlan = new ComboBox { Name = "cboPlan", Width = 320, DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false };
        lblPlanInfo = new Label { Name = "lblPlanInfo", AutoSize = true, MaximumSize = new Size(320, 0), ForeColor = SystemColors.GrayText };
        lblStatus = new Label { Name = "lblStatus", AutoSize = true, MaximumSize = new Size(460, 0) };
        btnRequest = new Button { Name = "btnRequest", Text = L.T("Lizenz anfordern"), AutoSize = true };
        btnHaveKey = new Button { Name = "btnHaveKey", Text = L.T("Ich habe bereits einen Lizenzschlüssel…"), AutoSize = true };
        btnLater = new Button { Name = "btnLater", Text = L.T("Später"), AutoSize = true, DialogResult = DialogResult.Cancel };

        var grid = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, Padding = new Padding(12), Dock = DockStyle.Fill };
        var head = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
        head.Controls.AddRange([logo, title]);
        grid.Controls.Add(head, 0, 0);
        grid.SetColumnSpan(head, 2);
        grid.Controls.Add(hint, 0, 1);
        grid.SetColumnSpan(hint, 2);
        AddRow(grid, 2, L.T("Name:"), txtName);
        AddRow(grid, 3, L.T("Firma:"), txtCompany);
        AddRow(grid, 4, L.T("Anschrift:"), txtAddress);
        AddRow(grid, 5, L.T("E-Mail-Adresse:"), txtEmail);
        AddRow(grid, 6, L.T("Lizenzform:"), cboPlan);
        grid.Controls.Add(lblPlanInfo, 1, 7);
        grid.Controls.Add(lblStatus, 0, 8);
        grid.SetColumnSpan(lblStatus, 2);
        var buttons = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
        buttons.Controls.AddRange([btnLater, btnRequest, btnHaveKey]);
        grid.Controls.Add(buttons, 0, 9);
        grid.SetColumnSpan(buttons, 2);
        Controls.Add(grid);
        AcceptButton = btnRequest;
        CancelButton = btnLater;

        cboPlan.SelectedIndexChanged += (_, _) => ShowPlanInfo();
        btnRequest.Click += async (_, _) => await RequestAsync();
        btnHaveKey.Click += (_, _) => HaveKey();
        Load += async (_, _) => await OnLoadAsync();
    }

    private static void AddRow(TableLayoutPanel grid, int row, string label, Control control)
    {
        grid.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
        grid.Controls.Add(control, 1, row);
    }

    private string AppVersion => _services.Options.AppVersion;

    private async Task OnLoadAsync()
    {
        _data = _license.Load();
        txtName.Text = _data.Name;
        txtCompany.Text = _data.Company;
        txtAddress.Text = _data.Address;
        txtEmail.Text = _data.Email;
        UpdateStatus();
        if (_data.Name.Length == 0 && _data.Email.Length == 0) await PrefillAsync();
        await LoadPlansAsync();
        try
        {
            if (await _license.RefreshAsync(fetchKey: true) && !IsDisposed)
            {
                _data = _license.Load();
                UpdateStatus();
            }
        }
        catch (Exception ex)
        {
            _services.Log(L.T("Lizenz verlängern"), ex);
        }
    }

    /// <summary>Schlägt Name und Adresse vor, solange die Felder leer sind.</summary>
    private async Task PrefillAsync()
    {
        if (_services.Options.SuggestContactAsync is not { } suggest) return;
        try
        {
            var contact = await suggest();
            if (contact is null || IsDisposed) return;
            if (txtName.Text.Length == 0) txtName.Text = contact.Value.Name;
            if (txtEmail.Text.Length == 0) txtEmail.Text = contact.Value.Email;
        }
        catch (Exception ex)
        {
            _services.Log(L.T("Lizenz: Name und Adresse vorschlagen"), ex);
        }
    }

    /// <summary>Holt die Lizenzformen; ohne erreichbaren Server wird die Lizenzform per E-Mail vereinbart.</summary>
    private async Task LoadPlansAsync()
    {
        if (!_license.IsConfigured)
        {
            lblPlanInfo.Text = L.T("Die Lizenzform wird per E-Mail vereinbart.");
            return;
        }
        try
        {
            var plans = await _license.GetPlansAsync();
            if (IsDisposed) return;
            cboPlan.Items.AddRange(plans.Cast<object>().ToArray());
            cboPlan.SelectedItem = plans.FirstOrDefault(p => string.Equals(p.Id, _data.Plan, StringComparison.OrdinalIgnoreCase))
                                   ?? plans.FirstOrDefault(p => p.IsDefault) ?? plans.FirstOrDefault();
            cboPlan.Enabled = plans.Count > 1;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException)
        {
            _services.Log(L.T("Lizenzformen laden"), ex);
            if (!IsDisposed) lblPlanInfo.Text = L.T("Die Lizenzformen sind gerade nicht erreichbar – die Anforderung geht per E-Mail.");
        }
    }

    private void ShowPlanInfo()
    {
        if (cboPlan.SelectedItem is not LicensePlanInfo plan) return;
        var info = plan.Description;
        if (plan.RequiresPayment)
            info += (info.Length > 0 ? " " : null) + (plan.TrialDays > 0
                ? L.T("Zum Testen {0} Tage gleich mit Schlüssel, danach nach Zahlung.", plan.TrialDays)
                : L.T("Den Schlüssel erhalten Sie nach der Zahlung."));
        lblPlanInfo.Text = info;
    }

    private void UpdateStatus()
    {
        var licensed = _license.LicensedEmail(_data);
        var key = _license.KeyInfo(_data);
        lblStatus.ForeColor = SystemColors.ControlText;
        if (licensed is null && key?.ValidUntilUtc is { } expired)
        {
            lblStatus.Text = L.T("Die Lizenz für {0} ist am {1:d} abgelaufen – bitte verlängern.", key.Email, expired.ToLocalTime());
            btnHaveKey.Text = L.T("Lizenzschlüssel ändern…");
        }
        else if (licensed is not null)
        {
            lblStatus.Text = L.T("Lizenziert für ") + licensed
                             + (key?.ValidUntilUtc is { } validUntil ? L.T(", gültig bis {0:d}", validUntil.ToLocalTime()) : null)
                             + L.T(" – vielen Dank!");
            lblStatus.ForeColor = _services.Options.AccentColor;
            btnHaveKey.Text = L.T("Lizenzschlüssel ändern…");
            btnLater.Text = L.T("Schließen");
            AcceptButton = btnLater;
        }
        else if (_data.RequestedUtc is { } requested)
        {
            lblStatus.Text = L.T("Lizenz angefordert am {0:d} – noch kein Lizenzschlüssel eingetragen.", requested.ToLocalTime());
        }
        else
        {
            lblStatus.Text = L.T("Noch kein Lizenzschlüssel eingetragen.");
        }
    }

    private void TakeFields()
    {
        _data.Name = txtName.Text.Trim();
        _data.Company = txtCompany.Text.Trim();
        _data.Address = txtAddress.Text.Trim();
        _data.Email = txtEmail.Text.Trim();
    }

    private void Info(string text) => MessageBox.Show(this, text, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);

    /// <summary>Sendet die Anforderung an den Lizenzserver und zusätzlich per E-Mail; geht beides nicht, in die Zwischenablage.</summary>
    private async Task RequestAsync()
    {
        TakeFields();
        if (_data.Name.Length == 0 && _data.Company.Length == 0)
        {
            Info(L.T("Bitte geben Sie Ihren Namen oder Ihre Firma an."));
            txtName.Focus();
            return;
        }
        if (!MailAddress.TryCreate(_data.Email, out var parsed) || !parsed.Address.Contains('@'))
        {
            Info(L.T("Bitte geben Sie eine gültige E-Mail-Adresse an – an sie wird der Lizenzschlüssel gesendet."));
            txtEmail.Focus();
            return;
        }
        var address = parsed.Address;
        var name = _data.Name.Length > 0 ? _data.Name : _data.Company;
        var plan = cboPlan.SelectedItem as LicensePlanInfo;
        _data.Plan = plan?.Id ?? string.Empty;
        var licenseAddress = _services.Options.LicenseAddress;

        btnRequest.Enabled = false;
        UseWaitCursor = true;
        try
        {
            var serviceResult = L.T("nicht verwendet (keine Adresse eingestellt)");
            var serviceSent = false;
            var paymentRequired = false;
            if (_license.IsConfigured)
            {
                try
                {
                    var result = await _license.RequestAsync(_data, address, AppVersion, plan?.Id);
                    if (!result.Sent)
                    {
                        Info(L.T("Die Lizenzanforderung wurde abgelehnt: ") + result.Error);
                        return;
                    }
                    serviceSent = true;
                    paymentRequired = result.PaymentRequired;
                    serviceResult = paymentRequired
                        ? L.T("erfolgreich – Zahlungslink für „{0}“ automatisch an {1} gesendet", plan?.Name, address)
                        : L.T("erfolgreich – Lizenzschlüssel automatisch an {0} gesendet", address);
                }
                catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException)
                {
                    _services.Log(L.T("Lizenz über die Lizenz-API anfordern – weiter per E-Mail"), ex);
                    serviceResult = L.T("nicht erfolgreich – ") + ex.Message;
                }
            }

            var text = _license.RequestText(_data, AppVersion) + Environment.NewLine + "Lizenz-API: " + serviceResult;
            var subject = L.T("Lizenzanforderung {0} – ", _services.Options.AppName) + name
                          + (serviceSent ? L.T(" – Schlüssel automatisch gesendet") : L.T(" – bitte Schlüssel senden"));
            string? mailSender = null;
            try
            {
                mailSender = await _services.SendMailAsync(new VendorMail(licenseAddress, subject, text, name, address, []));
                if (mailSender is not null)
                    _services.Log(L.T("Lizenzanforderung per E-Mail über {0} für {1}", mailSender, address));
            }
            catch (Exception ex) when (serviceSent)
            {
                _services.Log(L.T("Lizenzanforderung per E-Mail nach erfolgreichem API-Aufruf"), ex);
            }

            if (!serviceSent && mailSender is null)
            {
                Clipboard.SetText("An: " + licenseAddress + Environment.NewLine + L.T("Betreff: ") + subject
                                  + Environment.NewLine + Environment.NewLine + text);
                _license.Save(_data);
                Info(L.T("Die Lizenzanforderung konnte nicht gesendet werden. Sie wurde in die Zwischenablage kopiert – ")
                     + L.T("bitte senden Sie sie an {0}.", licenseAddress));
                return;
            }

            _data.RequestedUtc = DateTime.UtcNow;
            _license.Save(_data);
            var sep = Environment.NewLine + Environment.NewLine;
            Info(paymentRequired
                ? L.T("Vielen Dank! Der Zahlungslink für „{0}“ wurde soeben per E-Mail an {1} gesendet.", plan?.Name, address) + sep
                  + L.T("Nach der Zahlung erhalten Sie den Lizenzschlüssel per E-Mail.")
                : serviceSent
                    ? L.T("Vielen Dank! Ihr Lizenzschlüssel wurde soeben per E-Mail an {0} gesendet.", address) + sep
                      + L.T("Tragen Sie ihn dann hier unter „Ich habe bereits einen Lizenzschlüssel“ ein.")
                    : L.T("Vielen Dank! Die Lizenzanforderung wurde über {0} an {1} gesendet.", mailSender, licenseAddress) + sep
                      + L.T("Sie erhalten den Lizenzschlüssel per E-Mail an {0}. Tragen Sie ihn dann hier unter „Ich habe bereits einen Lizenzschlüssel“ ein.", address));
            Finish();
        }
        catch (Exception ex)
        {
            _services.Log(L.T("Lizenz anfordern"), ex);
            Info(L.T("Die Lizenz konnte nicht angefordert werden: ") + ex.Message);
        }
        finally
        {
            UseWaitCursor = false;
            if (!IsDisposed) btnRequest.Enabled = true;
        }
    }

    /// <summary>Speichert die Felder und öffnet die Eingabe des Schlüssels.</summary>
    private void HaveKey()
    {
        TakeFields();
        _license.Save(_data);
        using var entry = new LicenseKeyDialog(_license, _data.KeyEmail.Length > 0 ? _data.KeyEmail : _data.Email);
        if (entry.ShowDialog(this) != DialogResult.OK) return;
        _data = _license.Load();
        UpdateStatus();
        Info(L.T("Vielen Dank! Der Lizenzschlüssel wurde eingetragen – der Lizenzhinweis erscheint nicht mehr."));
        Finish();
    }

    /// <summary>Schließt mit OK – auch wenn das Fenster ohne ShowDialog geöffnet wurde.</summary>
    private void Finish()
    {
        DialogResult = DialogResult.OK;
        if (!Modal) Close();
    }
}

/// <summary>Die Eingabe eines erhaltenen Lizenzschlüssels; die Aktivierung entscheidet der Lizenz-Client.</summary>
internal sealed class LicenseKeyDialog : Form
{
    private readonly LicenseClient _license;
    private readonly TextBox txtEmail;
    private readonly TextBox txtKey;
    private readonly Label lblError;

    public LicenseKeyDialog(LicenseClient license, string email)
    {
        _license = license;
        Text = L.T("Lizenzschlüssel eintragen");
        StartPosition = FormStartPosition.CenterParent;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        ShowInTaskbar = false;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;

        txtEmail = new TextBox { Name = "txtEmail", Width = 320, Text = email };
        txtKey = new TextBox { Name = "txtKey", Width = 320 };
        var stored = license.Load().Key;
        if (license.LooksLikeKey(stored)) txtKey.Text = stored;
        lblError = new Label { Name = "lblError", AutoSize = true, MaximumSize = new Size(420, 0), ForeColor = Color.Firebrick };
        var btnOk = new Button { Name = "btnOk", Text = L.T("OK"), AutoSize = true };
        var btnCancel = new Button { Name = "btnCancel", Text = L.T("Abbrechen"), AutoSize = true, DialogResult = DialogResult.Cancel };

        var grid = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, Padding = new Padding(12), Dock = DockStyle.Fill };
        grid.Controls.Add(new Label { Text = L.T("E-Mail-Adresse:"), AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
        grid.Controls.Add(txtEmail, 1, 0);
        grid.Controls.Add(new Label { Text = L.T("Lizenzschlüssel:"), AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
        grid.Controls.Add(txtKey, 1, 1);
        grid.Controls.Add(lblError, 0, 2);
        grid.SetColumnSpan(lblError, 2);
        var buttons = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
        buttons.Controls.AddRange([btnCancel, btnOk]);
        grid.Controls.Add(buttons, 0, 3);
        grid.SetColumnSpan(buttons, 2);
        Controls.Add(grid);
        AcceptButton = btnOk;
        CancelButton = btnCancel;

        txtEmail.TextChanged += (_, _) => lblError.Text = string.Empty;
        txtKey.TextChanged += (_, _) => lblError.Text = string.Empty;
        btnOk.Click += (_, _) => TryActivate();
        Shown += (_, _) => (email.Length > 0 ? txtKey : txtEmail).Focus();
    }

    private void TryActivate()
    {
        var email = txtEmail.Text.Trim();
        var key = new string(txtKey.Text.Where(c => !char.IsWhiteSpace(c)).ToArray());
        if (!_license.LooksLikeKey(key))
        {
            lblError.Text = L.T("Der Lizenzschlüssel ist ungültig. Bitte kopieren Sie ihn vollständig aus der E-Mail.");
            txtKey.Focus();
            return;
        }
        if (!_license.Activate(key, email))
        {
            lblError.Text = L.T("Der Lizenzschlüssel passt nicht zu dieser E-Mail-Adresse.");
            txtEmail.Focus();
            return;
        }
        DialogResult = DialogResult.OK;
    }
}
