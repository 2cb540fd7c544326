/*
 * Builds the list of calendars an appointment can be saved to, and inserts bookmark anchors into
 * the HTML description. LoadCalendarsAsync reads accounts and calendar folders, filters and sorts
 * them into _calendarChoices, passes the event's current folder to FillCalendars and sets _remote.
 * BookmarkAsync asks for a name and inserts the snippet built from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelnoTix.Localization;
using WelnoTix.MailClient.Compose;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Editor window for appointments and meetings.</summary>
public partial class AppointmentWindow : Window
{
    /// <summary>
    /// Remote is true only for calendars of IMAP accounts; ToString supplies the label a list
    /// control displays.
    /// </summary>
    private sealed record CalendarChoice(FolderItem Folder, string Text, bool Remote)
    {
        public override string ToString() => Text;
    }

    private async Task LoadCalendarsAsync()
    {
        Dictionary<string, MailAccount> accounts = (await Session.Accounts.GetAllAsync()).ToDictionary(a => a.Id);

        _calendarChoices.Clear();
        // Read-only calendars are kept only if they already hold the event. Sorting goes by
        // account SortOrder (unknown accounts last), then empty Mailbox first, default folder,
        // top-level folder, and finally name.
        foreach (FolderItem folder in (await Session.Items.GetFoldersAsync(FolderKind.Calendar))
                 .Where(f => !f.ReadOnly || f.Id == _event.FolderId)
                 .OrderBy(f => accounts.TryGetValue(f.AccountId, out MailAccount? a) ? a.SortOrder : int.MaxValue)
                 .ThenBy(f => f.Mailbox.Length != 0 ? 1 : 0)
                 .ThenBy(f => f.IsDefault ? 0 : 1)
                 .ThenBy(f => f.ParentId is null ? 0 : 1)
                 .ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            accounts.TryGetValue(folder.AccountId, out MailAccount? account);
            _calendarChoices.Add(new CalendarChoice(folder,
                folder.Name + " (" + (account?.DisplayName ?? L.T("Unbekanntes Konto")) + ")",
                account?.Kind == AccountKind.Imap));
        }

        // For a new event, this is checked only when no calendar is marked visible, including when
        // the list is empty.
        AllCalendarsBox.IsChecked = _isNew && !_calendarChoices.Any(c => c.Folder.IsVisible);

        FillCalendars(_calendarChoices.FirstOrDefault(c => c.Folder.Id == _event.FolderId));
        // This follows the event's own account, not the calendar picked in the list.
        _remote = accounts.TryGetValue(_event.AccountId, out MailAccount? owner) && owner.Kind == AccountKind.Imap;
    }

    /// <summary>Asks for a name and inserts a bookmark anchor into the HTML description.</summary>
    private async Task BookmarkAsync()
    {
        if (!RequireHtml())
        {
            return;
        }
        string? name = await Dialogs.InputAsync(this, L.T("Textmarke"), L.T("Name der Textmarke:"), "");
        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }
        string? id = null;
        // Bookmark sets id; a null snippet ends the method without inserting anything or showing a
        // hint.
        string? snippet = ComposeInsertions.Bookmark(name, out id);
        if (snippet is null)
        {
            return;
        }
        await InsertSnippetAsync(snippet);
        ShowHint(L.T("Textmarke eingefügt. Ein Link auf \"#{0}\" springt hierher.", id));
    }
}
