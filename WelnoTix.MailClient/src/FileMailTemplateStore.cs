using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace WelnoTix.MailClient
{
    /// <summary>
    /// Implementierung des <see cref="IMailTemplateStore"/>-Interfaces auf Basis einer JSON-Datei
    /// (Vorlagen und Layouts in einer Datei, z.B. auf einem Netzlaufwerk).
    /// </summary>
    public sealed class FileMailTemplateStore : IMailTemplateStore
    {
        private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
        private readonly SemaphoreSlim _gate = new(1, 1);
        private readonly string _path;

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="FileMailTemplateStore"/>-Klasse; die Datei wird beim ersten
        /// Speichern angelegt.
        /// </summary>
        public FileMailTemplateStore(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("Es ist keine Datei angegeben.", nameof(path));
            }

            _path = path;
            Description = $"Datei: {path}";
        }

        /// <inheritdoc />
        public string Description { get; }

        /// <inheritdoc />
        public Task<List<MailTemplate>> GetTemplatesAsync(CancellationToken cancellationToken = default)
            => WithFileAsync(file => (file.Templates.ToList(), false), cancellationToken);

        /// <inheritdoc />
        public Task SaveTemplateAsync(MailTemplate template, CancellationToken cancellationToken = default)
            => WithFileAsync(file => (Upsert(file.Templates, template, t => t.Id), true), cancellationToken);

        /// <inheritdoc />
        public Task DeleteTemplateAsync(string id, CancellationToken cancellationToken = default)
            => WithFileAsync(file => (0, file.Templates.RemoveAll(t => t.Id == id) > 0), cancellationToken);

        /// <inheritdoc />
        public Task<List<MailLayout>> GetLayoutsAsync(CancellationToken cancellationToken = default)
            => WithFileAsync(file => (file.Layouts.ToList(), false), cancellationToken);

        /// <inheritdoc />
        public Task SaveLayoutAsync(MailLayout layout, CancellationToken cancellationToken = default)
            => WithFileAsync(file => (Upsert(file.Layouts, layout, l => l.Id), true), cancellationToken);

        /// <inheritdoc />
        public Task DeleteLayoutAsync(string id, CancellationToken cancellationToken = default)
            => WithFileAsync(file => (0, file.Layouts.RemoveAll(l => l.Id == id) > 0), cancellationToken);

        /// <summary>Ersetzt den Eintrag mit derselben ID oder fügt ihn an.</summary>
        private static int Upsert<T>(List<T> list, T item, Func<T, string> id)
        {
            int index = list.FindIndex(x => id(x) == id(item));
            if (index >= 0)
            {
                list[index] = item;
            }
            else
            {
                list.Add(item);
            }

            return index;
        }

        /// <summary>Liest die Datei, führt die Aktion aus und schreibt die Datei zurück, wenn sie etwas geändert hat.</summary>
        private async Task<T> WithFileAsync<T>(Func<TemplateFile, (T Result, bool Changed)> action, CancellationToken cancellationToken)
        {
            await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                TemplateFile file = new();
                if (File.Exists(_path))
                {
                    await using FileStream input = File.OpenRead(_path);
                    file = await JsonSerializer.DeserializeAsync<TemplateFile>(input, JsonOptions, cancellationToken)
                        .ConfigureAwait(false) ?? new TemplateFile();
                }

                (T result, bool changed) = action(file);
                if (changed)
                {
                    string? folder = Path.GetDirectoryName(Path.GetFullPath(_path));
                    if (!string.IsNullOrEmpty(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    // Erst vollständig in eine Nebendatei schreiben, dann ersetzen: eine abgebrochene Sicherung
                    // lässt die bisherige Datei stehen.
                    string temp = _path + ".tmp";
                    await using (FileStream output = File.Create(temp))
                    {
                        await JsonSerializer.SerializeAsync(output, file, JsonOptions, cancellationToken).ConfigureAwait(false);
                    }

                    File.Move(temp, _path, overwrite: true);
                }

                return result;
            }
            finally
            {
                _gate.Release();
            }
        }

        /// <summary>Der Inhalt der Datei.</summary>
        private sealed class TemplateFile
        {
            public List<MailTemplate> Templates { get; set; } = [];
            public List<MailLayout> Layouts { get; set; } = [];
        }
    }
}
