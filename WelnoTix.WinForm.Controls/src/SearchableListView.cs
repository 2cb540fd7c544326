using WelnoTix.Attributes;
using WelnoTix.MongoDbFramework;
using WelnoTix.ObjectExtensions;
using WelnoTix.WinForm.Controls.Properties;
using WelnoTix.Windows.Forms.Extensions;
using HTMLEditor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using CsvHelper.Configuration;

namespace WelnoTix.WinForm.Controls
{
    /// <summary>
    /// With DefaultEvent, a designer double-click creates a handler for the SelectedIndexChanged
    /// event that this class redeclares further down.
    /// </summary>
    [DefaultEvent("SelectedIndexChanged")]
    [AutoAdjustSize]
    public class SearchableListView : UserControl
    {
        /// <summary>
        /// Name of a public field on the parent form that holds the bound object;
        /// GetObjectFromParent, SetParentObject and GetRepositoryFromParent look it up by
        /// reflection, and SingleSelected shows it when ReadableObjectName is empty.
        /// </summary>
        [TypeConverter(typeof(ObjectNameConverter))]
        public string MyObjectName { get; set; } = "";
        /// <summary>
        /// Used in the SingleSelected message in preference to MyObjectName whenever it is not
        /// empty.
        /// </summary>
        public string ReadableObjectName { get; set; } = "";
        /// <summary>
        /// Name of a property or, if no property has that name, a field on the parent form whose
        /// value becomes MyRepository.
        /// </summary>
        public string MyRepositoryName { get; set; } = "";
        /// <summary>
        /// Full, unfiltered list that ShowList filters on each run; loads replace it, column
        /// sorting reorders it, and the Excel export writes it, so exports ignore the search
        /// filter.
        /// </summary>
        public List<object> data;
        /// <summary>
        /// Stored by each load so that re-renders started by UI events reuse the tag setting of the
        /// last load.
        /// </summary>
        private bool idIsTag = true;
        /// <summary>
        /// shownFields of the last FromObjectList call, possibly null; ShowList substitutes an
        /// empty list locally, and UpdateLine treats null or empty as all properties.
        /// </summary>
        private List<string> fieldsToShow = new List<string>();
        private int maximumColWidth;
        /// <summary>
        /// Gets one entry per property of the first item on every FromObjectList call with data;
        /// entries are appended, not cleared, and the header click uses the first entry whose Field
        /// matches.
        /// </summary>
        private List<SortColumn> sortColumns = new List<SortColumn>();
        /// <summary>
        /// One direction flag shared by all columns; it flips on every header click, whichever
        /// column was clicked.
        /// </summary>
        private bool sortAscending;
        /// <summary>
        /// Invoked by ShowList after the rows exist but before the yes/no replacement.
        /// </summary>
        public Action callBack;
        public bool HideSearchBar { get; set; }
        public bool ShowId { get; set; }
        /// <summary>
        /// When true, ShowList turns cells reading "True"/"tYES" into SAPYesCharacter and
        /// "False"/"tNO" into SAPNoCharacter, and FormatValue uses the same characters for bool
        /// values in UpdateLine.
        /// </summary>
        public bool SAPStyleYesNo { get; set; }
        /// <summary>
        /// BooleanTrueText and BooleanFalseText are read only by FormatValue, and only while
        /// SAPStyleYesNo is false.
        /// </summary>
        public string BooleanTrueText { get; set; } = "X";
        public string BooleanFalseText { get; set; } = "";
        /// <summary>
        /// FromCsv sets this to true and nothing in this class sets it back, so a later
        /// FromObjectList still searches and renders through the dynamic path unless the caller
        /// clears it.
        /// </summary>
        public bool IsDynamic { get; set; }
        public string SAPYesCharacter { get; set; } = "+";
        public string SAPNoCharacter { get; set; } = "";
        /// <summary>
        /// ExcelLineFinder and ExcelFileName are passed straight to the To_Excel export of the
        /// Excel button.
        /// </summary>
        public bool ExcelLineFinder { get; set; }
        public string ExcelFileName { get; set; } = "";
        /// <summary>
        /// Commands are matched to context-menu clicks by Name, to double-clicks by the Default
        /// flag and to key releases by KeyPressed.
        /// </summary>
        private List<Command> _commands; // Private Liste zur internen Speicherung
        public List<Command> Commands => _commands;
        /// <summary>
        /// Items and SelectedItems hand out the inner ListView's own collections, so changes
        /// through them act on the displayed rows, not on data.
        /// </summary>
        public ListView.ListViewItemCollection Items => lvData.Items;
        public ListView.SelectedListViewItemCollection SelectedItems => lvData.SelectedItems;
        /// <summary>
        /// Filled by InitMenu with one entry per command name and attached to lvData in the
        /// constructor.
        /// </summary>
        public ContextMenuStrip mnuContext = new ContextMenuStrip();
        #region Header darstellung
        // Zeilenanzahl + Ausrichtung der Spaltenueberschriften der Liste.
        // 1 Zeile = OS-Standardverhalten, mehr Zeilen zeichnet ListViewMultiLineHeader.
        private int headerLines = 1;
        /// <summary>
        /// Used only by ListViewMultiLineHeader, so it has a visible effect when HeaderLines is
        /// above 1.
        /// </summary>
        private HorizontalAlignment headerAlign = HorizontalAlignment.Center;
        /// <summary>
        /// Search text used by the last ShowList run; tbPattern_LostFocus compares against it to
        /// skip re-filtering when the text has not changed.
        /// </summary>
        private string shownPattern = "";
        private string listToolTip = "";
        private ListViewMultiLineHeader? multiLineHeader;
        private ListViewHeaderToolTip? headerToolTip;

        /// <summary>
        /// Setting this updates the header drawer and recalculates column widths through
        /// ApplyHeaderColumnWidths.
        /// </summary>
        [Browsable(true), Category("Appearance"), DefaultValue(1),
         Description("Anzahl Zeilen fuer die Spaltenueberschriften der Liste (1 = einzeilig).")]
        public int HeaderLines
        {
            get => headerLines;
            set
            {
                // Values below one are clamped, so 0 or -3 becomes 1; assigning the current value
                // returns before anything is recalculated.
                int v = Math.Max(1, value);
                if (v == headerLines) return;
                headerLines = v;
                if (multiLineHeader != null) multiLineHeader.Lines = headerLines;
                ApplyHeaderColumnWidths();
            }
        }

        [Browsable(true), Category("Appearance"), DefaultValue(HorizontalAlignment.Center),
         Description("Ausrichtung der Spaltenueberschriften (wirkt bei HeaderLines > 1).")]
        public HorizontalAlignment HeaderAlign
        {
            get => headerAlign;
            set
            {
                // Assigning the current value does nothing; otherwise the new alignment is handed
                // to the header drawer.
                if (headerAlign == value) return;
                headerAlign = value;
                if (multiLineHeader != null) multiLineHeader.Align = value;
            }
        }

        [Browsable(true), Category("Behavior"), DefaultValue(""), Localizable(true),
         Description("Tooltip-Text, der über der Liste angezeigt wird.")]
        public string ListToolTip
        {
            get => listToolTip;
            // Null is stored as an empty string, so the getter never returns null.
            set { listToolTip = value ?? ""; toolTip.SetToolTip(lvData, listToolTip); }
        }
        #endregion
        /// <summary>
        /// InitializeComponent must run first because it creates lvData, to which the header
        /// drawer, the sizing hooks and the header tooltip are attached; the MultiSelect field
        /// already holds its initializer value true at this point, but later assignments to that
        /// field do not reach lvData.
        /// </summary>
        public SearchableListView()
        {
            this.InitializeComponent();
            multiLineHeader = new ListViewMultiLineHeader(lvData) { Align = headerAlign };
            // Auto-Breiten an den Header binden: die Listen fuellen die Breite nach den
            // max. Werten aus Header UND Inhalt.
            ListViewFunctions.SetColumnSizing(lvData, HeaderColumnWidth, AfterColumnSizing);
            headerToolTip = new ListViewHeaderToolTip(lvData);
            lvData.MultiSelect = MultiSelect;
            lvData.ContextMenuStrip = mnuContext;
            _commands = new List<Command>();
            mnuContext.ItemClicked += MnuContext_ItemClicked!;
            // DoubleClick here is the redeclared event, so Item_DoubleClick goes into the private
            // doubleClick delegate that lvData_DoubleClick raises; double-clicking a row therefore
            // runs the default command.
            this.DoubleClick += Item_DoubleClick!;
            // ShowDeletedCheckBox still holds its default false here; ShowList sets the checkbox
            // visibility again on every run with data.
            cbShowDeleted.Visible = ShowDeletedCheckBox;
        }

        /// <summary>
        /// Forwards the menu to the inner list as well; lvData is null until InitializeComponent
        /// has run, hence the check.
        /// </summary>
        public override ContextMenuStrip ContextMenuStrip
        {
            get => base.ContextMenuStrip;
            set
            {
                base.ContextMenuStrip = value;
                if (lvData != null)
                {
                    lvData.ContextMenuStrip = value;
                }
            }
        }
        /// <summary>
        /// Takes the form member names directly instead of deriving them from argument expressions.
        /// </summary>
        public void Initialize(string rpositoryName, string objectName)
        {
            MyRepositoryName = rpositoryName;
            MyObjectName = objectName;
            Initialize();
        }
        /// <summary>
        /// CallerArgumentExpression fills the names with the source text of the arguments, so
        /// Initialize(repo, customer) yields "repo" and "customer"; the values themselves are
        /// discarded, and a call like Initialize(this.repo, x) would store "this.repo", which names
        /// no member of the form.
        /// </summary>
        public void Initialize(object myRepository,
                       object myObject,
                       [CallerArgumentExpression("myRepository")] string? repositoryName = null,
                       [CallerArgumentExpression("myObject")] string? objectName = null)
        {
            // Parameter nur zur Ableitung der Namen, nicht im Speicher halten
            MyRepositoryName = repositoryName!;
            MyObjectName = objectName!;
            Initialize();
        }
        /// <summary>
        /// Does nothing in the designer; otherwise finds the hosting form, then the bound object,
        /// then the repository, an order the later steps rely on because both lookups read
        /// MyParentForm.
        /// </summary>
        public void Initialize()
        {
            #region Prüfen, ob Form bereits beim Designer läuft
            //Prüfen, ob Form bereits beim Designer läuft
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                return;
            }
            #endregion
            GetParent();
            GetObjectFromParent();
            GetRepositoryFromParent();
        }

        /// <summary>
        /// Each addition rebuilds the whole context menu from Commands.
        /// </summary>
        public void Add(Command command)
        {
            _commands.Add(command); // Füge den Command hinzu
            InitMenu();
        }


        #region Kontextmenü
        /// <summary>
        /// Menu items carry only the command name, so the clicked text is matched against Names;
        /// the first command with that name runs, and text without a command throws.
        /// </summary>
        void MnuContext_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (!Commands.Any(x => x.Name == e.ClickedItem.Text))
            {
                throw new Exception("Gibt's ned!");
            }
            Commands.First(x => x.Name == e.ClickedItem.Text).Execute();
        }
        /// <summary>
        /// Runs the first command flagged Default; with none, a double-click does nothing.
        /// </summary>
        void Item_DoubleClick(object sender, EventArgs e)
        {
            if (Commands.Any(x => x.Default))
            {
                Commands.First(x => x.Default).Execute();
            }
        }
        /// <summary>
        /// Assigning ContextMenuStrip goes through the override and so reaches lvData too; removing
        /// before adding keeps each child control subscribed once no matter how often InitMenu
        /// runs.
        /// </summary>
        public void InitMenu()
        {
            ContextMenuStrip = mnuContext;
            mnuContext.Items.Clear();
            foreach (Command command in Commands)
            {
                mnuContext.Items.Add(command.Name);
            }
            foreach (Control widget in Controls)
            {
                widget.DoubleClick -= Item_DoubleClick;
                widget.DoubleClick += Item_DoubleClick;
            }
        }
        #endregion

        /// <summary>
        /// Clearing the text and re-rendering shows all rows that pass the deleted filter again.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            tbPattern.Text = "";
            ShowList(maximumColWidth, idIsTag, fieldsToShow);
        }
        /// <summary>
        /// ShowItemCount
        /// </summary>
        private bool showitemcount;
        /// <summary>
        /// Controls the item and selection count labels; read on every ShowList and selection
        /// change.
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ShowItemCount
        {
            get { return this.showitemcount; }
            set { this.showitemcount = value; }
        }

        /// <summary>
        /// ShowLineFinder
        /// </summary>
        private bool showlinefinder;
        /// <summary>
        /// Passed to the ListView fill extensions on each render.
        /// </summary>
        public bool ShowLineFinder
        {
            get { return this.showlinefinder; }
            set { this.showlinefinder = value; }
        }

        /// <summary>
        /// ShowDeletedCheckBox
        /// </summary>
        private bool showdeletedcheckbox;
        /// <summary>
        /// The deleted checkbox appears only when this is true and the first data item has a
        /// deleted flag property.
        /// </summary>
        public bool ShowDeletedCheckBox
        {
            get { return this.showdeletedcheckbox; }
            set { this.showdeletedcheckbox = value; }
        }
        private void lvData_ColumnHeaderClick(object sender, ColumnClickEventArgs e)
        {
            // Sorting uses the sortColumns filled by FromObjectList, where the clicked column's
            // Tag holds a property name and data is non-empty. The column is looked up by
            // that Tag, never by its header text; a column without a matching entry is ignored.
            SortColumn sc = sortColumns.FirstOrDefault(x => x.Field == ((ListView)sender).Columns[Convert.ToInt32(e.Column.ToString())].Tag?.ToString());
            if (sc == null) return;
            // The property is resolved from the first item's type, so every item in data is
            // expected to expose it.
            PropertyInfo descriptionProperty = data[0].GetType().GetProperties().First(y => y.Name == sc.Field);
            PropertyInfo propertyInfo = data.First().GetType().GetProperty(descriptionProperty.Name, BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.Public);
            // The flag starts false, so the first click sorts ascending.
            sortAscending = !sortAscending;
            // data itself is replaced by the sorted list, so the order persists through later
            // filtering and into the Excel export.
            data = sortAscending
                    ? data.OrderBy(x => propertyInfo.GetValue(x, null)).ToList()
                    : data.OrderByDescending(x => propertyInfo.GetValue(x, null)).ToList();
            ShowList(maximumColWidth, idIsTag, fieldsToShow);
        }

        /// <summary>
        /// Refreshes the form, object and repository lookups first, then stores the items as
        /// objects; a null or empty list becomes an empty data list and ShowList clears the rows.
        /// </summary>
        public void FromObjectList<T>(List<T> dataItems, int maxColWidth = 0, bool IdIsTag = true, List<string> shownFields = null, Action<string> progress = null)
        {
            GetParent();
            GetObjectFromParent();
            GetRepositoryFromParent();
            maximumColWidth = maxColWidth;
            if (dataItems == null || dataItems.Count == 0)
            {
                data = new List<object>(); // Leere Liste
            }
            else
            {
                data = dataItems.Cast<object>().ToList();
            }
            if (data.Count > 0)
            {
                data[0].GetType().GetProperties().ToList().ForEach(x => sortColumns.Add(new SortColumn() { Field = x.Name, Order = 0 }));
            }
            this.idIsTag = IdIsTag;
            // Stored as given, including null, so later re-renders use the same field selection.
            this.fieldsToShow = shownFields;
            ShowList(maximumColWidth, IdIsTag, shownFields, progress);
        }

        /// <summary>
        /// Reads a semicolon-separated file with invariant culture, takes its first row as headers,
        /// and stores each further row as an ExpandoObject keyed by header name.
        /// </summary>
        public void FromCsv(string fileName, int maxColWidth = 0, bool IdIsTag = true)
        {
            IsDynamic = true;
            var config = new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture)
            {
                Delimiter = ";",
                MissingFieldFound = null
            };
            List<dynamic> records = new List<dynamic>();
            using (var reader = new StreamReader(fileName))
            using (var csv = new CsvHelper.CsvReader(reader, config))
            {
                csv.Read();
                csv.ReadHeader();
                dynamic dynamicRecord = new ExpandoObject();
                foreach (var header in csv.HeaderRecord)
                {
                    ((IDictionary<String, Object>)dynamicRecord).Add(header, header + "_data");
                }
                // Every data row gets a fresh ExpandoObject whose members follow header order;
                // null fields are stored as empty strings.
                while (csv.Read())
                {
                    dynamicRecord = new ExpandoObject();
                    foreach (var header in csv.HeaderRecord)
                    {
                        var field = csv.GetField(header);
                        ((IDictionary<String, Object>)dynamicRecord)[header] = field is null ? "" : field;
                    }
                    records.Add(dynamicRecord);
                }
            }
            // shownFields is not passed, so fieldsToShow keeps whatever the previous
            // FromObjectList stored.
            data = records;
            this.maximumColWidth = maxColWidth;
            this.idIsTag = IdIsTag;
            ShowList(maxColWidth, IdIsTag);
        }
        /// <summary>
        /// Removes from data only; the row stays visible until the next ShowList.
        /// </summary>
        public void RemoveItem<T>(T item)
        {
            data.Remove(item);
        }
        /// <summary>
        /// Filters data in two stages, deleted flag then search words, renders the survivors,
        /// updates the count label, runs callBack and, with SAPStyleYesNo, rewrites yes/no cells;
        /// the parameters come from the caller and are not stored here.
        /// </summary>
        public void ShowList(int maxColWidth = 0, bool idIsTag = true, List<string> shownFields = null, Action<string> progress = null)
        {
            shownPattern = tbPattern.Text;
            // Prüfe ob die Daten null/leer sind
            if (data == null || data.Count == 0)
            {
                lvData.Items.Clear();
                return; // Keine Daten vorhanden, einfach zurück
            }
            // The deleted flag is a property with DeletedFlagAttribute or, failing that, one named
            // "Deleted", always read from the first item's type.
            PropertyInfo deletedProperty = data[0].GetType().GetProperties().Where(x => x.GetCustomAttributes(typeof(DeletedFlagAttribute), true).Any()).FirstOrDefault();
            if (deletedProperty == null)
            {
                deletedProperty = data[0].GetType().GetProperties().FirstOrDefault(x => x.Name == "Deleted");
            }
            if (deletedProperty != null && ShowDeletedCheckBox)
                cbShowDeleted.Visible = true;
            else cbShowDeleted.Visible = false;
            if (shownFields == null)
            {
                shownFields = new List<string>();
            }
            Cursor = Cursors.WaitCursor;
            lvData.Items.Clear();
            if (data == null || data.Count == 0)
            {
                Cursor = Cursors.Default;
                return; // Keine Daten vorhanden, einfach zurück
            }
            List<object> filteredData = new List<object>();
            List<object> preFilteredData = new List<object>();
            // A checked box shows only items whose flag is true; unchecked shows items whose flag
            // is false or null, or every item when no flag property exists.
            if (cbShowDeleted.Checked == true)
            {
                foreach (var d in data)
                {
                    if (deletedProperty != null && deletedProperty.GetValue(d) != null && (bool)deletedProperty.GetValue(d) == true)
                        preFilteredData.Add(d);
                }
            }
            else
            {
                foreach (var d in data)
                {
                    if (deletedProperty == null || deletedProperty.GetValue(d) == null || (bool)deletedProperty.GetValue(d) == false)
                        preFilteredData.Add(d);
                }
            }
            if (tbPattern.Text == "")
            {
                filteredData = preFilteredData;
            }
            else
            {
                // An empty search box skips this stage, so filteredData then is the pre-filtered
                // list itself.
                List<string> words = tbPattern.Text.GetSearchWords();

                foreach (var d in preFilteredData)
                {
                    List<string> dynamicFields = new List<string>();
                    string searchString = "";
                    // Dynamic records are serialized to JSON and read back as a dictionary so
                    // their members can be enumerated; the values come back as JSON elements whose
                    // text is upper-cased into the search string.
                    if (IsDynamic)
                    {
                        var myDynamicObject = d;
                        var json = JsonSerializer.Serialize(myDynamicObject);
                        var dict = JsonSerializer.Deserialize<Dictionary<string, object>>(json);
                        foreach (var (key, value) in dict)
                        {
                            var myKey = key;
                            dynamicFields.Add(myKey);
                        }
                        foreach (string df in dynamicFields)
                        {
                            var result = dict[df];
                            if (result != null)
                            {
                                searchString += result.ToString().ToUpper() + " ";
                            }
                        }
                    }
                    else
                    {
                        // A property is searched when it carries IncludeInSearch or lacks
                        // ExcludeFromListView, so an excluded property with IncludeInSearch is
                        // still searched.
                        var props = data[0].GetType().GetProperties().ToList().Where(x => x.GetCustomAttributes(typeof(IncludeInSearch), false).Any() || !x.GetCustomAttributes(typeof(ExcludeFromListView), false).Any()).ToList();
                        for (int pi = 0; pi < props.Count(); pi++)
                        {
                            // Null values add nothing; other values add their upper-cased text
                            // plus a space.
                            searchString += props[pi].GetValue(d) == null ? "" : props[pi].GetValue(d).ToString()!.ToUpper() + " ";
                        }
                    }
                    // An item is kept only if every plain word occurs in its search string and no
                    // word prefixed with "!" does, ignoring case; with words MEIER and !BERLIN,
                    // "HANS MEIER MUENCHEN" stays and "ANNA MEIER BERLIN" is dropped, and a lone
                    // "!" drops every item because any string contains the empty string.
                    bool taken = true;
                    foreach (string myWord in words)
                    {
                        if ((myWord.StartsWith("!") && searchString.ToUpper().Contains(myWord.Substring(1).ToUpper())) ||
                            (!myWord.StartsWith("!") && !searchString.ToUpper().Contains(myWord.ToUpper())))
                            taken = false;
                    }
                    if (taken)
                        filteredData.Add(d);
                }
            }
            // The dynamic renderer receives neither shownFields, ShowId nor the progress callback.
            if (IsDynamic)
                lvData.FromDynamicObjectList(filteredData, maxColWidth, null, false, idIsTag, ShowLineFinder);
            else
                lvData.FromObjectList(filteredData, maxColWidth, null, false, idIsTag, ShowLineFinder, shownFields, ShowId, progress);
            // The count shows the rows actually rendered after filtering.
            lblItemCount.Visible = ShowItemCount;
            lblSelected.Visible = ShowItemCount;
            lblItemCount.Text = lvData.Items.Count.ToString();
            if (callBack != null)
                callBack();

            // Replacement works on cell text after rendering; a row with cells "Meier" and "True"
            // gets "+" in cell 1 (with default characters), and column 1 is centered because
            // subitem and column positions match.
            if (SAPStyleYesNo)
            {
                lvData.BeginUpdate();

                foreach (ListViewItem lvitem in lvData.Items)
                {
                    int index = 0;

                    foreach (ListViewItem.ListViewSubItem item in lvitem.SubItems)
                    {
                        if (item.Text == "True" || item.Text == "tYES")
                        {
                            item.Text = SAPYesCharacter;
                            lvData.Columns[index].TextAlign = HorizontalAlignment.Center;
                        }
                        if (item.Text == "False" || item.Text == "tNO")
                        {
                            item.Text = SAPNoCharacter;
                            lvData.Columns[index].TextAlign = HorizontalAlignment.Center;
                        }
                        index += 1;
                    }
                }

                lvData.EndUpdate();

                // Widths are recalculated because the replaced texts are usually shorter.
                ListViewFunctions.AutoSizeColumns(lvData, maxColWidth);
            }

            Cursor = Cursors.Default;
        }
        /// <summary>
        /// Uses the column width limit stored by the last load.
        /// </summary>
        public void AutoSizeColumns()
        {
            ListViewFunctions.AutoSizeColumns(lvData, maximumColWidth);
        }
        #region Spaltenbreiten
        // mit Mehrzeilen-Header: Header darf so schmal wie sein breitester Zeilenblock;
        // gleiches Maß wie die Zeichnung im Control.
        private int HeaderColumnWidth(ColumnHeader column)
        {
            // Single-line headers return -1; otherwise the width comes from
            // ListViewMultiLineHeader wrapping the header text into headerLines lines in the list
            // font.
            if (headerLines <= 1) return -1;
            return ListViewMultiLineHeader.GetWrappedWidth(column.Text, lvData.Font, headerLines, 14);
        }

        // Nach jedem ColumnSizing gespeicherte Breiten und Header-Layout neu anwenden.
        private void AfterColumnSizing()
        {
            // Saved widths go first so that the header layout is drawn with the final widths.
            ApplySavedColumnWidths();
            multiLineHeader?.Apply();
        }
        /// <summary>
        /// Settings are keyed by form type name and control name; unnamed controls fall back to a
        /// fixed name, so two of them on one form share their stored widths.
        /// </summary>
        private string SettingsFormName => FindForm()?.GetType().Name ?? "";
        private string SettingsControlName => !string.IsNullOrEmpty(Name) ? Name : "SearchableListView";
        /// <summary>
        /// Maps header text to percent of the list's client width; null means not loaded yet, which
        /// ApplySavedColumnWidths uses to load lazily.
        /// </summary>
        private Dictionary<string, double> savedColumnWidths;
        private const string ColumnWidthsKey = "ColumnWidthPercent";
        /// <summary>
        /// Always leaves a non-null dictionary: empty when no store is configured, in the designer,
        /// when nothing is stored, or when the stored value fails to deserialize.
        /// </summary>
        private void LoadSavedColumnWidths()
        {
            savedColumnWidths = new Dictionary<string, double>();
            if (!UserSettingsStore.IsConfigured || LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;
            try
            {
                string json = UserSettingsStore.Get(SettingsFormName, SettingsControlName, ColumnWidthsKey);
                if (!string.IsNullOrEmpty(json))
                    savedColumnWidths = JsonSerializer.Deserialize<Dictionary<string, double>>(json) ?? savedColumnWidths;
            }
            catch { /* ungueltiger/leerer Wert -> kein Override */ }
        }

        /// <summary>
        /// Skipped without columns or with zero width; columns are matched by header text, so a
        /// renamed header loses its saved width.
        /// </summary>
        private void ApplySavedColumnWidths()
        {
            if (lvData.Columns.Count == 0 || lvData.ClientSize.Width <= 0) return;
            if (savedColumnWidths == null) LoadSavedColumnWidths();
            if (savedColumnWidths.Count == 0) return;
            int w = lvData.ClientSize.Width;
            lvData.BeginUpdate();
            foreach (ColumnHeader c in lvData.Columns)
            {
                if (!savedColumnWidths.TryGetValue(c.Text ?? "", out double pct)) continue;
                // A stored 25 on an 800 px list gives 200 px, while 0.5 gives 4 px and is raised
                // to the 10 px minimum.
                int px = Math.Max(10, (int)Math.Round(pct / 100.0 * w));
                if (c.Width != px) c.Width = px;
            }
            lvData.EndUpdate();
        }

        // Speichert die aktuellen Spaltenbreiten als Anteil (%) der sichtbaren Listenbreite.
        private void btnSaveWidths_Click(object sender, EventArgs e)
        {
            // Each width is stored relative to the current client width, so a 200 px column on an
            // 800 px list is saved as 25.0, rounded to two decimals.
            int listWidth = lvData.ClientSize.Width;
            if (listWidth <= 0 || lvData.Columns.Count == 0) return;
            try
            {
                // The existing dictionary is updated in place, so columns not present now keep
                // their stored values; columns with the same header text overwrite each other.
                var dict = savedColumnWidths ?? new Dictionary<string, double>();
                foreach (ColumnHeader c in lvData.Columns)
                    dict[c.Text ?? ""] = Math.Round(c.Width * 100.0 / listWidth, 2);
                UserSettingsStore.Set(SettingsFormName, SettingsControlName, ColumnWidthsKey,
                    JsonSerializer.Serialize(dict));
                savedColumnWidths = dict;
                toolTip.Show("Spaltenbreiten gespeichert", btnSaveWidths, 0, btnSaveWidths.Height, 2000);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Spaltenbreiten konnten nicht gespeichert werden:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Hides the restore menu when no settings store is configured.
        /// </summary>
        private void mnuSaveWidths_Opening(object sender, CancelEventArgs e)
        {
            if (!UserSettingsStore.IsConfigured)
                e.Cancel = true;
        }

        /// <summary>
        /// After removal the cache is set to an empty dictionary rather than null, so the deleted
        /// value is not reloaded, and the columns are auto-sized again.
        /// </summary>
        private void mniRestoreWidths_Click(object sender, EventArgs e)
        {
            try
            {
                UserSettingsStore.Remove(SettingsFormName, SettingsControlName, ColumnWidthsKey);
                savedColumnWidths = new Dictionary<string, double>();
                if (lvData.Columns.Count > 0)
                    ListViewFunctions.AutoSizeColumns(lvData, maximumColWidth);
                toolTip.Show("Originalbreiten wiederhergestellt", btnSaveWidths, 0, btnSaveWidths.Height, 2000);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Spaltenbreiten konnten nicht zurückgesetzt werden:\n" + ex.Message);
            }
        }
        #endregion
        // Header-Spaltenbreiten + Header-Layout neu ziehen.
        private void ApplyHeaderColumnWidths()
        {
            // The header drawer is created in the constructor after InitializeComponent, so this
            // guard covers calls before that.
            if (multiLineHeader == null) return;
            // bei vorhandenen Spalten Breiten neu berechnen (das Header-Layout folgt danach)
            if (lvData.Columns.Count > 0)
            {
                ListViewFunctions.AutoSizeColumns(lvData, maximumColWidth);
                return;
            }
            multiLineHeader.Apply();
        }
        /// <summary>
        /// Removes rows from the view only; data keeps the objects and the next ShowList shows them
        /// again.
        /// </summary>
        public void RemoveSelectedItems()
        {
            foreach (ListViewItem li in lvData.SelectedItems)
            {
                lvData.Items.Remove(li);
            }
        }

        /// <summary>
        /// Filtering happens when the search box loses focus, not while typing, and only if the
        /// text differs from the one last rendered.
        /// </summary>
        private void tbPattern_LostFocus(object sender, EventArgs e)
        {
            if (tbPattern.Text == shownPattern) return;
            ShowList(maximumColWidth, idIsTag, fieldsToShow);
        }

        /// <summary>
        /// Updates the counters on every change, but loads the object and raises
        /// SelectedIndexChanged only when exactly one row is selected.
        /// </summary>
        private void lvData_SelectedIndexChanged(object sender, EventArgs e)
        {
            lblItemCount.Visible = ShowItemCount;
            lblSelected.Visible = ShowItemCount;
            lblSelected.Left = lblItemCount.Right + 10;
            lblSelected.Text = lvData.SelectedItems.Count.ToString();
            lblItemCount.Text = lvData.Items.Count.ToString();
            if (lvData.SelectedItems.Count == 1)
            {
                ListViewItem lvi = lvData.SelectedItems[0];
                #region Object an Parent mitgeben
                if (lvi.Tag != null)
                {
                    string? id = lvi.Tag.ToString();
                    // MyObject is set only once GetObjectFromParent has found a suitable form
                    // field, so without it the selection is not pushed to the form.
                    if (MyObject != null)
                    {
                        MethodInfo? byId = MyRepository?.GetType().GetMethod("FindById");
                        if (byId is not null)
                        {
                            Type idType = byId.GetParameters()[0].ParameterType;
                            // The Tag text is converted to the first parameter type of FindById:
                            // used as is for string, parsed for Guid, otherwise
                            // Convert.ChangeType, so "42" becomes 42 for an int id.
                            object? idValue = idType.IsInstanceOfType(id) ? id : idType == typeof(Guid) ? Guid.Parse(id!) : Convert.ChangeType(id, idType);
                            // Type.Missing lets the optional second parameter of FindById take its
                            // default value.
                            MyObject = byId.Invoke(MyRepository, new object?[] { idValue, Type.Missing })!;
                            SetParentObject();
                            Form? formParent = this.ParentForm;
                            if (formParent is null) { }
                            else
                                formParent.GetBoundValues();
                        }
                    }
                }
                #endregion

                #region alles da...
                // Exceptions thrown by subscribers are caught and discarded, so a failing handler
                // does not reach the list.
                if (selectedIndexChanged is not null)
                {
                    try
                    {
                        selectedIndexChanged(this, e);
                    }
                    catch (Exception)
                    {
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Ctrl+A selects all rows and Escape deselects them, both only when the list allows
        /// multiple selection.
        /// </summary>
        private void lvData_KeyDown(object sender, KeyEventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            #region Alles markieren
            if (e.KeyCode == Keys.A && e.Control && lvData.MultiSelect)
            {
                foreach (ListViewItem item in lvData.Items)
                {
                    item.Selected = true;
                }
            }
            #endregion
            #region alles abwählen
            if (e.KeyCode == Keys.Escape && lvData.MultiSelect)
            {
                foreach (ListViewItem item in lvData.SelectedItems)
                {
                    item.Selected = false;
                }
            }
            #endregion

            Cursor = Cursors.Default;
        }

        private void lvData_KeyUp(object sender, KeyEventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            // The first command whose key and all three modifier states match the released key
            // runs.
            Command? myCommand = Commands.FirstOrDefault(x => x.KeyPressed != null && x.KeyPressed.KeyCode == e.KeyCode && x.KeyPressed.Shift == e.Shift && x.KeyPressed.Ctrl == e.Control && x.KeyPressed.Alt == e.Alt);
            if (myCommand != null)
            {
                myCommand.Execute();
            }
            Cursor = Cursors.Default;
        }
        /// <summary>
        /// Read once in the constructor to configure lvData.
        /// </summary>
        public bool MultiSelect = true;


        /// <summary>
        /// These redeclared events hide the UserControl ones; subscribers go into private delegates
        /// raised from the inner list and search box, not from the control itself.
        /// </summary>
        private event EventHandler selectedIndexChanged;
        public new event EventHandler SelectedIndexChanged
        {
            add { selectedIndexChanged = (EventHandler)System.Delegate.Combine(selectedIndexChanged, value); }
            remove { selectedIndexChanged = (EventHandler)System.Delegate.Remove(selectedIndexChanged, value); }
        }
        private event EventHandler doubleClick;
        public new event EventHandler DoubleClick
        {
            add { doubleClick = (EventHandler)System.Delegate.Combine(doubleClick, value); }
            remove { doubleClick = (EventHandler)System.Delegate.Remove(doubleClick, value); }
        }

        private event EventHandler textChanged;
        public new event EventHandler TextChanged
        {
            add { textChanged = (EventHandler)System.Delegate.Combine(textChanged, value); }
            remove { textChanged = (EventHandler)System.Delegate.Remove(textChanged, value); }
        }

        /// <summary>
        /// Filled by the reflection helpers below; MyObject is replaced on each single selection.
        /// </summary>
        private object MyObject;
        private object MyRepository;
        private Control MyParentForm;
        /// <summary>
        /// Forwards the list's double-click to subscribers of this control's DoubleClick, including
        /// Item_DoubleClick.
        /// </summary>
        private void lvData_DoubleClick(object sender, EventArgs e)
        {
            doubleClick?.Invoke(this, e);
        }

        /// <summary>
        /// Only forwards the event; filtering waits for the search box to lose focus.
        /// </summary>
        private void tbPattern_TextChanged(object sender, EventArgs e)
        {
            textChanged?.Invoke(this, e);
        }

        /// <summary>
        /// The save-widths button appears only with a configured settings store; HideSearchBar
        /// hides the top row and stretches the list up, leaving a 5 px margin above and below.
        /// </summary>
        private void SearchableListView_Load(object sender, EventArgs e)
        {
            btnSaveWidths.Visible = UserSettingsStore.IsConfigured;
            if (HideSearchBar)
            {
                btnSaveWidths.Visible = false;
                tbPattern.Visible = false;
                btnClear.Visible = false;
                btnXl.Visible = false;
                lvData.Top = 5;
                lvData.Height = this.ClientSize.Height - 10;
            }
            cbShowDeleted.AlignRightInParent(50);
            // Removing first keeps ResizeMe subscribed once even if Load runs again.
            Resize -= ResizeMe;
            Resize += ResizeMe;
        }

        /// <summary>
        /// Selects the row without deselecting others; the check means the index must be below
        /// Items.Count.
        /// </summary>
        public void SelectItem(int index = 0)
        {
            if (Items.Count >= index + 1)
            {
                Items[index].Selected = true;
                Items[index].Focused = true;
                Items[index].EnsureVisible();
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Exports data, the full loaded list in its current sort order, without the search
            // filter.
            data.To_Excel(true, ExcelFileName, ExcelLineFinder);
        }

        #region Resize me
        /// <summary>
        /// Lays the buttons out left to right after the search box with gaps of 10, 5 and 5 px.
        /// </summary>
        private void ResizeMe(object? sender, EventArgs e)
        {
            btnClear.Left = tbPattern.Right + 10;
            btnXl.Left = btnClear.Right + 5;
            btnSaveWidths.Left = btnXl.Right + 5;
            cbShowDeleted.AlignRightInParent(50);
        }
        #endregion
        #region SelectItem(s)
        /// <summary>
        /// Selektiert in der Liste den vorgegebenen Eintrag
        /// Die Zuordnung erfolgt über den Tag des ListViewItems
        /// </summary>
        /// <typeparam name="T">Typ des Items, welches selektiert werden soll</typeparam>
        /// <param name="obj">Item, welches selektiert werden soll (muss in der Liste enthalten sein)</param>
        public void SelectItemByObject<T>(T obj)
        {
            // Reads the object's public Id property and selects the row whose Tag text equals it,
            // deselecting every other row; every row needs a non-null Tag.
            string selectedId = obj.GetType().GetProperty("Id").GetValue(obj).ToString();
            foreach (ListViewItem it in lvData.Items)
            {
                {
                    it.Selected = it.Tag.ToString() == selectedId;
                }
            }
        }
        /// <summary>
        /// Selektiert in der Liste den vorgegebenen Eintrag
        /// Die Zuordnung erfolgt über den Tag des ListViewItems
        /// </summary>
        /// <param name="id">Id des gesuchten Item (muss in der Liste enthalten sein)</param>
        public void SelectItem(string id)
        {
            // Selects the row whose Tag text equals the id and deselects all others.
            foreach (ListViewItem it in lvData.Items)
            {
                it.Selected = it.Tag.ToString() == id;
            }
        }

        /// <summary>
        /// Selektiert in der Liste den vorgegebenen Eintrag
        /// Die Zuordnung erfolgt über den Tag des ListViewItems
        /// </summary>
        /// <param name="ids">ids der gesuchten Items (müssen in der Liste enthalten sein)</param>
        public void SelectItem(List<string> ids)
        {
            // Rows whose Tag text is in the list are selected and all others deselected; the
            // comparison is exact and case-sensitive.
            foreach (ListViewItem it in lvData.Items)
            {
                it.Selected = ids.Contains(it.Tag.ToString());
            }
        }
        #endregion
        #region GetObjectFromParent
        /// <summary>
        /// Walks up the parent chain until a Form is found, so a control inside panels still
        /// reaches its form; MyParentForm stays null when there is none.
        /// </summary>
        private void GetParent()
        {
            MyParentForm = Parent;
            while (MyParentForm is not null && MyParentForm is not Form)
            {
                MyParentForm = MyParentForm.Parent;
            }
        }
        /// <summary>
        /// Takes the value of the form's public field named MyObjectName when set, and keeps it
        /// only if a base type of its class is a MongoEntity&lt;&gt;; a missing or null field
        /// leaves MyObject unchanged.
        /// </summary>
        private void GetObjectFromParent()
        {
            if (MyParentForm is Form parentForm)
            {
                if (MyObjectName is null) { return; }
                FieldInfo? myObjectInfo = parentForm.GetType().GetField(MyObjectName);
                if (myObjectInfo != null && myObjectInfo.GetValue(parentForm) != null)
                {
                    object? myObject = myObjectInfo.GetValue(parentForm);
                    // ✅ Prüfen, ob das Objekt eine MongoEntity<T> ist
                    Type? repositoryType = myObject.GetType().BaseType;
                    // The search starts at the base type, so the object's own class is never
                    // compared with MongoEntity<>.
                    while (repositoryType != null && !(repositoryType.IsGenericType &&
                           repositoryType.GetGenericTypeDefinition() == typeof(MongoEntity<>)))
                    {
                        repositoryType = repositoryType.BaseType;
                    }
                    // ✅ Falls es keine MongoEntity ist → Fehler
                    if (repositoryType == null)
                    {
                        throw new InvalidOperationException($"Das Objekt '{MyObjectName}' ist nicht vom erwarteten Typ MongoRepository<T, TId>.");
                    }
                    else
                    {
                        MyObject = myObject;
                    }
                }
            }
        }
        /// <summary>
        /// Writes MyObject back into the form field and refreshes the form's bound values; it
        /// throws when there is no form, no such field, a null current value or no
        /// MongoEntity&lt;&gt; base.
        /// </summary>
        private void SetParentObject()
        {
            if (MyParentForm is Form parentForm)
            {
                FieldInfo? myObjectInfo = parentForm.GetType().GetField(MyObjectName);
                if (myObjectInfo != null)
                {
                    object? myObject = myObjectInfo.GetValue(parentForm);
                    if (myObject != null)
                    {
                        // ✅ Prüfen, ob das Objekt eine MongoEntity<T> ist
                        Type? objectType = myObject.GetType().BaseType;
                        while (objectType != null && !(objectType.IsGenericType &&
                               objectType.GetGenericTypeDefinition() == typeof(MongoEntity<>)))
                        {
                            objectType = objectType.BaseType;
                        }
                        // ✅ Falls es keine MongoEntity ist → Fehler
                        if (objectType == null)
                        {
                            throw new InvalidOperationException($"Das Objekt '{MyObjectName}' ist nicht vom erwarteten Typ MongoRepository<T, TId>.");
                        }
                        else
                        {
                            parentForm.GetType().GetField(MyObjectName).SetValue(parentForm, MyObject);
                            MyParentForm.GetBoundValues();
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException($"Das Objekt '{MyObjectName}' ist nicht vorhanden.");
                    }
                }
                else
                {
                    throw new InvalidOperationException($"Das Objekt '{MyObjectName}' existiert nicht im Parent-Form.");
                }
            }
            else
            {
                throw new InvalidOperationException("Parent ist kein gültiges Form.");
            }
        }
        /// <summary>
        /// Reads the repository from a property named MyRepositoryName or, failing that, a field;
        /// an empty MyObjectName or no form skips the lookup, while a form lacking the MyObjectName
        /// field throws.
        /// </summary>
        private void GetRepositoryFromParent()
        {
            if (MyParentForm == null) { return; }
            if (string.IsNullOrEmpty(MyObjectName)) { return; }
            if (MyParentForm.GetType().GetField(MyObjectName) != null)
            {
                PropertyInfo? myRepositoryProperty = MyParentForm.GetType().GetProperty(MyRepositoryName);
                if (myRepositoryProperty != null)
                {
                    MyRepository = myRepositoryProperty.GetValue(MyParentForm);
                }
                else
                {
                    FieldInfo? myRepositoryInfo = MyParentForm.GetType().GetField(MyRepositoryName);
                    if (myRepositoryInfo != null)
                    {
                        MyRepository = myRepositoryInfo.GetValue(MyParentForm);
                    }
                }
            }
            else
            {
                throw new InvalidOperationException($"Das Repository '{MyRepositoryName}' existiert nicht im Parent-Form.");
            }
        }
        #endregion

        /// <summary>
        /// Switching between active and deleted items re-renders with the settings of the last
        /// load.
        /// </summary>
        private void cbShowDeleted_CheckedChanged(object sender, EventArgs e)
        {
            ShowList(maximumColWidth, idIsTag, fieldsToShow);
        }

        /// <summary>
        /// Loads every item of the repository; MyRepository must already be set by Initialize or a
        /// load, and the repository class must derive from MongoRepository&lt;,&gt;.
        /// </summary>
        public void Fill(bool showDeleted = true)
        {
            // ✅ Prüfen, ob das Repository ein MongoRepository<T, TId> ist
            Type? repositoryType = MyRepository.GetType().BaseType;
            // For a repository derived from MongoRepository<Customer, string> this finds that base
            // type, so the model type becomes Customer and the filter type
            // Expression<Func<Customer, bool>>.
            while (repositoryType != null && !(repositoryType.IsGenericType && repositoryType.GetGenericTypeDefinition() == typeof(MongoRepository<,>)))
            {
                repositoryType = repositoryType.BaseType;
            }
            if (repositoryType == null)
            {
                throw new InvalidOperationException($"Das Repository '{MyRepositoryName}' ist nicht vom erwarteten Typ MongoRepository<T, TId>.");
            }

            // ✅ Hole den Modeltyp T
            Type modelType = repositoryType.GetGenericArguments()[0]; // T

            // ✅ Erzeuge den Delegate-Typ: Func<T, bool>
            Type funcType = typeof(Func<,>).MakeGenericType(modelType, typeof(bool));

            // ✅ Erzeuge den Expression-Typ: Expression<Func<T, bool>>
            Type expressionType = typeof(Expression<>).MakeGenericType(funcType);

            // ✅ Holen der `Find`-Methode des Repositories (Find(Expression<Func<T, bool>>, bool))
            MethodInfo? findMethod = repositoryType.GetMethod("Find", new Type[] { expressionType, typeof(bool) });

            if (findMethod == null)
            {
                throw new InvalidOperationException($"Die Find-Methode konnte im Repository '{MyRepositoryName}' nicht gefunden werden.");
            }

            // ✅ Erstelle den Lambda-Ausdruck: x => true
            ParameterExpression parameter = Expression.Parameter(modelType, "x");
            // The constant-true lambda matches every document; Type.Missing leaves Find's second
            // parameter at its default.
            LambdaExpression b3 = Expression.Lambda(Expression.Constant(true), parameter);

            // ✅ Exekutiere die Find-Methode
            IEnumerable<object>? results = findMethod.Invoke(MyRepository, new object[] { b3, Type.Missing }) as IEnumerable<object>
                ;

            // Reloads through FromObjectList with the width, tag flag and field list of the last
            // load.
            this.FromObjectList(results.ToList(), maximumColWidth, idIsTag, fieldsToShow);
        }
        /// <summary>
        /// Reloads one object by id, rewrites its row in place and replaces it in data, so the
        /// change shows without re-rendering the whole list.
        /// </summary>
        public void UpdateLine(string id)
        {
            #region Repository prüfen
            if (MyRepository == null)
                throw new InvalidOperationException("Repository ist nicht initialisiert.");
            #endregion

            #region Repositorytyp der T- & TId-Informationen entnehmen
            Type repositoryType = MyRepository.GetType().BaseType;
            while (repositoryType != null &&
                   !(repositoryType.IsGenericType && repositoryType.GetGenericTypeDefinition() == typeof(MongoRepository<,>)))
            {
                repositoryType = repositoryType.BaseType;
            }

            if (repositoryType == null)
                throw new InvalidOperationException($"Das Repository '{MyRepositoryName}' ist nicht vom erwarteten Typ MongoRepository<T, TId>.");

            Type modelType = repositoryType.GetGenericArguments()[0]; // T
            Type idType = repositoryType.GetGenericArguments()[1]; // TId
            #endregion

            #region Objekt anhand der ID holen über FindById
            object parameter;
            try
            {
                // The id text is converted to the repository's TId, so "42" becomes 42 for int; a
                // failed conversion is rethrown with the id and target type in the message.
                if (idType == typeof(string))
                    parameter = id;
                else if (idType == typeof(int))
                    parameter = int.Parse(id);
                else if (idType == typeof(long))
                    parameter = long.Parse(id);
                else if (idType == typeof(Guid))
                    parameter = Guid.Parse(id);
                else
                    parameter = Convert.ChangeType(id, idType);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Konvertierung der ID '{id}' in Typ '{idType.Name}' fehlgeschlagen.", ex);
            }

            // Requires a FindById(TId, bool) method on the generic base repository type.
            MethodInfo? findByIdMethod = repositoryType.GetMethod("FindById", new Type[] { idType, typeof(bool) });
            if (findByIdMethod == null)
                throw new InvalidOperationException("FindById-Methode konnte nicht gefunden werden.");

            object myObject = findByIdMethod.Invoke(MyRepository, new object[] { parameter, Type.Missing });

            if (myObject == null)
                throw new InvalidOperationException($"Objekt mit ID '{id}' wurde im Repository nicht gefunden.");
            #endregion

            #region ListViewItem mit passendem Tag finden
            // Takes the first row whose Tag text equals the id.
            ListViewItem itemToUpdate = null;
            foreach (ListViewItem li in lvData.Items)
            {
                if (li.Tag?.ToString() == id)
                {
                    itemToUpdate = li;
                    break;
                }
            }

            if (itemToUpdate == null)
                throw new InvalidOperationException($"ListViewItem mit Tag '{id}' wurde nicht gefunden.");
            #endregion

            #region Werte in den ListViewItem schreiben
            // Rebuilds the column list by reflection: public instance properties without
            // ExcludeFromListView, narrowed to fieldsToShow when set; subitems are written by
            // position, so this order must match the columns the list was built with.
            var properties = modelType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => !p.GetCustomAttributes(typeof(ExcludeFromListView), false).Any()).ToList();

            if (fieldsToShow != null && fieldsToShow.Any())
            {
                properties = properties.Where(p => fieldsToShow.Contains(p.Name)).ToList();
            }

            PropertyInfo idProp = modelType.GetProperty("Id");

            lvData.BeginUpdate();

            int subItemIndex = 0;

            // Unterscheidung bei aktivem ShowId
            if (ShowId && idProp != null)
            {
                // With ShowId, the Id value becomes the row's main text and properties start at
                // subitem 1.
                object value = idProp.GetValue(myObject);
                itemToUpdate.Text = value?.ToString() ?? "";
                subItemIndex = 1;
            }
            else
            {
                // Erste Property verwenden, wenn nicht "Id"
                PropertyInfo? first = properties.FirstOrDefault(p => p.Name.ToUpper() != "ID");
                // Otherwise the first non-Id property becomes the main text and is removed from
                // the list, and Id properties are skipped below.
                if (first != null)
                {
                    object value = first.GetValue(myObject);
                    itemToUpdate.Text = FormatValue(value);
                    properties.Remove(first);
                }
                subItemIndex = 1;
            }

            foreach (PropertyInfo prop in properties)
            {
                if (prop.Name.ToUpper() == "ID" && !ShowId)
                    continue;

                // Positions past the row's existing subitems are not created; the counter still
                // advances.
                if (subItemIndex < itemToUpdate.SubItems.Count)
                {
                    object value = prop.GetValue(myObject);
                    itemToUpdate.SubItems[subItemIndex].Text = FormatValue(value);
                }
                subItemIndex++;
            }

            lvData.EndUpdate();
            #endregion

            #region `data` aktualisieren, falls nötig
            PropertyInfo modelIdProp = modelType.GetProperty("Id");
            // The data entry is found by comparing Id text; if none matches, data stays unchanged.
            int index = data.FindIndex(obj => modelIdProp?.GetValue(obj)?.ToString() == id);
            if (index >= 0)
            {
                data[index] = myObject;
            }
            #endregion
        }
        /// <summary>
        /// Turns values into cell text the way UpdateLine writes them: null gives "", bools follow
        /// the SAP or Boolean texts, dates read day.month.year with 24-hour time, and string lists
        /// are joined with ", ", so a and b become "a, b".
        /// </summary>
        private string FormatValue(object value)
        {
            if (value == null) return "";
            if (value is bool b)
            {
                if (SAPStyleYesNo)
                    return b ? SAPYesCharacter : SAPNoCharacter;
                else
                    return b ? BooleanTrueText : BooleanFalseText;
            }
            if (value is DateTime dt) return dt.ToString("dd.MM.yyyy HH:mm:ss");
            if (value is IEnumerable<string> list && value is not string) return string.Join(", ", list);
            return value.ToString();
        }
        #region SingleSelected
        /// <summary>
        /// Returns true only for exactly one selected row; otherwise shows a message naming
        /// ReadableObjectName, or MyObjectName when that is empty, and returns false.
        /// </summary>
        public bool SingleSelected()
        {
            if (lvData.SelectedItems.Count != 1)
            {
                if (!string.IsNullOrEmpty(ReadableObjectName))
                {
                    System.Windows.Forms.MessageBox.Show("Bitte wählen Sie genau ein Element aus: " + ReadableObjectName + ".");
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Bitte wählen Sie genau ein Element aus " + MyObjectName + ".");
                }
                return false;
            }
            return true;
        }
        #endregion

        #region Designer
        private IContainer components;
        /// <summary>
        /// lvData and tbPattern are public, so hosting forms can reach the inner list and search
        /// box directly.
        /// </summary>
        public ListView lvData;
        public TextBox tbPattern;
        private Button btnClear;
        private Label lblItemCount;
        private Button btnXl;
        private Label lblSelected;
        private CheckBox cbShowDeleted;
        private Button btnSaveWidths;
        private ContextMenuStrip mnuSaveWidths;
        private ToolStripMenuItem mniRestoreWidths;
        private ToolTip toolTip;

        /// <summary>
        /// The header drawer and header tooltip are released together with the designer components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                multiLineHeader?.Dispose();
                headerToolTip?.Dispose();
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the child controls and wires them: column clicks sort, selection changes load
        /// the bound object, key presses run selection and commands, the search box filters on
        /// losing focus, and the width button saves or, through its menu, restores column widths.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SearchableListView));
            components = new Container();
            lvData = new ListView();
            btnSaveWidths = new Button();
            mnuSaveWidths = new ContextMenuStrip(components);
            mniRestoreWidths = new ToolStripMenuItem();
            toolTip = new ToolTip(components);
            tbPattern = new TextBox();
            btnClear = new Button();
            lblItemCount = new Label();
            btnXl = new Button();
            lblSelected = new Label();
            cbShowDeleted = new CheckBox();
            mnuSaveWidths.SuspendLayout();
            SuspendLayout();
            // lvData
            lvData.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lvData.BackgroundImageTiled = true;
            lvData.BorderStyle = BorderStyle.None;
            lvData.Location = new Point(4, 35);
            lvData.Margin = new Padding(4, 3, 4, 3);
            lvData.Name = "lvData";
            lvData.Size = new Size(566, 526);
            lvData.TabIndex = 0;
            lvData.UseCompatibleStateImageBehavior = false;
            lvData.View = View.Details;
            lvData.ColumnClick += lvData_ColumnHeaderClick;
            lvData.SelectedIndexChanged += lvData_SelectedIndexChanged;
            lvData.DoubleClick += lvData_DoubleClick;
            lvData.KeyDown += lvData_KeyDown;
            lvData.KeyUp += lvData_KeyUp;
            // tbPattern
            tbPattern.Location = new Point(4, 2);
            tbPattern.Margin = new Padding(4, 3, 4, 3);
            tbPattern.Name = "tbPattern";
            tbPattern.Size = new Size(258, 23);
            tbPattern.TabIndex = 1;
            toolTip.SetToolTip(tbPattern, "Suchwörter eingeben, !Wort schließt aus; filtert beim Verlassen");
            tbPattern.TextChanged += tbPattern_TextChanged;
            tbPattern.LostFocus += tbPattern_LostFocus;
            // btnClear
            btnClear.BackgroundImage = (Image)resources.GetObject("btnClear.BackgroundImage");
            btnClear.BackgroundImageLayout = ImageLayout.Stretch;
            btnClear.Location = new Point(270, 2);
            btnClear.Margin = new Padding(4, 3, 4, 3);
            btnClear.Name = "btnClear";
            btnClear.Size = new Size(30, 30);
            btnClear.TabIndex = 2;
            toolTip.SetToolTip(btnClear, "Suchtext löschen und wieder alle Einträge anzeigen");
            btnClear.UseVisualStyleBackColor = true;
            btnClear.Click += btnClear_Click;
            // lblItemCount
            lblItemCount.AutoSize = true;
            lblItemCount.Location = new Point(384, 8);
            lblItemCount.Margin = new Padding(4, 0, 4, 0);
            lblItemCount.Name = "lblItemCount";
            lblItemCount.Size = new Size(0, 15);
            lblItemCount.TabIndex = 3;
            toolTip.SetToolTip(lblItemCount, "Anzahl der angezeigten Einträge");
            // btnXl
            btnXl.BackgroundImage = Resources.icons8_microsoft_office_50_2;
            btnXl.BackgroundImageLayout = ImageLayout.Stretch;
            btnXl.Location = new Point(307, 2);
            btnXl.Margin = new Padding(4, 3, 4, 3);
            btnXl.Name = "btnXl";
            btnXl.Size = new Size(30, 30);
            btnXl.TabIndex = 4;
            toolTip.SetToolTip(btnXl, "Alle Daten der Liste (ohne Suchfilter) nach Excel exportieren");
            btnXl.UseVisualStyleBackColor = true;
            btnXl.Click += button1_Click;
            // btnSaveWidths
            btnSaveWidths.ContextMenuStrip = mnuSaveWidths;
            btnSaveWidths.Location = new Point(344, 2);
            btnSaveWidths.Margin = new Padding(4, 3, 4, 3);
            btnSaveWidths.Name = "btnSaveWidths";
            btnSaveWidths.Size = new Size(30, 30);
            btnSaveWidths.TabIndex = 7;
            btnSaveWidths.Text = "↔";
            toolTip.SetToolTip(btnSaveWidths, "Aktuelle Spaltenbreiten (in % der Listenbreite) als Standard speichern");
            btnSaveWidths.UseVisualStyleBackColor = true;
            btnSaveWidths.Click += btnSaveWidths_Click;
            // mnuSaveWidths
            mnuSaveWidths.Items.AddRange(new ToolStripItem[] { mniRestoreWidths });
            mnuSaveWidths.Name = "mnuSaveWidths";
            mnuSaveWidths.Size = new Size(240, 26);
            mnuSaveWidths.Opening += mnuSaveWidths_Opening;
            // mniRestoreWidths
            mniRestoreWidths.Name = "mniRestoreWidths";
            mniRestoreWidths.Size = new Size(239, 22);
            mniRestoreWidths.Text = "Originalbreiten wiederherstellen";
            mniRestoreWidths.Click += mniRestoreWidths_Click;
            // lblSelected
            lblSelected.AutoSize = true;
            lblSelected.Location = new Point(407, 8);
            lblSelected.Margin = new Padding(4, 0, 4, 0);
            lblSelected.Name = "lblSelected";
            lblSelected.Size = new Size(0, 15);
            lblSelected.TabIndex = 5;
            toolTip.SetToolTip(lblSelected, "Anzahl der markierten Einträge");
            // cbShowDeleted
            cbShowDeleted.AutoSize = true;
            cbShowDeleted.Location = new Point(462, 7);
            cbShowDeleted.Name = "cbShowDeleted";
            cbShowDeleted.Size = new Size(114, 19);
            cbShowDeleted.TabIndex = 6;
            cbShowDeleted.Text = "gelöschte zeigen";
            toolTip.SetToolTip(cbShowDeleted, "Statt der aktiven nur die gelöschten Einträge anzeigen");
            cbShowDeleted.UseVisualStyleBackColor = true;
            cbShowDeleted.CheckedChanged += cbShowDeleted_CheckedChanged;
            // SearchableListView
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BorderStyle = BorderStyle.Fixed3D;
            Controls.Add(btnSaveWidths);
            Controls.Add(cbShowDeleted);
            Controls.Add(lblSelected);
            Controls.Add(btnXl);
            Controls.Add(lblItemCount);
            Controls.Add(btnClear);
            Controls.Add(tbPattern);
            Controls.Add(lvData);
            Margin = new Padding(4, 3, 4, 3);
            Name = "SearchableListView";
            Size = new Size(578, 569);
            Load += SearchableListView_Load;
            mnuSaveWidths.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }
}
