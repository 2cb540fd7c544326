/*
 * A WinForms user control that edits a string-to-string dictionary found by reflection on its
 * parent form: ObjectName names a field or property of the form, and PropertyName names the public
 * dictionary property on that object. Keys are offered from the readable public properties marked
 * Allocateable on the object named by ObjectNameBase. Values can be picked from the header row of
 * a chosen CSV file. Each read or write looks the dictionary up again through GetDictionary,
 * changes it in place and rebuilds the ListView from it sorted by key. The lookups need the
 * control to sit on a form, so filling starts in the Load event or in Reload.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using WelnoTix.Attributes;

namespace WelnoTix.WinForm.Controls
{
    /// <summary>
    /// The control keeps no copy of the allocations. The list view and both combo boxes only show
    /// what the reflected dictionary and the CSV header hold at the last refresh.
    /// </summary>
    public class lvFieldAllocations : UserControl
    {
        private IContainer components;
        private ListView lvAllocations;
        private ColumnHeader colFieldName;
        private ColumnHeader colAllocatedName;
        private ComboBox cmbFieldName;
        private ComboBox cmbAllocatedFieldName;
        private Button btnAdd;
        private Button btnDelete;
        private Button btnClear;
        private Button btnCsv;
        private Label lblFieldName;
        private Label lblAllocatedName;
        private ToolStripStatusLabel lblCsvFile;
        private ToolTip toolTip;

        private string _objectName = "";
        private string _objectNameBase = "";
        private string _propertyName = "";

        /// <summary>
        /// This runs the reflection lookup on every access and yields null whenever ObjectName,
        /// PropertyName or the parent form cannot be resolved.
        /// </summary>
        public Dictionary<string, string> Allocations => GetDictionary();

        [Browsable(true)]
        [Category("WelnoTix")]
        [Description("Objekt im ParentForm, das die Dictionary-Property enthält.")]
        [TypeConverter(typeof(ObjectNameConverter))]
        public string ObjectName
        {
            get => _objectName;
            // Setting ObjectName clears PropertyName. If PropertyName is assigned first and
            // ObjectName second, PropertyName ends up empty and GetDictionary returns null.
            set { _objectName = value; _propertyName = ""; }
        }
        [Browsable(true)]
        [Category("WelnoTix")]
        [Description("Objekt im ParentForm, dessen [Allocateable]-Properties als Feldnamen in cmbFieldName erscheinen.")]
        [TypeConverter(typeof(ObjectNameConverter))]
        public string ObjectNameBase
        {
            get => _objectNameBase; 
            set { _objectNameBase = value; }
        }


        [Browsable(true)]
        [Category("WelnoTix")]
        [Description("Name der Dictionary<string,string>-Property am Objekt ObjectName.")]
        [TypeConverter(typeof(PropertyNameConverter))]
        public string PropertyName
        {
            get => _propertyName;
            set => _propertyName = value;
        }

        public lvFieldAllocations()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Liefert das konfigurierte Objekt: erst als Feld des ParentForms,
        /// dann als Property. Gibt null zurück, wenn nichts gefunden wird.
        /// </summary>
        private object? GetObjectFromForm(string name)
        {
            // FindForm returns null while the control is not yet placed on a form, so calls made
            // before that, such as from the constructor, find nothing.
            if (string.IsNullOrWhiteSpace(name)) return null;

            Form? parentForm = FindForm();
            if (parentForm == null) return null;

            Type parentType = parentForm.GetType();

            // A field of that name wins over a property of the same name, and non-public members
            // count too.
            FieldInfo? field = parentType.GetField(name,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field != null)
                return field.GetValue(parentForm);

            // This is reached only when no instance field matched.
            PropertyInfo? prop = parentType.GetProperty(name,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return prop?.GetValue(parentForm);
        }

        /// <summary>Liefert die Dictionary-Property aus dem konfigurierten ObjectName.</summary>
        private Dictionary<string, string>? GetDictionary()
        {
            if (string.IsNullOrWhiteSpace(PropertyName))
                return null;

            object? target = GetObjectFromForm(ObjectName);
            if (target == null)
                return null;

            // Unlike the form lookup, only public instance properties are searched here. The 'as'
            // cast also gives null when the property exists but holds another type.
            PropertyInfo? prop = target.GetType().GetProperty(PropertyName,
                BindingFlags.Instance | BindingFlags.Public);

            return prop?.GetValue(target) as Dictionary<string, string>;
        }

        // -----------------------------------------------------------------
        //  ComboBox cmbFieldName
        // -----------------------------------------------------------------

        /// <summary>
        /// Befüllt cmbFieldName aus allen [Allocateable]-Properties
        /// des Objektes ObjectNameBase.
        /// </summary>
        private void FillFieldNameCombo()
        {
            string? current = cmbFieldName.Text;
            // The items are cleared before the source is checked, so an unresolved ObjectNameBase
            // leaves the list empty rather than stale.
            cmbFieldName.Items.Clear();

            object? source = GetObjectFromForm(ObjectNameBase);
            if (source == null) return;

            // For example, public readable properties Zip and City, both marked Allocateable (also
            // when marked on a base declaration), appear as City, Zip. Unmarked or write-only
            // properties are left out.
            List<string> fieldNames = source.GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.CanRead && p.IsDefined(typeof(Allocateable), inherit: true))
                .Select(p => p.Name)
                .OrderBy(n => n)
                .ToList();

            foreach (string fieldName in fieldNames)
                cmbFieldName.Items.Add(fieldName);

            // bisherigen Text wiederherstellen, falls noch vorhanden
            if (!string.IsNullOrEmpty(current))
                cmbFieldName.Text = current;
        }

        // -----------------------------------------------------------------
        //  CSV-Import -> cmbAllocatedFieldName
        // -----------------------------------------------------------------

        /// <summary>
        /// Liest die Titelzeile der CSV-Datei und befüllt cmbAllocatedFieldName.
        /// Unterstützt Trennzeichen ';' oder ','.
        /// </summary>
        private void LoadCsvHeaders(string filePath)
        {
            try
            {
                // Erst UTF-8, dann Latin1 als Fallback
                string? headerLine;
                try
                {
                    // The strict UTF-8 decoder throws DecoderFallbackException on invalid bytes.
                    // Because ReadLines reads lazily, that happens inside FirstOrDefault and so
                    // inside this try. Latin-1 then maps every byte and does not throw.
                    headerLine = File.ReadLines(filePath, new UTF8Encoding(false, true)).FirstOrDefault();
                }
                catch (DecoderFallbackException)
                {
                    headerLine = File.ReadLines(filePath, Encoding.Latin1).FirstOrDefault();
                }

                if (string.IsNullOrWhiteSpace(headerLine))
                {
                    MessageBox.Show("Die CSV-Datei ist leer oder hat keine Titelzeile.",
                        "Hinweis", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // One semicolon anywhere in the line decides the separator. For example, "a,b;c"
                // splits into "a,b" and "c".
                char separator = headerLine.Contains(';') ? ';' : ',';

                // Whitespace is trimmed before the quotes, so ' "Name" ' becomes Name. Empty cells
                // are dropped, so "a;;b" gives a and b.
                string[] headers = headerLine.Split(separator)
                    .Select(h => h.Trim().Trim('"'))
                    .Where(h => !string.IsNullOrEmpty(h))
                    .ToArray();

                string? currentText = cmbAllocatedFieldName.Text;
                cmbAllocatedFieldName.Items.Clear();
                foreach (string h in headers)
                    cmbAllocatedFieldName.Items.Add(h);

                // The old value text is kept only when the new header set still contains it.
                if (!string.IsNullOrEmpty(currentText) && cmbAllocatedFieldName.Items.Contains(currentText))
                    cmbAllocatedFieldName.Text = currentText;

                // Dateiname mit Tooltip im Label anzeigen
                lblCsvFile.Text = Path.GetFileName(filePath);
                lblCsvFile.ToolTipText = filePath;
            }
            catch (Exception ex)
            {
                // File errors such as a missing or locked file end here. When they occur before
                // the items are cleared, the previous headers stay in the combo box.
                MessageBox.Show("Fehler beim Lesen der CSV-Datei:\r\n" + ex.Message,
                    "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // -----------------------------------------------------------------
        //  ListView
        // -----------------------------------------------------------------

        public void RefreshList()
        {
            // Clearing the items also drops the selection, and the sorted rebuild means item
            // positions do not stay stable across edits.
            lvAllocations.Items.Clear();

            Dictionary<string, string>? dict = GetDictionary();
            if (dict == null) return;

            foreach (var kvp in dict.OrderBy(k => k.Key))
            {
                var item = new ListViewItem(kvp.Key);
                item.SubItems.Add(kvp.Value);
                lvAllocations.Items.Add(item);
            }
        }

        private void ClearInputs()
        {
            // The selection and the text are reset separately, because the combo boxes accept free
            // text that is not in their item lists.
            cmbFieldName.SelectedIndex = -1;
            cmbFieldName.Text = "";
            cmbAllocatedFieldName.SelectedIndex = -1;
            cmbAllocatedFieldName.Text = "";
            lvAllocations.SelectedItems.Clear();
            cmbFieldName.Focus();
        }

        private void UpdateButtonStates()
        {
            // Only a field name is required. An empty assigned name is accepted and stored as "".
            btnAdd.Enabled = !string.IsNullOrWhiteSpace(cmbFieldName.Text);
            btnDelete.Enabled = lvAllocations.SelectedItems.Count > 0;
        }


        // -----------------------------------------------------------------
        //  Events: Form
        // -----------------------------------------------------------------

        private void lvFieldAllocations_Load(object sender, EventArgs e)
        {
            // Load runs once the control is on its form, so FindForm can resolve the configured
            // objects here.
            FillFieldNameCombo();
            RefreshList();
            UpdateButtonStates();
        }

        // -----------------------------------------------------------------
        //  Events: Schaltflächen
        // -----------------------------------------------------------------

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // The dictionary is checked before the key, so a missing dictionary is reported even
            // when the field name is empty.
            Dictionary<string, string>? dict = GetDictionary();
            if (dict == null)
            {
                MessageBox.Show(
                    "Das Dictionary konnte nicht gefunden werden.\r\n" +
                    "Bitte ObjectName und PropertyName prüfen.",
                    "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Both sides are trimmed. For example, " Zip " and "Zip" store the same key.
            string key = cmbFieldName.Text.Trim();
            string value = cmbAllocatedFieldName.Text.Trim();

            if (string.IsNullOrEmpty(key))
                return;

            if (dict.ContainsKey(key))
            {
                DialogResult result = MessageBox.Show(
                    $"Für '{key}' existiert bereits eine Zuordnung ('{dict[key]}').\r\nÜberschreiben?",
                    "Zuordnung überschreiben", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);

                if (result != DialogResult.Yes) return;
            }

            // The indexer both adds a new key and overwrites an existing one after the
            // confirmation.
            dict[key] = value;
            RefreshList();

            // Selecting the rebuilt row raises SelectedIndexChanged, which copies the stored pair
            // back into the two combo boxes.
            ListViewItem? added = lvAllocations.Items.Cast<ListViewItem>()
                .FirstOrDefault(i => i.Text == key);
            if (added != null)
            {
                added.Selected = true;
                added.EnsureVisible();
            }

            UpdateButtonStates();
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (lvAllocations.SelectedItems.Count == 0) return;

            Dictionary<string, string>? dict = GetDictionary();
            if (dict == null) return;

            // MultiSelect is off, so the first selected item is the only one.
            string key = lvAllocations.SelectedItems[0].Text;

            DialogResult result = MessageBox.Show(
                $"Zuordnung für '{key}' wirklich löschen?",
                "Löschen bestätigen", MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            if (result != DialogResult.Yes) return;

            dict.Remove(key);
            RefreshList();
            // ClearInputs runs after the refresh, because RefreshList has already removed the
            // selected row.
            ClearInputs();
            UpdateButtonStates();
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            ClearInputs();
            UpdateButtonStates();
        }

        /// <summary>CSV-Datei wählen und Spaltentitel in cmbAllocatedFieldName laden.</summary>
        private void btnCsv_Click(object sender, EventArgs e)
        {
            using var dialog = new OpenFileDialog
            {
                Title = "CSV-Datei auswählen",
                Filter = "CSV-Dateien (*.csv)|*.csv|Alle Dateien (*.*)|*.*",
                CheckFileExists = true
            };

            // Cancelling leaves the current headers and file label unchanged.
            if (dialog.ShowDialog() == DialogResult.OK)
                LoadCsvHeaders(dialog.FileName);
        }

        // -----------------------------------------------------------------
        //  Events: ListView / ComboBox
        // -----------------------------------------------------------------

        private void lvAllocations_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lvAllocations.SelectedItems.Count == 0)
            {
                UpdateButtonStates();
                return;
            }

            ListViewItem item = lvAllocations.SelectedItems[0];
            cmbFieldName.Text = item.Text;
            // The second column is read only if the row has it. Otherwise the value box is
            // emptied.
            cmbAllocatedFieldName.Text = item.SubItems.Count > 1 ? item.SubItems[1].Text : "";
            UpdateButtonStates();
        }

        private void cmbFieldName_TextChanged(object sender, EventArgs e)
        {
            UpdateButtonStates();
        }
        private void lvAllocations_DoubleClick(object sender, EventArgs e)
        {
            // The selection change has already loaded the row into both combo boxes, so only focus
            // moves to let the value be edited.
            if (lvAllocations.SelectedItems.Count > 0)
                cmbAllocatedFieldName.Focus();
        }

        private void cmbAllocatedFieldName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // This calls the click handler directly, bypassing btnAdd.Enabled. The handler
                // still returns early on an empty key. SuppressKeyPress keeps the Enter key from
                // reaching the combo box.
                btnAdd_Click(sender, EventArgs.Empty);
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        private void cmbAllocatedFieldName_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Neu laden/befüllen
        /// </summary>
        public void Reload()
        {
            // Unlike Load, this does not call UpdateButtonStates itself. The buttons follow only
            // through the TextChanged and SelectedIndexChanged events that clearing raises.
            FillFieldNameCombo();
            RefreshList();
            ClearInputs();
        }

        protected override void Dispose(bool disposing)
        {
            // Only managed components such as the tooltip are disposed here. The child controls
            // are disposed by the base class through Controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires every event. btnAdd and btnDelete start disabled until
        /// UpdateButtonStates runs, and the Load handler performs the first fill.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            lvAllocations = new ListView();
            colFieldName = new ColumnHeader();
            colAllocatedName = new ColumnHeader();
            cmbFieldName = new ComboBox();
            cmbAllocatedFieldName = new ComboBox();
            btnAdd = new Button();
            btnDelete = new Button();
            btnClear = new Button();
            btnCsv = new Button();
            lblFieldName = new Label();
            lblAllocatedName = new Label();
            lblCsvFile = new ToolStripStatusLabel();
            toolTip = new ToolTip(components);
            SuspendLayout();
            // 
            // lvAllocations
            // 
            lvAllocations.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lvAllocations.Columns.AddRange(new ColumnHeader[] { colFieldName, colAllocatedName });
            lvAllocations.FullRowSelect = true;
            lvAllocations.GridLines = true;
            lvAllocations.Location = new System.Drawing.Point(3, 40);
            lvAllocations.MultiSelect = false;
            lvAllocations.Name = "lvAllocations";
            lvAllocations.Size = new System.Drawing.Size(683, 307);
            lvAllocations.TabIndex = 8;
            lvAllocations.UseCompatibleStateImageBehavior = false;
            lvAllocations.View = View.Details;
            lvAllocations.SelectedIndexChanged += lvAllocations_SelectedIndexChanged;
            lvAllocations.DoubleClick += lvAllocations_DoubleClick;
            // 
            // colFieldName
            // 
            colFieldName.Text = "Feldname";
            colFieldName.Width = 220;
            // 
            // colAllocatedName
            // 
            colAllocatedName.Text = "Zugeordneter Name";
            colAllocatedName.Width = 220;
            // 
            // cmbFieldName
            // 
            cmbFieldName.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            cmbFieldName.AutoCompleteSource = AutoCompleteSource.ListItems;
            cmbFieldName.FormattingEnabled = true;
            cmbFieldName.Location = new System.Drawing.Point(66, 9);
            cmbFieldName.Name = "cmbFieldName";
            cmbFieldName.Size = new System.Drawing.Size(180, 23);
            cmbFieldName.TabIndex = 1;
            cmbFieldName.TextChanged += cmbFieldName_TextChanged;
            // 
            // cmbAllocatedFieldName
            // 
            cmbAllocatedFieldName.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            cmbAllocatedFieldName.AutoCompleteSource = AutoCompleteSource.ListItems;
            cmbAllocatedFieldName.FormattingEnabled = true;
            cmbAllocatedFieldName.Location = new System.Drawing.Point(376, 10);
            cmbAllocatedFieldName.Name = "cmbAllocatedFieldName";
            cmbAllocatedFieldName.Size = new System.Drawing.Size(180, 23);
            cmbAllocatedFieldName.TabIndex = 3;
            cmbAllocatedFieldName.SelectedIndexChanged += cmbAllocatedFieldName_SelectedIndexChanged;
            cmbAllocatedFieldName.KeyDown += cmbAllocatedFieldName_KeyDown;
            // 
            // btnAdd
            // 
            btnAdd.BackgroundImage = Properties.Resources.ic_fluent_add_16_filled;
            btnAdd.BackgroundImageLayout = ImageLayout.Zoom;
            btnAdd.Enabled = false;
            btnAdd.Location = new System.Drawing.Point(562, 9);
            btnAdd.Name = "btnAdd";
            btnAdd.Size = new System.Drawing.Size(24, 24);
            btnAdd.TabIndex = 4;
            toolTip.SetToolTip(btnAdd, "Zuordnung hinzufügen / aktualisieren");
            btnAdd.UseVisualStyleBackColor = true;
            btnAdd.Click += btnAdd_Click;
            // 
            // btnDelete
            // 
            btnDelete.BackgroundImage = Properties.Resources.ic_fluent_delete_24_regular;
            btnDelete.BackgroundImageLayout = ImageLayout.Zoom;
            btnDelete.Enabled = false;
            btnDelete.Location = new System.Drawing.Point(590, 9);
            btnDelete.Name = "btnDelete";
            btnDelete.Size = new System.Drawing.Size(24, 24);
            btnDelete.TabIndex = 5;
            toolTip.SetToolTip(btnDelete, "Ausgewählte Zuordnung löschen");
            btnDelete.UseVisualStyleBackColor = true;
            btnDelete.Click += btnDelete_Click;
            // 
            // btnClear
            // 
            btnClear.Location = new System.Drawing.Point(618, 9);
            btnClear.Name = "btnClear";
            btnClear.Size = new System.Drawing.Size(24, 24);
            btnClear.TabIndex = 6;
            btnClear.Text = "✕";
            toolTip.SetToolTip(btnClear, "Eingabe leeren");
            btnClear.UseVisualStyleBackColor = true;
            btnClear.Click += btnClear_Click;
            // 
            // btnCsv
            // 
            btnCsv.Location = new System.Drawing.Point(646, 9);
            btnCsv.Name = "btnCsv";
            btnCsv.Size = new System.Drawing.Size(40, 24);
            btnCsv.TabIndex = 7;
            btnCsv.Text = "CSV";
            toolTip.SetToolTip(btnCsv, "CSV-Datei auswählen und Spaltentitel in rechte ComboBox laden");
            btnCsv.UseVisualStyleBackColor = true;
            btnCsv.Click += btnCsv_Click;
            // 
            // lblFieldName
            // 
            lblFieldName.AutoSize = true;
            lblFieldName.Location = new System.Drawing.Point(3, 13);
            lblFieldName.Name = "lblFieldName";
            lblFieldName.Size = new System.Drawing.Size(62, 15);
            lblFieldName.TabIndex = 0;
            lblFieldName.Text = "Feldname:";
            // 
            // lblAllocatedName
            // 
            lblAllocatedName.AutoSize = true;
            lblAllocatedName.Location = new System.Drawing.Point(252, 13);
            lblAllocatedName.Name = "lblAllocatedName";
            lblAllocatedName.Size = new System.Drawing.Size(117, 15);
            lblAllocatedName.TabIndex = 2;
            lblAllocatedName.Text = "Zugeordneter Name:";
            // 
            // lblCsvFile
            // 
            lblCsvFile.Name = "lblCsvFile";
            lblCsvFile.Size = new System.Drawing.Size(23, 23);
            // 
            // lvFieldAllocations
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(lblFieldName);
            Controls.Add(cmbFieldName);
            Controls.Add(lblAllocatedName);
            Controls.Add(cmbAllocatedFieldName);
            Controls.Add(btnAdd);
            Controls.Add(btnDelete);
            Controls.Add(btnClear);
            Controls.Add(btnCsv);
            Controls.Add(lvAllocations);
            Name = "lvFieldAllocations";
            Size = new System.Drawing.Size(711, 350);
            Load += lvFieldAllocations_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
