using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using System;
using System.Collections.Generic;

/// <summary>
/// Stellt Hilfsfunktionen bereit, um Index-Vorschläge für bestimmte
/// MongoDB-Filter zu erstellen.
/// </summary>
public static class MongoIndexHelper
{
    /// <summary>
    /// Erzeugt einen Index-Vorschlag für die im Filter verwendeten Felder.
    /// </summary>
    /// <typeparam name="T">Der Typ, der von der Filterdefinition verwendet wird.</typeparam>
    /// <param name="filter">Die Filterdefinition, deren wichtige Felder analysiert
    /// werden.</param>
    /// <returns>Ein Dictionary mit den Namen der identifizierten
    /// wichtigen Felder.</returns>
    public static Dictionary<string, int> IndexProposal<T>(this FilterDefinition<T> filter)
    {
        // The serializer and registry are needed because a filter can only be rendered to BSON
        // against a concrete document serializer, which maps member names to stored field names.
        var serializer = BsonSerializer.SerializerRegistry.GetSerializer<T>();
        var serializerRegistry = BsonSerializer.SerializerRegistry;
        IBsonSerializer<T> documentSerializer = serializerRegistry.GetSerializer<T>();

        // Render the filter to a BSON document
        var renderedFilter = filter.Render(new RenderArgs<T>(documentSerializer, serializerRegistry));

        // Analysiere das gerenderte Filterdokument, um wichtige Felder zu extrahieren
        Dictionary<string, int> indexVorschlag = new Dictionary<string, int>();
        // Only $and and $or are expanded; every other top-level key, including operators such as
        // $nor or $expr, is recorded as a field name.
        AnalysiereBsonDokument(renderedFilter, indexVorschlag);

        // Every value is 1, meaning ascending; the order of keys follows first appearance in the
        // filter, which matters for a compound index.
        return indexVorschlag;
    }

    /// <summary>
    /// Durchläuft rekursiv die Elemente eines BSON-Dokuments und extrahiert
    /// wichtige Felder, um Index-Vorschläge zu erstellen.
    /// </summary>
    /// <param name="bsonDokument">Das zu analysierende BSON-Dokument.</param>
    /// <param name="indexVorschlag">Das Dictionary, das die wichtigen Felder
    /// aufnimmt.</param>
    private static void AnalysiereBsonDokument(BsonDocument bsonDokument, Dictionary<string, int> indexVorschlag)
    {
        foreach (var element in bsonDokument.Elements)
        {
            // Behandeln Sie logische Operatoren wie $and und $or
            if (element.Name == "$and" || element.Name == "$or")
            {
                if (element.Value is BsonArray array)
                {
                    foreach (var item in array)
                    {
                        if (item is BsonDocument itemDocument)
                        {
                            AnalysiereBsonDokument(itemDocument, indexVorschlag);
                        }
                    }
                }
            }
            else
            {
                // A field used in several branches keeps its first position and is not added
                // twice.
                if (!indexVorschlag.ContainsKey(element.Name))
                {
                    indexVorschlag[element.Name] = 1;
                }

                // Rekursiv weitergehen, falls das Wert ein verschachteltes Dokument ist (z.B. eingebettete Dokumente)
                if (element.Value is BsonDocument nestedDocument)
                {
                    // Operator documents such as { $gt: 5 } add no keys; embedded fields are added
                    // with their parent path.
                    AnalysiereEingebettetesDokument(element.Name, nestedDocument, indexVorschlag);
                }
            }
        }
    }

    private static void AnalysiereEingebettetesDokument(string pfad, BsonDocument dokument, Dictionary<string, int> indexVorschlag)
    {
        foreach (var element in dokument.Elements)
        {
            if (element.Name.StartsWith("$", StringComparison.Ordinal))
            {
                continue;
            }

            var feldPfad = pfad + "." + element.Name;
            if (!indexVorschlag.ContainsKey(feldPfad))
            {
                indexVorschlag[feldPfad] = 1;
            }

            if (element.Value is BsonDocument nestedDocument)
            {
                AnalysiereEingebettetesDokument(feldPfad, nestedDocument, indexVorschlag);
            }
        }
    }
}
