/*
 * Holds a list of AddressInfo recipients, shows each as a removable chip in a wrap panel ahead of
 * a borderless text box, and turns typed text into chips. Each text change goes through
 * InputChanged. There, separators split off finished pieces, which AddText parses as a mailbox
 * address or resolves through AddressBook.ResolveInput; an unfinished token goes to Suggest, which
 * fills a popup list from SuggestProvider. Commit finishes leftover text on Enter, Tab and focus
 * loss, and when Recipients or ResolveNames is read. Changes to _items are followed by Render,
 * which rebuilds every chip. _marked and _updating are shared state used by the key handling and
 * by programmatic text writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using FluentIcons.Avalonia;
using FluentIcons.Common;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Empfängerfeld im Outlook-Stil: jeder Empfänger ist eine abgeschlossene
/// Kachel (Chip) und kann einzeln gelöscht werden (Klick auf das x,
/// Backspace oder Entf). Getippter Text wird beim Trennzeichen (Semikolon,
/// Komma, Zeilenumbruch) oder beim Verlassen des Feldes per Vorschlag oder
/// gültiger Adresse abgeschlossen.
/// </summary>
public sealed class RecipientBox : UserControl
{
    /// <summary>
    /// The text box stays as the last child of this panel; Render removes and reinserts only the
    /// chips in front of it.
    /// </summary>
    private readonly WrapPanel _panel;
    private readonly TextBox _input;
    private readonly Border _frame;
    private readonly ListBox _suggestions;
    private readonly Popup _popup;
    /// <summary>
    /// The recipient list itself. Add, AddText, TakeSuggestion and ResolveNames skip addresses
    /// already present, compared case-insensitively; SetRecipients does not.
    /// </summary>
    private readonly List<AddressInfo> _items = new();
    /// <summary>
    /// Index of the chip highlighted for Backspace or Delete, or -1 for none; every text change
    /// resets it.
    /// </summary>
    private int _marked = -1;
    /// <summary>
    /// Suggestions currently shown, in the same order as the list box items, so
    /// _suggestions.SelectedIndex indexes straight into it.
    /// </summary>
    private List<AddressInfo> _hits = new();
    /// <summary>
    /// Set while SetInput writes the text box, so that InputChanged ignores the resulting
    /// TextChanged.
    /// </summary>
    private bool _updating;

    public RecipientBox()
    {
        _panel = new WrapPanel { Orientation = Orientation.Horizontal };
        _input = new TextBox
        {
            MinWidth = 140, BorderThickness = new Thickness(0),
            Background = Brushes.Transparent, Padding = new Thickness(4, 3),
            MinHeight = 26, VerticalContentAlignment = VerticalAlignment.Center,
        };
        _suggestions = new ListBox { MaxHeight = 220, MinWidth = 320 };
        _placeholder = string.Empty;

        // Added first so that chips inserted later by Render land in front of it.
        _panel.Children.Add(_input);

        _frame = new Border
        {
            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(3),
            Padding = new Thickness(3, 1),
            Child = _panel,
            MinHeight = 30,
        };
        AppTheme.Bind(_frame, Border.BorderBrushProperty, "BorderStrong");
        AppTheme.Bind(_frame, Border.BackgroundProperty, "Background");

        var dropWrap = new Border { BorderThickness = new Thickness(1), Child = _suggestions };
        AppTheme.Bind(dropWrap, Border.BackgroundProperty, "Background");
        AppTheme.Bind(dropWrap, Border.BorderBrushProperty, "BorderStrong");
        // Light dismiss closes the list when the user clicks elsewhere; it opens below the frame,
        // aligned left.
        _popup = new Popup
        {
            PlacementTarget = _frame, Placement = PlacementMode.BottomEdgeAlignedLeft,
            IsLightDismissEnabled = true, Child = dropWrap,
        };

        var grid = new Panel();
        grid.Children.Add(_frame);
        grid.Children.Add(_popup);
        Content = grid;

        // Clicking empty frame space focuses the text box; chip presses are marked handled and
        // focus the input themselves.
        _frame.PointerPressed += (_, _) => _input.Focus();
        _input.GotFocus += (_, _) => AppTheme.Bind(_frame, Border.BorderBrushProperty, "Accent");
        // When focus moves into the suggestion list (Down key), the text is not committed and the
        // popup stays open so an entry can still be picked.
        _input.LostFocus += (_, _) =>
        {
            AppTheme.Bind(_frame, Border.BorderBrushProperty, "BorderStrong");
            if (!_suggestions.IsKeyboardFocusWithin)
            {
                Commit();
                _popup.IsOpen = false;
            }
        };
        _input.TextChanged += (_, _) => InputChanged();
        // Tunnel routing lets InputKeyDown see Enter, Tab, Back and Down before the TextBox acts
        // on them.
        _input.AddHandler(InputElement.KeyDownEvent, new EventHandler<KeyEventArgs>(InputKeyDown),
            RoutingStrategies.Tunnel);
        // Key handling while the suggestion list has focus: Tab or Enter takes the selected entry,
        // Escape closes the list and returns to the text box.
        _suggestions.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Tab || e.Key == Key.Enter)
            {
                e.Handled = true;
                TakeSuggestion();
                return;
            }
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                _popup.IsOpen = false;
                _input.Focus();
            }
        };
        _suggestions.Tapped += (_, _) => TakeSuggestion();
    }

    /// <summary>Liefert Empfängervorschläge zu Tippanfang oder Gruppenname.</summary>
    public Func<string, List<AddressInfo>>? SuggestProvider { get; set; }

    private string _placeholder;

    /// <summary>Platzhaltertext im leeren Eingabefeld (wird weggeblendet, sobald Empfänger eingetragen sind).</summary>
    public string PlaceholderText
    {
        get => _placeholder;
        set
        {
            _placeholder = value;
            _input.PlaceholderText = _items.Count == 0 ? value : null;
        }
    }

    /// <summary>Wird ausgelöst, wenn sich die Empfängerliste ändert.</summary>
    public event EventHandler? Changed;

    /// <summary>Die eingetragenen Empfänger.</summary>
    public IReadOnlyList<AddressInfo> Items => _items;

    /// <summary>Alle Empfänger als separate Einträge (Tippreste im Eingabefeld werden vorher abgeschlossen).</summary>
    public List<AddressInfo> Recipients
    {
        get
        {
            // Reading this property has side effects: pending text may become chips and Changed
            // may fire. The caller gets a copy.
            Commit();
            return _items.ToList();
        }
    }

    /// <summary>True, wenn Empfänger eingetragen sind oder im Eingabefeld noch Text steht.</summary>
    public bool HasContent => _items.Count > 0 || PendingText.Length > 0;

    /// <summary>Text im Eingabefeld, der noch keine Empfängerkachel ist.</summary>
    public string PendingText => (_input.Text ?? string.Empty).Trim();

    /// <summary>Setzt die vorhandenen Empfänger als Kacheln (leere Einträge entfallen); das Eingabefeld wird geleert.</summary>
    public void SetRecipients(IEnumerable<AddressInfo> recipients)
    {
        _items.Clear();
        // Entries with an empty address are dropped; duplicates are kept as given.
        _items.AddRange(recipients.Where(r => r.Address.Length > 0));
        _input.Text = string.Empty;
        Render();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Fügt Empfänger hinzu; leere Einträge und bereits vorhandene Adressen entfallen.</summary>
    public void Add(IEnumerable<AddressInfo> recipients)
    {
        foreach (var r in recipients)
            if (r.Address.Length > 0 && !_items.Any(i => i.Address.Equals(r.Address, StringComparison.OrdinalIgnoreCase)))
                _items.Add(r);
        Render();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Setzt den Eingabefokus in das Empfängerfeld.</summary>
    public void FocusInput() => _input.Focus();

    /// <summary>Prüft, ob eine Adresse gültig ist (mit @, ohne Leerzeichen, wohlgeformt).</summary>
    public static bool IsValid(string address) =>
        address.Contains('@') && !address.Contains(' ') && MailboxAddress.TryParse(address, out _);

    /// <summary>
    /// Wandelt ungültige Einträge (Namens- und Gruppenfragmente) über
    /// das Adressbuch in Kacheln um; nicht Auflösbares bleibt unverändert.
    /// Zurückgegeben werden die weiterhin ungültigen Einträge samt Tipprest;
    /// Listener über <see cref="Changed"/> werden unterrichtet.
    /// </summary>
    public List<AddressInfo> ResolveNames()
    {
        Commit();
        // Example: items [a@x, Team, b@x], where Team expands to [c@x, a@x]. At i=1 Team is
        // removed, only c@x is inserted (a@x exists), and i becomes 2. The i-- and the loop step
        // then land on b@x, so inserted entries are not examined again.
        for (int i = 0; i < _items.Count; i++)
        {
            if (IsValid(_items[i].Address)) continue;
            var expanded = AddressBook.ResolveInput(_items[i].Address, SuggestProvider, IsValid);
            // Null means the name could not be resolved; the entry stays as an invalid chip.
            if (expanded == null) continue;
            _items.RemoveAt(i);
            foreach (var r in expanded.Where(r => !_items.Any(x => x.Address.Equals(r.Address, StringComparison.OrdinalIgnoreCase))))
                _items.Insert(i++, r);
            i--;
        }
        Render();
        Changed?.Invoke(this, EventArgs.Empty);
        // Whatever is still invalid, plus any leftover input as an entry with an empty name.
        var rest = _items.Where(i => !IsValid(i.Address)).ToList();
        if (PendingText.Length > 0)
            rest.Add(new AddressInfo(string.Empty, PendingText));
        return rest;
    }

    private void InputChanged()
    {
        if (_updating) return;

        _marked = -1;

        string text = _input.Text ?? string.Empty;

        if (text.IndexOfAny(new[] { ';', ',', '\n' }) >= 0)
        {
            var parts = text.Split(new[] { ';', '\n' });
            string rest = parts[^1];

            // Kein Separator dabei: ein einzelner Token mit Komma ist ein "Nachname, Vorname".
            if (!text.Contains(';') && !text.Contains('\n'))
            {
                parts = text.Split(',');
                rest = parts[^1];

                if (!parts[0].Contains('@') && !parts[0].Trim().StartsWith('"'))
                {
                    Suggest(text.Trim());
                    return;
                }
            }

            // All pieces but the last are complete; those AddText cannot place are collected,
            // trimmed, for the hint.
            var rejected = parts[..^1].Where(part => !AddText(part)).Select(part => part.Trim()).ToList();
            if (rejected.Count > 0)
                ShowHint(string.Join("; ", rejected));
            SetInput(string.Join("; ", rejected.Append(rest.TrimStart()).Where(p => p.Length > 0)));
            Render();
            Changed?.Invoke(this, EventArgs.Empty);
        }
        else
        {
            Suggest(text.Trim());
            // Raised although no chip changed, since HasContent and PendingText follow the typed
            // text.
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    private void SetInput(string text)
    {
        _updating = true;
        _input.Text = text;
        // Keeps the caret at the end after text is replaced from code.
        _input.CaretIndex = text.Length;
        _updating = false;
    }

    private void Suggest(string token)
    {
        // Fewer than two characters or no provider gives an empty list, which closes the popup.
        // Groups always stay; people already shown as chips are dropped; at most eight are kept.
        _hits = token.Length < 2 || SuggestProvider == null
            ? new List<AddressInfo>()
            : SuggestProvider(token).Where(h => h is AddressGroup || !_items.Any(i => i.Address.Equals(h.Address, StringComparison.OrdinalIgnoreCase))).Take(8).ToList();
        // Groups show their member count, and a person shows "Name <address>" only when the name
        // differs from the address.
        _suggestions.ItemsSource = _hits.Select(h =>
            h is AddressGroup g ? $"{g.Name}  ({L.T("Gruppe, {0} Mitglieder", g.Members.Count)})"
            : h.Name.Length > 0 && h.Name != h.Address ? $"{h.Name} <{h.Address}>" : h.Address)
            .ToList();
        _popup.IsOpen = _hits.Count > 0;
    }

    private void InputKeyDown(object? sender, KeyEventArgs e)
    {
        var text = _input.Text ?? string.Empty;
        switch (e.Key)
        {
            // Moves focus into the list's first item; the LostFocus handler sees the list holding
            // focus and does not commit.
            case Key.Down when _popup.IsOpen:
                e.Handled = true;
                _suggestions.SelectedIndex = 0;
                _suggestions.ContainerFromIndex(0)?.Focus();
                break;
            // Backspace in an empty box works in two steps: the first press marks the last chip,
            // and the second press removes it.
            case Key.Back when text.Length == 0 && _items.Count > 0:
                e.Handled = true;
                if (_marked == _items.Count - 1)
                {
                    _items.RemoveAt(_marked);
                    _marked = -1;
                    Changed?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    _marked = _items.Count - 1;
                }
                Render();
                break;
            // Removes whichever chip is marked, including one marked by clicking; with nothing
            // marked the key goes to the TextBox as usual.
            case Key.Delete when _marked >= 0 && _marked < _items.Count:
                e.Handled = true;
                _items.RemoveAt(_marked);
                _marked = -1;
                Render();
                Changed?.Invoke(this, EventArgs.Empty);
                break;
            // With suggestions open, Tab or Enter takes the highlighted one, or the first if none
            // is selected (SelectedIndex -1 becomes 0).
            case Key.Tab when _popup.IsOpen && _hits.Count > 0:
            case Key.Enter when _popup.IsOpen && _hits.Count > 0:
                e.Handled = true;
                _suggestions.SelectedIndex = Math.Max(0, _suggestions.SelectedIndex);
                TakeSuggestion();
                break;
            case Key.Enter when text.Trim().Length > 0:
                e.Handled = true;
                Commit();
                break;
            // Not marked handled, so Tab still moves focus on after committing.
            case Key.Tab when text.Trim().Length > 0:
                Commit();
                break;
            case Key.Escape when _popup.IsOpen:
                e.Handled = true;
                _popup.IsOpen = false;
                break;
        }
    }

    private void TakeSuggestion()
    {
        int index = _suggestions.SelectedIndex;
        // Guards against no selection and against a list that is out of step with _hits.
        if (index < 0 || index >= _hits.Count) return;
        // Gruppe: alle Mitglieder; Person: nur dieser Eintrag.
        var members = _hits[index] is AddressGroup group ? group.Members : new List<AddressInfo> { _hits[index] };
        // Skips addresses that already have a chip, so a group adds only its new members.
        foreach (var address in members.Where(r => !_items.Any(i => i.Address.Equals(r.Address, StringComparison.OrdinalIgnoreCase))))
            _items.Add(address);
        // Clearing through SetInput keeps InputChanged from running Suggest on the empty text.
        SetInput(string.Empty);
        _popup.IsOpen = false;
        Render();
        Changed?.Invoke(this, EventArgs.Empty);
        _input.Focus();
    }

    /// <summary>
    /// Treats the whole text as one entry. If it is rejected, the text stays and a hint is shown;
    /// either way the popup closes and Changed fires, unless the text was blank.
    /// </summary>
    private void Commit()
    {
        string text = _input.Text ?? string.Empty;
        if (text.Trim().Length == 0) return;
        if (AddText(text))
            SetInput(string.Empty);
        else
            ShowHint(text.Trim());
        _popup.IsOpen = false;
        Render();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Returns true for blank text, so empty separator pieces count as accepted. It also returns
    /// true when every resolved address was already present.
    /// </summary>
    private bool AddText(string text)
    {
        text = text.Trim();
        if (text.Length == 0) return true;
        List<AddressInfo>? resolved;
        // A well-formed mailbox ("Name <a@b>" or a bare address) that passes IsValid is taken
        // directly; anything else goes to the address book.
        if (MailboxAddress.TryParse(text, out var parsed) && IsValid(parsed.Address))
            resolved = new List<AddressInfo> { new AddressInfo(parsed.Name ?? string.Empty, parsed.Address) };
        else
            resolved = AddressBook.ResolveInput(text, SuggestProvider, IsValid);
        if (resolved == null) return false;
        foreach (var recipient in resolved.Where(r => !_items.Any(i => i.Address.Equals(r.Address, StringComparison.OrdinalIgnoreCase))))
            _items.Add(recipient);
        return true;
    }

    /// <summary>Blendet für einige Sekunden eine Hinweisblase am Empfängerfeld ein.</summary>
    private void ShowHint(string text)
    {
        // Each new hint replaces the previous one; the old timer is stopped so it cannot close the
        // new tooltip early, and the new one gets its full four seconds.
        ToolTip.SetTip(_input, L.T("„{0}“ ist weder ein Kontakt noch eine gültige E-Mail-Adresse.", text));
        ToolTip.SetIsOpen(_input, true);
        _hintTimer?.Stop();
        _hintTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
        _hintTimer.Tick += (_, _) =>
        {
            // Stopping inside Tick makes the timer fire only once.
            _hintTimer?.Stop();
            ToolTip.SetIsOpen(_input, false);
            ToolTip.SetTip(_input, null);
        };
        _hintTimer.Start();
    }

    private DispatcherTimer? _hintTimer;

    /// <summary>
    /// Every chip is rebuilt, because each chip's handlers capture its index and the _marked state
    /// at build time.
    /// </summary>
    private void Render()
    {
        while (_panel.Children.Count > 1) _panel.Children.RemoveAt(0);
        // Inserting at position 0 in reverse order leaves the chips in list order ahead of the
        // text box.
        for (int i = _items.Count - 1; i >= 0; i--)
            _panel.Children.Insert(0, Chip(_items[i], i));
        _input.PlaceholderText = _items.Count == 0 ? _placeholder : null;
    }

    private Control Chip(AddressInfo address, int index)
    {
        // Invalid entries are kept but drawn in the danger colours and underlined.
        bool valid = IsValid(address.Address);
        bool marked = index == _marked;

        var label = new TextBlock
        {
            Text = address.Name.Length > 0 && address.Name != address.Address ? address.Name : address.Address,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = valid ? AppTheme.Brush("Text") : AppTheme.Brush("Danger"),
            TextDecorations = valid ? null : TextDecorations.Underline,
        };
        var remove = new Button
        {
            Content = new SymbolIcon { Symbol = Symbol.Dismiss, FontSize = 10 },
            Padding = new Thickness(3), MinWidth = 0, MinHeight = 0,
            Background = Brushes.Transparent, BorderThickness = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        remove.Click += (_, _) => RemoveChip(address);

        var chip = new Border
        {
            Background = marked ? AppTheme.Brush("AccentBorder")
                : valid ? AppTheme.Brush("AccentLight") : AppTheme.Brush("DangerLight"),
            CornerRadius = new CornerRadius(11), Padding = new Thickness(9, 1, 2, 1),
            Margin = new Thickness(0, 2, 4, 2), Height = 22,
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal, Spacing = 2,
                Children = { label, remove },
            },
        };
        // Valid chips show the full address as a tooltip; invalid ones explain why they are
        // marked.
        ToolTip.SetTip(chip, valid ? address.ToString() : L.T("„{0}“ ist keine gültige E-Mail-Adresse.", address.Address));
        chip.DoubleTapped += (_, _) => EditChip(address);
        var edit = new MenuItem { Header = L.T("Bearbeiten...") };
        edit.Click += (_, _) => EditChip(address);
        var copy = new MenuItem { Header = L.T("Adresse kopieren") };
        copy.Click += async (_, _) =>
        {
            // The clipboard is reached through the top level, which is absent while the control is
            // not attached to a window.
            var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            if (clipboard != null) await clipboard.SetTextAsync(address.Address);
        };
        var removeItem = new MenuItem { Header = L.T("Entfernen") };
        removeItem.Click += (_, _) => RemoveChip(address);
        chip.ContextMenu = new ContextMenu { Items = { edit, copy, new Separator(), removeItem } };
        // Marks this chip through the captured index, which stays correct because Render rebuilds
        // the chips after every list change.
        chip.PointerPressed += (_, e) =>
        {
            _marked = index;
            Render();
            _input.Focus();
            e.Handled = true;
        };
        return chip;
    }

    /// <summary>Kachel zweimal klicken (oder im Kontextmenü „Bearbeiten“): die Kachel wird entfernt und ihr Inhalt zurück ins Textfeld gestellt.</summary>
    private void EditChip(AddressInfo address)
    {
        // Any pending text is committed first, so it is not overwritten when the chip's content is
        // put back into the box. Render is called explicitly because Commit skips it when the box
        // is empty.
        _items.Remove(address);
        Commit();
        SetInput(address.Name.Length > 0 && address.Name != address.Address ? $"{address.Name} <{address.Address}>" : address.Address);
        Render();
        _input.Focus();
    }

    /// <summary>
    /// Removes the entry this chip was built from and returns focus to the text box.
    /// </summary>
    private void RemoveChip(AddressInfo address)
    {
        _items.Remove(address);
        Render();
        Changed?.Invoke(this, EventArgs.Empty);
        _input.Focus();
    }
}
