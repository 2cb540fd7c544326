/*
 * Turns a draft of a new message into a MimeKit `MimeMessage`. `ComposeAttachment` holds one
 * file's name, type, bytes and optional inline content id. `Build` fills the message in a fixed
 * order: sender and recipients, subject and priority, then the body with its attachments, then
 * reply-to and receipt headers. The address used for the receipt headers is worked out last,
 * because it depends on the reply-to address.
 */
using System;
using System.Collections.Generic;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Ein vorbereiteter Anhang: Name, Art und Inhalt, vor dem Versand in die Nachricht eingebettet.</summary>
public sealed class ComposeAttachment
{
    public string FileName { get; set; } = string.Empty;
    public string? ContentType { get; set; }
    public byte[] Content { get; set; } = Array.Empty<byte>();
    /// <summary>
    /// Only used when `IsInline` is true and this is not empty; otherwise the file goes out as an
    /// ordinary attachment.
    /// </summary>
    public string? ContentId { get; set; }
    public bool IsInline { get; set; }
}

/// <summary>Der Entwurf einer neuen Nachricht; Text, alle Empfängerfelder, Betreff, Anhänge, Wichtigkeit.</summary>
public sealed class ComposeDraft
{
    public AddressInfo From { get; set; } = new();
    public List<AddressInfo> To { get; set; } = new();
    public List<AddressInfo> Cc { get; set; } = new();
    public List<AddressInfo> Bcc { get; set; } = new();
    public string Subject { get; set; } = string.Empty;
    /// <summary>Die Nachricht; vorhandenes HTML wird zusätzlich in Text übersetzt, reiner Text bleibt reiner Text.</summary>
    public string Body { get; set; } = string.Empty;
    public Importance Importance { get; set; } = Importance.Normal;
    public List<ComposeAttachment> Attachments { get; set; } = new();

    /// <summary>Die Antwortadresse, falls sie von der Absenderadresse abweicht.</summary>
    public AddressInfo? ReplyTo { get; set; }
    public bool RequestReadReceipt { get; set; }
    /// <summary>Fordert eine Empfangsbestätigung über den alten Kopf <c>Return-Receipt-To</c> an.</summary>
    public bool RequestDeliveryReceipt { get; set; }

    public MimeMessage Build()
    {
        var message = new MimeMessage();
        // An empty sender name falls back to the address, so the display name is never blank.
        message.From.Add(new MailboxAddress(string.IsNullOrEmpty(From.Name) ? From.Address : From.Name, From.Address));
        foreach (var a in To) message.To.Add(Mailbox(a));
        foreach (var a in Cc) message.Cc.Add(Mailbox(a));
        foreach (var a in Bcc) message.Bcc.Add(Mailbox(a));
        message.Subject = Subject;
        // `Low` maps to non-urgent and `High` to urgent; every other value maps to normal
        // priority.
        message.Priority = Importance switch
        {
            Importance.Low => MessagePriority.NonUrgent,
            Importance.High => MessagePriority.Urgent,
            _ => MessagePriority.Normal,
        };

        var body = new BodyBuilder();
        // An HTML body yields both a plain-text and an HTML part, while plain text yields only the
        // text part.
        if (MailPlainText.IsHtml(Body))
        {
            body.TextBody = MailPlainText.FromHtml(Body);
            body.HtmlBody = Body;
        }
        else
        {
            body.TextBody = Body;
        }
        foreach (var attachment in Attachments)
        {
            var type = MimeKit.ContentType.Parse(attachment.ContentType ?? "application/octet-stream");
            if (attachment.IsInline && !string.IsNullOrEmpty(attachment.ContentId))
            {
                // Inline-Anhänge tragen ihre ContentId, damit cid:-Verweise im HTML aufgelöst werden.
                var part = body.LinkedResources.Add(attachment.FileName, attachment.Content, type);
                // Surrounding angle brackets are removed, so "<img1>" is stored as "img1".
                part.ContentId = attachment.ContentId.Trim('<', '>');
                part.ContentDisposition = new MimeKit.ContentDisposition("inline");
            }
            else
            {
                body.Attachments.Add(attachment.FileName, attachment.Content, type);
            }
        }
        // Must run after the attachment loop, since the body is built from what the builder holds
        // at this point.
        message.Body = body.ToMessageBody();

        if (ReplyTo is not null && !string.IsNullOrWhiteSpace(ReplyTo.Address))
        {
            message.ReplyTo.Add(Mailbox(ReplyTo));
        }
        // Uses the reply-to address when it is not blank, otherwise the sender's; with no reply-to
        // and a sender of a@b, both receipt headers carry a@b.
        var quotedAddress = string.IsNullOrWhiteSpace(ReplyTo?.Address) ? From.Address : ReplyTo!.Address;
        if (RequestReadReceipt && !string.IsNullOrWhiteSpace(quotedAddress))
        {
            message.Headers.Add("Disposition-Notification-To", quotedAddress);
        }
        if (RequestDeliveryReceipt && !string.IsNullOrWhiteSpace(quotedAddress))
        {
            // MimeKit unterstützt diesen alten Return-Receipt-Header nicht direkt.
            message.Headers.Add("Return-Receipt-To", quotedAddress);
        }
        return message;
    }

    /// <summary>
    /// Takes the name exactly as given, without the empty-name fallback used for the sender.
    /// </summary>
    private static MailboxAddress Mailbox(AddressInfo a) => new(a.Name, a.Address);
}
