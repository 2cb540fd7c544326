using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace WelnoTix.MailClient.Winform.Controls;

/// <summary>
/// The spell checker of Windows (Spell Checking API, Windows 8 and later) for the compose fields and
/// the editor: checks, suggestions, the user dictionary and the languages to check in. The language
/// of a text is the user's language, or, with automatic detection, whichever of the user's and the
/// extra languages finds the fewest mistakes in it.
/// </summary>
public static class WindowsSpelling
{
    private const int S_OK = 0;

    private static readonly Dictionary<string, ISpellChecker?> Checkers = new(StringComparer.OrdinalIgnoreCase);
    private static ISpellCheckerFactory? _factory;
    private static bool _factoryTried;
    private static bool _autoDetect;
    private static List<string> _extraLanguages = [];

    /// <summary>Raised when the dictionary, the ignored words or the languages change: checked texts are to be checked again.</summary>
    public static event EventHandler? Changed;

    /// <summary>Whether Windows can check the user's language.</summary>
    public static bool IsAvailable => Checker(DefaultLanguage) != null;

    /// <summary>The language checked when none is given: the user's culture.</summary>
    private static string DefaultLanguage => CultureInfo.CurrentCulture.Name is { Length: > 0 } name ? name : "de-DE";

    /// <summary>Sets whether the language of a text is detected, and the languages besides the user's that come into question.</summary>
    public static void Configure(bool autoDetect, IEnumerable<string>? extraLanguages)
    {
        _autoDetect = autoDetect;
        _extraLanguages = extraLanguages?.Where(l => !string.IsNullOrWhiteSpace(l)).Distinct(StringComparer.OrdinalIgnoreCase).ToList() ?? [];
        Changed?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>The mistakes in <paramref name="text"/>, checked in <paramref name="language"/> (null: the user's language).</summary>
    public static List<SpellingIssue> Check(string text, string? language)
    {
        var issues = new List<SpellingIssue>();
        var checker = Checker(language ?? DefaultLanguage) ?? Checker(DefaultLanguage);
        if (checker == null || string.IsNullOrEmpty(text))
            return issues;
        try
        {
            var errors = checker.Check(text);
            while (errors.Next(out var error) == S_OK && error != null)
            {
                int start = (int)error.StartIndex;
                int length = (int)error.Length;
                if (start < 0 || length <= 0 || start + length > text.Length)
                    continue;
                SpellingAction? action = error.CorrectiveAction switch
                {
                    CorrectiveAction.GetSuggestions => SpellingAction.Add,
                    CorrectiveAction.Replace => SpellingAction.Replace,
                    CorrectiveAction.Delete => SpellingAction.Delete,
                    _ => null,
                };
                if (action == null)
                    continue;
                string replacement = action == SpellingAction.Replace ? error.Replacement ?? string.Empty : string.Empty;
                issues.Add(new SpellingIssue(start, length, text.Substring(start, length), action.Value, replacement));
            }
        }
        catch (COMException)
        {
        }
        return issues;
    }

    /// <summary>Up to <paramref name="max"/> suggestions for a misspelled word, best first.</summary>
    public static List<string> Suggest(string word, int max)
    {
        var suggestions = new List<string>();
        var checker = Checker(DefaultLanguage);
        if (checker == null || string.IsNullOrWhiteSpace(word))
            return suggestions;
        try
        {
            var found = checker.Suggest(word);
            var one = new string[1];
            while (suggestions.Count < max && found.Next(1, one, IntPtr.Zero) == S_OK)
                suggestions.Add(one[0]);
        }
        catch (COMException)
        {
        }
        return suggestions;
    }

    /// <summary>Adds the word to the user's dictionary of Windows.</summary>
    public static void AddToDictionary(string word)
    {
        var checker = Checker(DefaultLanguage);
        if (checker == null || string.IsNullOrWhiteSpace(word))
            return;
        try
        {
            checker.Add(word);
        }
        catch (COMException)
        {
            return;
        }
        Changed?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>Ignores the word in every language until the program ends.</summary>
    public static void Ignore(string word)
    {
        if (string.IsNullOrWhiteSpace(word))
            return;
        foreach (var checker in Checkers.Values.OfType<ISpellChecker>())
        {
            try
            {
                checker.Ignore(word);
            }
            catch (COMException)
            {
            }
        }
        Changed?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// With automatic detection, the language (tag such as "en-US") of the user's and the extra
    /// languages that finds the fewest mistakes in the text; null without detection, without extra
    /// languages or for a text too short to tell.
    /// </summary>
    public static string? DetectLanguage(string text)
    {
        if (!_autoDetect || _extraLanguages.Count == 0 || string.IsNullOrWhiteSpace(text))
            return null;
        int words = text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;
        if (words < 4)
            return null;

        string? best = null;
        int fewest = int.MaxValue;
        foreach (var language in new[] { DefaultLanguage }.Concat(_extraLanguages))
        {
            if (Checker(language) == null)
                continue;
            int mistakes = Check(text, language).Count;
            if (mistakes < fewest)
            {
                fewest = mistakes;
                best = language;
            }
        }
        return best;
    }

    /// <summary>The languages (tags such as "en-US") Windows can check in; empty where there is no spell checker.</summary>
    public static List<string> SupportedLanguages()
    {
        var languages = new List<string>();
        if (!OperatingSystem.IsWindows())
            return languages;
        try
        {
            var found = Factory()?.SupportedLanguages;
            var one = new string[1];
            while (found != null && found.Next(1, one, IntPtr.Zero) == S_OK)
                languages.Add(one[0]);
        }
        catch (COMException)
        {
        }
        return languages;
    }

    private static ISpellChecker? Checker(string language)
    {
        if (!OperatingSystem.IsWindows())
            return null;
        if (Checkers.TryGetValue(language, out var known))
            return known;

        ISpellChecker? checker = null;
        try
        {
            var factory = Factory();
            if (factory != null && factory.IsSupported(language))
                checker = factory.CreateSpellChecker(language);
        }
        catch (COMException)
        {
        }
        Checkers[language] = checker;
        return checker;
    }

    private static ISpellCheckerFactory? Factory()
    {
        if (_factoryTried)
            return _factory;
        _factoryTried = true;
        try
        {
            var type = Type.GetTypeFromCLSID(new Guid("7AB36653-1796-484B-BDFA-E74F1DB7C1DC"), false);
            if (type != null)
                _factory = Activator.CreateInstance(type) as ISpellCheckerFactory;
        }
        catch (COMException)
        {
        }
        return _factory;
    }

    // ------------------------------------------------------------ Spell Checking API (spellcheck.h)

    private enum CorrectiveAction
    {
        None = 0,
        GetSuggestions = 1,
        Replace = 2,
        Delete = 3,
    }

    [ComImport, Guid("8E018A9D-2415-4677-BF08-794EA61F94BB"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface ISpellCheckerFactory
    {
        IEnumString SupportedLanguages { get; }

        [return: MarshalAs(UnmanagedType.Bool)]
        bool IsSupported([MarshalAs(UnmanagedType.LPWStr)] string languageTag);

        ISpellChecker CreateSpellChecker([MarshalAs(UnmanagedType.LPWStr)] string languageTag);
    }

    [ComImport, Guid("B6FD0B71-E2BC-4653-8D05-F197E412770B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface ISpellChecker
    {
        string LanguageTag { [return: MarshalAs(UnmanagedType.LPWStr)] get; }

        IEnumSpellingError Check([MarshalAs(UnmanagedType.LPWStr)] string text);

        IEnumString Suggest([MarshalAs(UnmanagedType.LPWStr)] string word);

        void Add([MarshalAs(UnmanagedType.LPWStr)] string word);

        void Ignore([MarshalAs(UnmanagedType.LPWStr)] string word);
    }

    [ComImport, Guid("803E3BD4-2828-4410-8290-418D1D73C762"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IEnumSpellingError
    {
        [PreserveSig]
        int Next(out ISpellingError? value);
    }

    [ComImport, Guid("B7C82D61-FBE8-4B47-9B27-6C0D2E0DE0A3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface ISpellingError
    {
        uint StartIndex { get; }

        uint Length { get; }

        CorrectiveAction CorrectiveAction { get; }

        string? Replacement { [return: MarshalAs(UnmanagedType.LPWStr)] get; }
    }
}
