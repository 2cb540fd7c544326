/*
 * Lists sent messages that carry meeting proposals and shows the proposed times of the selected
 * one. ReloadAsync fetches proposals and calendar events for the host session and the chosen
 * filter through MeetingProposalActions, fills the upper list and then calls FillSlots. FillSlots
 * in turn calls UpdateButtons. Confirm and discard ask the user first, then run through RunAsync,
 * which sets _busy, runs the action and reloads. Without a host, nothing is loaded and no action
 * runs.
 */
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Windows.Forms.Extensions;
using System.Windows.Forms;

namespace WelnoTix.MailClient.IxneVio.UI {

  /// <summary>
  /// Gesendete Nachrichten mit eingebetteten Terminvorschlägen.
  ///
  /// Die Liste filtert wahlweise offene, vergangene oder alle; ein Doppelklick bestätigt
  /// die Zeit direkt. Mehrere Terminvorschläge lassen sich gemeinsam verwerfen.
  /// </summary>
  public partial class MeetingProposalsDialog : Form {
    /// <summary>
    /// Null when the parameterless constructor is used; then ReloadAsync and both button handlers
    /// return at once.
    /// </summary>
    private readonly MainForm? _host;
    private List<MeetingProposal> _proposals = new();
    /// <summary>
    /// Calendar events from the last load, passed to StateText so each time row can show its
    /// calendar state.
    /// </summary>
    private Dictionary<string, CalendarEvent> _events = new();
    /// <summary>
    /// True only while RunAsync executes an action; it disables the buttons and blocks filter
    /// reloads and a second confirm or discard.
    /// </summary>
    private bool _busy;

    public MeetingProposalsDialog() {
      InitializeComponent();
      Localizer.Apply(this);
      Icon = IxneVioAppContext.WindowIcon;

      // Items are added in this order, so index 0 selects Open; the SelectedIndexChanged this
      // raises loads nothing because _host is still null here.
      foreach (ProposalFilter Option in new[] { ProposalFilter.Open, ProposalFilter.Handled, ProposalFilter.All }) {
        cmbFilter.Items.Add(new FilterItem(Option));
      }
      cmbFilter.SelectedIndex = 0;
    }
    /// <summary>Gewählter Anzeigemodus.</summary>
    private ProposalFilter CurrentFilter => cmbFilter.SelectedItem is FilterItem Item ? Item.Filter : ProposalFilter.Open;
    /// <summary>Anzeigemodus wechseln.</summary>
    private async void cmbFilter_SelectedIndexChanged(object? sender, EventArgs e) {
      // During a running action the change is skipped, but the reload at the end of RunAsync reads
      // CurrentFilter and picks it up.
      if (_host is not null && !_busy)
        await ReloadAsync();
    }

    public MeetingProposalsDialog(MainForm host) : this() {
      _host = host;
    }

    /// <summary>
    /// Null unless exactly one row is selected, so selecting several proposals empties the time
    /// list and disables confirming.
    /// </summary>
    private MeetingProposal? SelectedProposal {
      get {
        if (lvProposals.SelectedItems.Count != 1)
          return null;
        return lvProposals.SelectedItems[0].Tag as MeetingProposal;
      }
    }

    /// <summary>Alle ausgewählten, noch offenen Terminvorschläge (Mehrfachauswahl).</summary>
    private List<MeetingProposal> SelectedOpenProposals =>
      lvProposals.SelectedItems.Cast<ListViewItem>().Select(i => i.Tag).OfType<MeetingProposal>().Where(p => p.IsOpen).ToList();

    private ProposalSlot? SelectedSlot {
      get {
        if (lvSlots.SelectedItems.Count != 1)
          return null;
        return lvSlots.SelectedItems[0].Tag as ProposalSlot;
      }
    }

    private async void MeetingProposalsDialog_Load(object? sender, EventArgs e) {
      await ReloadAsync();
    }

    /// <summary>
    /// The row whose Id equals SelectId is selected; if none matches, the first row is selected
    /// instead.
    /// </summary>
    private async Task ReloadAsync(string? SelectId = null) {
      if (_host is null)
        return;

      try {
        (_proposals, _events) = await MeetingProposalActions.LoadAsync(_host.Session, CurrentFilter);
      } catch (Exception ex) {
        // On failure the lists keep their previous contents.
        Program.ShowError(L.T("Offene Terminvorschläge laden"), ex);
        return;
      }
      // The dialog may have been closed while the load was awaited.
      if (IsDisposed)
        return;

      lvProposals.BeginUpdate();
      lvProposals.Items.Clear();
      foreach (MeetingProposal Proposal in _proposals) {
        var Item = new ListViewItem(Proposal.Subject.Length > 0 ? Proposal.Subject : L.T("(ohne Betreff)")) { Tag = Proposal, };
        Item.SubItems.Add(MeetingProposalActions.AttendeesText(Proposal));
        Item.SubItems.Add(MeetingProposalActions.SentText(Proposal));
        Item.SubItems.Add(MeetingProposalActions.StatusText(Proposal));
        Item.SubItems.Add(MeetingProposalActions.KindText(Proposal));
        // Proposals that were never sent or are no longer open are drawn gray.
        if (!Proposal.SentUtc.HasValue || !Proposal.IsOpen)
          Item.ForeColor = Theme.IsDark ? Theme.TextMuted : SystemColors.GrayText;
        lvProposals.Items.Add(Item);
        if (Proposal.Id == SelectId)
          Item.Selected = true;
      }
      lvProposals.EndUpdate();

      // Falling back to the first row keeps the time list from staying empty after a reload.
      if (lvProposals.SelectedItems.Count == 0 && lvProposals.Items.Count > 0)
        lvProposals.Items[0].Selected = true;

      FillSlots();
    }

    private void lvProposals_SelectedIndexChanged(object? sender, EventArgs e) {
      FillSlots();
    }

    private void lvSlots_SelectedIndexChanged(object? sender, EventArgs e) {
      UpdateButtons();
    }

    /// <summary>
    /// Zeiten des gewählten Vorschlags anzeigen: vergangene Zeiten und bei abgeschlossenen
    /// Vorschlägen die nicht gebuchten Zeiten erscheinen abgeblendet.
    /// </summary>
    private void FillSlots() {
      lvSlots.BeginUpdate();
      lvSlots.Items.Clear();

      MeetingProposal? Proposal = SelectedProposal;
      if (Proposal is not null) {

        // Times are shown by start, and the earliest is preselected.
        foreach (ProposalSlot Slot in Proposal.Slots.OrderBy(s => s.StartUtc)) {
          var Item = new ListViewItem(MeetingSuggestions.Format(Slot.Local)) { Tag = Slot, };
          Item.SubItems.Add(MeetingProposalActions.StateText(Proposal, Slot, _events));

          // Example: a closed proposal booked at 10:00 with other times at 9:00 and 11:00 grays
          // 9:00 and 11:00; 10:00 is grayed only once its end has passed.
          if ((Slot.EndUtc < DateTime.UtcNow) || (!Proposal.IsOpen && (Proposal.BookedStartUtc != Slot.StartUtc)))
            Item.ForeColor = Theme.IsDark ? Theme.TextMuted : SystemColors.GrayText;
          lvSlots.Items.Add(Item);
        }
        if (lvSlots.Items.Count > 0)
          lvSlots.Items[0].Selected = true;
        // Default only; UpdateButtons, called right after, clears it when nothing can be invited.
        chkInvite.Checked = Proposal.Attendees.Count > 0;
      }
      lvSlots.EndUpdate();
      UpdateButtons();
    }

    private void UpdateButtons() {
      MeetingProposal? Proposal = SelectedProposal;
      btnConfirm.Enabled = !_busy && (Proposal is not null) && Proposal.IsOpen && (SelectedSlot is not null);
      btnDiscard.Enabled = !_busy && (SelectedOpenProposals.Count > 0);
      // Inviting is offered only for an open proposal with attendees whose confirmation is not
      // left to the server, and is unchecked in the two cases handled below.
      chkInvite.Enabled = !_busy && (Proposal is not null) && Proposal.IsOpen &&
                          (Proposal.Attendees is { Count: > 0 }) && !MeetingProposalActions.ServerConfirms(Proposal);
      if ((Proposal is not null) &&
          ((Proposal.Attendees is { Count: 0 }) || MeetingProposalActions.ServerConfirms(Proposal)))
        chkInvite.Checked = false; // nothing to invite
    }
    /// <summary>Gewählte Zeit bestätigen: buchen und die übrigen Einträge „mit Vorbehalt“ löschen.</summary>
    private async void btnConfirm_Click(object? sender, EventArgs e) {
      if (_host is null || _busy)
        return;
      MeetingProposal? Proposal = SelectedProposal;
      if ((Proposal is null) || !Proposal.IsOpen)
        return;
      ProposalSlot? Slot = SelectedSlot;
      if (Slot is null)
        return;
      // Checked again against attendees so a stale checkbox cannot request an invitation with no
      // recipients.
      bool Invite = chkInvite.Checked && (Proposal.Attendees.Count > 0);

      if (MessageBox.Show(this, MeetingProposalActions.ConfirmText(Proposal, Slot, Invite), Text,
                          MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        return;

      await RunAsync(L.T("Terminvorschlag bestätigen"), () => MeetingProposalActions.ConfirmAsync(_host.Session, Proposal, Slot, Invite));
    }
    /// <summary>Vorschläge verwerfen.</summary>
    private async void btnDiscard_Click(object? sender, EventArgs e) {
      // Closed proposals in a multiple selection are ignored; only the open ones are discarded.
      List<MeetingProposal> Selected = SelectedOpenProposals;
      if ((_host is null) || _busy || (Selected.Count == 0))
        return;

      string Text = Selected.Count == 1 ? MeetingProposalActions.DiscardText(Selected[0]) : MeetingProposalActions.DiscardManyText(Selected.Count);
      if (MessageBox.Show(this, Text, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        return;

      // Proposals are discarded one after another; an exception stops the loop, so later ones stay
      // open, and the error is shown before the reload.
      await RunAsync(L.T(""), async () => {
        foreach (MeetingProposal Proposal in Selected)
          await MeetingProposalActions.DiscardAsync(_host.Session, Proposal);
      });
    }
    /// <summary>Aktion ausführen und danach neu laden.</summary>
    private async Task RunAsync(string title, Func<Task> Action) {
      // Set before UpdateButtons so every button is disabled while the action runs.
      _busy = true;
      UpdateButtons();
      UseWaitCursor = true;
      try {
        await Action();
      } catch (Exception ex) {
        Program.ShowError(title, ex);
      } finally {
        // Cleared in finally so a failed action does not leave the dialog locked; the reload's
        // FillSlots re-enables the buttons.
        _busy = false;
        UseWaitCursor = false;
      }
      // The reload also runs after a failure so the lists show what was actually changed.
      if (!IsDisposed)
        await ReloadAsync();
    }

    /// <summary>Eintrag des Anzeigemodus-Auswahlfelds.</summary>
    private sealed record FilterItem(ProposalFilter Filter) {
      /// <summary>Anzeigetext.</summary>
      public override string ToString() => MeetingProposalActions.FilterText(Filter);
    }
  }
}
