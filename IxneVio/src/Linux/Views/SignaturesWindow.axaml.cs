/*
 * An Avalonia dialog for editing the profile's mail signatures in a rich-text editor and for
 * choosing, per account, the signature used for new mails and for replies. All changes stay in
 * memory until OK. Created, renamed or edited signatures are tracked by id in a dirty set, deleted
 * ones in a list, and account choices in a dictionary. SaveAsync then writes them through the
 * session and closes with true, while Cancel closes with false and writes nothing. One _loading
 * flag makes the selection and content-change handlers ignore updates the code makes itself, so
 * filling lists or the editor neither marks signatures dirty nor overwrites stored defaults.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.Compose;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class SignaturesWindow : Window
{
    /// <summary>
    /// Stays null when the parameterless constructor is used, and the Session property then throws.
    /// </summary>
    private readonly ProfileSession? _session;
    private List<SignatureItem> _signatures = new();
    private readonly List<SignatureItem> _deleted = new();
    /// <summary>
    /// Ids of signatures that SaveAsync must write. New and renamed signatures are added directly,
    /// so they are saved even if their text is never touched.
    /// </summary>
    private readonly HashSet<string> _dirty = new();
    /// <summary>
    /// The signature whose HTML is in the editor right now. CaptureAsync writes back into it, so it
    /// must still point at the old signature until the editor text has been captured.
    /// </summary>
    private SignatureItem? _shown;
    private List<MailAccount> _accounts = new();
    /// <summary>
    /// Working copy of each account's defaults, keyed by account id. An empty string stands for the
    /// "(keine)" choice.
    /// </summary>
    private readonly Dictionary<string, (string New, string Reply)> _defaults = new();
    /// <summary>
    /// Starts true, so events raised before LoadAsync finishes are ignored.
    /// </summary>
    private bool _loading = true;

    public SignaturesWindow()
    {
        InitializeComponent();
    }

    public SignaturesWindow(ProfileSession session) : this()
    {
        _session = session;
        UiText.Apply(this);

        SignatureList.SelectionChanged += async (_, _) => await ShowSelectedAsync();
        NewButton.Click += async (_, _) => await NewAsync();
        RenameButton.Click += async (_, _) => await RenameAsync();
        DeleteButton.Click += async (_, _) => await DeleteAsync();
        AccountBox.SelectionChanged += (_, _) => RefreshDefaults();
        NewBox.SelectionChanged += (_, _) => StoreDefaults();
        ReplyBox.SelectionChanged += (_, _) => StoreDefaults();
        // Counts an edit only when a signature is shown and the change did not come from loading
        // the editor.
        Editor.ContentChanged += (_, _) => { if (_shown is not null && !_loading) _dirty.Add(_shown.Id); };

        EditorTools.Wire(this, Editor,
            BoldButton, ItalicButton, UnderlineButton, ColorButton,
            LeftButton, CenterButton, LinkButton, ImageButton, TableButton, ClearButton, SourceButton, LineSpacingButton);
        Editor.TidyPastedSpacing = true;
        BuildSymbolMenu();

        OkButton.Click += async (_, _) => await SaveAsync();
        CancelButton.Click += (_, _) => Close(false);
        Opened += async (_, _) => await LoadAsync();
    }

    private void BuildSymbolMenu()
    {
        var menu = new MenuFlyout();
        foreach (var symbol in SignatureSymbols.All)
        {
            var item = new MenuItem
            {
                Header = symbol.Name,
                // Bildchen der Zeichenkette, im Menü
                Icon = new Image
                {
                    Width = 16,
                    Height = 16,
                    Source = new Bitmap(new MemoryStream(Convert.FromBase64String(symbol.Base64)))
                }
            };
            // Built once per symbol and captured by the click handler. Clicks are ignored while no
            // signature is shown.
            var html = SignatureSymbols.Html(symbol);
            item.Click += async (_, _) =>
            {
                if (_shown is null) return;
                await Editor.InsertHtmlAsync(html);
                Editor.FocusEditor();
            };
            menu.Items.Add(item);
        }
        SymbolButton.Flyout = menu;
    }

    private ProfileSession Session => _session ?? throw new InvalidOperationException();

    private async Task LoadAsync()
    {
        await Editor.InitializeAsync();
        _signatures = await Session.Items.GetSignaturesAsync();
        var all = await Session.Accounts.GetAllAsync();
        _accounts = all.OrderBy(a => a.SortOrder).ToList();
        // Seeded from the stored account values so that SaveAsync can compare against them and
        // skip accounts that are unchanged.
        foreach (var account in _accounts)
            _defaults[account.Id] = (account.SignatureIdNew, account.SignatureIdReply);

        // The label is the display name, followed by the address in parentheses unless the address
        // is empty or equal to the name.
        AccountBox.ItemsSource = _accounts
            .Select(a => new Choice(a.Id, a.EmailAddress.Length > 0 && a.EmailAddress != a.DisplayName
                ? $"{a.DisplayName} ({a.EmailAddress})" : a.DisplayName))
            .ToList();
        // Selecting the first account runs RefreshDefaults while _loading is still true, so
        // StoreDefaults does not write back.
        AccountBox.SelectedIndex = _accounts.Count > 0 ? 0 : -1;
        AccountBox.IsEnabled = NewBox.IsEnabled = ReplyBox.IsEnabled = _accounts.Count > 0;
        // Picks the first signature in stored order, which need not be the first in the sorted
        // list.
        FillList(_signatures.FirstOrDefault()?.Id);
        _loading = false;
        // Called only after _loading is cleared, since ShowSelectedAsync returns at once while it
        // is set.
        await ShowSelectedAsync();
    }

    private void FillList(string? selectId)
    {
        // Set while the list is filled, as LoadAsync does, so the SelectionChanged it raises returns early; the callers
        // show the selected signature themselves.
        var wasLoading = _loading;
        _loading = true;
        // The list shows names only. Tag keeps the sorted items, so Selected can map an index back
        // to its signature.
        var sorted = _signatures.OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
        SignatureList.ItemsSource = sorted.Select(s => s.Name).ToList();
        SignatureList.Tag = sorted;
        // FindIndex gives -1 for an unknown id, which leaves nothing selected.
        SignatureList.SelectedIndex = selectId == null ? -1 : sorted.FindIndex(s => s.Id == selectId);
        RenameButton.IsEnabled = DeleteButton.IsEnabled = SignatureList.SelectedIndex >= 0;
        RefreshDefaults();
        _loading = wasLoading;
    }

    private SignatureItem? Selected
    {
        get
        {
            if (SignatureList.Tag is List<SignatureItem> sorted && SignatureList.SelectedIndex >= 0 && SignatureList.SelectedIndex < sorted.Count)
                return sorted[SignatureList.SelectedIndex];
            return null;
        }
    }

    /// <summary>Nimmt den HTML-Text der gezeigten Signatur aus dem Editor mit.</summary>
    private async Task CaptureAsync()
    {
        // Only dirty signatures are read back, so moving away from an untouched one never rewrites
        // its HTML.
        if (_shown is not null && _dirty.Contains(_shown.Id))
            _shown.Html = await Editor.GetHtmlAsync();
    }

    private async Task ShowSelectedAsync()
    {
        // This also stops overlapping switches: a selection made during a switch returns here and
        // is picked up by the check at the end.
        if (_loading) return;
        await CaptureAsync();
        _shown = Selected;
        _loading = true;
        await Editor.SetHtmlAsync(_shown?.Html ?? string.Empty);
        // As in TemplatesWindow: the editor's change event comes through the dispatcher, so _loading is cleared only
        // once the editor has answered again and the dispatcher's pending work has run.
        await Editor.GetHtmlAsync();
        await Dispatcher.UIThread.InvokeAsync(() => { }, DispatcherPriority.Background);
        _loading = false;
        Editor.IsEnabled = _shown is not null;
        RenameButton.IsEnabled = DeleteButton.IsEnabled = _shown is not null;
        // A selection made while the editor was loading was skipped above; it is shown now.
        if (Selected != _shown) await ShowSelectedAsync();
    }

    private async Task NewAsync()
    {
        var name = await Dialogs.InputAsync(this, L.T("Neue Signatur"), L.T("Name der Signatur:"), "");
        // An empty or blank answer cancels. Names are trimmed, and duplicate names are not
        // checked.
        if (string.IsNullOrWhiteSpace(name)) return;
        await CaptureAsync();
        var signature = new SignatureItem { Name = name.Trim() };
        _signatures.Add(signature);
        _dirty.Add(signature.Id);
        // The old text was captured just above. Clearing this makes the capture inside
        // ShowSelectedAsync do nothing.
        _shown = null;
        FillList(signature.Id);
        await ShowSelectedAsync();
        Editor.FocusEditor();
    }

    private async Task RenameAsync()
    {
        var signature = Selected;
        if (signature is null) return;
        var name = await Dialogs.InputAsync(this, L.T("Signatur umbenennen"), L.T("Name der Signatur:"), signature.Name);
        if (string.IsNullOrWhiteSpace(name)) return;
        await CaptureAsync();
        signature.Name = name.Trim();
        _dirty.Add(signature.Id);
        _shown = null;
        FillList(signature.Id);
        await ShowSelectedAsync();
    }

    private async Task DeleteAsync()
    {
        var signature = Selected;
        // The confirmation uses the window title as its caption. The deletion happens only in
        // SaveAsync.
        if (signature is null || !await Dialogs.ConfirmAsync(this, Title ?? string.Empty, L.T("Signatur „{0}“ löschen?", signature.Name))) return;
        _signatures.Remove(signature);
        _deleted.Add(signature);
        // Dropped from the dirty set so SaveAsync does not write it again after deleting it.
        _dirty.Remove(signature.Id);
        // Standardwahl der Konten entfällt, wer die Signatur nutzte, fällt auf „keine“ zurück
        foreach (var id in _defaults.Keys.ToList())
        {
            // For example, an account whose New default is the deleted id and whose Reply default
            // is another id becomes (empty, other id).
            var (fresh, reply) = _defaults[id];
            _defaults[id] = (fresh == signature.Id ? string.Empty : fresh, reply == signature.Id ? string.Empty : reply);
        }
        // Cleared without a capture, so the deleted signature's editor text is thrown away.
        _shown = null;
        FillList(_signatures.FirstOrDefault()?.Id);
        await ShowSelectedAsync();
    }

    /// <summary>
    /// ToString gives the text the combo boxes display.
    /// </summary>
    private sealed record Choice(string Id, string Text) { public override string ToString() => Text; }

    /// <summary>Eintragsliste samt Eintrag „keine“.</summary>
    private List<Choice> SignatureChoices() => _signatures
        .OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase)
        .Select(s => new Choice(s.Id, s.Name))
        .Prepend(new Choice(string.Empty, L.T("(keine)")))
        .ToList();

    private void RefreshDefaults()
    {
        var wasLoading = _loading;
        _loading = true;
        // Both boxes share one list. Entry 0 is "(keine)" with an empty id, and it is the fallback
        // when a stored id no longer matches any signature.
        var choices = SignatureChoices();
        NewBox.ItemsSource = choices;
        ReplyBox.ItemsSource = choices;
        if (AccountBox.SelectedItem is Choice account && _defaults.TryGetValue(account.Id, out var defaults))
        {
            NewBox.SelectedItem = choices.FirstOrDefault(c => c.Id == defaults.New) ?? choices[0];
            ReplyBox.SelectedItem = choices.FirstOrDefault(c => c.Id == defaults.Reply) ?? choices[0];
        }
        _loading = wasLoading;
    }

    private void StoreDefaults()
    {
        // Setting ItemsSource or SelectedItem in RefreshDefaults raises SelectionChanged. The
        // _loading check keeps those events from storing half-updated values.
        if (_loading || AccountBox.SelectedItem is not Choice account) return;
        _defaults[account.Id] = ((NewBox.SelectedItem as Choice)?.Id ?? string.Empty,
            (ReplyBox.SelectedItem as Choice)?.Id ?? string.Empty);
    }

    private async Task SaveAsync()
    {
        // Prevents a second save while this one runs. The button is enabled again only on failure.
        OkButton.IsEnabled = false;
        try
        {
            await CaptureAsync();
            // Deletions run first, then dirty signatures, then account defaults. On an error,
            // writes already done stay done, and a retry repeats every step.
            foreach (var signature in _deleted)
            {
                await Session.Items.DeleteSignatureAsync(signature);
            }
            foreach (var signature in _signatures.Where(s => _dirty.Contains(s.Id)))
            {
                // Only dirty signatures get a new timestamp.
                signature.ModifiedUtc = DateTime.UtcNow;
                await Session.Items.SaveSignatureAsync(signature);
            }
            foreach (var account in _accounts)
            {
                var (fresh, reply) = _defaults[account.Id];
                // Accounts whose defaults did not change are skipped.
                if (fresh == account.SignatureIdNew && reply == account.SignatureIdReply) continue;
                // Frisch holen, damit nichts anderes wieder überschrieben wird
                var saved = await Session.Store.GetAsync<MailAccount>(Collections.Accounts, account.Id) ?? account;
                // If the store returns nothing, the in-memory account is updated instead.
                saved.SignatureIdNew = fresh;
                saved.SignatureIdReply = reply;
                await Session.Accounts.UpdateAsync(saved);
            }
            Close(true);
        }
        catch (Exception ex)
        {
            OkButton.IsEnabled = true;
            await Dialogs.ErrorAsync(this, L.T("Signaturen speichern"), ex);
        }
    }
}
