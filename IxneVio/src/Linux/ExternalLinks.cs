/*
 * Decides whether a link may be opened and hands permitted ones to Shell.Open. The scheme comes
 * from an anchored regex: blocked schemes are rejected and direct ones open at once. Any other
 * scheme first needs a handler reported by xdg-mime, which is only queried on Linux, and then a
 * confirmation unless it was confirmed this session or is persistently trusted. The persistent set
 * is read lazily from link-protocols.json, cached in _trustedSchemes, and rewritten when
 * SetTrustedSchemes runs or the user picks "always"; session confirmations live only in memory.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.RegularExpressions;

using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;

using Avalonia.Controls;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>Prueft Links und oeffnet sie mit Zustimmung im zugeordneten Programm.</summary>
/// <remarks>
/// Gefaehrliche Schemata werden nie geoeffnet. Web-, mailto- und Telefonlinks oeffnen direkt;
/// fuer alle anderen fragt das Programm einmal je Schema nach, ob das registrierte Programm
/// gestartet werden darf.</remarks>
public static class ExternalLinks
{
    /// <summary>Das Schema am Anfang einer Adresse.</summary>
    private static readonly Regex SchemeRegex = new("^([a-z][a-z0-9+.\\-]*):", RegexOptions.IgnoreCase);

    /// <summary>Schemata, die ohne Rueckfrage geoeffnet werden.</summary>
    private static readonly HashSet<string> DirectSchemes = new(StringComparer.OrdinalIgnoreCase)
    {
        "http", "https", "mailto", "tel", "callto", "sip"
    };

    /// <summary>Schemata, die nie geoeffnet werden.</summary>
    private static readonly HashSet<string> BlockedSchemes = new(StringComparer.OrdinalIgnoreCase)
    {
        "file", "javascript", "vbscript", "data", "about", "blob", "res", "shell",
        "hcp", "ms-msdt", "search-ms", "search", "ms-officecmd", "ms-appinstaller",
        "ms-excel", "ms-word", "ms-powerpoint", "ms-access", "ms-cxh", "ms-cxh-full",
        "ms-settings", "ms-its", "mk", "its", "jar", "ldap", "microsoft-edge",
        "ms-browser-extension", "ms-quick-assist", "smb", "sftp", "ssh", "nfs", "trash",
        "computer", "network", "recent", "burn", "admin", "appstream", "apt"
    };

    /// <summary>Schemata, die in dieser Sitzung bestaetigt wurden.</summary>
    private static readonly HashSet<string> ConfirmedSchemes = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Null until LoadTrusted or SetTrustedSchemes first runs; afterwards every read and change
    /// goes through this one set and the file is not read again.
    /// </summary>
    private static HashSet<string>? _trustedSchemes;

    private static string StorePath => Path.Combine(ProfileManager.AppDataFolder, "link-protocols.json");

    /// <summary>Die dauerhaft vertrauten Schemata, sortiert.</summary>
    public static IReadOnlyList<string> TrustedSchemes => LoadTrusted().OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>Ersetzt die dauerhaft vertrauten Schemata und speichert sie.</summary>
    public static void SetTrustedSchemes(IEnumerable<string> schemes)
    {
        // Entries are normalized, e.g. " Abc: " becomes "abc"; empty and blocked entries are
        // dropped.
        _trustedSchemes = new HashSet<string>(
            schemes.Select(s => s.Trim().TrimEnd(':').ToLowerInvariant()).Where(s => s.Length > 0 && !BlockedSchemes.Contains(s)),
            StringComparer.OrdinalIgnoreCase);
        // Session confirmations for schemes missing from the new set are withdrawn, so removing a
        // scheme from the list also ends its confirmation for this session.
        ConfirmedSchemes.RemoveWhere(s => !_trustedSchemes.Contains(s));
        SaveTrusted();
    }

    /// <summary>Das Schema einer Adresse in Kleinbuchstaben oder null.</summary>
    public static string? Scheme(string uri)
    {
        Match match = SchemeRegex.Match(uri ?? string.Empty);
        return match.Success ? match.Groups[1].Value.ToLowerInvariant() : null;
    }

    /// <summary>Oeffnet einen Link, wenn das Schema erlaubt ist.</summary>
    /// <remarks>
    /// Fuer Schemata ausserhalb der direkt erlaubten fragt
    /// <see cref="LinkConfirmWindow"/> nach, ob das Programm fuer diese Sitzung oder
    /// immer vertraut werden soll. Liefert true, wenn der Link geoeffnet wurde.</remarks>
    public static async Task<bool> OpenAsync(Window? owner, string uri)
    {
        string? scheme = Scheme(uri);
        // Links without a scheme and blocked schemes fail without any prompt.
        if (scheme == null || BlockedSchemes.Contains(scheme))
        {
            return false;
        }

        if (!DirectSchemes.Contains(scheme))
        {
            // On systems other than Linux Handler returns null, so every non-direct scheme ends in
            // the "no program registered" message.
            string? handler = Handler(scheme);
            if (handler == null)
            {
                await Dialogs.InfoAsync(owner, Localization.L.T("Link öffnen"),
                    Localization.L.T("Für Links mit „{0}:“ ist auf diesem Computer kein Programm registriert.\n\n{1}", scheme, Shorten(uri)));
                return false;
            }
            // The dialog appears only if neither the session set nor the persistent set holds the
            // scheme.
            if (!ConfirmedSchemes.Contains(scheme) && !LoadTrusted().Contains(scheme))
            {
                LinkTrust? trust = await new LinkConfirmWindow(uri, scheme, ProgramName(handler, scheme)).ShowDialog<LinkTrust?>(owner);
                // Null means the dialog was closed without a choice, so nothing is opened or
                // recorded.
                if (trust == null)
                {
                    return false;
                }
                if (trust == LinkTrust.Session)
                {
                    ConfirmedSchemes.Add(scheme);
                }
                else if (trust == LinkTrust.Always)
                {
                    // Adds to the cached set and writes the whole set back.
                    LoadTrusted().Add(scheme);
                    SaveTrusted();
                }
            }
        }

        Shell.Open(uri);
        return true;
    }

    /// <summary>Kuerzt lange Adressen fuer die Anzeige.</summary>
    private static string Shorten(string uri)
    {
        // Longer addresses are cut to 300 characters plus an ellipsis.
        return uri.Length > 300 ? uri[..300] + "…" : uri;
    }

    /// <summary>Der Desktopeintrag des fuer das Schema registrierten Programms.</summary>
    private static string? Handler(string scheme)
    {
        if (!OperatingSystem.IsLinux())
        {
            return null;
        }
        try
        {
            var start = new ProcessStartInfo("xdg-mime") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in new[] { "query", "default", "x-scheme-handler/" + scheme })
            {
                start.ArgumentList.Add(arg);
            }
            using Process? process = Process.Start(start);
            if (process == null)
            {
                return null;
            }
            // Output is a desktop id such as "foo.desktop"; empty output means no handler. The
            // read finishes before the five-second wait.
            string output = process.StandardOutput.ReadToEnd().Trim();
            process.WaitForExit(5000);
            return output.Length > 0 ? output : null;
        }
        catch (Exception ex)
        {
            Log.Info("xdg-mime: " + ex.Message);
            return null;
        }
    }

    /// <summary>Der Anzeigename des Programms aus seinem Desktopeintrag.</summary>
    private static string ProgramName(string desktopFile, string scheme)
    {
        string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        var roots = new List<string>();
        string? dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        // Search order follows the XDG rules: the user data directory first, then XDG_DATA_DIRS,
        // defaulting to /usr/local/share and /usr/share.
        roots.Add(dataHome is { Length: > 0 } ? dataHome : Path.Combine(home, ".local", "share"));
        string? dataDirs = Environment.GetEnvironmentVariable("XDG_DATA_DIRS");
        roots.AddRange((dataDirs is { Length: > 0 } ? dataDirs : "/usr/local/share:/usr/share").Split(':'));
        foreach (string root in roots)
        {
            string path = Path.Combine(root, "applications", desktopFile);
            if (File.Exists(path))
            {
                try
                {
                    // Only an unlocalized "Name=" line matches, since localized keys begin with
                    // "Name[".
                    string? name = File.ReadLines(path).FirstOrDefault(l => l.StartsWith("Name=", StringComparison.Ordinal));
                    // A bare "Name=" with no value is skipped and the search continues with the
                    // next root.
                    if (name is { Length: > 5 })
                    {
                        return name[5..].Trim();
                    }
                }
                catch (IOException)
                {
                }
            }
        }
        string fileName = Path.GetFileNameWithoutExtension(desktopFile);
        // Fallback is the desktop id without its extension, or the scheme itself.
        return fileName.Length > 0 ? fileName : scheme;
    }

    /// <summary>Laedt die dauerhaft vertrauten Schemata einmalig aus der Datei.</summary>
    private static HashSet<string> LoadTrusted()
    {
        if (_trustedSchemes != null)
        {
            return _trustedSchemes;
        }
        _trustedSchemes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            if (File.Exists(StorePath))
            {
                // Expects a JSON array of strings, and a JSON null counts as empty; blocked
                // entries in the file are ignored.
                foreach (string? scheme in JsonSerializer.Deserialize<List<string>>(File.ReadAllText(StorePath)) ?? [])
                {
                    if (!string.IsNullOrWhiteSpace(scheme) && !BlockedSchemes.Contains(scheme))
                    {
                        _trustedSchemes.Add(scheme.ToLowerInvariant());
                    }
                }
            }
        }
        catch (Exception exception) when (exception is IOException or JsonException or UnauthorizedAccessException)
        {
        }
        // After a read or parse error the set keeps whatever was added so far, and it is cached
        // without a retry.
        return _trustedSchemes;
    }

    /// <summary>Speichert die dauerhaft vertrauten Schemata.</summary>
    private static void SaveTrusted()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath)!);
            // Serializes the sorted TrustedSchemes list; a write error is ignored and the
            // in-memory set keeps the change for this run.
            File.WriteAllText(StorePath, JsonSerializer.Serialize(TrustedSchemes, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
        }
    }
}
