/*
 * Builds the compose window's attachment bar and runs its send, draft and export actions. Tiles
 * are rebuilt from _attachments, leaving out inline entries, and each tile's menu opens, copies,
 * saves or removes one attachment. Sending runs ValidateAsync, then BuildDraftAsync, then looks up
 * the sending account, and only then hands the draft to ComposeLogic on a worker thread. The
 * _sending flag guards against a second send, _dirty tracks unsaved edits once _ready is set, and
 * _closeConfirmed is set just before every programmatic Close().
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using WelnoTix.Licensing.Client;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class ComposeWindow
{
    void ShowAttachments()
    {
        // Rebuilds the whole bar on every call, so after a removal the tiles always match
        // _attachments again.
        AttachmentPanel.Children.Clear();
        foreach (var attachment in _attachments.Where(a => !a.IsInline))
        {
            var tile = new Button
            {
                Classes = { "ribbonsmall" },
                Margin = new Thickness(0, 2, 8, 2),
                Padding = new Thickness(8, 4),
                MinWidth = 180,
                MaxWidth = 280,
                Background = AppTheme.Brush("Background"),
                BorderBrush = AppTheme.Brush("Border"),
                Content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    Children =
                    {
                        new FluentIcons.Avalonia.SymbolIcon
                            { Symbol = FluentIcons.Common.Symbol.Document, FontSize = 20 },
                        new StackPanel
                        {
                            Children =
                            {
                                new TextBlock
                                {
                                    Text = attachment.FileName,
                                    TextTrimming = TextTrimming.CharacterEllipsis,
                                    MaxWidth = 220
                                },
                                new TextBlock
                                {
                                    Text = AttachmentFiles.FormatSize(attachment.Content.Length),
                                    FontSize = 11,
                                    Opacity = 0.7
                                }
                            }
                        }
                    }
                }
            };
            // The tooltip reads the open mode when the tile is built, but the click handlers below
            // read it again at event time.
            ToolTip.SetTip(tile, _options.AttachmentOpen == AttachmentOpenMode.SingleClick
                ? L.T("Klick öffnet; Rechtsklick für weitere Befehle")
                : L.T("Doppelklick öffnet; Rechtsklick für weitere Befehle"));

            var open = new MenuItem { Header = L.T("Öffnen") };
            open.Click += async (_, _) => await OpenAttachmentAsync(attachment);
            var saveAs = new MenuItem { Header = L.T("Speichern unter...") };
            saveAs.Click += async (_, _) => await SaveAttachmentAsync(attachment);
            var copy = new MenuItem { Header = L.T("Kopieren") };
            copy.Click += async (_, _) => await CopyAttachmentAsync(attachment);
            var Delete = new MenuItem { Header = L.T("Entfernen") };
            // Removing an attachment rebuilds the bar and marks the draft dirty so the change
            // counts as unsaved.
            Delete.Click += (_, _) =>
            {
                _attachments.Remove(attachment);
                ShowAttachments();
                MarkDirty();
            };
            // Menu order is Open, Copy, Save as, a separator, then Remove.
            tile.ContextMenu = new ContextMenu { Items = { open, copy, saveAs, new Separator(), Delete } };
            tile.DoubleTapped += async (_, _) =>
            {
                if (_options.AttachmentOpen != AttachmentOpenMode.SingleClick)
                    await OpenAttachmentAsync(attachment);
            };
            // In single-click mode a click opens the file. In any other mode a click shows the
            // context menu, and only a double tap opens the file.
            tile.Click += async (_, _) =>
            {
                if (_options.AttachmentOpen == AttachmentOpenMode.SingleClick)
                    await OpenAttachmentAsync(attachment);
                else
                    tile.ContextMenu!.Open(tile);
            };
            AttachmentPanel.Children.Add(tile);
        }

        // Hides the bar when no non-inline attachment produced a tile, and refreshes the status
        // line, whose attachment count depends on the same list.
        AttachmentBar.IsVisible = AttachmentPanel.Children.Count > 0;
        UpdateStatus();
    }

    async Task OpenAttachmentAsync(ComposeAttachment attachment)
    {
        // Files that AttachmentFiles.IsDangerous flags need an explicit confirmation, and
        // cancelling returns before anything is written to disk.
        if (AttachmentFiles.IsDangerous(attachment.FileName))
        {
            var confirmed = await Dialogs.ConfirmAsync(
                this,
                L.T("Anlage öffnen"),
                L.T("Die Anlage \"{0}\" kann Programme ausführen und Ihrem Computer schaden. Trotzdem öffnen?", attachment.FileName));
            if (!confirmed) return;
        }

        try
        {
            // Opens a temporary copy written from the in-memory bytes, not the attachment itself.
            Shell.Open(AttachmentFiles.WriteTemp(attachment.FileName, attachment.Content));
        }
        catch (Exception e)
        {
            await Dialogs.ErrorAsync(this, L.T("Anlage öffnen"), e);
        }
    }

    async Task CopyAttachmentAsync(ComposeAttachment attachment)
    {
        try
        {
            // Without a clipboard, or when the temporary file cannot be resolved to a storage
            // item, the method returns with no message.
            if (Clipboard is null) return;
            var path = AttachmentFiles.WriteTemp(attachment.FileName, attachment.Content);
            var file = await StorageProvider.TryGetFileFromPathAsync(new Uri(path));
            if (file is null) return;
            var data = new DataTransfer();
            // The clipboard receives a file reference to the temporary copy rather than the raw
            // bytes.
            data.Add(DataTransferItem.CreateFile(file));
            await Clipboard.SetDataAsync(data);
        }
        catch (Exception e)
        {
            await Dialogs.ErrorAsync(this, L.T("Anlage kopieren"), e);
        }
    }

    async Task SaveAttachmentAsync(ComposeAttachment attachment)
    {
        // The picker runs outside the try, so cancelling (a null file) ends the method quietly.
        var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            SuggestedFileName = attachment.FileName,
            Title = L.T("Anlage speichern")
        });
        if (file is null) return;

        try
        {
            await using var stream = await AttachmentSave.OpenAsync(this, file, attachment.FileName, L.T("Anlage speichern"));
            // AttachmentSave.OpenAsync may return null, in which case nothing is written. The
            // await using disposes the stream after the write.
            if (stream is not null) await stream.WriteAsync(attachment.Content);
        }
        catch (Exception e)
        {
            await Dialogs.ErrorAsync(this, L.T("Anlage speichern"), e);
        }
    }

    async Task<ComposeDraft> BuildDraftAsync()
    {
        // Inline entries are left out of the draft's attachment list. This list is passed to
        // InlineImages.Extract and then stored in the draft, so both see the same instance.
        var attachments = _attachments.Where(a => !a.IsInline).ToList();
        // Plain-text mode sends the editor text as is. HTML mode wraps the editor HTML with
        // _baseFont before inline images are extracted.
        var body = Editor.PlainTextMode
            ? await Editor.GetPlainTextAsync()
            : InlineImages.Extract(ComposeFormatting.WrapDocument(await Editor.GetMailHtmlAsync(640), _baseFont), attachments);

        return new ComposeDraft
        {
            From = From ?? new AddressInfo(),
            To = ToBox.Recipients,
            Cc = CcBox.Recipients,
            Bcc = BccBox.Recipients,
            Subject = SubjectBox.Text ?? string.Empty,
            Body = body,
            ReplyTo = _replyTo,
            Importance = _importance,
            RequestReadReceipt = _readReceipt,
            RequestDeliveryReceipt = _deliveryReceipt,
            Attachments = attachments
        };
    }

    /// <summary>Prüft die Eingaben, ehe die Nachricht in den Postausgang gelegt wird.</summary>
    async Task<bool> ValidateAsync()
    {
        if (From is null)
        {
            await Dialogs.InfoAsync(this, L.T("Senden"), L.T("Bitte eine Absenderadresse angeben."));
            FromBox.Focus();
            return false;
        }

        var recipientCount = ToBox.Recipients.Count + CcBox.Recipients.Count + BccBox.Recipients.Count;
        // Leftover typed text is checked before the recipient count. Unresolved input is therefore
        // reported even when no recipient exists yet.
        var pendingBox = new[] { ToBox, CcBox, BccBox }.FirstOrDefault(b => b.PendingText.Length > 0);
        if (pendingBox is not null)
        {
            await Dialogs.InfoAsync(this, L.T("Senden"),
                L.T("„{0}“ ist weder ein Kontakt noch eine gültige E-Mail-Adresse.", pendingBox.PendingText));
            pendingBox.FocusInput();
            return false;
        }
        if (recipientCount == 0)
        {
            await Dialogs.InfoAsync(this, L.T("Senden"), L.T("Bitte mindestens einen Empfänger angeben."));
            ToBox.FocusInput();
            return false;
        }
        // Malformed addresses, a missing subject, an empty body, unfilled variables and a large
        // total size only warn. The user can confirm each one and send anyway.
        if ((ToBox.Items.Concat(CcBox.Items).Concat(BccBox.Items)).Any(a => !RecipientBox.IsValid(a.Address))
            && !await Dialogs.ConfirmAsync(this, L.T("Senden"),
                L.T("Mindestens eine Adresse ist formal ungültig (rot markiert). Trotzdem senden?")))
            return false;

        if ((SubjectBox.Text ?? string.Empty).Trim().Length == 0
            && !await Dialogs.ConfirmAsync(this, L.T("Senden"),
                L.T("Die Nachricht hat keinen Betreff. Trotzdem senden?")))
        {
            SubjectBox.Focus();
            return false;
        }

        var plain = await Editor.GetPlainTextAsync();
        // All() is true for an empty list, so a blank body with no attachments, or only inline
        // ones, counts as empty.
        if (string.IsNullOrWhiteSpace(plain) && _attachments.All(a => a.IsInline)
            && !await Dialogs.ConfirmAsync(this, L.T("Senden"), L.T("Die Nachricht ist leer. Trotzdem senden?")))
        {
            Editor.FocusEditor();
            return false;
        }

        // Both the subject and the plain-text body are searched for unfilled variables and blocks.
        var (missingVars, missingBlocks) = TemplateVariables.FindMissing(new[] { SubjectBox.Text, plain });
        if (missingVars.Count + missingBlocks.Count > 0)
        {
            var names = missingVars.Concat(missingBlocks.Select(b => b.Name));
            if (!await Dialogs.ConfirmAsync(this, L.T("Senden"),
                    L.T("Diese Variablen sind noch nicht belegt:{0}{1}", Environment.NewLine, string.Join(", ", names)) +
                    L.T("{0}{1}Trotzdem senden?", Environment.NewLine, Environment.NewLine)))
                return false;
        }

        // The sum covers inline attachments too. The limit is 20 × 1024 × 1024 = 20,971,520 bytes,
        // so 21,000,000 bytes triggers the warning.
        var totalSize = _attachments.Sum(a => (long)a.Content.Length);
        if (totalSize > 20L * 1024 * 1024 && !await Dialogs.ConfirmAsync(this, L.T("Senden"),
            L.T("Die Anhänge sind zusammen {0} groß. ", AttachmentFiles.FormatSize(totalSize)) +
            L.T("Viele Mailserver lehnen solche Nachrichten ab. Trotzdem senden?")))
            return false;

        return true;
    }

    async Task SendAsync()
    {
        // _sending blocks a second send started while the first is still running, for example by a
        // shortcut, which does not pass through the disabled buttons. It is set before the first
        // await and reset on every early return.
        if (_sending) return;
        _sending = true;
        if (!await ValidateAsync()) { _sending = false; return; }

        var draft = await BuildDraftAsync();

        // The account is chosen by the sender address of the built draft. Without one the send
        // stops before any buttons are disabled.
        var account = ComposeLogic.SendingAccount(_accounts, draft.From.Address);
        if (account is null)
        {
            await Dialogs.InfoAsync(this, L.T("Senden"),
                L.T("Es ist kein E-Mail-Konto zum Senden eingerichtet. Bitte unter „Konten …“ ein Konto hinzufügen."));
            _sending = false;
            return;
        }

        // From here SetSending owns the flag and the button states.
        SetSending(true);
        try
        {
            // Task.Run keeps the send work off the UI thread. The address book only counts usage
            // for recipients once the send has not thrown.
            await Task.Run(() => ComposeLogic.SendAsync(Session, account, draft, _context));
            _addressBook?.CountUsage(draft.To.Concat(draft.Cc).Concat(draft.Bcc));
            _closeConfirmed = true;
            Close();
        }
        catch (Exception ex)
        {
            // On failure the buttons are enabled again and _sending is cleared, so the user can
            // retry.
            SetSending(false);
            await Dialogs.ErrorAsync(this, L.T("Die Nachricht konnte nicht in den Postausgang gelegt werden:"), ex);
        }
    }

    /// <summary>Sperrt die Senden-Schaltflächen, solange der Versand läuft.</summary>
    void SetSending(bool sending)
    {
        _sending = sending;
        SendButton.IsEnabled = !sending;
        SaveButton.IsEnabled = !sending;
        BarSendButton.IsEnabled = !sending;
        BarSaveButton.IsEnabled = !sending;
        SendProgress.IsVisible = sending;
        // The status text is set only when sending starts. Clearing the flag leaves the text in
        // place.
        if (sending) StatusText.Text = L.T("Nachricht wird gesendet...");
    }

    async Task<bool> SaveDraftAsync(bool close)
    {
        ComposeDraft draft;
        try
        {
            // Building and saving share one try, so a failure in either shows the same error and
            // returns false.
            draft = await BuildDraftAsync();
            await Task.Run(() => ComposeLogic.SaveDraftAsync(Session, _accounts, draft, _context));
            // _dirty is cleared only after the save has succeeded.
            _dirty = false;
            StatusText.Text = L.T("Entwurf gespeichert um {0:HH:mm}.", DateTime.Now);
            if (close)
            {
                _closeConfirmed = true;
                Close();
            }
            return true;
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Entwurf speichern"), ex);
            return false;
        }
    }

    async Task SaveAsEmlAsync()
    {
        try
        {
            var draft = await BuildDraftAsync();

            var account = ComposeLogic.SendingAccount(_accounts, draft.From.Address);
            // With a matching account the MIME message comes from ComposeLogic.BuildMime. Without
            // one the draft builds its own message.
            var message = account is not null
                ? ComposeLogic.BuildMime(draft, account, _context)
                : draft.Build();

            // An empty subject falls back to the localized word for message before SafeFileName
            // runs, then ".eml" is appended.
            var suggested = ComposeLogic.SafeFileName(draft.Subject.Length > 0 ? draft.Subject : L.T("Nachricht")) + ".eml";
            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = L.T("Nachricht speichern"),
                SuggestedFileName = suggested,
                DefaultExtension = "eml",
                FileTypeChoices = [new FilePickerFileType(L.T("E-Mail-Datei (*.eml)")) { Patterns = ["*.eml"] }]
            });
            // The message is built before the picker opens, so cancelling the picker discards it
            // without an error.
            if (file is null) return;

            await using var stream = await file.OpenWriteAsync();
            await message.WriteToAsync(stream);
            StatusText.Text = L.T("Gespeichert: {0}", file.Name);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Speichern"), ex);
        }
    }

    void MarkDirty()
    {
        // Edits that happen before _ready is set, such as filling the window's initial fields,
        // never mark the draft dirty.
        if (_ready) _dirty = true;
    }

    void UpdateTitle()
    {
        var subject = (SubjectBox.Text ?? string.Empty).Trim();
        // A subject of only spaces counts as empty and gives the default title.
        Title = subject.Length == 0 ? L.T("Neue E-Mail") : subject;
    }

    void UpdateStatus()
    {
        var parts = new List<string>
        {
            Editor.PlainTextMode ? L.T("Nur Text") : "HTML",
            FromAccount?.Kind switch
            {
                null => string.Empty,
                AccountKind.Microsoft365 => "Microsoft Graph",
                AccountKind.Local => L.T("Lokal"),
                _ => "SMTP"
            }
        };
        if (_importance != Importance.Normal)
            parts.Add(_importance == Importance.High ? L.T("Priorität hoch") : L.T("Priorität niedrig"));
        if (_readReceipt) parts.Add(L.T("Lesebestätigung"));
        if (_deliveryReceipt) parts.Add(L.T("Zustellbestätigung"));
        var files = _attachments.Where(a => !a.IsInline).ToList();
        if (files.Count > 0)
            parts.Add(L.T("{0} Anlage(n) ({1})", files.Count,
                AttachmentFiles.FormatSize(files.Sum(a => (long)a.Content.Length))));
        // Example: HTML mode, an SMTP account and two files gives "HTML   |   SMTP   |   2
        // Anlage(n) (…)".
        StatusRight.Text = string.Join("   |   ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));

        UpdateRibbonState();
    }

    void ApplyShortcuts()
    {
        var shortcuts = ShortcutMap.Current;
        // The six entries are passed by position, so their order has to match the parameter order
        // of Editor.SetShortcuts.
        Editor.SetShortcuts(
            shortcuts.Get("Compose.Send"),
            shortcuts.Get("Compose.Save"),
            shortcuts.Get("Compose.Print"),
            shortcuts.Get("Compose.SendAlt"),
            shortcuts.Get("Compose.Find"),
            shortcuts.Get("Compose.Replace"));
    }

    /// <summary>
    /// The replace flag selects between plain find and find-and-replace in the same window.
    /// </summary>
    void OpenFind(bool replace) => FindReplaceWindow.Open(this, Editor, replace);
}
