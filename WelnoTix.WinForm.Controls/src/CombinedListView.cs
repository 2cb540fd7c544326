/*
 * A user control for building a list of strings by picking them in a combo box and copying them
 * into the list box below it. The Add button, or Ctrl with the keypad plus key, copies the
 * selected combo entry. The Remove button, or Ctrl with keypad minus, deletes the highlighted list
 * entries; both key handlers listen on the combo and on the list. OnResize keeps the button row
 * right-aligned and stretches the combo and list to fill the control.
 */
using System.ComponentModel;
using WelnoTix.Windows.Forms.Extensions;
namespace WelnoTix.WinForm.Controls
{
    [AutoAdjustSize]
    public partial class CombinedListView : UserControl
    {
        /// <summary>
        /// Invoked with EventArgs.Empty before AddItem or RemoveItems changes the list, and skipped
        /// when null.
        /// </summary>
        public EventHandler AddButtonClicked;
        public EventHandler RemoveButtonClicked;
        public CombinedListView()
        {
            InitializeComponent();
        }

        [Browsable(true)]
        public int DropDownWidth { get; set; } = 0;
        [Browsable(true)]
        public bool MultiSelect
        {
            get
            {
                return this.lbItems.SelectionMode == SelectionMode.MultiExtended ? true : false;
            }
            set
            {
                this.lbItems.SelectionMode = value == true ? SelectionMode.MultiExtended : SelectionMode.One;
            }
        }
        /// <summary>
        /// Setting this replaces every current combo entry; the getter expects all entries to be
        /// strings and throws InvalidCastException otherwise.
        /// </summary>
        public List<string> Items
        {
            get
            {
                return this.cmbSelect.Items.Cast<string>().ToList();
            }
            set
            {
                this.cmbSelect.Items.Clear();
                this.cmbSelect.Items.AddRange(value.ToArray());
            }
        }
        [Browsable(true)]
        public string Title
        {
            get
            {
                return this.lblTitle.Text;
            }
            set
            {
                this.lblTitle.Text = value;
            }
        }
        /// <summary>
        /// Holds every entry in the list box, not only the highlighted ones.
        /// </summary>
        public List<string> SelectedItems
        {
            get
            {
                return this.lbItems.Items.Cast<string>().ToList();
            }
            set
            {
                this.lbItems.Items.Clear();
                this.lbItems.Items.AddRange(value.ToArray());
            }
        }

        private void CombinedListView_Load(object sender, EventArgs e)
        {
            // A DropDownWidth of zero or less falls back to the control width minus 10, e.g. 366
            // for the default width of 376.
            this.cmbSelect.DropDownWidth = DropDownWidth > 0 ? DropDownWidth : this.Width - 10;
        }
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Each button is placed 2 pixels left of the one before, so the order matters: at
            // width 376, Delete, New, Remove, Add and Clear land at 354, 332, 310, 288 and 266.
            this.btnDelete.Left = this.Width - this.btnDelete.Width - 2;
            this.btnNew.Left = this.btnDelete.Left - this.btnNew.Width - 2;
            this.btnRemove.Left = this.btnNew.Left - this.btnRemove.Width - 2;
            this.btnAdd.Left = this.btnRemove.Left - this.btnAdd.Width - 2;
            this.btnClear.Left = this.btnAdd.Left - this.btnClear.Width - 2;
            this.cmbSelect.DropDownWidth = DropDownWidth > 0 ? DropDownWidth : this.Width - 10;
            // The combo ends 5 pixels before Clear: 266 - 17 - 5 = 244 at width 376.
            this.cmbSelect.Width = this.btnClear.Left - this.cmbSelect.Left - 5;
            this.lbItems.Width = this.Width - this.lbItems.Left - 5;
            this.lbItems.Height = this.Height - this.lbItems.Top - 5;
        }
        private void button1_Click(object sender, EventArgs e)
        {
            this.cmbSelect.Text = "";
        }
        private void btnAdd_Click(object sender, EventArgs e)
        {
            this.AddItem();
        }
        private void AddItem()
        {
            if (AddButtonClicked != null)
            {
                this.AddButtonClicked(this, EventArgs.Empty);
            }
            // Nothing is added when no combo entry is selected or its text is already in the list.
            if (this.cmbSelect.SelectedIndex != -1 && !this.lbItems.Items.Contains(this.cmbSelect.SelectedItem.ToString()))
            {
                this.lbItems.Items.Add(this.cmbSelect.SelectedItem.ToString());
            }
        }
        private void btnRemove_Click(object sender, EventArgs e)
        {
            this.RemoveItems();
        }
        private void RemoveItems()
        {
            if (RemoveButtonClicked != null)
            {
                this.RemoveButtonClicked(this, EventArgs.Empty);
            }
            // Copied to a list first because removing items changes the SelectedItems collection
            // being looped over.
            foreach (string text in this.lbItems.SelectedItems.Cast<string>().ToList())
            {
                this.lbItems.Items.Remove(text);
            }
        }

        private void KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.Add)
            {
                this.AddItem();
            }
            if (e.Control && e.KeyCode == Keys.Subtract)
            {
                this.RemoveItems();
            }
        }
    }
}
