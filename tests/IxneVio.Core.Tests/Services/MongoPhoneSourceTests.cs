/*
 * Inserts documents into a uniquely named database on a local MongoDB server, describes a MongoDB
 * phone source over that collection and reads it through PhoneSourceReaders. The tests check which
 * records the filter keeps and how each record's name and numbers are built from the documents.
 * Each test installs a fresh AesGcmProtection key before calling SecretProtector.Protect, because
 * the source receives its connection string only in protected form.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;

namespace IxneVio.Core.Tests.Services;

/// <summary>A MongoDB phone source against the MongoDB stand-in (stubs/MongoServer, .ci/servers/mongo.sh, 127.0.0.1:27017).</summary>
[Collection(nameof(ProfileFolders))]
public sealed class MongoPhoneSourceTests
{
    /// <summary>The filter picks the entries; numbers and name come from top-level, array and dotted fields.</summary>
    [Fact]
    public async Task Mongo_source_lists_the_filtered_entries()
    {
        // Must run before Protect below, so that the protected string and the reader use the same
        // key.
        SecretProtector.Provider = new AesGcmProtection(AesGcmProtection.NewKey());
        // A fresh database name per run keeps documents from earlier runs out of the result.
        var database = "ixnevio_" + Guid.NewGuid().ToString("N");
        await new MongoClient("mongodb://127.0.0.1:27017").GetDatabase(database).GetCollection<BsonDocument>("kunden").InsertManyAsync(
        [
            BsonDocument.Parse("{ Name: 'Muster', Typ: 'Kunde', Telefon: ['030 1234', '0171 555'], Adresse: { Ort: 'Berlin' } }"),
            BsonDocument.Parse("{ Name: 'Beispiel', Typ: 'Lieferant', Telefon: ['089 4321'], Adresse: { Ort: 'München' } }"),
        ]);
        // The filter keeps only documents whose Typ is in ['Kunde'], so only Muster matches.
        // Telefon is an array, and each element becomes a number. {Adresse.Ort} follows the dotted
        // path into the nested document, which gives "Muster (Berlin)".
        var source = new PhoneSource
        {
            Kind = PhoneSourceKind.MongoDb,
            ProtectedConnectionString = SecretProtector.Protect("mongodb://127.0.0.1:27017"),
            Database = database,
            Table = "kunden",
            Filter = "{ Typ: { $in: ['Kunde'] } }",
            NumberFields = "Telefon",
            DisplayFormat = "{Name} ({Adresse.Ort})",
        };

        var data = await PhoneSourceReaders.ReadAsync(null!, source, CancellationToken.None);

        var record = Assert.Single(data.Records);
        Assert.Equal("Muster (Berlin)", record.Name);
        // Both array elements are returned, in their stored order.
        Assert.Equal(["030 1234", "0171 555"], record.Numbers);
    }

    /// <summary>Field names in other letter case than stored still find the values.</summary>
    [Fact]
    public async Task Mongo_source_matches_field_names_in_any_case()
    {
        SecretProtector.Provider = new AesGcmProtection(AesGcmProtection.NewKey());
        var database = "ixnevio_" + Guid.NewGuid().ToString("N");
        // Telefon is stored here as a single string, not an array.
        await new MongoClient("mongodb://127.0.0.1:27017").GetDatabase(database).GetCollection<BsonDocument>("kunden")
            .InsertOneAsync(BsonDocument.Parse("{ Name: 'Muster', Telefon: '030 1234' }"));
        // "telefon" and "{name}" differ in case from the stored Telefon and Name fields, yet must
        // still match them.
        var source = new PhoneSource
        {
            Kind = PhoneSourceKind.MongoDb,
            ProtectedConnectionString = SecretProtector.Protect("mongodb://127.0.0.1:27017"),
            Database = database,
            Table = "kunden",
            NumberFields = "telefon",
            DisplayFormat = "{name}",
        };

        var record = Assert.Single((await PhoneSourceReaders.ReadAsync(null!, source, CancellationToken.None)).Records);
        // A single string field yields exactly one number.
        Assert.Equal(("Muster", "030 1234"), (record.Name, Assert.Single(record.Numbers)));
    }
}
