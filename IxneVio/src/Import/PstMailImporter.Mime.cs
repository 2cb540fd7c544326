/*
 * Builds a MimeMessage from a dynamic mail item: parsed header text seeds it, and the item's own
 * fields fill in any missing sender, recipients, subject, date or message ID. The property
 * accessor is released in a finally block, even if parsing throws. The body then combines plain
 * text, optional HTML and attachments.
 */
using System;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Import;

public static partial class PstMailImporter
{
    private static MimeMessage ToMime(dynamic item, string temp)
    {
        dynamic accessor = item.PropertyAccessor;
        MimeMessage message;
        try
        {
            dynamic headers = Property(accessor, PropHeaders);
            // With no header text, the message starts blank, so each fallback below supplies its
            // field.
            message = headers.Length > 0 ? PstImportCommon.FromHeaders(headers) : PstImportCommon.EmptyMessage();
            if (message.From.Count == 0)
            {
                PstImportCommon.AddSender(message, S(item.SenderName), SenderAddress(item));
            }
            // The item's recipients are added only when the headers gave neither To nor Cc.
            if (message.To.Count == 0 && message.Cc.Count == 0)
            {
                AddRecipients(item, message);
            }
            if (string.IsNullOrEmpty(message.Subject))
            {
                message.Subject = S(item.Subject);
            }
            if (message.Date == DateTimeOffset.MinValue)
            {
                DateTime sentOn = item.SentOn;
                // A SentOn year outside 1602–4499 counts as unset. For example, year 1601 falls
                // back to the current time.
                message.Date = sentOn.Year > 1601 && sentOn.Year < 4500 ? new DateTimeOffset(sentOn) : DateTimeOffset.Now;
            }
            if (string.IsNullOrEmpty(message.MessageId))
            {
                PstImportCommon.SetMessageId(message, Property(accessor, PropMessageId));
            }
            PstImportCommon.SetImportance(message, (int)item.Importance);
        }
        finally
        {
            Release(accessor);
        }
        BodyBuilder bodyBuilder = new BodyBuilder();
        bodyBuilder.TextBody = S(item.Body);
        int bodyFormat = (int)item.BodyFormat;
        // Only body formats 2 and 3 get an HTML part, and only when that HTML is non-empty.
        if (bodyFormat == 2 || bodyFormat == 3)
        {
            string html = item.HTMLBody ?? string.Empty;
            if (html.Length > 0)
            {
                bodyBuilder.HtmlBody = html;
            }
        }
        AddAttachments(item, bodyBuilder, temp);
        message.Body = bodyBuilder.ToMessageBody();
        return message;
    }
}
