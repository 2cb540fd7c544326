using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WelnoTix.WinForm.Controls
{
  public class SortColumn
  {
    // Properties
    public string Field { get; set; }
    public int Order { get; set; }
  }

  // Replaces the *system* tooltips on a ListView HEADER (Win32 subclass).
  // Uses ListViewFunctions.GetToolTip for the column, otherwise falls back
  // to the column's own text.
  internal sealed class ListViewHeaderToolTip : IDisposable
  {
    [DllImport("user32.dll", CharSet = CharSet.Auto)] private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    [DllImport("user32.dll", CharSet = CharSet.Auto)] private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref HDHITTESTINFO lParam);
    [DllImport("user32.dll")] private static extern bool TrackMouseEvent(ref TRACKMOUSEEVENT tme);

    [StructLayout(LayoutKind.Sequential)]
    private struct HDHITTESTINFO { public int X, Y; public uint Flags; public int Item; }
    [StructLayout(LayoutKind.Sequential)]
    private struct TRACKMOUSEEVENT { public int cbSize; public uint dwFlags; public IntPtr hwndTrack; public int dwHoverTime; }

    private const int LVM_GETHEADER = 0x101F;
    private const int HDM_HITTEST = 0x1206;
    private const int WM_MOUSEMOVE = 0x0200;
    private const int WM_MOUSELEAVE = 0x02A3;
    private const uint TME_LEAVE = 0x2;
    private const int ShowDurationMs = 10000;   // how long the tip stays up

    private readonly ListView lv;
    private readonly ToolTip tip = new ToolTip();
    private readonly HeaderWindow window;
    private int shownColumn = -1;

    public ListViewHeaderToolTip(ListView listView)
    {
      lv = listView;
      window = new HeaderWindow(this);
      lv.HandleCreated += OnHandleCreated;
      lv.HandleDestroyed += OnHandleDestroyed;
      if (lv.IsHandleCreated) Attach();
    }

    private void OnHandleCreated(object sender, EventArgs e) => Attach();

    private void OnHandleDestroyed(object sender, EventArgs e)
    {
      HideTip();
      // The header handle is dead once the list's handle is destroyed. OnHandleCreated attaches
      // again to the new header.
      if (window.Handle != IntPtr.Zero) window.ReleaseHandle();
    }

    private void Attach()
    {
      var header = SendMessage(lv.Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
      // A NativeWindow holds only one handle. If it is already on this header there is nothing to
      // do, and any other handle is released before the new one is assigned.
      if (header == IntPtr.Zero || window.Handle == header) return;
      if (window.Handle != IntPtr.Zero) window.ReleaseHandle();
      window.AssignHandle(header);
    }

    private void OnHeaderMouseMove(IntPtr header, int x, int y)
    {
      var tme = new TRACKMOUSEEVENT { cbSize = Marshal.SizeOf<TRACKMOUSEEVENT>(), dwFlags = TME_LEAVE, hwndTrack = header };
      // Leave tracking ends once WM_MOUSELEAVE is posted, so it has to be requested again on every
      // move. Without this call the tip would never be hidden when the pointer leaves.
      TrackMouseEvent(ref tme);                          // make sure we also get WM_MOUSELEAVE

      var hit = new HDHITTESTINFO { X = x, Y = y };
      SendMessage(header, HDM_HITTEST, IntPtr.Zero, ref hit);
      var col = hit.Item;

      if (col < 0 || col >= lv.Columns.Count) { HideTip(); return; }
      // Moving within the same column does nothing, so the tip is not re-shown and moved on every
      // mouse move.
      if (col == shownColumn) return;                    // already showing this column's tip

      var column = lv.Columns[col];
      var text = ListViewFunctions.GetToolTip(column);
      if (string.IsNullOrEmpty(text)) text = column.Text;
      if (string.IsNullOrEmpty(text)) { HideTip(); return; }

      shownColumn = col;
      // The tip is shown 24 pixels below the pointer so it does not sit under the cursor.
      tip.Show(text, lv, x, y + 24, ShowDurationMs);     // stays up 10s; only hidden by us / leaving
    }

    private void HideTip()
    {
      // shownColumn of -1 means no tip is up, so repeated hide requests are cheap.
      if (shownColumn < 0) return;
      shownColumn = -1;
      tip.Hide(lv);
    }

    public void Dispose()
    {
      lv.HandleCreated -= OnHandleCreated;
      lv.HandleDestroyed -= OnHandleDestroyed;
      if (window.Handle != IntPtr.Zero) window.ReleaseHandle();
      tip.Dispose();
    }

    private sealed class HeaderWindow : NativeWindow
    {
      private readonly ListViewHeaderToolTip owner;
      internal HeaderWindow(ListViewHeaderToolTip owner) => this.owner = owner;

      protected override void WndProc(ref Message m)
      {
        // The header handles the message first, so tracking only watches mouse traffic and never
        // changes how the header behaves.
        base.WndProc(ref m);
        if (m.Msg == WM_MOUSEMOVE)
        {
          var p = m.LParam.ToInt64();
          // The low and high words of LParam are cast to short so that coordinates left of or
          // above the header stay negative instead of becoming large positive values.
          owner.OnHeaderMouseMove(Handle, unchecked((short)(p & 0xFFFF)), unchecked((short)((p >> 16) & 0xFFFF)));
        }
        else if (m.Msg == WM_MOUSELEAVE)
        {
          owner.HideTip();
        }
      }
    }
  }

  public sealed class ListViewMultiLineHeader : IDisposable
  {
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

    [StructLayout(LayoutKind.Sequential)]
    private struct HDLAYOUT { public IntPtr prc; public IntPtr pwpos; }

    [StructLayout(LayoutKind.Sequential)]
    private struct WINDOWPOS
    {
      public IntPtr hwnd, hwndInsertAfter;
      public int x, y, cx, cy;
      public uint flags;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct RECT
    {
      public int Left, Top, Right, Bottom;
    }

    private const int LVM_FIRST = 0x1000;
    private const int LVM_GETHEADER = LVM_FIRST + 31;
    private const int HDM_FIRST = 0x1200;
    private const int HDM_LAYOUT = HDM_FIRST + 5;

    // Horizontal padding drawn inside every header cell.
    private const int TextPaddingX = 4;

    // Extra height added to the header on top of the wrapped text lines.
    private const int HeaderPaddingY = 8;
    private const int SubItemPaddingX = 6;   // inset applied to subitem cell text

    private readonly ListView lv;
    private int lines = 1;
    private HorizontalAlignment? align;      // null = follow the column's own alignment
    private bool attached;
    private bool disposed;

    // The native header window, subclassed so HDM_LAYOUT can be extended.
    private readonly HeaderWindow headerWindow = new HeaderWindow();

    public ListViewMultiLineHeader(ListView listView)
    {
      this.lv = listView ?? throw new ArgumentNullException(nameof(listView));
    }

    public int Lines
    {
      get => lines;
      set
      {
        // Zero or negative values are clamped to 1, which turns wrapping off.
        var v = Math.Max(1, value);
        if (v == lines) return;
        lines = v;
        Apply();
      }
    }

    public HorizontalAlignment? Align
    {
      get => align;
      set
      {
        if (align == value) return;
        align = value;
        // Alignment doesn't change wrapping, so no relayout is needed — just
        // repaint. (Changing Lines is what alters the header height.)
        if (attached) lv.Invalidate(true);
      }
    }

    // Height the header needs when wrapping at `lines`, measured with the
    // ListView's font. 0 when not wrapping (plain header).
    public int HeaderHeight
    {
      get
      {
        if (lines <= 1) return 0;
        var used = GetUsedLines();
        // Example: two used lines with a line height of 15 give 2 * 15 + 8 = 38.
        return used * GetLineHeight(lv.Font) + HeaderPaddingY;
      }
    }

    // Deepest line count any column actually needs, capped at `lines`, so the
    // header is only as tall as the deepest used row.
    private int GetUsedLines()
    {
      var deepest = 1;
      foreach (ColumnHeader col in lv.Columns)
      {
        var width = col.Width - HeaderPaddingY;   // inner text area
        if (width <= 0 || string.IsNullOrWhiteSpace(col.Text)) continue;

        // WrapCore never returns more rows than `lines`, so the count stays within the cap.
        var rows = WrapCore(col.Text, lv.Font, width, lines, out _, out _).Count;
        if (rows > deepest) deepest = rows;
      }
      // This cap keeps the header at or below `lines` rows.
      return Math.Min(deepest, lines);
    }

    public void Apply()
    {
      if (disposed) return;

      // One line means a plain header, so all owner-draw handling is removed.
      if (lines <= 1) { Detach(); return; }

      // Owner-draw lets us paint the wrapped header text ourselves; items and
      // subitems are handed back to the system wherever nothing custom is needed.
      if (!attached)
      {
        lv.OwnerDraw = true;
        lv.DrawColumnHeader += OnDrawColumnHeader;
        lv.DrawItem += OnDrawItem;
        lv.DrawSubItem += OnDrawSubItem;
        lv.HandleCreated += OnHandleCreated;
        lv.HandleDestroyed += OnHandleDestroyed;
        lv.FontChanged += OnFontChanged;
        attached = true;
      }

      // The extra height is added where the header window handles HDM_LAYOUT.
      AttachHeaderWindow();
      lv.Invalidate(true);
    }

    private void OnHandleCreated(object sender, EventArgs e) => AttachHeaderWindow();
    private void OnHandleDestroyed(object sender, EventArgs e) => ReleaseHeaderWindow();
    private void OnFontChanged(object sender, EventArgs e) => AttachHeaderWindow();

    private void AttachHeaderWindow()
    {
      if (!lv.IsHandleCreated) return;
      var header = SendMessage(lv.Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
      if (header == IntPtr.Zero) return;

      // The height is set before the layout is forced, so the forced HDM_LAYOUT already sees the
      // new value.
      headerWindow.Height = HeaderHeight;
      if (headerWindow.Handle != header)
      {
        if (headerWindow.Handle != IntPtr.Zero) headerWindow.ReleaseHandle();
        headerWindow.AssignHandle(header);
      }
      ForceHeaderLayout();
    }

    private void ReleaseHeaderWindow()
    {
      if (headerWindow.Handle != IntPtr.Zero) headerWindow.ReleaseHandle();
    }

    // Nudge the first column's width so the header re-runs HDM_LAYOUT; an
    // identical width would be ignored.
    private void ForceHeaderLayout()
    {
      if (!lv.IsHandleCreated || lv.Columns.Count == 0) return;
      var w = lv.Columns[0].Width;
      // BeginUpdate hides the one-pixel change from view.
      lv.BeginUpdate();
      // Changing the width makes the header run HDM_LAYOUT again. Restoring it keeps the user's
      // width.
      lv.Columns[0].Width = w + 1;
      lv.Columns[0].Width = w;
      lv.EndUpdate();
    }

    private void Detach()
    {
      if (!attached) return;
      lv.DrawColumnHeader -= OnDrawColumnHeader;
      lv.DrawItem -= OnDrawItem;
      lv.DrawSubItem -= OnDrawSubItem;
      lv.HandleCreated -= OnHandleCreated;
      lv.HandleDestroyed -= OnHandleDestroyed;
      lv.FontChanged -= OnFontChanged;
      attached = false;

      // Restore the normal header height and drop the owner-draw handling.
      headerWindow.Height = 0;
      // The layout runs at Height 0 while the header is still subclassed, and only then is the
      // window released, so the header shrinks back to its normal height.
      ForceHeaderLayout();
      ReleaseHeaderWindow();

      lv.OwnerDraw = false;
      lv.Invalidate(true);
    }

    private void OnDrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
    {
      // Draw the header background, then the wrapped text on top.
      e.DrawBackground();

      var text = e.Header?.Text ?? "";
      if (text.Length == 0) return;

      var font = e.Font ?? lv.Font;
      var bounds = e.Bounds;
      // The text keeps 4 pixels on each side and 2 pixels above and below. Cells too small for
      // that draw only the background.
      bounds = Rectangle.Inflate(bounds, -TextPaddingX, -2);
      if (bounds.Width <= 0 || bounds.Height <= 0) return;

      var flags = TextFormatFlags.Top | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding;
      switch (align ?? e.Header.TextAlign)
      {
        case HorizontalAlignment.Center: flags |= TextFormatFlags.HorizontalCenter; break;
        case HorizontalAlignment.Right: flags |= TextFormatFlags.Right; break;
      }

      // Example: "Order Date" in a narrow column with lines = 2 gives "Order" and "Date", each
      // drawn on its own single-line strip.
      var rows = Wrap(text, font, bounds.Width, lines, out _);
      var lineH = GetLineHeight(font);
      var drawH = lineH * rows.Count;
      // An empty or transparent fore colour would draw invisible text, so the system control text
      // colour is used instead.
      var foreColor = e.ForeColor.IsEmpty || e.ForeColor == Color.Transparent ? SystemColors.ControlText : e.ForeColor;
      // The block of rows is centred vertically. If it is taller than the cell, it starts at the
      // top instead of above it.
      var top = bounds.Top + Math.Max(0, (bounds.Height - drawH) / 2);
      foreach (var row in rows)
      {
        TextRenderer.DrawText(e.Graphics, row, font, new Rectangle(bounds.Left, top, bounds.Width, lineH), foreColor, flags);
        top += lineH;
      }
    }

    private void OnDrawItem(object sender, DrawListViewItemEventArgs e)
    {
      // Outside Details view the system draws the whole item; in Details view
      // the subitems are drawn in OnDrawSubItem.
      if (lv.View != View.Details) { e.DrawDefault = true; return; }
    }

    private void OnDrawSubItem(object sender, DrawListViewSubItemEventArgs e)
    {
      var item = e.Item;
      if (item == null || e.SubItem == null)
      {
        e.DrawDefault = true;
        return;
      }

      var useItem = item.UseItemStyleForSubItems;

      // Defer to the system drawing when the row is shown selected, when
      // there is no custom back colour, or when it equals the ListView's own
      // back colour.
      var bg = useItem ? item.BackColor : e.SubItem.BackColor;
      // Rows shown as selected, and cells with no distinct back colour, are left to the system so
      // selection highlight and theming stay native.
      if ((item.Selected && (lv.Focused || !lv.HideSelection))
          || bg.IsEmpty
          || bg.ToArgb() == lv.BackColor.ToArgb())
      {
        e.DrawDefault = true;
        return;
      }

      // Custom back colour — fill only the cell, then draw its text.
      using (var band = new SolidBrush(bg))
        e.Graphics.FillRectangle(band, e.Bounds);

      var font = (useItem ? item.Font : e.SubItem.Font) ?? lv.Font;
      var fore = useItem ? item.ForeColor : e.SubItem.ForeColor;
      if (fore.IsEmpty) fore = lv.ForeColor;
      var flags = TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis;
      // Column 0 is always drawn left-aligned. Only later columns follow their TextAlign.
      var colAlign = e.ColumnIndex > 0 && e.ColumnIndex < lv.Columns.Count
        ? lv.Columns[e.ColumnIndex].TextAlign : HorizontalAlignment.Left;
      switch (colAlign)
      {
        case HorizontalAlignment.Center: flags |= TextFormatFlags.HorizontalCenter; break;
        case HorizontalAlignment.Right: flags |= TextFormatFlags.Right; break;
      }

      var rect = Rectangle.Inflate(e.Bounds, -SubItemPaddingX, 0);
      TextRenderer.DrawText(e.Graphics, e.SubItem.Text, font, rect, fore, flags);

      // Keyboard focus is shown on the first column only.
      if ((e.ItemState & ListViewItemStates.Focused) != 0 && e.ColumnIndex == 0)
        ControlPaint.DrawFocusRectangle(e.Graphics, e.Bounds);
    }

    // Narrowest width at which the text fits into `lines` lines without
    // breaking a word, plus `padding` for the cell's own inset.
    public static int GetWrappedWidth(string text, Font font, int lines, int padding = 14)
    {
      // Blank text needs only the cell inset.
      if (string.IsNullOrWhiteSpace(text)) return padding;

      var full = MeasureWidth(text, font);
      if (lines <= 1) return full + padding;

      // Binary-search for the narrowest width that fits the text into
      // `lines` lines without overflowing or breaking mid-word.
      var lo = 1;
      var hi = full;
      var fit = full;
      while (lo <= hi)
      {
        // Example: full = 120 and lines = 2. If "Order Date" fits at widths of 60 and above, the
        // result is 60 + 14 = 74.
        var mid = (lo + hi) / 2;
        WrapCore(text, font, mid, lines, out var overflow, out var hardBreak);
        if (!overflow && !hardBreak) { fit = mid; hi = mid - 1; }
        else lo = mid + 1;
      }
      return fit + padding;
    }

    public static List<string> Wrap(string text, Font font, int width, int maxLines, out bool overflow)
      => WrapCore(text ?? "", font, width, maxLines, out overflow, out _);

    // `hardBreak` is set when a word had to be broken mid-way to fit
    // (i.e. wrapping is only possible at a narrower width).
    private static List<string> WrapCore(string text, Font font, int width, int maxLines, out bool overflow, out bool hardBreak)
    {
      overflow = false;
      hardBreak = false;
      var result = new List<string>();
      var rest = text.Trim();
      if (rest.Length == 0) return result;

      // Nothing to wrap into (width 0 or a single line): can't break, can't
      // overflow. Must NOT fall through — maxLines - 1 == 0 would chop every
      // character into its own line.
      if (width <= 0 || maxLines <= 1)
      {
        overflow = MeasureWidth(rest, font) > width;
        result.Add(rest);
        return result;
      }

      while (rest.Length > 0)
      {
        // The last permitted line takes all the remaining text, and overflow tells the caller it
        // needs an ellipsis.
        if (result.Count == maxLines - 1)
        {
          // Everything that's left goes here; ellipsize if it's too wide.
          overflow = MeasureWidth(rest, font) > width;
          result.Add(rest);
          break;
        }

        var cut = FindCut(rest, font, width, out var broke);
        if (cut >= rest.Length)
        {
          result.Add(rest);
          break;
        }

        hardBreak |= broke;
        // Whitespace at the cut is trimmed from both sides so that rows neither end nor begin with
        // blanks.
        result.Add(rest.Substring(0, cut).TrimEnd());
        rest = rest.Substring(cut).TrimStart();
      }

      return result;
    }

    // Longest prefix that fits, preferring to break after whitespace,
    // hyphen, slash, underscore or dot, or at a lower/digit->upper camel-case
    // edge inside that prefix.
    private static int FindCut(string text, Font font, int width, out bool hardBreak)
    {
      hardBreak = false;
      // best starts at 1, so each row takes at least one character even when a single character is
      // wider than the width. The loop therefore always advances.
      int lo = 1, hi = text.Length, best = 1;
      while (lo <= hi)
      {
        var mid = (lo + hi) / 2;
        // The search needs prefix width to grow with length, which holds for measured text.
        if (MeasureWidth(text.Substring(0, mid), font) <= width)
        {
          best = mid;
          lo = mid + 1;
        }
        else hi = mid - 1;
      }

      if (best >= text.Length) return text.Length;

      // The loop scans back from the longest fitting prefix for the latest soft break. Example:
      // "orderDate" breaks before "D", giving "order" and "Date".
      for (var i = best; i > 0; i--)
      {
        var prev = text[i - 1];
        if (char.IsWhiteSpace(prev) || prev == '-' || prev == '/' || prev == '_' || prev == '.')
          return i;
        if (i < text.Length && char.IsUpper(text[i])
            && (char.IsLower(prev) || char.IsDigit(prev)))
          return i;
      }

      // No soft break was found, so the word is split at the longest fitting prefix and the caller
      // is told.
      hardBreak = true;
      return Math.Max(1, best);
    }

    private static int MeasureWidth(string text, Font font)
      => TextRenderer.MeasureText(text, font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPadding).Width;
    private static int GetLineHeight(Font font)
      => TextRenderer.MeasureText("Wg", font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPadding).Height;

    public void Dispose()
    {
      // Calling Dispose a second time does nothing.
      if (disposed) return;
      disposed = true;
      Detach();
      if (attached)
      {
        lv.DrawColumnHeader -= OnDrawColumnHeader;
        lv.DrawItem -= OnDrawItem;
        lv.DrawSubItem -= OnDrawSubItem;
        lv.HandleCreated -= OnHandleCreated;
        lv.HandleDestroyed -= OnHandleDestroyed;
        lv.FontChanged -= OnFontChanged;
        attached = false;
      }
      // Zeroing the height before release means any late HDM_LAYOUT passes through to the default
      // handling.
      headerWindow.Height = 0;
      ReleaseHeaderWindow();
    }
    // Subclasses the native header window so HDM_LAYOUT can be extended to
    // the wanted height.
    private sealed class HeaderWindow : NativeWindow
    {
      internal int Height;

      protected override void WndProc(ref Message m)
      {
        // With Height 0 the message passes through untouched, which gives the normal single-line
        // header.
        if (m.Msg == HDM_LAYOUT && Height > 0 && m.LParam != IntPtr.Zero)
        {
          // The header computes its default layout first, and only the height and list area are
          // overridden afterwards.
          base.WndProc(ref m);

          var layout = Marshal.PtrToStructure<HDLAYOUT>(m.LParam);
          if (layout.prc == IntPtr.Zero || layout.pwpos == IntPtr.Zero) return;

          var rect = Marshal.PtrToStructure<RECT>(layout.prc);
          var pos = Marshal.PtrToStructure<WINDOWPOS>(layout.pwpos);
          // Example: pos.y 0 and Height 38 give a header 38 high, and the item area starts at 38.
          pos.cy = Height;
          rect.Top = pos.y + Height;
          Marshal.StructureToPtr(rect, layout.prc, false);
          Marshal.StructureToPtr(pos, layout.pwpos, false);

          // A nonzero result reports that the layout was filled in.
          m.Result = (IntPtr)1;
          return;
        }

        base.WndProc(ref m);
      }
    }
  }
}
