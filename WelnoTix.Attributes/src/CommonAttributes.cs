using System;

namespace WelnoTix.Attributes;

// Control-Eigenschaften

[AttributeUsage(AttributeTargets.Property)]
public class ListViewHeader : Attribute
{
    /// <summary>
    /// The property name carries an accented "í", so reflection lookups by the plain spelling
    /// "Caption" will not find it.
    /// </summary>
    public string Captíon { get; set; }

    public ListViewHeader(string caption)
    {
        Captíon = caption;
    }

}


/// <summary>
/// No AttributeUsage is declared, so this marker may be placed on any target, not only properties.
/// </summary>
public class ExcludeFromListView : Attribute
{
    public ExcludeFromListView()
    {
    }
}

/// <summary>
/// Indicates that a class should show deleted entities in the list view
/// By default, deleted entities are not shown in the list view
/// This attribute can be applied to a class to change this behavior
/// This also requires the the property has a "DeletedFlagAttribute" attribute
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ShowDeletedInList : Attribute
{
    public ShowDeletedInList()
    {
    }
}

/// <summary>
/// Same accented "Captíon" spelling as ListViewHeader; code reading either attribute by name must
/// use this exact spelling.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class PanelLabelText : Attribute
{
    public string Captíon { get; set; }
    public PanelLabelText(string caption)
    {
        Captíon = caption;
    }
}

[AttributeUsage(AttributeTargets.Property)]
public class ExcludeFromBoundPanel : Attribute
{
    public ExcludeFromBoundPanel()
    {
    }
}

/// <summary>
/// Passing false lets a property explicitly opt out when the class is marked read-only; the default
/// constructor marks it read-only.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property,
    Inherited = true)]
public class ReadOnlyAttribute : Attribute
{
    /// <summary>
    /// Has no setter, so the value is fixed once the attribute is constructed.
    /// </summary>
    public bool IsReadOnly { get; }

    public ReadOnlyAttribute(bool isReadOnly = true)
    {
        IsReadOnly = isReadOnly;
    }
}

[AttributeUsage(AttributeTargets.Property)]
public class Password : Attribute
{
    public Password()
    {
    }
}

[AttributeUsage(AttributeTargets.Class)]
public class MinMaxButton : Attribute
{
    public MinMaxButton()
    {
    }
}

[AttributeUsage(AttributeTargets.Property)]
public class TextBoxHeight : Attribute
{

    /// <summary>
    /// Read by AttributeValueInt, which looks up a property named "Value" of type int; renaming it
    /// breaks that lookup.
    /// </summary>
    public int Value { get; set; }

    public TextBoxHeight(int value)
    {
        Value = value;
    }
}

/// <summary>
/// Only applicable for Relational Properties
/// Indicates that this combological gets its content from a DbSet
/// And that changes will trigger an update of the bound list
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ComboboxContentAttribute : Attribute
{
    public ComboboxContentAttribute()
    {
    }
}

/// <summary>
/// Only applicable for Relational Properties
/// Indicates that this combological gets its content from a DbSet
/// This is the Content returned from the List Selection View
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class UseForComboSelectionAttribute : Attribute
{
    public UseForComboSelectionAttribute()
    {
    }
}

/// <summary>
/// ListSource, DictionarySource and ContentType expose a string "Value", which is the shape
/// AttributeValueString expects.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ListSource : Attribute
{
    public string Value { get; set; }

    public ListSource(string value)
    {
        Value = value;
    }
}

/// <summary>
/// No AttributeUsage is declared, so it may be placed on any target.
/// </summary>
public class DictionarySource : Attribute
{
    public string Value { get; set; }

    public DictionarySource(string value)
    {
        Value = value;
    }
}

/// <summary>
/// No AttributeUsage is declared either; the string in Value is passed through unchanged.
/// </summary>
public class ContentType : Attribute
{
    public string Value { get; set; }

    public ContentType(string value)
    {
        Value = value;
    }
}

// Methoden Attributes

[AttributeUsage(AttributeTargets.Property)]
public class OnSelectedIndexChangedAttribute : Attribute
{
    /// <summary>
    /// Holds a method name as text, so renaming that method is not caught by the compiler.
    /// </summary>
    public string MethodName { get; }
    public OnSelectedIndexChangedAttribute(string methodName)
    {
        MethodName = methodName;
    }
}

/// <summary>
/// AllowMultiple = false, so a property carries at most one width limit.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
public class MaxControlWidth : Attribute
{
    public int Width { get; }

    public MaxControlWidth(int width)
    {
        Width = width;
    }
}

[AttributeUsage(AttributeTargets.Property)]
public class UpdateBoundLists : Attribute
{
    public UpdateBoundLists()
    {
    }
}

// was soll in die Suchbegriff-Domäne ?
// Diese landen dann Row für Row in der Search_OO Property
[AttributeUsage(AttributeTargets.Property)]
public class IncludeInSearch : Attribute
{
    public IncludeInSearch()
    {

    }
}

/// <summary>
/// Indicates that a was to be added to the fulltext search to the assiciated class
/// So a implicit tag.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class FullTextSearch : Attribute
{
    public FullTextSearch()
    {
    }
}

/// <summary>
/// Indicates that the property is a tag, then it will be available in the generated List of Tags.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class IsTag : Attribute
{
    public IsTag()
    {
    }
}


/// <summary>
/// Indicates that this class should be legacy class to SerialBsonDocument, 
/// where the Entity ID is not mapped to the MongoDB _id field - because 
/// the _Id will or e.g. Product ID will be set by the user - aka: humans who 
/// think that numbers have better significance than Mongo IDs
/// </summary>  
[AttributeUsage(AttributeTargets.Class)]
public class ManualID : Attribute
{
}

/// <summary>
/// Standard MongoIndexAttribute for defining indexes in MongoDB.
/// Preview Implementation - so the Parameters may change in future versions.
/// So the Support for composition will be added if necessary.
/// Used for sorting the Lists - so usually one sorting criteria.
/// </summary> 
[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
public class MongoIndexAttribute : Attribute
{
    /// <summary>
    /// Priority and Unique are stored only; this attribute applies no ordering or uniqueness rule
    /// itself.
    /// </summary>
    public string Name { get; }
    public int Priority { get; }

    public bool Unique { get; }

    public MongoIndexAttribute(string name, int priority, bool unique)
    {
        Name = name;
        Priority = priority;
        Unique = unique;
    }
}

/// <summary>
/// Used for Lists
/// Placed on Property - bool Deleted == true -> Delete
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class DeletedFlagAttribute : Attribute
{
    public DeletedFlagAttribute()
    {

    }
}

/// <summary>
/// Used for CSV Export/Import
/// Placed on Property - defines the header name for the CSV column
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class CsvColumNameAttribute : Attribute
{
    public string ColumnName { get; }

    public CsvColumNameAttribute(string columnName)
    {
        ColumnName = columnName;
    }
}

/// <summary>
/// Used for CSV Export/Import
/// Placed on Class - defines the header name for the CSV ID column
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class CsvIdColumNameAttribute : Attribute
{
    public string IdColumnName { get; }

    public CsvIdColumNameAttribute(string idcolumnName)
    {
        IdColumnName = idcolumnName;
    }
}

/// <summary>
/// Used for CSV Export/Import
/// Placed on Class - defines the file name for the CSV file
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class CsvFileNameAttribute : Attribute
{
    public string FileName { get; }

    public CsvFileNameAttribute(string filename)
    {
        FileName = filename;
    }
}

/// <summary>
/// DEPRECATED
/// Should be replaced with a ManagerSupplier property in the entity
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class Allocateable : Attribute
{
    public Allocateable() { }
}
