/*
 * Copies the recipients of a late-bound Outlook item into a MimeMessage. Each recipient's name,
 * address and type are read through dynamic COM calls and passed on to
 * PstImportCommon.AddRecipient. Every COM object obtained along the way is released in a finally
 * block.
 */
using System.Runtime.InteropServices;
using Microsoft.CSharp.RuntimeBinder;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>
///     Импортирует почтовые сообщения из архивов Outlook (.pst).
/// </summary>
public static partial class PstMailImporter
{
    private static void AddRecipients(dynamic item, MimeMessage message)
    {
        dynamic recipients = item.Recipients;
        try
        {
            // Outlook collections are indexed from 1, so the loop runs from 1 up to and including
            // Count.
            for (var i = 1; i <= (int) recipients.Count; i++) {
                dynamic recipient = recipients.Item(i);
                try
                {
                    string? displayName = S(recipient.Name);
                    string email = S(recipient.Address);

                    if (!email.Contains('@'))
                    {
                        // Try to get SMTP address from properties if available (for Exchange accounts)
                        dynamic props = recipient.PropertyAccessor;
                        try
                        {
                            dynamic smtp = Property(props, PropSmtpAddress);
                            // The looked-up value replaces the address only when it contains '@'.
                            // Otherwise the original string is kept and still added.
                            if (smtp.Contains('@')) email = smtp;
                        }
                        finally
                        {
                            Release(props);
                        }
                    }

                    // The recipient type is cast to int and passed on unchanged. Choosing the
                    // header for that type is left to PstImportCommon.
                    PstImportCommon.AddRecipient(message, (int) recipient.Type, displayName, email);
                }
                catch (Exception ex) when (ex is COMException or RuntimeBinderException or ParseException)
                {
                    // Skip problematic recipient and continue
                }
                finally
                {
                    // The recipient is released even when it was skipped after a COM, binder or
                    // parse error, so one bad entry does not leak its object.
                    Release(recipient);
                }
            }
        }
        finally
        {
            Release(recipients);
        }
    }
}
