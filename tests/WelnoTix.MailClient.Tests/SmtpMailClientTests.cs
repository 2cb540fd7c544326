/*
 * Sends mail through the SMTP client to the local server from the class fixture and inspects the
 * stored MIME messages. One test covers all recipient kinds, priority, read receipt and regular
 * plus inline attachments. One shows that a bad password makes the connection test return false
 * and sending throw. One shows that an Outlook default is wrapped in a fallback that delivers over
 * SMTP.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using MimeKit;

namespace WelnoTix.MailClient.Tests;

/// <summary>
/// xunit shares one fixture across this class, so all tests use one server process and maildir and
/// find their messages by distinct subjects.
/// </summary>
public class SmtpMailClientTests(SmtpServerFixture server) : IClassFixture<SmtpServerFixture>
{
    [Fact]
    public async Task SendsHtmlMessageWithRecipientsAttachmentsAndReceipts()
    {
        var client = new SmtpMailClient(Options.Create(server.Config()));
        var message = new EmailMessage
        {
            From = new EmailContact("absender@example.test", "Anna Absender"),
            To = [new EmailContact("an@example.test", "Bernd")],
            Cc = [new EmailContact("cc@example.test")],
            Bcc = [new EmailContact("bcc@example.test")],
            ReplyTo = new EmailContact("antwort@example.test"),
            Subject = "Angebot Ärger-frei",
            Body = "<p>Hallo <b>Bernd</b>,</p><p>Bild: <img src=\"cid:logo1\"></p>",
            Priority = EmailPriority.High,
            RequestReadReceipt = true,
            Attachments =
            [
                new EmailAttachment { FileName = "angebot.pdf", Content = [1, 2, 3], ContentType = "application/pdf" },
                new EmailAttachment { FileName = "logo.png", Content = [9, 8], ContentType = "image/png", ContentId = "logo1", IsInline = true },
            ],
        };

        Assert.True(await client.SendEmailAsync(message));

        MimeMessage received = server.Received("Angebot Ärger-frei");
        Assert.Equal("Anna Absender", ((MailboxAddress)received.From[0]).Name);
        Assert.Equal(["an@example.test"], received.To.Mailboxes.Select(m => m.Address));
        Assert.Equal(["cc@example.test"], received.Cc.Mailboxes.Select(m => m.Address));
        // No Bcc header is left in the delivered message.
        Assert.Empty(received.Bcc);
        // The Bcc recipient got the mail through the envelope only.
        Assert.Contains("bcc@example.test", received.Headers["X-RcptTo"]);
        // The read receipt is requested for the reply-to address, not the sender.
        Assert.Equal("antwort@example.test", received.Headers[HeaderId.DispositionNotificationTo]);
        // High priority arrives as MIME's Urgent.
        Assert.Equal(MessagePriority.Urgent, received.Priority);
        Assert.Contains("<b>Bernd</b>", received.HtmlBody);
        // The HTML body also gets a plain-text part derived from it, so the tag-free greeting
        // starts the text body.
        Assert.StartsWith("Hallo Bernd,", received.TextBody!.Trim());
        // Only the PDF counts as an attachment; the inline image travels as a body part with its
        // content id.
        MimePart pdf = Assert.Single(received.Attachments.OfType<MimePart>());
        Assert.Equal("angebot.pdf", pdf.FileName);
        Assert.Contains(received.BodyParts, p => p.ContentId == "logo1" && p.ContentType.MimeType == "image/png");
    }

    [Fact]
    public async Task WrongPasswordFailsSendAndConnectionTest()
    {
        var client = new SmtpMailClient(Options.Create(server.Config("falsch")));

        // The connection test reports false instead of throwing, while sending with the same
        // credentials throws.
        Assert.False(await client.TestConnectionAsync());
        await Assert.ThrowsAnyAsync<Exception>(() => client.SendEmailAsync(new EmailMessage
        {
            From = new EmailContact("a@example.test"), To = [new EmailContact("b@example.test")], Subject = "nie"
        }));
        // The right password passes, so the failures above come from the password alone.
        Assert.True(await new SmtpMailClient(Options.Create(server.Config())).TestConnectionAsync());
    }

    [Fact]
    public async Task DefaultClientFallsBackToSmtpWhenOutlookFails()
    {
        MailConfig config = server.Config();
        config.DefaultProvider = EmailProvider.Outlook;
        config.FallbackProvider = EmailProvider.SMTP;
        // Sending must succeed over SMTP after the Outlook client fails; the timeout bounds the
        // Outlook attempt.
        config.Outlook = new OutlookConfig { TimeoutSeconds = 10 };
        using ServiceProvider services = new ServiceCollection()
            .AddMailClient(c => { c.DefaultProvider = config.DefaultProvider; c.FallbackProvider = config.FallbackProvider; c.Smtp = config.Smtp; c.Outlook = config.Outlook; })
            .BuildServiceProvider();

        IMailClient client = services.GetRequiredService<IMailClient>();
        Assert.IsType<FallbackMailClient>(client);
        Assert.True(await client.SendEmailAsync(new EmailMessage
        {
            From = new EmailContact("a@example.test"), To = [new EmailContact("b@example.test")], Subject = "Ausweichweg", Body = "nur Text"
        }));
        MimeMessage received = server.Received("Ausweichweg");
        Assert.Equal("nur Text", received.TextBody!.Trim());
        Assert.Null(received.HtmlBody);

        // A fallback whose SMTP host is blank counts as not configured: no wrapper.
        config.Smtp!.Host = " ";
        // The factory is built directly from the changed config, so only CreateDefaultClient's
        // choice is checked.
        Assert.IsType<OutlookMailClient>(new MailClientFactory(Options.Create(config), services).CreateDefaultClient());
    }
}
