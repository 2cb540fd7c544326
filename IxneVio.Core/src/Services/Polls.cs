using System.Net;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Abstimmungen per E-Mail: jede Antwort wird ein mailto-Link, dessen Betreff Frage und Antwort trägt;
/// ausgewertet werden die eingegangenen Nachrichten mit diesem Betreff.
/// </summary>
public static class Polls
{
    /// <summary>Kennzeichen im Betreff. Bleibt unübersetzt, damit Antworten aus jeder Sprache erkannt werden.</summary>
    private const string Marker = "[Abstimmung]";

    /// <summary>Trennt Frage und Antwort im Betreff.</summary>
    private const string Separator = " | ";

    /// <summary>Vorgeschlagene Antworten, eine je Zeile.</summary>
    public static string DefaultOptions() => string.Join("\n", L.T("Ja"), L.T("Nein"), L.T("Vielleicht"));

    /// <summary>
    /// Der HTML-Block der Abstimmung: die Frage und je Antwort ein Link, der eine vorbereitete E-Mail an
    /// <paramref name="replyAddress"/> öffnet. Leer, wenn Frage, Antworten oder Adresse fehlen.
    /// </summary>
    public static string Build(string question, IEnumerable<string> options, string replyAddress)
    {
        question = question.Trim();
        replyAddress = replyAddress.Trim();
        var answers = options.Select(o => o.Trim()).Where(o => o.Length > 0).Distinct().ToList();
        if (question.Length == 0 || answers.Count == 0 || !replyAddress.Contains('@'))
            return string.Empty;

        var links = answers.Select(a =>
            $"<a href=\"mailto:{WebUtility.HtmlEncode(replyAddress)}?subject={Uri.EscapeDataString(Subject(question, a))}\" " +
            "style=\"display:inline-block;margin:0 6px 6px 0;padding:4px 14px;border:1px solid #0f6cbd;color:#0f6cbd;text-decoration:none\">" +
            $"{WebUtility.HtmlEncode(a)}</a>");
        return "<div><p><b>" + WebUtility.HtmlEncode(question) + "</b></p><p>" + string.Join(" ", links) + "</p>" +
               "<p style=\"color:#687072;font-size:smaller\">" +
               WebUtility.HtmlEncode(L.T("Zum Abstimmen auf eine Antwort klicken und die vorbereitete E-Mail senden.")) +
               "</p></div>";
    }

    /// <summary>Betreff einer Stimme.</summary>
    private static string Subject(string question, string answer) => $"{Marker} {question}{Separator}{answer}";

    /// <summary>
    /// Die eingegangenen Stimmen, je Frage zusammengefasst, neueste Abstimmung zuerst. Stimmt jemand
    /// mehrmals ab, zählt seine letzte Stimme.
    /// </summary>
    public static async Task<List<PollSummary>> LoadAsync(ProfileSession session)
    {
        // The store searches words; the exact marker is checked below.
        var mails = await session.Mail.SearchAsync(Marker.Trim('[', ']'), take: 0, fields: MailSearchField.Subject).ConfigureAwait(false);
        var votes = new List<(string Question, string Address, PollVote Vote)>();
        foreach (var mail in mails.Where(m => !m.IsDraft))
        {
            var start = mail.Subject.IndexOf(Marker, StringComparison.Ordinal);
            var split = mail.Subject.LastIndexOf(Separator, StringComparison.Ordinal);
            if (start < 0 || split < start + Marker.Length)
                continue;
            var question = mail.Subject[(start + Marker.Length)..split].Trim();
            var answer = mail.Subject[(split + Separator.Length)..].Trim();
            if (question.Length == 0 || answer.Length == 0)
                continue;
            var voter = mail.FromName.Length > 0 ? $"{mail.FromName} <{mail.FromAddress}>" : mail.FromAddress;
            votes.Add((question, mail.FromAddress, new PollVote(answer, voter, mail.ReceivedUtc)));
        }

        return votes
            .GroupBy(v => v.Question, StringComparer.CurrentCultureIgnoreCase)
            .Select(g => new PollSummary
            {
                Question = g.Key,
                Votes = g.GroupBy(v => v.Address, StringComparer.OrdinalIgnoreCase)
                    .Select(byVoter => byVoter.MaxBy(v => v.Vote.ReceivedUtc).Vote)
                    .OrderBy(v => v.ReceivedUtc)
                    .ToList(),
            })
            .OrderByDescending(p => p.Votes.Max(v => v.ReceivedUtc))
            .ToList();
    }
}
