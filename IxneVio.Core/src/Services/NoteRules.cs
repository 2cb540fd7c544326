/*
 * Maps each note color to a background hex color, a darker header hex color and a localized name,
 * with any unlisted color falling back to yellow. It also builds a list preview from the note text
 * after its first line, and orders notes with the most recently modified first.
 */
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

// Notizen (M5.6): sechs feste Papierfarben, Titel = erste Zeile, Vorschau
// auf 600 Zeichen begrenzt.
public static class NoteRules
{
    // Hintergrund und (dunklere) Titelleiste je Farbe (Pastell nach Outlook).
    public static string Back(NoteColor color) => color switch
    {
        NoteColor.Green => "#DAF2D2",
        NoteColor.Blue => "#D6EAFA",
        NoteColor.Pink => "#FCDBE7",
        NoteColor.Purple => "#E8DCF6",
        NoteColor.White => "#FCFCFA",
        _ => "#FFF3B0",
    };

    /// <summary>
    /// Pairs with Back color for color; as in Back and Name, any value not listed gets the yellow
    /// default.
    /// </summary>
    public static string Header(NoteColor color) => color switch
    {
        NoteColor.Green => "#B8E2AC",
        NoteColor.Blue => "#B2D6F4",
        NoteColor.Pink => "#F6BAD0",
        NoteColor.Purple => "#D0BEEC",
        NoteColor.White => "#E8EAE8",
        _ => "#FFE278",
    };

    public static string Name(NoteColor color) => color switch
    {
        NoteColor.Green => WelnoTix.Localization.L.T("Grün"),
        NoteColor.Blue => WelnoTix.Localization.L.T("Blau"),
        NoteColor.Pink => WelnoTix.Localization.L.T("Rosa"),
        NoteColor.Purple => WelnoTix.Localization.L.T("Lila"),
        NoteColor.White => WelnoTix.Localization.L.T("Weiß"),
        _ => WelnoTix.Localization.L.T("Gelb"),
    };

    // Vorschautext der Ablage: Inhalt ohne die Titelzeile.
    public static string Preview(NoteItem note)
    {
        // Null text becomes empty, and CRLF is turned into LF so that only '\n' has to be searched
        // for below.
        var text = (note.Text ?? string.Empty).Replace("\r\n", "\n");
        var firstBreak = text.IndexOf('\n');
        // Text with no line break is all title, so the preview is empty; "Shop\r\nmilk\n" gives
        // "milk".
        var rest = firstBreak < 0 ? string.Empty : text[(firstBreak + 1)..].Trim();
        // Only the trimmed rest counts toward the limit; anything longer than 600 characters keeps
        // its first 600.
        return rest.Length <= 600 ? rest : rest[..600];
    }

    // Zuletzt bearbeitete Einträge zuerst (Outlook-Ablage).
    public static List<NoteItem> Sort(IEnumerable<NoteItem> notes)
        => notes.OrderByDescending(n => n.ModifiedUtc).ToList();
}
