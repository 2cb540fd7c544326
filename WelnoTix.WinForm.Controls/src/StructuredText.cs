using System.Text.Json;
using System.Xml;
using System.Xml.Linq;
using WelnoTix.ObjectExtensions;

namespace WelnoTix.WinForm.Controls
{
    /// <summary>
    /// Recognises, checks and formats XML and JSON texts for EditTextBox and the code editors.
    /// </summary>
    public static class StructuredText
    {
        /// <summary>Object or array text that parses as JSON (see <see cref="StringExtensions.IsJson"/>).</summary>
        public static bool IsJson(string text)
        {
            return (text ?? "").IsJson();
        }

        /// <summary>Text that starts with '&lt;' and parses as a well-formed XML document.</summary>
        public static bool IsXml(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || !text.TrimStart().StartsWith("<"))
            {
                return false;
            }
            return Check(text, StructuredTextKind.Xml, out _, out _, out _);
        }

        /// <summary>
        /// Checks the text. On an error, message, line and column (both 1-based, 0 when unknown)
        /// tell where the parser stopped.
        /// </summary>
        public static bool Check(string text, StructuredTextKind kind, out string message, out int line, out int column)
        {
            message = "";
            line = 0;
            column = 0;
            try
            {
                if (kind == StructuredTextKind.Json)
                {
                    using (JsonDocument.Parse(text ?? "", new JsonDocumentOptions { AllowTrailingCommas = false }))
                    {
                    }
                }
                else
                {
                    var doc = new XmlDocument { XmlResolver = null };
                    doc.LoadXml(text ?? "");
                }
                return true;
            }
            catch (JsonException ex)
            {
                message = ex.Message;
                line = (int)(ex.LineNumber ?? -1) + 1;
                column = (int)(ex.BytePositionInLine ?? -1) + 1;
                return false;
            }
            catch (XmlException ex)
            {
                message = ex.Message;
                line = ex.LineNumber;
                column = ex.LinePosition;
                return false;
            }
        }

        /// <summary>Indents the text; text that does not parse comes back unchanged.</summary>
        public static string Format(string text, StructuredTextKind kind)
        {
            if (!Check(text, kind, out _, out _, out _))
            {
                return text;
            }
            if (kind == StructuredTextKind.Json)
            {
                return TextTools.NormalizeLineBreaks(text.ToReadableJson());
            }
            // XDocument keeps a declaration only when the text has one.
            var doc = XDocument.Parse(text);
            var body = doc.ToString();
            return TextTools.NormalizeLineBreaks(doc.Declaration != null ? doc.Declaration + "\n" + body : body);
        }
    }
}
