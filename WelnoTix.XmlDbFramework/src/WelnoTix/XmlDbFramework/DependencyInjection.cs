/*
 * Registers an XmlDbContext subclass with the Microsoft dependency-injection container as a
 * singleton built from a given configuration.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace WelnoTix.XmlDbFramework
{
    public static class DependencyInjection
    {
        public static IServiceCollection AddXmlDbContext<TContext>(
            this IServiceCollection services,
            XmlDbConfiguration config)
            where TContext : XmlDbContext
        {
            // The configuration is checked at registration, so a null config or an empty
            // connection list fails at startup instead of on the first resolve.
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config), "XmlDbConfiguration is null");
            }
            if (config.Connections == null || config.Connections.Count == 0)
            {
                throw new ArgumentException(
                    "XmlDbConfiguration must contain at least one connection.",
                    nameof(config));
            }

            // The factory runs on the first resolve and passes the same config object to
            // TContext's constructor through reflection. TContext therefore needs a public
            // constructor that takes an XmlDbConfiguration, or Activator throws at resolve time.
            services.AddSingleton<TContext>(sp =>
            {
                return (TContext)Activator.CreateInstance(typeof(TContext), config)!;
            });

            return services;
        }


        /// <summary>
        /// Registriert den DbContext als Singleton im DI-Container.
        /// </summary>
        public static IServiceCollection AddXmlDbContextSingleton<TContext>(
            this IServiceCollection services,
            XmlDbConfiguration config)
            where TContext : XmlDbContext
        {
            // Performs the same registration as AddXmlDbContext, including the singleton lifetime.
            services.AddXmlDbContext<TContext>(config);
            return services;
        }
    }
}
