using System.Net;
using System.Text.RegularExpressions;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Kleine Helfer zwischen HTML und Klartext: kodieren, Klartext als HTML, HTML als Klartext
/// (über <see cref="MailPlainText"/>), Vorschauzeile und Kürzen.
/// </summary>
public static class HtmlUtil
{
    private static readonly Regex Whitespace = new(@"\s+", RegexOptions.Compiled);

    /// <summary>Text für HTML kodiert; null wird leer.</summary>
    public static string Encode(string? text) => WebUtility.HtmlEncode(text ?? string.Empty);

    /// <summary>Klartext als HTML: kodiert, Zeilenumbrüche als &lt;br&gt;.</summary>
    public static string FromText(string? text) => string.IsNullOrEmpty(text)
        ? string.Empty
        : Encode(text).Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "<br>");

    /// <summary>HTML als lesbarer Klartext; Text ohne HTML bleibt, wie er ist.</summary>
    public static string ToText(string? html) => MailPlainText.FromHtml(html);

    /// <summary>Eine Vorschauzeile: Klartext, Leerraum zusammengefasst, auf <paramref name="max"/> Zeichen gekürzt.</summary>
    public static string Preview(string? text, int max)
    {
        var plain = MailPlainText.IsHtml(text) ? ToText(text) : text ?? string.Empty;
        return Truncate(Whitespace.Replace(plain, " ").Trim(), max);
    }

    /// <summary>Text auf höchstens <paramref name="max"/> Zeichen gekürzt, ein gekürzter endet mit „…“.</summary>
    public static string Truncate(string? text, int max)
    {
        if (string.IsNullOrEmpty(text) || text.Length <= max)
            return text ?? string.Empty;
        var cut = max - 1;
        // Kein halbes Surrogatpaar am Schnitt.
        if (cut > 0 && char.IsHighSurrogate(text[cut - 1]))
            cut--;
        return text[..Math.Max(cut, 0)] + "…";
    }
}
