using DnsClient;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// DNS queries (MX, SRV) for the account discovery, through the name servers of the system
/// with a short timeout, so an unreachable resolver does not hold up the wizard.
/// </summary>
public static class DnsLookup
{
    public static LookupClient Create() => new(new LookupClientOptions
    {
        Timeout = TimeSpan.FromSeconds(3),
        Retries = 1,
        UseCache = true,
        ThrowDnsErrors = false,
    });
}
