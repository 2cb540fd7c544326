/*
 * Carries a message to event handlers, who may set Cancel, Handled or Success; Success starts as
 * true.
 */
using System;

namespace WelnoTix.MailClient;

public class MailSendingEventArgs(EmailMessage message) : EventArgs
{
    public EmailMessage Message { get; } = message;
    public bool Cancel { get; set; }
    public bool Handled { get; set; }
    public bool Success { get; set; } = true;
}
