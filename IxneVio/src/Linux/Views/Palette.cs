using Avalonia.Media;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Die festen Farben des Kalenders als Avalonia-Farben.</summary>
public static class Palette
{
    /// <summary>Die Hausfarbe, die ein Termin ohne Kalender- oder Kategoriefarbe zeigt.</summary>
    public static Color Accent => Color.FromUInt32(unchecked((uint)CalendarLayout.Accent));
}
