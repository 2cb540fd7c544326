/*
 * Edits one contact in a window. The constructor wires the buttons, the keys and the text-change
 * handlers. The Opened event then runs LoadAsync, which fills the boxes from the contact, builds
 * the category checkboxes and records a snapshot string. Each later edit calls UpdateTitle, which
 * compares a fresh snapshot with the recorded one and marks unsaved changes with an asterisk.
 * Saving runs Collect, ContactRules.Validate and the session's item store, then takes a new
 * snapshot. Closing asks about unsaved changes unless CloseConfirmed has set its flag first, and
 * the _loading flag keeps field writes made by the code from counting as manual file-as edits.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using FluentIcons.Common;
using System.Security.Cryptography;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

// Kontaktmaske: Editor mit mehreren Reitern für einen einzelnen Kontakt.
// Speichern schreibt den Kontakt über die Sitzung des Profils.
public partial class ContactWindow : Avalonia.Controls.Window
{
    #region Laufzeitstatus

    /// <summary>
    /// Null only after the parameterless constructor; then UpdateTitle returns at once and every
    /// Session access throws.
    /// </summary>
    private readonly ProfileSession _session;
    /// <summary>
    /// The object the dialog edits: Collect writes the form into it, and SaveNewAsync swaps in a
    /// fresh instance.
    /// </summary>
    private ContactItem _contact = new();
    private bool _isNew;
    /// <summary>
    /// Starts true, so TextChanged events raised while the window is built and filled neither mark
    /// file-as as manual nor count as changes.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Stays empty until LoadAsync finishes, and IsDirty treats an empty snapshot as "no changes".
    /// </summary>
    private string _snapshot = string.Empty;

    /// <summary>
    /// Null means no photo; FillFields turns an empty array from the contact into null.
    /// </summary>
    private byte[] _photo;

    private bool _fileAsManual;   // Speichern unter wurde selbst verändert → nicht mehr automatisch ersetzen

    /// <summary>
    /// Set only by CloseConfirmed, so that OnClosing lets the close through without asking.
    /// </summary>
    private bool _closeConfirmed;
    /// <summary>
    /// Keeps SaveAsync from starting a second save while one is still awaiting the store.
    /// </summary>
    private bool _busy;


    public ContactWindow()
    {
        InitializeComponent();
    }

    public ContactWindow(ProfileSession session, ContactItem contact, bool isNew)
        : this()
    {
        _session = session;
        _contact = contact;
        _isNew = isNew;
        UiText.Apply(this);

        SaveButton.Click += async (_, _) => await SaveCloseAsync();
        SaveNewButton.Click += async (_, _) => await SaveNewAsync();
        DeleteButton.Click += async (_, _) => await DeleteAsync();
        MailButton.Click += async (_, _) => await MailAsync();
        PhotoChooseButton.Click += async (_, _) => await ChoosePhotoAsync();
        // Removing the photo changes the snapshot, because the snapshot includes a hash of the
        // photo, so UpdateTitle then shows the dirty mark.
        PhotoRemoveButton.Click += (_, _) => { _photo = null; ShowPhoto(); UpdateTitle(); };

        // Overwrites the home address with the business one; each assignment raises TextChanged
        // and so refreshes the title.
        CopyAddressButton.Click += (_, _) =>
        {
            HStreetBox.Text = BStreetBox.Text;
            HPostalBox.Text = BPostalBox.Text;
            HCityBox.Text = BCityBox.Text;
            HStateBox.Text = BStateBox.Text;
            HCountryBox.Text = BCountryBox.Text;
        };

        ManageCategoriesButton.Click += async (_, _) =>
        {
            try
            {
                await new CategoriesWindow(Session).ShowDialog(this);
                // Reloads the list with the names that are checked now, so checks made before
                // opening the category manager survive, even for names it removed.
                await LoadCategoriesAsync(CheckedCategories());
            }
            catch (Exception ex) { await Dialogs.ErrorAsync(this, L.T("Kategorien"), ex); }
        };

        FileAsButton.Click += (_, _) => ShowFileAsMenu();
        FileAsBox.TextChanged += (_, _) =>
        {
            // Manual only when the box is not empty and differs from the default suggestion, so
            // clearing the box or typing the first suggestion again turns automatic updates back
            // on.
            if (!_loading)
                _fileAsManual = Text(FileAsBox).Length > 0 && Text(FileAsBox) != Suggestions().FirstOrDefault();
            UpdateTitle();
        };

        // Name- und Firmenfelder steuern den „Speichern unter“-Vorschlag.
        foreach (var box in new[] { GivenNameBox, MiddleNameBox, SurnameBox, SuffixBox, CompanyBox, Email1Box })
            box.TextChanged += (_, _) => NameChanged();

        // Titel und Avatar spiegeln den aktuellen Dialoginhalt.
        foreach (var box in AllBoxes())
            box.TextChanged += (_, _) => UpdateTitle();
        // The date picker is not a TextBox, so its changes need their own handler to update the
        // title and the dirty mark.
        BirthdayPicker.SelectedDateChanged += (_, _) => UpdateTitle();
        BirthdayClearButton.Click += (_, _) => BirthdayPicker.SelectedDate = null;

        KeyDown += async (_, e) =>
        {
            // The modifier must match exactly; with an extra modifier such as Shift, the shortcut
            // does nothing.
            if (e.Key == Key.S && e.KeyModifiers == PlatformKeys.Command)
            {
                e.Handled = true;
                await SaveCloseAsync();
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                // Escape goes through the normal Close, so OnClosing still asks about unsaved
                // changes.
                Close();
            }
        };
        Closing += OnClosing;

        // Until LoadAsync finishes, _loading stays true and SaveAsync refuses to save.
        Opened += async (_, _) => await LoadAsync();
    }

    // Schutz gegen eine fehlende Sitzung in Entwurfsumgebungen.
    private ProfileSession Session => _session ?? throw new InvalidOperationException();

    /// <summary>Id des angezeigten Kontakts, für die Doppelte-Öffnen-Erkennung.</summary>
    public string ContactId => _contact.Id;

    /// <summary>Vollständige Kopie, die allein im Dialog bearbeitet wird.</summary>
    public static ContactItem Clone(ContactItem c) => ContactCommands.Clone(c);

    /// <summary>
    /// Zeigt einen vorhandenen Kontakt; ist er schon in einem offenen Fenster,
    /// wird es vorgeholt statt ein zweites aufzumachen.
    /// </summary>
    public static void ShowExisting(Window owner, ProfileSession session, ContactItem contact)
    {
        // Matches by contact Id, so a second request for the same contact brings its window
        // forward.
        var existing = OpenWindows().OfType<ContactWindow>().FirstOrDefault(w => w.ContactId == contact.Id);

        if (existing is not null)
        {
            // A minimized window is restored first, because activating it alone would leave it
            // minimized.
            if (existing.WindowState == WindowState.Minimized) existing.WindowState = WindowState.Normal;
            existing.Activate();
            return;
        }

        new ContactWindow(session, Clone(contact), false).Show(owner);
    }

    /// <summary>
    /// Returns an empty list outside a classic desktop lifetime; ShowExisting then always opens a
    /// new window.
    /// </summary>
    internal static IEnumerable<Window> OpenWindows()
        => (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?
            .Windows ?? Enumerable.Empty<Window>();

    #endregion

    #region Laden

    private async Task LoadAsync()
    {
        FillFields();

        // A failure here is reported but does not stop the load; the snapshot is still taken with
        // whatever checkboxes exist.
        try { await LoadCategoriesAsync(_contact.Categories); }
        catch (Exception ex) { await Dialogs.ErrorAsync(this, L.T("Kategorien laden"), ex); }

        // Taken after the categories are built, so the initial check states count as the unchanged
        // state.
        _snapshot = Snapshot();
        UpdateTitle();
        GivenNameBox.Focus();
    }

    private void FillFields()
    {
        _loading = true;
        var c = _contact;

        TitleBox.Text = c.Title;
        GivenNameBox.Text = c.GivenName;
        MiddleNameBox.Text = c.MiddleName;
        SurnameBox.Text = c.Surname;
        SuffixBox.Text = c.Suffix;
        NicknameBox.Text = c.Nickname;

        CompanyBox.Text = c.Company;
        DepartmentBox.Text = c.Department;
        JobTitleBox.Text = c.JobTitle;

        // Blank entries are removed first, so ["", "a@x", "b@y"] fills the first two boxes. Only
        // the first three non-blank addresses are shown.
        var emails = c.Emails.Where(e => !string.IsNullOrWhiteSpace(e)).ToList();
        Email1Box.Text = emails.ElementAtOrDefault(0) ?? string.Empty;
        Email2Box.Text = emails.ElementAtOrDefault(1) ?? string.Empty;
        Email3Box.Text = emails.ElementAtOrDefault(2) ?? string.Empty;
        WebBox.Text = c.WebPage;
        BusinessPhoneBox.Text = c.BusinessPhone;
        MobilePhoneBox.Text = c.MobilePhone;
        HomePhoneBox.Text = c.HomePhone;
        FaxBox.Text = c.BusinessFax;

        SetAddress(c.BusinessAddress, BStreetBox, BPostalBox, BCityBox, BStateBox, BCountryBox);
        SetAddress(c.HomeAddress, HStreetBox, HPostalBox, HCityBox, HStateBox, HCountryBox);

        // Geburtstage ohne Jahr (Jahr bis 1604) werden im laufenden Jahr angezeigt;
        // ein Tag, den es dort nicht gibt, wird auf den Monatsletzten gekappt.
        BirthdayPicker.SelectedDate = c.Birthday is { } b
            ? (b.Year <= 1604
                ? new DateTime(DateTime.Today.Year, b.Month, Math.Min(b.Day, DateTime.DaysInMonth(DateTime.Today.Year, b.Month)))
                : b.Date)
            : null;

        NotesBox.Text = c.Notes;

        // An empty array is stored as null, so the remove button and the snapshot see "no photo".
        _photo = c.Photo is { Length: > 0 } ? c.Photo : null;

        var suggestion = Suggestions().FirstOrDefault() ?? string.Empty;
        // A stored display name wins; otherwise the box gets the first suggestion built from the
        // fields filled above.
        FileAsBox.Text = c.DisplayName.Length > 0 ? c.DisplayName : suggestion;
        // Set directly, because the FileAsBox handler ignores changes while _loading is true.
        _fileAsManual = c.DisplayName.Length > 0 && c.DisplayName != suggestion;

        ShowPhoto();
        // Cleared only after every field is set, so the handlers fired by the assignments above
        // saw the flag as true.
        _loading = false;
        UpdateTitle();
    }

    // Zeilenumbrüche der Straße werden auf \n vereinheitlicht.
    private static void SetAddress(PostalAddress a, TextBox street, TextBox postal, TextBox city, TextBox state, TextBox country)
    {
        street.Text = (a.Street ?? string.Empty).Replace("\r\n", "\n");
        postal.Text = a.PostalCode;
        city.Text = a.City;
        state.Text = a.State;
        country.Text = a.Country;
    }

    private static PostalAddress GetAddress(TextBox street, TextBox postal, TextBox city, TextBox state, TextBox country)
        => new()
        {
            Street = Text(street),
            PostalCode = Text(postal),
            City = Text(city),
            State = Text(state),
            Country = Text(country)
        };

    /// <summary>
    /// Null becomes empty and the text is trimmed; Collect reads every field this way except the
    /// notes.
    /// </summary>
    private static string Text(TextBox box) => (box.Text ?? string.Empty).Trim();

    /// <summary>
    /// Snapshot joins these boxes by position, and the constructor hooks each one to UpdateTitle; a
    /// box missing from this list is neither tracked for changes nor refreshes the title.
    /// </summary>
    private TextBox[] AllBoxes() =>
    [
        TitleBox, GivenNameBox, MiddleNameBox, SurnameBox, SuffixBox, FileAsBox, NicknameBox,
        CompanyBox, DepartmentBox, JobTitleBox,
        Email1Box, Email2Box, Email3Box, WebBox, BusinessPhoneBox, MobilePhoneBox, HomePhoneBox, FaxBox,
        BStreetBox, BPostalBox, BCityBox, BStateBox, BCountryBox,
        HStreetBox, HPostalBox, HCityBox, HStateBox, HCountryBox,
        NotesBox
    ];

    #endregion

    #region Kategorien

    /// <summary>
    /// Die Kategorienliste aus dem Profil, eingefärbt wie im übrigen Programm. Eine am
    /// Kontakt eingetragene Kategorie, die es im Profil nicht (mehr) gibt, bleibt trotzdem
    /// aufgeführt und angehakt, statt beim Speichern stillschweigend zu verschwinden.
    /// </summary>
    private async Task LoadCategoriesAsync(IEnumerable<string> selectedNames)
    {
        // Case-insensitive, so "work" on the contact checks the profile's "Work".
        var selected = new HashSet<string>(selectedNames, StringComparer.OrdinalIgnoreCase);
        var all = await Session.Items.GetCategoriesAsync();

        var names = all.OrderBy(c => c.SortOrder).ThenBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase)
                       .Select(c => c.Name).ToList();
        // Categories on the contact but not in the profile are added after the sorted profile
        // ones, so they stay visible and checked.
        names.AddRange(selected.Where(s => !names.Contains(s, StringComparer.OrdinalIgnoreCase)));

        CategoryList.Children.Clear();
        foreach (var name in names)
        {
            // A colour of 0 (or no matching profile entry) shows a gray swatch.
            var color = all.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Color ?? 0;

            // The Tag holds the name that CheckedCategories reads back.
            var check = new CheckBox { IsChecked = selected.Contains(name), Tag = name };
            var box = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 6 };
            box.Children.Add(new Avalonia.Controls.Border
            {
                Width = 12, Height = 12, CornerRadius = new Avalonia.CornerRadius(3),
                Background = color != 0 ? Colors2.Brush(color) : Brushes.Gray
            });
            box.Children.Add(new TextBlock { Text = name });
            check.Content = box;
            // Checking or unchecking changes the snapshot, so the title is refreshed to show or
            // clear the dirty mark.
            check.IsCheckedChanged += (_, _) => UpdateTitle();

            CategoryList.Children.Add(check);
        }
    }

    private List<string> CheckedCategories()
        => CategoryList.Children.OfType<CheckBox>()
            .Where(b => b.IsChecked == true)
            .Select(b => (string)b.Tag!)
            .ToList();

    /// <summary>Vorschläge für „Speichern unter“, der erste ist der Standard.</summary>
    private List<string> Suggestions()
        => ContactRules.FileAsSuggestions(Text(GivenNameBox), Text(MiddleNameBox), Text(SurnameBox),
                                          Text(SuffixBox), Text(CompanyBox), Text(Email1Box));

    // Folgen Namens- und Firmenfeld, solange der Wert nicht von Hand geändert wurde.
    private void NameChanged()
    {
        // Even without changing file-as, the title still updates, because the name fields feed the
        // avatar initials.
        if (_loading || _fileAsManual) { UpdateTitle(); return; }

        // _loading is set around the write so the FileAsBox handler does not treat this automatic
        // value as a manual edit.
        _loading = true;
        FileAsBox.Text = Suggestions().FirstOrDefault() ?? string.Empty;
        _loading = false;
        UpdateTitle();
    }

    private void ShowFileAsMenu()
    {
        var menu = new MenuFlyout();
        foreach (var candidate in Suggestions())
        {
            var item = new MenuItem { Header = candidate };
            // The chosen text goes through the FileAsBox handler; picking any candidate other than
            // the first sets _fileAsManual.
            item.Click += (_, _) => FileAsBox.Text = candidate;
            menu.Items.Add(item);
        }
        // With no suggestions, no menu appears.
        if (menu.Items.Count > 0) menu.ShowAt(FileAsButton);
    }

    /// <summary>
    /// False while loading and before the first snapshot; otherwise any difference in the signature
    /// counts as unsaved.
    /// </summary>
    private bool IsDirty => !_loading && _snapshot.Length > 0 && Snapshot() != _snapshot;

    private void UpdateTitle()
    {
        if (_session is null) return;   // Entwurfsumgebung

        var name = Text(FileAsBox);
        // Example: a new contact with an empty file-as and one edit gets "Neuer Kontakt *"
        // followed by the localized suffix.
        Title = (name.Length == 0 ? (_isNew ? L.T("Neuer Kontakt") : L.T("Kontakt")) : name)
            + (IsDirty ? " *" : string.Empty) + L.T(" – Kontakt");

        var preview = new ContactItem
        {
            GivenName = Text(GivenNameBox),
            Surname = Text(SurnameBox),
            DisplayName = name
        };
        // The colour comes from the file-as name; the initials come from a temporary contact built
        // from the given name, surname and file-as name.
        Avatar.Fill = new SolidColorBrush(Colors2.ForName(name));
        AvatarInitials.Text = ContactRules.Initials(preview);
    }

    private void ShowPhoto()
    {
        // When Load yields no image, the photo layer is hidden.
        var photo = ContactPhoto.Load(_photo);
        AvatarPhoto.IsVisible = photo is not null;
        AvatarPhoto.Fill = photo is not null
            ? new ImageBrush(photo) { Stretch = Stretch.UniformToFill }
            : null;
        // Depends on whether bytes are held, not on whether they could be decoded.
        PhotoRemoveButton.IsEnabled = _photo is not null;
    }

    private async Task ChoosePhotoAsync()
    {
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = L.T("Bild für den Kontakt wählen"),
            AllowMultiple = false,
            FileTypeFilter =
            [
                new FilePickerFileType(L.T("Bilder (*.jpg;*.jpeg;*.png;*.bmp;*.gif)"))
                {
                    Patterns = ["*.jpg", "*.jpeg", "*.png", "*.bmp", "*.gif", "*.webp"]
                },
                new FilePickerFileType(L.T("Alle Dateien (*.*)")) { Patterns = ["*"] }
            ]
        });

        // Returns with nothing changed if the picker was cancelled.
        if (files.Count == 0) return;

        try
        {
            // The file is copied into memory because it is decoded twice, once to measure it and
            // once to produce the final bitmap.
            await using var stream = await files[0].OpenReadAsync();
            using var memory = new MemoryStream();
            await stream.CopyToAsync(memory);

            // Kleine Bilder bleiben in ihrer Größe, größere werden auf 256 Pixel an der längeren Seite verkleinert.
            memory.Position = 0;
            using var probed = new Bitmap(memory);
            memory.Position = 0;
            // Example: 1024×768 is decoded to width 256 (256×192); 300×1200 is decoded to height
            // 256 (64×256); 200×250 keeps its size.
            using var decoded = probed.PixelSize.Width <= 256 && probed.PixelSize.Height <= 256
                ? new Bitmap(memory)
                : (probed.PixelSize.Width >= probed.PixelSize.Height
                    ? Bitmap.DecodeToWidth(memory, 256, BitmapInterpolationMode.HighQuality)
                    : Bitmap.DecodeToHeight(memory, 256, BitmapInterpolationMode.HighQuality));

            using var encoded = new MemoryStream();
            // Every chosen image, PNG or GIF too, is stored as JPEG at quality 88.
            decoded.Save(encoded, new JpegBitmapEncoderOptions { Quality = 88 });

            _photo = encoded.ToArray();
            ShowPhoto();
            UpdateTitle();
        }
        catch (Exception ex)
        {
            // On failure, _photo and the avatar keep their previous state.
            await Dialogs.ErrorAsync(this, L.T("Bild laden"), ex);
        }
    }

    /// <summary>
    /// Vollständiger Zustand als Signatur, damit Änderungen bei jedem Feld erkannt werden –
    /// egal ob sie aus einem Eingabe- oder einem Auswahlereignis stammen.
    /// </summary>
    private string Snapshot()
    {
        // A control character separates the fields, so typed text is unlikely to shift one field's
        // content into the next.
        const char sep = '\x1F';
        return string.Join(sep,
            AllBoxes().Select(b => b.Text ?? string.Empty)
                .Append(BirthdayPicker.SelectedDate is { } b ? b.Ticks.ToString() : string.Empty)
                .Append(string.Join(",", CheckedCategories()))
                .Append(_photo is null ? string.Empty : Convert.ToBase64String(System.Security.Cryptography.SHA1.HashData(_photo))));
    }

    /// <summary>Formularinhalt in den Kontakt übernehmen.</summary>
    private void Collect()
    {
        var c = _contact;
        c.Title = Text(TitleBox);
        c.GivenName = Text(GivenNameBox);
        c.MiddleName = Text(MiddleNameBox);
        c.Surname = Text(SurnameBox);
        c.Suffix = Text(SuffixBox);
        c.Nickname = Text(NicknameBox);

        c.Company = Text(CompanyBox);
        c.Department = Text(DepartmentBox);
        c.JobTitle = Text(JobTitleBox);

        // Blank boxes are skipped, so an address only in the third box becomes the first entry.
        c.Emails = new[] { Email1Box, Email2Box, Email3Box }.Select(Text).Where(s => s.Length > 0).ToList();
        c.WebPage = Text(WebBox);
        c.BusinessPhone = Text(BusinessPhoneBox);
        c.MobilePhone = Text(MobilePhoneBox);
        c.HomePhone = Text(HomePhoneBox);
        c.BusinessFax = Text(FaxBox);

        c.BusinessAddress = GetAddress(BStreetBox, BPostalBox, BCityBox, BStateBox, BCountryBox);
        c.HomeAddress = GetAddress(HStreetBox, HPostalBox, HCityBox, HStateBox, HCountryBox);

        // Unlike the other fields, the notes are kept untrimmed.
        c.Notes = NotesBox.Text ?? string.Empty;

        // Ein Geburtstag ohne Jahr bleibt unverändert, solange Monat und Tag gleich bleiben.
        if (c.Birthday is { } old && BirthdayPicker.SelectedDate is { } picked
            && old.Year <= 1604 && old.Month == picked.Month && Math.Min(old.Day, DateTime.DaysInMonth(picked.Year, picked.Month)) == picked.Day)
        {
            c.Birthday = c.Birthday;
        }
        else
        {
            // Only the date part is kept, and it is marked as UTC without converting the time.
            c.Birthday = BirthdayPicker.SelectedDate is { } bd
                ? DateTime.SpecifyKind(bd.Date, DateTimeKind.Utc)
                : null;
        }

        c.Categories = CheckedCategories();
        c.Photo = _photo;
        // Always saved as a single contact, not a group.
        c.IsGroup = false;
        var saved = Text(FileAsBox);
        // An empty file-as falls back to the first suggestion, or to an empty string if there is
        // none. The list, sorting and initials read FileAs; the window reads DisplayName back.
        c.FileAs = c.DisplayName = saved.Length > 0 ? saved : Suggestions().FirstOrDefault() ?? string.Empty;
    }

    /// <summary>Prüft und speichert; meldet, ob der Dialog ohne Fehler gespeichert wurde.</summary>
    private async Task<bool> SaveAsync()
    {
        // Returns false while a save is running or before loading has finished.
        if (_busy || _loading) return false;

        Collect();

        var problem = ContactRules.Validate(_contact);
        if (problem is not null)
        {
            // Switches to the general tab before showing the validation message; nothing is saved
            // and _busy is never set.
            Tabs.SelectedItem = GeneralTab;
            await Dialogs.InfoAsync(this, L.T("Kontakt speichern"), problem);
            return false;
        }

        _busy = true;
        try
        {
            await Session.Items.SaveContactAsync(_contact);
            // From here on, Delete removes the contact from the store instead of only discarding
            // the sheet.
            _isNew = false;
            // The saved state becomes the new baseline, so the dirty mark disappears.
            _snapshot = Snapshot();
            UpdateTitle();
            return true;
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Kontakt speichern"), ex);
            return false;
        }
        finally { _busy = false; }
    }

    private async Task SaveCloseAsync()
    {
        // On a failed or rejected save, the window stays open.
        if (await SaveAsync())
            CloseConfirmed();
    }

    /// <summary>
    /// Speichert den aktuellen Kontakt und öffnet ein neues Blatt, mit denselben
    /// Voreinstellungen (Ordner, Konto, Kategorien) – zum Anlegen mehrerer ähnlicher
    /// Kontakte ohne jedesmal neu zu öffnen.
    /// </summary>
    private async Task SaveNewAsync()
    {
        if (!await SaveAsync()) return;

        // Eigene Kopie, damit der neue Kontakt die Liste nicht mit dem gespeicherten teilt.
        var categories = _contact.Categories.ToList();

        // Every other property starts at its default, so FillFields below shows an empty sheet
        // apart from these three.
        _contact = new ContactItem
        {
            FolderId = _contact.FolderId,
            AccountId = _contact.AccountId,
            Categories = categories
        };
        _isNew = true;
        // Reset so the file-as box follows the name fields again on the new sheet.
        _fileAsManual = false;

        FillFields();
        await LoadCategoriesAsync(categories);
        // The empty sheet becomes the baseline, so only later edits count as changes.
        _snapshot = Snapshot();
        UpdateTitle();

        Tabs.SelectedItem = GeneralTab;
        GivenNameBox.Focus();
    }

    private async Task DeleteAsync()
    {
        if (_isNew)
        {
            // A new contact has never been stored, so it is only discarded; the question comes
            // only if the sheet has edits.
            if (!IsDirty || await Dialogs.ConfirmAsync(this, L.T("Löschen"), L.T("Den neuen Kontakt verwerfen?")))
                CloseConfirmed();
            return;
        }

        // The question shows the file-as name from the last load or save, not the current text in
        // the box.
        if (!await Dialogs.ConfirmAsync(this, L.T("Löschen"), L.T("„{0}“ löschen?", _contact.FileAs))) return;

        try
        {
            await Session.Items.DeleteContactAsync(_contact);
            CloseConfirmed();
        }
        catch (Exception ex) { await Dialogs.ErrorAsync(this, L.T("Kontakt löschen"), ex); }
    }

    private async Task MailAsync()
    {
        // Only boxes that contain '@' count, and only the first such address goes into the new
        // message.
        var addresses = new[] { Email1Box, Email2Box, Email3Box }.Select(Text)
            .Where(e => e.Contains('@')).ToList();

        if (addresses.Count == 0)
        {
            await Dialogs.InfoAsync(this, L.T("E-Mail senden"), L.T("Der Kontakt hat keine E-Mail-Adresse."));
            return;
        }

        // Noch nicht gespeicherte Änderungen zählen auch hier mit.
        var preview = new ContactItem
        {
            GivenName = Text(GivenNameBox),
            MiddleName = Text(MiddleNameBox),
            Surname = Text(SurnameBox),
            DisplayName = Text(FileAsBox)
        };

        try
        {
            await ComposeWindow.NewAsync(this, Session,
                [new AddressInfo(ContactText.DisplayForMail(preview), addresses[0])]);
        }
        catch (Exception ex) { await Dialogs.ErrorAsync(this, L.T("E-Mail senden"), ex); }
    }

    #endregion

    #region Schließen

    private void CloseConfirmed()
    {
        _closeConfirmed = true;
        Close();
    }

    private async void OnClosing(object sender, Avalonia.Controls.WindowClosingEventArgs e)
    {
        if (_closeConfirmed || !IsDirty) return;

        // Cancelled before the first await, because this async void handler returns to the caller
        // there; the close is later repeated through CloseConfirmed.
        e.Cancel = true;

        var answer = await new DialogWindow(L.T("Kontakt"),
                L.T("Möchten Sie die Änderungen an diesem Kontakt speichern?"),
                new[] { L.T("Ja"), L.T("Nein"), L.T("Abbrechen") }, false)
            .ShowDialog<int>(this);

        bool close;
        // 0 means save and close only if saving succeeds; 1 means discard; any other answer keeps
        // the window open.
        if (answer == 0) close = await SaveAsync();
        else close = answer == 1;

        if (close) CloseConfirmed();
    }

    #endregion
}
