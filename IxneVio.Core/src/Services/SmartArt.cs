/*
 * Turns user-entered lines into a small HTML table diagram that can be embedded in a message body,
 * with help text and sample input for each layout. Build cleans the lines, picks a colour by
 * clamped index, hands off to one layout builder per SmartArtLayout value and falls back to the
 * pyramid for any other value. The builders share TableStart and compose their markup from Cell
 * and Arrow. Lighten derives the paler shade that several layouts alternate with the chosen
 * colour.
 */
using WelnoTix.Localization;
using System.Net;
using System.Text;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Kleine Diagramme, die in den HTML-Body einer Nachricht eingebettet werden. Outlook zeigt einfache HTML-Tabellen als Form; die Layouts gehen daher ohne eingebettete Grafik aus.</summary>
public static class SmartArt
{
    /// <summary>Die angebotenen Farben.</summary>
    public static readonly string[] ColorNames = ["Blau", "Orange", "Grün", "Grau", "Violett"];

    /// <summary>
    /// Index-aligned with ColorNames and ColorName; Build clamps the index, so 7 selects the last
    /// entry and -1 the first.
    /// </summary>
    private static readonly string[] Colors = ["#0F6CBD", "#C55A11", "#548235", "#595959", "#7030A0"];
    /// <summary>
    /// Separate borders with 6px spacing leave a visible gap between the coloured cells.
    /// </summary>
    private const string TableStart = "<table cellspacing=\"0\" cellpadding=\"0\" style=\"border-collapse:separate;border-spacing:6px\" align=\"center\">";

    /// <summary>Der anzeigbare Name einer Diagrammart.</summary>
    public static string LayoutName(SmartArtLayout layout) => layout switch
    {
        SmartArtLayout.List => L.T("Liste"),
        SmartArtLayout.Process => L.T("Prozess"),
        SmartArtLayout.Cycle => L.T("Zyklus"),
        SmartArtLayout.Hierarchy => L.T("Hierarchie"),
        SmartArtLayout.Matrix => L.T("Matrix"),
        _ => L.T("Pyramide"),
    };

    /// <summary>Der Farbname zu einem Index.</summary>
    public static string ColorName(int index) =>
        index switch
        {
            0 => L.T("Blau"),
            1 => L.T("Orange"),
            2 => L.T("Grün"),
            3 => L.T("Grau"),
            _ => L.T("Violett"),
        };

    /// <summary>Die Hinweiszeile je Diagrammart.</summary>
    public static string Hint(SmartArtLayout layout) => layout switch
    {
        SmartArtLayout.Hierarchy => L.T("Eine Zeile je Eintrag; die erste Zeile steht oben, die übrigen darunter."),
        SmartArtLayout.Matrix => L.T("Eine Zeile je Feld (am besten vier)."),
        SmartArtLayout.Pyramid => L.T("Eine Zeile je Stufe; die erste Zeile ist die Spitze."),
        _ => L.T("Eine Zeile je Eintrag."),
    };

    /// <summary>Ein passendes Beispiel je Diagrammart.</summary>
    public static string Sample(SmartArtLayout layout) => layout switch
    {
        SmartArtLayout.List => string.Join(Environment.NewLine, [L.T("Erster Punkt"), L.T("Zweiter Punkt"), L.T("Dritter Punkt")]),
        SmartArtLayout.Process => string.Join(Environment.NewLine, [L.T("Planen"), L.T("Umsetzen"), L.T("Prüfen"), L.T("Abschließen")]),
        SmartArtLayout.Cycle => string.Join(Environment.NewLine, [L.T("Planen"), L.T("Umsetzen"), L.T("Prüfen"), L.T("Verbessern")]),
        SmartArtLayout.Hierarchy => string.Join(Environment.NewLine, [L.T("Leitung"), L.T("Team A"), L.T("Team B"), L.T("Team C")]),
        SmartArtLayout.Matrix => string.Join(Environment.NewLine, [L.T("Stärken"), L.T("Schwächen"), L.T("Chancen"), L.T("Risiken")]),
        _ => string.Join(Environment.NewLine, [L.T("Vision"), L.T("Strategie"), L.T("Maßnahmen"), L.T("Alltag")]),
    };

    /// <summary>Baut die HTML-Tabelle zum Einfügen in den Text.</summary>
    public static string Build(SmartArtLayout layout, IEnumerable<string> lines, int colorIndex)
    {
        // Lines that are empty after trimming are dropped, so blank lines never become empty
        // boxes.
        List<string> items = lines.Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
        if (items.Count == 0)
        {
            // Returning nothing here also protects the builders, which assume at least one item;
            // HierarchyHtml reads items[0] unconditionally.
            return string.Empty;
        }

        string color = Colors[Math.Clamp(colorIndex, 0, Colors.Length - 1)];
        string body = layout switch
        {
            SmartArtLayout.List => ListHtml(items, color),
            SmartArtLayout.Process => ProcessHtml(items, color),
            SmartArtLayout.Cycle => CycleHtml(items, color),
            SmartArtLayout.Hierarchy => HierarchyHtml(items, color),
            SmartArtLayout.Matrix => MatrixHtml(items, color),
            _ => PyramidHtml(items, color),
        };
        return body + "<br>";
    }

    /// <summary>
    /// Text is HTML-encoded. The colour is set both as a bgcolor attribute and as CSS background,
    /// and extra is appended after the base style. PyramidHtml depends on the literal "padding:10px
    /// 16px;" in this markup.
    /// </summary>
    private static string Cell(string text, string color, string extra = "") => $"<td align=\"center\" bgcolor=\"{color}\" style=\"background:{color};color:#ffffff;padding:10px 16px;border-radius:6px;font-weight:bold;{extra}\">{WebUtility.HtmlEncode(text)}</td>";

    private static string Arrow(string glyph, string color) => $"<td align=\"center\" style=\"color:{color};font-size:22px;padding:0 2px\">{glyph}</td>";

    private static string ListHtml(List<string> items, string color)
    {
        return TableStart + string.Concat(items.Select(i => $"<tr>{Cell(i, color, "min-width:260px;text-align:left")}</tr>")) + "</table>";
    }

    private static string ProcessHtml(List<string> items, string color)
    {
        List<string> cells = [];
        for (int i = 0; i < items.Count; i++)
        {
            if (i > 0)
            {
                // An arrow only goes between items, so n items produce 2n-1 cells in the single
                // row.
                cells.Add(Arrow("&#10132;", color));
            }
            cells.Add(Cell(items[i], color));
        }
        return "<table cellspacing=\"0\" cellpadding=\"0\" style=\"border-collapse:separate;border-spacing:6px\" align=\"center\"><tr>" + string.Concat(cells) + "</tr></table>";
    }

    private static string CycleHtml(List<string> items, string color)
    {
        // A loop needs both a top and a bottom row, so one or two items are drawn as a straight
        // process row.
        if (items.Count < 3)
        {
            return ProcessHtml(items, color);
        }
        // The top row gets the larger half: 5 items give 3 on top and 2 below, and 4 items give 2
        // and 2.
        List<string> top = items.Take((items.Count + 1) / 2).ToList();
        List<string> bottom = items.Skip(top.Count).ToList();
        // This counts the item cells plus the arrows between them, so 3 top items give 5 columns.
        int columns = 2 * top.Count - 1;
        StringBuilder sb = new(TableStart);
        sb.Append("<tr>");
        for (int i = 0; i < top.Count; i++)
        {
            if (i > 0)
            {
                sb.Append(Arrow("&#10132;", color));
            }
            sb.Append(Cell(top[i], color));
        }
        sb.Append("</tr><tr>");
        for (int i = 0; i < columns; i++)
        {
            // The middle row puts one arrow glyph under the first column and another under the
            // last, with empty cells between them, to link the two rows at both ends.
            sb.Append(i == columns - 1 ? Arrow("&#11015;", color) : i == 0 ? Arrow("&#11014;", color) : "<td></td>");
        }
        sb.Append("</tr><tr>");
        // unten entsprechend, von rechts nach links
        List<string?> row = [];
        for (int i = 0; i < top.Count; i++)
        {
            // The bottom items are reversed and right-aligned. With top [a,b,c] and bottom [d,e],
            // the row becomes [null,e,d], so the loop continues right to left and any gap ends up
            // at the left.
            row.Add(top.Count - 1 - i < bottom.Count ? bottom[top.Count - 1 - i] : null);
        }
        for (int i = 0; i < row.Count; i++)
        {
            if (i > 0)
            {
                // An arrow or empty cell is emitted between every pair of slots, which keeps this
                // row at the same 2n-1 columns as the top row.
                sb.Append(row[i - 1] != null || row[i] != null ? Arrow("&#11013;", color) : "<td></td>");
            }
            sb.Append(row[i] != null ? Cell(row[i]!, color) : "<td></td>");
        }
        sb.Append("</tr></table>");
        return sb.ToString();
    }

    private static string HierarchyHtml(List<string> items, string color)
    {
        List<string> children = items.Skip(1).ToList();
        // Span is at least 1, so colspan stays valid when the root has no children.
        int span = Math.Max(1, children.Count);
        StringBuilder sb = new(TableStart);
        // The root is wrapped in its own nested table, so its box keeps its natural width instead
        // of stretching across the whole span.
        sb.Append($"<tr><td colspan=\"{span}\" align=\"center\">{CellTable(items[0], color)}</td></tr>");
        if (children.Count > 0)
        {
            sb.Append($"<tr><td colspan=\"{span}\" align=\"center\" style=\"color:{color};font-size:18px\">&#9660;</td></tr><tr>");
            sb.Append(string.Concat(children.Select(c => Cell(c, Lighten(color)))));
            sb.Append("</tr>");
        }
        return sb.Append("</table>").ToString();
    }

    private static string CellTable(string text, string color) => "<table cellspacing=\"0\" cellpadding=\"0\" align=\"center\"><tr>" + Cell(text, color) + "</tr></table>";

    private static string MatrixHtml(List<string> items, string color)
    {
        // Positions 0 and 3 use the full colour and 1 and 2 the lighter one, which gives a
        // diagonal pattern. Because the lookup uses col % 4, items beyond four repeat it.
        string[] variants = [color, Lighten(color), Lighten(color), color];
        StringBuilder sb = new(TableStart);
        // Items fill rows two at a time, so an odd count leaves a single cell in the last row.
        for (int row = 0; row < items.Count; row += 2)
        {
            sb.Append("<tr>");
            for (int col = row; col < Math.Min(row + 2, items.Count); col++)
            {
                sb.Append(Cell(items[col], variants[col % 4], "width:200px;height:70px"));
            }
            sb.Append("</tr>");
        }
        return sb.Append("</table>").ToString();
    }

    private static string PyramidHtml(List<string> items, string color)
    {
        StringBuilder sb = new(TableStart);
        for (int i = 0; i < items.Count; i++)
        {
            // The width grows by 300/count using integer division. Four items give steps of 75, so
            // widths are 90, 165, 240 and 315, with the first line the narrowest.
            int width = 90 + i * (300 / Math.Max(1, items.Count));
            // The width is injected by rewriting Cell's padding declaration, and the rows
            // alternate between the full and the lightened colour.
            sb.Append($"<tr><td align=\"center\">{CellTable(items[i], i % 2 == 0 ? color : Lighten(color)).Replace("padding:10px 16px;", $"padding:10px 16px;width:{width}px;")}</td></tr>");
        }
        return sb.Append("</table>").ToString();
    }

    private static string Lighten(string hex)
    {
        // Mix moves a channel 35% of the way toward 255 and truncates the result, so 0x6C (108)
        // becomes 108 + 51.45, which gives 159 (0x9F).
        static int Mix(int e) => (int)(e + ((255 - e) * 0.35));
        // The input is expected in the form "#RRGGBB", which every entry in Colors satisfies.
        int r = Convert.ToInt32(hex.Substring(1, 2), 16);
        int g = Convert.ToInt32(hex.Substring(3, 2), 16);
        int b = Convert.ToInt32(hex.Substring(5, 2), 16);
        return $"#{Mix(r):X2}{Mix(g):X2}{Mix(b):X2}";
    }
}
