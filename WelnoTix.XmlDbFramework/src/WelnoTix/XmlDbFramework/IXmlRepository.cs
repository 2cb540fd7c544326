/*
 * Holds helpers used around repositories: a collection-name attribute, a full-text predicate
 * builder, a reflection lookup of a context's repository property by entity type, and in-memory
 * paging and sorting of result lists. These helpers work on entities already in memory or on the
 * context object's properties, not on the XML file.
 */
using WelnoTix.XmlDbFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace WelnoTix.XmlDbFramework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class XmlCollectionNameAttribute : Attribute
    {
        public string CollectionName { get; }

        public XmlCollectionNameAttribute(string collectionName)
        {
            CollectionName = collectionName;
        }
    }

    public static class RepositoryExtensions
    {
        /// <summary>
        /// Returns a match-everything predicate when there are no words or T has no FullTextIndex
        /// property. Otherwise every word must occur in FullTextSearchData, compared
        /// case-insensitively through ToLower. For example, the words {"gaming", "laptop"} match
        /// "Gaming Laptop Pro High-end gaming laptop" but not "Business Laptop Professional".
        /// </summary>
        public static Expression<Func<T, bool>> GetFullTextFilter<T>(List<string> searchWords)
            where T : XmlEntity<string>
        {
            if (searchWords == null || !searchWords.Any())
                return entity => true;

            // The property names are used only to check that at least one such property exists.
            var ftiProperties = typeof(T).GetProperties()
                .Where(p => System.Attribute.IsDefined(p, typeof(FullTextIndexAttribute)))
                .Select(p => p.Name)
                .ToList();

            if (!ftiProperties.Any())
                return entity => true;

            return entity => searchWords.All(word => entity.FullTextSearchData.ToLower().Contains(word.ToLower()));
        }

        /// <summary>
        /// Only properties whose declared type is XmlRepository&lt;T, ...&gt; itself qualify; a
        /// property typed as a non-generic subclass fails IsGenericType and is skipped. The first
        /// property whose entity type equals T is returned, and the cast throws
        /// InvalidCastException if its key type is not string.
        /// </summary>
        public static XmlRepository<T, string> GetRepositoryForType<T>(T entity, XmlDbContext dbContext) where T : XmlEntity<string>
        {
            var repositoryProperties = dbContext.GetType().GetProperties()
                .Where(p => p.PropertyType.IsGenericType &&
                           p.PropertyType.GetGenericTypeDefinition() == typeof(XmlRepository<,>));

            foreach (var prop in repositoryProperties)
            {
                var genericArgs = prop.PropertyType.GetGenericArguments();
                if (genericArgs[0] == typeof(T))
                {
                    var repository = prop.GetValue(dbContext);
                    return (XmlRepository<T, string>)repository;
                }
            }

            throw new InvalidOperationException($"Kein Repository für den Typ {typeof(T).Name} gefunden.");
        }

        /// <summary>
        /// Page numbers start at 1. A page number below 1 becomes 1 and a page size below 1 becomes
        /// 10. Page 3 with size 10 skips 20 items, and a page past the end gives an empty list.
        /// </summary>
        public static List<T> Page<T>(this List<T> list, int pageNumber, int pageSize)
        {
            if (pageNumber < 1)
                pageNumber = 1;

            if (pageSize < 1)
                pageSize = 10;

            return list
                .Skip((pageNumber - 1) * pageSize)
                .Take(pageSize)
                .ToList();
        }

        /// <summary>
        /// Finds a public property by exact, case-sensitive name and returns a new list sorted by
        /// its boxed values with the default comparer, leaving the input list unchanged. The values
        /// must be comparable with each other, or the sort throws InvalidOperationException.
        /// </summary>
        public static List<T> OrderByProperty<T>(this List<T> list, string propertyName, bool descending = false)
        {
            var property = typeof(T).GetProperty(propertyName);
            if (property == null)
            {
                throw new ArgumentException($"Property {propertyName} not found on type {typeof(T).Name}");
            }

            if (descending)
            {
                return list.OrderByDescending(x => property.GetValue(x)).ToList();
            }

            return list.OrderBy(x => property.GetValue(x)).ToList();
        }

    }
}
