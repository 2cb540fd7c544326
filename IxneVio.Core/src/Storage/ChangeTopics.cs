namespace WelnoTix.MailClient.IxneVio.Storage;

/// <summary>Shared change-feed topic names.</summary>
public static class ChangeTopics
{
    /// <summary>
    /// Shared status (<see cref="Model.ChangeKind.Status" />).
    /// </summary>
    public const string Status = "#status";
}
