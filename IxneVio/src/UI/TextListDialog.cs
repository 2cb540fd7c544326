/*
 * A base dialog that shows the given strings and lets the user remove them. A derived class passes
 * the entries, title and info through the protected constructor and reads the remaining entries
 * from Entries afterwards.
 */
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Eine Liste von Einträgen ansehen und Einträge entfernen; hinzugefügt wird an anderer Stelle.
/// Grundlage der Listen „Bilder immer laden“ und „Links ohne Rückfrage öffnen“.
/// </summary>
public class TextListDialog : Form
{
    private Label lblInfo = null!;
    private ListBox lstEntries = null!;
    private Button btnRemove = null!;
    private Button btnOk = null!;
    private Button btnCancel = null!;

    public TextListDialog()
    {
        InitializeComponent();
    }

    /// <param name="title">Fenstertitel (deutscher Ausgangstext, wird übersetzt).</param>
    /// <param name="info">Hinweis über der Liste (deutscher Ausgangstext, wird übersetzt).</param>
    protected TextListDialog(IEnumerable<string> entries, string title, string info) : this()
    {
        Text = title;
        lblInfo.Text = info;
        // Called after the title and info are set, so those texts are localized too. The
        // parameterless constructor does not call it.
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
        lstEntries.Items.AddRange([.. entries]);
        UpdateEnabled();
    }

    /// <summary>Die verbliebenen Einträge.</summary>
    protected List<string> Entries => lstEntries.Items.Cast<string>().ToList();

    private void UpdateEnabled() => btnRemove.Enabled = lstEntries.SelectedItems.Count > 0;

    private void Remove()
    {
        // The selection moves to the entry now in the place of the first removed one.
        var anchor = lstEntries.SelectedIndex;
        // Copied with ToList because removing from Items changes SelectedItems while it is being
        // enumerated.
        foreach (var entry in lstEntries.SelectedItems.Cast<string>().ToList())
            lstEntries.Items.Remove(entry);
        if (lstEntries.Items.Count > 0)
            lstEntries.SelectedIndex = Math.Clamp(anchor, 0, lstEntries.Items.Count - 1);
        UpdateEnabled();
    }

    private void lstEntries_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Delete && btnRemove.Enabled)
        {
            e.Handled = true;
            Remove();
        }
    }

    private void InitializeComponent()
    {
        lblInfo = new Label();
        lstEntries = new ListBox();
        btnRemove = new Button();
        btnOk = new Button();
        btnCancel = new Button();
        SuspendLayout();
        lblInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblInfo.Location = new Point(12, 9);
        lblInfo.Name = "lblInfo";
        lblInfo.Size = new Size(416, 48);
        lstEntries.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lstEntries.IntegralHeight = false;
        lstEntries.Location = new Point(12, 60);
        lstEntries.Name = "lstEntries";
        lstEntries.SelectionMode = SelectionMode.MultiExtended;
        lstEntries.Size = new Size(322, 222);
        lstEntries.TabIndex = 0;
        lstEntries.SelectedIndexChanged += (_, _) => UpdateEnabled();
        lstEntries.KeyDown += lstEntries_KeyDown;
        btnRemove.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnRemove.Location = new Point(340, 60);
        btnRemove.Name = "btnRemove";
        btnRemove.Size = new Size(88, 27);
        btnRemove.TabIndex = 1;
        btnRemove.Text = "&Entfernen";
        btnRemove.Click += (_, _) => Remove();
        btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOk.DialogResult = DialogResult.OK;
        btnOk.Location = new Point(246, 294);
        btnOk.Name = "btnOk";
        btnOk.Size = new Size(88, 27);
        btnOk.TabIndex = 2;
        btnOk.Text = "OK";
        btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(340, 294);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(88, 27);
        btnCancel.TabIndex = 3;
        btnCancel.Text = "Abbrechen";
        AcceptButton = btnOk;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(440, 333);
        Controls.AddRange([lblInfo, lstEntries, btnRemove, btnOk, btnCancel]);
        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new Size(360, 260);
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        ResumeLayout(false);
    }
}
