/*
 * Lets the user pick mail addresses from the contact folders of a profile session and returns them
 * to the caller. Pick shows the dialog modally and hands back SelectedAddresses only when it
 * closes with OK. On load, the contacts of each contact folder are flattened into rows, one per
 * distinct address of a contact or one per group that has addresses. Fill then filters those rows
 * by the search text, sorts them by the clicked column and refills the list, while UpdateSelection
 * keeps the OK button and status label in step with the selection.
 */
using System.Runtime.CompilerServices;

namespace WelnoTix.MailClient.IxneVio.UI;

using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;

public partial class ContactPickerDialog : Form
{
    public List<AddressInfo> SelectedAddresses { get; private set; } = [];

    private readonly ProfileSession? _session;
    /// <summary>
    /// Addresses holds the single address of a contact row or the usable members of a group row;
    /// Search is the text the filter is matched against.
    /// </summary>
    private sealed class Row { public string Name = string.Empty, Email = string.Empty, Folder = string.Empty, Search = string.Empty; public List<AddressInfo> Addresses = []; }
    private List<Row> _rows = [];
    /// <summary>
    /// Column index used by Fill: 1 sorts by e-mail, 2 by folder, and any other value by name.
    /// </summary>
    private int _sortColumn;
    private bool _sortDescending;

    public ContactPickerDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
    }

    /// <summary>
    /// The parameterless constructor leaves _session null, so the Load handler loads nothing.
    /// </summary>
    public ContactPickerDialog(ProfileSession session, string title) : this()
    {
        _session = session;
        Text = title;
    }

    public static List<AddressInfo>? Pick(IWin32Window owner, ProfileSession session, string? title = null)
    {
        using var dialog = new ContactPickerDialog(session, title ?? L.T("Kontakte auswählen"));
        // Null means the dialog was cancelled or closed, which is distinct from an OK result.
        return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.SelectedAddresses : null;
    }

    private async void ContactPickerDialog_Load(object? sender, EventArgs e)
    {
        Icon = IxneVioAppContext.WindowIcon;
        if (DesignMode || _session == null) { return; }
        // Fill ends in UpdateSelection, which turns OK back on as soon as a row is selected.
        btnOK.Enabled = false;
        try
        {
            UseWaitCursor = true;
            var folders = await _session.Items.GetFoldersAsync(FolderKind.Contacts);
            var rows = new List<Row>();
            foreach (var folder in folders)
            {
                foreach (var c in await _session.Items.GetContactsAsync(folder.Id))
                {
                    var details = new[] { c.FileAs, c.GivenName, c.Surname, c.Company, c.Nickname, string.Join(" ", c.Emails) };
                    var all = string.Join(" ", details);
                    if (c.IsGroup)
                    {
                        // Only members whose address contains '@' are kept, and a group with none
                        // of them gets no row at all.
                        var members = c.Members.Where(m => m.Address.Contains('@')).ToList();
                        if (members.Count == 0) { continue; }
                        // Member names and addresses go into Search, so typing a member's name
                        // also finds the group.
                        rows.Add(new Row { Name = c.FileAs + " (Gruppe)", Email = members.Count == 1 ? "1 Mitglied" : $"{members.Count} Mitglieder", Folder = folder.Name, Search = all + " " + string.Join(" ", members.Select(m => m.Name + " " + m.Address)), Addresses = members });
                        continue;
                    }
                    // A contact with two addresses yields two rows, while addresses that differ
                    // only in case collapse into one, keeping the first.
                    foreach (var mail in c.Emails.Where(m => m.Contains('@')).Distinct(StringComparer.OrdinalIgnoreCase))
                    {
                        rows.Add(new Row { Name = c.FileAs, Email = mail, Folder = folder.Name, Search = all, Addresses = [new AddressInfo(ContactVisuals.DisplayForMail(c), mail)] });
                    }
                }
            }
            _rows = rows;
            Fill();
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Kontakte laden"), ex);
        }
        finally
        {
            UseWaitCursor = false;
        }
        txtSearch.Focus();
    }

    private void Fill()
    {
        var text = txtSearch.Text.Trim();
        // Every space-separated term must occur in Search, so "anna mail" matches only rows
        // containing both. Empty text gives no terms, and All is then true for every row.
        var terms = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var comparer = StringComparer.Create(System.Globalization.CultureInfo.CurrentCulture, true);
        Func<Row, string> key = _sortColumn switch { 1 => r => r.Email, 2 => r => r.Folder, _ => r => r.Name };
        var rows = _rows.Where(r => terms.All(t => r.Search.Contains(t, StringComparison.CurrentCultureIgnoreCase)));
        rows = _sortDescending ? rows.OrderByDescending(key, comparer) : rows.OrderBy(key, comparer);
        listContacts.BeginUpdate();
        listContacts.Items.Clear();
        // At most 2000 of the sorted matches are listed.
        foreach (var row in rows.Take(2000))
        {
            listContacts.Items.Add(new ListViewItem([row.Name, row.Email, row.Folder]) { Tag = row });
        }
        // The top hit is preselected only while filtering, so Enter in the search box adds it
        // through the accept button.
        if (listContacts.Items.Count > 0 && terms.Length > 0)
        {
            listContacts.Items[0].Selected = true;
            listContacts.Items[0].Focused = true;
        }
        listContacts.EndUpdate();
        UpdateSelection();
    }

    private void txtSearch_TextChanged(object? sender, EventArgs e)
    {
        Fill();
    }

    private void listContacts_ColumnClick(object? sender, ColumnClickEventArgs e)
    {
        // Clicking the current column flips the direction, and a new column starts ascending.
        if (e.Column == _sortColumn) { _sortDescending = !_sortDescending; }
        else { _sortColumn = e.Column; _sortDescending = false; }
        Fill();
    }

    private void listContacts_SelectedIndexChanged(object? sender, EventArgs e)
    {
        UpdateSelection();
    }

    private void UpdateSelection()
    {
        var selectedCount = listContacts.SelectedItems.Count;
        btnOK.Enabled = selectedCount > 0;
        lblSelected.Text = selectedCount switch { 0 => L.T("{0} Einträge", listContacts.Items.Count), 1 => L.T("1 ausgewählt"), _ => L.T("{0} ausgewählt", selectedCount) };
    }

    private void listContacts_ItemActivate(object? sender, EventArgs e)
    {
        btnOK_Click(sender, e);
    }

    /// <summary>
    /// Double-click and Enter on the list also arrive here through ItemActivate.
    /// </summary>
    private void btnOK_Click(object? sender, EventArgs e)
    {
        var addresses = listContacts.SelectedItems.Cast<ListViewItem>().SelectMany(i => ((Row)i.Tag!).Addresses).ToList();
        if (addresses.Count == 0) { return; }
        // Duplicates are dropped by their trimmed lowercase address, keeping the first in
        // selection order, so a group member a@x and a row for A@x give one entry.
        SelectedAddresses = addresses.GroupBy(a => a.Address.Trim().ToLowerInvariant()).Select(g => g.First()).ToList();
        DialogResult = DialogResult.OK;
        Close();
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        if (txtSearch.Focused && (keyData == Keys.Down || keyData == Keys.Up) && listContacts.Items.Count > 0)
        {
            // With nothing selected the index starts at -1, so Down lands on 0 and Up is clamped
            // to 0. Returning true keeps the text box from handling the key.
            var focused = listContacts.SelectedIndices.Count > 0 ? listContacts.SelectedIndices[0] : -1;
            focused = Math.Max(0, Math.Min(listContacts.Items.Count - 1, focused + (keyData == Keys.Down ? 1 : -1)));
            listContacts.SelectedItems.Clear();
            listContacts.Items[focused].Selected = true;
            listContacts.Items[focused].Focused = true;
            listContacts.EnsureVisible(focused);
            return true;
        }
        return base.ProcessCmdKey(ref msg, keyData);
    }
}
