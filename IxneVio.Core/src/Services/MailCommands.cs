using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Rundet die einfachen Mail-Befehle für beide UIs. Neben Löschen gibt es
/// Archivieren, das Junk-Toggle und ein Verschieben-Ziel, das sich merkt,
/// was zuletzt gewählt wurde.
/// </summary>
public sealed class MailCommands(ProfileSession session)
{
    private readonly List<string> _recentTargets = [];

    /// <summary>Zuletzt gewählte Ziele, neueste zuerst, ohne Dopplung.</summary>
    public IReadOnlyList<string> RecentTargets => _recentTargets;

    private void RememberTarget(FolderItem target)
    {
        // Removing before inserting keeps the list free of duplicates and puts the latest choice
        // first.
        _recentTargets.Remove(target.Id);
        _recentTargets.Insert(0, target.Id);
    }

    /// <summary>
    /// Liegt jede Nachricht bereits im Papierkorb? Eine Mischung, bei der
    /// nicht alles im Papierkorb liegt, zählt nicht.
    /// </summary>
    public static bool AllInTrash(
        IEnumerable<MailItem> items,
        IEnumerable<FolderItem> folders)
    {
        // Only the passed folders count, so an item whose folder is missing from the list never
        // counts as in the trash.
        var trash = new HashSet<string>(folders
            .Where(f => f.Special == SpecialFolder.Trash)
            .Select(f => f.Id));
        // An empty item list yields true, because All holds vacuously.
        return items.All(i => trash.Contains(i.FolderId));
    }

    /// <summary>
    /// Nachricht, mit der bestätigt wird, bevor Nachrichten aus dem
    /// Einheitsordner heraus gelöscht werden, die nicht im eigenen Postfach,
    /// sondern in einem anderen Postfach liegen und dort für alle gelöscht
    /// werden. `null`, wenn es nichts zu bestätigen gibt.
    /// </summary>
    public static string? ForeignDeleteQuestion(
        IReadOnlyCollection<MailItem> items,
        MailFolderTree tree,
        string currentFolderId)
    {
        // The question is only asked when deleting from the unified inbox view, and never for an
        // empty selection.
        if (currentFolderId != "virtual:inboxes" || items.Count == 0) return null;

        var mailboxes = new List<string>();
        var foreignCount = 0;
        foreach (var item in items)
        {
            var folder = tree.Find(item.FolderId);
            // Folders with an empty Mailbox belong to the user's own mailbox. Those items, and
            // items whose folder is not in the tree, are not counted as foreign.
            if (folder is null || folder.Mailbox.Length == 0) continue;
            foreignCount++;
            var name = tree.MailboxName(folder);
            // Each mailbox name is listed once. A foreign item with an empty name still adds to
            // the count but does not appear in the list.
            if (name.Length > 0 && !mailboxes.Contains(name)) mailboxes.Add(name);
        }
        if (foreignCount == 0) return null;

        var list = string.Join(", ", mailboxes.Select(n => $"„{n}“"));
        // With exactly one foreign item the singular wording is used. Otherwise the count goes
        // into the text, for example "3 der gewählten Nachrichten".
        return foreignCount == 1
            ? L.T("Diese Nachricht liegt nicht in Ihrem eigenen Postfach, sondern in {0}, und wird dort für alle gelöscht. Fortfahren?", list)
            : L.T("{0} der gewählten Nachrichten liegen nicht in Ihrem eigenen Postfach, sondern in {1}, und werden dort für alle gelöscht. Fortfahren?", foreignCount, list);
    }

    /// <summary>
    /// Löscht die Nachrichten. Rückgängig gibt es nur, wenn sie nicht
    /// bereits alle im Papierkorb lagen.
    /// </summary>
    public async Task DeleteAsync(IReadOnlyList<MailItem> items, bool? inTrash = null)
    {
        if (items.Count == 0) return;
        // When the caller does not know, the trash state is worked out from the stored folders,
        // with one lookup per distinct folder.
        if (inTrash is null)
        {
            var folders = new List<FolderItem>();
            foreach (var folderId in items.Select(i => i.FolderId).Distinct())
            {
                // A folder that cannot be found is skipped, so its items make inTrash false.
                if (await session.Store.GetAsync<FolderItem>(Collections.Folders, folderId)
                        .ConfigureAwait(false) is { } folder)
                    folders.Add(folder);
            }
            inTrash = AllInTrash(items, folders);
        }
        // The undo snapshot must be taken before the delete, while the items still hold their old
        // folder.
        var undo = MailService.CaptureUndo(L.T("Löschen"), items);
        await session.Mail.DeleteAsync(items, false).ConfigureAwait(false);
        // Deleting from the trash gets no undo entry. Only a move into the trash can be undone.
        if (inTrash == false) session.Mail.PushUndo(undo);
    }

    public Task DeletePermanentlyAsync(IReadOnlyList<MailItem> items)
        => session.Mail.DeleteAsync(items, true);

    /// <summary>Verschiebt die Nachrichten und merkt sich das Ziel als zuletzt benutztes.</summary>
    public async Task MoveAsync(IReadOnlyList<MailItem> items, FolderItem target)
    {
        if (items.Count == 0) return;
        // The target is remembered before the move, so it stays in the list even if the move
        // throws.
        RememberTarget(target);
        // The snapshot is taken before moving so that undo can restore the original folders.
        var undo = MailService.CaptureUndo(L.T("Verschieben"), items);
        await session.Mail.MoveAsync(items, target).ConfigureAwait(false);
        session.Mail.PushUndo(undo);
    }

    /// <summary>Kopiert die Nachrichten.</summary>
    public Task CopyAsync(IReadOnlyList<MailItem> items, FolderItem target)
        => session.Mail.CopyAsync(items, target);

    /// <summary>
    /// Findet den Archiv-Ordner eines Kontos: den eigenen, sonst den des
    /// lokalen Kontos. Lokale und JMAP-Konten ohne eigenes Archiv bekommen
    /// einen neuen Archiv-Ordner angelegt.
    /// </summary>
    public async Task<FolderItem?> ArchiveFolderAsync(string accountId, MailFolderTree tree)
    {
        var archive = tree.Folders.FirstOrDefault(f =>
            f.AccountId == accountId && f.Special == SpecialFolder.Archive);
        if (archive is not null) return archive;

        // This fallback is the local account's archive. It is returned for account kinds that get
        // no folder of their own.
        var local = await session.Accounts.GetLocalAccountAsync().ConfigureAwait(false);
        archive = tree.Folders.FirstOrDefault(f =>
            f.AccountId == local.Id && f.Special == SpecialFolder.Archive);

        var account = tree.Accounts.FirstOrDefault(a => a.Id == accountId);
        // For local and JMAP accounts, a new archive is created and the local fallback is
        // discarded.
        if (account?.Kind is AccountKind.Local or AccountKind.Jmap)
        {
            archive = await session.Mail.CreateFolderAsync(
                account, null, L.T("Archiv"), FolderKind.Mail).ConfigureAwait(false);
            // The special role is set after creation and then saved, so later lookups find the new
            // folder as the archive.
            archive.Special = SpecialFolder.Archive;
            await session.Items.SaveFolderAsync(archive).ConfigureAwait(false);
        }
        return archive;
    }

    /// <summary>
    /// Verschiebt die Nachrichten ins Archiv ihres Kontos; Konten ohne Archiv
    /// werden übersprungen. `moving` wird vor dem Verschieben mit den
    /// Nachrichten jeder Gruppe aufgerufen.
    /// </summary>
    public async Task ArchiveAsync(
        IReadOnlyList<MailItem> items,
        MailFolderTree tree,
        Action<IReadOnlyList<MailItem>>? moving = null)
    {
        // The groups are materialised before the awaits, so the moves cannot change the sequence
        // being enumerated. Each group has at least one item, which makes group[0] safe.
        foreach (var group in items.GroupBy(i => i.AccountId).Select(g => g.ToList()).ToList())
        {
            var archive = await ArchiveFolderAsync(group[0].AccountId, tree);
            if (archive is null) continue;
            var undo = MailService.CaptureUndo(L.T("Archivieren"), group);
            // The callback runs after the undo capture and before the move. It is not called for
            // skipped accounts.
            moving?.Invoke(group);
            await session.Mail.MoveAsync(group, archive);
            session.Mail.PushUndo(undo);
        }
    }

    /// <summary>Liegt jede ausgewählte Nachricht im Junk-Ordner?</summary>
    public static bool AllInJunk(IReadOnlyList<MailItem> items, MailFolderTree tree)
        => items.Count > 0 && items.All(i =>
            tree.Find(i.FolderId)?.Special == SpecialFolder.Junk);

    /// <summary>
    /// Verschiebt die Nachrichten in den Junk-Ordner ihres Kontos, oder, wenn
    /// jede schon dort liegt, zurück in den Posteingang.
    /// </summary>
    /// <returns>Wie viele Nachrichten verschoben wurden.</returns>
    public async Task<int> JunkAsync(
        IReadOnlyList<MailItem> items,
        MailFolderTree tree,
        Action<IReadOnlyList<MailItem>>? moving = null)
    {
        var moved = 0;
        foreach (var group in items.GroupBy(i => i.AccountId).Select(g => g.ToList()).ToList())
        {
            var junk = tree.Folders.FirstOrDefault(f =>
                f.AccountId == group[0].AccountId && f.Special == SpecialFolder.Junk);
            if (junk is null) continue;

            // Messages go back only when the whole group is already in junk. A mixed group is
            // moved to junk.
            var back = AllInJunk(group, tree);
            // The target is the account's own inbox, the one with an empty Mailbox. Without it the
            // group is skipped.
            var target = back
                ? tree.Folders.FirstOrDefault(f =>
                    f.AccountId == junk.AccountId
                    && f.Special == SpecialFolder.Inbox && f.Mailbox.Length == 0)
                : junk;
            if (target is null) continue;

            var undo = MailService.CaptureUndo(
                back ? L.T("Kein Junk") : L.T("Als Junk markieren"), group);
            moving?.Invoke(group);
            await session.Mail.MoveAsync(group, target);
            session.Mail.PushUndo(undo);
            // Only groups that were actually moved are counted.
            moved += group.Count;
        }
        return moved;
    }

    /// <summary>Der nächste Zustand beim Klick auf die Markierung.</summary>
    public static FlagStatus NextFlag(FlagStatus current) => current switch
    {
        FlagStatus.Flagged => FlagStatus.Completed,
        FlagStatus.Completed => FlagStatus.None,
        _ => FlagStatus.Flagged,
    };

    /// <summary>Erledigt, wenn alle markiert sind, sonst markiert.</summary>
    public static FlagStatus FlagButton(IEnumerable<MailItem> items)
        => items.All(i => i.Flag == FlagStatus.Flagged) ? FlagStatus.Completed : FlagStatus.Flagged;

    /// <summary>
    /// Das Fälligkeitsdatum der einfachen To-Do-Auswahl, oder null, wenn die
    /// Nachricht nur markiert wird.
    /// </summary>
    public static DateTime? FollowUpDueUtc(FollowUp choice, DateTime today) => choice switch
    {
        FollowUp.Today => today.Date,
        FollowUp.Tomorrow => today.Date.AddDays(1),
        FollowUp.ThisWeek => EndOfThisWeek(today.Date),
        FollowUp.NextWeek => EndOfNextWeek(today.Date),
        _ => (DateTime?)null,
    } is { } day ? DateTime.SpecifyKind(day, DateTimeKind.Local).ToUniversalTime() : null;

    /// <summary>
    /// The date is treated as local midnight and converted to UTC.
    /// </summary>
    public static DateTime FollowUpDueUtc(DateTime localDay)
        => DateTime.SpecifyKind(localDay.Date, DateTimeKind.Local).ToUniversalTime();

    /// <summary>Der Freitag dieser Woche, ist der schon vorbei, heute.</summary>
    public static DateTime EndOfThisWeek(DateTime today)
    {
        // (DayOfWeek + 6) % 7 maps Monday to 0 and Sunday to 6. On Wednesday (2) that is +2 days,
        // which is Friday. On Saturday (5) it is -1 and on Sunday (6) it is -2; both fall before
        // today, so today is used.
        var friday = today.AddDays(4 - ((int)today.DayOfWeek + 6) % 7);
        return friday < today ? today : friday;
    }

    /// <summary>Der Freitag der nächsten Woche.</summary>
    public static DateTime EndOfNextWeek(DateTime today)
        => today.AddDays(7 - ((int)today.DayOfWeek + 6) % 7 + 4);

    /// <summary>
    /// Legt zu jeder Nachricht eine Aufgabe an, in die sie verlinkt ist, und
    /// markiert sie.
    /// </summary>
    /// <returns>`false`, wenn es keinen Standard-Aufgabenordner gibt.</returns>
    public async Task<bool> CreateTasksAsync(IReadOnlyList<MailItem> items)
    {
        // Flagging happens only after every task has been saved. If there is no task folder,
        // nothing is flagged or saved.
        var tasks = await BuildTasksAsync(items);
        if (tasks is null) return false;
        foreach (var task in tasks) await session.Items.SaveTaskAsync(task);
        await session.Mail.SetFlagAsync(items, FlagStatus.Flagged);
        return true;
    }

    /// <summary>Die Aufgaben zu den Nachrichten, noch ohne sie zu speichern.</summary>
    public async Task<List<TaskItem>?> PrepareTasksAsync(IReadOnlyList<MailItem> items)
    {
        var tasks = await BuildTasksAsync(items);
        // The messages are flagged here even though the tasks are not yet saved.
        if (tasks is not null) await session.Mail.SetFlagAsync(items, FlagStatus.Flagged);
        return tasks;
    }

    private async Task<List<TaskItem>?> BuildTasksAsync(IReadOnlyList<MailItem> items)
    {
        // If no default task folder exists, null is returned and no task is built.
        var folder = await session.Items.GetDefaultFolderAsync(FolderKind.Tasks, true, null);
        if (folder is null) return null;
        return items.Select(item => new TaskItem
        {
            AccountId = folder.AccountId,
            FolderId = folder.Id,
            Subject = item.Subject,
            Body = L.T("Von: {0} <{1}>{2}Erhalten: {3:g}{4}{5}{6}",
                item.FromDisplay, item.FromAddress, Environment.NewLine,
                item.ReceivedUtc.ToLocalTime(), Environment.NewLine, Environment.NewLine,
                item.BodyText.Length > 0 ? item.BodyText : item.Preview),
            DueDate = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Utc),
            LinkedMailId = item.Id,
        }).ToList();
    }

    /// <summary>Wahr, wenn mindestens eine Nachricht ungelesen ist.</summary>
    public static bool ReadButton(IEnumerable<MailItem> items)
        => items.Any(i => !i.IsRead);

    /// <summary>
    /// Was das Loslassen der Nachrichten auf dem Ziel tut: verschieben,
    /// kopieren, oder bei der falschen Art nichts. `copyKey` ist die Kopier-Taste.
    /// </summary>
    public static DropEffect DropDecision(FolderItem? target,
        bool hasMessages, bool hasFiles, bool copyKey)
    {
        // The outbox never accepts a drop. A drag carrying neither messages nor files does
        // nothing.
        if (target is null || target.Special == SpecialFolder.Outbox
            || (!hasMessages && !hasFiles)) return DropEffect.None;
        // Files always copy. Messages move unless the copy key is held.
        return hasFiles || copyKey ? DropEffect.Copy : DropEffect.Move;
    }

    /// <summary>
    /// Öffnet die Nachricht zum Bearbeiten, wenn sie ein Entwurf ist oder im
    /// Entwurfs- oder Postausgangsordner liegt.
    /// </summary>
    public static bool OpensForEditing(MailItem item, FolderItem? folder)
        => item.IsDraft
        || folder?.Special is SpecialFolder.Drafts or SpecialFolder.Outbox;

    /// <summary>Holt eine noch wartende Nachricht aus dem Postausgang zurück.</summary>
    public Task RecallFromOutboxAsync(MailItem item)
        => session.Store.DeleteManyAsync<PendingOperation>(Collections.Pending,
            StoreQuery.By("ItemId", item.Id));

    /// <summary>Importiert .eml-Dateien der Reihe nach in einen Ordner.</summary>
    public async Task<int> ImportEmlFilesAsync(FolderItem folder,
        IEnumerable<string> files)
    {
        var count = 0;
        // Only files ending in ".eml", in any case, are imported. Other files are ignored without
        // being counted.
        foreach (var path in files.Where(f =>
            f.EndsWith(".eml", StringComparison.OrdinalIgnoreCase)))
        {
            // Files are imported one after another. If a read or import fails, the loop stops and
            // earlier imports stay in place.
            await session.Mail.ImportAsync(folder, await File.ReadAllBytesAsync(path)
                .ConfigureAwait(false)).ConfigureAwait(false);
            count++;
        }
        return count;
    }
}
