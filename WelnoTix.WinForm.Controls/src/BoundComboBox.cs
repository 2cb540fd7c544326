/*
 * Gives a ComboBox type-ahead filtering and commits the chosen entry to CurrentValue, then passes
 * it to the containing form through FormFunctions.SetBoundValues when UpdateOnChange is set.
 * CurrentValue holds the enum name, the dictionary id or the plain text, depending on the source.
 * Fill loads the items from an enum type, or from a Dictionary<string, string> or List<string>
 * member of the form that it finds by name through reflection. The first edit copies Items and Ids
 * into a snapshot; ApplyFilter rebuilds Items from it on each keystroke, and
 * RestoreSnapshotKeepText puts the full list back after a commit. _isFiltering is raised around
 * every programmatic change so the selection, text and focus handlers ignore it; ProcessCmdKey
 * takes over arrows, Enter and Escape while a filtered list is open.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;

namespace WelnoTix.WinForm.Controls {
    public class BoundComboBox : ComboBox {
        // True while we are programmatically populating the box (filter, SetSelectedById, RestoreSnapshot).
        // Suppresses the selection and text handlers so commits only happen on real user input.
        private bool _isFiltering = false;
        // Set after a committed selection so the TextChanged it causes does not start filtering again.
        private bool _suppressNextTextChanged = false;
        /// <summary>
        /// Text the user last typed while filtering, empty otherwise; ProcessCmdKey intercepts keys
        /// only while it is non-empty, and the delayed open in ApplyFilter compares against it to
        /// drop stale callbacks.
        /// </summary>
        private string _typedText = "";
        // Index der per Pfeiltaste markierten Zeile (-1 = nicht navigierend)
        private int _navigatingIndex = -1;
        // Snapshot of the full item list (filter-independent source)
        private List<string> _snapshotItems = new();
        /// <summary>
        /// Ids matching _snapshotItems by position; it can be shorter than the item list, which is
        /// why ApplyFilter checks each index against its count.
        /// </summary>
        private List<string> _snapshotIds = new();

        /// <summary>
        /// Setting this turns on enum mode: Fill loads the enum's names, and the TextChanged
        /// handler never filters.
        /// </summary>
        public Type EnumSource { get; set; }
        public bool AddEmptyItem { get; set; } = false;
        public bool HideId { get; set; } = false;
        [Browsable( false )]
        public bool IsFromEnum {
            get {
                return EnumSource != null;
            }
        }
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public bool IsFromDictionary { get; set; } = false;
        [Browsable( false )]
        public bool HasIds { get {
                return Ids.Count > 0;
            }
        }
        [Browsable( false )]
        public string SelectedId {
            get {
                // Returns empty when there are no ids or SelectedIndex lies outside Ids, so a list
                // with fewer ids than items never throws here.
                if ( !HasIds || SelectedIndex < 0 || SelectedIndex >= Ids.Count ) {
                    return "";
                }
                return Ids[SelectedIndex];
            }
        }
        [Browsable( false )]
        public string SelectedDataItem {
            get {
                // Uses the position in Items to index AllListItems; empty when nothing is selected
                // or the index is past the end of AllListItems.
                if ( SelectedIndex < 0 || SelectedIndex >= AllListItems.Count ) {
                    return "";
                }
                return AllListItems[SelectedIndex];
            }
        }
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public Action OnSelect { get; set; }
        private object _enumValue;
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public object EnumValue {
            get {
                return _enumValue;
            }
            // Outside enum mode any value is stored as null. The selection changes under
            // _isFiltering so no commit handler reacts; a value not found among Items keeps the
            // current selection, while null clears it. EnumNumericValue then becomes -1 for null,
            // otherwise the stored value unboxed as int.
            set {
                if ( !IsFromEnum ) {
                    value = null;
                }
                _enumValue = value;
                _isFiltering = true;
                try {
                    // IndexOfValue matches the exact item text first and then the text with
                    // WithoutEnumNumber applied.
                    int newIndex = value is null ? -1 : IndexOfValue( value.ToString() );
                    if ( newIndex >= 0 || value is null ) {
                        SelectedIndex = newIndex;
                    }
                } finally {
                    _isFiltering = false;
                }
                EnumNumericValue = value is null ? -1 : (int) value;
            }
        }
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public Type EnumType { get; set; }
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public int EnumNumericValue { get; set; }
        [Browsable( false )]
        public object EnumTypedValue {
            get {
                if ( EnumType is null || EnumValue is null ) {
                    return null;
                }
                return Enum.ToObject( EnumType, EnumValue );
            }
        }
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
        /// <summary>
        /// Name of a public field or property of the containing form that holds a
        /// List&lt;string&gt;; Fill uses it only when DictionarySource is empty.
        /// </summary>
        public string ListSource { get; set; } = "";
        /// <summary>
        /// Name of a public field or property of the containing form that holds a
        /// Dictionary&lt;string, string&gt;; Fill checks it before ListSource.
        /// </summary>
        public string DictionarySource { get; set; } = "";
        public string ComparisonGroup { get; set; } = "";
        public Color EqualColor { get; set; } = Color.White;
        public Color DifferingColor { get; set; } = Color.Salmon;
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public List<string> ListItems { get; set; } = new List<string>();
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public List<String> AllListItems { get; set; } = new List<string>();
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public List<String> Ids { get; set; } = new List<string>();
        /// <summary>
        /// When false, CommitSelection still sets CurrentValue and runs OnSelect but does not call
        /// SetBoundValues.
        /// </summary>
        public bool UpdateOnChange { get; set; } = true;
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public string CurrentValue { get; set; }= "";
        /// <summary>
        /// Position of the committed text in AllListItems, or in Items when AllListItems is empty;
        /// -1 if the text is not in AllListItems.
        /// </summary>
        private int currentIndex = -1;
        public BoundComboBox() {
            // In the designer the constructor returns before creating components or attaching
            // handlers, so none of the event logic runs there.
            if ( LicenseManager.UsageMode == LicenseUsageMode.Designtime ) {
                return;
            }
            InitializeComponent();
            // Removing each handler before adding it leaves it attached exactly once.
            SelectionChangeCommitted -= BoundComboBox_SelectionChangeCommitted;
            SelectedIndexChanged -= BoundComboBox_SelectedIndexChanged;
            LostFocus -= BoundComboBox_LostFocus;
            TextChanged -= BoundComboBox_TextChanged;
            SelectionChangeCommitted += BoundComboBox_SelectionChangeCommitted;
            SelectedIndexChanged += BoundComboBox_SelectedIndexChanged;
            LostFocus += BoundComboBox_LostFocus;
            TextChanged += BoundComboBox_TextChanged;
        }
        /// <summary>
        /// Takes over keys only while the list is open and the user has typed filter text; every
        /// other key goes to the base implementation.
        /// </summary>
        protected override bool ProcessCmdKey( ref Message msg, Keys keyData ) {
            if ( DroppedDown && !string.IsNullOrEmpty( _typedText ) ) {
                if ( keyData == Keys.Down || keyData == Keys.Up ) {
                    int itemCount = Items.Count;
                    if ( itemCount == 0 ) {
                        return true;
                    }
                    if ( keyData == Keys.Down ) {
                        // Moves through the filtered Items with wrap-around: with 3 items, Down
                        // from -1 gives 0 and from 2 gives 0; Up from -1 or 0 gives 2.
                        _navigatingIndex = _navigatingIndex < itemCount - 1 ? _navigatingIndex + 1 : 0;
                    } else {
                        _navigatingIndex = _navigatingIndex > 0 ? _navigatingIndex - 1 : itemCount - 1;
                    }
                    // Selects the highlighted row but writes the typed text back and puts the
                    // caret at its end, under _isFiltering so neither a commit nor a new filter
                    // runs.
                    _isFiltering = true;
                    try {
                        SelectedIndex = _navigatingIndex;
                        Text = _typedText;
                        SelectionStart = _typedText.Length;
                    } finally {
                        _isFiltering = false;
                    }
                    return true;
                }
                // Enter commits the highlighted row; _suppressNextTextChanged stops the text
                // change from the commit from starting a new filter, and restoring the full list
                // first lets the text be found in Items. Without a highlighted row Enter only
                // closes the list and ends navigation.
                if ( keyData == Keys.Enter ) {
                    if ( _navigatingIndex >= 0 && _navigatingIndex < Items.Count ) {
                        string selected = Items[_navigatingIndex].ToString();
                        _typedText = "";
                        _navigatingIndex = -1;
                        _suppressNextTextChanged = true;
                        DroppedDown = false;
                        RestoreSnapshotKeepText( selected );
                        CommitSelection( selected );
                    } else {
                        _typedText = "";
                        _navigatingIndex = -1;
                        DroppedDown = false;
                    }
                    return true;
                }
                if ( keyData == Keys.Escape ) {
                    // Escape schließt die Liste und behält den getippten Text
                    string oldText = _typedText;
                    _typedText = "";
                    _navigatingIndex = -1;
                    DroppedDown = false;
                    RestoreSnapshotKeepText( "" );
                    _isFiltering = true;
                    try {
                        Text = oldText;
                        SelectionStart = oldText.Length;
                    } finally {
                        _isFiltering = false;
                    }
                    return true;
                }
            }
            return base.ProcessCmdKey( ref msg, keyData );
        }
        /// <summary>
        /// Copies the current item texts and Ids; every later filter and restore rebuilds from this
        /// copy. TextChanged takes it only while it is empty, so after a refill it has to be called
        /// again to pick up the new items.
        /// </summary>
        public void SaveSnapshot() {
            _snapshotItems = Items.Cast<object>().Select( x => x.ToString() ).ToList();
            _snapshotIds = new List<string>( Ids );
        }
        /// <summary>
        /// Filtering runs only for editable, non-enum boxes, and not for programmatic changes or
        /// the single text change that follows a commit.
        /// </summary>
        private void BoundComboBox_TextChanged( object sender, EventArgs e ) {
            if ( _isFiltering ) {
                return;
            }
            if ( DropDownStyle == ComboBoxStyle.DropDownList) {
                return;
            }
            if (IsFromEnum) {
                return;
            }
            if ( _suppressNextTextChanged ) {
                _suppressNextTextChanged = false;
                return;
            }
            if ( _snapshotItems.Count == 0 && Items.Count > 0 ) {
                // Snapshot is taken on the first edit
                SaveSnapshot();
            }
            // With an empty list no snapshot exists, so nothing filters until items are present.
            if ( _snapshotItems.Count == 0 ) {
                return;
            }
            // Recording the text before filtering lets the delayed open in ApplyFilter recognise
            // the latest keystroke; navigation restarts from no highlighted row.
            _typedText = Text;
            _navigatingIndex = -1;
            ApplyFilter( Text );
        }
        /// <summary>
        /// Rebuilds Items and Ids from the snapshot. An empty text, or one equal to an entry
        /// ignoring case, shows all entries; otherwise it keeps entries containing the text
        /// ignoring case, e.g. "er" over Berlin, Paris, Bern keeps Berlin and Bern with their ids.
        /// Text and caret are then written back, and the list opens only if the filtered list has
        /// matches.
        /// </summary>
        private void ApplyFilter( string filterText ) {
            _isFiltering = true;
            bool hasMatches = false;
            try {
                // The caret is saved before Items.Clear, which can change text and selection, and
                // is restored clamped to the length of the filter text.
                int caretPos = SelectionStart;
                bool textMatchesExactly = !string.IsNullOrEmpty( filterText ) &&
                    _snapshotItems.Any( x => string.Equals( x, filterText, StringComparison.OrdinalIgnoreCase ) );

                BeginUpdate();
                Items.Clear();
                Ids.Clear();

                // An exact match shows the full list but leaves hasMatches false, so the list is
                // closed instead of opened.
                if ( string.IsNullOrEmpty( filterText ) || textMatchesExactly ) {
                    foreach ( string item in _snapshotItems ) {
                        Items.Add( item );
                    }
                    Ids.AddRange( _snapshotIds );
                    EndUpdate();
                } else {
                    for ( int i = 0; i < _snapshotItems.Count; i++ ) {
                        if ( _snapshotItems[i].IndexOf( filterText, StringComparison.OrdinalIgnoreCase ) >= 0 ) {
                            Items.Add( _snapshotItems[i] );
                            // An id is copied only when the snapshot has one at that position.
                            if ( i < _snapshotIds.Count ) {
                                Ids.Add( _snapshotIds[i] );
                            }
                        }
                    }
                    EndUpdate();
                    hasMatches = Items.Count > 0;
                }

                Text = filterText;
                SelectionStart = Math.Min( caretPos, filterText.Length );
            } finally {
                _isFiltering = false;
            }
            if ( hasMatches ) {
                // Open after the current DroppedDown=false transition has been processed.
                // The _typedText guard drops stale callbacks: with multiple TextChanged firings
                // during one Backspace burst, only the one matching the latest filter text runs.
                string capturedFilter = filterText;
                BeginInvoke( (Action) ( () => {
                    if ( _typedText != capturedFilter ) {
                        return;
                    }
                    _isFiltering = true;
                    try {
                        string savedText = Text;
                        DroppedDown = true;
                        // Opening the list can select and show an item; clearing the selection and
                        // restoring the saved text keeps what the user typed, with the caret at
                        // the end.
                        SelectedIndex = -1;
                        Text = savedText;
                        SelectionStart = savedText.Length;
                        Cursor.Current = Cursors.IBeam;
                    } finally {
                        _isFiltering = false;
                    }
                } ) );
            } else {
                _isFiltering = true;
                // Closes the list when there are no matches or the full list is shown; an
                // exception from closing is swallowed.
                try { DroppedDown = false; } catch { } finally { _isFiltering = false; }
            }
        }
        /// <summary>
        /// Checks the sources in order: enum, then DictionarySource, then ListSource. An enum box
        /// fills only while Items is empty. The other sources are read from the nearest Form
        /// ancestor, as a public field first and then a public property; a missing, null or wrongly
        /// typed member throws. Without a Form ancestor nothing is loaded, and a list source always
        /// gets the empty item whatever addEmptyItem says.
        /// </summary>
        public void Fill( bool addEmptyItem = true ) {
            if ( IsFromEnum ) {
                if ( Items.Count > 0 ) {
                    return;
                }
                List<string> temp = Enum.GetNames( EnumSource ).ToList();
                ComboBoxFunctions.FromStringList( this, temp, addEmptyItem );
                return;
            }
            if ( DictionarySource != "" ) {
                Control parent = Parent;
                // Walks up to the first ancestor that is a Form, also one derived through an
                // intermediate class.
                while ( parent is not null && parent is not Form ) {
                    parent = parent.Parent;
                }
                if ( parent is not null ) {
                    try {
                        FieldInfo field = parent.GetType().GetFields().FirstOrDefault( x => x.Name == DictionarySource );
                        if ( field is null ) {
                            PropertyInfo prop = parent.GetType().GetProperties().FirstOrDefault( x => x.Name == DictionarySource );
                            if ( prop is null ) {
                                throw new Exception( $"Dictionary {DictionarySource} not found" );
                            }
                            if ( prop.GetValue( parent ) is not Dictionary<string, string> dict1 ) {
                                throw new Exception( $"Dictionary {DictionarySource} is null or not of type Dictionary<string, string>" );
                            }
                            ComboBoxFunctions.FromDictionary( this, dict1, addEmptyItem );
                        } else {
                            if ( field.GetValue( parent ) is not Dictionary<string, string> dict2 ) {
                                throw new Exception( $"Dictionary {DictionarySource} is null or not of type Dictionary<string, string>" );
                            }
                            ComboBoxFunctions.FromDictionary( this, dict2, addEmptyItem );
                        }
                        // Dictionary mode is marked only after the load succeeded.
                        IsFromDictionary = true;
                    } catch ( Exception ex ) {
                        // Every failure, including the not-found cases above, is rethrown with a
                        // prefix naming this method and source.
                        throw new Exception( $"Error in BoundComboBox.Fill (Dictionary): {ex.Message}" );
                    }
                }
            } else if ( ListSource != "" ) {
                Control parent = Parent;
                while ( parent is not null && parent is not Form ) {
                    parent = parent.Parent;
                }
                if ( parent is not null ) {
                    try {
                        FieldInfo field = parent.GetType().GetFields().FirstOrDefault( x => x.Name == ListSource );
                        if ( field is null ) {
                            PropertyInfo prop = parent.GetType().GetProperties().FirstOrDefault( x => x.Name == ListSource );
                            if ( prop is null ) {
                                throw new Exception( $"List {ListSource} not found" );
                            }
                            if ( prop.GetValue( parent ) is not List<string> list1 ) {
                                throw new Exception( $"List {ListSource} is null or not of type List<string>" );
                            }
                            ComboBoxFunctions.FromStringList( this, list1, true );
                        } else {
                            if ( field.GetValue( parent ) is not List<string> list2 ) {
                                throw new Exception( $"List {ListSource} is null or not of type List<string>" );
                            }
                            ComboBoxFunctions.FromStringList( this, list2, true );
                        }
                    } catch ( Exception ex ) {
                        throw new Exception( $"Error in BoundComboBox.Fill: {ex.Message}" );
                    }
                }
            }
        }
        // Commits CurrentValue (and Ids-based CurrentValue for dictionary sources); does NOT close the dropdown.
        // Triggers rebinding + dirty-state update via SetBoundValues.
        private void BoundComboBox_SelectionChangeCommitted( object sender, EventArgs e ) {
            if ( _isFiltering ) {
                return;
            }
            int index = SelectedIndex;
            if ( index < 0 || index >= Items.Count ) {
                return;
            }
            string selectedText = Items[index].ToString();
            // Clearing the typed text ends filter mode, so ProcessCmdKey stops intercepting keys
            // afterwards.
            _typedText = "";
            _navigatingIndex = -1;
            _suppressNextTextChanged = true;
            CommitSelection( selectedText );
        }
        private void BoundComboBox_SelectedIndexChanged( object sender, EventArgs e ) {
            if ( _isFiltering ) {
                return;
            }
            if ( Items.Count == 0 ) {
                return;
            }
            // Nur reagieren wenn Dropdown geschlossen (nach Auswahl per Mouse/Keyboard)
            if ( DroppedDown ) {
                return;
            }
            int index = SelectedIndex;
            if ( index < 0 || index >= Items.Count ) {
                return;
            }
            // Im Navigationsmodus kein Kommit
            if ( _navigatingIndex >= 0 ) {
                return;
            }
            string selectedText = Items[index].ToString();
            // When AllListItems is filled, the position is looked up by text, so it refers to the
            // full list rather than the filtered Items.
            currentIndex = AllListItems.Count > 0 ? AllListItems.IndexOf( selectedText ) : index;
            CommitSelection( selectedText );
        }
        /// <summary>
        /// Commits the selected item when focus leaves, with the same index mapping as
        /// SelectedIndexChanged; without a selection or items it does nothing.
        /// </summary>
        private void BoundComboBox_LostFocus( object sender, EventArgs e ) {
            if ( _isFiltering ) {
                return;
            }
            if ( Items.Count == 0 ) {
                return;
            }
            int index = SelectedIndex;
            if ( index < 0 || index >= Items.Count ) {
                return;
            }
            string selectedText = Items[index].ToString();
            currentIndex = AllListItems.Count > 0 ? AllListItems.IndexOf( selectedText ) : index;
            CommitSelection( selectedText );
        }
        /// <summary>
        /// Sets the value by mode: an enum text is parsed after WithoutEnumNumber and sets
        /// EnumValue and CurrentValue; in dictionary mode the id at the item's position is used;
        /// otherwise the text itself. A failed parse or a missing id leaves CurrentValue unchanged,
        /// but the restore, the OnSelect call and the push to the form still run.
        /// </summary>
        private void CommitSelection( string selectedText ) {
            if ( Items.Count == 0 ) {
                return;
            }
            // Read before the restore, so the index refers to the current Items and the Ids list
            // kept parallel to it.
            int itemIndex = Items.IndexOf( selectedText );
            if ( IsFromEnum && EnumType is not null ) {
                if ( Enum.TryParse( EnumType, ComboBoxFunctions.WithoutEnumNumber( selectedText ), out var enumValue ) ) {
                    EnumValue = enumValue;
                    CurrentValue = enumValue.ToString();
                }
            } else if ( IsFromDictionary && HasIds ) {
                if ( itemIndex >= 0 && itemIndex < Ids.Count ) {
                    CurrentValue = Ids[itemIndex];
                }
            } else {
                CurrentValue = selectedText;
            }
            // Items wieder auf alle Werte zurücksetzen, Text behalten
            RestoreSnapshotKeepText( selectedText );
            _typedText = "";
            _navigatingIndex = -1;
            if ( OnSelect is not null ) {
                try {
                    // OnSelect is run on the control's thread with Invoke; if Invoke throws, the
                    // callback is called directly instead.
                    Invoke( OnSelect );
                } catch {
                    OnSelect();
                }
            }
            if ( !UpdateOnChange ) {
                return;
            }
            // Climbs until a control whose direct base type is named "Form", or the top-level
            // control, which has no parent; that control is passed cast to Form, and this box's
            // direct parent as the container.
            Control parent = this;
            if ( Parent is not null ) {
                while ( parent.Parent is not null && !parent.GetType().BaseType.Name.Equals( "Form" ) ) {
                    parent = parent.Parent;
                }
                FormFunctions.SetBoundValues( parent as Form, Parent, this );
            }
        }
        /// <summary>
        /// Returns early when there is no snapshot or Items already has as many entries as the
        /// snapshot, which counts as unfiltered. Otherwise rebuilds Items and Ids and selects
        /// keepText if present; clearing Items leaves nothing selected when it is not.
        /// </summary>
        private void RestoreSnapshotKeepText( string keepText ) {
            if ( _snapshotItems.Count == 0 || Items.Count == _snapshotItems.Count ) {
                return;
            }
            _isFiltering = true;
            try {
                BeginUpdate();
                Items.Clear();
                Ids.Clear();
                foreach ( string item in _snapshotItems ) {
                    Items.Add( item );
                }
                Ids.AddRange( _snapshotIds );
                EndUpdate();
                int idx = Items.IndexOf( keepText );
                if ( idx >= 0 ) {
                    SelectedIndex = idx;
                }
            } finally {
                _isFiltering = false;
            }
        }
        /// <summary>
        /// Two case-sensitive ordinal passes, so an exact text match wins over a match after
        /// WithoutEnumNumber; null is treated as empty and no match gives -1.
        /// </summary>
        public int IndexOfValue( string value ) {
            value ??= "";
            for ( int i = 0; i < Items.Count; i++ )
                if ( string.Equals( Items[i].ToString(), value, StringComparison.Ordinal ) ) {
                    return i;
                }
            for ( int i = 0; i < Items.Count; i++ )
                if ( string.Equals( ComboBoxFunctions.WithoutEnumNumber( Items[i].ToString() ), value, StringComparison.Ordinal ) ) {
                    return i;
                }
            return -1;
        }
        /// <summary>
        /// Works only in dictionary mode with a snapshot. Finds the id in the snapshot ids and
        /// selects that text in the restored list under _isFiltering, so no commit runs and
        /// CurrentValue is unchanged.
        /// </summary>
        public void SetSelectedById( string id ) {
            if ( !IsFromDictionary || _snapshotIds.Count == 0 ) {
                return;
            }
            // Restore full snapshot so Items.IndexOf works correctly even if filtered
            RestoreSnapshotKeepText( "" );
            int snapIdx = _snapshotIds.IndexOf( id );
            if ( snapIdx >= 0 && snapIdx < _snapshotItems.Count ) {
                _isFiltering = true;
                try {
                    SelectedIndex = Items.IndexOf( _snapshotItems[snapIdx] );
                } finally {
                    _isFiltering = false;
                }
            }
        }
        /// <summary>
        /// Returns the selected id with the displayed text in dictionary mode; the id is still
        /// empty if the selection lies beyond Ids.
        /// </summary>
        public (string Id, string Value) GetSelectedIdValue() {
            if ( IsFromDictionary && HasIds && SelectedIndex >= 0 ) {
                return (SelectedId, Text);
            }
            return (string.Empty, Text);
        }
        protected override void Dispose( bool disposing ) {
            // components stays null when the constructor returned early in the designer, hence the
            // null check.
            if ( disposing && ( components is not null ) ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        private System.ComponentModel.IContainer components;
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }
    }
}
