/*
 * Manages the profile's mail accounts through the store reached via the session, and makes sure
 * each account kind has its standard folders. Adding an account gives it the next sort position,
 * creates its folders and then requests a sync; updates and removals signal the session that work
 * is waiting. EnsureAccountFoldersAsync is the shared step behind adding, local-account setup and
 * outbox lookup, and it only adds folders that are missing. PrepareAsync seeds default categories
 * when none exist and brings standard folder names into the current language.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Verwaltet die Mail-Konten und sorgt dafuer, dass jedes Konto die Ordner
/// besitzt, die es braucht (Posteingang, Gesendete, Postausgang, ...).
/// </summary>
public sealed class AccountService
{
    /// <summary>
    /// The session supplies the store and receives the sync requests and work signals raised here.
    /// </summary>
    private readonly ProfileSession _session;

    public AccountService(ProfileSession session)
    {
        _session = session;
    }

    /// <summary>
    /// Read from the session on every access instead of being kept in a field.
    /// </summary>
    private IMailStore Store => _session.Store;

    public Task<List<MailAccount>> GetAllAsync() => Store.GetAccountsAsync();

    /// <summary>Alle Konten, die Nachrichten verschicken koennen.</summary>
    public async Task<List<MailAccount>> GetSendingAccountsAsync()
    {
        // Local and CalDAV accounts are left out, and so are disabled accounts.
        return (await GetAllAsync().ConfigureAwait(false))
            .Where(a => a.Kind is not AccountKind.Local and not AccountKind.CalDav && a.Enabled).ToList();
    }

    public async Task<string?> GetDefaultAccountIdAsync()
    {
        // Uses the same setting key that SetDefaultAccountAsync writes; the id may be null.
        DefaultAccountSetting setting = await Store.GetSettingAsync<DefaultAccountSetting>("defaultaccount").ConfigureAwait(false);
        return setting.AccountId;
    }

    /// <summary>Merkt sich das Standardkonto fuer die geteilten Ordner.</summary>
    public Task SetDefaultAccountAsync(MailAccount account) => Store.SetSettingAsync("defaultaccount", new DefaultAccountSetting { AccountId = account.Id });

    /// <summary>Legt fest, von welchem Konto neue Nachrichten verschickt werden — erst Standardkonto, sonst das erste.</summary>
    public async Task<MailAccount?> GetDefaultSendingAccountAsync(IReadOnlyList<MailAccount> sendingAccounts)
    {
        string? id = await GetDefaultAccountIdAsync().ConfigureAwait(false);
        // If the stored id is null or matches no sending account, the account with the lowest
        // SortOrder is used instead. For example, with sort orders 3 and 1 and no match, the
        // account with SortOrder 1 is returned. An empty list gives null.
        return sendingAccounts.FirstOrDefault(a => a.Id == id) ?? sendingAccounts.OrderBy(a => a.SortOrder).FirstOrDefault();
    }

    public async Task<MailAccount> GetLocalAccountAsync()
    {
        MailAccount? local = (await GetAllAsync().ConfigureAwait(false)).FirstOrDefault(a => a.Kind == AccountKind.Local);
        // An existing local account is returned as it is, without a folder check. Only a missing
        // one goes through creation and folder setup.
        return local ?? await EnsureLocalAccountAsync().ConfigureAwait(false);
    }

    public async Task PrepareAsync()
    {
        MailAccount? local = (await GetAllAsync().ConfigureAwait(false)).FirstOrDefault(a => a.Kind == AccountKind.Local);
        // The local account is not created here; only one that already exists gets its missing
        // folders.
        if (local is not null)
        {
            await EnsureAccountFoldersAsync(local).ConfigureAwait(false);
        }

        // Categories are seeded only when the collection is completely empty, so categories the
        // user edited are never added to again.
        if (await Store.CountAsync<CategoryItem>(Collections.Categories, StoreQuery.All()).ConfigureAwait(false) == 0)
        {
            int order = 0;
            // The counter increases once per element while ToList evaluates the query, so the
            // default categories get SortOrder 0, 1, 2 and so on, in their listed order.
            await Store.UpsertManyAsync(Collections.Categories, ItemService.DefaultCategories.Select(c => new CategoryItem { Name = c.Name, Color = c.Color, SortOrder = order++ }).ToList()).ConfigureAwait(false);
        }

        await LocalizeFolderNamesAsync().ConfigureAwait(false);
    }

    private async Task LocalizeFolderNamesAsync()
    {
        List<FolderItem> changed = [];
        foreach (FolderItem folder in await Store.QueryAsync<FolderItem>(Collections.Folders, StoreQuery.All()).ConfigureAwait(false))
        {
            // Mail folders are matched by their special role. Other kinds are matched only as
            // top-level folders, so user subfolders are ignored. Any folder that has no German key
            // is skipped.
            string? german = folder.Kind == FolderKind.Mail
                ? folder.Special != SpecialFolder.None ? GermanName(folder.Special) : null
                : folder.ParentId is null ? GermanName(folder.Kind) : null;
            if (german is null)
            {
                continue;
            }

            string expected = L.T(german);
            // A folder is renamed only when its name is a translation of the key in some other
            // language. A name the user chose, which matches no translation, is kept.
            if (folder.Name != expected && L.AllTranslations(german).Contains(folder.Name))
            {
                folder.Name = expected;
                changed.Add(folder);
            }
        }

        // Changed folders are written in one batch, and nothing is written when every name already
        // fits.
        if (changed.Count > 0)
        {
            await Store.UpsertManyAsync(Collections.Folders, changed).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// These strings serve as localization keys for L.T and L.AllTranslations, so they must match
    /// those keys exactly. Special folders without an entry return null and are skipped.
    /// </summary>
    private static string? GermanName(SpecialFolder special) => special switch
    {
        SpecialFolder.Inbox => "Posteingang",
        SpecialFolder.Drafts => "Entwürfe",
        SpecialFolder.Sent => "Gesendete Elemente",
        SpecialFolder.Outbox => "Postausgang",
        SpecialFolder.Trash => "Gelöschte Elemente",
        SpecialFolder.Junk => "Junk-E-Mail",
        SpecialFolder.Archive => "Archiv",
        _ => null,
    };

    private static string? GermanName(FolderKind kind) => kind switch
    {
        FolderKind.Calendar => "Kalender",
        FolderKind.Contacts => "Kontakte",
        FolderKind.Tasks => "Aufgaben",
        FolderKind.Notes => "Notizen",
        _ => null,
    };

    /// <summary>
    /// Used as the name of a newly created local account.
    /// </summary>
    public const string LocalAccountName = "Persönliche Ordner";

    public async Task<MailAccount> EnsureLocalAccountAsync()
    {
        List<MailAccount> accounts = await GetAllAsync().ConfigureAwait(false);
        MailAccount? local = accounts.FirstOrDefault(a => a.Kind == AccountKind.Local);
        if (local is null)
        {
            // AddAsync and MoveAsync both ignore the local account, so its high sort order is
            // never renumbered.
            local = new MailAccount { Kind = AccountKind.Local, Name = LocalAccountName, SortOrder = 10000 };
            await Store.UpsertAsync(Collections.Accounts, local).ConfigureAwait(false);
        }

        await EnsureAccountFoldersAsync(local).ConfigureAwait(false);
        return local;
    }

    /// <summary>Legt fehlende Standardordner an — bei bestehenden Konten ohne Neuaufbau der Liste.</summary>
    public async Task EnsureAccountFoldersAsync(MailAccount account)
    {
        // The existing folders are read once. All missing checks below compare against this
        // snapshot.
        List<FolderItem> folders = await Store.GetFoldersAsync(account.Id).ConfigureAwait(false);
        List<FolderItem> create = [];

        switch (account.Kind)
        {
            // POP3 accounts get a full set of mail folders, with an outbox and junk but no
            // archive.
            case AccountKind.Pop3:
                AddIfMissing(SpecialFolder.Inbox);
                AddIfMissing(SpecialFolder.Drafts);
                AddIfMissing(SpecialFolder.Sent);
                AddIfMissing(SpecialFolder.Outbox);
                AddIfMissing(SpecialFolder.Trash);
                AddIfMissing(SpecialFolder.Junk);
                break;
            // The local account gets an archive but no outbox or junk, plus one folder each for
            // calendar, contacts, tasks and notes.
            case AccountKind.Local:
                AddIfMissing(SpecialFolder.Inbox);
                AddIfMissing(SpecialFolder.Drafts);
                AddIfMissing(SpecialFolder.Sent);
                AddIfMissing(SpecialFolder.Trash);
                AddIfMissing(SpecialFolder.Archive);
                AddCategoryIfMissing(FolderKind.Calendar);
                AddCategoryIfMissing(FolderKind.Contacts);
                AddCategoryIfMissing(FolderKind.Tasks);
                AddCategoryIfMissing(FolderKind.Notes);
                break;
            // CalDAV accounts carry no mail, so they get no mail folder at all.
            case AccountKind.CalDav:
                break;
            // Any other kind gets only an outbox, because sending queues messages there.
            default:
                AddIfMissing(SpecialFolder.Outbox);
                break;
        }

        // This runs even when nothing is missing, with an empty list.
        await Store.UpsertManyAsync(Collections.Folders, create).ConfigureAwait(false);

        void AddIfMissing(SpecialFolder special)
        {
            // A mail folder counts as present when one with the same special role exists. Its name
            // and position come from FolderNames.
            if (folders.Any(f => f.Kind == FolderKind.Mail && f.Special == special))
            {
                return;
            }

            create.Add(new FolderItem
            {
                AccountId = account.Id,
                Kind = FolderKind.Mail,
                Special = special,
                Name = FolderNames.Display(special),
                SortOrder = FolderNames.Order(special),
            });
        }

        void AddCategoryIfMissing(FolderKind kind)
        {
            // Any folder of this kind counts as present, whatever its parent or name.
            if (folders.Any(f => f.Kind == kind))
            {
                return;
            }

            create.Add(new FolderItem
            {
                AccountId = account.Id,
                Kind = kind,
                Name = FolderNames.Display(kind),
                Color = kind == FolderKind.Calendar ? unchecked((int)0xFF00897B) : 0,
            });
        }
    }

    /// <summary>Liefert den Postausgang eines Kontos und legt ihn bei Bedarf an.</summary>
    public async Task<FolderItem> EnsureOutboxAsync(MailAccount account)
    {
        FolderItem? outbox = await Store.GetSpecialFolderAsync(account.Id, SpecialFolder.Outbox).ConfigureAwait(false);
        if (outbox is not null)
        {
            return outbox;
        }

        // For a CalDAV account this adds no outbox, so the second lookup fails and the exception
        // below is thrown.
        await EnsureAccountFoldersAsync(account).ConfigureAwait(false);
        return await Store.GetSpecialFolderAsync(account.Id, SpecialFolder.Outbox).ConfigureAwait(false)
            ?? throw new InvalidOperationException(L.T("Postausgang konnte nicht angelegt werden."));
    }

    /// <summary>Baut zu einem Mail-Konto das Datenkonto für Kalender, Kontakte und Aufgaben auf Basis einer DAV-Adresse.</summary>
    public static MailAccount CreateDavCompanion(MailAccount mail, string davUrl) => new()
    {
        Kind = AccountKind.CalDav,
        Name = mail.DisplayName + " – " + L.T("Kalender und Kontakte"),
        SenderName = mail.SenderName,
        EmailAddress = mail.EmailAddress,
        IncomingHost = davUrl.Trim(),
        UserName = mail.UserName.Length > 0 ? mail.UserName : mail.EmailAddress,
        ProtectedPassword = mail.ProtectedPassword,
        AcceptAllCertificates = mail.AcceptAllCertificates,
        SyncIntervalMinutes = Math.Max(mail.SyncIntervalMinutes, 5),
    };

    public async Task AddAsync(MailAccount account)
    {
        List<MailAccount> accounts = await GetAllAsync().ConfigureAwait(false);
        // The new position is one past the highest non-local sort order, or 0 when there are none.
        // For example, orders 0 and 3 give 4.
        account.SortOrder = accounts.Where(a => a.Kind != AccountKind.Local).Select(a => a.SortOrder + 1).DefaultIfEmpty(0).Max();
        account.ModifiedUtc = DateTime.UtcNow;
        await Store.UpsertAsync(Collections.Accounts, account).ConfigureAwait(false);
        await EnsureAccountFoldersAsync(account).ConfigureAwait(false);
        // The sync is requested only after the account and its folders are stored.
        await _session.RequestSyncAsync(account.Id).ConfigureAwait(false);
    }

    public async Task UpdateAsync(MailAccount account)
    {
        if (account.HarborIssuer.Length > 0)
        {
            // AdoptNewest receives the stored record before the incoming one overwrites it.
            HarborAuth.AdoptNewest(account, await Store.GetAsync<MailAccount>(Collections.Accounts, account.Id).ConfigureAwait(false));
        }

        account.ModifiedUtc = DateTime.UtcNow;
        // Saving clears the login-needed flag and the last error.
        account.NeedsLogin = false;
        account.LastError = string.Empty;
        await Store.UpsertAsync(Collections.Accounts, account).ConfigureAwait(false);
        _session.SignalWork();
    }

    /// <summary>Entfernt ein Konto samt aller Ordner und Nachrichten.</summary>
    public async Task RemoveAsync(MailAccount account, IProgress<(string Step, int Done, int Total)>? progress = null)
    {
        List<FolderItem> folders = await Store.GetFoldersAsync(account.Id).ConfigureAwait(false);
        // Each folder is one step, and seven steps are reserved for the cleanup and logout stages
        // that follow.
        int total = folders.Count + 7;
        int done = 0;

        foreach (FolderItem folder in folders)
        {
            Report(L.T("Ordner „{0}“ wird gelöscht", folder.Name));
            if (folder.Kind == FolderKind.Mail)
            {
                // Only mail folders hold message content that needs removing before the folder
                // record goes.
                await ImapConnector.DeleteFolderContentAsync(Store, folder).ConfigureAwait(false);
            }
            await Store.DeleteAsync<FolderItem>(Collections.Folders, folder.Id, folder.Id).ConfigureAwait(false);
        }

        Report(L.T("Termine werden gelöscht"));
        await Store.DeleteManyAsync<CalendarEvent>(Collections.Events, StoreQuery.By("AccountId", account.Id)).ConfigureAwait(false);
        Report(L.T("Kontakte werden gelöscht"));
        await Store.DeleteManyAsync<ContactItem>(Collections.Contacts, StoreQuery.By("AccountId", account.Id)).ConfigureAwait(false);
        Report(L.T("Aufgaben werden gelöscht"));
        await Store.DeleteManyAsync<TaskItem>(Collections.Tasks, StoreQuery.By("AccountId", account.Id)).ConfigureAwait(false);
        Report(L.T("Notizen werden gelöscht"));
        await Store.DeleteManyAsync<NoteItem>(Collections.Notes, StoreQuery.By("AccountId", account.Id)).ConfigureAwait(false);
        Report(L.T("Ausstehende Änderungen werden gelöscht"));
        await Store.DeleteManyAsync<PendingOperation>(Collections.Pending, StoreQuery.By("AccountId", account.Id)).ConfigureAwait(false);
        Report(L.T("Konto wird entfernt"));
        // The account record is deleted only after all data tied to its id is gone.
        await Store.DeleteAsync<MailAccount>(Collections.Accounts, account.Id).ConfigureAwait(false);

        if (account.Kind == AccountKind.Microsoft365)
        {
            Report(L.T("Anmeldung wird entfernt"));
            try
            {
                Task logout = GraphAuth.LogoutAsync(account, _session.Settings);
                // The logout is awaited for at most 10 seconds.
                if (await Task.WhenAny(logout, Task.Delay(TimeSpan.FromSeconds(10))).ConfigureAwait(false) == logout)
                {
                    await logout.ConfigureAwait(false);
                }
                else
                {
                    // A logout that runs longer keeps going. Reading its exception on failure
                    // keeps the fault from going unobserved.
                    _ = logout.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                }
            }
            catch (Exception)
            {
            }
        }

        // The last report always shows done equal to total, however many steps came before.
        progress?.Report((L.T("Fertig"), total, total));
        _session.SignalWork();

        // The post-increment reports each step with the count finished before it, so the first
        // step shows 0.
        void Report(string step) => progress?.Report((step, done++, total));
    }

    /// <summary>Verschiebt ein Konto in der Reihenfolge nach oben (-1) oder unten (+1).</summary>
    public async Task MoveAsync(MailAccount account, int direction)
    {
        // Only non-local accounts take part in reordering.
        List<MailAccount> accounts = (await GetAllAsync().ConfigureAwait(false)).Where(a => a.Kind != AccountKind.Local).ToList();
        int index = accounts.FindIndex(a => a.Id == account.Id);
        int other = index + direction;
        // An unknown account, or a move past either end, leaves everything unchanged.
        if (index < 0 || other < 0 || other >= accounts.Count)
        {
            return;
        }

        (accounts[index], accounts[other]) = (accounts[other], accounts[index]);
        // After the swap every account is renumbered from 0. For example, moving the third of
        // three up gives positions 0, 1, 2 with the last two exchanged, and gaps left by earlier
        // removals disappear.
        for (int i = 0; i < accounts.Count; i++)
        {
            accounts[i].SortOrder = i;
        }

        await Store.UpsertManyAsync(Collections.Accounts, accounts).ConfigureAwait(false);
    }
}
