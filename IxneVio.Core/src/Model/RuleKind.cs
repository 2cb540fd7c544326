namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>
/// Incoming is the zero value and so the kind an unset rule gets.
/// </summary>
public enum RuleKind
{
    Incoming,

    /// <summary>Phone number lookup.</summary>
    PhoneLookup
}
