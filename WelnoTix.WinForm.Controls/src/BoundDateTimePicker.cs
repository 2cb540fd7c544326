/*
 * Writes a DateTimePicker's value to its form on every change through
 * FormFunctions.SetBoundValues, with the same binding and comparison properties as BoundComboBox.
 */
using System.ComponentModel;
using System.ComponentModel.Design;

namespace WelnoTix.WinForm.Controls {
    public class BoundDateTimePicker : DateTimePicker {
        [Category( "Data Binding" )]
        [Browsable( true )]
        [TypeConverter( typeof( ObjectNameConverter ) )]
        [Description( "Name des Objekts (Feld/Property des Formulars), an das gebunden wird" )]
        public string ObjectName { get; set; } = "";

        [Category( "Data Binding" )]
        [Browsable( true )]
        [TypeConverter( typeof( PropertyNameConverter ) )]
        [Description( "Name der Property innerhalb des Objekts" )]
        public string PropertyName { get; set; } = "";
        public string ComparisonGroup { get; set; } = "";
        public Color EqualColor { get; set; } = Color.White;
        public Color DifferingColor { get; set; } = Color.Salmon;
        /// <summary>
        /// InitializeComponent runs in the designer as well, but the ValueChanged handler is
        /// attached only at run time.
        /// </summary>
        public BoundDateTimePicker() {
            InitializeComponent();
            if ( LicenseManager.UsageMode == LicenseUsageMode.Designtime ) {
                return;
            }
            ValueChanged += BoundDateTimePicker_ValueChanged;
        }
        private void BoundDateTimePicker_ValueChanged( object sender, EventArgs e ) {
            Control parent = this;
            // Stops at the child whose parent is a Form; a picker outside a
            // form writes nothing.
            while ( parent.Parent is not null && parent.Parent is not Form ) {
                parent = parent.Parent;
            }
            if ( parent.Parent is null ) {
                return;
            }
            // The same ancestor Form is passed as both the form and the container, unlike
            // BoundComboBox, which passes its direct parent as the container.
            FormFunctions.SetBoundValues( parent.Parent as Form, parent.Parent, this );
        }
        protected override void Dispose( bool disposing ) {
            if ( disposing && ( components is not null ) ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Gives each new instance the Name "BoundTextBox".
        /// </summary>
        private void InitializeComponent() {
            SuspendLayout();
            Name = "BoundTextBox";
            ResumeLayout( false );
        }
    }
}
