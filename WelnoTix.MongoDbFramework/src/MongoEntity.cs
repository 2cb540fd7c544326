/*
 * Abstract base for stored entities that supplies an id, a soft-delete flag, three timestamps and
 * a search text. The constructor picks a starting id from the id type. OnUpsert rebuilds
 * FullTextSearchData by reflection over the properties marked with FullTextIndexAttribute.
 * OnUpdate, OnInsert and OnDelete do nothing here and are left for subclasses to override.
 */
using WelnoTix.Attributes;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;

namespace WelnoTix.MongoDbFramework
{
    /// <summary>
    /// Basisklasse für alle MongoDB-Entities.
    /// Ständig existierende Felder: Id, Deleted, FullTextSearchData, Inserted, Updated, EntityChanged.
    /// OnUpsert aktualisiert FullTextSearchData aus allen Properties mit FullTextIndexAttribute.
    /// </summary>
    /// <typeparam name="TId">Typ der Id (int, long, string oder BsonObjectId).</typeparam>
    public abstract class MongoEntity<TId> : IDisposable
    {
        [BsonId]
        public TId Id { get; set; }

        public virtual void Dispose() { }

        [ExcludeFromBoundPanel]
        public bool Deleted { get; set; } = false;

        [ExcludeFromListView]
        [ExcludeFromBoundPanel]
        public string FullTextSearchData { get; set; } = string.Empty;

        [ExcludeFromListView]
        [ExcludeFromBoundPanel]
        public DateTime Inserted { get; set; } = DateTime.Parse("1.1.1900");

        [ExcludeFromListView]
        [ExcludeFromBoundPanel]
        public DateTime Updated { get; set; } = DateTime.Parse("1.1.1900");

        [ExcludeFromListView]
        [ExcludeFromBoundPanel]
        public DateTime EntityChanged { get; set; } = DateTime.Parse("1.1.1900");

        /// <summary>
        /// Picks the starting id from TId: 0 for int, 0L for long, an empty string for string, or a
        /// newly generated ObjectId for BsonObjectId; any other TId, such as Guid, throws here.
        /// </summary>
        public MongoEntity()
        {
            if (typeof(TId) == typeof(int))
            {
                // The cast goes through object because a generic TId cannot be cast directly from
                // int.
                Id = (TId)(object)0;
            }
            else if (typeof(TId) == typeof(long))
            {
                Id = (TId)(object)0L;
            }
            else if (typeof(TId) == typeof(string))
            {
                Id = (TId)(object)string.Empty;
            }
            else if (typeof(TId) == typeof(BsonObjectId))
            {
                Id = (TId)(object)new BsonObjectId(ObjectId.GenerateNewId());
            }
            else
            {
                throw new InvalidOperationException("Unsupported ID type. Only int, long, and string are supported.");
            }
        }

        /// <summary>
        /// An override must call the base method, or FullTextSearchData stops being rebuilt.
        /// </summary>
        public virtual void OnUpsert()
        {
            UpdateFullTextSearchData();
        }
        public virtual void OnUpdate() { }

        public virtual void OnInsert() { }

        public virtual void OnDelete() { }


        public void UpdateFullTextSearchData()
        {
            StringBuilder sb = new StringBuilder();
            // Public instance properties include inherited ones, so marked properties on the base
            // and on subclasses are all read. The order follows GetProperties, which .NET does not
            // guarantee.
            PropertyInfo[] properties = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo property in properties)
            {
                bool hasAttribute = property.GetCustomAttributes(typeof(FullTextIndexAttribute), true).Any();
                if (hasAttribute)
                {
                    object value = property.GetValue(this);
                    // A null value adds nothing, not even a separator.
                    if (value != null)
                    {
                        Type propertyType = property.PropertyType;
                        bool isList = propertyType.IsGenericType &&
                            (propertyType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>) ||
                            propertyType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IEnumerable<>) ||
                            propertyType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.ICollection<>) ||
                            propertyType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>));

                        // A string is itself a sequence of chars, so it is excluded here and
                        // appended whole.
                        bool isIEnumerable = value is IEnumerable && !(value is string);

                        if (isIEnumerable)
                        {
                            // Null items are dropped and the rest joined with spaces; for example,
                            // ["Bonn", null, "Köln"] adds "Bonn Köln ".
                            var items = ((IEnumerable)value).Cast<object>().Where(x => x != null).Select(x => x.ToString());
                            sb.Append(string.Join(" ", items));
                            sb.Append(" ");
                        }
                        else
                        {
                            // Any other value is added through ToString; for example, an int 42
                            // adds "42 ".
                            sb.Append(value.ToString());
                            sb.Append(" ");
                        }
                    }
                }
            }
            // Trim removes the trailing separator; for example, "Müller" plus the tags A and B
            // gives "Müller A B". With no marked values the result is an empty string.
            FullTextSearchData = sb.ToString().Trim();
        }
    }
}
