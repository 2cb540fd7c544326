/*
 * Builds the contacts module: a folder tree of accounts and their contact folders, a sorted
 * contact list shown either as cards or as a table, and a detail card for a single selected
 * contact. LoadFoldersAsync fills _folders and settles _selectedKey. LoadContactsAsync then fills
 * _entries and hands over to Populate, which rebinds the active list, restores the selection,
 * shades the letter bar and ends in ShowCard. SetViewMode and SortBy only re-sort the existing
 * _entries and repopulate without reloading. All of these share _entries, _selectedKey,
 * _cardsMode, _sortColumn, _sortDescending and _search.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using FluentIcons.Common;

using WelnoTix.MailClient.IxneVio.Linux.ViewModels;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class ContactsView : UserControl, IModuleView
{
    /// <summary>Baut die Ordnerliste: „Alle Kontakte“ und je Konto mit sichtbaren Kontaktordnern dessen Ordnerbaum.</summary>
    private async Task LoadFoldersAsync()
    {
        List<MailAccount> accounts = await Session.Accounts.GetAllAsync();
        // The sorted account order decides the order of the account groups in the folder list.
        _accounts = PimFolders.SortAccounts(accounts);
        _contactFolders = await Session.Items.GetFoldersAsync(FolderKind.Contacts);
        // Categories are cached here so that ContactEntry and the card's category dots can use
        // them.
        _categories = await Session.Items.GetCategoriesAsync();

        // The list is rebuilt from scratch on every call, and the "all contacts" entry with AllKey
        // is always added first.
        _folders.Clear();
        _folders.Add(new PimFolderEntry(AllKey, L.T("Alle Kontakte"), Symbol.Person, null, false));
        foreach (MailAccount account in _accounts)
        {
            List<FolderItem> accountFolders = _contactFolders.Where(f => f.AccountId == account.Id).ToList();
            // With ContactsShowAllFolders set, hidden folders are shown too. accountFolders stays
            // unfiltered, so the default-folder check below still sees every folder of the
            // account.
            IEnumerable<FolderItem> visible = accountFolders.Where(f => _options.ContactsShowAllFolders || f.IsVisible);
            List<FolderItem> roots = visible.ToList();
            // An account with no visible contact folder gets no group at all.
            if (roots.Count == 0)
            {
                continue;
            }

            // The group key is "a:" plus the account id. Exchange EWS accounts get the globe icon,
            // all others the person icon.
            PimFolderEntry group = new("a:" + account.Id, account.DisplayName, account.Kind == AccountKind.ExchangeEws ? Symbol.Globe : Symbol.Person, null, true);
            Dictionary<string, PimFolderEntry> byId = new();
            // Each entry is hung under its parent when that parent has already been seen in this
            // account. Otherwise it goes directly under the account group, so a folder whose
            // parent is hidden or comes later lands at the top level.
            foreach ((FolderItem folder, int _) in PimFolders.Tree(roots, f => ContactRules.IsDefaultFolder(f, accountFolders)))
            {
                PimFolderEntry entry = new(folder.Id, folder.Name, Symbol.ContactCard, folder, false);
                byId[folder.Id] = entry;
                if (folder.ParentId is not null && byId.TryGetValue(folder.ParentId, out PimFolderEntry? parent))
                {
                    parent.Children.Add(entry);
                }
                else
                {
                    group.Children.Add(entry);
                }
            }

            _folders.Add(group);
        }

        // Falls back when no contact folder has the selected key, or when that folder is now
        // hidden. This is also true for an "a:" group key or an empty folder list.
        if (_selectedKey != AllKey && _contactFolders.All(f => f.Id != _selectedKey || (!_options.ContactsShowAllFolders && !f.IsVisible)))
        {
            FolderItem? contactRoot = await Session.Items.GetDefaultFolderAsync(FolderKind.Contacts, false, null);
            // Without a default contacts folder the view falls back to "all contacts".
            _selectedKey = contactRoot?.Id ?? AllKey;
        }

        // Searches the whole tree, groups and nested folders included. If the key is not found,
        // the list ends up with no selection.
        FolderList.SelectedItem = _folders.SelectMany(f => f.SelfAndDescendants()).FirstOrDefault(f => f.Key == _selectedKey);
    }

    /// <summary>Lädt die Kontakte des gewählten Ordners, aller Ordner oder die Suchtreffer und zeigt sie sortiert an.</summary>
    private async Task LoadContactsAsync(bool keepSelection = false)
    {
        // Without a session nothing is loaded and _entries keeps its old content.
        if (_session is null)
        {
            return;
        }

        // Only ids are kept, because the reload creates new entry objects that Populate must match
        // by id.
        HashSet<string> keep = keepSelection ? Selected.Select(c => c.Id).ToHashSet() : new HashSet<string>();

        string? query = _search.Length > 0 ? _search : null;
        List<ContactItem> contacts;
        // The all-folders branch runs for AllKey, and also for any folder when a search is active
        // with scope All.
        if (_selectedKey == AllKey || (query is not null && _options.ContactsSearchScope == ItemSearchScope.All))
        {
            if (query is not null)
            {
                // A global search is capped at 5000 hits.
                contacts = await Session.Items.SearchContactsAsync(query, 5000, _options.ContactsSearchFields);
            }
            else
            {
                contacts = new List<ContactItem>();
                // Without a query, each contact folder is fetched one after another and the
                // results are concatenated.
                foreach (FolderItem folder in _contactFolders)
                {
                    contacts.AddRange(await Session.Items.GetContactsAsync(folder.Id, null, 0));
                }
            }
        }
        else
        {
            contacts = await Session.Items.GetContactsAsync(_selectedKey, query, _options.ContactsSearchFields);
        }

        // Categories are re-read so that entries built below use current category colours.
        _categories = await Session.Items.GetCategoriesAsync();
        HashSet<string> known = _contactFolders.Select(f => f.Id).ToHashSet();
        // Contacts whose FolderId is not a known contact folder are dropped, which also filters
        // global search hits.
        _entries = Sort(contacts.Where(c => known.Contains(c.FolderId)).Select(c => new ContactEntry(c, _categories)));
        Populate(keep);
    }

    private List<ContactEntry> Sort(IEnumerable<ContactEntry> entries)
    {
        // Comparison is culture-aware and case-insensitive, so "anna" and "Anna" tie and fall to
        // the FileAs tiebreak.
        StringComparer comparer = StringComparer.Create(System.Globalization.CultureInfo.CurrentCulture, ignoreCase: true);
        // Cards mode always sorts by FileAs ascending. The chosen column is kept for when the
        // table comes back.
        int column = _cardsMode ? 0 : _sortColumn;
        Func<ContactEntry, string> key = column switch
        {
            1 => e => e.Contact.Company,
            2 => e => e.Contact.IsGroup ? string.Empty : e.Contact.PrimaryEmail,
            3 => e => e.Contact.BusinessPhone,
            4 => e => e.Contact.MobilePhone,
            5 => e => e.CategoriesText,
            _ => e => e.Contact.FileAs
        };
        IOrderedEnumerable<ContactEntry> ordered = !_cardsMode && _sortDescending
            ? entries.OrderByDescending(key, comparer)
            : entries.OrderBy(key, comparer);
        // The tiebreak is always FileAs ascending, even for a descending primary sort. For
        // example, two contacts at the same company stay in A to Z order.
        return ordered.ThenBy(e => e.Contact.FileAs, comparer).ToList();
    }

    private void Populate(HashSet<string> keep)
    {
        // Panel entkoppeln, solange die Einträge absteigen, sonst spiegelt das
        // Zurücksetzen des Inaktiv-Panels die Auswahl und löscht sie.
        (_cardsMode ? ContactList : CardList).ItemsSource = null;

        ListBox list = ActiveList;
        // The list for the current mode is bound to the fresh, already sorted entries.
        list.ItemsSource = _entries;
        // Contacts that no longer exist after a reload simply drop out of the restored selection.
        foreach (ContactEntry entry in _entries.Where(e => keep.Contains(e.Contact.Id)))
        {
            list.SelectedItems?.Add(entry);
        }

        // Leiste: nur die Buchstaben mit Kontakten sind hell
        HashSet<char> present = _entries.Select(e => ContactRules.LetterOf(e.Contact.FileAs)).ToHashSet();
        // Each bar button carries its letter in Tag, as set by BuildAlphaBar. A letter with no
        // contact falls to 0.35 opacity and normal weight.
        foreach (Button b in AlphaBar.Children.OfType<Button>())
        {
            bool used = b.Tag is char letter && present.Contains(letter);
            b.Opacity = used ? 1.0 : 0.35;
            b.FontWeight = used ? Avalonia.Media.FontWeight.SemiBold : Avalonia.Media.FontWeight.Normal;
        }

        // The title uses "all contacts" for AllKey, otherwise the current folder's name, and a
        // generic title if no folder is found.
        string name = _selectedKey == AllKey ? L.T("Alle Kontakte") : CurrentFolder?.Name ?? L.T("Kontakte");
        ListTitle.Text = _search.Length == 0 ? name : L.T("{0} – Suche: „{1}“", name, _search);
        EmptyText.Text = _search.Length == 0 ? L.T("Dieser Ordner enthält keine Kontakte.") : L.T("Keine passenden Kontakte gefunden.");
        EmptyText.IsVisible = _entries.Count == 0;
        UpdateSortHeader();
        // ShowCard also refreshes the buttons and the status for the restored selection.
        ShowCard();
    }

    /// <summary>Zeigt die Kontaktanzahl im Hauptfenster-Statusbalken.</summary>
    private void UpdateStatus()
    {
        int total = _entries.Count;
        // Only exactly one uses the singular, so 0 gives "0 Kontakte". The selected count is
        // appended only for two or more.
        _status = total == 1 ? L.T("1 Kontakt") : L.T("{0} Kontakte", total);
        int selected = Selected.Count;
        if (selected > 1)
        {
            _status += L.T(" · {0} ausgewählt", selected);
        }

        // _status is always updated but only pushed to the window while the view is visible.
        if (_owner is MainWindow main && IsVisible)
        {
            main.SetStatus(_status);
        }
    }

    private void SetViewMode(bool cards)
    {
        // An unchanged mode returns early and skips the re-sort and rebinding.
        if (_cardsMode == cards)
        {
            return;
        }

        // The selection is captured before ApplyViewMode switches the visible panel.
        HashSet<string> keep = Selected.Select(c => c.Id).ToHashSet();
        _cardsMode = cards;
        ApplyViewMode();
        // A re-sort is needed because cards mode ignores the sort column while the table uses it.
        _entries = Sort(_entries);
        Populate(keep);
    }

    /// <summary>Schaltet die Schaltflächen und die Darstellung passend zur Ansicht um.</summary>
    private void ApplyViewMode()
    {
        CardsButton.Classes.Set("active", _cardsMode);
        ListButton.Classes.Set("active", !_cardsMode);
        CardList.IsVisible = _cardsMode;
        ListPanel.IsVisible = !_cardsMode;
    }

    /// <summary>Sortiert nach einer Spalte: ein zweiter Klick auf dieselbe Spalte kehrt um.</summary>
    private void SortBy(int column)
    {
        // Example: Name ascending, clicking Name gives descending, then clicking Company gives
        // Company ascending.
        if (column == _sortColumn)
        {
            _sortDescending = !_sortDescending;
        }
        else
        {
            _sortColumn = column;
            _sortDescending = false;
        }

        HashSet<string> keep = Selected.Select(c => c.Id).ToHashSet();
        _entries = Sort(_entries);
        Populate(keep);
    }

    /// <summary>Kennzeichnet im Tabellenkopf die Spalte, nach der sortiert ist.</summary>
    private void UpdateSortHeader()
    {
        // The array positions match the column numbers in Sort: 0 is name, then company, e-mail,
        // business phone, mobile and categories.
        Button[] buttons = [SortName, SortCompany, SortEmail, SortBusinessPhone, SortMobile, SortCategories];
        string[] titles = [L.T("Name"), L.T("Firma"), L.T("E-Mail"), L.T("Telefon geschäftlich"), L.T("Mobiltelefon"), L.T("Kategorien")];
        for (int i = 0; i < buttons.Length; i++)
        {
            // The arrow is shown for _sortColumn even in cards mode, where Sort does not apply
            // that column.
            buttons[i].Content = i == _sortColumn ? titles[i] + (_sortDescending ? "  ▼" : "  ▲") : titles[i];
        }
    }

    /// <summary>Baut die vertikale Buchstabenleiste; jeder Buchstabe springt zum passenden Kontakt.</summary>
    private void BuildAlphaBar()
    {
        foreach (char letter in Letters)
        {
            Button b = new()
            {
                Content = letter.ToString(),
                Tag = letter,
                Padding = new Thickness(0),
                FontSize = 11,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Background = Avalonia.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                MinHeight = 0
            };
            // foreach gives each iteration its own letter variable, so each button jumps to its
            // own letter.
            b.Click += (_, _) => JumpToLetter(letter);
            AlphaBar.Children.Add(b);
        }
    }

    /// <summary>Wählt den ersten Kontakt, dessen Name mit dem Buchstaben oder einem folgenden beginnt, sonst den letzten.</summary>
    private void JumpToLetter(char letter)
    {
        if (_entries.Count == 0)
        {
            return;
        }

        // A letter not in Letters gives -1, which skips the loop and selects the last entry.
        int start = Letters.IndexOf(letter);
        // Walks forward from the clicked letter. For example, "C" with no C contacts but some D
        // contacts selects the first D entry in the current sort order.
        for (int i = start; i >= 0 && i < Letters.Length; i++)
        {
            int index = _entries.FindIndex(e => ContactRules.LetterOf(e.Contact.FileAs) == Letters[i]);
            if (index >= 0)
            {
                SelectIndex(index);
                return;
            }
        }

        // When no contact starts at or after the letter, the last entry is chosen.
        SelectIndex(_entries.Count - 1);
    }

    /// <summary>Wählt einen Eintrag und holt ihn in den sichtbaren Bereich.</summary>
    private void SelectIndex(int index)
    {
        ListBox list = ActiveList;
        // The multi-selection is cleared first so that exactly one entry ends up selected.
        list.SelectedItems?.Clear();
        list.SelectedItem = _entries[index];
        // Scrolling by index works because the list's ItemsSource is _entries itself.
        list.ScrollIntoView(index);
        list.Focus();
    }

    /// <summary>Zeichnet den Leseansicht-Bereich für den gewählten Kontakt.</summary>
    private void ShowCard()
    {
        UpdateButtons();
        UpdateStatus();
        List<ContactItem> selected = Selected;
        // With zero or several contacts selected, the card shows a placeholder with the count
        // instead of details.
        if (selected.Count != 1)
        {
            CardScroll.IsVisible = false;
            CardEmpty.IsVisible = true;
            CardEmpty.Text = selected.Count > 1 ? L.T("{0} Kontakte ausgewählt", selected.Count) : L.T("Kein Kontakt ausgewählt");
            return;
        }

        ContactItem contact = selected[0];
        CardEmpty.IsVisible = false;
        CardScroll.IsVisible = true;

        // The colour comes from FileAs, so the same name always gets the same avatar colour. A
        // photo, when one loads, is drawn over the initials.
        CardAvatar.Fill = new Avalonia.Media.SolidColorBrush(Colors2.ForName(contact.FileAs));
        CardInitials.Text = ContactRules.Initials(contact);
        Avalonia.Media.Imaging.Bitmap? photo = ContactPhoto.Load(contact.Photo);
        CardPhoto.IsVisible = photo is not null;
        CardPhoto.Fill = photo is not null ? new Avalonia.Media.ImageBrush(photo) { Stretch = Avalonia.Media.Stretch.UniformToFill } : null;
        CardName.Text = contact.FileAs;

        // Groups show a member count, with a singular form for one member, instead of a job line.
        CardJob.Text = contact.IsGroup
            ? (contact.Members.Count == 1 ? L.T("Kontaktgruppe · 1 Mitglied") : L.T("Kontaktgruppe · {0} Mitglieder", contact.Members.Count))
            : ContactRules.JobLine(contact);
        CardJob.IsVisible = CardJob.Text.Length > 0;
        CardCompany.Text = contact.IsGroup ? string.Empty : contact.Company;
        CardCompany.IsVisible = CardCompany.Text.Length > 0;

        CardCategories.Children.Clear();
        // Zip pairs each category name with its brush and stops at the shorter of the two
        // sequences.
        foreach ((string name, Avalonia.Media.IBrush dot) in contact.Categories.Zip(CategoryMenu.Dots(contact.Categories, _categories)))
        {
            CardCategories.Children.Add(new Border
            {
                Background = dot,
                CornerRadius = new CornerRadius(9),
                Padding = new Thickness(9, 2),
                Margin = new Thickness(0, 0, 6, 0),
                Child = new TextBlock { Text = name, Foreground = Avalonia.Media.Brushes.White, FontSize = 12 }
            });
        }

        // Section and Row append to CardDetails, so the order of the calls below is the display
        // order.
        CardDetails.Children.Clear();
        if (contact.IsGroup)
        {
            Section(L.T("Mitglieder"));
            if (contact.Members.Count == 0)
            {
                CardDetails.Children.Add(Text(L.T("(keine Mitglieder)")));
            }

            foreach (AddressInfo member in contact.Members)
            {
                // The member name is used as the label only when it is non-empty and differs from
                // the address.
                Row(member.Name.Length > 0 && member.Name != member.Address ? member.Name : L.T("E-Mail"), MailLink(member));
            }
            // Groups stop here, so phone, address and notes sections are never shown for them.
            return;
        }

        // Blank addresses are removed before numbering, so the labels run "E-Mail", "E-Mail 2"
        // without gaps.
        List<string> emails = contact.Emails.Where(e => !string.IsNullOrWhiteSpace(e)).ToList();
        if (emails.Count > 0)
        {
            Section(L.T("E-Mail"));
            string display = ContactText.DisplayForMail(contact);
            for (int i = 0; i < emails.Count; i++)
            {
                Row(i == 0 ? L.T("E-Mail") : L.T("E-Mail {0}", i + 1), MailLink(new AddressInfo(display, emails[i])));
            }
        }

        // Phone rows keep this fixed order, and blank numbers are left out.
        List<(string Label, string Number)> phones = new[]
        {
            (L.T("Geschäftlich"), contact.BusinessPhone), (L.T("Mobil"), contact.MobilePhone),
            (L.T("Privat"), contact.HomePhone), (L.T("Fax geschäftlich"), contact.BusinessFax)
        }.Where(p => !string.IsNullOrWhiteSpace(p.Item2)).ToList();
        if (phones.Count > 0)
        {
            Section(L.T("Telefon"));
            foreach ((string label, string number) in phones)
            {
                // The tel link keeps only digits and plus signs: "+49 (30) 123-45" becomes
                // "tel:+493012345".
                Row(label, Link(number, "tel:" + new string(number.Where(ch => char.IsDigit(ch) || ch == '+').ToArray())));
            }
        }

        // The Addresses heading appears only when at least one address has content.
        if (!contact.BusinessAddress.IsEmpty || !contact.HomeAddress.IsEmpty)
        {
            Section(L.T("Adressen"));
            if (!contact.BusinessAddress.IsEmpty)
            {
                Row(L.T("Geschäftlich"), Text(contact.BusinessAddress.ToString()));
            }

            if (!contact.HomeAddress.IsEmpty)
            {
                Row(L.T("Privat"), Text(contact.HomeAddress.ToString()));
            }
        }

        if (contact.WebPage.Length > 0 || contact.Birthday.HasValue || contact.Nickname.Length > 0)
        {
            Section(L.T("Weitere Angaben"));
            if (contact.Nickname.Length > 0)
            {
                Row(L.T("Spitzname"), Text(contact.Nickname));
            }

            if (contact.WebPage.Length > 0)
            {
                Row(L.T("Webseite"), Link(contact.WebPage, contact.WebPage.Contains("://") ? contact.WebPage : "https://" + contact.WebPage));
            }

            if (contact.Birthday.HasValue)
            {
                Row(L.T("Geburtstag"), Text(ContactRules.BirthdayText(contact.Birthday)));
            }
        }

        if (!string.IsNullOrWhiteSpace(contact.Notes))
        {
            Section(L.T("Notizen"));
            // Notes are added without Row, so they use the full width with no label.
            CardDetails.Children.Add(Text(contact.Notes));
        }
    }

    private void Section(string title)
    {
        // The 12-pixel top margin separates each section from the one before it.
        CardDetails.Children.Add(new TextBlock { Text = title, Classes = { "group" }, Margin = new Thickness(0, 12, 0, 2) });
    }

    /// <summary>Eine Zeile: Beschriftung links, Wert rechts; ohne Beschriftung füllt der Wert die Breite.</summary>
    private void Row(string label, Control value)
    {
        DockPanel row = new();
        // With an empty label the value is the only child and takes the whole row.
        if (label.Length > 0)
        {
            // The fixed width of 130 keeps values aligned across rows. The value added next fills
            // the remaining space.
            TextBlock labelBlock = new() { Text = label, Width = 130, Classes = { "caption" }, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 4, 0, 0) };
            DockPanel.SetDock(labelBlock, Dock.Left);
            row.Children.Add(labelBlock);
        }

        row.Children.Add(value);
        CardDetails.Children.Add(row);
    }
}
