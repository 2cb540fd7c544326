namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Eine ausgewertete Abstimmung aus den Rückmeldungen zu einer Umfrage.</summary>
public sealed class PollSummary
{
    /// <summary>Der Fragetext.</summary>
    public string Question { get; init; } = string.Empty;

    /// <summary>Die einzelnen Stimmen, je Antwort mit Datum und Antwortendem.</summary>
    public List<PollVote> Votes { get; init; } = [];

    /// <summary>Der Text mit der Frage, der Zahl der Stimmen und je Antwort der Anzahl, dem Anteil und den Antwortenden.</summary>
    public string ToText()
    {
        System.Text.StringBuilder sb = new();
        sb.AppendLine(Question);
        sb.AppendLine(WelnoTix.Localization.L.T("{0} Stimmen", Votes.Count));
        sb.AppendLine();
        // Answers are grouped case-insensitively, so "Ja" and "ja" count together, and the key
        // keeps the spelling of the first vote. Groups with equal counts keep their first-seen
        // order.
        foreach (IGrouping<string, PollVote> group in Votes.GroupBy(v => v.Answer, StringComparer.CurrentCultureIgnoreCase).OrderByDescending(g => g.Count()))
        {
            // Votes.Count cannot be zero here, because a group exists. P0 rounds the share to
            // whole percent.
            sb.AppendLine($"{group.Key}: {group.Count()} ({(double)group.Count() / Votes.Count:P0}) – {string.Join(", ", group.Select(v => v.Voter))}");
        }
        // This strips the final line break. With no votes, the text ends after the vote count.
        return sb.ToString().TrimEnd();
    }
}

/// <summary>Eine Stimme zu einer Umfrage.</summary>
public sealed record PollVote(string Answer, string Voter, DateTime ReceivedUtc);
