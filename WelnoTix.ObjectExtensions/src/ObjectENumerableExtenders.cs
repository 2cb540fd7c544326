/*
 * Compares two objects under a JSON rule set: the constructor deserializes the rules once, and
 * Compare evaluates each rule against both objects, reading values through PropertyResolver's
 * dotted paths and returning one ComparisonResult per rule. Equality rules compare two values,
 * ValueMap rules also accept listed value pairs, and Conditional rules test conditions on either
 * object and compare the outcome with an expected result. Mixed values are matched numerically
 * when both convert to decimal and as ordinal text otherwise.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WelnoTix.ObjectExtensions
{
    public class RuleSet
    {
        [JsonPropertyName("rules")]
        public List<ComparisonRule> Rules { get; set; } = new();
    }

    /// <summary>
    /// Which fields matter depends on Type: Left and Right name paths for Equality and ValueMap,
    /// IgnoreCase and Trim only act when both values are strings, Mappings serve ValueMap, and
    /// Conditions, Logic and Result serve Conditional.
    /// </summary>
    public class ComparisonRule
    {
        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("type")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public RuleType Type { get; set; }

        [JsonPropertyName("left")]
        public string Left { get; set; } = null!;

        [JsonPropertyName("right")]
        public string Right { get; set; } = null!;

        // Equality
        [JsonPropertyName("ignoreCase")]
        public bool IgnoreCase { get; set; }

        [JsonPropertyName("trim")]
        public bool Trim { get; set; }

        // ValueMap
        [JsonPropertyName("mappings")]
        public List<ValueMapping>? Mappings { get; set; }

        // Conditional
        [JsonPropertyName("conditions")]
        public List<Condition>? Conditions { get; set; }

        [JsonPropertyName("logic")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public LogicOperator Logic { get; set; } = LogicOperator.And;

        /// <summary>
        /// "equal" in any case means the conditions are expected to hold; any other text expects
        /// them to fail.
        /// </summary>
        [JsonPropertyName("result")]
        public string Result { get; set; } = "equal";
    }

    /// <summary>
    /// Values stay raw JsonElements and are converted through JsonToObject on every evaluation.
    /// </summary>
    public class ValueMapping
    {
        [JsonPropertyName("leftValue")]
        public JsonElement LeftValue { get; set; }

        [JsonPropertyName("rightValue")]
        public JsonElement RightValue { get; set; }
    }

    /// <summary>
    /// Source "left" in any case selects the first compared object; every other text selects the
    /// second.
    /// </summary>
    public class Condition
    {
        [JsonPropertyName("source")]
        public string Source { get; set; } = "left";

        [JsonPropertyName("property")]
        public string Property { get; set; } = string.Empty;

        [JsonPropertyName("operator")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ConditionOperator Operator { get; set; }

        [JsonPropertyName("value")]
        public JsonElement? Value { get; set; }
    }

    public class ComparedProperty
    {
        public string RuleName { get; set; } = string.Empty;
        public string LeftPath { get; set; } = string.Empty;
        public string RightPath { get; set; } = string.Empty;
        public object? LeftValue { get; set; }
        public object? RightValue { get; set; }
        public bool AreEqual { get; set; }

        public override string ToString() =>
            $"[{(AreEqual ? "=" : "≠")}] {RuleName}: {LeftValue} | {RightValue}";
    }

    public class ObjectComparer
    
    {
        public static ObjectComparer FromFile(string path) =>
            new(File.ReadAllText(path));

        /// <summary>
        /// ToList runs every rule here, so an unknown rule type throws NotSupportedException and a
        /// missing property throws ArgumentException from Compare itself.
        /// </summary>
        public List<ComparisonResult> Compare(object objectOne, object objectTwo)
        {
            return _ruleSet.Rules.Select(rule => rule.Type switch
            {
                RuleType.Equality => EvaluateEquality(objectOne, objectTwo, rule),
                RuleType.ValueMap => EvaluateValueMap(objectOne, objectTwo, rule),
                RuleType.Conditional => EvaluateConditional(objectOne, objectTwo, rule),
                _ => throw new NotSupportedException($"Unbekannter Rule-Typ: {rule.Type}")
            }).ToList();
        }
        private readonly RuleSet _ruleSet;

        public ObjectComparer(string rulesJson)
        {
            // JSON keys match in any case; a literal null document gives null and becomes an
            // ArgumentException, while malformed JSON throws from the deserializer.
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            _ruleSet = JsonSerializer.Deserialize<RuleSet>(rulesJson, options)
                       ?? throw new ArgumentException("Ungültiges Rules-JSON");
        }

        private static ComparisonResult EvaluateEquality(object left, object right, ComparisonRule rule)
        {
            var lv = PropertyResolver.GetValue(left, rule.Left);
            var rv = PropertyResolver.GetValue(right, rule.Right);

            bool equal;
            string? comment = null;

            // The string branch is taken only when both values are strings; Trim applies before
            // comparing, so " Ab" and "ab" are equal with both Trim and IgnoreCase set.
            if (lv is string ls && rv is string rs)
            {
                if (rule.Trim)
                {
                    ls = ls.Trim();
                    rs = rs.Trim();
                }

                equal = rule.IgnoreCase
                    ? string.Equals(ls, rs, StringComparison.OrdinalIgnoreCase)
                    : string.Equals(ls, rs, StringComparison.Ordinal);

                if (!equal)
                    comment = $"'{ls}' ≠ '{rs}'";
            }
            else
            {
                equal = ValuesEqual(lv, rv);
                if (!equal)
                    comment = $"{lv} ≠ {rv}";
            }

            // The result is named after the left path.
            return Build(rule.Left, equal, comment);
        }

        private static ComparisonResult EvaluateValueMap(object left, object right, ComparisonRule rule)
        {
            var lv = PropertyResolver.GetValue(left, rule.Left);
            var rv = PropertyResolver.GetValue(right, rule.Right);

            // A mapping hits only when both sides match the same pair: with leftValue "M" and
            // rightValue 1, values "M" and 1 hit. Without mappings only the direct comparison
            // decides.
            var mappingHit = (rule.Mappings ?? new ())
                .Any(m =>
                    ValuesEqual(lv, JsonToObject(m.LeftValue)) &&
                    ValuesEqual(rv, JsonToObject(m.RightValue)));

            // Fallback auf 1:1-Vergleich falls kein Mapping greift
            var equal = mappingHit || ValuesEqual(lv, rv);

            var comment = mappingHit
                ? $"via Mapping: {lv} ↔ {rv}"
                : $"{lv} ≠ {rv}";

            return Build(rule.Left, equal, comment);
        }

        private static ComparisonResult EvaluateConditional(object left, object right, ComparisonRule rule)
        {
            var conditions = rule.Conditions ?? new ();

            // Every condition is evaluated before combining, so a missing property throws even
            // when an earlier result already settles And or Or.
            var idResults = conditions.Select(c =>
            {
                var selectedObject = c.Source.Equals("left", StringComparison.OrdinalIgnoreCase)
                    ? left
                    : right;

                var value = PropertyResolver.GetValue(selectedObject, c.Property);
                return EvaluateCondition(value, c);
            }).ToList();

            // Logic-Verknüpfung📦
            bool conditionResult = rule.Logic == LogicOperator.And
                ? idResults.All(r => r)
                : idResults.Any(r => r);

            // Gleichheit
            bool expect = rule.Result.Equals("equal", StringComparison.OrdinalIgnoreCase);
            // Equal means the outcome matched the expectation: with Result "notequal" and
            // conditions holding, equal is false.
            bool equal = conditionResult == expect;

            // Only left-source properties are listed; if every condition reads the right object
            // the name is empty.
            var propName = string.Join(", ",
                conditions.Where(c => c.Source.Equals("left", StringComparison.OrdinalIgnoreCase))
                          .Select(c => c.Property));

            var comment = conditionResult
                ? $"Bedingung erfüllt ({rule.Logic})"
                : $"Bedingung nicht erfüllt ({rule.Logic})";

            return Build(propName, equal, comment);
        }

        /// <summary>
        /// Contains works on ToString text and is false for a null value; with no target it
        /// searches for "", which any non-null value contains. Unlisted operators give false.
        /// </summary>
        private static bool EvaluateCondition(object? value, Condition condition)
        {
            var target = condition.Value.HasValue
                ? JsonToObject(condition.Value.Value)
                : null;

            return condition.Operator switch
            {
                ConditionOperator.Equals => ValuesEqual(value, target),
                ConditionOperator.NotEquals => !ValuesEqual(value, target),
                ConditionOperator.IsNull => value is null,
                ConditionOperator.IsNotNull => value is not null,
                ConditionOperator.Contains => value?.ToString()?.Contains(target?.ToString() ?? "") == true,
                ConditionOperator.GreaterThan => NumericCompare(value, target) > 0,
                ConditionOperator.LessThan => NumericCompare(value, target) < 0,
                _ => false
            };
        }
        /// <summary>
        /// Both values converting to decimal are compared as numbers, so int 1, decimal 1.0 and the
        /// string "1" are all equal; otherwise their ToString texts are compared ordinally.
        /// </summary>
        private static bool ValuesEqual(object? a, object? b)
        {
            if (a is null && b is null) return true;
            if (a is null || b is null) return false;

            // Numerisch-tolerant (z.B. int 1 == decimal 1)
            if (TryToDecimal(a, out var da) && TryToDecimal(b, out var db))
                return da == db;

            return string.Equals(a.ToString(), b.ToString(), StringComparison.Ordinal);
        }
        /// <summary>
        /// Convert.ToDecimal turns null into 0, so a null value compares as 0 against a number,
        /// e.g. null GreaterThan -1 is true.
        /// </summary>
        private static int NumericCompare(object? a, object? b)
        {
            if (TryToDecimal(a, out var da) && TryToDecimal(b, out var db))
                return da.CompareTo(db);

            return string.Compare(a?.ToString(), b?.ToString(), StringComparison.Ordinal);
        }
        /// <summary>
        /// Strings are parsed with the current culture; unconvertible or out-of-range values land
        /// in the catch and report false.
        /// </summary>
        private static bool TryToDecimal(object? v, out decimal result)
        {
            try { result = Convert.ToDecimal(v); return true; }
            catch { result = default; return false; }
        }
        /// <summary>
        /// Whole numbers become long and others double, e.g. 3 gives 3L and 3.5 gives 3.5; arrays
        /// and objects are kept as their raw JSON text.
        /// </summary>
        private static object? JsonToObject(JsonElement e) => e.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Null => null,
            JsonValueKind.Number => e.TryGetInt64(out var l) ? (object)l : e.GetDouble(),
            JsonValueKind.String => e.GetString(),
            _ => e.GetRawText()
        };

        private static ComparisonResult Build(string propertyName, bool equal, string? comment) =>
            new() { PropertyName = propertyName, Equal = equal, Comment = comment };
    }

    /// <summary>
    /// ToString renders e.g. "[≠] Email.Address ('a' ≠ 'b')", omitting the parentheses when Comment
    /// is null.
    /// </summary>
    public class ComparisonResult
    {
        public string PropertyName { get; set; } = string.Empty;
        public bool Equal { get; set; }
        public string? Comment { get; set; }

        public override string ToString() =>
            $"[{(Equal ? "=" : "≠")}] {PropertyName}{(Comment is null ? "" : " (" + Comment + ")")}";
    }

}
