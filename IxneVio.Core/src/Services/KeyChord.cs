using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Ein Tastenkürzel als unveränderlicher Wert (für die gemeinsame Skript-Mechanik in der Form {c,a,s,k}).
/// Frei von UI-Bezug, damit er ohne Oberfläche unit-testbar bleibt.
/// </summary>
public readonly record struct KeyChord(bool Ctrl, bool Alt, bool Shift, string Key)
{
    /// <summary>
    /// Benannte Keys in ihrer kanonischen Schreibweise; Normalize liefert sie unabhängig von
    /// Groß- und Kleinschreibung.
    /// </summary>
    private static readonly string[] NamedKeys =
    {
        "Enter", "Escape", "Delete", "Back", "Insert", "Home", "End",
        "PageUp", "PageDown", "Left", "Right", "Up", "Down", "Space", "Tab", "Comma",
    };

    /// <summary>Kein Kürzel (das Feld ist leer).</summary>
    public static KeyChord None => default;

    public bool IsEmpty => string.IsNullOrEmpty(Key);

    /// <summary>
    /// Ob ein Name gültig ist: ein Einzelzeichen, eine Ziffer, eine F-Taste oder einer der benannten Keys
    /// (Synonyme wie 'Return' werden dabei normalisiert).
    /// </summary>
    public static bool IsValidKey(string key) => Normalize(key) != null;

    /// <summary>
    /// Normalisiert einen Key-Namen: Einzelbuchstaben werden groß geschrieben, Zifferntasten zu
    /// "D0" bis "D9", F-Tasten und benannte Keys unifiziert; unbekannte Namen liefern null.
    /// </summary>
    public static string? Normalize(string? key)
    {
        if (string.IsNullOrWhiteSpace(key)) return null;
        key = key.Trim();
        if (key.Length == 1 && char.IsAsciiLetter(key[0])) return key.ToUpperInvariant();
        if (key.Length == 1 && char.IsAsciiDigit(key[0])) return "D" + key;
        if (key.Length == 2 && (key[0] is 'D' or 'd') && char.IsAsciiDigit(key[1])) return "D" + key[1];
        if (key.Length is 2 or 3 && (key[0] is 'F' or 'f')
            && int.TryParse(key.AsSpan(1), out var number) && number is >= 1 and <= 12) return "F" + number;
        if (key.Equals("Return", StringComparison.OrdinalIgnoreCase)) return "Enter";
        if (key.Equals("Esc", StringComparison.OrdinalIgnoreCase)) return "Escape";
        if (key.Equals("Backspace", StringComparison.OrdinalIgnoreCase)) return "Back";
        if (key.Equals("Del", StringComparison.OrdinalIgnoreCase)) return "Delete";
        if (key.Equals("Oemcomma", StringComparison.OrdinalIgnoreCase) || key == ",") return "Comma";
        if (key.Equals("Prior", StringComparison.OrdinalIgnoreCase)) return "PageUp";
        if (key.Equals("Next", StringComparison.OrdinalIgnoreCase)) return "PageDown";
        return NamedKeys.FirstOrDefault(n => n.Equals(key, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Erzeugt ein Kürzel aus Modifikatoren und Key-Namen (None, wenn der Key unbekannt ist).</summary>
    public static KeyChord Create(bool ctrl, bool alt, bool shift, string key)
    {
        var normalized = Normalize(key);
        return normalized == null
            ? None
            : new KeyChord(ctrl, alt, shift, normalized);
    }

    /// <summary>
    /// Parst die kanonische Textform 'Ctrl+Shift+K' (auch Synonyme wie
    /// 'Return', 'Next' oder '1').
    /// </summary>
    public static KeyChord Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return None;
        var ctrl = false; var alt = false; var shift = false; string? key = null;
        foreach (var part in text.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (part.Equals("Ctrl", StringComparison.OrdinalIgnoreCase) || part.Equals("Control", StringComparison.OrdinalIgnoreCase)) ctrl = true;
            else if (part.Equals("Alt", StringComparison.OrdinalIgnoreCase)) alt = true;
            else if (part.Equals("Shift", StringComparison.OrdinalIgnoreCase)) shift = true;
            else key = part;
        }
        return Create(ctrl, alt, shift, key!);
    }

    /// <summary>Die kanonische Textform 'Ctrl+Shift+K' (die stabile Form der UserSetting).</summary>
    public override string ToString()
    {
        if (IsEmpty) return string.Empty;
        var sb = new StringBuilder();
        if (Ctrl) sb.Append("Ctrl+");
        if (Alt) sb.Append("Alt+");
        if (Shift) sb.Append("Shift+");
        return sb.Append(Key).ToString();
    }

    /// <summary>Die Form der gemeinsamen Javascript-Mechanik ({c,a,s,k} mit Kleinbuchstaben-Key-Namen).</summary>
    public string ToScript()
    {
        if (IsEmpty) return "null";
        var key = Key switch
        {
            "Enter" => "enter", "Escape" => "escape", "Delete" => "delete", "Back" => "backspace",
            "Insert" => "insert", "Home" => "home", "End" => "end", "PageUp" => "pageup",
            "PageDown" => "pagedown", "Left" => "arrowleft", "Right" => "arrowright",
            "Up" => "arrowup", "Down" => "arrowdown", "Space" => " ", "Tab" => "tab", "Comma" => ",",
            _ when Key.Length == 2 && Key[0] == 'D' && char.IsAsciiDigit(Key[1]) => Key[1].ToString(),
            _ => Key.ToLowerInvariant(),
        };
        return $"{{c:{(Ctrl ? "true" : "false")},a:{(Alt ? "true" : "false")},s:{(Shift ? "true" : "false")},k:\"{key}\"}}";
    }

    /// <summary>Die Anzeige im Einstellungsdialog (lokalisierte Key-Namen, '↑↓←→').</summary>
    public string ToDisplay()
    {
        if (IsEmpty) return L.T("(keines)");
        var parts = new List<string>();
        if (Ctrl) parts.Add(L.T("Strg"));
        if (Alt) parts.Add("Alt");
        if (Shift) parts.Add(L.T("Umschalt"));
        parts.Add(Key switch
        {
            "Enter" => L.T("Eingabe"), "Escape" => "Esc", "Delete" => L.T("Entf"),
            "Back" => L.T("Rücktaste"), "Insert" => L.T("Einfg"), "Home" => L.T("Pos1"), "End" => L.T("Ende"),
            "PageUp" => L.T("Bild↑"), "PageDown" => L.T("Bild↓"), "Left" => "←", "Right" => "→",
            "Up" => "↑", "Down" => "↓", "Space" => L.T("Leertaste"), "Tab" => "Tab", "Comma" => ",",
            _ when Key.Length == 2 && Key[0] == 'D' && char.IsAsciiDigit(Key[1]) => Key[1].ToString(),
            _ => Key,
        });
        return string.Join("+", parts);
    }

    /// <summary>
    /// Ob das Kürzel in einem Kontext benutzbar ist: Kürzel mit Ctrl oder Alt sowie F-Tasten sind es überall.
    /// Ohne diese sind nur die nicht-textigen Tasten (Entf, Einfg, Esc, Bild↑/↓, Rücktaste, Pos1, Ende,
    /// Eingabe, Leertaste) benutzbar, und das nicht im globalen Bereich und nicht beim Verfassen.
    /// </summary>
    public bool IsUsable(ShortcutScope scope)
    {
        if (IsEmpty) return false;
        if (Ctrl || Alt || (Key.Length > 1 && Key[0] == 'F' && char.IsAsciiDigit(Key[1]))) return true;
        return scope is not (ShortcutScope.Global or ShortcutScope.Compose) && Key is
            "Delete" or "Insert" or "Escape" or "PageUp" or "Back" or "Home" or "End" or "Enter" or "Space" or "PageDown";
    }
}
