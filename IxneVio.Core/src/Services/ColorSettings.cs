using System.Collections.Generic;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Die gespeicherte Farbwahl: ein Farbschema mit Einzelanpassungen, helles und dunkles Erscheinungsbild getrennt.</summary>
public sealed class ColorSettings
{
    /// <summary>Kennung des Farbschemas, aufgelöst über <see cref="ColorThemes.Schemes"/>.</summary>
    public string Scheme { get; set; } = ColorThemes.DefaultScheme;

    /// <summary>Hell, dunkel oder dem Windows-Modus folgend.</summary>
    public ThemeMode Mode { get; set; } = ThemeMode.System;

    /// <summary>Einzelne Farben, nur im hellen Modus; Bezeichner in <see cref="ColorKeys"/>.</summary>
    public Dictionary<string, string> Light { get; set; } = new();

    /// <summary>Einzelne Farben, nur im dunklen Modus; Bezeichner in <see cref="ColorKeys"/>.</summary>
    public Dictionary<string, string> Dark { get; set; } = new();

    /// <summary>Ob E-Mails im dunklen Erscheinungsbild ebenfalls dunkel dargestellt werden.</summary>
    public bool DarkMessages { get; set; } = true;

    /// <summary>Die Anpassungen des gewählten Erscheinungsbildes.</summary>
    public Dictionary<string, string> Overrides(bool dark) => dark ? Dark : Light;

    /// <summary>Ob im aufgelösten Erscheinungsbild die dunkle Palette zu wählen ist.</summary>
    public bool IsDark(bool systemDark) => Mode == ThemeMode.Dark || (Mode == ThemeMode.System && systemDark);
}

/// <summary>Die bekannten Bezeichner einer aufgelösten Farbpalette.</summary>
public static class ColorKeys
{
    /// <summary>
    /// These strings are the keys stored in ColorSettings.Light and Dark, so renaming one drops
    /// existing overrides for it: Resolve skips keys the palette does not contain.
    /// </summary>
    public const string Accent = "Accent";
    public const string AccentDark = "AccentDark";
    public const string AccentLight = "AccentLight";
    public const string Highlight = "Highlight";
    public const string Nav = "Nav";
    public const string NavHover = "NavHover";
    public const string NavText = "NavText";
    /// <summary>Kopfzeile mit Menü und Suche; folgt sonst der Navigationsleiste (<see cref="Nav"/>).</summary>
    public const string Header = "Header";
    /// <summary>Schrift in der Kopfzeile; ohne Einzelanpassung ergibt sie sich aus der Hintergrundhelligkeit.</summary>
    public const string HeaderText = "HeaderText";
    /// <summary>
    /// Background through Today are derived from Nav, Accent or Highlight and the background
    /// lightness unless a scheme gives fixed values.
    /// </summary>
    public const string Background = "Background";
    public const string Pane = "Pane";
    public const string CommandBar = "CommandBar";
    public const string Border = "Border";
    public const string Selection = "Selection";
    public const string Hover = "Hover";
    public const string Text = "Text";
    public const string TextMuted = "TextMuted";
    public const string Unread = "Unread";
    public const string Danger = "Danger";
    public const string Today = "Today";

    /// <summary>
    /// Order is the display order on the settings page; Header sits after Highlight here although
    /// its constant is declared after NavText. A key missing from this list has no row to edit.
    /// </summary>
    public static readonly string[] All =
    [
        Accent, AccentDark, AccentLight, Highlight, Header, HeaderText, Nav, NavHover, NavText, Background, Pane,
        CommandBar, Border, Selection, Hover, Text, TextMuted, Unread, Danger, Today
    ];

    /// <summary>Der Anzeigename eines Bezeichners für die Einstellungsseite.</summary>
    public static string Label(string key) => key switch
    {
        Accent      => L.T("Akzentfarbe (Schaltflächen, aktive Bereiche)"),
        AccentDark  => L.T("Akzent dunkel (Symbole, Überschriften)"),
        AccentLight => L.T("Akzent hell (Hinweisleisten, Felder)"),
        Highlight   => L.T("Markierung und Zähler"),
        Header      => L.T("Kopfzeile oben mit Menü und Suche"),
        HeaderText  => L.T("Schrift in der Kopfzeile"),
        Nav         => L.T("Navigationsleiste links"),
        NavHover    => L.T("Navigationsleiste beim Zeigen"),
        NavText     => L.T("Symbole und Schrift in der Navigationsleiste"),
        Background  => L.T("Hintergrund"),
        Pane        => L.T("Hintergrund der Ordnerliste"),
        CommandBar  => L.T("Menüband"),
        Border      => L.T("Rahmen und Trennlinien"),
        Selection   => L.T("Ausgewählte Zeile"),
        Hover       => L.T("Zeile beim Zeigen"),
        Text        => L.T("Schrift"),
        TextMuted   => L.T("Schrift für Nebeninformationen"),
        Unread      => L.T("Ungelesene Nachrichten"),
        Danger      => L.T("Fehler und Warnungen"),
        Today       => L.T("Heute im Kalender"),
        _           => key,
    };
}
