/*
 * Evaluates the locally stored incoming-message rules against mail items and carries out the
 * actions of every rule that matches. ApplyAsync runs during arrival processing: it loads the
 * enabled incoming rules in SortOrder, fills in missing recipients only when a recipient condition
 * needs them, tests each rule through Matches, and runs its actions through ExecuteAsync.
 * RunNowAsync applies a single rule to a chosen list of messages. Both paths share ExecuteAsync,
 * which loads the MIME message at most once per call. ExecuteAsync's return value decides whether
 * a message stays in the list still to be sorted into the inbox.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using MimeKit;
using MimeKit.Text;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Die lokalen Nachrichten-Regeln: werten die in der Inbox bzw. beim Eintreffen angekommenen
/// E-Mails aus und führen die Aktionen der zugehörigen Regeln aus.
/// </summary>
public static class RuleEngine
{
    /// <summary>Wie Verbund-Filter: eine Bedingung voll (Substring, mehrere durch ';' alternativ), leeres Feld wertet nicht aus.</summary>
    static bool Contains(string? haystack, string needle)
    {
        // An empty condition counts as a match, so callers can test unset fields without guarding
        // them first.
        if (needle.Length == 0)
            return true;
        // A null field is searched as empty text, so any non-empty needle fails against it.
        var text = haystack ?? string.Empty;
        // For example, "rechnung; invoice" gives the two alternatives "rechnung" and "invoice",
        // and either one is enough. A needle made only of separators, such as ";;", yields no
        // alternatives, so the raw needle is searched as a whole instead.
        var alternatives = needle.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return alternatives.Length > 0
            ? alternatives.Any(t => text.Contains(t, StringComparison.CurrentCultureIgnoreCase))
            : text.Contains(needle, StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// A rule with no condition and without AllMessages never matches, even though ConditionsMatch
    /// on its own would return true for it.
    /// </summary>
    public static bool Matches(MailRule rule, MailItem item) => HasConditions(rule) && ConditionsMatch(rule, item);

    /// <summary>
    /// Hat die Regel mindestens eine Bedingung oder gilt sie ausdrücklich für alle Nachrichten?
    /// </summary>
    public static bool HasConditions(MailRule rule) =>
        rule.AllMessages || rule.FromContains.Length + rule.ToContains.Length + rule.SubjectContains.Length + rule.BodyContains.Length > 0
        || rule.OnlyWithAttachments || rule.OnlyHighImportance;

    /// <summary>
    /// Prüft die Bedingungen ohne die "Alle Nachrichten"-Sonderregel – auch für Test bzw. Ausführung
    /// auf einem fertig zusammengesetzten Satz (Nachricht + abgerufener Text).
    /// </summary>
    public static bool ConditionsMatch(MailRule rule, MailItem item, string? bodyText = null)
    {
        // Name and address are joined, so a condition can hit either one, for example "Müller" or
        // "@example.org".
        if (rule.FromContains.Length > 0 && !Contains(item.FromName + " " + item.FromAddress, rule.FromContains))
            return false;
        // The recipient text includes DeliveredTo, which EnsureDeliveredToAsync may have filled
        // from the MIME headers before this check.
        if (rule.ToContains.Length > 0 && !Contains(RecipientText(item), rule.ToContains))
            return false;
        // No length check is needed here, because Contains returns true for an empty
        // SubjectContains.
        if (!Contains(item.Subject, rule.SubjectContains))
            return false;
        // Body text is chosen in this order: the explicit bodyText argument, then the stored
        // BodyText if it is non-empty, then the Preview.
        if (rule.BodyContains.Length > 0
            && !Contains(bodyText ?? (item.BodyText.Length > 0 ? item.BodyText : item.Preview), rule.BodyContains))
            return false;
        // The flag conditions are tested last, and each one can only narrow the result.
        if (rule.OnlyWithAttachments && !item.HasAttachments)
            return false;
        if (rule.OnlyHighImportance && item.Importance != Importance.High)
            return false;
        return true;
    }

    /// <summary>
    /// Names and addresses of To, Cc and Bcc, followed by any DeliveredTo entries, all joined with
    /// spaces into one searchable string.
    /// </summary>
    static string RecipientText(MailItem item) => string.Join(" ",
        item.To.Concat(item.Cc).Concat(item.Bcc).Select(a => a.Name + " " + a.Address)
            .Concat(item.DeliveredTo ?? Enumerable.Empty<string>()));

    /// <summary>
    /// Ergänzt die weiteren Empfänger der Nachricht aus der MIME-Nachricht, wenn ein Empfängerfilter
    /// mit den bekannten Adressen (An/Cc/Bcc) nicht greift.
    /// </summary>
    static async Task<MailItem> EnsureDeliveredToAsync(ProfileSession session, IEnumerable<MailRule> rules,
                                                       MailItem item, Func<MailItem, Task<byte[]?>>? fetchMime)
    {
        // The MIME message is loaded only when DeliveredTo is still unset and at least one rule's
        // recipient condition fails on the known addresses. If DeliveredTo has already been filled
        // in, even with an empty list, nothing is loaded again.
        if (item.DeliveredTo != null || !rules.Any(r => r.ToContains.Length > 0 && !Contains(RecipientText(item), r.ToContains)))
            return item;
        try
        {
            // The locally stored blob is tried first, and fetchMime is called only as a fallback.
            // With a null fetchMime, only the stored copy can be used.
            var mime = await session.Store.GetBlobAsync(item.Id).ConfigureAwait(false)
                       ?? (fetchMime is null ? null : await fetchMime(item).ConfigureAwait(false));
            // The item is updated in place, and the same instance is returned.
            if (mime != null)
                item.DeliveredTo = MessageMapper.ExtraRecipients(item, MessageMapper.Parse(mime));
        }
        catch (Exception ex)
        {
            // A read or parse error is logged only, and the rules are then evaluated with the
            // recipients that are already known.
            Log.Error($"Regeln: Empfänger von „{item.Subject}“ lesen", ex);
        }
        return item;
    }

    /// <summary>Erste nicht eigene Adresse der Nachricht, sonst die erste überhaupt – Leerstring, falls keine angegeben ist.</summary>
    public static string SuggestedRecipient(MailItem item, string ownAddress)
    {
        // DeliveredTo addresses are tried first, then To and Cc. Bcc is not taken into account,
        // and blank entries are removed.
        var candidates = (item.DeliveredTo ?? Enumerable.Empty<string>())
            .Concat(item.To.Concat(item.Cc).Select(a => a.Address))
            .Select(a => a.Trim()).Where(a => a.Length > 0).ToList();
        // For example, with own address "me@x" and To = "me@x", "a@y", the result is "a@y". If
        // only "me@x" is present, it is returned as the fallback.
        return candidates.FirstOrDefault(a => !string.Equals(a, ownAddress?.Trim(), StringComparison.OrdinalIgnoreCase))
               ?? candidates.FirstOrDefault() ?? string.Empty;
    }

    /// <summary>
    /// Ist <paramref name="item"/> für eine Beim-Eintreffen-Regel eine "neue" Nachricht? Es zählen nur Posteingänge,
    /// die eines geteilten Postfachs nur mit <paramref name="shared"/>. Bei der initialen Synchronisation gelten nur
    /// Nachrichten als neu, die nach dem letzten Abgleich des Ordners eingegangen sind.
    /// </summary>
    public static bool IsNewIncoming(FolderItem folder, bool initial, MailItem item, bool shared = false)
    {
        // A non-empty Mailbox marks a folder as belonging to a shared mailbox. Such an inbox
        // counts only when shared is true, and any non-inbox folder never counts.
        if (folder.Special != SpecialFolder.Inbox || !(folder.Mailbox.Length == 0 || shared))
            return false;
        // Outside the initial synchronization, every message in a qualifying inbox is treated as
        // new.
        if (!initial)
            return true;
        // If the folder has never been synchronized (LastSyncUtc is null), no message counts as
        // new during the initial run.
        return folder.LastSyncUtc is { } lastSync && item.ReceivedUtc > lastSync;
    }

    /// <summary>
    /// Tells the caller whether any active incoming rule for this account also applies to shared
    /// mailboxes.
    /// </summary>
    public static async Task<bool> HasSharedMailboxRulesAsync(ProfileSession session, MailAccount account) =>
        (await IncomingRulesAsync(session, account).ConfigureAwait(false)).Any(r => r.IncludeSharedMailboxes);

    /// <summary>
    /// Rules are ordered by SortOrder, so StopProcessing in ApplyAsync cuts off the later ones.
    /// Rules with an empty AccountId apply to every account.
    /// </summary>
    static async Task<List<MailRule>> IncomingRulesAsync(ProfileSession session, MailAccount account) =>
        (await session.Store.QueryAsync<MailRule>(Collections.Rules, StoreQuery.All().OrderByAsc("SortOrder"))
                      .ConfigureAwait(false))
        .Where(r => r.Kind == RuleKind.Incoming && r.Enabled && (r.AccountId.Length == 0 || r.AccountId == account.Id))
        .ToList();

    // ---- Ausführung ------------------------------------------------------------------

    /// <summary>
    /// Wertet die neuen Nachrichten mit allen Beim-Eintreffen-Regeln aus und gibt die verbleibenden,
    /// im Eingang weiter einzusortierenden Nachrichten zurück. Töne landen in <paramref name="sounds"/>,
    /// externe Befehle in <paramref name="commands"/>.
    /// </summary>
    public static async Task<List<MailItem>> ApplyAsync(ProfileSession session, MailAccount account,
                                                        IReadOnlyList<MailItem> items,
                                                        Func<MailItem, Task<byte[]?>>? fetchMime,
                                                        ICollection<string>? sounds = null,
                                                        ICollection<PreparedCommand>? commands = null)
    {
        // The rule list is loaded once per batch and reused for every item.
        var rules = await IncomingRulesAsync(session, account).ConfigureAwait(false);
        // The external command list is loaded only when the caller collects commands and at least
        // one rule refers to a command.
        var externalCommands = commands != null && rules.Any(r => r.RunCommandId.Length > 0)
            ? await ExternalCommands.LoadAsync(session.Store).ConfigureAwait(false)
            : null;
        // IDs of the folders with a non-empty Mailbox, used to decide which rules may act on each
        // item.
        var shared = await SharedFolderIdsAsync(session, account.Id).ConfigureAwait(false);
        var remaining = new List<MailItem>();
        foreach (var original in items)
        {
            // If the item is not yet in the store, the instance that was passed in is used.
            var item = await session.Store.GetAsync<MailItem>(Collections.Messages, original.Id).ConfigureAwait(false)
                       ?? original; // Wieder-Start der Auswertung: aktueller Store-Stand statt der Nachricht der erneuten Datenanforderung.
            // Stays true until any matching rule reports that it deleted or moved the message.
            var stays = true;
            var inShared = shared.Contains(item.FolderId);
            // Only the rules that are allowed for this folder decide whether recipients have to be
            // loaded.
            item = await EnsureDeliveredToAsync(session, rules.Where(r => !inShared || r.IncludeSharedMailboxes), item,
                                                fetchMime).ConfigureAwait(false);
            foreach (var rule in rules)
            {
                // The operator precedence here reads as (shared folder and rule excludes shared
                // mailboxes) or no match.
                if (inShared && !rule.IncludeSharedMailboxes || !Matches(rule, item))
                    continue;
                // Each sound file is added at most once per batch, even when several rules or
                // messages request it.
                if (rule.PlaySoundFile.Length > 0 && sounds != null && !sounds.Contains(rule.PlaySoundFile))
                    sounds.Add(rule.PlaySoundFile);
                try
                {
                    // The &= means that a single deleting or moving rule removes the message from
                    // the remaining list, even if later rules return true. If a rule throws, stays
                    // keeps its previous value.
                    stays &= await ExecuteAsync(session, account, rule, item, fetchMime, externalCommands, commands)
                        .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error($"Regel „{rule.Name}“ auf „{item.Subject}“", ex);
                }
                // The break is reached only for a rule that matched, and it happens even if that
                // rule's actions threw an error.
                if (rule.StopProcessing)
                    break;
            }
            // The pending marker is cleared after all rules have been evaluated, whatever their
            // outcome.
            await ClearPendingAsync(session, item.Id).ConfigureAwait(false);
            if (stays)
                remaining.Add(item);
        }
        return remaining;
    }

    /// <summary>
    /// A folder with a non-empty Mailbox is counted as belonging to a shared mailbox.
    /// </summary>
    public static async Task<HashSet<string>> SharedFolderIdsAsync(ProfileSession session, string accountId) =>
        (await session.Store.GetFoldersAsync(accountId).ConfigureAwait(false))
        .Where(f => f.Mailbox.Length > 0).Select(f => f.Id).ToHashSet();

    /// <summary>Setzt die Markierung "Regeln ausstehend" der Nachricht zurück.</summary>
    public static async Task ClearPendingAsync(ProfileSession session, string itemId)
    {
        // The item is read fresh from the store, so the flag change is not written onto a stale
        // copy.
        var item = await session.Store.GetAsync<MailItem>(Collections.Messages, itemId).ConfigureAwait(false);
        // A missing item, or one that is not pending, causes no write at all.
        if (item == null || !item.RulesPending)
            return;
        item.RulesPending = false;
        await session.Store.UpsertAsync(Collections.Messages, item).ConfigureAwait(false);
    }

    /// <summary>
    /// Wendet eine Beim-Eintreffen-Regel ausdrücklich auf eine Liste von Nachrichten an ("Jetzt ausführen")
    /// und gibt die Zahl der bearbeiteten Nachrichten zurück.
    /// </summary>
    public static async Task<int> RunNowAsync(ProfileSession session, MailRule rule, IReadOnlyList<MailItem> items,
                                              CancellationToken ct = default,
                                              ICollection<PreparedCommand>? commands = null)
    {
        // Only incoming rules can be run this way, so other kinds return 0 without touching any
        // item.
        if (rule.Kind != RuleKind.Incoming)
            return 0;
        var externalCommands = commands != null && rule.RunCommandId.Length > 0
            ? await ExternalCommands.LoadAsync(session.Store).ConfigureAwait(false)
            : null;
        // Accounts are cached by ID, including null results, so each account is looked up at most
        // once per run.
        var accounts = new Dictionary<string, MailAccount?>();
        var count = 0;
        foreach (var original in items)
        {
            // Cancellation is checked before each item, and an OperationCanceledException ends the
            // whole run.
            ct.ThrowIfCancellationRequested();
            if (rule.AccountId.Length > 0 && original.AccountId != rule.AccountId)
                continue;
            // A null fetchMime means recipients are completed only from a locally stored MIME
            // blob, without any download.
            var item = await EnsureDeliveredToAsync(session, new[] { rule }, original, null).ConfigureAwait(false);
            if (!Matches(rule, item))
                continue;
            if (!accounts.TryGetValue(item.AccountId, out var account))
                accounts[item.AccountId] = account = await session.Store.GetAsync<MailAccount>(Collections.Accounts,
                    item.AccountId).ConfigureAwait(false);
            if (account == null)
                continue;
            try
            {
                // For the actions themselves, the message may be downloaded through session.Mail,
                // which honours the cancellation token.
                await ExecuteAsync(session, account, rule, item,
                    i => session.Mail.GetMimeAsync(i, ct), externalCommands, commands).ConfigureAwait(false);
                // Only items whose actions finished without an exception are counted.
                count++;
            }
            catch (Exception ex)
            {
                Log.Error($"Regel „{rule.Name}“ auf „{item.Subject}“", ex);
            }
        }
        return count;
    }

    /// <returns>Bleibt die Nachricht im Eingang einzusortieren (Löschen und Verschieben entscheiden sonst)?</returns>
    static async Task<bool> ExecuteAsync(ProfileSession session, MailAccount account, MailRule rule, MailItem item,
                                         Func<MailItem, Task<byte[]?>>? fetchMime,
                                         List<ExternalCommand>? externalCommands = null,
                                         ICollection<PreparedCommand>? commands = null)
    {
        // Mehrere Aktionen derselben Regel benötigen die MIME-Nachricht nur einmal.
        MimeMessage? message = null;
        // Tries the stored blob first and then fetchMime, caching the parsed result. If both give
        // null, message stays null, and a later call tries again.
        async Task<MimeMessage?> GetOrLoadMessageAsync()
        {
            if (message == null)
            {
                var mime = await session.Store.GetBlobAsync(item.Id).ConfigureAwait(false)
                           ?? await fetchMime!(item).ConfigureAwait(false);
                if (mime != null)
                    message = MessageMapper.Parse(mime);
            }
            return message;
        }

        // A command is prepared only when the caller collects commands and the command list was
        // loaded.
        if (rule.RunCommandId.Length > 0 && commands != null && externalCommands != null)
        {
            var command = externalCommands.FirstOrDefault(c => c.Id == rule.RunCommandId);
            // A missing command is logged, while a disabled command is skipped without a log
            // entry.
            if (command == null)
                Log.Info($"Regel „{rule.Name}“: externer Befehl nicht mehr vorhanden");
            else if (command.Enabled)
                commands.Add(await ExternalCommands.PrepareAsync(session, command, item, GetOrLoadMessageAsync).ConfigureAwait(false));
        }

        // Attachments are saved only when the item is marked as having attachments and its MIME
        // message can be loaded.
        if (rule.SaveAttachmentsPath.Length > 0 && item.HasAttachments
            && await GetOrLoadMessageAsync().ConfigureAwait(false) is { } withAttachments)
            SaveAttachments(rule, withAttachments);

        // For example, ForwardTo "a@x; b@y" gives two To recipients. MailboxAddress.Parse throws
        // on an invalid address, and the caller catches that error after the earlier actions have
        // already run.
        if (rule.ForwardTo.Length > 0 && await GetOrLoadMessageAsync().ConfigureAwait(false) is { } original)
        {
            var forward = new MimeMessage();
            forward.From.Add(new MailboxAddress(account.SenderName, account.EmailAddress));
            foreach (var address in rule.ForwardTo.Split(new[] { ';', ',' },
                         StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                forward.To.Add(MailboxAddress.Parse(address));
            forward.Subject = MessageRenderer.ForwardSubject(item.Subject);
            var body = new Multipart("mixed");
            body.Add(new TextPart(TextFormat.Plain)
            {
                Text = L.T("Automatisch weitergeleitet durch die Regel \"{0}\".", rule.Name)
            });
            // Anlagen bleiben mit der Weiterleitung erhalten, verändert wird die Nachricht jedoch nicht.
            body.Add(new MessagePart { Message = original });
            forward.Body = body;
            // The forward is put into the account's send queue rather than sent right here.
            await session.Mail.QueueSendAsync(account, forward).ConfigureAwait(false);
        }

        // Each state action is called only when it would change something, which avoids redundant
        // server updates.
        if (rule.MarkAsRead && !item.IsRead)
            await session.Mail.SetReadAsync(new[] { item }, true).ConfigureAwait(false);
        if (rule.Flag && item.Flag != FlagStatus.Flagged)
            await session.Mail.SetFlagAsync(new[] { item }, FlagStatus.Flagged).ConfigureAwait(false);
        if (rule.AssignCategory.Length > 0 && !item.Categories.Contains(rule.AssignCategory))
            await session.Mail.SetCategoriesAsync(item,
                item.Categories.Append(rule.AssignCategory).ToList()).ConfigureAwait(false);

        // Delete is checked before move, so a rule that sets both deletes the message and never
        // moves it.
        if (rule.Delete)
        {
            await session.Mail.DeleteAsync(new[] { item }, permanent: false).ConfigureAwait(false);
            return false;
        }
        if (rule.MoveToFolderId.Length > 0)
        {
            var target = await session.Store.GetAsync<FolderItem>(Collections.Folders, rule.MoveToFolderId)
                        .ConfigureAwait(false);
            // A missing target folder, or the folder the message is already in, leaves it in
            // place, and the method returns true.
            if (target != null && target.Id != item.FolderId)
            {
                await session.Mail.MoveAsync(new[] { item }, target).ConfigureAwait(false);
                return false;
            }
        }
        return true;
    }

    /// <summary>Trennzeichen: Leerzeichen, Komma, Semikolon.</summary>
    public static string[] SplitPatterns(string patterns) =>
        patterns.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>
    /// Speichert die Anlagen der Nachricht, deren Namen zu den Mustern der Regel passen, im Zielordner der Regel;
    /// doppelte Zielnamen werden mit ' (n)' unterschieden.
    /// </summary>
    static void SaveAttachments(MailRule rule, MimeMessage message)
    {
        // An empty pattern list lets every attachment through.
        var patterns = SplitPatterns(rule.SaveAttachmentsPattern);
        // Environment variables in the path, such as %USERPROFILE%, are expanded before use.
        var directory = System.Environment.ExpandEnvironmentVariables(rule.SaveAttachmentsPath);
        foreach (var attachment in MessageMapper.AttachmentsOf(message))
        {
            // Unzulässige Zeichen werden durch '_' ersetzt.
            var name = FileNames.Sanitize(MessageMapper.AttachmentName(attachment), '_');
            // A name that is empty after sanitizing is replaced by the localized word for
            // attachment.
            if (name.Length == 0)
                name = L.T("Anlage");
            // Matching uses simple wildcard expressions (* and ?) and ignores case.
            if (patterns.Length > 0 && !patterns.Any(p =>
                    System.IO.Enumeration.FileSystemName.MatchesSimpleExpression(p, name, ignoreCase: true)))
                continue;
            // The target directory is created only once an attachment is actually going to be
            // written.
            System.IO.Directory.CreateDirectory(directory);
            var target = System.IO.Path.Combine(directory, name);
            // Each candidate name is built from the original name. For example, if "report.pdf"
            // exists, "report (1).pdf" is tried next, then "report (2).pdf".
            for (var n = 1; System.IO.File.Exists(target); n++)
                target = System.IO.Path.Combine(directory,
                    $"{System.IO.Path.GetFileNameWithoutExtension(name)} ({n}){System.IO.Path.GetExtension(name)}");
            using var file = System.IO.File.Create(target);
            switch (attachment)
            {
                // DecodeTo removes the content transfer encoding, so the file receives the decoded
                // attachment bytes.
                case MimePart part when part.Content != null:
                    part.Content.DecodeTo(file);
                    break;
                // An attached message is written out whole, headers included.
                case MessagePart enclosed when enclosed.Message != null:
                    enclosed.Message.WriteTo(file);
                    break;
            }
        }
    }
}
