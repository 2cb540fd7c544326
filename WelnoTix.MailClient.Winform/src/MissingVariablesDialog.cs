/*
 * Shows a dialog that collects values for variables still unfilled in a subject or text: single
 * values in one grid, and rows of lines for each repeated block in a second grid. The data
 * constructor fills the single-value grid, builds one table per block and collapses the layout
 * rows of any empty section. Choosing a block in the combo box rebinds the lines grid to that
 * block's table. Closing commits pending edits, so the two read-only properties, which rebuild
 * their lists from the grids and tables on every get, return what the user typed.
 */
using System.ComponentModel;
using System.Data;

using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.Winform;
using WelnoTix.ObjectExtensions;

namespace WelnoTix.MailClient
{
    public class MissingVariablesDialog : Form
    {
        private IContainer components;
        private TableLayoutPanel tlpMain;
        private Label lblInfo;
        private Label lblVariables;
        private DataGridView dgvVariables;
        private DataGridViewTextBoxColumn colName;
        private DataGridViewTextBoxColumn colValue;
        private Panel pnlRepeatedHeader;
        private Label lblRepeated;
        private ComboBox cmbRepeated;
        private DataGridView dgvLines;
        private Panel pnlButtons;
        private Button btnOk;
        private Button btnCancel;
        private ToolTip toolTip;

        /// <summary>
        /// Holds one table per block, in the order given; the tables outlive the grid binding and
        /// are read by RepeatedVariables after the dialog closes.
        /// </summary>
        private readonly List<DataTable> _lineTables = new();

        public MissingVariablesDialog()
        {
            InitializeComponent();
            Localizer.Apply(this);

            this.Font = MailTheme.UiFont;
        }

        /// <summary>
        /// Each name becomes a row with an empty value, and each block becomes a table with one
        /// column per distinct variable and no rows, so lines are added by the user in dgvLines.
        /// For example, a block listing A, B, A gets columns A and B.
        /// </summary>
        public MissingVariablesDialog(IEnumerable<string> variableNames, IEnumerable<RepeatedVariable> repeatedVariables)
            : this()
        {
            foreach (var name in variableNames)
            {
                dgvVariables.Rows.Add(name, string.Empty);
            }

            foreach (var repeatedVariable in repeatedVariables)
            {
                var table = new DataTable(repeatedVariable.Name);

                foreach (var variable in repeatedVariable.Variables)
                {
                    // A block can list the same variable name more than once; DataTable rejects
                    // duplicate column names, so each name becomes one column.
                    if (!table.Columns.Contains(variable.Name))

                        table.Columns.Add(variable.Name, typeof(string));
                }

                _lineTables.Add(table);

                cmbRepeated.Items.Add(repeatedVariable.Name);
            }

            // AllowUserToAddRows is false on dgvVariables, so this count holds only the given
            // names and no placeholder row.
            bool hasVariables = dgvVariables.Rows.Count > 0;
            bool hasLines = _lineTables.Count > 0;

            lblVariables.Visible = hasVariables;

            dgvVariables.Visible = hasVariables;

            // With no single values, row 2 is switched to a fixed height of 0 so the block grid
            // gets the space that row would have taken as a percentage.
            tlpMain.RowStyles[2].SizeType = hasVariables ? SizeType.Percent : SizeType.Absolute;

            tlpMain.RowStyles[2].Height = hasVariables ? 50 : 0;

            pnlRepeatedHeader.Visible = hasLines;

            dgvLines.Visible = hasLines;

            // 34 is the height of pnlRepeatedHeader; 0 hides the header row when there are no
            // blocks.
            tlpMain.RowStyles[3].Height = hasLines ? 34 : 0;

            // When only one section has content, its row is the only percent row left and takes
            // all remaining height.
            tlpMain.RowStyles[4].SizeType = hasLines ? SizeType.Percent : SizeType.Absolute;

            tlpMain.RowStyles[4].Height = hasLines ? 50 : 0;

            if (hasLines)
            {
                // Selecting the first block raises SelectedIndexChanged, which binds dgvLines to
                // its table.
                cmbRepeated.SelectedIndex = 0;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<Variable> Variables
        {
            // Reads the current cells on each get; a null cell value becomes an empty string.
            get => dgvVariables.Rows.Cast<DataGridViewRow>()

                .Where(r => !r.IsNewRow)

                .Select(r => Variable.Create(Convert.ToString(r.Cells[colName.Index].Value) ?? string.Empty, Convert.ToString(r.Cells[colValue.Index].Value) ?? string.Empty))

                .ToList();
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<RepeatedVariable> RepeatedVariables
        {
            // Deleted rows are skipped, and Priority is the position among the remaining rows,
            // counting from 0. For example, rows 0, 1, 2 with row 1 deleted yield priorities 0 and
            // 1. Empty cells hold DBNull, which Convert.ToString turns into an empty string.
            get => _lineTables.Select(table => new RepeatedVariable
            {
                Name = table.TableName,

                Lines = table.Rows.Cast<DataRow>()

                    .Where(row => row.RowState != DataRowState.Deleted)

                    .Select((row, index) => new RepeatedVariableLine
                    {
                        Priority = index,

                        Variables = table.Columns.Cast<DataColumn>()

                            .Select(column => Variable.Create(column.ColumnName, Convert.ToString(row[column]) ?? string.Empty)).ToList()

                    }).ToList()

            }).ToList();
        }

        private void cmbRepeated_SelectedIndexChanged(object? sender, EventArgs e)
        {
            // Commits a pending cell edit into the table that is still bound, before the grid is
            // switched to another block; otherwise the typed value could be lost.
            dgvLines.EndEdit();

            if (dgvLines.DataSource is not null)

                BindingContext[dgvLines.DataSource].EndCurrentEdit();

            // _lineTables and cmbRepeated.Items are filled in the same loop, so a combo index is
            // also an index into _lineTables. SelectedIndex is -1 when nothing is selected, which
            // unbinds the grid.
            dgvLines.DataSource = cmbRepeated.SelectedIndex >= 0 ? _lineTables[cmbRepeated.SelectedIndex] : null;
        }

        /// <summary>
        /// This handler runs whether the dialog is closed with OK, Cancel or the window frame, so
        /// edits are committed in every case.
        /// </summary>
        private void MissingVariablesDialog_FormClosing(object? sender, FormClosingEventArgs e)
        {
            dgvVariables.EndEdit();

            dgvLines.EndEdit();

            // EndEdit alone can leave the current row of the bound table in edit. EndCurrentEdit
            // on the binding manager commits it, so RepeatedVariables sees the row after the
            // dialog closes.
            if (dgvLines.DataSource is not null)

                BindingContext[dgvLines.DataSource].EndCurrentEdit();
        }

        /// <summary>
        /// Runs only when there are single variables; with only blocks, no cell is put into edit.
        /// </summary>
        private void MissingVariablesDialog_Shown(object? sender, EventArgs e)
        {
            // Puts the caret straight into the first value cell so the user can start typing at
            // once.
            if (dgvVariables.Visible && dgvVariables.Rows.Count > 0)
            {
                dgvVariables.Focus();

                dgvVariables.CurrentCell = dgvVariables.Rows[0].Cells[colValue.Index];

                dgvVariables.BeginEdit(true);
            }
        }

        /// <summary>
        /// The components container owns the tool tip, so disposing it releases that too.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The constructor addresses row styles by index, so rows 2, 3 and 4 must stay the variable
        /// grid, the block header and the lines grid in that order.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            toolTip = new ToolTip(components);
            tlpMain = new TableLayoutPanel();
            lblInfo = new Label();
            lblVariables = new Label();
            dgvVariables = new DataGridView();
            colName = new DataGridViewTextBoxColumn();
            colValue = new DataGridViewTextBoxColumn();
            pnlRepeatedHeader = new Panel();
            lblRepeated = new Label();
            cmbRepeated = new ComboBox();
            dgvLines = new DataGridView();
            pnlButtons = new Panel();
            btnOk = new Button();
            btnCancel = new Button();
            tlpMain.SuspendLayout();
            ((ISupportInitialize)dgvVariables).BeginInit();
            pnlRepeatedHeader.SuspendLayout();
            ((ISupportInitialize)dgvLines).BeginInit();
            pnlButtons.SuspendLayout();
            SuspendLayout();

            // tlpMain
            tlpMain.ColumnCount = 1;
            tlpMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tlpMain.Controls.Add(lblInfo, 0, 0);
            tlpMain.Controls.Add(lblVariables, 0, 1);
            tlpMain.Controls.Add(dgvVariables, 0, 2);
            tlpMain.Controls.Add(pnlRepeatedHeader, 0, 3);
            tlpMain.Controls.Add(dgvLines, 0, 4);
            tlpMain.Controls.Add(pnlButtons, 0, 5);
            tlpMain.Dock = DockStyle.Fill;
            tlpMain.Location = new Point(0, 0);
            tlpMain.Name = "tlpMain";
            tlpMain.Padding = new Padding(10);
            tlpMain.RowCount = 6;
            tlpMain.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tlpMain.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tlpMain.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tlpMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
            tlpMain.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tlpMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 44F));
            tlpMain.Size = new Size(620, 520);
            tlpMain.TabIndex = 0;

            // lblInfo
            lblInfo.AutoSize = true;
            lblInfo.Margin = new Padding(3, 0, 3, 10);
            lblInfo.MaximumSize = new Size(590, 0);
            lblInfo.Name = "lblInfo";
            lblInfo.Size = new Size(580, 30);
            lblInfo.TabIndex = 0;
            lblInfo.Text = "Diese Variablen sind in Betreff oder Text noch nicht belegt. Leer gelassene Werte werden entfernt, ein Block ohne Zeilen fällt weg.";

            // lblVariables
            lblVariables.AutoSize = true;
            lblVariables.Font = new Font("Segoe UI Semibold", 9F);
            lblVariables.Margin = new Padding(3, 0, 3, 4);
            lblVariables.Name = "lblVariables";
            lblVariables.Size = new Size(57, 15);
            lblVariables.TabIndex = 1;
            lblVariables.Text = "Variablen";

            // dgvVariables
            dgvVariables.AllowUserToAddRows = false;
            dgvVariables.AllowUserToDeleteRows = false;
            dgvVariables.AllowUserToResizeRows = false;
            dgvVariables.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvVariables.BackgroundColor = SystemColors.Window;
            dgvVariables.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvVariables.Columns.AddRange(new DataGridViewColumn[] { colName, colValue });
            dgvVariables.Dock = DockStyle.Fill;
            dgvVariables.EditMode = DataGridViewEditMode.EditOnEnter;
            dgvVariables.Name = "dgvVariables";
            toolTip.SetToolTip(dgvVariables, "Variablen, die noch keinen Wert haben – Wert in der rechten Spalte eintragen");
            dgvVariables.RowHeadersVisible = false;
            dgvVariables.Size = new Size(594, 180);
            dgvVariables.TabIndex = 2;

            // colName
            colName.FillWeight = 35F;
            colName.HeaderText = "Variable";
            colName.Name = "colName";
            colName.ToolTipText = "Name der Variablen";
            colName.ReadOnly = true;

            // colValue
            colValue.FillWeight = 65F;
            colValue.HeaderText = "Wert";
            colValue.Name = "colValue";
            colValue.ToolTipText = "Wert, der an Stelle der Variablen eingesetzt wird – leer lassen, um sie zu entfernen";

            // pnlRepeatedHeader
            pnlRepeatedHeader.Controls.Add(lblRepeated);
            pnlRepeatedHeader.Controls.Add(cmbRepeated);
            pnlRepeatedHeader.Dock = DockStyle.Fill;
            pnlRepeatedHeader.Margin = new Padding(0);
            pnlRepeatedHeader.Name = "pnlRepeatedHeader";
            pnlRepeatedHeader.Size = new Size(600, 34);
            pnlRepeatedHeader.TabIndex = 3;

            // lblRepeated
            lblRepeated.AutoSize = true;
            lblRepeated.Font = new Font("Segoe UI Semibold", 9F);
            lblRepeated.Location = new Point(3, 11);
            lblRepeated.Name = "lblRepeated";
            lblRepeated.Size = new Size(140, 15);
            lblRepeated.TabIndex = 0;
            lblRepeated.Text = "Zeilen für Block";

            // cmbRepeated
            cmbRepeated.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbRepeated.FormattingEnabled = true;
            cmbRepeated.Location = new Point(150, 7);
            cmbRepeated.Name = "cmbRepeated";
            toolTip.SetToolTip(cmbRepeated, "Block mit Wiederholungszeilen, dessen Zeilen bearbeitet werden");
            cmbRepeated.Size = new Size(250, 23);
            cmbRepeated.TabIndex = 1;
            cmbRepeated.SelectedIndexChanged += cmbRepeated_SelectedIndexChanged;

            // dgvLines
            dgvLines.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvLines.BackgroundColor = SystemColors.Window;
            dgvLines.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvLines.Dock = DockStyle.Fill;
            dgvLines.Name = "dgvLines";
            toolTip.SetToolTip(dgvLines, "Zeilen des gewählten Blocks – jede Zeile erscheint einmal in der Nachricht");
            dgvLines.Size = new Size(594, 180);
            dgvLines.TabIndex = 4;

            // pnlButtons
            pnlButtons.Controls.Add(btnOk);
            pnlButtons.Controls.Add(btnCancel);
            pnlButtons.Dock = DockStyle.Fill;
            pnlButtons.Margin = new Padding(0);
            pnlButtons.Name = "pnlButtons";
            pnlButtons.Size = new Size(600, 44);
            pnlButtons.TabIndex = 5;

            // btnOk
            btnOk.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Location = new Point(374, 10);
            btnOk.Name = "btnOk";
            toolTip.SetToolTip(btnOk, "Werte in Betreff und Text einsetzen");
            btnOk.Size = new Size(110, 28);
            btnOk.TabIndex = 0;
            btnOk.Text = "Übernehmen";
            btnOk.UseVisualStyleBackColor = true;

            // btnCancel
            btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(490, 10);
            btnCancel.Name = "btnCancel";
            toolTip.SetToolTip(btnCancel, "Ohne Werte fortfahren");
            btnCancel.Size = new Size(110, 28);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "Überspringen";
            btnCancel.UseVisualStyleBackColor = true;

            // MissingVariablesDialog
            AcceptButton = btnOk;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(620, 520);
            Controls.Add(tlpMain);
            MinimizeBox = false;
            MinimumSize = new Size(460, 320);
            Name = "MissingVariablesDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Fehlende Variablen";
            FormClosing += MissingVariablesDialog_FormClosing;
            Shown += MissingVariablesDialog_Shown;
            tlpMain.ResumeLayout(false);
            tlpMain.PerformLayout();
            ((ISupportInitialize)dgvVariables).EndInit();
            pnlRepeatedHeader.ResumeLayout(false);
            pnlRepeatedHeader.PerformLayout();
            ((ISupportInitialize)dgvLines).EndInit();
            pnlButtons.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
