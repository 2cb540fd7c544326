using Azure.Core;
using Azure.Identity;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Graph;
using Microsoft.Identity.Web;
using Microsoft.Identity.Web.TokenCacheProviders.InMemory;
using Microsoft.Identity.Web.TokenCacheProviders.Session;
using System.Security.Cryptography.X509Certificates;

namespace WelnoTix.MailClient;

/// <summary>
/// Extension methods for registering MailClient services in DI container
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Füge alle unterstützten MailClient-Implementierungen hinzu (SMTP, GraphMailClient, OutlookMailClient)
    /// </summary>
    public static IServiceCollection AddMailClient(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Direkt aus Configuration binden für prompte Check
        MailConfig? directConfig = configuration.GetSection("MailConfig").Get<MailConfig>();

        // Bind Configuration with IOptions - Overload 1: Configuration
        services.Configure<MailConfig>(configuration.GetSection("MailConfig"));

        // Transient registrations let each resolve get a fresh client, so per-call state such as
        // an open SMTP connection is never shared between callers.
        services.AddTransient<OutlookMailClient>();
        services.AddTransient<SmtpMailClient>();
        services.AddTransient<GraphMailClient>();

        // The SMTP section is captured once at registration, so later configuration reloads do not
        // change what this factory returns; it yields null when the section is absent.
        var sconfig = directConfig?.Smtp;
        services.AddTransient(serviceProvider => sconfig);

        // Graph konfigurieren je nach AuthMode (BEFORE IMailClient registration!)
        if (directConfig?.Graph != null)
        {
            // AuthMode is only read when a Graph section exists; without one, no delegated or
            // desktop Graph registration happens here.
            GraphAuthMode authMode = directConfig.Graph.AuthMode;

            switch (authMode)
            {
                case GraphAuthMode.Application:
                    // App-only: GraphMailClient ist bereits registriert
                    break;

                case GraphAuthMode.Delegated:
                    // Delegated: Benutzer-Context
                    AddGraphMailClientDelegated(services, configuration);
                    break;

                // Any enum value outside the named cases falls through to the same auto-detection
                // as Auto.
                case GraphAuthMode.Auto:
                default:
                    // Auto-Detection: WebApp = Delegated, Desktop = Delegated (Desktop)
                    if (IsWebApp(services))
                    {
                        // Detection depends on IHttpContextAccessor already being registered, so
                        // AddMailClient must be called after the web host registers it or a web
                        // app is treated as desktop.
                        AddGraphMailClientDelegated(services, configuration);
                    }
                    else
                    {
                        AddGraphMailClientDelegatedDesktop(services, configuration);
                    }
                    break;
            }
        }

        // Register Factory
        services.AddTransient<MailClientFactory>();

        // Register Default IMailClient (nutzt Factory)
        services.AddTransient<IMailClient>(serviceProvider =>
        {
            // The last IMailClient registration wins on single resolve, and this one is added
            // after the delegated branches, so the factory result overrides any IMailClient they
            // registered.
            MailClientFactory factory = serviceProvider.GetRequiredService<MailClientFactory>();
            return factory.CreateDefaultClient();
        });

        return services;
    }

    /// <summary>
    /// Füge alle unterstützten MailClient-Implementierungen hinzu (SMTP, Graph, Outlook) mit Konfigurationsaktion
    /// </summary>
    public static IServiceCollection AddMailClient(
        this IServiceCollection services,
        Action<MailConfig> configureOptions)
    {
        // Configure mit Action parameter
        services.Configure(configureOptions);

        // This overload never reads a Graph section, so no delegated Graph authentication is wired
        // here regardless of the options set by the action.
        services.AddTransient<SmtpMailClient>();
        services.AddTransient<OutlookMailClient>();
        services.AddTransient<GraphMailClient>();

        // Register Factory
        services.AddTransient<MailClientFactory>();

        // Default-Implementierung: Factory verwendet Standard-Provider
        services.AddTransient<IMailClient>(serviceProvider =>
        {
            // Resolved per request because the factory is transient; the chosen default follows
            // whatever options the action configured.
            MailClientFactory factory = serviceProvider.GetRequiredService<MailClientFactory>();
            return factory.CreateDefaultClient();
        });

        return services;
    }

    /// <summary>
    /// Registriere SMTP MailClient explizit (nutzt SmtpConfig aus MailConfig)
    /// </summary>
    public static IServiceCollection AddSmtpMailClient(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Configure Options
        services.Configure<MailConfig>(configuration.GetSection("MailConfig"));

        // Register SMTP implementation
        services.AddTransient<SmtpMailClient>();

        // Als Default überschreiben
        services.AddTransient<IMailClient, SmtpMailClient>();

        // Registering IMailClient after AddMailClient makes SMTP the resolved default, since a
        // single resolve returns the last registration.
        return services;
    }

    /// <summary>
    /// Registriere MS Graph MailClient explizit (nutzt GraphConfig aus MailConfig)
    /// </summary>
    public static IServiceCollection AddGraphMailClient(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Configure Options
        services.Configure<MailConfig>(configuration.GetSection("MailConfig"));

        // Register Graph implementation (nutzt IOptions<MailConfig>)
        AddGraphMailClientInternal(services, configuration);

        // Validation in the helper runs at registration time, so a missing Graph section fails
        // during startup, not on first send.
        return services;
    }

    /// <summary>
    /// Registriere Graph MailClient mit delegierten Permissions (User-Auth). WebApp ohne Session.
    /// </summary>
    public static IServiceCollection AddGraphMailClientDelegated(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Configure Options
        services.Configure<MailConfig>(configuration.GetSection("MailConfig"));

        // Configure Azure AD for Web App authentication
        services
            .AddMicrosoftIdentityWebAppAuthentication(configuration, "AzureAd", "OpenIdConnect", "Cookies", subscribeToOpenIdConnectMiddlewareDiagnosticsEvents: false, displayName: null)
            .EnableTokenAcquisitionToCallDownstreamApi(["Mail.Send", "User.Read", "MailboxSettings.Read"]) // WICHTIG: Absender E-Mail laden
            .AddMicrosoftGraph("https://graph.microsoft.com/v1.0", ["user.read"]) // Explizite Scope angeben!
            .AddInMemoryTokenCaches(); // Für Delegated ohne Session

        // Register Graph Delegated implementation (nutzt ITokenAcquisition aus Microsoft.Identity.Web)
        services.AddTransient<GraphMailClientDelegated>();

        // Als Default registrieren (überschreibt Application-Mode falls beides konfiguriert)
        services.AddTransient<IMailClient, GraphMailClientDelegated>();

        // Token caches are in memory, so cached user tokens are lost on restart and not shared
        // across instances.
        return services;
    }

    /// <summary>
    /// Registriere Outlook Desktop MailClient explizit (nutzt OutlookConfig aus MailConfig)
    /// </summary>
    public static IServiceCollection AddOutlookMailClient(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Configure Options
        services.Configure<MailConfig>(configuration.GetSection("MailConfig"));

        // Register Outlook implementation
        services.AddTransient<OutlookMailClient>();

        // Als Default überschreiben
        services.AddTransient<IMailClient, OutlookMailClient>();

        // Outlook becomes the default only if this runs after any other IMailClient registration.
        return services;
    }

    #region Helper Methods

    /// <summary>
    /// Registriere Graph MailClient (Application/App-only Mode - Client Credentials Flow)
    /// </summary>
    private static void AddGraphMailClientInternal(
        IServiceCollection services,
        IConfiguration configuration)
    {
        // Read directly, not through IOptions, so the checks below can throw before the container
        // is built.
        MailConfig? config = configuration.GetSection("MailConfig").Get<MailConfig>();

        // Validate Graph Config
        if (config?.Graph == null)
        {
            throw new InvalidOperationException("GraphConfig ist nicht konfiguriert! Füge 'MailConfig:Graph' zu appsettings.json hinzu oder verwende AddGraphMailClientDelegated() für delegierte Permissions.");
        }

        if (string.IsNullOrEmpty(config.Graph.TenantId))
        {
            throw new InvalidOperationException("GraphConfig:TenantId ist erforderlich!");
        }

        if (string.IsNullOrEmpty(config.Graph.ClientId))
        {
            throw new InvalidOperationException("GraphConfig:ClientId ist erforderlich!");
        }

        // At least one credential is required; when both are set, the desktop path prefers the
        // client secret.
        if (string.IsNullOrEmpty(config.Graph.ClientSecret) && string.IsNullOrEmpty(config.Graph.CertificatePath))
        {
            throw new InvalidOperationException("Entweder GraphConfig:ClientSecret oder GraphConfig:CertificatePath muss konfiguriert sein!");
        }

        // Register Graph implementation (nutzt IOptions<MailConfig>)
        services.AddTransient<GraphMailClient>();

        services.AddTransient<GraphMailClientDelegated>();
        services.AddTransient<IMailClient, GraphMailClientDelegated>();
        // Added after the delegated client, so a single IMailClient resolve returns the app-only
        // client, while resolving all implementations yields both.
        services.AddTransient<IMailClient, GraphMailClient>();
    }

    /// <summary>
    /// Registriere Graph MailClient mit delegated Permissions für DESKTOP-Apps (WPF/Avalonia)
    /// </summary>
    public static IServiceCollection AddGraphMailClientDelegatedDesktop(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Configure Options
        services.Configure<MailConfig>(configuration.GetSection("MailConfig"));

        // Register GraphServiceClient with delegated Auth
        services.AddScoped(provider =>
        {
            // Configuration is re-read on each scope resolve, so changed values take effect for
            // new scopes.
            MailConfig? mailConfig = configuration.GetSection("MailConfig").Get<MailConfig>();
            if (mailConfig?.Graph == null)
            {
                throw new InvalidOperationException("GraphConfig ist nicht konfiguriert!");
            }

            // The client secret takes precedence over a certificate when both are configured.
            if (!string.IsNullOrEmpty(mailConfig.Graph.ClientSecret))
            {
                var credential = new ClientSecretCredential(
                    mailConfig.Graph.TenantId,
                    mailConfig.Graph.ClientId,
                    mailConfig.Graph.ClientSecret);

                return new GraphServiceClient(credential);
            }

            if (!string.IsNullOrEmpty(mailConfig.Graph.CertificatePath))
            {
                string certPath = mailConfig.Graph.CertificatePath;
                // Relative certificate paths resolve against the application base directory, not
                // the working directory, e.g. "certs/app.pfx" becomes
                // "<BaseDirectory>/certs/app.pfx".
                if (!Path.IsPathRooted(certPath))
                {
                    certPath = Path.Combine(AppContext.BaseDirectory, certPath);
                }

                // EphemeralKeySet keeps the private key in memory and writes nothing to the key
                // store; a null password is passed as an empty string.
                var certificate = new X509Certificate2(
                    certPath,
                    mailConfig.Graph.CertificatePassword ?? string.Empty,
                    X509KeyStorageFlags.EphemeralKeySet);

                var credential = new ClientCertificateCredential(
                    mailConfig.Graph.TenantId,
                    mailConfig.Graph.ClientId,
                    certificate);

                return new GraphServiceClient(credential);
            }

            throw new InvalidOperationException(
                "Weder ClientSecret noch CertificatePath in GraphConfig konfiguriert!");
        });

        // Register Graph Delegated implementation (nutzt ITokenAcquisition aus Microsoft.Identity.Web)
        services.AddTransient<GraphMailClientDelegated>();

        // Als Default registrieren
        services.AddTransient<IMailClient, GraphMailClientDelegated>();

        return services;
    }

    /// <summary>
    /// Prüfe ob es sich um eine WebApp handelt (hat IHttpContextAccessor registriert)
    /// </summary>
    private static bool IsWebApp(IServiceCollection services)
    {
        // Only checks registrations present at call time; any later registration is not seen.
        return services.FirstOrDefault(d => d.ServiceType == typeof(IHttpContextAccessor)) != null;
    }

    #endregion
}
