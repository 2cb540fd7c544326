/*
 * Pairs a checkbox with a BoundTextBox. Edits in the inner text box push bound values to the
 * enclosing form through FormFunctions.SetBoundValues. Checking the box unchecks same-Group
 * sibling entries and copies its text into same-Group BoundTextBoxes of the same parent. On Load,
 * each instance attaches its own handler to the checkbox of every BoundCheckedTextBox under the
 * parent, so the control must be placed in a parent before it loads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelnoTix.WinForm.Controls
{
    /// <summary>
    /// A checkbox paired with a bound text box; within a Group, at most one of these is checked,
    /// and checking one copies its text into the plain BoundTextBoxes of that Group.
    /// </summary>
    public class BoundCheckedTextBox : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        public CheckBox CheckBox;
        public BoundTextBox TextBox;

        public BoundCheckedTextBox()
        {
            InitializeComponent();
            // In the designer the constructor stops after building the children, so design-time
            // text edits never reach SetBoundValues.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;

            // The inner text box's text changes are written back through this container, not
            // through the text box itself.
            TextBox.TextChanged += BoundTextBox_TextChanged;
        }
        private void BoundTextBox_TextChanged(object sender, System.EventArgs e)
        {
            // Climbs until the control's parent is a Form, then passes that Form as both the form
            // and the container, with this control as the source.
            Control control = this;
            if (control.Parent != null)
            {
                while (control.Parent != null && !(control.Parent is Form)) control = control.Parent;
                FormFunctions.SetBoundValues((Form)control.Parent, control.Parent, this);
            }
        }
        public string LabelText { get; set; }
        [Browsable(true)]
        [Category("Data Binding")]
        [Description("Name des Objekts (Feld/Property des Formulars), an das gebunden wird")]
        [TypeConverter(typeof(ObjectNameConverter))] // <--- 1. Dropdown im Grid
        public string ObjectName { get; set; } = "";

        [Browsable(true)]
        [Category("Data Binding")]
        [Description("Name der Property innerhalb des Objekts")]
        [TypeConverter(typeof(PropertyNameConverter))] // <--- 2. Dropdown im Grid
        public string PropertyName { get; set; } = "";
        public string ComparisonGroup { get; set; } = "";
        public string Group { get; set; } = "";


        // Property, um die Farben einzustellen
        public Color EqualColor { get; set; } = Color.White;
        public Color DifferingColor { get; set; } = Color.Salmon;
        public Color EmptyColor { get; set; } = Color.White;


        /// <summary>
        /// Runs at Load, so Parent must already be set, and checkboxes of siblings added later do
        /// not get this instance's handler.
        /// </summary>
        private void BoundCheckedTextBox_Load(object sender, EventArgs e)
        {
            // LabelText is copied once at Load, so setting it later does not change the caption.
            CheckBox.Text = LabelText;
            // Every sibling subscribes this instance's handler to every sibling's checkbox, so
            // with n siblings each checkbox change runs the handler n times.
            foreach (Control cb in Parent.Controls)
            {
                if (cb is BoundCheckedTextBox)
                {
                    ((BoundCheckedTextBox)cb).CheckBox.CheckedChanged += cb_CheckedChanged;
                }
            }
        }

        private void cb_CheckedChanged(object sender, EventArgs e)
        {
            // The handler is attached to sibling checkboxes, so the sender may belong to another
            // instance, and the Group is read from the sender's parent, not from this.Group.
            CheckBox cb = (CheckBox)sender;

            foreach (Control bcb in Parent.Controls)
            {
                if (cb.Checked)
                {

                    // Unchecking a sibling fires its CheckedChanged too, but those calls find an
                    // unchecked sender and do nothing. For example, checking B in a group with A
                    // and C unchecks only A and C.
                    if (bcb is BoundCheckedTextBox && ((BoundCheckedTextBox)bcb).Group == ((BoundCheckedTextBox)cb.Parent).Group && ((BoundCheckedTextBox)bcb).CheckBox != cb)
                    {
                        ((BoundCheckedTextBox)bcb).CheckBox.Checked = !cb.Checked;
                    }
                    if (bcb is BoundTextBox && cb.Checked == true && ((BoundTextBox)bcb).Group == ((BoundCheckedTextBox)cb.Parent).Group)
                    {
                        // Copies the checked entry's text into the same-group text boxes.
                        bcb.Text = ((BoundCheckedTextBox)cb.Parent).TextBox.Text;
                    }
                }
            }
        }

        private void TextBox_TextChanged(object sender, EventArgs e) { }

        private void CheckBox_CheckedChanged(object sender, EventArgs e) { }
        public decimal MaxValue { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            CheckBox = new CheckBox();
            TextBox = new BoundTextBox();
            SuspendLayout();
            //
            // CheckBox
            //
            CheckBox.AutoSize = true;
            CheckBox.Location = new Point(12, 3);
            CheckBox.Name = "CheckBox";
            CheckBox.Size = new Size(80, 17);
            CheckBox.TabIndex = 0;
            CheckBox.Text = "checkBox1";
            CheckBox.UseVisualStyleBackColor = true;
            //
            // TextBox
            //
            TextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            TextBox.ComparisonGroup = "";
            TextBox.DifferingColor = Color.Salmon;
            TextBox.EmptyColor = Color.White;
            TextBox.EqualColor = Color.White;
            TextBox.Group = "";
            TextBox.Location = new Point(98, 1);
            TextBox.MaxValue = new decimal(new int[] { 0, 0, 0, 0 });
            TextBox.Name = "TextBox";
            TextBox.ObjectName = "";
            TextBox.PropertyName = "";
            TextBox.Size = new Size(458, 20);
            TextBox.TabIndex = 1;
            TextBox.TextChanged += TextBox_TextChanged;
            //
            // BoundCheckedTextBox
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(TextBox);
            Controls.Add(CheckBox);
            Name = "BoundCheckedTextBox";
            Size = new Size(574, 24);
            Load += BoundCheckedTextBox_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
