/*
 * Handles keyboard shortcuts and window closing for the compose window. Key presses are turned
 * into named actions through the shortcut map in the compose scope, then sent on to sending,
 * saving, printing, find/replace, the contact picker or the search box. Closing depends on the
 * _sending, _dirty and _closeConfirmed flags: it is refused during a send, and unsaved changes
 * bring up a save/discard/cancel dialog first.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views
{
    public partial class ComposeWindow
    {
        private void OnKeyDown(object? sender, KeyEventArgs e)
        {
            // A chord with no mapping gives an action that matches none of the branches below, so
            // the key is left unhandled.
            var action = ShortcutMap.Current.Find(KeyChords.From(e),
                ShortcutScope.Compose);
            if (action == "Compose.AddressBook")
            {
                // AddressBook-Shortcut: Empfänger aus dem Telefonbuch in das An-Feld übernehmen.
                e.Handled = true;
                // The task is started without awaiting, so the handler returns at once; send and
                // save follow the same pattern.
                _ = PickContactsAsync(ToBox);
                return;
            }
            if (action is "Compose.Send" or "Compose.SendAlt")
            {
                e.Handled = true;
                _ = SendAsync();
                return;
            }
            if (action == "Compose.Save")
            {
                e.Handled = true;
                _ = SaveDraftAsync(false);
                return;
            }
            if (action == "Compose.Print")
            {
                e.Handled = true;
                Print();
                return;
            }
            if (action is "Compose.Find" or "Compose.Replace")
            {
                e.Handled = true;
                // Both actions open the same find panel, and the flag is true only for Replace.
                OpenFind(action == "Compose.Replace");
                return;
            }
            if (action == "Compose.TellMe")
            {
                e.Handled = true;
                // "Sag mir, was du tun möchtest" blendet die Menüleiste wieder ein,
                // wenn sie minimiert ist.
                if (!RibbonPanel.IsVisible)
                {
                    SetRibbonVisible(true);
                }
                _ = TellMeBox.Focus();
                TellMeBox.SelectAll();
                return;
            }
            // Schließen beendet zuerst eine aktive Textformatübertragung.
            // Bei fokussiertem Suchfeld bleibt der Tastendruck dort.
            if (action == "Compose.Close" && !TellMeBox.IsFocused)
            {
                e.Handled = true;
                if (Editor.FormatPainterActive)
                {
                    _ = Editor.StopFormatPainterAsync();
                }
                else if (!_sending)
                {
                    // While a send is running, the key is consumed but the window stays open.
                    Close();
                }
            }
        }

        private async void OnClosing(object? sender, WindowClosingEventArgs e)
        {
            // During a send, closing is refused unless discarding was already confirmed.
            if (_sending && !_closeConfirmed)
            {
                e.Cancel = true;
                return;
            }
            if (_closeConfirmed || !_dirty)
            {
                return;
            }
            // Cancel must be set before the first await, because the handler returns to its caller
            // there and a later change would come too late.
            e.Cancel = true;
            var dialog = new DialogWindow(L.T("Neue E-Mail"),
                L.T("Möchten Sie die Änderungen an dieser Nachricht als Entwurf speichern?"),
                new[] { L.T("Ja"), L.T("Nein"), L.T("Abbrechen") });
            var choice = await dialog.ShowDialog<int>(this);
            // Index 0 is "Ja" and 1 is "Nein". "Abbrechen" (2) or any other result leaves the
            // window open, since closing was already cancelled.
            if (choice == 0)
            {
                await SaveDraftAsync(true);
            }
            else if (choice == 1)
            {
                _closeConfirmed = true;
                // Close is posted instead of called directly so it runs after this cancelled
                // closing has finished. The repeated OnClosing then passes through because
                // _closeConfirmed is set.
                Avalonia.Threading.Dispatcher.UIThread.Post(Close);
            }
        }
    }
}
