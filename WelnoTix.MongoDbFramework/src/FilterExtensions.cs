/*
 * Turns a driver filter into indented JSON text by rendering it against the serializer registered
 * for the document type, so member names appear as stored field names.
 */
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;

namespace WelnoTix.MongoDbFramework
{
    public static class FilterExtensions
    {
        /// <summary>
        /// Returns an indented JSON form of the filter for display.
        /// </summary>
        public static string ToMongoJson<T>(this FilterDefinition<T> filter)
        {
            BsonDocument testPlain = new BsonDocument();
            var pipeline = new EmptyPipelineDefinition<T>().Match(filter);
            var registry = BsonSerializer.SerializerRegistry;
            // Rendering needs both the serializer for T and the registry used for nested types.
            string testJson = filter.Render(new RenderArgs<T>(registry.GetSerializer<T>(), registry)).ToJson(new JsonWriterSettings { Indent = true });
            return testJson;
        }
    }
}
