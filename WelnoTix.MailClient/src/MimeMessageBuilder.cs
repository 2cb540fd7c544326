using MimeKit;

namespace WelnoTix.MailClient;

/// <summary>
/// Baut aus einer <see cref="EmailMessage"/> die MIME-Nachricht für den SMTP-Versand und das Speichern als .eml.
/// </summary>
public static class MimeMessageBuilder
{
    public static MimeMessage Create(EmailMessage message)
    {
        var mime = new MimeMessage();
        mime.From.Add(Mailbox(message.From));
        mime.To.AddRange(message.To.Select(Mailbox));
        mime.Cc.AddRange(message.Cc.Select(Mailbox));
        mime.Bcc.AddRange(message.Bcc.Select(Mailbox));
        if (!string.IsNullOrWhiteSpace(message.ReplyTo?.Email))
        {
            mime.ReplyTo.Add(Mailbox(message.ReplyTo));
        }

        mime.Subject = message.Subject ?? string.Empty;
        mime.Priority = message.Priority switch
        {
            EmailPriority.Low => MessagePriority.NonUrgent,
            EmailPriority.High => MessagePriority.Urgent,
            _ => MessagePriority.Normal
        };

        var body = new BodyBuilder();
        string text = message.Body ?? string.Empty;
        // HTML goes out with a plain-text alternative for clients that show no HTML.
        if (message.IsHtml ?? MailPlainText.IsHtml(text))
        {
            body.HtmlBody = text;
            body.TextBody = MailPlainText.FromHtml(text);
        }
        else
        {
            body.TextBody = text;
        }

        foreach (EmailAttachment attachment in message.Attachments)
        {
            ContentType type = ContentType.Parse(attachment.ContentType ?? "application/octet-stream");
            byte[] content = attachment.Content ?? [];
            // Inline parts keep their ContentId so that "cid:" references in the HTML resolve.
            if (attachment.IsInline && !string.IsNullOrEmpty(attachment.ContentId))
            {
                MimeEntity part = body.LinkedResources.Add(attachment.FileName, content, type);
                part.ContentId = attachment.ContentId.Trim('<', '>');
            }
            else
            {
                body.Attachments.Add(attachment.FileName, content, type);
            }
        }

        mime.Body = body.ToMessageBody();

        // Receipts go to the reply address when there is one, else to the sender.
        string? receiptAddress = string.IsNullOrWhiteSpace(message.ReplyTo?.Email) ? message.From?.Email : message.ReplyTo.Email;
        if (!string.IsNullOrWhiteSpace(receiptAddress))
        {
            if (message.RequestReadReceipt)
            {
                mime.Headers.Add(HeaderId.DispositionNotificationTo, receiptAddress);
            }

            if (message.RequestDeliveryReceipt)
            {
                mime.Headers.Add("Return-Receipt-To", receiptAddress);
            }
        }

        return mime;
    }

    private static MailboxAddress Mailbox(EmailContact contact)
        => new(contact.Name ?? string.Empty, contact.Email);
}
