namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Where an inserted phrase came from.</summary>
public enum CitationSource
{
    /// <summary>
    /// Snippet marks a stored phrase insert; Learned marks the other origin.
    /// </summary>
    Snippet,
    Learned
}
