/*
 * Runs a non-modal find-and-replace window that sends queries to an ITextFindTarget and reports
 * the outcome in a status line. Open reuses the find window already owned by the owner or creates
 * one, sets the mode, then pre-fills the search box from the target's selection. Every button and
 * F3 action goes through RunAsync, which runs one operation at a time. Query() reads the
 * checkboxes on each call, so option changes apply to the next search. Closing the window clears
 * the target's highlights and reactivates the owner.
 */
#pragma warning disable CS1591
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Core;
using WelnoTix.MailClient.Compose;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// "Suchen und Ersetzen": ein eigenständiges, nicht modales Fenster,
/// das die Suche in WebKitGTK-Ansichten auslöst.
/// </summary>
public partial class FindReplaceWindow : Window
{
    /// <summary>
    /// Null only with the public parameterless constructor; then RunAsync returns at once and
    /// TakeSelectionAsync treats the selection as empty.
    /// </summary>
    private readonly ITextFindTarget? _target;
    /// <summary>
    /// True while RunAsync awaits an operation; clicks or F3 presses in that time are dropped, not
    /// queued.
    /// </summary>
    private bool _busy;

    public FindReplaceWindow()
    {
        InitializeComponent();
    }

    private FindReplaceWindow(ITextFindTarget target) : this()
    {
        _target = target;
        UiText.Apply(this);

        FindNextButton.Click += async (_, _) => await FindAsync(backwards: false);
        FindPreviousButton.Click += async (_, _) => await FindAsync(backwards: true);
        // Replace reports through ShowResult with backwards false, so a wrapped result reads as
        // continued from the start.
        ReplaceButton.Click += async (_, _) => await RunAsync(async t => ShowResult(await t.ReplaceAsync(Query(), ReplaceBox.Text ?? string.Empty), false));
        ReplaceAllButton.Click += async (_, _) => await RunAsync(async t =>
        {
            int n = await t.ReplaceAllAsync(Query(), ReplaceBox.Text ?? string.Empty);
            // Example: n = 3 gives "3 Stellen ersetzt.", n = 0 gives the not-found text.
            StatusText.Text = n == 1 ? L.T("1 Stelle ersetzt.")
                : n != 0 ? L.T("{0} Stellen ersetzt.", n) : NotFound();
        });
        CloseButton.Click += (_, _) => Close();

        FindBox.TextChanged += (_, _) =>
        {
            // Clearing the status keeps a hit count from an earlier query from being shown for the
            // edited one.
            StatusText.Text = string.Empty;
            UpdateButtons();
        };
        MatchCaseBox.IsCheckedChanged += (_, _) => StatusText.Text = string.Empty;
        WholeWordBox.IsCheckedChanged += (_, _) => StatusText.Text = string.Empty;

        // F3 sucht weiter, Umschalt+F3 sucht rückwärts.
        KeyDown += async (_, e) =>
        {
            // Only bare F3 or Shift+F3 are handled; other modifier combinations pass through.
            if (e.Key == Key.F3 && (e.KeyModifiers == KeyModifiers.None || e.KeyModifiers == KeyModifiers.Shift))
            {
                e.Handled = true;
                await FindAsync(backwards: e.KeyModifiers == KeyModifiers.Shift);
            }
        };

        Closed += (_, _) =>
        {
            // Markierte Treffer im Web-View wieder entfernen.
            target.ClearFindAsync();
            Owner?.Activate();
        };

        UpdateButtons();
    }

    /// <summary>Öffnet das Fenster oder macht das bereits offene wieder sichtbar.</summary>
    public static void Open(Window owner, ITextFindTarget target, bool replace = false)
    {
        // A reused window keeps the target it was created with; only its mode changes here.
        var window = owner.OwnedWindows.OfType<FindReplaceWindow>().FirstOrDefault();
        if (window == null)
        {
            window = new FindReplaceWindow(target);
            // Replace controls appear only when requested and the target can replace.
            window.SetMode(replace && target.CanReplace);
            window.Show(owner);
        }
        else
        {
            window.SetMode(replace && target.CanReplace);
            window.Activate();
        }

        // Set after showing; TakeSelectionAsync leaves the status text alone, so this hint stays
        // until the search text changes.
        if (!target.CanFind)
            window.StatusText.Text = L.T("Suchen ist nur mit dem Browser des Systems (WebKitGTK) möglich.");

        // Not awaited; failures of GetSelectedTextAsync are caught inside.
        _ = window.TakeSelectionAsync();
    }

    private void SetMode(bool replace)
    {
        ReplaceCaption.IsVisible = ReplaceBox.IsVisible = ReplaceButton.IsVisible = ReplaceAllButton.IsVisible = replace;
        Title = replace ? L.T("Suchen und Ersetzen") : L.T("Suchen");
    }

    private async Task TakeSelectionAsync()
    {
        string selection;
        try { selection = _target == null ? string.Empty : await _target.GetSelectedTextAsync(); }
        catch (Exception) { selection = string.Empty; }

        selection = selection.Trim();
        // Only a trimmed, single-line selection of 1 to 200 characters replaces the search text;
        // otherwise the old text stays and is selected for overtyping.
        if (selection.Length > 0 && selection.Length <= 200 && selection.IndexOfAny(['\r', '\n']) < 0)
            FindBox.Text = selection;
        FindBox.Focus();
        FindBox.SelectAll();
    }

    private TextSearchQuery Query()
        => new(FindBox.Text ?? string.Empty, MatchCaseBox.IsChecked == true, WholeWordBox.IsChecked == true);

    private void UpdateButtons()
    {
        bool hasText = !string.IsNullOrEmpty(FindBox.Text);
        ReplaceButton.IsEnabled = ReplaceAllButton.IsEnabled =
            FindPreviousButton.IsEnabled = FindNextButton.IsEnabled = hasText;
    }

    private string NotFound() => L.T("„{0}“ wurde nicht gefunden.", FindBox.Text ?? string.Empty);

    private void ShowResult(TextSearchResult result, bool backwards)
    {
        if (!result.Found)
        {
            StatusText.Text = NotFound();
            return;
        }

        // Index is zero-based: Index 0 with Count 5 shows "Treffer 1 von 5".
        string text = L.T("Treffer {0} von {1}", result.Index + 1, result.Count);
        if (result.Wrapped)
            text += " – " + (backwards
                ? L.T("am Ende fortgesetzt")
                : L.T("am Anfang fortgesetzt"));
        StatusText.Text = text;
    }

    private async Task RunAsync(Func<ITextFindTarget, Task> action)
    {
        // These cases return silently; a target that cannot search gets a message instead.
        if (_target == null || _busy || string.IsNullOrEmpty(FindBox.Text))
            return;

        if (!_target.CanFind)
        {
            StatusText.Text = L.T("Suchen ist nur mit dem Browser des Systems (WebKitGTK) möglich.");
            return;
        }

        _busy = true;
        try
        {
            await action(_target);
        }
        catch (Exception ex)
        {
            // Any failure becomes the status text, and the finally block resets _busy so later
            // searches still run.
            StatusText.Text = ex.Message;
        }
        finally
        {
            _busy = false;
        }
    }

    private Task FindAsync(bool backwards) => RunAsync(async t =>
    {
        var result = await t.FindAsync(Query(), backwards);
        ShowResult(result, backwards);
    });
}
