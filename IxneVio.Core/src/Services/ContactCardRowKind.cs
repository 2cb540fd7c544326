namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// What a contact card row is — the contact card renders the kinds
/// with their matching action.
/// </summary>
public enum ContactCardRowKind
{
    /// <summary>Plain text — name, company, role, birthday, notes.</summary>
    Text,
    /// <summary>
    /// Each of these kinds gets its own action on the card; everything else is shown as Text.
    /// </summary>
    Email,
    Phone,
    Web
}
