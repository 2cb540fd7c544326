using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using Avalonia.Controls;
using Avalonia.Platform;
using Avalonia.X11.Interop;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>WebKitGTK spell checking for the webview editor and reader.
/// WebKitGTK spell checks itself once a context has a language and
/// <c>webkit_web_context_set_spell_checking_enabled</c> was called - the part
/// Avalonia doesn't expose. Without a word list, checking is left off.</summary>
public static class SpellChecking
{
    /// <summary>
    /// Every DllImport below binds to this soname.
    /// </summary>
    const string WebKit = "libwebkit2gtk-4.1.so.0";

    // GLib entry points, called on the GLib thread through the library
    // Avalonia already loaded for its own webview.

    [DllImport(WebKit)]
    static extern nint webkit_web_view_get_context(nint webView);

    [DllImport(WebKit)]
    static extern void webkit_web_context_set_spell_checking_enabled(nint context, int enabled);

    [DllImport(WebKit)]
    static extern void webkit_web_context_set_spell_checking_languages(
        nint context, nint[] languages);

    // Folders searched for hunspell word lists.
    static readonly string[] DictionaryFolders =
    [
        "/usr/share/hunspell",
        "/usr/share/myspell",
        "/usr/share/myspell/dicts",
    ];

    static bool _autoDetect = true;
    static List<string> _extra = [];

    /// <summary>Word list names to look for a culture, most specific first.</summary>
    public static List<string> Candidates(string culture)
    {
        // "de-CH" gives "de_CH", then de_AT, de_DE, de_CH and de. Distinct keeps the first de_CH,
        // so the result is de_CH, de_AT, de_DE, de.
        var parts = culture.Replace('-', '_').Split('_');
        var lang = parts[0].ToLowerInvariant();
        var list = new List<string>();
        // A bare culture such as "en" has no region part and starts with the fixed list.
        if (parts.Length > 1)
            list.Add(lang + "_" + parts[1].ToUpperInvariant());
        list.AddRange(lang switch
        {
            "de" => new[] { "de_AT", "de_DE", "de_CH" },
            "en" => new[] { "en_US", "en_GB" },
            "fr" => new[] { "fr_FR", "fr_CH" },
            "ru" => new[] { "ru_RU" },
            "pl" => new[] { "pl_PL" },
            "hu" => new[] { "hu_HU" },
            _ => Array.Empty<string>(),
        });
        // The bare language name comes last, for word lists named without a region.
        list.Add(lang);
        return list.Distinct().ToList();
    }

    static string CheckFile => Path.Combine(ProfileManager.AppDataFolder, "woerterbuch-pruefen");

    /// <summary>Whether the dictionary is to be checked after the next start,
    /// kept as a marker file in the application data folder.</summary>
    public static bool CheckAfterRestart
    {
        get => File.Exists(CheckFile);
        set
        {
            // Only IOException is caught: failing to store the marker is logged and otherwise
            // ignored.
            try
            {
                if (value)
                {
                    FileNames.CreatePrivateFolder(ProfileManager.AppDataFolder, true);
                    File.WriteAllText(CheckFile, "Wörterbuch nach dem Sprachwechsel prüfen");
                }
                else if (File.Exists(CheckFile))
                {
                    File.Delete(CheckFile);
                }
            }
            catch (IOException ex)
            {
                Log.Info("Wörterbuchprüfung merken: " + ex.Message);
            }
        }
    }

    /// <summary>Stores the spell checking options used by the later calls.</summary>
    public static void Configure(bool autoDetect, IEnumerable<string> extraLanguages)
    {
        _autoDetect = autoDetect;
        // Only the language part is kept, so "pt-BR" becomes "pt". A null argument leaves an empty
        // list.
        _extra = extraLanguages?.Select(l => l.Split('-', '_')[0].ToLowerInvariant()).Distinct().ToList() ?? [];
    }

    /// <summary>Supported languages other than the program languages and
    /// Chinese, with a flag for whether their word list is installed, for the
    /// options dialog.</summary>
    public static List<(string Code, string Name, bool Installed)> ExtraChoices() =>
        [.. LanguageDetector.Languages
            .Where(c => !ProgramLanguages.Contains(c) && c != "zh")
            .Select(c => (c, CultureInfo.GetCultureInfo(c).DisplayName, InstalledFor(c).Count > 0))
            .OrderBy(t => t.DisplayName, StringComparer.CurrentCultureIgnoreCase)];

    /// <summary>The languages to check. With detection on and a word list for
    /// the detected language, that list alone; otherwise the culture's installed
    /// lists followed by one for each extra language.</summary>
    public static List<string> LanguagesFor(string culture, string? detected = null)
    {
        if (_autoDetect && detected != null)
        {
            // Only the most specific installed list of the detected language is used. If none is
            // installed, the fixed order below applies.
            var first = InstalledFor(detected).Take(1).ToList();
            if (first.Count > 0)
                return first;
        }

        // The interface language first.
        var list = InstalledFor(culture);
        // Each extra language adds at most its first installed list.
        foreach (var extra in _extra)
            list.AddRange(InstalledFor(extra).Take(1));
        // An extra language can repeat a list of the culture, and Distinct keeps the earlier
        // place.
        return list.Distinct().ToList();
    }

    /// <summary>The language a text is written in, for the checker's first place.
    /// Null when detection is off - the fixed list order stays in charge then.</summary>
    public static string? DetectLanguage(string text, string culture)
    {
        if (!_autoDetect)
            return null;
        // Only languages with an installed word list are offered, so the detector never picks one
        // the checker can't use.
        var candidates = ProgramLanguages.Append(culture.Split('-', '_')[0].ToLowerInvariant())
            .Concat(_extra).Distinct().Where(l => InstalledFor(l).Count > 0).ToList();
        return LanguageDetector.Detect(text, candidates);
    }

    /// <summary>The installed word lists for a culture, in the order of its
    /// candidates.</summary>
    public static List<string> InstalledFor(string culture) =>
        Candidates(culture).Where(l => DictionaryFolders.Any(f => File.Exists(Path.Combine(f, l + ".dic")))).ToList();

    /// <summary>The word list packages to install for a culture on this
    /// distribution; none for Chinese or an unknown distribution.</summary>
    public static string[] DictionaryPackages(string culture)
    {
        var lang = culture.Split('-', '_')[0].ToLowerInvariant();
        // The "zh" case comes first, so Chinese gets no package on any distribution.
        var packages = (WebKitSupport.CurrentDistro, lang) switch
        {
            (_, "zh") => Array.Empty<string>(),
            (WebKitSupport.Distro.Debian, "de") => new[] { "hunspell-de-at", "hunspell-de-de" },
            (WebKitSupport.Distro.Debian, "en") => new[] { "hunspell-en-us" },
            (WebKitSupport.Distro.Debian, _) => new[] { "hunspell-" + lang },

            // Fedora and Suse name their English packages after the variant.
            (WebKitSupport.Distro.Fedora, "en") => new[] { "hunspell-en-US" },
            (WebKitSupport.Distro.Fedora, _) => new[] { "hunspell-" + lang },

            (WebKitSupport.Distro.Suse, "de") => new[] { "myspell-de_AT", "myspell-de_DE" },
            (WebKitSupport.Distro.Suse, "en") => new[] { "myspell-en_US" },
            (WebKitSupport.Distro.Suse, _) => new[] { "myspell-" + lang + "_" + lang.ToUpperInvariant() },

            (WebKitSupport.Distro.Arch, "en") => new[] { "hunspell-en_us" },
            (WebKitSupport.Distro.Arch, _) => new[] { "hunspell-" + lang },

            // Unknown distro: nothing to suggest.
            _ => Array.Empty<string>(),
        };
        return packages;
    }

    /// <summary>Whether a dictionary is worth installing for this language.
    /// Depends on what is installed now, so the dialog evaluates it live.</summary>
    public static bool DictionaryMissing(string culture) =>
        OperatingSystem.IsLinux() && InstalledFor(culture).Count == 0
            && DictionaryPackages(culture).Length > 0;

    /// <summary>The distro's install command for that dictionary.</summary>
    public static string InstallCommand(string culture) =>
        WebKitSupport.CommandFor(DictionaryPackages(culture));

    /// <summary>Turns spell checking on or off for the view's context.
    /// <paramref name="detected"/> is a detected language that goes ahead of the
    /// culture's list. Returns false when checking was wanted but couldn't be
    /// turned on.</summary>
    public static async Task<bool> ApplyAsync(NativeWebView web, bool enabled, string culture, string? detected = null)
    {
        // Other platforms have nothing to set, and that counts as success.
        if (!OperatingSystem.IsLinux())
            return true;

        if (web.TryGetPlatformHandle() is not IGtkWebViewPlatformHandle gtk
            || gtk.WebKitWebView == IntPtr.Zero)
        {
            // Not a WebKitGTK webview: nothing to configure.
            return false;
        }
        var view = gtk.WebKitWebView;
        // The word-list lookups run here on the calling thread; only the native calls go to the
        // GLib thread.
        var languages = LanguagesFor(culture, detected);
        if (enabled && languages.Count == 0)
            Log.Info($"Rechtschreibprüfung: kein Wörterbuch für {culture} gefunden " +
                     $"({string.Join(", ", Candidates(culture))})");

        try
        {
            await RunOnGlibAsync(() =>
            {
                var context = webkit_web_view_get_context(view);
                if (context == IntPtr.Zero)
                    return;
                // The C API takes a NULL-terminated array of UTF-8 strings, and the trailing
                // IntPtr.Zero ends it.
                var pointers = languages.Select(Marshal.StringToCoTaskMemUTF8).Append(IntPtr.Zero).ToArray();
                try
                {
                    // Languages are set before enabling. Without any list, checking is switched
                    // off even when it was asked for.
                    if (enabled && languages.Count > 0)
                        webkit_web_context_set_spell_checking_languages(context, pointers);
                    webkit_web_context_set_spell_checking_enabled(context, enabled && languages.Count > 0 ? 1 : 0);
                }
                finally
                {
                    // The strings are freed even if a native call throws. The terminator is
                    // skipped because it was never allocated.
                    foreach (var pointer in pointers.Where(p => p != IntPtr.Zero))
                        Marshal.FreeCoTaskMem(pointer);
                }
            });
            // False only when checking was wanted but no word list was found.
            return !enabled || languages.Count > 0;
        }
        catch (Exception ex) when (ex is DllNotFoundException
                                        or EntryPointNotFoundException
                                        or InvalidOperationException
                                        or System.Reflection.TargetInvocationException)
        {
            // GetBaseException unwraps the TargetInvocationException thrown by the reflected call.
            Log.Info("Rechtschreibprüfung einschalten: " + ex.GetBaseException().Message);
            return false;
        }
    }

    // Avalonia's own GLib dispatch isn't public, so it's reached by reflection;
    // the X11 interop helper is the fallback.
    internal static Task RunOnGlibAsync(Action action)
    {
        // The lookup needs the exact parameter list (Action, string, string), or it finds nothing
        // and the fallback is used.
        var helper = typeof(NativeWebView).Assembly.GetType("Avalonia.Controls.Gtk.AvaloniaGtk")
            ?.GetMethod("RunOnGlibThreadAsync", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                [typeof(Action), typeof(string), typeof(string)]);
        // The arguments are the action, a name for the call and null. A missing method or a
        // non-Task result falls through to the fallback.
        if (helper?.Invoke(null, [action, "SpellChecking", null]) is Task task)
            return task;
        // The fallback helper expects a function with a result; the true is discarded.
        return GtkInteropHelper.RunOnGlibThread(() =>
        {
            action();
            return true;
        });
    }

    // The program's own languages.
    static readonly string[] ProgramLanguages = ["de", "en", "fr", "ru", "pl", "hu"];
}
