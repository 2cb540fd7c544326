namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>What kind of action a queued operation represents.</summary>
public enum PendingOperationKind
{
    /// <summary>Synchronize the account (fetch new/changed items).</summary>
    SyncNow,

    /// <summary>Mark a message as read or unread.</summary>
    SetRead,

    /// <summary>Set a flag state.</summary>
    SetFlag,

    /// <summary>Move a message to another folder.</summary>
    Move,

    /// <summary>Delete a message.</summary>
    Delete,

    /// <summary>Send a prepared message.</summary>
    Send,

    /// <summary>Load the body of a message from the server.</summary>
    FetchBody,

    /// <summary>Create a folder on the server.</summary>
    CreateFolder,

    /// <summary>Rename a folder.</summary>
    RenameFolder,

    /// <summary>Delete a folder.</summary>
    DeleteFolder,

    /// <summary>Empty a folder (delete all its items).</summary>
    EmptyFolder,

    /// <summary>Create or update a calendar event on the server (write-back).</summary>
    UpsertEvent,

    /// <summary>Delete a calendar event on the server.</summary>
    DeleteEvent,

    /// <summary>Answer a meeting request (Accept / Tentative / Decline).</summary>
    RespondEvent,

    /// <summary>Create or update a contact on the server (write-back).</summary>
    UpsertContact,

    /// <summary>Delete a contact on the server.</summary>
    DeleteContact,

    /// <summary>Create or update a task on the server (write-back).</summary>
    UpsertTask,

    /// <summary>Delete a task on the server.</summary>
    DeleteTask,

    /// <summary>Server-side away message (Out of Office).</summary>
    SetAutoReply,

    /// <summary>Mirror a mail's categories to the server.</summary>
    SetCategories,

    /// <summary>Move a mail folder server-side.</summary>
    MoveFolder,

    /// <summary>Append a message to a folder server-side (e.g. IMAP APPEND / JMAP Email/import).</summary>
    Append,

    /// <summary>Load an older page of a folder from the server on demand — locally only the synced initial window is stored.</summary>
    FetchOlder,

    /// <summary>Search a remote folder with the server's own search and store the hits — locally only the synced<br/>initial window is searchable.</summary>
    ServerSearch,

    /// <summary>Load a calendar folder's events on demand — locally only a window is cached.</summary>
    FetchEvents,

    /// <summary>Search a calendar folder by its event fields (e.g. location).</summary>
    SearchEvents,

    /// <summary>Mirror rules to the server, per protocol.</summary>
    ServerRules,

    /// <summary>Dismiss a reminder server-side.</summary>
    DismissReminder,

    /// <summary>Snooze a reminder.</summary>
    SnoozeReminder
}
