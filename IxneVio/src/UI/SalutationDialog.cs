/*
 * A modal WinForms dialog that edits the stored salutation for one mail address: Du or Sie, given
 * name, surname, gender and title, with a preview line built from them. On load it asks the
 * session's salutation service for the shared data, a suggestion from the mail history and any
 * stored entry, and fills the controls while the _loading flag keeps change handlers from
 * rebuilding. Afterwards each relevant field change regenerates the salutation box through
 * Salutations.Build, overwriting its content. Save can first store the gender or title rule for
 * everyone, then writes text, form and person for the address. Titles missing from the title list
 * can be added there and, where permitted, uploaded.
 */
using System.ComponentModel;
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Bearbeiten der Standardanrede, Geschlecht und Titel für eine E-Mail-Adresse.
/// </summary>
public class SalutationDialog : Form
{
    /// <summary>
    /// Indices into the items of cmbGenderScope and cmbTitleScope: 0 is "only this contact", 1 is
    /// "everyone with this given name or title".
    /// </summary>
    private const int ScopeContact = 0;
    private const int ScopeAll = 1;

    private readonly ProfileSession? _session;
    /// <summary>
    /// Starts empty so the designer constructor leaves it non-null; the session constructor stores
    /// the trimmed address.
    /// </summary>
    private readonly string _address = string.Empty;
    private readonly string _displayName;
    private readonly string? _initialText;
    /// <summary>
    /// Replaced in Load by the language of the history suggestion, before any title lookup uses it.
    /// </summary>
    private string _language = SalutationData.CurrentLanguage;

    private SalutationData? _data;
    /// <summary>
    /// True from construction into Load, and set briefly by txtGiven_TextChanged and ShowTitle;
    /// while true, handlers skip Rebuild so programmatic fills don't overwrite the salutation box.
    /// </summary>
    private bool _loading = true;

    private IContainer? components;
    private Label lblRecipient;
    private Label lblForm;
    private RadioButton rbDu;
    private RadioButton rbSie;
    private Label lblGiven;
    private TextBox txtGiven;
    private Label lblGender;
    private ComboBox cmbGender;
    private ComboBox cmbGenderScope;
    private Label lblSurname;
    private TextBox txtSurname;
    private Label lblTitle;
    private TextBox txtTitle;
    private ComboBox cmbTitleMode;
    private ComboBox cmbTitleScope;
    private Label lblTitleMale;
    private TextBox txtTitleMale;
    private Label lblTitleFemale;
    private TextBox txtTitleFemale;
    private Panel pnlTitleUnknown;
    private Label lblTitleUnknown;
    private Button btnSaveTitle;
    private Button btnUploadTitle;
    private Label lblSalutation;
    private TextBox txtSalutation;
    private Label lblReason;
    private Button btnDelete;
    private Button btnSave;
    private Button btnCancel;
    private ToolTip toolTip;

    /// <summary>Die gespeicherte Anrede für den Aufrufer.</summary>
    public string Result { get; private set; } = string.Empty;

    /// <summary>Nur für den Designer.</summary>
    public SalutationDialog()
    {
        // With this constructor alone _session stays null, so Load returns early and Save and
        // Delete do nothing.
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <summary>
    /// Erstellt den Dialog für eine Adresse des angemeldeten Postfachs.
    /// </summary>
    /// <param name="initialText">Bereits eingegebene, aber noch nicht gespeicherte Anrede.</param>
    public SalutationDialog(ProfileSession session, string address, string displayName, string? initialText = null)
        : this()
    {
        _session = session;
        // Trimmed so lookups, saving and the comparison with the display name use the bare
        // address.
        _address = address.Trim();
        _displayName = displayName;
        _initialText = initialText;
    }

    /// <summary>
    /// Öffnet den Dialog modal und gibt die gespeicherte Anrede zurück (<c>null</c> bei Abbruch).
    /// </summary>
    /// <param name="initialText">Bereits eingegebene, aber noch nicht gespeicherte Anrede.</param>
    public static Task<string?> EditAsync(IWin32Window? owner, ProfileSession session, string address, string displayName, string? initialText = null)
    {
        using var dialog = new SalutationDialog(session, address, displayName, initialText);
        // ShowDialog is modal and blocks, so the returned task is already complete; Result is read
        // before the using disposes the dialog. Cancel gives null, Delete gives an empty string.
        return Task.FromResult(dialog.ShowDialog(owner) == DialogResult.OK ? dialog.Result : null);
    }

    private async void SalutationDialog_Load(object? sender, EventArgs e)
    {
        if (_session == null) return;

        lblRecipient.Text = string.IsNullOrWhiteSpace(_displayName) || _displayName == _address ? _address : $"{_displayName} <{_address}>";
        lblReason.Text = L.T("Der Mailverlauf wird ausgewertet …");
        cmbGenderScope.SelectedIndex = ScopeContact;
        cmbTitleScope.SelectedIndex = ScopeContact;

        UseWaitCursor = true;
        try
        {
            var service = _session.Salutations;
            // Data is loaded first because EffectiveGender and the title lookups need it; the
            // suggestion then sets _language before ShowTitle runs.
            _data = await service.GetDataAsync();
            var suggestion = await service.SuggestAsync(_address, _displayName, null, true);
            _language = suggestion.Language;
            var stored = await service.GetAsync(_address);
            var person = stored?.Person ?? suggestion.Person;
            // A stored form is used only when it is explicitly Du or Sie; otherwise the suggested
            // form applies.
            var formValue = stored?.Form is AddressForm.Du or AddressForm.Sie
                ? stored!.Form
                : suggestion.Form;

            rbDu.Checked = formValue == AddressForm.Du;
            // Any form other than Du, including Unknown, selects Sie.
            rbSie.Checked = formValue != AddressForm.Du;
            txtGiven.Text = person.GivenName;
            txtSurname.Text = person.Surname;
            SelectGender(person.EffectiveGender(_data));
            txtTitle.Text = person.Title;
            ShowTitle(person.TitleOverride);

            // Priority: unsaved text handed in by the caller, then the stored text, then the
            // suggestion.
            txtSalutation.Text = _initialText ?? stored?.Text ?? suggestion.Text;
            var hint = L.T("Erkannt aus dem Verlauf: ") + suggestion.Reason;
            if (stored != null) hint += Environment.NewLine + L.T("Gespeichert ist „{0}“.", stored.Text);
            // The suggested text is listed only when the suggestion found a form.
            if (suggestion.Form != AddressForm.Unknown) hint += Environment.NewLine + L.T("Vorschlag: „{0}“.", suggestion.Text);
            lblReason.Text = hint;
            btnDelete.Visible = stored != null;
        }
        catch (Exception ex)
        {
            // After a failure _data may stay null, which makes Rebuild and Save return without
            // doing anything.
            lblReason.Text = L.T("Der Verlauf konnte nicht ausgewertet werden: ") + ex.Message;
        }
        finally
        {
            UseWaitCursor = false;
            // Cleared in finally so the fields stay editable even when loading failed.
            _loading = false;
        }

        // Runs after loading because enabling depends on the title mode and on _data.
        UpdateTitleFields();
        await CheckUploadAsync();
        txtSalutation.Focus();
        txtSalutation.SelectAll();
    }

    /// <summary>
    /// Index order matches the cmbGender items: male, female, diverse, unknown; any other gender
    /// maps to 3.
    /// </summary>
    private void SelectGender(NameGender gender) => cmbGender.SelectedIndex = gender switch
    {
        NameGender.Male => 0,
        NameGender.Female => 1,
        NameGender.Diverse => 2,
        _ => 3
    };

    /// <summary>
    /// Inverse of SelectGender; no selection (-1) yields Unknown.
    /// </summary>
    private NameGender SelectedGender => cmbGender.SelectedIndex switch
    {
        0 => NameGender.Male,
        1 => NameGender.Female,
        2 => NameGender.Diverse,
        _ => NameGender.Unknown
    };

    private void txtGiven_TextChanged(object? sender, EventArgs e)
    {
        if (_loading || _data == null) return;
        // Bei einem bekannten Namen das Geschlecht vorauswählen, aber von Hand änderbar.
        _loading = true;
        SelectGender(_data.GenderOf(txtGiven.Text));
        _loading = false;
        Rebuild();
    }

    /// <summary>
    /// A per-contact override wins; otherwise the title is looked up in the title list. Without a
    /// match, the mode is "translate" and both gendered forms come from ResolveTitle, or stay blank
    /// without a title or data.
    /// </summary>
    private void ShowTitle(TitleEntry? own)
    {
        var title = txtTitle.Text.Trim();
        var entry = own ?? (title.Length == 0 || _data == null ? null : _data.FindTitle(title, _language));
        _loading = true;
        if (entry != null)
        {
            // Ignore maps to index 2 and wins over Keep (index 1); neither flag gives 0.
            cmbTitleMode.SelectedIndex = entry.Ignore ? 2 : entry.Keep ? 1 : 0;
            txtTitleMale.Text = entry.Male;
            txtTitleFemale.Text = entry.Female;
        }
        else
        {
            cmbTitleMode.SelectedIndex = 0;
            txtTitleMale.Text = title.Length == 0 || _data == null ? string.Empty : _data.ResolveTitle(title, NameGender.Male, _language);
            txtTitleFemale.Text = title.Length == 0 || _data == null ? string.Empty : _data.ResolveTitle(title, NameGender.Female, _language);
        }
        _loading = false;
    }

    private void txtTitle_TextChanged(object? sender, EventArgs e)
    {
        if (_loading) return;
        // Passing null drops any override and looks the new title up again.
        ShowTitle(null);
        UpdateTitleFields();
        Rebuild();
    }

    private void UpdateTitleFields()
    {
        var title = txtTitle.Text.Trim();
        var any = title.Length > 0;
        cmbTitleMode.Enabled = cmbTitleScope.Enabled = any;
        // Mode and scope need a title; the gendered forms are editable only in mode 0,
        // "translate".
        txtTitleMale.Enabled = txtTitleFemale.Enabled = any && cmbTitleMode.SelectedIndex == 0;

        // The unknown-title panel appears only once data is loaded and the title is not in the
        // list for the current language.
        var unknown = any && _data != null && !_data.IsKnownTitle(title, _language);
        pnlTitleUnknown.Visible = unknown;
        if (unknown)
            lblTitleUnknown.Text = L.T("„{0}“ steht nicht in der Titelliste. Formen oben eintragen:", title);
    }

    private async Task CheckUploadAsync()
    {
        var identity = DcServices.Current.CreateFeedbackIdentity();
        // The upload button keeps its designer default, hidden, without session or feedback
        // identity, or in demo mode.
        if (_session == null || identity == null || (IxneVioAppContext.Current?.IsDemo ?? false))
            return;
        try
        {
            btnUploadTitle.Visible = await _session.Salutations.CanUploadAsync(identity.ApplyTo);
        }
        catch (Exception ex)
        {
            Log.Error("Berechtigung zum Hochladen der Anredendaten prüfen", ex);
            // If the permission check throws, the admin setting decides.
            btnUploadTitle.Visible = _session.Settings.IsAdmin;
        }
    }

    /// <summary>
    /// Returns false when there is no session or validation fails, true once the title is stored
    /// and the data reloaded. In mode 0 both gendered forms are required; the male field gets focus
    /// first when both are empty.
    /// </summary>
    private async Task<bool> SaveTitleAsync()
    {
        if (_session == null) return false;
        var title = CurrentTitle();
        if (!title.Ignore && !title.Keep && (title.Male.Length == 0 || title.Female.Length == 0))
        {
            DialogHelper.Warn(this, L.T("Bitte die männliche und die weibliche Form des Titels eintragen (oder „ignorieren“ bzw. „unverändert lassen“ wählen)."),
                title.Male.Length == 0 ? txtTitleMale : txtTitleFemale);
            return false;
        }

        await _session.Salutations.SetTitleAsync(title);
        // Reloading lets IsKnownTitle see the new entry, so UpdateTitleFields hides the panel.
        _data = await _session.Salutations.GetDataAsync();
        UpdateTitleFields();
        Rebuild();
        return true;
    }

    private async void btnSaveTitle_Click(object? sender, EventArgs e)
    {
        // Exceptions are caught here because this async void handler has no caller to pass them
        // to.
        try { await SaveTitleAsync(); }
        catch (Exception ex) { Program.ShowError(L.T("Titel speichern"), ex); }
    }

    private async void btnUploadTitle_Click(object? sender, EventArgs e)
    {
        var identity = DcServices.Current.CreateFeedbackIdentity();
        if (_session == null || identity == null) return;

        // Den Titel vorher lokal speichern, damit hochgeladen wird, was auf dem Bildschirm steht.
        btnSaveTitle.Enabled = btnUploadTitle.Enabled = false;
        UseWaitCursor = true;
        try
        {
            // A failed validation leaves through return; finally still restores cursor and
            // buttons.
            if (!await SaveTitleAsync()) return;
            await _session.Salutations.UploadAsync(identity.ApplyTo);
            // Data is reloaded so the dialog reflects the state after the upload.
            _data = await _session.Salutations.GetDataAsync();
            MessageBox.Show(this, L.T("Der Titel ist in der Titelliste und auf dem Lizenzserver. Die Programme der Benutzer holen ihn innerhalb eines Tages."),
                Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Titel hochladen"), ex);
        }
        finally
        {
            UseWaitCursor = false;
            btnSaveTitle.Enabled = btnUploadTitle.Enabled = true;
        }
    }

    /// <summary>
    /// Mode index 1 sets Keep, 2 sets Ignore, 0 neither. Language "de" is stored as an empty
    /// string, any other language as is.
    /// </summary>
    private TitleEntry CurrentTitle() => new()
    {
        Title = txtTitle.Text.Trim(),
        Male = txtTitleMale.Text.Trim(),
        Female = txtTitleFemale.Text.Trim(),
        Keep = cmbTitleMode.SelectedIndex == 1,
        Ignore = cmbTitleMode.SelectedIndex == 2,
        Language = _language == "de" ? string.Empty : _language
    };

    /// <summary>
    /// GenderFixed marks the chosen gender as set for this contact; TitleOverride is null when no
    /// title is entered.
    /// </summary>
    private SalutationPerson CurrentPerson() => new()
    {
        GivenName = txtGiven.Text.Trim(),
        Surname = txtSurname.Text.Trim(),
        Title = txtTitle.Text.Trim(),
        Gender = SelectedGender,
        GenderFixed = true,
        TitleOverride = txtTitle.Text.Trim().Length == 0 ? null : CurrentTitle()
    };

    private void Field_Changed(object? sender, EventArgs e)
    {
        // Switching Du and Sie raises CheckedChanged on both buttons; the one being unchecked is
        // ignored so Rebuild runs once.
        if (_loading || (sender is RadioButton r && !r.Checked)) return;
        // A mode change toggles whether the gendered title fields are editable.
        if (sender == cmbTitleMode) UpdateTitleFields();
        Rebuild();
    }

    private void Rebuild()
    {
        if (_data == null) return;
        // Only Du or Sie is passed to Build; Unknown never reaches it.
        var form = rbDu.Checked ? AddressForm.Du : AddressForm.Sie;
        txtSalutation.Text = Salutations.Build(form, CurrentPerson(), _data, _language);
    }

    private void txtSalutation_TextChanged(object? sender, EventArgs e)
    {
        // Save is enabled only for non-blank text.
        btnSave.Enabled = txtSalutation.Text.Trim().Length > 0;
    }

    private async void btnSave_Click(object? sender, EventArgs e)
    {
        if (_session == null || _data == null) return;
        var text = txtSalutation.Text.Trim();
        if (text.Length == 0)
        {
            DialogHelper.Warn(this, L.T("Bitte eine Anrede eingeben."), txtSalutation);
            return;
        }

        try
        {
            var service = _session.Salutations;
            var person = CurrentPerson();
            // Example: scope "all", given name "Kim", list gender Unknown, user picks Female: the
            // name list gets Female and this person is saved with Unknown and not fixed, so it
            // follows the list. If the choice equals the list, nothing global is written and the
            // fixed gender stays on the contact.
            if (cmbGenderScope.SelectedIndex == ScopeAll && person.GivenName.Length > 0 && SelectedGender != _data.GenderOf(person.GivenName))
            {
                await service.SetNameGenderAsync(person.GivenName, SelectedGender);
                person.GenderFixed = false;
                person.Gender = NameGender.Unknown;
            }
            // With scope "all", the title rule goes into the shared list and the per-contact
            // override is dropped.
            if (cmbTitleScope.SelectedIndex == ScopeAll && person.TitleOverride != null)
            {
                await service.SetTitleAsync(person.TitleOverride);
                person.TitleOverride = null;
            }

            // The text saved is the box content, which may differ from what Build produced.
            await service.SaveAsync(_address, text, rbDu.Checked ? AddressForm.Du : AddressForm.Sie, person);
            Result = text;
            // Setting DialogResult closes the modal dialog, and EditAsync then returns Result.
            DialogResult = DialogResult.OK;
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Anrede speichern"), ex);
        }
    }

    private async void btnDelete_Click(object? sender, EventArgs e)
    {
        if (_session == null) return;
        if (!DialogHelper.Confirm(this, L.T("Gespeicherte Anrede für diese Adresse löschen? Beim Verfassen wird dann wieder ein Vorschlag angeboten."), Text))
            return;
        try
        {
            await _session.Salutations.DeleteAsync(_address);
            Result = string.Empty;
            // An empty Result with OK tells the caller of EditAsync that the entry was deleted, as
            // opposed to null for Cancel.
            DialogResult = DialogResult.OK;
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Anrede löschen"), ex);
        }
    }

    protected override void Dispose(bool disposing)
    {
        // components owns the tooltip.
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates, places and wires all controls. Most editing fields route to Field_Changed, while
    /// txtGiven and txtTitle use their own handlers. btnCancel carries DialogResult.Cancel and is
    /// the CancelButton, so Escape or a click closes with Cancel, which EditAsync turns into null.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        toolTip = new ToolTip(components);
        lblRecipient = new Label();
        lblForm = new Label();
        rbDu = new RadioButton();
        rbSie = new RadioButton();
        lblGiven = new Label();
        txtGiven = new TextBox();
        lblGender = new Label();
        cmbGender = new ComboBox();
        cmbGenderScope = new ComboBox();
        lblSurname = new Label();
        txtSurname = new TextBox();
        lblTitle = new Label();
        txtTitle = new TextBox();
        cmbTitleMode = new ComboBox();
        cmbTitleScope = new ComboBox();
        lblTitleMale = new Label();
        txtTitleMale = new TextBox();
        lblTitleFemale = new Label();
        txtTitleFemale = new TextBox();
        pnlTitleUnknown = new Panel();
        lblTitleUnknown = new Label();
        btnSaveTitle = new Button();
        btnUploadTitle = new Button();
        lblSalutation = new Label();
        txtSalutation = new TextBox();
        lblReason = new Label();
        btnDelete = new Button();
        btnSave = new Button();
        btnCancel = new Button();
        pnlTitleUnknown.SuspendLayout();
        SuspendLayout();
        //
        // lblRecipient
        //
        lblRecipient.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblRecipient.AutoEllipsis = true;
        lblRecipient.Font = new Font("Segoe UI", 9.75f, FontStyle.Bold);
        lblRecipient.Location = new Point(12, 12);
        lblRecipient.Name = "lblRecipient";
        lblRecipient.Size = new Size(576, 20);
        lblRecipient.TabIndex = 0;
        lblRecipient.Text = "Empfänger";
        //
        // lblForm
        //
        lblForm.AutoSize = true;
        lblForm.Location = new Point(12, 46);
        lblForm.Name = "lblForm";
        lblForm.Size = new Size(67, 15);
        lblForm.TabIndex = 1;
        lblForm.Text = "Anrede per:";
        //
        // rbDu
        //
        rbDu.AutoSize = true;
        rbDu.Location = new Point(110, 44);
        rbDu.Name = "rbDu";
        rbDu.Size = new Size(41, 19);
        rbDu.TabIndex = 2;
        rbDu.TabStop = true;
        rbDu.Text = "&Du";
        rbDu.UseVisualStyleBackColor = true;
        rbDu.CheckedChanged += Field_Changed;
        toolTip.SetToolTip(rbDu, "Empfänger per Du anreden");
        //
        // rbSie
        //
        rbSie.AutoSize = true;
        rbSie.Location = new Point(170, 44);
        rbSie.Name = "rbSie";
        rbSie.Size = new Size(41, 19);
        rbSie.TabIndex = 3;
        rbSie.TabStop = true;
        rbSie.Text = "S&ie";
        rbSie.UseVisualStyleBackColor = true;
        rbSie.CheckedChanged += Field_Changed;
        toolTip.SetToolTip(rbSie, "Empfänger per Sie anreden");
        //
        // lblGiven
        //
        lblGiven.AutoSize = true;
        lblGiven.Location = new Point(12, 79);
        lblGiven.Name = "lblGiven";
        lblGiven.Size = new Size(55, 15);
        lblGiven.TabIndex = 4;
        lblGiven.Text = "&Vorname:";
        //
        // txtGiven
        //
        txtGiven.Location = new Point(110, 76);
        txtGiven.Name = "txtGiven";
        txtGiven.Size = new Size(150, 23);
        txtGiven.TabIndex = 5;
        txtGiven.TextChanged += txtGiven_TextChanged;
        toolTip.SetToolTip(txtGiven, "Vorname, der in die Anrede kommt");
        //
        // lblGender
        //
        lblGender.AutoSize = true;
        lblGender.Location = new Point(272, 79);
        lblGender.Name = "lblGender";
        lblGender.Size = new Size(65, 15);
        lblGender.TabIndex = 6;
        lblGender.Text = "&Geschlecht:";
        //
        // cmbGender
        //
        cmbGender.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbGender.FormattingEnabled = true;
        cmbGender.Items.AddRange(new object[] { "männlich", "weiblich", "divers", "unbekannt" });
        cmbGender.Location = new Point(345, 76);
        cmbGender.Name = "cmbGender";
        cmbGender.Size = new Size(95, 23);
        cmbGender.TabIndex = 7;
        cmbGender.SelectedIndexChanged += Field_Changed;
        toolTip.SetToolTip(cmbGender, "Geschlecht, nach dem die Anrede gewählt wird");
        //
        // cmbGenderScope
        //
        cmbGenderScope.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        cmbGenderScope.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbGenderScope.FormattingEnabled = true;
        cmbGenderScope.Items.AddRange(new object[] { "nur für diesen Kontakt", "für alle mit diesem Vornamen" });
        cmbGenderScope.Location = new Point(446, 76);
        cmbGenderScope.Name = "cmbGenderScope";
        cmbGenderScope.Size = new Size(142, 23);
        cmbGenderScope.TabIndex = 8;
        toolTip.SetToolTip(cmbGenderScope, "Geschlecht nur für diesen Kontakt oder für alle mit diesem Vornamen merken");
        //
        // lblSurname
        //
        lblSurname.AutoSize = true;
        lblSurname.Location = new Point(12, 112);
        lblSurname.Name = "lblSurname";
        lblSurname.Size = new Size(65, 15);
        lblSurname.TabIndex = 9;
        lblSurname.Text = "&Nachname:";
        //
        // txtSurname
        //
        txtSurname.Location = new Point(110, 109);
        txtSurname.Name = "txtSurname";
        txtSurname.Size = new Size(150, 23);
        txtSurname.TabIndex = 10;
        txtSurname.TextChanged += Field_Changed;
        toolTip.SetToolTip(txtSurname, "Nachname, der in die Anrede kommt");
        //
        // lblTitle
        //
        lblTitle.AutoSize = true;
        lblTitle.Location = new Point(12, 145);
        lblTitle.Name = "lblTitle";
        lblTitle.Size = new Size(32, 15);
        lblTitle.TabIndex = 11;
        lblTitle.Text = "&Titel:";
        //
        // txtTitle
        //
        txtTitle.Location = new Point(110, 142);
        txtTitle.Name = "txtTitle";
        txtTitle.Size = new Size(150, 23);
        txtTitle.TabIndex = 12;
        txtTitle.TextChanged += txtTitle_TextChanged;
        toolTip.SetToolTip(txtTitle, "Titel, wie er im Namen steht");
        //
        // cmbTitleMode
        //
        cmbTitleMode.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbTitleMode.FormattingEnabled = true;
        cmbTitleMode.Items.AddRange(new object[] { "übersetzen", "unverändert lassen", "ignorieren" });
        cmbTitleMode.Location = new Point(272, 142);
        cmbTitleMode.Name = "cmbTitleMode";
        cmbTitleMode.Size = new Size(168, 23);
        cmbTitleMode.TabIndex = 13;
        cmbTitleMode.SelectedIndexChanged += Field_Changed;
        toolTip.SetToolTip(cmbTitleMode, "Titel in der Anrede übersetzen, unverändert lassen oder weglassen");
        //
        // cmbTitleScope
        //
        cmbTitleScope.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        cmbTitleScope.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbTitleScope.FormattingEnabled = true;
        cmbTitleScope.Items.AddRange(new object[] { "nur für diesen Kontakt", "für alle mit diesem Titel" });
        cmbTitleScope.Location = new Point(446, 142);
        cmbTitleScope.Name = "cmbTitleScope";
        cmbTitleScope.Size = new Size(142, 23);
        cmbTitleScope.TabIndex = 14;
        toolTip.SetToolTip(cmbTitleScope, "Einstellung nur für diesen Kontakt oder für alle mit diesem Titel merken");
        //
        // lblTitleMale
        //
        lblTitleMale.AutoSize = true;
        lblTitleMale.Location = new Point(12, 178);
        lblTitleMale.Name = "lblTitleMale";
        lblTitleMale.Size = new Size(87, 15);
        lblTitleMale.TabIndex = 15;
        lblTitleMale.Text = "Titel &männlich:";
        //
        // txtTitleMale
        //
        txtTitleMale.Location = new Point(110, 175);
        txtTitleMale.Name = "txtTitleMale";
        txtTitleMale.Size = new Size(150, 23);
        txtTitleMale.TabIndex = 16;
        txtTitleMale.TextChanged += Field_Changed;
        toolTip.SetToolTip(txtTitleMale, "Titel in der Anrede eines Mannes");
        //
        // lblTitleFemale
        //
        lblTitleFemale.AutoSize = true;
        lblTitleFemale.Location = new Point(272, 178);
        lblTitleFemale.Name = "lblTitleFemale";
        lblTitleFemale.Size = new Size(55, 15);
        lblTitleFemale.TabIndex = 17;
        lblTitleFemale.Text = "&weiblich:";
        //
        // txtTitleFemale
        //
        txtTitleFemale.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        txtTitleFemale.Location = new Point(345, 175);
        txtTitleFemale.Name = "txtTitleFemale";
        txtTitleFemale.Size = new Size(243, 23);
        txtTitleFemale.TabIndex = 18;
        txtTitleFemale.TextChanged += Field_Changed;
        toolTip.SetToolTip(txtTitleFemale, "Titel in der Anrede einer Frau");
        //
        // pnlTitleUnknown
        //
        pnlTitleUnknown.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        pnlTitleUnknown.BackColor = Color.FromArgb(255, 244, 214);
        pnlTitleUnknown.Controls.Add(lblTitleUnknown);
        pnlTitleUnknown.Controls.Add(btnSaveTitle);
        pnlTitleUnknown.Controls.Add(btnUploadTitle);
        pnlTitleUnknown.Location = new Point(12, 206);
        pnlTitleUnknown.Name = "pnlTitleUnknown";
        pnlTitleUnknown.Size = new Size(576, 32);
        pnlTitleUnknown.TabIndex = 19;
        pnlTitleUnknown.Visible = false;
        //
        // lblTitleUnknown
        //
        lblTitleUnknown.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblTitleUnknown.AutoEllipsis = true;
        lblTitleUnknown.Location = new Point(6, 8);
        lblTitleUnknown.Name = "lblTitleUnknown";
        lblTitleUnknown.Size = new Size(270, 17);
        lblTitleUnknown.TabIndex = 0;
        lblTitleUnknown.Text = "Der Titel steht nicht in der Titelliste.";
        //
        // btnSaveTitle
        //
        btnSaveTitle.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnSaveTitle.Location = new Point(282, 3);
        btnSaveTitle.Name = "btnSaveTitle";
        btnSaveTitle.Size = new Size(160, 26);
        btnSaveTitle.TabIndex = 1;
        btnSaveTitle.Text = "In Titelliste &übernehmen";
        btnSaveTitle.UseVisualStyleBackColor = true;
        btnSaveTitle.Click += btnSaveTitle_Click;
        toolTip.SetToolTip(btnSaveTitle, "Titel mit diesen Anreden in die Titelliste aufnehmen");
        //
        // btnUploadTitle
        //
        btnUploadTitle.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnUploadTitle.Location = new Point(448, 3);
        btnUploadTitle.Name = "btnUploadTitle";
        btnUploadTitle.Size = new Size(125, 26);
        btnUploadTitle.TabIndex = 2;
        btnUploadTitle.Text = "… und &hochladen";
        btnUploadTitle.UseVisualStyleBackColor = true;
        btnUploadTitle.Visible = false;
        btnUploadTitle.Click += btnUploadTitle_Click;
        toolTip.SetToolTip(btnUploadTitle, "Titel in die Titelliste aufnehmen und für alle Benutzer hochladen");
        //
        // lblSalutation
        //
        lblSalutation.AutoSize = true;
        lblSalutation.Location = new Point(12, 255);
        lblSalutation.Name = "lblSalutation";
        lblSalutation.Size = new Size(48, 15);
        lblSalutation.TabIndex = 20;
        lblSalutation.Text = "&Anrede:";
        //
        // txtSalutation
        //
        txtSalutation.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        txtSalutation.Font = new Font("Segoe UI", 11.25f);
        txtSalutation.Location = new Point(110, 250);
        txtSalutation.Name = "txtSalutation";
        txtSalutation.Size = new Size(478, 27);
        txtSalutation.TabIndex = 21;
        txtSalutation.TextChanged += txtSalutation_TextChanged;
        toolTip.SetToolTip(txtSalutation, "Anrede, die beim Verfassen eingesetzt wird");
        //
        // lblReason
        //
        lblReason.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lblReason.ForeColor = Color.FromArgb(104, 112, 114);
        lblReason.Location = new Point(12, 290);
        lblReason.Name = "lblReason";
        lblReason.Size = new Size(576, 70);
        lblReason.TabIndex = 22;
        lblReason.Text = "Erkannt aus: …";
        //
        // btnDelete
        //
        btnDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnDelete.Location = new Point(12, 372);
        btnDelete.Name = "btnDelete";
        btnDelete.Size = new Size(160, 27);
        btnDelete.TabIndex = 23;
        btnDelete.Text = "Gespeicherte &löschen";
        btnDelete.UseVisualStyleBackColor = true;
        btnDelete.Visible = false;
        btnDelete.Click += btnDelete_Click;
        toolTip.SetToolTip(btnDelete, "Gespeicherte Anrede für diese Adresse löschen");
        //
        // btnSave
        //
        btnSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnSave.Location = new Point(404, 372);
        btnSave.Name = "btnSave";
        btnSave.Size = new Size(88, 27);
        btnSave.TabIndex = 24;
        btnSave.Text = "&Speichern";
        btnSave.UseVisualStyleBackColor = true;
        btnSave.Click += btnSave_Click;
        toolTip.SetToolTip(btnSave, "Anrede für diese Adresse speichern");
        //
        // btnCancel
        //
        btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(500, 372);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(88, 27);
        btnCancel.TabIndex = 25;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCancel, "Schließen, ohne zu speichern");
        //
        // SalutationDialog
        //
        AcceptButton = btnSave;
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(600, 411);
        Controls.Add(lblRecipient);
        Controls.Add(lblForm);
        Controls.Add(rbDu);
        Controls.Add(rbSie);
        Controls.Add(lblGiven);
        Controls.Add(txtGiven);
        Controls.Add(lblGender);
        Controls.Add(cmbGender);
        Controls.Add(cmbGenderScope);
        Controls.Add(lblSurname);
        Controls.Add(txtSurname);
        Controls.Add(lblTitle);
        Controls.Add(txtTitle);
        Controls.Add(cmbTitleMode);
        Controls.Add(cmbTitleScope);
        Controls.Add(lblTitleMale);
        Controls.Add(txtTitleMale);
        Controls.Add(lblTitleFemale);
        Controls.Add(txtTitleFemale);
        Controls.Add(pnlTitleUnknown);
        Controls.Add(lblSalutation);
        Controls.Add(txtSalutation);
        Controls.Add(lblReason);
        Controls.Add(btnDelete);
        Controls.Add(btnSave);
        Controls.Add(btnCancel);
        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new Size(616, 450);
        Name = "SalutationDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Standardanrede";
        Load += SalutationDialog_Load;
        pnlTitleUnknown.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }
}
