/*
 * A checkbox that can be tied to a named object and property, with ObjectName and PropertyName
 * picked from dropdowns in the designer's property grid. At run time, each toggle passes the
 * enclosing form, the direct parent and the checkbox itself to FormFunctions.SetBoundValues.
 */
using System.ComponentModel;

namespace WelnoTix.WinForm.Controls
{
    public class BoundCheckBox : CheckBox
    {

        private System.ComponentModel.IContainer components = null;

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

        public BoundCheckBox() : base()
        {
            InitializeComponent();
            // In the designer the handler is never attached, so toggling the box there never
            // reaches the binding code.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;

            this.CheckedChanged += BoundCheckBox_CheckedChanged;
        }

        private void BoundCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            Control control = this;
            // A box with no parent does nothing on toggle.
            if (control.Parent != null)
            {
                while (control.Parent != null && (control.GetType().BaseType.Name != "Form")) control = control.Parent;
                FormFunctions.SetBoundValues(control as Form, Parent, this);
            }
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
            //
            // BouindCheckBox
            //
            Name = "BouindCheckBox";
            ResumeLayout(false);
        }
    }
}
