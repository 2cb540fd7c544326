using System.Windows.Forms;

namespace WelnoTix.MailClient.IxneVio.UI;

partial class OutlookImportDialog
{
    private System.ComponentModel.IContainer components = null!;
    private Label lblIntro = null!;
    private Label lblSource = null!;
    private ComboBox cboSource = null!;
    private Panel pnlProfiles = null!;
    private Label lblProfiles = null!;
    private CheckedListBox clbProfiles = null!;
    private Label lblProfileHint = null!;
    private GroupBox grpWhat = null!;
    private CheckBox chkSignatures = null!;
    private CheckBox chkQuickParts = null!;
    private CheckBox chkTemplates = null!;
    private CheckBox chkCategories = null!;
    private CheckBox chkRules = null!;
    private CheckBox chkAccounts = null!;
    private CheckBox chkContacts = null!;
    private CheckBox chkAppointments = null!;
    private CheckBox chkFavorites = null!;
    private Button btnScan = null!;
    private Button btnOftFiles = null!;
    private ListView lvItems = null!;
    private ColumnHeader colName = null!;
    private ColumnHeader colKind = null!;
    private ColumnHeader colDetail = null!;
    private ColumnHeader colStatus = null!;
    private ColumnHeader colProfile = null!;
    private Button btnSelectAll = null!;
    private Button btnSelectNone = null!;
    private CheckBox chkOverwrite = null!;
    private ProgressBar progress = null!;
    private Label lblStatus = null!;
    private Button btnImport = null!;
    private Button btnClose = null!;
    private ToolTip toolTip = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components is not null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);

        lblIntro = new Label();
        lblSource = new Label();
        cboSource = new ComboBox();
        pnlProfiles = new Panel();
        lblProfiles = new Label();
        clbProfiles = new CheckedListBox();
        lblProfileHint = new Label();
        grpWhat = new GroupBox();
        chkAccounts = new CheckBox();
        chkSignatures = new CheckBox();
        chkQuickParts = new CheckBox();
        chkTemplates = new CheckBox();
        chkCategories = new CheckBox();
        chkRules = new CheckBox();
        chkContacts = new CheckBox();
        chkAppointments = new CheckBox();
        chkFavorites = new CheckBox();
        btnScan = new Button();
        btnOftFiles = new Button();
        lvItems = new ListView();
        colName = new ColumnHeader();
        colKind = new ColumnHeader();
        colDetail = new ColumnHeader();
        colStatus = new ColumnHeader();
        colProfile = new ColumnHeader();
        btnSelectAll = new Button();
        btnSelectNone = new Button();
        chkOverwrite = new CheckBox();
        progress = new ProgressBar();
        lblStatus = new Label();
        btnImport = new Button();
        btnClose = new Button();

        pnlProfiles.SuspendLayout();
        grpWhat.SuspendLayout();
        SuspendLayout();

        // lblIntro
        lblIntro.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblIntro.Location = new Point(12, 12);
        lblIntro.Name = "lblIntro";
        lblIntro.Size = new Size(736, 34);
        lblIntro.TabIndex = 0;
        lblIntro.Text = "Übernimmt Einstellungen und Inhalte aus Outlook, Thunderbird oder eM Client auf diesem Rechner. Das Programm wird dabei nur gelesen. Wählen Sie das Programm und was eingelesen werden soll, dann die einzelnen Elemente.";

        // lblSource / cboSource
        lblSource.AutoSize = true;
        lblSource.Location = new Point(12, 55);
        lblSource.Name = "lblSource";
        lblSource.Size = new Size(63, 15);
        lblSource.TabIndex = 1;
        lblSource.Text = "&Programm:";

        cboSource.DropDownStyle = ComboBoxStyle.DropDownList;
        cboSource.FormattingEnabled = true;
        cboSource.Location = new Point(96, 51);
        cboSource.Name = "cboSource";
        cboSource.Size = new Size(240, 23);
        cboSource.TabIndex = 2;
        cboSource.SelectedIndexChanged += cboSource_SelectedIndexChanged;
        toolTip.SetToolTip(cboSource, "Programm, aus dem übernommen wird");

        // pnlProfiles (Zeile direkt unter Programm; nur gezeigt, wenn mehrere Profile da sind)
        pnlProfiles.Controls.Add(lblProfiles);
        pnlProfiles.Controls.Add(clbProfiles);
        pnlProfiles.Controls.Add(lblProfileHint);
        pnlProfiles.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        pnlProfiles.Location = new Point(12, 82);
        pnlProfiles.Name = "pnlProfiles";
        pnlProfiles.Size = new Size(736, 68);
        pnlProfiles.TabIndex = 3;

        lblProfiles.AutoSize = true;
        lblProfiles.Location = new Point(0, 4);
        lblProfiles.Name = "lblProfiles";
        lblProfiles.Size = new Size(48, 15);
        lblProfiles.TabIndex = 0;
        lblProfiles.Text = "Prof&ile:";

        clbProfiles.CheckOnClick = true;
        clbProfiles.FormattingEnabled = true;
        clbProfiles.IntegralHeight = false;
        clbProfiles.Location = new Point(84, 0);
        clbProfiles.Name = "clbProfiles";
        clbProfiles.Size = new Size(240, 68);
        clbProfiles.TabIndex = 1;
        toolTip.SetToolTip(clbProfiles, "Profile des Programms, aus denen übernommen wird");

        lblProfileHint.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblProfileHint.Location = new Point(336, 0);
        lblProfileHint.Name = "lblProfileHint";
        lblProfileHint.Size = new Size(400, 68);
        lblProfileHint.TabIndex = 2;
        lblProfileHint.Text = "Was in mehreren Profilen vorkommt (z. B. dasselbe Konto), erscheint nur einmal in der Liste. Outlook wird dazu je Profil kurz unsichtbar gestartet und wieder beendet.";
        lblProfileHint.UseMnemonic = false;

        // grpWhat
        grpWhat.Controls.Add(chkAccounts);
        grpWhat.Controls.Add(chkSignatures);
        grpWhat.Controls.Add(chkQuickParts);
        grpWhat.Controls.Add(chkTemplates);
        grpWhat.Controls.Add(chkCategories);
        grpWhat.Controls.Add(chkRules);
        grpWhat.Controls.Add(chkContacts);
        grpWhat.Controls.Add(chkAppointments);
        grpWhat.Controls.Add(chkFavorites);
        grpWhat.Controls.Add(btnScan);
        grpWhat.Controls.Add(btnOftFiles);
        grpWhat.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        grpWhat.Location = new Point(12, 158);
        grpWhat.Name = "grpWhat";
        grpWhat.Size = new Size(736, 108);
        grpWhat.TabIndex = 4;
        grpWhat.TabStop = false;
        grpWhat.Text = "Aus Outlook einlesen";

        // Spalte 1 oben
        chkAccounts.AutoSize = true;
        chkAccounts.Checked = true;
        chkAccounts.CheckState = CheckState.Checked;
        chkAccounts.Location = new Point(14, 24);
        chkAccounts.Name = "chkAccounts";
        chkAccounts.Size = new Size(165, 19);
        chkAccounts.TabIndex = 0;
        chkAccounts.Text = "K&onten (ohne Kennwörter)";
        chkAccounts.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkAccounts, "E-Mail-Konten übernehmen – die Kennwörter fragt IxneVio später ab");

        // Spalte 1 unten
        chkSignatures.AutoSize = true;
        chkSignatures.Checked = true;
        chkSignatures.CheckState = CheckState.Checked;
        chkSignatures.Location = new Point(14, 49);
        chkSignatures.Name = "chkSignatures";
        chkSignatures.Size = new Size(82, 19);
        chkSignatures.TabIndex = 1;
        chkSignatures.Text = "&Signaturen";
        chkSignatures.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkSignatures, "Signaturen des Programms übernehmen");

        chkQuickParts.AutoSize = true;
        chkQuickParts.Checked = true;
        chkQuickParts.CheckState = CheckState.Checked;
        chkQuickParts.Location = new Point(14, 74);
        chkQuickParts.Name = "chkQuickParts";
        chkQuickParts.Size = new Size(215, 19);
        chkQuickParts.TabIndex = 2;
        chkQuickParts.Text = "Sc&hnellbausteine (als Schnelltexte)";
        chkQuickParts.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkQuickParts, "Schnellbausteine als Schnelltexte übernehmen");

        // Spalte 2
        chkTemplates.AutoSize = true;
        chkTemplates.Checked = true;
        chkTemplates.CheckState = CheckState.Checked;
        chkTemplates.Location = new Point(250, 24);
        chkTemplates.Name = "chkTemplates";
        chkTemplates.Size = new Size(140, 19);
        chkTemplates.TabIndex = 3;
        chkTemplates.Text = "&Vorlagen (.oft)";
        chkTemplates.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkTemplates, "Outlook-Vorlagen (.oft) übernehmen");

        chkCategories.AutoSize = true;
        chkCategories.Checked = true;
        chkCategories.CheckState = CheckState.Checked;
        chkCategories.Location = new Point(250, 49);
        chkCategories.Name = "chkCategories";
        chkCategories.Size = new Size(86, 19);
        chkCategories.TabIndex = 4;
        chkCategories.Text = "&Kategorien";
        chkCategories.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkCategories, "Kategorien samt Farben übernehmen");

        chkRules.AutoSize = true;
        chkRules.Checked = true;
        chkRules.CheckState = CheckState.Checked;
        chkRules.Location = new Point(250, 74);
        chkRules.Name = "chkRules";
        chkRules.Size = new Size(65, 19);
        chkRules.TabIndex = 5;
        chkRules.Text = "&Regeln";
        chkRules.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkRules, "Regeln für eingehende Nachrichten übernehmen");

        // Spalte 3 rechts (Kontakte, Termine, Favoriten) – daneben Weitere .oft…/Einlesen
        chkContacts.AutoSize = true;
        chkContacts.Location = new Point(440, 24);
        chkContacts.Name = "chkContacts";
        chkContacts.Size = new Size(180, 19);
        chkContacts.TabIndex = 6;
        chkContacts.Text = "Kon&takte (lokaler Ordner)";
        chkContacts.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkContacts, "Kontakte aus lokalen Ordnern übernehmen");

        chkAppointments.AutoSize = true;
        chkAppointments.Location = new Point(440, 49);
        chkAppointments.Name = "chkAppointments";
        chkAppointments.Size = new Size(180, 19);
        chkAppointments.TabIndex = 7;
        chkAppointments.Text = "Ka&lender (lokaler Ordner)";
        chkAppointments.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkAppointments, "Termine aus lokalen Kalenderordnern übernehmen");

        chkFavorites.AutoSize = true;
        chkFavorites.Checked = true;
        chkFavorites.CheckState = CheckState.Checked;
        chkFavorites.Location = new Point(440, 74);
        chkFavorites.Name = "chkFavorites";
        chkFavorites.Size = new Size(150, 19);
        chkFavorites.TabIndex = 8;
        chkFavorites.Text = "&Favoriten (Ordner)";
        chkFavorites.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkFavorites, "Favoritenordner übernehmen");

        btnScan.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnScan.Location = new Point(620, 70);
        btnScan.Name = "btnScan";
        btnScan.Size = new Size(104, 27);
        btnScan.TabIndex = 10;
        btnScan.Text = "&Einlesen";
        btnScan.UseVisualStyleBackColor = true;
        btnScan.Click += btnScan_Click;
        toolTip.SetToolTip(btnScan, "Gewählte Profile durchsuchen und die gefundenen Elemente auflisten");

        btnOftFiles.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnOftFiles.Location = new Point(620, 20);
        btnOftFiles.Name = "btnOftFiles";
        btnOftFiles.Size = new Size(104, 27);
        btnOftFiles.TabIndex = 9;
        btnOftFiles.Text = "Weitere .oft…";
        btnOftFiles.UseVisualStyleBackColor = true;
        btnOftFiles.Click += btnOftFiles_Click;
        toolTip.SetToolTip(btnOftFiles, "Weitere Outlook-Vorlagen (.oft) aus Dateien hinzufügen");

        // lvItems
        lvItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lvItems.CheckBoxes = true;
        lvItems.Columns.AddRange([colName, colKind, colDetail, colStatus, colProfile]);
        lvItems.FullRowSelect = true;
        lvItems.Location = new Point(12, 276);
        lvItems.Name = "lvItems";
        lvItems.Size = new Size(736, 268);
        lvItems.TabIndex = 5;
        lvItems.UseCompatibleStateImageBehavior = false;
        lvItems.View = View.Details;
        lvItems.ItemCheck += lvItems_ItemCheck;
        toolTip.SetToolTip(lvItems, "Gefundene Elemente – nur angehakte werden übernommen");

        colName.Text = "Name";
        colName.Width = 200;
        colKind.Text = "Art";
        colKind.Width = 80;
        colDetail.Text = "Details";
        colDetail.Width = 200;
        colStatus.Text = "Status";
        colStatus.Width = 110;
        colProfile.Text = "Profil";
        colProfile.Width = 125;

        // btnSelectAll / btnSelectNone / chkOverwrite
        btnSelectAll.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnSelectAll.Location = new Point(12, 552);
        btnSelectAll.Name = "btnSelectAll";
        btnSelectAll.Size = new Size(80, 27);
        btnSelectAll.TabIndex = 6;
        btnSelectAll.Text = "&Alle";
        btnSelectAll.UseVisualStyleBackColor = true;
        btnSelectAll.Click += btnSelectAll_Click;
        toolTip.SetToolTip(btnSelectAll, "Alle Elemente der Liste anhaken");

        btnSelectNone.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnSelectNone.Location = new Point(98, 552);
        btnSelectNone.Name = "btnSelectNone";
        btnSelectNone.Size = new Size(80, 27);
        btnSelectNone.TabIndex = 7;
        btnSelectNone.Text = "K&eine";
        btnSelectNone.UseVisualStyleBackColor = true;
        btnSelectNone.Click += btnSelectNone_Click;
        toolTip.SetToolTip(btnSelectNone, "Bei allen Elementen der Liste den Haken entfernen");

        chkOverwrite.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        chkOverwrite.AutoSize = true;
        chkOverwrite.Location = new Point(196, 556);
        chkOverwrite.Name = "chkOverwrite";
        chkOverwrite.Size = new Size(280, 19);
        chkOverwrite.TabIndex = 8;
        chkOverwrite.Text = "Vorhandene gleichnamige Elemente e&rsetzen";
        chkOverwrite.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkOverwrite, "Elemente mit gleichem Namen überschreiben statt überspringen");

        // progress / lblStatus / btnImport / btnClose (untere Zeile)
        progress.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        progress.Location = new Point(12, 590);
        progress.Name = "progress";
        progress.Size = new Size(736, 8);
        progress.Style = ProgressBarStyle.Marquee;
        progress.TabIndex = 9;
        progress.Visible = false;

        lblStatus.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lblStatus.AutoEllipsis = true;
        lblStatus.Location = new Point(12, 602);
        lblStatus.Name = "lblStatus";
        lblStatus.Size = new Size(530, 34);
        lblStatus.TabIndex = 10;
        lblStatus.Text = "Bitte „Einlesen“ wählen.";
        lblStatus.UseMnemonic = false;

        btnImport.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnImport.Enabled = false;
        btnImport.Location = new Point(554, 602);
        btnImport.Name = "btnImport";
        btnImport.Size = new Size(100, 27);
        btnImport.TabIndex = 11;
        btnImport.Text = "Ü&bernehmen";
        btnImport.UseVisualStyleBackColor = true;
        btnImport.Click += btnImport_Click;
        toolTip.SetToolTip(btnImport, "Angehakte Elemente übernehmen");

        btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnClose.DialogResult = DialogResult.Cancel;
        btnClose.Location = new Point(660, 602);
        btnClose.Name = "btnClose";
        btnClose.Size = new Size(88, 27);
        btnClose.TabIndex = 12;
        btnClose.Text = "Schließen";
        btnClose.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnClose, "Fenster schließen");

        // Form
        CancelButton = btnClose;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(760, 640);
        Controls.Add(lblIntro);
        Controls.Add(lblSource);
        Controls.Add(cboSource);
        Controls.Add(pnlProfiles);
        Controls.Add(grpWhat);
        Controls.Add(lvItems);
        Controls.Add(btnSelectAll);
        Controls.Add(btnSelectNone);
        Controls.Add(chkOverwrite);
        Controls.Add(progress);
        Controls.Add(lblStatus);
        Controls.Add(btnImport);
        Controls.Add(btnClose);
        MinimizeBox = false;
        MinimumSize = new Size(640, 560);
        Name = "OutlookImportDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Aus anderem Programm importieren";
        FormClosing += OutlookImportDialog_FormClosing;
        Load += OutlookImportDialog_Load;

        pnlProfiles.ResumeLayout(false);
        pnlProfiles.PerformLayout();
        grpWhat.ResumeLayout(false);
        grpWhat.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
