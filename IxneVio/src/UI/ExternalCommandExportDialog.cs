using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Auswahl der zu exportierenden externen Befehle per Häkchen-Liste.</summary>
public class ExternalCommandExportDialog : Form
{
    private Label lblHint = null!;
    private CheckedListBox clbCommands = null!;
    private Button btnAll = null!;
    private Button btnNone = null!;
    private Button btnOk = null!;
    private Button btnCancel = null!;

    /// <summary>Die angehakten Befehle, in der Reihenfolge der Liste.</summary>
    public List<ExternalCommand> Chosen { get; private set; } = [];

    public ExternalCommandExportDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <summary>
    /// Only the very same instance counts as the preselection; an equal copy stays unticked.
    /// </summary>
    public ExternalCommandExportDialog(IEnumerable<ExternalCommand> commands, ExternalCommand? preselect) : this()
    {
        // Without a preselection every command starts ticked; otherwise only that very command.
        foreach (var command in commands)
            clbCommands.Items.Add(new ComboEntry<ExternalCommand>(command.Name, command),
                preselect == null || ReferenceEquals(preselect, command));
    }

    private void SetAll(bool check)
    {
        for (var i = 0; i < clbCommands.Items.Count; i++)
            clbCommands.SetItemChecked(i, check);
    }

    private void btnOk_Click(object? sender, EventArgs e)
    {
        // CheckedItems yields the ticked entries in list order.
        var chosen = clbCommands.CheckedItems.Cast<ComboEntry<ExternalCommand>>().Select(c => c.Value).ToList();
        // An empty choice keeps the dialog open.
        if (chosen.Count == 0)
        {
            DialogHelper.Warn(this, L.T("Bitte mindestens einen Befehl auswählen."), clbCommands);
            return;
        }
        Chosen = chosen;
        // Set only after Chosen, because setting the result closes the modal dialog.
        DialogResult = DialogResult.OK;
    }

    private void InitializeComponent()
    {
        lblHint = new Label();
        clbCommands = new CheckedListBox();
        btnAll = new Button();
        btnNone = new Button();
        btnOk = new Button();
        btnCancel = new Button();
        SuspendLayout();
        lblHint.AutoSize = true;
        lblHint.Location = new Point(12, 12);
        lblHint.Name = "lblHint";
        lblHint.Text = "Welche Befehle sollen exportiert werden?";
        clbCommands.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        clbCommands.CheckOnClick = true;
        clbCommands.IntegralHeight = false;
        clbCommands.Location = new Point(12, 36);
        clbCommands.Name = "clbCommands";
        clbCommands.Size = new Size(330, 248);
        clbCommands.TabIndex = 0;
        btnAll.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnAll.Location = new Point(352, 36);
        btnAll.Name = "btnAll";
        btnAll.Size = new Size(96, 27);
        btnAll.TabIndex = 1;
        btnAll.Text = "&Alle";
        btnAll.Click += (_, _) => SetAll(true);
        btnNone.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnNone.Location = new Point(352, 69);
        btnNone.Name = "btnNone";
        btnNone.Size = new Size(96, 27);
        btnNone.TabIndex = 2;
        btnNone.Text = "&Keine";
        btnNone.Click += (_, _) => SetAll(false);
        btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOk.Location = new Point(254, 296);
        btnOk.Name = "btnOk";
        btnOk.Size = new Size(94, 27);
        btnOk.TabIndex = 3;
        btnOk.Text = "OK";
        btnOk.Click += btnOk_Click;
        btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(354, 296);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(94, 27);
        btnCancel.TabIndex = 4;
        btnCancel.Text = "Abbrechen";
        AcceptButton = btnOk;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(460, 335);
        Controls.AddRange([lblHint, clbCommands, btnAll, btnNone, btnOk, btnCancel]);
        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new Size(360, 260);
        Name = "ExternalCommandExportDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Externe Befehle exportieren";
        ResumeLayout(false);
        PerformLayout();
    }
}
