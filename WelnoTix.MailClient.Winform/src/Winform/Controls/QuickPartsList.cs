using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WelnoTix.MailClient.Winform.Controls;

/// <summary>
/// A list of quick parts hosted inside a context menu. The rows are owner-drawn so hover and
/// selection match the themed menu.
/// </summary>
public sealed class QuickPartsList
{
    public const int VisibleRows = 18;

    private readonly ContextMenuStrip _menu;
    private readonly Func<MailSnippet, Task> _insert;
    private readonly ListBox _list;
    private readonly ToolStripControlHost _host;

    public QuickPartsList(ContextMenuStrip menu, Func<MailSnippet, Task> insert)
    {
        _menu = menu;
        _insert = insert;
        _list = new ListBox
        {
            BorderStyle = BorderStyle.None,
            IntegralHeight = false,
            DrawMode = DrawMode.OwnerDrawFixed
        };
        _list.DrawItem += List_DrawItem;
        _list.MouseMove += List_MouseMove;
        _list.MouseLeave += List_MouseLeave;
        _list.MouseClick += List_MouseClick;
        _list.PreviewKeyDown += List_PreviewKeyDown;
        _list.KeyDown += List_KeyDown;
        _host = new ToolStripControlHost(_list) { AutoSize = false, Margin = Padding.Empty, Padding = Padding.Empty };
        _menu.MouseWheel += Menu_MouseWheel;
    }

    /// <summary>True while the list is hosted in the menu.</summary>
    public bool IsShown => _menu.Items.Contains(_host);

    /// <summary>Add the list to an opening menu and refresh its snippets.</summary>
    public void AddTo(IReadOnlyList<MailSnippet> snippets)
    {
        // The scale comes from the menu's own DPI, which may differ from the list's before it is
        // hosted.
        float deviceScale = _menu.DeviceDpi / 96f;
        _list.Font = _menu.Font;
        // ListBox item height cannot exceed 255.
        _list.ItemHeight = Math.Min(255, (int)Math.Ceiling(_list.Font.GetHeight() + 8 * deviceScale));
        _list.BackColor = MailTheme.Surface;
        _list.ForeColor = MailTheme.Text;
        _list.BeginUpdate();
        _list.Items.Clear();
        foreach (var snippet in snippets.OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase))
            _list.Items.Add(snippet);
        _list.EndUpdate();
        // Start without a selection; hover or FocusList sets it.
        _list.SelectedIndex = -1;

        var bounds = Screen.FromPoint(Cursor.Position).WorkingArea;
        // Fit the longest name, at least 260 logical pixels wide and at most a third of the working area.
        int width = Math.Min(Math.Max((snippets.Count == 0 ? 0 : snippets.Max(x => TextRenderer.MeasureText(x.Name, _list.Font).Width))
                                      + _list.ItemHeight + SystemInformation.VerticalScrollBarWidth + (int)(8 * deviceScale),
                                  (int)(260 * deviceScale)), Math.Max((int)(260 * deviceScale), bounds.Width / 3));
        // At least one row of space, even for an empty list.
        int visibleRows = Math.Max(1, Math.Min(snippets.Count, VisibleRows));
        // Leave six rows of the working area free so the rest of the menu still fits on screen.
        int height = Math.Max(_list.ItemHeight, Math.Min(visibleRows * _list.ItemHeight, bounds.Height - 6 * _list.ItemHeight));
        _host.Size = new Size(width, height);
        _list.Size = _host.Size;
        _menu.Items.Add(_host);
    }

    /// <summary>Move the focus to the first result.</summary>
    public bool FocusList()
    {
        if (!IsShown || _list.Items.Count == 0) return false;
        _list.Focus();
        _list.SelectedIndex = 0;
        return true;
    }

    /// <summary>Close the menu before inserting the snippet.</summary>
    private async Task InsertAsync(MailSnippet snippet)
    {
        // Close first so the menu is gone before the insert runs and while it is awaited.
        _menu.Close(ToolStripDropDownCloseReason.ItemClicked);
        await _insert(snippet);
    }

    private void List_DrawItem(object? sender, DrawItemEventArgs e)
    {
        if (e.Index < 0 || e.Index >= _list.Items.Count) return;
        using (var back = new SolidBrush((e.State & DrawItemState.Selected) != 0 ? MailTheme.Hover : MailTheme.Surface))
            e.Graphics.FillRectangle(back, e.Bounds);
        string name = ((MailSnippet)_list.Items[e.Index]).Name;
        // Each row leaves a left indent one item height wide and a 4-pixel right margin.
        var textBounds = new Rectangle(e.Bounds.X + _list.ItemHeight, e.Bounds.Y,
            Math.Max(0, e.Bounds.Width - _list.ItemHeight - 4), e.Bounds.Height);
        TextRenderer.DrawText(e.Graphics, name, _list.Font, textBounds, MailTheme.Text,
            TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
    }

    private void List_MouseMove(object? sender, MouseEventArgs e)
    {
        int index = _list.IndexFromPoint(e.Location);
        if (index >= 0 && index != _list.SelectedIndex) _list.SelectedIndex = index;
    }

    private void List_MouseLeave(object? sender, EventArgs e)
    {
        // With keyboard focus the selection stays, so Enter still has a target after the mouse
        // leaves.
        if (!_list.Focused) _list.SelectedIndex = -1;
    }

    private async void List_MouseClick(object? sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left) return;
        int index = _list.IndexFromPoint(e.Location);
        if (index >= 0) await InsertAsync((MailSnippet)_list.Items[index]);
    }

    // Let Enter and Escape reach the list's KeyDown instead of the menu.
    private void List_PreviewKeyDown(object? sender, PreviewKeyDownEventArgs e)
    {
        Keys key = e.KeyCode;
        if (key == Keys.Enter || key == Keys.Escape) e.IsInputKey = true;
    }

    private async void List_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Escape)
        {
            e.Handled = true;
            _menu.Close(ToolStripDropDownCloseReason.Keyboard);
        }
        else if (e.KeyCode == Keys.Enter && _list.SelectedItem is MailSnippet selected)
        {
            e.Handled = true;
            e.SuppressKeyPress = true;
            await InsertAsync(selected);
        }
    }

    /// <summary>Scroll the item list from wheel input on the menu, clamped to the list's rows.</summary>
    private void Menu_MouseWheel(object? sender, MouseEventArgs e)
    {
        if (!IsShown || e.Delta == 0 || _list.Items.Count == 0) return;
        // Example: one notch (120) with 3 lines per notch scrolls 3 rows; a partial delta still
        // scrolls 1 row.
        int scrolledRows = Math.Max(1, Math.Abs(e.Delta) / SystemInformation.MouseWheelScrollDelta
                                       * Math.Max(1, SystemInformation.MouseWheelScrollLines));
        int targetTopIndex = _list.TopIndex + (e.Delta > 0 ? -scrolledRows : scrolledRows);
        // Clamped to a valid row index; the list limits scrolling past its end itself.
        _list.TopIndex = Math.Max(0, Math.Min(targetTopIndex, _list.Items.Count - 1));
        // Mark the message done so it is not passed on to another control as well.
        if (e is HandledMouseEventArgs handled) handled.Handled = true;
    }
}
