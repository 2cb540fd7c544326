using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace WelnoTix.XmlDbFramework.Configuration;

/// <summary>
/// Extension-Methoden für noch einfachere Verwendung
/// </summary>
public static class XmlDbConfigurationExtensions
{
    /// <summary>
    /// Registriert XmlDbContext direkt aus der aktuellen IConfiguration
    /// </summary>
    /// <typeparam name="TContext">XmlDbContext-Typ</typeparam>
    /// <param name="services">ServiceCollection</param>
    /// <param name="sectionName">Konfigurationsabschnitt</param>
    /// <returns>ServiceCollection für Method Chaining</returns>
    public static IServiceCollection AddXmlDbContextFromAppSettings<TContext>(
        this IServiceCollection services,
        string sectionName = "XmlDatabase")
        where TContext : XmlDbContext
    {
        // Reads appsettings.json from the working directory and ignores any IConfiguration the
        // host already built, so host-only sources such as environment variables or command-line
        // values are not seen.
        var config = XmlDbConfigurationLoader.LoadFromAppSettings(sectionName);
        // A missing section or an empty Connections list throws here at registration time, before
        // the container is built.
        return services.AddXmlDbContext<TContext>(config);
    }

    /// <summary>
    /// Registriert XmlDbContext aus einer bereits erstellten IConfiguration
    /// </summary>
    /// <typeparam name="TContext">XmlDbContext-Typ</typeparam>
    /// <param name="services">ServiceCollection</param>
    /// <param name="configuration">IConfiguration Instanz</param>
    /// <param name="sectionName">Konfigurationsabschnitt</param>
    /// <returns>ServiceCollection für Method Chaining</returns>
    public static IServiceCollection AddXmlDbContextFromConfiguration<TContext>(
        this IServiceCollection services,
        IConfiguration configuration,
        string sectionName = "XmlDatabase")
        where TContext : XmlDbContext
    {
        // Binds from the host's configuration, so every source it contains can supply connections,
        // under the same non-empty rule as the file-based loader.
        var config = XmlDbConfigurationLoader.LoadFromConfiguration(configuration, sectionName);
        return services.AddXmlDbContext<TContext>(config);
    }
}
