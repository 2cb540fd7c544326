/*
 * Shows a contact picker window and, when it closes, returns the selected contacts as a list of
 * addresses, or null on cancel. The constructor wires the events. Typing in the search box
 * restarts a debounce timer whose tick reloads the list. Changing the folder reloads at once.
 * Opening the window fills the folder box with an "all contacts" entry followed by the profile's
 * contact folders. The OK button and a double tap both close the window with the recipients of the
 * current selection.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Services;

using WelnoTix.MailClient.IxneVio.Linux.ViewModels;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class AddressBookWindow : Window
{
    /// <summary>
    /// Wait time after the last keystroke before a search runs.
    /// </summary>
    private readonly DispatcherTimer _searchTimer = new() { Interval = System.TimeSpan.FromMilliseconds(250) };
    private readonly ProfileSession? _session;
    private List<FolderItem> _folders = [];

    public AddressBookWindow()
    {
        InitializeComponent();
    }

    public AddressBookWindow(ProfileSession session, string title) : this(session)
    {
        Title = title;
    }

    public AddressBookWindow(ProfileSession? session) : this()
    {
        _session = session;
        UiText.Apply(this);
        _searchTimer.Tick += async (_, _) =>
        {
            // Stopping first makes each pause in typing trigger one load rather than a repeating
            // reload.
            _searchTimer.Stop();
            await LoadAsync();
        };
        SearchBox.TextChanged += (_, _) =>
        {
            // Restarting on every change pushes the load 250 ms past the latest keystroke.
            _searchTimer.Stop();
            _searchTimer.Start();
        };
        FolderBox.SelectionChanged += async (_, _) => await LoadAsync();
        ContactList.SelectionChanged += (_, _) => CountText.Text = L.T("{0} ausgewählt", ContactList.SelectedItems?.Count ?? 0);
        ContactList.DoubleTapped += (_, _) => Close(Result());
        OkButton.Click += (_, _) => Close(Result());
        CancelButton.Click += (_, _) => Close(null);
        Opened += async (_, _) =>
        {
            List<FolderItem> folders = session is null
                ? new List<FolderItem>()
                : await session.Items.GetFoldersAsync(Model.FolderKind.Contacts);
            _folders = folders;
            // Index 0 is the "all contacts" entry, so folder i sits at index i+1. LoadAsync
            // subtracts one to undo this.
            FolderBox.ItemsSource = _folders.Select(f => f.Name).Prepend(L.T("Alle Kontakte")).ToList();
            FolderBox.SelectedIndex = 0;
            SearchBox.Focus();
        };
    }

    private List<AddressInfo> Result() =>
        ContactRules.Recipients(ContactList.SelectedItems?.OfType<ContactEntry>().Select(e => e.Contact)
            ?? Enumerable.Empty<ContactItem>());

    private async Task LoadAsync()
    {
        // Without a session, as with the parameterless constructor, the list stays unfilled.
        if (_session is null) return;
        string search = (SearchBox.Text ?? string.Empty).Trim();
        int folderIndex = FolderBox.SelectedIndex;
        List<ContactItem> contacts;
        // For example, index 3 maps to _folders[2]. The bounds check skips a selection that has no
        // matching folder.
        if (folderIndex > 0 && folderIndex - 1 < _folders.Count)
        {
            contacts = await _session.Items.GetContactsAsync(_folders[folderIndex - 1].Id,
                search.Length > 0 ? search : null);
        }
        else if (search.Length > 0)
        {
            // A search across all folders returns at most 500 contacts.
            contacts = await _session.Items.SearchContactsAsync(search, 500);
        }
        else
        {
            contacts = [];
            // With no search text, the contacts of each folder are fetched in turn and merged.
            foreach (FolderItem folder in _folders)
                contacts.AddRange(await _session.Items.GetContactsAsync(folder.Id));
        }

        // Drops groups without members and contacts with an empty primary email, then sorts by
        // FileAs ignoring case.
        ContactList.ItemsSource = contacts
            .Where(c => c.IsGroup ? c.Members.Count > 0 : c.PrimaryEmail.Length > 0)
            .OrderBy(c => c.FileAs, StringComparer.CurrentCultureIgnoreCase)
            .Select(c => new ContactEntry(c, null))
            .ToList();
    }
}
