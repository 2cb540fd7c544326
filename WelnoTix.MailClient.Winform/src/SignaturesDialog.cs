/*
 * Lets the user edit their mail signatures in memory and writes them back only when OK is pressed.
 * Load fetches the user's signatures and mail setting on a worker thread, fills _signatures and
 * selects the first entry. New, rename and delete change that list and record removed ids, then
 * RefreshLists rebuilds the list box and the default combo from it. The web view's save callback
 * copies edited HTML into the selected signature. OK deletes the recorded ids, upserts the
 * remaining signatures and stores the chosen default id in the user's setting; Cancel discards all
 * changes.
 */
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.Winform;
using WelnoTix.WinForm.Controls;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelnoTix.MailClient;

/// <summary>
/// Dialog to manage the user's signatures: multiple, named signatures with HTML bodies and a
/// default signature for new messages. The signature is shown in an embedded web view; a right
/// click opens "Edit HTML".
/// </summary>
public class SignaturesDialog : Form
{
    /// <summary>
    /// Placeholder that is always the first combo entry; when selected, the `as UserMailSignature`
    /// cast yields null, so OK stores an empty default id.
    /// </summary>
    private const string NoDefault = "(keine)";

    /// <summary>
    /// Null when the parameterless constructor is used, in which case Load returns without loading
    /// anything.
    /// </summary>
    private readonly MailDbContext? _mailDb;
    private readonly string _userName = string.Empty;
    private readonly List<UserMailSignature> _signatures = new();
    /// <summary>
    /// Ids of signatures removed in this session; they are deleted from the database only when OK
    /// is pressed.
    /// </summary>
    private readonly List<string> _deletedIds = new();
    private UserMailSignature? _current;
    /// <summary>
    /// True while RefreshLists repopulates the controls, so the list box's selection events cannot
    /// overwrite _current halfway through.
    /// </summary>
    private bool _switching;

    private IContainer? components;
    private Label lblSignatures;
    private ListBox lstSignatures;
    private Button btnNewSignature;
    private Button btnRenameSignature;
    private Button btnDeleteSignature;
    private Label lblEdit;
    private Panel pnlEditor;
    private BoundWebView wvSignature;
    private Label lblDefault;
    private ComboBox cmbDefault;
    private Button btnOk;
    private Button btnCancel;
    private ToolTip toolTip;

    public SignaturesDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Font = MailTheme.UiFont;
        // Routes edits saved in the web view back into the current signature object.
        wvSignature.OnSave = wvSignature_Saved;
    }

    public SignaturesDialog(MailDbContext mailDb, string userName) : this()
    {
        _mailDb = mailDb ?? throw new ArgumentNullException(nameof(mailDb));
        _userName = userName ?? string.Empty;
    }

    private async void SignaturesDialog_Load(object sender, EventArgs e)
    {
        if (_mailDb == null) return;
        UseWaitCursor = true;
        try
        {
            var userName = _userName;
            // Both queries run together on a thread-pool thread and return as a tuple; the results
            // are applied to the controls on the UI thread after the await.
            var (signatures, setting) = await Task.Run(() => (
                _mailDb.UserMailSignatures.Find(s => s.UserName == userName, true).OrderBy(s => s.Name).ToList(),
                _mailDb.UserMailSettings.Find(x => x.Id == userName, true).FirstOrDefault()));
            _signatures.AddRange(signatures);
            // The first signature in name order is selected, and the default is resolved from the
            // loaded setting, which is null if the user has none stored.
            RefreshLists(_signatures.FirstOrDefault(), UserMailSetting.FindDefaultSignature(setting, _signatures));
            ShowCurrent();
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, L.T("Die Signaturen konnten nicht geladen werden:{0}{1}", Environment.NewLine, ex.Message),
                L.T("Signaturen"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        finally
        {
            UseWaitCursor = false;
            // Runs after a failure as well, so rename, delete and the editor stay disabled when
            // nothing was loaded.
            UpdateButtons();
        }
    }

    private async void btnOk_Click(object sender, EventArgs e)
    {
        // Disabled while saving so a second click cannot start a second save.
        btnOk.Enabled = false;
        UseWaitCursor = true;
        try
        {
            // The "(keine)" string is not a signature, so it maps to an empty id.
            var defaultSignatureId = (cmbDefault.SelectedItem as UserMailSignature)?.Id ?? string.Empty;
            // The default is kept only through the setting's DefaultSignatureId, so every
            // per-signature flag is cleared.
            foreach (var signature in _signatures)
                signature.IsDefault = false;
            // Snapshots of the lists are passed to the worker thread so it does not read the lists
            // the UI thread owns.
            var signatures = _signatures.ToList();
            var deleted = _deletedIds.ToList();
            var userName = _userName;
            await Task.Run(() =>
            {
                foreach (var id in deleted)
                    _mailDb!.UserMailSignatures.DeleteById(id);
                foreach (var signature in signatures)
                    _mailDb!.UserMailSignatures.Upsert(signature);
                var setting = _mailDb!.UserMailSettings.GetOrCreate(userName);
                setting.DefaultSignatureId = defaultSignatureId;
                _mailDb.UserMailSettings.Upsert(setting);
            });
            // On an exception the dialog stays open with all in-memory edits intact, so the user
            // can press OK again.
            DialogResult = DialogResult.OK;
            Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, L.T("Die Signaturen konnten nicht gespeichert werden:{0}{1}", Environment.NewLine, ex.Message),
                L.T("Signaturen"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        finally
        {
            UseWaitCursor = false;
            btnOk.Enabled = true;
        }
    }

    private void lstSignatures_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Ignores selection events raised while RefreshLists rebuilds the list.
        if (_switching) return;
        _current = lstSignatures.SelectedItem as UserMailSignature;
        ShowCurrent();
        UpdateButtons();
    }

    private void btnNewSignature_Click(object sender, EventArgs e)
    {
        var name = AskForName(L.T("Neue Signatur"), string.Empty);
        if (name == null) return;
        var signature = new UserMailSignature { Id = Guid.NewGuid().ToString("N"), UserName = _userName, Name = name };
        // Makes the first signature the default automatically: with an empty list the combo shows
        // "(keine)", the cast gives null, and `first` picks the new one.
        var first = _signatures.Count == 0;
        _signatures.Add(signature);
        RefreshLists(signature, (cmbDefault.SelectedItem as UserMailSignature) ?? (first ? signature : null));
        ShowCurrent();
    }

    private void btnRenameSignature_Click(object sender, EventArgs e)
    {
        if (_current == null) return;
        var name = AskForName(L.T("Signatur umbenennen"), _current.Name);
        if (name == null) return;
        _current.Name = name;
        RefreshLists(_current, cmbDefault.SelectedItem as UserMailSignature);
    }

    private void btnDeleteSignature_Click(object sender, EventArgs e)
    {
        if (_current == null) return;
        if (MessageBox.Show(this, L.T("Signatur \"{0}\" löschen?", _current.Name), L.T("Signaturen"),
            MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
        _deletedIds.Add(_current.Id);
        _signatures.Remove(_current);
        _current = null;
        var defaultSignature = cmbDefault.SelectedItem as UserMailSignature;
        // If the deleted signature was the default, the combo falls back to "(keine)".
        if (defaultSignature != null && !_signatures.Contains(defaultSignature)) defaultSignature = null;
        // Takes the first signature in list order (load order, then creation order), which is not
        // always the first entry shown after sorting.
        var selected = _signatures.FirstOrDefault();
        RefreshLists(selected, defaultSignature);
        ShowCurrent();
    }

    /// <summary>
    /// Asks for a signature name; validates that it is not empty and does not already exist.
    /// </summary>
    private string? AskForName(string title, string initialValue)
    {
        using var dialog = new TextPromptDialog(title, L.T("Name der Signatur:"), initialValue);
        if (dialog.ShowDialog(this) != DialogResult.OK) return null;
        var name = dialog.Value.Trim();
        // Blank or whitespace-only input is treated like Cancel, without a message.
        if (name.Length == 0) return null;
        // The name comparison ignores case under the current culture and skips _current, so
        // renaming a signature to its own name in different casing is accepted.
        if (_signatures.Any(s => !ReferenceEquals(s, _current) && string.Equals(s.Name, name, StringComparison.CurrentCultureIgnoreCase)))
        {
            MessageBox.Show(this, L.T("Es gibt bereits eine Signatur \"{0}\".", name),
                L.T("Signaturen"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return null;
        }
        return name;
    }

    private void ShowCurrent()
    {
        wvSignature.Html = _current?.Html ?? string.Empty;
    }

    private void wvSignature_Saved()
    {
        if (_current != null)
            _current.Html = wvSignature.Html;
    }

    private void RefreshLists(UserMailSignature? selected, UserMailSignature? defaultSignature)
    {
        _switching = true;
        try
        {
            // Sorted case-insensitively so the list and the combo show the same order and renamed
            // or new signatures appear in alphabetical position.
            var sorted = _signatures.OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase).ToArray();

            lstSignatures.BeginUpdate();
            lstSignatures.Items.Clear();
            lstSignatures.Items.AddRange(sorted);
            lstSignatures.SelectedItem = selected;
            lstSignatures.EndUpdate();

            cmbDefault.BeginUpdate();
            cmbDefault.Items.Clear();
            cmbDefault.Items.Add(NoDefault);
            cmbDefault.Items.AddRange(sorted);
            cmbDefault.SelectedItem = defaultSignature == null ? NoDefault : defaultSignature;
            cmbDefault.EndUpdate();

            // Set here because the suppressed selection event did not update it.
            _current = selected;
        }
        finally
        {
            _switching = false;
        }
        UpdateButtons();
    }

    private void UpdateButtons()
    {
        var hasSignature = _current != null;
        btnRenameSignature.Enabled = hasSignature;
        btnDeleteSignature.Enabled = hasSignature;
        // The editor is disabled when no signature is selected, so HTML edits always have a
        // target.
        wvSignature.Enabled = hasSignature;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
        toolTip = new ToolTip(components);
        lblSignatures = new Label();
        lstSignatures = new ListBox();
        btnNewSignature = new Button();
        btnRenameSignature = new Button();
        btnDeleteSignature = new Button();
        lblEdit = new Label();
        pnlEditor = new Panel();
        wvSignature = new BoundWebView();
        lblDefault = new Label();
        cmbDefault = new ComboBox();
        btnOk = new Button();
        btnCancel = new Button();
        pnlEditor.SuspendLayout();
        ((ISupportInitialize)wvSignature).BeginInit();
        SuspendLayout();
        // lblSignatures
        lblSignatures.AutoSize = true;
        lblSignatures.Location = new Point(12, 12);
        lblSignatures.Name = "lblSignatures";
        lblSignatures.Size = new Size(108, 15);
        lblSignatures.TabIndex = 0;
        lblSignatures.Text = "Signatur auswählen";
        // lstSignatures
        lstSignatures.DisplayMember = "Name";
        lstSignatures.FormattingEnabled = true;
        lstSignatures.IntegralHeight = false;
        lstSignatures.ItemHeight = 15;
        lstSignatures.Location = new Point(12, 32);
        lstSignatures.Name = "lstSignatures";
        toolTip.SetToolTip(lstSignatures, "Ihre Signaturen – zum Bearbeiten auswählen");
        lstSignatures.Size = new Size(220, 340);
        lstSignatures.TabIndex = 1;
        lstSignatures.SelectedIndexChanged += lstSignatures_SelectedIndexChanged;
        // btnNewSignature
        btnNewSignature.Location = new Point(12, 380);
        btnNewSignature.Name = "btnNewSignature";
        toolTip.SetToolTip(btnNewSignature, "Neue Signatur anlegen");
        btnNewSignature.Size = new Size(56, 27);
        btnNewSignature.TabIndex = 2;
        btnNewSignature.Text = "Neu";
        btnNewSignature.UseVisualStyleBackColor = true;
        btnNewSignature.Click += btnNewSignature_Click;
        // btnRenameSignature
        btnRenameSignature.Location = new Point(72, 380);
        btnRenameSignature.Name = "btnRenameSignature";
        toolTip.SetToolTip(btnRenameSignature, "Gewählte Signatur umbenennen");
        btnRenameSignature.Size = new Size(96, 27);
        btnRenameSignature.TabIndex = 3;
        btnRenameSignature.Text = "Umbenennen";
        btnRenameSignature.UseVisualStyleBackColor = true;
        btnRenameSignature.Click += btnRenameSignature_Click;
        // btnDeleteSignature
        btnDeleteSignature.Location = new Point(172, 380);
        btnDeleteSignature.Name = "btnDeleteSignature";
        toolTip.SetToolTip(btnDeleteSignature, "Gewählte Signatur löschen");
        btnDeleteSignature.Size = new Size(60, 27);
        btnDeleteSignature.TabIndex = 4;
        btnDeleteSignature.Text = "Löschen";
        btnDeleteSignature.UseVisualStyleBackColor = true;
        btnDeleteSignature.Click += btnDeleteSignature_Click;
        // lblEdit
        lblEdit.AutoSize = true;
        lblEdit.Location = new Point(248, 12);
        lblEdit.Name = "lblEdit";
        lblEdit.Size = new Size(305, 15);
        lblEdit.TabIndex = 5;
        lblEdit.Text = "Vorschau (Rechtsklick → \"HTML bearbeiten\")";
        // pnlEditor
        pnlEditor.BorderStyle = BorderStyle.FixedSingle;
        pnlEditor.Controls.Add(wvSignature);
        pnlEditor.Location = new Point(248, 32);
        pnlEditor.Name = "pnlEditor";
        pnlEditor.Size = new Size(560, 375);
        pnlEditor.TabIndex = 7;
        // wvSignature
        wvSignature.AllowExternalDrop = false;
        wvSignature.CreationProperties = null;
        wvSignature.DefaultBackgroundColor = Color.White;
        wvSignature.Dock = DockStyle.Fill;
        wvSignature.EditOnDoubleClick = true;
        wvSignature.ExternalEditor = "";
        wvSignature.Location = new Point(0, 0);
        wvSignature.MyPreviewer = "";
        wvSignature.Name = "wvSignature";
        toolTip.SetToolTip(wvSignature, "Signatur bearbeiten – Rechtsklick öffnet „HTML bearbeiten“");
        wvSignature.ObjectName = "";
        wvSignature.PropertyName = "";
        wvSignature.RefreshInterval = 5;
        wvSignature.Size = new Size(558, 373);
        wvSignature.TabIndex = 0;
        wvSignature.ZoomFactor = 1D;
        // lblDefault
        lblDefault.AutoSize = true;
        lblDefault.Location = new Point(12, 432);
        lblDefault.Name = "lblDefault";
        lblDefault.Size = new Size(211, 15);
        lblDefault.TabIndex = 8;
        lblDefault.Text = "Standardsignatur für neue Nachrichten";
        // cmbDefault
        cmbDefault.DisplayMember = "Name";
        cmbDefault.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbDefault.FormattingEnabled = true;
        cmbDefault.Location = new Point(248, 428);
        cmbDefault.Name = "cmbDefault";
        toolTip.SetToolTip(cmbDefault, "Signatur, die neue Nachrichten automatisch erhalten");
        cmbDefault.Size = new Size(300, 23);
        cmbDefault.TabIndex = 9;
        // btnOk
        btnOk.Location = new Point(606, 474);
        btnOk.Name = "btnOk";
        toolTip.SetToolTip(btnOk, "Änderungen speichern und schließen");
        btnOk.Size = new Size(98, 28);
        btnOk.TabIndex = 10;
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = true;
        btnOk.Click += btnOk_Click;
        // btnCancel
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(710, 474);
        btnCancel.Name = "btnCancel";
        toolTip.SetToolTip(btnCancel, "Schließen, ohne zu speichern");
        btnCancel.Size = new Size(98, 28);
        btnCancel.TabIndex = 11;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        // SignaturesDialog
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(820, 514);
        Controls.Add(lblSignatures);
        Controls.Add(lstSignatures);
        Controls.Add(btnNewSignature);
        Controls.Add(btnRenameSignature);
        Controls.Add(btnDeleteSignature);
        Controls.Add(lblEdit);
        Controls.Add(pnlEditor);
        Controls.Add(lblDefault);
        Controls.Add(cmbDefault);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "SignaturesDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Signaturen";
        Load += SignaturesDialog_Load;
        pnlEditor.ResumeLayout(false);
        ((ISupportInitialize)wvSignature).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
