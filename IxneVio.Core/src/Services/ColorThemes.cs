using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Eine aufgelöste Palette: je Bezeichner ein <c>#RRGGBB</c>, zu einem Erscheinungsbild.</summary>
public sealed class ColorPalette
{
    private readonly Dictionary<string, string> _colors;

    /// <summary>
    /// The dictionary is kept, not copied; changes to it later show through All and the indexer.
    /// </summary>
    public ColorPalette(Dictionary<string, string> colors, bool dark, IEnumerable<string>? customized = null)
    {
        _colors = colors;
        IsDark = dark;
        Customized = new HashSet<string>(customized ?? Array.Empty<string>());
    }

    /// <summary>Die Farbe eines Bezeichners, oder eine auffällige Ersatzfarbe, wenn er unbekannt ist.</summary>
    public string this[string key] => _colors.TryGetValue(key, out var c) ? c : "#FF00FF";

    /// <summary>Ob die Palette ein dunkles Erscheinungsbild ergibt.</summary>
    public bool IsDark { get; }

    /// <summary>Die Bezeichner, die der Anwender einzeln geändert hat; alle anderen folgen dem Schema.</summary>
    public IReadOnlySet<string> Customized { get; }

    /// <summary>Die Farbe eines Bezeichners als Rot, Grün und Blau; was sich nicht lesen lässt, fällt auf eine auffällige Ersatzfarbe.</summary>
    public (byte R, byte G, byte B) Rgb(string key) =>
        ColorThemes.Parse(this[key]) ?? (255, 0, 255);

    /// <summary>Alle aufgelösten Farben, etwa um Hintergründe von E-Mails anzupassen oder die Palette zu prüfen.</summary>
    public IReadOnlyDictionary<string, string> All => _colors;
}

/// <summary>Ein Farbschema: ein Akzent und eine Navigationsleiste; die übrigen Farben werden daraus und aus der Hintergrundhelligkeit abgeleitet.</summary>
public sealed record ColorScheme(string Id, string Name, string Accent, string Nav, string Highlight,
    IReadOnlyDictionary<string, string>? LightExact = null, IReadOnlyDictionary<string, string>? DarkExact = null);

/// <summary>Palette und Schemata; ungültige oder unbekannte Angaben kehren zum Standard zurück.</summary>
public static class ColorThemes
{
    /// <summary>Die heutigen Farben als eigenes Schema.</summary>
    public const string DefaultScheme = "petrol";

    /// <summary><see cref="ColorScheme.Name"/> durch die Übersetzung.</summary>
    public static string DisplayName(ColorScheme scheme) => L.T(scheme.Name);

    /// <summary>Das Schema mit dieser Kennung, sonst das Standardschema.</summary>
    public static ColorScheme Scheme(string id) =>
        Schemes.FirstOrDefault(s => string.Equals(s.Id, id, StringComparison.OrdinalIgnoreCase)) ?? Schemes[0];

    /// <summary>Die unveränderte Palette eines Schemas, zum Beispiel für die Vorschau in der Farbwahl.</summary>
    public static ColorPalette Base(string schemeId, bool dark) =>
        new(BaseColors(Scheme(schemeId), dark), dark, null);

    /// <summary>Die Farben, die gelten: das gewählte Schema, die Einzelanpassungen des gewählten Erscheinungsbildes,
    /// und in beiden Erscheinungsbildern folgt die Kopfzeile der Navigationsleiste, solange der Anwender sie selbst nicht anfasst.</summary>
    public static ColorPalette Resolve(ColorSettings settings, bool dark)
    {
        // A null settings object resolves exactly like a fresh one: the default scheme with no
        // overrides.
        settings ??= new ColorSettings();
        var colors = BaseColors(Scheme(settings.Scheme), dark);
        var changed = new List<string>();
        foreach (var (key, value) in settings.Overrides(dark))
        {
            // Only keys the palette already has are taken, so an unknown key stored by the user
            // cannot add a new colour.
            if (!colors.ContainsKey(key))
            {
                continue; // ein veralteter Bezeichner, er verschwindet einfach
            }
            var hex = Normalize(value);
            if (hex is null)
            {
                continue; // eine ungültige Angabe
            }
            // Stored values are written in the normalised #RRGGBB form, so "#0a8" and "#00AA88"
            // resolve alike.
            colors[key] = hex;
            changed.Add(key);
        }
        // Runs after the overrides so that a changed Nav also carries the header with it, unless
        // Header or HeaderText was overridden itself.
        FollowNav(colors, changed);
        return new ColorPalette(colors, dark, changed);
    }

    /// <summary>Abgeleitete Farben, mit den festen Farben des Schemas überschrieben, sofern es welche hat.</summary>
    private static Dictionary<string, string> BaseColors(ColorScheme scheme, bool dark)
    {
        var colors = dark ? DeriveDark(scheme) : DeriveLight(scheme);
        var exact = dark ? scheme.DarkExact : scheme.LightExact;
        if (exact is not null)
        {
            foreach (var (key, value) in exact)
            {
                // Fixed colours only replace keys they name; petrol's dark set, for instance,
                // leaves Nav and NavHover derived.
                colors[key] = value;
            }
        }
        // Header is recomputed even if a fixed set named it, so in a base palette the header
        // always matches Nav.
        FollowNav(colors, Array.Empty<string>());
        return colors;
    }

    /// <summary>Kopfzeile und Kopfschrift folgen der Navigationsleiste, solange der Anwender sie nicht anfasst.</summary>
    private static void FollowNav(Dictionary<string, string> colors, IReadOnlyCollection<string> customized)
    {
        if (!customized.Contains(ColorKeys.Header))
        {
            // Header is set before HeaderText because the text contrast is computed from the final
            // header colour.
            colors[ColorKeys.Header] = colors[ColorKeys.Nav];
        }
        if (!customized.Contains(ColorKeys.HeaderText))
        {
            colors[ColorKeys.HeaderText] = ContrastText(colors[ColorKeys.Header]);
        }
    }

    /// <summary>Die helle Palette: Oberflächen weiß, der Ton der Leiste im Hintergrund weit verteilt.</summary>
    private static Dictionary<string, string> DeriveLight(ColorScheme s) => new()
    {
        ["Accent"] = s.Accent,
        ["AccentDark"] = Mix(s.Accent, "#000000", 0.30),
        ["AccentLight"] = Mix(s.Accent, "#FFFFFF", 0.88),
        ["Highlight"] = s.Highlight,
        ["Nav"] = s.Nav,
        ["NavHover"] = Mix(s.Nav, "#FFFFFF", 0.12),
        ["NavText"] = Mix(s.Nav, "#FFFFFF", 0.85),
        ["Background"] = "#FFFFFF",
        ["Pane"] = Mix(s.Nav, "#FFFFFF", 0.965),
        ["CommandBar"] = Mix(s.Nav, "#FFFFFF", 0.95),
        ["Border"] = Mix(s.Nav, "#FFFFFF", 0.86),
        ["Selection"] = Mix(s.Accent, "#FFFFFF", 0.82),
        ["Hover"] = Mix(s.Accent, "#FFFFFF", 0.93),
        ["Text"] = "#1E2426",
        ["TextMuted"] = "#687072",
        ["Unread"] = Mix(s.Accent, "#000000", 0.20),
        ["Danger"] = "#C83428",
        ["Today"] = Mix(s.Highlight, "#FFFFFF", 0.84),
    };

    /// <summary>Die dunkle Palette: aus der Fläche <c>#161616</c> abgeleitet, die Aufteilung der hellen folgt sinngemäß.</summary>
    private static Dictionary<string, string> DeriveDark(ColorScheme s)
    {
        // The dark surface is #161616 with 12% of the Nav tone; AccentLight, Selection, Hover and
        // Today are blended on top of it so they stay in the same tint.
        var background = Mix("#161616", s.Nav, 0.12);
        return new Dictionary<string, string>
        {
            ["Accent"] = Mix(s.Accent, "#FFFFFF", 0.30),
            ["AccentDark"] = Mix(s.Accent, "#FFFFFF", 0.45),
            ["AccentLight"] = Mix(background, s.Accent, 0.25),
            ["Highlight"] = s.Highlight,
            ["Nav"] = Mix(s.Nav, "#000000", 0.35),
            ["NavHover"] = Mix(Mix(s.Nav, "#000000", 0.35), "#FFFFFF", 0.10),
            ["NavText"] = Mix(s.Nav, "#FFFFFF", 0.85),
            ["Background"] = background,
            ["Pane"] = Mix("#1E1E1E", s.Nav, 0.15),
            ["CommandBar"] = Mix("#1E1E1E", s.Nav, 0.15),
            ["Border"] = Mix("#3A3A3A", s.Nav, 0.30),
            ["Selection"] = Mix(background, s.Accent, 0.32),
            ["Hover"] = Mix(background, s.Accent, 0.16),
            ["Text"] = "#E6ECEC",
            ["TextMuted"] = "#9AA7A8",
            ["Unread"] = Mix(s.Accent, "#FFFFFF", 0.50),
            ["Danger"] = "#F2B8B5",
            ["Today"] = Mix(background, s.Highlight, 0.22),
        };
    }

    /// <summary><c>#RRGGBB</c> oder <c>#RGB</c> als Rot, Grün und Blau; alles andere ergibt <c>null</c>.</summary>
    public static (byte R, byte G, byte B)? Parse(string? value)
    {
        var s = (value ?? string.Empty).Trim().TrimStart('#');
        if (s.Length == 3) // die Kurzform #RGB gilt auch
        {
            // "#0A8" becomes "00AA88": each digit is doubled, not padded.
            s = string.Concat(s.Select(c => new string(c, 2)));
        }
        // The length check comes first so TryParse never sees eight digits, which would carry an
        // alpha channel.
        if (s.Length != 6 || !int.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
        {
            return null;
        }
        // The top byte of v is always zero here because only six hex digits reach this point.
        return ((byte)(v >> 16), (byte)(v >> 8 & 0xFF), (byte)(v & 0xFF));
    }

    /// <summary><c>#RGB</c> gilt wie <c>#RRGGBB</c>, das gespeicherte Feld trägt immer die letzte Form.</summary>
    public static string? Normalize(string? value) =>
        Parse(value) is var (r, g, b) ? ToHex(r, g, b) : null;

    /// <summary>Die Form <c>#RRGGBB</c> mit großen hexadezimalen Ziffern.</summary>
    public static string ToHex(byte r, byte g, byte b) =>
        string.Concat('#', r.ToString("X2", CultureInfo.InvariantCulture),
            g.ToString("X2", CultureInfo.InvariantCulture), b.ToString("X2", CultureInfo.InvariantCulture));

    /// <summary>Ein Anteil der zweiten Farbe in der ersten, je Farbkanal.</summary>
    public static string Mix(string a, string b, double amount)
    {
        // An unreadable colour counts as black rather than failing, so a bad scheme value still
        // yields a palette.
        var (r1, g1, b1) = Parse(a) ?? (0, 0, 0);
        var (r2, g2, b2) = Parse(b) ?? (0, 0, 0);
        // Linear blend per channel, rounded: Mix("#000000", "#FFFFFF", 0.5) gives channel 0 +
        // 255*0.5 = 127.5, rounded to 128, so "#808080". With amount outside 0..1 the byte cast
        // can wrap.
        static byte M(byte p, byte q, double t) => (byte)Math.Round(p + (q - p) * t);
        return ToHex(M(r1, r2, amount), M(g1, g2, amount), M(b1, b2, amount));
    }

    /// <summary>Die Schriftfarbe zu einem Untergrund: dunkel auf hellem, weiß auf dunklem; ein unlesbarer Untergrund gilt als weiß.</summary>
    public static string ContrastText(string background)
    {
        var (r, g, b) = Parse(background) ?? (255, 255, 255);
        // Weighted brightness scaled to 0..1. For the petrol Nav #123438 it is (0.299*18 +
        // 0.587*52 + 0.114*56)/255 ≈ 0.16, below 0.6, so header text is white.
        var luminance = (0.299 * r + 0.587 * g + 0.114 * b) / 255;
        return luminance > 0.6 ? "#1E2426" : "#FFFFFF";
    }

    /// <summary>Neue Schemata nur hier eintragen. Schemata ohne feste Farben werden ganz aus Akzent, Leiste und Hervorhebung abgeleitet.
    /// Der erste Eintrag ist der Standard und gilt für unbekannte Kennungen.</summary>
    public static IReadOnlyList<ColorScheme> Schemes { get; } =
    [
        // DE:  Die heutigen Farben als benanntes Schema.
        // EN:  The current colours as a named scheme.
        new("petrol", "Petrol", Accent: "#00786E", Nav: "#123438", Highlight: "#FFB300",
            LightExact: new Dictionary<string, string>
            {
                ["Accent"] = "#00786E",
                ["AccentDark"] = "#00544E",
                ["AccentLight"] = "#E0F2F0",
                ["Highlight"] = "#FFB300",
                ["Nav"] = "#123438",
                ["NavHover"] = "#224E52",
                ["NavText"] = "#DCECEA",
                ["Background"] = "#FFFFFF",
                ["Pane"] = "#F7F8F8",
                ["CommandBar"] = "#F2F5F5",
                ["Border"] = "#DAE0E0",
                ["Selection"] = "#D1ECE8",
                ["Hover"] = "#EEF4F3",
                ["Text"] = "#1E2426",
                ["TextMuted"] = "#687072",
                ["Unread"] = "#006058",
                ["Danger"] = "#C83428",
                ["Today"] = "#FFF4D6",
            },
            DarkExact: new Dictionary<string, string>
            {
                ["Accent"] = "#4DB6AC",
                ["AccentLight"] = "#17302D",
                ["Border"] = "#34403F",
                ["Text"] = "#E6ECEC",
                ["TextMuted"] = "#9AA7A8",
                ["Background"] = "#161B1C",
                ["Pane"] = "#1D2425",
                ["CommandBar"] = "#1D2425",
                ["Selection"] = "#17302D",
                ["Danger"] = "#F2B8B5",
            }),

        // Die übrigen Schemata folgen allein aus Akzent, Leiste und Hervorhebung.
        // DE:  Blau.
        // EN:  Blue.
        new("blue", "Blau", Accent: "#0F6CBD", Nav: "#1B2A41", Highlight: "#FFB300"),
        // DE:  Grün.
        // EN:  Green.
        new("green", "Grün", Accent: "#2E7D32", Nav: "#1E3A22", Highlight: "#FFC107"),
        // DE:  Violett.
        // EN:  Violet.
        new("violet", "Violett", Accent: "#6A3FB5", Nav: "#2A1F45", Highlight: "#FFB300"),
        // DE:  Rot.
        // EN:  Red.
        new("red", "Rot", Accent: "#B3261E", Nav: "#3A1D1D", Highlight: "#FFC107"),
        // DE:  Orange.
        // EN:  Orange.
        new("orange", "Orange", Accent: "#C25E00", Nav: "#3B2614", Highlight: "#FFD54F"),
        // DE:  Graphit.
        // EN:  Graphite.
        new("graphite", "Graphit", Accent: "#546E7A", Nav: "#263238", Highlight: "#FFB300"),
    ];
}
