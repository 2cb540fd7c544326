/*
 * Shows a modal list of the mail profiles held in a ProfileList and lets the user add, edit, copy,
 * remove, mark as default, or transfer data between them, then returns the profile picked with OK.
 * Choose hands the caller's list to the dialog before it is shown, and the Load handler fills the
 * check box and the list view from it. The add, edit, copy, remove and default handlers change
 * that same list object in place, write it with ProfileManager.Save and rebuild the view through
 * FillList. FillList reselects a given profile by id and refreshes which buttons are enabled.
 */
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MongoDbFramework;


namespace WelnoTix.MailClient.IxneVio.UI
{
    /// <summary>
    /// Lets the user pick (and manage) the profile to open.
    /// </summary>
    public class ProfileSelectDialog : Form
    {
        #region Fields

        /// <summary>
        /// Replaced by Choose before ShowDialog raises Load. The caller's own object is changed in
        /// place, so edits made here stay in it even when the dialog is cancelled.
        /// </summary>
        private ProfileList _list = new();
        /// <summary>
        /// True only while Load sets the check box, so chkAlwaysAsk_CheckedChanged neither writes
        /// the value back nor saves during that step.
        /// </summary>
        private bool _loading;

        private System.ComponentModel.IContainer components;
        private Label lblInfo;
        private ListView lvProfiles;
        private ColumnHeader colName;
        private ColumnHeader colStorage;
        private Button btnNew;
        private Button btnEdit;
        private Button btnCopy;
        private Button btnRemove;
        private Button btnDefault;
        private Button btnTransfer;
        private CheckBox chkAlwaysAsk;
        private Button btnOk;
        private Button btnCancel;
        private ToolTip toolTip;

        #endregion

        #region Constructor

        /// <summary>
        /// Localizer.Apply and the icon run after InitializeComponent, so the controls and their
        /// designer texts already exist when the form is handed over.
        /// </summary>
        public ProfileSelectDialog()
        {
            InitializeComponent();
            Localizer.Apply(this);
            Icon = IxneVioAppContext.WindowIcon;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Shows the dialog and returns the chosen profile, or <see langword="null"/> if the user
        /// cancelled.
        /// </summary>
        public static MailProfile Choose(ProfileList list)
        {
            using ProfileSelectDialog dlg = new();
            // Must be set before ShowDialog, because the Load handler reads the list.
            dlg._list = list;
            // OK is only set by btnOk_Click, which needs a selection. Cancel, Esc or closing the
            // window yields another result and therefore null. The selection is read before the
            // using block disposes the form.
            return dlg.ShowDialog() == DialogResult.OK ? dlg.SelectedProfile : null;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// MultiSelect is off, so at most one item is selected. Its Tag is the MailProfile that
        /// FillList stored.
        /// </summary>
        private MailProfile SelectedProfile
            => lvProfiles.SelectedItems.Count > 0 ? lvProfiles.SelectedItems[0].Tag as MailProfile : null;

        /// <summary>
        /// The check box is set under _loading so nothing is saved. The list is then filled with
        /// the default profile selected, and the columns are fitted once items exist.
        /// </summary>
        private void ProfileSelectDialog_Load(object sender, EventArgs e)
        {
            _loading = true;
            chkAlwaysAsk.Checked = _list.AlwaysAsk;
            _loading = false;
            FillList(_list.DefaultProfileId);
            DialogHelper.FitColumns(lvProfiles);
        }

        /// <summary>Fills the list with the current profiles and selects <paramref name="selectId"/>.</summary>
        private void FillList(string selectId)
        {
            // Redraw is suspended while items are rebuilt. The finally block resumes it even if
            // building an item throws.
            lvProfiles.BeginUpdate();
            try
            {
                lvProfiles.Items.Clear();
                // Rows are sorted by name with culture-aware, case-insensitive comparison, so
                // "archiv" comes before "Büro".
                foreach (MailProfile profile in _list.Profiles
                             .OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase))
                {
                    // The " (Standard)" suffix is display text only; the Tag keeps the profile
                    // itself.
                    string name = profile.Id == _list.DefaultProfileId
                        ? profile.Name + " (Standard)"
                        : profile.Name;

                    ListViewItem item = new(name) { Tag = profile };
                    item.SubItems.Add(DescribeStorage(profile));
                    item.ToolTipText = DescribeStorage(profile);
                    lvProfiles.Items.Add(item);

                    // When selectId is empty or matches no profile, nothing is selected here and
                    // the fallback below applies.
                    if (profile.Id == selectId)
                        item.Selected = true;
                }

                // Falls back to the first row in sorted order. An empty list leaves nothing
                // selected, which disables OK and the per-profile buttons.
                if (lvProfiles.SelectedItems.Count == 0 && lvProfiles.Items.Count > 0)
                    lvProfiles.Items[0].Selected = true;

                // Focusing the selected row makes keyboard navigation start from it.
                if (lvProfiles.SelectedItems.Count > 0)
                    lvProfiles.SelectedItems[0].Focused = true;
            }
            finally
            {
                lvProfiles.EndUpdate();
            }

            UpdateButtons();
        }

        /// <summary>Human-readable description of where a profile's data lives.</summary>
        private static string DescribeStorage(MailProfile profile)
        {
            // File storage is described by its path and needs no parsing.
            if (profile.Storage == StorageKind.File)
                return L.T("Datendatei: ") + profile.FilePath;

            try
            {
                // Parses the connection string to list its hosts, with each server's text joined
                // by ", ". For example, two hosts give "MongoDB: mail auf h1:27017, h2:27017".
                MongoDB.Driver.MongoUrl url = new(profile.MongoConnectionString);
                string servers = string.Join(", ", url.Servers.Select(s => s.ToString()));
                return L.T("MongoDB: {0} auf {1}", profile.MongoDatabase, servers);
            }
            catch (Exception)
            {
                // A connection string that MongoUrl rejects still yields a row, showing the
                // database name alone.
                return "MongoDB: " + profile.MongoDatabase;
            }
        }

        private void UpdateButtons()
        {
            bool hasSelection = SelectedProfile != null;
            btnEdit.Enabled = btnCopy.Enabled = btnRemove.Enabled = hasSelection;
            // Disabled when the selected profile is already the default, since setting it again
            // would change nothing.
            btnDefault.Enabled = hasSelection && SelectedProfile.Id != _list.DefaultProfileId;
            btnTransfer.Enabled = hasSelection;
            btnOk.Enabled = hasSelection;
        }

        private void btnTransfer_Click(object sender, EventArgs e)
        {
            MailProfile source = SelectedProfile;
            if (source == null)
                return;

            // The copy dialog returns the target profile or null. Only the view is refreshed here,
            // with the target selected; Save is not called in this handler.
            MailProfile target = ProfileCopyDialog.Run(this, _list, source);
            if (target != null)
                FillList(target.Id);
        }

        /// <summary>Saves the profile list; shows an error message on failure.</summary>
        private bool Save()
        {
            // Callers here ignore the result, so the in-memory list keeps a change even when
            // writing it fails; the user only sees the error message.
            try
            {
                ProfileManager.Save(_list);
                return true;
            }
            catch (Exception ex)
            {
                Program.ShowError(L.T("Profile speichern"), ex);
                return false;
            }
        }

        /// <summary>Returns a name based on <paramref name="name"/> that no other profile uses.</summary>
        private string UniqueName(string name)
        {
            // The suffix is always appended to the original name, not to the last attempt. If
            // "Neues Profil" and "Neues Profil (2)" exist, the loop yields "Neues Profil (3)".
            string wanted = name;
            int suffix = 2;
            while (_list.Profiles.Any(p => string.Equals(p.Name, wanted, StringComparison.CurrentCultureIgnoreCase)))
                wanted = $"{name} ({suffix++})";
            return wanted;
        }

        /// <summary>
        /// Opens the edit dialog until valid settings are given or the user cancels.
        /// The profile name must stay unique.
        /// </summary>
        private bool EditProfile(MailProfile profile, string ownId)
        {
            // The edit dialog writes into profile directly. After a name clash the warning is
            // shown and the dialog reopens with the values just entered. Cancelling at any round
            // returns false.
            while (true)
            {
                if (!ProfileEditDialog.Edit(this, profile))
                    return false;

                // Excluding ownId lets an edited profile keep its own name. For a new profile or a
                // copy, the id is not yet in the list, so every entry is compared.
                bool nameTaken = _list.Profiles.Any(p =>
                    p.Id != ownId && string.Equals(p.Name, profile.Name, StringComparison.CurrentCultureIgnoreCase));
                if (!nameTaken)
                    return true;

                MessageBox.Show(this,
                    L.T("Es gibt bereits ein Profil mit dem Namen „{0}“. Bitte wählen Sie einen anderen Namen.", profile.Name),
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>True when the given profile is the one currently open in this program instance.</summary>
        private static bool IsOpenHere(MailProfile profile)
            => IxneVioAppContext.Current is { } app && app.Session.Profile.Id == profile.Id;

        #endregion

        #region Events

        private void lvProfiles_SelectedIndexChanged(object sender, EventArgs e) => UpdateButtons();

        /// <summary>
        /// Double-clicking goes through the same check as OK, so a click on empty space with no
        /// selection does nothing.
        /// </summary>
        private void lvProfiles_DoubleClick(object sender, EventArgs e) => btnOk_Click(sender, e);

        private void btnNew_Click(object sender, EventArgs e)
        {
            // The first profile of an empty list is named "Standard"; later ones get the localized
            // default name made unique.
            MailProfile profile = new()
            {
                Name = UniqueName(_list.Profiles.Count == 0 ? "Standard" : L.T("Neues Profil")),
            };

            if (!EditProfile(profile, profile.Id))
                return;

            _list.Profiles.Add(profile);
            // The new profile becomes the default when no default is set or the stored default id
            // no longer matches any profile.
            if (string.IsNullOrEmpty(_list.DefaultProfileId)
                || _list.Profiles.All(p => p.Id != _list.DefaultProfileId))
            {
                _list.DefaultProfileId = profile.Id;
            }

            Save();
            FillList(profile.Id);
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            MailProfile original = SelectedProfile;
            if (original == null)
                return;

            // The clone is edited so that cancelling leaves the listed profile untouched. The
            // clone replaces the original only after a successful edit.
            MailProfile changed = DialogHelper.Clone(original);
            if (!EditProfile(changed, original.Id))
                return;

            // For the open profile, a changed data location is only announced; the running session
            // keeps the old location.
            if (IsOpenHere(original)
                && (changed.Storage != original.Storage
                    || changed.FilePath != original.FilePath
                    || changed.MongoDatabase != original.MongoDatabase
                    || changed.MongoConnectionString != original.MongoConnectionString))
            {
                MessageBox.Show(this,
                    L.T("Der geänderte Speicherort wird erst beim nächsten Öffnen des Profils verwendet."),
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // A changed template storage is used by the open session at once, as the template manager does.
            if (IsOpenHere(original))
            {
                // These calls run on every edit of the open profile, whether or not template
                // settings changed.
                IxneVioAppContext.Current.Session.Items.UseTemplateStorageOf(changed);
                IxneVioAppContext.Current.Templates.Reconfigure();
            }

            // SelectedProfile came from this list through the Tag, so IndexOf finds the entry, and
            // replacing it keeps its position and id.
            int index = _list.Profiles.IndexOf(original);
            _list.Profiles[index] = changed;
            Save();
            FillList(changed.Id);
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            MailProfile source = SelectedProfile;
            if (source == null)
                return;

            // The new profile gets its own data source.
            MailProfile copy = DialogHelper.Clone(source);
            // The "N" format gives 32 hex digits without hyphens.
            copy.Id = Guid.NewGuid().ToString("N");
            copy.Name = UniqueName(L.T("Kopie von ") + source.Name);
            // A file-based copy gets a new suggested path, so it does not open the source's data
            // file unless the user sets that path back.
            if (source.Storage == StorageKind.File)
                copy.FilePath = ProfileManager.SuggestFilePath(copy.Name);

            if (!EditProfile(copy, copy.Id))
                return;

            // Data is offered only between two files with different full paths (compared
            // case-insensitively) when the target does not exist yet. Cancel or a failed copy
            // aborts before the profile is added; No adds it with an empty file.
            if (source.Storage == StorageKind.File && copy.Storage == StorageKind.File
                && File.Exists(source.FilePath)
                && !string.Equals(Path.GetFullPath(source.FilePath), Path.GetFullPath(copy.FilePath), StringComparison.OrdinalIgnoreCase)
                && !File.Exists(copy.FilePath))
            {
                DialogResult answer = MessageBox.Show(this,
                    L.T("Sollen Konten, Ordner und Elemente aus der Datendatei von „{0}“ in die neue Datendatei übernommen werden?", source.Name)
                        + L.T("{0}{1}Nein = das neue Profil beginnt leer.", Environment.NewLine, Environment.NewLine),
                    Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (answer == DialogResult.Cancel)
                    return;

                if (answer == DialogResult.Yes && !CopyDataFile(source.FilePath, copy.FilePath))
                    return;
            }

            _list.Profiles.Add(copy);
            Save();
            FillList(copy.Id);
        }

        /// <summary>Copies a data file set (including its WAL file) to a new location.</summary>
        private bool CopyDataFile(string source, string target)
        {
            try
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // Copies without overwrite; the caller checked that the target is absent. A -wal
                // side file is copied next to it when present.
                File.Copy(source, target);
                if (File.Exists(source + "-wal"))
                    File.Copy(source + "-wal", target + "-wal");
                return true;
            }
            catch (Exception ex)
            {
                Program.ShowError(L.T("Datendatei kopieren"), ex);
                return false;
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            MailProfile profile = SelectedProfile;
            if (profile == null)
                return;

            // The profile of the running session cannot be removed.
            if (IsOpenHere(profile))
            {
                MessageBox.Show(this,
                    L.T("Das geöffnete Profil kann nicht entfernt werden. Wechseln Sie zuerst zu einem anderen Profil."),
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (!DialogHelper.Confirm(this, L.T("Profil „{0}“ entfernen?", profile.Name), L.T("Profil entfernen")))
                return;

            // Only offer to delete a data file that no other profile of this list uses.
            bool fileUsedByOthers = _list.Profiles.Any(p => p != profile && p.Storage == StorageKind.File
                                                            && string.Equals(p.FilePath, profile.FilePath, StringComparison.OrdinalIgnoreCase));
            bool deleteFile = false;
            // Deletion is offered only for an existing file that no other listed profile names.
            // Button2 makes No, which keeps the file, the default answer.
            if (profile.Storage == StorageKind.File && File.Exists(profile.FilePath) && !fileUsedByOthers)
            {
                DialogResult answer = MessageBox.Show(this,
                    L.T("Soll auch die Datendatei gelöscht werden?{0}{1}{2}", Environment.NewLine, Environment.NewLine, profile.FilePath)
                        + L.T("{0}{1}Ja = Datendatei endgültig löschen{2}", Environment.NewLine, Environment.NewLine, Environment.NewLine)
                        + L.T("Nein = Datei behalten (sie kann später wieder als Profil eingebunden werden)"),
                    L.T("Profil entfernen"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

                if (answer == DialogResult.Cancel)
                    return;
                deleteFile = answer == DialogResult.Yes;
            }
            else if (profile.Storage == StorageKind.MongoDb)
            {
                MessageBox.Show(this,
                    L.T("Die MongoDB-Datenbank „{0}“ bleibt erhalten und kann von anderen Profilen weiter verwendet werden.", profile.MongoDatabase),
                    L.T("Profil entfernen"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            // The data file and its -wal and -shm side files are deleted. An IO or access error
            // shows a message and returns before the profile leaves the list.
            if (deleteFile)
            {
                try
                {
                    File.Delete(profile.FilePath);
                    foreach (string extension in new[] { "-wal", "-shm" })
                    {
                        if (File.Exists(profile.FilePath + extension))
                            File.Delete(profile.FilePath + extension);
                    }
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    MessageBox.Show(this,
                        L.T("Die Datendatei konnte nicht gelöscht werden – wird das Profil noch in einem anderen Fenster verwendet?")
                            + Environment.NewLine + Environment.NewLine + ex.Message,
                        L.T("Profil entfernen"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // If the default was removed, the first remaining entry in list order (not display
            // order) becomes the default, or an empty string when none remain. FillList then
            // selects it, or falls back to the first row.
            _list.Profiles.Remove(profile);
            if (_list.DefaultProfileId == profile.Id)
                _list.DefaultProfileId = _list.Profiles.FirstOrDefault()?.Id ?? string.Empty;

            Save();
            FillList(_list.DefaultProfileId);
        }

        private void btnDefault_Click(object sender, EventArgs e)
        {
            MailProfile profile = SelectedProfile;
            if (profile == null)
                return;

            // Rebuilding the list moves the " (Standard)" suffix to the new default and disables
            // the default button for it.
            _list.DefaultProfileId = profile.Id;
            Save();
            FillList(profile.Id);
        }

        private void chkAlwaysAsk_CheckedChanged(object sender, EventArgs e)
        {
            // Skips the write triggered by Load setting the initial value.
            if (_loading)
                return;
            _list.AlwaysAsk = chkAlwaysAsk.Checked;
            Save();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (SelectedProfile == null)
                return;
            // Setting DialogResult on a modal form closes it, and ShowDialog returns OK to Choose.
            DialogResult = DialogResult.OK;
        }

        #endregion

        #region Designer

        protected override void Dispose(bool disposing)
        {
            // The container owns the tool tip, so disposing it releases that component as well.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires the handlers. btnCancel closes through its DialogResult
        /// without a handler, and AcceptButton and CancelButton map Enter to OK and Esc to Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            toolTip = new ToolTip(components);
            lblInfo = new Label();
            lvProfiles = new ListView();
            colName = new ColumnHeader();
            colStorage = new ColumnHeader();
            btnNew = new Button();
            btnEdit = new Button();
            btnCopy = new Button();
            btnRemove = new Button();
            btnDefault = new Button();
            btnTransfer = new Button();
            chkAlwaysAsk = new CheckBox();
            btnOk = new Button();
            btnCancel = new Button();
            SuspendLayout();
            //
            // lblInfo
            //
            lblInfo.AutoSize = true;
            lblInfo.Location = new Point(12, 12);
            lblInfo.Name = "lblInfo";
            lblInfo.Size = new Size(292, 15);
            lblInfo.TabIndex = 0;
            lblInfo.Text = "Wählen Sie das Profil, das geöffnet werden soll:";
            //
            // lvProfiles
            //
            lvProfiles.Columns.AddRange(new ColumnHeader[] { colName, colStorage });
            lvProfiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lvProfiles.FullRowSelect = true;
            lvProfiles.HideSelection = false;
            lvProfiles.Location = new Point(12, 34);
            lvProfiles.MultiSelect = false;
            lvProfiles.Name = "lvProfiles";
            lvProfiles.ShowItemToolTips = true;
            lvProfiles.Size = new Size(430, 278);
            lvProfiles.TabIndex = 1;
            lvProfiles.UseCompatibleStateImageBehavior = false;
            lvProfiles.View = View.Details;
            lvProfiles.SelectedIndexChanged += lvProfiles_SelectedIndexChanged;
            lvProfiles.DoubleClick += lvProfiles_DoubleClick;
            //
            // colName
            //
            colName.Name = "colName";
            colName.Text = "Profil";
            colName.Width = 150;
            //
            // colStorage
            //
            colStorage.Name = "colStorage";
            colStorage.Text = "Speicherort";
            colStorage.Width = 270;
            //
            // btnNew
            //
            btnNew.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnNew.Location = new Point(454, 34);
            btnNew.Name = "btnNew";
            btnNew.Size = new Size(94, 27);
            btnNew.TabIndex = 2;
            btnNew.Text = "&Neu…";
            btnNew.UseVisualStyleBackColor = true;
            btnNew.Click += btnNew_Click;
            toolTip.SetToolTip(btnNew, "Neues Profil anlegen");
            //
            // btnEdit
            //
            btnEdit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnEdit.Location = new Point(454, 67);
            btnEdit.Name = "btnEdit";
            btnEdit.Size = new Size(94, 27);
            btnEdit.TabIndex = 3;
            btnEdit.Text = "&Bearbeiten…";
            btnEdit.UseVisualStyleBackColor = true;
            btnEdit.Click += btnEdit_Click;
            toolTip.SetToolTip(btnEdit, "Gewähltes Profil bearbeiten");
            //
            // btnCopy
            //
            btnCopy.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCopy.Location = new Point(454, 100);
            btnCopy.Name = "btnCopy";
            btnCopy.Size = new Size(94, 27);
            btnCopy.TabIndex = 4;
            btnCopy.Text = "&Kopieren…";
            btnCopy.UseVisualStyleBackColor = true;
            btnCopy.Click += btnCopy_Click;
            toolTip.SetToolTip(btnCopy, "Gewähltes Profil samt Daten kopieren");
            //
            // btnRemove
            //
            btnRemove.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnRemove.Location = new Point(454, 133);
            btnRemove.Name = "btnRemove";
            btnRemove.Size = new Size(94, 27);
            btnRemove.TabIndex = 5;
            btnRemove.Text = "&Entfernen";
            btnRemove.UseVisualStyleBackColor = true;
            btnRemove.Click += btnRemove_Click;
            toolTip.SetToolTip(btnRemove, "Gewähltes Profil aus der Liste entfernen");
            //
            // btnDefault
            //
            btnDefault.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnDefault.Location = new Point(454, 174);
            btnDefault.Name = "btnDefault";
            btnDefault.Size = new Size(94, 27);
            btnDefault.TabIndex = 6;
            btnDefault.Text = "Als &Standard";
            btnDefault.UseVisualStyleBackColor = true;
            btnDefault.Click += btnDefault_Click;
            toolTip.SetToolTip(btnDefault, "Gewähltes Profil beim Start öffnen");
            //
            // btnTransfer
            //
            btnTransfer.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnTransfer.Location = new Point(454, 215);
            btnTransfer.Name = "btnTransfer";
            btnTransfer.Size = new Size(94, 44);
            btnTransfer.TabIndex = 10;
            btnTransfer.Text = "Daten &übernehmen…";
            btnTransfer.UseVisualStyleBackColor = true;
            btnTransfer.Click += btnTransfer_Click;
            toolTip.SetToolTip(btnTransfer, "Daten des gewählten Profils in ein anderes Profil übernehmen");
            //
            // chkAlwaysAsk
            //
            chkAlwaysAsk.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            chkAlwaysAsk.AutoSize = true;
            chkAlwaysAsk.Location = new Point(12, 326);
            chkAlwaysAsk.Name = "chkAlwaysAsk";
            chkAlwaysAsk.Size = new Size(300, 19);
            chkAlwaysAsk.TabIndex = 7;
            chkAlwaysAsk.Text = "Beim Start immer nach dem Profil &fragen";
            chkAlwaysAsk.UseVisualStyleBackColor = true;
            chkAlwaysAsk.CheckedChanged += chkAlwaysAsk_CheckedChanged;
            toolTip.SetToolTip(chkAlwaysAsk, "Beim Programmstart immer dieses Fenster zeigen");
            //
            // btnOk
            //
            btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOk.Location = new Point(366, 321);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(88, 27);
            btnOk.TabIndex = 8;
            btnOk.Text = "OK";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += btnOk_Click;
            toolTip.SetToolTip(btnOk, "Gewähltes Profil öffnen");
            //
            // btnCancel
            //
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(460, 321);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(88, 27);
            btnCancel.TabIndex = 9;
            btnCancel.Text = "Abbrechen";
            btnCancel.UseVisualStyleBackColor = true;
            toolTip.SetToolTip(btnCancel, "Schließen, ohne ein Profil zu öffnen");
            //
            // ProfileSelectDialog
            //
            AcceptButton = btnOk;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(560, 360);
            Controls.Add(lblInfo);
            Controls.Add(lvProfiles);
            Controls.Add(btnNew);
            Controls.Add(btnEdit);
            Controls.Add(btnCopy);
            Controls.Add(btnRemove);
            Controls.Add(btnDefault);
            Controls.Add(btnTransfer);
            Controls.Add(chkAlwaysAsk);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            MinimizeBox = false;
            MinimumSize = new Size(480, 340);
            Name = "ProfileSelectDialog";
            ShowInTaskbar = true;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Profil auswählen – IxneVio";
            Load += ProfileSelectDialog_Load;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
