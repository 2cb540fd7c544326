namespace WelnoTix.MailClient.IxneVio.UI;

partial class BookingDialog
{
    private System.ComponentModel.IContainer components = null!;
    private TabControl tabs = null!;
    private TabPage tabGeneral = null!;
    private CheckBox chkEnabled = null!;
    private Label lblSlug = null!;
    private ComboBox cboSlug = null!;
    private Button btnSuggest = null!;
    private Label lblSlugInfo = null!;
    private LinkLabel lnkUrl = null!;
    private Button btnCopyUrl = null!;
    private Label lblTitle = null!;
    private TextBox txtTitle = null!;
    private Label lblOwner = null!;
    private TextBox txtOwner = null!;
    private Label lblDescription = null!;
    private TextBox txtDescription = null!;
    private Label lblAccount = null!;
    private ComboBox cboAccount = null!;
    private Label lblAccountInfo = null!;
    private Label lblNotify = null!;
    private TextBox txtNotify = null!;
    private Label lblStatus = null!;
    private TabPage tabCalendars = null!;
    private Label lblCalendars = null!;
    private CheckedListBox clbCalendars = null!;
    private TabPage tabTypes = null!;
    private Label lblTypes = null!;
    private DataGridView gridTypes = null!;
    private DataGridViewTextBoxColumn colTypeName = null!;
    private DataGridViewTextBoxColumn colTypeMinutes = null!;
    private DataGridViewTextBoxColumn colTypeBuffer = null!;
    private DataGridViewTextBoxColumn colTypeDescription = null!;
    private DataGridViewComboBoxColumn colTypeOnline = null!;
    private DataGridViewTextBoxColumn colTypeLocation = null!;
    private TabPage tabHours = null!;
    private CheckBox chkOwnHours = null!;
    private Label lblHours = null!;
    private DataGridView gridHours = null!;
    private DataGridViewTextBoxColumn colDay = null!;
    private DataGridViewTextBoxColumn colHours = null!;
    private Label lblLead = null!;
    private NumericUpDown numLead = null!;
    private Label lblLeadUnit = null!;
    private Label lblMaxDays = null!;
    private NumericUpDown numMaxDays = null!;
    private Label lblMaxDaysUnit = null!;
    private Label lblStep = null!;
    private ComboBox cboStep = null!;
    private Label lblStepUnit = null!;
    private Button btnOk = null!;
    private Button btnCancel = null!;
    private ToolTip toolTip = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);
        tabs = new TabControl();
        tabGeneral = new TabPage();
        chkEnabled = new CheckBox();
        lblSlug = new Label();
        cboSlug = new ComboBox();
        btnSuggest = new Button();
        lblSlugInfo = new Label();
        lnkUrl = new LinkLabel();
        btnCopyUrl = new Button();
        lblTitle = new Label();
        txtTitle = new TextBox();
        lblOwner = new Label();
        txtOwner = new TextBox();
        lblDescription = new Label();
        txtDescription = new TextBox();
        lblAccount = new Label();
        cboAccount = new ComboBox();
        lblAccountInfo = new Label();
        lblNotify = new Label();
        txtNotify = new TextBox();
        lblStatus = new Label();
        tabCalendars = new TabPage();
        lblCalendars = new Label();
        clbCalendars = new CheckedListBox();
        tabTypes = new TabPage();
        lblTypes = new Label();
        gridTypes = new DataGridView();
        colTypeName = new DataGridViewTextBoxColumn();
        colTypeMinutes = new DataGridViewTextBoxColumn();
        colTypeBuffer = new DataGridViewTextBoxColumn();
        colTypeDescription = new DataGridViewTextBoxColumn();
        colTypeOnline = new DataGridViewComboBoxColumn();
        colTypeLocation = new DataGridViewTextBoxColumn();
        tabHours = new TabPage();
        chkOwnHours = new CheckBox();
        lblHours = new Label();
        gridHours = new DataGridView();
        colDay = new DataGridViewTextBoxColumn();
        colHours = new DataGridViewTextBoxColumn();
        lblLead = new Label();
        numLead = new NumericUpDown();
        lblLeadUnit = new Label();
        lblMaxDays = new Label();
        numMaxDays = new NumericUpDown();
        lblMaxDaysUnit = new Label();
        lblStep = new Label();
        cboStep = new ComboBox();
        lblStepUnit = new Label();
        btnOk = new Button();
        btnCancel = new Button();
        tabs.SuspendLayout();
        tabGeneral.SuspendLayout();
        tabCalendars.SuspendLayout();
        tabTypes.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)gridTypes).BeginInit();
        tabHours.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)gridHours).BeginInit();
        ((System.ComponentModel.ISupportInitialize)numLead).BeginInit();
        ((System.ComponentModel.ISupportInitialize)numMaxDays).BeginInit();
        SuspendLayout();
        //
        // tabs
        //
        tabs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        tabs.Controls.Add(tabGeneral);
        tabs.Controls.Add(tabCalendars);
        tabs.Controls.Add(tabTypes);
        tabs.Controls.Add(tabHours);
        tabs.Location = new Point(12, 12);
        tabs.Name = "tabs";
        tabs.SelectedIndex = 0;
        tabs.Size = new Size(756, 436);
        tabs.TabIndex = 0;
        //
        // tabGeneral
        //
        tabGeneral.Controls.Add(chkEnabled);
        tabGeneral.Controls.Add(lblOwner);
        tabGeneral.Controls.Add(txtOwner);
        tabGeneral.Controls.Add(lblSlug);
        tabGeneral.Controls.Add(cboSlug);
        tabGeneral.Controls.Add(btnSuggest);
        tabGeneral.Controls.Add(lblSlugInfo);
        tabGeneral.Controls.Add(lnkUrl);
        tabGeneral.Controls.Add(btnCopyUrl);
        tabGeneral.Controls.Add(lblTitle);
        tabGeneral.Controls.Add(txtTitle);
        tabGeneral.Controls.Add(lblDescription);
        tabGeneral.Controls.Add(txtDescription);
        tabGeneral.Controls.Add(lblAccount);
        tabGeneral.Controls.Add(cboAccount);
        tabGeneral.Controls.Add(lblAccountInfo);
        tabGeneral.Controls.Add(lblNotify);
        tabGeneral.Controls.Add(txtNotify);
        tabGeneral.Controls.Add(lblStatus);
        tabGeneral.Location = new Point(4, 24);
        tabGeneral.Name = "tabGeneral";
        tabGeneral.Padding = new Padding(3);
        tabGeneral.Size = new Size(588, 408);
        tabGeneral.TabIndex = 0;
        tabGeneral.Text = "Buchungsseite";
        tabGeneral.UseVisualStyleBackColor = true;
        //
        // chkEnabled
        //
        chkEnabled.Location = new Point(12, 12);
        chkEnabled.Name = "chkEnabled";
        chkEnabled.Size = new Size(560, 24);
        chkEnabled.TabIndex = 0;
        chkEnabled.Text = "Buchungsseite &aktivieren – Kunden können Termine anfragen";
        chkEnabled.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkEnabled, "Buchungsseite einschalten, damit Kunden dort Termine anfragen können");
        //
        // lblSlug
        //
        lblSlug.Location = new Point(12, 78);
        lblSlug.Name = "lblSlug";
        lblSlug.Size = new Size(122, 23);
        lblSlug.TabIndex = 3;
        lblSlug.Text = "A&dresse:";
        lblSlug.TextAlign = ContentAlignment.MiddleLeft;
        //
        // cboSlug
        //
        cboSlug.DropDownStyle = ComboBoxStyle.DropDownList;
        cboSlug.FormattingEnabled = true;
        cboSlug.Location = new Point(140, 78);
        cboSlug.Name = "cboSlug";
        cboSlug.Size = new Size(200, 23);
        cboSlug.TabIndex = 4;
        toolTip.SetToolTip(cboSlug, "Adresse Ihrer Buchungsseite – aus den Vorschlägen wählen");
        cboSlug.SelectedIndexChanged += cboSlug_SelectedIndexChanged;
        //
        // btnSuggest
        //
        btnSuggest.Location = new Point(346, 77);
        btnSuggest.Name = "btnSuggest";
        btnSuggest.Size = new Size(96, 25);
        btnSuggest.TabIndex = 5;
        btnSuggest.Text = "&Vorschläge";
        btnSuggest.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnSuggest, "Freie Adressen zu Ihrem Namen beim Terminserver erfragen");
        btnSuggest.Click += btnSuggest_Click;
        //
        // lblSlugInfo
        //
        lblSlugInfo.ForeColor = SystemColors.GrayText;
        lblSlugInfo.Location = new Point(140, 104);
        lblSlugInfo.Name = "lblSlugInfo";
        lblSlugInfo.Size = new Size(432, 18);
        lblSlugInfo.TabIndex = 6;
        lblSlugInfo.Text = "Die Adresse wird aus Ihrem Namen gebildet.";
        //
        // lnkUrl
        //
        lnkUrl.AutoEllipsis = true;
        lnkUrl.Location = new Point(140, 124);
        lnkUrl.Name = "lnkUrl";
        lnkUrl.Size = new Size(330, 20);
        lnkUrl.TabIndex = 7;
        lnkUrl.TabStop = true;
        lnkUrl.Text = "https://appointments.example/";
        toolTip.SetToolTip(lnkUrl, "Buchungsseite im Browser öffnen");
        lnkUrl.LinkClicked += lnkUrl_LinkClicked;
        //
        // btnCopyUrl
        //
        btnCopyUrl.Location = new Point(476, 120);
        btnCopyUrl.Name = "btnCopyUrl";
        btnCopyUrl.Size = new Size(96, 27);
        btnCopyUrl.TabIndex = 8;
        btnCopyUrl.Text = "Link &kopieren";
        btnCopyUrl.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCopyUrl, "Link zur Buchungsseite in die Zwischenablage kopieren");
        btnCopyUrl.Click += btnCopyUrl_Click;
        //
        // lblTitle
        //
        lblTitle.Location = new Point(12, 156);
        lblTitle.Name = "lblTitle";
        lblTitle.Size = new Size(122, 23);
        lblTitle.TabIndex = 9;
        lblTitle.Text = "Über&schrift:";
        lblTitle.TextAlign = ContentAlignment.MiddleLeft;
        //
        // txtTitle
        //
        txtTitle.Location = new Point(140, 156);
        txtTitle.MaxLength = 200;
        txtTitle.Name = "txtTitle";
        txtTitle.Size = new Size(432, 23);
        txtTitle.TabIndex = 10;
        toolTip.SetToolTip(txtTitle, "Überschrift, die Kunden auf der Buchungsseite sehen");
        //
        // lblOwner
        //
        lblOwner.Location = new Point(12, 46);
        lblOwner.Name = "lblOwner";
        lblOwner.Size = new Size(122, 23);
        lblOwner.TabIndex = 1;
        lblOwner.Text = "&Ihr Name:";
        lblOwner.TextAlign = ContentAlignment.MiddleLeft;
        //
        // txtOwner
        //
        txtOwner.Location = new Point(140, 46);
        txtOwner.MaxLength = 200;
        txtOwner.Name = "txtOwner";
        txtOwner.Size = new Size(432, 23);
        txtOwner.TabIndex = 2;
        toolTip.SetToolTip(txtOwner, "Ihr Name, wie ihn Kunden auf der Buchungsseite sehen");
        txtOwner.Leave += txtOwner_Leave;
        //
        // lblDescription
        //
        lblDescription.Location = new Point(12, 188);
        lblDescription.Name = "lblDescription";
        lblDescription.Size = new Size(122, 23);
        lblDescription.TabIndex = 11;
        lblDescription.Text = "&Einleitung:";
        lblDescription.TextAlign = ContentAlignment.MiddleLeft;
        //
        // txtDescription
        //
        txtDescription.AcceptsReturn = true;
        txtDescription.Location = new Point(140, 188);
        txtDescription.MaxLength = 4000;
        txtDescription.Multiline = true;
        txtDescription.Name = "txtDescription";
        txtDescription.ScrollBars = ScrollBars.Vertical;
        txtDescription.Size = new Size(432, 60);
        txtDescription.TabIndex = 12;
        toolTip.SetToolTip(txtDescription, "Einleitender Text auf der Buchungsseite");
        //
        // lblAccount
        //
        lblAccount.Location = new Point(12, 258);
        lblAccount.Name = "lblAccount";
        lblAccount.Size = new Size(122, 23);
        lblAccount.TabIndex = 13;
        lblAccount.Text = "Ein&tragen in:";
        lblAccount.TextAlign = ContentAlignment.MiddleLeft;
        //
        // cboAccount
        //
        cboAccount.DropDownStyle = ComboBoxStyle.DropDownList;
        cboAccount.FormattingEnabled = true;
        cboAccount.Location = new Point(140, 258);
        cboAccount.Name = "cboAccount";
        cboAccount.Size = new Size(432, 23);
        cboAccount.TabIndex = 14;
        toolTip.SetToolTip(cboAccount, "Konto, in dessen Kalender neue Anfragen „mit Vorbehalt“ eingetragen werden");
        //
        // lblAccountInfo
        //
        lblAccountInfo.ForeColor = SystemColors.GrayText;
        lblAccountInfo.Location = new Point(140, 284);
        lblAccountInfo.Name = "lblAccountInfo";
        lblAccountInfo.Size = new Size(432, 34);
        lblAccountInfo.TabIndex = 15;
        lblAccountInfo.Text = "Neue Anfragen erscheinen „mit Vorbehalt“ im Kalender für neue Termine dieses Kontos (Kontoeinstellungen).";
        //
        // lblNotify
        //
        lblNotify.Location = new Point(12, 322);
        lblNotify.Name = "lblNotify";
        lblNotify.Size = new Size(122, 23);
        lblNotify.TabIndex = 16;
        lblNotify.Text = "Benachrichti&gung an:";
        lblNotify.TextAlign = ContentAlignment.MiddleLeft;
        //
        // txtNotify
        //
        txtNotify.Location = new Point(140, 322);
        txtNotify.MaxLength = 254;
        txtNotify.Name = "txtNotify";
        txtNotify.Size = new Size(432, 23);
        txtNotify.TabIndex = 17;
        toolTip.SetToolTip(txtNotify, "E-Mail-Adresse, die über neue Anfragen benachrichtigt wird");
        //
        // lblStatus
        //
        lblStatus.ForeColor = SystemColors.GrayText;
        lblStatus.Location = new Point(12, 356);
        lblStatus.Name = "lblStatus";
        lblStatus.Size = new Size(560, 44);
        lblStatus.TabIndex = 18;
        //
        // tabCalendars
        //
        tabCalendars.Controls.Add(lblCalendars);
        tabCalendars.Controls.Add(clbCalendars);
        tabCalendars.Location = new Point(4, 24);
        tabCalendars.Name = "tabCalendars";
        tabCalendars.Padding = new Padding(3);
        tabCalendars.Size = new Size(588, 408);
        tabCalendars.TabIndex = 1;
        tabCalendars.Text = "Kalender";
        tabCalendars.UseVisualStyleBackColor = true;
        //
        // lblCalendars
        //
        lblCalendars.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblCalendars.Location = new Point(12, 12);
        lblCalendars.Name = "lblCalendars";
        lblCalendars.Size = new Size(560, 36);
        lblCalendars.TabIndex = 0;
        lblCalendars.Text = "Termine aus diesen Kalendern belegen die Zeit. Kunden sehen nur „belegt“ – Betreff, Ort und Teilnehmer werden nicht übertragen. Termine mit „Frei“ zählen nicht.";
        //
        // clbCalendars
        //
        clbCalendars.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        clbCalendars.CheckOnClick = true;
        clbCalendars.FormattingEnabled = true;
        clbCalendars.IntegralHeight = false;
        clbCalendars.Location = new Point(12, 54);
        clbCalendars.Name = "clbCalendars";
        clbCalendars.Size = new Size(560, 340);
        clbCalendars.TabIndex = 1;
        toolTip.SetToolTip(clbCalendars, "Kalender, deren Termine die Zeit auf der Buchungsseite belegen");
        //
        // tabTypes
        //
        tabTypes.Controls.Add(lblTypes);
        tabTypes.Controls.Add(gridTypes);
        tabTypes.Location = new Point(4, 24);
        tabTypes.Name = "tabTypes";
        tabTypes.Padding = new Padding(3);
        tabTypes.Size = new Size(748, 408);
        tabTypes.TabIndex = 2;
        tabTypes.Text = "Terminarten";
        tabTypes.UseVisualStyleBackColor = true;
        //
        // lblTypes
        //
        lblTypes.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblTypes.Location = new Point(12, 12);
        lblTypes.Name = "lblTypes";
        lblTypes.Size = new Size(720, 36);
        lblTypes.TabIndex = 0;
        lblTypes.Text = "Kunden wählen zuerst die Terminart. Puffer = freie Zeit vor und nach dem Termin. Eine neue Zeile legt eine Terminart an, Entf löscht sie.";
        //
        // gridTypes
        //
        gridTypes.AllowUserToResizeRows = false;
        gridTypes.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        gridTypes.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        gridTypes.BackgroundColor = SystemColors.Window;
        gridTypes.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        gridTypes.Columns.AddRange(new DataGridViewColumn[] { colTypeName, colTypeMinutes, colTypeBuffer, colTypeOnline, colTypeLocation, colTypeDescription });
        gridTypes.Location = new Point(12, 54);
        gridTypes.Name = "gridTypes";
        gridTypes.RowHeadersWidth = 24;
        gridTypes.Size = new Size(720, 340);
        gridTypes.TabIndex = 1;
        gridTypes.DefaultValuesNeeded += gridTypes_DefaultValuesNeeded;
        //
        // colTypeName
        //
        colTypeName.FillWeight = 24F;
        colTypeName.HeaderText = "Name";
        colTypeName.MaxInputLength = 100;
        colTypeName.Name = "colTypeName";
        colTypeName.ToolTipText = "Name der Terminart, den Kunden zuerst wählen";
        //
        // colTypeMinutes
        //
        colTypeMinutes.FillWeight = 10F;
        colTypeMinutes.HeaderText = "Dauer (Min.)";
        colTypeMinutes.MaxInputLength = 4;
        colTypeMinutes.Name = "colTypeMinutes";
        colTypeMinutes.ToolTipText = "Dauer des Termins in Minuten";
        //
        // colTypeBuffer
        //
        colTypeBuffer.FillWeight = 10F;
        colTypeBuffer.HeaderText = "Puffer (Min.)";
        colTypeBuffer.MaxInputLength = 4;
        colTypeBuffer.Name = "colTypeBuffer";
        colTypeBuffer.ToolTipText = "Freie Zeit vor und nach dem Termin in Minuten";
        //
        // colTypeOnline
        //
        colTypeOnline.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
        colTypeOnline.FillWeight = 22F;
        colTypeOnline.FlatStyle = FlatStyle.Flat;
        colTypeOnline.HeaderText = "Art";
        colTypeOnline.Name = "colTypeOnline";
        colTypeOnline.ToolTipText = "Vor Ort, Online-Besprechung oder Fernwartung";
        //
        // colTypeLocation
        //
        colTypeLocation.FillWeight = 20F;
        colTypeLocation.HeaderText = "Ort";
        colTypeLocation.MaxInputLength = 200;
        colTypeLocation.Name = "colTypeLocation";
        colTypeLocation.ToolTipText = "Ort des Termins";
        //
        // colTypeDescription
        //
        colTypeDescription.FillWeight = 24F;
        colTypeDescription.HeaderText = "Beschreibung";
        colTypeDescription.MaxInputLength = 500;
        colTypeDescription.Name = "colTypeDescription";
        colTypeDescription.ToolTipText = "Beschreibung, die Kunden zur Terminart sehen";
        //
        // tabHours
        //
        tabHours.Controls.Add(chkOwnHours);
        tabHours.Controls.Add(lblHours);
        tabHours.Controls.Add(gridHours);
        tabHours.Controls.Add(lblLead);
        tabHours.Controls.Add(numLead);
        tabHours.Controls.Add(lblLeadUnit);
        tabHours.Controls.Add(lblMaxDays);
        tabHours.Controls.Add(numMaxDays);
        tabHours.Controls.Add(lblMaxDaysUnit);
        tabHours.Controls.Add(lblStep);
        tabHours.Controls.Add(cboStep);
        tabHours.Controls.Add(lblStepUnit);
        tabHours.Location = new Point(4, 24);
        tabHours.Name = "tabHours";
        tabHours.Padding = new Padding(3);
        tabHours.Size = new Size(588, 408);
        tabHours.TabIndex = 3;
        tabHours.Text = "Buchungszeiten";
        tabHours.UseVisualStyleBackColor = true;
        //
        // chkOwnHours
        //
        chkOwnHours.AutoSize = true;
        chkOwnHours.Location = new Point(12, 12);
        chkOwnHours.Name = "chkOwnHours";
        chkOwnHours.Size = new Size(420, 19);
        chkOwnHours.TabIndex = 0;
        chkOwnHours.Text = "&Eigene Buchungszeiten (sonst gilt die Arbeitszeit aus Optionen → Kalender)";
        chkOwnHours.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkOwnHours, "Eigene buchbare Zeiten statt der Arbeitszeit aus den Optionen verwenden");
        chkOwnHours.CheckedChanged += chkOwnHours_CheckedChanged;
        //
        // lblHours
        //
        lblHours.Location = new Point(12, 38);
        lblHours.Name = "lblHours";
        lblHours.Size = new Size(560, 36);
        lblHours.TabIndex = 0;
        lblHours.Text = "Buchbare Zeiten je Wochentag, z. B. „08:00-12:00, 13:00-17:00“. Leer = an diesem Tag keine Termine.";
        //
        // gridHours
        //
        gridHours.AllowUserToAddRows = false;
        gridHours.AllowUserToDeleteRows = false;
        gridHours.AllowUserToResizeRows = false;
        gridHours.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        gridHours.BackgroundColor = SystemColors.Window;
        gridHours.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        gridHours.Columns.AddRange(new DataGridViewColumn[] { colDay, colHours });
        gridHours.Location = new Point(12, 78);
        gridHours.Name = "gridHours";
        gridHours.RowHeadersVisible = false;
        gridHours.Size = new Size(560, 200);
        gridHours.TabIndex = 1;
        //
        // colDay
        //
        colDay.FillWeight = 25F;
        colDay.HeaderText = "Tag";
        colDay.Name = "colDay";
        colDay.ReadOnly = true;
        colDay.SortMode = DataGridViewColumnSortMode.NotSortable;
        colDay.ToolTipText = "Wochentag";
        //
        // colHours
        //
        colHours.FillWeight = 75F;
        colHours.HeaderText = "Zeiten";
        colHours.MaxInputLength = 200;
        colHours.Name = "colHours";
        colHours.SortMode = DataGridViewColumnSortMode.NotSortable;
        colHours.ToolTipText = "Buchbare Zeiten, z. B. „08:00-12:00, 13:00-17:00“ – leer = keine Termine";
        //
        // lblLead
        //
        lblLead.Location = new Point(12, 294);
        lblLead.Name = "lblLead";
        lblLead.Size = new Size(122, 23);
        lblLead.TabIndex = 2;
        lblLead.Text = "&Frühestens:";
        lblLead.TextAlign = ContentAlignment.MiddleLeft;
        //
        // numLead
        //
        numLead.Location = new Point(140, 294);
        numLead.Maximum = new decimal(new int[] { 2160, 0, 0, 0 });
        numLead.Name = "numLead";
        numLead.Size = new Size(70, 23);
        numLead.TabIndex = 3;
        toolTip.SetToolTip(numLead, "Wie viele Stunden im Voraus ein Termin frühestens gebucht werden kann");
        //
        // lblLeadUnit
        //
        lblLeadUnit.Location = new Point(216, 294);
        lblLeadUnit.Name = "lblLeadUnit";
        lblLeadUnit.Size = new Size(250, 23);
        lblLeadUnit.TabIndex = 4;
        lblLeadUnit.Text = "Stunden im Voraus";
        lblLeadUnit.TextAlign = ContentAlignment.MiddleLeft;
        //
        // lblMaxDays
        //
        lblMaxDays.Location = new Point(12, 326);
        lblMaxDays.Name = "lblMaxDays";
        lblMaxDays.Size = new Size(122, 23);
        lblMaxDays.TabIndex = 5;
        lblMaxDays.Text = "&Höchstens:";
        lblMaxDays.TextAlign = ContentAlignment.MiddleLeft;
        //
        // numMaxDays
        //
        numMaxDays.Location = new Point(140, 326);
        numMaxDays.Maximum = new decimal(new int[] { 400, 0, 0, 0 });
        numMaxDays.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        numMaxDays.Name = "numMaxDays";
        numMaxDays.Size = new Size(70, 23);
        numMaxDays.TabIndex = 6;
        numMaxDays.Value = new decimal(new int[] { 60, 0, 0, 0 });
        toolTip.SetToolTip(numMaxDays, "Wie viele Tage im Voraus ein Termin höchstens gebucht werden kann");
        //
        // lblMaxDaysUnit
        //
        lblMaxDaysUnit.Location = new Point(216, 326);
        lblMaxDaysUnit.Name = "lblMaxDaysUnit";
        lblMaxDaysUnit.Size = new Size(250, 23);
        lblMaxDaysUnit.TabIndex = 7;
        lblMaxDaysUnit.Text = "Tage im Voraus";
        lblMaxDaysUnit.TextAlign = ContentAlignment.MiddleLeft;
        //
        // lblStep
        //
        lblStep.Location = new Point(12, 358);
        lblStep.Name = "lblStep";
        lblStep.Size = new Size(122, 23);
        lblStep.TabIndex = 8;
        lblStep.Text = "Beginn a&lle:";
        lblStep.TextAlign = ContentAlignment.MiddleLeft;
        //
        // cboStep
        //
        cboStep.DropDownStyle = ComboBoxStyle.DropDownList;
        cboStep.FormattingEnabled = true;
        cboStep.Items.AddRange(new object[] { "15", "30", "60" });
        cboStep.Location = new Point(140, 358);
        cboStep.Name = "cboStep";
        cboStep.Size = new Size(70, 23);
        cboStep.TabIndex = 9;
        toolTip.SetToolTip(cboStep, "In welchem Abstand mögliche Terminbeginne angeboten werden");
        //
        // lblStepUnit
        //
        lblStepUnit.Location = new Point(216, 358);
        lblStepUnit.Name = "lblStepUnit";
        lblStepUnit.Size = new Size(250, 23);
        lblStepUnit.TabIndex = 10;
        lblStepUnit.Text = "Minuten";
        lblStepUnit.TextAlign = ContentAlignment.MiddleLeft;
        //
        // btnOk
        //
        btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOk.Location = new Point(586, 458);
        btnOk.Name = "btnOk";
        btnOk.Size = new Size(88, 27);
        btnOk.TabIndex = 1;
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnOk, "Eingaben übernehmen und Fenster schließen");
        btnOk.Click += btnOk_Click;
        //
        // btnCancel
        //
        btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(680, 458);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(88, 27);
        btnCancel.TabIndex = 2;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCancel, "Fenster schließen, ohne Änderungen zu übernehmen");
        //
        // BookingDialog
        //
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(780, 497);
        Controls.Add(tabs);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);
        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new Size(796, 536);
        Name = "BookingDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Terminvereinbarung";
        Load += BookingDialog_Load;
        tabs.ResumeLayout(false);
        tabGeneral.ResumeLayout(false);
        tabGeneral.PerformLayout();
        tabCalendars.ResumeLayout(false);
        tabTypes.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)gridTypes).EndInit();
        tabHours.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)gridHours).EndInit();
        ((System.ComponentModel.ISupportInitialize)numLead).EndInit();
        ((System.ComponentModel.ISupportInitialize)numMaxDays).EndInit();
        ResumeLayout(false);
    }
}
