using Microsoft.Extensions.DependencyInjection;

namespace WelnoTix.MongoDbFramework;

/// <summary>
/// Erweiterungsmethoden für Dependency Injection von MongoDB Kontexten.
/// </summary>
public static class DependencyInjection
{
    /// <summary>
    /// Fügt einen Scoped MongoDB Kontext zum Service Provider hinzu.
    /// </summary>
    /// <typeparam name="TContext">Der Typ des MongoDB Kontexts.</typeparam>
    /// <param name="services">Die Service Collection.</param>
    /// <param name="config">Die MongoDB Konfiguration.</param>
    /// <returns>Die Service Collection für weitere Konfiguration.</returns>
    public static IServiceCollection AddMongoDbContextScoped<TContext>(this IServiceCollection services, MongoDbConfiguration config)
        where TContext : MongoDbContext
    {
        if (config == null)
        {
            throw new Exception("MongoDbConfiguration is null");
        }

        services.AddScoped<TContext>(sp =>
        {
            // Activator needs a public constructor on TContext that accepts a
            // MongoDbConfiguration. Otherwise resolution fails at runtime, not at registration.
            return (TContext)Activator.CreateInstance(typeof(TContext), config)!;
        });
        return services;
    }

    /// <summary>
    /// Fügt einen Singleton MongoDB Kontext zum Service Provider hinzu.
    /// </summary>
    /// <typeparam name="TContext">Der Typ des MongoDB Kontexts.</typeparam>
    /// <param name="services">Die Service Collection.</param>
    /// <param name="config">Die MongoDB Konfiguration.</param>
    /// <returns>Die Service Collection für weitere Konfiguration.</returns>
    public static IServiceCollection AddMongoDbContextSingleton<TContext>(this IServiceCollection services, MongoDbConfiguration config)
        where TContext : MongoDbContext
    {
        if (config == null)
        {
            throw new Exception("MongoDbConfiguration is null");
        }

        // A singleton context keeps the configuration's connection list for the whole application
        // lifetime. Clients are pooled by connection string anyway.
        services.AddSingleton<TContext>(sp =>
        {
            return (TContext)Activator.CreateInstance(typeof(TContext), config)!;
        });
        return services;
    }
}
