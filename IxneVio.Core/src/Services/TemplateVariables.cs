/*
 * Finds and fills {{Name}} placeholders in mail templates, where the text between {{BEGIN:Block}}
 * and its END marker forms a block that is repeated once per data line. Blocks scans for these
 * regions from left to right. VariableNames cuts the blocks out before collecting names, and
 * BlockNames collects the names inside each block body. Replace expands blocks from last to first,
 * then fills the remaining text through ReplaceSimple, which copies any block it did not expand
 * unchanged.
 */
using System.Text.RegularExpressions;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Platzhalter in E-Mail-Vorlagen wie <c>{{Anrede}}</c>.</summary>
public static class TemplateVariables
{
    /// <summary>
    /// Group 1 is the trimmed name. A bracketed suffix is matched but dropped, so {{ Anrede [Herr]
    /// }} yields Anrede and the whole match is replaced. BEGIN: and END markers also match this
    /// pattern, which is why callers check IsBlockMarker.
    /// </summary>
    private static readonly Regex VariablePattern = new(@"\{\{\s*([^{}\[\]]+?)\s*(?:\[[^\]]*\])?\s*\}\}", RegexOptions.Compiled);
    private static readonly Regex BeginPattern = new(@"(?:<!--\s*)?\{\{\s*BEGIN:\s*([^}]+?)\s*\}\}\s*(?:-->)?", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Built per call because it embeds the escaped block name. A bare {{END}} also counts, so the
    /// first END of either form after the BEGIN closes the block.
    /// </summary>
    private static Regex EndPattern(string name) => new(@"(?:<!--\s*)?\{\{\s*END(?::\s*" + Regex.Escape(name) + @")?\s*\}\}\s*(?:-->)?", RegexOptions.IgnoreCase);

    public static bool HasVariables(string? text) => !string.IsNullOrEmpty(text) && text.Contains("{{") && text.Contains("}}");

    /// <summary>Liefert alle vollständigen Blöcke von {{BEGIN:Blockname}} bis zur passenden END-Markierung.</summary>
    private static IEnumerable<(string Name, int Start, int BodyStart, int BodyEnd, int End)> Blocks(string text)
    {
        // Scanning resumes after each END, so blocks never overlap and a nested BEGIN is treated
        // as body text. A BEGIN without a matching END stops the scan, which hides that block and
        // every later one.
        var index = 0;
        while (index < text.Length)
        {
            var begin = BeginPattern.Match(text, index);
            if (!begin.Success)
                yield break;

            var name = begin.Groups[1].Value.Trim();
            var bodyStart = begin.Index + begin.Length;
            var end = EndPattern(name).Match(text, bodyStart);
            if (!end.Success)
                yield break;

            // For "{{BEGIN:A}}x{{END}}" this yields Start 0, BodyStart 11, BodyEnd 12 and End 19,
            // so Start..End covers both markers and BodyStart..BodyEnd only the x.
            yield return (name, begin.Index, bodyStart, end.Index, end.Index + end.Length);
            index = end.Index + end.Length;
        }
    }

    /// <summary>Liefert alle Variablennamen außer Blockmarkierungen.</summary>
    public static List<string> VariableNames(string? text)
    {
        var names = new List<string>();
        if (!HasVariables(text))
            return names;

        var plain = text!;
        // Blocks are removed starting from the last one, so the offsets of earlier blocks, taken
        // from the original text, stay valid.
        foreach (var block in Blocks(text!).Reverse())
            plain = plain.Remove(block.Start, block.End - block.Start);

        foreach (Match match in VariablePattern.Matches(plain))
        {
            var name = match.Groups[1].Value.Trim();
            // Drops markers left over from an unclosed BEGIN or a stray END, and keeps each name
            // once, compared case-sensitively, in order of first appearance.
            if (name.Length == 0 || IsBlockMarker(name) || names.Contains(name, StringComparer.Ordinal))
                continue;
            names.Add(name);
        }
        return names;
    }

    /// <summary>
    /// A name such as Ende is not a marker, because its fourth character is neither missing nor a
    /// colon.
    /// </summary>
    private static bool IsBlockMarker(string name) =>
        name.StartsWith("BEGIN:", StringComparison.OrdinalIgnoreCase) ||
        (name.StartsWith("END", StringComparison.OrdinalIgnoreCase) && (name.Length == 3 || name[3] == ':'));

    /// <summary>Liefert alle vorhandenen Wiederholungsblöcke mit ihren Variablen.</summary>
    public static List<TemplateBlock> BlockNames(string? text)
    {
        var blocks = new List<TemplateBlock>();
        if (!HasVariables(text))
            return blocks;

        foreach (var block in Blocks(text!))
        {
            if (blocks.Any(b => b.Name == block.Name))
                continue;

            blocks.Add(new TemplateBlock
            {
                Name = block.Name,
                Variables = VariableNames(text![block.BodyStart..block.BodyEnd])
            });
        }
        return blocks;
    }

    /// <summary>Platzhalter und Blöcke, für die keine Spaltenzuordnung existiert.</summary>
    public static (List<string> Names, List<TemplateBlock> Blocks) FindMissing(params string?[] texts)
    {
        var names = new List<string>();
        var blocks = new List<TemplateBlock>();
        foreach (var text in texts)
        {
            foreach (var name in VariableNames(text).Where(n => !names.Contains(n, StringComparer.Ordinal)))
                names.Add(name);
            foreach (var block in BlockNames(text).Where(b => blocks.All(x => x.Name != b.Name)))
                blocks.Add(block);
        }
        return (names, blocks);
    }

    /// <summary>Ersetzt Platzhalter; Blöcke werden pro Datenzeile wiederholt.</summary>
    /// <param name="values">Werte je Platzhalter-Name</param>
    /// <param name="blocks">Blöcke mit einem Wert je Blockdurchlauf</param>
    /// <param name="encode">HTML-kodieren (für Zeilenumbrüche als &lt;br&gt;)</param>
    public static string Replace(string? content, IReadOnlyDictionary<string, string> values, IEnumerable<TemplateBlock>? blocks = null, bool encode = false)
    {
        if (!HasVariables(content))
            return content ?? string.Empty;

        var result = content!;
        var definitions = blocks?.ToList() ?? [];
        if (definitions.Count > 0)
        {
            // Working from last to first means each substitution leaves the offsets of earlier
            // blocks intact. Block names match ignoring case. A block without a definition keeps
            // its markers and body. A definition with no lines joins to an empty string, which
            // removes the block.
            foreach (var block in Blocks(result).Reverse().ToList())
            {
                var definition = definitions.FirstOrDefault(b => string.Equals(b.Name, block.Name, StringComparison.OrdinalIgnoreCase));
                if (definition == null)
                    continue;

                var template = result[block.BodyStart..block.BodyEnd];
                var lines = definition.Lines.Select(line =>
                {
                    // Example: values Firma=A and Ort empty, with a line holding Firma empty,
                    // Ort=B and Nr empty, merge to Firma=A, Ort=B and Nr empty. An empty line cell
                    // applies only where no filled fixed value exists.
                    var merged = new Dictionary<string, string>(StringComparer.Ordinal);
                    // Feste Werte gelten für jeden Blockdurchlauf.
                    foreach (var pair in values.Where(p => !string.IsNullOrEmpty(p.Value)))
                        merged[pair.Key] = pair.Value;
                    // Blockwerte überschreiben feste Werte nur, wenn die Durchlaufzelle gefüllt ist.
                    foreach (var pair in line.Where(p => !string.IsNullOrEmpty(p.Value) || !merged.ContainsKey(p.Key)))
                        merged[pair.Key] = pair.Value;
                    return ReplaceSimple(template, merged, encode);
                });
                result = result[..block.Start] + string.Join(definition.Separator, lines) + result[block.End..];
            }
        }

        return ReplaceSimple(result, values, encode);
    }

    private static string ReplaceSimple(string text, IReadOnlyDictionary<string, string> values, bool encode)
    {
        if (values.Count == 0)
            return text;

        var result = new System.Text.StringBuilder();
        var position = 0;
        foreach (var block in Blocks(text).ToList())
        {
            result.Append(ReplacePlain(text[position..block.Start], values, encode));
            result.Append(text, block.Start, block.End - block.Start);
            position = block.End;
        }
        result.Append(ReplacePlain(text[position..], values, encode));
        return result.ToString();
    }

    private static string ReplacePlain(string text, IReadOnlyDictionary<string, string> values, bool encode)
    {
        return VariablePattern.Replace(text, match =>
        {
            var name = match.Groups[1].Value.Trim();
            // Unknown names and block markers return the original match, so the placeholder and
            // any bracketed suffix stay visible.
            if (IsBlockMarker(name) || !values.TryGetValue(name, out var value))
                return match.Value;
            if (!encode)
                return value;
            // Encoding happens before the line-break conversion so the inserted <br> tags are not
            // escaped. Only \n is converted, so the \r of a \r\n pair stays in the output.
            return System.Net.WebUtility.HtmlEncode(value).Replace("\n", "<br>");
        });
    }
}
