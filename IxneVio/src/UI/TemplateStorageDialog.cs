/*
 * Shows a modal form that lets the user choose where a mail profile keeps its templates: nowhere,
 * in a file, or in a MongoDB database. Edit creates the form for a profile and reports whether it
 * was accepted. OnLoad fills the fields from the profile, and UpdateEnabled enables only the
 * fields for the chosen option. The connection test runs off the UI thread and gives up waiting
 * after 20 seconds. The OK handler checks the input and, only if it passes, writes the choice back
 * into the same profile object and closes the form.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using MongoDB.Driver;
using WelnoTix.MailClient.IxneVio.Core;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Dialog zum Festlegen, wo die Vorlagen eines Profils gespeichert werden: keine Vorlagen,
/// eine Vorlagendatei (lokal oder auf einer Freigabe) oder die MongoDB (wie im CRM-Tool).
/// </summary>
public class TemplateStorageDialog : Form
{
    /// <summary>
    /// Null when the parameterless constructor is used; OnLoad then leaves the fields empty, and OK
    /// does nothing.
    /// </summary>
    private readonly MailProfile? _profile;

    public TemplateStorageDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <summary>
    /// Chaining to this() builds and localizes the controls before the profile is stored.
    /// </summary>
    public TemplateStorageDialog(MailProfile profile) : this()
    {
        _profile = profile;
    }

    /// <summary>Öffnet den Dialog und wendet Änderungen an. Gibt true zurück, wenn übernommen wurde.</summary>
    public static bool Edit(IWin32Window owner, MailProfile profile)
    {
        using TemplateStorageDialog dialog = new(profile);
        // Only btnOk_Click sets DialogResult.OK, so true means the profile has already been
        // changed in place.
        return dialog.ShowDialog(owner) == DialogResult.OK;
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (_profile is null)
        {
            return;
        }

        MailProfile profile = _profile;
        // A blank path is replaced with a suggested path built from the profile name, so the file
        // field is never blank at start.
        txtFile.Text = string.IsNullOrWhiteSpace(profile.TemplateFilePath)
            ? ProfileManager.SuggestTemplateFilePath(profile.Name)
            : profile.TemplateFilePath;

        // Ohne eigene Vorlagen-Verbindung gilt die MongoDB-Verbindung des Profils bzw. die globale Voreinstellung.
        string connection = profile.TemplateMongoConnectionString;
        if (string.IsNullOrWhiteSpace(connection))
        {
            // Fallback order: the template connection, then the profile's own MongoDB connection
            // if the profile stores its data there, otherwise the global default.
            connection = profile.Storage == StorageKind.MongoDb
                ? profile.MongoConnectionString
                : AppSettings.Load().Defaults.MongoConnectionString;
        }

        txtConnection.Text = connection;
        txtDatabase.Text = profile.TemplateMongoDatabase;
        // If TemplateStorage matches none of these three values, no option starts checked and
        // UpdateEnabled disables every field.
        rbNone.Checked = profile.TemplateStorage == TemplateStorageKind.None;
        rbFile.Checked = profile.TemplateStorage == TemplateStorageKind.File;
        rbMongo.Checked = profile.TemplateStorage == TemplateStorageKind.MongoDb;
        // Called directly because setting Checked to a value it already has raises no
        // CheckedChanged event.
        UpdateEnabled();
    }

    /// <summary>Aktiviert nur die Eingabefelder des gewählten Speicherorts.</summary>
    private void UpdateEnabled()
    {
        bool file = rbFile.Checked;
        bool mongo = rbMongo.Checked;
        lblFile.Enabled = txtFile.Enabled = btnBrowse.Enabled = file;
        // btnTest is re-enabled only here and in btnTest_Click's finally block, both tied to
        // rbMongo.
        lblConnection.Enabled = txtConnection.Enabled = lblDatabase.Enabled = txtDatabase.Enabled = btnTest.Enabled = mongo;
        lblTestResult.Visible = mongo;
    }

    private void rbStorage_CheckedChanged(object? sender, EventArgs e) => UpdateEnabled();

    private void btnBrowse_Click(object? sender, EventArgs e)
    {
        string current = txtFile.Text.Trim();
        string directory;
        try
        {
            // GetDirectoryName returns null for a root or bare name, which becomes empty; an
            // ArgumentException also falls back to empty.
            directory = Path.GetDirectoryName(current) ?? string.Empty;
        }
        catch (ArgumentException)
        {
            directory = string.Empty;
        }

        // A missing or unknown folder falls back to the data folder, which is created so the
        // picker can open there.
        if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
        {
            directory = ProfileManager.DataFolder;
            Directory.CreateDirectory(directory);
        }

        using SaveFileDialog dialog = new();
        dialog.Title = L.T("Vorlagendatei auswählen oder neu anlegen");
        dialog.Filter = L.T("Vorlagendatei (*.dctemplates.json)|*.dctemplates.json|JSON-Dateien (*.json)|*.json");
        dialog.DefaultExt = "json";
        dialog.AddExtension = true;
        // No overwrite prompt and no existence check, so either an existing file or a new name can
        // be chosen; nothing is written here.
        dialog.OverwritePrompt = false;
        dialog.CheckFileExists = false;
        dialog.InitialDirectory = directory;
        dialog.FileName = Path.GetFileName(current);
        if (dialog.ShowDialog(this) == DialogResult.OK)
        {
            txtFile.Text = dialog.FileName;
        }
    }

    private async void btnTest_Click(object? sender, EventArgs e)
    {
        string connection = txtConnection.Text.Trim();
        string database = txtDatabase.Text.Trim();
        if (connection.Length == 0 || database.Length == 0)
        {
            ShowTestResult(L.T("Bitte Verbindung und Datenbank angeben."), false);
            return;
        }

        // Disabling the button stops a second test from starting while one is running.
        btnTest.Enabled = false;
        UseWaitCursor = true;
        lblTestResult.ForeColor = Theme.TextMuted;
        lblTestResult.Text = L.T("Verbindung wird geprüft …");
        try
        {
            // Task.Run keeps the store creation and both queries off the UI thread, including any
            // part that blocks.
            Task<(int Templates, int Layouts)> test = Task.Run(async () =>
            {
                MongoMailTemplateStore store = MongoMailTemplateStore.Create(connection, database);
                var templates = await store.GetTemplatesAsync().ConfigureAwait(false);
                var layouts = await store.GetLayoutsAsync().ConfigureAwait(false);
                return (templates.Count, layouts.Count);
            });
            // Reads the exception of a faulted task, so a test that is abandoned after a timeout
            // and fails later does not leave an unobserved exception.
            _ = test.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
            // Races the test against a 20-second delay; if the delay wins, the test keeps running
            // in the background and its result is dropped.
            if (await Task.WhenAny(test, Task.Delay(TimeSpan.FromSeconds(20))) != test)
            {
                throw new TimeoutException(L.T("Der Server hat innerhalb von 20 Sekunden nicht geantwortet."));
            }

            (int templates, int layouts) = await test;
            ShowTestResult(L.T("Verbindung erfolgreich – {0} Vorlagen und {1} Layouts in „{2}“.",
                templates, layouts, database), true);
        }
        catch (Exception ex)
        {
            // GetBaseException unwraps wrapped exceptions so the label shows the innermost
            // message.
            ShowTestResult(L.T("Verbindung fehlgeschlagen: ") + ex.GetBaseException().Message, false);
        }
        finally
        {
            // The form can be closed while the test is awaited, so controls are only touched if it
            // still exists.
            if (!IsDisposed)
            {
                UseWaitCursor = false;
                // Follows the current option, because the user may have switched options during
                // the test.
                btnTest.Enabled = rbMongo.Checked;
            }
        }
    }

    private void ShowTestResult(string text, bool ok)
    {
        if (IsDisposed)
        {
            return;
        }

        lblTestResult.ForeColor = ok ? Theme.Accent : Theme.Danger;
        lblTestResult.Text = text;
    }

    private void btnOk_Click(object? sender, EventArgs e)
    {
        // Without a profile, DialogResult stays unset and the form stays open.
        if (_profile is null)
        {
            return;
        }

        string file = txtFile.Text.Trim();
        string connection = txtConnection.Text.Trim();
        string database = txtDatabase.Text.Trim();
        if (rbFile.Checked)
        {
            if (file.Length == 0)
            {
                DialogHelper.Warn(this, L.T("Bitte den Pfad der Vorlagendatei angeben."), txtFile);
                return;
            }

            try
            {
                // A path without an extension gets one, e.g. "\\srv\share\team" becomes
                // "\\srv\share\team.dctemplates.json"; GetFullPath then resolves a relative path
                // against the current directory.
                if (!Path.HasExtension(file))
                {
                    file += ".dctemplates.json";
                }

                file = Path.GetFullPath(file);
                // Creates the target folder in advance; unreachable shares or invalid paths end in
                // the warning below.
                Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            }
            catch (Exception ex)
            {
                DialogHelper.Warn(this,
                    L.T("Der Pfad der Vorlagendatei ist ungültig oder nicht erreichbar:") + Environment.NewLine + ex.Message,
                    txtFile);
                return;
            }
        }
        else if (rbMongo.Checked)
        {
            if (connection.Length == 0)
            {
                DialogHelper.Warn(this, "Bitte die MongoDB-Verbindungszeichenfolge angeben (z. B. mongodb://server:27017).", txtConnection);
                return;
            }

            try
            {
                // Parsing with MongoUrl checks only the syntax; no connection is opened.
                _ = new MongoUrl(connection);
            }
            catch (Exception ex)
            {
                DialogHelper.Warn(this, L.T("Die Verbindungszeichenfolge ist ungültig:") + Environment.NewLine + ex.Message, txtConnection);
                return;
            }

            // The name must be 1 to 63 characters long and must contain none of the listed
            // characters, e.g. "crm.mail" is rejected because of the dot.
            if (database.Length == 0 || database.Length > 63 || database.IndexOfAny("/\\. \"$*<>:|?".ToCharArray()) >= 0)
            {
                DialogHelper.Warn(this,
                    L.T("Bitte einen gültigen Datenbanknamen angeben (höchstens 63 Zeichen, ohne Leerzeichen und ohne / \\ . \" $ * < > : | ?)."),
                    txtDatabase);
                return;
            }
        }

        // Only the fields of the chosen kind are overwritten; the values for the other kinds keep
        // their previous values.
        _profile.TemplateStorage = rbFile.Checked
            ? TemplateStorageKind.File
            : rbMongo.Checked
                ? TemplateStorageKind.MongoDb
                : TemplateStorageKind.None;
        if (rbFile.Checked)
        {
            _profile.TemplateFilePath = file;
        }
        else if (rbMongo.Checked)
        {
            _profile.TemplateMongoConnectionString = connection;
            _profile.TemplateMongoDatabase = database;
        }

        // Setting DialogResult closes the modal form, which makes Edit return true.
        DialogResult = DialogResult.OK;
    }

    private System.ComponentModel.IContainer? components;

    private GroupBox grpStorage;
    private RadioButton rbNone;
    private RadioButton rbFile;
    private Label lblFile;
    private TextBox txtFile;
    private Button btnBrowse;
    private RadioButton rbMongo;
    private Label lblConnection;
    private TextBox txtConnection;
    private Label lblDatabase;
    private TextBox txtDatabase;
    private Button btnTest;
    private Label lblTestResult;
    private Label lblHint;
    private Button btnOk;
    private Button btnCancel;
    private ToolTip toolTip;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// btnCancel closes the form with Cancel through its DialogResult. btnOk has no DialogResult,
    /// so a failed check keeps the form open, and Enter triggers btnOk_Click through AcceptButton.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);
        grpStorage = new GroupBox();
        rbNone = new RadioButton();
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
        btnOk = new Button();
        btnCancel = new Button();
        grpStorage.SuspendLayout();
        SuspendLayout();
        //
        // grpStorage
        //
        grpStorage.Controls.Add(rbNone);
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
        grpStorage.Location = new System.Drawing.Point(12, 12);
        grpStorage.Name = "grpStorage";
        grpStorage.Size = new System.Drawing.Size(516, 330);
        grpStorage.TabIndex = 0;
        grpStorage.TabStop = false;
        grpStorage.Text = "Speicherort der Vorlagen";
        //
        // rbNone
        //
        rbNone.AutoSize = true;
        rbNone.Location = new System.Drawing.Point(14, 24);
        rbNone.Name = "rbNone";
        rbNone.Size = new System.Drawing.Size(129, 19);
        rbNone.TabIndex = 0;
        rbNone.Text = "&Keine Vorlagen";
        rbNone.UseVisualStyleBackColor = true;
        rbNone.CheckedChanged += rbStorage_CheckedChanged;
        toolTip.SetToolTip(rbNone, "Keine Vorlagen für dieses Profil verwenden");
        //
        // rbFile
        //
        rbFile.AutoSize = true;
        rbFile.Location = new System.Drawing.Point(14, 52);
        rbFile.Name = "rbFile";
        rbFile.Size = new System.Drawing.Size(280, 19);
        rbFile.TabIndex = 1;
        rbFile.Text = "&Vorlagendatei (lokal oder auf einer Freigabe)";
        rbFile.UseVisualStyleBackColor = true;
        rbFile.CheckedChanged += rbStorage_CheckedChanged;
        toolTip.SetToolTip(rbFile, "Vorlagen in einer Datei speichern, auch auf einer Netzwerkfreigabe");
        //
        // lblFile
        //
        lblFile.AutoSize = true;
        lblFile.Location = new System.Drawing.Point(32, 82);
        lblFile.Name = "lblFile";
        lblFile.Size = new System.Drawing.Size(40, 15);
        lblFile.TabIndex = 2;
        lblFile.Text = "Datei:";
        //
        // txtFile
        //
        txtFile.Location = new System.Drawing.Point(110, 79);
        txtFile.Name = "txtFile";
        txtFile.Size = new System.Drawing.Size(290, 23);
        txtFile.TabIndex = 3;
        toolTip.SetToolTip(txtFile, "Pfad der Vorlagendatei");
        //
        // btnBrowse
        //
        btnBrowse.Location = new System.Drawing.Point(406, 77);
        btnBrowse.Name = "btnBrowse";
        btnBrowse.Size = new System.Drawing.Size(96, 27);
        btnBrowse.TabIndex = 4;
        btnBrowse.Text = "D&urchsuchen…";
        btnBrowse.UseVisualStyleBackColor = true;
        btnBrowse.Click += btnBrowse_Click;
        toolTip.SetToolTip(btnBrowse, "Vorlagendatei auswählen");
        //
        // rbMongo
        //
        rbMongo.AutoSize = true;
        rbMongo.Location = new System.Drawing.Point(14, 116);
        rbMongo.Name = "rbMongo";
        rbMongo.Size = new System.Drawing.Size(270, 19);
        rbMongo.TabIndex = 5;
        rbMongo.Text = "&MongoDB-Datenbank (wie im CRM-Tool)";
        rbMongo.UseVisualStyleBackColor = true;
        rbMongo.CheckedChanged += rbStorage_CheckedChanged;
        toolTip.SetToolTip(rbMongo, "Vorlagen in einer MongoDB-Datenbank speichern");
        //
        // lblConnection
        //
        lblConnection.AutoSize = true;
        lblConnection.Location = new System.Drawing.Point(32, 146);
        lblConnection.Name = "lblConnection";
        lblConnection.Size = new System.Drawing.Size(70, 15);
        lblConnection.TabIndex = 6;
        lblConnection.Text = "Verbindung:";
        //
        // txtConnection
        //
        txtConnection.Location = new System.Drawing.Point(110, 143);
        txtConnection.Name = "txtConnection";
        txtConnection.Size = new System.Drawing.Size(392, 23);
        txtConnection.TabIndex = 7;
        toolTip.SetToolTip(txtConnection, "Verbindungszeichenfolge zur MongoDB, z. B. mongodb://server:27017");
        //
        // lblDatabase
        //
        lblDatabase.AutoSize = true;
        lblDatabase.Location = new System.Drawing.Point(32, 175);
        lblDatabase.Name = "lblDatabase";
        lblDatabase.Size = new System.Drawing.Size(64, 15);
        lblDatabase.TabIndex = 8;
        lblDatabase.Text = "Datenbank:";
        //
        // txtDatabase
        //
        txtDatabase.Location = new System.Drawing.Point(110, 172);
        txtDatabase.Name = "txtDatabase";
        txtDatabase.Size = new System.Drawing.Size(190, 23);
        txtDatabase.TabIndex = 9;
        toolTip.SetToolTip(txtDatabase, "Name der Datenbank");
        //
        // btnTest
        //
        btnTest.Location = new System.Drawing.Point(306, 170);
        btnTest.Name = "btnTest";
        btnTest.Size = new System.Drawing.Size(196, 27);
        btnTest.TabIndex = 10;
        btnTest.Text = "Verbindung &testen";
        btnTest.UseVisualStyleBackColor = true;
        btnTest.Click += btnTest_Click;
        toolTip.SetToolTip(btnTest, "Verbindung zur Datenbank prüfen");
        //
        // lblTestResult
        //
        lblTestResult.Location = new System.Drawing.Point(110, 202);
        lblTestResult.Name = "lblTestResult";
        lblTestResult.Size = new System.Drawing.Size(392, 36);
        lblTestResult.TabIndex = 11;
        lblTestResult.Text = "";
        lblTestResult.UseMnemonic = false;
        //
        // lblHint
        //
        lblHint.ForeColor = System.Drawing.Color.FromArgb(104, 112, 114);
        lblHint.Location = new System.Drawing.Point(14, 242);
        lblHint.Name = "lblHint";
        lblHint.Size = new System.Drawing.Size(488, 80);
        lblHint.TabIndex = 12;
        lblHint.Text = "Der Speicherort der Vorlagen ist unabhängig davon, wo das Profil Nachrichten, Termine und Kontakte speichert. Mit derselben MongoDB-Verbindung und Datenbank wie im CRM-Tool (Verbindung „Mail“) stehen dieselben Vorlagen und Layouts zur Verfügung. Eine Vorlagendatei auf einer Freigabe können mehrere Benutzer gemeinsam verwenden.";
        //
        // btnOk
        //
        btnOk.Location = new System.Drawing.Point(346, 354);
        btnOk.Name = "btnOk";
        btnOk.Size = new System.Drawing.Size(88, 27);
        btnOk.TabIndex = 1;
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = true;
        btnOk.Click += btnOk_Click;
        toolTip.SetToolTip(btnOk, "Speicherort übernehmen und schließen");
        //
        // btnCancel
        //
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new System.Drawing.Point(440, 354);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(88, 27);
        btnCancel.TabIndex = 2;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCancel, "Schließen, ohne zu speichern");
        //
        // TemplateStorageDialog
        //
        AcceptButton = btnOk;
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new System.Drawing.Size(540, 394);
        Controls.Add(grpStorage);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "TemplateStorageDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Vorlagen – Speicherort";
        grpStorage.ResumeLayout(false);
        grpStorage.PerformLayout();
        ResumeLayout(false);
    }
}
