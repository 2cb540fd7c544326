/*
 * Static tables pairing mail filter and message sort values with German text labels.
 */
using Avalonia.Controls;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Four entries, starting with MailFilter.All, each a filter value with its label.
    /// </summary>
    private static readonly (MailFilter Filter, string Label)[] FilterChoices =
    {
        (MailFilter.All, "Alle"),
        (MailFilter.Unread, "Ungelesen"),
        (MailFilter.Flagged, "Gekennzeichnet"),
        (MailFilter.Attachments, "Mit Anlagen"),
    };

    /// <summary>
    /// Five entries, starting with MessageSort.Date, each a sort value with its label.
    /// </summary>
    private static readonly (MessageSort Sort, string Label)[] SortChoices =
    {
        (MessageSort.Date, "Datum"),
        (MessageSort.From, "Von"),
        (MessageSort.Subject, "Betreff"),
        (MessageSort.Size, "Größe"),
        (MessageSort.Flag, "Kennzeichnung"),
    };
}
