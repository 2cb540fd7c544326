using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.Winform.Controls;

/// <summary>
/// Unterstreicht falsch geschriebene Wörter in einer <see cref="TextBox"/>. Ein Rechtsklick
/// auf ein falsches Wort zeigt Vorschläge.
/// </summary>
public sealed class TextBoxSpellCheck : NativeWindow
{
    private const int WM_PAINT = 0x000F;
    private const int WM_CONTEXTMENU = 0x007B;

    private static readonly ConditionalWeakTable<TextBox, TextBoxSpellCheck> s_attached = new();
    private readonly TextBox _box;
    private readonly System.Windows.Forms.Timer _timer =
        new() { Interval = 400 };   // nach einer Eingabepause statt bei jedem Tastendruck prüfen
    private List<SpellingIssue> _issues = [];
    private bool _enabled = true;
    private int _typedIssue = -1;   // Fehler, dessen Wort gerade getippt wird

    private TextBoxSpellCheck(TextBox box)
    {
        _box = box;
        _timer.Tick += (_, _) => { _timer.Stop(); Recheck(); };
        box.HandleCreated += (_, _) =>
        {
            // Der NativeWindow gehört zum Handle des Steuerelements: mit jedem neu erzeugten
            // Handle aufs neue hängen, beim Abräumen des Handles loslassen.
            AssignHandle(box.Handle);
            Recheck();
        };
        box.HandleDestroyed += (_, _) => ReleaseHandle();
        box.TextChanged += (_, _) => Schedule();
        box.ReadOnlyChanged += (_, _) => Recheck();
        // Die Markierung folgt der Schreibmarke: Solange das Wort gerade getippt wird, gibt es
        // noch keinen Fehler.
        box.KeyUp += (_, _) => RepaintIfIssues();
        box.MouseUp += (_, _) => RepaintIfIssues();
        box.Leave += (_, _) => RepaintIfIssues();
        box.Disposed += (_, _) =>
        {
            WindowsSpelling.Changed -= SpellingChanged;
            _timer.Dispose();
        };
        WindowsSpelling.Changed += SpellingChanged;

        // Hat die Textbox schon ein Handle, sofort daran hängen.
        if (box.IsHandleCreated)
        {
            AssignHandle(box.Handle);
            Schedule();
        }
    }

    /// <summary>
    /// Bindet die Rechtschreibprüfung an eine <see cref="TextBox"/> – einmal je Textbox,
    /// egal wie oft gerufen wird.
    /// </summary>
    public static TextBoxSpellCheck Attach(TextBox box)
    {
        ArgumentNullException.ThrowIfNull(box);
        if (!s_attached.TryGetValue(box, out var spell))
        {
            spell = new TextBoxSpellCheck(box);
            s_attached.Add(box, spell);
        }

        return spell;
    }

    /// <summary>
    /// Schaltet die Rechtschreibprüfung dieser Textbox aus oder ein. Ein Wechsel prüft sofort
    /// neu statt erst nach der nächsten Eingabe.
    /// </summary>
    public bool Enabled
    {
        get => _enabled;
        set
        {
            if (_enabled == value)
                return;
            _enabled = value;
            Recheck();
        }
    }

    private bool Active => _enabled && !_box.ReadOnly && WindowsSpelling.IsAvailable;

    private void SpellingChanged(object? sender, EventArgs e) => Schedule();

    private void Schedule()
    {
        _timer.Stop();
        _timer.Start();
    }

    private void Recheck()
    {
        _issues = Active && _box.IsHandleCreated
            ? WindowsSpelling.Check(_box.Text, null)
            : [];
        _typedIssue = _issues.FindIndex(IsBeingTyped);
        Repaint();
    }

    // Zeichnet nur neu, wenn sich der Fehler geändert hat, dessen Wort gerade getippt wird.
    private void RepaintIfIssues()
    {
        var typed = _issues.FindIndex(IsBeingTyped);
        if (typed != _typedIssue)
        {
            _typedIssue = typed;
            Repaint();
        }
    }

    private void Repaint()
    {
        if (_box.IsHandleCreated)
            _box.Invalidate();
    }

    protected override void WndProc(ref Message m)
    {
        if (m.Msg == WM_CONTEXTMENU && Active && ShowMenu(m.LParam))
            return;

        base.WndProc(ref m);

        if (m.Msg != WM_PAINT || _issues.Count == 0 || !Active)
            return;

        try
        {
            DrawIssues();
        }
        catch (Exception)
        {
            // Zeichnen nur nach dem WM_PAINT, nicht darüber – Zugriff auf ein Handle,
            // das mittendrin zerstört ist, darf nicht in die Nachrichtenschleife laufen.
        }
    }

    /// <summary>
    /// Das Wort, das gerade getippt wird, gilt noch nicht als Fehler: Die Markierung erscheint,
    /// sobald sich die Schreibmarke vom Wortende wegbewegt.
    /// </summary>
    private bool IsBeingTyped(SpellingIssue issue) =>
        _box.Focused && _box.SelectionLength is 0 && _box.SelectionStart == issue.End;

    /// <summary>
    /// Zeichnet die schlangenförmigen Unterstreichungen mit GDI+ über den bereits
    /// gezeichneten Inhalt der Box.
    /// </summary>
    private void DrawIssues()
    {
        var text = _box.Text;
        var lineHeight = _box.Font.Height;

        // Amplitude und Strichstärke wachsen mit der DPI-Skalierung der Box.
        var dpiScale = _box.DeviceDpi / 96.0f;
        var amplitude = Math.Max(2, (int)Math.Round(2 * dpiScale));
        var step = amplitude;
        var stroke = Math.Max(1f, dpiScale);

        var bounds = _box.ClientRectangle;
        using var g = Graphics.FromHwnd(_box.Handle);
        using var pen = new Pen(Color.FromArgb(230, 30, 30), stroke);
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

        foreach (var issue in _issues)
        {
            if (issue.End > text.Length || IsBeingTyped(issue))
                continue;

            // Bricht ein Wort in die nächste Zeile um, bekommt jede Bildschirmzeile
            // ihre eigene Unterstreichung.
            foreach (var (left, right, y) in Segments(text, issue, lineHeight))
            {
                var rowTop = y + lineHeight;    // Unterkante der Textzeile
                if (rowTop < 0 || y > bounds.Bottom || right < 0 || left > bounds.Right)
                    continue;                   // nicht sichtbar

                var top = rowTop - amplitude - 1;
                var points = new List<System.Drawing.PointF>();
                var high = false;           // erste Ecke unten
                for (var x = left; x <= right; x += step)
                {
                    points.Add(new System.Drawing.PointF(x, high ? top : top + amplitude));
                    high = !high;
                }

                if (points.Count > 1)
                    g.DrawLines(pen, [.. points]);
            }
        }
    }

    /// <summary>
    /// X-Grenzen und Client-Zeile eines falsch geschriebenen Wortes, zeilenweise: bei einem
    /// Umbruch mitten im Wort je Bildschirmzeile ein Tripel.
    /// </summary>
    private IEnumerable<(int Left, int Right, int Top)> Segments(string text, SpellingIssue issue, int lineHeight)
    {
        var pos = _box.GetPositionFromCharIndex(issue.Start);
        var left = pos.X;
        var top = pos.Y;
        for (var i = issue.Start + 1; i <= issue.End; i++)
        {
            var next = i < issue.End ? _box.GetPositionFromCharIndex(i) : Point.Empty;
            if (i != issue.End && next.Y == top)
                continue;
            var last = _box.GetPositionFromCharIndex(i - 1);
            var width = TextRenderer.MeasureText(
                text[i - 1].ToString(), _box.Font, System.Drawing.Size.Empty,
                TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding).Width;
            yield return (left, last.X + width, top);
            if (i < issue.End) { left = next.X; top = next.Y; }
        }
    }

    /// <summary>
    /// Fehler unter der angegebenen Client-Position. Knapp rechts hinter dem Wortende
    /// gehört die Position noch zum Wort.
    /// </summary>
    private int IssueIndexAt(Point client)
    {
        var index = _box.GetCharIndexFromPosition(client);

        for (var i = 0; i < _issues.Count; i++)
        {
            var issue = _issues[i];
            if (issue.End > _box.TextLength || IsBeingTyped(issue))
                continue;
            if (index >= issue.Start && index < issue.End)
                return i;           // voll getroffen

            if (index == issue.End && index > 0)
            {
                // Hinter dem Wort liefert die Box den Index des folgenden Zeichens,
                // auch wenn der Zeiger noch neben dem letzten Buchstaben steht.
                var end = _box.GetPositionFromCharIndex(index - 1);
                if (client.X <= end.X + _box.Font.Height && Math.Abs(client.Y - end.Y) < _box.Font.Height)
                    return i;       // am Wortende
            }
        }

        return -1;
    }

    private bool ShowMenu(IntPtr lParam)
    {
        // Tastatur-Kontextmenü (AppsKey / Shift+F10) liefert -1 statt einer
        // Bildschirmposition – dann gilt die Stelle der Schreibmarke.
        var raw = lParam.ToInt64();
        Point client;
        if (raw == -1)
        {
            var caret = _box.GetPositionFromCharIndex(
                Math.Max(0, Math.Min(_box.SelectionStart, _box.TextLength - 1)));
            client = new Point(caret.X + 1, caret.Y + _box.Font.Height / 2);
        }
        else
        {
            var screen = new Point((short)(raw & 0xffff), (short)((raw >> 16) & 0xffff));
            client = _box.PointToClient(screen);
        }

        var index = IssueIndexAt(client);
        if (index < 0)
            return false;

        var issue = _issues[index];
        _box.Select(issue.Start, issue.Length);

        var menu = new ContextMenuStrip();
        var bold = new Font(menu.Font, FontStyle.Bold);
        menu.Closed += (_, _) => menu.BeginInvoke(() =>
        {
            menu.Dispose();
            bold.Dispose();
        });

        // Vorschläge stehen fett vor den übrigen Einträgen.
        switch (issue.Action)
        {
            case SpellingAction.Delete:
                AddItem(menu, L.T("Wiederholtes Wort löschen"), () => DeleteRepeated(issue)).Font = bold;
                break;

            case SpellingAction.Replace when issue.Replacement is { Length: > 0 }:
                AddItem(menu, issue.Replacement, () => Replace(issue, issue.Replacement)).Font = bold;
                break;

            default:
                var suggestions = WindowsSpelling.Suggest(issue.Word, 6);
                foreach (var suggestion in suggestions)
                    AddItem(menu, suggestion, () => Replace(issue, suggestion)).Font = bold;
                if (suggestions.Count == 0)
                    AddItem(menu, L.T("(Keine Vorschläge)"), null).Enabled = false;
                break;
        }

        menu.Items.Add(new ToolStripSeparator());
        if (issue.Action == default)
            AddItem(menu, L.T("Ins Wörterbuch aufnehmen"), () => WindowsSpelling.AddToDictionary(issue.Word));
        AddItem(menu, L.T("Alle ignorieren"), () => WindowsSpelling.Ignore(issue.Word));

        menu.Items.Add(new ToolStripSeparator());
        AddItem(menu, L.T("Rückgängig"), _box.Undo).Enabled = _box.CanUndo;

        menu.Items.Add(new ToolStripSeparator());
        AddItem(menu, L.T(""), _box.Cut);
        AddItem(menu, L.T("Kopieren"), _box.Copy);
        AddItem(menu, L.T("Einfügen"), _box.Paste).Enabled = Clipboard.ContainsText();
        AddItem(menu, L.T("Löschen"), () => _box.Paste(string.Empty));
        menu.Items.Add(new ToolStripSeparator());
        AddItem(menu, L.T("Alles markieren"), _box.SelectAll);

        menu.Show(_box, new Point(client.X, client.Y + _box.Font.Height / 2));
        return true;
    }

    private static ToolStripMenuItem AddItem(ContextMenuStrip menu, string text, Action? click)
    {
        var item = new ToolStripMenuItem(text);
        if (click is not null)
            item.Click += (_, _) => click();
        menu.Items.Add(item);
        return item;
    }

    private void Replace(SpellingIssue issue, string replacement)
    {
        if (issue.End > _box.TextLength ||
            _box.Text.Substring(issue.Start, issue.Length) != issue.Word)
            return;

        _box.Select(issue.Start, issue.Length);
        _box.Paste(replacement);
        Recheck();
    }

    // Löscht das wiederholte Wort samt der Leerzeichen, die ihm vorangehen.
    private void DeleteRepeated(SpellingIssue issue)
    {
        var text = _box.Text;
        if (issue.End > text.Length)
            return;

        var start = issue.Start;
        while (start > 0 && text[start - 1] == ' ')
            start--;

        _box.Select(start, issue.End - start);
        _box.Paste(string.Empty);
        Recheck();
    }
}
