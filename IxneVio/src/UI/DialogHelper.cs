/*
 * Shared helpers for WinForms dialogs: deep copies via a JSON round-trip, a per-size cached
 * application logo, combobox selection by nearest number or by entry value, warnings that bring a
 * field's tab page forward, proportional ListView column widths and German human-readable time
 * spans. Only the logo cache and the clone options are static state shared by all callers.
 */
using System.Text.Json;
using System.Windows.Forms;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Tiefe Kopien, Logo, Comboboxen, Meldungen und Zeitspannen-Formatierung für Dialoge.</summary>
internal static class DialogHelper
{
    private static JsonSerializerOptions CloneOptions { get; } = new JsonSerializerOptions();

    /// <summary>
    /// Keyed by pixel size; the same Bitmap instance is returned to every caller asking for that
    /// size.
    /// </summary>
    private static Dictionary<int, Bitmap> Logos { get; } = [];

    public static string AppVersion
    {
        get
        {
            var asm = System.Reflection.Assembly.GetEntryAssembly() ?? typeof(DialogHelper).Assembly;
            var info = asm.GetCustomAttributes(typeof(System.Reflection.AssemblyInformationalVersionAttribute), false)
                          .OfType<System.Reflection.AssemblyInformationalVersionAttribute>().FirstOrDefault()
                          ?.InformationalVersion;
            if (!string.IsNullOrWhiteSpace(info))
            {
                var plus = info.IndexOf('+');
                // Drops build metadata after '+', e.g. "2.1.0+abc123" becomes "2.1.0"; plus > 0
                // keeps a string starting with '+' whole.
                return plus > 0 ? info[..plus] : info;
            }
            // Without an informational version, the assembly version is used, then "1.0" if that
            // is missing too.
            return asm.GetName().Version?.ToString() ?? "1.0";
        }
    }

    /// <summary>Tiefe Kopie über einen JSON-Roundtrip.</summary>
    public static T Clone<T>(T item) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(item, CloneOptions), CloneOptions)
        ?? throw new InvalidOperationException(L.T("Kopie fehlgeschlagen."));

    public static Bitmap Logo(int size)
    {
        if (Logos.TryGetValue(size, out var logo)) return logo;
        try
        {
            using var icon = new Icon(IxneVioAppContext.WindowIcon, size, size);
            logo = icon.ToBitmap();
        }
        catch (Exception)
        {
            // Any failure to extract the window icon falls back to the themed mail glyph, which is
            // cached as well, so the failure is not retried for that size.
            logo = AppIcons.Get(AppIcon.Mail, size, Theme.Accent);
        }
        Logos[size] = logo;
        return logo;
    }

    public static void SelectNearest(ComboBox combo, IReadOnlyList<int> values, int value)
    {
        // Indexes of values are used directly as combo indexes. Strict < keeps the earlier index
        // on ties; e.g. values [5, 10, 15] and value 12 select index 1.
        var best = 0;
        for (var i = 1; i < values.Count; i++)
            if (Math.Abs(values[i] - value) < Math.Abs(values[best] - value)) best = i;
        if (best < combo.Items.Count) combo.SelectedIndex = best;
    }

    /// <summary>
    /// Yields default when nothing is selected or the item is not a ComboEntry&lt;T&gt;.
    /// </summary>
    public static T? SelectedValue<T>(ComboBox combo) => combo.SelectedItem is ComboEntry<T> entry ? entry.Value : default;

    public static void SelectValue<T>(ComboBox combo, T value)
    {
        for (var i = 0; i < combo.Items.Count; i++)
        {
            if (combo.Items[i] is ComboEntry<T> entry && EqualityComparer<T>.Default.Equals(entry.Value, value))
            {
                combo.SelectedIndex = i;
                return;
            }
        }
        // With no matching value, the first item is selected, or the selection is cleared when the
        // list is empty.
        combo.SelectedIndex = combo.Items.Count > 0 ? 0 : -1;
    }

    public static void Warn(Form owner, string text, Control? focus = null)
    {
        // Walks every ancestor, so nested tab pages are all brought forward and the field is
        // visible behind the message box.
        if (focus is not null)
            for (var parent = focus.Parent; parent is not null; parent = parent.Parent)
                if (parent is TabPage page && page.Parent is TabControl tabs) tabs.SelectedTab = page;
        MessageBox.Show(owner, text, owner.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        focus?.Focus();
        // Selecting the text lets the user overtype the rejected value at once.
        if (focus is TextBox box) box.SelectAll();
    }

    /// <summary>Setzt den Fokus auf ein Feld, sofern es noch besteht, und holt seine Registerkarte nach vorn.</summary>
    public static void FocusSafely(Control? focus)
    {
        if (focus is null || focus.IsDisposed) return;
        for (var parent = focus.Parent; parent is not null; parent = parent.Parent)
            if (parent is TabPage page && page.Parent is TabControl tabs) tabs.SelectedTab = page;
        // CanFocus skips hidden or disabled controls.
        if (focus.CanFocus) focus.Focus();
    }

    /// <summary>Ja/Nein-Rückfrage (Standard: Nein).</summary>
    public static bool Confirm(IWin32Window owner, string text, string title)
        => MessageBox.Show(owner, text, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;

    /// <summary>Teilt die verfügbare Breite proportional auf die Spalten auf; die letzte Spalte erhält den Rest, auch nach Größenänderungen.</summary>
    public static void FitColumns(ListView list)
    {
        void Distribute()
        {
            var total = list.Columns.Cast<ColumnHeader>().Sum(c => c.Width);
            // Reserves room for a vertical scrollbar plus two pixels.
            var available = list.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 2;
            if (total <= 0 || available <= 0) return;
            var used = 0;
            for (var i = 0; i < list.Columns.Count; i++)
            {
                // Current widths act as proportions; e.g. widths 100, 100, 200 with 600 available
                // become 150, 150 and a remainder of 300.
                var width = i == list.Columns.Count - 1 ? available - used : list.Columns[i].Width * available / total;
                list.Columns[i].Width = Math.Max(30, width);
                used += list.Columns[i].Width;
            }
        }

        Distribute();
        // Each resize redistributes using the widths set by the previous pass.
        list.Resize += (_, _) => Distribute();
    }

    /// <summary>
    /// Menschenlesbare Zeitspanne; <c>dative</c> liefert die Mehrzahl im Dativ.
    /// </summary>
    public static string FormatSpan(TimeSpan span, bool dative = false)
    {
        // Negative spans are formatted by their magnitude.
        if (span < TimeSpan.Zero) span = span.Negate();
        // Rounds to whole minutes with a minimum of one, so 20 seconds gives "1 Minute".
        if (span.TotalMinutes < 60) { var minutes = Math.Max(1, (int)Math.Round(span.TotalMinutes)); return minutes == 1 ? "1 Minute" : L.T("{0} Minuten", minutes); }
        if (span.TotalHours < 24) { var hours = (int)Math.Round(span.TotalHours); return hours == 1 ? "1 Stunde" : L.T("{0} Stunden", hours); }
        if (span.TotalDays < 14) { var days = (int)Math.Round(span.TotalDays); return days == 1 ? L.T("1 Tag") : dative ? $"{days} Tagen" : L.T("{0} Tage", days); }

        // From 14 days on, rounded weeks: 20 days is 2.86 weeks, giving 3.
        var weeks = (int)Math.Round(span.TotalDays / 7);
        return dative ? $"{weeks} Wochen" : $"{weeks} Wochen";
    }
}
