/*
 * Shows poll results for a profile. Polls.LoadAsync supplies the summaries, the list box shows
 * each question with its vote count, and the selected summary's ToText fills the result box.
 * Loading runs when the window opens and on Refresh.
 */
using System.Runtime.Versioning;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class PollResultsWindow : Window
{
    /// <summary>
    /// Null when the window is built with the parameterless constructor; LoadAsync then does
    /// nothing.
    /// </summary>
    private readonly ProfileSession? _session;
    private List<PollSummary> _polls = [];

    public PollResultsWindow()
    {
        InitializeComponent();
    }

    public PollResultsWindow(ProfileSession? session) : this()
    {
        _session = session;
        UiText.Apply(this);

        PollBox.SelectionChanged += (_, _) =>
        {
            // Bounds check because _polls is replaced on reload and the index can point past the
            // new list.
            if (PollBox.SelectedIndex >= 0 && PollBox.SelectedIndex < _polls.Count)
                ResultBox.Text = _polls[PollBox.SelectedIndex].ToText();
        };
        RefreshButton.Click += async (_, _) => await LoadAsync();
        CloseButton.Click += (_, _) => Close();
        Opened += async (_, _) => await LoadAsync();
    }

    private async Task LoadAsync()
    {
        if (_session is null) return;
        // The current question is remembered so the same poll can be reselected after reloading.
        var selected = PollBox.SelectedIndex >= 0 && PollBox.SelectedIndex < _polls.Count
            ? _polls[PollBox.SelectedIndex].Question : null;

        _polls = await Polls.LoadAsync(_session);
        PollBox.ItemsSource = _polls.Select(p => $"{p.Question} ({p.Votes.Count})").ToList();

        // With no polls, the result box shows a notice. Otherwise the previous question is
        // reselected by its text; if it is gone, FindIndex returns -1 and Max selects the first
        // poll.
        if (_polls.Count == 0)
            ResultBox.Text = WelnoTix.Localization.L.T("Es sind noch keine Antworten auf eine Abstimmung eingegangen.");
        else
            PollBox.SelectedIndex = Math.Max(0, _polls.FindIndex(p => p.Question == selected));
    }
}
