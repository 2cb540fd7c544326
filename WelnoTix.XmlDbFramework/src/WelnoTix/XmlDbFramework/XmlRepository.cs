/*
 * Stores entities of one type as child elements of a named Repository element inside an XML file
 * that other collections can share, and offers insert, update, soft and permanent delete,
 * predicate queries, counts and word search over them. Every public operation starts with
 * LoadEntitiesAsync, which returns a cached list unless the context reports that a reload is
 * needed. Every write changes that list and hands it to SaveEntitiesAsync, which rebuilds this
 * collection's XML and swaps the file. Load and save each run under one SemaphoreSlim per
 * repository instance, while retries with doubling delays cope with other processes holding the
 * file. Reflection maps public properties to XML, and the synchronous methods block on their async
 * counterparts.
 */
using WelnoTix.Attributes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace WelnoTix.XmlDbFramework
{
    /// <summary>
    /// T must derive from XmlEntity&lt;TId&gt;, which gives this class the Id, Deleted, Inserted
    /// and Updated members, the On hooks and FullTextSearchData used below.
    /// </summary>
    public abstract class XmlRepository<T, TId> : IXmlDbRepository<T, TId> where T : XmlEntity<TId>
    {
        protected readonly XmlDbContext context;
        /// <summary>
        /// Chosen once in the constructor; the context turns it into the file path and answers
        /// whether the cache is stale.
        /// </summary>
        protected readonly XmlConnection connection;
        /// <summary>
        /// Name attribute of the Repository element this instance reads and replaces; other
        /// Repository elements in the same file are carried over unchanged on save.
        /// </summary>
        protected readonly string collectionName;
        /// <summary>
        /// Admits one holder at a time and guards the cache and file round trip of this instance
        /// only, so two repository instances for the same collection are not serialized against
        /// each other.
        /// </summary>
        protected readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Null until the first load; after that it is the same list object that callers receive
        /// and mutate, and each save replaces it with the list it wrote.
        /// </summary>
        private List<T>? cachedEntities = null;

        /// <summary>
        /// Resolves the connection and the collection name once, so a connection name that the
        /// context does not know fails here rather than at the first query.
        /// </summary>
        public XmlRepository(XmlDbContext xmlDbContext)
        {
            context = xmlDbContext;

            // Try to get connection name from repository class or context class
            var connectionNameAttr = GetType().GetCustomAttributes(typeof(XmlConnectionNameAttribute), true).FirstOrDefault()
                ?? xmlDbContext.GetType().GetCustomAttributes(typeof(XmlConnectionNameAttribute), true).FirstOrDefault();
            XmlConnectionNameAttribute? connectionNameAttribute = connectionNameAttr as XmlConnectionNameAttribute;
            // Without any attribute the context's first connection is used, and First throws if
            // the context has none.
            if (connectionNameAttribute is null)
            {
                connection = xmlDbContext.Connections.First();
            }
            else
            {
                connection = xmlDbContext.Connections.FirstOrDefault(c => c.Name == connectionNameAttribute.ConnectionName)!;
            }
            // Null only when an attribute names a connection that the context does not contain.
            if (connection is null)
            {
                throw new Exception("Connection not found.");
            }

            // The entity type's attribute takes precedence over the repository's own attribute.
            var collectionNameAttr = typeof(T).GetCustomAttributes(typeof(XmlCollectionNameAttribute), true).FirstOrDefault()
                ?? GetType().GetCustomAttributes(typeof(XmlCollectionNameAttribute), true).FirstOrDefault();
            XmlCollectionNameAttribute? collectionNameAttribute = collectionNameAttr as XmlCollectionNameAttribute;
            // The fallback appends s to the type name, e.g. an entity type Customer maps to the
            // Repository element named Customers.
            collectionName = collectionNameAttribute?.CollectionName ?? $"{typeof(T).Name}s";
        }

        /// <summary>
        /// Returns the cached list while the context says this connection's file has not changed;
        /// otherwise parses the file and refreshes the cache. A missing file and a missing
        /// Repository element both produce an empty list that is cached as well.
        /// </summary>
        protected async Task<List<T>> LoadEntitiesAsync()
        {
            await semaphore.WaitAsync();
            try
            {
                if (cachedEntities != null && !context.NeedsReload(connection))
                {
                    return cachedEntities;
                }

                var xmlPath = context.GetXmlFilePath(connection);
                if (!File.Exists(xmlPath))
                {
                    cachedEntities = new List<T>();
                    return cachedEntities;
                }

                // Retries while another process holds the file; see LoadXmlWithRetryAsync.
                var doc = await LoadXmlWithRetryAsync(xmlPath);

                var root = doc.Root;
                var collectionElement = root?.Elements("Repository")
                    .FirstOrDefault(r => r.Attribute("Name")?.Value == collectionName);

                if (collectionElement == null)
                {
                    cachedEntities = new List<T>();
                    return cachedEntities;
                }

                // Each child element is one entity whatever its element name. Parallelism leaves
                // one core free with a floor of one, e.g. 8 cores give 7 workers and 1 core gives
                // 1. Without AsOrdered, PLINQ does not guarantee that the list keeps the order of
                // the elements in the file.
                var entities = collectionElement.Elements()
                    .AsParallel()
                    .WithDegreeOfParallelism(Math.Max(1, Environment.ProcessorCount - 1))
                    .Select(entityElement => DeserializeEntity(entityElement))
                    .Where(entity => entity != null)
                    .ToList();

                cachedEntities = entities!;
                return cachedEntities;

            }
            finally
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// Blocks the calling thread until the async load finishes; every synchronous wrapper in
        /// this class follows the same pattern.
        /// </summary>
        protected List<T> LoadEntities()
        {
            return LoadEntitiesAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Reads the current file again from disk instead of the cache so that other collections in
        /// the same file survive, then replaces this collection's children with the given list in
        /// its order.
        /// </summary>
        protected async Task SaveEntitiesAsync(List<T> entities)
        {
            await semaphore.WaitAsync();
            try
            {
                var xmlPath = context.GetXmlFilePath(connection);
                // The temporary file lies in the target's directory, so the final move is a rename
                // within the same folder.
                var tempPath = xmlPath + ".tmp";

                XDocument doc;
                if (File.Exists(xmlPath))
                {
                    doc = await LoadXmlWithRetryAsync(xmlPath);
                }
                else
                {
                    // A new file starts with an element named Root; loading never checks the
                    // root's name, only its Repository children.
                    doc = new XDocument(new XElement("Root"));
                }

                var root = doc.Root;
                var collectionElement = root?.Elements("Repository")
                    .FirstOrDefault(r => r.Attribute("Name")?.Value == collectionName);

                if (collectionElement == null)
                {
                    collectionElement = new XElement("Repository", new XAttribute("Name", collectionName));
                    root?.Add(collectionElement);
                }
                else
                {
                    // RemoveAll drops attributes as well as children, which is why the Name
                    // attribute is added back right after.
                    collectionElement.RemoveAll();
                    collectionElement.Add(new XAttribute("Name", collectionName));
                }

                foreach (var entity in entities)
                {
                    var entityElement = SerializeEntity(entity);
                    collectionElement.Add(entityElement);
                }

                await SaveXmlWithFileLockAsync(doc, xmlPath, tempPath);

                // Reached only after the new file is in place; a failed save throws before the
                // change time and the cache reference are updated.
                context.WriteLastChangedTime(connection);

                // The caller's list becomes the cache, so later loads return this same instance
                // until the context asks for a reload.
                cachedEntities = entities;
            }
            finally
            {
                semaphore.Release();
            }
        }

        protected void SaveEntities(List<T> entities)
        {
            SaveEntitiesAsync(entities).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Opens with FileShare.Read and retries only on sharing or lock violations; other IO
        /// errors propagate at once. The delay doubles from delayMs: with the defaults 100, 200,
        /// 400 ms and so on up to 25600 ms before the ninth retry, about 51 seconds in total before
        /// the tenth failure throws TimeoutException.
        /// </summary>
        private async Task<XDocument> LoadXmlWithRetryAsync(string xmlPath, int maxRetries = 10, int delayMs = 100)
        {
            int retryCount = 0;
            while (retryCount < maxRetries)
            {
                try
                {
                    using var fileStream = new FileStream(xmlPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    return XDocument.Load(fileStream);
                }
                catch (IOException ex) when (IsFileLocked(ex))
                {
                    retryCount++;
                    if (retryCount >= maxRetries)
                    {
                        throw new TimeoutException($"XML-Datei '{xmlPath}' ist nach {maxRetries} Versuchen noch gesperrt.", ex);
                    }

                    int delay = delayMs * (int)Math.Pow(2, retryCount - 1);
                    await Task.Delay(delay);
                }
            }

            // Reached only when maxRetries is zero or less, since otherwise the loop either
            // returns or throws.
            throw new TimeoutException($"XML-Datei '{xmlPath}' konnte nicht geladen werden.");
        }

        /// <summary>
        /// Writes the whole document to tempPath without sharing, then swaps it in: the current
        /// file moves to a .bak name, the temp file takes its place and the backup is deleted. A
        /// lock failure anywhere in an attempt repeats the whole attempt after the same doubling
        /// delay as loading, rewriting the temp file; any other exception deletes the temp file and
        /// is rethrown.
        /// </summary>
        private async Task SaveXmlWithFileLockAsync(XDocument doc, string xmlPath, string tempPath, int maxRetries = 10, int delayMs = 100)
        {
            int retryCount = 0;
            while (retryCount < maxRetries)
            {
                try
                {
                    using (var fileStream = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    using (var streamWriter = new StreamWriter(fileStream, System.Text.Encoding.UTF8))
                    {
                        doc.Save(streamWriter);
                    }

                    var backupPath = xmlPath + ".bak";
                    // Probes the target with an exclusive open so the moves wait while another
                    // process has it open. Its TimeoutException is not an IOException, so it lands
                    // in the general catch, which removes the temp file and rethrows.
                    await WaitForFileUnlockAsync(xmlPath, maxRetries, delayMs);

                    if (File.Exists(xmlPath))
                    {
                        // A leftover .bak is removed first because File.Move without overwrite
                        // fails when the destination exists.
                        if (File.Exists(backupPath))
                        {
                            File.Delete(backupPath);
                        }
                        File.Move(xmlPath, backupPath);
                    }

                    File.Move(tempPath, xmlPath);

                    // Failure to delete the backup is ignored because the new file is already in
                    // place.
                    if (File.Exists(backupPath))
                    {
                        try
                        {
                            File.Delete(backupPath);
                        }
                        catch { }
                    }

                    return;
                }
                catch (IOException ex) when (IsFileLocked(ex))
                {
                    retryCount++;
                    if (retryCount >= maxRetries)
                    {
                        // After the last attempt the temp file is removed before the timeout is
                        // reported, so no stray .tmp file remains.
                        if (File.Exists(tempPath))
                        {
                            try { File.Delete(tempPath); } catch { }
                        }
                        throw new TimeoutException($"XML-Datei '{xmlPath}' ist nach {maxRetries} Versuchen noch gesperrt und konnte nicht gespeichert werden.", ex);
                    }

                    int delay = delayMs * (int)Math.Pow(2, retryCount - 1);
                    await Task.Delay(delay);
                }
                catch
                {
                    if (File.Exists(tempPath))
                    {
                        try { File.Delete(tempPath); } catch { }
                    }
                    throw;
                }
            }

            // Reached only when maxRetries is zero or less.
            throw new TimeoutException($"XML-Datei '{xmlPath}' konnte nicht gespeichert werden.");
        }

        /// <summary>
        /// Returns once an exclusive open succeeds or when the file does not exist; a missing file
        /// needs no wait because the caller then only moves the temp file into place.
        /// </summary>
        private async Task WaitForFileUnlockAsync(string filePath, int maxRetries = 10, int delayMs = 100)
        {
            if (!File.Exists(filePath))
                return;

            int retryCount = 0;
            while (retryCount < maxRetries)
            {
                try
                {
                    using (var testStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        // Leaving the using block closes the probe stream before the caller moves
                        // the file.
                        break;
                    }
                }
                catch (IOException ex) when (IsFileLocked(ex))
                {
                    retryCount++;
                    if (retryCount >= maxRetries)
                    {
                        throw new TimeoutException($"Datei '{filePath}' ist nach {maxRetries} Versuchen noch gesperrt.", ex);
                    }
                    int delay = delayMs * (int)Math.Pow(2, retryCount - 1);
                    await Task.Delay(delay);
                }
            }
        }

        /// <summary>
        /// Takes the low 16 bits of the HRESULT, which carry the Win32 error code; 32 and 33 are
        /// the sharing violation and lock violation codes, so only those count as a locked file.
        /// </summary>
        private bool IsFileLocked(IOException exception)
        {
            int errorCode = Marshal.GetHRForException(exception) & 0xFFFF;
            return errorCode == 32 || errorCode == 33;
        }

        /// <summary>
        /// Creates T through its parameterless constructor and fills each public instance property:
        /// Id, Deleted, Inserted and Updated from attributes of the element, all others from child
        /// elements of the same name. A missing attribute or element leaves the constructor's
        /// value. An exception for one property, such as SetValue on a read-only property, is
        /// swallowed so the remaining properties still load.
        /// </summary>
        private T? DeserializeEntity(XElement element)
        {
            var entity = Activator.CreateInstance<T>();
            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (var prop in properties)
            {
                try
                {
                    if (prop.Name == nameof(XmlEntity<TId>.Id) || prop.Name == nameof(XmlEntity<TId>.Deleted) || prop.Name == nameof(XmlEntity<TId>.Inserted) || prop.Name == nameof(XmlEntity<TId>.Updated))
                    {
                        var attribute = element.Attribute(prop.Name);
                        if (attribute != null)
                        {
                            var value = ConvertValue(attribute.Value, prop.PropertyType);
                            prop.SetValue(entity, value);
                        }
                    }
                    else
                    {
                        var propElement = element.Element(prop.Name);
                        if (propElement != null)
                        {
                            var value = DeserializeProperty(propElement, prop.PropertyType);
                            prop.SetValue(entity, value);
                        }
                    }
                }
                catch
                {
                }
            }

            return entity;
        }

        /// <summary>
        /// Maps one element to a value of propertyType and recurses through
        /// DeserializeComplexObject for nested objects. Nullable targets give null for empty text
        /// and are otherwise parsed as their underlying type, e.g. int? with text 42 becomes 42 and
        /// with empty text null.
        /// </summary>
        private object? DeserializeProperty(XElement element, Type propertyType)
        {
            if (element == null)
                return null;

            var underlyingType = Nullable.GetUnderlyingType(propertyType);
            if (underlyingType != null)
            {
                if (string.IsNullOrEmpty(element.Value))
                    return null;

                propertyType = underlyingType;
            }

            // List, IList and ICollection properties are all filled with a new List of the item
            // type, one item per child element whatever its name. Primitive items that convert to
            // null are dropped, e.g. for List<string> an empty Item gives null and is skipped,
            // while for List<int> it gives 0 and is kept.
            if (propertyType.IsGenericType &&
                (propertyType.GetGenericTypeDefinition() == typeof(List<>) || propertyType.GetGenericTypeDefinition() == typeof(IList<>) || propertyType.GetGenericTypeDefinition() == typeof(ICollection<>)))
            {
                var itemType = propertyType.GetGenericArguments()[0];
                var listType = typeof(List<>).MakeGenericType(itemType);
                var list = (System.Collections.IList)Activator.CreateInstance(listType)!;

                foreach (var itemElement in element.Elements())
                {
                    if (IsPrimitiveType(itemType))
                    {
                        var itemValue = ConvertValue(itemElement.Value, itemType);
                        if (itemValue != null)
                            list.Add(itemValue);
                    }
                    else
                    {
                        var itemValue = DeserializeComplexObject(itemElement, itemType);
                        if (itemValue != null)
                            list.Add(itemValue);
                    }
                }

                return list;
            }

            if (IsPrimitiveType(propertyType))
            {
                return ConvertValue(element.Value, propertyType);
            }

            // Remaining types are built by reflection from their child elements.
            return DeserializeComplexObject(element, propertyType);
        }

        /// <summary>
        /// Needs a public parameterless constructor on objectType. Only writable properties with a
        /// matching child element are set, a null result keeps the constructor's value, and a
        /// failure for one property is swallowed.
        /// </summary>
        private object? DeserializeComplexObject(XElement element, Type objectType)
        {
            var obj = Activator.CreateInstance(objectType);
            var properties = objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (var prop in properties)
            {
                if (!prop.CanWrite)
                    continue;

                var propElement = element.Element(prop.Name);
                if (propElement != null)
                {
                    try
                    {
                        var value = DeserializeProperty(propElement, prop.PropertyType);
                        if (value != null)
                            prop.SetValue(obj, value);
                    }
                    catch
                    {
                    }
                }
            }

            return obj;
        }

        /// <summary>
        /// Decides between the scalar and the object path for both reading and writing; types
        /// outside this set, such as TimeSpan or DateTimeOffset, go the object path.
        /// </summary>
        private bool IsPrimitiveType(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
                   type == typeof(DateTime) || type == typeof(Guid);
        }

        /// <summary>
        /// Empty text and any parse failure both give the type's default instead of throwing, e.g.
        /// int with text abc gives 0. The Parse calls use the current culture, like the ToString
        /// calls used when writing plain values. Types not listed fall back to Convert.ChangeType.
        /// </summary>
        private object? ConvertValue(string value, Type targetType)
        {
            if (string.IsNullOrEmpty(value))
                return GetDefaultValue(targetType);

            try
            {
                if (targetType == typeof(string)) return value;
                if (targetType == typeof(int)) return int.Parse(value);
                if (targetType == typeof(long)) return long.Parse(value);
                if (targetType == typeof(bool)) return bool.Parse(value);
                if (targetType == typeof(decimal)) return decimal.Parse(value);
                if (targetType == typeof(double)) return double.Parse(value);
                if (targetType == typeof(float)) return float.Parse(value);
                if (targetType == typeof(DateTime)) return DateTime.Parse(value);
                if (targetType == typeof(Guid)) return Guid.Parse(value);
                // Enum.Parse accepts the member names that ToString writes on save.
                if (targetType.IsEnum) return Enum.Parse(targetType, value);

                return Convert.ChangeType(value, targetType);
            }
            catch
            {
                return GetDefaultValue(targetType);
            }
        }

        /// <summary>
        /// Value types give their zero value, such as 0, false or Guid.Empty; reference types give
        /// null.
        /// </summary>
        private object? GetDefaultValue(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);

            return null;
        }

        /// <summary>
        /// The element is named after the entity's type, which loading ignores because it reads
        /// every child of the Repository element. The base fields become attributes, Inserted and
        /// Updated in the round-trip O format that DateTime.Parse reads back, and a null Id becomes
        /// empty text. Every other readable public property becomes a child element, empty when the
        /// value is null, and a property whose getter throws is left out.
        /// </summary>
        private XElement SerializeEntity(T entity)
        {
            var type = typeof(T);
            var element = new XElement(type.Name,
            new XAttribute(nameof(XmlEntity<TId>.Id), entity.Id?.ToString() ?? ""),
            new XAttribute(nameof(XmlEntity<TId>.Deleted), entity.Deleted),
            new XAttribute(nameof(XmlEntity<TId>.Inserted), entity.Inserted.ToString("O")),
            new XAttribute(nameof(XmlEntity<TId>.Updated), entity.Updated.ToString("O")));

            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var prop in properties)
            {
                if (prop.Name == nameof(XmlEntity<TId>.Id) || prop.Name == nameof(XmlEntity<TId>.Deleted) || prop.Name == nameof(XmlEntity<TId>.Inserted) || prop.Name == nameof(XmlEntity<TId>.Updated))
                    continue;

                if (!prop.CanRead)
                    continue;

                try
                {
                    var value = prop.GetValue(entity);
                    if (value != null)
                    {
                        var propElement = SerializeProperty(prop.Name, value, prop.PropertyType);
                        element.Add(propElement);
                    }
                    else
                    {
                        element.Add(new XElement(prop.Name));
                    }
                }
                catch
                {
                }
            }

            return element;
        }

        /// <summary>
        /// Anything enumerable except string becomes one Item child per non-null element:
        /// primitives write their ToString text and other items recurse into
        /// SerializeComplexObject. The item type is the first generic argument of the declared
        /// type, so for a non-generic declared type such as an array every item takes the object
        /// path.
        /// </summary>
        private XElement SerializeProperty(string propertyName, object? value, Type propertyType)
        {
            var propElement = new XElement(propertyName);

            if (value == null)
                return propElement;


            if (value is System.Collections.IEnumerable enumerable && !(value is string))
            {
                var itemType = propertyType.IsGenericType
                    ? propertyType.GetGenericArguments()[0]
                    : typeof(object);

                foreach (var item in enumerable)
                {
                    if (item != null)
                    {
                        if (IsPrimitiveType(itemType))
                        {
                            propElement.Add(new XElement("Item", item.ToString()));
                        }
                        else
                        {
                            var itemElement = SerializeComplexObject("Item", item);
                            propElement.Add(itemElement);
                        }
                    }
                }

                return propElement;
            }

            if (IsPrimitiveType(propertyType))
            {
                propElement.Value = value.ToString()!;
                return propElement;
            }

            return SerializeComplexObject(propertyName, value);
        }

        /// <summary>
        /// Walks the properties of the runtime type rather than the declared one; nulls become
        /// empty elements and getter failures are skipped.
        /// </summary>
        private XElement SerializeComplexObject(string elementName, object obj)
        {
            var element = new XElement(elementName);
            var properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (var prop in properties)
            {
                if (!prop.CanRead)
                    continue;

                try
                {
                    var value = prop.GetValue(obj);
                    if (value != null)
                    {
                        var propElement = SerializeProperty(prop.Name, value, prop.PropertyType);
                        element.Add(propElement);
                    }
                    else
                    {
                        element.Add(new XElement(prop.Name));
                    }
                }
                catch
                {
                }
            }

            return element;
        }

        /// <summary>
        /// String and Guid keys get a fresh Guid. Int and long keys take the largest existing Id
        /// plus one, soft-deleted entities included because they stay in the list, e.g. Ids 3 and 7
        /// give 8 and an empty list gives 1. Other key types throw NotSupportedException.
        /// </summary>
        protected TId GenerateNewId(List<T> existingEntities)
        {
            if (typeof(TId) == typeof(string))
            {
                return (TId)(object)Guid.NewGuid().ToString();
            }
            else if (typeof(TId) == typeof(Guid))
            {
                return (TId)(object)Guid.NewGuid();
            }
            else if (typeof(TId) == typeof(int))
            {
                int maxId = existingEntities.Any() ? existingEntities.Max(e => Convert.ToInt32(e.Id)) : 0;
                return (TId)(object)(maxId + 1);
            }
            else if (typeof(TId) == typeof(long))
            {
                long maxId = existingEntities.Any() ? existingEntities.Max(e => Convert.ToInt64(e.Id)) : 0;
                return (TId)(object)(maxId + 1);
            }

            throw new NotSupportedException($"ID type {typeof(TId)} is not supported for auto-generation.");
        }

        /// <summary>
        /// An Id equal to default, or an empty string Id, is replaced by a generated one; any other
        /// Id is kept as given and not compared with stored Ids. Both timestamps get the local
        /// time, OnInsert then OnUpsert run, and the entity is appended to the loaded list, which
        /// is the cached list, before one save.
        /// </summary>
        public async Task<T> InsertAsync(T entity)
        {
            var entities = await LoadEntitiesAsync();

            if (EqualityComparer<TId>.Default.Equals(entity.Id, default) ||
                (typeof(TId) == typeof(string) && string.IsNullOrEmpty(entity.Id as string)))
            {
                entity.Id = GenerateNewId(entities);
            }

            entity.Inserted = DateTime.Now;
            entity.Updated = DateTime.Now;
            entity.OnInsert();
            entity.OnUpsert();
            entities.Add(entity);
            await SaveEntitiesAsync(entities);
            return entity;
        }

        public T Insert(T entity)
        {
            return InsertAsync(entity).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Each Id is generated after the previous entity was appended, so an int batch with
        /// current maximum 7 gets 8, 9 and 10. One save covers the batch, and the input list is
        /// returned with its Ids and timestamps filled in.
        /// </summary>
        public async Task<List<T>> InsertManyAsync(List<T> entitiesToInsert)
        {
            var entities = await LoadEntitiesAsync();

            foreach (var entity in entitiesToInsert)
            {
                if (EqualityComparer<TId>.Default.Equals(entity.Id, default) ||
                    (typeof(TId) == typeof(string) && string.IsNullOrEmpty(entity.Id as string)))
                {
                    entity.Id = GenerateNewId(entities);
                }

                entity.Inserted = DateTime.Now;
                entity.Updated = DateTime.Now;
                entity.OnInsert();
                entity.OnUpsert();
                entities.Add(entity);
            }

            await SaveEntitiesAsync(entities);
            return entitiesToInsert;
        }

        public List<T> InsertMany(List<T> entitiesToInsert)
        {
            return InsertManyAsync(entitiesToInsert).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Replaces the stored entity with the matching Id by removing it and appending the given
        /// instance, so the updated entity moves to the end of the list and of the XML. Inserted is
        /// kept from the given instance as it is; OnUpdate then OnUpsert run before saving.
        /// </summary>
        public async Task<T> UpdateAsync(T entity)
        {
            var entities = await LoadEntitiesAsync();
            var existing = entities.FirstOrDefault(e => EqualityComparer<TId>.Default.Equals(e.Id, entity.Id));

            if (existing == null)
            {
                throw new InvalidOperationException($"Entity with ID {entity.Id} not found.");
            }

            entity.Updated = DateTime.Now;
            entity.OnUpdate();
            entity.OnUpsert();
            entities.Remove(existing);
            entities.Add(entity);
            await SaveEntitiesAsync(entities);
            return entity;
        }

        public T Update(T entity)
        {
            return UpdateAsync(entity).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Applies the same replacement as UpdateAsync to each item but skips unknown Ids without
        /// error; one save covers the batch and runs even when nothing matched.
        /// </summary>
        public async Task<List<T>> UpdateManyAsync(List<T> entitiesToUpdate)
        {
            var entities = await LoadEntitiesAsync();

            foreach (var entity in entitiesToUpdate)
            {
                var existing = entities.FirstOrDefault(e => EqualityComparer<TId>.Default.Equals(e.Id, entity.Id));
                if (existing != null)
                {
                    entity.Updated = DateTime.Now;
                    entity.OnUpdate();
                    entity.OnUpsert();
                    entities.Remove(existing);
                    entities.Add(entity);
                }
            }

            await SaveEntitiesAsync(entities);
            return entitiesToUpdate;
        }

        public List<T> UpdateMany(List<T> entitiesToUpdate)
        {
            return UpdateManyAsync(entitiesToUpdate).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The lookup here and the one inside InsertAsync or UpdateAsync take the semaphore
        /// separately, so the choice rests on the state this first load saw.
        /// </summary>
        public async Task<T> UpsertAsync(T entity)
        {
            var entities = await LoadEntitiesAsync();
            var existing = entities.FirstOrDefault(e => EqualityComparer<TId>.Default.Equals(e.Id, entity.Id));

            if (existing == null)
            {
                return await InsertAsync(entity);
            }
            else
            {
                return await UpdateAsync(entity);
            }
        }

        public T Upsert(T entity)
        {
            return UpsertAsync(entity).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Soft delete: the entity stays in the file with Deleted set and a new Updated time.
        /// FindAll, Count without predicate and FullTextSearch skip it by default, while FindById,
        /// Find, FindOne and Count with a predicate still see it. An unknown Id returns false
        /// without saving.
        /// </summary>
        public async Task<bool> DeleteAsync(TId id)
        {
            var entities = await LoadEntitiesAsync();
            var entity = entities.FirstOrDefault(e => EqualityComparer<TId>.Default.Equals(e.Id, id));
            if (entity == null) return false;

            entity.Deleted = true;
            entity.Updated = DateTime.Now;
            entity.OnDelete();
            await SaveEntitiesAsync(entities);
            return true;
        }

        public bool Delete(TId id)
        {
            return DeleteAsync(id).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Removes the entity from the list and the file after OnDelete runs; an unknown Id returns
        /// false without saving.
        /// </summary>
        public async Task<bool> DeletePermanentAsync(TId id)
        {
            var entities = await LoadEntitiesAsync();
            var entity = entities.FirstOrDefault(e => EqualityComparer<TId>.Default.Equals(e.Id, id));
            if (entity == null) return false;

            entity.OnDelete();
            entities.Remove(entity);
            await SaveEntitiesAsync(entities);
            return true;
        }

        public bool DeletePermanent(TId id)
        {
            return DeletePermanentAsync(id).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Compares with the default equality comparer for TId, so string Ids match
        /// case-sensitively.
        /// </summary>
        public async Task<T?> FindByIdAsync(TId id)
        {
            var entities = await LoadEntitiesAsync();
            return entities.FirstOrDefault(e => EqualityComparer<TId>.Default.Equals(e.Id, id));
        }

        public T? FindById(TId id)
        {
            return FindByIdAsync(id).GetAwaiter().GetResult();
        }

        /// <summary>
        /// With includeDeleted the cached list itself is returned, so changes to it change the
        /// cache; otherwise a new filtered list is built.
        /// </summary>
        public async Task<List<T>> FindAllAsync(bool includeDeleted = false)
        {
            var entities = await LoadEntitiesAsync();
            if (includeDeleted) return entities;
            return entities.Where(e => !e.Deleted).ToList();
        }

        public List<T> FindAll(bool includeDeleted = false)
        {
            return FindAllAsync(includeDeleted).GetAwaiter().GetResult();
        }

        /// <summary>
        /// AsQueryable over an in-memory list compiles the expression and runs it in memory;
        /// deleted entities are not filtered out.
        /// </summary>
        public async Task<List<T>> FindAsync(Expression<Func<T, bool>> predicate)
        {
            var entities = await LoadEntitiesAsync();
            return entities.AsQueryable().Where(predicate).ToList();
        }

        public List<T> Find(Expression<Func<T, bool>> predicate)
        {
            return FindAsync(predicate).GetAwaiter().GetResult();
        }

        public async Task<T?> FindOneAsync(Expression<Func<T, bool>> predicate)
        {
            var entities = await LoadEntitiesAsync();
            return entities.AsQueryable().FirstOrDefault(predicate);
        }

        public T? FindOne(Expression<Func<T, bool>> predicate)
        {
            return FindOneAsync(predicate).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Without includeDeleted, entities whose Deleted flag is set are left out of the count.
        /// </summary>
        public async Task<long> CountAsync(bool includeDeleted = false)
        {
            var entities = await LoadEntitiesAsync();
            if (includeDeleted) return entities.Count;
            return entities.Count(e => !e.Deleted);
        }

        public long Count(bool includeDeleted = false)
        {
            return CountAsync(includeDeleted).GetAwaiter().GetResult();
        }

        public async Task<long> CountAsync(Expression<Func<T, bool>> predicate)
        {
            var entities = await LoadEntitiesAsync();
            return entities.AsQueryable().Count(predicate);
        }

        public long Count(Expression<Func<T, bool>> predicate)
        {
            return CountAsync(predicate).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Lowercases the text and splits it on spaces; an entity matches only when every word
        /// occurs somewhere in its lowercased FullTextSearchData, e.g. red car matches data
        /// containing Red Sports Car. Blank text returns every entity that is not deleted.
        /// </summary>
        public async Task<List<T>> FullTextSearchAsync(string searchText)
        {
            var entities = await LoadEntitiesAsync();
            if (string.IsNullOrWhiteSpace(searchText)) return entities.Where(e => !e.Deleted).ToList();

            var searchWords = searchText.ToLower().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return entities.Where(e => !e.Deleted &&
                searchWords.All(word => e.FullTextSearchData.ToLower().Contains(word))).ToList();
        }

        public List<T> FullTextSearch(string searchText)
        {
            return FullTextSearchAsync(searchText).GetAwaiter().GetResult();
        }
    }
}
