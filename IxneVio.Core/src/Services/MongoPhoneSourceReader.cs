/*
 * Reads a phone list from a MongoDB collection. After validating the source, it decrypts the
 * connection string, picks the database from the Database setting or from the URI, and runs an
 * aggregation: first the user's filter, then a projection that keeps only the top-level fields
 * named by the configured number, template and area fields. It streams the documents, collecting
 * column names and building a record for each document that has a number and a non-empty display
 * text. If nothing comes back at all, it offers the first document's field names instead. Values
 * resolves dotted paths case-insensitively, expanding arrays at any depth.
 */
using System.Globalization;

using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.Localization;
using MongoDB.Bson;
using MongoDB.Driver;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Liest Telefonlisten aus einer MongoDB-Sammlung: Verbindungszeichenfolge (geschützt
/// gespeichert), Datenbank und Sammlung; der optionale Filter ist ein normales
/// MongoDB-JSON-Dokument.
/// </summary>
public sealed class MongoPhoneSourceReader : IPhoneSourceReader
{
    public async Task<PhoneSourceData> ReadAsync(ProfileSession session, PhoneSource source, CancellationToken ct)
    {
        PhoneSourceFields.Validate(source);
        var uri = SecretProtector.Unprotect(source.ProtectedConnectionString);
        if (uri.Length == 0)
        {
            throw new InvalidOperationException(L.T("Es ist keine Verbindungszeichenfolge angegeben (oder sie wurde auf einem anderen Gerät gespeichert)."));
        }
        if (source.Table.Trim().Length == 0)
        {
            throw new InvalidOperationException(L.T("Es ist keine Collection angegeben."));
        }
        var url = MongoUrl.Create(uri);
        var databaseName = source.Database.Trim().Length > 0 ? source.Database.Trim() : url.DatabaseName;
        if (string.IsNullOrEmpty(databaseName))
        {
            throw new InvalidOperationException(L.T("Es ist keine Datenbank angegeben."));
        }
        var settings = MongoClientSettings.FromUrl(url);
        // An unreachable server fails after ten seconds.
        settings.ServerSelectionTimeout = TimeSpan.FromSeconds(10);
        using var client = new MongoClient(settings);
        var collection = client.GetDatabase(databaseName).GetCollection<BsonDocument>(source.Table.Trim());
        // An empty filter matches every document; filter text that is not valid JSON makes Parse
        // throw.
        var filter = source.Filter.Trim().Length > 0 ? BsonDocument.Parse(source.Filter) : new BsonDocument();

        var numberFields = PhoneSourceFields.NumberFields(source);
        var templateFields = PhoneSourceFields.TemplateFields(source);
        var areaFields = PhoneSourceFields.AreaFields(source);
        // Nur die gebrauchten Felder holen — bei großen Datensammlungen spart das
        // die Übertragung. Der oberste Feldname genügt dem Server; eingebettete
        // Werte behält der Leser komplett bei.
        // Field names are compared without regard to case on both sides, as the reader does.
        var names = new BsonArray(numberFields.Concat(templateFields).Concat(areaFields).Select(f => f.Split('.')[0]).Distinct());
        // $objectToArray splits the root into key/value pairs, and $filter keeps a pair when its
        // lowercased key is in the lowercased name list. $arrayToObject then rebuilds the
        // document. $literal stops the names from being read as field paths. "Kontakt.Telefon"
        // keeps the whole "Kontakt" field.
        var projection = new BsonDocument("$replaceRoot", new BsonDocument("newRoot", new BsonDocument("$arrayToObject", new BsonDocument("$filter", new BsonDocument
        {
            { "input", new BsonDocument("$objectToArray", "$$ROOT") },
            { "cond", new BsonDocument("$in", new BsonArray
                {
                    new BsonDocument("$toLower", "$$this.k"),
                    new BsonDocument("$map", new BsonDocument { { "input", new BsonDocument("$literal", names) }, { "as", "n" }, { "in", new BsonDocument("$toLower", "$$n") } })
                }) }
        }))));

        var template = PhoneSourceFields.Template(source);
        var records = new List<PhoneRecord>();
        var columns = new List<string>();
        // The filter runs before the projection, so it can test fields that the projection drops.
        using var cursor = await collection.Aggregate().Match(filter).AppendStage<BsonDocument>(projection).ToCursorAsync(ct).ConfigureAwait(false);
        while (await cursor.MoveNextAsync(ct).ConfigureAwait(false))
        {
            foreach (var document in cursor.Current)
            {
                // Column names build up in first-seen order across all documents, with "_id" left
                // out.
                foreach (var name in document.Names.Where(n => n != "_id" && !columns.Contains(n)))
                {
                    columns.Add(name);
                }
                // Keine Nummern bzw. kein Listeneintrag — nicht in die Liste.
                var numbers = numberFields.SelectMany(f => Values(document, f)).Where(v => v.Length > 0).ToList();
                // A document with no non-empty number is skipped entirely.
                if (numbers.Count == 0)
                {
                    continue;
                }
                // Each placeholder's values are joined, so an array ["A", "B"] shows as "A, B".
                var display = PhoneSourceFields.Format(template, f => string.Join(", ", Values(document, f).Where(v => v.Length > 0)));
                if (display.Length > 0)
                {
                    // Area is null when no area fields are configured; otherwise it holds every
                    // area value, including empty ones.
                    records.Add(new PhoneRecord(numbers, display, areaFields.Count == 0 ? null : areaFields.SelectMany(f => Values(document, f)).ToList()));
                }
            }
        }
        // Keine Datensätze: wenigstens die Spalten der Sammlung anbieten (vom ersten
        // Dokument) — so gibt es Vorschläge trotz Tippfehler im Filter.
        if (records.Count == 0 && columns.Count == 0)
        {
            // Runs only when no document passed the filter; it reads one document without filter
            // or projection, so all of its top-level names appear.
            var first = await collection.Find(new BsonDocument()).Limit(1).FirstOrDefaultAsync(ct).ConfigureAwait(false);
            if (first is not null)
            {
                columns.AddRange(first.Names.Where(n => n != "_id"));
            }
        }
        return new PhoneSourceData(columns, records);
    }

    /// <summary>
    /// Werte eines „Punkt.Pfad": mehrere gleichnamige Bestandteile oder ein Feld mit
    /// Liste liefern alle Treffer; Felder eingebetteter Dokumente heißen `a.b`.
    /// </summary>
    private static IEnumerable<string> Values(BsonValue value, string path)
    {
        // Segments are trimmed and empty segments dropped, so "a..b" is treated as "a.b".
        var parts = path.Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return Values(value, parts, 0);
    }

    private static IEnumerable<string> Values(BsonValue value, string[] path, int index)
    {
        // Liste unterwegs: jedes Element einzeln durchgehen.
        if (value.IsBsonArray)
        {
            // Arrays are expanded without advancing the index, so each element continues along the
            // same path segment.
            return value.AsBsonArray.SelectMany(v => Values(v, path, index));
        }
        if (index == path.Length)
        {
            // At the end of the path, null values and whole embedded documents yield nothing;
            // scalars become text.
            return value.IsBsonNull || value.IsBsonDocument ? Enumerable.Empty<string>() : [Text(value)];
        }
        if (!value.IsBsonDocument)
        {
            return Enumerable.Empty<string>();
        }
        // When no name matches, FirstOrDefault returns the default element, whose Name is null.
        var element = value.AsBsonDocument.Elements.FirstOrDefault(e => string.Equals(e.Name, path[index], StringComparison.OrdinalIgnoreCase));
        return element.Name is null ? Enumerable.Empty<string>() : Values(element.Value, path, index + 1);
    }

    /// <summary>
    /// Doubles go through NumberText, integers and decimals use invariant culture, and any other
    /// type falls back to ToString.
    /// </summary>
    private static string Text(BsonValue value) => value.BsonType switch
    {
        BsonType.Double => PhoneSourceFields.NumberText(value.AsDouble),
        BsonType.Int32 => value.AsInt32.ToString(CultureInfo.InvariantCulture),
        BsonType.Int64 => value.AsInt64.ToString(CultureInfo.InvariantCulture),
        BsonType.Decimal128 => value.AsDecimal.ToString(CultureInfo.InvariantCulture),
        BsonType.String => value.AsString,
        _ => value.ToString() ?? string.Empty
    };
}
