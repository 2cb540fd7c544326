namespace WelnoTix.Localization;

/// <summary>Eine Oberflächensprache: Sprachcode, Name in der Sprache selbst und Kultur für Zahlen, Daten und Wörterbücher.</summary>
public sealed class LanguageInfo
{
    internal LanguageInfo(string code, string culture, string nativeName)
    {
        Code = code;
        Culture = culture;
        NativeName = nativeName;
    }

    /// <summary>Zweibuchstabiger Sprachcode ("de", "en" …).</summary>
    public string Code { get; }

    /// <summary>Kulturname für <see cref="System.Globalization.CultureInfo.GetCultureInfo(string)"/> ("de-DE" …).</summary>
    public string Culture { get; }

    /// <summary>Name der Sprache in ihr selbst ("Deutsch", "English" …).</summary>
    public string NativeName { get; }
}
