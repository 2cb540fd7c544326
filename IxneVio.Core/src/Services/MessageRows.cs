namespace WelnoTix.MailClient.IxneVio.Services;using WelnoTix.Localization;using WelnoTix.MailClient.IxneVio.Model;using System;using System.Collections.Generic;using System.Globalization;using System.Linq;/// <summary>
///     Ordnet die Nachrichten einer Ansicht in einer flachen Zeilenliste: die
///     reinen Reihenfolge- und Gruppierungsregeln zuerst, dann die Anzeige- und
///     Formatier-Hilfen.
/// </summary>
public static class MessageRows{/// <summary>
    ///     Ob eine Spalte, auf die frisch geklickt wird, absteigend sortiert --
    ///     also mit den neueren, großen oder am weitesten vorne stehenden Einträgen
    ///     oben, statt wie bei Texten "A->Z" mit A oben.
    /// </summary>
    public static bool DefaultDescending(MessageSort sort) => sort is MessageSort.Date or MessageSort.Size or MessageSort.Flag
        or MessageSort.Sent or MessageSort.Importance or MessageSort.Attachments
        or MessageSort.Read;
    /// <summary>
    ///     Welche Reihenfolge zu einer <see cref="MailListColumn"/> gehört; alles
    ///     ohne eigene Reihenfolge fällt auf die nach Eingang.
    /// </summary>
    public static MessageSort SortOf(MailListColumn column) => column switch
    {
        MailListColumn.Importance => MessageSort.Importance,
        MailListColumn.Icon => MessageSort.Read,
        MailListColumn.Attachment => MessageSort.Attachments,
        MailListColumn.From => MessageSort.From,
        MailListColumn.To => MessageSort.To,
        MailListColumn.Cc => MessageSort.Cc,
        MailListColumn.Subject => MessageSort.Subject,
        MailListColumn.Sent => MessageSort.Sent,
        MailListColumn.Size => MessageSort.Size,
        MailListColumn.Categories => MessageSort.Categories,
        MailListColumn.Folder => MessageSort.Folder,
        MailListColumn.Flag => MessageSort.Flag,
        MailListColumn.Alias => MessageSort.Alias,
        _ => MessageSort.Date,
    };
    /// <summary>Name einer Spalte in der Liste.</summary>
    public static string ColumnName(MailListColumn column) => column switch
    {
        MailListColumn.Importance => L.T("Wichtigkeit"),
        MailListColumn.Icon => L.T("Symbol (gelesen, beantwortet)"),
        MailListColumn.Attachment => L.T("Anlage"),
        MailListColumn.From => L.T("Von"),
        MailListColumn.To => L.T("An"),
        MailListColumn.Cc => L.T("Cc"),
        MailListColumn.Subject => L.T("Betreff"),
        MailListColumn.Received => L.T("Erhalten"),
        MailListColumn.Sent => L.T("Gesendet"),
        MailListColumn.Size => L.T("Größe"),
        MailListColumn.Categories => L.T("Kategorien"),
        MailListColumn.Folder => L.T("Ordner"),
        MailListColumn.Flag => L.T("Kennzeichnung"),
        MailListColumn.Alias => L.T("Alias"),
        _ => column.ToString(),
    };
    /// <summary>
    ///     Baut die flache Zeilenliste der Anzeige: die Nachrichten sortiert, mit
    ///     Überschriftszeilen an den Gruppengrenzen.
    /// </summary>
    public static List<MessageRow> Build(IReadOnlyCollection<MailItem> items, MessageRowOptions options, DateTime now)
    {
        // Headroom of 16 for the header rows; the list still grows past it when there are more
        // groups.
        var rows = new List<MessageRow>(items.Count + 16);
        // Unterhaltungen: je Gespräch mit mehr als einer Nachricht eine Kopfzeile
        // -- Thema und Anzahl -- gefolgt von seinen Nachrichten, die neueste zuerst.
        if (options.Conversations && options.Sort == MessageSort.Date)
        {
            // Ohne `ConversationKey` fällt die Nachricht nach `s:`+Thema in ein
            // Gespräch.
            foreach (var group in items
                .GroupBy(ConversationOf)
                .Select(g => g.OrderByDescending(m => m.ReceivedUtc).ToList())
                .OrderBy(g => options.Descending ? -g[0].ReceivedUtc.Ticks : g[0].ReceivedUtc.Ticks))
            {
                // A conversation of one message gets no header row; its message is added bare, so
                // single messages and threads mix in one list without a count for the singles.
                if (group.Count > 1)
                {
                    // Ohne AW-/WG-Präfixe, sonst dreht sich das durch die Nachrichten.
                    var topic = MessageRenderer.SubjectWithoutPrefixes(group[^1].Subject);
                    rows.Add(new MessageRow(L.T("{0}  ·  {1} Nachrichten",
                        topic.Length == 0 ? L.T("(kein Betreff)") : topic, group.Count)));
                }
                rows.AddRange(group.Select(m => new MessageRow(Item: m)));
            }
            // Conversation mode returns here, so no date or other group headers are mixed with
            // thread headers.
            return rows;
        }
        string lastGroup = null;
        foreach (var item in Ordered(items, options))
        {
            // now.Date is passed so all messages are banded against the same day, even if the
            // clock crosses midnight during the loop.
            var group = options.ShowGroups ? GroupKey(item, options, now.Date) : null;
            // A header is added only when the group name changes from the previous row, compared
            // ignoring case, so the order from Ordered must keep equal group names next to each
            // other; a sort key that differs from the group key would repeat headers.
            if (group is not null && !string.Equals(group, lastGroup, StringComparison.CurrentCultureIgnoreCase))
            {
                rows.Add(new MessageRow(group));
                lastGroup = group;
            }
            rows.Add(new MessageRow(Item: item));
        }
        return rows;
    }
    /// <summary>
    ///     Das Gespräch einer Nachricht: ihr `ConversationKey`, wo es einen gibt;
    ///     sonst gruppiert nach dem Thema.
    /// </summary>
    public static string ConversationOf(MailItem m)
        => string.IsNullOrEmpty(m.ConversationKey)
            ? "s:" + MessageRenderer.TopicOf(m.Subject)
            : m.ConversationKey;
    /// <summary>
    ///     Der Absender einer Nachricht, wie ihn die Liste zeigt: bei Gesendeten an,
    ///     die Empfänger.
    /// </summary>
    public static string SenderText(MailItem m, bool showRecipients)
    {
        if (!showRecipients)
        {
            return !string.IsNullOrWhiteSpace(m.FromDisplay) ? m.FromDisplay : L.T("(unbekannt)");
        }
        var to = Addresses(m.To);
        return to is { Length: > 0 } ? L.T("An: {0}", to) : L.T("(kein Empfänger)");
    }
    /// <summary>Eine Empfängerliste in eine Zeile geschrieben.</summary>
    public static string Addresses(List<AddressInfo> list) => string.Join("; ", list.Select(a => a.Display));
    /// <summary>
    ///     Der Alias-Anzeigetext einer Nachricht; leer, wo das Konto ihn nicht
    ///     zeigt oder die Nachricht an keiner Alias hängt.
    /// </summary>
    public static string AliasText(MailItem m, MailAccount account)
    {
        if (account?.ShowAliasInList != true)
        {
            return string.Empty;
        }
        return AliasAddress(m, account);
    }
    /// <summary>
    ///     Liefert den Alias, an dem die Nachricht hängt: zuerst den Absender, dann
    ///     die Zustelladressen, sonst einen Empfänger aus `To`, `Cc` oder Bcc. Ohne
    ///     bekannte Alias die leere Zeichenkette.
    /// </summary>
    public static string AliasAddress(MailItem m, MailAccount account)
    {
        if (account is null){
            return string.Empty;
        }
        var aliases = account.AllAliases;
        if (aliases.Count == 0)
        {
            return string.Empty;
        }
        var from = m.FromAddress.Trim();
        // Aliases are compared in lower case here, so AllAliases is expected to hold lower-case
        // addresses; DeliveredTo entries below are checked as they stand, without trimming or
        // lowering.
        if (aliases.Contains(from.ToLowerInvariant()))
        {
            // The trimmed sender is returned with its own case, not the stored alias spelling.
            return from;
        }
        if (m.DeliveredTo is not null)
        {
            foreach (var delivered in m.DeliveredTo)
            {
                if (aliases.Contains(delivered))
                {
                    return delivered;
                }
            }
        }
        foreach (var address in m.To.Concat(m.Cc).Concat(m.Bcc).Select(a => a.Address.Trim()))
        {
            if (aliases.Contains(address.ToLowerInvariant()))
            {
                return address;
            }
        }
        return string.Empty;
    }
    /// <summary>
    ///     Beschriftung der Alias-Adresse in dieser Zeile: "von", wenn die Nachricht
    ///     von ihr kommt, sonst "an". Ohne eine Alias (leere Adresse) ist die Zeile
    ///     leer.
    /// </summary>
    public static string AliasLine(MailItem m, string alias) => alias.Length == 0
        ? string.Empty
        : string.Equals(m.FromAddress.Trim(), alias, StringComparison.OrdinalIgnoreCase)
            ? L.T("von {0}", alias) : L.T("an {0}", alias);
    /// <summary>
    ///     Zu den Konten der Ansicht, die Aliasse in der Liste zeigen, eine Abfrage
    ///     des Alias-Texts je Nachricht; `null`, wo kein solches Konto da ist.
    /// </summary>
    public static Func<MailItem, string> AliasLookup(IEnumerable<MailAccount> accounts)
    {
        // An account whose Id appears more than once is kept once, the first one; grouping by Id
        // keeps ToDictionary from throwing on duplicate keys.
        var showing = accounts.Where(a => a.ShowAliasInList && a.AllAliases.Count > 0)
            .GroupBy(a => a.Id).ToDictionary(g => g.Key, g => g.First());
        // Null rather than an empty lookup lets callers skip the alias column entirely when no
        // account shows aliases.
        return showing.Count == 0
            ? null
            : m => showing.TryGetValue(m.AccountId, out var a) ? AliasText(m, a) : string.Empty;
    }
    /// <summary>Betreff-Anzeige mit [Entwurf] und optional [Ordnername] davor.</summary>
    public static string SubjectText(MailItem m, string folderName = null)
    {
        var subject = string.IsNullOrWhiteSpace(m.Subject) ? L.T("(kein Betreff)") : m.Subject;
        if (m.IsDraft)
        {
            subject = L.T("[Entwurf] {0}", subject);
        }
        return folderName is null ? subject : "[" + folderName + "] " + subject;
    }
    /// <summary>
    ///     Kurzes Datum fürs Panel, gestaffelt wie bei einem Mailer: Uhrzeit wenn
    ///     heute, Wochentag und Uhrzeit in den letzten sieben Tagen, Datum sonst
    ///     (mit Jahr nur außerhalb des laufenden).
    /// </summary>
    public static string FormatDate(DateTime utc, DateTime now)
    {
        var local = utc.ToLocalTime();
        var today = now.Date;
        if (local.Date == today)
        {
            // Times use the current culture's weekday names but fixed 24-hour digits; dates
            // further back use a fixed day.month order.
            return local.ToString("HH:mm");
        }
        // The seven-day window counts back from today: a message six days old shows its weekday,
        // one seven days old shows its date.
        if (local.Date > today.AddDays(-7))
        {
            return local.ToString("ddd HH:mm");
        }
        return local.Year == today.Year ? local.ToString("dd.MM.") : local.ToString("dd.MM.yyyy");
    }
    /// <summary>Vollständiges Datum fürs Thread-Lesefenster.</summary>
    public static string FormatDateLong(DateTime utc)
    {
        var local = utc.ToLocalTime();
        // The short weekday is prefixed to the culture's general short date and time, for example
        // "Mo 03.02.2025 14:05" in a German culture.
        return local.ToString("ddd ") + local.ToString("g");
    }
    /// <summary>Größe kompakt ("23 KB"/"1.4 MB"); leer bei unbekannter Größe.</summary>
    public static string FormatSize(long size)
    {
        // Zero or negative sizes are treated as unknown and give an empty cell.
        if (size <= 0)
        {
            return string.Empty;
        }
        // Below 1 MB the KB value rounds up, so 1 byte gives 1 KB and 23,553 bytes gives 24 KB;
        // from 1,048,576 bytes on it switches to MB with one decimal in the current culture, so
        // 1,468,006 bytes gives 1.4 MB.
        return size < 1024 * 1024
            ? L.T("{0} KB", Math.Max(1, (size + 1023) / 1024))
            : L.T("{0} MB", (size / (1024.0 * 1024.0)).ToString("0.0"));
    }
    /// <summary>
    ///     Datumsgruppe einer Nachricht: Heute, Gestern, die Wochentage der
    ///     laufenden Woche, die zwei Wochen davor, dieser und der letzte Monat,
    ///     dieses Jahr und alles Ältere.
    /// </summary>
    /// <returns>Name des Bereichs der Nachricht.</returns>
    public static string DateGroup(DateTime utc, DateTime today)
    {
        var date = utc.ToLocalTime().Date;
        today = today.Date;
        // Dates after today, such as a clock ahead of local time, also count as today rather than
        // falling through to older bands.
        if (date >= today)
        {
            return L.T("Heute");
        }
        if (date == today.AddDays(-1))
        {
            return L.T("Gestern");
        }
        // Montag der laufenden Woche; ab dort der Name des Wochentags.
        var lastWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
        if (date >= lastWeek)
        {
            return CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(date.DayOfWeek);
        }
        if (date >= lastWeek.AddDays(-7))
        {
            return L.T("Letzte Woche");
        }
        if (date >= lastWeek.AddDays(-14))
        {
            return L.T("Vor zwei Wochen");
        }

        // Der laufende Kalendermonat, der vorige ganze, der Rest des
        // Jahres, der Rest sammelt sich in "Älter".
        var firstOfMonth = new DateTime(today.Year, today.Month, 1);
        // These month checks run only for dates before Monday two weeks ago, so early days of this
        // month can already have been named as a weekday or a week band.
        if (date >= firstOfMonth)
        {
            return L.T("Anfang dieses Monats");
        }
        if (date >= firstOfMonth.AddMonths(-1))
        {
            return L.T("Letzter Monat");
        }
        return date.Year == today.Year ? L.T("Früher in diesem Jahr") : L.T("Älter");
    }
    /// <summary>
    ///     Größengruppe einer Nachricht, in festen Stufen von "Sehr klein" (bis
    ///     10 KB) bis "Riesig" (über 5 MB).
    /// </summary>
    private static string SizeGroup(long size)
    {
        // Bands include their upper limit: exactly 10 KB (10,240 bytes) is still "Sehr klein", and
        // zero or unknown sizes land here too.
        if (size <= 10 * 1024)
        {
            return L.T("Sehr klein (< 10 KB)");
        }
        if (size <= 25 * 1024)
        {
            return L.T("Klein (10 – 25 KB)");
        }
        if (size <= 100 * 1024)
        {
            return L.T("Mittel (25 – 100 KB)");
        }
        if (size <= 1024 * 1024)
        {
            return L.T("Groß (100 KB – 1 MB)");
        }
        return size <= 5 * 1024 * 1024 ? L.T("Sehr groß (1 – 5 MB)") : L.T("Riesig (> 5 MB)");
    }
    /// <summary>
    ///     Empfängergruppe einer Nachricht: die volle Empfängerliste, nicht der
    ///     erste Eintrag. Empfängerlose Nachrichten bilden eine eigene Gruppe.
    /// </summary>
    private static string RecipientGroup(List<AddressInfo> list)
    {
        var joined = Addresses(list);
        return joined is { Length: > 0 } ? joined : L.T("(kein Empfänger)");
    }
    /// <summary>Stammbetreff der Nachricht, ohne Wiederholungsmerker.</summary>
    private static string SubjectTopic(MailItem m) => MessageRenderer.SubjectWithoutPrefixes(m.Subject);
    /// <summary>Ordner der Nachricht.</summary>
    private static string FolderName(MailItem m, MessageRowOptions o) => o.FolderName?.Invoke(m.FolderId) ?? string.Empty;
    /// <summary>Kontoangabe der Nachricht.</summary>
    private static string AliasName(MailItem m, MessageRowOptions o) => o.AliasName?.Invoke(m) ?? string.Empty;
    /// <summary>
    ///     Die Nachrichten in der gewählten Reihenfolge; bei Texten, Kennzeichnung,
    ///     Wichtigkeit, Anlage und Gelesen stehen gleiche Werte mit der neuesten
    ///     Nachricht zuerst.
    /// </summary>
    private static IEnumerable<MailItem> Ordered(IReadOnlyCollection<MailItem> items, MessageRowOptions o)
    {
        IOrderedEnumerable<MailItem> OrderText(Func<MailItem, string> key) => o.Descending
            ? items.OrderByDescending(key, StringComparer.CurrentCultureIgnoreCase).ThenByDescending(m => m.ReceivedUtc)
            : items.OrderBy(key, StringComparer.CurrentCultureIgnoreCase).ThenByDescending(m => m.ReceivedUtc);
        // Size, sent date and plain date have no tie-breaker, so equal values keep the order
        // LINQ's stable sort takes from the input.
        IOrderedEnumerable<MailItem> OrderValue<TKey>(Func<MailItem, TKey> key) => o.Descending
            ? items.OrderByDescending(key)
            : items.OrderBy(key);
        return o.Sort switch
        {
            MessageSort.From => OrderText(m => SenderText(m, o.ShowRecipients)),
            MessageSort.To => OrderText(m => Addresses(m.To)),
            MessageSort.Cc => OrderText(m => Addresses(m.Cc)),
            MessageSort.Subject => OrderText(SubjectTopic),
            MessageSort.Categories => OrderText(m => m.Categories.FirstOrDefault() ?? string.Empty),
            MessageSort.Folder => OrderText(m => FolderName(m, o)),
            MessageSort.Alias => OrderText(m => AliasName(m, o)),
            MessageSort.Size => OrderValue(m => m.Size),
            MessageSort.Sent => OrderValue(m => m.SentUtc),
            MessageSort.Flag => OrderValue(m => m.Flag == FlagStatus.Flagged ? 2 : m.Flag == FlagStatus.Completed ? 1 : 0)
                .ThenByDescending(m => m.ReceivedUtc),
            MessageSort.Importance => OrderValue(m => (int)m.Importance).ThenByDescending(m => m.ReceivedUtc),
            MessageSort.Attachments => OrderValue(m => m.HasAttachments).ThenByDescending(m => m.ReceivedUtc),
            MessageSort.Read => OrderValue(m => !m.IsRead).ThenByDescending(m => m.ReceivedUtc),
            _ => OrderValue(m => m.ReceivedUtc),
        };
    }
    /// <summary>
    ///     Gruppenname einer Nachricht zur gewählten Reihenfolge; `null` wo die
    ///     nicht gruppiert wird.
    /// </summary>
    private static string GroupKey(MailItem m, MessageRowOptions o, DateTime today) => o.Sort switch
    {
        MessageSort.Date => DateGroup(m.ReceivedUtc, today),
        MessageSort.Sent => DateGroup(m.SentUtc, today),
        MessageSort.From => SenderText(m, o.ShowRecipients),
        MessageSort.To => RecipientGroup(m.To),
        MessageSort.Cc => RecipientGroup(m.Cc),
        MessageSort.Subject => SubjectTopic(m) is { Length: > 0 } subject ? subject : L.T("(kein Betreff)"),
        MessageSort.Size => SizeGroup(m.Size),
        MessageSort.Flag => m.Flag == FlagStatus.Flagged ? L.T("Gekennzeichnet")
            : m.Flag == FlagStatus.Completed ? L.T("Erledigt") : L.T("Nicht gekennzeichnet"),
        MessageSort.Importance => m.Importance switch
        {
            Importance.High => L.T("Wichtigkeit: Hoch"),
            Importance.Low => L.T("Wichtigkeit: Niedrig"),
            _ => L.T("Wichtigkeit: Normal"),
        },
        MessageSort.Attachments => m.HasAttachments ? L.T("Mit Anlage") : L.T("Ohne Anlage"),
        MessageSort.Read => m.IsRead ? L.T("Gelesen") : L.T("Ungelesen"),
        MessageSort.Categories => m.Categories.FirstOrDefault() ?? L.T("(keine Kategorie)"),
        MessageSort.Folder => FolderName(m, o) is { Length: > 0 } folder ? folder : L.T("(unbekannt)"),
        MessageSort.Alias => AliasName(m, o) is { Length: > 0 } account ? account : L.T("(Hauptadresse)"),
        _ => null,
    };
}
