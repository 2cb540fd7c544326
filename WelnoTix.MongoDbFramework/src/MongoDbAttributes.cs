/*
 * Attributes that name an entity's collection or connection, restrict its id type to int, long or
 * string, or mark properties for the search text. MongoEntity reads FullTextIndexAttribute when it
 * rebuilds FullTextSearchData.
 */
using System;

namespace WelnoTix.MongoDbFramework
{
    /// <summary>
    /// Has no AttributeUsage, so the language default applies: any target, at most once per target.
    /// </summary>
    public class MongoDbCollection : Attribute
    {
        public MongoDbCollection(string name)
        {
            Caption = name;
        }
        /// <summary>
        /// Holds the name passed to the constructor unchanged; it can be reassigned afterwards.
        /// </summary>
        public string Caption { get; set; }
    }

    public class MongoDbConnection : Attribute
    {
        public MongoDbConnection(string name)
        {
            Caption = name;
        }
        public string Caption { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MongoIdTypeAttribute : Attribute
    {
        public Type IdType { get; }

        public MongoIdTypeAttribute(Type idType)
        {
            // Any other type, null included, throws ArgumentException when the attribute object is
            // created, for example when it is read through reflection.
            if (idType != typeof(int) && idType != typeof(long) && idType != typeof(string))
            {
                throw new ArgumentException("Invalid ID type. Supported types are int, long, and string.");
            }
            IdType = idType;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MongoCollectionNameAttribute : Attribute
    {
        public string CollectionName { get; }

        public MongoCollectionNameAttribute(string collectionName)
        {
            CollectionName = collectionName;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MongoConnectionNameAttribute : Attribute
    {
        public string ConnectionName { get; }

        public MongoConnectionNameAttribute(string databaseName)
        {
            ConnectionName = databaseName;
        }
    }

    /// <summary>
    /// Has no members; a property counts as indexed just by carrying it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FullTextIndexAttribute : Attribute
    {
    }

}
