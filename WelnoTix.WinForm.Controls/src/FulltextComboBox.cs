using System.ComponentModel;

namespace WelnoTix.WinForm.Controls
{
    /// <summary>
    /// Unbound drop-down that narrows its entries to those containing the typed text (anywhere,
    /// ignoring case). Filled through the ComboBoxFunctions overloads, which keep Items,
    /// ListItems, AllListItems and Ids in step.
    /// </summary>
    public class FulltextComboBox : ComboBox
    {
        // True while ShowFilteredList rebuilds Items, so the rebuild does not filter again.
        private bool _filtering;

        public bool AddEmptyItem { get; set; } = false;
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsFromEnum { get; set; } = false;
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsFromDictionary { get; set; } = false;
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Type EnumType { get; set; }
        /// <summary>Entries the filter works on.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<string> ListItems { get; set; } = new List<string>();
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<string> AllListItems { get; set; } = new List<string>();
        /// <summary>Keys of a dictionary fill, index-aligned with ListItems.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<string> Ids { get; set; } = new List<string>();
        /// <summary>The text the list is currently filtered by.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string SearchText { get; set; } = "";

        /// <summary>Id of the shown entry for dictionary fills, else "".</summary>
        [Browsable(false)]
        public string SelectedId
        {
            get
            {
                int index = ListItems.IndexOf(Text);
                return IsFromDictionary && index >= 0 && index < Ids.Count ? Ids[index] : "";
            }
        }

        protected override void OnTextUpdate(EventArgs e)
        {
            base.OnTextUpdate(e);
            if (_filtering || DropDownStyle == ComboBoxStyle.DropDownList)
            {
                return;
            }

            _filtering = true;
            try
            {
                // Rebuilding Items clears the edit text, so text and caret are put back.
                string typed = Text;
                int caret = SelectionStart;
                this.ShowFilteredList();
                if (Items.Count > 0 && !DroppedDown)
                {
                    DroppedDown = true;
                    Cursor.Current = Cursors.IBeam;
                }
                Text = typed;
                SelectionStart = Math.Min(caret, typed.Length);
                SelectionLength = 0;
            }
            finally
            {
                _filtering = false;
            }
        }
    }
}
