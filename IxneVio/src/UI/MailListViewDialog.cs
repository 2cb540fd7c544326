/*
 * Shows a dialog that edits a mail list view setting. The Load handler copies the given options
 * into the layout radio buttons, two check boxes and a checked list of columns. In that list the
 * user can tick columns, move one up or down, or reset the list to the defaults. OK builds a new
 * Result from the controls, keeping the ticked columns in list order and carrying the sort field
 * and direction over unchanged. On Cancel, Result stays the empty default instance.
 */
namespace WelnoTix.MailClient.IxneVio.UI;

using System.Drawing;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Legt Darstellung und Spalten der Nachrichtenliste fest: einzeilig, kompakt oder automatisch,
/// welche Felder in welcher Reihenfolge angezeigt werden, ob die Vorschau erscheint und ob nach
/// Datum bzw. Absender gruppiert wird. Die gewählten Spalten gelten für beide Darstellungen.
/// </summary>
public class MailListViewDialog : Form
{
    /// <summary>
    /// Keeps each column's width with its list entry, so reordering it or unticking and reticking
    /// it does not lose the width; ToString supplies the text shown in the list.
    /// </summary>
    private sealed class ColumnEntry
    {
        public MailListColumn Column { get; init; }
        public int Width { get; init; }

        public override string ToString() => MessageRows.ColumnName(Column);
    }

    private System.ComponentModel.IContainer? components;
    private GroupBox grpLayout = null!;
    private RadioButton rbCompact = null!;
    private RadioButton rbSingleLine = null!;
    private RadioButton rbAutomatic = null!;
    private CheckBox chkPreview = null!;
    private CheckBox chkGroups = null!;
    private Label lblColumns = null!;
    private CheckedListBox clbColumns = null!;
    private Button btnUp = null!;
    private Button btnDown = null!;
    private Button btnReset = null!;
    private Label lblHint = null!;
    private Button btnOk = null!;
    private Button btnCancel = null!;
    private ToolTip toolTip = null!;

    /// <summary>
    /// The parameterless constructor leaves this default instance in place, and Load reads from it.
    /// </summary>
    private readonly MailListOptions _options = new();

    /// <summary>
    /// Ergebnis nach <see cref="Form.DialogResult"/> = <see cref="DialogResult.OK"/>.
    /// </summary>
    public MailListOptions Result { get; private set; } = new();

    public MailListViewDialog()
    {
        this.InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <summary>
    /// Öffnet den Dialog zum Bearbeiten der übergebenen Einstellungen. Sortierung und Richtung
    /// werden dabei beibehalten und im Ergebnis zurückgegeben.
    /// </summary>
    public MailListViewDialog(MailListOptions options) : this()
    {
        // The options are only stored here; the controls are filled later in Load, after the
        // chained constructor has built them.
        _options = options;
    }

    private void MailListViewDialog_Load(object? sender, EventArgs e)
    {
        // If Layout matches none of the three values, no radio button is checked, and OK then
        // falls through to Compact.
        this.rbCompact.Checked = _options.Layout == MailListLayout.Compact;
        this.rbSingleLine.Checked = _options.Layout == MailListLayout.SingleLine;
        this.rbAutomatic.Checked = _options.Layout == MailListLayout.Automatic;
        this.chkPreview.Checked = _options.ShowPreview;
        this.chkGroups.Checked = _options.ShowGroups;
        FillColumns(_options.Columns);
        UpdateButtons();
    }

    /// <summary>
    /// Baut die Spaltenliste auf: zuerst die sichtbaren Spalten in ihrer Anzeigeordnung,
    /// danach die ausgeblendeten, jeweils mit Häkchen für die sichtbaren.
    /// </summary>
    private void FillColumns(IEnumerable<MailListColumnSetting> visible)
    {
        this.clbColumns.Items.Clear();
        // Duplicate columns collapse to their first occurrence and keep its width: [Subject 200,
        // From, Subject 150] gives Subject 200 followed by From.
        var shown = visible
            .GroupBy(c => c.Column)
            .Select(g => g.First())
            .ToList();
        foreach (var c in shown)
        {
            this.clbColumns.Items.Add(new ColumnEntry { Column = c.Column, Width = c.Width }, true);
        }
        // Every enum value not yet listed is appended unticked, in declaration order, with its
        // default width.
        foreach (var c in Enum.GetValues<MailListColumn>().Where(c => shown.All(s => s.Column != c)))
        {
            this.clbColumns.Items.Add(new ColumnEntry { Column = c, Width = MailListOptions.DefaultWidth(c) }, false);
        }
        if (this.clbColumns.Items.Count > 0)
        {
            this.clbColumns.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// Passt die Schaltflächen zur Auswahl an: wer ganz oben steht, kann nicht nach oben, wer ganz
    /// unten steht, nicht nach unten, und die Vorschau ist in der einzeiligen Darstellung gesperrt.
    /// </summary>
    private void UpdateButtons()
    {
        var index = this.clbColumns.SelectedIndex;
        this.btnUp.Enabled = index > 0;
        // With no selection the index is -1, which disables both move buttons.
        this.btnDown.Enabled = index >= 0 && index < this.clbColumns.Items.Count - 1;
        // Only the control is disabled; its checked value is still saved on OK.
        this.chkPreview.Enabled = !this.rbSingleLine.Checked;
    }

    /// <summary>
    /// Schiebt das markierte Feld nach oben (-1) bzw. unten (1) und behält das Häkchen.
    /// </summary>
    private void MoveSelected(int direction)
    {
        var index = this.clbColumns.SelectedIndex;
        var target = index + direction;
        // Selecting the first item and moving up gives a target of -1, so nothing happens.
        if (index < 0 || target < 0 || target >= this.clbColumns.Items.Count)
        {
            return;
        }
        var item = this.clbColumns.Items[index]!;
        // The tick is read before removal because the reinserted item would otherwise lose it.
        var check = this.clbColumns.GetItemChecked(index);
        this.clbColumns.Items.RemoveAt(index);
        this.clbColumns.Items.Insert(target, item);
        this.clbColumns.SetItemChecked(target, check);
        // Reselecting the moved item keeps it marked for repeated moves, and the resulting
        // selection change updates the buttons.
        this.clbColumns.SelectedIndex = target;
    }

    private void rbLayout_CheckedChanged(object? sender, EventArgs e) => UpdateButtons();

    private void clbColumns_SelectedIndexChanged(object? sender, EventArgs e) => UpdateButtons();

    private void btnUp_Click(object? sender, EventArgs e) => MoveSelected(-1);

    private void btnDown_Click(object? sender, EventArgs e) => MoveSelected(1);

    private void btnReset_Click(object? sender, EventArgs e)
    {
        // Only the column list is reset; the layout, preview and grouping choices stay as they
        // are.
        FillColumns(MailListOptions.DefaultColumns());
        UpdateButtons();
    }

    private void btnOk_Click(object? sender, EventArgs e)
    {
        // CheckedItems follows list order, so the order here becomes the display order.
        var columns = this.clbColumns.CheckedItems.Cast<ColumnEntry>()
            .Select(c => new MailListColumnSetting { Column = c.Column, Width = c.Width })
            .ToList();
        if (columns.Count == 0)
        {
            // Without DialogResult set, the dialog stays open so the user can tick a column.
            DialogHelper.Warn(this, L.T("Bitte mindestens eine Spalte anzeigen."), this.clbColumns);
            return;
        }
        // Sort and Descending cannot be edited here and are copied from the options passed in.
        this.Result = new MailListOptions
        {
            Layout = this.rbSingleLine.Checked ? MailListLayout.SingleLine
                : this.rbAutomatic.Checked ? MailListLayout.Automatic
                : MailListLayout.Compact,
            ShowPreview = this.chkPreview.Checked,
            ShowGroups = this.chkGroups.Checked,
            Columns = columns,
            Sort = _options.Sort,
            Descending = _options.Descending
        };
        // Setting DialogResult closes the modal dialog with OK.
        DialogResult = DialogResult.OK;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Cancel closes through btnCancel's DialogResult and the form's CancelButton, while OK closes
    /// only through btnOk_Click. The Load handler is attached last.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.toolTip = new ToolTip(this.components);
        this.grpLayout = new GroupBox();
        this.rbCompact = new RadioButton();
        this.rbSingleLine = new RadioButton();
        this.rbAutomatic = new RadioButton();
        this.chkPreview = new CheckBox();
        this.chkGroups = new CheckBox();
        this.lblColumns = new Label();
        this.clbColumns = new CheckedListBox();
        this.btnUp = new Button();
        this.btnDown = new Button();
        this.btnReset = new Button();
        this.lblHint = new Label();
        this.btnOk = new Button();
        this.btnCancel = new Button();
        this.grpLayout.SuspendLayout();
        this.SuspendLayout();

        // grpLayout
        this.grpLayout.Controls.Add(this.rbCompact);
        this.grpLayout.Controls.Add(this.rbSingleLine);
        this.grpLayout.Controls.Add(this.rbAutomatic);
        this.grpLayout.Location = new Point(12, 12);
        this.grpLayout.Name = "grpLayout";
        this.grpLayout.Size = new Size(496, 100);
        this.grpLayout.TabIndex = 0;
        this.grpLayout.TabStop = false;
        this.grpLayout.Text = "Darstellung";

        // rbCompact
        this.rbCompact.AutoSize = true;
        this.rbCompact.Location = new Point(12, 22);
        this.rbCompact.Name = "rbCompact";
        this.rbCompact.Size = new Size(296, 19);
        this.rbCompact.TabIndex = 0;
        this.rbCompact.TabStop = true;
        this.rbCompact.Text = "&Kompakt (mehrzeilig: Absender, Betreff, Vorschau)";
        this.rbCompact.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.rbCompact, "Jede Nachricht mehrzeilig mit Absender, Betreff und Vorschau");
        this.rbCompact.CheckedChanged += this.rbLayout_CheckedChanged;

        // rbSingleLine
        this.rbSingleLine.AutoSize = true;
        this.rbSingleLine.Location = new Point(12, 46);
        this.rbSingleLine.Name = "rbSingleLine";
        this.rbSingleLine.Size = new Size(141, 19);
        this.rbSingleLine.TabIndex = 1;
        this.rbSingleLine.Text = "&Einzeilig mit Spalten";
        this.rbSingleLine.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.rbSingleLine, "Jede Nachricht in einer Zeile mit Spalten");
        this.rbSingleLine.CheckedChanged += this.rbLayout_CheckedChanged;

        // rbAutomatic
        this.rbAutomatic.AutoSize = true;
        this.rbAutomatic.Location = new Point(12, 70);
        this.rbAutomatic.Name = "rbAutomatic";
        this.rbAutomatic.Size = new Size(386, 19);
        this.rbAutomatic.TabIndex = 2;
        this.rbAutomatic.Text = "&Automatisch: einzeilig, wenn der Lesebereich unten oder aus ist";
        this.rbAutomatic.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.rbAutomatic, "Einzeilig, wenn der Lesebereich unten oder ausgeblendet ist, sonst kompakt");
        this.rbAutomatic.CheckedChanged += this.rbLayout_CheckedChanged;

        // chkPreview
        this.chkPreview.AutoSize = true;
        this.chkPreview.Location = new Point(12, 122);
        this.chkPreview.Name = "chkPreview";
        this.chkPreview.Size = new Size(296, 19);
        this.chkPreview.TabIndex = 1;
        this.chkPreview.Text = "Nachrichten&vorschau in der kompakten Darstellung";
        this.chkPreview.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.chkPreview, "Die ersten Zeilen der Nachricht in der kompakten Darstellung zeigen");

        // chkGroups
        this.chkGroups.AutoSize = true;
        this.chkGroups.Location = new Point(12, 146);
        this.chkGroups.Name = "chkGroups";
        this.chkGroups.Size = new Size(373, 19);
        this.chkGroups.TabIndex = 2;
        this.chkGroups.Text = "In &Gruppen anzeigen (Heute, Gestern … bzw. je Absender)";
        this.chkGroups.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.chkGroups, "Nachrichten nach Datum bzw. Absender gruppiert anzeigen");

        // lblColumns
        this.lblColumns.AutoSize = true;
        this.lblColumns.Location = new Point(12, 178);
        this.lblColumns.Name = "lblColumns";
        this.lblColumns.Size = new Size(277, 15);
        this.lblColumns.TabIndex = 3;
        this.lblColumns.Text = "&Felder bzw. Spalten (angehakt = sichtbar, gilt für beide Darstellungen):";

        // clbColumns
        this.clbColumns.CheckOnClick = true;
        this.clbColumns.FormattingEnabled = true;
        this.clbColumns.IntegralHeight = false;
        this.clbColumns.Location = new Point(12, 198);
        this.clbColumns.Name = "clbColumns";
        this.clbColumns.Size = new Size(300, 230);
        this.clbColumns.TabIndex = 4;
        this.toolTip.SetToolTip(this.clbColumns, "Angehakte Felder werden angezeigt, die Reihenfolge gilt für die Liste");
        this.clbColumns.SelectedIndexChanged += this.clbColumns_SelectedIndexChanged;

        // btnUp
        this.btnUp.Location = new Point(324, 198);
        this.btnUp.Name = "btnUp";
        this.btnUp.Size = new Size(110, 27);
        this.btnUp.TabIndex = 5;
        this.btnUp.Text = "Nach &oben";
        this.btnUp.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.btnUp, "Markiertes Feld nach oben schieben");
        this.btnUp.Click += this.btnUp_Click;

        // btnDown
        this.btnDown.Location = new Point(324, 231);
        this.btnDown.Name = "btnDown";
        this.btnDown.Size = new Size(110, 27);
        this.btnDown.TabIndex = 6;
        this.btnDown.Text = "Nach &unten";
        this.btnDown.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.btnDown, "Markiertes Feld nach unten schieben");
        this.btnDown.Click += this.btnDown_Click;

        // btnReset
        this.btnReset.Location = new Point(324, 272);
        this.btnReset.Name = "btnReset";
        this.btnReset.Size = new Size(110, 27);
        this.btnReset.TabIndex = 7;
        this.btnReset.Text = "S&tandard";
        this.btnReset.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.btnReset, "Felder und Reihenfolge auf den Standard zurücksetzen");
        this.btnReset.Click += this.btnReset_Click;

        // lblHint
        this.lblHint.ForeColor = Color.FromArgb(104, 112, 114);
        this.lblHint.Location = new Point(324, 312);
        this.lblHint.Name = "lblHint";
        this.lblHint.Size = new Size(184, 116);
        this.lblHint.TabIndex = 8;
        this.lblHint.Text = "Im Spaltenkopf der Liste sortiert ein Klick nach der Spalte. Breite und Reihenfolge lassen sich dort mit der Maus ziehen. Rechtsklick auf den Spaltenkopf blendet Spalten ein und aus.";

        // btnOk
        this.btnOk.Location = new Point(326, 440);
        this.btnOk.Name = "btnOk";
        this.btnOk.Size = new Size(88, 27);
        this.btnOk.TabIndex = 9;
        this.btnOk.Text = "OK";
        this.btnOk.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.btnOk, "Eingaben übernehmen und Fenster schließen");
        this.btnOk.Click += this.btnOk_Click;

        // btnCancel
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(420, 440);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(88, 27);
        this.btnCancel.TabIndex = 10;
        this.btnCancel.Text = "Abbrechen";
        this.btnCancel.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.btnCancel, "Fenster schließen, ohne Änderungen zu übernehmen");

        // MailListViewDialog
        this.AcceptButton = this.btnOk;
        this.AutoScaleDimensions = new SizeF(7F, 15F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new Size(520, 479);
        this.Controls.Add(this.grpLayout);
        this.Controls.Add(this.chkPreview);
        this.Controls.Add(this.chkGroups);
        this.Controls.Add(this.lblColumns);
        this.Controls.Add(this.clbColumns);
        this.Controls.Add(this.btnUp);
        this.Controls.Add(this.btnDown);
        this.Controls.Add(this.btnReset);
        this.Controls.Add(this.lblHint);
        this.Controls.Add(this.btnOk);
        this.Controls.Add(this.btnCancel);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "MailListViewDialog";
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = "Ansicht anpassen";
        this.Load += this.MailListViewDialog_Load;
        this.grpLayout.ResumeLayout(false);
        this.grpLayout.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
