using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelnoTix.Booking;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>User preferences: layout, colors, mail and calendar behavior, and account order.</summary>
public sealed class AppOptions
{
    public ReadingPanePosition ReadingPane { get; set; }
    public ColorSettings Colors { get; set; } = new();
    public int MarkAsReadSeconds { get; set; } = 3;

    /// <summary>Mark-as-read setting per mailbox; entries take precedence over <see cref="MarkAsReadSeconds"/> -
    /// mailboxes without an entry use the default.
    /// Value <see cref="MarkReadNever"/> = never, <see cref="MarkReadOnOpen"/> = only when the message window is opened.</summary>
    public Dictionary<string, int> MarkAsReadByMailbox { get; set; } = new();

    /// <summary>Value in <see cref="MarkAsReadByMailbox"/>: never marked read.</summary>
    public const int MarkReadNever = -1;

    /// <summary>Value: only marked read when the message window is opened - never while browsing in the list or the reading pane.</summary>
    public const int MarkReadOnOpen = -2;

    /// <summary>The mark-as-read value of a mailbox - its own entry or the default.</summary>
    public int MarkAsReadFor(string? mailboxKey)
        => mailboxKey != null && MarkAsReadByMailbox.TryGetValue(mailboxKey, out var value) ? value : MarkAsReadSeconds;

    /// <summary>The selection index of a mailbox's own entry - null where it uses the default.</summary>
    public int? MarkReadChoiceFor(string mailboxKey)
        => MarkAsReadByMailbox.TryGetValue(mailboxKey, out var value) ? MarkReadChoice(value) : null;

    /// <summary>Stores a selection index for a mailbox; null removes its own entry.</summary>
    public void SetMarkReadChoiceFor(string mailboxKey, int? choice)
    {
        if (choice == null)
        {
            MarkAsReadByMailbox.Remove(mailboxKey);
            return;
        }
        // Switching a mailbox to another choice keeps its earlier delay if it had one, else the
        // global default; e.g. stored 10 stays 10 when "after a while" is picked again.
        var seconds = MarkAsReadByMailbox.TryGetValue(mailboxKey, out var stored) && stored > 0 ? stored : MarkAsReadSeconds;
        MarkAsReadByMailbox[mailboxKey] = MarkReadValue(choice.Value, MarkReadSecondsOf(seconds));
    }

    /// <summary>
    /// Only a delay of 0 or more marks read while browsing; -1 and -2 never do.
    /// </summary>
    public static bool MarksReadInPane(int value) => value >= 0;

    /// <summary>
    /// Opening the message window marks read for every value except never (-1).
    /// </summary>
    public static bool MarksReadOnOpen(int value) => value != MarkReadNever;

    /// <summary>The control's selection index out of a stored value, see <see cref="MarkReadChoiceTexts"/>.</summary>
    public static int MarkReadChoice(int value) => value switch
    {
        > 0 => 0,
        MarkReadOnOpen => 2,
        0 => 1,
        _ => 3,
    };

    /// <summary>A control's selection index back to a stored value; <paramref name="seconds"/> for "after a while".</summary>
    public static int MarkReadValue(int choice, int seconds)
        => choice switch
        {
            1 => 0,
            2 => MarkReadOnOpen,
            3 => MarkReadNever,
            _ => Math.Clamp(seconds, 1, 300),
        };

    /// <summary>
    /// Zero or negative values become 3 seconds, and the result stays in 1..300; e.g. 0 gives 3,
    /// 900 gives 300.
    /// </summary>
    public static int MarkReadSecondsOf(int value) => Math.Clamp(value > 0 ? value : 3, 1, 300);

    public static string[] MarkReadChoiceTexts()
        => new[] { L.T("Nach Wartezeit"), L.T("Sofort beim Anzeigen"), L.T("Nach Öffnen"), L.T("Nie") };

    public bool BlockExternalImages { get; set; } = true;
    /// <summary>Email addresses of senders whose external images load automatically.</summary>
    public List<string> TrustedImageSenders { get; set; } = new();

    /// <summary>Whether external images load for messages from this sender - globally or added as trusted.</summary>
    public bool LoadExternalImages(string? senderAddress)
        => !BlockExternalImages
        || (!string.IsNullOrWhiteSpace(senderAddress)
            && TrustedImageSenders.Contains(senderAddress.Trim(), StringComparer.OrdinalIgnoreCase));

    /// <summary>Automatically load external images for this sender from now on; null = for all senders.</summary>
    public void TrustImages(string? senderAddress)
    {
        if (senderAddress == null)
        {
            BlockExternalImages = false;
        }
        else if (!TrustedImageSenders.Contains(senderAddress.Trim(), StringComparer.OrdinalIgnoreCase))
        {
            TrustedImageSenders.Add(senderAddress.Trim());
        }
    }

    /// <summary>"#RRGGBB".</summary>
    public string UnreadBarColor { get; set; } = string.Empty;
    public MailListOptions MailList { get; set; } = new();
    public bool ShowConversations { get; set; }
    public CategoryDisplay CategoryDisplay { get; set; }
    public UnreadMarker UnreadMarker { get; set; }

    /// <summary>Unread messages get a bar - unless the marker is bold only, see <see cref="ShowsUnreadBold"/>.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool ShowsUnreadBar => UnreadMarker != UnreadMarker.Bold;

    [System.Text.Json.Serialization.JsonIgnore]
    public bool ShowsUnreadBold => UnreadMarker != UnreadMarker.Bar;

    /// <summary>Snooze options in minutes.</summary>
    public List<int> SnoozeMinutes { get; set; }
    public bool EmptyTrashOnExit { get; set; }
    public bool ShowEmptyLocalMailFolders { get; set; }
    public bool DesktopNotification { get; set; } = true;
    public bool PlaySound { get; set; } = true;
    public bool AutoSignature { get; set; }
    public bool AutoSalutation { get; set; } = true;
    public bool AutoEmoji { get; set; } = true;

    public bool SpellAutoDetect { get; set; } = true;
    /// <summary>Further languages spelling checks against (e.g. "fr-FR").</summary>
    public List<string> SpellExtraLanguages { get; set; } = new();
    public bool HideFirstSteps { get; set; }
    public bool AppointmentReminders { get; set; } = true;
    public bool TaskReminders { get; set; } = true;
    public bool ConfirmPermanentDelete { get; set; } = true;

    /// <summary>Index the contents of attachments - good for full-text search, more work on import; changes take effect on the next import.</summary>
    public bool IndexAttachments { get; set; } = true;

    /// <summary>Full-text search includes words in the contents of attachments (if they were indexed).</summary>
    public bool SearchAttachments { get; set; } = true;
    public MailSearchScope MailSearchScope { get; set; }
    /// <summary>What a mail search looks at; sender, recipients, subject, body text and attachments together are
    /// stored as <see cref="MailSearchField.All"/>.</summary>
    public MailSearchField MailSearchFields
    {
        get => _mailSearchFields;
        // Picking every single field is folded into All, so that selection is always stored as All
        // and never as the combined flags.
        set => _mailSearchFields = value == (MailSearchField.From | MailSearchField.To | MailSearchField.Subject | MailSearchField.Body | MailSearchField.Attachments)
            ? MailSearchField.All
            : value;
    }
    public ItemSearchScope CalendarSearchScope { get; set; } = ItemSearchScope.All;
    public ItemSearchScope ContactsSearchScope { get; set; }
    public ItemSearchScope TasksSearchScope { get; set; }
    public ItemSearchScope NotesSearchScope { get; set; }
    /// <summary>Also look at deleted messages in the search.</summary>
    public bool SearchIncludeDeleted { get; set; }
    /// <summary>What double-clicking an attachment does.</summary>
    public AttachmentOpenMode AttachmentOpen { get; set; }

    /// <summary>
    /// Starts as All so new options search every field.
    /// </summary>
    private MailSearchField _mailSearchFields = MailSearchField.All;

    /// <summary>Fields a search looks at per domain.</summary>
    public int CalendarSearchFields { get; set; }
    public int ContactsSearchFields { get; set; }
    public int TasksSearchFields { get; set; }
    public int NotesSearchFields { get; set; }

    public bool CalendarShowAllFolders { get; set; }
    public bool TasksShowAllFolders { get; set; }
    public bool ContactsShowAllFolders { get; set; }
    public bool TasksShowCompleted { get; set; }

    /// <summary>Search terms used before, newest first (see <see cref="AddSearchHistory"/>).</summary>
    public List<string> SearchHistory { get; set; } = new();

    /// <summary>Number of entries kept as history.</summary>
    public const int MaxSearchHistory = 20;

    /// <summary>Puts a search term at the front of the history, capped at <see cref="MaxSearchHistory"/>; false if nothing changed.</summary>
    public bool AddSearchHistory(string? text)
    {
        text = text?.Trim();
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }
        // Repeating the newest term exactly leaves the list untouched and reports false; a casing
        // change still moves it to the front.
        if (SearchHistory.Count > 0 && SearchHistory[0] == text)
        {
            return false;
        }
        // Older copies differing only in case are dropped, so each term appears once, in the
        // casing last used.
        SearchHistory.RemoveAll(s => string.Equals(s, text, StringComparison.OrdinalIgnoreCase));
        SearchHistory.Insert(0, text);
        if (SearchHistory.Count > MaxSearchHistory)
        {
            // Trims the oldest entries beyond 20; only one can overflow per call but the range
            // handles larger lists too.
            SearchHistory.RemoveRange(MaxSearchHistory, SearchHistory.Count - MaxSearchHistory);
        }
        return true;
    }

    /// <summary>Character count up to which <see cref="MatchingSearchHistory"/> offers all entries, not only matching ones.</summary>
    public const int SearchHistoryFilterLength = 2;

    /// <summary>Entries offered for <paramref name="typed"/> - all once at most <see cref="SearchHistoryFilterLength"/> chars typed, otherwise only those matching every entered word.</summary>
    public List<string> MatchingSearchHistory(string? typed)
        => SearchHistory.Where(s => SearchHistoryMatches(typed, s)).ToList();

    /// <summary>Whether a history entry fits the input - all entries at most <see cref="SearchHistoryFilterLength"/> chars entered, otherwise all entered words (not case-sensitive).</summary>
    public static bool SearchHistoryMatches(string? typed, string entry)
    {
        typed = typed?.Trim() ?? string.Empty;
        // Up to 2 typed characters (after trimming) match every entry, including empty ones.
        if (typed.Length <= SearchHistoryFilterLength)
        {
            return true;
        }
        // Splitting on null cuts at any whitespace; each word must occur somewhere in the entry,
        // in any order and ignoring case.
        return !string.IsNullOrEmpty(entry)
            && typed.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)
                .All(w => entry.Contains(w, StringComparison.CurrentCultureIgnoreCase));
    }
    public int WorkDayStartHour { get; set; } = 8;
    public int WorkDayEndHour { get; set; } = 17;
    public DayOfWeek FirstDayOfWeek { get; set; } = DayOfWeek.Monday;
    public List<DayOfWeek> WorkDays { get; set; } = new()
    {
        DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday
    };

    public List<WeeklyHours> WorkHours { get; set; }
    public List<string> MailboxOrder { get; set; } = new();
    /// <summary>Custom order of the favorites (account keys); empty = order of the mailbox tree.</summary>
    public List<string> FavoriteOrder { get; set; } = new();
    /// <summary>Expanded mail folders (folder IDs).</summary>
    public List<string> ExpandedMailFolders { get; set; } = new();
    /// <summary>Collapsed mail folders (folder IDs).</summary>
    public List<string> CollapsedMailFolders { get; set; } = new();

    public int DefaultReminderMinutes { get; set; } = 15;
    /// <summary>Default duration of a new appointment.</summary>
    public int DefaultAppointmentMinutes { get; set; } = 30;
    public int CalendarSlotMinutes { get; set; } = 30;
    public MeetingSuggestionOptions MeetingSuggestions { get; set; } = new();
    /// <summary>Saved meeting logins per provider id.</summary>
    public Dictionary<string, string> MeetingLogins { get; set; } = new();

    /// <summary>The customizable keyboard shortcuts: command id to key combination (e.g. "Del", "Strg+Shift+N"); missing
    /// ids keep their default ones.</summary>
    public Dictionary<string, string> Shortcuts { get; set; } = new();

    /// <summary>The keyboard map built from the customized <see cref="Shortcuts"/> - defaults where not customized.</summary>
    public ShortcutMap BuildShortcuts() => new(Shortcuts);

    public string LicenseServerUrl { get; set; } = string.Empty;
    public string BookingServerUrl { get; set; } = string.Empty;
    public static Task<AppOptions> LoadAsync(IMailStore store) => store.GetSettingAsync<AppOptions>("options");

    public Task SaveAsync(IMailStore store) => store.SetSettingAsync("options", this);
}
