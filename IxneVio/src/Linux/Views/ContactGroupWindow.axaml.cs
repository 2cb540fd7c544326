/*
 * Implements the editor window for a contact group: a group name plus an editable, sortable list
 * of member addresses, saved to and deleted from the profile session's item store. The members are
 * held in _members, and FillMembers re-sorts that list and rebuilds the on-screen list after every
 * change. Unsaved changes are detected by comparing a text snapshot taken at load and after each
 * successful save. Closing is guarded: unless a close was confirmed or nothing changed, the user
 * is asked to save, discard or cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using MimeKit;
using L = WelnoTix.Localization.L;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// Edit window for a contact group (distribution list): a name plus a member list with the
/// surrounding window chrome.
public partial class ContactGroupWindow : Window
{
    /// <summary>
    /// Null only when the parameterless constructor was used; Session then throws and UpdateTitle
    /// does nothing.
    /// </summary>
    private readonly ProfileSession? _session;
    private readonly ContactItem _group = new();
    private List<AddressInfo> _members = [];
    private bool _isNew;
    private bool _closeConfirmed;
    private bool _saving;
    /// 0 = Name, 1 = Address.
    private int _sortColumn;
    private bool _sortDescending;
    private string _snapshot = string.Empty;

    public ContactGroupWindow()
    {
        InitializeComponent();
    }

    public ContactGroupWindow(ProfileSession session, ContactItem group, bool isNew)
        : this()
    {
        _session = session;
        _group = group;
        // Forced on here and again on save, whatever the caller passed in.
        _group.IsGroup = true;
        _isNew = isNew;

        UiText.Apply(this);

        NameBox.Text = group.DisplayName;
        _members = group.Members.ToList();
        FillMembers();
        // FillMembers has already called UpdateTitle, but with an empty snapshot, so the title is
        // refreshed again once the baseline exists.
        _snapshot = Snapshot();
        UpdateTitle();
        UpdateButtons();

        SaveButton.Click += async (_, _) => await SaveCloseAsync();
        AddMembersButton.Click += async (_, _) => await AddFromContactsAsync();
        AddNewButton.Click += async (_, _) => await AddNewAsync();
        RemoveButton.Click += (_, _) => RemoveSelected();
        DeleteButton.Click += async (_, _) => await DeleteAsync();
        MailButton.Click += async (_, _) => await MailAsync();
        SortNameButton.Click += (_, _) => SortBy(0);
        SortEmailButton.Click += (_, _) => SortBy(1);
        NameBox.TextChanged += (_, _) => UpdateTitle();
        MemberList.SelectionChanged += (_, _) => UpdateButtons();

        // Delete in the list removes the selected members and is marked handled so the key goes no
        // further.
        MemberList.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Delete)
            {
                e.Handled = true;
                RemoveSelected();
            }
        };

        KeyDown += async (_, e) =>
        {
            // Save and close only for S with exactly the PlatformKeys.Command modifier; Escape
            // goes through Close and so through the unsaved-changes prompt.
            if (e.Key == Key.S && e.KeyModifiers == PlatformKeys.Command)
            {
                e.Handled = true;
                await SaveCloseAsync();
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
        };

        Closing += OnClosing;
        Opened += (_, _) => NameBox.Focus();
    }

    private ProfileSession Session => _session ?? throw new InvalidOperationException();

    /// The item ID of the group being edited.
    public string GroupId => _group.Id;

    /// Opens this group in an existing editor, or in a new one if that group isn't shown yet.
    public static void ShowExisting(Window? owner, ProfileSession session, ContactItem group)
    {
        // Matches an open editor by item ID, so a second request for the same group restores and
        // focuses it instead of opening a duplicate.
        var open = ContactWindow.OpenWindows().OfType<ContactGroupWindow>()
            .FirstOrDefault(w => w.GroupId == group.Id);
        if (open is not null)
        {
            if (open.WindowState == WindowState.Minimized)
            {
                open.WindowState = WindowState.Normal;
            }
            open.Activate();
            return;
        }
        // The new editor is handed the result of ContactWindow.Clone rather than the caller's
        // group object.
        new ContactGroupWindow(session, ContactWindow.Clone(group), false).Show(owner);
    }

    private void FillMembers()
    {
        // Culture-aware and case-insensitive, so "anna" and "Anna" sort together.
        var byDisplay = StringComparer.Create(System.Globalization.CultureInfo.CurrentCulture, true);
        Func<AddressInfo, string> key = _sortColumn == 1 ? a => a.Address : a => a.Display;
        // Sorts _members itself, not only the view, so the stored order follows the chosen column.
        _members = (_sortDescending ? _members.OrderByDescending(key, byDisplay) : _members.OrderBy(key, byDisplay)).ToList();

        MemberList.ItemsSource = _members.Select(m => new GroupMemberEntry(m)).ToList();
        CountText.Text = _members.Count == 1 ? L.T("1 Mitglied") : L.T("{0} Mitglieder", _members.Count);
        SortNameButton.Content = L.T("Name") + (_sortColumn == 0 ? _sortDescending ? "  ▼" : "  ▲" : string.Empty);
        SortEmailButton.Content = L.T("E-Mail") + (_sortColumn == 1 ? _sortDescending ? "  ▼" : "  ▲" : string.Empty);
        // Rebuilding ItemsSource clears the selection, so the remove button state is refreshed
        // here.
        UpdateButtons();
        UpdateTitle();
    }

    private void SortBy(int column)
    {
        // Clicking the active column flips the direction; another column starts ascending, e.g.
        // Name ascending, then Name descending, then E-Mail ascending.
        if (column == _sortColumn)
        {
            _sortDescending = !_sortDescending;
        }
        else
        {
            _sortColumn = column;
            _sortDescending = false;
        }
        FillMembers();
    }

    /// Adds the addresses to the member list (no duplicates), then re-sorts.
    private void AddMembers(IEnumerable<AddressInfo> add)
    {
        var existing = new HashSet<string>(_members.Select(m => m.Address.Trim()), StringComparer.OrdinalIgnoreCase);
        var added = 0;
        foreach (var a in add)
        {
            if (!string.IsNullOrWhiteSpace(a.Address) && existing.Add(a.Address.Trim()))
            {
                _members.Add(new AddressInfo(a.Name.Trim(), a.Address.Trim()));
                added++;
            }
        }
        // Nothing is redrawn when every address was blank or already present.
        if (added > 0)
        {
            FillMembers();
        }
    }

    private async Task AddFromContactsAsync()
    {
        var picked = await new AddressBookWindow(Session, L.T("Mitglieder aus den Kontakten hinzufügen")).ShowDialog<List<AddressInfo>?>(this);
        if (picked is not null)
        {
            AddMembers(picked);
        }
    }

    private async Task AddNewAsync()
    {
        var input = await Dialogs.InputAsync(this, L.T("Neues Mitglied"), L.T("Name und E-Mail-Adresse, z. B. „Max Muster <max@example.com>“:"));
        if (string.IsNullOrWhiteSpace(input))
        {
            return;
        }

        // Accepts both forms: "Max Muster <max@example.com>" as well as a bare address.
        var parsed = new List<AddressInfo>();
        // A parse that fails, or yields no mailboxes, leaves parsed empty and falls through to the
        // invalid-address message.
        if (InternetAddressList.TryParse(input, out var list))
        {
            foreach (var mb in list.Mailboxes)
            {
                parsed.Add(new AddressInfo(mb.Name ?? string.Empty, mb.Address));
            }
        }

        // Any mailbox without '@' rejects the whole input, so nothing is added partially.
        if (parsed.Count == 0 || parsed.Any(a => !a.Address.Contains('@')))
        {
            await Dialogs.InfoAsync(this, L.T("Neues Mitglied"), L.T("„{0}“ ist keine gültige E-Mail-Adresse.", input.Trim()));
            return;
        }

        AddMembers(parsed);
    }

    private void RemoveSelected()
    {
        // Maps the selected rows back to their AddressInfo values and removes those entries from
        // _members.
        var selected = MemberList.SelectedItems?.OfType<GroupMemberEntry>().Select(e => e.Info).ToHashSet();
        if (selected is null || selected.Count == 0)
        {
            return;
        }
        _members.RemoveAll(selected.Contains);
        FillMembers();
    }

    private void UpdateButtons()
    {
        RemoveButton.IsEnabled = (MemberList.SelectedItems?.Count ?? 0) > 0;
    }

    private string Snapshot()
    {
        // The name and the members are joined with the ASCII unit and record separator characters;
        // members are ordered ordinally, so resorting the list alone never makes the window dirty.
        return (NameBox.Text ?? string.Empty).Trim() + "\x1f" +
            string.Join("\x1e", _members.Select(m => m.Name + "<" + m.Address + ">").Order(StringComparer.Ordinal));
    }

    private bool IsDirty => _snapshot.Length > 0 && Snapshot() != _snapshot;

    private void UpdateTitle()
    {
        if (_session is null)
        {
            return;
        }
        var name = (NameBox.Text ?? string.Empty).Trim();
        // Shows " *" while the name or members differ from the last saved snapshot.
        Title = (name.Length == 0 ? L.T("Neue Kontaktgruppe") : name) + (IsDirty ? " *" : string.Empty) + L.T(" – Kontaktgruppe");
    }

    private async Task<bool> SaveAsync()
    {
        // Blocks a second save while one is running, e.g. repeated Ctrl+S; returning false keeps
        // SaveCloseAsync from closing.
        if (_saving)
        {
            return false;
        }

        var name = (NameBox.Text ?? string.Empty).Trim();
        if (name.Length == 0)
        {
            await Dialogs.InfoAsync(this, L.T("Kontaktgruppe"), L.T("Bitte einen Namen für die Gruppe eingeben."));
            NameBox.Focus();
            return false;
        }

        _saving = true;
        try
        {
            _group.IsGroup = true;
            _group.DisplayName = name;
            _group.Members = _members.ToList();
            await Session.Items.SaveContactAsync(_group);
            _isNew = false;
            // Set only after the store accepted the save; on failure the old snapshot stays and
            // the window remains dirty.
            _snapshot = Snapshot();
            UpdateTitle();
            return true;
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Kontaktgruppe speichern"), ex);
            return false;
        }
        finally
        {
            _saving = false;
        }
    }

    private async Task SaveCloseAsync()
    {
        if (await SaveAsync())
        {
            CloseConfirmed();
        }
    }

    private async Task DeleteAsync()
    {
        // A group that was never saved is just closed, without confirmation and without the
        // unsaved-changes prompt.
        if (_isNew)
        {
            CloseConfirmed();
            return;
        }
        if (!await Dialogs.ConfirmAsync(this, L.T("Gruppe löschen"), L.T("Die Kontaktgruppe „{0}“ löschen? Die Kontakte selbst bleiben erhalten.", _group.FileAs)))
        {
            return;
        }
        try
        {
            await Session.Items.DeleteContactAsync(_group);
            CloseConfirmed();
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Kontaktgruppe löschen"), ex);
        }
    }

    private async Task MailAsync()
    {
        // Only members containing '@' are passed to the compose window.
        var addresses = _members.Where(m => m.Address.Contains('@')).ToList();
        if (addresses.Count == 0)
        {
            await Dialogs.InfoAsync(this, L.T("E-Mail an Gruppe"), L.T("Die Gruppe hat keine Mitglieder."));
            return;
        }
        try
        {
            await ComposeWindow.NewAsync(this, Session, addresses);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("E-Mail an Gruppe"), ex);
        }
    }

    private void CloseConfirmed()
    {
        // The flag lets OnClosing pass without asking again.
        _closeConfirmed = true;
        Close();
    }

    private async void OnClosing(object? sender, WindowClosingEventArgs e)
    {
        if (_closeConfirmed || !IsDirty)
        {
            return;
        }

        // Cancel must be set before the first await, because the closing event is finished once
        // the handler yields.
        e.Cancel = true;
        var choice = await new DialogWindow(L.T("Kontaktgruppe"), L.T("Möchten Sie die Änderungen an dieser Kontaktgruppe speichern?"), [L.T("Ja"), L.T("Nein"), L.T("Abbrechen")]).ShowDialog<int>(this);
        // && binds tighter than ||: Yes (0) closes only if the save succeeded, No (1) closes and
        // discards, and Cancel or any other value keeps the window open.
        if (choice == 0 && await SaveAsync() || choice == 1)
        {
            CloseConfirmed();
        }
    }
}
