/*
 * A WinForms dialog that lets the user choose, for each mailbox, when its messages are marked as
 * read, or keep the general setting. The constructor fills one grid row per mailbox from the
 * stored override values and sets aside overrides for mailboxes without a row. Changes in the mode
 * combo are committed at once, so the seconds cell is editable only for combo index 1, and its
 * value is checked to be 1 to 300. On OK the rows are converted back into override values through
 * AppOptions and merged over the set-aside entries into Overrides.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Einstellung, wann Nachrichten je Postfach als gelesen markiert werden.
/// Eine Zeile je Postfach; ein Eintrag weicht von der allgemeinen Vorgabe ab.
/// Überschreibungen für Postfächer, die nicht angezeigt werden, bleiben erhalten.
/// </summary>
public class MarkReadMailboxesDialog : Form
{
    private readonly List<string> _choices = new();
    /// <summary>
    /// Overrides for mailboxes that have no row; they are copied unchanged into the result on OK.
    /// </summary>
    private readonly Dictionary<string, int> _kept = new();
    private IContainer components;
    private Label lblInfo;
    private DataGridView gridMailboxes;
    private DataGridViewTextBoxColumn colMailbox;
    private DataGridViewComboBoxColumn colMode;
    private DataGridViewTextBoxColumn colSeconds;
    private Button btnOk;
    private Button btnCancel;
    private ToolTip toolTip;

    /// <summary>Neue Überschreibungen je Postfach; Einträge, deren Wert "wie allgemein eingestellt" bedeutet, fehlen.</summary>
    public Dictionary<string, int> Overrides { get; private set; } = new();

    public MarkReadMailboxesDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
        // Die erste Auswahl ist immer die allgemeine Vorgabe.
        _choices.Add(L.T("Wie allgemein eingestellt"));
        // The AppOptions choices follow the default entry, so combo index i means AppOptions
        // choice i - 1; both the constructor and btnOk_Click depend on this offset of one.
        _choices.AddRange(AppOptions.MarkReadChoiceTexts());
        colMode.Items.AddRange(_choices.Cast<object>().ToArray());
    }

    /// <summary>Erzeugt den Dialog mit den Postfächern (Postfach-ID, Anzeigetext) und den bisherigen Überschreibungen.</summary>
    public MarkReadMailboxesDialog(IEnumerable<(string Mailbox, string DisplayName)> mailboxes,
                                   IReadOnlyDictionary<string, int> overrides) : this()
    {
        foreach (var (mailbox, displayName) in mailboxes)
        {
            var hasOverride = overrides.TryGetValue(mailbox, out var value);
            // Example: an override whose MarkReadChoice is 0 selects _choices[1], and no override
            // selects _choices[0]; seconds text is filled only for a positive value.
            var row = gridMailboxes.Rows[gridMailboxes.Rows.Add(displayName,
                _choices[hasOverride ? AppOptions.MarkReadChoice(value) + 1 : 0],
                hasOverride && value > 0 ? AppOptions.MarkReadSecondsOf(value).ToString() : string.Empty)];
            // The visible cell shows only the display name, so the mailbox ID travels in Tag and
            // becomes the key on OK.
            row.Tag = mailbox;
            // Brings the seconds cell in line with the selected mode, either clearing it or
            // supplying a default.
            UpdateSecondsCell(row);
        }

        // Überschreibungen für Postfächer, die gerade nicht sichtbar sind, bleiben erhalten.
        foreach (var kv in overrides.Where(p => !mailboxes.Any(m => m.Mailbox == p.Key)))
            _kept[kv.Key] = kv.Value;
    }

    /// <summary>Index in <see cref="_choices"/> für die gewählte Zeile.</summary>
    private int ChoiceOf(DataGridViewRow row)
        => Math.Max(0, _choices.IndexOf(row.Cells[colMode.Index].Value as string ?? string.Empty));

    /// <summary>Sekunden-Zelle nur bearbeitbar, wenn "Nach X Sekunden" gewählt ist.</summary>
    private void UpdateSecondsCell(DataGridViewRow row)
    {
        var cell = row.Cells[colSeconds.Index];
        // Combo index 1 is the only mode that enables the seconds cell.
        var individual = ChoiceOf(row) == 1;
        cell.ReadOnly = !individual;
        if (!individual)
            cell.Value = string.Empty;
        else if (string.IsNullOrWhiteSpace(cell.Value as string))
            cell.Value = "3";
    }

    private void gridMailboxes_CurrentCellDirtyStateChanged(object sender, EventArgs e)
    {
        // A combo edit otherwise stays pending until the cell is left; committing it raises
        // CellValueChanged, so the seconds cell updates right away.
        if (gridMailboxes.IsCurrentCellDirty && gridMailboxes.CurrentCell?.ColumnIndex == colMode.Index)
            gridMailboxes.CommitEdit(DataGridViewDataErrorContexts.Commit);
    }

    private void gridMailboxes_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
        if (e.RowIndex >= 0 && e.ColumnIndex == colMode.Index)
            UpdateSecondsCell(gridMailboxes.Rows[e.RowIndex]);
    }

    private void gridMailboxes_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
    {
        // Read-only seconds cells are skipped, so their empty value never blocks the dialog.
        if (e.ColumnIndex != colSeconds.Index || gridMailboxes.Rows[e.RowIndex].Cells[e.ColumnIndex].ReadOnly)
            return;
        var cell = gridMailboxes.Rows[e.RowIndex].Cells[e.ColumnIndex];
        // For example, " 45 " passes, while "0", "301" or an empty entry fails and Cancel keeps
        // focus in the cell.
        var valid = int.TryParse((e.FormattedValue as string ?? string.Empty).Trim(), out var seconds)
                    && seconds is >= 1 and <= 300;
        cell.ErrorText = valid ? string.Empty : L.T("Bitte eine Wartezeit von 1 bis 300 Sekunden eingeben.");
        e.Cancel = !valid;
    }

    private void btnOk_Click(object sender, EventArgs e)
    {
        // EndEdit fails when validation cancels, which keeps the dialog open.
        if (!gridMailboxes.EndEdit())
            return;

        // Starting from _kept preserves overrides of mailboxes without a row, and visible rows
        // overwrite matching keys.
        var result = new Dictionary<string, int>(_kept);
        foreach (DataGridViewRow row in gridMailboxes.Rows)
        {
            var choice = ChoiceOf(row);
            if (choice == 0 || row.Tag is not string mailbox) // Vorgabe übernommen: kein Eintrag
                continue;
            // Parsing fails for an empty cell, which leaves seconds at 0.
            int.TryParse(row.Cells[colSeconds.Index].Value as string, out var seconds);
            // choice - 1 undoes the offset of the default entry.
            result[mailbox] = AppOptions.MarkReadValue(choice - 1, seconds);
        }

        Overrides = result;
        // Setting DialogResult closes the modal dialog with OK.
        DialogResult = DialogResult.OK;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.toolTip = new System.Windows.Forms.ToolTip(this.components);
        this.lblInfo = new System.Windows.Forms.Label();
        this.gridMailboxes = new System.Windows.Forms.DataGridView();
        this.colMailbox = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.colMode = new System.Windows.Forms.DataGridViewComboBoxColumn();
        this.colSeconds = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.btnOk = new System.Windows.Forms.Button();
        this.btnCancel = new System.Windows.Forms.Button();
        ((System.ComponentModel.ISupportInitialize)(this.gridMailboxes)).BeginInit();
        this.SuspendLayout();
        //
        // lblInfo
        //
        this.lblInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
        this.lblInfo.Location = new System.Drawing.Point(12, 9);
        this.lblInfo.Name = "lblInfo";
        this.lblInfo.Size = new System.Drawing.Size(536, 36);
        this.lblInfo.TabIndex = 0;
        this.lblInfo.Text = "Wann Nachrichten in einem Postfach als gelesen markiert werden. „Wie allgemein eingestellt“ übernimmt die Einstellung aus den Optionen.";
        //
        // gridMailboxes
        //
        this.gridMailboxes.AllowUserToAddRows = false;
        this.gridMailboxes.AllowUserToDeleteRows = false;
        this.gridMailboxes.AllowUserToResizeRows = false;
        this.gridMailboxes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
        this.gridMailboxes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.gridMailboxes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colMailbox,
            this.colMode,
            this.colSeconds});
        this.gridMailboxes.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
        this.gridMailboxes.Location = new System.Drawing.Point(12, 50);
        this.gridMailboxes.MultiSelect = false;
        this.gridMailboxes.Name = "gridMailboxes";
        this.gridMailboxes.RowHeadersVisible = false;
        this.gridMailboxes.Size = new System.Drawing.Size(536, 240);
        this.gridMailboxes.TabIndex = 1;
        this.gridMailboxes.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridMailboxes_CellValueChanged);
        this.gridMailboxes.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.gridMailboxes_CellValidating);
        this.gridMailboxes.CurrentCellDirtyStateChanged += new System.EventHandler(this.gridMailboxes_CurrentCellDirtyStateChanged);
        //
        // colMailbox
        //
        this.colMailbox.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.colMailbox.HeaderText = "Postfach";
        this.colMailbox.Name = "colMailbox";
        this.colMailbox.ReadOnly = true;
        this.colMailbox.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        this.colMailbox.ToolTipText = "Postfach, für das die Einstellung gilt";
        //
        // colMode
        //
        this.colMode.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
        this.colMode.HeaderText = "Als gelesen markieren";
        this.colMode.Name = "colMode";
        this.colMode.Width = 190;
        this.colMode.ToolTipText = "Wann Nachrichten in diesem Postfach als gelesen markiert werden";
        //
        // colSeconds
        //
        this.colSeconds.HeaderText = "Sekunden";
        this.colSeconds.Name = "colSeconds";
        this.colSeconds.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        this.colSeconds.Width = 80;
        this.colSeconds.ToolTipText = "Nach wie vielen Sekunden im Lesebereich die Nachricht als gelesen gilt";
        //
        // btnOk
        //
        this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.btnOk.Location = new System.Drawing.Point(366, 302);
        this.btnOk.Name = "btnOk";
        this.btnOk.Size = new System.Drawing.Size(88, 27);
        this.btnOk.TabIndex = 2;
        this.btnOk.Text = "OK";
        this.btnOk.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.btnOk, "Eingaben übernehmen und Fenster schließen");
        this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
        //
        // btnCancel
        //
        this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(460, 302);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(88, 27);
        this.btnCancel.TabIndex = 3;
        this.btnCancel.Text = "Abbrechen";
        this.btnCancel.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.btnCancel, "Fenster schließen, ohne Änderungen zu übernehmen");
        //
        // MarkReadMailboxesDialog
        //
        this.AcceptButton = this.btnOk;
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new System.Drawing.Size(560, 341);
        this.Controls.Add(this.lblInfo);
        this.Controls.Add(this.gridMailboxes);
        this.Controls.Add(this.btnOk);
        this.Controls.Add(this.btnCancel);
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.MinimumSize = new System.Drawing.Size(460, 280);
        this.Name = "MarkReadMailboxesDialog";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Als gelesen markieren je Postfach";
        ((System.ComponentModel.ISupportInitialize)(this.gridMailboxes)).EndInit();
        this.ResumeLayout(false);
    }
}
