using System.ComponentModel;

namespace WelnoTix.WinForm.Controls
{
    /// <summary>
    /// Text box that writes its text into the property named by ObjectName and PropertyName on
    /// its form. Colours (equal, differing, empty), ComparisonGroup, Group and MaxValue are read
    /// by FormFunctions.CompareFields; ContentType and InitMenu give variable fields a picker menu.
    /// </summary>
    public class BoundTextBox : EditTextBox
    {
        private System.ComponentModel.IContainer components = null;

        [Browsable(true)]
        [Category("Data Binding")]
        [Description("Name des Objekts (Feld/Property des Formulars), an das gebunden wird")]
        [TypeConverter(typeof(ObjectNameConverter))]
        public string ObjectName { get; set; } = "";

        [Browsable(true)]
        [Category("Data Binding")]
        [Description("Name der Property innerhalb des Objekts")]
        [TypeConverter(typeof(PropertyNameConverter))]
        public string PropertyName { get; set; } = "";
        public string ComparisonGroup { get; set; } = "";
        public string Group { get; set; } = "";

        public Color EqualColor { get; set; } = Color.White;
        public Color DifferingColor { get; set; } = Color.Salmon;
        public Color EmptyColor { get; set; } = Color.White;
        public decimal MaxValue { get; set; }

        /// <summary>
        /// Kind of value the box holds: "Color", "File", a MIME type such as "image/png" (the
        /// value is the file's content as base64) or empty for plain text.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ContentType { get; set; } = "";

        protected override string EditorTitle
        {
            get { return string.IsNullOrEmpty(PropertyName) ? base.EditorTitle : PropertyName; }
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            // A password box never opens its text in the editor.
            if (PasswordChar != '\0' || UseSystemPasswordChar)
                EditOnDoubleClick = false;
            base.OnDoubleClick(e);
        }

        public BoundTextBox() : base()
        {
            InitializeComponent();
            // No write-back is wired up in the designer, so design-time edits never touch form
            // objects.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;

            this.TextChanged += BoundTextBox_TextChanged;
        }

        private void BoundTextBox_TextChanged(object sender, System.EventArgs e)
        {
            Control control = this;
            if (control.Parent != null)
            {
                while (control.Parent != null && (control.GetType().BaseType.Name != "Form")) control = control.Parent;
                FormFunctions.SetBoundValues(control as Form, Parent, this);
            }
        }

        /// <summary>
        /// Builds the context menu for the ContentType: a colour, file or image picker, for any
        /// other content type the editor; the usual clipboard entries follow.
        /// </summary>
        public void InitMenu()
        {
            var menu = new ContextMenuStrip();
            var kind = ContentType ?? "";
            if (kind.Equals("Color", StringComparison.OrdinalIgnoreCase))
            {
                menu.Items.Add("Farbe auswählen...", null, (s, e) => PickColor());
            }
            else if (kind.Equals("File", StringComparison.OrdinalIgnoreCase))
            {
                menu.Items.Add("Datei auswählen...", null, (s, e) => PickFile(false));
            }
            else if (kind.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                menu.Items.Add("Bild auswählen...", null, (s, e) => PickFile(true));
            }
            else
            {
                menu.Items.Add("Bearbeiten...", null, (s, e) => ShowEditor());
            }
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Ausschneiden", null, (s, e) => Cut());
            menu.Items.Add("Kopieren", null, (s, e) => Copy());
            menu.Items.Add("Einfügen", null, (s, e) => Paste());
            menu.Items.Add("Alles markieren", null, (s, e) => SelectAll());
            ContextMenuStrip?.Dispose();
            ContextMenuStrip = menu;
        }

        private void PickColor()
        {
            using var dialog = new ColorDialog { FullOpen = true };
            try
            {
                if (!string.IsNullOrWhiteSpace(Text))
                    dialog.Color = ColorTranslator.FromHtml(Text.Trim());
            }
            catch
            {
                // Kein lesbarer Farbwert: der Dialog startet mit Schwarz.
            }
            if (dialog.ShowDialog(FindForm()) == DialogResult.OK)
            {
                // #RRGGBB, as HTML templates expect it.
                Text = $"#{dialog.Color.R:X2}{dialog.Color.G:X2}{dialog.Color.B:X2}";
            }
        }

        private void PickFile(bool asImage)
        {
            using var dialog = new OpenFileDialog();
            if (asImage)
                dialog.Filter = "Bilder|*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.svg;*.webp|Alle Dateien|*.*";
            if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
                return;
            Text = asImage ? Convert.ToBase64String(File.ReadAllBytes(dialog.FileName)) : dialog.FileName;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            Name = "BoundTextBox";
            ResumeLayout(false);
        }
    }
}
