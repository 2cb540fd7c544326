using System.Text.RegularExpressions;
using IxneVio.Core.Services.EmailActions;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Die Regeln der Anrede ohne Datenbank: Person aus dem Anzeigenamen, Anrede aus der Vorlage,
/// Auswertung des Mailverlaufs (Begrüßungszeilen, Du/Sie) und Sprache des Verlaufs.
/// </summary>
public static class Salutations
{
    private static readonly Regex Placeholder = new(@"\{\{\s*(?<name>Titel|Vorname|Nachname)\s*(?:\|(?<default>[^}]*))?\}\}", RegexOptions.IgnoreCase);
    private static readonly Regex Spaces = new(@"[ \t]{2,}");
    private static readonly Regex SpaceBeforePunctuation = new(@"[ \t]+(?=[,!.:;，！：])");

    /// <summary>Begrüßung mit Vornamen ohne Herr/Frau: „Liebe Anna“, „Hallo Max“, „Hi Tom“.</summary>
    private static readonly Regex FirstNameGreeting = new(
        @"^(?<greet>liebe[rs]?|hallo|hi|hey|servus|moin|dear|hello)\s+(?<name>\p{Lu}[\p{L}'-]*)\s*[,!.:;]?\s*$",
        RegexOptions.IgnoreCase);

    private static readonly Regex Words = new(@"\p{L}+");
    private static readonly string[] DuWords = ["du", "dich", "dir", "dein", "deine", "deinen", "deinem", "deiner", "euch", "euer"];
    private static readonly string[] SieWords = ["Sie", "Ihnen", "Ihr", "Ihre", "Ihren", "Ihrem", "Ihrer"];

    /// <summary>Häufige Wörter je Sprache, für die Spracherkennung des Verlaufs.</summary>
    private static readonly Dictionary<string, string[]> LanguageWords = new()
    {
        ["de"] = ["und", "der", "die", "das", "ist", "nicht", "ich", "mit", "für", "bitte", "danke", "grüße", "sehr", "geehrte"],
        ["en"] = ["the", "and", "is", "not", "you", "with", "for", "please", "thanks", "regards", "dear", "best"],
        ["fr"] = ["le", "la", "les", "et", "est", "pas", "vous", "avec", "pour", "merci", "bonjour", "cordialement"],
        ["pl"] = ["i", "nie", "jest", "się", "na", "że", "dziękuję", "pozdrawiam", "szanowny", "szanowna", "proszę"],
        ["hu"] = ["és", "a", "az", "nem", "van", "köszönöm", "üdvözlettel", "tisztelt", "kérem", "kedves"],
        ["ru"] = ["и", "не", "в", "на", "что", "спасибо", "уважаемый", "уважаемая", "пожалуйста", "здравствуйте"],
    };

    // ------------------------------------------------------------------
    // Person
    // ------------------------------------------------------------------

    /// <summary>
    /// Person aus einem Anzeigenamen: „Huber, Anna“, „Dr. Anna Huber“ oder „Anna“. Bekannte Titel vorn
    /// werden zum Titel, der letzte Name zum Nachnamen; ein einzelner Name ist ein Vorname, wenn die
    /// Namensliste ihn kennt.
    /// </summary>
    public static SalutationPerson FromDisplayName(string? displayName, SalutationData data)
    {
        var person = new SalutationPerson();
        var name = Regex.Replace(displayName ?? string.Empty, @"<[^>]*>|\([^)]*\)", " ").Trim().Trim('"', '\'').Trim();
        if (name.Length == 0 || name.Contains('@'))
            return person;
        var comma = name.IndexOf(',');
        var parts = comma > 0
            ? [.. name[(comma + 1)..].Split(' ', StringSplitOptions.RemoveEmptyEntries), .. name[..comma].Split(' ', StringSplitOptions.RemoveEmptyEntries)]
            : name.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        var titles = parts.TakeWhile(p => parts.Count > 1 && IsTitle(p, data)).ToList();
        parts = parts.Skip(titles.Count).Where(p => !IsTitle(p, data)).ToList();
        person.Title = string.Join(" ", titles);
        if (parts.Count == 1)
        {
            if (data.GenderOf(parts[0]) != NameGender.Unknown && titles.Count == 0)
                person.GivenName = parts[0];
            else
                person.Surname = parts[0];
        }
        else if (parts.Count > 1)
        {
            person.GivenName = string.Join(" ", parts.Take(parts.Count - 1));
            person.Surname = parts[^1];
        }
        person.Gender = data.GenderOf(person.GivenName);
        return person;
    }

    private static bool IsTitle(string word, SalutationData data)
        => data.FindTitle(word, "de") != null || data.FindTitle(word) != null;

    // ------------------------------------------------------------------
    // Anrede bilden
    // ------------------------------------------------------------------

    /// <summary>
    /// Die Anrede zur Anredeform und Person in der Sprache (ohne Angabe der eingestellten); eine
    /// unbekannte Sprache bekommt die deutschen Vorlagen. Per Du braucht einen Vornamen, per Sie mit
    /// Geschlecht einen Nachnamen, sonst gilt die neutrale Vorlage oder die ohne Namen.
    /// </summary>
    public static string Build(AddressForm form, SalutationPerson person, SalutationData data, string? language = null)
    {
        language ??= SalutationData.CurrentLanguage;
        var gender = person.EffectiveGender(data);
        var hasGiven = person.GivenName.Trim().Length > 0;
        var hasSurname = person.Surname.Trim().Length > 0;
        string key;
        if (form == AddressForm.Du && hasGiven)
            key = gender switch
            {
                NameGender.Male => SalutationData.TemplateKeys.DuMale,
                NameGender.Female => SalutationData.TemplateKeys.DuFemale,
                _ => SalutationData.TemplateKeys.DuOther,
            };
        else if (hasSurname && gender is NameGender.Male or NameGender.Female)
            key = gender == NameGender.Male ? SalutationData.TemplateKeys.SieMale : SalutationData.TemplateKeys.SieFemale;
        else if (hasGiven || hasSurname)
            key = SalutationData.TemplateKeys.SieOther;
        else
            key = SalutationData.TemplateKeys.NoName;
        return Fill(data.Template(key, language), person, data, language);
    }

    /// <summary>
    /// Setzt Titel, Vor- und Nachnamen in eine Vorlage. <c>{{Titel|Mister}}</c> setzt „Mister“, wo kein
    /// Titel ist; doppelte Leerzeichen und Leerzeichen vor Satzzeichen fallen weg.
    /// </summary>
    public static string Fill(string template, SalutationPerson person, SalutationData data, string? language = null)
    {
        var gender = person.EffectiveGender(data);
        var title = person.EffectiveTitle(data, gender, language);
        var text = Placeholder.Replace(template ?? string.Empty, m =>
        {
            var value = m.Groups["name"].Value.ToLowerInvariant() switch
            {
                "titel" => title,
                "vorname" => person.GivenName.Trim(),
                _ => person.Surname.Trim(),
            };
            return value.Length > 0 ? value : m.Groups["default"].Value;
        });
        text = SpaceBeforePunctuation.Replace(Spaces.Replace(text, " "), string.Empty);
        return text.Trim();
    }

    // ------------------------------------------------------------------
    // Verlauf
    // ------------------------------------------------------------------

    /// <summary>
    /// Die Begrüßungszeile am Anfang eines Mailtexts: mit Herr/Frau (per Sie) oder mit Vornamen (per
    /// Du); null, wenn die ersten Zeilen keine Begrüßung sind.
    /// </summary>
    public static GreetingLine? FindGreeting(string? body, SalutationData data)
    {
        foreach (var raw in (body ?? string.Empty).Replace("\r\n", "\n").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).Take(3))
        {
            if (SalutationParser.TryMatch(raw) is { } m)
            {
                var hon = m.Groups["hon"].Value.ToLowerInvariant().TrimEnd('.');
                var gender = hon is "herr" or "herrn" or "hr" or "mr" ? NameGender.Male : NameGender.Female;
                var words = m.Groups["rest"].Value.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
                var titles = words.Take(words.Count - 1).TakeWhile(w => IsTitle(w, data)).ToList();
                return new GreetingLine(AddressForm.Sie, raw, gender, string.Join(" ", titles), string.Join(" ", words.Skip(titles.Count)));
            }
            if (FirstNameGreeting.Match(raw) is { Success: true } du)
            {
                var name = du.Groups["name"].Value;
                var greet = du.Groups["greet"].Value.ToLowerInvariant();
                var gender = greet == "lieber" ? NameGender.Male : greet == "liebe" ? NameGender.Female : data.GenderOf(name);
                return new GreetingLine(AddressForm.Du, raw, gender, string.Empty, name);
            }
        }
        return null;
    }

    /// <summary>Du oder Sie nach den Anredewörtern eines Texts; Unknown, wo keines überwiegt.</summary>
    public static AddressForm FormOf(string? text)
    {
        var words = Words.Matches(text ?? string.Empty).Select(w => w.Value).ToList();
        var du = words.Count(w => DuWords.Contains(w, StringComparer.OrdinalIgnoreCase));
        // "Sie" nur groß geschrieben und nicht am Satzanfang gezählt wäre genauer; groß genügt hier.
        var sie = words.Count(w => SieWords.Contains(w, StringComparer.Ordinal));
        return du > sie ? AddressForm.Du : sie > du ? AddressForm.Sie : AddressForm.Unknown;
    }

    /// <summary>
    /// Wertet den Verlauf aus: die jüngste eigene und fremde Begrüßung, daraus die Anredeform; ohne
    /// Begrüßung entscheiden die Anredewörter der eigenen, dann der fremden Mails.
    /// </summary>
    public static HistoryResult Analyze(IReadOnlyCollection<HistoryMail> mails, SalutationData data)
    {
        var result = new HistoryResult();
        var newest = mails.OrderByDescending(m => m.Utc).ToList();
        result.LastOwnGreeting = newest.Where(m => m.FromMe).Select(m => FindGreeting(m.BodyText, data)).FirstOrDefault(g => g is not null);
        result.LastTheirGreeting = newest.Where(m => !m.FromMe).Select(m => FindGreeting(m.BodyText, data)).FirstOrDefault(g => g is not null);
        if (result.LastOwnGreeting is { } own)
        {
            result.Form = own.Form;
            result.Reason = L.T("Zuletzt selbst geschrieben: „{0}“.", own.Text);
            return result;
        }
        var ownForm = FormOf(string.Join("\n", newest.Where(m => m.FromMe).Select(m => m.BodyText)));
        if (ownForm != AddressForm.Unknown)
        {
            result.Form = ownForm;
            result.Reason = ownForm == AddressForm.Du ? L.T("In eigenen Mails per Du.") : L.T("In eigenen Mails per Sie.");
            return result;
        }
        if (result.LastTheirGreeting is { } theirs)
        {
            result.Form = theirs.Form;
            result.Reason = L.T("Zuletzt vom Gegenüber: „{0}“.", theirs.Text);
            return result;
        }
        result.Form = FormOf(string.Join("\n", newest.Where(m => !m.FromMe).Select(m => m.BodyText)));
        result.Reason = result.Form switch
        {
            AddressForm.Du => L.T("Das Gegenüber schreibt per Du."),
            AddressForm.Sie => L.T("Das Gegenüber schreibt per Sie."),
            _ => L.T("Kein Verlauf mit einer Anrede."),
        };
        return result;
    }

    /// <summary>
    /// Die Sprache des Verlaufs nach häufigen Wörtern (Chinesisch an den Schriftzeichen); null ohne
    /// Verlauf oder ohne erkennbare Sprache.
    /// </summary>
    public static string? DetectLanguage(IReadOnlyCollection<HistoryMail> mails)
    {
        var text = string.Join("\n", mails.Select(m => m.BodyText));
        if (text.Count(c => c >= '\u4E00' && c <= '\u9FFF') > 10)
            return "zh";
        var words = Words.Matches(text.ToLowerInvariant()).Select(w => w.Value).ToList();
        var best = LanguageWords
            .Select(l => (Code: l.Key, Hits: words.Count(w => l.Value.Contains(w))))
            .OrderByDescending(l => l.Hits)
            .First();
        return best.Hits >= 3 ? best.Code : null;
    }
}
