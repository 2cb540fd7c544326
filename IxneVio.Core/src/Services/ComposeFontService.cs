using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Die Basis-Schriftart des Verfassens – <c>Schriftart1</c> / <c>Schriftartgröße1</c> in
/// <c>vakt.cfg</c> von einst. Sie ist <b>pro Konto</b>
/// (<see cref="MailAccount.ComposeFont"/>): jedes Profil schreibt mit der eigenen Schrift.
/// Zwei Stellen arbeiten damit:
/// <list type="bullet">
/// <item><description><b>Anzeige:</b> der neue Baustein nimmt die Schrift des Ausgangstextes
/// (<c>DcHtmlEditor.captureStyle</c>) und fällt auf die des Kontos zurück; Anführungen erben
/// sie ohnehin vom Ausgangstext.</description></item>
/// <item><description><b>Versand:</b> die gesamte Nachricht bekommt einen Startstil
/// (<see cref="ComposeFormatting.WrapDocument"/>); so hat auch Text ohne eigene Schrift eine.</description></item>
/// </list>
/// </summary>
public sealed record ComposeBaseFont(string Family, double Size, string Color, bool Bold, bool Italic, bool Underline)
{
    /// <summary>Standard der Anzeige: <c>Segoe UI 11pt</c>.</summary>
    public static readonly ComposeBaseFont Default = new("Segoe UI", 11, "#1b1b1b", false, false, false);

    /// <summary>Der Zeilenabstand; 0 bedeutet keinen eigenen.</summary>
    public double LineHeight { get; init; }

    /// <summary>Die wählbaren Zeilenabstände.</summary>
    public static readonly double[] LineHeights = { 1.0, 1.15, 1.5, 2.0 };

    /// <summary>Die Schriftgröße als reiner Zahlentext (<c>Schriftartgröße</c> in <c>vakt.cfg</c>).</summary>
    public string SizeText => Size.ToString("0.#", CultureInfo.CurrentCulture);

    /// <summary>
    /// Der Zeilenabstand als Zahlentext (<c>Zeilenabstand</c> in <c>vakt.cfg</c>).
    /// </summary>
    public static string LineHeightText(double value) =>
        value.ToString("0.0#", CultureInfo.CurrentCulture);

    /// <summary>Die CSS-Deklarationen dieser Schrift.</summary>
    public string Css
    {
        get
        {
            // Quotes are stripped because the family goes inside single quotes in CSS, which
            // itself sits in a double-quoted style attribute in WrapDocument.
            var family = Family.Replace("'", "").Replace("\"", "");
            var css = $"font-family:'{family}',Arial,sans-serif;" +
                      $"font-size:{Size.ToString(CultureInfo.InvariantCulture)}pt;" +
                      $"color:{Color}";
            if (Bold) css += ";font-weight:bold";
            if (Italic) css += ";font-style:italic";
            if (Underline) css += ";text-decoration:underline";
            // Line height stays unitless, so it scales with the font size: 1.15 at 11pt gives
            // about 12.65pt.
            if (LineHeight > 0) css += ";line-height:" + LineHeight.ToString(CultureInfo.InvariantCulture);
            return css;
        }
    }

    /// <summary>Der Startstil der gemerkten Schrift; ohne Schriftart <c>null</c> –
    /// auch ein nur gemerkter <b>Zeilenabstand</b> bleibt erhalten.</summary>
    public static ComposeBaseFont? From(ComposeFont? font)
    {
        if (font == null) return null;
        var defaults = Default;
        // Without a family, only a stored line height is kept, on top of the default font; with
        // neither, the result is null.
        if (string.IsNullOrWhiteSpace(font.Family))
            return font.LineHeight > 0 ? defaults with { LineHeight = font.LineHeight } : null;
        // A size of 0 or less and a blank color fall back to the defaults, 11 and #1b1b1b.
        return new ComposeBaseFont(font.Family,
            font.Size > 0 ? font.Size : defaults.Size,
            string.IsNullOrWhiteSpace(font.Color) ? defaults.Color : font.Color,
            font.Bold, font.Italic, font.Underline)
        { LineHeight = font.LineHeight > 0 ? font.LineHeight : 0 };
    }

    /// <summary>Die persistierbare Fassung (<c>Schriftart1</c> + <c>Schriftartgröße1</c> +
    /// <c>Zeilenabstand</c>).</summary>
    public ComposeFont ToComposeFont() => new()
    {
        Family = Family, Size = Size, Color = Color,
        Bold = Bold, Italic = Italic, Underline = Underline,
        LineHeight = LineHeight
    };
}

/// <summary>
/// Ein Baustein (<c>Schnellbaustein</c> in <c>DcHtmlEditor.ts</c> von einst): Tippt der
/// Schreiber im Verfassen Text und überschneidet er sich mit einem Namen, wird der getippte
/// Rest durch den Baustein ersetzt (<see cref="ComposeFormatting.MatchQuickPart"/>).
/// </summary>
public sealed record QuickPart(string Name, string Html);

/// <summary>
/// Formatier-Werkzeug des Verfassens (<c>DcVakt</c> + <c>DcHtmlEditor.ts</c> von einst):
/// gemeinsamer Schriftstil, Bausteine und Hilfen des Texteditors.
/// </summary>
public static class ComposeFormatting
{
    /// <summary>Die <c>Zeichen</c>-Tabelle von einst.</summary>
    public static readonly string[] Symbols =
    {
        "€", "©", "®", "™", "§", "°", "±", "×", "–", "…", "→", "✓"
    };

    /// <summary>Die häufigsten Schriftarten (<c>Schriftart</c>-Tabelle von einst).</summary>
    public static readonly string[] Fonts =
    {
        "Segoe UI", "Arial", "Calibri", "Verdana", "Tahoma",
        "Times New Roman", "Georgia", "Courier New", "Consolas"
    };

    /// <summary>Die Schriftgrößen (in <c>pt</c>).</summary>
    public static readonly double[] FontSizes = { 8, 9, 10, 10.5, 11, 12, 14, 16, 18, 20, 24, 28, 36 };

    /// <summary>Die größte Breite angehängter Bilder – ein Phone-Foto sprengt sonst die Leserspalte.</summary>
    public const int MaxImageWidth = 640;

    /// <summary>Anlagen über dieser Größe kündigt der Anhängen-Schaltknopf ausdrücklich an.</summary>
    public const long AttachmentWarnSize = 20 * 1024 * 1024;

    /// <summary>
    /// Legt die Basis-Schrift als <b>Startstil</b> um den Inhalt (<c>applyStartStyle</c> von einst):
    /// die Schriftart steuert den ganzen Text, auch Abschnitte ohne eigene Schrift, und reist so
    /// mit der Nachricht an den Empfänger.
    /// </summary>
    public static string WrapDocument(string innerHtml, ComposeBaseFont font) =>
        $"<html><head><meta charset=\"utf-8\"></head><body style=\"{font.Css}\"><div style=\"{font.Css}\">" +
        innerHtml + "</div></body></html>";

    /// <summary>
    /// Zeichnet einen Signaturblock für den Versand aus (<c>signatureExportHtml</c> von einst).
    /// </summary>
    public static string MarkSignature(string signatureId, string html) =>
        $"<div data-dc-signature=\"{signatureId}\">{html}</div>";

    /// <summary>
    /// Der Baustein, dessen Name der getippte Text am Ende sein muss – samt Länge des Getippten,
    /// die später ersetzt wird (<c>dcQuickPartCandidate</c> + <c>dcApplyQuickPart</c> von einst).
    /// Ohne eindeutigen Bezug wird nichts ersetzt; ein nur kurz getippter Anfang
    /// ab zwei Buchstaben (<c>Hal</c> → <c>Hallo!</c>) ersetzt aber auch, wenn genau ein
    /// Baustein auf ihn beginnt.
    /// </summary>
    public static (QuickPart? Part, int Length) MatchQuickPart(string textBeforeCaret, IReadOnlyList<QuickPart> parts)
    {
        // Empty text or no parts gives (null, 0), meaning nothing is replaced.
        if (string.IsNullOrEmpty(textBeforeCaret) || parts.Count == 0) return (null, 0);
        for (var i = 0; i < textBeforeCaret.Length; i++)
        {
            if (char.IsWhiteSpace(textBeforeCaret[i])) continue;
            // Only positions right after whitespace (or the very start) begin a candidate, so
            // "typed" always runs from a word start to the caret; "abc Hal" tries "abc Hal" first,
            // then "Hal".
            if (i > 0 && !char.IsWhiteSpace(textBeforeCaret[i - 1])) continue; // Wortmitte, kein Anfang
            var typed = textBeforeCaret[i..];
            // Names are trimmed before comparison while the typed slice is not, so trailing spaces
            // after the caret text never match a name.
            var exact = parts.FirstOrDefault(x => string.Equals(x.Name.Trim(), typed, StringComparison.CurrentCultureIgnoreCase));
            if (exact != null) return (exact, typed.Length);
            if (typed.Length >= 2)
            {
                // Take(2) is enough to tell "exactly one" from "more than one"; an ambiguous
                // prefix replaces nothing and the loop moves on to the next, shorter word start.
                var prefixed = parts.Where(x => x.Name.Trim().StartsWith(typed, StringComparison.CurrentCultureIgnoreCase)).Take(2).ToList();
                if (prefixed.Count == 1) return (prefixed[0], typed.Length);
            }
        }
        return (null, 0);
    }

    /// <summary>
    /// Die Bausteine, deren Name mit dem getippten Text beginnt, und dessen Länge:
    /// solange der Schreiber tippt, schrumpft die Leiste; ohne Wort am Cursor gilt die ganze Liste.
    /// </summary>
    public static (List<QuickPart> Parts, int WordStart) FilterQuickParts(string textBeforeCaret, IReadOnlyList<QuickPart> parts)
    {
        var s = textBeforeCaret.Length;
        while (s > 0 && !char.IsWhiteSpace(textBeforeCaret[s - 1])) s--;
        // No word at the caret (empty text or text ending in whitespace) returns the whole list
        // with length 0.
        if (s == textBeforeCaret.Length) return (parts.ToList(), 0);
        for (var i = 0; i < textBeforeCaret.Length; i++)
        {
            if (char.IsWhiteSpace(textBeforeCaret[i])) continue;
            if (i > 0 && !char.IsWhiteSpace(textBeforeCaret[i - 1])) continue;
            var typed = textBeforeCaret[i..];
            var matches = parts.Where(x => x.Name.Trim().StartsWith(typed, StringComparison.CurrentCultureIgnoreCase)).ToList();
            // The longest slice with at least one match wins; without any match the bar is
            // emptied, not reset to the full list.
            if (matches.Count > 0) return (matches, typed.Length);
        }
        return (new List<QuickPart>(), 0);
    }

    /// <summary>
    /// Merkt die gewählte Schrift <b>für das Konto</b> in der Kontenliste (<c>MailAccount.ComposeFont</c>);
    /// das Konto wird dazu frisch aus dem Speicher gelesen.
    /// Standardschrift gemerkt → der Schlüssel entfällt.
    /// </summary>
    public static async Task SaveAccountFontAsync(ProfileSession session, MailAccount account, ComposeBaseFont font)
    {
        // Re-reading the account keeps changes saved elsewhere meanwhile; if it is missing from
        // the store, the passed object is written instead.
        var fresh = await session.Store.GetAsync<MailAccount>(Collections.Accounts, account.Id) ?? account;
        // The stored font counts as plain only when the account has no family yet and the new font
        // equals the default apart from line height; record equality compares all six constructor
        // values plus LineHeight, which is why it is set to 0 first.
        var plain = string.IsNullOrWhiteSpace(fresh.ComposeFont?.Family) &&
                    font with { LineHeight = 0 } == ComposeBaseFont.Default;
        // A plain font drops the key, except that a chosen line height is kept on its own, so From
        // later returns the default with that line height.
        fresh.ComposeFont = plain
            ? (font.LineHeight > 0 ? new ComposeFont { LineHeight = font.LineHeight } : null)
            : font.ToComposeFont();
        await session.Store.UpsertAsync(Collections.Accounts, fresh);
        // The caller's copy is updated as well, so it matches what was stored without reading
        // again.
        account.ComposeFont = fresh.ComposeFont;
    }

    /// <summary>
    /// Datumsformate an diesem Gerät – kurz, lang, gemischt und ISO (<c>DcUeber</c> +
    /// <c>dcDateTimeTexts</c> von einst; hier .NET-Formatbezeichner).
    /// </summary>
    public static List<string> DateTimeTexts(DateTime now)
    {
        var culture = CultureInfo.CurrentCulture;
        // Only the long date pattern goes through translation; the rest are .NET standard
        // specifiers interpreted by the current culture.
        return new[] { "d", "D", L.T("dddd, d. MMMM yyyy"), "g", "t", "yyyy-MM-dd" }
            .Select(f => now.ToString(f, culture)).Distinct().ToList();
    }
}
