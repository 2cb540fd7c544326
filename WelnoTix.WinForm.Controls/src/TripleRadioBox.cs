namespace WelnoTix.WinForm.Controls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// All is value 0, so default(TripleRadioDecision) and the field initializer both mean All.
    /// </summary>
    public enum TripleRadioDecision
    {
        All,
        Yes,
        No
    }
    /// <summary>
    /// Benutzerdefinierte Steuerelemente, die radioButton, label und groupBox enthalten. 
    /// </summary>
    [DefaultEvent("StateChanged")]
    public partial class TripleRadioBox : UserControl
    {
        // Beim Start muss eine valide Auswahl gesetzt sein (ansonsten OnStateChanged wegen != inChange nicht getriggert)
        private TripleRadioDecision decision = TripleRadioDecision.All;
        private bool inChange = false;
        private string text;

        // Ereignis ist zentraler Zugriffspunkt: wenn Radionbutton ausgewählt wird, wird Ereignis ausgelöst
        public event System.EventHandler StateChanged;
        /// <summary>
        /// Its handlers are wired after StateChanged's, so one click runs StateChanged subscribers
        /// first, then DecisionChanged subscribers, then the bound-value write-back.
        /// </summary>
        public event System.EventHandler DecisionChanged;

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Behavior")]
        [Description("Aktuelle Auswahl der drei Optionen (alle/ja/nein)")]
        [DefaultValue(TripleRadioDecision.All)]
        public TripleRadioDecision Decision
        {
            get => decision;
            set
            {
                // Setting the current value again returns here without touching the buttons, so no
                // events are raised.
                if (decision == value) return;
                decision = value;
                // Checking a button here raises CheckedChanged, so StateChanged, DecisionChanged
                // and the write-back also run for changes made in code.
                ApplyDecision();
            }
        }

        [Browsable(true)]
        public bool Borderless { get; set; } = false;

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get => text;
            // .Text von GroupBox wird durch .Text der Dialogbox bestimmt
            set
            {
                text = value;
                Frame.Text = text;
            }
        }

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

        /// <summary>
        /// default constructor
        /// </summary>
        public TripleRadioBox()
        {
            // InitializeComponent ist Handle-Function für jede Componente und Ereignis (definiert die Funktion, zusätzlich entsteht ereignis bei Betätigung)
            InitializeComponent();

            // hier wird Dekoration festgelegt

            Frame.Text = Text;

            Frame.Paint += (object sender, PaintEventArgs e) =>
            {
                // With Borderless the whole frame is repainted in its back colour, which hides the
                // border line; only the caption is drawn again at the top-left corner.
                if (!Borderless) return;

                var frame = (GroupBox)sender;
                e.Graphics.Clear(frame.BackColor);

                // Text manuell zeichnen
                TextRenderer.DrawText(
                    e.Graphics,
                    frame.Text,
                    frame.Font,
                    new Point(0, 0), // Gewünschte Position, hier die Pos der Groupbox
                    frame.ForeColor);
            };
        }

        private void Frame_Enter(object sender, EventArgs e)
        {
        }

        //---------------------------------------------
        // Eventhandler für Ereignisse "CheckedChanged"  --  für Chancge
        //--------------------------------------------
        /// <summary>
        /// ändert sich ein Button, so auch state für diesen ganzen control, das z.Z gecheckt ist
        /// </summary>
        void HandleStateChanged(object? sender, EventArgs e)
        {
            // CheckedChanged fires on the button being cleared and on the one being checked; only
            // the newly checked button goes on.
            if (((RadioButton)sender).Checked)
                OnStateChanged(EventArgs.Empty);
        }

        void HandleDecisionChanged(object? sender, EventArgs e)
        {
            if (((RadioButton)sender).Checked)
                OnDecisionChanged(EventArgs.Empty);
        }

        protected virtual void OnStateChanged(EventArgs e)
        {
            var handler = StateChanged;

            // decision is read back from the buttons, so it follows a click as well as the
            // Decision setter.
            decision = (rbAll.Checked) ? TripleRadioDecision.All :
                      (rbYes.Checked) ? TripleRadioDecision.Yes :
                      TripleRadioDecision.No;

            // RadioButton.Radiobutton -> ItemCheck mehrfach ausgelöst (mittels inChange verhindert ItemCheck mehrmals bei Radiobutton (einmal aus und einmal ein))

            if (handler != null & !inChange &&
                    (Decision == TripleRadioDecision.All && rbAll.Checked) ||
                    (Decision == TripleRadioDecision.Yes && rbYes.Checked) ||
                    (Decision == TripleRadioDecision.No && rbNo.Checked))
            {
                inChange = true;
                handler?.Invoke(this, e);
            }
            inChange = false;
        }

        protected virtual void OnDecisionChanged(EventArgs e)
        {
            var handler = DecisionChanged;

            decision = (rbAll.Checked) ? TripleRadioDecision.All :
                      (rbYes.Checked) ? TripleRadioDecision.Yes :
                      TripleRadioDecision.No;

            // RadioButton.Radiobutton -> ItemCheck mehrfach ausgelöst (mittels inChange verhindert ItemCheck mehrmals bei Radiobutton (einmal aus und einmal ein))

            if (!inChange &&
                    ((Decision == TripleRadioDecision.All && rbAll.Checked) ||
                    (Decision == TripleRadioDecision.Yes && rbYes.Checked) ||
                    (Decision == TripleRadioDecision.No && rbNo.Checked)))
            {
                inChange = true;
                handler?.Invoke(this, e);

                // The write-back runs only when at least one binding name is set, and only after
                // DecisionChanged subscribers have returned.
                if (!string.IsNullOrEmpty(ObjectName) || !string.IsNullOrEmpty(PropertyName))
                {
                    Control parent = this;
                    // Stops at the first ancestor whose direct base type is named Form, or at the
                    // topmost control; a form derived from another form class is matched only as
                    // the topmost control.
                    while (parent.Parent != null && parent.GetType().BaseType?.Name != "Form")
                        parent = parent.Parent;

                    // Nothing is written back while the control is not yet placed on a form.
                    if (parent is Form form)
                        FormFunctions.SetBoundValues(form, this.Parent, this);
                }
            }
            inChange = false;
        }

        private void rbAll_CheckedChanged(object sender, EventArgs e)
        {
            if (rbAll.Checked)
            {
                decision = TripleRadioDecision.All;
            }
        }

        private void rbYes_CheckedChanged(object sender, EventArgs e)
        {
            if (rbYes.Checked)
            {
                decision = TripleRadioDecision.Yes;
            }
        }

        private void rbNo_CheckedChanged(object sender, EventArgs e)
        {
            if (rbNo.Checked)
            {
                decision = TripleRadioDecision.No;
            }
        }

        /// <summary>
        /// load
        /// </summary>
        private void TripleRadioBox_Load(object sender, EventArgs e)
        {
        }

        //---------------------------------------------
        // Setzen / Lesen von Attributen
        //---------------------------------------------

        /// <summary>
        /// setzt eine Autofill Decision
        /// </summary>
        /// <param name="desicion"></param>
        public void SetDecision(TripleRadioDecision desicion)
        {
            // Unlike the Decision setter there is no equality check, but re-checking the already
            // checked button raises no CheckedChanged, so no events follow.
            decision = desicion;
            ApplyDecision();
        }

        private void ApplyDecision()
        {
            switch (decision)
            {
                case TripleRadioDecision.Yes:
                    rbYes.Checked = true;
                    break;
                case TripleRadioDecision.No:
                    rbNo.Checked = true;
                    break;
                // Any value other than Yes or No, including an undefined cast, selects All.
                default:
                    rbAll.Checked = true;
                    break;
            }
        }

        //Clean up any resources being used.

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }
    }
}
