using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Voting on improvement proposals.
///
/// The signed-in user is the single shared feedback backend session (<see cref="FeedbackUi"/>).
/// Votes are recorded under that session's identity.
/// </summary>
public partial class FeedbackVotesWindow : Window, IFeedbackWindow
{
    private readonly FeedbackUi? _ui;
    /// <summary>
    /// Set on Closed and checked after each await.
    /// </summary>
    private bool _closed;
    private bool _loading;

    /// <summary>XAML surface only — requires the window layout.</summary>
    public FeedbackVotesWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Opens the proposals list over the shared visit <paramref name="ui"/>. Proposals are public, so
    /// signing in is not a precondition for opening the window — the list loads right away, signed in
    /// or not. Without <paramref name="ui"/> (design mode) the window shows its content with no
    /// connection at all.
    /// </summary>
    public FeedbackVotesWindow(FeedbackUi ui) : this()
    {
        _ui = ui;
        UiText.Apply(this);

        VoteList.SelectionChanged += (_, _) => UpdateButtons();
        YesButton.Click += async (_, _) => await VoteAsync(true);
        NoButton.Click += async (_, _) => await VoteAsync(false);
        WithdrawButton.Click += async (_, _) => await VoteAsync(null);
        RefreshButton.Click += async (_, _) => await LoadListAsync();
        CloseButton.Click += (_, _) => Close();
        OpenRadio.IsCheckedChanged += async (_, _) => await ScopeChangedAsync();
        Opened += async (_, _) => await LoadListAsync();
        Closed += (_, _) => _closed = true;
    }

    private FeedbackVote? Selected => (VoteList.SelectedItem as FeedbackVoteRow)?.Vote;

    private async Task ScopeChangedAsync()
    {
        // OpenRadio's checked state flips whichever scope button is clicked, so this one handler
        // covers both. Before the window has loaded, the Opened handler does the first load. While
        // a load is running, a second one is not started; that load reloads if the scope changed.
        if (!_loading && IsLoaded)
            await LoadListAsync();
    }

    /// <param name="select">Vote to keep selected after reloading (e.g. right after casting or withdrawing).</param>
    private async Task LoadListAsync(string? select = null)
    {
        if (_ui is null) return;
        // No explicit selection (the normal case): keep whatever is selected — the refresh button is
        // for picking up votes cast elsewhere, not a reset to the top of the list.
        select ??= Selected?.Id;
        StatusText.Text = L.T("Wird geladen …");
        Cursor = new Cursor(StandardCursorType.Wait);
        RefreshButton.IsEnabled = false;
        _loading = true;
        var retry = false;
        var openScope = OpenRadio.IsChecked == true;
        try
        {
            var votes = await _ui.Client.GetVotesAsync(openScope);
            // The window may have closed during the request, so the result is dropped instead of
            // touching its controls.
            if (_closed) return;
            var rows = votes.Select(v => new FeedbackVoteRow(v)).ToList();
            VoteList.ItemsSource = rows;
            // If the kept proposal is not in the new list (for example, it is closed and the scope
            // is Open), nothing is selected.
            VoteList.SelectedItem = rows.FirstOrDefault(r => r.Vote.Id == select);
            StatusText.Text = votes.Count > 0
                ? L.T("{0} Vorschläge – wählen Sie einen aus und stimmen Sie ab.", votes.Count)
                : (OpenRadio.IsChecked == true
                    ? L.T("Keine offenen Abstimmungen.")
                    : L.T("Noch keine Vorschläge."));
        }
        catch (FeedbackException ex)
        {
            if (!_closed)
                StatusText.Text = L.T("Die Abstimmungen konnten nicht geladen werden: ") + ex.Message;
            // The sign-in prompt is only offered for a rejected verified address, not for other
            // identities or errors. It runs after the finally block, so the cursor and buttons are
            // already reset.
            retry = ex.IsUnauthorized && _ui.Client.Identity is VerifiedEmailIdentity && !_closed;
        }
        finally
        {
            _loading = false;
            Cursor = Cursor.Default;
            RefreshButton.IsEnabled = true;
            UpdateButtons();
        }
        // The stored verified address was rejected: ask the user to sign in again, then reload once.
        if (retry && await _ui.EnsureSignedInAsync(this))
            await LoadListAsync(select);
        else if (!_closed && openScope != (OpenRadio.IsChecked == true))
            await LoadListAsync(select);
    }

    private void UpdateButtons()
    {
        var vote = Selected;
        DetailBox.Text = vote?.Text ?? string.Empty;
        // open is true only for a non-null vote, so the ! on the next lines holds.
        var open = vote is { Open: true };
        YesButton.IsEnabled = open && vote!.Mine != "yes";
        NoButton.IsEnabled = open && vote!.Mine != "no";
        // An empty Mine means no vote has been cast, so there is nothing to withdraw.
        WithdrawButton.IsEnabled = open && vote!.Mine.Length > 0;
    }

    private async Task VoteAsync(bool? yes)
    {
        if (_ui is not { } ui || Selected is not { } vote)
            return;
        Cursor = new Cursor(StandardCursorType.Wait);
        // Disabled while the request runs to prevent a second vote. UpdateButtons in finally
        // re-enables them from the row's new state.
        YesButton.IsEnabled = NoButton.IsEnabled = WithdrawButton.IsEnabled = false;
        try
        {
            var updated = await ui.Client.VoteAsync(vote.Id, yes);
            if (_closed) return;
            // Replace just this row in place instead of reloading the whole list.
            var rows = VoteList.ItemsSource!.Cast<FeedbackVoteRow>()
                .Select(r => r.Vote.Id == updated.Id ? new FeedbackVoteRow(updated) : r)
                .ToList();
            VoteList.ItemsSource = rows;
            VoteList.SelectedItem = rows.First(r => r.Vote.Id == updated.Id);
            StatusText.Text = yes switch
            {
                null => L.T("Ihre Stimme wurde zurückgenommen."),
                _ => L.T("Danke für Ihre Stimme!"),
            };
        }
        catch (FeedbackException ex)
        {
            if (!_closed)
            {
                await Dialogs.InfoAsync(this, Title ?? string.Empty, ex.Message);
                // The proposal may have changed in the meantime — re-read the list.
                await LoadListAsync(vote.Id);
            }
        }
        finally
        {
            Cursor = Cursor.Default;
            UpdateButtons();
        }
    }
}
