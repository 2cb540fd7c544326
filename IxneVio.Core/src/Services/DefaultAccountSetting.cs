namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Profil-Einstellung: das Konto, von dem neue Nachrichten verschickt werden.</summary>
public sealed class DefaultAccountSetting
{
    /// <summary>
    /// Null while no default account has been chosen.
    /// </summary>
    public string? AccountId { get; set; }
}
