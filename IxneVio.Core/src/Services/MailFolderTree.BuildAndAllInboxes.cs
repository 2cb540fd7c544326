using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// The folder tree of the mail nav, as a pure function from the synced data.
/// One node per top-level folder: a local account itself, or a shared mailbox/Teams and Groups group.
/// </summary>
public sealed class MailFolderTree
{
    /// <summary>Virtual folder id of the unified inbox.</summary>
    public const string AllInboxesId = "virtual:inboxes";

    /// <summary>Reserved pseudo-account key of the favorites entry.</summary>
    public const string FavoritesKey = "fav";

    /// <param name="allInboxes">what enters the unified inbox (loaded from the store; defaults to empty)</param>
    public MailFolderTree(IReadOnlyList<MailAccount> accounts, IReadOnlyList<FolderItem> folders,
        AllInboxesOptions? allInboxes = null)
    {
        Accounts = accounts;
        Folders = folders;
        AllInboxes = allInboxes ?? new AllInboxesOptions();
    }

    /// <summary>
    /// Loads the tree: enabled accounts and local ones, their mail folders
    /// plus the shared mailboxes/Teams and Groups.
    /// </summary>
    public static async Task<MailFolderTree> LoadAsync(ProfileSession session)
    {
        // Local accounts are kept even when disabled, and disabled server accounts are left out
        // together with their folders.
        List<MailAccount> accounts = (await session.Accounts.GetAllAsync().ConfigureAwait(false))
            .Where(a => a.Enabled || a.Kind == AccountKind.Local).ToList();

        var folders = new List<FolderItem>();
        foreach (MailAccount account in accounts)
            folders.AddRange((await session.Store.GetFoldersAsync(account.Id).ConfigureAwait(false))
                .Where(f => f.Kind == FolderKind.Mail));

        return new MailFolderTree(accounts, folders,
            await AllInboxesOptions.LoadAsync(session.Store).ConfigureAwait(false));
    }

    public IReadOnlyList<MailAccount> Accounts { get; }
    public IReadOnlyList<FolderItem> Folders { get; }
    public AllInboxesOptions AllInboxes { get; }

    /// <summary>
    /// A null id returns null instead of searching.
    /// </summary>
    public FolderItem? Find(string folderId) => folderId == null ? null : Folders.FirstOrDefault(f => f.Id == folderId);

    /// <summary>
    /// compares only the structure the sync changes (accounts or folders added, removed,
    /// renamed, moved, repurposed) — not the unread or pending counts, so the sync does
    /// not rebuild the nav for mail it only refreshes the badges for
    /// </summary>
    public bool SameStructure(IReadOnlyList<MailAccount> accounts, IReadOnlyList<FolderItem> folders,
        AllInboxesOptions? allInboxes = null)
    {
        // A null option set means the caller has no options to compare, so only accounts and
        // folders decide.
        if (allInboxes != null && !allInboxes.SameAs(AllInboxes))
            return false;
        // Equal counts, plus every new id found among the old ones, mean the same set of ids, as
        // long as ids are unique. ToDictionary throws on a duplicate id.
        if (accounts.Count != Accounts.Count || folders.Count != Folders.Count)
            return false;
        var oldAccounts = Accounts.ToDictionary(a => a.Id);
        if (accounts.Any(a => !oldAccounts.TryGetValue(a.Id, out MailAccount old)
                              || old.DisplayName != a.DisplayName || old.SortOrder != a.SortOrder || old.Kind != a.Kind))
            return false;
        var oldFolders = Folders.ToDictionary(f => f.Id);
        // Unread and total counts are left out on purpose, so badge-only changes keep the current
        // nav.
        return folders.All(f => oldFolders.TryGetValue(f.Id, out FolderItem old)
                                && old.Name == f.Name && old.ParentId == f.ParentId
                                && old.IsFavorite == f.IsFavorite && old.Special == f.Special
                                && old.RemoteId == f.RemoteId && old.Mailbox == f.Mailbox
                                && old.InAllInboxes == f.InAllInboxes);
    }

    /// <summary>whether a mailbox's inbox folder goes into the unified inbox — your own account unless it is excluded, a shared mailbox by its setting</summary>
    public bool IsInAllInboxes(FolderItem inbox)
        => inbox.Mailbox.Length == 0
            ? !AllInboxes.Excluded.Contains(OwnMailboxKey(inbox))
            : AllInboxes.SharedIncluded.TryGetValue(SharedMailboxKey(inbox), out bool included)
                ? included
                : inbox.InAllInboxes; // INBOX.InAllInboxes: what is in the store since before the options file

    private static string OwnMailboxKey(FolderItem inbox) => OwnMailboxKey(inbox.AccountId);
    public static string OwnMailboxKey(string accountId) => "acc:" + accountId;
    private static string SharedMailboxKey(FolderItem inbox) => SharedMailboxKey(inbox.AccountId, inbox.Mailbox);
    /// <summary>
    /// Trimming and lower-casing make two spellings of the same mailbox share one key. For example,
    /// " Team@X " and "team@x" both give "mbx:" + id + ":team@x".
    /// </summary>
    public static string SharedMailboxKey(string accountId, string mailbox) => "mbx:" + accountId + ":" + mailbox.Trim().ToLowerInvariant();

    /// <summary>switches a mailbox's inbox in or out of the unified inbox and remembers it</summary>
    public async Task SetInAllInboxesAsync(ProfileSession session, FolderItem inbox, bool value)
    {
        if (inbox.Mailbox.Length == 0)
        {
            // The options are reloaded from the store before changing them, so that entries saved
            // elsewhere since this tree was built are kept.
            AllInboxesOptions options = await AllInboxesOptions.LoadAsync(session.Store).ConfigureAwait(false);
            // Removing first and only then adding leaves at most one entry for the account,
            // whichever way the switch goes.
            options.Excluded.Remove(OwnMailboxKey(inbox));
            if (!value) options.Excluded.Add(OwnMailboxKey(inbox));
            await options.SaveAsync(session.Store).ConfigureAwait(false);
            // The in-memory options take the saved state, so IsInAllInboxes answers at once
            // without a reload.
            AllInboxes.Excluded = options.Excluded;
            AllInboxes.Colors = options.Colors;
            AllInboxes.SharedIncluded = options.SharedIncluded;
        }
        else
        {
            AllInboxesOptions options = await AllInboxesOptions.LoadAsync(session.Store).ConfigureAwait(false);
            // An explicit setting for a shared mailbox takes precedence over the folder's stored
            // InAllInboxes flag.
            options.SharedIncluded[SharedMailboxKey(inbox)] = value;
            await options.SaveAsync(session.Store).ConfigureAwait(false);
            AllInboxes.Excluded = options.Excluded;
            AllInboxes.Colors = options.Colors;
            AllInboxes.SharedIncluded = options.SharedIncluded;

            inbox.InAllInboxes = value; // remembered besides the file, so the change shows before the next sync
            await session.Items.SaveFolderAsync(inbox).ConfigureAwait(false);
        }
    }

    /// <summary>this mailbox's color in the unified inbox, 0 when there is none</summary>
    public int AllInboxesColor(FolderItem inbox)
        => inbox.Mailbox.Length > 0 && AllInboxes.Colors.TryGetValue(SharedMailboxKey(inbox), out int color) ? color
            : MailboxKey(inbox.Id) is { } key && AllInboxes.Colors.TryGetValue(key, out color) ? color
            : 0;

    /// <summary>remembers this mailbox's color in the unified inbox (0 takes it off)</summary>
    public async Task SetAllInboxesColorAsync(ProfileSession session, FolderItem inbox, int argb)
    {
        // A folder this tree does not know gets no color.
        if (MailboxKey(inbox.Id) is not { } key) return;
        AllInboxesOptions options = await AllInboxesOptions.LoadAsync(session.Store).ConfigureAwait(false);
        // The account-level or root key is cleared first, and for a shared mailbox so is its own
        // key. This way only one color entry remains for the mailbox.
        options.Colors.Remove(key);
        if (inbox.Mailbox.Length > 0)
        {
            options.Colors.Remove(SharedMailboxKey(inbox));
            // A shared mailbox's color is stored under its mailbox key, and AllInboxesColor reads
            // that key first.
            key = SharedMailboxKey(inbox);
        }
        // A value of 0 only clears the entry, which matches AllInboxesColor returning 0 for "no
        // color".
        if (argb != 0) options.Colors[key] = argb;
        await options.SaveAsync(session.Store).ConfigureAwait(false);
        // The in-memory options are kept equal to what was just saved.
        AllInboxes.Excluded = options.Excluded;
        AllInboxes.Colors = options.Colors;
        AllInboxes.SharedIncluded = options.SharedIncluded;
    }

    /// <summary>
    /// Local accounts' inboxes are left out here, so they never count toward the favorites or the
    /// unified inbox threshold.
    /// </summary>
    public List<FolderItem> OwnInboxes()
        => Folders.Where(f => f.Special == SpecialFolder.Inbox && f.Mailbox.Length == 0
            && Accounts.Any(a => a.Id == f.AccountId && a.Kind != AccountKind.Local)).ToList();

    /// <summary>the inbox folders that go into the unified inbox</summary>
    public List<FolderItem> AllInboxFolders()
        => Folders.Where(f => f.Special == SpecialFolder.Inbox && IsInAllInboxes(f)).ToList();

    /// <summary>whether the unified inbox is worth an entry — it is created while there are two mailboxes in it and disappears below that</summary>
    public bool HasAllInboxes() => OwnInboxes().Count(IsInAllInboxes) + Folders.Count(
        f => f.Special == SpecialFolder.Inbox && f.Mailbox.Length > 0 && IsInAllInboxes(f)) > 1;

    /// <summary>the mailboxes' colors for the unified inbox only, listed by inbox folder id</summary>
    public Dictionary<string, int> AllInboxesColors() => AllInboxFolders()
        .Select(f => (Id: f.Id, Color: AllInboxesColor(f)))
        .Where(c => c.Color != 0).ToDictionary(c => c.Id, c => c.Color);

    /// <summary>
    /// the folder a reply or a forward goes back to, when it was written out of the unified
    /// inbox: the inbox of the mailbox for a message in a shared mailbox, otherwise the
    /// account's own inbox — the favorites entry of a mailbox keeps no inbox above it,
    /// and a message in any other folder can stand anywhere in the tree
    /// </summary>
    /// <param name="folder">the open folder, null when the message is open on its own</param>
    /// <param name="account">the message's account, null for a local one the folder decides</param>
    public FolderItem? AllInboxesTargetOf(FolderItem? folder, MailAccount? account)
    {
        if (folder != null)
        {
            // A folder tied to a shared mailbox always returns to that mailbox's inbox before any
            // account rule is checked.
            if (SharedInboxOf(folder) is { } shared)
                return shared;
            // only an account's own inbox has another folder below it to get back to —
            // a message in a mailbox's own inbox has just left this folder for good
            return folder.Special == SpecialFolder.Inbox && folder.Mailbox.Length == 0 && folder.ParentId == null
                   && IsServerAccount(folder.AccountId) ? folder : null;
        }
        // A local account never gets a target without a folder.
        if (account == null || account.Kind == AccountKind.Local)
            return null;
        // A top-level own inbox is preferred, and a nested one is used only when there is no such
        // inbox.
        return Folders.FirstOrDefault(f => f.AccountId == account.Id && f.Special == SpecialFolder.Inbox
                                           && f.Mailbox.Length == 0 && f.ParentId == null)
               ?? Folders.FirstOrDefault(f => f.AccountId == account.Id && f.Special == SpecialFolder.Inbox
                                              && f.Mailbox.Length == 0);
    }

    private bool IsServerAccount(string accountId) => Accounts.Any(a => a.Id == accountId && a.Kind != AccountKind.Local);

    /// <summary>the inbox of the shared mailbox a folder stands in — itself, or (in the favorites entry) the folder's origin</summary>
    public FolderItem? SharedInboxOf(FolderItem? folder)
    {
        if (folder == null) return null;
        // a favorite of the shared inbox is a root folder of its own — and a folder of
        // this app's own moving has no remote folder behind it, but names its mailbox
        if (folder.ParentId == null && folder.RemoteId?.StartsWith("mbx:", StringComparison.Ordinal) == true)
        {
            // This drops the four characters of the "mbx:" prefix and keeps the mailbox name that
            // follows it.
            string mailbox = folder.RemoteId[4..];
            // The mailbox name is compared ignoring case, to match the lower-cased keys.
            return Folders.FirstOrDefault(f => f.AccountId == folder.AccountId && f.Special == SpecialFolder.Inbox
                                               && string.Equals(f.Mailbox, mailbox, StringComparison.OrdinalIgnoreCase));
        }
        return folder.Special == SpecialFolder.Inbox && folder.Mailbox.Length > 0 ? folder : null;
    }

    /// <summary>a Teams and Groups root — shared mailboxes and groups in the nav, not mailbox folders</summary>
    public static bool IsSharedRoot(FolderItem f) =>
        f.ParentId == null && (f.RemoteId?.StartsWith("mbx:", StringComparison.Ordinal) == true
            || f.RemoteId == "grp:");

    /// <summary>the toolbar icon of a nav folder</summary>
    public static FolderIcon IconOf(FolderItem f) => f.RemoteId?.StartsWith("mbx:", StringComparison.Ordinal) == true
                                                     || GraphConnector.IsGroupMailbox(f.Mailbox) ? FolderIcon.People
        : f.Special switch
        {
            SpecialFolder.Inbox => FolderIcon.Inbox,
            SpecialFolder.Drafts => FolderIcon.Drafts,
            SpecialFolder.Sent => FolderIcon.Sent,
            SpecialFolder.Outbox => FolderIcon.Outbox,
            SpecialFolder.Trash => FolderIcon.Trash,
            SpecialFolder.Junk => FolderIcon.Junk,
            SpecialFolder.Archive => FolderIcon.Archive,
            _ => FolderIcon.Folder
        };

    /// <summary>the folder a new mail window opens on: the unified inbox, then a server account's inbox, then any inbox, then any folder</summary>
    public string? DefaultFolderId()
        => (HasAllInboxes() ? AllInboxesId : null)
           ?? Accounts.Where(a => a.Kind != AccountKind.Local)
               .Select(a => Folders.FirstOrDefault(f => f.AccountId == a.Id && f.Special == SpecialFolder.Inbox))
               .Where(f => f != null).Select(f => f!.Id).FirstOrDefault()
           ?? Folders.FirstOrDefault(f => f.Special == SpecialFolder.Inbox)?.Id
           ?? Folders.FirstOrDefault()?.Id;

    /// <summary>
    /// the mailboxes a folder can be moved to — the account's own folders or the
    /// Teams and Groups group that owns it, listed by their top-level folder
    /// </summary>
    public List<(string Key, string Title)> Mailboxes() =>
        Build(new MailFolderTreeOptions()).Where(n => n.Key != FavoritesKey).Select(n => (n.Key, n.Title)).ToList();

    /// <summary>
    /// the folder's nav key — the Teams and Groups root's id for a folder below
    /// one, "acc:" and the account id for an account folder, null for an unknown folder
    /// </summary>
    public string? MailboxKey(string folderId)
    {
        if (Find(folderId) is not { } folder)
            return null;
        FolderItem root = RootOf(folder);
        // A folder below a shared root takes that root's id as its key, and every other folder is
        // grouped under its account's key.
        return IsSharedRoot(root) ? root.Id : "acc:" + folder.AccountId;
    }

    /// <summary>
    /// the folder's descriptive name for nav rows and message lists — folder plus
    /// mailbox for a shared mailbox folder, folder plus account where there is more
    /// than one server account or the account is local, the bare folder name otherwise;
    /// empty for an unknown folder (the unified inbox)
    /// </summary>
    public string FolderPath(string folderId)
    {
        if (Find(folderId) is not { } f)
            return string.Empty;
        if (f.Mailbox.Length > 0)
            return f.Name + " · " + MailboxName(f);
        MailAccount? account = Accounts.FirstOrDefault(a => a.Id == f.AccountId);
        // A local account's folders always show the account name. Server folders show it only when
        // there are two or more server accounts.
        return Accounts.Count(a => a.Kind != AccountKind.Local) <= 1 && account?.Kind != AccountKind.Local
            ? f.Name : f.Name + " · " + account?.DisplayName;
    }

    /// <summary>the folder's mailbox name for display — own account for an account folder, its group root otherwise</summary>
    public string MailboxName(FolderItem f)
    {
        FolderItem root = RootOf(f);
        // An unknown account gives an empty name instead of null.
        return IsSharedRoot(root) ? root.Name : Accounts.FirstOrDefault(a => a.Id == f.AccountId)?.DisplayName ?? string.Empty;
    }

    private FolderItem RootOf(FolderItem folder)
    {
        FolderItem root = folder;
        // The walk stops after 64 steps, so parent links that loop back on themselves cannot keep
        // it running forever.
        for (int depth = 0; root.ParentId != null && depth < 64; depth++)
        {
            FolderItem? parent = Folders.FirstOrDefault(p => p.Id == root.ParentId);
            // If a parent is missing, the furthest folder reached so far counts as the root.
            if (parent == null) break; // no such folder — a misordered folder list
            root = parent;
        }
        return root;
    }

    /// <summary>
    /// the nav badge: total count in bold for Drafts/Outbox, none for Sent/Trash,
    /// the unread count otherwise
    /// </summary>
    public static (long Count, bool Bold) Badge(FolderItem f,
        IReadOnlyDictionary<string, long> unread, IReadOnlyDictionary<string, long> total)
        => f.Special is SpecialFolder.Drafts or SpecialFolder.Outbox ? (total.GetValueOrDefault(f.Id), true)
           : (f.Special is not (SpecialFolder.Sent or SpecialFolder.Trash) ? unread.GetValueOrDefault(f.Id) : 0L,
              false);

    /// <summary>the unified inbox's badge: unread of the folders in it, minus each one's local-only messages</summary>
    public long AllInboxesUnread(IReadOnlyDictionary<string, long> unread)
        => AllInboxFolders().Sum(f => Math.Max(0,
            unread.GetValueOrDefault(f.Id) - unread.GetValueOrDefault(MailService.HiddenUnreadKey(f.Id))));

    /// <summary>
    /// whether the nav should leave this folder out: an empty special folder of a local
    /// account without subfolders, unless empty local folders are shown or it is the
    /// current folder
    /// </summary>
    public bool IsHiddenLocalFolder(FolderItem f, bool showEmptyLocal, string? currentFolderId,
        IReadOnlyDictionary<string, long> total)
        => !showEmptyLocal &&
           f.Special is not SpecialFolder.None &&
           f.Id != currentFolderId &&
           Accounts.FirstOrDefault(a => a.Id == f.AccountId)?.Kind == AccountKind.Local &&
           total.GetValueOrDefault(f.Id) == 0 &&
           !Folders.Any(c => c.ParentId == f.Id);

    // -------------------------------------------------------------- build
    /// <summary>the nav body under its Favorites pseudo-account</summary>
    public List<MailFolderNode> Build(MailFolderTreeOptions options)
    {
        var tree = new List<MailFolderNode>();

        // --- Favorites ------------------------------------------------------
        // The server accounts' own inbox folders come first, then the folders the
        // user marked. A favorite whose name occurs more than once carries its
        // mailbox name so the entries stay told apart.
        List<FolderItem> inboxes = OwnInboxes();
        var favorites = new List<MailFolderNode>();
        if (HasAllInboxes())
            favorites.Add(new MailFolderNode
            {
                Key = FavoritesKey + ":" + AllInboxesId,
                Title = L.T("Alle Posteingänge"),
                Icon = FolderIcon.Inbox,
                IsAllInboxes = true
            });
        // Own inboxes come first and are not repeated, even when they are also marked as
        // favorites.
        List<FolderItem> favs = inboxes.Concat(Folders.Where(f => f.IsFavorite && !inboxes.Contains(f))).ToList();
        foreach (FolderItem f in favs)
        {
            // The count includes f itself, so the name is ambiguous only when another favorite
            // shares it, compared case-insensitively in the current culture.
            bool ambiguous = favs.Count(o => string.Equals(o.Name, f.Name, StringComparison.CurrentCultureIgnoreCase)) > 1;
            // The "fav:" prefix gives a favorite its own key, distinct from the same folder's node
            // in its account. Saved order and expand state therefore stay separate for the two.
            favorites.Add(new MailFolderNode
            {
                Key = FavoritesKey + ":" + f.Id,
                Title = ambiguous ? f.Name + " – " + MailboxName(f) : f.Name,
                Icon = IconOf(f),
                Folder = f
            });
        }

        // With no favorites at all, the Favorites header is left out entirely.
        if (favorites.Count > 0)
        {
            var entry = new MailFolderNode { Key = FavoritesKey, Title = L.T("Favoriten"), Icon = FolderIcon.Star, IsHeader = true };
            entry.Children.AddRange(ApplyOrder(favorites, n => n.Key, options.FavoriteOrder));
            tree.Add(entry);
        }

        // --- account entries and shared mailbox/Teams and Groups folders ---
        // each account ahead of its shared ones, local accounts last
        var mail = new List<MailFolderNode>();
        // Server accounts come before local ones, and within each group the account's SortOrder
        // decides.
        foreach (MailAccount account in Accounts.OrderBy(a => a.Kind == AccountKind.Local ? 1 : 0).ThenBy(a => a.SortOrder))
        {
            var accountNode = new MailFolderNode
            {
                Key = "acc:" + account.Id,
                Title = account.DisplayName,
                Icon = account.Kind == AccountKind.Local ? FolderIcon.Database : FolderIcon.Account,
                IsHeader = true,
                Account = account
            };
            // Shared roots are excluded inside AddChildren, so they appear only as their own
            // entries after the account.
            AddChildren(accountNode.Children, account.Id, null, options.Hide);
            mail.Add(accountNode);

            // the account's shared mailbox/Teams and Groups elements — roots
            // of their own, not folders inside the mailbox
            foreach (FolderItem sharedRoot in Folders
                         .Where(f => f.AccountId == account.Id && IsSharedRoot(f))
                         .OrderBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase))
            {
                var sharedNode = new MailFolderNode { Key = sharedRoot.Id, Title = sharedRoot.Name, Icon = FolderIcon.People, IsHeader = true, Folder = sharedRoot };
                AddChildren(sharedNode.Children, account.Id, sharedRoot.Id, options.Hide);
                mail.Add(sharedNode);
            }
        }

        // Saved order applies to accounts and shared roots together. A new shared root defaults to
        // just after its predecessor, normally its account or that account's previous shared root.
        tree.AddRange(ApplyOrder(mail, n => n.Key, options.MailboxOrder));
        return tree;
    }

    private void AddChildren(List<MailFolderNode> nodes, string accountId, string? parentId, Func<FolderItem, bool>? hide)
    {
        // Special folders come first in FolderNames order, then the rest by name. A folder hidden
        // by the filter also hides its whole subtree, because recursion never reaches it.
        foreach (FolderItem f in Folders
                     .Where(f => f.AccountId == accountId && f.ParentId == parentId && hide?.Invoke(f) != true && !IsSharedRoot(f))
                     .OrderBy(f => FolderNames.Order(f.Special))
                     .ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            var node = new MailFolderNode { Key = f.Id, Title = f.Name, Icon = IconOf(f), Folder = f };
            AddChildren(node.Children, accountId, f.Id, hide);
            nodes.Add(node);
        }
    }

    /// <summary>
    /// Applies saved positions: ordered entries first, everything new in default
    /// position after its default predecessor.
    /// </summary>
    public static List<TItem> ApplyOrder<TItem>(List<TItem> defaultOrder, Func<TItem, string> key,
        List<string>? saved) where TItem : class
    {
        saved ??= [];
        // Saved keys with no matching item are dropped here. Items that are in the saved list take
        // the saved sequence.
        var result = defaultOrder.Where(n => saved.Contains(key(n))).OrderBy(n => saved.IndexOf(key(n))).ToList();

        for (int i = 0; i < defaultOrder.Count; i++)
        {
            TItem node = defaultOrder[i];
            if (saved.Contains(key(node))) continue;
            TItem? prev = i > 0 ? defaultOrder[i - 1] : null;
            // The loop runs in default order, so a new item's predecessor is already in the result
            // by now. The first default item goes to the front. For example, default [A,B,C] with
            // saved [C,A] gives [C,A] first. B is not saved, and its predecessor A sits at index
            // 1, so B goes to index 2 and the result is [C,A,B].
            result.Insert(prev == null ? 0 : result.IndexOf(prev) + 1, node);
        }

        return result;
    }

    /// <summary>
    /// The order list with one key moved to an index, for Settings' move up/down;
    /// null when the key is unknown or already there.
    /// </summary>
    public static List<string>? Move(IReadOnlyList<string> order, string key, int newIndex)
    {
        var list = order.ToList();
        int index = list.IndexOf(key);
        // An index past either end lands on the first or last position. For example, index 9 in a
        // list of 3 becomes 2.
        newIndex = Math.Clamp(newIndex, 0, list.Count - 1);
        // A null result means there is nothing to save, so the caller can skip writing the order
        // back.
        if (index < 0 || index == newIndex) return null;
        list.RemoveAt(index);
        list.Insert(newIndex, key);
        return list;
    }

    /// <summary>
    /// a top-level entry starts expanded, any other collapsed; both directions are
    /// remembered, so a collapsed account stays collapsed across restarts
    /// </summary>
    public static bool IsExpanded(AppOptions? options, string key, bool topLevel)
        => options?.ExpandedMailFolders.Contains(key) == true ||
           topLevel && options?.CollapsedMailFolders.Contains(key) != true;

    /// <summary>remembers one entry's expand state</summary>
    public static void RememberExpansion(AppOptions options, string key, bool expanded)
    {
        // The key is removed from both lists first, so it never stands in both at once.
        options.ExpandedMailFolders.Remove(key);
        options.CollapsedMailFolders.Remove(key);
        (expanded ? options.ExpandedMailFolders : options.CollapsedMailFolders).Add(key);
    }
}
