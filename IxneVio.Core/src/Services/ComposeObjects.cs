using WelnoTix.Localization;
using System.Net;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Kleine Texte zu den drei Einfüge-Objekten: Diagramm, Schrifteffekt und Bild.</summary>
public static class ComposeObjects
{
    /// <summary>Die Namen der Diagrammarten, je Index passend zu <see cref="ChartKind"/>.</summary>
    public static string[] ChartKindNames() => [L.T("Säulen"), L.T("Balken"), L.T("Linien"), L.T("Kreis")];

    /// <summary>Die Namen der Schrifteffekt-Stile, je Index passend zu <see cref="DcTextStyle"/>.</summary>
    public static string[] WordArtStyleNames() =>
        [L.T("Blau"), L.T("Orange"), L.T("Gold"), L.T("Regenbogen"), L.T("Chrom"),
         L.T("Feuer"), L.T("Neon"), L.T("Schatten"), L.T("Kontur"), L.T("Relief"),
         L.T("Pastell"), L.T("Schwarz mit weißem Rand")];

    /// <summary>Die Namen der Schrifteffekt-Formen je Index.</summary>
    public static string[] WordArtShapeNames() => [L.T("Gerade"), L.T("Bogen oben"), L.T("Bogen unten")];

    /// <summary>Ein Beispiel für die einfache Diagrammeingabe mit Rubrikenzeile und zwei Reihen.</summary>
    public static string ChartSample() => string.Join(Environment.NewLine,
        [$"{L.T("Quartal")};{L.T("Nord")};{L.T("Süd")}", "Q1;12;8", "Q2;18;11", "Q3;9;15", "Q4;22;19"]);

    /// <summary>Die HTML-Einbettung des Bildes als Daten-Grafik in der angegebenen Breite.</summary>
    public static string ImageHtml(byte[] png, int width, string alt) =>
        $"<img src=\"data:image/png;base64,{Convert.ToBase64String(png)}\" width=\"{width}\" alt=\"{WebUtility.HtmlEncode(alt)}\" style=\"max-width:100%\">";
}
