using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;

namespace WelnoTix.MailClient
{
    /// <summary>
    /// Factory-Klasse für die Erstellung von E-Mail-Clients basierend auf der Konfiguration
    /// </summary>
    public class MailClientFactory
    {
        /// <summary>
        /// The options are read on every call, so a changed configuration affects the next client
        /// that is created.
        /// </summary>
        private readonly IOptions<MailConfig> _mailConfig;
        private readonly IServiceProvider _serviceProvider;

        public MailClientFactory(IOptions<MailConfig> mailConfig, IServiceProvider serviceProvider)
        {
            _mailConfig = mailConfig;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Erstellt einen E-Mail-Client basierend auf der Standard-Provider-Konfiguration
        /// </summary>
        public IMailClient CreateDefaultClient()
        {
            MailConfig config = _mailConfig.Value;
            // An unregistered or unsupported default provider throws here; only a fallback failure
            // is swallowed.
            IMailClient client = CreateClient(config.DefaultProvider);

            // A fallback is wrapped in only when it differs from the default and has its settings,
            // so a provider never falls back to itself.
            if (config.FallbackProvider.HasValue
                && config.FallbackProvider.Value != config.DefaultProvider
                && IsConfigured(config.FallbackProvider.Value))
            {
                IMailClient fallbackClient;
                try
                {
                    // A fallback that is configured but not registered is ignored on purpose; the
                    // primary client then works alone.
                    fallbackClient = CreateClient(config.FallbackProvider.Value);
                }
                catch (InvalidOperationException)
                {
                    // Der Fallback-Provider ist nicht registriert; der primäre Client wird allein verwendet
                    return client;
                }

                // The logger is optional; when none is registered the wrapper gets null.
                Microsoft.Extensions.Logging.ILogger<FallbackMailClient>? logger = _serviceProvider.GetService(typeof(Microsoft.Extensions.Logging.ILogger<FallbackMailClient>)) as Microsoft.Extensions.Logging.ILogger<FallbackMailClient>;
                return new FallbackMailClient(client, fallbackClient, logger);
            }

            return client;
        }

        /// <summary>
        /// Prüft, ob für einen E-Mail-Provider die nötige Konfiguration hinterlegt ist
        /// </summary>
        private bool IsConfigured(EmailProvider provider)
        {
            // For SMTP a present section is not enough: a blank host counts as unconfigured.
            return provider switch
            {
                EmailProvider.SMTP => _mailConfig.Value.Smtp != null && !string.IsNullOrWhiteSpace(_mailConfig.Value.Smtp.Host),
                EmailProvider.Graph => _mailConfig.Value.Graph != null,
                EmailProvider.Outlook => _mailConfig.Value.Outlook != null,
                _ => false,
            };
        }

        /// <summary>
        /// Erstellt einen spezifischen E-Mail-Client
        /// </summary>
        public IMailClient CreateClient(EmailProvider provider)
        {
            // Clients come from the service provider, so their lifetime follows their
            // registration; a missing one throws InvalidOperationException.
            return provider switch
            {
                EmailProvider.SMTP => (_serviceProvider.GetService(typeof(SmtpMailClient)) as IMailClient) ?? throw new InvalidOperationException("SmtpMailClient ist nicht registriert"),
                // Delegated and Auto get the client acting for the signed-in user where AddMailClient
                // registered it; App-only mode, or no delegated registration, keeps GraphMailClient.
                EmailProvider.Graph => (_mailConfig.Value.Graph?.AuthMode != GraphAuthMode.Application
                        ? _serviceProvider.GetService(typeof(GraphMailClientDelegated)) as IMailClient : null)
                    ?? (_serviceProvider.GetService(typeof(GraphMailClient)) as IMailClient) ?? throw new InvalidOperationException("GraphMailClient ist nicht registriert"),
                EmailProvider.Outlook => (_serviceProvider.GetService(typeof(OutlookMailClient)) as IMailClient) ?? throw new InvalidOperationException("OutlookMailClient ist nicht registriert"),
                _ => throw new NotSupportedException($"E-Mail-Provider {provider} wird nicht unterstützt"),
            };
        }

        /// <summary>
        /// Gibt eine Liste der verfügbaren E-Mail-Provider zurück
        /// </summary>
        public IEnumerable<EmailProvider> GetAvailableProviders()
        {
            // Only checks that a section is present, unlike IsConfigured, so an SMTP entry with a
            // blank host is still listed.
            List<EmailProvider> providers = [];

            if (_mailConfig.Value.Smtp != null)
                providers.Add(EmailProvider.SMTP);

            if (_mailConfig.Value.Graph != null)
                providers.Add(EmailProvider.Graph);

            if (_mailConfig.Value.Outlook != null)
                providers.Add(EmailProvider.Outlook);

            return providers;
        }
    }
}
