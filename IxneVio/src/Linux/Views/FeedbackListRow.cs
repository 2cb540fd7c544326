using Avalonia.Media;
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Eintrag in der Liste der eigenen Meldungen; ungelesene Neuigkeiten fett.</summary>
public sealed class FeedbackListRow
{
    public FeedbackListRow(FeedbackSummary summary)
    {
        Summary = summary;
        // The first line of the text is the title; the whole text is the tip.
        Title = summary.Text.Split('\n')[0].Trim();
        ToolTipText = summary.Text;
        StatusText = summary.Status.Name + (summary.Status.Done ? " ✓" : string.Empty);
        StatusBrush = FeedbackListWindow.BrushOf(summary.Status.Color);
        SubmittedText = summary.CreatedUtc.ToLocalTime().ToString("d");
        ChangedText = summary.ChangedUtc.ToLocalTime().ToString("g");
        CommentsText = summary.Comments > 0 ? L.T("{0} Antworten", summary.Comments) : string.Empty;
        Weight = summary.Unread ? FontWeight.Bold : FontWeight.Normal;
    }

    public FeedbackSummary Summary { get; }
    public string Title { get; }
    public string ToolTipText { get; }
    public string StatusText { get; }
    public IBrush StatusBrush { get; }
    public string SubmittedText { get; }
    public string ChangedText { get; }
    public string CommentsText { get; }
    public FontWeight Weight { get; }
}
