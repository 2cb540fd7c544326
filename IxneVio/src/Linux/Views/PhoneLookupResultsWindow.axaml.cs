/*
 * Shows the results of a phone-number rule run over a set of messages: a summary line with the
 * directory report, and a list with one row per found number, newest message first. The data
 * constructor builds the rows once into a shared list. That list feeds the on-screen list and the
 * copy button, which puts a tab-separated table with a header row on the clipboard.
 */
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Ergebnisliste der Telefonnummern-Regel.
/// </summary>
public partial class PhoneLookupResultsWindow : Window
{
    /// <summary>
    /// Filled only in the data constructor, before it becomes the list's item source, and read
    /// again when copying.
    /// </summary>
    private readonly List<PhoneResultRow> _rows = new();

    /// <summary>Nur für den XAML-Ladevorgang; die Fenster werden immer mit Daten geöffnet.</summary>
    public PhoneLookupResultsWindow()
    {
        InitializeComponent();
    }

    public PhoneLookupResultsWindow(MailRule rule, PhoneDirectory directory,
        List<(MailItem Item, List<PhoneHit> Hits)> results, int total, string where) : this()
    {
        UiText.Apply(this);

        var ruleName = rule.Name.Length > 0 ? rule.Name : "(ohne Namen)";
        // Counts hits, not messages: two messages with three and one hits give four hits and four
        // rows.
        var hitCount = results.Sum(r => r.Hits.Count);

        SummaryText.Text = (results.Count == 0
            ? L.T("Die Regel „{0}“ hat in den {1} Nachrichten {2} keine bekannte Telefonnummer gefunden.",
                ruleName, total, where)
            : L.T("Die Regel „{0}“ hat in {1} von {2} Nachrichten {3} {4} bekannte Telefonnummern gefunden.",
                ruleName, results.Count, total, where, hitCount)) + "\n" +
            string.Join(" · ", directory.Report);
        // Directory load problems turn the whole summary red, even when hits were found.
        if (directory.HasErrors)
        {
            SummaryText.Foreground = AppTheme.Brush("Danger");
        }

        foreach (var result in results.OrderByDescending(r => r.Item.ReceivedUtc))
        {
            var item = result.Item;
            // Each hit becomes its own row, so a message with several numbers repeats its date,
            // sender and subject.
            foreach (var hit in result.Hits)
            {
                _rows.Add(new PhoneResultRow(
                    item.ReceivedUtc.ToLocalTime().ToString("dd.MM.yyyy HH:mm"),
                    item.FromName.Length > 0 ? item.FromName : item.FromAddress,
                    item.Subject,
                    hit.Text,
                    hit.Name + (hit.Extension.Length > 0 ? " (Durchwahl " + hit.Extension + ")" : string.Empty),
                    hit.Source,
                    PhoneNumbers.Display(hit.Number)));
            }
        }

        ResultList.ItemsSource = _rows;

        // With no hits there is nothing to copy, so the button stays disabled.
        CopyButton.IsEnabled = _rows.Count > 0;
        CopyButton.Click += async (_, _) => await CopyAsync();
        CloseButton.Click += (_, _) => Close();
    }

    /// <summary>
    /// Kopiert die Liste in die Zwischenablage, ausdrücklich mit dem Kopfzeilentext der
    /// Spaltenüberschriften. In Excel oder LibreOffice eingefügt wird daraus eine richtige
    /// Tabelle mit Kopf.
    /// </summary>
    private async Task CopyAsync()
    {
        // Die Kopfzeile kommt aus den Spaltenüberschriften, ergänzt um die internationale Schreibweise.
        var sb = new System.Text.StringBuilder();
        var headers = new[] { DateHeader, FromHeader, SubjectHeader, NumberHeader,
            NameHeader, SourceHeader };
        // The six visible headings plus "International" give seven columns, matching the seven
        // fields written for each row below.
        sb.AppendLine(string.Join("\t", headers.Select(h => h.Text ?? string.Empty)
            .Append(L.T("International"))));

        foreach (var row in _rows)
        {
            sb.AppendLine(string.Join("\t", new[] { row.Date, row.From, row.Subject, row.Number, row.Name,
                    row.Source, row.International }
                .Select(text => text.Replace('\t', ' ').Replace('\n', ' '))));
        }

        var clipboard = Clipboard;
        // If no clipboard is available, nothing is copied and no message is shown.
        if (clipboard != null)
        {
            await clipboard.SetTextAsync(sb.ToString());
        }
    }
}
