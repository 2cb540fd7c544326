/*
 * Data-only types for sync: a change record that carries a 64-bit sequence number and points to a
 * collection, item and folder, and a status snapshot for one account.
 */
using System;

namespace WelnoTix.MailClient.IxneVio.Model
{
    public class ChangeEntry
    {
        public long Seq { get; set; }
        public ChangeKind Kind { get; set; }
        public string Collection { get; set; } = string.Empty;
        public string ItemId { get; set; } = string.Empty;
        public string FolderId { get; set; } = string.Empty;
        public DateTime TimeUtc { get; set; }
    }

    //The sync status of one account.
    public class SyncStatusInfo
    {
        public bool Busy { get; set; }
        public string OwnerDescription { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
        /// <summary>
        /// Nullable and null by default, unlike the other fields, so it can hold no completion time
        /// at all.
        /// </summary>
        public DateTime? LastCompletedUtc { get; set; }
        public string LastError { get; set; } = string.Empty;
        public int PendingOperations { get; set; }
    }
}
