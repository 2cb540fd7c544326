/*
 * Helpers for turning objects and text into other forms: indented JSON output, CSV rows into typed
 * objects through column-name attributes, regex scans and renames over class source text,
 * splitting a dotted name at its last dot, finding types by attribute name, and cloning through a
 * JSON round trip with the Id reset. ToReadableJson uses Newtonsoft.Json, while
 * TransformPropertyNames and Clone use System.Text.Json.
 */
using WelnoTix.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace WelnoTix.ObjectExtensions
{
    public static class ObjectExtenders
    {
        /// <summary>
        /// Never throws: null gives "null", a string holding JSON is re-indented, any other string
        /// comes back as a quoted JSON string, e.g. abc gives "abc", and failures return the error
        /// text.
        /// </summary>
        public static string ToReadableJson(this object obj)
        {
            try
            {
                if (obj == null)
                {
                    return "null";
                }

                // Wenn das Objekt ein String ist, versuchen wir, ihn zu deserialisieren
                if (obj is string jsonString)
                {
                    try
                    {
                        var tempObject = JToken.Parse(jsonString);
                        return tempObject.ToString(Formatting.Indented);
                    }
                    catch (JsonReaderException)
                    {
                        return JsonConvert.SerializeObject(jsonString, Formatting.Indented);
                    }
                }

                return JsonConvert.SerializeObject(obj, Formatting.Indented);
            }
            catch (Exception ex)
            {
                return "Fehler beim Konvertieren des Objekts in JSON: " + ex.Message;
            }
        }

        /// <summary>
        /// The first line is the header and each later line becomes one instance; only columns
        /// claimed by a CsvColumNameAttribute are set, other columns are ignored, and an empty file
        /// gives an empty list.
        /// </summary>
        public static List<object> CsvToObjectList(string filePath, Type type, char delimiter = ';')
        {
            var objectList = new List<object>();
            var lines = File.ReadAllLines(filePath);

            if (lines.Length == 0) return objectList;

            var headers = lines[0].Split(delimiter);
            var propertyMap = CreatePropertyMap(type, headers);

            for (int i = 1; i < lines.Length; i++)
            {
                var values = lines[i].Split(delimiter);
                // Requires a public parameterless constructor on the type.
                var obj = Activator.CreateInstance(type);

                for (int j = 0; j < headers.Length; j++)
                {
                    if (propertyMap.TryGetValue(headers[j], out var prop))
                    {
                        try
                        {
                            // A row with fewer fields than headers throws IndexOutOfRange; only
                            // unreadable cell text is caught per cell. Nullable properties take
                            // their underlying type, enums their member name or number. Quoted
                            // delimiters are not handled.
                            var target = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                            var value = target.IsEnum ? Enum.Parse(target, values[j]) : Convert.ChangeType(values[j], target);
                            prop.SetValue(obj, value);
                        }
                        catch (Exception ex) when (ex is FormatException or ArgumentException)
                        {
                            Console.WriteLine($"Konvertierungsfehler für Spalte {headers[j]} in Zeile {i + 1}");
                        }
                    }
                }

                objectList.Add(obj);
            }
            return objectList;
        }

        /// <summary>
        /// Keys are attribute column names that appear in the header exactly, case-sensitive and
        /// untrimmed; when two properties claim one name, the later one wins.
        /// </summary>
        private static Dictionary<string, PropertyInfo> CreatePropertyMap(Type type, string[] headers)
        {
            var propertyMap = new Dictionary<string, PropertyInfo>();
            var props = type.GetProperties();

            foreach (var prop in props)
            {
                var attribute = prop.GetCustomAttribute<CsvColumNameAttribute>();
                if (attribute != null && headers.Contains(attribute.ColumnName))
                {
                    propertyMap[attribute.ColumnName] = prop;
                }
            }

            return propertyMap;
        }

        /// <summary>
        /// Finds public auto-properties by regex and, when a class of the property's type is
        /// defined in the same text, adds "Prop.Nested" names recursively. The class body match
        /// stops at the first '}' followed by only whitespace and another '}'.
        /// </summary>
        public static List<string> ExtractPropertyNames(string classCode)
        {
            List<string> propertyNames = new List<string>();

            // Regulärer Ausdruck für Auto-Properties, angepasst für { get; }
            string autoPropertyPattern = @"public\s+(?:\w+(?:<.*?>)?(?:\[\])?)\s+(\w+)\s*{\s*get\s*;.*?}";
            // Group 1 captures the name from text like "public List<int> Ids { get; set; }",
            // giving "Ids"; the lazy ".*?}" ends the match at the first closing brace.
            MatchCollection autoPropertyMatches = Regex.Matches(classCode, autoPropertyPattern, RegexOptions.Singleline);

            foreach (Match match in autoPropertyMatches)
            {
                string propertyName = match.Groups[1].Value;
                propertyNames.Add(propertyName);

                // Regulärer Ausdruck für verschachtelte Objekte
                string nestedObjectPattern = @"public\s+(\w+)";
                // Only the first word after public is taken, so "List<Address>" yields "List" and
                // a generic property finds no nested class.
                Match nestedMatch = Regex.Match(match.Value, nestedObjectPattern);

                if (nestedMatch.Success)
                {
                    string nestedTypeName = nestedMatch.Groups[1].Value;
                    string nestedClassPattern = @"public\s+class\s+" + nestedTypeName + @"\s*{(.*?})\s*}";
                    Match nestedClassMatch = Regex.Match(classCode, nestedClassPattern, RegexOptions.Singleline);

                    // For "public Address Home { get; set; }" with a class Address holding Street
                    // in the same text, "Home.Street" is added after "Home".
                    if (nestedClassMatch.Success)
                    {
                        List<string> nestedPropertyNames = ExtractPropertyNames(nestedClassMatch.Groups[1].Value);
                        foreach (var nestedPropertyName in nestedPropertyNames)
                        {
                            propertyNames.Add($"{propertyName}.{nestedPropertyName}");
                        }
                    }
                }
            }

            return propertyNames;
        }

        /// <summary>
        /// Splits at the last dot into a single-entry dictionary: "My.App.Customer" gives key
        /// "My.App" and value "Customer".
        /// </summary>
        public static Dictionary<string, string> SplitAssemblyAndName(string assemblyQualifiedName)
        {
            if (string.IsNullOrEmpty(assemblyQualifiedName))
            {
                throw new ArgumentException("Der assemblyQualifiedName darf nicht null oder leer sein.", nameof(assemblyQualifiedName));
            }

            var result = new Dictionary<string, string>();

            // Suche nach dem letzten Punkt im String
            int lastDotIndex = assemblyQualifiedName.LastIndexOf('.');

            if (lastDotIndex == -1 || lastDotIndex == assemblyQualifiedName.Length - 1)
            {
                throw new ArgumentException("Der assemblyQualifiedName muss mindestens einen Punkt enthalten und darf nicht mit einem Punkt enden.", nameof(assemblyQualifiedName));
            }

            // Teile den String an der Stelle des letzten Punktes
            var assemblyName = assemblyQualifiedName.Substring(0, lastDotIndex);
            var className = assemblyQualifiedName.Substring(lastDotIndex + 1);

            // Füge die Ergebnisse zum Dictionary hinzu
            result.Add(assemblyName, className);

            return result;
        }

        /// <summary>
        /// Any failure, including the ArgumentException from the split, is rethrown as a new
        /// ArgumentException without the inner exception.
        /// </summary>
        public static string GetAssemblyName(string assemblyQualifiedName)
        {
            try
            {
                var output = SplitAssemblyAndName(assemblyQualifiedName).First();

                return output.Key;
            }
            catch (Exception)
            {
                throw new ArgumentException("Der AssamblyName konnte nicht ermittelt werden", nameof(assemblyQualifiedName));
            }
        }

        /// <summary>
        /// Expects {"PropertyNames":[{"original":..,"translated":..}]} and applies each pair to the
        /// output of the previous one, so later pairs also see earlier replacements.
        /// </summary>
        public static string TransformPropertyNames(string classCode, string json)
        {
            try
            {
                using var doc = JsonDocument.Parse(json);

                var propertyNames = doc.RootElement.GetProperty("PropertyNames");

                foreach (var prop in propertyNames.EnumerateArray())
                {
                    string? originalName = prop.GetProperty("original").GetString();
                    string? newName = prop.GetProperty("translated").GetString();

                    // Whole-word matches not directly next to a double quote are replaced:
                    // renaming Name changes "Name {" but leaves "\"Name\"" and "FullName" alone.
                    classCode = Regex.Replace(classCode, @"(?<![""])(?<!\w)(" + Regex.Escape(originalName) + @")(?!\w)(?![""])", newName);
                }

                return classCode;
            }
            catch (System.Text.Json.JsonException ex)
            {
                throw new ArgumentException("Ungültiges JSON-Format", nameof(json), ex);
            }
            catch (Exception ex)
            {
                // A missing key or null name lands here and is wrapped in a general Exception.
                throw new Exception("Fehler bei der Transformation der Property-Namen", ex);
            }
        }

        /// <summary>
        /// The attribute's type name must match exactly, e.g. "ObsoleteAttribute" rather than
        /// "Obsolete", and only the assembly of the calling method is searched.
        /// </summary>
        public static List<Type> GetClassesWithAttribute(string attributeName)
        {
            Assembly assembly = Assembly.GetCallingAssembly();
            return assembly.GetTypes()
                           .Where(t => t.GetCustomAttributes().Any(attr => attr.GetType().Name == attributeName))
                           .ToList();
        }

        /// <summary>
        /// Serializes and deserializes with the runtime type, so the copy holds what
        /// System.Text.Json round-trips; an Id property of any case is then reset: Customer { Id =
        /// 5, Name = "A" } copies to Id 0, Name "A".
        /// </summary>
        public static T? Clone<T>(this T? obj) where T : class
        {
            if (obj is null)
                return null;

            var objectType = obj.GetType();
            var json = System.Text.Json.JsonSerializer.Serialize(obj);
            var copy = System.Text.Json.JsonSerializer.Deserialize(json, objectType);

            var idProp = obj.GetType()
                .GetProperties()
                .FirstOrDefault(p => p.Name.Equals("Id", StringComparison.OrdinalIgnoreCase));

            if (idProp is not null && idProp.CanWrite)
            {
                var idPropType = idProp.PropertyType;
                // Nullable ids are checked by their underlying type, so an int? Id becomes 0
                // rather than null.
                var underlyingType = Nullable.GetUnderlyingType(idPropType) ?? idPropType;

                if (idPropType == typeof(string))
                    idProp.SetValue(copy, string.Empty);
                else if (underlyingType == typeof(int))
                    idProp.SetValue(copy, 0);
                else if (underlyingType == typeof(long))
                    idProp.SetValue(copy, 0L);
                else if (underlyingType == typeof(Guid))
                    idProp.SetValue(copy, Guid.Empty);
                else if (underlyingType == typeof(short))
                    idProp.SetValue(copy, (short)0);
                else if (underlyingType == typeof(byte))
                    idProp.SetValue(copy, (byte)0);
                else if (idPropType.IsValueType)
                    idProp.SetValue(copy, Activator.CreateInstance(idPropType));
                else
                    idProp.SetValue(copy, null);
            }

            return copy as T;
        }

    }
}
