/*
 * Holds a named group of variable lines and derives one display caption per line. Lines are taken
 * in ascending Priority order, so the captions and GetOrderedLines match by index.
 */
using WelnoTix.Attributes;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace WelnoTix.ObjectExtensions
{
    public class RepeatedVariable
    {
        public string Name { get; set; } = "";

        [ExcludeFromListView]
        public List<RepeatedVariableLine> Lines { get; set; } = new List<RepeatedVariableLine>();
        public List<Variable> Variables { get; set; } = new List<Variable>();
        public string SeperationString { get; set; } = "";

        public string CommonVariables { get; set; } = "";

        public string CaptionVariable { get; set; } = "";
        /// <summary>
        /// OrderBy is stable, so lines with equal Priority keep their list order.
        /// </summary>
        public List<RepeatedVariableLine> GetOrderedLines() => Lines.OrderBy(l => l.Priority).ToList();

        /// <summary>
        /// Uses the line's CaptionVariable value when it is not blank, then "Name: Value" of the
        /// line's first non-blank variable, and otherwise "Zeile n" with n one-based in sorted
        /// order. For example, an empty line with Priority 1 placed before one with Priority 2 gets
        /// "Zeile 1".
        /// </summary>
        public List<string> GetLineCaptions()
        {
            return GetOrderedLines()
                .Select((x, i) =>
                {
                    if (!string.IsNullOrEmpty(CaptionVariable))
                    {
                        var cap = x.Variables.FirstOrDefault(v => v.Name == CaptionVariable)?.Value;
                        if (!string.IsNullOrWhiteSpace(cap))
                            return cap;
                    }
                    var preview = x.Variables.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v.Value));
                    return preview != null ? preview.Name + ": " + preview.Value : $"Zeile {i + 1}";
                })
                .ToList();
        }
    }
}
