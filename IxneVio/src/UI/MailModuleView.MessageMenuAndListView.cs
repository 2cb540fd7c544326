/*
 * Runs the mail module's message menu commands and keeps the message list's view settings in sync
 * with the program options. Most command handlers start from the current Selection, return early
 * when it is empty or _host is null, and pass the item to a service, dialog or the reading pane.
 * The correspondence commands narrow the list through _list.Correspondence and then reload it.
 * Sort, filter and column changes are shown as check marks and button captions; TakeListViewState
 * copies the view into _host.Options.MailList, SaveAsync stores it, and ApplyListView applies the
 * options back to the list.
 */
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Modulansicht E-Mail: linke Seite enthält Ordnerleiste und Nachrichtenliste,
/// rechte Seite das Lesefenster.
/// </summary>
public partial class MailModuleView : UserControl, IModuleView, IMessageFilter
{
    /// <summary>Befüllt das Menü „Externe Befehle“ mit dem, was auf die aktuelle Auswahl zutrifft.</summary>
    private void FillExternalCommandsMenu(IReadOnlyList<MailItem> items)
    {
        // The submenu is rebuilt on every call, so clearing it first keeps entries from earlier
        // selections from piling up.
        mnuExternalCommands.DropDownItems.Clear();
        // A command is offered only if it applies to every selected item, not just to some of
        // them.
        var applicable = _externalCommands
            .Where(c => ExternalCommandUi.AppliesToAll(c, items, IsSentItem)).ToList();
        // With no applicable command the whole submenu is hidden rather than shown empty.
        mnuExternalCommands.Visible = applicable.Count > 0;
        mnuExternalCommands.DropDownItems.AddRange(
            ExternalCommandUi.MenuItems(this, Session, applicable, () => items));
    }

    /// <summary>Die andere Seite E-Mails in Gesprächsform: beim Empfang der Absender,
    /// bei Gesendetem eine der Empfänger — denn niemand schreibt sich selbst.</summary>
    private AddressInfo? Partner(MailItem item)
    {
        // Collects the addresses of all accounts, trimmed, with blanks dropped and compared
        // case-insensitively, so that the user's own addresses can be skipped.
        var own = _accounts.Select(a => a.EmailAddress.Trim())
            .Where(a => a.Length > 0).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // An item whose folder is not found in _folders counts as received.
        bool sent = _folders.FirstOrDefault(f => f.Id == item.FolderId)?.Special
                is SpecialFolder.Sent or SpecialFolder.Outbox or SpecialFolder.Drafts;
        // For a received message from someone else, the sender is the partner, but only if its
        // address contains '@'; otherwise the result is null and recipients are not tried.
        if (!sent && !own.Contains(item.FromAddress.Trim()))
            return item.FromAddress.Contains('@')
                ? new AddressInfo { Name = item.FromName, Address = item.FromAddress.Trim() }
                : null;
        // Sent items, and messages from one's own address, take the first recipient in To, then
        // Cc, then Bcc that has an '@' and is not one's own. For example, From me@x and To me@x
        // with Cc b@y gives b@y; null if every recipient is one's own.
        return item.To.Concat(item.Cc).Concat(item.Bcc)
            .FirstOrDefault(a => a.Address.Contains('@') && !own.Contains(a.Address.Trim()));
    }

    /// <summary>
    /// Uses the trimmed display name unless it is blank or contains '@', as when the name is just
    /// an address; in those cases it uses the trimmed address.
    /// </summary>
    private static string PartnerName(AddressInfo partner) =>
        !string.IsNullOrWhiteSpace(partner.Name) && !partner.Name.Contains('@')
            ? partner.Name.Trim()
            : partner.Address.Trim();

    private void mnuShowTopic_Click(object sender, EventArgs e) => ShowCorrespondence(withTopic: true);
    private void mnuShowContact_Click(object sender, EventArgs e) => ShowCorrespondence(withTopic: false);
    private void mnuShowAll_Click(object sender, EventArgs e) => CloseCorrespondence();

    private async void ShowCorrespondence(bool withTopic)
    {
        var item = Selection.FirstOrDefault();
        // Nothing happens without a selection or when Partner finds no other party.
        if (item is null || Partner(item) is not { } partner) return;
        // The topic is set only for the topic variant; the subject without prefixes and the
        // conversation key are passed in both variants.
        _list.Correspondence = new MailCorrespondence(partner.Address.Trim(), PartnerName(partner),
            withTopic ? MessageRenderer.TopicOf(item.Subject) : null,
            MessageRenderer.SubjectWithoutPrefixes(item.Subject), item.ConversationKey);
        // An active search is cleared both in the list state and in the host's search box, so that
        // the search does not hide part of the correspondence.
        if (_list.Search.Length > 0)
        {
            _list.Search = string.Empty;
            _host?.ClearSearchText();
        }
        readingPane.Clear();
        await ReloadMessagesAsync(false);
        // After the reload, the message that started the command is selected again by its Id.
        messageList.SelectItem(item.Id);
        messageList.Focus();
    }

    private void CloseCorrespondence()
    {
        _list.Correspondence = null;
        readingPane.Clear();
        // The reload is not awaited, so focus moves to the list straight away.
        _ = ReloadMessagesAsync(false);
        messageList.Focus();
    }

    private async void mnuCreateTask_Click(object sender, EventArgs e)
    {
        try
        {
            var items = Selection;
            if (items.Count == 0) return;

            // A null result ends the command without opening any task form.
            var tasks = await new MailCommands(Session).PrepareTasksAsync(items);
            if (tasks is null) return;
            // Each selected row is redrawn from its item before the task forms open.
            foreach (var item in items) messageList.UpdateItem(item);
            // Opens one form per prepared task, each marked as new.
            foreach (var task in tasks) TaskForm.ShowTask(Session, task, isNew: true);
        }
        catch (Exception ex) { Program.ShowError(L.T("Aufgabe erstellen"), ex); }
    }

    private async void mnuCreateAppointment_Click(object sender, EventArgs e)
    {
        var item = Selection.FirstOrDefault();
        if (item is null || _host is null) return;
        try
        {
            // createLocal: true asks for a calendar folder to be created locally if none exists
            // yet.
            var folder = await Session.Items.GetDefaultFolderAsync(FolderKind.Calendar, createLocal: true);
            if (folder is null) return;

            // Tomorrow, one hour after the work day starts. With WorkDayStartHour 8 and
            // DefaultAppointmentMinutes 30, this gives 09:00 to 09:30 local time, stored as UTC.
            // The body falls back to the preview text when the plain-text body is empty.
            var start = DateTime.Today.AddDays(1).AddHours(_host.Options.WorkDayStartHour + 1);
            var ev = new CalendarEvent
            {
                AccountId = folder.AccountId, FolderId = folder.Id, Subject = item.Subject,
                BodyHtml = HtmlUtil.FromText(item.BodyText.Length > 0 ? item.BodyText : item.Preview),
                StartUtc = start.ToUniversalTime(),
                EndUtc = start.AddMinutes(_host.Options.DefaultAppointmentMinutes).ToUniversalTime(),
                ReminderMinutes = _host.Options.DefaultReminderMinutes
            };
            await Session.Items.SaveEventAsync(ev);
            // The calendar module is shown only after the event has been saved.
            _host.ShowItem(AppModule.Calendar, ev.Id);
        }
        catch (Exception ex) { Program.ShowError(L.T("Termin erstellen"), ex); }
    }

    private async void mnuCreateContact_Click(object sender, EventArgs e)
    {
        var item = Selection.FirstOrDefault();
        if (item is null || _host is null) return;

        // When the reading pane already shows this message with its MIME content loaded, the pane
        // creates the contact itself.
        if (readingPane.Item?.Id == item.Id && readingPane.Message is not null)
        {
            readingPane.CreateContact();
            return;
        }

        // A load failure is only logged, and the contact dialog is still started with a null
        // message.
        MimeMessage? message = null;
        try { message = await Session.Mail.LoadMessageAsync(item); }
        catch (Exception ex) { Log.Error("Nachricht laden", ex); }

        await ContactFromSignature.CreateAsync(_host, this, message, item, null);
    }

    private async void mnuSalutation_Click(object sender, EventArgs e)
    {
        var item = Selection.FirstOrDefault();
        if (item is null || _host is null) return;
        // The pane's loaded message is reused only when it belongs to the selected item; otherwise
        // null is passed.
        var message = readingPane.Item?.Id == item.Id ? readingPane.Message : null;
        await SalutationFromHistory.GenerateAsync(_host, this, message, item);
    }

    private async void mnuCreateRule_Click(object sender, EventArgs e)
    {
        var item = Selection.FirstOrDefault();
        if (item is null) return;
        // The folder is looked up before any await, and it is later used to run the new rule on
        // that folder straight away.
        var folder = _folders.FirstOrDefault(f => f.Id == item.FolderId); // für „jetzt“

        try
        {
            var existing = await Session.Items.GetRulesAsync();
            // The new rule goes after all existing ones: with sort orders 0 and 3 it gets 4, and
            // with no rules it gets 0.
            var rule = new MailRule
            {
                AccountId = item.AccountId,
                SortOrder = existing.Select(r => r.SortOrder + 1).DefaultIfEmpty(0).Max()
            };
            // The account may be missing, in which case SuggestedRecipient gets a null address.
            var account = await Session.Store.GetAsync<MailAccount>(Collections.Accounts, item.AccountId);
            using (var dialog = new RuleEditDialog(rule, Session))
            {
                dialog.SuggestConditions(item.FromAddress, item.Subject,
                                         RuleEngine.SuggestedRecipient(item, account?.EmailAddress));
                // Cancelling returns before anything is saved; the using block disposes the dialog
                // on both paths.
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
            }
            await Session.Items.SaveRuleAsync(rule);
            _host?.SetStatus(L.T("Regel „{0}“ erstellt.", rule.Name));
            // The rule is run on the message's folder only if that folder was known.
            if (folder is not null) await RulesDialog.RunNowAsync(this, Session, rule, folder);
        }
        catch (Exception ex) { Program.ShowError(L.T("Regel erstellen"), ex); }
    }

    private void readingPane_QuoteClicked(object? sender, string text)
    {
        var item = readingPane.Item;
        if (item is not null) _host?.Compose.QuoteAsync(_host, item, text);
    }

    private void readingPane_CreateContactClicked(object? sender, string selection)
    {
        // The text selected in the pane is passed on, together with the pane's current message and
        // item.
        if (_host is not null)
            _ = ContactFromSignature.CreateAsync(_host, this, readingPane.Message, readingPane.Item,
                                                 selection);
    }

    private void readingPane_SalutationClicked(object? sender, EventArgs e)
    {
        if (_host is not null)
            _ = SalutationFromHistory.GenerateAsync(_host, this, readingPane.Message, readingPane.Item);
    }

    private void readingPane_ContactRequested(object? sender, AddressInfo person)
    {
        if (_host is not null)
            _ = ContactForm.ShowForAddressAsync(_host, person.Name, person.Address,
                                                readingPane.Item?.AccountId);
    }

    private void mnuSaveAs_Click(object sender, EventArgs e) => readingPane.SaveAsEml();

    private void mnuCopyItems_Click(object sender, EventArgs e) => CopySelectionAsync();

    /// <summary>
    /// Async so that the message files can be fetched without blocking, while a wait cursor is
    /// shown.
    /// </summary>
    private async Task CopySelectionAsync()
    {
        var items = Selection;
        if (items.Count == 0) return;
        try
        {
            // The finally block turns the wait cursor off again, even when building the files or
            // the text fails.
            UseWaitCursor = true;
            // Puts the messages on the clipboard both as files and as plain text.
            ClipboardCommands.Copy(await ItemClipboard.MessageFilesAsync(Session, items),
                ItemClipboard.MessagesAsText(items));
        }
        catch (Exception ex) { Program.ShowError(L.T("Kopieren"), ex); }
        finally { UseWaitCursor = false; }
    }

    private void mnuPrint_Click(object sender, EventArgs e) => readingPane.Print();

    private void mnuFilter_Click(object sender, EventArgs e)
    {
        // The filter is chosen by which menu item sent the click; any other sender, mnuFilterAll
        // included, gives All.
        _list.Filter = sender == mnuFilterUnread ? MailFilter.Unread
            : sender == mnuFilterFlagged ? MailFilter.Flagged
            : sender == mnuFilterAttachments ? MailFilter.Attachments
            : MailFilter.All;
        // Exactly one filter entry ends up checked, matching _list.Filter.
        mnuFilterAll.Checked = _list.Filter == MailFilter.All;
        mnuFilterUnread.Checked = _list.Filter == MailFilter.Unread;
        mnuFilterFlagged.Checked = _list.Filter == MailFilter.Flagged;
        mnuFilterAttachments.Checked = _list.Filter == MailFilter.Attachments;
        // The filter button shows the caption of the menu item that was clicked.
        btnFilter.Text = ((ToolStripMenuItem)sender).Text;
        _ = ReloadMessagesAsync(true);
    }

    private void mnuSort_Click(object sender, EventArgs e)
    {
        var sort = sender == mnuSortFrom ? MessageSort.From
            : sender == mnuSortSubject ? MessageSort.Subject
            : sender == mnuSortSize ? MessageSort.Size
            : sender == mnuSortFlag ? MessageSort.Flag
            : MessageSort.Date;
        // Choosing a sort also resets the direction to that sort's default, so an earlier toggle
        // is dropped.
        messageList.SetSort(sort, MessageRows.DefaultDescending(sort));
        UpdateSortMenu();
        SaveListView();
    }

    private void mnuSortDescending_Click(object sender, EventArgs e)
    {
        // Toggles only the direction and keeps the current sort key.
        messageList.Descending = !messageList.Descending;
        UpdateSortMenu();
        SaveListView();
    }

    /// <summary>Wendet die gespeicherte Ansicht der Nachrichtenliste an.</summary>
    private void ApplyListView(AppOptions options)
    {
        var list = options.MailList;
        messageList.SetColumns(list.Columns);
        messageList.ShowPreview = list.ShowPreview;
        messageList.ShowGroups = list.ShowGroups;
        // Single-line rows are used for the Compact layout, or for Automatic when the reading pane
        // is not Off.
        messageList.SingleLine = list.Layout == MailListLayout.Compact
                                 || (list.Layout == MailListLayout.Automatic
                                     && options.ReadingPane != ReadingPanePosition.Off);
        // A stored sort value that does not parse leaves the list's current sort unchanged.
        if (Enum.TryParse<MessageSort>(list.Sort, out var sort))
            messageList.SetSort(sort, list.Descending);
        UpdateSortMenu();
    }

    /// <summary>Markiert den aktiven Sortiereintrag im Sortier-Schalter.</summary>
    private void UpdateSortMenu()
    {
        var sorts = new[]
        {
            (mnuSortDate, MessageSort.Date), (mnuSortFrom, MessageSort.From),
            (mnuSortSubject, MessageSort.Subject), (mnuSortSize, MessageSort.Size),
            (mnuSortFlag, MessageSort.Flag)
        };
        foreach ((ToolStripMenuItem item, MessageSort sort) in sorts)
            item.Checked = sort == messageList.Sort;

        // If the sort has no menu entry, the default tuple gives a null item.
        ToolStripMenuItem? active = sorts.FirstOrDefault(i => i.Item2 == messageList.Sort).Item1;
        // In that case the caption comes from the column whose sort matches; with no match this is
        // the enum's default value.
        var column = Enum.GetValues<MailListColumn>()
            .FirstOrDefault(c => MessageRows.SortOf(c) == messageList.Sort);
        btnSort.Text = active?.Text ?? MessageRows.ColumnName(column);
        mnuSortDescending.Checked = messageList.Descending;
    }

    /// <summary>Hält Sortierung, Spalten und Gruppierung in den Programmoptionen fest.</summary>
    private void TakeListViewState()
    {
        // Relies on callers having already checked _host for null.
        var list = _host!.Options.MailList;
        list.Sort = messageList.Sort.ToString();
        list.Descending = messageList.Descending;
        list.ShowGroups = messageList.ShowGroups;
        // Only sort, direction, grouping and columns are copied; preview and layout stay as they
        // are in the options.
        list.Columns = messageList.Columns
            .Select(c => new MailListColumnSetting { Column = c.Column, Width = c.Width })
            .ToList();
    }

    private async void SaveListView()
    {
        if (_host is null) return;
        try
        {
            // Errors are only logged here, because this runs after every sort or view change.
            TakeListViewState();
            await _host.Options.SaveAsync(Session.Store);
        }
        catch (Exception ex) { Log.Error("Ansicht der Nachrichtenliste speichern", ex); }
    }

    /// <summary>„Ansicht anpassen…“: der Dialog hat die eigene Ansicht als Vorgabe.</summary>
    public async Task CustomizeListViewAsync()
    {
        if (_host is null) return;
        // Copies the current list state into the options first, so the dialog starts from what the
        // list actually shows.
        TakeListViewState();
        using var dialog = new MailListViewDialog(_host.Options.MailList);
        if (dialog.ShowDialog(FindForm()) != DialogResult.OK) return;
        try
        {
            // The dialog's result replaces the whole MailList setting, is applied to the list, and
            // is then saved.
            _host.Options.MailList = dialog.Result;
            ApplyListView(_host.Options);
            await _host.Options.SaveAsync(Session.Store);
        }
        catch (Exception ex) { Program.ShowError(L.T("Ansicht anpassen"), ex); }
    }

    /// <summary>
    /// Changes made in the list itself, such as clicking a header, are reflected in the menu and
    /// saved.
    /// </summary>
    private void messageList_ViewChanged(object? sender, EventArgs e)
    {
        UpdateSortMenu();
        SaveListView();
    }

    private void messageList_HeaderContextMenuRequested(object? sender, Point e) =>
        ctxListHeader.Show(messageList, e);

    private void ctxListHeader_Opening(object? sender, CancelEventArgs e)
    {
        // Removes and disposes the column items and separator added by the previous opening, found
        // by their Tag; ToList is needed because the collection is changed during the loop.
        foreach (var old in ctxListHeader.Items.OfType<ToolStripItem>()
                                             .Where(i => i.Tag is MailListColumn or ColumnSeparatorTag)
                                             .ToList())
        {
            ctxListHeader.Items.Remove(old);
            old.Dispose();
        }

        var enabled = messageList.Columns.Select(c => c.Column).ToHashSet();
        var index = 0;
        // Adds one item per column, in enum order, at the top of the menu; each is checked if that
        // column is currently shown.
        foreach (var column in Enum.GetValues<MailListColumn>())
        {
            var item = new ToolStripMenuItem(MessageRows.ColumnName(column))
            {
                Tag = column, Checked = enabled.Contains(column)
            };
            item.Click += mnuHeaderColumn_Click;
            ctxListHeader.Items.Insert(index++, item);
        }
        // The separator gets ColumnSeparatorTag so that the next opening removes it as well.
        ctxListHeader.Items.Insert(index, new ToolStripSeparator { Tag = ColumnSeparatorTag });
        mnuHeaderGroups.Checked = messageList.ShowGroups;
    }
}
