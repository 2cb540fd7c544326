/*
 * Combines a rich text box, which fills the control, with a tool strip of three buttons that
 * toggle bold, italic or underline on the selection. At run time each text change finds the
 * enclosing form and passes it, the direct parent and this control to
 * FormFunctions.SetBoundValues.
 */
using System.ComponentModel;

namespace WelnoTix.WinForm.Controls
{
    /// <summary>
    /// Multi-line rich text box with a small format bar (bold, italic, underline) that writes its
    /// plain text into the property named by ObjectName and PropertyName on its form.
    /// </summary>
    public class BoundExtendedRichTextBox : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        public RichTextBox textBox;
        private ToolStrip toolStrip;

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

        public BoundExtendedRichTextBox()
        {
            InitializeComponent();
            // In the designer no TextChanged handler is attached, so edits made there never reach
            // SetBoundValues.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;

            textBox.TextChanged += textBox_TextChanged;
        }

        private void textBox_TextChanged(object sender, EventArgs e)
        {
            Control control = this;
            // Climbs the parents until a control whose direct base type is named Form; if there is
            // none, the top control is reached and the cast passes null.
            if (control.Parent != null)
            {
                while (control.Parent != null && (control.GetType().BaseType.Name != "Form")) control = control.Parent;
                FormFunctions.SetBoundValues(control as Form, Parent, this);
            }
        }

        private void ToggleStyle(FontStyle style)
        {
            // SelectionFont is null when the selection mixes fonts, and then the box font is the
            // base.
            var font = textBox.SelectionFont ?? textBox.Font;
            // XOR flips only the clicked style, so Bold|Italic ^ Bold gives Italic.
            textBox.SelectionFont = new Font(font, font.Style ^ style);
            textBox.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            textBox = new RichTextBox();
            toolStrip = new ToolStrip();
            SuspendLayout();
            //
            // toolStrip
            //
            toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip.Dock = DockStyle.Top;
            toolStrip.Items.Add(new ToolStripButton("F", null, (s, e) => ToggleStyle(FontStyle.Bold)) { Font = new Font(Font, FontStyle.Bold), ToolTipText = "Fett (Strg+B)" });
            toolStrip.Items.Add(new ToolStripButton("K", null, (s, e) => ToggleStyle(FontStyle.Italic)) { Font = new Font(Font, FontStyle.Italic), ToolTipText = "Kursiv (Strg+I)" });
            toolStrip.Items.Add(new ToolStripButton("U", null, (s, e) => ToggleStyle(FontStyle.Underline)) { Font = new Font(Font, FontStyle.Underline), ToolTipText = "Unterstrichen (Strg+U)" });
            //
            // textBox
            //
            textBox.Dock = DockStyle.Fill;
            textBox.Name = "textBox";
            textBox.TabIndex = 0;
            //
            // BoundExtendedRichTextBox
            //
            Controls.Add(textBox);
            Controls.Add(toolStrip);
            Name = "BoundExtendedRichTextBox";
            Size = new Size(400, 150);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
