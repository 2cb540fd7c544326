using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Lets the user rebind the application's keyboard shortcuts. Each command is listed with
/// its current shortcut; selecting a command, clicking the shortcut field and pressing a
/// key combination assigns it, warning when it is already used elsewhere.
/// </summary>
public partial class ShortcutsDialog : Form
{
    private readonly ShortcutMap _map;
    private readonly Dictionary<ShortcutScope, ListViewGroup> _groups = new();

    public ShortcutsDialog()
    {
        InitializeComponent();
        _map = ShortcutMap.Current.Clone();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <summary>Opens the dialog with a copy of the map to edit; the result arrives through <see cref="Result"/>.</summary>
    public ShortcutsDialog(ShortcutMap map) : this()
    {
        // Replaces the clone taken in the parameterless constructor, so edits apply to a copy of
        // the caller's map until the caller reads Result.
        _map = map.Clone();

        // Builds one group per scope before adding items, because each item looks up its group by
        // its command's scope.
        foreach (var scope in Enum.GetValues<ShortcutScope>())
        {
            var group = new ListViewGroup(ShortcutCatalog.ScopeTitle(scope));
            _groups[scope] = group;
            lvCommands.Groups.Add(group);
        }

        foreach (var command in ShortcutCatalog.All)
        {
            var item = new ListViewItem(L.T(command.Title), _groups[command.Scope]) { Tag = command };
            // Placeholder for the shortcut column; RefreshList writes its text into SubItems[1].
            item.SubItems.Add(string.Empty);
            lvCommands.Items.Add(item);
        }

        RefreshList();
        UpdateEnabled();
    }

    /// <summary>The shortcut assignments chosen in the dialog.</summary>
    public ShortcutMap Result => _map;

    private ShortcutCommand? Selected =>
        lvCommands.SelectedItems.Count > 0 ? lvCommands.SelectedItems[0].Tag as ShortcutCommand : null;

    private void RefreshList()
    {
        foreach (ListViewItem item in lvCommands.Items)
        {
            if (item.Tag is not ShortcutCommand command)
            {
                continue;
            }

            var chord = _map.Get(command.Id);
            item.SubItems[1].Text = chord.ToDisplay();

            // Make user-assigned shortcuts (anything other than the built-in default)
            // stand out, so the list doubles as a quick overview of the changed ones.
            var isDefault = chord == KeyChord.Parse(command.DefaultChord);
            // A new bold Font is made for each changed item on every refresh.
            item.Font = isDefault ? lvCommands.Font : new Font(lvCommands.Font, FontStyle.Bold);
        }

        // Keeps the shortcut box in step with the map after any change to the selected command.
        ShowSelected();
    }

    private void ShowSelected()
    {
        txtShortcut.Text = Selected is { } command ? _map.Get(command.Id).ToDisplay() : string.Empty;
    }

    private void UpdateEnabled()
    {
        var hasSelection = Selected is not null;
        btnRemove.Enabled = btnResetOne.Enabled = txtShortcut.Enabled = hasSelection;
    }

    private void lvCommands_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // Clears any old rejection message so it does not seem to belong to the newly selected
        // command.
        lblMessage.Text = string.Empty;
        UpdateEnabled();
        ShowSelected();
    }

    /// <summary>
    /// Runs before the read-only text box sees the key, so Enter, Escape and letters are taken as
    /// shortcuts instead of reaching AcceptButton, CancelButton or the box; returning true stops
    /// further handling. Without a focused box or a selection, keys take their normal path.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        // Once the shortcut box has the focus and a command is selected, any key combination
        // becomes the new shortcut. Tab and plain modifier presses are skipped.
        var command = Selected;
        if (txtShortcut.Focused && command is not null && (keyData & Keys.KeyCode) is
                not Keys.Tab and not Keys.ControlKey and not Keys.Menu and not Keys.ShiftKey)
        {
            Assign(command, KeyChords.From(keyData));
            return true;
        }

        return base.ProcessCmdKey(ref msg, keyData);
    }

    private void Assign(ShortcutCommand command, KeyChord chord)
    {
        lblMessage.Text = string.Empty;
        // An empty chord leaves the current shortcut as it is; removing one is done only through
        // the remove button.
        if (chord.IsEmpty)
        {
            return;
        }

        if (!chord.IsUsable(command.Scope))
        {
            lblMessage.Text = L.T("{0} lässt sich hier nicht verwenden: Bitte Strg oder Alt dazunehmen oder eine Funktionstaste wählen.", chord.ToDisplay());
            return;
        }

        var conflict = _map.FindConflict(command.Id, chord);
        if (conflict is not null)
        {
            var answer = MessageBox.Show(
                this,
                L.T("{0} ist schon für „{1}“ ({2}) vergeben. Dort entfernen und hier verwenden?", chord.ToDisplay(), L.T(conflict.Title), ShortcutCatalog.ScopeTitle(conflict.Scope)),
                L.T("Tastenkürzel"),
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);
            if (answer != DialogResult.Yes)
            {
                return;
            }

            // The other command is cleared only after the user says Yes, so declining leaves both
            // assignments untouched.
            _map.Set(conflict.Id, KeyChord.None);
        }

        _map.Set(command.Id, chord);
        RefreshList();
    }

    private void btnRemove_Click(object? sender, EventArgs e)
    {
        if (Selected is not { } command)
        {
            return;
        }

        _map.Set(command.Id, KeyChord.None);
        lblMessage.Text = string.Empty;
        RefreshList();
    }

    private void btnResetOne_Click(object? sender, EventArgs e)
    {
        if (Selected is not { } command)
        {
            return;
        }

        // Restoring the default takes its chord back from whichever command holds it now, without
        // asking, because the user asked for the built-in value.
        var chord = KeyChord.Parse(command.DefaultChord);
        var conflict = _map.FindConflict(command.Id, chord);
        if (conflict is not null)
        {
            _map.Set(conflict.Id, KeyChord.None);
        }

        _map.Set(command.Id, chord);
        lblMessage.Text = string.Empty;
        RefreshList();
    }

    private void btnResetAll_Click(object? sender, EventArgs e)
    {
        var answer = MessageBox.Show(
            this,
            L.T("Alle Tastenkürzel auf die Standardwerte zurücksetzen?"),
            L.T("Tastenkürzel"),
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question);
        if (answer != DialogResult.Yes)
        {
            return;
        }

        // Asked for first because it throws away every change made in this dialog.
        _map.ResetAll();
        lblMessage.Text = string.Empty;
        RefreshList();
    }
}
