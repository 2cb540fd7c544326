using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Eingebettete Zitate (Block- und Reaktionszitat) und das maschinelle Lernen das daraus wächst:
/// Jede in einem gesendeten Mail enthaltene Antwort auf ein Zitat merkt sich das Programm,
/// damit es bei einem ähnlichen Zitat später die frühere Antwort vorschlägt.
/// Die Ähnlichkeit ist bewusst einfach gehalten: Begriffe (TF‑IDF) und Kosinusähnlichkeit, ohne
/// ein sprachabhängiges Wörterbuch, deshalb funktioniert es auch in Sprachen, die bisher nicht da sind.
/// </summary>
public static partial class Citations
{
    /// <summary>Kennzeichnung eines eingebetteten Zitats; in HTML, also auch in E-Mails, sichtbar.</summary>
    public const string QuoteClass = "dc-zitat";

    /// <summary>Schwelle, ab der ein gemerktes Zitat als passende Bekanntschaft gilt.</summary>
    public const double MinScore = 0.30;

    private const double SameQuestion = 0.60;
    private const int MaxLearned = 3000;
    private const int MaxAnswerLength = 4000;

    [GeneratedRegex("<blockquote\\b[^>]*\\bclass\\s*=\\s*[\"'][^\"']*\\bdc-zitat\\b[^\"']*[\"'][^>]*>",
        RegexOptions.IgnoreCase)]
    private static partial Regex QuoteStart();

    [GeneratedRegex("<(/?)blockquote\\b[^>]*>", RegexOptions.IgnoreCase)]
    private static partial Regex BlockquoteTag();

    [GeneratedRegex(@"<[a-z][^>]*\b(data-dc-signature|data-dc-original)\b", RegexOptions.IgnoreCase)]
    private static partial Regex AnswersEnd();

    [GeneratedRegex(@"\s+")]
    private static partial Regex Spaces();

    // ---- Erzeugen ----

    /// <summary>Ein Reaktionszitat als HTML.</summary>
    public static string QuoteHtml(string text)
    {
        var lines = Lines(text);
        // Empty or blank-only text produces no quote at all, not an empty blockquote.
        if (lines.Count == 0)
        {
            return string.Empty;
        }

        var body = string.Join("<br>", lines.Select(WebUtility.HtmlEncode));
        var quote = L.T("„{0}“", "\u0001").Split('\u0001');
        var open = WebUtility.HtmlEncode(quote[0]);
        var close = WebUtility.HtmlEncode(quote.Length > 1 ? quote[1] : string.Empty);

        // data-open/data-close tragen die Gänsefüßchen genau so, wie sie in der Sprache stehen, damit
        // der Rest der Anwendung sie ohne jede sprachspezifische Logik wiedererkennt.
        return $"<blockquote class=\"{QuoteClass}\" data-open=\"{open}\" data-close=\"{close}\" "
             + "style=\"margin:12px 0 6px 0;padding:2px 0 2px 10px;border-left:3px solid #8fb3cf;"
             + $"color:#1f5e8c;font-style:italic\">{open}{body}{close}</blockquote>";
    }

    /// <summary>Einen Klartext als HTML, je Zeile ein div.</summary>
    public static string TextHtml(string text)
    {
        var sb = new StringBuilder();
        foreach (var line in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
        {
            // An empty line becomes <br> so the empty div still takes up a line.
            sb.Append("<div>").Append(line.Length == 0 ? "<br>" : WebUtility.HtmlEncode(line)).Append("</div>");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Blank lines are dropped, and no-break spaces become normal spaces before trimming.
    /// </summary>
    private static List<string> Lines(string text) =>
        (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n')
            .Split('\n')
            .Select(l => l.Replace('\u00A0', ' ').Trim())
            .Where(l => l.Length > 0)
            .ToList();

    // ---- Auslesen aus einer fertigen E-Mail ----

    /// <summary>
    /// Alle Frage/Antwort-Paare, die ein gesendetes Mail enthält. Die Frage ist das Zitat selbst,
    /// die Antwort alles, was danach bis zum nächsten eingebetteten Zitat, der Unterschrift oder
    /// dem zitierten Original geschrieben ist.
    /// </summary>
    public static List<(string Question, string Answer)> Pairs(string? html)
    {
        var result = new List<(string, string)>();
        if (string.IsNullOrEmpty(html) || !html.Contains(QuoteClass, StringComparison.OrdinalIgnoreCase))
        {
            return result;
        }

        // Only quotes before the first signature or quoted-original marker count. Quotes inside
        // the quoted original belong to earlier mails and must not be learned as this mail's
        // answers.
        var end = AnswersEnd().Match(html);
        var stop = end.Success ? end.Index : html.Length;
        var starts = QuoteStart().Matches(html).Where(m => m.Index < stop).ToList();

        for (var i = 0; i < starts.Count; i++)
        {
            var start = starts[i];
            var closing = ClosingTag(html, start.Index + start.Length);
            if (closing < 0)
            {
                // An unclosed quote makes every later boundary unreliable, so the whole rest of
                // the mail is dropped rather than only this quote.
                break;
            }

            var question = CleanQuestion(HtmlUtil.ToText(html[(start.Index + start.Length)..closing]));
            // `closing` points at the start of the closing tag, so the answer begins after that
            // tag's '>'.
            var contentStart = html.IndexOf('>', closing) + 1;
            var next = i + 1 < starts.Count ? starts[i + 1].Index : stop;
            // The next start lies inside this quote when quotes are nested, leaving no answer text
            // for the outer one. The nested quote still gets its own pair on a later pass.
            if (next <= contentStart)
            {
                continue;
            }

            var answer = HtmlUtil.ToText(html[contentStart..next]).Trim();
            if (question.Length > 0 && answer.Length > 0)
            {
                // Answers longer than MaxAnswerLength characters are cut off, not rejected.
                result.Add((question, answer.Length > MaxAnswerLength ? answer[..MaxAnswerLength] : answer));
            }
        }

        return result;
    }

    /// <summary>Stelle des schließenden blockquote-Tags, das das geöffnete Zitat schließt, verschachtelte mitgezählt.</summary>
    private static int ClosingTag(string html, int from)
    {
        var depth = 1;
        for (var m = BlockquoteTag().Match(html, from); m.Success; m = m.NextMatch())
        {
            // Group 1 holds the "/" of a closing tag. Any other match opens a nested quote and
            // raises the depth, so only the matching partner brings it back to zero.
            depth += m.Groups[1].Value.Length == 0 ? 1 : -1;
            if (depth == 0)
            {
                return m.Index;
            }
        }

        return -1;
    }

    /// <summary>Das Zitat in seiner Reinform: Leerraum zusammengefasst und ohne die umgebenden
    /// Anführungszeichen.</summary>
    public static string CleanQuestion(string text) =>
        Spaces().Replace(text ?? string.Empty, " ").Trim()
            .Trim(new[] { '„', '“', '”', '"', '«', '»', '‚', '‘', '’', '\'', ' ' }).Trim();

    // ---- Maschinelles Lernen ----

    /// <summary>
    /// Merkt sich alle Zitat/Antwort-Paare eines gesendeten Mails. Bereits bekannte Antworten
    /// werden verstärkt, neue kommen dazu. Die Datenbank wird nur bei einer Veränderung geschrieben.
    /// </summary>
    public static async Task LearnAsync(ProfileSession session, string? html)
    {
        try
        {
            var pairs = Pairs(html);
            if (pairs.Count == 0)
            {
                return;
            }

            // Changes are saved before removals are deleted. Any failure is logged and swallowed,
            // so sending a mail is never affected by learning.
            var (changed, removed) = Learn(await session.Items.GetCitationAnswersAsync().ConfigureAwait(false),
                pairs, DateTime.UtcNow);
            foreach (var c in changed)
            {
                await session.Items.SaveCitationAnswerAsync(c).ConfigureAwait(false);
            }

            foreach (var r in removed)
            {
                await session.Items.DeleteCitationAnswerAsync(r).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            Log.Error("Antworten zu Zitaten merken", ex);
        }
    }

    /// <summary>Verstärkt bekannte Antworten und nimmt neue auf; zurückgegeben wird was zu speichern
    /// und was zu löschen ist.</summary>
    public static (List<CitationAnswer> Changed, List<CitationAnswer> Removed) Learn(
        List<CitationAnswer> known,
        IEnumerable<(string Question, string Answer)> pairs, DateTime nowUtc)
    {
        var changed = new List<CitationAnswer>();
        foreach (var (question, answer) in pairs)
        {
            var key = AnswerKey(answer);
            // Questions are only compared among entries with the same normalised answer. The index
            // is built from just those questions plus the new one, so its term weights are local
            // to that answer.
            var inStock = known.Where(k => AnswerKey(k.Answer) == key).ToList();
            var index = new SimilarityIndex(inStock.Select(c => c.Question).Append(question));

            // Reusing an entry needs SameQuestion (0.60), which is stricter than the MinScore used
            // for suggestions. A loosely similar question therefore creates a new entry instead of
            // merging.
            var match = inStock.Select(c => (Item: c, Score: index.Similarity(question, c.Question)))
                .Where(x => x.Score >= SameQuestion).OrderByDescending(x => x.Score).Select(x => x.Item)
                .FirstOrDefault();
            if (match is not null)
            {
                match.Count++;
                match.LastUsedUtc = nowUtc;
                // Replacing the answer keeps AnswerKey unchanged, because the entry was found by
                // that key. Only whitespace and case of the stored text can differ.
                match.Answer = answer; // immer die neueste Fassung
            }
            else
            {
                match = new CitationAnswer { Question = question, Answer = answer, LastUsedUtc = nowUtc };
                known.Add(match);
            }

            // The same entry can match several pairs in one mail, and it must be saved only once.
            if (!changed.Contains(match))
            {
                changed.Add(match);
            }
        }

        // Begrenzen: einmalige und am längsten nicht benutzte Einträge fallen zuerst weg.
        var excess = known.Count <= MaxLearned
            ? new List<CitationAnswer>()
            : known.Where(k => !changed.Contains(k)).OrderBy(k => k.Count > 1).ThenBy(k => k.LastUsedUtc)
                .Take(known.Count - MaxLearned).ToList();
        // Entries changed in this call are never removed. Among the rest, those with Count of at
        // most one sort first (false before true), then the oldest by LastUsedUtc. If the changed
        // entries alone exceed the limit, fewer are removed than the excess.
        foreach (var e in excess)
        {
            known.Remove(e);
        }

        return (changed, excess);
    }

    /// <summary>
    /// Answers that differ only in whitespace or letter case count as the same answer.
    /// </summary>
    private static string AnswerKey(string answer) => Spaces().Replace(answer, " ").Trim().ToLowerInvariant();

    /// <summary>Passende Bausteine und zuvor gelernte Antworten zu einer Zitat-Frage, passendste zuerst.</summary>
    public static async Task<List<CitationSuggestion>> SuggestAsync(ProfileSession session, string question)
    {
        try
        {
            var snippets = await session.Items.GetTemplatesAsync(TemplateKind.Snippet).ConfigureAwait(false);
            var answers = await session.Items.GetCitationAnswersAsync().ConfigureAwait(false);
            return Suggest(question, snippets, answers);
        }
        catch (Exception ex)
        {
            Log.Error("Antwortvorschläge zu einem Zitat", ex);
            return new List<CitationSuggestion>();
        }
    }

    /// <summary>Der reine, von der Datenbank unabhängige Teil dazu.</summary>
    public static List<CitationSuggestion> Suggest(string question,
        IReadOnlyList<MailTemplateItem> snippets, IReadOnlyList<CitationAnswer> learned, int max = 6)
    {
        question = CleanQuestion(question);
        if (question.Length == 0)
        {
            return new List<CitationSuggestion>();
        }

        // Only entries of kind Snippet are used, whatever the caller passed.
        var catalog = snippets.Where(s => s.Kind == TemplateKind.Snippet)
            .Select(s => (Source: s, Questions: SnippetQuestions(s))).ToList();

        // Die TF‑IDF-Statistik umfasst alles, was man hätte vorschlagen können.
        var index = new SimilarityIndex(catalog.SelectMany(s => s.Questions)
            .Concat(learned.Select(l => l.Question)).Append(question));

        var result = new List<CitationSuggestion>();

        foreach (var (snippet, forms) in catalog)
        {
            // Passt ein Baustein nicht ausreichend, wird er auch nicht gezeigt.
            var score = forms.Count == 0 ? 0 : forms.Max(q => index.Similarity(question, q));
            if (score >= MinScore)
            {
                result.Add(new CitationSuggestion(CitationSource.Snippet, snippet.Name, snippet.Html, Count: 0, score));
            }
        }

        // Learned entries with the same answer are merged into one suggestion. It shows the
        // best-scoring question's answer, with the usage counts of the group added together.
        foreach (var group in learned.Select(l => (Item: l, Score: index.Similarity(question, l.Question)))
            .Where(x => x.Score >= MinScore).GroupBy(x => AnswerKey(x.Item.Answer)))
        {
            var best = group.OrderByDescending(x => x.Score).ThenByDescending(x => x.Item.LastUsedUtc).First();
            var count = group.Sum(x => x.Item.Count);
            result.Add(new CitationSuggestion(CitationSource.Learned, HtmlUtil.Preview(best.Item.Answer, 70),
                TextHtml(best.Item.Answer), count, best.Score));
        }

        // Usage raises the rank logarithmically. For example, score 0.5 with count 10 gives 0.5 ×
        // (1 + 0.15 × ln 10) ≈ 0.67. A count of 0 or 1 leaves the score unchanged, and snippets
        // get +0.01 so they win ties.
        return result.OrderByDescending(s => s.Score * (1 + 0.15 * Math.Log(Math.Max(1, s.Count)))
                + (s.Source == CitationSource.Snippet ? 0.01 : 0))
            .Take(max).ToList();
    }

    /// <summary>Die Anfragen, für die ein Baustein passt: eine pro Zeile gepflegte Liste, ohne sie der Name.</summary>
    public static List<string> SnippetQuestions(MailTemplateItem snippet)
    {
        // Split only on '\n'; the Trim removes a trailing '\r' from CRLF input.
        var forms = (snippet.Questions ?? string.Empty).Split('\n')
            .Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
        if (forms.Count == 0 && snippet.Name.Trim().Length > 0)
        {
            forms.Add(snippet.Name.Trim());
        }

        return forms;
    }

    // ---- Ähnlichkeit: Begriffe (TF-IDF) und Kosinusähnlichkeit ----

    /// <summary>
    /// Begriffe eines Textes: klein geschrieben, häufige Füllwörter und Wörter unter drei Zeichen
    /// fallen weg, längere werden auf fünf Zeichen gekürzt; chinesische und japanische Schriftzeichen
    /// bilden Zweiergruppen.
    /// </summary>
    public static IEnumerable<string> Terms(string? text)
    {
        var word = new StringBuilder();
        var cjk = new StringBuilder();

        // The appended space acts as a sentinel so the last word or CJK run is flushed too.
        foreach (var ch in (text ?? string.Empty).ToLower(CultureInfo.InvariantCulture).Normalize(NormalizationForm.FormC).Append(' '))
        {
            if (IsCjk(ch))
            {
                foreach (var t in Flush(word))
                {
                    yield return t;
                }

                cjk.Append(ch);
                continue;
            }

            foreach (var t in FlushCjk(cjk))
            {
                yield return t;
            }

            if (char.IsLetterOrDigit(ch))
            {
                word.Append(ch);
            }
            else
            {
                foreach (var t in Flush(word))
                {
                    yield return t;
                }
            }
        }
    }

    private static IEnumerable<string> Flush(StringBuilder word)
    {
        if (word.Length == 0)
        {
            yield break;
        }

        var w = word.ToString();
        word.Clear();
        // Stop words are checked against the whole word, before it is cut to five characters.
        if (w.Length < 3 || StopWords.Contains(w))
        {
            yield break;
        }

        // Abschneiden merzt Deklination und Konjugation aus („Antwort“/„Antworten“, „Zitat“/„Zitate“),
        // ohne dafür ein Wörterbuch einer bestimmten Sprache zu pflegen.
        yield return w.Length > 5 ? w[..5] : w;
    }

    // Schrift ohne Leerzeichen (Chinesisch oder Japanisch): je zwei benachbarte Zeichen bilden einen
    // Begriff, ein einzelnes Zeichen zählt für sich.
    private static IEnumerable<string> FlushCjk(StringBuilder run)
    {
        if (run.Length == 0)
        {
            yield break;
        }

        var text = run.ToString();
        run.Clear();

        // A lone character yields itself, because the pair loop below produces nothing for length
        // one.
        if (text.Length == 1)
        {
            yield return text;
        }

        for (var i = 0; i + 1 < text.Length; i++)
        {
            yield return text.Substring(i, 2);
        }
    }

    /// <summary>
    /// These are CJK Extension A and the Unified Ideographs. Kana falls outside and is gathered
    /// into words like letters.
    /// </summary>
    private static bool IsCjk(char c) =>
        c is >= '\u3400' and <= '\u4DBF' or >= '\u4E00' and <= '\u9FFF';

    private static readonly HashSet<string> StopWords = new(StringComparer.Ordinal)
    {
        "der", "die", "das", "den", "dem", "des", "ein", "eine", "einen", "einem", "einer", "eines", "und",
        "oder", "aber", "ich", "sie", "wir", "ihr", "ihre", "ihren", "ihnen", "mir", "mich", "mein", "meine",
        "meinen", "uns", "unser", "unsere", "ist", "sind", "war", "waren", "bin", "hat", "habe", "haben",
        "hatte", "wird", "werden", "wurde", "kann", "können", "könnte", "könnten", "muss", "müssen", "soll",
        "sollte", "möchte", "möchten", "würde", "würden", "auch", "noch", "schon", "nur", "nicht", "kein",
        "keine", "wie", "was", "wer", "wann", "warum", "wieso", "weshalb", "welche", "welcher", "welches", "wo",
        "woher", "wohin", "dass", "wenn", "denn", "dann", "also", "bitte", "danke", "gibt", "mit", "von", "vom",
        "zum", "zur", "für", "auf", "aus", "bei", "beim", "nach", "über", "unter", "vor", "durch", "gegen",
        "ohne", "bis", "seit", "sich", "hier", "dort", "doch", "mal", "etwa", "sehr", "mehr", "viel", "alle",
        "allem", "allen", "dieser", "diese", "dieses", "diesem", "diesen", "jetzt", "gerne", "gern", "einfach", "dabei", "dazu", "damit", "darauf", "davon",
        "liebe", "lieber", "hallo", "grüße", "gruß", "the", "and", "for", "are", "but", "not", "you", "your",
        "can", "could", "would", "should", "will", "with", "this", "that", "these", "those", "have", "has",
        "had", "was", "were", "been", "what", "when", "where", "which", "who", "why", "how", "does", "did",
        "there", "here", "from", "about", "into", "please", "thanks", "thank", "also", "just", "our", "its",
        "any", "some", "all", "get", "there", "them", "they", "than", "then", "dear", "les", "des", "une",
        "est", "que", "qui", "pour", "pas", "vous", "nous", "avec", "dans", "sur", "comment", "jak", "czy",
        "nie", "się", "jest", "dla", "aby", "oraz", "hogy", "nem", "egy", "van", "és", "meg", "miért", "как",
        "что", "это", "для", "или", "все", "так", "вы", "мы", "при", "где", "когда"
    };

    public sealed class SimilarityIndex
    {
        private readonly int _documents;
        private readonly Dictionary<string, int> _documentFrequency = new();
        private readonly Dictionary<string, Dictionary<string, double>> _vectors = new();

        public SimilarityIndex(IEnumerable<string> documents)
        {
            foreach (var d in documents)
            {
                _documents++;
                foreach (var t in Terms(d).Distinct())
                {
                    _documentFrequency[t] = _documentFrequency.GetValueOrDefault(t) + 1;
                }
            }
        }

        /// <summary>
        /// This is cosine similarity of TF-IDF vectors, with a result from 0 to 1 because all
        /// weights are positive. Text without terms scores 0.
        /// </summary>
        public double Similarity(string a, string b)
        {
            var av = Vector(a);
            var bv = Vector(b);
            if (av.Count == 0 || bv.Count == 0)
            {
                return 0;
            }

            double dot = 0;
            foreach (var (t, w) in av)
            {
                if (bv.TryGetValue(t, out var x))
                {
                    dot += w * x;
                }
            }

            return dot / (Norm(av) * Norm(bv));
        }

        private static double Norm(Dictionary<string, double> v) => Math.Sqrt(v.Values.Sum(w => w * w));

        /// <summary>
        /// Vectors are cached per exact text, since the same question is compared many times.
        /// </summary>
        private Dictionary<string, double> Vector(string text)
        {
            if (_vectors.TryGetValue(text, out var cached))
            {
                return cached;
            }

            var v = new Dictionary<string, double>();
            foreach (var g in Terms(text).GroupBy(t => t))
            {
                // Geglättete IDF (wie bei scikit-learn): ein in allen Texten vorkommender Begriff wiegt 1,
                // ein seltener mehr.
                var idf = Math.Log((_documents + 1.0) / (_documentFrequency.GetValueOrDefault(g.Key) + 1.0)) + 1.0;
                // Term frequency is damped: two occurrences give 1 + ln 2 ≈ 1.69, not 2.
                v[g.Key] = (1 + Math.Log(g.Count())) * idf;
            }

            _vectors[text] = v;
            return v;
        }
    }
}
