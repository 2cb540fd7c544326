/*
 * Lets the user pick a .pst data file, a target account or folder and an optional subfolder name,
 * then runs PstMailImporter.ImportAsync and reports counts, duplicates, skipped items and errors.
 * On load the local account becomes the default target; the folder picker replaces _account and
 * _parent, and typing a file path proposes a subfolder name. While an import runs, _cts is
 * non-null: Busy derives from it, SetBusy locks the inputs, and both the close button and closing
 * the window request cancellation instead of closing. The finally block in btnStart_Click is the
 * only place that clears _cts, so the window can close only after the import task has ended.
 */
using System.ComponentModel;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Import;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.UI
{
    /// <summary>Übernimmt die Nachrichten einer Outlook-Datendatei (.pst) samt Ordnern und Unterordnern
    /// in ein (neues) Verzeichnis des Zielkontos – wie „Datei › Importieren/Exportieren“ in Outlook, nur
    /// nicht nach Outlook hinein, sondern in diesen Client. Liegt das Ziel in einem Serverkonto werden
    /// die Nachrichten anschließend hochgeladen; die PST-Datei selbst wird nur gelesen.</summary>
    public class PstImportDialog : Form
    {
        /// <summary>
        /// Null when the parameterless constructor is used; every handler that needs the store
        /// returns early in that case.
        /// </summary>
        private readonly ProfileSession? _session;
        /// <summary>
        /// Non-null only while an import is running, and it doubles as the busy flag.
        /// </summary>
        private CancellationTokenSource? _cts;
        // der zuletzt gewählte Zielort (Konto + Ordner) – wird beim Wechsel ausgefüllt
        private MailAccount? _account;
        private FolderItem? _parent;     // null = direkt unter dem Konto

        /// <summary>
        /// Owns the tooltip and is disposed in Dispose.
        /// </summary>
        private IContainer? components;
        private Label lblIntro = null!;
        private Label lblFile = null!;
        private TextBox txtFile = null!;
        private Button btnBrowse = null!;
        private Label lblTarget = null!;
        private TextBox txtTargetFolder = null!;
        private Button btnTargetFolder = null!;
        private Label lblSubfolder = null!;
        private TextBox txtSubfolder = null!;
        private Label lblSubfolderHint = null!;
        private ProgressBar progress = null!;
        private Label lblStatus = null!;
        private Button btnStart = null!;
        private Button btnClose = null!;
        private ToolTip toolTip = null!;

        // zuletzt vorgeschlagener Unterordnername; was der Nutzer selbst einträgt, bleibt erhalten
        private string _suggestedTarget = string.Empty;

        public PstImportDialog()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the controls it works on already exist.
            Localizer.Apply(this);
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the controls are built before the session is
        /// stored.
        /// </summary>
        public PstImportDialog(ProfileSession session) : this()
        {
            _session = session;
        }

        private bool Busy => _cts != null;

        /// <summary>
        /// Async void event handler: failures while loading are caught here and shown, because an
        /// exception escaping an async void method would be raised on the UI thread. The status
        /// hint is set before the session check, so it also appears without a session.
        /// </summary>
        private async void PstImportDialog_Load(object? sender, EventArgs e)
        {
            Icon = IxneVioAppContext.WindowIcon;
            if (!PstMailImporter.UsesOutlook)
                lblStatus.Text = L.T("Outlook (klassisch) ist nicht installiert – die Datei wird direkt gelesen.");
            if (_session == null) return;
            try
            {
                // The default target is this account with no parent folder, so until another
                // folder is chosen, starting requires a subfolder name.
                var accounts = await _session.Accounts.GetLocalAccountAsync();
                await SetTargetAsync(accounts, null);
            }
            catch (Exception ex) { Program.ShowError(L.T("Ordner laden"), ex); }
        }

        /// <summary>Zielordner samt seinem vollständigen Pfad merken und anzeigen.</summary>
        private async Task SetTargetAsync(MailAccount account, FolderItem? parent)
        {
            _account = account;
            _parent = parent;
            txtTargetFolder.Text = await FolderPathAsync(account, parent);
        }

        /// <summary>„Konto › Ordner › Unterordner“ – damit beim Import klar ist, wo die Nachrichten landen.</summary>
        private async Task<string> FolderPathAsync(MailAccount account, FolderItem? folder)
        {
            // Walks from the folder up through ParentId, inserting each name at the front, then
            // prepends the account name; folder "2023" under "Archiv" in account "Privat" gives
            // "Privat › Archiv › 2023". A parent id missing from the map ends the walk, and the
            // 50-name cap stops a cycle of parent ids from looping forever.
            List<string> parts = new();
            if (folder != null)
            {
                // All folders of the account are loaded once and keyed by id; ToDictionary throws
                // if two folders share an id.
                Dictionary<string, FolderItem> byId = (await _session!.Store.GetFoldersAsync(account.Id))
                    .ToDictionary(f => f.Id);
                for (FolderItem? f = folder; f != null && parts.Count < 50;
                     f = f.ParentId != null ? byId.GetValueOrDefault(f.ParentId!) : null)
                    parts.Insert(0, f.Name);
            }
            parts.Insert(0, account.DisplayName);
            return string.Join(" › ", parts);
        }

        private async void btnTargetFolder_Click(object? sender, EventArgs e)
        {
            if (_session == null) return;
            using FolderPickerDialog dlg = new FolderPickerDialog(_session, FolderKind.Mail, L.T("Zielordner wählen"));
            // Lets the account itself be chosen, which leaves SelectedFolder null and means
            // importing directly under the account.
            dlg.AllowAccount = true;
            dlg.InitialFolderId = _parent?.Id;
            dlg.InitialAccountId = _account?.Id;
            // Cancelling the picker, or choosing nothing, keeps the previous target unchanged.
            if (dlg.ShowDialog(this) != DialogResult.OK || dlg.SelectedAccount is not { } account) return;

            FolderItem? parent = dlg.SelectedFolder;
            // Group mailboxes and read-only folders are refused before anything is stored, so the
            // earlier target stays in effect.
            if (parent != null && GraphConnector.IsGroupMailbox(parent.Mailbox))
            {
                DialogHelper.Warn(this,
                    L.T("In eine Microsoft-365-Gruppe lassen sich keine Nachrichten importieren. Bitte einen anderen Zielordner wählen."),
                    btnTargetFolder);
                return;
            }
            if (parent?.ReadOnly == true)
            {
                DialogHelper.Warn(this,
                    L.T("In diesen Ordner kann nicht geschrieben werden. Bitte einen anderen Zielordner wählen."),
                    btnTargetFolder);
                return;
            }
            // SetTargetAsync stores the account and folder before it awaits the path lookup.
            try { await SetTargetAsync(account, parent); }
            catch (Exception ex) { Program.ShowError(L.T("Ordner laden"), ex); }
        }

        /// <summary>Wo Outlook seine Dateien ablegt – dort stehen auch die PST-Dateien.</summary>
        private static string DefaultFolder()
        {
            // Search order: the two named folders under Documents, then
            // LocalApplicationData\Microsoft\Outlook, and finally Documents itself.
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // zuerst der Outlook-Ordner unter „Dokumente“, sonst LocalApplicationData\Microsoft\Outlook
            foreach (string name in new[] { "Outlook-Dateien", "Outlook Files" })
            {
                string folder = Path.Combine(documents, name);
                if (Directory.Exists(folder)) return folder;
            }
            string modern = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Microsoft", "Outlook");
            return Directory.Exists(modern) ? modern : documents;
        }

        private void btnBrowse_Click(object? sender, EventArgs e)
        {
            using OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = L.T("Outlook-Datendatei wählen");
            dlg.Filter = L.T("Outlook-Datendateien (*.pst)|*.pst");
            string current = txtFile.Text.Trim();
            // Opens in the directory of the file already entered if that file exists, otherwise in
            // DefaultFolder.
            dlg.InitialDirectory = current.Length > 0 && File.Exists(current)
                ? Path.GetDirectoryName(current)
                : DefaultFolder();
            if (dlg.ShowDialog(this) == DialogResult.OK) txtFile.Text = dlg.FileName;
        }

        /// <summary>Der Dateiname (ohne Endung) wird als Vorschlag für den Unterordner eingetragen, wenn der
        /// Nutzer noch nichts hineingeschrieben hat – so landen mehrere PST-Dateien getrennt.</summary>
        private void txtFile_TextChanged(object? sender, EventArgs e)
        {
            // Fires on every keystroke. Example: for "D:\x\archiv.pst" the subfolder becomes
            // "archiv"; switching to "backup.pst" replaces it with "backup" because it still
            // equals the last suggestion, but a name the user typed, such as "Alt", is kept.
            string suggestion = Path.GetFileNameWithoutExtension(txtFile.Text.Trim());
            if (txtSubfolder.Text.Trim().Length == 0 || txtSubfolder.Text == _suggestedTarget)
                txtSubfolder.Text = _suggestedTarget = suggestion;
        }

        private async void btnStart_Click(object? sender, EventArgs e)
        {
            if (_session == null || Busy) return;
            // Surrounding quotes are stripped after trimming, so a path pasted with quotes still
            // resolves.
            string file = txtFile.Text.Trim().Trim('"');
            if (file.Length == 0 || !File.Exists(file))
            {
                DialogHelper.Warn(this, L.T("Bitte eine vorhandene Outlook-Datendatei (.pst) wählen."), txtFile);
                return;
            }
            // With no target (no session, or loading failed) the click does nothing.
            if (_account == null) return;
            string subfolder = txtSubfolder.Text.Trim();
            // Importing straight into the account root without a subfolder is refused; a folder
            // target may take an empty subfolder.
            if (subfolder.Length == 0 && _parent == null)
            {
                DialogHelper.Warn(this,
                    L.T("Bitte einen Unterordner angeben oder als Zielordner einen Ordner statt des Kontos wählen."),
                    txtSubfolder);
                return;
            }
            PstImportTarget target = new PstImportTarget(_account, _parent, subfolder);
            // Built from the displayed path text and used only in the final message.
            string targetPath = txtTargetFolder.Text + (subfolder.Length > 0 ? " › " + subfolder : string.Empty);
            // Decided before the import and used only to add the upload note to the report.
            bool upload = MailService.HasRemoteFolders(_account);

            // _cts is created before SetBusy so that Busy is already true and any close request
            // turns into a cancellation.
            _cts = new CancellationTokenSource();
            SetBusy(true);
            lblStatus.Text = PstMailImporter.UsesOutlook
                ? L.T("Outlook wird gestartet…")
                : L.T("Outlook-Datendatei wird geöffnet…");
            // Created on the UI thread, so reports from the importer are posted back to it and can
            // set the label directly.
            Progress<string> progress = new Progress<string>(text => lblStatus.Text = text);
            try
            {
                PstImportResult result = await PstMailImporter.ImportAsync(_session, file, target, progress, _cts.Token);
                // Singular wording for exactly one message, plural otherwise, including zero.
                string report = result.Messages == 1
                    ? L.T("1 Nachricht in {0} Ordnern übernommen.", result.Folders)
                    : L.T("{0} Nachrichten in {1} Ordnern übernommen.", result.Messages, result.Folders);
                if (result.Duplicates > 0) report += " " + L.T("{0} waren schon vorhanden.", result.Duplicates);
                if (result.NotMail > 0) report += " " + L.T("{0} Elemente sind keine E-Mails (z. B. Besprechungsanfragen) und wurden ausgelassen.", result.NotMail);
                lblStatus.Text = report;
                string dialogText = report + Environment.NewLine + Environment.NewLine
                    + L.T("Sie finden die Nachrichten unter „{0}“.", targetPath);
                if (upload && result.Messages > 0)
                    dialogText += " " + L.T("Sie werden im Hintergrund auf den Server hochgeladen; bei vielen Nachrichten kann das eine Weile dauern.");
                // Lists at most 15 errors; with 20 errors the dialog shows 15 lines followed by a
                // line with "…".
                if (result.Errors.Count > 0)
                    dialogText += Environment.NewLine + Environment.NewLine
                        + L.T("Nicht übernommen ({0}):", result.Errors.Count) + Environment.NewLine
                        + string.Join(Environment.NewLine, result.Errors.Take(15))
                        + (result.Errors.Count > 15 ? Environment.NewLine + "…" : string.Empty);
                MessageBox.Show(this, dialogText, Text, MessageBoxButtons.OK,
                    result.Errors.Count > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is reported only in the status label; what was already imported
                // stays in the target.
                lblStatus.Text = L.T("Abgebrochen. Bereits übernommene Nachrichten bleiben; ein erneuter Import ergänzt den Rest.");
            }
            catch (Exception ex)
            {
                lblStatus.Text = L.T("Fehler: ") + ex.Message;
                Program.ShowError(L.T("PST-Import"), ex);
            }
            finally
            {
                // Runs on success, cancellation and failure alike, so Busy always returns to false
                // and the window can close again.
                _cts.Dispose();
                _cts = null;
                SetBusy(false);
            }
        }

        private void SetBusy(bool busy)
        {
            // Only the close button stays enabled while busy, and it is relabelled to act as
            // cancel.
            progress.Visible = busy;
            txtFile.Enabled = btnBrowse.Enabled = btnTargetFolder.Enabled = txtSubfolder.Enabled = btnStart.Enabled = !busy;
            btnClose.Text = busy ? L.T("Abbrechen") : L.T("Schließen");
            UseWaitCursor = busy;
        }

        private void btnClose_Click(object? sender, EventArgs e)
        {
            // While busy the click only requests cancellation; the user closes the window with a
            // second click once the import has stopped.
            if (Busy) { _cts!.Cancel(); return; }
            Close();
        }

        private void PstImportDialog_FormClosing(object? sender, FormClosingEventArgs e)
        {
            // Closing is vetoed while busy and cancellation is requested; the window stays open
            // until the import task finishes and the user closes it again.
            if (Busy)
            {
                _cts!.Cancel();
                e.Cancel = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the container and, with it, the tooltip it owns.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides layout, this wires every event handler, including Load and FormClosing, and sets
        /// btnStart as AcceptButton so Enter starts the import.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            toolTip = new ToolTip(components);
            lblIntro = new Label();
            lblFile = new Label();
            txtFile = new TextBox();
            btnBrowse = new Button();
            lblTarget = new Label();
            txtTargetFolder = new TextBox();
            btnTargetFolder = new Button();
            lblSubfolder = new Label();
            txtSubfolder = new TextBox();
            lblSubfolderHint = new Label();
            progress = new ProgressBar();
            lblStatus = new Label();
            btnStart = new Button();
            btnClose = new Button();
            SuspendLayout();
            // lblIntro
            lblIntro.Location = new Point(12, 12);
            lblIntro.Name = "lblIntro";
            lblIntro.Size = new Size(536, 64);
            lblIntro.TabIndex = 0;
            lblIntro.Text = "Übernimmt die E-Mails einer Outlook-Datendatei (.pst) samt Ordnern und Unterordnern in den Zielordner – mit Anlagen, Gelesen-Status und Kennzeichnung. Liegt der Zielordner in einem Serverkonto, werden die Nachrichten hochgeladen. Die Datei wird nur gelesen; ein erneuter Import übernimmt nur, was noch fehlt.";
            // lblFile
            lblFile.AutoSize = true;
            lblFile.Location = new Point(12, 89);
            lblFile.Name = "lblFile";
            lblFile.Size = new Size(34, 15);
            lblFile.TabIndex = 1;
            lblFile.Text = "&Datei:";
            // txtFile
            txtFile.Location = new Point(100, 86);
            txtFile.Name = "txtFile";
            txtFile.Size = new Size(354, 23);
            txtFile.TabIndex = 2;
            txtFile.TextChanged += txtFile_TextChanged;
            toolTip.SetToolTip(txtFile, "Pfad der Outlook-Datendatei (.pst)");
            // btnBrowse
            btnBrowse.Location = new Point(460, 85);
            btnBrowse.Name = "btnBrowse";
            btnBrowse.Size = new Size(88, 25);
            btnBrowse.TabIndex = 3;
            btnBrowse.Text = "D&urchsuchen…";
            btnBrowse.UseVisualStyleBackColor = true;
            btnBrowse.Click += btnBrowse_Click;
            toolTip.SetToolTip(btnBrowse, "Outlook-Datendatei auswählen");
            // lblTarget
            lblTarget.AutoSize = true;
            lblTarget.Location = new Point(12, 121);
            lblTarget.Name = "lblTarget";
            lblTarget.Size = new Size(66, 15);
            lblTarget.TabIndex = 4;
            lblTarget.Text = "&Zielordner:";
            // txtTargetFolder
            txtTargetFolder.Location = new Point(100, 118);
            txtTargetFolder.Name = "txtTargetFolder";
            txtTargetFolder.ReadOnly = true;
            txtTargetFolder.Size = new Size(354, 23);
            txtTargetFolder.TabIndex = 5;
            txtTargetFolder.TabStop = false;
            toolTip.SetToolTip(txtTargetFolder, "Ordner, in den importiert wird");
            // btnTargetFolder
            btnTargetFolder.Location = new Point(460, 117);
            btnTargetFolder.Name = "btnTargetFolder";
            btnTargetFolder.Size = new Size(88, 25);
            btnTargetFolder.TabIndex = 6;
            btnTargetFolder.Text = "&Ändern…";
            btnTargetFolder.UseVisualStyleBackColor = true;
            btnTargetFolder.Click += btnTargetFolder_Click;
            toolTip.SetToolTip(btnTargetFolder, "Anderen Zielordner wählen");
            // lblSubfolder
            lblSubfolder.AutoSize = true;
            lblSubfolder.Location = new Point(12, 153);
            lblSubfolder.Name = "lblSubfolder";
            lblSubfolder.Size = new Size(73, 15);
            lblSubfolder.TabIndex = 7;
            lblSubfolder.Text = "Unter&ordner:";
            // txtSubfolder
            txtSubfolder.Location = new Point(100, 150);
            txtSubfolder.Name = "txtSubfolder";
            txtSubfolder.Size = new Size(220, 23);
            txtSubfolder.TabIndex = 8;
            toolTip.SetToolTip(txtSubfolder, "Name eines Unterordners für den Import, leer = direkt in den Zielordner");
            // lblSubfolderHint
            lblSubfolderHint.AutoSize = true;
            lblSubfolderHint.ForeColor = Color.FromArgb(104, 112, 114);
            lblSubfolderHint.Location = new Point(326, 153);
            lblSubfolderHint.Name = "lblSubfolderHint";
            lblSubfolderHint.Size = new Size(173, 15);
            lblSubfolderHint.TabIndex = 9;
            lblSubfolderHint.Text = "leer = direkt in den Zielordner";
            // progress
            progress.Location = new Point(12, 188);
            progress.MarqueeAnimationSpeed = 30;
            progress.Name = "progress";
            progress.Size = new Size(536, 8);
            progress.Style = ProgressBarStyle.Marquee;
            progress.TabIndex = 10;
            progress.Visible = false;
            // lblStatus
            lblStatus.Location = new Point(12, 204);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(536, 34);
            lblStatus.TabIndex = 11;
            // btnStart
            btnStart.Location = new Point(354, 246);
            btnStart.Name = "btnStart";
            btnStart.Size = new Size(100, 27);
            btnStart.TabIndex = 12;
            btnStart.Text = "&Importieren";
            btnStart.UseVisualStyleBackColor = true;
            btnStart.Click += btnStart_Click;
            toolTip.SetToolTip(btnStart, "E-Mails aus der Datei importieren");
            // btnClose
            btnClose.Location = new Point(460, 246);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(88, 27);
            btnClose.TabIndex = 13;
            btnClose.Text = "Schließen";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += btnClose_Click;
            toolTip.SetToolTip(btnClose, "Fenster schließen");
            // PstImportDialog
            AcceptButton = btnStart;
            AutoScaleDimensions = new SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(560, 285);
            Controls.Add(lblIntro);
            Controls.Add(lblFile);
            Controls.Add(txtFile);
            Controls.Add(btnBrowse);
            Controls.Add(lblTarget);
            Controls.Add(txtTargetFolder);
            Controls.Add(btnTargetFolder);
            Controls.Add(lblSubfolder);
            Controls.Add(txtSubfolder);
            Controls.Add(lblSubfolderHint);
            Controls.Add(progress);
            Controls.Add(lblStatus);
            Controls.Add(btnStart);
            Controls.Add(btnClose);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PstImportDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "E-Mails aus Outlook-Datendatei (.pst) importieren";
            FormClosing += PstImportDialog_FormClosing;
            Load += PstImportDialog_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
