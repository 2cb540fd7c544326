/*
 * Shows the meeting proposals loaded for the chosen filter, the time slots of the one selected
 * proposal, and lets the user confirm a slot or discard the selected open proposals. A filter
 * change or opening the window leads to ReloadAsync. It rebuilds the proposal rows, restores the
 * earlier selection by Id and calls FillSlots, which ends in UpdateButtons. Confirm and discard
 * run through RunAsync, which sets _busy, reports errors and then reloads. The lists _proposals
 * and _slots hold rows in the same order as the two list controls, so selected indexes are used
 * directly as list indexes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Platform;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Fenster 'Offene Terminvorschläge': pro Vorschlag die vorgeschlagenen Zeiten mit Verfügbarkeit aus
/// dem Kalender. Beim Bestätigen wird die gewählte Zeit gebucht; die übrigen Einträge
/// "mit Vorbehalt" werden gelöscht.
/// </summary>
public partial class MeetingProposalsWindow : Window
{
    /// <summary>
    /// Null when the parameterless constructor is used; reload, confirm and discard then return at
    /// once.
    /// </summary>
    private readonly ProfileSession? _session;

    /// <summary>
    /// Row i of ProposalList is built from _proposals[i], so the list must only be replaced
    /// together with ItemsSource.
    /// </summary>
    private List<MeetingProposal> _proposals = new();
    private Dictionary<string, CalendarEvent?> _events = new();
    /// <summary>
    /// Sorted by start time; its index i is SlotList row i.
    /// </summary>
    private List<ProposalSlot> _slots = new();
    /// <summary>
    /// True while RunAsync runs; it disables the buttons and stops filter changes from starting a
    /// reload.
    /// </summary>
    private bool _busy;

    public MeetingProposalsWindow()
    {
        InitializeComponent();
    }

    public MeetingProposalsWindow(ProfileSession session)
        : this()
    {
        _session = session;
        UiText.Apply(this);

        // Combo positions are read back as ProposalFilter values, so the add order has to match
        // the enum's numeric values.
        foreach (ProposalFilter filter in new[] { ProposalFilter.Open, ProposalFilter.Handled, ProposalFilter.All })
        {
            FilterBox.Items.Add(MeetingProposalActions.FilterText(filter));
        }
        FilterBox.SelectedIndex = (int)ProposalFilter.Open;
        // Attached after SelectedIndex is set above, so that initial assignment does not start a
        // load; the first load comes from Opened.
        FilterBox.SelectionChanged += async (_, _) =>
        {
            if (!_busy) await ReloadAsync();
        };

        ProposalList.SelectionChanged += (_, _) => FillSlots();
        SlotList.SelectionChanged += (_, _) => UpdateButtons();

        ConfirmButton.Click += async (_, _) => await ConfirmAsync();
        DiscardButton.Click += async (_, _) => await DiscardAsync();
        CloseButton.Click += (_, _) => Close();

        Opened += async (_, _) => await ReloadAsync();
    }

    /// <summary>
    /// Null when zero or several rows are selected, so a multi-selection shows no slots and cannot
    /// be confirmed.
    /// </summary>
    private MeetingProposal? SelectedProposal =>
        ProposalList.SelectedItems?.Count == 1 && ProposalList.SelectedIndex >= 0 && ProposalList.SelectedIndex < _proposals.Count
            ? _proposals[ProposalList.SelectedIndex]
            : null;

    /// <summary>
    /// Handled proposals in a multi-selection are left out, so only open ones are discarded.
    /// </summary>
    private List<MeetingProposal> SelectedOpenProposals => ProposalList.Selection.SelectedIndexes
        .Where(i => i >= 0 && i < _proposals.Count)
        .Select(i => _proposals[i])
        .Where(p => p.IsOpen)
        .ToList();

    /// <summary>
    /// Any other index, including -1, falls back to Open.
    /// </summary>
    private ProposalFilter CurrentFilter => FilterBox.SelectedIndex switch
    {
        (int)ProposalFilter.Handled => ProposalFilter.Handled,
        (int)ProposalFilter.All => ProposalFilter.All,
        _ => ProposalFilter.Open
    };

    private async Task ReloadAsync()
    {
        if (_session is null) return;

        // Taken before the reload so the same proposal can be reselected when it is still listed.
        string? selectedId = SelectedProposal?.Id;
        try
        {
            (_proposals, _events) = await MeetingProposalActions.LoadAsync(_session, CurrentFilter);
        }
        catch (Exception exception)
        {
            // Closed before the load ended, the window can no longer own a message box.
            if (IsVisible) await Dialogs.ErrorAsync(this, L.T("Offene Terminvorschläge laden"), exception);
            else Log.Error(L.T("Offene Terminvorschläge laden"), exception);
            // On failure the previous rows and selection stay in place.
            return;
        }

        // Handled proposals and proposals without a sent time are shown muted.
        ProposalList.ItemsSource = _proposals.Select(p => (Control)Row(
                new[] { p.Subject.Length > 0 ? p.Subject : L.T("(ohne Betreff)"), MeetingProposalActions.AttendeesText(p), MeetingProposalActions.SentText(p), MeetingProposalActions.StatusText(p), MeetingProposalActions.KindText(p) },
                "190*,160*,110*,150*,110*", gray: !p.IsOpen || !p.SentUtc.HasValue)).ToList();

        // If the remembered proposal is now at position 3, row 3 is selected; if it is gone, for
        // example after switching the filter to Open, the first row is selected, or none when the
        // list is empty.
        int keepIndex = selectedId == null ? -1 : _proposals.FindIndex(p => p.Id == selectedId);
        ProposalList.SelectedIndex = keepIndex >= 0 ? keepIndex : _proposals.Count > 0 ? 0 : -1;
        // Refreshes the slots from the new data directly instead of waiting for a selection event.
        FillSlots();
    }

    /// <summary>Die vorgeschlagenen Zeiten — nach Zeit, mit Verfügbarkeit laut Kalender.</summary>
    private void FillSlots()
    {
        MeetingProposal? p = SelectedProposal;
        // With no single selected proposal this is an empty list, which also disables confirm.
        _slots = p?.Slots.OrderBy(s => s.StartUtc).ToList() ?? new List<ProposalSlot>();
        SlotList.ItemsSource = _slots.Select(s => (Control)Row(
                new[] { MeetingSuggestions.Format(s.Local), MeetingProposalActions.StateText(p, s, _events) },
                "380*,330*", gray: s.EndUtc < DateTime.UtcNow || (p is { IsOpen: false } && p.BookedStartUtc != s.StartUtc))).ToList();
        SlotList.SelectedIndex = _slots.Count > 0 ? 0 : -1;

        if (p is not null)
        {
            // Invitations default to on when there are attendees; UpdateButtons may clear this
            // again.
            InviteBox.IsChecked = p.Attendees.Count > 0;
        }
        UpdateButtons();
    }

    /// <summary>Mehrspaltige Zeile.</summary>
    private static Control Row(IReadOnlyList<string> texts, string columns, bool gray)
    {
        // Star widths such as "190*,160*" split the row proportionally; texts beyond the defined
        // columns would have no column of their own.
        Grid grid = new() { ColumnDefinitions = new ColumnDefinitions(columns) };
        for (int i = 0; i < texts.Count; i++)
        {
            TextBlock cell = new()
            {
                Text = texts[i],
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(0, 0, 8, 0)
            };
            if (gray)
            {
                cell.Foreground = AppTheme.Brush("TextMuted");
            }
            Grid.SetColumn(cell, i);
            grid.Children.Add(cell);
        }
        return grid;
    }

    private void UpdateButtons()
    {
        MeetingProposal? p = SelectedProposal;
        ConfirmButton.IsEnabled = !_busy && p is { IsOpen: true } && SelectedSlot is not null;
        DiscardButton.IsEnabled = !_busy && SelectedOpenProposals.Count > 0;
        // Invite is only editable for an open proposal with attendees that the server does not
        // confirm itself.
        InviteBox.IsEnabled = !_busy && p is { IsOpen: true } && p.Attendees is { Count: > 0 } && !MeetingProposalActions.ServerConfirms(p);
        // Clears the box in the two cases where it cannot be edited, so a left-over check cannot
        // switch on invitations.
        if (p is { Attendees: [] } || (p != null && MeetingProposalActions.ServerConfirms(p)))
        {
            InviteBox.IsChecked = false;
        }
    }

    private ProposalSlot? SelectedSlot => SlotList.SelectedIndex >= 0 && SlotList.SelectedIndex < _slots.Count
        ? _slots[SlotList.SelectedIndex]
        : null;

    private async Task ConfirmAsync()
    {
        if (_session is null || _busy) return;
        MeetingProposal? p = SelectedProposal;
        if (p is not { IsOpen: true }) return;
        if (SelectedSlot is not { } slot) return;

        // Attendees are checked again, so a checked box without attendees never sends invitations.
        bool invite = InviteBox.IsChecked == true && p.Attendees.Count > 0;
        if (!await Dialogs.ConfirmAsync(this, Title ?? string.Empty,
                MeetingProposalActions.ConfirmText(p, slot, invite)))
        {
            return;
        }

        await RunAsync(L.T("Terminvorschlag bestätigen"), () => MeetingProposalActions.ConfirmAsync(_session, p, slot, invite));
    }

    private async Task DiscardAsync()
    {
        List<MeetingProposal> selected = SelectedOpenProposals;
        // The selection is captured before the dialog, so the proposals discarded are the ones
        // named in the confirmation text.
        if (_session is null || _busy || selected.Count == 0) return;
        string text = selected.Count == 1
            ? MeetingProposalActions.DiscardText(selected[0])
            : MeetingProposalActions.DiscardManyText(selected.Count);
        if (!await Dialogs.ConfirmAsync(this, Title ?? string.Empty, text)) return;

        await RunAsync(L.T(""), async () =>
        {
            // Discarded one after another; an exception stops the loop, keeps the earlier discards
            // and is reported by RunAsync.
            foreach (MeetingProposal p in selected)
            {
                await MeetingProposalActions.DiscardAsync(_session, p);
            }
        });
    }

    private async Task RunAsync(string title, Func<Task> action)
    {
        _busy = true;
        UpdateButtons();
        Cursor = new Cursor(StandardCursorType.Wait);
        try
        {
            await action();
        }
        catch (Exception exception)
        {
            // The error is only shown; the reload below still runs.
            await Dialogs.ErrorAsync(this, title, exception);
        }
        finally
        {
            _busy = false;
            Cursor = Cursor.Default;
        }
        // Runs after success and failure alike, so the lists reflect what the server actually
        // changed.
        await ReloadAsync();
    }
}
