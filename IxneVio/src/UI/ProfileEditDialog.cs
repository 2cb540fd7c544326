/*
 * A modal form edits one MailProfile: its name, whether its data lives in a local data file or in
 * a MongoDB database, and where its templates are stored. OnLoad copies the profile into the
 * controls. While the name is typed, the file path and database name follow it as suggestions
 * until the user overwrites them. Template settings are edited on the private copy
 * _templateSettings. btnOk_Click validates the chosen storage kind and only then writes into the
 * profile and sets DialogResult to OK, so Cancel leaves the profile unchanged.
 */
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;
using MongoDB.Driver;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Dialog to create or edit a mail profile (name and storage location).
/// </summary>
public class ProfileEditDialog : Form
{
    /// <summary>
    /// Null when the parameterless constructor is used; OnLoad then fills nothing and OK does
    /// nothing.
    /// </summary>
    private readonly MailProfile? _profile;
    /// <summary>
    /// Set while OnLoad fills the controls, so txtName_TextChanged ignores the text set during
    /// loading.
    /// </summary>
    private bool _loading;
    private System.ComponentModel.IContainer? components;
    private Label lblName = null!;
    private TextBox txtName = null!;
    private GroupBox grpStorage = null!;
    private RadioButton rbFile = null!;
    private Label lblFile = null!;
    private TextBox txtFile = null!;
    private Button btnBrowse = null!;
    private RadioButton rbMongo = null!;
    private Label lblConnection = null!;
    private TextBox txtConnection = null!;
    private Label lblDatabase = null!;
    private TextBox txtDatabase = null!;
    private Button btnTest = null!;
    private Label lblTestResult = null!;
    private Label lblHint = null!;
    private GroupBox grpTemplates = null!;
    private Label lblTemplates = null!;
    private Button btnTemplates = null!;
    private Button btnOk = null!;
    private Button btnCancel = null!;
    private ToolTip toolTip = null!;
    /// <summary>
    /// Working copy of the template settings; copied into _profile only when OK passes validation.
    /// </summary>
    private readonly MailProfile _templateSettings = new();
    /// <summary>
    /// Last suggested path and database name; a field still equal to its suggestion counts as not
    /// edited by the user and keeps following the name.
    /// </summary>
    private string _suggestedFile = string.Empty;
    private string _suggestedDatabase = string.Empty;

    public ProfileEditDialog()
    {
        InitializeComponent();
        // Runs after InitializeComponent so the controls it is applied to already exist.
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <summary>
    /// Chains to the parameterless constructor so the controls are built before the profile is
    /// stored.
    /// </summary>
    public ProfileEditDialog(MailProfile profile) : this()
    {
        _profile = profile;
    }

    /// <summary>Shows the dialog for the given profile (new or existing). Returns <c>true</c> if the profile was changed.</summary>
    public static bool Edit(IWin32Window? owner, MailProfile profile)
    {
        using ProfileEditDialog dialog = new(profile);
        // Without an owner there is no parent for the designer's CenterParent, so the dialog is
        // centered on screen; the result is true only when btnOk_Click set DialogResult.OK.
        if (owner == null)
        {
            dialog.StartPosition = FormStartPosition.CenterScreen;
        }

        return dialog.ShowDialog(owner) == DialogResult.OK;
    }

    /// <summary>Suggests a database name for the given profile name.</summary>
    public static string SuggestDatabase(string profileName)
    {
        // Keeps only ASCII letters and digits, e.g. "Büro 2" gives "IxneVio_Bro2"; a name
        // with none of these falls back to the localized default word.
        string slug = new(profileName.Where(c => c < 128 && char.IsLetterOrDigit(c)).ToArray());
        return "IxneVio_" + (slug.Length == 0 ? L.T("Profil") : slug);
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (_profile == null) return;

        _loading = true;
        MailProfile p = _profile;
        Text = string.IsNullOrWhiteSpace(p.Name) ? L.T("Neues Profil") : L.T("Profil – ") + p.Name;
        _suggestedFile = ProfileManager.SuggestFilePath(p.Name);
        _suggestedDatabase = SuggestDatabase(p.Name);
        txtName.Text = p.Name;
        // Empty profile fields fall back to the name-based suggestions, or to the connection
        // string in the application defaults.
        txtFile.Text = string.IsNullOrWhiteSpace(p.FilePath) ? _suggestedFile : p.FilePath;
        string connection = p.MongoConnectionString;
        txtConnection.Text = string.IsNullOrWhiteSpace(connection) ? AppSettings.Load().Defaults.MongoConnectionString : connection;
        txtDatabase.Text = string.IsNullOrWhiteSpace(p.MongoDatabase) ? _suggestedDatabase : p.MongoDatabase;
        rbFile.Checked = p.Storage == StorageKind.File;
        rbMongo.Checked = p.Storage == StorageKind.MongoDb;
        // Template settings go into the working copy, not straight into the profile.
        _templateSettings.CopyTemplateSettingsFrom(p);
        lblTemplates.Text = _templateSettings.TemplateStorageDescription;
        _loading = false;
        // Called explicitly because CheckedChanged fires only on a change; if Storage is neither
        // kind, both radios stay unchecked and the MongoDB controls end up enabled.
        UpdateEnabled();
        ActiveControl = txtName;
        txtName.SelectAll();
    }

    /// <summary>
    /// File controls are enabled only in file mode; connection, database and test controls only
    /// otherwise; the test result is hidden in file mode.
    /// </summary>
    private void UpdateEnabled()
    {
        bool file = rbFile.Checked;
        lblFile.Enabled = txtFile.Enabled = btnBrowse.Enabled = file;
        lblConnection.Enabled = txtConnection.Enabled = lblDatabase.Enabled = txtDatabase.Enabled = btnTest.Enabled = !file;
        lblTestResult.Visible = !file;
    }

    private void txtName_TextChanged(object? sender, EventArgs e)
    {
        if (_loading) return;
        string name = txtName.Text.Trim();
        string file = ProfileManager.SuggestFilePath(name);
        // A suggestion is replaced only if the field still holds it: with "IxneVio_Alt" shown and
        // the name changed to "Neu", the database field becomes "IxneVio_Neu", but a typed
        // "Archiv" stays. Paths compare ignoring case, database names exactly.
        if (string.Equals(txtFile.Text, _suggestedFile, StringComparison.OrdinalIgnoreCase))
        {
            txtFile.Text = file;
        }
        // Stored even when not applied, so a field the user later sets back to the suggestion
        // follows the name again.
        _suggestedFile = file;

        string database = SuggestDatabase(name);
        if (txtDatabase.Text == _suggestedDatabase)
        {
            txtDatabase.Text = database;
        }
        _suggestedDatabase = database;
    }

    /// <summary>
    /// Shared by both radio buttons.
    /// </summary>
    private void rbStorage_CheckedChanged(object? sender, EventArgs e)
    {
        UpdateEnabled();
    }

    private void btnTemplates_Click(object? sender, EventArgs e)
    {
        // Passes the unsaved name, storage kind and connection into the copy so the template
        // dialog sees the current entries.
        _templateSettings.Name = txtName.Text.Trim();
        _templateSettings.Storage = rbMongo.Checked ? StorageKind.MongoDb : StorageKind.File;
        _templateSettings.MongoConnectionString = txtConnection.Text.Trim();

        if (TemplateStorageDialog.Edit(this, _templateSettings))
        {
            lblTemplates.Text = _templateSettings.TemplateStorageDescription;
        }
    }

    private void btnBrowse_Click(object? sender, EventArgs e)
    {
        string path = txtFile.Text.Trim();
        string folder;
        try
        {
            // A malformed path throws ArgumentException; the browse then starts in the data
            // folder.
            folder = Path.GetDirectoryName(path) ?? string.Empty;
        }
        catch (ArgumentException)
        {
            folder = string.Empty;
        }
        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
        {
            folder = ProfileManager.DataFolder;
            // Created so the save dialog can open in it.
            Directory.CreateDirectory(folder);
        }

        using SaveFileDialog dialog = new()
        {
            Title = L.T("Datendatei auswählen oder neu anlegen"),
            Filter = L.T("IxneVio-Datendatei (*.dcmd)|*.dcmd"),
            DefaultExt = "dcmd",
            AddExtension = true,
            OverwritePrompt = false,
            CheckFileExists = false,
            InitialDirectory = folder,
            FileName = Path.GetFileName(path)
        };
        if (dialog.ShowDialog(this) == DialogResult.OK)
        {
            txtFile.Text = dialog.FileName;
        }
    }

    /// <summary>
    /// async void event handler; every failure is caught below and shown in lblTestResult instead
    /// of being thrown.
    /// </summary>
    private async void btnTest_Click(object? sender, EventArgs e)
    {
        string connection = txtConnection.Text.Trim();
        string database = txtDatabase.Text.Trim();
        if (connection.Length == 0 || database.Length == 0)
        {
            ShowTestResult(L.T("Bitte Verbindung und Datenbank angeben."), false);
            return;
        }

        // Disabled so a second test cannot start while one is running.
        btnTest.Enabled = false;
        UseWaitCursor = true;
        lblTestResult.ForeColor = Theme.TextMuted;
        lblTestResult.Text = L.T("Verbindung wird geprüft …");
        try
        {
            // Initialization runs on a worker thread with its own 15-second token; the store is
            // disposed whether or not it succeeds.
            Task test = Task.Run(async () =>
            {
                MongoMailStore store = new(connection, database);
                try
                {
                    using CancellationTokenSource cts = new(TimeSpan.FromSeconds(15));
                    await store.InitializeAsync(cts.Token).ConfigureAwait(false);
                }
                finally
                {
                    store.Dispose();
                }
            });
            // Observes the exception of a test that faults after the 20-second wait below has
            // already given up on it.
            _ = test.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
            // The outer 20-second limit ends the wait even if the inner token does not stop
            // InitializeAsync.
            if (await Task.WhenAny(test, Task.Delay(TimeSpan.FromSeconds(20))) != test)
            {
                throw new TimeoutException(L.T("Der Server hat innerhalb von 20 Sekunden nicht geantwortet."));
            }
            // Rethrows the test's exception if it faulted.
            await test;
            ShowTestResult(L.T("Verbindung erfolgreich – die Datenbank „{0}“ ist bereit.", database), true);
        }
        catch (Exception ex)
        {
            // GetBaseException reports the innermost cause rather than a wrapper.
            ShowTestResult(L.T("Verbindung fehlgeschlagen: ") + ex.GetBaseException().Message, false);
        }
        finally
        {
            // The form may have been closed during the await.
            if (!IsDisposed)
            {
                UseWaitCursor = false;
                // Re-enabled only if MongoDB is still selected, since the radios can change during
                // the test.
                btnTest.Enabled = rbMongo.Checked;
            }
        }
    }

    private void ShowTestResult(string text, bool ok)
    {
        if (IsDisposed) return;
        lblTestResult.ForeColor = ok ? Theme.Accent : Theme.Danger;
        lblTestResult.Text = text;
    }

    private void btnOk_Click(object? sender, EventArgs e)
    {
        // Without a profile the click does nothing and the dialog stays open.
        if (_profile == null)
        {
            return;
        }

        string name = txtName.Text.Trim();
        if (name.Length == 0)
        {
            DialogHelper.Warn(this, L.T("Bitte einen Namen für das Profil eingeben."), txtName);
            return;
        }

        string file = string.Empty;
        string connection = txtConnection.Text.Trim();
        string database = txtDatabase.Text.Trim();
        if (rbFile.Checked)
        {
            file = txtFile.Text.Trim();
            if (file.Length == 0)
            {
                DialogHelper.Warn(this, L.T("Bitte den Pfad der Datendatei angeben."), txtFile);
                return;
            }
            try
            {
                // ".dcmd" is added only when there is no extension; the full path resolves
                // relative entries, and the folder is created now so that a bad path shows this
                // warning and the dialog stays open.
                if (!Path.HasExtension(file)) file += ".dcmd";
                file = Path.GetFullPath(file);
                Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            }
            catch (Exception ex)
            {
                DialogHelper.Warn(this, L.T("Der Pfad der Datendatei ist ungültig oder nicht erreichbar:") + Environment.NewLine + ex.Message, txtFile);
                return;
            }
        }
        else
        {
            if (connection.Length == 0)
            {
                DialogHelper.Warn(this, "Bitte die MongoDB-Verbindungszeichenfolge angeben (z. B. mongodb://server:27017).", txtConnection);
                return;
            }
            try
            {
                // Only parses the string; a malformed string throws here and no server is
                // contacted.
                _ = new MongoUrl(connection);
            }
            catch (Exception ex)
            {
                DialogHelper.Warn(this, L.T("Die Verbindungszeichenfolge ist ungültig:") + Environment.NewLine + ex.Message, txtConnection);
                return;
            }
            // Rejects empty names, names over 63 characters and the listed characters, e.g.
            // "mail.db" because of the dot.
            if (database.Length == 0 || database.Length > 63 || database.IndexOfAny(@"/\. ""$*<>:|?".ToCharArray()) >= 0)
            {
                DialogHelper.Warn(this, L.T("Bitte einen gültigen Datenbanknamen angeben (höchstens 63 Zeichen, ohne Leerzeichen und ohne / \\ . \" $ * < > : | ?)."), txtDatabase);
                return;
            }
        }

        // Only the selected storage's fields are overwritten; the other kind's path or connection
        // values stay in the profile.
        _profile.Name = name;
        _profile.CopyTemplateSettingsFrom(_templateSettings);
        _profile.Storage = rbFile.Checked ? StorageKind.File : StorageKind.MongoDb;
        if (rbFile.Checked)
        {
            _profile.FilePath = file;
        }
        else
        {
            _profile.MongoConnectionString = connection;
            _profile.MongoDatabase = database;
        }
        // Setting DialogResult closes the modal dialog, and Edit then returns true.
        DialogResult = DialogResult.OK;
    }

    protected override void Dispose(bool disposing)
    {
        // components owns the tooltip and disposes it.
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout and wires the handlers. AcceptButton routes Enter through btnOk_Click's
    /// validation, while btnCancel closes through its own DialogResult without any handler.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);
        lblName = new Label();
        txtName = new TextBox();
        grpStorage = new GroupBox();
        rbFile = new RadioButton();
        lblFile = new Label();
        txtFile = new TextBox();
        btnBrowse = new Button();
        rbMongo = new RadioButton();
        lblConnection = new Label();
        txtConnection = new TextBox();
        lblDatabase = new Label();
        txtDatabase = new TextBox();
        btnTest = new Button();
        lblTestResult = new Label();
        lblHint = new Label();
        grpTemplates = new GroupBox();
        lblTemplates = new Label();
        btnTemplates = new Button();
        btnOk = new Button();
        btnCancel = new Button();
        grpStorage.SuspendLayout();
        grpTemplates.SuspendLayout();
        SuspendLayout();
        //
        // lblName
        //
        lblName.AutoSize = true;
        lblName.Location = new Point(12, 15);
        lblName.Name = "lblName";
        lblName.Size = new Size(76, 15);
        lblName.TabIndex = 0;
        lblName.Text = "Profil&name:";
        //
        // txtName
        //
        txtName.Location = new Point(130, 12);
        txtName.Name = "txtName";
        txtName.Size = new Size(398, 23);
        txtName.TabIndex = 1;
        txtName.TextChanged += txtName_TextChanged;
        toolTip.SetToolTip(txtName, "Name des Profils");
        //
        // grpStorage
        //
        grpStorage.Controls.Add(rbFile);
        grpStorage.Controls.Add(lblFile);
        grpStorage.Controls.Add(txtFile);
        grpStorage.Controls.Add(btnBrowse);
        grpStorage.Controls.Add(rbMongo);
        grpStorage.Controls.Add(lblConnection);
        grpStorage.Controls.Add(txtConnection);
        grpStorage.Controls.Add(lblDatabase);
        grpStorage.Controls.Add(txtDatabase);
        grpStorage.Controls.Add(btnTest);
        grpStorage.Controls.Add(lblTestResult);
        grpStorage.Controls.Add(lblHint);
        grpStorage.Location = new Point(12, 48);
        grpStorage.Name = "grpStorage";
        grpStorage.Size = new Size(516, 310);
        grpStorage.TabIndex = 2;
        grpStorage.Text = "Speicherort";
        //
        // rbFile
        //
        rbFile.AutoSize = true;
        rbFile.Location = new Point(14, 24);
        rbFile.Name = "rbFile";
        rbFile.Size = new Size(223, 19);
        rbFile.TabIndex = 0;
        rbFile.Text = "&Datendatei (lokal, wie .ost)";
        rbFile.UseVisualStyleBackColor = true;
        rbFile.CheckedChanged += rbStorage_CheckedChanged;
        toolTip.SetToolTip(rbFile, "Daten in einer lokalen Datei speichern");
        //
        // lblFile
        //
        lblFile.AutoSize = true;
        lblFile.Location = new Point(32, 54);
        lblFile.Name = "lblFile";
        lblFile.Size = new Size(40, 15);
        lblFile.TabIndex = 1;
        lblFile.Text = "Datei:";
        //
        // txtFile
        //
        txtFile.Location = new Point(110, 51);
        txtFile.Name = "txtFile";
        txtFile.Size = new Size(290, 23);
        txtFile.TabIndex = 2;
        toolTip.SetToolTip(txtFile, "Pfad der Datendatei");
        //
        // btnBrowse
        //
        btnBrowse.Location = new Point(406, 49);
        btnBrowse.Name = "btnBrowse";
        btnBrowse.Size = new Size(96, 27);
        btnBrowse.TabIndex = 3;
        btnBrowse.Text = "D&urchsuchen…";
        btnBrowse.UseVisualStyleBackColor = true;
        btnBrowse.Click += btnBrowse_Click;
        toolTip.SetToolTip(btnBrowse, "Speicherort der Datendatei wählen");
        //
        // rbMongo
        //
        rbMongo.AutoSize = true;
        rbMongo.Location = new Point(14, 88);
        rbMongo.Name = "rbMongo";
        rbMongo.Size = new Size(146, 19);
        rbMongo.TabIndex = 4;
        rbMongo.Text = "&MongoDB-Datenbank";
        rbMongo.UseVisualStyleBackColor = true;
        rbMongo.CheckedChanged += rbStorage_CheckedChanged;
        toolTip.SetToolTip(rbMongo, "Daten in einer MongoDB-Datenbank speichern");
        //
        // lblConnection
        //
        lblConnection.AutoSize = true;
        lblConnection.Location = new Point(32, 118);
        lblConnection.Name = "lblConnection";
        lblConnection.Size = new Size(70, 15);
        lblConnection.TabIndex = 5;
        lblConnection.Text = "Verbindung:";
        //
        // txtConnection
        //
        txtConnection.Location = new Point(110, 115);
        txtConnection.Name = "txtConnection";
        txtConnection.Size = new Size(392, 23);
        txtConnection.TabIndex = 6;
        toolTip.SetToolTip(txtConnection, "Verbindungszeichenfolge zur MongoDB, z. B. mongodb://server:27017");
        //
        // lblDatabase
        //
        lblDatabase.AutoSize = true;
        lblDatabase.Location = new Point(32, 147);
        lblDatabase.Name = "lblDatabase";
        lblDatabase.Size = new Size(64, 15);
        lblDatabase.TabIndex = 7;
        lblDatabase.Text = "Datenbank:";
        //
        // txtDatabase
        //
        txtDatabase.Location = new Point(110, 144);
        txtDatabase.Name = "txtDatabase";
        txtDatabase.Size = new Size(190, 23);
        txtDatabase.TabIndex = 8;
        toolTip.SetToolTip(txtDatabase, "Name der Datenbank");
        //
        // btnTest
        //
        btnTest.Location = new Point(306, 142);
        btnTest.Name = "btnTest";
        btnTest.Size = new Size(196, 27);
        btnTest.TabIndex = 9;
        btnTest.Text = "Verbindung &testen";
        btnTest.UseVisualStyleBackColor = true;
        btnTest.Click += btnTest_Click;
        toolTip.SetToolTip(btnTest, "Verbindung zur Datenbank prüfen");
        //
        // lblTestResult
        //
        lblTestResult.Location = new Point(110, 174);
        lblTestResult.Name = "lblTestResult";
        lblTestResult.Size = new Size(392, 36);
        lblTestResult.TabIndex = 10;
        lblTestResult.Text = "";
        lblTestResult.UseMnemonic = false;
        //
        // lblHint
        //
        lblHint.ForeColor = Color.FromArgb(104, 112, 114);
        lblHint.Location = new Point(14, 214);
        lblHint.Name = "lblHint";
        lblHint.Size = new Size(488, 86);
        lblHint.TabIndex = 11;
        lblHint.Text = "Mehrere Instanzen und auch mehrere Rechner können dieselbe MongoDB-Datenbank gemeinsam nutzen – das Profil steht dann überall mit denselben Konten und Daten zur Verfügung. Eine Datendatei wird nur auf diesem Rechner verwendet (mehrere Fenster gleichzeitig sind möglich).";
        //
        // grpTemplates
        //
        grpTemplates.Controls.Add(lblTemplates);
        grpTemplates.Controls.Add(btnTemplates);
        grpTemplates.Location = new Point(12, 366);
        grpTemplates.Name = "grpTemplates";
        grpTemplates.Size = new Size(516, 62);
        grpTemplates.TabIndex = 3;
        grpTemplates.TabStop = false;
        grpTemplates.Text = "Vorlagen (unabhängig vom Speicherort oben)";
        //
        // lblTemplates
        //
        lblTemplates.AutoEllipsis = true;
        lblTemplates.Location = new Point(14, 28);
        lblTemplates.Name = "lblTemplates";
        lblTemplates.Size = new Size(354, 18);
        lblTemplates.TabIndex = 0;
        lblTemplates.Text = "nicht eingerichtet";
        lblTemplates.UseMnemonic = false;
        //
        // btnTemplates
        //
        btnTemplates.Location = new Point(374, 23);
        btnTemplates.Name = "btnTemplates";
        btnTemplates.Size = new Size(128, 27);
        btnTemplates.TabIndex = 1;
        btnTemplates.Text = "&Einrichten…";
        btnTemplates.UseVisualStyleBackColor = true;
        btnTemplates.Click += btnTemplates_Click;
        toolTip.SetToolTip(btnTemplates, "Speicherort der Vorlagen für dieses Profil einrichten");
        //
        // btnOk
        //
        btnOk.Location = new Point(346, 440);
        btnOk.Name = "btnOk";
        btnOk.Size = new Size(88, 27);
        btnOk.TabIndex = 4;
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = true;
        btnOk.Click += btnOk_Click;
        toolTip.SetToolTip(btnOk, "Profil speichern und schließen");
        //
        // btnCancel
        //
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(440, 440);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(88, 27);
        btnCancel.TabIndex = 5;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCancel, "Schließen, ohne zu speichern");
        //
        // ProfileEditDialog
        //
        AcceptButton = btnOk;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(540, 480);
        Controls.Add(lblName);
        Controls.Add(txtName);
        Controls.Add(grpStorage);
        Controls.Add(grpTemplates);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "ProfileEditDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Profil";
        grpStorage.ResumeLayout(false);
        grpStorage.PerformLayout();
        grpTemplates.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }
}
