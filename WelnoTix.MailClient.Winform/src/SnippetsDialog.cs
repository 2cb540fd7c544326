/*
 * A modal dialog for managing a user's mail snippets: naming them, editing their HTML, and listing
 * typical questions for each one. Snippets are loaded once when the form loads, through the
 * `_load` delegate, into the in-memory list `_snippets`. All edits, renames, deletions and imports
 * change only that list and `_deletedIds`. Nothing is persisted until OK passes both to the
 * `_save` delegate. `_current` is the snippet shown in the editor, and `_switching` stops control
 * events from writing back into it while the dialog itself is repopulating the controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MongoDbFramework;
using WelnoTix.WinForm.Controls;
using L = WelnoTix.Localization.L;

namespace WelnoTix.MailClient
{
    public class SnippetsDialog : Form
    {
        private readonly string _userName = string.Empty;
        private readonly List<UserMailSnippet> _snippets = new List<UserMailSnippet>();
        /// <summary>
        /// IDs of snippets removed in this session; they are handed to `_save` on OK so the store
        /// can delete them.
        /// </summary>
        private readonly List<string> _deletedIds = new List<string>();
        private readonly Func<Task<List<UserMailSnippet>>> _load;
        private readonly Func<IReadOnlyList<UserMailSnippet>, IReadOnlyList<string>, Task> _save;
        private UserMailSnippet _current;
        /// <summary>
        /// Set while `RefreshList` or `ShowCurrent` fill the controls, so the selection and
        /// text-changed handlers ignore the changes they cause.
        /// </summary>
        private bool _switching;

        private IContainer components;
        private Label lblSnippets;
        private ListBox lstSnippets;
        private Button btnNewSnippet;
        private Button btnRenameSnippet;
        private Button btnDeleteSnippet;
        private Label lblEdit;
        private Panel pnlEditor;
        private Label lblQuestions;
        private TextBox txtQuestions;
        private BoundWebView wvSnippet;
        private Button btnImport;
        private Button btnOk;
        private Button btnCancel;
        private ToolTip toolTip;

        public SnippetsDialog()
        {
            InitializeComponent();
            Localizer.Apply(this);
            Font = Winform.MailTheme.UiFont;
            // The web view reports HTML edits only through this callback, so without it edits
            // would never reach `_current.Html`.
            wvSnippet.OnSave = wvSnippet_Saved;
            btnImport.Visible = IxneVioSnippets.IsAvailable;
        }

        public SnippetsDialog(MailDbContext mailDb, string userName)
            : this()
        {
            ArgumentNullException.ThrowIfNull(mailDb);
            _userName = userName ?? string.Empty;
            // Copies the owner name into a local that the load lambda captures.
            string owner = _userName;
            // Im Hintergrund laden, damit die Oberfläche weiter reagiert.
            _load = () => Task.Run(() => mailDb.UserMailSnippets.Find(s => s.UserName == owner, true).ToList());
            // The save step deletes first and then upserts every remaining snippet, whether or not
            // it changed.
            _save = (snippets, deleted) => Task.Run(() =>
            {
                foreach (string id in deleted)
                    mailDb.UserMailSnippets.DeleteById(id);
                foreach (UserMailSnippet snippet in snippets)
                    mailDb.UserMailSnippets.Upsert(snippet);
            });
        }

        /// <summary>
        /// Für Clients, die ihre Bausteine nicht aus MongoDB holen.
        /// Der IxneVio-Import ist dann ausgeblendet.
        /// </summary>
        public SnippetsDialog(Func<Task<List<UserMailSnippet>>> load, Func<IReadOnlyList<UserMailSnippet>, IReadOnlyList<string>, Task> save)
            : this()
        {
            _load = load ?? throw new ArgumentNullException(nameof(load));
            _save = save ?? throw new ArgumentNullException(nameof(save));
            // Overrides the visibility set by the parameterless constructor, because this path has
            // no MongoDB-backed store.
            btnImport.Visible = false;
        }

        private async void SnippetsDialog_Load(object sender, EventArgs e)
        {
            // A dialog built with only the parameterless constructor has no loader and starts
            // empty.
            if (_load == null) return;
            UseWaitCursor = true;
            try
            {
                List<UserMailSnippet> loaded = await _load();
                _snippets.AddRange(loaded);
                // Selects the alphabetically first snippet. An empty result passes null, which
                // leaves the editor empty and disabled.
                RefreshList(_snippets.OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase).FirstOrDefault());
                ShowCurrent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, L.T("Die Schnellbausteine konnten nicht geladen werden:{0}{1}", Environment.NewLine, ex.Message), L.T("Schnellbausteine"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                UseWaitCursor = false;
                // Runs even when loading fails, so the rename and delete buttons and the editors
                // match `_current`.
                UpdateButtons();
            }
        }

        private async void btnOk_Click(object sender, EventArgs e)
        {
            btnOk.Enabled = false;
            UseWaitCursor = true;
            try
            {
                // The save delegate receives new lists, not the fields themselves, but the snippet
                // objects in them are the same ones.
                List<UserMailSnippet> snippets = _snippets.ToList();
                List<string> deleted = _deletedIds.ToList();
                if (_save != null)
                    await _save(snippets, deleted);
                // The dialog closes only after the save succeeds. On an exception it stays open
                // with all edits intact, so OK can be pressed again.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, L.T("Die Schnellbausteine konnten nicht gespeichert werden:{0}{1}", Environment.NewLine, ex.Message), L.T("Schnellbausteine"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                UseWaitCursor = false;
                btnOk.Enabled = true;
            }
        }

        private void lstSnippets_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_switching) return;
            _current = lstSnippets.SelectedItem as UserMailSnippet;
            ShowCurrent();
            UpdateButtons();
        }

        private void btnNewSnippet_Click(object sender, EventArgs e)
        {
            string name = AskForName(L.T("Neuer Schnellbaustein"), string.Empty, null);
            if (name == null) return;
            // The ID is generated on the client as a 32-character hex GUID, so the upsert on save
            // can insert it as a new record.
            var snippet = new UserMailSnippet { Id = Guid.NewGuid().ToString("N"), UserName = _userName, Name = name };
            _snippets.Add(snippet);
            RefreshList(snippet);
            ShowCurrent();
        }

        private void btnRenameSnippet_Click(object sender, EventArgs e)
        {
            if (_current == null) return;
            string name = AskForName(L.T("Schnellbaustein umbenennen"), _current.Name, _current);
            if (name == null) return;
            _current.Name = name;
            RefreshList(_current);
        }

        private void btnDeleteSnippet_Click(object sender, EventArgs e)
        {
            if (_current == null) return;
            // The default button is "No", so pressing Enter does not delete.
            if (MessageBox.Show(this, L.T("Schnellbaustein \"{0}\" löschen?", _current.Name), L.T("Schnellbausteine"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                return;
            _deletedIds.Add(_current.Id);
            _snippets.Remove(_current);
            _current = null;
            // After a deletion, selection falls back to the alphabetically first snippet that
            // remains, or to none.
            RefreshList(_snippets.OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase).FirstOrDefault());
            ShowCurrent();
        }

        private async void btnImport_Click(object sender, EventArgs e)
        {
            btnImport.Enabled = false;
            UseWaitCursor = true;
            try
            {
                (List<MailSnippet> snippets, string displayName) = await Task.Run(() =>
                {
                    // Reads on a worker thread. The out parameter is returned through the tuple
                    // because a lambda cannot pass an out value on to its caller.
                    List<MailSnippet> loaded = IxneVioSnippets.Load(out string name);
                    return (loaded, name);
                });

                var imported = new List<UserMailSnippet>();
                foreach (MailSnippet snippet in snippets.OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase))
                {
                    // The check runs against `_snippets`, which grows as the loop adds to it. A
                    // later duplicate name inside the import itself is therefore also skipped.
                    if (_snippets.Any(s => string.Equals(s.Name, snippet.Name, StringComparison.CurrentCultureIgnoreCase)))
                        continue;
                    var userSnippet = new UserMailSnippet
                    {
                        Id = Guid.NewGuid().ToString("N"),
                        UserName = _userName,
                        Name = snippet.Name,
                        Html = snippet.Html,
                    };
                    _snippets.Add(userSnippet);
                    imported.Add(userSnippet);
                }

                if (imported.Count > 0)
                {
                    // Selects the first imported snippet, which is the first by name because the
                    // loop iterates in sorted order.
                    RefreshList(imported[0]);
                    ShowCurrent();
                }

                // Example: 5 snippets read and 2 names already present gives 3 imported and 2
                // skipped, and the message reports both counts.
                int skipped = snippets.Count - imported.Count;
                string message = snippets.Count == 0
                    ? L.T("Im IxneVio-Profil „{0}“ sind keine Schnellbausteine hinterlegt.", displayName)
                    : L.T("Aus dem IxneVio-Profil „{0}“ übernommen: {1}", displayName, imported.Count)
                        + (skipped > 0 ? Environment.NewLine + L.T("Übersprungen, weil der Name schon vorhanden ist: {0}", skipped) : string.Empty);
                if (imported.Count > 0)
                    message += Environment.NewLine + Environment.NewLine + L.T("Gespeichert wird mit „OK“.");

                MessageBox.Show(this, message, L.T("Schnellbausteine"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, L.T("Die Schnellbausteine des IxneVio konnten nicht gelesen werden:{0}{1}", Environment.NewLine, ex.Message), L.T("Schnellbausteine"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                UseWaitCursor = false;
                btnImport.Enabled = true;
            }
        }

        /// <returns>Gewählter, freier Name; <c>null</c> bei Abbruch oder ungültigem Namen.</returns>
        private string AskForName(string title, string initialValue, UserMailSnippet renaming)
        {
            // Shared by New and Rename. `renaming` is null for a new snippet, so the duplicate
            // check then compares against every existing snippet.
            using var dlg = new TextPromptDialog(title, L.T("Name des Schnellbausteins (Kürzel für F3):"), initialValue);
            if (dlg.ShowDialog(this) != DialogResult.OK)
                return null;
            // The name is trimmed before checking, so whitespace alone counts as empty and is
            // rejected.
            string name = dlg.Value.Trim();
            if (name.Length == 0)
                return null;
            // Names compare case-insensitively in the current culture. Renaming "Gruss" to "gruss"
            // is allowed, because the snippet being renamed is excluded by reference, but creating
            // "gruss" alongside "Gruss" is refused.
            if (_snippets.Any(s => !ReferenceEquals(s, renaming) && string.Equals(s.Name, name, StringComparison.CurrentCultureIgnoreCase)))
            {
                MessageBox.Show(this, L.T("Es gibt bereits einen Schnellbaustein \"{0}\".", name), L.T("Schnellbausteine"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            return name;
        }

        private void ShowCurrent()
        {
            wvSnippet.Html = _current?.Html ?? string.Empty;
            _switching = true;
            try
            {
                // CRLF is first reduced to LF, so the second replace does not double the carriage
                // returns; then every LF becomes `Environment.NewLine`, which the multiline text
                // box needs to show line breaks.
                txtQuestions.Text = (_current?.Questions ?? string.Empty).Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            }
            finally
            {
                _switching = false;
            }
        }

        private void txtQuestions_TextChanged(object sender, EventArgs e)
        {
            if (_switching || _current == null)
                return;
            // Questions are stored with LF line endings and without leading or trailing
            // whitespace, the reverse of the conversion in `ShowCurrent`.
            _current.Questions = txtQuestions.Text.Replace("\r\n", "\n").Trim();
        }

        private void wvSnippet_Saved()
        {
            if (_current != null)
                _current.Html = wvSnippet.Html;
        }

        /// <summary>
        /// Rebuilds the list sorted by name in the current culture, ignoring case, and makes
        /// `selected` the current snippet. Callers still call `ShowCurrent` to load the editors.
        /// </summary>
        private void RefreshList(UserMailSnippet selected)
        {
            _switching = true;
            try
            {
                lstSnippets.BeginUpdate();
                lstSnippets.Items.Clear();
                lstSnippets.Items.AddRange(_snippets.OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase).ToArray<object>());
                // Selection events raised here are ignored because `_switching` is set. That is
                // why `_current` is assigned explicitly afterwards. A null `selected` clears the
                // selection.
                lstSnippets.SelectedItem = selected;
                lstSnippets.EndUpdate();
                _current = selected;
            }
            finally
            {
                _switching = false;
            }
            // Called after `_switching` is reset, so the editors' enabled state always follows the
            // new `_current`.
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            bool hasSelection = _current != null;
            btnRenameSnippet.Enabled = hasSelection;
            btnDeleteSnippet.Enabled = hasSelection;
            // With no snippet selected, the editors are disabled, so edits cannot be lost to a
            // missing `_current`.
            wvSnippet.Enabled = hasSelection;
            txtQuestions.Enabled = hasSelection;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style layout. `DisplayMember` "Name" makes the list show snippet names. Cancel
        /// closes through its `DialogResult` without saving, while OK has no `DialogResult` and
        /// closes only from its own handler after a successful save.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            toolTip = new ToolTip(components);
            lblSnippets = new Label();
            lstSnippets = new ListBox();
            btnNewSnippet = new Button();
            btnRenameSnippet = new Button();
            btnDeleteSnippet = new Button();
            lblEdit = new Label();
            pnlEditor = new Panel();
            lblQuestions = new Label();
            txtQuestions = new TextBox();
            wvSnippet = new BoundWebView();
            btnImport = new Button();
            btnOk = new Button();
            btnCancel = new Button();
            pnlEditor.SuspendLayout();
            ((ISupportInitialize)wvSnippet).BeginInit();
            SuspendLayout();
            // 
            // lblSnippets
            // 
            lblSnippets.AutoSize = true;
            lblSnippets.Location = new Point(12, 12);
            lblSnippets.Name = "lblSnippets";
            lblSnippets.Size = new Size(158, 15);
            lblSnippets.TabIndex = 0;
            lblSnippets.Text = "Schnellbaustein auswählen";
            // 
            // lstSnippets
            // 
            lstSnippets.DisplayMember = "Name";
            lstSnippets.FormattingEnabled = true;
            lstSnippets.IntegralHeight = false;
            lstSnippets.ItemHeight = 15;
            lstSnippets.Location = new Point(12, 32);
            lstSnippets.Name = "lstSnippets";
            toolTip.SetToolTip(lstSnippets, "Ihre Schnellbausteine – zum Bearbeiten auswählen");
            lstSnippets.Size = new Size(220, 340);
            lstSnippets.TabIndex = 1;
            lstSnippets.SelectedIndexChanged += lstSnippets_SelectedIndexChanged;
            // 
            // btnNewSnippet
            // 
            btnNewSnippet.Location = new Point(12, 380);
            btnNewSnippet.Name = "btnNewSnippet";
            toolTip.SetToolTip(btnNewSnippet, "Neuen Schnellbaustein anlegen");
            btnNewSnippet.Size = new Size(56, 27);
            btnNewSnippet.TabIndex = 2;
            btnNewSnippet.Text = "Neu";
            btnNewSnippet.UseVisualStyleBackColor = true;
            btnNewSnippet.Click += btnNewSnippet_Click;
            // 
            // btnRenameSnippet
            // 
            btnRenameSnippet.Location = new Point(72, 380);
            btnRenameSnippet.Name = "btnRenameSnippet";
            toolTip.SetToolTip(btnRenameSnippet, "Gewählten Schnellbaustein umbenennen");
            btnRenameSnippet.Size = new Size(96, 27);
            btnRenameSnippet.TabIndex = 3;
            btnRenameSnippet.Text = "Umbenennen";
            btnRenameSnippet.UseVisualStyleBackColor = true;
            btnRenameSnippet.Click += btnRenameSnippet_Click;
            // 
            // btnDeleteSnippet
            // 
            btnDeleteSnippet.Location = new Point(172, 380);
            btnDeleteSnippet.Name = "btnDeleteSnippet";
            toolTip.SetToolTip(btnDeleteSnippet, "Gewählten Schnellbaustein löschen");
            btnDeleteSnippet.Size = new Size(60, 27);
            btnDeleteSnippet.TabIndex = 4;
            btnDeleteSnippet.Text = "Löschen";
            btnDeleteSnippet.UseVisualStyleBackColor = true;
            btnDeleteSnippet.Click += btnDeleteSnippet_Click;
            // 
            // lblEdit
            // 
            lblEdit.AutoSize = true;
            lblEdit.Location = new Point(248, 12);
            lblEdit.Name = "lblEdit";
            lblEdit.Size = new Size(305, 15);
            lblEdit.TabIndex = 5;
            lblEdit.Text = "Vorschau (Rechtsklick → \"HTML bearbeiten\")";
            // 
            // pnlEditor
            // 
            pnlEditor.BorderStyle = BorderStyle.FixedSingle;
            pnlEditor.Controls.Add(wvSnippet);
            pnlEditor.Location = new Point(248, 32);
            pnlEditor.Name = "pnlEditor";
            pnlEditor.Size = new Size(560, 270);
            pnlEditor.TabIndex = 6;
            // 
            // wvSnippet
            // 
            wvSnippet.AllowExternalDrop = false;
            wvSnippet.CreationProperties = null;
            wvSnippet.DefaultBackgroundColor = Color.White;
            wvSnippet.Dock = DockStyle.Fill;
            wvSnippet.EditOnDoubleClick = true;
            wvSnippet.ExternalEditor = "";
            wvSnippet.Location = new Point(0, 0);
            wvSnippet.MyPreviewer = "";
            wvSnippet.Name = "wvSnippet";
            toolTip.SetToolTip(wvSnippet, "Schnellbaustein bearbeiten – Rechtsklick öffnet „HTML bearbeiten“");
            wvSnippet.ObjectName = "";
            wvSnippet.PropertyName = "";
            wvSnippet.RefreshInterval = 5;
            wvSnippet.Size = new Size(558, 268);
            wvSnippet.TabIndex = 0;
            wvSnippet.ZoomFactor = 1d;
            // 
            // lblQuestions
            // 
            lblQuestions.AutoSize = true;
            lblQuestions.Location = new Point(248, 310);
            lblQuestions.Name = "lblQuestions";
            lblQuestions.Size = new Size(470, 15);
            lblQuestions.TabIndex = 10;
            lblQuestions.Text = "Typische Fragen (eine je Zeile) – wird eine ähnliche Frage zitiert, wird der Baustein vorgeschlagen";
            // 
            // txtQuestions
            // 
            txtQuestions.AcceptsReturn = true;
            txtQuestions.Location = new Point(248, 330);
            txtQuestions.Multiline = true;
            txtQuestions.Name = "txtQuestions";
            toolTip.SetToolTip(txtQuestions, "Typische Fragen, eine je Zeile – wird eine ähnliche Frage zitiert, wird der Baustein vorgeschlagen");
            txtQuestions.ScrollBars = ScrollBars.Vertical;
            txtQuestions.Size = new Size(560, 77);
            txtQuestions.TabIndex = 11;
            txtQuestions.TextChanged += txtQuestions_TextChanged;
            // 
            // btnImport
            // 
            btnImport.Location = new Point(12, 424);
            btnImport.Name = "btnImport";
            toolTip.SetToolTip(btnImport, "Schnellbausteine aus IxneVio übernehmen");
            btnImport.Size = new Size(220, 28);
            btnImport.TabIndex = 9;
            btnImport.Text = "Aus IxneVio importieren...";
            btnImport.UseVisualStyleBackColor = true;
            btnImport.Click += btnImport_Click;
            // 
            // btnOk
            // 
            btnOk.Location = new Point(606, 424);
            btnOk.Name = "btnOk";
            toolTip.SetToolTip(btnOk, "Änderungen speichern und schließen");
            btnOk.Size = new Size(98, 28);
            btnOk.TabIndex = 7;
            btnOk.Text = "OK";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += btnOk_Click;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(710, 424);
            btnCancel.Name = "btnCancel";
            toolTip.SetToolTip(btnCancel, "Schließen, ohne zu speichern");
            btnCancel.Size = new Size(98, 28);
            btnCancel.TabIndex = 8;
            btnCancel.Text = "Abbrechen";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // SnippetsDialog
            // 
            AutoScaleDimensions = new SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(820, 464);
            Controls.Add(lblSnippets);
            Controls.Add(lstSnippets);
            Controls.Add(btnNewSnippet);
            Controls.Add(btnRenameSnippet);
            Controls.Add(btnDeleteSnippet);
            Controls.Add(lblEdit);
            Controls.Add(pnlEditor);
            Controls.Add(lblQuestions);
            Controls.Add(txtQuestions);
            Controls.Add(btnImport);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SnippetsDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Schnellbausteine";
            Load += SnippetsDialog_Load;
            pnlEditor.ResumeLayout(false);
            ((ISupportInitialize)wvSnippet).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
