/*
 * Reloads the message list while keeping the user's place in it. After a session check, it loads a
 * result and records the checked entries, the focused entry and the selection anchor by item id.
 * It then rebuilds the rows and entries and applies those ids to the new entries. It also clears
 * the reader when its message is gone and updates the title, empty text, footer and counts, and it
 * logs any exception and shows it in the status text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;

using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class MainWindow : Window
{
    /// <summary>Rebuilds the list; <paramref name="keepSelection"/> keeps the checked entries and the
    /// selection anchor.</summary>
    public async Task ReloadMessagesAsync(bool keepSelection = false)
    {
        if (_session == null) return;
        // The flag is cleared before loading, so it stays cleared even when the result is null or
        // loading throws.
        _messagesDirty = false;
        try
        {
            var result = await _list.LoadAsync();
            if (result == null) return;

            // Ids are taken before FillMessages replaces the entries, because the old entry
            // objects are not in the new list.
            var selected = keepSelection ? Selection.Select(i => i.Id).ToHashSet() : new HashSet<string>();
            var listHadFocus = MessageList.IsKeyboardFocusWithin;
            var focusedId = listHadFocus ? FocusedEntry()?.Item?.Id : null;
            var anchorId = keepSelection ? EntryAt(MessageList.Selection.AnchorIndex)?.Item?.Id : null;

            ListTitle.Text = result.Title;
            Func<string, string>? folderName = result.ShowFolderNames ? _tree.FolderPath : null;
            var rows = MessageRows.Build(result.Items, RowOptions(result.ShowRecipients, folderName), DateTime.Now);
            ResetCollapsedIfSortChanged();
            _mailboxBrushes = MailboxBrushes();
            FillMessages(rows.Select(row => Entry(row, result.ShowRecipients, folderName)));

            foreach (var entry in _messages.Where(m => m.Item != null && selected.Contains(m.Item.Id)))
                MessageList.SelectedItems?.Add(entry);

            var anchor = IndexOf(anchorId);
            // The anchor is set only when its id is found again in the new list.
            if (anchor >= 0)
                MessageList.Selection.AnchorIndex = anchor;
            if (listHadFocus)
                RestoreListFocus(IndexOf(focusedId));

            var shown = Reader.Shown;
            // The reader is cleared only when no loaded item has the shown message's id.
            if (shown != null && result.Items.All(i => i.Id != shown.Id))
                Reader.ClearReading();

            EmptyText.Text = result.EmptyText;
            EmptyText.IsVisible = result.Items.Count == 0;
            FooterButton.Content = result.Footer;
            // A null footer hides the button.
            FooterButton.IsVisible = result.Footer != null;
            FooterButton.IsEnabled = result.FooterClickable;
            SetMailStatus(L.T("Elemente: {0}   Ungelesen: {1}", result.Items.Count, result.Items.Count(i => !i.IsRead)));
        }
        catch (Exception ex)
        {
            Log.Error("Nachrichten laden", ex);
            StatusText.Text = L.T("Fehler beim Laden: ") + ex.Message;
        }
    }
}
