namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>The item areas that have a finder.</summary>
public enum ItemSearchArea
{
    /// <summary>
    /// Mail has no value here because it has its own search scopes in MailSearchScope.
    /// </summary>
    Calendar,
    Contacts,
    Tasks,
    Notes
}
