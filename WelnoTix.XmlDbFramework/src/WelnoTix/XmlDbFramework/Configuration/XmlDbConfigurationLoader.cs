using System;
using System.IO;
using Microsoft.Extensions.Configuration;

namespace WelnoTix.XmlDbFramework.Configuration;

/// <summary>
/// Zentrale Klasse zum Laden der Datenbank-Konfiguration
/// </summary>
public static class XmlDbConfigurationLoader
{
    /// <summary>
    /// Lädt die Konfiguration aus einer appsettings.json Datei
    /// </summary>
    /// <param name="sectionName">Name des Konfigurationsabschnitts (Standard: "XmlDatabase")</param>
    /// <returns>Geladene XmlDbConfiguration</returns>
    public static XmlDbConfiguration LoadFromAppSettings(string sectionName = "XmlDatabase")
    {
        // The base path is the process working directory, not the assembly folder, so
        // appsettings.json must sit where the process starts or Build throws because the file is
        // required.
        var builder = new ConfigurationBuilder()
            .SetBasePath(Directory.GetCurrentDirectory())
            .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
            .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production"}.json", optional: true);
        var configuration = builder.Build();
        var xmlDbConfig = new XmlDbConfiguration();
        configuration.GetSection(sectionName).Bind(xmlDbConfig);
        // Binding leaves Connections untouched when the section is missing, so both null and empty
        // are rejected here rather than failing later at first use.
        if (xmlDbConfig.Connections == null || xmlDbConfig.Connections.Count == 0)
        {
            throw new InvalidOperationException($"Keine Connections in appsettings.json unter '{sectionName}' gefunden.");
        }

        return xmlDbConfig;
    }

    /// <summary>
    /// Lädt die Konfiguration aus einer bereits erstellten IConfiguration-Instanz
    /// </summary>
    /// <param name="configuration">IConfiguration Instanz</param>
    /// <param name="sectionName">Name des Konfigurationsabschnitts (Standard: "XmlDatabase")</param>
    /// <returns>Geladene XmlDbConfiguration</returns>
    public static XmlDbConfiguration LoadFromConfiguration(IConfiguration configuration, string sectionName = "XmlDatabase")
    {
        var xmlDbConfig = new XmlDbConfiguration();
        configuration.GetSection(sectionName).Bind(xmlDbConfig);

        if (xmlDbConfig.Connections == null || xmlDbConfig.Connections.Count == 0)
        {
            throw new InvalidOperationException($"Keine Connections in Configuration unter '{sectionName}' gefunden.");
        }

        return xmlDbConfig;
    }

    /// <summary>
    /// Erstellt eine Standard-Konfiguration
    /// </summary>
    /// <returns>Standard XmlDbConfiguration</returns>
    public static XmlDbConfiguration CreateDefaultConfiguration()
    {
        // Built in code without reading any file, so it never throws for missing configuration.
        return new XmlDbConfiguration
        {
            Connections =
            [
                new XmlConnection
                {
                    Name = "DefaultDb",
                    FileName = "default_data.xml"
                }
            ]
        };
    }
}
