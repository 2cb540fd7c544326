/*
 * Handles sending the composed message and saving it as an .eml file. SendAsync runs ValidateAsync
 * and ConfirmMissingTemplateAttachments, builds the message and raises Sending so a handler can
 * cancel or take over. It then sends through the client picked by ResolveClient, under a per-send
 * cancellation source, and reports the outcome. The `_sending` flag is shared between SendAsync's
 * guard and SetSendingState, which also enables or disables the send and save controls.
 * SaveAsEmlAsync builds the same message and writes it as MIME to a file the user picks, while the
 * last helpers refresh the title, the status bar and disposal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.MailClient.Winform;
using WelnoTix.MailClient.Winform.Controls;
using WelnoTix.ObjectExtensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace WelnoTix.MailClient;

public partial class NewMailForm : Form
{
    /// <summary>
    /// Erinnert vor dem Senden daran, dass Anhänge fehlen, die ein Template nutzt.
    /// Zuvor wird versucht, die fehlenden Dateien erneut beizufügen.
    /// </summary>
    private bool ConfirmMissingTemplateAttachments()
    {
        // With nothing recorded as missing there is nothing to retry and no prompt is shown.
        if (_missingTemplateAttachments.Count == 0)
        {
            return true;
        }

        var stillMissing = new List<string>();
        foreach (var path in _missingTemplateAttachments)
        {
            try
            {
                // A null result from AddFile counts as still missing, the same as an I/O or access
                // exception. A file that attaches now is tracked in `_templateAttachments`.
                var attachment = attachments.AddFile(path);
                if (attachment is null)
                {
                    stillMissing.Add(path);
                }
                else
                {
                    _templateAttachments.Add(attachment);
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
            {
                // Datei weiterhin nicht verfügbar: bleibt fehlend.
                stillMissing.Add(path);
            }
        }

        // Only the paths that still fail are kept, so the next call retries just those. For
        // example, three missing paths of which two now attach leave a list of one, which gets the
        // single-file question.
        _missingTemplateAttachments = stillMissing;
        if (stillMissing.Count == 0)
        {
            return true;
        }

        // One missing file gets a short question; several are listed one per line, followed by a
        // blank line before the question.
        var question = stillMissing.Count == 1
            ? L.T("{0} fehlt, trotzdem senden?", stillMissing[0])
            : L.T("Folgende Anhänge fehlen:{0}{1}{2}{3}Trotzdem senden?",
                Environment.NewLine, string.Join(Environment.NewLine, stillMissing),
                Environment.NewLine, Environment.NewLine);

        // Any answer other than Yes cancels the send and keeps the still-missing list for the next
        // attempt.
        if (MessageBox.Show(this, question, L.T("Anhang fehlt"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
        {
            return false;
        }

        // Wer sich bewusst gegen einen fehlenden Anhang entscheidet, muss nicht beim nächsten
        // Versuch noch einmal gefragt werden: Auch nach einem misslungenen Versand unverändert
        // wiederholen ist dann eine gewollte Entscheidung.
        _missingTemplateAttachments = new List<string>();
        return true;
    }

    private async Task SendAsync()
    {
        // Guards against a second send starting while an earlier one is still awaiting, for
        // example from a repeated click or shortcut. `_sending` is set right after this check,
        // reset on every early return and cleared in the `finally` block below.
        if (_sending)
            return;
        _sending = true;

        // Runs before ValidateAsync, which inspects the recipient boxes.
        CommitRecipients();
        // Each early return before SetSendingState(true) must clear `_sending` itself, because the
        // finally block below is not yet in effect.
        if (!await ValidateAsync())
        {
            _sending = false;
            return;
        }

        if (!ConfirmMissingTemplateAttachments())
        {
            _sending = false;
            return;
        }

        EmailMessage message;
        try
        {
            // A failure while building the message is logged and shown here and ends the send
            // before any controls are disabled.
            message = await BuildMessageAsync();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, L.T("Nachricht konnte nicht aufgebaut werden"));
            MessageBox.Show(this, L.T("Die Nachricht konnte nicht aufgebaut werden:{0}{1}", Environment.NewLine, ex.Message),
                L.T("Senden"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            _sending = false;
            return;
        }

        // Vor dem Senden Gelegenheit geben, abzubrechen oder selbst zu senden.
        var e = new MailSendingEventArgs(message);
        // A handler can set Cancel to stop the send. It can also set Handled and report Success,
        // in which case the mail client below is never called.
        Sending?.Invoke(this, e);
        if (e.Cancel)
        {
            _sending = false;
            return;
        }

        SetSendingState(true);
        // A fresh token source is created for each send and passed to the client. A cancellation
        // through it ends in the OperationCanceledException branch, which only updates the status
        // text.
        _sendCancellation = new CancellationTokenSource();
        try
        {
            bool success;
            if (e.Handled)
            {
                success = e.Success;
            }
            else
            {
                success = await ResolveClient().SendEmailAsync(message, _sendCancellation.Token);
            }

            // On failure the form stays open; the return still passes through finally, which
            // re-enables the controls.
            if (!success)
            {
                MessageBox.Show(this, L.T("Die Nachricht konnte nicht gesendet werden."), L.T("Senden"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // After a successful send the steps run in this order: set the flag, record recipient
            // use, await the sent handlers, raise Sent, optionally confirm to the user, then close
            // or update the status.
            EmailSent = true;
            RegisterRecipientUse(message);
            await NotifySentHandlersAsync(message);
            Sent?.Invoke(this, message);
            if (ShowSuccessMessage)
            {
                MessageBox.Show(this, L.T("Die Nachricht wurde gesendet."), L.T("Senden"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            if (CloseAfterSend)
            {
                _closingAfterSend = true;
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                lblStatus.Text = L.T("Gesendet um {0:HH:mm}.", DateTime.Now);
            }
        }
        catch (OperationCanceledException)
        {
            lblStatus.Text = L.T("Senden abgebrochen.");
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, L.T("Fehler beim Senden der Nachricht"));
            MessageBox.Show(this, L.T("Fehler beim Senden der Nachricht:{0}{1}", Environment.NewLine, ErrorText(ex)),
                L.T("Senden"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            // Runs on every path once sending has started, so the token source is released and the
            // controls come back even after an error or cancellation.
            _sendCancellation?.Dispose();
            _sendCancellation = null;
            SetSendingState(false);
        }
    }

    /// <summary>
    /// Collects the trimmed messages of the exception and all its inner exceptions, skipping blank
    /// and repeated ones, separated by a blank line. For example, "Send failed" wrapping "Send
    /// failed" wrapping "Timeout" gives "Send failed", a blank line, then "Timeout".
    /// </summary>
    private static string ErrorText(Exception ex)
    {
        var lines = new List<string>();
        for (var current = ex; current is not null; current = current.InnerException)
        {
            var message = current.Message.Trim();
            if (message.Length > 0 && !lines.Contains(message))
            {
                lines.Add(message);
            }
        }

        return string.Join(Environment.NewLine + Environment.NewLine, lines);
    }

    /// <summary>Liefert den zu verwendenden Client: explizite Einstellung, Fabrik oder DI-Container.</summary>
    private IMailClient ResolveClient()
    {
        // Precedence is: the explicitly set MailClient, then the factory for the current provider,
        // then the service provider. If none yields a client, the method throws, and SendAsync's
        // general catch reports it.
        if (MailClient is not null)
            return MailClient;

        if (_clientFactory is not null)
            return _clientFactory.CreateClient(_provider);

        if (_services?.GetService<IMailClient>() is { } client)
            return client;

        throw new InvalidOperationException(L.T(
            "Es ist kein E-Mail-Client verfügbar. Registriere die Mail-Clients per AddMailClient() oder setze die Eigenschaft MailClient."));
    }

    private async Task<bool> ValidateAsync()
    {
        // The first three checks are hard errors that focus the offending field and return false.
        // The later ones only ask the user to confirm and proceed on Yes.
        if (string.IsNullOrWhiteSpace(cmbFrom.Text))
        {
            MessageBox.Show(this, L.T("Bitte eine Absenderadresse angeben."), L.T("Senden"),
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            cmbFrom.Focus();
            return false;
        }

        var unresolvedBox = UnresolvedRecipientBox();
        if (unresolvedBox is not null)
        {
            MessageBox.Show(this, L.T("„{0}“ ist weder ein Kontakt noch eine gültige E-Mail-Adresse.", unresolvedBox.PendingText.Trim()),
                L.T("Senden"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            unresolvedBox.Focus();
            return false;
        }

        // Only the To box must hold a recipient; Cc or Bcc alone do not satisfy this check.
        if (boxTo.Recipients.Count == 0)
        {
            MessageBox.Show(this, L.T("Bitte mindestens einen Empfänger angeben."), L.T("Senden"),
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            boxTo.Focus();
            return false;
        }

        if (boxTo.HasInvalidRecipients || boxCc.HasInvalidRecipients || boxBcc.HasInvalidRecipients)
        {
            var result = MessageBox.Show(this, L.T("Mindestens eine Adresse ist formal ungültig (rot markiert). Trotzdem senden?"),
                L.T("Senden"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (result != DialogResult.Yes)
                return false;
        }

        if (string.IsNullOrWhiteSpace(txtSubject.Text))
        {
            var result = MessageBox.Show(this, L.T("Die Nachricht hat keinen Betreff. Trotzdem senden?"),
                L.T("Senden"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result != DialogResult.Yes)
            {
                txtSubject.Focus();
                return false;
            }
        }

        // The body is taken as plain text, converted from HTML when the editor is not in plain
        // text mode. The same text feeds both the empty-message check and the variable check.
        var text = editor.PlainTextMode ? editor.PlainText : HtmlText.ToPlainText(await editor.GetHtmlAsync());
        // A message counts as empty only when it has no visible text and also no visible
        // attachments.
        if (string.IsNullOrWhiteSpace(text) && attachments.VisibleCount == 0)
        {
            var result = MessageBox.Show(this, L.T("Die Nachricht ist leer. Trotzdem senden?"),
                L.T("Senden"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result != DialogResult.Yes)
            {
                editor.FocusEditor();
                return false;
            }
        }

        var missing = FindMissingVariables(txtSubject.Text, text, out var missingBlocks);
        if (missing.Count > 0 || missingBlocks.Count > 0)
        {
            // Plain variables are shown as {{name}} and blocks as {{BEGIN:name}}. Button2, No, is
            // the default so that pressing Enter does not send.
            var names = missing.Concat(missingBlocks.Select(b => "BEGIN:" + b.Name)).Select(n => "{{" + n + "}}");
            var result = MessageBox.Show(this,
                L.T("Diese Variablen sind noch nicht belegt:{0}{1}", Environment.NewLine, string.Join(", ", names)) +
                L.T("{0}{1}Trotzdem senden?", Environment.NewLine, Environment.NewLine),
                L.T("Senden"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            if (result != DialogResult.Yes)
                return false;
        }

        // The warning appears only when the total size strictly exceeds the limit.
        if (attachments.TotalSize > AttachmentWarnSize)
        {
            var result = MessageBox.Show(this,
                L.T("Die Anhänge sind zusammen {0} groß. ", MimeTypes.FormatSize(attachments.TotalSize)) +
                L.T("Viele Mailserver lehnen solche Nachrichten ab. Trotzdem senden?"),
                L.T("Senden"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (result != DialogResult.Yes)
                return false;
        }

        return true;
    }

    private void SetSendingState(bool sending)
    {
        // Also sets `_sending`, so the call in SendAsync's finally block clears the double-send
        // guard.
        _sending = sending;
        btnSend.Enabled = !sending;
        btnSave.Enabled = !sending;
        rbnSend.Enabled = !sending;
        rbnSave.Enabled = !sending;
        miFileSend.Enabled = !sending;
        prgSending.Visible = sending;
        if (sending)
            lblStatus.Text = L.T("Nachricht wird gesendet...");
        Cursor = sending ? Cursors.WaitCursor : Cursors.Default;
    }

    private async Task SaveAsEmlAsync()
    {
        try
        {
            CommitRecipients();
            var message = await BuildMessageAsync();
            // Without a sender address, a placeholder is used so the saved message still has a
            // From address.
            if (string.IsNullOrWhiteSpace(message.From.Email))
            {
                message.From = new EmailContact { Email = "unbekannt@localhost" };
            }

            // The suggested file name comes from the subject, or a fallback when the subject is
            // blank, and is passed through SafeFileName.
            using var dialog = new SaveFileDialog
            {
                Filter = L.T("E-Mail-Datei (*.eml)|*.eml"),
                FileName = SafeFileName(string.IsNullOrWhiteSpace(message.Subject) ? L.T("Nachricht") : message.Subject) + ".eml",
                Title = L.T("Nachricht speichern")
            };
            if (dialog.ShowDialog(this) != DialogResult.OK)
                return;

            var mime = MimeMessageBuilder.Create(message);
            // File.Create overwrites an existing file at the chosen path; the stream is disposed
            // asynchronously after writing.
            await using var stream = File.Create(dialog.FileName);
            await mime.WriteToAsync(stream);
            lblStatus.Text = L.T("Gespeichert: {0}", Path.GetFileName(dialog.FileName));
        }
        catch (Exception ex)
        {
            // Any failure, whether building, the dialog or writing, shows a warning and leaves the
            // form open.
            _logger?.LogWarning(ex, L.T("Nachricht konnte nicht als .eml gespeichert werden"));
            MessageBox.Show(this, L.T("Die Nachricht konnte nicht gespeichert werden:{0}{1}", Environment.NewLine, ex.Message),
                L.T("Speichern"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    private static string SafeFileName(string value)
    {
        // Each character that is invalid in a file name becomes an underscore. The result is then
        // cut to 80 characters and trailing whitespace is trimmed.
        foreach (var c in Path.GetInvalidFileNameChars())
        {
            value = value.Replace(c, '_');
        }

        return value.Length > 80 ? value[..80].TrimEnd() : value;
    }

    private void MarkDirty() => _dirty = true;

    private void UpdateTitle()
    {
        var subject = txtSubject.Text.Trim();
        Text = string.IsNullOrEmpty(subject) ? L.T("Neue E-Mail") : subject;
    }

    private void UpdateStatus()
    {
        // Returns early while the right-hand status label does not exist.
        if (lblStatusRight is null)
            return;

        // Builds status segments joined by a wide separator, for example "HTML   |   <provider>
        // |   2 Anhänge (<size>)".
        var parts = new List<string> { editor.PlainTextMode ? L.T("Nur Text") : "HTML", ProviderName(_provider) };
        if (_priority != EmailPriority.Normal)
            parts.Add(_priority == EmailPriority.High ? L.T("Priorität hoch") : L.T("Priorität niedrig"));
        var count = attachments.VisibleCount;
        if (count > 0)
            parts.Add($"{count} Anhang{(count == 1 ? string.Empty : "e")} ({MimeTypes.FormatSize(attachments.TotalSize)})");
        lblStatusRight.Text = string.Join("   |   ", parts);

        // The priority menu and ribbon state are refreshed together with the status text.
        UpdatePriorityMenu();
        UpdateRibbonState();
    }

    protected override void Dispose(bool disposing)
    {
        // The designer's component container is disposed only when disposing is true.
        if (disposing && components is not null)
            components.Dispose();
        base.Dispose(disposing);
    }
}
