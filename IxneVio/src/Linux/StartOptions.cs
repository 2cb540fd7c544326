namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>What a start was asked to do, parsed from its command line.</summary>
public sealed class StartOptions
{
    public string? Profile { get; set; }

    /// <summary>`--profiles`: show the profile picker.</summary>
    public bool ChooseProfile { get; set; }

    public string? Module { get; set; }

    /// <summary>`mailto:` link to start a new message with.</summary>
    public string? Mailto { get; set; }

    /// <summary>Files to open, in the order given.</summary>
    public List<string> Files { get; } = [];

    /// <summary>Extensions `Files` takes, matched case-insensitively.</summary>
    public static readonly string[] OpenableExtensions = [".eml", ".ics", ".vcf", ".vcard"];

    /// <summary>Whether this start asks to open something - a `mailto:` link or
    /// a file.</summary>
    public bool HasOpenRequest => Mailto != null || Files.Count > 0;

    /// <param name="args">The command line arguments.</param>
    public static StartOptions Parse(IReadOnlyList<string> args)
    {
        var options = new StartOptions();
        for (var i = 0; i < args.Count; i++)
        {
            var arg = args[i];
            // A mailto: link wins over every other reading of the argument. A later link replaces
            // an earlier one.
            if (arg.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            {
                options.Mailto = arg;
                continue;
            }

            // `file://` links are what browsers and file managers hand over;
            // kept when the file exists.
            if (arg.StartsWith("file://", StringComparison.OrdinalIgnoreCase)
                && Uri.TryCreate(arg, UriKind.Absolute, out var link)
                && File.Exists(link.LocalPath))
            {
                options.Files.Add(link.LocalPath);
                continue;
            }

            // A plain path needs a listed extension and an existing file, and it is stored
            // absolute. An option that needs a value is ignored when it is the last argument.
            // --data's value is skipped so it isn't read as a file.
            if (OpenableExtensions.Contains(Path.GetExtension(arg), StringComparer.OrdinalIgnoreCase)
                && File.Exists(arg))
            {
                options.Files.Add(Path.GetFullPath(arg));
            }
            else if (arg == "--profile" && i + 1 < args.Count) options.Profile = args[++i];
            else if (arg == "--profiles") options.ChooseProfile = true;
            else if (arg == "--module" && i + 1 < args.Count) options.Module = args[++i];
            else if (arg == "--data" && i + 1 < args.Count) i++; // its value is skipped here
        }
        // Unknown arguments are dropped without notice.
        return options;
    }
}
