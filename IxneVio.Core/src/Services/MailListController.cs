/*
 * Holds the mail list's view state (session, folder tree, current folder, filter, search settings,
 * correspondence) and builds the list shown for it. LoadAsync picks one source in a fixed order:
 * correspondence, then search, then the combined inbox view, then a real folder. It then applies
 * the read/flag/attachment filter and packs title, footer and empty text into a MailListResult. A
 * clickable footer maps through FooterClickAction to closing the correspondence, a server search
 * or loading older items; SearchOnServerAsync and LoadOlderAsync call the caller's refresh while
 * working. Server hits are tied to a key of the search state, and a version counter lets an
 * outdated LoadAsync return null.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Datenseite der Mailliste: Zustand und Laden von Ordner, Filter, Suche, Korrespondenz und Suchbereich.</summary>
public sealed class MailListController
{
    public ProfileSession? Session { get; set; }
    public MailFolderTree Tree { get; set; } = new(Array.Empty<MailAccount>(), Array.Empty<FolderItem>());
    /// <summary>
    /// Starts unset under a null-forgiving initializer; the value "virtual:inboxes" marks the
    /// combined inbox view and is checked by AllInboxesMenu, LoadAsync and SearchFolderIds before
    /// CurrentFolder is used.
    /// </summary>
    public string CurrentFolderId { get; set; } = null!;
    public FolderItem? CurrentFolder => Tree.Find(CurrentFolderId);
    public MailFilter Filter { get; set; }
    public string Search { get; set; } = string.Empty;
    public MailSearchScope Scope { get; set; } = MailSearchScope.CurrentFolder;
    public bool IncludeDeleted { get; set; }
    public MailSearchField Fields { get; set; } = MailSearchField.All;
    public bool IncludeAttachments { get; set; }
    public MailCorrespondence? Correspondence { get; set; }
    /// <summary>
    /// Replaced from the mail service at the start of every LoadAsync; empty until the first load.
    /// </summary>
    public IReadOnlySet<string> HiddenFromAllInboxes { get; private set; } = new HashSet<string>();

    /// <summary>
    /// Folder ids whose last older-items fetch reported nothing more; only FolderChanged clears it.
    /// </summary>
    private readonly HashSet<string> _olderExhausted = [];
    /// <summary>
    /// True while LoadOlderAsync waits on the server; it changes the footer text and makes a second
    /// call return at once.
    /// </summary>
    private bool _loadingOlder;

    // Serversuche: die zuletzt auf dem Server gefundenen Kennungen (max. 200).
    private List<string> _serverSearchIds = [];
    /// <summary>
    /// Footer text describing the last completed server search; shown only while _serverSearchKey
    /// matches the current SearchKey.
    /// </summary>
    private string _serverSearchInfo = string.Empty;
    private bool _serverSearching;
    /// <summary>
    /// Key of the search that produced _serverSearchIds; null until a server search has completed.
    /// </summary>
    private string? _serverSearchKey;
    // Zählt die Ladevorgänge, damit veraltete Ergebnisse verworfen werden.
    private int _loadVersion;

    /// <summary>
    /// Welcher Menüpunkt zu „Alle Posteingänge“ angeboten wird: true zum Ausblenden (in „Alle Posteingänge“), false zum Wiedereinblenden (im Posteingang, wenn markierte Mails ausgeblendet sind), null für keinen.
    /// </summary>
    public bool? AllInboxesMenu(IReadOnlyCollection<MailItem> selection)
    {
        // A search or correspondence list is not a folder view, so neither menu item is offered.
        if (selection.Count == 0 || Search.Length > 0 || Correspondence is not null)
        {
            return null;
        }
        if (CurrentFolderId == "virtual:inboxes")
        {
            return true;
        }
        // Example: in a plain inbox with three mails selected, the result is null if none is
        // hidden and false if at least one is.
        if (CurrentFolder?.Special != SpecialFolder.Inbox || !selection.Any(i => HiddenFromAllInboxes.Contains(i.Id)))
        {
            return null;
        }
        return false;
    }

    public void FolderChanged()
    {
        // Server search results are not reset here; they stay unused because SearchKey includes
        // CurrentFolderId.
        _olderExhausted.Clear();
    }

    public async Task<MailListResult> LoadAsync()
    {
        ProfileSession session = Session ?? throw new InvalidOperationException("Keine Sitzung.");
        // Taken before the first await; the check after all awaits discards this load if a newer
        // one has started meanwhile.
        int version = ++_loadVersion;
        // Loaded first so the combined inbox branch and AllInboxesMenu both see the current hidden
        // set.
        HiddenFromAllInboxes = await session.Mail.GetHiddenFromAllInboxesAsync().ConfigureAwait(true);
        bool showFolderNames = false;
        FolderItem? folder = CurrentFolder;
        string? footer = null;
        bool footerClickable = false;
        MailCorrespondence? correspondence = Correspondence;
        List<MailItem> items;
        string title;
        if (correspondence is not null)
        {
            items = await session.Mail.GetCorrespondenceAsync(correspondence.Address, correspondence.Topic, correspondence.ConversationKey, 2000).ConfigureAwait(true);
            // Without a topic the list is every mail with the person; with one it is narrowed to
            // that conversation.
            title = correspondence.Topic is null
                ? L.T("Alle Mails mit {0}", correspondence.Name)
                : L.T("Korrespondenz mit {0} zu „{1}“", correspondence.Name, correspondence.Subject);
            showFolderNames = true;
            footer = L.T("Zurück zum Ordner (Esc)");
            footerClickable = true;
        }
        else if (Search.Length > 0)
        {
            List<string>? folderIds = SearchFolderIds();
            items = await session.Mail.SearchAsync(Search, folderIds, 2000, IncludeAttachments, Fields).ConfigureAwait(true);
            title = MailSearchFields.IsAll(Fields) ? L.T("Suchergebnisse für „{0}“", Search) : L.T("Suchergebnisse für „{0}“ ({1})", Search, MailSearchFields.ShortName(Fields));
            // Folder names are needed whenever results can come from more than one folder,
            // including the null "all folders" scope.
            showFolderNames = folderIds is null || folderIds.Count != 1;
            // Server hits are merged only while scope, deleted flag, fields, folder and text are
            // unchanged; after any of them changes the footer offers a new server search.
            if (_serverSearchKey == SearchKey())
            {
                HashSet<string> have = [.. items.Select(i => i.Id)];
                // Auf dem Server gefundene Mails ergänzen, die lokal noch nicht unter den Treffern sind.
                foreach (string serverId in _serverSearchIds.Where(id => !have.Contains(id)))
                {
                    // Server ids not stored locally, or whose stored mail no longer matches Search
                    // in Fields, are skipped; appended hits are then re-sorted newest first.
                    MailItem? item = await session.Store.GetAsync<MailItem>(Collections.Messages, serverId).ConfigureAwait(true);
                    if (item is not null && MailSearchFields.Matches(item, Search, Fields))
                    {
                        items.Add(item);
                    }
                }
                items = [.. items.OrderByDescending(i => i.ReceivedUtc)];
                footer = _serverSearchInfo;
            }
            else if (_serverSearching)
            {
                footer = L.T("Auf dem Server wird gesucht …");
            }
            else if (ServerSearchAvailable(folderIds))
            {
                footer = L.T("Auf dem Server suchen (auch Elemente außerhalb des Offline-Zeitraums)");
                footerClickable = true;
            }
            // Runs after the merge so server hits pass through the same alias filtering as local
            // ones.
            items = MailSearchFields.FilterAlias(items, Search, Fields, Tree.Accounts);
        }
        else if (CurrentFolderId == "virtual:inboxes")
        {
            showFolderNames = true;
            List<string> inboxIds = [.. Tree.AllInboxFolders().Select(f => f.Id)];
            // Queries the store directly for the newest 5000 mails across every inbox folder of
            // the tree.
            items = await session.Store.QueryAsync<MailItem>(Collections.Messages,
                StoreQuery.All().WhereIn("FolderId", inboxIds).OrderByDesc("ReceivedUtc").Limit(5000)).ConfigureAwait(true);
            if (HiddenFromAllInboxes.Count > 0)
            {
                items = [.. items.Where(i => !HiddenFromAllInboxes.Contains(i.Id))];
            }
            title = L.T("Alle Posteingänge");
        }
        else if (folder is not null)
        {
            items = await session.Mail.GetMessagesAsync(folder.Id, null, 5000).ConfigureAwait(true);
            title = folder.Name;
            MailAccount? account = Tree.Accounts.FirstOrDefault(a => a.Id == folder.AccountId);
            // A Microsoft 365 folder that has synced once and holds at least TotalCount items
            // locally has nothing older to fetch; e.g. TotalCount 120 with 120 loaded shows no
            // footer.
            bool local = account?.Kind == AccountKind.Microsoft365 && folder.LastSyncUtc is not null && items.Count >= folder.TotalCount;
            if (MailService.CanLoadOlder(account, folder) && !local)
            {
                // Three states: fetch running, server reported no more, or more available and
                // clickable.
                footer = _loadingOlder ? L.T("Ältere Elemente werden vom Server geladen …") :
                    _olderExhausted.Contains(folder.Id) ? L.T("Keine weiteren Elemente auf dem Server.") : L.T("Weitere Elemente auf dem Server – hier klicken, um sie anzuzeigen");
                footerClickable = !_loadingOlder && !_olderExhausted.Contains(folder.Id);
            }
        }
        else
        {
            items = [];
            title = string.Empty;
        }
        // Another load started during the awaits, so this result is stale and the method returns
        // null.
        if (version != _loadVersion)
        {
            return null;
        }
        // Applied to every source, so correspondence and search results are filtered too.
        items = Filter switch
        {
            MailFilter.Unread => [.. items.Where(i => !i.IsRead)],
            MailFilter.Flagged => [.. items.Where(i => i.Flag == FlagStatus.Flagged)],
            MailFilter.Attachments => [.. items.Where(i => i.HasAttachments)],
            _ => items
        };
        return new MailListResult
        {
            Items = items,
            Title = title,
            ShowFolderNames = showFolderNames,
            ShowRecipients = folder?.Special is SpecialFolder.Sent or SpecialFolder.Drafts or SpecialFolder.Outbox && Search.Length == 0 && Correspondence is null,
            Footer = footer,
            FooterClickable = footerClickable,
            EmptyText = Search.Length > 0 || Correspondence is not null ? L.T("Keine Treffer.") :
                Filter != MailFilter.All ? L.T("Keine passenden Elemente.") : L.T("Dieser Ordner ist leer.")
        };
    }

    /// <summary>
    /// Mirrors LoadAsync's branch order, so the action matches whichever footer is currently shown.
    /// </summary>
    public FooterAction FooterClickAction => Correspondence is not null ? FooterAction.CloseCorrespondence :
        Search.Length > 0 ? FooterAction.SearchOnServer : FooterAction.LoadOlder;

    public async Task LoadOlderAsync(Func<Task> refresh)
    {
        FolderItem? folder = CurrentFolder;
        if (folder is null || _loadingOlder || Session is null)
        {
            return;
        }
        // The flag is set and the list refreshed before the fetch so the loading text is visible;
        // finally clears it even when the fetch throws.
        _loadingOlder = true;
        await refresh().ConfigureAwait(true);
        try
        {
            // Requests up to 100 older items for the folder; a non-empty Error becomes an
            // exception for the caller.
            ServerRequestResult result = await Session.Mail.FetchOlderAsync(folder, 100).ConfigureAwait(true);
            if (result.Error.Length > 0)
            {
                throw new InvalidOperationException(result.Error);
            }
            // Once the server reports no more, the footer becomes a non-clickable note until
            // FolderChanged.
            if (!result.More)
            {
                _olderExhausted.Add(folder.Id);
            }
        }
        finally
        {
            _loadingOlder = false;
        }
    }

    /// <summary>
    /// Sucht auf dem Server nach Mails, auch außerhalb des Offline-Zeitraums (max. 200 Treffer).
    /// </summary>
    public async Task<string?> SearchOnServerAsync(Func<Task> refresh)
    {
        if (_serverSearching || Search.Length == 0 || Session is null)
        {
            return null;
        }
        // Key and folder ids are captured before the await so the result can be matched to the
        // state the search was started for.
        string key = SearchKey();
        List<string>? folderIds = SearchFolderIds();
        _serverSearching = true;
        await refresh().ConfigureAwait(true);
        try
        {
            ServerRequestResult result = await Session.Mail.SearchServerAsync(Search, folderIds, 200).ConfigureAwait(true);
            if (key != SearchKey())
            {
                return null; // Suche oder Bereich geändert, während der Server gesucht hat.
            }
            // Storing key, ids and info together is what lets the next LoadAsync merge these hits.
            _serverSearchKey = key;
            _serverSearchIds = result.ItemIds;
            _serverSearchInfo = result.ItemIds.Count == 0 ? L.T("Keine Treffer auf dem Server.") :
                result.More ? L.T("{0} Treffer auf dem Server – es gibt weitere, bitte die Suche eingrenzen.", result.ItemIds.Count) : L.T("{0} Treffer auf dem Server.", result.ItemIds.Count);
            // Ids are kept even when the server also returned an error; the error text is handed
            // back for the caller to show.
            return result.Error.Length > 0 ? result.Error : null;
        }
        finally
        {
            _serverSearching = false;
        }
    }

    /// <summary>
    /// Filter and IncludeAttachments are not part of the key, so changing them keeps the stored
    /// server hits.
    /// </summary>
    private string SearchKey() => $"{(int)Scope}|{IncludeDeleted}|{(int)Fields}|{CurrentFolderId}|{Search}";

    /// <summary>
    /// Kann eine Serversuche angeboten werden? Nur wenn ein aktives Konto mit begrenztem Offline-Zeitraum im Suchbereich einen Ordner mit Serverkennung hat.
    /// </summary>
    public bool ServerSearchAvailable(List<string>? folderIds)
    {
        // Only enabled accounts whose offline window is limited can have mails that exist solely
        // on the server.
        HashSet<string> limited = [.. Tree.Accounts.Where(a => a.Enabled && OfflineWindow.IsLimited(a)).Select(a => a.Id)];
        if (limited.Count == 0)
        {
            return false;
        }
        // A null list means every folder is in scope, so no folder is excluded.
        HashSet<string>? scope = folderIds is null ? null : [.. folderIds];
        return Tree.Folders.Any(f => limited.Contains(f.AccountId) && f.Kind == FolderKind.Mail
            && f.RemoteId is not null && (scope is null || scope.Contains(f.Id)));
    }

    /// <summary>Liefert die Ordnerkennungen des Suchbereichs (null heißt: alle Ordner).</summary>
    public List<string>? SearchFolderIds()
    {
        FolderItem? folder = CurrentFolder;
        IReadOnlyList<FolderItem> all = Tree.Folders;
        // The combined inbox view counts as all inbox folders at once; with no folder the list is
        // empty and the scope falls back below.
        List<FolderItem> current = CurrentFolderId == "virtual:inboxes" ? Tree.AllInboxFolders() : folder is null ? [] : [folder];
        switch (Scope)
        {
            case MailSearchScope.CurrentFolder:
                if (current.Count > 0)
                {
                    return [.. current.Select(f => f.Id)];
                }
                break;
            case MailSearchScope.Subfolders:
                if (current.Count > 0)
                {
                    HashSet<string> result = [.. current.Select(f => f.Id)];
                    bool added = true;
                    // Passes repeat until nothing new is added, so a grandchild listed before its
                    // parent is caught on a later pass; HashSet.Add returning false for known ids
                    // ends the loop.
                    while (added)
                    {
                        added = false;
                        foreach (FolderItem f in all)
                        {
                            if (f.ParentId is not null && result.Contains(f.ParentId) && result.Add(f.Id))
                            {
                                added = true;
                            }
                        }
                    }
                    return [.. result];
                }
                break;
            case MailSearchScope.CurrentMailbox:
                if (folder is not null)
                {
                    // A mailbox is the folders sharing account and Mailbox value; trash folders
                    // are dropped unless IncludeDeleted is set.
                    return [.. all.Where(f => f.AccountId == folder.AccountId && f.Mailbox == folder.Mailbox)
                        .Where(f => IncludeDeleted || f.Special != SpecialFolder.Trash).Select(f => f.Id)];
                }
                break;
        }
        // Reached for AllMailboxes and for the other scopes when no usable folder exists; null
        // lets the search cover everything, otherwise every non-trash folder is listed.
        return IncludeDeleted ? null : [.. all.Where(f => f.Special != SpecialFolder.Trash).Select(f => f.Id)];
    }

    /// <summary>
    /// The labels cover the four scopes ScopeShortName names: current folder, with subfolders,
    /// current mailbox and all mailboxes.
    /// </summary>
    public static string[] ScopeNames() => [L.T("Aktueller Ordner"), L.T("Dieser Ordner und Unterordner"), L.T("Aktuelles Postfach"), L.T("Alle Postfächer")];

    public static string ScopeShortName(MailSearchScope scope) => scope switch
    {
        MailSearchScope.Subfolders => L.T("Unterordner"),
        MailSearchScope.CurrentMailbox => L.T("Postfach"),
        MailSearchScope.AllMailboxes => L.T("Alle Postfächer"),
        _ => L.T("Ordner")
    };

    /// <summary>
    /// Chosen by FooterClickAction for the footer LoadAsync produced.
    /// </summary>
    public enum FooterAction { CloseCorrespondence, SearchOnServer, LoadOlder }
}
