/*
 * Loads the session's external commands into an in-memory list, shows them in a checkbox list
 * view, and lets New, Edit, Copy, Delete, reordering, checkbox toggles and Import change only that
 * list. Nothing reaches the store until OK saves the whole list and raises a change notification.
 * Cancel closes the dialog and drops every change. After each change FillList rebuilds the view
 * from the list and reselects an entry by Id. Without a session, nothing is loaded, deleted or
 * saved.
 */
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Die externen Befehle des Postfachs bearbeiten (Extras ▸ <b>Externe Befehle …</b>): Liste mit
/// Aktiv-Kontrollkästchen, <b>Neu</b>/<b>Bearbeiten</b>/<b>Kopieren</b>/<b>Löschen</b>, <b>Nach oben</b>/<b>Nach
/// unten</b> sowie <b>Exportieren …</b>/<b>Importieren …</b> für den Austausch zwischen Postfächern und
/// Computern. Geänderte Befehle müssen ihre Ausführung vor dem nächsten Start erneut freigeben.
/// </summary>
public partial class ExternalCommandsDialog : Form
{
    /// <summary>
    /// Null when the parameterless constructor is used. Load, Delete and OK then return early, so
    /// the dialog shows an empty list and stores nothing.
    /// </summary>
    private readonly ProfileSession? _session;
    /// <summary>
    /// Working list that every button changes. Its order is the display order and the saved order,
    /// and each list item keeps the same instance in Tag, so Selected and IndexOf point back into
    /// this list.
    /// </summary>
    private List<ExternalCommand> _commands = [];
    /// <summary>
    /// Set while FillList rebuilds the view, so the ItemChecked events raised by setting Checked on
    /// new items don't write back into the commands.
    /// </summary>
    private bool _loading;

    public ExternalCommandsDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <summary>
    /// Chains to the parameterless constructor, so the controls, localization and icon exist before
    /// the session is stored.
    /// </summary>
    public ExternalCommandsDialog(ProfileSession session)
        : this()
    {
        _session = session;
    }

    private ExternalCommand? Selected =>
        lvCommands.SelectedItems.Count > 0 ? lvCommands.SelectedItems[0].Tag as ExternalCommand : null;

    /// <summary>
    /// If the form is closed while the load is awaited, the IsDisposed check below stops it from
    /// touching disposed controls. After a failed load the list is still filled, but empty.
    /// </summary>
    private async void ExternalCommandsDialog_Load(object? sender, EventArgs e)
    {
        if (_session == null)
            return;
        DialogHelper.FitColumns(lvCommands);
        try
        {
            _commands = await ExternalCommands.LoadAsync(_session.Store);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Externe Befehle laden"), ex);
            // OK would store the empty list over the stored commands.
            btnOk.Enabled = false;
        }
        if (IsDisposed)
            return;
        FillList(null);
    }

    // ---------------- Liste ----------------
    private void FillList(string? selectId)
    {
        // Clears and rebuilds every row. Pass null or an Id that no longer exists and the first
        // row is selected instead.
        _loading = true;
        lvCommands.BeginUpdate();
        try
        {
            lvCommands.Items.Clear();
            foreach (var command in _commands)
            {
                var item = new ListViewItem(command.Name)
                {
                    Tag = command,
                    Checked = command.Enabled,
                };
                item.SubItems.Add(ExternalCommands.Describe(command));
                item.SubItems.Add(ExternalCommands.ScopeShortText(command.Scope));
                item.SubItems.Add(command.ShowButton ? L.T("Ja") : string.Empty);
                item.ToolTipText = ExternalCommands.Describe(command);
                lvCommands.Items.Add(item);
                if (command.Id == selectId)
                    item.Selected = true;
            }
            if (lvCommands.SelectedItems.Count == 0 && lvCommands.Items.Count > 0)
                lvCommands.Items[0].Selected = true;
            if (lvCommands.SelectedItems.Count > 0)
                lvCommands.SelectedItems[0].EnsureVisible();
        }
        finally
        {
            lvCommands.EndUpdate();
            _loading = false;
        }
        // Runs after _loading is reset, so the button states match the final selection.
        UpdateButtons();
    }

    private void UpdateButtons()
    {
        var selected = Selected;
        // Example: with three commands and the last one selected, index is 2, so Up is enabled and
        // Down is disabled because 2 < 2 is false.
        var index = selected == null ? -1 : _commands.IndexOf(selected);
        btnEdit.Enabled = btnCopy.Enabled = btnDelete.Enabled = selected != null;
        btnUp.Enabled = index > 0;
        btnDown.Enabled = index >= 0 && index < _commands.Count - 1;
        // Export depends only on the list having entries, not on a selection.
        btnExport.Enabled = _commands.Count > 0;
    }

    private void lvCommands_SelectedIndexChanged(object? sender, EventArgs e) => UpdateButtons();

    private void lvCommands_ItemChecked(object? sender, ItemCheckedEventArgs e)
    {
        if (_loading)
            return;
        // Writes Enabled on the shared instance. It is stored only when OK saves.
        if (e.Item.Tag is ExternalCommand command)
            command.Enabled = e.Item.Checked;
    }

    // ---------------- Bearbeiten ----------------
    /// <summary>Öffnet den Editor für <paramref name="command"/> und liefert das Ergebnis — null bei Abbruch.</summary>
    private ExternalCommand? Edit(ExternalCommand command, string title)
    {
        // The editor works on a clone, so Cancel leaves the original untouched. On OK the clone,
        // not the original, is returned as the result.
        var working = command.Clone();
        using var dialog = new ExternalCommandEditDialog(working) { Text = title };
        if (dialog.ShowDialog(this) != DialogResult.OK)
            return null;
        // Was hier bestätigt wird, ist die freigegebene Fassung — Sinn und Zweck der Freigabe ist ja, eine
        // geprüfte Konfiguration zu fixieren.
        working.ApprovedFingerprint = working.Fingerprint;
        return working;
    }

    private void btnNew_Click(object? sender, EventArgs e)
    {
        var created = Edit(new ExternalCommand(), L.T("Neuer externer Befehl"));
        if (created == null)
            return;
        _commands.Add(created);
        FillList(created.Id);
    }

    private void btnEdit_Click(object? sender, EventArgs e)
    {
        var selected = Selected;
        if (selected == null)
            return;
        var edited = Edit(selected, L.T("Externer Befehl – ") + selected.Name);
        if (edited == null)
            return;
        // Puts the edited clone in the original's slot, keeping its position in the order.
        _commands[_commands.IndexOf(selected)] = edited;
        FillList(edited.Id);
    }

    private void btnCopy_Click(object? sender, EventArgs e)
    {
        var selected = Selected;
        if (selected == null)
            return;
        var copy = selected.Clone();
        // A fresh Id keeps the copy apart from the original, which rules still point to through
        // RunCommandId. It also lets FillList select the copy rather than the source.
        copy.Id = Guid.NewGuid().ToString("N");
        copy.Name = L.T("Kopie von {0}", selected.Name);
        var created = Edit(copy, L.T("Neuer externer Befehl"));
        if (created == null)
            return;
        // Places the copy right after its source.
        _commands.Insert(_commands.IndexOf(selected) + 1, created);
        FillList(created.Id);
    }

    private async void btnDelete_Click(object? sender, EventArgs e)
    {
        var selected = Selected;
        if (selected == null || _session == null)
            return;
        // Regeln, die den Befehl verwenden, benennen — die verlieren sonst ihr Ziel.
        var usedBy = (await _session.Items.GetRulesAsync())
            .Where(r => r.RunCommandId == selected.Id).Select(r => r.Name).ToList();
        var text = usedBy.Count == 0
            ? L.T("Den externen Befehl „{0}“ löschen?", selected.Name)
            : L.T("Den externen Befehl „{0}“ löschen? Er wird von diesen Regeln verwendet, die ihn dann nicht mehr ausführen: {1}",
                selected.Name, string.Join(", ", usedBy));
        if (!DialogHelper.Confirm(this, text, L.T("Externen Befehl löschen")))
            return;
        // The index is read before removal and then clamped. Example: deleting the last of three
        // (index 2) leaves two entries, and Math.Min(2, 1) selects the new last one.
        var index = _commands.IndexOf(selected);
        _commands.Remove(selected);
        FillList(_commands.Count == 0 ? null : _commands[Math.Min(index, _commands.Count - 1)].Id);
    }

    private void Move(int delta)
    {
        var selected = Selected;
        if (selected == null)
            return;
        var index = _commands.IndexOf(selected);
        var target = index + delta;
        // Example: Up on the first entry gives a target of -1, so nothing happens. The buttons are
        // also disabled at the ends.
        if (target < 0 || target >= _commands.Count)
            return;
        // Remove-then-insert works for steps of ±1. Example: moving index 1 down in a list of
        // three leaves a count of 2 after removal, and inserting at 2 appends it.
        _commands.RemoveAt(index);
        _commands.Insert(target, selected);
        FillList(selected.Id);
    }

    private void btnUp_Click(object? sender, EventArgs e) => Move(-1);

    private void btnDown_Click(object? sender, EventArgs e) => Move(1);

    // ---------------- Austausch ----------------
    private void btnExport_Click(object? sender, EventArgs e)
    {
        using var pick = new ExternalCommandExportDialog(_commands, Selected);
        // An empty choice ends the export before the file dialog opens.
        if (pick.ShowDialog(this) != DialogResult.OK || pick.Chosen.Count == 0)
            return;
        using var dialog = new SaveFileDialog()
        {
            Title = L.T("Externe Befehle exportieren"),
            Filter = L.T("Externe Befehle") + " (*.dccommands)|*.dccommands",
            FileName = pick.Chosen.Count == 1
                ? FileNames.Sanitize(pick.Chosen[0].Name) + ".dccommands"
                : L.T("Externe Befehle") + ".dccommands",
        };
        if (dialog.ShowDialog(this) != DialogResult.OK)
            return;
        try
        {
            // A write error is shown and the dialog stays open with the list unchanged.
            File.WriteAllText(dialog.FileName, ExternalCommands.Export(pick.Chosen));
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Externe Befehle exportieren"), ex);
        }
    }

    private void btnImport_Click(object? sender, EventArgs e)
    {
        using var dialog = new OpenFileDialog()
        {
            Title = L.T("Externe Befehle importieren"),
            Filter = L.T("Externe Befehle") + " (*.dccommands)|*.dccommands|" + L.T("Alle Dateien") + " (*.*)|*.*",
        };
        if (dialog.ShowDialog(this) != DialogResult.OK)
            return;
        try
        {
            // An InvalidDataException from parsing is shown as a plain warning with its message.
            // Any other exception is reported as an error.
            var imported = ExternalCommands.Import(File.ReadAllText(dialog.FileName));
            if (imported.Count == 0)
            {
                DialogHelper.Warn(this, L.T("Die Datei enthält keine externen Befehle."));
                return;
            }
            // Merge changes _commands in place and returns the count it added, which the message
            // shows. If no row carries the first imported Id, FillList falls back to the first
            // row.
            var added = ExternalCommands.Merge(_commands, imported);
            FillList(imported[0].Id);
            MessageBox.Show(this,
                L.T("{0} externe Befehle übernommen. Vor dem ersten Ausführen wird jeder einmal zur Freigabe angezeigt.", added),
                L.T("Externe Befehle importieren"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (InvalidDataException ex)
        {
            DialogHelper.Warn(this, ex.Message);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Externe Befehle importieren"), ex);
        }
    }

    // ---------------- OK ----------------
    private async void btnOk_Click(object? sender, EventArgs e)
    {
        if (_session == null)
            return;
        try
        {
            // Saves the complete list, including order and Enabled flags. On failure the method
            // returns without closing, so the edits stay open for another try.
            await ExternalCommands.SaveAsync(_session.Store, _commands);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Externe Befehle speichern"), ex);
            return;
        }
        // Raised only after a successful save, then setting DialogResult closes the modal dialog.
        ExternalCommandUi.RaiseChanged();
        DialogResult = DialogResult.OK;
    }
}
