/*
 * Converts Avalonia key input into the platform-independent KeyChord and back into a KeyGesture,
 * which is used to show configured shortcuts on menu items.
 */
using Avalonia.Controls;
using Avalonia.Input;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public static class KeyChords
{
  public static KeyChord From(Key key, KeyModifiers modifiers)
  {
    // Number-pad digits take the same names as top-row digits, so NumPad5 becomes "D5" and both
    // keys yield the same chord.
    var name = (int)key >= (int)Key.NumPad0 && (int)key <= (int)Key.NumPad9 ? "D" + ((int)key - (int)Key.NumPad0) : key.ToString();
    return KeyChord.Create(
      modifiers.HasFlag(PlatformKeys.Command),
      modifiers.HasFlag(KeyModifiers.Alt),
      modifiers.HasFlag(KeyModifiers.Shift),
      name);
  }

  public static KeyChord From(KeyEventArgs e) => From(e.Key, e.KeyModifiers);

  // Translates the platform-independent chord back into Avalonia's gesture type.
  public static KeyGesture? ToGesture(KeyChord chord)
  {
    if (chord.IsEmpty)
      return null;

    // A stored "Comma" must become Avalonia's "OemComma" name to parse; any other unparsable name
    // returns null.
    var keyName = chord.Key == "Comma" ? "OemComma" : chord.Key;
    if (!System.Enum.TryParse(keyName, out Key key))
      return null;

    var mods = (chord.Ctrl ? PlatformKeys.Command : default)
      | (chord.Alt ? KeyModifiers.Alt : default)
      | (chord.Shift ? KeyModifiers.Shift : default);
    return new KeyGesture(key, mods);
  }

  /// <summary>
  /// The menu item shows the gesture currently mapped to this id, or none if it cannot be
  /// converted.
  /// </summary>
  public static void Label(MenuItem item, string id) =>
    item.InputGesture = ToGesture(ShortcutMap.Current.Get(id));
}
