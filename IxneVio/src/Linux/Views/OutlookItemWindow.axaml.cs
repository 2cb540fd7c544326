/*
 * A modal picker lets the user search items of one kind in a profile session and closes with the
 * chosen row plus whether it goes in as an attachment, or with null on cancel. The first load runs
 * when the window opens, and every later one is driven by a debounce timer on the search box.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Auswahldialog für Outlook-Elemente.</summary>
public partial class OutlookItemWindow : Window
{
    private readonly ProfileSession? _session;
    private readonly OutlookItemKind _kind;
    /// <summary>
    /// Each keystroke stops and restarts this timer, so a search runs only once typing has paused
    /// for 300 ms.
    /// </summary>
    private readonly DispatcherTimer _searchTimer = new() { Interval = TimeSpan.FromMilliseconds(300) };
    private int _loadId;

    public OutlookItemWindow()
    {
        InitializeComponent();
    }

    public OutlookItemWindow(ProfileSession session, OutlookItemKind kind) : this()
    {
        _session = session;
        _kind = kind;
        UiText.Apply(this);
        Title = OutlookItems.Title(kind);
        SearchBox.PlaceholderText = kind switch
        {
            OutlookItemKind.Mail => L.T("Betreff, Absender oder Text"),
            OutlookItemKind.Contact => L.T("Name, E-Mail-Adresse oder Firma"),
            _ => L.T("Suchbegriff")
        };
        AttachmentRadio.Content = kind switch
        {
            OutlookItemKind.Mail => L.T("Anlage (.eml)"),
            OutlookItemKind.Contact => L.T("Anlage (.vcf)"),
            OutlookItemKind.Event => L.T("Anlage (.ics)"),
            _ => L.T("Anlage (.txt)")
        };

        _searchTimer.Tick += async (_, _) =>
        {
            // Stopping first makes one pause trigger exactly one load instead of one per interval.
            _searchTimer.Stop();
            await LoadAsync();
        };
        SearchBox.TextChanged += (_, _) =>
        {
            _searchTimer.Stop();
            _searchTimer.Start();
        };
        // OK stays disabled until a row is selected, matching the check Accept repeats.
        ItemList.SelectionChanged += (_, _) => OkButton.IsEnabled = ItemList.SelectedItem is not null;
        ItemList.DoubleTapped += (_, _) => Accept();
        OkButton.Click += (_, _) => Accept();
        CancelButton.Click += (_, _) => Close(null);
        Opened += async (_, _) =>
        {
            await LoadAsync();
            SearchBox.Focus();
        };
    }

    private void Accept()
    {
        // With no row selected, such as a double-tap on empty space, the window simply stays open.
        if (ItemList.SelectedItem is OutlookItemRow row)
            Close(new OutlookItemChoice(row, AttachmentRadio.IsChecked == true));
    }

    private async Task LoadAsync()
    {
        // A window built without a session never loads anything.
        if (_session is null)
            return;
        // Each load takes a new number, so when load 1 finishes after load 2, its results are
        // discarded.
        var id = ++_loadId;
        var items = await OutlookItems.LoadAsync(_session, _kind, SearchBox.Text);
        if (id == _loadId)
            ItemList.ItemsSource = items;
    }
}
