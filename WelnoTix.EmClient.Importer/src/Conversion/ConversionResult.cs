namespace WelnoTix.EmClient.Importer.Conversion;

/// <summary>
/// Ergebnis einer Umwandlung: E-Mail-tauglicher HTML-Code, optional extrahiertes CSS.
/// </summary>
/// <param name="Body">E-Mail-tauglicher HTML-Code.</param>
/// <param name="Styles">Optional extrahiertes CSS.</param>
/// <param name="ImageCount">Anzahl der eingebetteten Bilder.</param>
public sealed record ConversionResult(string Body, string Styles, int ImageCount);
