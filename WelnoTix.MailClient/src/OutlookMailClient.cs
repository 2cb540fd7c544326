using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace WelnoTix.MailClient;

/// <summary>
/// Implementierung des IMailClient-Interfaces über das installierte Outlook (Automatisierung, nur unter Windows):
/// die Nachricht wird gesendet oder zur Prüfung angezeigt.
/// </summary>
public class OutlookMailClient : IMailClient
{
    private const int OlMailItem = 0;
    private const string ContentIdProperty = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";

    private readonly OutlookConfig _config;
    private readonly ILogger<OutlookMailClient>? _logger;

    public string ProviderName => "Outlook";

    public OutlookMailClient(IOptions<MailConfig> mailConfig, ILogger<OutlookMailClient>? logger = null)
    {
        _config = mailConfig.Value.Outlook ?? new OutlookConfig();
        _logger = logger;
    }

    public async Task<bool> SendEmailAsync(EmailMessage message, CancellationToken cancellationToken = default)
    {
        try
        {
            await Task.Run(() => Send(message), cancellationToken)
                .WaitAsync(TimeSpan.FromSeconds(_config.TimeoutSeconds), cancellationToken);
            _logger?.LogInformation("E-Mail an Outlook übergeben an {Recipients}", string.Join(", ", message.To.Select(t => t.Email)));
            return true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Fehler beim Senden der E-Mail über Outlook");
            return false;
        }
    }

    public async Task<bool> TestConnectionAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            await Task.Run(() => { _ = CreateApplication().Session; }, cancellationToken)
                .WaitAsync(TimeSpan.FromSeconds(_config.TimeoutSeconds), cancellationToken);
            return true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Outlook-Verbindungstest fehlgeschlagen");
            return false;
        }
    }

    private static dynamic CreateApplication()
    {
        Type type = Type.GetTypeFromProgID("Outlook.Application")
            ?? throw new InvalidOperationException("Outlook ist nicht installiert");
        return Activator.CreateInstance(type)
            ?? throw new InvalidOperationException("Outlook konnte nicht gestartet werden");
    }

    private void Send(EmailMessage message)
    {
        dynamic outlook = CreateApplication();
        dynamic mail = outlook.CreateItem(OlMailItem);

        // The sending account is the Outlook account with the sender's address; without one Outlook's default is used.
        if (!string.IsNullOrWhiteSpace(message.From?.Email))
        {
            foreach (dynamic account in outlook.Session.Accounts)
            {
                if (string.Equals((string)account.SmtpAddress, message.From.Email, StringComparison.OrdinalIgnoreCase))
                {
                    mail.SendUsingAccount = account;
                    break;
                }
            }
        }

        mail.To = Join(message.To);
        mail.CC = Join(message.Cc);
        mail.BCC = Join(message.Bcc);
        if (!string.IsNullOrWhiteSpace(message.ReplyTo?.Email))
        {
            mail.ReplyRecipients.Add(message.ReplyTo.Email);
        }

        mail.Subject = message.Subject ?? string.Empty;
        if (message.IsHtml ?? MailPlainText.IsHtml(message.Body))
        {
            mail.HTMLBody = message.Body;
        }
        else
        {
            mail.Body = message.Body ?? string.Empty;
        }

        // EmailPriority has the values of Outlook's OlImportance (low 0, normal 1, high 2).
        mail.Importance = (int)message.Priority;
        mail.ReadReceiptRequested = message.RequestReadReceipt;
        mail.OriginatorDeliveryReportRequested = message.RequestDeliveryReceipt;

        // Outlook attaches files only from disk; it copies them, so the folder can go afterwards.
        string folder = Path.Combine(Path.GetTempPath(), "OutlookMail_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            int index = 0;
            foreach (EmailAttachment attachment in message.Attachments)
            {
                string path = Path.Combine(folder, (index++).ToString(), Path.GetFileName(attachment.FileName));
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllBytes(path, attachment.Content ?? []);
                dynamic added = mail.Attachments.Add(path);
                if (attachment.IsInline && !string.IsNullOrEmpty(attachment.ContentId))
                {
                    added.PropertyAccessor.SetProperty(ContentIdProperty, attachment.ContentId.Trim('<', '>'));
                }
            }

            if (message.SendMode == SendMode.DisplayForReview || _config.DefaultSendMode == SendMode.DisplayForReview)
            {
                mail.Display(false);
            }
            else
            {
                mail.Send();
            }
        }
        finally
        {
            try { Directory.Delete(folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }

    private static string Join(IEnumerable<EmailContact> contacts)
        => string.Join("; ", contacts.Where(c => !string.IsNullOrWhiteSpace(c.Email)).Select(c => c.Email));
}
