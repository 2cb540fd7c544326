/*
 * Wraps a feedback vote as a read-only list row whose display strings are all computed once in the
 * constructor.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>SDK-Abstimmung für die Client-Liste – ein Punkt.</summary>
public sealed class FeedbackVoteRow
{
    public FeedbackVoteRow(FeedbackVote vote)
    {
        Vote = vote;
        // Only the first line is shown, so "Dark mode\nDetails" becomes "Dark mode"; Tip keeps the
        // full text.
        Text = vote.Text.Split('\n')[0].Trim();
        Tip = vote.Text;
        // Closed votes get a check mark after their status.
        Status = vote.Open ? vote.Status : vote.Status + " ✓";
        Yes = vote.Yes.ToString();
        No = vote.No.ToString();
        // Any value other than "yes" or "no" leaves Mine empty.
        Mine = vote.Mine == "yes" ? L.T("Ja") : vote.Mine == "no" ? L.T("Nein") : string.Empty;
    }
    public FeedbackVote Vote { get; }
    public string Text { get; }
    public string Tip { get; }
    public string Status { get; }
    public string Yes { get; }
    public string No { get; }
    public string Mine { get; }
}
