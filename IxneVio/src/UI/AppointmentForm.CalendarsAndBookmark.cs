/*
 * Fills the appointment form's calendar picker and inserts named bookmarks into the HTML body.
 * LoadCalendarsAsync reads all accounts and calendar folders, then wraps each listed folder in a
 * CalendarChoice that pairs it with a display text and a Microsoft 365 flag. It passes the event's
 * current calendar to FillCalendars and sets _remote from the event's own account. InsertBookmark
 * works only in HTML mode, asks for a name, and inserts the snippet built by
 * ComposeInsertions.Bookmark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.MailClient.Compose;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.UI
{
    /// <summary>
    /// Termin eines Ordners des Typs Calendar.
    /// </summary>
    public partial class AppointmentForm : Form
    {
        /// <summary>Die Vorgabewerte in Minuten vor Beginn.</summary>
        private static readonly int?[] ReminderPresets =
        {
            null, 0, 5, 10, 15, 30, 60, 120, 240, 720, 1440, 2880, 10080
        };

        /// <summary>
        /// Laedt die beschreibbaren Kalender aller Konten in die Auswahl,
        /// sortiert nach Konto, Postfach, Standardkalender, Ebene und Name.
        /// </summary>
        private async Task LoadCalendarsAsync()
        {
            List<MailAccount> accounts = await _host.Session.Accounts.GetAllAsync();
            // Account lookups below go through this map, and ToDictionary throws if two accounts
            // share an Id.
            Dictionary<string, MailAccount> byId = accounts.ToDictionary(a => a.Id);
            List<FolderItem> folders = await _host.Session.Items.GetFoldersAsync(FolderKind.Calendar);

            _calendarChoices.Clear();
            // Read-only folders are dropped, except the one already holding the event, so an
            // existing appointment keeps its calendar in the list. Folders of unknown accounts
            // sort last through int.MaxValue. Within an account, the order is: empty Mailbox
            // first, then the default calendar, then top-level folders, then by name.
            IEnumerable<FolderItem> ordered = folders
                .Where(f => !f.ReadOnly || f.Id == _event.FolderId)
                .OrderBy(f => byId.TryGetValue(f.AccountId, out MailAccount a) ? a.SortOrder : int.MaxValue)
                .ThenBy(f => f.Mailbox.Length != 0 ? 1 : 0)
                .ThenBy(f => !f.IsDefault ? 1 : 0)
                .ThenBy(f => f.ParentId != null ? 1 : 0)
                .ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase);
            foreach (FolderItem folder in ordered)
            {
                byId.TryGetValue(folder.AccountId, out MailAccount account);
                string accountName = account?.DisplayName ?? L.T("Unbekanntes Konto");
                _calendarChoices.Add(new CalendarChoice(
                    folder,
                    folder.Name + " (" + accountName + ")",
                    account != null && account.Kind == AccountKind.Microsoft365));
            }

            // Only a new appointment with no visible calendar starts with every calendar selected.
            chkAllCalendars.Checked = _isNew && !_calendarChoices.Any(c => c.Folder.IsVisible);
            // FirstOrDefault passes null when the event's folder is not in the list.
            FillCalendars(_calendarChoices.FirstOrDefault(c => c.Folder.Id == _event.FolderId));

            byId.TryGetValue(_event.AccountId, out MailAccount eventAccount);
            // The account comes from the event itself, not from the selected folder, and an
            // unknown account gives false.
            _remote = eventAccount != null && eventAccount.Kind == AccountKind.Microsoft365;
        }

        /// <summary>Fuegt an der Schreibmarke eine benannte Textmarke ein.</summary>
        private async void InsertBookmark()
        {
            if (!RequireHtml())
                return;

            string name = PromptForText(L.T("Textmarke"), L.T("Name der Textmarke:"), string.Empty);
            if (string.IsNullOrWhiteSpace(name))
                return;

            // A null snippet ends the method with nothing inserted and no hint shown.
            string snippet = ComposeInsertions.Bookmark(name, out string anchor);
            if (snippet == null)
                return;

            await InsertSnippetAsync(snippet);
            // The hint shows the anchor returned by Bookmark, not the name that was typed.
            ShowHint(L.T("Textmarke eingefügt. Ein Link auf \"#{0}\" springt hierher.", anchor));
        }

        /// <summary>Eine Auswahlzeile: Ordner und ihre Anzeige.</summary>
        private sealed class CalendarChoice
        {
            public CalendarChoice(FolderItem folder, string text, Boolean remote)
            {
                Folder = folder;
                Text = text;
                Remote = remote;
            }

            /// <summary>Der Kalender.</summary>
            public FolderItem Folder { get; }

            /// <summary>Die Anzeige in der Auswahl.</summary>
            public String Text { get; }

            /// <summary>Ob der Kalender auf einem Anbieter liegt.</summary>
            public Boolean Remote { get; }

            /// <summary>
            /// List controls with no display member show ToString, so this gives the visible row
            /// text.
            /// </summary>
            public override String ToString()
            {
                return Text;
            }
        }
    }
}
