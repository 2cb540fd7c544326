/*
 * Shows the user's feedback entries from the feedback client in an Avalonia window, loading them
 * when the window opens and again after the detail or submit dialog closes. The Open button,
 * double-tap and Enter all go through OpenSelectedAsync, which shows a detail dialog and then
 * reloads with that entry reselected. LoadListAsync keeps the selection by id. On an unauthorized
 * error with a verified-email identity, it asks for sign-in and loads again. The _closed flag
 * stops results that arrive late from touching a closed window.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;

using WelnoTix.Feedback.Client;

using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class FeedbackListWindow : Window, IFeedbackWindow {
    private readonly FeedbackUi _ui;
    /// <summary>
    /// Set by the Closed handler and checked after each await, so a list that arrives after closing
    /// is dropped.
    /// </summary>
    private bool _closed;

    /// <summary>
    /// This constructor leaves _ui null, so every load, open and new action returns at once.
    /// </summary>
    public FeedbackListWindow() {
        InitializeComponent(true);
    }

    public FeedbackListWindow(FeedbackUi ui) : this()
    {
        _ui = ui;
        UiText.Apply(this);
        Title = ui.Texts.MineTitle;
        TextHeader.Text = ui.Texts.One;
        NewButton.Content = ui.Texts.NewButton;
        InfoText.Text = ui.IdentityText + (ui.Options.AppName.Length > 0 ? " (" + ui.Options.AppName + ")" : string.Empty);

        SuggestionList.SelectionChanged += (_, _) => OpenButton.IsEnabled = SuggestionList.SelectedItem != null;
        SuggestionList.DoubleTapped += async (_, _) => await OpenSelectedAsync();
        SuggestionList.KeyDown += async (_, e) => {
            if (e.Key == Avalonia.Input.Key.Enter) {
                e.Handled = true;
                await OpenSelectedAsync();
            }
        };
        OpenButton.Click += async (_, _) => await OpenSelectedAsync();
        RefreshButton.Click += async (_, _) => await LoadListAsync();
        NewButton.Click += async (_, _) => await NewAsync();
        CloseButton.Click += (_, _) => Close();

        Opened += async (_, _) => await LoadListAsync();
        Closed += (_, _) => _closed = true;
    }

    /// <summary>Statusfarbe abgedunkelt.</summary>
    internal static IBrush BrushOf(string hex) {
        // Any text that does not parse gives black.
        if (!Color.TryParse(hex, out Color c)) {
            return Brushes.Black;
        }
        // Each channel is scaled to 85% and truncated, e.g. 200 becomes 170. Alpha is not carried
        // over, so the brush is opaque.
        return new SolidColorBrush(Color.FromRgb((byte)(c.R * 0.85), (byte)(c.G * 0.85), (byte)(c.B * 0.85)));
    }

    // ---------------- Laden / Öffnen / Neu ----------------

    private async Task LoadListAsync(string? select = null) {
        if (_ui == null) {
            return;
        }
        select ??= (SuggestionList.SelectedItem as FeedbackListRow)?.Summary.Id;
        StatusText.Text = L.T("Wird geladen …");
        Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Wait);
        RefreshButton.IsEnabled = false;
        // The retry is only decided inside catch and runs after finally, so the cursor and button
        // are restored before any sign-in dialog opens.
        bool retry = false;
        try {
            IReadOnlyList<FeedbackSummary> list = await _ui.Client.ListAsync();
            if (_closed) {
                return;
            }
            var rows = list.Select(s => new FeedbackListRow(s)).ToList();
            SuggestionList.ItemsSource = rows;
            // If no row has the kept id, or the id is null, the selection is cleared.
            SuggestionList.SelectedItem = rows.FirstOrDefault(r => r.Summary.Id == select);
            int unread = list.Count(s => s.Unread);
            StatusText.Text = list.Count == 0
                ? _ui.Texts.ListEmpty
                : _ui.Texts.Count(list.Count) + (unread > 0 ? L.T(", {0} mit Neuigkeiten (fett)", unread) : string.Empty) + L.T(" – Doppelklick öffnet Verlauf und Antworten.");
        } catch (FeedbackException f) {
            if (!_closed) {
                StatusText.Text = L.T("Die {0} konnten nicht geladen werden: ", _ui.Texts.Many) + f.Message;
            }
            retry = f.IsUnauthorized && _ui.Client.Identity is VerifiedEmailIdentity && !_closed;
        } finally {
            Cursor = Avalonia.Input.Cursor.Default;
            RefreshButton.IsEnabled = true;
        }
        // Loads again with the same id, but only if sign-in succeeded.
        if (retry && await _ui.EnsureSignedInAsync(this)) {
            await LoadListAsync(select);
        }
    }

    private async Task OpenSelectedAsync() {
        if (_ui == null || SuggestionList.SelectedItem is not FeedbackListRow row) {
            return;
        }
        var detail = new FeedbackDetailWindow(_ui, row.Summary.Id);
        await detail.ShowDialog(this);
        // Reloads however the dialog was closed, reselecting the entry that was opened.
        await LoadListAsync(row.Summary.Id);
    }

    private async Task NewAsync() {
        if (_ui == null) {
            return;
        }
        var dlg = new FeedbackSubmitWindow(_ui);
        dlg.HideMineLink();
        // Closing the dialog without a result gives default false, so only a confirmed submit
        // reloads.
        bool ok = await dlg.ShowDialog<bool>(this);
        if (!ok) {
            return;
        }
        // No id is passed, so the current selection is kept if that entry is still listed.
        await LoadListAsync();
    }
}
