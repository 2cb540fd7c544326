namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>The state of a task.</summary>
public enum TaskState
{
    /// <summary>
    /// NotStarted is the zero value; Completed is not last, so the declared order does not track
    /// progress.
    /// </summary>
    NotStarted,
    InProgress,
    Completed,
    Waiting,
    Deferred
}
