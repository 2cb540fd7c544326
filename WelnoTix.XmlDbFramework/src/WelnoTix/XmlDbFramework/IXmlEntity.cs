/*
 * Defines the base for stored entities: an Id limited to int, long, string or Guid, a soft-delete
 * flag, two timestamps, and a text field that gathers the values of properties marked
 * FullTextIndex for searching. The virtual hooks are empty except OnUpsert, which rebuilds that
 * search text. An override of OnUpsert that skips the base call therefore leaves
 * FullTextSearchData unchanged.
 */
using WelnoTix.Attributes;
using System.Reflection;
using System.Text;

namespace WelnoTix.XmlDbFramework
{
    public abstract class XmlEntity<TId> : IDisposable
    {
        public TId Id { get; set; }

        [ExcludeFromBoundPanel]
        public bool Deleted { get; set; } = false;

        [ExcludeFromListView]
        [ExcludeFromBoundPanel]
        public string FullTextSearchData { get; set; } = string.Empty;

        /// <summary>
        /// Both dates start at 1 January 1900 (day and month are both 1, so their order does not
        /// matter) until something assigns them.
        /// </summary>
        [ExcludeFromListView]
        [ExcludeFromBoundPanel]
        public DateTime Inserted { get; set; } = DateTime.Parse("1.1.1900");

        [ExcludeFromListView]
        [ExcludeFromBoundPanel]
        public DateTime Updated { get; set; } = DateTime.Parse("1.1.1900");

        /// <summary>
        /// Sets Id to the zero or empty value of its type. Any other TId throws
        /// InvalidOperationException as soon as an entity is constructed, which is how the allowed
        /// Id types are enforced.
        /// </summary>
        public XmlEntity()
        {
            // Initialize Id based on type
            if (typeof(TId) == typeof(int))
            {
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
            else if (typeof(TId) == typeof(Guid))
            {
                Id = (TId)(object)Guid.Empty;
            }
            else
            {
                throw new InvalidOperationException("Unsupported ID type. Only int, long, string and Guid are supported.");
            }
        }

        public virtual void OnUpsert()
        {
            UpdateFullTextSearchData();
        }

        public virtual void OnUpdate()
        {

        }

        public virtual void OnInsert()
        {

        }

        public virtual void OnDelete()
        {

        }

        public void UpdateFullTextSearchData()
        {
            var sb = new StringBuilder();

            // Reflects over the runtime type, so properties added in subclasses are included.
            // GetProperties returns them in no guaranteed order, and that order decides the order
            // of words in the result.
            var properties = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (var prop in properties)
            {
                // Passing true for inherit also finds the attribute when it is declared on the
                // base of an overridden property.
                bool hasFtiAttribute = prop.GetCustomAttributes(typeof(FullTextIndexAttribute), true).Any();

                if (hasFtiAttribute)
                {
                    object? value = prop.GetValue(this);
                    if (value != null)
                    {
                        // Strings are IEnumerable of char, so they are excluded here to keep them
                        // from being split into single characters.
                        bool isList = value is System.Collections.IEnumerable && !(value is string);

                        if (isList)
                        {
                            // Konvertierung der Elemente in der Liste in sauberen String
                            var elementStrings = ((System.Collections.IEnumerable)value)
                                .Cast<object>()
                                .Where(x => x != null)
                                .Select(x => x.ToString());

                            // Null elements are dropped and the rest joined with spaces. For
                            // example, marked properties Name = "Ultrabook" and Tags = {"thin",
                            // null, "light"} give "Ultrabook thin light".
                            sb.Append(string.Join(" ", elementStrings));
                            sb.Append(" ");
                        }
                        else
                        {
                            sb.Append(value.ToString());
                            sb.Append(" ");
                        }
                    }
                }
            }

            // Trim removes only the outer spaces, including the trailing separator. Null values
            // add nothing, but an empty collection adds a lone space that can leave a double space
            // inside the text.
            FullTextSearchData = sb.ToString().Trim();
        }

        public virtual void Dispose()
        {

        }

    }

    /// <summary>
    /// Marks a property whose value goes into FullTextSearchData and whose presence lets
    /// GetFullTextFilter apply word matching for that type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FullTextIndexAttribute : Attribute
    {
    }
}
