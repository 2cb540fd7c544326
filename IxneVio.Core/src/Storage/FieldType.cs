namespace WelnoTix.MailClient.IxneVio.Storage;

/// <summary>The type of an indexed field — determines how a query value is encoded.</summary>
public enum FieldType
{
    /// <summary>
    /// Sets how a query value is encoded, so a field must be queried with the type it was declared
    /// with.
    /// </summary>
    Text,
    Integer,
    Boolean,
    DateTime
}
