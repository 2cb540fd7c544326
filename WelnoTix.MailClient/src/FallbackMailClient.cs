using Microsoft.Extensions.Logging;

namespace WelnoTix.MailClient;

/// <summary>
/// Sendet über den Standard-Provider und, wenn dieser scheitert, über den Ausweich-Provider.
/// </summary>
public class FallbackMailClient : IMailClient
{
    private readonly IMailClient _primary;
    private readonly IMailClient _fallback;
    private readonly ILogger<FallbackMailClient>? _logger;

    public FallbackMailClient(IMailClient primary, IMailClient fallback, ILogger<FallbackMailClient>? logger = null)
    {
        _primary = primary ?? throw new ArgumentNullException(nameof(primary));
        _fallback = fallback ?? throw new ArgumentNullException(nameof(fallback));
        _logger = logger;
    }

    public string ProviderName => $"{_primary.ProviderName} (Ausweich: {_fallback.ProviderName})";

    /// <summary>
    /// A failure of the primary, whether false or an exception, sends through the fallback; a cancellation does not.
    /// </summary>
    public async Task<bool> SendEmailAsync(EmailMessage message, CancellationToken cancellationToken = default)
    {
        try
        {
            if (await _primary.SendEmailAsync(message, cancellationToken))
            {
                return true;
            }

            _logger?.LogWarning("Versand über {Provider} fehlgeschlagen, Ausweich-Provider {Fallback} wird verwendet", _primary.ProviderName, _fallback.ProviderName);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogWarning(ex, "Versand über {Provider} fehlgeschlagen, Ausweich-Provider {Fallback} wird verwendet", _primary.ProviderName, _fallback.ProviderName);
        }

        return await _fallback.SendEmailAsync(message, cancellationToken);
    }

    public async Task<bool> TestConnectionAsync(CancellationToken cancellationToken = default)
        => await _primary.TestConnectionAsync(cancellationToken) || await _fallback.TestConnectionAsync(cancellationToken);
}
