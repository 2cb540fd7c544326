/*
 * Resolves a mail item's sender to an SMTP address, trying the item's own sender address first and
 * then the Exchange user's primary SMTP address via late-bound calls.
 */
using System;
using System.Runtime.InteropServices;
using WelnoTix.EmClient.Importer;
using Microsoft.CSharp.RuntimeBinder;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Import
{
    public static partial class PstMailImporter
    {
        private static string SenderAddress(dynamic item)
        {
            string email = S(item.SenderEmailAddress);
            if (email.Contains('@'))
                return email;

            // Exchange-Benutzer: SMTP-Adresse statt X.500-DN (/O=.../CN=...)
            try
            {
                dynamic? sender = item.Sender;
                try
                {
                    dynamic? exU = sender?.GetExchangeUser();
                    string smtp = S(exU?.PrimarySmtpAddress);
                    if (smtp.Contains('@'))
                        return smtp;
                }
                finally
                {
                    // Sender is released in finally, so it is let go even on early return or
                    // exception.
                    Release(sender);
                }
            }
            catch (Exception ex) when (ex is COMException or RuntimeBinderException) { }

            // If no '@' address was found, the original value is returned unchanged.
            return email;
        }
    }
}
