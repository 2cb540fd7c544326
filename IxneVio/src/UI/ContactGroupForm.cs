/*
 * Edits one contact group, meaning its display name and its member addresses, and writes it
 * through the host's session store. The ListView holds the working member list: each row's Tag
 * carries its AddressInfo, CurrentMembers reads the rows back, and adding or re-sorting rebuilds
 * the rows through FillMembers. Edits set a dirty flag that shows as " *" in the title. Saving,
 * deleting, sending and the close prompt all need a host, so a form built with the parameterless
 * constructor only displays. Closing with unsaved changes asks whether to save, and a Yes runs the
 * save in a posted call before closing again.
 */
using System.ComponentModel;
using System.Globalization;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.Windows.Forms.Extensions;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Eigener Editor für eine Kontaktgruppe (Distributionsliste) – Namen und
/// Mitgliedsliste.
/// </summary>
public partial class ContactGroupForm : Form
{
    /// <summary>
    /// Supplies Session and Compose. It is null only with the parameterless constructor, in which
    /// case Load skips its setup and every store action returns early.
    /// </summary>
    readonly MainForm? _host;

    ContactItem _group = new() { IsGroup = true };
    /// <summary>
    /// Stays true until the first successful save. It decides whether Delete removes the group from
    /// the store or just discards the window.
    /// </summary>
    bool _isNew;
    bool _dirty;
    /// <summary>
    /// Setting txtName.Text raises TextChanged, so this flag keeps Load's initial name from
    /// counting as an edit.
    /// </summary>
    bool _loading;
    /// <summary>
    /// Blocks a second SaveAsync while one is still awaiting, for example Ctrl+S pressed again
    /// during a slow save.
    /// </summary>
    bool _saving;

    // ── Mitgliedertabelle ───────────────────────────────────────

    int _sortColumn;
    /// <summary>
    /// Column 1 sorts by address and any other column by Display. The direction flips when the same
    /// header is clicked again.
    /// </summary>
    bool _sortDescending;

    public ContactGroupForm()
    {
        InitializeComponent();
        Localizer.Apply(this);
    }

    public ContactGroupForm(MainForm host, ContactItem group, bool isNew)
        : this()
    {
        _host = host;
        _group = group;
        // Forced here so the edited item is stored as a group even if the caller passed a plain
        // contact.
        _group.IsGroup = true;
        _isNew = isNew;
    }

    /// <summary>Store-ID der bearbeiteten Gruppe (leer bei neuer Gruppe).</summary>
    public string? GroupId => _group.Id;

    /// <summary>Öffnet den Editor für eine neue Gruppe im Ordner.</summary>
    public static ContactGroupForm ShowNew(MainForm host, FolderItem folder, IEnumerable<AddressInfo>? members = null)
    {
        // The new group takes the folder and account of the target folder. Prefilled members are
        // added as given, without the trimming and duplicate check that AddMembers applies.
        var item = new ContactItem { FolderId = folder.Id, AccountId = folder.AccountId, IsGroup = true };
        if (members is not null)
            item.Members.AddRange(members);

        var form = new ContactGroupForm(host, item, true);
        form.Show();
        return form;
    }

    /// <summary>
    /// Öffnet den Editor für die bestehende Gruppe; ist sie schon offen, wird
    /// das vorhandene Fenster nach vorn geholt.
    /// </summary>
    public static void ShowExisting(MainForm host, ContactItem group)
    {
        // Open editors are matched by group Id, so the same group is never opened in a second
        // window.
        var open = Application.OpenForms.OfType<ContactGroupForm>()
            .FirstOrDefault(f => f.GroupId == group.Id);
        if (open is not null)
        {
            if (open.WindowState == FormWindowState.Minimized)
                open.WindowState = FormWindowState.Normal;
            open.Activate();
            return;
        }

        // Edits go to the object returned by ContactVisuals.Clone, not to the group instance the
        // caller passed in.
        new ContactGroupForm(host, ContactVisuals.Clone(group), false).Show();
    }

    // ── Laden ──────────────────────────────────────────────────

    private void ContactGroupForm_Load(object? sender, EventArgs e)
    {
        Icon = IxneVioAppContext.WindowIcon;
        // In the designer or without a host, only the icon is set.
        if (DesignMode || _host is null)
            return;

        Theme.Apply(toolStrip);
        btnSaveClose.Image = AppIcons.Large(AppIcon.Save);
        btnAddMembers.Image = AppIcons.Large(AppIcon.People);
        btnAddNew.Image = AppIcons.Large(AppIcon.Plus);
        btnRemove.Image = AppIcons.Large(AppIcon.Close);
        btnDelete.Image = AppIcons.Large(AppIcon.Delete);
        btnSendMail.Image = AppIcons.Large(AppIcon.NewMail);

        _loading = true;
        txtName.Text = _group.DisplayName;
        _loading = false;

        FillMembers(_group.Members);
        _dirty = false;
        UpdateTitle();
        UpdateButtons();

        // The window opens with the name box focused.
        ActiveControl = txtName;
    }

    // ── Mitglieder ─────────────────────────────────────────────

    /// <summary>Aktuelle Mitgliederliste aus der Tabelle.</summary>
    List<AddressInfo> CurrentMembers() =>
        [.. listMembers.Items.Cast<ListViewItem>().Select(i => (AddressInfo)i.Tag!)];

    /// <summary>Tabelle neu füllen (vorhandene Sortierung angewendet).</summary>
    void FillMembers(IEnumerable<AddressInfo> members)
    {
        // The comparison is culture-aware and case-insensitive. OrderBy is stable, so entries with
        // equal keys keep their incoming order.
        var cmp = StringComparer.Create(CultureInfo.CurrentCulture, ignoreCase: true);
        Func<AddressInfo, string> keySelector = _sortColumn == 1 ? a => a.Address : a => a.Display;
        IOrderedEnumerable<AddressInfo> ordered = _sortDescending
            ? members.OrderByDescending(keySelector, cmp)
            : members.OrderBy(keySelector, cmp);

        // BeginUpdate and EndUpdate batch the rebuild into a single repaint.
        listMembers.BeginUpdate();
        listMembers.Items.Clear();
        foreach (AddressInfo m in ordered)
            listMembers.Items.Add(new ListViewItem([m.Name, m.Address]) { Tag = m });
        listMembers.EndUpdate();
        UpdateCount();
    }

    /// <summary>
    /// Fügt die gegebenen Adressen dem aktuellen Bestand hinzu; Adressen,
    /// die schon in der Gruppe sind, werden übersprungen.
    /// </summary>
    void AddMembers(IEnumerable<AddressInfo> add)
    {
        List<AddressInfo> members = CurrentMembers();
        var seen = new HashSet<string>(members.Select(m => m.Address.Trim()), StringComparer.OrdinalIgnoreCase);
        var added = 0;

        foreach (AddressInfo candidate in add)
        {
            if (string.IsNullOrWhiteSpace(candidate.Address) || !seen.Add(candidate.Address.Trim()))
                continue;

            // Stored members always have a trimmed name and address.
            members.Add(new AddressInfo(candidate.Name.Trim(), candidate.Address.Trim()));
            added++;
        }

        // If nothing new was added, the table is not rebuilt and the group stays unmodified.
        if (added == 0)
            return;

        FillMembers(members);
        MarkDirty();
    }

    /// <summary>Anzahl-Anzeige unter der Tabelle aktualisieren.</summary>
    void UpdateCount()
    {
        var n = listMembers.Items.Count;
        // Picks singular or plural: 1 gives "1 Mitglied", and 0 or 3 give "0 Mitglieder" and "3
        // Mitglieder".
        lblCount.Text = n == 1 ? "1 Mitglied" : $"{n} Mitglieder";
    }

    /// <summary>Mitglieder aus den Kontakten auswählen und hinzufügen.</summary>
    private void btnAddMembers_Click(object? sender, EventArgs e)
    {
        if (_host is null)
            return;

        List<AddressInfo>? picked = ContactPickerDialog.Pick(
            this, _host.Session, L.T("Mitglieder aus den Kontakten hinzufügen"));
        // A null result from the picker adds nothing.
        if (picked is not null)
            AddMembers(picked);
    }

    /// <summary>Neue E-Mail-Adresse manuell als Mitglied eintragen.</summary>
    private void btnAddNew_Click(object? sender, EventArgs e)
    {
        var input = TextInputDialog.Ask(
            this,
            L.T("Neues Mitglied"),
            "Name und E-Mail-Adresse, z. B. „Max Muster <max@example.com>“:");
        if (string.IsNullOrWhiteSpace(input))
            return;

        var parsed = new List<AddressInfo>();
        if (InternetAddressList.TryParse(input, out InternetAddressList? list))
        {
            foreach (MailboxAddress mb in list.Mailboxes)
                parsed.Add(new AddressInfo(mb.Name ?? string.Empty, mb.Address));
        }

        // One entry without '@' rejects the whole input, so a mix of valid and invalid entries
        // adds nothing.
        if (parsed.Count == 0 || parsed.Any(a => !a.Address.Contains('@')))
        {
            MessageBox.Show(this, L.T("„{0}“ ist keine gültige E-Mail-Adresse.", input.Trim()),
                L.T("Neues Mitglied"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        AddMembers(parsed);
    }

    /// <summary>Markierte Mitglieder aus der Gruppe entfernen.</summary>
    private void btnRemove_Click(object? sender, EventArgs e)
    {
        if (listMembers.SelectedItems.Count == 0)
            return;

        listMembers.BeginUpdate();
        // The selection is copied first, because removing items changes SelectedItems while it is
        // being enumerated.
        foreach (ListViewItem item in listMembers.SelectedItems.Cast<ListViewItem>().ToList())
            listMembers.Items.Remove(item);
        listMembers.EndUpdate();

        UpdateCount();
        MarkDirty();
    }

    private void listMembers_SelectedIndexChanged(object? sender, EventArgs e) => UpdateButtons();

    /// <summary>Spaltenkopf-Klick: Sortierung umschalten.</summary>
    private void listMembers_ColumnClick(object? sender, ColumnClickEventArgs e)
    {
        // Clicking Name twice sorts ascending, then descending. Switching to E-Mail starts
        // ascending again.
        if (e.Column == _sortColumn)
            _sortDescending = !_sortDescending;
        else
        {
            _sortColumn = e.Column;
            _sortDescending = false;
        }
        // The table is rebuilt from its own rows with the new order.
        FillMembers(CurrentMembers());
    }

    private void UpdateButtons()
    {
        btnRemove.Enabled = listMembers.SelectedItems.Count > 0;
    }

    // ── Bearbeitungszustand ─────────────────────────────────────

    private void txtName_TextChanged(object? sender, EventArgs e)
    {
        if (!_loading)
            MarkDirty();
    }

    void MarkDirty()
    {
        _dirty = true;
        UpdateTitle();
    }

    void UpdateTitle()
    {
        var name = txtName.Text.Trim();
        // Untranslated, a changed group named "Team" shows "Team * – Kontaktgruppe", and an empty
        // name falls back to "Neue Kontaktgruppe".
        Text = (name.Length == 0 ? L.T("Neue Kontaktgruppe") : name) +
               (_dirty ? " *" : string.Empty) +
               L.T(" – Kontaktgruppe");
    }

    // ── Speichern / Löschen ────────────────────────────────────

    /// <summary>Speichert die Gruppe; liefert <c>false</c>, wenn nichts geschrieben wurde.</summary>
    async Task<bool> SaveAsync()
    {
        // Returns false without any message when there is no host or a save is already running.
        if (_host is null || _saving)
            return false;

        var name = txtName.Text.Trim();
        if (name.Length == 0)
        {
            MessageBox.Show(this, L.T("Bitte einen Namen für die Gruppe eingeben."),
                L.T("Kontaktgruppe"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            txtName.Focus();
            return false;
        }

        _saving = true;
        try
        {
            _group.IsGroup = true;
            _group.DisplayName = name;
            // Members are written in the table's current display order.
            _group.Members = CurrentMembers();

            await _host.Session.Items.SaveContactAsync(_group);
            // The address book is invalidated so that composing picks up the changed group.
            _host.Compose.InvalidateAddressBook();

            _isNew = false;
            // Clearing the flag lets a following Close pass FormClosing without a prompt.
            _dirty = false;
            UpdateTitle();
            return true;
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Kontaktgruppe speichern"), ex);
            return false;
        }
        finally
        {
            // Runs on success and on failure, so a failed save does not lock out later attempts.
            _saving = false;
        }
    }

    private async void btnSaveClose_Click(object? sender, EventArgs e)
    {
        if (await SaveAsync())
            Close();
    }

    private async void btnDelete_Click(object? sender, EventArgs e)
    {
        if (_host is null)
            return;

        // An unsaved group has nothing in the store to delete. Clearing _dirty closes the window
        // without the save prompt.
        if (_isNew)
        {
            _dirty = false;
            Close();
            return;
        }

        if (MessageBox.Show(
                this,
                L.T("Die Kontaktgruppe „{0}“ löschen? Die Kontakte selbst bleiben erhalten.", _group.FileAs),
                L.T("Gruppe löschen"),
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) != DialogResult.Yes)
        {
            return;
        }

        try
        {
            await _host.Session.Items.DeleteContactAsync(_group);
            _host.Compose.InvalidateAddressBook();
            // Cleared before Close, so FormClosing does not offer to save the group that was just
            // deleted.
            _dirty = false;
            Close();
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Kontaktgruppe löschen"), ex);
        }
    }

    /// <summary>Neue E-Mail an die Gruppenmitglieder öffnen.</summary>
    private async void btnSendMail_Click(object? sender, EventArgs e)
    {
        if (_host is null)
            return;

        // Only entries containing '@' become recipients. If none are left, the user gets the "no
        // members" message.
        List<AddressInfo> recipients = CurrentMembers().Where(m => m.Address.Contains('@')).ToList();
        if (recipients.Count == 0)
        {
            MessageBox.Show(this, L.T("Die Gruppe hat keine Mitglieder."),
                L.T("E-Mail an Gruppe"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            await _host.Compose.NewMessageAsync(this, recipients);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("E-Mail an Gruppe"), ex);
        }
    }

    // ── Schließen ──────────────────────────────────────────────

    private void ContactGroupForm_FormClosing(object? sender, FormClosingEventArgs e)
    {
        // No prompt when nothing changed or the form has no host.
        if (!_dirty || _host is null)
            return;

        DialogResult answer = MessageBox.Show(
            this,
            L.T("Möchten Sie die Änderungen an dieser Kontaktgruppe speichern?"),
            L.T("Kontaktgruppe"),
            MessageBoxButtons.YesNoCancel,
            MessageBoxIcon.Question);

        if (answer == DialogResult.Cancel)
        {
            e.Cancel = true;
            return;
        }

        if (answer == DialogResult.Yes)
        {
            // FormClosing cannot await, so this close is cancelled and the save is posted instead.
            // After a successful save _dirty is false and the second Close passes; if the save
            // fails, the window stays open. Answering No lets the close go ahead and discards the
            // changes.
            e.Cancel = true;
            BeginInvoke(async () =>
            {
                if (await SaveAsync())
                    Close();
            });
        }
    }

    // ── Tastenkürzel ───────────────────────────────────────────

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        switch (keyData)
        {
            case Keys.Escape:
                // Goes through Close, so the unsaved-changes prompt still applies.
                Close();
                return true;

            case Keys.Delete:
                // Delete removes members only while the list has focus. Otherwise it falls through
                // to normal key handling, for example in the name box.
                if (listMembers.Focused)
                {
                    btnRemove_Click(this, EventArgs.Empty);
                    return true;
                }
                break;

            case Keys.Control | Keys.S:
                // Ctrl+S saves and closes, the same as the toolbar button.
                btnSaveClose_Click(this, EventArgs.Empty);
                return true;
        }

        return base.ProcessCmdKey(ref msg, keyData);
    }
}
