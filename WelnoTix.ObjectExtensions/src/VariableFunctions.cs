/*
 * Fills text or HTML templates that use {{Name}} placeholders, optionally with [width;height;type]
 * parameters, and BEGIN/END blocks emitted once per line of a RepeatedVariable. ReplaceVariables
 * expands the blocks first, then substitutes top-level variables as text, img tags or Code39
 * barcode images. The Get methods go the other way: they scan a template and list its placeholders
 * and blocks with empty values. ExtractSysVarNames reads names listed in an nl_sysvars div or
 * comment.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Text.RegularExpressions;
using BarcodeStandard;
using WelnoTix.ObjectExtensions;
using ImageMagick;
using Svg;
using SkiaSharp;
using Type = BarcodeStandard.Type;

namespace WelnoTix.ObjectExtensions;

public static class VariableFunctions
{
    /// <summary>
    /// Convenience overloads forwarding to the main ReplaceVariables; the repeated-only form passes
    /// no top-level variables, so block lines get only their own values and block defaults.
    /// </summary>
    public static string ReplaceVariables(this string content, List<Variable> variables) => ReplaceVariables(content,variables,null);
    public static string ReplaceVariables(this string content, List<RepeatedVariable> variables) => ReplaceVariables(content, null, variables);
    public static string ReplaceVariables(this string content, VariableContainer container) => ReplaceVariables(content, container.Variables, container.RepeatedVariables);

    /// <summary>
    /// Collects placeholder names listed in an element with id nl_sysvars or in a comment starting
    /// with nl_sysvars:, trimmed and compared case-insensitively, so {{ Name }} and {{name}} count
    /// once. Example: &lt;!-- nl_sysvars: {{Date}} {{User}} --&gt; yields Date and User.
    /// </summary>
    public static HashSet<string> ExtractSysVarNames(this string content)
    {
        var hashSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Regex.Match finds only the first such div, and the lazy group stops at the first </div>,
        // so only text before it is scanned.
        var sysVarsDivMatch = Regex.Match(content, @"<div[^>]*id=""nl_sysvars""[^>]*>(.*?)</div>"
            , RegexOptions.Singleline);

        if (sysVarsDivMatch.Success)
        {
            foreach (Match match in Regex.Matches(sysVarsDivMatch.Groups[1].Value, @"\{\{([^}]+)\}\}"))
                hashSet.Add(match.Groups[1].Value.Trim());
        }

        var sysVarsCommentMatch = Regex.Match(content, @"<!--\s*nl_sysvars:\s*(.*?)\s*-->", RegexOptions.Singleline);

        if (sysVarsCommentMatch.Success)
        {
            foreach (Match match in Regex.Matches(sysVarsCommentMatch.Groups[1].Value, @"\{\{([^}]+)\}\}"))
                hashSet.Add(match.Groups[1].Value.Trim());
        }

        return hashSet;
    }
    
    /// <summary>
    /// Blocks are expanded before top-level substitution, so placeholders inside a block template
    /// are filled per line, with top-level values used only where a line has none, instead of every
    /// copy receiving the top-level value.
    /// </summary>
    public static string ReplaceVariables(this string content, List<Variable>? variables=null, List<RepeatedVariable>? repeatedVariables=null)
    {
        if (repeatedVariables?.Count > 0)
        {
            foreach (var rv in repeatedVariables)
            {
                // Dynamische Marker basierend auf dem RepeatedVariable Namen
                string varName = rv.Name;
                // Matches {{BEGIN:Name}} with optional spaces inside the braces and an optional
                // surrounding <!-- -->, ignoring case, so a comment wrapper disappears along with
                // the marker.
                Regex beginMarker   = new Regex(@"(?:<!--\s*)?{{\s*BEGIN:" + Regex.Escape(varName) + @"\s*}}\s*(?:-->)?", RegexOptions.IgnoreCase);
                // The END marker has the same form; the colon after END may be omitted.
                Regex endMarker     = new Regex(@"(?:<!--\s*)?{{\s*END:?" + Regex.Escape(varName) + @"?\s*}}\s*(?:-->)?", RegexOptions.IgnoreCase);


                // Finde Start-Marker
                Match beginMatch = beginMarker.Match(content);
                // Only the first BEGIN marker for this name is expanded; a block whose markers are
                // missing is left unchanged.
                if (!beginMatch.Success)
                    continue; // Marker nicht vorhanden

                // Finde das Ende des Blocks mit dem END-Marker
                Match endMatch = endMarker.Match(content, beginMatch.Index + beginMatch.Length);
                // END is searched only after the BEGIN match, so an earlier END of the same name
                // cannot close this block.
                if (!endMatch.Success)
                    continue; // Kein Abschluss gefunden

                // Extrahiere das Template zwischen Start- und Endmarker
                int tempStart = beginMatch.Index + beginMatch.Length;
                // The template is the text between the markers; it is emitted once per line in
                // ascending Priority, each copy filled by a recursive call that passes no repeated
                // variables.
                string template = content.Substring(tempStart, endMatch.Index - tempStart);

                // Für jede Zeile in der Liste:
                //  - Erstelle eine Kopie der Zeile
                //  - Ergänze fehlende Variablen aus der ursprünglichen RepeatedVariable
                //  - Ersetze die Variablen im Template
                IEnumerable<string> expandedBlocks = rv.Lines
                    .OrderBy(l => l.Priority)
                    .Select(line =>
                    {
                        // Arbeite mit einer Kopie der Variablenliste der jeweiligen Zeile
                        List<Variable> lineVariables = new List<Variable>(line.Variables);

                        // Iteriere über die Variablen der Haupt-RepeatedVariable und ergänze fehlende
                        foreach (Variable globalVar in rv.Variables)
                        {
                            // Falls in der Zeile noch nicht vorhanden, aber einen Standard-Wert hat
                            if (!lineVariables.Any(lv => lv.Name == globalVar.Name) &&
                                !string.IsNullOrEmpty(globalVar.Value))
                            {
                                // A block-level default is added only when the line lacks that
                                // name and the default is non-empty; the same Variable object is
                                // shared, not copied.
                                lineVariables.Add(globalVar);
                            }
                        }
                        
                        // Wenn sich im WIS Variablen befinden, die bereits in RV-Variablen vorhanden sind,
                        // sollen diese die RV-Variablen überschreiben.
                        if (variables!=null)
                        {
                            // Top-level variables with a value are added when the line lacks the
                            // name, or fill the value when the line's is empty; a non-empty line
                            // value is kept. The copied list holds the line's own Variable
                            // objects, so filling writes into that line's variable.
                            foreach (var variable in variables)
                            {
                                if (!string.IsNullOrEmpty(variable.Value))
                                {
                                    var foundVar = lineVariables.FirstOrDefault(lv => lv.Name == variable.Name);
                                    if (foundVar==null)
                                        lineVariables.Add(variable);
                                    else if (string.IsNullOrEmpty(foundVar.Value))
                                        foundVar.Value = variable.Value;
                                }
                            }    
                        }

                        // Ersetze die Variablen der Zeile im Template
                        return ReplaceVariables(template, lineVariables);
                    });


                // Alle erweiterten Blöcke zusammenfügen
                string newSection = string.Join(rv.SeperationString, expandedBlocks);

                // Ersetze den gesamten Blockbereich von BEGIN bis END durch den neuen Abschnitt
                string originalSection = content.Substring(beginMatch.Index, (endMatch.Index + endMatch.Length) - beginMatch.Index);
                // string.Replace swaps every identical copy of the BEGIN-END text; with no lines
                // the block becomes empty. Example: lines with Priority 2 and 1, template
                // <td>{{X}}</td> and separator \n give the Priority-1 row, a newline, then the
                // Priority-2 row.
                content = content.Replace(originalSection, newSection);
            }
        }

        // Nun: Normale Variablen ersetzen
        string replaceString = "";

        if (variables?.Count > 0)
        {
            foreach (var variable in variables)
            {
                var regexList = new List<string>
                {
                    @"{{" + variable.Name + @"\[(\d+);(\d+);([^\]]+)\]}}",
                    @"{{" + variable.Name + @"\[(\d+);(\d+)\]}}",
                    @"{{" + variable.Name + @"\[([^;\]]+)\]}}",
                    @"{{" + variable.Name + @"}}"
                };

                foreach (string pattern in regexList)
                {
                    var regex = new Regex(pattern);
                    var regexResults = regex.Matches(content);

                    // Matches come from the content before this pattern's replacements; each
                    // replacement swaps every copy of the exact placeholder text, so a later match
                    // with the same text finds nothing left.
                    foreach (Match regexResult in regexResults)
                    {
                        var variableWidth = default(int?);
                        var variableHeight = default(int?);
                        var variableContentType = default(string?);

                        // Parse die optionalen Parameter
                        if (regexResult.Groups.Count > 1)
                        {
                            // Groups.Count is fixed by the pattern, not the match: 4, 3, 2 or 1
                            // for the four shapes, so this picks the branch by shape. A first
                            // number too large for int fails TryParse and leaves width, height and
                            // type unset.
                            if ((regexResult.Groups.Count == 4) && (int.TryParse(regexResult.Groups[1].Value,out var numValue1)))
                            {
                                variableWidth = numValue1;
                                if(int.TryParse(regexResult.Groups[2].Value,out var numValue2)) variableHeight = numValue2;
                                variableContentType = regexResult.Groups[3].Value.Trim();
                            }
                            else if ((regexResult.Groups.Count == 3) && (int.TryParse(regexResult.Groups[1].Value,out numValue1)))
                            {
                                variableWidth = numValue1;
                                if(int.TryParse(regexResult.Groups[2].Value,out var numValue2)) variableHeight = numValue2;                                
                            }
                            else if (regexResult.Groups.Count == 2)
                            {
                                // In the one-parameter shape only a non-numeric value is used, as
                                // the content type, e.g. {{Logo[image/jpeg]}}.
                                if(!int.TryParse(regexResult.Groups[1].Value,out numValue1)) variableContentType = regexResult.Groups[1].Value.Trim();                                
                            }
                        }

                        // Falls die Variable eigene Werte für Breite/Höhe/ContentType hat, übernehmen:
                        int? effectiveWidth = variableWidth ?? variable.Width;
                        // Sizes and type written in the placeholder take precedence over those
                        // stored on the variable.
                        int? effectiveHeight = variableHeight ?? variable.Height;
                        string? effectiveContentType = variableContentType ?? variable.ContentType;

                        // Erzeuge den Ersatztext basierend auf dem Typ:
                        switch (variable.Type)
                        {
                            case VariableType.Barcode_Code39:
                                var barCodeBuilder = new Barcode();
                                barCodeBuilder.ImageFormat = SkiaSharp.SKEncodedImageFormat.Jpeg;
                                
                                var barcodeWidth = 0;
                                var barcodeHeight = 0;

                                // A size is computed only when both width and height are known;
                                // otherwise 0 and 0 go to the encoder.
                                if (((effectiveWidth != null) && (effectiveHeight != null)))
                                {
                                    // Width is raised to at least 13 pixels per character plus 45;
                                    // for value ABC123 the minimum is 123, so a requested 100
                                    // becomes 123 and 200 stays 200.
                                    var minWidth = (13 * variable.Value.Length) + 45;
                                    barcodeWidth = (effectiveWidth > minWidth) ? (int)effectiveWidth : minWidth;
                                    barcodeHeight = (int)effectiveHeight;
                                }
                                
                                var barCode = barCodeBuilder.Encode(Type.Code39, variable.Value, barcodeWidth, barcodeHeight);
                                // The image is encoded as JPEG, set above, and embedded as a
                                // Base64 data URI in an img tag.
                                var barCodeData = barCode.Encode();
                                using (Stream stream = barCodeData.AsStream())
                                {
                                    var memory = new MemoryStream();
                                    stream.CopyTo(memory);
                                    replaceString =
                                        "<img src=\"data:image/jpg;base64," + Convert.ToBase64String(memory.ToArray()) + "\" />";
                                }

                                break;

                            case VariableType.InlineImage:
                            case VariableType.WebImage:
                                // Basis-Image-Tag:
                                string imgContentType = effectiveContentType ?? "image/png";
                                if (effectiveWidth.HasValue || effectiveHeight.HasValue)
                                {
                                    var attributes = new List<string>();
                                    if (effectiveWidth.HasValue) attributes.Add($"width=\"{effectiveWidth.Value}px\"");
                                    if (effectiveHeight.HasValue)
                                        attributes.Add($"height=\"{effectiveHeight.Value}px\"");
                                    string attrString = string.Join(" ", attributes);
                                    // InlineImage expects Value to hold Base64 data, as
                                    // Variable.Create produces; WebImage uses Value directly as
                                    // the src URL.
                                    replaceString = variable.Type == VariableType.InlineImage
                                        ? $"<img src=\"data:{imgContentType};base64,{variable.Value}\" {attrString} />"
                                        : $"<img src=\"{variable.Value}\" {attrString} />";
                                }
                                else
                                {
                                    replaceString = variable.Type == VariableType.InlineImage
                                        ? $"<img src=\"data:{imgContentType};base64,{variable.Value}\" />"
                                        : "<img src=\"" + variable.Value + "\" />";
                                }

                                break;

                            case VariableType.Text:
                                // Text values are inserted verbatim, without HTML encoding.
                                replaceString = variable.Value;
                                break;

                            default:
                                // Any other type replaces the placeholder with an empty string.
                                replaceString = "";
                                break;
                        }

                        // Ersetze alle Vorkommen:
                        content = content.Replace(regexResult.Value, replaceString);
                    }
                }
            }
        }

        return content;
    }

    /// <summary>
    /// Deletes each BEGIN-END block, markers included, that has a matching END after it; a BEGIN
    /// without END stays. The END pattern is built from the name captured in the BEGIN marker.
    /// </summary>
    public static string RemoveRepeatedVariables(this string content)
    {
        Regex beginMarker = new Regex(@"(?:<!--\s*)?{{\s*BEGIN:([^}]+)}}\s*(?:-->)?", RegexOptions.IgnoreCase);
        MatchCollection startMatches = beginMarker.Matches(content);
            
        foreach (Match startMatch in startMatches)
        {
            string varName = startMatch.Groups[1].Value.Trim();
            int startIdx = startMatch.Index;

            // Erzeuge den dynamischen END-Marker:
            Regex endMarker = new Regex(@"(?:<!--\s*)?{{\s*END:?" + Regex.Escape(varName) + @"?\s*}}\s*(?:-->)?", RegexOptions.IgnoreCase);
            Match endMatch = endMarker.Match(content, startIdx);
            if (!endMatch.Success)
                continue;

            // Den gefundenen Bereich inklusive Endmarker löschen:
            string blockToRemove = content.Substring(startIdx, (endMatch.Index + endMatch.Length) - startIdx);
            content = content.Replace(blockToRemove, "");
        }
        return content;
    }
    /// <summary>
    /// Lists the top-level placeholders of a template as Variables with empty Value, parsing
    /// bracket parameters into Width, Height and ContentType.
    /// </summary>
    public static List<Variable> GetVariables(this string content)
    {
        var retval = new List<Variable>();
        // Repeated blocks are stripped first so placeholders belonging to a block are not reported
        // as top-level.
        content = RemoveRepeatedVariables(content);

        while (content.Contains("{{"))
        {
            string variableString = content.Substring(content.IndexOf("{{"));
            variableString = variableString.Substring(0, variableString.IndexOf("}}")+2);
            // Removing every copy of this placeholder makes the loop progress and skips exact
            // duplicates.
            content = content.Replace(variableString,"");
            var variableInformation = variableString.Replace("{{", "").Replace("}}", "");
                
            var variable = new Variable();
            variable.Value = "";
                
            if (variableInformation.Contains("[") && variableInformation.Contains("]"))
            {
                // Ermittle den Variablennamen als alles vor dem '['
                // Wir gehen davon aus, dass '[' spätestens nach der ersten Ziffer erscheint.
                int leftBracketIndex = variableInformation.IndexOf('[');
                variable.Name = variableInformation.Substring(0, leftBracketIndex);
            
                // Extrahiere den Inhalt innerhalb der Klammern
                int startIndex = leftBracketIndex + 1;
                int rightBracketIndex = variableInformation.IndexOf(']');
                string bracketContent = variableInformation.Substring(startIndex, rightBracketIndex - startIndex);
            
                // Trenne den Inhalt anhand des Semikolons
                string[] parts = bracketContent.Split(';');
            
                // One part is a width when numeric, else a content type; two parts are width and
                // height; three or more add the third as content type and ignore the rest.
                // Example: {{Logo[120;40;image/jpeg]}} gives Logo, 120, 40, image/jpeg.
                if (parts.Length == 1)
                {
                    // Einzelner Parameter: Nur Breite ODER ContentType
                    string param = parts[0].Trim();
                    if (int.TryParse(param, out int sizeValue))
                    {
                        variable.Width = sizeValue; // Breite
                        // Höhe bleibt unverändert
                    }
                    else
                    {
                        variable.ContentType = param; // Als ContentType
                    }
                }
                else if (parts.Length == 2)
                {
                    // Zwei Parameter: Breite und Höhe
                    if (int.TryParse(parts[0].Trim(), out int width))
                        variable.Width = width;
                    if (int.TryParse(parts[1].Trim(), out int height))
                        variable.Height = height;
                }
                else if (parts.Length >= 3)
                {
                    // Drei Parameter: Breite, Höhe und ContentType
                    if (int.TryParse(parts[0].Trim(), out int width))
                        variable.Width = width;
                    if (int.TryParse(parts[1].Trim(), out int height))
                        variable.Height = height;
                    variable.ContentType = parts[2].Trim();
                }
            }
            else
            {
                // Falls keine eckigen Klammern vorhanden sind, wird der gesamte String als Variablenname verwendet.
                variable.Name = variableInformation;
            }
            
            // Names are compared case-sensitively; the first placeholder with a given name decides
            // its parameters.
            if (!retval.Any(x=> x.Name== variable.Name)) retval.Add(variable);
        }
        return retval;
    }

    /// <summary>
    /// Lists repeated blocks written exactly as {{BEGIN:Name}}, without spaces or comment wrappers,
    /// with the variables found inside each.
    /// </summary>
    public static List<RepeatedVariable> GetRepeatedVariables(this string content)
    {
        var retval = new List<RepeatedVariable>();
            
        while (content.Contains("{{BEGIN:"))
        {
            // Prüfe, ob eine offene Wiederholung vorhanden ist
            string repeatedVariableString = content.Substring(content.IndexOf("{{BEGIN:"));
            // 8 is the length of {{BEGIN:, so the name runs up to the next }}.
            string repeatedVariableName = content.Substring(content.IndexOf("{{BEGIN:") + 8);
            repeatedVariableName = repeatedVariableName.Substring(0, repeatedVariableName.IndexOf("}}"));
            // A plain END}} anywhere after the block start ends it at the first such marker (5
            // characters); otherwise it ends after END:Name}}, where 6 covers END: and }}.
            if (repeatedVariableString.IndexOf("END}}")>0)
                repeatedVariableString = repeatedVariableString.Substring(0, repeatedVariableString.IndexOf("END}}") + 5);
            else 
                repeatedVariableString = repeatedVariableString.Substring(0, repeatedVariableString.IndexOf("END:"+repeatedVariableName+"}}") + 6 + repeatedVariableName.Length);
                
            // Removing the block is what advances the loop to the next BEGIN.
            content = content.Replace(repeatedVariableString, "");
                
            // Nun gemäß Beispiel in der WIS einen Datastring definieren:
            string datastring = repeatedVariableString.Substring(repeatedVariableString.IndexOf("}}") + 2);
            // The inner text runs from the end of the BEGIN marker to the first {{END.
            datastring = datastring.Substring(0, datastring.IndexOf("{{END"));
            // Variablen hinzufügen:
            List<Variable> variables = GetVariables(datastring);


            // Only Name and Variables are set; no lines are created here.
            var newRepeatedVariable = new RepeatedVariable();
            newRepeatedVariable.Name = repeatedVariableName;
            newRepeatedVariable.Variables = variables;
            retval.Add(newRepeatedVariable);
        }

        // Alle Wiederholungen wurden entfernt, zurückgeben.
        return retval;
    }
    /// <summary>
    /// Both scans run on the unchanged content; GetVariables strips blocks itself, so block
    /// placeholders appear only in the repeated list.
    /// </summary>
    public static VariableContainer GetVariableContainer(this string content)
    {
        VariableContainer retval = new VariableContainer()
        {
            Variables = content.GetVariables(),
            RepeatedVariables = content.GetRepeatedVariables()
        };
        return retval;
    }

    /// <summary>
    /// Checks only that both brace pairs occur somewhere, in any order; }} followed by {{ also
    /// returns true.
    /// </summary>
    public static bool HasVariables(this string content) => content.Contains("{{") && content.Contains("}}");
}
