// Stand-in for the event data of the HTML renderer (TheArtOfDev.HtmlRenderer.Core.Entities), which no registry serves
// for Avalonia 12.
namespace TheArtOfDev.HtmlRenderer.Core.Entities;

/// <summary>Ein Klick auf einen Verweis; mit <see cref="Handled"/> übernimmt der Aufrufer ihn.</summary>
public sealed class HtmlLinkClickedEventArgs(string link) : EventArgs
{
    public string Link { get; } = link;
    public bool Handled { get; set; }
}

/// <summary>Ein Stylesheet, das das Dokument nachladen will; <see cref="SetStyleSheet"/> ersetzt es.</summary>
public sealed class HtmlStylesheetLoadEventArgs(string src) : EventArgs
{
    public string Src { get; } = src;
    public string? SetStyleSheet { get; set; }
}

/// <summary>Ein Bild, das das Dokument laden will; der Aufrufer antwortet über <see cref="Callback(object?)"/>.</summary>
public sealed class HtmlImageLoadEventArgs(string src, Action<object?> callback) : EventArgs
{
    public string? Src { get; } = src;
    public bool Handled { get; set; }
    public void Callback() => callback(null);
    public void Callback(object? image) => callback(image);
}

/// <summary>Ein Fehler beim Darstellen.</summary>
public sealed class HtmlRenderErrorEventArgs(string message, Exception? exception = null) : EventArgs
{
    public string Message { get; } = message;
    public Exception? Exception { get; } = exception;
}
