/*
 * Persisted records derived from StoreItem: a queued account operation with its target ids,
 * payload, priority, timing, attempt count and last error; a setting kept as JSON text; and a mail
 * rule that pairs match conditions with actions. The types hold only data and defaults, with no
 * behavior.
 */
using System;
using System.Text.Json;

using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Model
{
    public class PendingOperation : StoreItem
    {
        public PendingOperationKind Kind { get; set; }
        public string AccountId { get; set; } = string.Empty;

        public string ItemId { get; set; } = string.Empty;

        public string RemoteId { get; set; } = string.Empty;

        public string FolderId { get; set; } = string.Empty;

        public string TargetFolderId { get; set; } = string.Empty;

        public string Data { get; set; } = string.Empty;

        public int Priority { get; set; }
        /// <summary>
        /// Set to the current UTC time when the object is constructed; a deserializer that assigns
        /// the property overwrites it.
        /// </summary>
        public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;

        //Until when the operation waits.
        public DateTime NotBeforeUtc { get; set; } = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Starts at zero on a new operation, and LastError starts empty.
        /// </summary>
        public int Attempts { get; set; }
        public string LastError { get; set; } = string.Empty;
    }

    public class SettingItem : StoreItem
    {
        /// <summary>
        /// Holds the setting as JSON text; this type does not parse or check it.
        /// </summary>
        public string Json { get; set; } = string.Empty;
    }

    public class MailRule : StoreItem
    {
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// New rules start enabled, and SortOrder starts at zero.
        /// </summary>
        public bool Enabled { get; set; } = true;
        public int SortOrder { get; set; }

        public string AccountId { get; set; } = string.Empty;

        //Conditions.
        public string FromContains { get; set; } = string.Empty;
        public string ToContains { get; set; } = string.Empty;
        public string SubjectContains { get; set; } = string.Empty;
        public string BodyContains { get; set; } = string.Empty;
        /// <summary>
        /// The condition strings start empty and these flags start false, so a new rule has no
        /// condition set.
        /// </summary>
        public bool AllMessages { get; set; }
        public bool OnlyWithAttachments { get; set; }
        public bool OnlyHighImportance { get; set; }
        public bool IncludeSharedMailboxes { get; set; }

        //Actions.
        public string MoveToFolderId { get; set; } = string.Empty;
        public string AssignCategory { get; set; } = string.Empty;
        public bool MarkAsRead { get; set; }
        public bool Flag { get; set; }
        public string ForwardTo { get; set; } = string.Empty;
        public bool Delete { get; set; }
        public string SaveAttachmentsPattern { get; set; } = string.Empty;
        public string SaveAttachmentsPath { get; set; } = string.Empty;
        public string PlaySoundFile { get; set; } = string.Empty;

        public string RunCommandId { get; set; } = string.Empty;

        /// <summary>
        /// Starts true, unlike the other action flags, which start false.
        /// </summary>
        public bool StopProcessing { get; set; } = true;

        public string ServerNote { get; set; } = string.Empty;
        public RuleKind Kind { get; set; }
        public PhoneLookupSettings PhoneLookup { get; set; }
    }
}
