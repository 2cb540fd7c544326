using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>What the process was started with: mailto: link, file to open or profile switch.</summary>
public sealed class StartOptions
{
    public string? Profile { get; set; }
    public bool ChooseProfile { get; set; }
    public string? Mailto { get; set; }
    public List<string> Files { get; } = [];
    public string? DataFile { get; set; }
    public AppModule Module { get; set; }

    /// <summary>Führung durch die Anwendung: verborgene Karteikarten werden eingeblendet</summary>
    public bool Demo { get; set; }

    /// <summary>Treiber-Betrieb: fährt die Oberfläche ohne Eingriff still nach und schließt sich am Ende</summary>
    public bool DemoAutoRun { get; set; }

    /// <summary>Datei für die Führung; schaltet auch den Treiber-Betrieb ein</summary>
    public string? DemoNarration { get; set; }

    /// <summary>
    /// Request file passed with --mapi: a message to process rather than a file to open.
    /// </summary>
    public string? MapiRequest { get; set; }

    /// <summary>
    /// Profile and demo switches alone do not count as an open request.
    /// </summary>
    public bool HasOpenRequest => Mailto is not null || MapiRequest is not null || Files.Count > 0;

    /// <summary>All file extensions of the opening dispatch, for double-click and "Open with".</summary>
    public static readonly string[] OpenableExtensions = [".eml", ".ics", ".vcf", ".vcard"];
    public static StartOptions Parse(string[] args)
    {
        var options = new StartOptions();
        // There is no error for unknown or invalid arguments; they are skipped without a message.
        for (int i = 0; i < args.Length; i++)
        {
            string arg = args[i];
            // The checks run in this order, so a mailto: argument is never treated as a file. A
            // file that does not exist falls through and is ignored.
            if (arg.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) options.Mailto = arg;
            else if (arg.EndsWith(".dcmd", StringComparison.OrdinalIgnoreCase) && File.Exists(arg)) options.DataFile = Path.GetFullPath(arg);
            else if (OpenableExtensions.Contains(Path.GetExtension(arg), StringComparer.OrdinalIgnoreCase) && File.Exists(arg))
                options.Files.Add(Path.GetFullPath(arg));
            else if (arg == "--mapi" && i + 1 < args.Length) options.MapiRequest = Path.GetFullPath(args[++i]);
            else if ((arg == "--profile" || arg == "/profile") && i + 1 < args.Length) options.Profile = args[++i];
            else if (arg == "--profiles" || arg == "/profiles") options.ChooseProfile = true;
            else if (arg == "--demo" || arg == "/demo") options.Demo = true;
            else if (arg == "--demo-autorun" || arg == "/demo-autorun") { options.Demo = true; options.DemoAutoRun = true; }
            else if ((arg == "--demo-narration" || arg == "/demo-narration") && i + 1 < args.Length)
            { options.Demo = true; options.DemoAutoRun = true; options.DemoNarration = Path.GetFullPath(args[++i]); }
            else if ((arg == "--module" || arg == "/module") && i + 1 < args.Length && Enum.TryParse<AppModule>(args[++i], true, out var module)) options.Module = module;
        }
        return options;
    }
}
