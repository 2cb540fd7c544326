/*
 * Provides the command side of the contacts view: small control factories for the detail card, the
 * enabling of ribbon buttons and menu entries from the current selection, the row context menu,
 * folder creation, renaming and deletion, drag and drop of contacts onto the folder tree, and the
 * actions on selected contacts. Most actions read the shared Selected list or CurrentFolder,
 * return early when _session is null, call a Session service and then reload the view. Failures
 * from those calls are reported through Dialogs.ErrorAsync rather than thrown. A drag stores the
 * selection in _dragged once the pointer has moved far enough, and the drop handler on FolderList
 * takes that stored list, clears it and moves or copies the contacts into the folder under the
 * pointer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using L = WelnoTix.Localization.L;

namespace WelnoTix.MailClient.IxneVio.Linux.Views
{
    /// <summary>
    /// Kontakte – das Schwestermodul von „Mail" (so wie Outlook im Original jedes Modul mit
    /// eigener Multifunktionsleiste hat). Links der Kontaktordner-Baum, rechts entweder die
    /// Liste der Kontakte (Tabelle) oder die Detailkarte des gewählten Kontakts.
    /// </summary>
    public partial class ContactsView : UserControl, IModuleView
    {
        /// <summary>
        /// Detail-card value as selectable, wrapping text with a small top margin, so values can be
        /// marked and copied.
        /// </summary>
        static Control Text(string text) => new SelectableTextBlock {
            Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0)
        };

        /// <summary>
        /// Detail-card link in the accent colour; clicking hands the target string unchanged to
        /// Shell.Open.
        /// </summary>
        static Control Link(string text, string target)
        {
            var b = new HyperlinkButton { Content = text, Padding = new Thickness(0, 4),
                Foreground = AppTheme.Brush("Accent") };
            b.Click += (_, _) => Shell.Open(target);
            return b;
        }

        /// <summary>Kontaktadresse als „Profil"-Aktion – Klick auf die Adresse öffnet eine neue
        /// E-Mail an sie (im Original: „Neue E-Mail-Nachricht senden").</summary>
        Control MailLink(AddressInfo address)
        {
            var b = new HyperlinkButton { Content = address.Address, Padding = new Thickness(0, 4),
                Foreground = AppTheme.Brush("Accent") };
            // The address becomes the only recipient of the new message.
            b.Click += (_, _) => ComposeWindow.NewAsync(Owner, Session, new[] { address });
            return b;
        }

        void UpdateButtons()
        {
            // Every selection-dependent command needs at least one selected entry.
            bool any = Selected.Count > 0;
            OpenButton.IsEnabled = any;
            DeleteButton.IsEnabled = any;
            MailButton.IsEnabled = any;
            MeetingButton.IsEnabled = any;
            MoveButton.IsEnabled = any;
            CopyButton.IsEnabled = any;
            CategorizeButton.IsEnabled = any;
            // Export depends on the loaded entries, not on the selection, so it stays enabled with
            // nothing selected as long as the list is not empty.
            ExportButton.IsEnabled = _entries.Count > 0;
            // The QR code needs exactly one ordinary contact: a single group, or two contacts,
            // disables it.
            QrCodeButton.IsEnabled = Selected is { Count: 1 } s && s[0] is { IsGroup: false };
        }

        /// <summary>Rechtsklick-Menü der Kontaktzeile (im Original das Outlook-Kontextmenü:
        /// Öffnen, diverse Wiedervorlage-/Nachrichten-Aktionen, hier die umgesetzten).</summary>
        ContextMenu BuildContextMenu()
        {
            // The items are created once per menu; only their enabled state and the category
            // submenu are refreshed in the Opening handler below.
            var menu = new ContextMenu();

            var open = new MenuItem { Header = L.T("Öffnen") };
            open.Click += (_, _) => OpenSelectedAsync();

            var mail = new MenuItem { Header = L.T("E-Mail senden") };
            mail.Click += (_, _) => MailSelectedAsync();

            var categorize = new MenuItem { Header = L.T("Kategorisieren") };
            // Placeholder that stays visible until the Opening handler replaces it with the real
            // category entries.
            categorize.Items.Add(new MenuItem { Header = L.T("(keine Kategorien)"), IsEnabled = false });

            var vcard = new MenuItem { Header = L.T("Als vCard speichern …") };
            vcard.Click += async (_, _) => await ExportAsync();

            var qr = new MenuItem { Header = L.T("Als QR-Code anzeigen …") };
            qr.Click += (_, _) => ShowQrAsync();

            // The gesture is shown as shortcut text next to the entry.
            var copy = new MenuItem { Header = L.T("Kopieren"), InputGesture = new KeyGesture(Key.C, PlatformKeys.Command) };
            copy.Click += (_, _) => CopySelectedAsync();

            var delete = new MenuItem { Header = L.T("Löschen"), InputGesture = new KeyGesture(Key.Delete) };
            delete.Click += (_, _) => DeleteSelectedAsync();

            menu.Items.Add(open);
            menu.Items.Add(mail);
            menu.Items.Add(new Separator());
            menu.Items.Add(categorize);
            menu.Items.Add(vcard);
            menu.Items.Add(qr);
            menu.Items.Add(copy);
            menu.Items.Add(new Separator());
            menu.Items.Add(delete);

            // Cancel must be set before the first await, because the async handler returns to the
            // caller at that point and the menu is then shown; with an empty selection no menu
            // appears at all.
            menu.Opening += async (_, e) =>
            {
                var sel = Selected;
                if (sel.Count == 0)
                {
                    e.Cancel = true;
                    return;
                }
                // Mail is enabled only when the selection yields at least one recipient address.
                mail.IsEnabled = ContactRules.Recipients(sel).Count > 0;
                qr.IsEnabled = sel is { Count: 1 } s && s[0] is { IsGroup: false };

                // The category entries are built as a flyout and moved into the submenu. They are
                // taken out of the flyout first because an Avalonia control can belong to only one
                // parent. Since this runs after an await, the submenu can still show the
                // placeholder for a moment after the menu opens.
                var flyout = await CategoryFlyoutAsync();
                var items = flyout.Items.ToList();
                flyout.Items.Clear();
                categorize.Items.Clear();
                foreach (var i in items)
                    categorize.Items.Add(i);
            };

            return menu;
        }

        // ------------------------------------------------------------ Ordnerbefehle
        void UpdateFolderCommands()
        {
            var folder = CurrentFolder;
            // Rename and delete are allowed only for a folder that is not the default folder. The
            // default is determined among the folders of the same account, so each account keeps
            // its own default.
            bool custom = folder != null && !ContactRules.IsDefaultFolder(folder,
                _contactFolders.Where(f => f.AccountId == folder.AccountId));
            MenuRenameFolder.IsEnabled = custom;
            MenuDeleteFolder.IsEnabled = custom;
            MenuFolderSelected.IsEnabled = folder != null;
            // The check mark mirrors the folder's visibility flag and is cleared when no folder is
            // current.
            MenuFolderSelected.IsChecked = folder?.IsVisible ?? false;
        }

        void ShowFolderButtonMenu()
        {
            // Refreshes the ribbon menu items first, because the rename and delete entries below
            // copy their enabled state from them. A new flyout is built on every call.
            UpdateFolderCommands();
            var menu = new MenuFlyout();

            var newFolder = new MenuItem { Header = L.T("Neuer Ordner …") };
            newFolder.Click += async (_, _) => await NewFolderAsync();
            var rename = new MenuItem { Header = L.T("Ordner umbenennen …"), IsEnabled = MenuRenameFolder.IsEnabled };
            rename.Click += async (_, _) => await RenameFolderAsync();
            var delete = new MenuItem { Header = L.T("Ordner löschen"), IsEnabled = MenuDeleteFolder.IsEnabled };
            delete.Click += async (_, _) => await DeleteFolderAsync();

            menu.Items.Add(newFolder);
            menu.Items.Add(rename);
            menu.Items.Add(delete);
            menu.ShowAt(FolderButton);
        }

        bool IsDefault(FolderItem folder)
            => ContactRules.IsDefaultFolder(folder, _contactFolders.Where(f => f.AccountId == folder.AccountId));

        // ------------------------------------------------------------ Ordner anlegen/umbenennen/löschen

        async Task<MailAccount?> AccountForNewFolderAsync()
        {
            // Prefers the account of the current folder. Without one, a selected account header in
            // the tree supplies the id: its key minus the first two characters.
            string? wanted = CurrentFolder?.AccountId;
            if (wanted == null && FolderList.SelectedItem is PimFolderEntry c && c.IsHeader)
                wanted = c.Key[2..];
            var account = _accounts.FirstOrDefault(a => a.Id == wanted);
            // Only IMAP and POP3 accounts receive the new folder here. Any other kind, or no
            // matching account (for instance when wanted is null), falls back to the local
            // account.
            if (account is { Kind: AccountKind.Imap or AccountKind.Pop3 })
                return account;
            return await Session.Accounts.GetLocalAccountAsync();
        }

        async Task NewFolderAsync()
        {
            if (_session == null)
                return;
            try
            {
                var account = await AccountForNewFolderAsync();
                // The entered name is trimmed, so input made only of spaces counts as empty below;
                // a cancelled dialog also yields null.
                string? name = (await Dialogs.InputAsync(Owner, L.T("Neuer Kontaktordner"),
                    L.T("Name des neuen Kontaktordners in „{0}“:", account.DisplayName), ""))?.Trim();
                if (string.IsNullOrEmpty(name))
                    return;
                var created = await Session.Mail.CreateFolderAsync(account, null, name, FolderKind.Contacts);
                // The key is set before ReloadAsync runs, so the reload sees the new folder's id.
                _selectedKey = created.Id;
                await ReloadAsync();
            }
            catch (Exception ex)
            {
                await Dialogs.ErrorAsync(Owner, L.T("Ordner anlegen"), ex);
            }
        }

        async Task RenameFolderAsync()
        {
            var folder = CurrentFolder;
            if (_session == null || folder == null)
                return;
            // Checked again here as well as through the disabled menu entries; the default folder
            // is never renamed by this method.
            if (IsDefault(folder))
            {
                await Dialogs.InfoAsync(Owner, L.T("Ordner umbenennen"), L.T("Der Standard-Kontaktordner kann nicht umbenannt werden."));
                return;
            }
            try
            {
                string? name = (await Dialogs.InputAsync(Owner, L.T("Ordner umbenennen"),
                    L.T("Neuer Name des Ordners:"), folder.Name))?.Trim();
                // An unchanged or empty name ends the method without a service call.
                if (string.IsNullOrEmpty(name) || name == folder.Name)
                    return;
                await Session.Mail.RenameFolderAsync(folder, name);
                await ReloadAsync();
            }
            catch (Exception ex)
            {
                await Dialogs.ErrorAsync(Owner, L.T("Ordner umbenennen"), ex);
            }
        }

        async Task DeleteFolderAsync()
        {
            var folder = CurrentFolder;
            if (_session == null || folder == null)
                return;
            if (IsDefault(folder))
            {
                await Dialogs.InfoAsync(Owner, L.T("Ordner löschen"), L.T("Der Standard-Kontaktordner kann nicht gelöscht werden."));
                return;
            }
            // Deletion removes the folder together with its contacts, so it requires explicit
            // confirmation.
            if (!await Dialogs.ConfirmAsync(Owner, L.T("Ordner löschen"),
                    L.T("Den Ordner „{0}“ und alle darin enthaltenen Kontakte löschen?", folder.Name)))
                return;
            try
            {
                await Session.Mail.DeleteFolderAsync(folder);
                // The stored key is cleared because the deleted folder's id no longer exists.
                _selectedKey = string.Empty;
                await ReloadAsync();
            }
            catch (Exception ex)
            {
                await Dialogs.ErrorAsync(Owner, L.T("Ordner löschen"), ex);
            }
        }

        // ------------------------------------------------------------ Drag & Drop:
        // Kontakte lassen sich aus der Liste auf einen Ordner im Ordnerbaum ziehen
        // (verschieben); mit gedrückter Strg-Taste werden sie kopiert.
        // Die gezogenen Kontakte werden beim Start des Ziehens gemerkt und beim Ablegen übernommen.
        void SetUpDrag(ListBox list)
        {
            // The final argument true makes the handler run even for events that list items have
            // already handled; otherwise presses on items could be missed.
            list.AddHandler(InputElement.PointerPressedEvent, (_, e) =>
            {
                // Only a left-button press arms a drag; any other button resets it. The position
                // is recorded in every case.
                _dragStart = e.GetCurrentPoint(list).Properties.IsLeftButtonPressed ? e : null;
                _dragOrigin = e.GetPosition(list);
            }, RoutingStrategies.Tunnel | RoutingStrategies.Bubble, true);
            // Releasing the button disarms the drag, so a later move without a press starts
            // nothing.
            list.AddHandler(InputElement.PointerReleasedEvent, (_, _) => _dragStart = null,
                RoutingStrategies.Tunnel | RoutingStrategies.Bubble, true);
            list.AddHandler(InputElement.PointerMovedEvent, async (_, e) =>
            {
                var pressed = _dragStart;
                if (pressed == null || !e.GetCurrentPoint(list).Properties.IsLeftButtonPressed)
                    return;
                var delta = e.GetPosition(list) - _dragOrigin;
                // A move counts as a drag once either axis reaches 8 pixels: (5, 3) is still a
                // click, (9, 0) starts dragging.
                if (Math.Abs(delta.X) < 8 && Math.Abs(delta.Y) < 8)
                    return;             // kleine Verschiebung = Anklick, kein Ziehen
                // Disarmed immediately, so one press starts at most one drag operation.
                _dragStart = null;
                // The selection is captured at drag start; the drop handler uses this list, not
                // the ids in the data package.
                _dragged = Selected;
                if (_dragged.Count == 0)
                    return;
                // Ein Druck auf den Rollbalken startet kein Ziehen.
                if (pressed.Source is Visual from
                    && from.FindAncestorOfType<ScrollBar>(true) != null)
                    return;
                // The package carries the contact ids joined by newlines under DragFormat; the
                // drop side checks for this format.
                var data = new DataTransfer();
                data.Add(DataTransferItem.Create(DragFormat,
                    string.Join("\n", _dragged.Select(c => c.Id))));
                try
                {
                    // The original press event is passed as the trigger, and both move and copy
                    // are offered to the target.
                    await DragDrop.DoDragDropAsync(pressed, data, DragDropEffects.Move | DragDropEffects.Copy);
                }
                catch (Exception ex)
                {
                    // Drag failures are only logged; no dialog is shown.
                    Log.Error("Kontakte ziehen", ex);
                }
            }, RoutingStrategies.Tunnel | RoutingStrategies.Bubble, true);
        }

        void SetUpDrop()
        {
            DragDrop.SetAllowDrop(FolderList, true);
            FolderList.AddHandler(DragDrop.DragOverEvent, (_, e) =>
            {
                // Holding Control gives Copy, otherwise Move. A package without DragFormat, or a
                // pointer that is not over a folder entry, gives None and blocks the drop.
                e.DragEffects = e.DataTransfer.Contains(DragFormat) && DropTarget(e) != null
                    ? e.KeyModifiers.HasFlag(KeyModifiers.Control) ? DragDropEffects.Copy : DragDropEffects.Move
                    : DragDropEffects.None;
                e.Handled = true;
            }, RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
            FolderList.AddHandler(DragDrop.DropEvent, async (_, e) =>
            {
                var target = DropTarget(e);
                if (target == null || !e.DataTransfer.Contains(DragFormat))
                    return;
                e.Handled = true;
                // The dragged list is taken and reset before awaiting, so a later drop cannot
                // reuse the same contacts.
                var dragged = _dragged.ToList();
                _dragged = new List<ContactItem>();
                // The Control state at the moment of the drop decides between copy and move,
                // matching the effect shown during DragOver.
                await MoveOrCopyAsync(dragged, target, e.KeyModifiers.HasFlag(KeyModifiers.Control));
            }, RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
        }

        /// <summary>Der Zielordner des Ablegens – der Ordner des Baumeintrags unter dem Zeiger.
        /// Einträge ohne Ordner (etwa Kontenüberschriften) sind kein Ziel.</summary>
        static FolderItem? DropTarget(DragEventArgs e)
        {
            // The search starts at the event source itself (true) and walks up to the enclosing
            // tree item, whose data context supplies the folder.
            return (e.Source as Visual)?.FindAncestorOfType<TreeViewItem>(true)?.DataContext
                is PimFolderEntry fc ? fc.Folder : null;
        }

        /// <summary>Der Ordner, in den neue Kontakte angelegt oder kopiert werden: der gerade
        /// gewählte, sonst der Standard-Kontaktordner. Fehlt auch der, gibt es einen Hinweis.</summary>
        async Task<FolderItem?> TargetFolderAsync()
        {
            // The default contacts folder is queried only when no folder is current.
            var folder = CurrentFolder
                         ?? await Session.Items.GetDefaultFolderAsync(FolderKind.Contacts);
            if (folder == null)
                await Dialogs.InfoAsync(Owner, L.T("Kontakte"), L.T("Es ist kein Kontaktordner vorhanden."));
            return folder;
        }

        // ------------------------------------------------------------ Aktionen

        async Task NewContactAsync()
        {
            if (_session == null)
                return;
            try
            {
                var folder = await TargetFolderAsync();
                if (folder == null)
                    return;
                // The new contact is prefilled only with the target folder and account ids and
                // opened in its window in new mode.
                new ContactWindow(Session, new ContactItem
                {
                    FolderId = folder.Id, AccountId = folder.AccountId
                }, isNew: true).Show(Owner);
            }
            catch (Exception ex)
            {
                await Dialogs.ErrorAsync(Owner, L.T("Neuer Kontakt"), ex);
            }
        }

        async Task NewGroupAsync()
        {
            if (_session == null)
                return;
            try
            {
                var folder = await TargetFolderAsync();
                if (folder == null)
                    return;
                // Same as a new contact, but marked as a group and opened in the group window.
                new ContactGroupWindow(Session, new ContactItem
                {
                    FolderId = folder.Id, AccountId = folder.AccountId, IsGroup = true
                }, isNew: true).Show(Owner);
            }
            catch (Exception ex)
            {
                await Dialogs.ErrorAsync(Owner, L.T("Neue Kontaktgruppe"), ex);
            }
        }

        /// <summary>Ausgewählte Kontakte in eigenen Fenstern öffnen.</summary>
        async Task OpenSelectedAsync()
        {
            var selected = Selected;
            if (selected.Count == 0)
                return;
            // More than ten entries need confirmation: eleven selected contacts ask first, ten
            // open at once.
            if (selected.Count > 10
                && !await Dialogs.ConfirmAsync(Owner, L.T("Öffnen"),
                    L.T("{0} Kontakte öffnen?", selected.Count)))
                return;
            // Each entry gets its own window, group or contact, depending on IsGroup.
            foreach (var c in selected)
                if (c.IsGroup)
                    ContactGroupWindow.ShowExisting(Owner, Session, c);
                else
                    ContactWindow.ShowExisting(Owner, Session, c);
        }

        async Task DeleteSelectedAsync()
        {
            var selected = Selected;
            if (selected.Count == 0)
                return;
            // A single contact is named by its FileAs value; several are counted.
            string question = selected.Count == 1
                ? L.T("„{0}“ löschen?", selected[0].FileAs)
                : L.T("{0} Kontakte löschen?", selected.Count);
            if (!await Dialogs.ConfirmAsync(Owner, L.T("Löschen"), question))
                return;
            try
            {
                // Contacts are deleted one after another. If one deletion throws, the remaining
                // ones are skipped, earlier deletions stay, and the list is not reloaded before
                // the error dialog.
                foreach (var c in selected)
                    await Session.Items.DeleteContactAsync(c);
                // After deleting, the list is reloaded without keeping the selection.
                await LoadContactsAsync(keepSelection: false);
            }
            catch (Exception ex)
            {
                await Dialogs.ErrorAsync(Owner, L.T("Kontakte löschen"), ex);
            }
        }

        /// <summary>Empfängeradressen der Auswahl; ohne Adressen ein Hinweis und <c>null</c>.</summary>
        async Task<List<AddressInfo>?> RecipientsOfSelectionAsync()
        {
            // When the selection yields no addresses, the user gets a notice and the caller
            // receives null instead of an empty list.
            var recipients = ContactRules.Recipients(Selected);
            if (recipients.Count > 0)
                return recipients;
            await Dialogs.InfoAsync(Owner, L.T("E-Mail senden"),
                L.T("Die ausgewählten Kontakte haben keine E-Mail-Adresse."));
            return null;
        }

        async Task MailSelectedAsync()
        {
            var recipients = await RecipientsOfSelectionAsync();
            // A null result means the notice has already been shown, so the method simply ends.
            if (recipients == null)
                return;
            try
            {
                await ComposeWindow.NewAsync(Owner, Session, recipients);
            }
            catch (Exception ex)
            {
                await Dialogs.ErrorAsync(Owner, L.T("E-Mail senden"), ex);
            }
        }
    }
}
