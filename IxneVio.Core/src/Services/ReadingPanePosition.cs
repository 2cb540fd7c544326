namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Where the reading pane sits.</summary>
public enum ReadingPanePosition
{
    /// <summary>Alongside — list left, pane right.</summary>
    Right,

    /// <summary>Below — list top, pane at the bottom.</summary>
    Bottom,

    /// <summary>Hidden.</summary>
    Off
}
