using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>Das Programmsymbol für alle Fenster.</summary>
/// <remarks>
/// Avalonia erbt das Fenstersymbol nicht vom Eltern- zum Kindfenster. Ohne
/// ausdrückliches Symbol zeigen Kalender-, Kontakte- und Einstellungsfenster
/// das Avalonia-Standardsymbol.
/// </remarks>
public static class AppIcon
{
    /// <summary>
    /// Every cache stays null after a failed load, so the next access tries again instead of
    /// keeping the failure.
    /// </summary>
    private static readonly Uri IconUri = new("avares://ixnevio/Assets/IxneVio.ico");

    private static WindowIcon? _window;
    private static Bitmap? _logo;
    private static byte[]? _png;

    /// <summary>Einzelbild, das Avalonia selbst auswählt.</summary>
    public static WindowIcon Window => _window ??= Load(s => new WindowIcon(s))!;

    /// <summary>Das Logo als Darstellungsbild.</summary>
    public static Bitmap? Logo => _logo ??= LogoPng is { } png ? new Bitmap(new MemoryStream(png)) : null;

    /// <summary>Das größte enthaltene Bild als PNG-Daten für die Systemsymbole.</summary>
    /// <remarks>
    /// Das X11-Fenster bekommt `<see cref="Window"/>` selbst; der Desktopeintrag
    /// braucht aber eine Bilddatei
    /// (siehe <see cref="DesktopIntegration.WriteDesktopFile"/>).
    /// </remarks>
    private static byte[]? LogoPng => _png ??= Load(LargestFrame);

    /// <summary>
    /// Setzt das Symbol nachträglich auf jedem Fenster, das keines hat — auch auf
    /// solchen, die Avalonia selbst öffnet. Oberfläche im UI-Thread aufrufen.
    /// </summary>
    public static void Register()
    {
        // The ??= keeps any icon a window sets for itself. Only windows opened without an icon get
        // the shared one.
        Avalonia.Controls.Window.WindowOpenedEvent.AddClassHandler<Window>((window, _) => window.Icon ??= Window);
    }

    /// <summary>Stellt die PNG-Datei her, die das Desktopsymbol benennt.</summary>
    /// <remarks>
    /// Der Desktopeintrag nennt das Symbol nur beim Namen; die Datei muss deshalb
    /// im Symbolthema unter hicolor liegen. Liefert false, wenn kein Bild vorliegt
    /// oder das Schreiben scheitert.
    /// </remarks>
    public static bool SavePng(string path)
    {
        if (LogoPng is not { } png)
        {
            return false;
        }

        try
        {
            // A bare file name gives an empty directory, which CreateDirectory rejects, and the
            // catch then returns false.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllBytes(path, png);
            return true;
        }
        catch (Exception ex)
        {
            Services.Log.Error("Programmsymbol speichern", ex);
            return false;
        }
    }

    private static T? Load<T>(Func<Stream, T> create) where T : class
    {
        try
        {
            // The stream is disposed when Load returns, so create must read everything it needs
            // before it returns.
            using var stream = AssetLoader.Open(IconUri);
            return create(stream);
        }
        catch (Exception ex)
        {
            Services.Log.Error("Programmsymbol laden", ex);
            return null;
        }
    }

    /// <summary>Das Bild mit der größten Kantenlänge aus einer ICO-Datei.</summary>
    private static byte[]? LargestFrame(Stream stream)
    {
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        var ico = memory.ToArray();
        // The ICO header is a reserved word, a type word (1 = icon) and an image count. Shorter
        // data or any other type yields null.
        if (ico.Length < 6 || BitConverter.ToUInt16(ico, 2) != 1)
        {
            return null;
        }

        ushort count = BitConverter.ToUInt16(ico, 4);
        int best = -1;
        int bestSize = 0;
        for (int i = 0; i < count; i++)
        {
            // Directory entries are 16 bytes each after the 6-byte header, so entry 2 starts at 6
            // + 2*16 = 38. A truncated directory ends the scan.
            int entry = 6 + i * 16;
            if (entry + 16 > ico.Length)
            {
                break;
            }
            // A width byte of 0 means 256 pixels. On a tie the first entry is kept.
            int size = ico[entry] == 0 ? 256 : ico[entry];
            if (size > bestSize)
            {
                bestSize = size;
                best = entry;
            }
        }
        if (best < 0)
        {
            return null;
        }

        // Entry bytes 8 to 11 hold the image size and bytes 12 to 15 its offset in the file.
        int length = BitConverter.ToInt32(ico, best + 8);
        int offset = BitConverter.ToInt32(ico, best + 12);
        if (offset < 0 || length <= 0 || offset + length > ico.Length)
        {
            return null;
        }

        var frame = ico.AsSpan(offset, length);
        // Only the largest frame is considered, and only if it starts with the PNG signature. A
        // largest frame stored as a bitmap gives null.
        return frame.Length > 8 && frame[0] == 0x89 && frame[1] == 0x50 ? frame.ToArray() : null;
    }
}
