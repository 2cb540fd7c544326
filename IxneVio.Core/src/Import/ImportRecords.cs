using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>External data the import lets the user pick from.</summary>
public enum ImportSource { Outlook, Thunderbird, EmClient }

/// <summary>What the Outlook exchange file holds.</summary>
public enum OutlookImportKind
{
    /// <summary>
    /// The exchange file can hold entries of any of these kinds; each value names one kind of
    /// entry.
    /// </summary>
    Signature, Snippet, Template, Category, Rule, Favorite, Account,
    Contact, Appointment
}
