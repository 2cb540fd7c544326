using System;
using System.Windows.Forms;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Übergang zwischen WinForms-<see cref="Keys"/> und dem portablen Tastenkürzel (<see cref="KeyChord"/>).</summary>
public static class KeyChords
{
    /// <summary>Aus den Tastendaten eines <c>KeyDown</c>.</summary>
    public static KeyChord From(Keys keyData)
    {
        var code = keyData & Keys.KeyCode;
        string key;
        // NumPad keys map to the same name as the top-row digit, so NumPad5 gives "D5" and matches
        // the chord for D5.
        if (code >= Keys.NumPad0 && code <= Keys.NumPad9) key = "D" + (code - Keys.NumPad0);   // Ziffernblock: gleiches Kürzel wie oben
        else key = code.ToString();
        // Modifiers are read as flags from the full key data, while the key name comes only from
        // the KeyCode part.
        return KeyChord.Create(keyData.HasFlag(Keys.Control), keyData.HasFlag(Keys.Alt), keyData.HasFlag(Keys.Shift), key);
    }

    /// <summary>
    /// Aus einem Kürzel das <see cref="Keys"/> zum Zuweisen an <c>ShortcutKeys</c>/<c>KeyboardShortcut</c> — <c>None</c>,
    /// wenn es nicht abbildbar ist.
    /// </summary>
    public static Keys ToKeys(KeyChord chord)
    {
        // An empty chord means no shortcut is assigned.
        if (chord.IsEmpty) return Keys.None;
        // These names are mapped explicitly. Every other name must match a Keys member name, or no
        // shortcut is set.
        var key =
            chord.Key == "Enter" ? Keys.Enter :
            chord.Key == "PageUp" ? Keys.PageUp :
            chord.Key == "PageDown" ? Keys.PageDown :
            chord.Key == "Comma" ? Keys.Oemcomma :
            Enum.TryParse<Keys>(chord.Key, out var parsed) ? parsed : Keys.None;
        // Returning None here keeps modifiers alone from becoming a shortcut.
        if (key == Keys.None) return Keys.None;
        return key | (chord.Ctrl ? Keys.Control : Keys.None) | (chord.Alt ? Keys.Alt : Keys.None) | (chord.Shift ? Keys.Shift : Keys.None);
    }

    /// <summary>Beschriftet einen Menüeintrag mit dem zugewiesenen Kürzel (<c>Strg+R</c> o. Ä.).</summary>
    public static void Label(ToolStripMenuItem item, string id) =>
        item.ShortcutKeyDisplayString = ShortcutMap.Current.Display(id);

    /// <summary>Das <see cref="Keys"/> des Kürzels <paramref name="id"/> — zum Einsetzen in bestehende <c>ShortcutKeys</c>-Stellen.</summary>
    public static Keys KeysOf(string id) => ToKeys(ShortcutMap.Current.Get(id));
}
