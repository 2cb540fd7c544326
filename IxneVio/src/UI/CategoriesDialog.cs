/*
 * Lets the user manage the categories of a profile session: it loads them sorted by SortOrder,
 * shows them in an owner-drawn list with a colour swatch, and creates, renames, recolours, deletes
 * or reorders them through the session's item service. Every change goes through RunAsync, which
 * sets a busy flag that disables the buttons and reports errors. The action itself then calls
 * ReloadAsync, which re-reads the whole list from the store and reselects a category by Id.
 * _categories is the in-memory copy that NameExists, the colour choice and moving all read, and
 * each reload replaces it. Without a session, loading and every action return early.
 */
using System.Drawing.Drawing2D;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using System.Drawing;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// "Farbkategorien"-Dialog: ermöglicht das Anlegen neuer, Umbenennen, Umfärben und Löschen von
/// Kategorien sowie das Ändern ihrer Reihenfolge in der Liste.
/// </summary>
public partial class CategoriesDialog : Form
{
    /// <summary>
    /// Null only when the dialog is built with the parameterless constructor.
    /// </summary>
    private readonly ProfileSession? _session;
    /// <summary>
    /// Sorted snapshot replaced by every ReloadAsync; the list box holds these same objects as its
    /// items.
    /// </summary>
    private List<CategoryItem> _categories = new();
    /// <summary>
    /// True while a RunAsync action is pending; UpdateButtons then disables every button so saves
    /// cannot overlap.
    /// </summary>
    private bool _busy;
    
    /// <summary>Entwurfskonstruktor (für den Designer).</summary>
    public CategoriesDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }
    
    /// <summary>
    /// Chains to the parameterless constructor so controls are built and localized before the
    /// session is stored.
    /// </summary>
    public CategoriesDialog(ProfileSession session) : this()
    {
        _session = session;
    }
    
    private CategoryItem? SelectedCategory => lstCategories.SelectedItem as CategoryItem;
    
    private async void CategoriesDialog_Load(object sender, EventArgs e)
    {
        // Row height is the font height plus 8 logical pixels, but at least 22, both DPI-scaled;
        // at 100% with a 15 px font this gives max(23, 22) = 23, replacing the designer's fixed
        // 24.
        lstCategories.ItemHeight = Math.Max(lstCategories.Font.Height + LogicalToDeviceUnits(8), LogicalToDeviceUnits(22));
        lstCategories.DisplayMember = nameof(CategoryItem.Name);
        
        // No Id is passed, so the first category ends up selected.
        await ReloadAsync(null);
    }
    
    private async Task ReloadAsync(string? selectId)
    {
        if (_session == null)
        {
            return;
        }
        
        // Without an explicit Id the current selection is kept; it is read before the list is
        // cleared.
        selectId ??= SelectedCategory?.Id;
        
        try
        {
            // On failure the error is shown and the previous list stays displayed.
            _categories = (await _session.Items.GetCategoriesAsync()).OrderBy(c => c.SortOrder).ToList();
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Kategorien laden"), ex);
            return;
        }
        
        // The dialog may have been closed during the await, and its controls must not be touched
        // then.
        if (IsDisposed)
        {
            return;
        }
        
        lstCategories.BeginUpdate();
        lstCategories.Items.Clear();
        foreach (CategoryItem category in _categories)
        {
            lstCategories.Items.Add(category);
        }
        
        // Die zuletzt markierte Kategorie wieder wählen, sonst die erste:
        int selectedIndex = _categories.FindIndex(c => c.Id == selectId);
        // Setting SelectedIndex raises SelectedIndexChanged only if the index actually changes, so
        // UpdateButtons is also called below.
        lstCategories.SelectedIndex = selectedIndex >= 0 ? selectedIndex : _categories.Count > 0 ? 0 : -1;
        
        lstCategories.EndUpdate();
        
        UpdateButtons();
    }
    
    private void UpdateButtons()
    {
        int selected = lstCategories.SelectedIndex;
        // Per-item buttons need a selection and no pending action.
        bool itemSelected = selected >= 0 && !_busy;
        
        btnNew.Enabled = !_busy;
        btnRename.Enabled = btnColor.Enabled = btnDelete.Enabled = itemSelected;
        // Up is off on the first row and Down on the last, so with a single item both are off.
        btnUp.Enabled = itemSelected && selected > 0;
        btnDown.Enabled = itemSelected && selected < lstCategories.Items.Count - 1;
    }
    
    /// <summary>Zeichnet jeden Eintrag mit seiner eigenen Farbmarke.</summary>
    private void lstCategories_DrawItem(object? sender, DrawItemEventArgs e)
    {
        // The list box can request index -1, for example when it is empty.
        if (e.Index < 0 || e.Index >= lstCategories.Items.Count)
        {
            return;
        }
        
        CategoryItem category = (CategoryItem) lstCategories.Items[e.Index];
        
        using (SolidBrush background = new(e.State.HasFlag(DrawItemState.Selected) ? Theme.Selection : lstCategories.BackColor))
        {
            e.Graphics.FillRectangle(background, e.Bounds);
        }
        
        int margin = LogicalToDeviceUnits(4);
        // The swatch is a square filling the row minus the top and bottom margin; a 24 px row with
        // a 4 px margin gives 16 × 16.
        int size = e.Bounds.Height - 2 * margin;
        Rectangle swatch = new(e.Bounds.X + LogicalToDeviceUnits(6), e.Bounds.Y + margin, size, size);
        // The saved state limits antialiasing to the rounded swatch, so the text and focus
        // rectangle drawn afterwards are unaffected.
        GraphicsState state = e.Graphics.Save();
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        
        using (GraphicsPath swatchPath = Theme.RoundedRect(swatch, LogicalToDeviceUnits(3)))
        using (SolidBrush color = new(Theme.FromArgbInt(category.Color)))
        {
            e.Graphics.FillPath(color, swatchPath);
        }
        
        e.Graphics.Restore(state);
        
        // Text starts 8 px right of the swatch, and its width is chosen so that it ends 2 px
        // before the row's right edge.
        Rectangle text = new(swatch.Right + LogicalToDeviceUnits(8), e.Bounds.Y, e.Bounds.Right - swatch.Right - LogicalToDeviceUnits(10), e.Bounds.Height);
        // NoPrefix shows an "&" in a name literally instead of as a mnemonic, and EndEllipsis
        // shortens long names.
        TextRenderer.DrawText(e.Graphics, category.Name, e.Font ?? lstCategories.Font, text, Theme.Text, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        
        e.DrawFocusRectangle();
    }
    
    private void lstCategories_SelectedIndexChanged(object sender, EventArgs e)
    {
        UpdateButtons();
    }
    
    /// <summary>Doppelklick in der Liste benennt die Kategorie um.</summary>
    private void lstCategories_DoubleClick(object sender, EventArgs e)
    {
        // Checking the button's state means a double-click does nothing while busy or with no
        // selection.
        if (btnRename.Enabled)
        {
            btnRename_Click(sender, e);
        }
    }
    
    private void lstCategories_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Delete && btnDelete.Enabled)
        {
            // Marked handled so the list box does not process the key further.
            e.Handled = true;
            btnDelete_Click(sender, e);
        }
        else if (e.KeyCode == Keys.F2 && btnRename.Enabled)
        {
            e.Handled = true;
            btnRename_Click(sender, e);
        }
    }
    
    private bool NameExists(string name, CategoryItem? except)
    {
        // Case-insensitive in the current culture; the item passed as except is skipped by
        // reference, so a category never collides with itself.
        return _categories.Any(c => !ReferenceEquals(c, except) && string.Equals(c.Name, name, StringComparison.CurrentCultureIgnoreCase));
    }
    
    private async Task RunAsync(string title, Func<Task> action)
    {
        // Buttons are disabled before the first await, so a second click cannot start another
        // action.
        _busy = true;
        UpdateButtons();
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            Program.ShowError(title, ex);
        }
        finally
        {
            _busy = false;
            
            // The form may have been closed while the action was awaited.
            if (!IsDisposed)
            {
                UpdateButtons();
            }
        }
    }
    
    private async void btnNew_Click(object sender, EventArgs e)
    {
        if (_session == null)
        {
            return;
        }
        
        string? name = TextInputDialog.Ask(this, L.T("Neue Kategorie"), L.T("Name der neuen Kategorie:"));
        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }
        
        if (NameExists(name, null))
        {
            DialogHelper.Warn(this, L.T("Die Kategorie „{0}“ gibt es bereits.", name));
            return;
        }
        
        // Eine noch nicht verwendete Standardfarbe – erst wenn alle vergeben sind, wiederverwenden:
        HashSet<int> used = _categories.Select(c => c.Color).ToHashSet();
        List<int> palette = ItemService.DefaultCategories.Select(c => c.Color).ToList();
        // Takes the first palette colour no category uses; if all are used it cycles by count,
        // e.g. 6 palette colours and 8 categories give palette[2].
        int color = palette.FirstOrDefault(c => !used.Contains(c), palette[_categories.Count % palette.Count]);
        
        // SortOrder is one above the current maximum, or 0 for an empty list, so the new category
        // goes last.
        CategoryItem category = new CategoryItem
        {
            Name = name,
            Color = color,
            SortOrder = _categories.Select(c => c.SortOrder + 1).DefaultIfEmpty(0).Max()
        };
        
        await RunAsync(L.T("Kategorie anlegen"), async () =>
        {
            await _session.Items.SaveCategoryAsync(category);
            // Reselects the new category by its Id after saving.
            await ReloadAsync(category.Id);
        });
    }
    
    private async void btnRename_Click(object sender, EventArgs e)
    {
        CategoryItem? category = SelectedCategory;
        if (_session == null || category == null)
        {
            return;
        }
        
        string? name = TextInputDialog.Ask(this, L.T("Kategorie umbenennen"), L.T("Neuer Name für „{0}“ (wird in allen Elementen mitgeändert):", category.Name), category.Name);
        // An unchanged name is ignored; a change that only differs in case passes NameExists
        // because the category itself is excluded.
        if (string.IsNullOrWhiteSpace(name) || name == category.Name)
        {
            return;
        }
        
        if (NameExists(name, category))
        {
            DialogHelper.Warn(this, L.T("Die Kategorie „{0}“ gibt es bereits.", name));
            return;
        }
        
        await RunAsync(L.T("Kategorie umbenennen"), async () =>
        {
            await _session.Items.RenameCategoryAsync(category, name);
            await ReloadAsync(category.Id);
        });
    }

    private async void btnColor_Click(object sender, EventArgs e)
    {
        CategoryItem? category = SelectedCategory;
        if (_session == null || category == null)
        {
            return;
        }
        
        colorDialog.Color = Theme.FromArgbInt(category.Color);
        // CustomColors expects packed ints with red in the low byte and blue in the third, hence
        // the shifts.
        colorDialog.CustomColors = ItemService.DefaultCategories.Select(c => Color.FromArgb(c.Color)).Select(c => c.R | (c.G << 8) | (c.B << 16)).ToArray();
        
        if (colorDialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }
        
        // Forces alpha to 255, so the stored colour is always opaque.
        category.Color = Color.FromArgb(255, colorDialog.Color).ToArgb();
        category.ModifiedUtc = DateTime.UtcNow;
        
        await RunAsync(L.T("Kategorie ändern"), async () =>
        {
            await _session.Items.SaveCategoryAsync(category);
            await ReloadAsync(category.Id);
        });
    }
    
    private async void btnDelete_Click(object sender, EventArgs e)
    {
        CategoryItem? category = SelectedCategory;
        if (_session == null || category == null)
        {
            return;
        }
        
        if (!DialogHelper.Confirm(this, L.T("Kategorie „{0}“ löschen?{1}{2}", category.Name, Environment.NewLine, Environment.NewLine) + L.T("Elemente, denen die Kategorie zugewiesen ist, bleiben unverändert."), L.T("Kategorie löschen")))
        {
            return;
        }
        
        // Nachbarn der Kategorie in der Reihenfolge wählen (am Ende der Liste den vorigen):
        int index = _categories.IndexOf(category);
        // Prefers the following category, else the previous one; deleting index 2 of three selects
        // index 1. If null, ReloadAsync falls back to the deleted Id, finds nothing and selects
        // the first row.
        CategoryItem? next = _categories.ElementAtOrDefault(index + 1) ?? _categories.ElementAtOrDefault(index - 1);
        
        await RunAsync(L.T("Kategorie löschen"), async () =>
        {
            await _session.Items.DeleteCategoryAsync(category);
            await ReloadAsync(next?.Id);
        });
    }
    
    /// <summary>Verschiebt die markierte Kategorie in der Liste um <paramref name="direction"/> Plätze.</summary>
    private async void MoveSelected(int direction)
    {
        CategoryItem? category = SelectedCategory;
        if (_session == null || category == null)
        {
            return;
        }
        
        // Works on a copy, so _categories stays as loaded until the reload replaces it.
        List<CategoryItem> ordered = _categories.ToList();
        int index = ordered.IndexOf(category);
        int target = index + direction;
        if (index < 0 || target < 0 || target >= ordered.Count)
        {
            return;
        }
        
        (ordered[index], ordered[target]) = (ordered[target], ordered[index]);
        
        await RunAsync(L.T("Kategorie verschieben"), async () =>
        {
            // Renumbers positions 0..n-1 and saves only the changed entries. With orders [0,1,2],
            // moving the third up yields A,C,B: C gets 1 and B gets 2, so there are two saves.
            // Gaps or duplicates in SortOrder are normalized along the way.
            for (int i = 0; i < ordered.Count; i++)
            {
                if (ordered[i].SortOrder != i)
                {
                    ordered[i].SortOrder = i;
                    ordered[i].ModifiedUtc = DateTime.UtcNow;
                    await _session.Items.SaveCategoryAsync(ordered[i]);
                }
            }
            
            await ReloadAsync(category.Id);
        });
    }
    
    /// <summary>
    /// MoveSelected is async void, so the click handler returns at its first await.
    /// </summary>
    private void btnUp_Click(object sender, EventArgs e) => MoveSelected(-1);
    private void btnDown_Click(object sender, EventArgs e) => MoveSelected(1);
}
