using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Uebersetzt die farblastigen Oberflaechen der Dialoge — und der noch nicht neu
/// gezeichneten Teile des Hauptfensters — in die Dunkelmodus-Farben.
///
/// Erkannt werden die Farben, die das Programm selbst fuer einen Zweck setzt. Jedes
/// Steuerelement merkt sich je Farbeigenschaft die erkannte Bedeutung und die zuletzt
/// gesetzte Farbe. Wird dem Steuerelement spaeter von Hand eine andere Farbe
/// zugewiesen, wird sie neu untersucht; eine unbekannte Farbe bleibt stehen.
///
/// Neue Fenster werden beim Aktivieren und im Leerlauf erfasst. Ein Fenster, das fuer
/// den aktuellen Satz schon erledigt ist, wird nicht noch einmal angefasst.
/// </summary>
internal static class ThemeApplier
{
	private static readonly ConditionalWeakTable<object, State> States = new ConditionalWeakTable<object, State>();
	/// <summary>
	/// The pass number last applied to each form.
	/// </summary>
	private static readonly ConditionalWeakTable<Form, StrongBox<int>> Forms = new ConditionalWeakTable<Form, StrongBox<int>>();
	/// <summary>
	/// Only presence matters; the stored value is ignored.
	/// </summary>
	private static readonly ConditionalWeakTable<Control, object> Excluded = new ConditionalWeakTable<Control, object>();

	// Das erkannte Schema: die Farbe, die das Programm fuer einen Zweck setzt, je zustaendiger Kennung.
	private static readonly Dictionary<int, Role> LegacyBack = new Dictionary<int, Role>
	{
		[Color.White.ToArgb()]                      = new Role("Surface"),
		[Theme.Legacy.Pane.ToArgb()]                = new Role("Pane"),
		[Theme.Legacy.CommandBar.ToArgb()]          = new Role("CommandBar"),
		[Theme.Legacy.Border.ToArgb()]              = new Role("Border"),
		[Theme.Legacy.Selection.ToArgb()]           = new Role("Selection"),
		[Theme.Legacy.SelectionInactive.ToArgb()]   = new Role("SelectionInactive"),
		[Theme.Legacy.Hover.ToArgb()]               = new Role("Hover"),
		[Theme.Legacy.AccentLight.ToArgb()]         = new Role("AccentLight"),
		[Theme.Legacy.AccentBorder.ToArgb()]        = new Role("AccentBorder"),
		[Theme.Legacy.Accent.ToArgb()]              = new Role("Accent"),
		[Theme.Legacy.AccentDark.ToArgb()]          = new Role("AccentDark"),
		[Theme.Legacy.Nav.ToArgb()]                 = new Role("NavBackground"),
		[Theme.Legacy.NavHover.ToArgb()]            = new Role("NavHover"),
		[Theme.Legacy.Today.ToArgb()]               = new Role("Today"),
		[Theme.Legacy.Highlight.ToArgb()]           = new Role("Highlight")
	};

	private static readonly Dictionary<int, Role> LegacyFore = new Dictionary<int, Role>
	{
		[Theme.Legacy.Text.ToArgb()]                = new Role("Text"),
		[Theme.Legacy.TextMuted.ToArgb()]           = new Role("TextMuted"),
		[Theme.Legacy.Accent.ToArgb()]              = new Role("Accent"),
		[Theme.Legacy.AccentDark.ToArgb()]          = new Role("AccentDark"),
		[Theme.Legacy.Unread.ToArgb()]              = new Role("Unread"),
		[Theme.Legacy.Danger.ToArgb()]              = new Role("Danger"),
		[Theme.Legacy.NavText.ToArgb()]             = new Role("NavText")
	};

	private static readonly string[] BackRoles =
	{
		"Surface", "Pane", "CommandBar", "Border", "Selection", "SelectionInactive", "Hover",
		"AccentLight", "AccentBorder", "Accent", "AccentDark", "NavBackground", "NavHover", "Today", "Highlight"
	};

	private static readonly string[] ForeRoles =
	{
		"Text", "TextMuted", "Accent", "AccentDark", "Unread", "Danger", "NavText"
	};

	private static Dictionary<int, Role> _currentBack = new Dictionary<int, Role>();
	private static Dictionary<int, Role> _currentFore = new Dictionary<int, Role>();
	private static Dictionary<int, Role> _previousBack = new Dictionary<int, Role>();
	private static Dictionary<int, Role> _previousFore = new Dictionary<int, Role>();
	private static bool _active;
	private static bool _busy;
	private static int _version;
	private static readonly System.Reflection.MethodInfo SetStyleMethod =
		typeof(Control).GetMethod("SetStyle", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;

	private const ControlStyles OwnPaint =
		ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer;

	// ---------------------------------------------------------- Fenstererkennung

	private const int WH_CBT       = 5;
	private const int HCBT_ACTIVATE = 5;
	private const int LVM_GETHEADER = 0x101F;

	private delegate nint HookProc(int code, nint wParam, nint lParam);

	[DllImport("user32.dll", SetLastError = true)]
	private static extern nint SetWindowsHookEx(int idHook, HookProc lpfn, nint hMod, uint dwThreadId);

	[DllImport("user32.dll")]
	private static extern nint CallNextHookEx(nint hhk, int nCode, nint wParam, nint lParam);

	[DllImport("kernel32.dll")]
	private static extern uint GetCurrentThreadId();

	[DllImport("user32.dll")]
	private static extern nint SendMessage(nint hWnd, int msg, nint wParam, nint lParam);

	[DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
	private static extern int SetWindowTheme(nint hWnd, string? pszSubAppName, string? pszSubIdList);

	[DllImport("dwmapi.dll")]
	private static extern int DwmSetWindowAttribute(nint hwnd, int attribute, ref int value, int size);

	private static nint _hook;
	private static HookProc? _hookProc;

	// --------------------------------------------------------------------- Zustand

	public static bool Active => _active;

	/// <summary>
	/// Sagt, dass ein Steuerelement samt seinen Kindern von der Uebersetzung ausgenommen bleibt.
	/// </summary>
	public static void Exclude(Control control) => Excluded.AddOrUpdate(control, true);

	/// <summary>Der bisher gueltige Satz, bevor ein neuer angenommen wird.</summary>
	internal static void RememberPrevious()
	{
		// Must run before Activate. Activate swaps in new dictionaries rather than refilling
		// these, so the old scheme's colours stay recognisable after a switch.
		_previousBack = _currentBack;
		_previousFore = _currentFore;
	}

	/// <summary>Nimmt die Farben des aktuellen Schemas an und beginnt beim ersten Aufruf die Überwachung der Fenster.</summary>
	internal static void Activate(ColorPalette palette)
	{
		_currentBack = Table(BackRoles);
		_currentFore = Table(ForeRoles);
		// Raising the number makes every open form due again on its next idle or activation pass.
		_version++;
		if (_active)
			return;

		_active = true;
		// Im Leerlauf bekommen auch die Fenster ihren Anstrich,
		// die die Überwachung nicht erfasst hat.
		Application.Idle += (_, _) => ApplyOpenForms(false);

		InstallHook();
	}

	private static Dictionary<int, Role> Table(string[] roles)
	{
		var table = new Dictionary<int, Role>();
		foreach (var key in roles)
			table.TryAdd(Theme.Get(key).ToArgb(), new Role(key));
		return table;
	}

	/// <summary>Legt die Farben an alle offenen Fenster neu an und zeichnet sie neu.</summary>
	public static void RefreshAll()
	{
		if (!_active)
			return;
		ApplyOpenForms(true);
	}

	// ----------------------------------------------------------------- Fenster

	private static void ApplyOpenForms(bool invalidate)
	{
		if (!_active || _busy)
			return;
		foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
		{
			try
			{
				if (ApplyForm(form) && invalidate)
					form.Invalidate(true);
			}
			catch (Exception ex)
			{
				Log.Error("Farben anwenden", ex);
			}
		}
	}

	private static bool ApplyForm(Form form)
	{
		// Forms owned by another thread are skipped; their properties may only be set from that
		// thread.
		if (form.IsDisposed || form.InvokeRequired)
			return false;
		// The box lets the stored pass number change in place. It starts at -1, and _version is at
		// least 1 once anything is active, so a new form is always due on its first pass.
		var version = Forms.GetValue(form, _ => new StrongBox<int>(-1));
		if (version.Value == _version)
			return false;
		// Vor dem Durchgang, sonst würde jede Aenderung darin ein neues Hin und Her auslösen.
		version.Value = _version;

		ApplyTree(form);
		DarkTitleBar(form);
		return true;
	}

	/// <summary>Wendet die Farben auf diese Oberfläche an, wo immer sie beginnt.</summary>
	public static void ApplyTree(Control root)
	{
		if (!_active || root.IsDisposed)
			return;
		var previous = _busy;
		_busy = true;
		try
		{
			Walk(root);
		}
		catch (Exception ex)
		{
			Log.Error("Farben anwenden", ex);
		}
		finally
		{
			// Restores the caller's value, so a nested call from inside a walk doesn't clear the
			// flag the outer walk still relies on.
			_busy = previous;
		}
	}

	private static void Walk(Control control)
	{
		// Returning here skips the whole subtree, children and context menu included.
		if (Excluded.TryGetValue(control, out _) || IsBrowser(control))
			return;
		// State lives in a weak table and goes away with the control.
		var state = States.GetOrCreateValue(control);
		Hook(control, state);
		ApplyControl(control, state);

		// Copied first so the loop survives controls being added or removed while recolouring.
		foreach (Control child in control.Controls.Cast<Control>().ToArray())
			Walk(child);

		// Das Kontextmenü hängt nicht in der Controls-Auflistung; es wird eigens
		// mitgeführt, sonst blieben seine Eintraege hell.
		var menu = control.ContextMenuStrip;
		// Guards against a menu whose own ContextMenuStrip is itself, which would recurse without
		// end.
		if (menu != null && menu != control)
			Walk(menu);
	}

	/// <summary>
	/// Eingebettete Browser zeichnen ihren Inhalt selbst; sie bleiben unberührt.
	/// </summary>
	private static bool IsBrowser(Control control) =>
		control is WebBrowser ||
		(control.GetType().FullName?.StartsWith("Microsoft.Web.WebView2", StringComparison.Ordinal) ?? false);

	private static void Hook(Control control, State state)
	{
		// Handlers are attached once per control, however often it is walked.
		if (state.Hooked)
			return;
		state.Hooked = true;
		control.ControlAdded += OnControlAdded;
		control.BackColorChanged += OnColorChanged;
		control.ForeColorChanged += OnColorChanged;
	}

	private static void OnControlAdded(object? sender, ControlEventArgs e)
	{
		if (_active && !_busy && e.Control != null)
			ApplyTree(e.Control);
	}

	private static void OnColorChanged(object? sender, EventArgs e)
	{
		if (!_active || _busy || sender is not Control control || control.IsDisposed)
			return;
		// Die eigenen Zuweisungen lösen kein erneutes Umfärben aus.
		_busy = true;
		try
		{
			ApplyControl(control, States.GetOrCreateValue(control));
		}
		catch (Exception ex)
		{
			Log.Error("Farben anwenden", ex);
		}
		finally
		{
			// Reset to false rather than restored, because the guard above returns when busy, so
			// the flag was false on entry.
			_busy = false;
		}
	}

	private static void ApplyControl(Control c, State s)
	{
		var dark = Theme.IsDark;
		var parent = c.Parent;

		// Eine Register-Seite mit visuellem Stil übergeht ihre Hintergrundfarbe; im
		// Dunkelmodus wird der Stil abgeschaltet und beim Zurückschalten wiederhergestellt.
		switch (c)
		{
			case TabPage tab:
				if (dark && tab.UseVisualStyleBackColor)
				{
					s.TabVisualStyleBack = true;
					tab.UseVisualStyleBackColor = false;
				}
				else if (!dark && s.TabVisualStyleBack)
				{
					s.TabVisualStyleBack = false;
					tab.UseVisualStyleBackColor = true;
				}
				// Only a system background is taken over. TabBack then keeps the page in charge on
				// later passes, when its colour is no longer a system colour.
				if (dark && (s.TabBack || tab.BackColor.IsSystemColor))
				{
					s.TabBack = true;
					tab.BackColor = Theme.Surface;
					// The slot lets the later Back recolouring recognise its own value and keep
					// the Surface role.
					s.Slots["Back"] = new Slot(new Role(nameof(Theme.Surface)), tab.BackColor);
				}
				else if (!dark && s.TabBack)
				{
					s.TabBack = false;
					s.Slots.Remove("Back");
					tab.ResetBackColor();
				}
				break;
			case TabControl tabs:
				PaintTabs(tabs, s, dark);
				break;

			case GroupBox group:
				// Only a group box whose text colour matches its parent's is taken over; GroupFore
				// keeps it in charge after that.
				if (dark && (s.GroupFore || group.Parent is { } groupParent && group.ForeColor == groupParent.ForeColor))
				{
					s.GroupFore = true;
					group.ForeColor = Theme.Text;
					s.Slots["Fore"] = new Slot(new Role(nameof(Theme.Text)), group.ForeColor);
				}
				else if (!dark && s.GroupFore)
				{
					s.GroupFore = false;
					s.Slots.Remove("Fore");
					group.ResetForeColor();
				}
				break;

			case Button button:
				ApplyButton(button, s, dark);
				break;
		}

		// Ein Steuerelement, das die Farbe seines Elternteils erbt, wird nicht eigens
		// umgefärbt und bleibt so im Einklang mit ihm. Eine eigene Farbe wird übersetzt.
		if (parent == null || c.BackColor != parent.BackColor)
			Recolor(s, "Back", c.BackColor, back: true, v => c.BackColor = v);
		if (parent == null || c.ForeColor != parent.ForeColor)
			Recolor(s, "Fore", c.ForeColor, back: false, v => c.ForeColor = v);

		// Flache Schaltflächen, Links, Raster und Leisten tragen weitere Farben;
		// Listen und mehrzeilige Textfelder bekommen den dunklen Fensterstil.
		switch (c)
		{
			case ButtonBase { FlatStyle: FlatStyle.Flat } flatButton:
				// A button converted by ApplyButton already had these three colours set there.
				if (s.ButtonStyle.HasValue)
					break;
				Recolor(s, "FlatBorder", flatButton.FlatAppearance.BorderColor, back: true, v => flatButton.FlatAppearance.BorderColor = v);
				Recolor(s, "FlatOver", flatButton.FlatAppearance.MouseOverBackColor, back: true, v => flatButton.FlatAppearance.MouseOverBackColor = v);
				Recolor(s, "FlatDown", flatButton.FlatAppearance.MouseDownBackColor, back: true, v => flatButton.FlatAppearance.MouseDownBackColor = v);
				break;
			case LinkLabel link:
				Recolor(s, "Link", link.LinkColor, back: false, v => link.LinkColor = v,
					col => col.ToArgb() == Color.Blue.ToArgb() ? new Role("Accent", col) : default);
				Recolor(s, "Visited", link.VisitedLinkColor, back: false, v => link.VisitedLinkColor = v,
					col => col.ToArgb() == Color.Purple.ToArgb() ? new Role("AccentDark", col) : default);
				break;
			case DataGridView grid:
				ApplyGrid(grid, s, dark);
				break;
			case ToolStrip strip:
				ApplyItems(strip.Items);
				break;
			case (ListView or TreeView or ListBox or ComboBox or ScrollBar):
			case TextBoxBase { Multiline: true }:
				WindowTheme(c, s);
				break;
		}
	}

	private static void ApplyButton(Button button, State s, bool dark)
	{
		if (dark)
		{
			if (s.ButtonStyle is null)
			{
				var style = button.FlatStyle;
				// Only Standard and System buttons whose background equals the parent's or is a
				// system colour are converted. Any other button keeps its look and gets no
				// disabled painting.
				if (style != FlatStyle.Standard && style != FlatStyle.System ||
				    !(button.Parent is null || button.BackColor == button.Parent.BackColor ||
				      button.BackColor.IsSystemColor))
					return;

				s.ButtonStyle = button.FlatStyle;
				// Kept so light mode can restore the original style and visual-style flag.
				s.ButtonVisualStyleBack = button.UseVisualStyleBackColor;
				button.FlatStyle = FlatStyle.Flat;
			}

			// Eine deaktivierte flache Schaltfläche wird im Dunkelmodus selbst gezeichnet,
			// damit ihre Beschriftung lesbar bleibt.
			if (!s.DisabledPaintHooked)
			{
				s.DisabledPaintHooked = true;
				button.Paint += OnDisabledButtonPaint;
			}

			button.BackColor = Theme.CommandBar;
			s.Slots["Back"] = new Slot(new Role(nameof(Theme.CommandBar)), button.BackColor);
			button.FlatAppearance.BorderColor = Theme.Border;
			button.FlatAppearance.MouseOverBackColor = Theme.Hover;
			button.FlatAppearance.MouseDownBackColor = Theme.Selection;
		}
		else if (s.ButtonStyle is { } previous)
		{
			s.Slots.Remove("Back");
			button.FlatStyle = previous;
			button.ResetBackColor();
			// Falls back to true if no flag was recorded.
			button.UseVisualStyleBackColor = s.ButtonVisualStyleBack ?? true;
			// Color.Empty returns these FlatAppearance colours to their defaults.
			button.FlatAppearance.BorderColor = Color.Empty;
			button.FlatAppearance.MouseOverBackColor = Color.Empty;
			button.FlatAppearance.MouseDownBackColor = Color.Empty;
			s.ButtonStyle = null;
		}
	}

	/// <summary>
	/// Zeichnet eine deaktivierte Schaltfläche in den Dunkelfarben neu: Grundfarbe,
	/// Rahmen und gedämpfte Beschriftung in der Mitte.
	/// </summary>
	private static void OnDisabledButtonPaint(object? sender, PaintEventArgs e)
	{
		// Only a disabled flat button in dark mode is overdrawn; in every other case the button's
		// own painting stands.
		if (sender is not Button button || button.Enabled || button.FlatStyle != FlatStyle.Flat || !Theme.IsDark)
			return;
		var area = button.ClientRectangle;
		using (var fill = new SolidBrush(button.BackColor))
			e.Graphics.FillRectangle(fill, area);
		using (var border = new Pen(Theme.Border))
			e.Graphics.DrawRectangle(border, area.X, area.Y, area.Width - 1, area.Height - 1);
		TextRenderer.DrawText(e.Graphics, button.Text, button.Font, area, Theme.TextMuted,
			TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.HidePrefix);
	}

	/// <summary>
	/// Zeichnet die Laschen einer Register-Steuerung selbst: Seitenfläche mit Rahmen,
	/// hervorgehobene aktive Lasche mit Akzentstreifen, Beschriftung mittig. Das gilt nur für
	/// eine Standard-Register-Steuerung (keine Schaltflaechen-Art, keine Selbstzeichnung).
	/// </summary>
	private static void PaintTabs(TabControl tabs, State s, bool dark)
	{
		// Runs only when the wanted mode differs from the last one applied, so the Paint handler
		// is attached or detached once per switch.
		if (dark == s.TabPainted || tabs.Appearance != TabAppearance.Normal || tabs.DrawMode != TabDrawMode.Normal)
			return;
		s.TabPainted = dark;
		// SetStyle is protected, hence the reflection call. With these styles on, the control
		// skips its own drawing and OnTabsPaint draws everything; passing false switches them off
		// again.
		SetStyleMethod.Invoke(tabs, new object[] { OwnPaint, dark });
		if (dark)
			tabs.Paint += OnTabsPaint;
		else
			tabs.Paint -= OnTabsPaint;
		tabs.Invalidate();
	}

	private static void OnTabsPaint(object? sender, PaintEventArgs e)
	{
		if (sender is not TabControl tabs)
			return;
		var g = e.Graphics;
		using (var backdrop = new SolidBrush(tabs.Parent?.BackColor ?? Theme.Surface))
			g.FillRectangle(backdrop, tabs.ClientRectangle);
		if (tabs.TabCount == 0)
			return;

		var panelTop = tabs.GetTabRect(0).Bottom;
		using var border = new Pen(Theme.Border);
		var panel = Rectangle.FromLTRB(0, panelTop, tabs.Width - 1, tabs.Height - 1);
		using (var fill = new SolidBrush(Theme.Surface))
			g.FillRectangle(fill, panel);
		g.DrawRectangle(border, panel);

		for (var i = 0; i < tabs.TabCount; i++)
		{
			var rect = tabs.GetTabRect(i);
			var selected = i == tabs.SelectedIndex;
			if (selected)
				rect = Rectangle.FromLTRB(rect.Left - 2, rect.Top - 2, rect.Right + 2, rect.Bottom + 1);
			using (var fill = new SolidBrush(selected ? Theme.Surface : Theme.CommandBar))
				g.FillRectangle(fill, rect);
			// Only the left, top and right edges are drawn; the open bottom lets the tab run into
			// its page.
			g.DrawLine(border, rect.Left, rect.Bottom - 1, rect.Left, rect.Top);
			g.DrawLine(border, rect.Left, rect.Top, rect.Right - 1, rect.Top);
			g.DrawLine(border, rect.Right - 1, rect.Top, rect.Right - 1, rect.Bottom - 1);
			if (selected)
			{
				using var accent = new SolidBrush(Theme.Accent);
				g.FillRectangle(accent, rect.Left + 1, rect.Top + 1, rect.Width - 2, 2);
			}
			TextRenderer.DrawText(g, tabs.TabPages[i].Text, tabs.Font, rect,
				selected ? Theme.Text : Theme.TextMuted,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.HidePrefix);
		}
	}

	private static void ApplyGrid(DataGridView grid, State s, bool dark)
	{
		// Mit visuellen Stilen übergehen die Kopfzeilen ihre Farben; ohne Abstellung blieben sie hell.
		if (dark && grid.EnableHeadersVisualStyles)
		{
			s.HeaderVisualStyles = true;
			grid.EnableHeadersVisualStyles = false;
		}
		else if (!dark && s.HeaderVisualStyles)
		{
			s.HeaderVisualStyles = false;
			grid.EnableHeadersVisualStyles = true;
		}

		Recolor(s, "Background", grid.BackgroundColor, back: true, v => grid.BackgroundColor = v);
		Recolor(s, "Grid", grid.GridColor, back: true, v => grid.GridColor = v);
		ApplyStyle(grid.DefaultCellStyle);
		ApplyStyle(grid.ColumnHeadersDefaultCellStyle);
		ApplyStyle(grid.RowHeadersDefaultCellStyle);
		ApplyStyle(grid.RowsDefaultCellStyle);
		ApplyStyle(grid.AlternatingRowsDefaultCellStyle);

		// Spalten mit eigenem Stil werden ebenso übersetzt.
		foreach (DataGridViewColumn column in grid.Columns)
		{
			if (column.HasDefaultCellStyle)
				ApplyStyle(column.DefaultCellStyle);
		}

		// Die Bildlaufleisten des Rasters bekommen den dunklen Fensterstil.
		WindowTheme(grid, s);
	}

	private static void ApplyStyle(DataGridViewCellStyle style)
	{
		// Cell styles are objects of their own and keep their own state, keyed by the style.
		var s = States.GetOrCreateValue(style);
		Recolor(s, "Back", style.BackColor, back: true, v => style.BackColor = v);
		Recolor(s, "Fore", style.ForeColor, back: false, v => style.ForeColor = v);
		Recolor(s, "SelBack", style.SelectionBackColor, back: true, v => style.SelectionBackColor = v);
		Recolor(s, "SelFore", style.SelectionForeColor, back: false, v => style.SelectionForeColor = v);
	}

	private static void ApplyItems(ToolStripItemCollection items)
	{
		foreach (ToolStripItem item in items.Cast<ToolStripItem>().ToArray())
		{
			var s = States.GetOrCreateValue(item);
			// Ein Eintrag, der die Farben seiner Leiste erbt, wird nicht eigens umgefärbt.
			if (item.Owner is not { } owner || item.ForeColor != owner.ForeColor)
				Recolor(s, "Fore", item.ForeColor, back: false, v => item.ForeColor = v);
			if (item.Owner is not { } owner2 || item.BackColor != owner2.BackColor)
				Recolor(s, "Back", item.BackColor, back: true, v => item.BackColor = v);

			// The hosted control is walked like any other control.
			if (item is ToolStripControlHost host)
				Walk(host.Control);
			if (item is ToolStripDropDownItem drop && drop.HasDropDownItems)
				ApplyItems(drop.DropDownItems);
		}
	}

	// ------------------------------------------------------------ Erkennung

	/// <summary>
	/// Färbt eine Farbeigenschaft um: eine erkannte Farbe wird in die des aktuellen Schemas
	/// übersetzt, jede andere bleibt stehen. Eine Sonderregel kann eine Farbe eigens zuordnen.
	/// </summary>
	private static void Recolor(State s, string property, Color current, bool back, Action<Color> set, Func<Color, Role?>? special = null)
	{
		Role? role;
		// Color equality also compares name and known-colour state. Only the exact value this code
		// wrote counts as untouched; anything else was reassigned and is examined afresh.
		if (s.Slots.TryGetValue(property, out var slot) && slot.Applied == current)
		{
			// Noch die zuletzt gesetzte Farbe — die gemerkte Bedeutung bleibt gueltig.
			role = slot.Role;
		}
		else
		{
			// A special rule wins when it matches; when it returns null, the ordinary lookup still
			// applies.
			role = special?.Invoke(current) ?? Lookup(current, back);
		}

		// For an unknown colour, the property keeps its value and its memory is dropped.
		if (role == null)
		{
			s.Slots.Remove(property);
			return;
		}
		// A role carrying its own light colour (system and special colours) gets that original
		// back in light mode. Other roles take the scheme value in both modes.
		var color = Theme.IsDark ? Theme.Get(role.Key) : role.Light ?? Theme.Get(role.Key);
		// An empty scheme colour leaves the property untouched.
		if (color.IsEmpty)
			return;

		// Both the ARGB value and the system flag must match. A fixed colour that only looks like
		// a system colour is still replaced, so light mode puts back the system colour itself,
		// which follows later system changes.
		if (color.ToArgb() == current.ToArgb() && color.IsSystemColor == current.IsSystemColor)
		{
			// Die Farbe stimmt schon; nur die Bedeutung wird gemerkt.
			s.Slots[property] = new Slot(role, current);
			return;
		}

		// If the setter throws, the slot is dropped so the property is examined afresh next time.
		try
		{
			set(color);
			s.Slots[property] = new Slot(role, color);
		}
		catch (Exception)
		{
			s.Slots.Remove(property);
		}
	}

	/// <summary>
	/// Ob eine Farbe die gewoehnliche Textfarbe ist: eine der Systemtextfarben, Schwarz
	/// oder die bisherige Textfarbe des Programms.
	/// </summary>
	internal static bool IsDefaultText(Color color)
	{
		if (color.IsSystemColor)
		{
			var known = color.ToKnownColor();
			return known is KnownColor.ControlText or KnownColor.MenuText or KnownColor.WindowText;
		}
		var argb = color.ToArgb();
		return argb == Color.Black.ToArgb() || argb == Theme.Legacy.Text.ToArgb();
	}

	private static Role? Lookup(Color color, bool back)
	{
		// Nur deckende Farben werden erkannt.
		if (color.IsEmpty || color.A != 255)
			return null;
		if (color.IsSystemColor)
			return SystemRole(color, back);

		var argb = color.ToArgb();
		// The back and fore tables are separate, so a colour such as white is recognised only as a
		// background.
		if ((back ? LegacyBack : LegacyFore).TryGetValue(argb, out var role))
			return role;
		// Auch die Farben des aktuellen und des vorigen Satzes gelten als erkannt, damit
		// ein schon umgefärbtes Steuerelement beim Wechsel wieder übersetzt wird.
		if ((back ? _currentBack : _currentFore).TryGetValue(argb, out role) ||
		    (back ? _previousBack : _previousFore).TryGetValue(argb, out role))
			return role;
		return null;
	}

	private static Role? SystemRole(Color color, bool back)
	{
		return back
			? color.ToKnownColor() switch
			{
				KnownColor.Window                          => new Role(nameof(Theme.Surface), color),
				KnownColor.Control or KnownColor.AppWorkspace or KnownColor.ButtonFace
				                                           => new Role("Pane", color),
				KnownColor.ControlDark                     => new Role(nameof(Theme.Border), color),
				KnownColor.Highlight                       => new Role(nameof(Theme.Selection), color),
				_                                          => null
			}
			: color.ToKnownColor() switch
			{
				KnownColor.WindowText or KnownColor.ControlText or KnownColor.MenuText or KnownColor.HighlightText
				                                           => new Role(nameof(Theme.Text), color),
				KnownColor.GrayText                        => new Role(nameof(Theme.TextMuted), color),
				_                                          => null
			};
	}

	// ------------------------------------------------------------ Rest

	/// <summary>
	/// Gibt dem Steuerelement den dunklen Fensterstil des Systems. Solange es noch kein
	/// Handle hat, wird auf dessen Erzeugung gewartet.
	/// </summary>
	private static void WindowTheme(Control control, State s)
	{
		if (!control.IsHandleCreated)
		{
			if (!s.HandleHooked)
			{
				s.HandleHooked = true;
				control.HandleCreated += (sender, _) =>
				{
					if (sender is Control c && States.TryGetValue(c, out var cs))
						SetWindowTheme(c, cs);
				};
			}
			return;
		}
		SetWindowTheme(control, s);
	}

	private static void SetWindowTheme(Control control, State s)
	{
		var dark = _active && Theme.IsDark;
		// In light mode, only controls darkened earlier are touched.
		if (!dark && !s.WindowThemed)
			return;
		try
		{
			// A null name puts back the default theme.
			string? subApp = !dark ? null : control is ComboBox ? "DarkMode_CFD" : "DarkMode_Explorer";
			SetWindowTheme(control.Handle, subApp, null);
			if (control is ListView)
			{
				// The column header is its own window and needs its own theme. The message returns
				// zero when there is none.
				var header = SendMessage(control.Handle, LVM_GETHEADER, nint.Zero, nint.Zero);
				if (header != nint.Zero)
					SetWindowTheme(header, dark ? "DarkMode_ItemsView" : null, null);
			}
			s.WindowThemed = dark;
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Schaltet die dunkle Titelleiste ein oder aus, sobald das Fenster ein Handle hat.
	/// </summary>
	private static void DarkTitleBar(Form form)
	{
		if (!form.IsHandleCreated)
		{
			// Deferred until the handle exists.
			form.HandleCreated += (_, _) => DarkTitleBar(form);
			return;
		}

		var enable = Theme.IsDark ? 1 : 0;
		try
		{
			// If the first attribute is rejected with a nonzero result, the second number is tried
			// with the same value.
			if (DwmSetWindowAttribute(form.Handle, 20, ref enable, sizeof(int)) != 0)
				DwmSetWindowAttribute(form.Handle, 19, ref enable, sizeof(int));
		}
		catch (Exception)
		{
		}
	}

	// ------------------------------------------------------------- Fensterüberwachung

	// Ein CBT-Hook meldet jedes Aktivieren eines Fensters dieses Threads, noch bevor es
	// angezeigt wird.

	private static void InstallHook()
	{
		try
		{
			// Den Delegaten festhalten, sonst raeumt der GC ihn ab.
			_hookProc = HookCallback;
			// A thread-local hook with no module handle reports only windows of this thread.
			_hook = SetWindowsHookEx(WH_CBT, _hookProc, nint.Zero, GetCurrentThreadId());
		}
		catch (Exception ex)
		{
			Log.Error("Farben: Fensterüberwachung", ex);
		}
	}

	private static nint HookCallback(int code, nint wParam, nint lParam)
	{
		// Skipped while a walk is running, so an activation during recolouring doesn't start a
		// second pass.
		if (code == HCBT_ACTIVATE && _active && !_busy)
		{
			try
			{
				// Windows that aren't WinForms forms yield no Form and are left alone.
				if (Control.FromHandle(wParam) is Form form)
					ApplyForm(form);
			}
			catch (Exception ex)
			{
				Log.Error("Farben anwenden", ex);
			}
		}
		// Always passes the event on, so other hooks still run.
		return CallNextHookEx(_hook, code, wParam, lParam);
	}

	// -------------------------------------------------------- Typen

	/// <summary>Was eine Farbe meint: die Kennung der Bedeutung und, wo die Farbe eigen ist, die Farbe fuer den Hellmodus.</summary>
	private sealed record Role(string Key, Color? Light = null);

	/// <summary>Eine Zuteilung je Farbeigenschaft: auf welche Kennung sie abgestimmt ist und die Farbe, die dafuer gesetzt wurde.</summary>
	private sealed record Slot(Role Role, Color Applied);

	/// <summary>
	/// Per-object memory of what this code changed, so light mode can undo exactly that and
	/// repeated passes don't stack handlers.
	/// </summary>
	private sealed class State
	{
		public bool Hooked;
		public bool HandleHooked;
		public bool WindowThemed;
		public FlatStyle? ButtonStyle;
		public bool? ButtonVisualStyleBack;
		public bool TabVisualStyleBack;
		public bool TabBack;
		public bool GroupFore;
		public bool TabPainted;
		public bool DisabledPaintHooked;
		public bool HeaderVisualStyles;

		public readonly Dictionary<string, Slot> Slots = new Dictionary<string, Slot>();
	}
}
