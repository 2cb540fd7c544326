using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <param name="Count">Bei gesendeten Texten die Zahl der Sendungen, die in den Vorschlag geflossen sind</param>
public sealed record CitationSuggestion(CitationSource Source, string Title, string Html, int Count, double Score)
{
    /// <summary>
    /// Drafts read as text blocks; sent texts show the send count only above one.
    /// </summary>
    public string MenuText => Source switch
    {
        CitationSource.Snippet => L.T("Baustein: {0}", Title),
        _ => Count > 1 ? L.T("{0}× gesendet: {1}", Count, Title) : L.T("Schon gesendet: {0}", Title),
    };
}
