/*
 * Shows one contact in a tabbed window, lets the user edit its names, e-mail addresses, phones,
 * postal addresses, birthday, photo, notes and categories, and saves or deletes it through the
 * host window's session. The static helpers either open a window for a new contact, prefilling a
 * name and an address, or bring forward the window already showing a contact. FillFields copies
 * the ContactItem into the controls while _loading is set. After that, change handlers set _dirty
 * and rebuild the "file as" suggestions. SaveAsync validates the input, then Collect writes the
 * controls back into the same ContactItem before it is stored, and the compose address book is
 * invalidated. _dirty drives the title asterisk and the prompt on closing, and a form without a
 * host fills no fields and skips all store calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Kontakt anzeigen und bearbeiten (Allgemein, Adressen, Notizen und Kategorien).</summary>
public class ContactForm : Form
{
    /// <summary>
    /// Main window whose Session and Compose services the form calls. It is null only after the
    /// parameterless constructor, and then Load, save, delete, send and category management all
    /// return early.
    /// </summary>
    private readonly MainForm _host;
    /// <summary>
    /// The contact being edited. Collect writes into this object, and Save &amp; New replaces it.
    /// The initial empty item lets ContactId work before the hosting constructor assigns a real
    /// one.
    /// </summary>
    private ContactItem _contact = new ContactItem();
    /// <summary>
    /// _isNew picks the title text and makes Delete discard instead of calling the store. _dirty
    /// marks unsaved edits. _loading silences change handlers during programmatic updates.
    /// _fileAsManual keeps a typed "file as" text. _saving blocks a second concurrent save.
    /// </summary>
    private bool _isNew, _dirty, _loading, _fileAsManual, _saving;
    /// <summary>
    /// Encoded photo bytes that Collect stores on the contact. It is null when there is no photo.
    /// </summary>
    private byte[] _photo;
    /// <summary>
    /// Image decoded from _photo and shown in picPhoto. The form owns it and disposes it when the
    /// photo is replaced and when the form closes.
    /// </summary>
    private Image _photoImage;

    public ContactForm()
    {
        // The controls must exist before Localizer.Apply runs over this form.
        InitializeComponent();
        Localizer.Apply(this);
    }

    /// <summary>
    /// The chained constructor builds the controls. The fields set here are first read in
    /// ContactForm_Load, which is where the contact's values reach the controls.
    /// </summary>
    public ContactForm(MainForm host, ContactItem contact, bool isNew) : this()
    {
        _host = host;
        _contact = contact;
        _isNew = isNew;
    }

    /// <summary>Id des angezeigten Kontakts.</summary>
    public string ContactId => _contact.Id;

    // ------------------------------------------------------------------ statische Öffnen-Helfer

    /// <summary>Öffnet ein Fenster zum Anlegen eines neuen Kontakts im angegebenen Kontakte-Ordner; optional mit vorausgefüllten Angaben.</summary>
    public static ContactForm ShowNew(MainForm host, FolderItem folder, string name = null, string email = null)
    {
        // The new contact is placed in the given folder and in that folder's account, so folder
        // must not be null.
        ContactItem contact = new ContactItem { FolderId = folder.Id, AccountId = folder.AccountId };
        if (!string.IsNullOrWhiteSpace(name))
        {
            string text = name.Trim();
            // A comma after the first character splits the text as "surname, given names". For
            // example, "Muster, Anna" gives surname Muster and given name Anna.
            int comma = text.IndexOf(',');
            // The condition is comma > 0 rather than >= 0, so a leading comma is not used as the
            // split point, and such text falls through to the space rule.
            if (comma > 0)
            {
                contact.Surname = text.Substring(0, comma).Trim();
                contact.GivenName = text.Substring(comma + 1).Trim();
            }
            else
            {
                // Without a comma, the last space splits the text. For example, "Anna Maria
                // Muster" gives given name "Anna Maria" and surname Muster. A single word becomes
                // the surname.
                int space = text.LastIndexOf(' ');
                if (space > 0)
                {
                    contact.GivenName = text.Substring(0, space).Trim();
                    contact.Surname = text.Substring(space + 1).Trim();
                }
                else
                {
                    contact.Surname = text;
                }
            }
        }
        if (!string.IsNullOrWhiteSpace(email))
        {
            // The trimmed address becomes the first e-mail entry, which FillFields shows in the
            // first address box.
            contact.Emails.Add(email.Trim());
        }
        // isNew true makes the title read as a new contact until a name is entered, and makes
        // Delete discard the contact without a store call.
        ContactForm form = new ContactForm(host, contact, true);
        // Show is modeless and returns at once. The form is returned so the caller can keep a
        // reference to it.
        form.Show();
        return form;
    }

    /// <summary>Öffnet ein Fenster für einen bereits vorbereiteten neuen Kontakt.</summary>
    public static ContactForm ShowNew(MainForm host, ContactItem contact)
    {
        // The prepared item is used directly, not cloned, so Collect writes the user's edits into
        // the caller's object when the user saves.
        ContactForm form = new ContactForm(host, contact, true);
        form.Show();
        return form;
    }

    /// <summary>Öffnet ein Fenster zum Anzeigen vorhandener Kontaktdaten; ein bereits offenes Fenster wird nach vorn geholt.</summary>
    public static void ShowExisting(MainForm host, ContactItem contact)
    {
        // An existing window is matched by contact id, so each contact has at most one open
        // window.
        ContactForm existing = Application.OpenForms.OfType<ContactForm>().FirstOrDefault(f => f.ContactId == contact.Id);
        if (existing != null)
        {
            // A minimized window is restored before Activate, or activating it would leave it
            // invisible on the taskbar.
            if (existing.WindowState == FormWindowState.Minimized)
            {
                existing.WindowState = FormWindowState.Normal;
            }
            existing.Activate();
        }
        else
        {
            // The form edits a clone, so the caller's object stays unchanged until it is saved and
            // reloaded.
            new ContactForm(host, ContactVisuals.Clone(contact), false).Show();
        }
    }

    /// <summary>Zeigt den Kontakt zu einer Adresse: es wird ein vorhandener Kontakt mit dieser E-Mail-Adresse geöffnet, andernfalls kann ein neuer Kontakt angelegt werden.</summary>
    public static async Task ShowForAddressAsync(MainForm host, string name, string address, string accountId = null)
    {
        address = address.Trim();
        // A blank address, after trimming, ends the call without opening a window.
        if (address.Length == 0)
        {
            return;
        }
        try
        {
            // The store is searched first. Only when no contact holds this address is a new one
            // offered.
            ContactItem existing = await FindByEmailAsync(host, address);
            if (existing != null)
            {
                ShowExisting(host, existing);
            }
            else
            {
                // If no default contacts folder is returned, nothing opens and no message is
                // shown.
                FolderItem folder = await host.Session.Items.GetDefaultFolderAsync(FolderKind.Contacts, true, accountId);
                if (folder != null)
                {
                    // A name containing '@' is taken to be just the address again, so no name is
                    // prefilled.
                    ShowNew(host, folder, string.IsNullOrWhiteSpace(name) || name.Contains('@') ? null : name, address);
                }
            }
        }
        catch (Exception ex)
        {
            // Failures from the lookup or the folder query are shown in a message box and are not
            // rethrown to the caller.
            Program.ShowError(L.T("Kontakt öffnen"), ex);
        }
    }

    /// <summary>Sucht einen vorhandenen Kontakt, in dessen E-Mail-Adressen die angegebene Adresse vorkommt.</summary>
    public static Task<ContactItem> FindByEmailAsync(MainForm host, string address)
    {
        // Delegates the search to ContactCards, using the host's session.
        return ContactCards.FindByEmailAsync(host.Session, address);
    }

    // ------------------------------------------------------------------ Laden

    private async void ContactForm_Load(object? sender, EventArgs e)
    {
        // The icon is set even in the designer and without a host, before the early return below.
        Icon = IxneVioAppContext.WindowIcon;
        // In the designer, or when the parameterless constructor is used without a host, no
        // session exists. Fields and categories are then not loaded.
        if (DesignMode || _host == null)
        {
            return;
        }
        // Theming and toolbar icons are applied only when a host exists.
        Theme.Apply(toolStrip);
        btnSaveClose.Image = AppIcons.Large(AppIcon.Save);
        btnSaveNew.Image = AppIcons.Large(AppIcon.Plus);
        btnDelete.Image = AppIcons.Large(AppIcon.Delete);
        btnSendMail.Image = AppIcons.Large(AppIcon.NewMail);
        // FillFields runs before the categories load, because LoadCategoriesAsync treats the
        // checks FillFields set as the current selection.
        FillFields();
        try
        {
            // Load is an async void handler, so this catch is the only place where a failure to
            // load categories can be reported.
            await LoadCategoriesAsync();
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Kategorien laden"), ex);
        }
        // The given-name box gets the focus only after the fields and categories are in place.
        ActiveControl = txtGivenName;
    }

    /// <summary>Lädt alle verfügbaren Kategorien in die Kategorienliste.</summary>
    private async Task LoadCategoriesAsync()
    {
        List<CategoryItem> categories = await _host.Session.Items.GetCategoriesAsync();
        // The flag is set only after the await. The Add calls below raise ItemCheck, and without
        // the flag the reload would mark the form dirty.
        _loading = true;
        try
        {
            // bereits getroffene Auswahl in der Liste übernehmen, sonst die des Kontakts
            HashSet<string> checkedNames = clbCategories.Items.Count > 0
                ? new HashSet<string>(clbCategories.CheckedItems.Cast<string>(), StringComparer.OrdinalIgnoreCase)
                : new HashSet<string>(_contact.Categories, StringComparer.OrdinalIgnoreCase);
            // The current checks are read into checkedNames above before this Clear removes them.
            clbCategories.Items.Clear();
            // Store categories are ordered by their SortOrder and then by name, ignoring case in
            // the current culture.
            List<string> names = categories
                .OrderBy(c => c.SortOrder).ThenBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase)
                .Select(c => c.Name).ToList();
            // Kategorien, die nur am Kontakt selbst vorkommen
            foreach (string name in checkedNames.Where(s => !names.Contains(s, StringComparer.OrdinalIgnoreCase)))
            {
                names.Add(name);
            }
            foreach (string name in names)
            {
                clbCategories.Items.Add(name, checkedNames.Contains(name));
            }
        }
        finally
        {
            // The flag is reset in finally, so a failing Add cannot leave every later edit
            // ignored.
            _loading = false;
        }
    }

    // ------------------------------------------------------------------ Anzeige

    private void FillFields()
    {
        // The flag covers the whole fill, so none of the TextChanged handlers set _dirty or
        // rebuild the suggestions while the controls are being loaded.
        _loading = true;
        try
        {
            ContactItem c = _contact;
            txtTitle.Text = c.Title;
            txtGivenName.Text = c.GivenName;
            txtMiddleName.Text = c.MiddleName;
            txtSurname.Text = c.Surname;
            txtSuffix.Text = c.Suffix;
            txtNickname.Text = c.Nickname;
            txtCompany.Text = c.Company;
            txtDepartment.Text = c.Department;
            txtJobTitle.Text = c.JobTitle;
            // Blank entries are skipped and only the first three remaining addresses get a box.
            // Collect rebuilds Emails from these three boxes alone.
            List<string> mails = c.Emails.Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            txtEmail1.Text = mails.ElementAtOrDefault(0) ?? string.Empty;
            txtEmail2.Text = mails.ElementAtOrDefault(1) ?? string.Empty;
            txtEmail3.Text = mails.ElementAtOrDefault(2) ?? string.Empty;
            txtWebPage.Text = c.WebPage;
            txtBusinessPhone.Text = c.BusinessPhone;
            txtMobilePhone.Text = c.MobilePhone;
            txtHomePhone.Text = c.HomePhone;
            txtBusinessFax.Text = c.BusinessFax;
            SetAddress(c.BusinessAddress, txtBStreet, txtBPostalCode, txtBCity, txtBState, txtBCountry);
            SetAddress(c.HomeAddress, txtHStreet, txtHPostalCode, txtHCity, txtHState, txtHCountry);
            txtNotes.Text = c.Notes;
            // Geburtstage ohne Jahr (Jahr bis 1604) werden im laufenden Jahr angezeigt
            if (c.Birthday.HasValue && c.Birthday.Value.Year > 1604)
            {
                // Only the date part is shown. The stored Kind is replaced with Unspecified.
                dtpBirthday.Value = DateTime.SpecifyKind(c.Birthday.Value.Date, DateTimeKind.Unspecified);
                dtpBirthday.Checked = true;
            }
            else if (c.Birthday.HasValue)
            {
                DateTime d = c.Birthday.Value;
                // The day is clamped for years that are not leap years. For example, a stored 29
                // February is shown as 28 February, because Math.Min(29, 28) is 28.
                dtpBirthday.Value = new DateTime(DateTime.Today.Year, d.Month, Math.Min(d.Day, DateTime.DaysInMonth(DateTime.Today.Year, d.Month)));
                dtpBirthday.Checked = true;
            }
            else
            {
                // An unchecked picker still needs a value, so today's date is used.
                dtpBirthday.Value = DateTime.Today;
                dtpBirthday.Checked = false;
            }
            // The list starts with the contact's own categories, all checked. LoadCategoriesAsync
            // later merges in the store's categories around them.
            clbCategories.Items.Clear();
            foreach (string category in c.Categories)
            {
                clbCategories.Items.Add(category, true);
            }
            SetPhoto(c.Photo);
            // The suggestions must be rebuilt before the first one is read on the next line.
            UpdateFileAsSuggestions();
            string suggestion = cboFileAs.Items.Count > 0 ? (string)cboFileAs.Items[0] : string.Empty;
            cboFileAs.Text = string.IsNullOrWhiteSpace(c.DisplayName) ? suggestion : c.DisplayName;
            // A stored name equal to the current first suggestion is treated as automatic. It will
            // therefore follow later edits to the name fields.
            _fileAsManual = !string.IsNullOrWhiteSpace(c.DisplayName) && c.DisplayName != suggestion;
            // Delete stays enabled for both new and existing contacts. btnDelete_Click tells the
            // two cases apart.
            btnDelete.Enabled = true;
            // A freshly filled form counts as unchanged. This matters after Save & New reuses the
            // window.
            _dirty = false;
            UpdateTitle();
        }
        finally
        {
            _loading = false;
        }
    }

    private static void SetAddress(PostalAddress a, TextBox street, TextBox zip, TextBox city, TextBox state, TextBox country)
    {
        // Line breaks are normalised to CRLF because the multiline TextBox only shows
        // Environment.NewLine breaks correctly.
        street.Text = (a.Street ?? string.Empty).Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
        zip.Text = a.PostalCode;
        city.Text = a.City;
        state.Text = a.State;
        country.Text = a.Country;
    }

    /// <summary>
    /// All five parts are trimmed, so trailing line breaks typed in the street box are not stored.
    /// </summary>
    private static PostalAddress GetAddress(TextBox street, TextBox zip, TextBox city, TextBox state, TextBox country)
    {
        return new PostalAddress
        {
            Street = street.Text.Trim(),
            PostalCode = zip.Text.Trim(),
            City = city.Text.Trim(),
            State = state.Text.Trim(),
            Country = country.Text.Trim()
        };
    }

    /// <summary>„Speichern unter"-Vorschläge: Nachname, Vorname; Vorname Nachname; Firma (…). Es wird immer der erste verwendet, wenn der Anwender nicht von Hand etwas anderes einträgt.</summary>
    private List<string> FileAsSuggestions()
    {
        // given joins the given and middle names, and sn joins the surname and suffix, leaving out
        // blank parts.
        string given = string.Join(" ", new[] { txtGivenName.Text.Trim(), txtMiddleName.Text.Trim() }.Where(s => s.Length > 0));
        string sn = string.Join(" ", new[] { txtSurname.Text.Trim(), txtSuffix.Text.Trim() }.Where(s => s.Length > 0));
        string co = txtCompany.Text.Trim();
        List<string> result = new List<string>();
        // Example: given "Anna", middle "Maria", surname "Muster" and suffix "jun." give pnf
        // "Muster jun., Anna Maria" and fnf "Anna Maria Muster jun.". The title box takes no part
        // in any suggestion.
        string pnf = string.Join(", ", new[] { sn, given }.Where(s => s.Length > 0));
        string fnf = string.Join(" ", new[] { given, sn }.Where(s => s.Length > 0));
        if (pnf.Length > 0)
        {
            result.Add(pnf);
        }
        if (fnf.Length > 0)
        {
            result.Add(fnf);
        }
        // With a company text K and pnf "Muster, Anna", three more suggestions follow: "Muster,
        // Anna (K)", "K (Muster, Anna)" and "K". Without a name, only "K" is added.
        if (co.Length > 0)
        {
            if (pnf.Length > 0)
            {
                result.Add(pnf + " (" + co + ")");
                result.Add(co + " (" + pnf + ")");
            }
            result.Add(co);
        }
        // If there is no name and no company, the first e-mail address becomes the only
        // suggestion.
        if (result.Count == 0 && txtEmail1.Text.Trim().Length > 0)
        {
            result.Add(txtEmail1.Text.Trim());
        }
        // Distinct removes repeats. For example, a surname alone gives "Muster" both as pnf and as
        // fnf, and it is listed only once.
        return result.Distinct().ToList();
    }

    private void UpdateFileAsSuggestions()
    {
        // The text is captured before the item list is cleared, so that a hand-typed value can be
        // restored afterwards.
        string current = cboFileAs.Text;
        // The caller's _loading value is saved and restored instead of being reset to false. When
        // FillFields calls this, the flag must stay set, or the text assignments below would mark
        // the form dirty partway through loading.
        bool loading = _loading;
        _loading = true;
        try
        {
            // BeginUpdate and EndUpdate stop the combo from redrawing after each Add while the
            // list is rebuilt.
            cboFileAs.BeginUpdate();
            cboFileAs.Items.Clear();
            foreach (string suggestion in FileAsSuggestions())
            {
                cboFileAs.Items.Add(suggestion);
            }
            cboFileAs.EndUpdate();
            // If the user has not typed a name by hand, the first suggestion is always used. A
            // hand-typed value is put back after the item list is rebuilt.
            if (!_fileAsManual)
            {
                cboFileAs.Text = cboFileAs.Items.Count > 0 ? (string)cboFileAs.Items[0] : string.Empty;
            }
            else
            {
                cboFileAs.Text = current;
            }
        }
        finally
        {
            _loading = loading;
        }
    }

    /// <summary>
    /// Handles the title, name, suffix and company boxes. Each edit rebuilds the suggestions before
    /// it marks the form dirty.
    /// </summary>
    private void nameField_TextChanged(object? sender, EventArgs e)
    {
        if (_loading)
        {
            return;
        }
        UpdateFileAsSuggestions();
        MarkDirty();
    }

    private void cboFileAs_TextChanged(object? sender, EventArgs e)
    {
        if (_loading)
        {
            return;
        }
        // The user's text is compared with the first suggestion of the list that is currently
        // shown.
        string suggestion = cboFileAs.Items.Count > 0 ? (string)cboFileAs.Items[0] : string.Empty;
        // The name counts as manual only when it is non-empty and differs from the first
        // suggestion. Clearing the box, or picking the first entry, turns automatic updating back
        // on.
        _fileAsManual = cboFileAs.Text.Length > 0 && cboFileAs.Text != suggestion;
        MarkDirty();
    }

    /// <summary>
    /// Handles every other text box and the birthday picker. These controls do not affect the
    /// suggestions, apart from the first e-mail box below.
    /// </summary>
    private void field_Changed(object? sender, EventArgs e)
    {
        if (_loading)
        {
            return;
        }
        // The first address only matters while there is at most one suggestion, which is the
        // e-mail fallback. Once a name or company exists, address edits do not change the list.
        if (sender == txtEmail1 && cboFileAs.Items.Count <= 1)
        {
            UpdateFileAsSuggestions();
        }
        MarkDirty();
    }

    /// <summary>
    /// ItemCheck fires before the check state changes. The handler only records that something was
    /// edited.
    /// </summary>
    private void clbCategories_ItemCheck(object? sender, ItemCheckEventArgs e)
    {
        if (!_loading)
        {
            MarkDirty();
        }
    }

    private void MarkDirty()
    {
        _dirty = true;
        UpdateTitle();
        // The avatar is drawn from the name fields when there is no photo, so it is repainted on
        // every edit.
        picPhoto.Invalidate();
    }

    private void UpdateTitle()
    {
        // The title is the "file as" text, or a fallback when that text is empty. " *" is appended
        // when the form is dirty, then the translated suffix.
        string name = cboFileAs.Text.Trim();
        // An asterisk in the title marks unsaved changes.
        Text = (name.Length == 0 ? (_isNew ? L.T("Neuer Kontakt") : "Kontakt") : name) + (_dirty ? " *" : string.Empty) + L.T(" – Kontakt");
    }

    // ------------------------------------------------------------------ Bild

    private void SetPhoto(byte[] data)
    {
        // An empty array is treated like no photo, so the remove button stays disabled for it.
        _photo = data != null && data.Length > 0 ? data : null;
        // The PictureBox is detached before the old image is disposed, so it never holds a
        // disposed Image.
        picPhoto.Image = null;
        // The previous image is released on every change, so switching photos repeatedly does not
        // keep old images alive.
        _photoImage?.Dispose();
        _photoImage = ContactVisuals.LoadImage(_photo);
        picPhoto.Image = _photoImage;
        // The remove button is enabled only while a non-empty photo is held.
        btnPhotoRemove.Enabled = _photo != null;
    }

    private void btnPhotoChoose_Click(object? sender, EventArgs e)
    {
        // The dialog is disposed when the using block ends, whether or not a file was chosen.
        using (OpenFileDialog dialog = new OpenFileDialog())
        {
            dialog.Title = L.T("Bild für den Kontakt wählen");
            dialog.Filter = L.T("Bilder (*.jpg;*.jpeg;*.png;*.bmp;*.gif)|*.jpg;*.jpeg;*.png;*.bmp;*.gif|Alle Dateien (*.*)|*.*");
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    // The file's image is converted to JPEG bytes by ContactVisuals.ToJpeg and
                    // disposed right away. Only the bytes are kept, through SetPhoto.
                    using (Image image = Image.FromFile(dialog.FileName))
                    {
                        SetPhoto(ContactVisuals.ToJpeg(image, 256));
                        MarkDirty();
                    }
                }
                catch (Exception ex)
                {
                    // If the file cannot be read or converted, SetPhoto is not reached and the
                    // previous photo stays.
                    Program.ShowError(L.T("Bild laden"), ex);
                }
            }
        }
    }

    private void btnPhotoRemove_Click(object? sender, EventArgs e)
    {
        // Removing the photo counts as an edit, so saving stores a contact without a photo.
        SetPhoto(null);
        MarkDirty();
    }

    private void picPhoto_Paint(object? sender, PaintEventArgs e)
    {
        // When an image is set, the PictureBox has already drawn it and no avatar is needed.
        if (picPhoto.Image != null)
        {
            return;                                       // das Bild selbst anzeigen
        }
        // ohne Bild einen Avatar aus dem Namen zeichnen
        ContactItem preview = new ContactItem
        {
            GivenName = txtGivenName.Text,
            Surname = txtSurname.Text,
            DisplayName = cboFileAs.Text
        };
        // The avatar leaves an 8-pixel margin on each side. In the 96×96 box it becomes 80×80,
        // drawn at offset 8,8.
        int size = Math.Min(picPhoto.ClientSize.Width, picPhoto.ClientSize.Height) - 16;
        Rectangle bounds = new Rectangle((picPhoto.ClientSize.Width - size) / 2, (picPhoto.ClientSize.Height - size) / 2, size, size);
        ContactVisuals.DrawAvatar(e.Graphics, bounds, preview);
    }

    private void btnCopyAddress_Click(object? sender, EventArgs e)
    {
        // The home fields are overwritten, blank ones included. Each assignment raises
        // field_Changed, which marks the form dirty.
        txtHStreet.Text = txtBStreet.Text;
        txtHPostalCode.Text = txtBPostalCode.Text;
        txtHCity.Text = txtBCity.Text;
        txtHState.Text = txtBState.Text;
        txtHCountry.Text = txtBCountry.Text;
    }

    private async void btnManageCategories_Click(object? sender, EventArgs e)
    {
        // Without a host there is no session to open the dialog with.
        if (_host == null)
        {
            return;
        }
        try
        {
            // The dialog is modal. The categories are reloaded after it closes, whatever its
            // result, so renamed or deleted categories show up while the current checks stay.
            using (CategoriesDialog dialog = new CategoriesDialog(_host.Session))
            {
                dialog.ShowDialog(this);
            }
            await LoadCategoriesAsync();
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Kategorien"), ex);
        }
    }

    // ------------------------------------------------------------------ speichern

    private void Collect()
    {
        // Collect writes into the edited object itself. Properties not assigned here keep the
        // values they already had.
        ContactItem c = _contact;
        c.Title = txtTitle.Text.Trim();
        c.GivenName = txtGivenName.Text.Trim();
        c.MiddleName = txtMiddleName.Text.Trim();
        c.Surname = txtSurname.Text.Trim();
        c.Suffix = txtSuffix.Text.Trim();
        c.Nickname = txtNickname.Text.Trim();
        c.Company = txtCompany.Text.Trim();
        c.Department = txtDepartment.Text.Trim();
        c.JobTitle = txtJobTitle.Text.Trim();
        // Empty address boxes are dropped. For example, an address in box 2 alone is saved as the
        // first address and shown in box 1 the next time.
        c.Emails = new[] { txtEmail1.Text, txtEmail2.Text, txtEmail3.Text }
            .Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        c.WebPage = txtWebPage.Text.Trim();
        c.BusinessPhone = txtBusinessPhone.Text.Trim();
        c.MobilePhone = txtMobilePhone.Text.Trim();
        c.HomePhone = txtHomePhone.Text.Trim();
        c.BusinessFax = txtBusinessFax.Text.Trim();
        c.BusinessAddress = GetAddress(txtBStreet, txtBPostalCode, txtBCity, txtBState, txtBCountry);
        c.HomeAddress = GetAddress(txtHStreet, txtHPostalCode, txtHCity, txtHState, txtHCountry);
        // Notes are stored untrimmed, unlike every other text field.
        c.Notes = txtNotes.Text;
        DateTime? original = c.Birthday;
        DateTime chosen = dtpBirthday.Value.Date;
        // An unchecked picker clears the birthday.
        if (!dtpBirthday.Checked)
        {
            c.Birthday = null;
        }
        else if (original.HasValue && original.Value.Year <= 1604
            && original.Value.Month == chosen.Month && Math.Min(original.Value.Day, DateTime.DaysInMonth(chosen.Year, chosen.Month)) == chosen.Day)
        {
            c.Birthday = original;                        // unverändert: Geburtstag ohne Jahr erhalten
        }
        else
        {
            // The picker's date-only value is stored with Kind Utc. It is read back above through
            // its Date part only.
            c.Birthday = DateTime.SpecifyKind(chosen, DateTimeKind.Utc);
        }
        // The checked categories are stored in the order the list shows them.
        c.Categories = clbCategories.CheckedItems.Cast<string>().ToList();
        c.Photo = _photo;
        // Every contact saved from this form is stored as a single contact, not as a group.
        c.IsGroup = false;
        // FileAs and DisplayName both receive the same value.
        string fileAs = cboFileAs.Text.Trim();
        // If the name box is left empty, the first suggestion is saved instead. If there are no
        // suggestions, an empty string is saved.
        c.FileAs = c.DisplayName = fileAs.Length > 0 ? fileAs : FileAsSuggestions().FirstOrDefault() ?? string.Empty;
    }

    /// <summary>Prüft die Pflichteingaben; bei einer ungültigen E-Mail-Adresse wird auf die Registerkarte „Allgemein" gewechselt.</summary>
    private bool ValidateInput(out string message)
    {
        message = string.Empty;
        // Any one of a name, a company, an address or a typed "file as" text is enough to pass
        // this check.
        bool hasName = new[] { txtGivenName, txtSurname, txtCompany, txtEmail1, txtEmail2, txtEmail3 }
            .Any(t => t.Text.Trim().Length > 0) || cboFileAs.Text.Trim().Length > 0;
        if (!hasName)
        {
            message = L.T("Bitte einen Namen, eine Firma oder eine E-Mail-Adresse eingeben.");
            return false;
        }
        // The boxes are checked in order, and the first bad address stops the check and receives
        // the focus.
        foreach (TextBox box in new[] { txtEmail1, txtEmail2, txtEmail3 })
        {
            string value = box.Text.Trim();
            // This is only a rough test: a value with '@' and no spaces passes.
            if (value.Length > 0 && (!value.Contains('@') || value.Contains(' ')))
            {
                message = L.T("„{0}“ ist keine gültige E-Mail-Adresse.", value);
                // The General tab is selected before Focus, because a control on a hidden tab page
                // cannot take the focus.
                tabControl.SelectedTab = tabGeneral;
                box.Focus();
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns true only when the store call succeeded. Callers close or reset the form only in
    /// that case.
    /// </summary>
    private async Task<bool> SaveAsync()
    {
        // _saving blocks a second save while one is awaited, for example from repeated Ctrl+S or a
        // save queued from FormClosing.
        if (_host == null || _saving)
        {
            return false;
        }
        if (!ValidateInput(out string message))
        {
            MessageBox.Show(this, message, L.T("Kontakt speichern"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }
        _saving = true;
        try
        {
            // Collect runs only after validation has passed. If the store call then fails,
            // _contact already holds the collected values and _dirty stays set.
            Collect();
            await _host.Session.Items.SaveContactAsync(_contact);
            // The compose address book is invalidated so the next lookup sees the changed contact.
            _host.Compose.InvalidateAddressBook();
            _isNew = false;
            _dirty = false;
            UpdateTitle();
            return true;
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Kontakt speichern"), ex);
            return false;
        }
        finally
        {
            _saving = false;
        }
    }

    // ------------------------------------------------------------------ Symbolleiste

    private async void btnSaveClose_Click(object? sender, EventArgs e)
    {
        // The window closes only after a successful save. A failed or rejected save leaves it open
        // with the user's edits.
        if (await SaveAsync())
        {
            Close();
        }
    }

    private async void btnSaveNew_Click(object? sender, EventArgs e)
    {
        if (!await SaveAsync())
        {
            return;
        }
        // The next new contact inherits the folder, the account and a copy of the categories. The
        // copy keeps the saved contact's list from being shared.
        _contact = new ContactItem { FolderId = _contact.FolderId, AccountId = _contact.AccountId, Categories = new List<string>(_contact.Categories) };
        _isNew = true;
        // This is reset before FillFields so the new, empty contact gets automatic "file as"
        // suggestions.
        _fileAsManual = false;
        FillFields();
        // _host cannot be null here, because SaveAsync returned false without a host.
        if (_host != null)
        {
            // Categories are reloaded after FillFields, so the copied categories stay checked and
            // the store's other categories appear unchecked again.
            await LoadCategoriesAsync();
        }
        // The view returns to the General tab with the focus on the given name, ready for the next
        // contact.
        tabControl.SelectedTab = tabGeneral;
        txtGivenName.Focus();
    }

    private async void btnDelete_Click(object? sender, EventArgs e)
    {
        if (_host == null)
        {
            return;
        }
        if (_isNew)
        {
            // A new contact that was never edited closes without asking. Clearing _dirty keeps
            // FormClosing from offering to save what was just discarded.
            if (!_dirty || MessageBox.Show(this, L.T("Den neuen Kontakt verwerfen?"), L.T("Löschen"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                _dirty = false;
                Close();
            }
            return;
        }
        // The confirmation names the contact by its FileAs value as last loaded or saved, not by
        // the text currently typed.
        if (MessageBox.Show(this, L.T("„{0}“ löschen?", _contact.FileAs), L.T("Löschen"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        {
            return;
        }
        try
        {
            // On failure the window stays open and _dirty keeps its value.
            await _host.Session.Items.DeleteContactAsync(_contact);
            _host.Compose.InvalidateAddressBook();
            // _dirty is cleared so closing a deleted contact does not ask whether to save it.
            _dirty = false;
            Close();
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Kontakt löschen"), ex);
        }
    }

    /// <summary>Öffnet eine neue E-Mail an die erste Adresse des Kontakts.</summary>
    private async void btnSendMail_Click(object? sender, EventArgs e)
    {
        if (_host == null)
        {
            return;
        }
        // Only entries containing '@' are used, and the message is addressed to the first of them.
        // The other addresses are ignored.
        List<string> addresses = new[] { txtEmail1.Text, txtEmail2.Text, txtEmail3.Text }
            .Select(s => s.Trim()).Where(s => s.Contains('@')).ToList();
        if (addresses.Count == 0)
        {
            MessageBox.Show(this, L.T("Der Kontakt hat keine E-Mail-Adresse."), L.T("E-Mail senden"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // This temporary contact exists only to build the display name used for the recipient.
        ContactItem temp = new ContactItem
        {
            GivenName = txtGivenName.Text.Trim(),
            MiddleName = txtMiddleName.Text.Trim(),
            Surname = txtSurname.Text.Trim(),
            DisplayName = cboFileAs.Text.Trim()
        };
        try
        {
            // The form is passed to NewMessageAsync as the owner window.
            await _host.Compose.NewMessageAsync(this, new[] { new AddressInfo(ContactVisuals.DisplayForMail(temp), addresses[0]) });
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("E-Mail senden"), ex);
        }
    }

    // ------------------------------------------------------------------ Schließen und Tastatur

    private void ContactForm_FormClosing(object? sender, FormClosingEventArgs e)
    {
        // Without a host nothing can be saved, so the window closes without a prompt even when
        // edits exist.
        if (!_dirty || _host == null)
        {
            return;
        }
        // This prompt appears only when something was edited and a host exists. Cancel keeps the
        // window open, and No closes it without saving.
        DialogResult result = MessageBox.Show(this, L.T("Möchten Sie die Änderungen an diesem Kontakt speichern?"), "Kontakt", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        if (result == DialogResult.Cancel)
        {
            e.Cancel = true;
        }
        else if (result == DialogResult.Yes)
        {
            // The close is cancelled first and the save runs after the message box's modal loop
            // has ended. A successful save clears _dirty, so the second Close passes FormClosing
            // without asking again. If the save fails, the window stays open with its edits.
            e.Cancel = true;
            // nach Abschluss der Modalschleife speichern und erst danach schließen
            BeginInvoke(new Action(async () =>
            {
                if (await SaveAsync())
                {
                    Close();
                }
            }));
        }
    }

    /// <summary>
    /// ProcessCmdKey sees the keys before the focused control does, so Escape and Ctrl+S work from
    /// any box.
    /// </summary>
    protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
    {
        if (keyData == Keys.Escape)
        {
            // Escape goes through Close, so unsaved edits still trigger the save prompt in
            // FormClosing.
            Close();
            return true;
        }
        // An exact match is required, so Ctrl+Shift+S is not handled here.
        if (keyData == (Keys.Control | Keys.S))
        {
            // Ctrl+S saves and closes in the same way as the toolbar button.
            btnSaveClose_Click(this, EventArgs.Empty);
            return true;
        }
        return base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>
    /// The base handler runs first, and the photo image is released after it.
    /// </summary>
    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        base.OnFormClosed(e);
        // The image is detached and disposed here because it was created by ContactVisuals and is
        // not owned by components.
        picPhoto.Image = null;
        _photoImage?.Dispose();
        _photoImage = null;
    }

    // ------------------------------------------------------------------ Designer

    private IContainer components;
    /// <summary>
    /// Toolbar holding the save, delete and send buttons. ContactForm_Load themes it and sets its
    /// icons.
    /// </summary>
    private ToolStrip toolStrip;
    private ToolStripButton btnSaveClose;
    private ToolStripButton btnSaveNew;
    private ToolStripSeparator sep1;
    private ToolStripButton btnDelete;
    private ToolStripSeparator sep2;
    private ToolStripButton btnSendMail;
    private TabControl tabControl;
    private TabPage tabGeneral;
    private TabPage tabAddresses;
    private TabPage tabNotes;
    private Label lblTitle;
    private TextBox txtTitle;
    private Label lblGivenName;
    private TextBox txtGivenName;
    private Label lblMiddleName;
    private TextBox txtMiddleName;
    private Label lblSurname;
    private TextBox txtSurname;
    private Label lblSuffix;
    private TextBox txtSuffix;
    private Label lblFileAs;
    /// <summary>
    /// Editable combo that lists the "file as" suggestions. Free text typed into it sets
    /// _fileAsManual.
    /// </summary>
    private ComboBox cboFileAs;
    private Label lblNickname;
    private TextBox txtNickname;
    private Label lblCompany;
    private TextBox txtCompany;
    private Label lblDepartment;
    private TextBox txtDepartment;
    private Label lblJobTitle;
    private TextBox txtJobTitle;
    private Label lblBirthday;
    /// <summary>
    /// Picker with a check box. Leaving it unchecked means the contact has no birthday.
    /// </summary>
    private DateTimePicker dtpBirthday;
    /// <summary>
    /// A 96×96 box in zoom mode. Clicking it opens the photo dialog, and its Paint handler draws an
    /// avatar while no image is set.
    /// </summary>
    private PictureBox picPhoto;
    private Button btnPhotoChoose;
    private Button btnPhotoRemove;
    private Label lblEmail1;
    private TextBox txtEmail1;
    private Label lblEmail2;
    private TextBox txtEmail2;
    private Label lblEmail3;
    private TextBox txtEmail3;
    private Label lblWebPage;
    private TextBox txtWebPage;
    private Label lblBusinessPhone;
    private TextBox txtBusinessPhone;
    private Label lblMobilePhone;
    private TextBox txtMobilePhone;
    private Label lblHomePhone;
    private TextBox txtHomePhone;
    private Label lblBusinessFax;
    private TextBox txtBusinessFax;
    private Label lblPhones;
    private GroupBox grpBusiness;
    private Label lblBStreet;
    private TextBox txtBStreet;
    private Label lblBPostalCode;
    private TextBox txtBPostalCode;
    private TextBox txtBCity;
    private Label lblBState;
    private TextBox txtBState;
    private Label lblBCountry;
    private TextBox txtBCountry;
    private GroupBox grpHome;
    private Label lblHStreet;
    private TextBox txtHStreet;
    private Label lblHPostalCode;
    private TextBox txtHPostalCode;
    private TextBox txtHCity;
    private Label lblHState;
    private TextBox txtHState;
    private Label lblHCountry;
    private TextBox txtHCountry;
    private Button btnCopyAddress;
    private Label lblNotes;
    private TextBox txtNotes;
    private Label lblCategories;
    /// <summary>
    /// List with CheckOnClick set, so a single click toggles a category and raises ItemCheck.
    /// </summary>
    private CheckedListBox clbCategories;
    private Button btnManageCategories;
    /// <summary>
    /// Created inside components, so Dispose(bool) releases it along with the container.
    /// </summary>
    private ToolTip toolTip;

    protected override void Dispose(bool disposing)
    {
        // components holds only the ToolTip. The controls themselves are disposed through the
        // form's Controls collection by the base class.
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates the controls, places them on the General, Addresses, and Notes and Categories tabs,
    /// and wires the events. Title, name, suffix and company boxes go to nameField_TextChanged,
    /// cboFileAs to its own handler, and the other boxes and the picker to field_Changed.
    /// KeyPreview is set on the form.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        toolTip = new ToolTip(components);
        toolStrip = new ToolStrip();
        btnSaveClose = new ToolStripButton();
        btnSaveNew = new ToolStripButton();
        sep1 = new ToolStripSeparator();
        btnDelete = new ToolStripButton();
        sep2 = new ToolStripSeparator();
        btnSendMail = new ToolStripButton();
        tabControl = new TabControl();
        tabGeneral = new TabPage();
        tabAddresses = new TabPage();
        tabNotes = new TabPage();
        lblTitle = new Label();
        txtTitle = new TextBox();
        lblGivenName = new Label();
        txtGivenName = new TextBox();
        lblMiddleName = new Label();
        txtMiddleName = new TextBox();
        lblSurname = new Label();
        txtSurname = new TextBox();
        lblSuffix = new Label();
        txtSuffix = new TextBox();
        lblFileAs = new Label();
        cboFileAs = new ComboBox();
        lblNickname = new Label();
        txtNickname = new TextBox();
        lblCompany = new Label();
        txtCompany = new TextBox();
        lblDepartment = new Label();
        txtDepartment = new TextBox();
        lblJobTitle = new Label();
        txtJobTitle = new TextBox();
        lblBirthday = new Label();
        dtpBirthday = new DateTimePicker();
        picPhoto = new PictureBox();
        btnPhotoChoose = new Button();
        btnPhotoRemove = new Button();
        lblEmail1 = new Label();
        txtEmail1 = new TextBox();
        lblEmail2 = new Label();
        txtEmail2 = new TextBox();
        lblEmail3 = new Label();
        txtEmail3 = new TextBox();
        lblWebPage = new Label();
        txtWebPage = new TextBox();
        lblBusinessPhone = new Label();
        txtBusinessPhone = new TextBox();
        lblMobilePhone = new Label();
        txtMobilePhone = new TextBox();
        lblHomePhone = new Label();
        txtHomePhone = new TextBox();
        lblBusinessFax = new Label();
        txtBusinessFax = new TextBox();
        lblPhones = new Label();
        grpBusiness = new GroupBox();
        lblBStreet = new Label();
        txtBStreet = new TextBox();
        lblBPostalCode = new Label();
        txtBPostalCode = new TextBox();
        txtBCity = new TextBox();
        lblBState = new Label();
        txtBState = new TextBox();
        lblBCountry = new Label();
        txtBCountry = new TextBox();
        grpHome = new GroupBox();
        lblHStreet = new Label();
        txtHStreet = new TextBox();
        lblHPostalCode = new Label();
        txtHPostalCode = new TextBox();
        txtHCity = new TextBox();
        lblHState = new Label();
        txtHState = new TextBox();
        lblHCountry = new Label();
        txtHCountry = new TextBox();
        btnCopyAddress = new Button();
        lblNotes = new Label();
        txtNotes = new TextBox();
        lblCategories = new Label();
        clbCategories = new CheckedListBox();
        btnManageCategories = new Button();
        toolStrip.SuspendLayout();
        tabControl.SuspendLayout();
        tabGeneral.SuspendLayout();
        tabAddresses.SuspendLayout();
        tabNotes.SuspendLayout();
        ((ISupportInitialize)picPhoto).BeginInit();
        grpBusiness.SuspendLayout();
        grpHome.SuspendLayout();
        SuspendLayout();
        //
        // toolStrip
        //
        toolStrip.Items.AddRange(new ToolStripItem[] { btnSaveClose, btnSaveNew, sep1, btnDelete, sep2, btnSendMail });
        toolStrip.GripStyle = ToolStripGripStyle.Hidden;
        toolStrip.ImageScalingSize = new Size(32, 32);
        toolStrip.Location = new Point(0, 0);
        toolStrip.Name = "toolStrip";
        toolStrip.Padding = new Padding(6, 2, 6, 2);
        toolStrip.Size = new Size(760, 62);
        toolStrip.TabIndex = 0;
        toolStrip.Text = "Befehle";
        //
        // btnSaveClose
        //
        btnSaveClose.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnSaveClose.ImageScaling = ToolStripItemImageScaling.None;
        btnSaveClose.Name = "btnSaveClose";
        btnSaveClose.Size = new Size(120, 55);
        btnSaveClose.Text = "Speichern && schließen";
        btnSaveClose.TextImageRelation = TextImageRelation.ImageAboveText;
        btnSaveClose.ToolTipText = "Speichern und schließen (Strg+S)";
        btnSaveClose.Click += btnSaveClose_Click;
        //
        // btnSaveNew
        //
        btnSaveNew.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnSaveNew.ImageScaling = ToolStripItemImageScaling.None;
        btnSaveNew.Name = "btnSaveNew";
        btnSaveNew.Size = new Size(96, 55);
        btnSaveNew.Text = "Speichern && neu";
        btnSaveNew.TextImageRelation = TextImageRelation.ImageAboveText;
        btnSaveNew.ToolTipText = "Speichern und einen weiteren Kontakt anlegen";
        btnSaveNew.Click += btnSaveNew_Click;
        //
        // sep1
        //
        sep1.Name = "sep1";
        sep1.Size = new Size(6, 58);
        //
        // btnDelete
        //
        btnDelete.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnDelete.ImageScaling = ToolStripItemImageScaling.None;
        btnDelete.Name = "btnDelete";
        btnDelete.Size = new Size(60, 55);
        btnDelete.Text = "Löschen";
        btnDelete.TextImageRelation = TextImageRelation.ImageAboveText;
        btnDelete.ToolTipText = "Kontakt löschen";
        btnDelete.Click += btnDelete_Click;
        //
        // sep2
        //
        sep2.Name = "sep2";
        sep2.Size = new Size(6, 58);
        //
        // btnSendMail
        //
        btnSendMail.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnSendMail.ImageScaling = ToolStripItemImageScaling.None;
        btnSendMail.Name = "btnSendMail";
        btnSendMail.Size = new Size(84, 55);
        btnSendMail.Text = "E-Mail senden";
        btnSendMail.TextImageRelation = TextImageRelation.ImageAboveText;
        btnSendMail.ToolTipText = "Neue E-Mail an diesen Kontakt";
        btnSendMail.Click += btnSendMail_Click;
        //
        // tabControl
        //
        tabControl.Controls.Add(tabGeneral);
        tabControl.Controls.Add(tabAddresses);
        tabControl.Controls.Add(tabNotes);
        tabControl.Dock = DockStyle.Fill;
        tabControl.Location = new Point(0, 62);
        tabControl.Name = "tabControl";
        tabControl.Padding = new Point(12, 4);
        tabControl.SelectedIndex = 0;
        tabControl.Size = new Size(760, 498);
        tabControl.TabIndex = 1;
        //
        // tabGeneral
        //
        tabGeneral.Controls.Add(lblTitle);
        tabGeneral.Controls.Add(txtTitle);
        tabGeneral.Controls.Add(lblGivenName);
        tabGeneral.Controls.Add(txtGivenName);
        tabGeneral.Controls.Add(lblMiddleName);
        tabGeneral.Controls.Add(txtMiddleName);
        tabGeneral.Controls.Add(lblSurname);
        tabGeneral.Controls.Add(txtSurname);
        tabGeneral.Controls.Add(lblSuffix);
        tabGeneral.Controls.Add(txtSuffix);
        tabGeneral.Controls.Add(lblFileAs);
        tabGeneral.Controls.Add(cboFileAs);
        tabGeneral.Controls.Add(lblNickname);
        tabGeneral.Controls.Add(txtNickname);
        tabGeneral.Controls.Add(lblCompany);
        tabGeneral.Controls.Add(txtCompany);
        tabGeneral.Controls.Add(lblDepartment);
        tabGeneral.Controls.Add(txtDepartment);
        tabGeneral.Controls.Add(lblJobTitle);
        tabGeneral.Controls.Add(txtJobTitle);
        tabGeneral.Controls.Add(lblBirthday);
        tabGeneral.Controls.Add(dtpBirthday);
        tabGeneral.Controls.Add(picPhoto);
        tabGeneral.Controls.Add(btnPhotoChoose);
        tabGeneral.Controls.Add(btnPhotoRemove);
        tabGeneral.Controls.Add(lblEmail1);
        tabGeneral.Controls.Add(txtEmail1);
        tabGeneral.Controls.Add(lblEmail2);
        tabGeneral.Controls.Add(txtEmail2);
        tabGeneral.Controls.Add(lblEmail3);
        tabGeneral.Controls.Add(txtEmail3);
        tabGeneral.Controls.Add(lblWebPage);
        tabGeneral.Controls.Add(txtWebPage);
        tabGeneral.Controls.Add(lblBusinessPhone);
        tabGeneral.Controls.Add(txtBusinessPhone);
        tabGeneral.Controls.Add(lblMobilePhone);
        tabGeneral.Controls.Add(txtMobilePhone);
        tabGeneral.Controls.Add(lblHomePhone);
        tabGeneral.Controls.Add(txtHomePhone);
        tabGeneral.Controls.Add(lblBusinessFax);
        tabGeneral.Controls.Add(txtBusinessFax);
        tabGeneral.Controls.Add(lblPhones);
        tabGeneral.BackColor = Color.White;
        tabGeneral.Location = new Point(4, 28);
        tabGeneral.Name = "tabGeneral";
        tabGeneral.Padding = new Padding(3);
        tabGeneral.Size = new Size(752, 466);
        tabGeneral.TabIndex = 0;
        tabGeneral.Text = "Allgemein";
        //
        // tabAddresses
        //
        tabAddresses.Controls.Add(grpBusiness);
        tabAddresses.Controls.Add(grpHome);
        tabAddresses.Controls.Add(btnCopyAddress);
        tabAddresses.BackColor = Color.White;
        tabAddresses.Location = new Point(4, 28);
        tabAddresses.Name = "tabAddresses";
        tabAddresses.Padding = new Padding(3);
        tabAddresses.Size = new Size(752, 466);
        tabAddresses.TabIndex = 1;
        tabAddresses.Text = "Adressen";
        //
        // tabNotes
        //
        tabNotes.Controls.Add(lblNotes);
        tabNotes.Controls.Add(txtNotes);
        tabNotes.Controls.Add(lblCategories);
        tabNotes.Controls.Add(clbCategories);
        tabNotes.Controls.Add(btnManageCategories);
        tabNotes.BackColor = Color.White;
        tabNotes.Location = new Point(4, 28);
        tabNotes.Name = "tabNotes";
        tabNotes.Padding = new Padding(3);
        tabNotes.Size = new Size(752, 466);
        tabNotes.TabIndex = 2;
        tabNotes.Text = "Notizen und Kategorien";
        //
        // lblTitle
        //
        lblTitle.AutoSize = true;
        lblTitle.Location = new Point(16, 19);
        lblTitle.Name = "lblTitle";
        lblTitle.Size = new Size(110, 15);
        lblTitle.TabIndex = 0;
        lblTitle.Text = "Anrede/Titel:";
        //
        // txtTitle
        //
        txtTitle.Location = new Point(140, 16);
        txtTitle.Name = "txtTitle";
        txtTitle.Size = new Size(220, 23);
        txtTitle.TabIndex = 1;
        toolTip.SetToolTip(txtTitle, "Anrede oder akademischer Titel, z. B. Dr. oder Mag.");
        txtTitle.TextChanged += nameField_TextChanged;
        //
        // lblGivenName
        //
        lblGivenName.AutoSize = true;
        lblGivenName.Location = new Point(16, 48);
        lblGivenName.Name = "lblGivenName";
        lblGivenName.Size = new Size(110, 15);
        lblGivenName.TabIndex = 2;
        lblGivenName.Text = "Vorname:";
        //
        // txtGivenName
        //
        txtGivenName.Location = new Point(140, 45);
        txtGivenName.Name = "txtGivenName";
        txtGivenName.Size = new Size(220, 23);
        txtGivenName.TabIndex = 3;
        toolTip.SetToolTip(txtGivenName, "Vorname des Kontakts");
        txtGivenName.TextChanged += nameField_TextChanged;
        //
        // lblMiddleName
        //
        lblMiddleName.AutoSize = true;
        lblMiddleName.Location = new Point(16, 77);
        lblMiddleName.Name = "lblMiddleName";
        lblMiddleName.Size = new Size(110, 15);
        lblMiddleName.TabIndex = 4;
        lblMiddleName.Text = "Weitere Vornamen:";
        //
        // txtMiddleName
        //
        txtMiddleName.Location = new Point(140, 74);
        txtMiddleName.Name = "txtMiddleName";
        txtMiddleName.Size = new Size(220, 23);
        txtMiddleName.TabIndex = 5;
        toolTip.SetToolTip(txtMiddleName, "Zweiter und weitere Vornamen");
        txtMiddleName.TextChanged += nameField_TextChanged;
        //
        // lblSurname
        //
        lblSurname.AutoSize = true;
        lblSurname.Location = new Point(16, 106);
        lblSurname.Name = "lblSurname";
        lblSurname.Size = new Size(110, 15);
        lblSurname.TabIndex = 6;
        lblSurname.Text = "Nachname:";
        //
        // txtSurname
        //
        txtSurname.Location = new Point(140, 103);
        txtSurname.Name = "txtSurname";
        txtSurname.Size = new Size(220, 23);
        txtSurname.TabIndex = 7;
        toolTip.SetToolTip(txtSurname, "Nachname des Kontakts");
        txtSurname.TextChanged += nameField_TextChanged;
        //
        // lblSuffix
        //
        lblSuffix.AutoSize = true;
        lblSuffix.Location = new Point(16, 135);
        lblSuffix.Name = "lblSuffix";
        lblSuffix.Size = new Size(110, 15);
        lblSuffix.TabIndex = 8;
        lblSuffix.Text = "Namenszusatz:";
        //
        // txtSuffix
        //
        txtSuffix.Location = new Point(140, 132);
        txtSuffix.Name = "txtSuffix";
        txtSuffix.Size = new Size(220, 23);
        txtSuffix.TabIndex = 9;
        toolTip.SetToolTip(txtSuffix, "Namenszusatz, z. B. jun. oder MSc");
        txtSuffix.TextChanged += nameField_TextChanged;
        //
        // lblFileAs
        //
        lblFileAs.AutoSize = true;
        lblFileAs.Location = new Point(16, 164);
        lblFileAs.Name = "lblFileAs";
        lblFileAs.Size = new Size(110, 15);
        lblFileAs.TabIndex = 10;
        lblFileAs.Text = "Speichern unter:";
        //
        // cboFileAs
        //
        cboFileAs.FormattingEnabled = true;
        cboFileAs.Location = new Point(140, 161);
        cboFileAs.Name = "cboFileAs";
        cboFileAs.Size = new Size(220, 23);
        cboFileAs.TabIndex = 11;
        toolTip.SetToolTip(cboFileAs, "Unter welchem Namen der Kontakt in der Liste einsortiert wird");
        cboFileAs.TextChanged += cboFileAs_TextChanged;
        //
        // lblNickname
        //
        lblNickname.AutoSize = true;
        lblNickname.Location = new Point(16, 193);
        lblNickname.Name = "lblNickname";
        lblNickname.Size = new Size(110, 15);
        lblNickname.TabIndex = 12;
        lblNickname.Text = "Spitzname:";
        //
        // txtNickname
        //
        txtNickname.Location = new Point(140, 190);
        txtNickname.Name = "txtNickname";
        txtNickname.Size = new Size(220, 23);
        txtNickname.TabIndex = 13;
        toolTip.SetToolTip(txtNickname, "Spitzname oder Rufname");
        txtNickname.TextChanged += field_Changed;
        //
        // lblCompany
        //
        lblCompany.AutoSize = true;
        lblCompany.Location = new Point(16, 236);
        lblCompany.Name = "lblCompany";
        lblCompany.Size = new Size(110, 15);
        lblCompany.TabIndex = 14;
        lblCompany.Text = "Firma:";
        //
        // txtCompany
        //
        txtCompany.Location = new Point(140, 233);
        txtCompany.Name = "txtCompany";
        txtCompany.Size = new Size(220, 23);
        txtCompany.TabIndex = 15;
        toolTip.SetToolTip(txtCompany, "Firma, für die der Kontakt arbeitet");
        txtCompany.TextChanged += nameField_TextChanged;
        //
        // lblDepartment
        //
        lblDepartment.AutoSize = true;
        lblDepartment.Location = new Point(16, 265);
        lblDepartment.Name = "lblDepartment";
        lblDepartment.Size = new Size(110, 15);
        lblDepartment.TabIndex = 16;
        lblDepartment.Text = "Abteilung:";
        //
        // txtDepartment
        //
        txtDepartment.Location = new Point(140, 262);
        txtDepartment.Name = "txtDepartment";
        txtDepartment.Size = new Size(220, 23);
        txtDepartment.TabIndex = 17;
        toolTip.SetToolTip(txtDepartment, "Abteilung in der Firma");
        txtDepartment.TextChanged += field_Changed;
        //
        // lblJobTitle
        //
        lblJobTitle.AutoSize = true;
        lblJobTitle.Location = new Point(16, 294);
        lblJobTitle.Name = "lblJobTitle";
        lblJobTitle.Size = new Size(110, 15);
        lblJobTitle.TabIndex = 18;
        lblJobTitle.Text = "Position:";
        //
        // txtJobTitle
        //
        txtJobTitle.Location = new Point(140, 291);
        txtJobTitle.Name = "txtJobTitle";
        txtJobTitle.Size = new Size(220, 23);
        txtJobTitle.TabIndex = 19;
        toolTip.SetToolTip(txtJobTitle, "Position oder Funktion in der Firma");
        txtJobTitle.TextChanged += field_Changed;
        //
        // lblBirthday
        //
        lblBirthday.AutoSize = true;
        lblBirthday.Location = new Point(16, 337);
        lblBirthday.Name = "lblBirthday";
        lblBirthday.Size = new Size(110, 15);
        lblBirthday.TabIndex = 20;
        lblBirthday.Text = "Geburtstag:";
        //
        // dtpBirthday
        //
        dtpBirthday.Checked = false;
        dtpBirthday.Format = DateTimePickerFormat.Long;
        dtpBirthday.Location = new Point(140, 334);
        dtpBirthday.Name = "dtpBirthday";
        dtpBirthday.ShowCheckBox = true;
        dtpBirthday.Size = new Size(220, 23);
        dtpBirthday.TabIndex = 21;
        toolTip.SetToolTip(dtpBirthday, "Geburtstag – ohne Haken ist keiner hinterlegt");
        dtpBirthday.ValueChanged += field_Changed;
        //
        // picPhoto
        //
        picPhoto.BackColor = Color.FromArgb(247, 248, 248);
        picPhoto.Cursor = Cursors.Hand;
        picPhoto.Location = new Point(392, 16);
        picPhoto.Name = "picPhoto";
        picPhoto.Size = new Size(96, 96);
        picPhoto.SizeMode = PictureBoxSizeMode.Zoom;
        picPhoto.TabIndex = 22;
        picPhoto.TabStop = false;
        toolTip.SetToolTip(picPhoto, "Klicken, um ein Bild für den Kontakt zu wählen");
        picPhoto.Click += btnPhotoChoose_Click;
        picPhoto.Paint += picPhoto_Paint;
        //
        // btnPhotoChoose
        //
        btnPhotoChoose.Location = new Point(500, 16);
        btnPhotoChoose.Name = "btnPhotoChoose";
        btnPhotoChoose.Size = new Size(130, 27);
        btnPhotoChoose.TabIndex = 23;
        btnPhotoChoose.Text = "Bild wählen …";
        btnPhotoChoose.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnPhotoChoose, "Bild für den Kontakt aus einer Datei wählen");
        btnPhotoChoose.Click += btnPhotoChoose_Click;
        //
        // btnPhotoRemove
        //
        btnPhotoRemove.Location = new Point(500, 49);
        btnPhotoRemove.Name = "btnPhotoRemove";
        btnPhotoRemove.Size = new Size(130, 27);
        btnPhotoRemove.TabIndex = 24;
        btnPhotoRemove.Text = "Bild entfernen";
        btnPhotoRemove.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnPhotoRemove, "Bild des Kontakts entfernen");
        btnPhotoRemove.Click += btnPhotoRemove_Click;
        //
        // lblEmail1
        //
        lblEmail1.AutoSize = true;
        lblEmail1.Location = new Point(392, 135);
        lblEmail1.Name = "lblEmail1";
        lblEmail1.Size = new Size(96, 15);
        lblEmail1.TabIndex = 25;
        lblEmail1.Text = "E-Mail:";
        //
        // txtEmail1
        //
        txtEmail1.Location = new Point(500, 132);
        txtEmail1.Name = "txtEmail1";
        txtEmail1.Size = new Size(230, 23);
        txtEmail1.TabIndex = 26;
        txtEmail1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        toolTip.SetToolTip(txtEmail1, "Wichtigste E-Mail-Adresse des Kontakts");
        txtEmail1.TextChanged += field_Changed;
        //
        // lblEmail2
        //
        lblEmail2.AutoSize = true;
        lblEmail2.Location = new Point(392, 164);
        lblEmail2.Name = "lblEmail2";
        lblEmail2.Size = new Size(96, 15);
        lblEmail2.TabIndex = 27;
        lblEmail2.Text = "E-Mail 2:";
        //
        // txtEmail2
        //
        txtEmail2.Location = new Point(500, 161);
        txtEmail2.Name = "txtEmail2";
        txtEmail2.Size = new Size(230, 23);
        txtEmail2.TabIndex = 28;
        txtEmail2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        toolTip.SetToolTip(txtEmail2, "Zweite E-Mail-Adresse");
        txtEmail2.TextChanged += field_Changed;
        //
        // lblEmail3
        //
        lblEmail3.AutoSize = true;
        lblEmail3.Location = new Point(392, 193);
        lblEmail3.Name = "lblEmail3";
        lblEmail3.Size = new Size(96, 15);
        lblEmail3.TabIndex = 29;
        lblEmail3.Text = "E-Mail 3:";
        //
        // txtEmail3
        //
        txtEmail3.Location = new Point(500, 190);
        txtEmail3.Name = "txtEmail3";
        txtEmail3.Size = new Size(230, 23);
        txtEmail3.TabIndex = 30;
        txtEmail3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        toolTip.SetToolTip(txtEmail3, "Dritte E-Mail-Adresse");
        txtEmail3.TextChanged += field_Changed;
        //
        // lblWebPage
        //
        lblWebPage.AutoSize = true;
        lblWebPage.Location = new Point(392, 222);
        lblWebPage.Name = "lblWebPage";
        lblWebPage.Size = new Size(96, 15);
        lblWebPage.TabIndex = 31;
        lblWebPage.Text = "Webseite:";
        //
        // txtWebPage
        //
        txtWebPage.Location = new Point(500, 219);
        txtWebPage.Name = "txtWebPage";
        txtWebPage.Size = new Size(230, 23);
        txtWebPage.TabIndex = 32;
        txtWebPage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        toolTip.SetToolTip(txtWebPage, "Adresse der Webseite, z. B. https://www.example.com");
        txtWebPage.TextChanged += field_Changed;
        //
        // lblBusinessPhone
        //
        lblBusinessPhone.AutoSize = true;
        lblBusinessPhone.Location = new Point(392, 265);
        lblBusinessPhone.Name = "lblBusinessPhone";
        lblBusinessPhone.Size = new Size(96, 15);
        lblBusinessPhone.TabIndex = 33;
        lblBusinessPhone.Text = "Geschäftlich:";
        //
        // txtBusinessPhone
        //
        txtBusinessPhone.Location = new Point(500, 262);
        txtBusinessPhone.Name = "txtBusinessPhone";
        txtBusinessPhone.Size = new Size(230, 23);
        txtBusinessPhone.TabIndex = 34;
        txtBusinessPhone.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        toolTip.SetToolTip(txtBusinessPhone, "Geschäftliche Telefonnummer");
        txtBusinessPhone.TextChanged += field_Changed;
        //
        // lblMobilePhone
        //
        lblMobilePhone.AutoSize = true;
        lblMobilePhone.Location = new Point(392, 294);
        lblMobilePhone.Name = "lblMobilePhone";
        lblMobilePhone.Size = new Size(96, 15);
        lblMobilePhone.TabIndex = 35;
        lblMobilePhone.Text = "Mobil:";
        //
        // txtMobilePhone
        //
        txtMobilePhone.Location = new Point(500, 291);
        txtMobilePhone.Name = "txtMobilePhone";
        txtMobilePhone.Size = new Size(230, 23);
        txtMobilePhone.TabIndex = 36;
        txtMobilePhone.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        toolTip.SetToolTip(txtMobilePhone, "Mobiltelefonnummer");
        txtMobilePhone.TextChanged += field_Changed;
        //
        // lblHomePhone
        //
        lblHomePhone.AutoSize = true;
        lblHomePhone.Location = new Point(392, 323);
        lblHomePhone.Name = "lblHomePhone";
        lblHomePhone.Size = new Size(96, 15);
        lblHomePhone.TabIndex = 37;
        lblHomePhone.Text = "Privat:";
        //
        // txtHomePhone
        //
        txtHomePhone.Location = new Point(500, 320);
        txtHomePhone.Name = "txtHomePhone";
        txtHomePhone.Size = new Size(230, 23);
        txtHomePhone.TabIndex = 38;
        txtHomePhone.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        toolTip.SetToolTip(txtHomePhone, "Private Telefonnummer");
        txtHomePhone.TextChanged += field_Changed;
        //
        // lblBusinessFax
        //
        lblBusinessFax.AutoSize = true;
        lblBusinessFax.Location = new Point(392, 352);
        lblBusinessFax.Name = "lblBusinessFax";
        lblBusinessFax.Size = new Size(96, 15);
        lblBusinessFax.TabIndex = 39;
        lblBusinessFax.Text = "Fax geschäftlich:";
        //
        // txtBusinessFax
        //
        txtBusinessFax.Location = new Point(500, 349);
        txtBusinessFax.Name = "txtBusinessFax";
        txtBusinessFax.Size = new Size(230, 23);
        txtBusinessFax.TabIndex = 40;
        txtBusinessFax.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        toolTip.SetToolTip(txtBusinessFax, "Geschäftliche Faxnummer");
        txtBusinessFax.TextChanged += field_Changed;
        //
        // lblPhones
        //
        lblPhones.AutoSize = true;
        lblPhones.Location = new Point(392, 246);
        lblPhones.Name = "lblPhones";
        lblPhones.Size = new Size(45, 15);
        lblPhones.TabIndex = 41;
        lblPhones.Text = "Telefon";
        lblPhones.Font = new Font("Segoe UI Semibold", 9f, FontStyle.Regular, GraphicsUnit.Point);
        lblPhones.ForeColor = Color.FromArgb(0, 84, 78);
        //
        // grpBusiness
        //
        grpBusiness.Controls.Add(lblBStreet);
        grpBusiness.Controls.Add(txtBStreet);
        grpBusiness.Controls.Add(lblBPostalCode);
        grpBusiness.Controls.Add(txtBPostalCode);
        grpBusiness.Controls.Add(txtBCity);
        grpBusiness.Controls.Add(lblBState);
        grpBusiness.Controls.Add(txtBState);
        grpBusiness.Controls.Add(lblBCountry);
        grpBusiness.Controls.Add(txtBCountry);
        grpBusiness.Location = new Point(16, 12);
        grpBusiness.Name = "grpBusiness";
        grpBusiness.Size = new Size(352, 200);
        grpBusiness.TabIndex = 0;
        grpBusiness.TabStop = false;
        grpBusiness.Text = "Geschäftlich";
        //
        // lblBStreet
        //
        lblBStreet.AutoSize = true;
        lblBStreet.Location = new Point(12, 28);
        lblBStreet.Name = "lblBStreet";
        lblBStreet.Size = new Size(45, 15);
        lblBStreet.TabIndex = 0;
        lblBStreet.Text = "Straße:";
        //
        // txtBStreet
        //
        txtBStreet.Location = new Point(100, 25);
        txtBStreet.Name = "txtBStreet";
        txtBStreet.Size = new Size(236, 52);
        txtBStreet.TabIndex = 1;
        txtBStreet.AcceptsReturn = true;
        txtBStreet.Multiline = true;
        toolTip.SetToolTip(txtBStreet, "Straße und Hausnummer der Geschäftsadresse");
        txtBStreet.TextChanged += field_Changed;
        //
        // lblBPostalCode
        //
        lblBPostalCode.AutoSize = true;
        lblBPostalCode.Location = new Point(12, 88);
        lblBPostalCode.Name = "lblBPostalCode";
        lblBPostalCode.Size = new Size(60, 15);
        lblBPostalCode.TabIndex = 2;
        lblBPostalCode.Text = "PLZ / Ort:";
        //
        // txtBPostalCode
        //
        txtBPostalCode.Location = new Point(100, 85);
        txtBPostalCode.Name = "txtBPostalCode";
        txtBPostalCode.Size = new Size(70, 23);
        txtBPostalCode.TabIndex = 3;
        toolTip.SetToolTip(txtBPostalCode, "Postleitzahl der Geschäftsadresse");
        txtBPostalCode.TextChanged += field_Changed;
        //
        // txtBCity
        //
        txtBCity.Location = new Point(176, 85);
        txtBCity.Name = "txtBCity";
        txtBCity.Size = new Size(160, 23);
        txtBCity.TabIndex = 4;
        toolTip.SetToolTip(txtBCity, "Ort der Geschäftsadresse");
        txtBCity.TextChanged += field_Changed;
        //
        // lblBState
        //
        lblBState.AutoSize = true;
        lblBState.Location = new Point(12, 117);
        lblBState.Name = "lblBState";
        lblBState.Size = new Size(70, 15);
        lblBState.TabIndex = 5;
        lblBState.Text = "Bundesland:";
        //
        // txtBState
        //
        txtBState.Location = new Point(100, 114);
        txtBState.Name = "txtBState";
        txtBState.Size = new Size(236, 23);
        txtBState.TabIndex = 6;
        toolTip.SetToolTip(txtBState, "Bundesland der Geschäftsadresse");
        txtBState.TextChanged += field_Changed;
        //
        // lblBCountry
        //
        lblBCountry.AutoSize = true;
        lblBCountry.Location = new Point(12, 146);
        lblBCountry.Name = "lblBCountry";
        lblBCountry.Size = new Size(35, 15);
        lblBCountry.TabIndex = 7;
        lblBCountry.Text = "Land:";
        //
        // txtBCountry
        //
        txtBCountry.Location = new Point(100, 143);
        txtBCountry.Name = "txtBCountry";
        txtBCountry.Size = new Size(236, 23);
        txtBCountry.TabIndex = 8;
        toolTip.SetToolTip(txtBCountry, "Land der Geschäftsadresse");
        txtBCountry.TextChanged += field_Changed;
        //
        // grpHome
        //
        grpHome.Controls.Add(lblHStreet);
        grpHome.Controls.Add(txtHStreet);
        grpHome.Controls.Add(lblHPostalCode);
        grpHome.Controls.Add(txtHPostalCode);
        grpHome.Controls.Add(txtHCity);
        grpHome.Controls.Add(lblHState);
        grpHome.Controls.Add(txtHState);
        grpHome.Controls.Add(lblHCountry);
        grpHome.Controls.Add(txtHCountry);
        grpHome.Location = new Point(384, 12);
        grpHome.Name = "grpHome";
        grpHome.Size = new Size(352, 200);
        grpHome.TabIndex = 1;
        grpHome.TabStop = false;
        grpHome.Text = "Privat";
        //
        // lblHStreet
        //
        lblHStreet.AutoSize = true;
        lblHStreet.Location = new Point(12, 28);
        lblHStreet.Name = "lblHStreet";
        lblHStreet.Size = new Size(45, 15);
        lblHStreet.TabIndex = 0;
        lblHStreet.Text = "Straße:";
        //
        // txtHStreet
        //
        txtHStreet.Location = new Point(100, 25);
        txtHStreet.Name = "txtHStreet";
        txtHStreet.Size = new Size(236, 52);
        txtHStreet.TabIndex = 1;
        txtHStreet.AcceptsReturn = true;
        txtHStreet.Multiline = true;
        toolTip.SetToolTip(txtHStreet, "Straße und Hausnummer der Privatadresse");
        txtHStreet.TextChanged += field_Changed;
        //
        // lblHPostalCode
        //
        lblHPostalCode.AutoSize = true;
        lblHPostalCode.Location = new Point(12, 88);
        lblHPostalCode.Name = "lblHPostalCode";
        lblHPostalCode.Size = new Size(60, 15);
        lblHPostalCode.TabIndex = 2;
        lblHPostalCode.Text = "PLZ / Ort:";
        //
        // txtHPostalCode
        //
        txtHPostalCode.Location = new Point(100, 85);
        txtHPostalCode.Name = "txtHPostalCode";
        txtHPostalCode.Size = new Size(70, 23);
        txtHPostalCode.TabIndex = 3;
        toolTip.SetToolTip(txtHPostalCode, "Postleitzahl der Privatadresse");
        txtHPostalCode.TextChanged += field_Changed;
        //
        // txtHCity
        //
        txtHCity.Location = new Point(176, 85);
        txtHCity.Name = "txtHCity";
        txtHCity.Size = new Size(160, 23);
        txtHCity.TabIndex = 4;
        toolTip.SetToolTip(txtHCity, "Ort der Privatadresse");
        txtHCity.TextChanged += field_Changed;
        //
        // lblHState
        //
        lblHState.AutoSize = true;
        lblHState.Location = new Point(12, 117);
        lblHState.Name = "lblHState";
        lblHState.Size = new Size(70, 15);
        lblHState.TabIndex = 5;
        lblHState.Text = "Bundesland:";
        //
        // txtHState
        //
        txtHState.Location = new Point(100, 114);
        txtHState.Name = "txtHState";
        txtHState.Size = new Size(236, 23);
        txtHState.TabIndex = 6;
        toolTip.SetToolTip(txtHState, "Bundesland der Privatadresse");
        txtHState.TextChanged += field_Changed;
        //
        // lblHCountry
        //
        lblHCountry.AutoSize = true;
        lblHCountry.Location = new Point(12, 146);
        lblHCountry.Name = "lblHCountry";
        lblHCountry.Size = new Size(35, 15);
        lblHCountry.TabIndex = 7;
        lblHCountry.Text = "Land:";
        //
        // txtHCountry
        //
        txtHCountry.Location = new Point(100, 143);
        txtHCountry.Name = "txtHCountry";
        txtHCountry.Size = new Size(236, 23);
        txtHCountry.TabIndex = 8;
        toolTip.SetToolTip(txtHCountry, "Land der Privatadresse");
        txtHCountry.TextChanged += field_Changed;
        //
        // btnCopyAddress
        //
        btnCopyAddress.Location = new Point(384, 222);
        btnCopyAddress.Name = "btnCopyAddress";
        btnCopyAddress.Size = new Size(352, 27);
        btnCopyAddress.TabIndex = 2;
        btnCopyAddress.Text = "Geschäftsadresse als Privatadresse übernehmen";
        btnCopyAddress.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCopyAddress, "Geschäftsadresse in die Felder der Privatadresse kopieren");
        btnCopyAddress.Click += btnCopyAddress_Click;
        //
        // lblNotes
        //
        lblNotes.AutoSize = true;
        lblNotes.Location = new Point(16, 12);
        lblNotes.Name = "lblNotes";
        lblNotes.Size = new Size(50, 15);
        lblNotes.TabIndex = 0;
        lblNotes.Text = "Notizen:";
        //
        // txtNotes
        //
        txtNotes.Location = new Point(16, 32);
        txtNotes.Name = "txtNotes";
        txtNotes.Size = new Size(470, 418);
        txtNotes.TabIndex = 1;
        txtNotes.AcceptsReturn = true;
        txtNotes.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        txtNotes.Multiline = true;
        txtNotes.ScrollBars = ScrollBars.Vertical;
        toolTip.SetToolTip(txtNotes, "Eigene Notizen zum Kontakt");
        txtNotes.TextChanged += field_Changed;
        //
        // lblCategories
        //
        lblCategories.AutoSize = true;
        lblCategories.Location = new Point(502, 12);
        lblCategories.Name = "lblCategories";
        lblCategories.Size = new Size(66, 15);
        lblCategories.TabIndex = 2;
        lblCategories.Text = "Kategorien:";
        lblCategories.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        //
        // clbCategories
        //
        clbCategories.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
        clbCategories.CheckOnClick = true;
        clbCategories.FormattingEnabled = true;
        clbCategories.IntegralHeight = false;
        clbCategories.Location = new Point(502, 32);
        clbCategories.Name = "clbCategories";
        clbCategories.Size = new Size(234, 383);
        clbCategories.TabIndex = 3;
        toolTip.SetToolTip(clbCategories, "Kategorien, die dem Kontakt zugeordnet sind");
        clbCategories.ItemCheck += clbCategories_ItemCheck;
        //
        // btnManageCategories
        //
        btnManageCategories.Location = new Point(502, 423);
        btnManageCategories.Name = "btnManageCategories";
        btnManageCategories.Size = new Size(234, 27);
        btnManageCategories.TabIndex = 4;
        btnManageCategories.Text = "Kategorien verwalten …";
        btnManageCategories.UseVisualStyleBackColor = true;
        btnManageCategories.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        toolTip.SetToolTip(btnManageCategories, "Kategorien anlegen, umbenennen, einfärben oder löschen");
        btnManageCategories.Click += btnManageCategories_Click;
        //
        // ContactForm
        //
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.White;
        ClientSize = new Size(760, 560);
        Controls.Add(tabControl);
        Controls.Add(toolStrip);
        KeyPreview = true;
        MinimumSize = new Size(720, 520);
        Name = "ContactForm";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Kontakt";
        FormClosing += ContactForm_FormClosing;
        Load += ContactForm_Load;
        toolStrip.ResumeLayout(false);
        toolStrip.PerformLayout();
        tabControl.ResumeLayout(false);
        tabGeneral.ResumeLayout(false);
        tabGeneral.PerformLayout();
        tabAddresses.ResumeLayout(false);
        tabAddresses.PerformLayout();
        tabNotes.ResumeLayout(false);
        tabNotes.PerformLayout();
        ((ISupportInitialize)picPhoto).EndInit();
        grpBusiness.ResumeLayout(false);
        grpBusiness.PerformLayout();
        grpHome.ResumeLayout(false);
        grpHome.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
