using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using MongoDB.Bson.Serialization.Attributes;

namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>Aufgabe. Fälligkeit und Beginn sind Kalendertage (UTC-Mitternacht, siehe
/// <c>TaskRules.FloatingDate</c>).</summary>
public class TaskItem : StoreItem, IFolderItem
{
    public string AccountId { get; set; } = string.Empty;
    public string FolderId { get; set; } = string.Empty;

    public string? RemoteId { get; set; }

    /// <summary>Änderungskennung des Servers (ETag, ChangeKey).</summary>
    public string RemoteChangeKey { get; set; } = string.Empty;

    public string Subject { get; set; } = string.Empty;

    /// <summary>Notizen (reiner Text).</summary>
    public string Body { get; set; } = string.Empty;

    public DateTime? StartDate { get; set; }

    public DateTime? DueDate { get; set; }

    public DateTime? CompletedUtc { get; set; }

    public TaskState Status { get; set; }

    /// <summary>Fortschritt in Prozent (0 …100).</summary>
    public int PercentComplete { get; set; }

    public Importance Importance { get; set; } = Importance.Normal;

    public List<string> Categories { get; set; } = new();

    public DateTime? ReminderUtc { get; set; }

    /// <summary>Die Erinnerung wurde weggeklickt.</summary>
    public bool ReminderDismissed { get; set; }

    /// <summary>Wiederholung; die nächste Fälligkeit folgt beim Erledigen.</summary>
    public RecurrencePattern? Recurrence { get; set; }

    /// <summary>Die Mail, aus der die Aufgabe entstanden ist.</summary>
    public string LinkedMailId { get; set; } = string.Empty;

    [JsonIgnore, BsonIgnore]
    public bool IsCompleted => Status == TaskState.Completed;

    [JsonIgnore, BsonIgnore]
    public bool IsRecurring => Recurrence is { Frequency: not RecurrenceFrequency.None };
}
