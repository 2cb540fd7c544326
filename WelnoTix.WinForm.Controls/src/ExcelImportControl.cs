/*
 * A user control that imports cell values from the first worksheet of an .xlsx file into the
 * objects in Objects. Setting ObjectType builds one row per non-List property, each with a
 * column-number box and a Key checkbox, and the user checks one key. On import, each mapped column
 * is read from row 2 down. Each row is matched to an object by comparing the key cell and key
 * property as strings, and the value is converted and written by reflection. The found and changed
 * lists are rebuilt on each import, and ObjectType must be set first because the import reads
 * objectType.
 */
using System.ComponentModel;
using System.Reflection;
using System.Text.Json;
using WelnoTix.WinForm.Controls;
using OfficeOpenXml;

public class ExcelImportControl : UserControl
{
    private Type objectType;
    private List<object> objects = new List<object>();
    private OpenFileDialog openFileDialog;
    private Button importButton;
    private CheckBox cbOverwrite;
    private TextBox txtIgnore;
    private ListView lvChanged;
    /// <summary>
    /// Cell texts that never overwrite a value; rebuilt from txtIgnore on each import.
    /// </summary>
    private List<string> ignoreList = new List<string>();
    /// <summary>
    /// Key cell values, as strings, of rows where some property value actually changed.
    /// </summary>
    public List<string> changedIds = new List<string>();
    /// <summary>
    /// Id values of the objects matched by each row. A row with no match adds an empty string,
    /// because Convert.ToString of null gives "".
    /// </summary>
    public List<string> foundObjectIds = new List<string>();
    public List<string> changedObjectIds = new List<string>();
    public List<object> ChangedObjects = new List<object>();
    public List<object> FoundObjects = new List<object>();

    [Browsable(true)]
    public Type ObjectType
    {
        get => objectType;
        set
        {
            objectType = value;
            // Every assignment rebuilds the whole control layout for the new type.
            InitializeControl();
        }
    }

    [Browsable(false)]
    public List<object> Objects { 
        get => objects;
        set
        {
            objects = value;
        }}
    /// <summary>
    /// Only importButton is added here; the overwrite box, ignore box and list view appear once
    /// InitializeControl runs.
    /// </summary>
    public ExcelImportControl()
    {
        openFileDialog = new OpenFileDialog();
        openFileDialog.Filter = "Excel Files|*.xlsx";

        importButton = new Button();
        importButton.Text = "Daten importieren";
        importButton.Location = new Point(10, 10);
        importButton.Click += ImportButton_Click;
        Controls.Add(importButton);

        cbOverwrite = new CheckBox();
        cbOverwrite.Text = "Überschreiben";
        cbOverwrite.Location = new Point(importButton.Right + 20, 10);
        cbOverwrite.AutoSize = true;

        txtIgnore = new TextBox();
        txtIgnore.Location = new Point(cbOverwrite.Right + 20, 10);
        txtIgnore.Width = 200;

        lvChanged = new ListView();
        lvChanged.Location = new Point(300, 50);
        lvChanged.Width = 600;
    }

    private void InitializeControl()
    {
        // Removes the property rows of a previous type, then re-adds the four fixed controls.
        Controls.Clear(); // Clear existing controls

        Controls.Add(importButton);
        Controls.Add(cbOverwrite);
        Controls.Add(txtIgnore);
        Controls.Add(lvChanged);

        // With no type set, only the fixed controls remain.
        if (objectType == null) return;

        PropertyInfo[] properties = objectType.GetProperties();
        int y = 50;

        foreach (var prop in properties)
        {
            // Only List<T> properties are skipped; other collection types still get a row.
            if (prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                continue; // Skip lists

            Label lbl = new Label { Text = prop.Name, Location = new Point(10, y), AutoSize = true };
            // The names "txt" + property and "chkKey" + property are how the import code,
            // GetSelectedKeyProperty and GetKeyColumn find these boxes later through
            // Controls.Find.
            TextBox txtNr = new TextBox { Name = "txt" + prop.Name, Location = new Point(150, y), Width = 50 };
            CheckBox chkKey = new CheckBox { Name = "chkKey" + prop.Name, Text = "Key", Location = new Point(210, y), AutoSize = true };

            chkKey.CheckedChanged += CheckBox_CheckedChanged;

            Controls.Add(lbl);
            Controls.Add(txtNr);
            Controls.Add(chkKey);

            // Rows are 30 pixels apart: three properties sit at y 50, 80 and 110, and the list
            // view gets height 140.
            y += 30;
        }
        lvChanged.Height = y;
        lvChanged.Items.Clear();

        Resize += Resized;
    }

    private void Resized(object sender, EventArgs e)
    {
        // Fills the parent minus this control's offset, the list view's offset and a 20 pixel
        // margin; this needs a parent.
        lvChanged.Height = Parent.Height - Top - lvChanged.Top - 20;
        lvChanged.Width = Parent.Width - Left - lvChanged.Left - 20;
    }
    private void CheckBox_CheckedChanged(object sender, EventArgs e)
    {
        CheckBox clickedCheckBox = (CheckBox)sender;
        // The key checkboxes act as radio buttons, so at most one key is ever checked; cbOverwrite
        // is left as it is.
        if (clickedCheckBox.Checked)
        {
            foreach (Control control in Controls)
            {
                if (control is CheckBox cb && cb != clickedCheckBox && cb != cbOverwrite)
                {
                    cb.Checked = false;
                }
            }
        }
    }
    
    private void ImportButton_Click(object sender, EventArgs e)
    {
        // Cancelling the dialog keeps the previous results.
        if (openFileDialog.ShowDialog() != DialogResult.OK) return;
        changedObjectIds = new List<string>();
        ChangedObjects = new List<object>();
        foundObjectIds = new List<string>();
        FoundObjects = new List<object>();
        changedIds = new List<string>();
        // Parse ignore list
        if (!string.IsNullOrEmpty(txtIgnore.Text))
            ignoreList = txtIgnore.Text.Split(';').Select(x => x.Trim()).Where(x => x != "").ToList();
        else
            ignoreList = new List<string>();

        using (var package = new ExcelPackage(new FileInfo(openFileDialog.FileName)))
        {
            var worksheet = package.Workbook.Worksheets[0];
            PropertyInfo keyProperty = GetSelectedKeyProperty();
            // Objects without an Id property leave this null, so the Found/Changed filtering
            // below selects nothing by Id.
            PropertyInfo idProperty = GetIdProperty();
            if (keyProperty == null)
            {
                MessageBox.Show("Bitte einen Key auswählen");
                return;
            }
            // The key's column box must hold a whole number, because GetKeyColumn parses it on
            // every row.
            if (Controls.Find("txt" + keyProperty.Name, true).FirstOrDefault() is TextBox keyTxt && !int.TryParse(keyTxt.Text, out _))
            {
                MessageBox.Show("Bitte eine Spalte für den Key angeben");
                return;
            }
            foreach (var prop in objectType.GetProperties())
            {
                if (Controls.Find("txt" + prop.Name, true).FirstOrDefault() is TextBox txt && !string.IsNullOrEmpty(txt.Text))
                {
                    // The key property is never written. Each other mapped property makes its own
                    // full pass over the sheet, and column text that is not a number is silently
                    // skipped.
                    if (int.TryParse(txt.Text, out int column) && keyProperty != prop)
                    {
                        UpdateObjectsFromExcel(worksheet, keyProperty, prop, column);
                    }
                }
            }
            // Duplicates are removed because every property pass adds the same rows again.
            changedIds = changedIds.Distinct().ToList();
            changedObjectIds = changedObjectIds.Distinct().ToList();
            foundObjectIds = foundObjectIds.Distinct().ToList();
            FoundObjects = Objects.Where(obj => idProperty != null && foundObjectIds.Contains(Convert.ToString(idProperty.GetValue(obj)))).ToList();
            ChangedObjects = Objects.Where(obj => idProperty != null && changedObjectIds.Contains(Convert.ToString(idProperty.GetValue(obj)))).ToList();
            if (keyProperty != null)
            {
                // Selects the objects whose key value, as a string, appears among the changed key
                // cells.
                ChangedObjects = Objects.Where(obj => changedIds.Contains(Convert.ToString(keyProperty.GetValue(obj)))).ToList();
            }
            lvChanged.FromObjectList(ChangedObjects);

        }
    }
    private PropertyInfo? GetSelectedKeyProperty()
    {
        // Returns the first property whose Key box is checked, or null if none is.
        return objectType.GetProperties().FirstOrDefault(p =>
            Controls.Find("chkKey" + p.Name, true).FirstOrDefault() is CheckBox chk && chk.Checked);
    }
    private PropertyInfo? GetIdProperty()
    {
        // Matches the exact, case-sensitive name Id.
        return objectType.GetProperties().FirstOrDefault(p=> p.Name == "Id");
    }

    private void UpdateObjectsFromExcel(ExcelWorksheet worksheet, PropertyInfo keyProperty, PropertyInfo targetProperty, int column)
    {
        // Row 1 is treated as the header; the last used row bounds the loop.
        var rowCount = worksheet.Dimension.End.Row;

        for (int row = 2; row <= rowCount; row++)
        {
            var keyValue = worksheet.Cells[row, GetKeyColumn(keyProperty)].Value;
            // Both sides are compared as strings, so a numeric cell 42 matches an int key 42
            // through "42". With duplicate keys, the first object wins.
            var obj = objects.FirstOrDefault(obj => Convert.ToString(keyProperty.GetValue(obj)) == Convert.ToString(keyValue));
            // Reads Id from the object's runtime type, independent of GetIdProperty.
            var id = obj?.GetType().GetProperty("Id")?.GetValue(obj);
            foundObjectIds.Add(Convert.ToString(id));
            var newValue = worksheet.Cells[row, column].Value;

            // Empty cells and values listed in the ignore box never change a record, and a changed
            // entry is recorded only when SetPropertyValue actually changed the value.
            if (newValue != null && !ignoreList.Contains(Convert.ToString(newValue)) && obj != null)
            {
                var oldValue = targetProperty.GetValue(obj);
                SetPropertyValue(targetProperty, obj, newValue);

                // Compares the boxed values before and after, so a rejected, skipped or unchanged
                // write is not recorded.
                if (!Equals(oldValue, targetProperty.GetValue(obj)))
                {
                    changedIds.Add(Convert.ToString(keyValue));
                    changedObjectIds.Add(Convert.ToString(id));
                }
            }
        }
    }

    private int GetKeyColumn(PropertyInfo keyProperty)
    {
        // If no box is found, column 1 is used.
        return int.Parse(Controls.Find("txt" + keyProperty.Name, true).FirstOrDefault() is TextBox txt ? txt.Text : "1");
    }

    private void SetPropertyValue(PropertyInfo property, object target, object value)
    {
        try
        {
            object currentValue = property.GetValue(target);

            // If cbOverwrite is unchecked, only update empty properties
            if (!cbOverwrite.Checked && !ShouldOverwriteValue(currentValue, property.PropertyType))
            {
                return;
            }

            // Nullable properties take their underlying type, enums their member name or number.
            // Unconvertible text is only logged and the row continues.
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            // For example, a numeric cell 3.0 written to an int? property becomes 3, and an enum
            // accepts either a member name or its number.
            object convertedValue = type.IsEnum ? Enum.Parse(type, Convert.ToString(value)!) : Convert.ChangeType(value, type);
            property.SetValue(target, convertedValue);
        }
        catch (Exception ex)
        {
            // Failures go only to the console; the object keeps its old value.
            Console.WriteLine($"Fehler beim Setzen von {property.Name}: {ex.Message}");
        }
    }

    private bool ShouldOverwriteValue(object currentValue, Type propertyType)
    {
        if (propertyType == typeof(string))
        {
            // A null or empty string counts as empty.
            return string.IsNullOrEmpty((string)currentValue);
        }
        else if (propertyType.IsValueType)
        {
            // A value type counts as empty when it equals its default, so 0, false or a nullable's
            // null is always overwritten.
            return currentValue == null || currentValue.Equals(Activator.CreateInstance(propertyType));
        }
        else
        {
            // Reference types count as empty only when null.
            return currentValue == null;
        }
    }
}
