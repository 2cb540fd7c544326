using System.Text.Json;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

    public sealed class CalendarCopySet
    {
        public CalendarCopySet(CalendarEvent before, List<CalendarEvent> copies, List<string> calendars)
        {
            Before = before;
            Copies = copies;
            Calendars = calendars;
        }

        /// <summary>Der Termin vor der Änderung.</summary>
        public CalendarEvent Before { get; }

        /// <summary>Die gefundenen Kopien.</summary>
        public List<CalendarEvent> Copies { get; }

        /// <summary>Die Kalender der Kopien, für die Frage.</summary>
        public List<string> Calendars { get; }

        /// <summary>Die Frage: „In <i>Kalendern</i> auch ändern?“.</summary>
        public string Question =>
            Copies.Count == 1
              ? L.T("Kopie in {0} auch ändern?", Join(Calendars))
              : L.T("Kopien in {0} auch ändern?", Join(Calendars));

        /// <summary>
        /// The calendar names are joined with a comma and a space, in the order they were found.
        /// </summary>
        private static string Join(List<string> names) =>
            string.Join(", ", names);
    }

    /// <summary>
    /// Termine, die in mehreren Kalendern stehen: So wie im Outlook. Die Kalender
    /// einer Kopie wählt man, wenn man die Termine beschafft; das eigentliche „Wo
    /// wird gesucht“ (Liste, Importieren, Booking) entscheidet die Seite.
    /// </summary>
    /// <remarks>
    /// Darum kennt
    /// <see cref="ProfileSession.SaveEventAsync"/> die Kopien nicht, und darum gehen
    /// sie hier über den <see cref="ItemService"/> und nicht über die Session.
    /// </remarks>
    public static class CalendarCopies
    {
        /// <summary>
        /// Ein Feld des Termins, das bei einer Änderung in die Kopien übernommen wird.
        /// </summary>
        private sealed record Field(
            Func<CalendarEvent, object?> Get, Action<CalendarEvent, object?> Set);

        /// <summary>
        /// Only these fields are compared and carried over; anything not listed here (reminders,
        /// folder, id) never moves from the edited event to a copy.
        /// </summary>
        private static readonly Field[] Fields =
        [
            new(e => e.Subject,          (e, v) => e.Subject          = (string)v!),
            new(e => e.Location,         (e, v) => e.Location         = (string)v!),
            new(e => e.BodyHtml,         (e, v) => e.BodyHtml         = (string)v!),
            new(e => e.StartUtc,         (e, v) => e.StartUtc         = (DateTime)v!),
            new(e => e.EndUtc,           (e, v) => e.EndUtc           = (DateTime)v!),
            new(e => e.AllDay,           (e, v) => e.AllDay           = (bool)v!),
            new(e => e.ShowAs,           (e, v) => e.ShowAs           = (ShowAs)v!),
            new(e => e.Importance,       (e, v) => e.Importance       = (Importance)v!),
            new(e => e.IsPrivate,        (e, v) => e.IsPrivate        = (bool)v!),
            new(e => e.Categories,           (e, v) => e.Categories           = Clone((List<string>?)v!)),
            new(e => e.Recurrence,           (e, v) => e.Recurrence           =
                v == null ? null : Clone((RecurrencePattern)v)),
            new(e => e.ExceptionDatesUtc,    (e, v) => e.ExceptionDatesUtc    = Clone((List<DateTime>?)v!)),
        ];

        /// <summary>Gleich, wenn sie auf der Platte gleich aussehen.</summary>
        private static bool Same(object? a, object? b) =>
            JsonSerializer.Serialize(a) == JsonSerializer.Serialize(b);

        /// <summary>
        /// A round trip through JSON gives the copy its own list or pattern, so a later change to
        /// the edited event does not show up in the copies through a shared reference.
        /// </summary>
        private static T Clone<T>(T value) =>
            JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value))!;

        /// <summary>
        /// Findet die Kopien des Termins in den beschreibbaren Kalendern. Kalender, die
        /// <see cref="FolderItem.ReadOnly">schreibgeschützt</see> sind, und erhaltene
        /// Einladungen (→ <see cref="CalendarEditing.IsReceivedInvitation"/>) bleiben außen vor.
        /// </summary>
        public static async Task<CalendarCopySet?> FindAsync(
            ProfileSession session, CalendarEvent edited)
        {
            // Der Termin, wie er eben noch war, und nicht, was der Benutzer daraus
            // gemacht hat.
            var before = await session.Store
                .GetAsync<CalendarEvent>(Collections.Events, edited.Id);
            // Occurrences, cancelled events and received invitations never get their copies
            // searched, so editing them never asks the question.
            if (before is null || before.IsOccurrence || before.IsCancelled ||
                CalendarEditing.IsReceivedInvitation(before))
                return null;

            // Trimmed once here and passed to IsCopyOf, so the subject is not trimmed again for
            // every candidate.
            var subject = before.Subject.Trim();
            // Only events with exactly the same StartUtc are loaded; IsCopyOf then narrows them
            // down by end, all-day flag and subject.
            var all     = await session.Store
                .QueryAsync<CalendarEvent>(Collections.Events, StoreQuery.By("StartUtc", before.StartUtc));
            var copies    = new List<CalendarEvent>();
            var calendars = new List<string>();
            var folders   = new Dictionary<string, FolderItem?>();

            foreach (var candidate in all)
            {
                if (!IsCopyOf(candidate, before, subject))
                    continue;
                // Each folder is loaded once per search and cached, including a null result, so
                // several copies in one calendar cost a single lookup.
                if (!folders.TryGetValue(candidate.FolderId, out var folder))
                    folder = folders[candidate.FolderId] =
                        await session.Store.GetAsync<FolderItem>(Collections.Folders, candidate.FolderId);
                // Copies in read-only folders, in missing folders or in folders that are not
                // calendars are dropped before they are counted or named.
                if (folder is null || folder.ReadOnly ||
                    folder.Kind != FolderKind.Calendar)
                    continue;
                copies.Add(candidate);

                var account = await session.Mail.GetAccountAsync(folder.AccountId);
                // The name shows as „Name“ and gets " (DisplayName)" only when the account has a
                // non-empty display name; equal names are listed once, even if they come from
                // several copies.
                var name    = "„" + folder.Name + "“" +
                              (account is { DisplayName.Length: > 0 } ? " (" + account.DisplayName + ")" : string.Empty);
                if (!calendars.Contains(name))
                    calendars.Add(name);
            }

            // Null when nothing was found, so callers never see an empty set.
            return copies.Count == 0 ? null : new CalendarCopySet(before, copies, calendars);
        }

        /// <summary>
        /// Ist der Termin eine Kopie?: Ein anderer Termin in einem anderen Kalender,
        /// zur gleichen Zeit, mit gleichem Titel, weder abgesagt noch eine erhaltene
        /// Einladung, und nur dann eine
        /// <see cref="CalendarEditing.IsLocalSeries">lokale Serie</see>, wenn das
        /// Original auch eine ist.
        /// </summary>
        public static bool IsCopyOf(CalendarEvent c, CalendarEvent original, string? trimmedSubject = null) =>
            c.Id != original.Id &&
            c.FolderId != original.FolderId &&
            c.StartUtc == original.StartUtc &&
            c.EndUtc == original.EndUtc &&
            c.AllDay == original.AllDay &&
            !c.IsCancelled && !c.IsOccurrence &&
            !CalendarEditing.IsReceivedInvitation(c) &&
            CalendarEditing.IsLocalSeries(c) == CalendarEditing.IsLocalSeries(original) &&
            string.Equals(c.Subject.Trim(), trimmedSubject ?? original.Subject.Trim(), StringComparison.Ordinal);

        /// <summary>Hat irgendetwas davon an der Bearbeitung geändert?</summary>
        public static bool HasChanges(CalendarCopySet set, CalendarEvent after) =>
            Fields.Any(f => !Same(f.Get(set.Before), f.Get(after)));

        /// <summary>
        /// Ändert die eine Kopie so, wie die Bearbeitung den Termin geändert hat:
        /// Nur die geänderten Felder werden übernommen.
        /// <para>Wird der Termin dabei verschoben, werden das Ausblenden und das
        /// Zurückstellen der Erinnerung an der Kopie aufgehoben.</para>
        /// </summary>
        public static bool ApplyChanges(CalendarEvent before, CalendarEvent after, CalendarEvent copy)
        {
            // Nur die Felder, die die Bearbeitung geändert hat.
            var changed = Fields.Where(f => !Same(f.Get(before), f.Get(after))).ToList();
            // Without a changed field the copy is left alone, and false tells the caller that
            // there is nothing to save.
            if (changed.Count == 0)
                return false;

            // Compared against the copy, not against before: a copy already at the new start is
            // not treated as moved, so its dismissed or snoozed reminder stays as it is.
            var moved = copy.StartUtc != after.StartUtc || copy.AllDay != after.AllDay;
            foreach (var f in changed)
                f.Set(copy, f.Get(after));

            if (moved)
            {
                copy.ReminderDismissedUntilUtc = null;
                copy.SnoozedUntilUtc           = null;
            }
            return true;
        }

        /// <summary>
        /// Schreibt die Änderungen in die Kopien.
        /// Die Kopien sind kein Gegenstand des Speicherns (→ <see cref="SaveAsync"/>).
        /// </summary>
        public static async Task ApplyAsync(
            ProfileSession session, CalendarCopySet set, CalendarEvent after)
        {
            foreach (var item in set.Copies)
            {
                // Each copy is read again from the store, so changes made since the search are
                // kept; a copy deleted in the meantime is skipped.
                var copy = await session.Store.GetAsync<CalendarEvent>(Collections.Events, item.Id);
                // A copy is saved only when ApplyChanges reports a change, and with notify off.
                if (copy is not null && ApplyChanges(set.Before, after, copy))
                    await session.Items.SaveEventAsync(copy);
            }
        }

        /// <summary>
        /// Speichert den bearbeiteten Termin: Vorher werden seine Kopien gesucht, und
        /// man wird gefragt, ob sie mit geändert werden sollen. Nach dem Speichern
        /// folgen die Kopien dann den Änderungen.
        /// </summary>
        public static async Task SaveAsync(
            ProfileSession session, CalendarEvent ev,
            Func<string, Task<bool>> ask, Func<Task> save)
        {
            // The copies are searched with ev, but FindAsync loads the stored version by its id as
            // the state before the edit.
            var copies = await FindAsync(session, ev);
            // Die Frage steht nur da, wo es Kopien gibt und sich etwas geändert hat.
            var update = copies is not null && HasChanges(copies, ev) && await ask(copies.Question);
            // The answer is collected before saving because FindAsync reads the stored event as
            // "before"; once save has run, the store holds the edited version and no copies or
            // changes would be found.
            await save();
            if (update)
                await ApplyAsync(session, copies!, ev);
        }
    }

    /// <summary>
    /// Die Fragen gehören der Seite, die sie zeigt. Sie alle antworten
    /// erst, wenn der Benutzer gewählt hat, und <see cref="CalendarCopies.IsCopyOf"/>
    /// entscheidet vorher, ob sie überhaupt zu stellen sind.
    /// </summary>
    public sealed class CalendarCopyQuestions
    {
        /// <summary>Eine Meldung ohne Antwort, etwa die über die nachgezogenen Kopien.</summary>
        public required Func<string, Task> InfoAsync { get; init; }

        /// <summary>Ja oder Nein, und der andere Knopf wie abzubrechen.</summary>
        public required Func<string, bool, Task<bool>> ConfirmAsync { get; init; }

        /// <summary>Die ganze Serie oder nur dieser Termin? Abbrechen ist der dritte.</summary>
        public required Func<string, Task<bool?>> AskWholeSeriesAsync { get; init; }
    }
