/*
 * Edits meeting types in a grid and returns them through Types, but only once OK passes
 * validation. The constructor that takes types and locations fills the grid and keeps each type's
 * Id in its row's Tag. Edited rows therefore keep their Id, while new rows get a fresh GUID. The
 * location editor suggests the given locations. btnOk_Click reads each row through Cell and checks
 * minutes through Minutes; on the first error Invalid selects the cell, warns and leaves the
 * dialog open.
 */
using System.ComponentModel;
using System.Globalization;

using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Pflegt die Termintypen: Art, Ort, Dauer und Vor-/Nachbereitung. Der Ort kann einer der bekannten
/// Orte sein oder ein beliebiger eigener.
/// </summary>
public class MeetingTypesDialog : Form
{
    // Eine Vor- oder Nachbereitung länger als einen Arbeitstag ist ganz sicher ein Tippfehler.
    private const int MaxMinutes = 480;

    /// <summary>
    /// Stays empty with the parameterless constructor; the other constructor replaces it with a
    /// list built from the given locations.
    /// </summary>
    private readonly List<string> _locations = [];

    /// <summary>
    /// Holds the accepted rows only after a successful OK; Cancel leaves it as it was.
    /// </summary>
    public List<MeetingType> Types { get; private set; } = [];


    public MeetingTypesDialog()
    {
        InitializeComponent();

        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    public MeetingTypesDialog(IEnumerable<MeetingType> types, IEnumerable<string> locations) : this()
    {
        _locations = locations.ToList();

        // The combo column's values are providers and its labels are texts, so the provider stored
        // in each row below is shown by its label.
        colOnline.DataSource = OnlineChoice.All();
        colOnline.DisplayMember = nameof(OnlineChoice.Text);
        colOnline.ValueMember = nameof(OnlineChoice.Provider);

        foreach (MeetingType type in types)
        {
            // A duration of 0 is shown as an empty cell, e.g. 0 → "" and 30 → "30", and an empty
            // cell is read back as 0; before and after always show a number.
            int idx = gridTypes.Rows.Add(
                type.Name,
                type.Online,
                type.Location,
                type.DurationMinutes > 0 ? type.DurationMinutes.ToString(CultureInfo.CurrentCulture) : string.Empty,
                type.BeforeMinutes.ToString(CultureInfo.CurrentCulture),
                type.AfterMinutes.ToString(CultureInfo.CurrentCulture));
            // The Tag carries the Id back to btnOk_Click so an edited type keeps its identity.
            gridTypes.Rows[idx].Tag = type.Id;
        }
    }

    /// <summary>
    /// Bei einer neuen Zeile steht die Art von Anfang an auf „Vor Ort".
    /// </summary>
    private void gridTypes_DefaultValuesNeeded(object? sender, DataGridViewRowEventArgs e)
        => e.Row.Cells[colOnline.Index].Value = OnlineMeetingProvider.None;

    /// <summary>
    /// Im Feld „Ort“ macht die Bearbeitung Ortsvorschläge.
    /// </summary>
    private void gridTypes_EditingControlShowing(object? sender, DataGridViewEditingControlShowingEventArgs e)
    {
        if (e.Control is not TextBox textBox)
            return;

        // The grid can reuse one TextBox editor for several text columns, so autocomplete is
        // switched off again for every column but the location.
        if (gridTypes.CurrentCell?.OwningColumn == colLocation)
        {
            var source = new AutoCompleteStringCollection();
            source.AddRange([.. _locations]);

            textBox.AutoCompleteCustomSource = source;
            textBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
            textBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
        }
        else
        {
            textBox.AutoCompleteMode = AutoCompleteMode.None;
        }
    }

    private void btnOk_Click(object? sender, EventArgs e)
    {
        // Commits the cell still being edited so its text is included in the checks.
        gridTypes.EndEdit();

        var result = new List<MeetingType>();

        foreach (DataGridViewRow row in gridTypes.Rows)
        {
            if (row.IsNewRow)
                continue;

            string name = Cell(row, colName);
            // Any cell value that is not a provider, such as null, counts as on-site.
            var online = row.Cells[colOnline.Index].Value is OnlineMeetingProvider provider ? provider : OnlineMeetingProvider.None;
            string location = Cell(row, colLocation);

            string duration = Cell(row, colDuration);
            string before = Cell(row, colBefore);
            string after = Cell(row, colAfter);

            // Eine vollständig leere Zeile wird einfach übersprungen.
            if (name.Length == 0 && online == OnlineMeetingProvider.None
                && location.Length == 0 && duration.Length == 0 && before.Length == 0 && after.Length == 0)
                continue;

            if (name.Length == 0)
            {
                Invalid(row, colName, L.T("Bitte jedem Termintyp einen Namen geben."));
                return;
            }

            // Compares only against rows already accepted, so of "Team" and "team" the second is
            // rejected.
            if (result.Any(t => string.Equals(t.Name, name, StringComparison.CurrentCultureIgnoreCase)))
            {
                Invalid(row, colName, L.T("Den Termintyp „{0}“ gibt es schon.", name));
                return;
            }

            // Eine Dauer kürzer als 15 Minuten ist ganz sicher ein Tippfehler.
            if (!Minutes(duration, out int minutes) || minutes > 0 && minutes < 15)
            {
                // Empty text gives 0, which keeps the set duration; "10" parses but lies between 1
                // and 14, and "500" fails the upper limit in Minutes.
                Invalid(row, colDuration, L.T("Die Dauer bitte leer lassen oder in Minuten angeben (15 bis {0}).", MaxMinutes));
                return;
            }

            if (!Minutes(before, out int beforeMinutes))
            {
                Invalid(row, colBefore, L.T("Die Vorbereitung bitte in Minuten angeben (0 bis {0}).", MaxMinutes));
                return;
            }

            if (!Minutes(after, out int afterMinutes))
            {
                Invalid(row, colAfter, L.T("Die Nachbereitung bitte in Minuten angeben (0 bis {0}).", MaxMinutes));
                return;
            }

            // A row without a string Tag is new and gets a 32-digit hex GUID.
            result.Add(new MeetingType
            {
                Id = row.Tag as string ?? Guid.NewGuid().ToString("N"),
                Name = name,
                Online = online,
                Location = location,
                DurationMinutes = minutes,
                BeforeMinutes = beforeMinutes,
                AfterMinutes = afterMinutes
            });
        }

        // Types is set before DialogResult, because setting DialogResult closes the modally shown
        // dialog.
        Types = result;
        DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Null becomes an empty string, and trimming makes a blank cell count as empty.
    /// </summary>
    private static string Cell(DataGridViewRow row, DataGridViewColumn column)
        => Convert.ToString(row.Cells[column.Index].Value, CultureInfo.CurrentCulture)?.Trim() ?? string.Empty;

    /// <summary>
    /// Eine ausgefüllte Minutenzahl muss eine Zahl sein; leer gilt als 0.
    /// </summary>
    private static bool Minutes(string text, out int minutes)
    {
        // Empty text is accepted as 0 without parsing.
        minutes = 0;

        // && binds tighter than ||, so the range check applies only to text that was filled in:
        // "-5" and "481" fail, "480" passes.
        return text.Length == 0 || int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out minutes)
            && minutes >= 0 && minutes <= MaxMinutes;
    }

    private void Invalid(DataGridViewRow row, DataGridViewColumn column, string text)
    {
        // Moves the selection to the faulty cell before the warning appears.
        gridTypes.CurrentCell = row.Cells[column.Index];
        DialogHelper.Warn(this, text, gridTypes);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components is not null)
            components.Dispose();

        base.Dispose(disposing);
    }

    #region Vom Designer erzeugt

    /// <summary>
    /// Builds the layout; the column order set here is the order of the values passed to Rows.Add.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        toolTip = new ToolTip(components);

        lblInfo = new global::System.Windows.Forms.Label();
        gridTypes = new global::System.Windows.Forms.DataGridView();
        colName = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
        colOnline = new global::System.Windows.Forms.DataGridViewComboBoxColumn();
        colLocation = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
        colDuration = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
        colBefore = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
        colAfter = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
        btnOk = new global::System.Windows.Forms.Button();
        btnCancel = new global::System.Windows.Forms.Button();
        ((System.ComponentModel.ISupportInitialize)(gridTypes)).BeginInit();
        SuspendLayout();
        // 
        // lblInfo
        // 
        lblInfo.Location = new System.Drawing.Point(12, 9);
        lblInfo.Name = "lblInfo";
        lblInfo.Size = new System.Drawing.Size(776, 36);
        lblInfo.TabIndex = 0;
        lblInfo.Text = "Dauer leer = die eingestellte Dauer bleibt. Vor- und Nachbereitung (z. B. Anfahrt) müssen bei den Vorschlägen ebenfalls frei sein. Der Ort kann einer der Standardorte oder ein eigener sein.";
        // 
        // gridTypes
        // 
        gridTypes.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        gridTypes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        gridTypes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { colName, colOnline, colLocation, colDuration, colBefore, colAfter });
        gridTypes.Location = new System.Drawing.Point(12, 50);
        gridTypes.Name = "gridTypes";
        gridTypes.RowHeadersWidth = 24;
        gridTypes.Size = new System.Drawing.Size(776, 240);
        gridTypes.TabIndex = 1;
        gridTypes.DefaultValuesNeeded += gridTypes_DefaultValuesNeeded;
        gridTypes.EditingControlShowing += gridTypes_EditingControlShowing;
        // 
        // colName
        // 
        colName.HeaderText = "Termintyp";
        colName.Name = "colName";
        colName.Width = 140;
        colName.ToolTipText = "Name des Termintyps";
        // 
        // colOnline
        // 
        colOnline.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
        colOnline.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        colOnline.HeaderText = "Art";
        colOnline.Name = "colOnline";
        colOnline.Width = 170;
        colOnline.ToolTipText = "Vor Ort, Online-Besprechung oder Fernwartung";
        // 
        // colLocation
        // 
        colLocation.HeaderText = "Ort";
        colLocation.Name = "colLocation";
        colLocation.Width = 150;
        colLocation.ToolTipText = "Ort – leer lassen, dann bleibt der eingestellte Ort";
        // 
        // colDuration
        // 
        colDuration.HeaderText = "Dauer (Min.)";
        colDuration.Name = "colDuration";
        colDuration.Width = 70;
        colDuration.ToolTipText = "Dauer in Minuten – leer lassen, dann bleibt die eingestellte Dauer";
        // 
        // colBefore
        // 
        colBefore.HeaderText = "Vorbereitung (Min.)";
        colBefore.Name = "colBefore";
        colBefore.Width = 90;
        colBefore.ToolTipText = "Freie Zeit vor dem Termin in Minuten, z. B. für die Anfahrt";
        // 
        // colAfter
        // 
        colAfter.HeaderText = "Nachbereitung (Min.)";
        colAfter.Name = "colAfter";
        colAfter.Width = 95;
        colAfter.ToolTipText = "Freie Zeit nach dem Termin in Minuten";
        // 
        // btnOk
        // 
        btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        btnOk.Location = new System.Drawing.Point(606, 302);
        btnOk.Name = "btnOk";
        btnOk.Size = new System.Drawing.Size(88, 27);
        btnOk.TabIndex = 2;
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnOk, "Eingaben übernehmen und Fenster schließen");
        btnOk.Click += btnOk_Click;
        // 
        // btnCancel
        // 
        btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btnCancel.Location = new System.Drawing.Point(700, 302);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(88, 27);
        btnCancel.TabIndex = 3;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCancel, "Fenster schließen, ohne Änderungen zu übernehmen");

        // 
        // MeetingTypesDialog
        // 
        AcceptButton = btnOk;
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new System.Drawing.Size(800, 341);
        Controls.Add(lblInfo);
        Controls.Add(gridTypes);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);

        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new Size(500, 300);
        Name = "MeetingTypesDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Termintypen";
        ((System.ComponentModel.ISupportInitialize)gridTypes).EndInit();
        ResumeLayout(false);
    }

    /// <summary>
    /// Assigned in InitializeComponent, which the constructor calls first, so these are never null
    /// afterwards.
    /// </summary>
    private IContainer components = null!;
    private Button btnOk = null!;
    private Button btnCancel = null!;
    private ToolTip toolTip = null!;
    private Label lblInfo = null!;
    private DataGridView gridTypes = null!;
    private DataGridViewTextBoxColumn colName = null!;
    private DataGridViewComboBoxColumn colOnline = null!;
    private DataGridViewTextBoxColumn colLocation = null!;
    private DataGridViewTextBoxColumn colDuration = null!;
    private DataGridViewTextBoxColumn colBefore = null!;
    private DataGridViewTextBoxColumn colAfter = null!;

    #endregion
}
