/*
 * Stores mail templates and layouts in MongoDB through MailDbContext, whose repositories do the
 * actual reads and writes. Create builds a context from a connection string and a database name,
 * while the constructor takes an existing context; either way, Description labels the store. Reads
 * return every document of a collection and saves go through upsert. Deletes first look the
 * document up by id and do nothing when it is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelnoTix.MongoDbFramework;

namespace WelnoTix.MailClient
{
    /// <summary>
    /// Implementierung des <see cref="IMailTemplateStore"/>-Interfaces auf MongoDB-Basis.
    /// </summary>
    public sealed class MongoMailTemplateStore : IMailTemplateStore
    {
        private readonly MailDbContext _context;

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="MongoMailTemplateStore"/>-Klasse.
        /// </summary>
        public MongoMailTemplateStore(MailDbContext context, string description)
        {
            // A null context is rejected here, while the description is taken as given, null
            // included.
            _context = context ?? throw new ArgumentNullException(nameof(context));
            Description = description;
        }

        /// <summary>
        /// Erstellt und initialisiert eine neue Instanz der <see cref="MongoMailTemplateStore"/>-Klasse.
        /// </summary>
        public static MongoMailTemplateStore Create(string connectionString, string database)
        {
            // Both arguments are checked before any configuration is built, so a blank connection
            // string or database name fails with ArgumentException.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new ArgumentException("Es ist keine Verbindungszeichenfolge angegeben.", nameof(connectionString));
            }

            if (string.IsNullOrWhiteSpace(database))
            {
                throw new ArgumentException("Es ist keine Datenbank angegeben.", nameof(database));
            }

            MongoDbConfiguration config = new()
            {
                Connections =
                [
                    new DbConnection
                    {
                        // This name matches the MongoConnectionName attribute on MailDbContext, so
                        // the context can find its connection in this one-entry configuration.
                        Name = "Mail",
                        Server = connectionString,
                        Database = database
                    }
                ]
            };

            // For a database named Mail, the description reads MongoDB: Mail.
            return new MongoMailTemplateStore(new MailDbContext(config), $"MongoDB: {database}");
        }

        /// <inheritdoc />
        public string Description { get; }

        /// <inheritdoc />
        public async Task<List<MailTemplate>> GetTemplatesAsync(CancellationToken cancellationToken = default)
        {
            // The always-true filter selects the whole collection, and the result is then copied
            // into a list.
            return (await _context.MailTemplates.FindAsync(t => true)
                .ConfigureAwait(false)).ToList();
        }

        /// <inheritdoc />
        public Task SaveTemplateAsync(MailTemplate template, CancellationToken cancellationToken = default)
        {
            // Saving goes through upsert, so the same call serves both new and existing templates.
            return _context.MailTemplates.UpsertAsync(template);
        }

        /// <inheritdoc />
        public async Task DeleteTemplateAsync(string id, CancellationToken cancellationToken = default)
        {
            MailTemplate? template = await _context.MailTemplates.FindByIdAsync(id)
                .ConfigureAwait(false);

            // An unknown id yields null, and the method then completes without deleting or
            // throwing.
            if (template != null)
            {
                await _context.MailTemplates.DeleteAsync(template)
                    .ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        public async Task<List<MailLayout>> GetLayoutsAsync(CancellationToken cancellationToken = default)
        {
            // Like GetTemplatesAsync, this loads all layouts with an always-true filter and copies
            // them into a list.
            return (await _context.MailLayouts.FindAsync(l => true)
                .ConfigureAwait(false)).ToList();
        }

        /// <inheritdoc />
        public Task SaveLayoutAsync(MailLayout layout, CancellationToken cancellationToken = default)
        {
            return _context.MailLayouts.UpsertAsync(layout);
        }

        /// <inheritdoc />
        public async Task DeleteLayoutAsync(string id, CancellationToken cancellationToken = default)
        {
            MailLayout? layout = await _context.MailLayouts.FindByIdAsync(id)
                .ConfigureAwait(false);

            // A layout is only deleted once it has been found by id, and an unknown id is ignored
            // without an error.
            if (layout != null)
            {
                await _context.MailLayouts.DeleteAsync(layout)
                    .ConfigureAwait(false);
            }
        }
    }
}
