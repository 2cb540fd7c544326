/*
 * Checks two extensions on MongoDB driver filters. ToMongoJson renders the query using the BSON
 * names from Ticket's class map, and IndexProposal lists the filtered fields in order, without
 * operators.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using WelnoTix.MongoDbFramework;

namespace WelnoTix.Libraries.Tests;

public class FilterExtensionsTests
{
    public sealed class Ticket
    {
        public ObjectId Id { get; set; }
        /// <summary>
        /// BsonElement stores Title as "titel", which both tests expect in place of the property
        /// name.
        /// </summary>
        [BsonElement("titel")] public string Title { get; set; } = "";
        public int Priority { get; set; }
    }

    /// <summary>ToMongoJson shows the query the filter sends, with the field names of the document's class map.</summary>
    [Fact]
    public void ToMongoJson_renders_the_filter_with_the_document_serializer()
    {
        var f = Builders<Ticket>.Filter;
        string json = (f.Eq(t => t.Title, "Drucker") & f.Gt(t => t.Priority, 2)).ToMongoJson();

        // Comparing parsed documents ignores differences in whitespace and quoting in the JSON
        // text.
        Assert.Equal(BsonDocument.Parse("{ titel: 'Drucker', Priority: { $gt: 2 } }"), BsonDocument.Parse(json));
    }

    [Fact]
    public void IndexProposal_names_the_filtered_fields_and_no_operators()
    {
        var f = Builders<Ticket>.Filter;
        // The Gt filter contributes "Priority", not "$gt", and the keys keep the order of the
        // filter.
        Assert.Equal(["titel", "Priority"], (f.Eq(t => t.Title, "Drucker") & f.Gt(t => t.Priority, 2)).IndexProposal().Keys);
    }
}
