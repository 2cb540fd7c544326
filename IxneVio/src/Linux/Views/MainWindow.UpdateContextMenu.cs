/*
 * Updates the mail list's context menu to match the current selection before it is shown. Item
 * visibility, enabled state and headers come from the selected mails, the folder tree and the
 * list's correspondence state. The external-command and category submenus are filled last.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Model;
using FluentIcons.Common;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;
public partial class MainWindow : Window
{
    /// <summary>
    /// Needs a non-empty Selection, because the first mail is read without a check.
    /// </summary>
    async Task UpdateContextMenuAsync()
    {
        var mails = Selection;
        var one = mails.Count == 1;
        // Only the first mail's folder is looked up, and it decides only whether Resend is shown.
        var folder = _tree.Find(mails[0].FolderId);
        MenuJunk.Header = MailCommands.AllInJunk(mails, _tree) ? L.T("Kein Junk") : L.T("Als Junk markieren");
        MenuMarkRead.IsVisible = mails.Any(i => !i.IsRead);
        MenuMarkUnread.IsVisible = mails.Any(i => i.IsRead);
        // A null result hides the item. False shows the "show again" header, and true shows the
        // "hide" header.
        var allInboxes = _list.AllInboxesMenu(mails);
        MenuAllInboxesHide.IsVisible = allInboxes.HasValue;
        MenuAllInboxesHide.Header = allInboxes == false ? L.T("Wieder in „Alle Posteingänge“ anzeigen") : L.T("Nicht in „Alle Posteingänge“ anzeigen");
        MenuResend.IsVisible = folder?.Special == SpecialFolder.Drafts && one;
        MenuOpenReply.IsEnabled = MenuReplyAll.IsEnabled = one;
        // Forwarding stays enabled for any number of mails, while reply and single-mail actions
        // need exactly one.
        MenuOpenForward.IsEnabled = MenuForwardAttachment.IsEnabled = true;
        MenuSalutation.IsEnabled = MenuCreateContact.IsEnabled = MenuCreateEvent.IsEnabled = MenuCreateRule.IsEnabled = one;
        MenuPrint.IsEnabled = MenuSaveAs.IsEnabled = one;
        // These items are visible if any selected mail has a partner, but Change Default works
        // only for a single mail.
        MenuChangeDefault.IsVisible = MenuMoveDefault.IsVisible = mails.Any(i => Partner(i) != null);
        MenuChangeDefault.IsEnabled = one;
        var partner = one ? Partner(mails[0]) : null;
        MenuShowTopic.IsVisible = MenuShowContact.IsVisible = partner != null;
        MenuShowAll.IsVisible = _list.Correspondence != null;
        // The separator is visible whenever at least one correspondence item below it is visible.
        CorrespondenceSeparator.IsVisible = partner != null || _list.Correspondence != null;
        if (partner != null)
        {
            var partnerName = PartnerName(partner);
            MenuShowTopic.Header = L.T("Korrespondenz mit {0} zu diesem Thema", partnerName);
            MenuShowContact.Header = L.T("Alle Mails mit {0}", partnerName);
            // Ohne Thema-Kennzeichnung gibt es nichts zu "nur dieses Thema" zu filtern.
            MenuShowTopic.IsEnabled = MessageRenderer.TopicOf(mails[0].Subject).Length > 0 || mails[0].ConversationKey.Length > 0;
        }
        FillExternalCommandsMenu(mails);
        // This is the only awaited step, so every menu state above is already set before it
        // yields.
        await FillCategoryMenuAsync(mails);
    }
}
