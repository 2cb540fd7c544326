using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace WelnoTix.ObjectExtensions
{
	public static class XmlFunctions
	{
		/// <summary>
		/// Produces C# source text; nested elements become nested classes inside the root class.
		/// </summary>
		public static string ConvertXmlToClass(string xml)
		{
			var rootElement = XElement.Parse(xml);
			var classBuilder = new StringBuilder();

			classBuilder.AppendLine("using System;");
			classBuilder.AppendLine("using System.Collections.Generic;");
			classBuilder.AppendLine();
			classBuilder.AppendLine($"public class {ToPascalCase(rootElement.Name.LocalName)}");
			classBuilder.AppendLine("{");

			ProcessAttributes(rootElement, classBuilder, "    ");
			ProcessElements(rootElement, classBuilder, "    ");

			classBuilder.AppendLine("}");
			return classBuilder.ToString();
		}

		private static void ProcessAttributes(XElement element, StringBuilder classBuilder, string indent)
		{
			foreach (var attribute in element.Attributes())
			{
				string propertyName = ToPascalCase(attribute.Name.LocalName);
				string propertyType = InferType(attribute.Value);
				classBuilder.AppendLine($"{indent}public {propertyType} {propertyName} {{ get; set; }}");
			}
		}

		private static void ProcessElements(XElement parent, StringBuilder classBuilder, string indent)
		{
			// Repeated sibling names are grouped, so two or more elements with one name become one
			// List property.
			var elementGroups = parent.Elements().GroupBy(e => e.Name.LocalName);

			foreach (var group in elementGroups)
			{
				string propertyName = ToPascalCase(group.Key);

				// A list's item shape is taken only from the first element of the group;
				// attributes or children seen only in later elements are not generated.
				if (group.Count() > 1)
				{
					// Es gibt mehrere Elemente mit diesem Namen - behandle es als List
					if (group.First().Elements().Any() || group.First().Attributes().Any())
					{
						classBuilder.AppendLine($"{indent}public List<{propertyName}Item> {propertyName} {{ get; set; }} = new List<{propertyName}Item>();");
						classBuilder.AppendLine();
						classBuilder.AppendLine($"{indent}public class {propertyName}Item");
						classBuilder.AppendLine($"{indent}{{");
						ProcessAttributes(group.First(), classBuilder, indent + "    ");
						ProcessElements(group.First(), classBuilder, indent + "    ");
						classBuilder.AppendLine($"{indent}}}");
					}
					else
					{
						// Einfacher Listentyp ohne Unterelemente oder Attribute
						string listType = InferType(group.First().Value);
						classBuilder.AppendLine($"{indent}public List<{listType}> {propertyName} {{ get; set; }} = new List<{listType}>();");
					}
				}
				else
				{
					// Einzelnes Element
					var element = group.First();
					if (element.Elements().Any() || element.Attributes().Any())
					{
						classBuilder.AppendLine($"{indent}public {propertyName}Class {propertyName} {{ get; set; }}");
						classBuilder.AppendLine();
						classBuilder.AppendLine($"{indent}public class {propertyName}Class");
						classBuilder.AppendLine($"{indent}{{");
						ProcessAttributes(element, classBuilder, indent + "    ");
						ProcessElements(element, classBuilder, indent + "    ");
						classBuilder.AppendLine($"{indent}}}");
					}
					else
					{
						// Einfacher Typ ohne Unterelemente oder Attribute
						string propertyType = InferType(element.Value);
						classBuilder.AppendLine($"{indent}public {propertyType} {propertyName} {{ get; set; }}");
					}
				}
			}
		}

		/// <summary>
		/// Order matters: "1" becomes int before double, and "true" only reaches bool because it
		/// fails both number parses.
		/// </summary>
		private static string InferType(string value)
		{
			// Values are parsed with the current culture, so the inferred type can differ between
			// machines.
			if (int.TryParse(value, out _))
			{
				return "int";
			}
			else if (double.TryParse(value, out _))
			{
				return "double";
			}
			else if (bool.TryParse(value, out _))
			{
				return "bool";
			}
			else if (DateTime.TryParse(value, out _))
			{
				return "DateTime";
			}
			else
			{
				return "string";
			}
		}

		public static object CreateInstanceFromXml(string xml, string typeName)
		{
			// Ermittelt den Typ basierend auf dem Typnamen
			var type = Type.GetType(typeName);

			// Parsen des XML-Strings
			var rootElement = XElement.Parse(xml);

			// Erstellen einer Instanz des Typs und Zuweisen der Werte aus dem XML
			return CreateObject(rootElement, type);
		}

		private static object CreateObject(XElement element, Type type)
		{
			// Erstelle eine Instanz des Typs
			var instance = Activator.CreateInstance(type);

			// Zuweisen der Attributwerte
			foreach (var attribute in element.Attributes())
			{
				// Names map only by capitalising the first letter, so "first-name" looks for a
				// property "First-name" and is skipped.
				var propertyInfo = type.GetProperty(ToPascalCase(attribute.Name.LocalName));
				if (propertyInfo != null)
				{
					try
					{
						var value = ConvertValue(attribute.Value, propertyInfo.PropertyType);
						propertyInfo.SetValue(instance, value);
					}
					catch
					{
						// The original exception is dropped; only the property and type names
						// reach the caller.
						throw new Exception($"Conversion {propertyInfo.Name} in {propertyInfo.DeclaringType} failed");
					}
				}
			}

			// Zuweisen der Elementwerte
			foreach (var subElement in element.Elements())
			{
				var propertyInfo = type.GetProperty(ToPascalCase(subElement.Name.LocalName));
				if (propertyInfo != null)
				{
					// Only List<T> is treated as a collection; class items are built with
					// CreateObject and simple items such as int or string with
					// ConvertValue.
					if (propertyInfo.PropertyType.IsGenericType && propertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
					{
						// Behandlungv von Listen
						var listElementType = propertyInfo.PropertyType.GetGenericArguments()[0];
						var listType = typeof(List<>).MakeGenericType(listElementType);
						var listInstance = Activator.CreateInstance(listType);
						var addMethod = listType.GetMethod("Add");

						// Every repeated sibling is read each time one of them is met, so the list
						// is rebuilt once per element and the last build wins.
						foreach (var listItemElement in element.Elements(subElement.Name))
						{
							var listItemInstance = listElementType.IsClass && listElementType != typeof(string)
								? CreateObject(listItemElement, listElementType)
								: ConvertValue(listItemElement.Value, listElementType);
							addMethod.Invoke(listInstance, new[] { listItemInstance });
						}

						propertyInfo.SetValue(instance, listInstance);
					}
					else if (propertyInfo.PropertyType.IsClass && propertyInfo.PropertyType != typeof(string))
					{
						// Behandlung von komplexen Typen (Klassen)
						var subObjectInstance = CreateObject(subElement, propertyInfo.PropertyType);
						propertyInfo.SetValue(instance, subObjectInstance);
					}
					else
					{
						try
						{
							var value = ConvertValue(subElement.Value, propertyInfo.PropertyType);
							propertyInfo.SetValue(instance, value);
						}
						catch
						{
							throw new Exception($"Conversion {propertyInfo.Name} in {propertyInfo.DeclaringType} failed");
						}
					}
				}
			}

			return instance;
		}

		private static object ConvertValue(string value, Type targetType)
		{
			try
			{
				if (targetType == typeof(int))
				{
					return int.Parse(value);
				}
				if (targetType == typeof(long))
				{
					return long.Parse(value);
				}
				else if (targetType == typeof(double))
				{
					return double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
				}
				else if (targetType == typeof(bool))
				{
					return bool.Parse(value);
				}
				else if (targetType == typeof(DateTime))
				{
					// Only DateTime maps empty text to a default; empty input for int, long,
					// double or bool throws.
					return value == "" ? DateTime.MinValue : DateTime.Parse(value);
				}
				else
				{
					// Any other type, including enums and decimal, gets the raw string, which
					// makes SetValue throw if the property is not a string.
					return value;
				}
			}
			catch
			{
				throw;
			}
		}

		private static string ToPascalCase(string input)
		{
			if (string.IsNullOrEmpty(input))
				return input;

			// Only the first character is changed; "my_tag" becomes "My_tag".
			return char.ToUpper(input[0]) + input.Substring(1);
		}

		public static string ExtractXmlData(string xml, string tagName)
		{
			try
			{
				// Parsen des XML-Strings
				XDocument doc = XDocument.Parse(xml);

				// Suchen nach dem angegebenen Node im gesamten XML-Dokument
				var targetNode = doc.Descendants(tagName).FirstOrDefault();

				if (targetNode != null)
				{
					// Rückgabe des gesamten XML-Strings des gefundenen Nodes
					return targetNode.ToString();
				}

				// Not finding the node or failing to parse returns message text instead of XML, so
				// callers cannot tell the difference by type.
				return $"Node '{tagName}' nicht gefunden.";
			}
			catch (Exception ex)
			{
				return $"Fehler beim Parsen des XML: {ex.Message}";
			}
		}

		public static List<XElement> GetXmlList(string xml, string listName, string nodeName)
		{
			try
			{
				// If the list node is missing, the message text from ExtractXmlData fails to parse
				// and the catch returns an empty list.
				xml = ExtractXmlData(xml, listName);
				// Parsen des XML-Strings
				XDocument doc = XDocument.Parse(xml);

				// Erstellen einer Liste für die Rückgabe
				List<XElement> nodeList = new List<XElement>();

				// Suchen und Hinzufügen aller genannten Nodes in die Liste
				nodeList.AddRange(doc.Descendants(nodeName));

				return nodeList;
			}
			catch (Exception ex)
			{
				// Fehlerbehandlung
				Console.WriteLine($"Fehler beim Parsen des XML: {ex.Message}");
				return new List<XElement>();
			}
		}

		private static string SanitizePropertyName(string name)
		{
			// Keeps only letters and digits and prefixes "_" when a digit comes first, e.g. "1-st"
			// becomes "_1st"; all-symbol input gives an empty string.
			string sanitized = new string(name.Where(c => char.IsLetterOrDigit(c)).ToArray());
			if (sanitized.Length > 0 && char.IsDigit(sanitized[0]))
				sanitized = "_" + sanitized;
			return sanitized;
		}

		public static string FormatXML(string input)
		{
			// Null or empty input is returned as is.
			if (string.IsNullOrEmpty(input))
				return input;

			try
			{
				// Erstellen eines XmlDocument-Objekts und Laden des übergebenen Strings
				var doc = new System.Xml.XmlDocument();
				doc.LoadXml(input);

				// Erstellen eines StringBuilders zur Rückgabe des formatierten XML
				var sb = new StringBuilder();

				// Erstellen eines XmlWriter mit den gewünschten Formatierungseinstellungen
				var settings = new System.Xml.XmlWriterSettings
				{
					Indent = true,
					IndentChars = "  ", // Zwei Leerzeichen für Einrückung
					NewLineChars = Environment.NewLine, // Zeilenumbrüche entsprechend der Umgebung
					NewLineHandling = System.Xml.NewLineHandling.Replace
				};

				// The writer must be disposed before sb is read, or buffered output is lost.
				using (var writer = System.Xml.XmlWriter.Create(sb, settings))
				{
					// Speichern des XmlDocument-Objekts mit den Formatierungseinstellungen in den XmlWriter
					doc.Save(writer);
				}

				// Rückgabe des formatierten XML-Strings
				return sb.ToString();
			}
			catch (System.Xml.XmlException)
			{
				// Wenn der String nicht als gültiges XML geparst werden kann, wird der ursprüngliche String zurückgegeben
				return input;
			}
		}




	}
}
