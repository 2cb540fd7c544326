namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>The kind of an external phone number source.</summary>
public enum PhoneSourceKind
{
    /// <summary>
    /// Each kind names where a phone number source is read from.
    /// </summary>
    Csv,
    Excel,
    MongoDb,
    SqlServer,
    Odbc,
    Contacts
}
