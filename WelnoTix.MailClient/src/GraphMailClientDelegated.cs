/*
 * Sends mail through Microsoft Graph as the signed-in user, and checks that Graph can be reached
 * for that user. SendEmailAsync first turns an EmailMessage into a Graph Message with the static
 * CreateGraphMessage, then posts it to the user's own sendMail endpoint. Both public calls catch
 * every exception, log it through the optional logger and return false instead of throwing, so
 * callers must check the result.
 */
using WelnoTix.ObjectExtensions;
using Microsoft.Extensions.Logging;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Me.SendMail;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelnoTix.MailClient
{
    /// <summary>
    /// Implementierung des IMailClient-Interfaces für Microsoft Graph API mit delegierten Berechtigungen
    /// </summary>
    public class GraphMailClientDelegated : IMailClient
    {
        private readonly GraphServiceClient _graphClient;
        private readonly ILogger<GraphMailClientDelegated>? _logger;

        public string ProviderName => "Microsoft Graph (Delegated)";

        public GraphMailClientDelegated(GraphServiceClient graphClient, ILogger<GraphMailClientDelegated>? logger = null)
        {
            // The Graph client is required, while the logger may be null, so every log call below
            // uses the null-conditional operator.
            _graphClient = graphClient ?? throw new ArgumentNullException(nameof(graphClient));
            _logger = logger;
        }

        public async System.Threading.Tasks.Task<bool> SendEmailAsync(EmailMessage message, CancellationToken cancellationToken = default)
        {
            // The try also covers building the Graph message, so a conversion error or a cancelled
            // token ends in false rather than an exception.
            try
            {
                // Graph-Message-Objekt erstellen
                Message graphMessage = CreateGraphMessage(message);

                // E-Mail versenden - als Benutzer selbst
                SendMailPostRequestBody requestBody = new SendMailPostRequestBody
                {
                    Message = graphMessage,
                    SaveToSentItems = true
                };

                // Me targets the account the delegated token belongs to, so that user is the
                // sender, and SaveToSentItems keeps a copy in their Sent Items.
                await _graphClient.Me.SendMail.PostAsync(requestBody, cancellationToken: cancellationToken);

                _logger?.LogInformation("E-Mail erfolgreich über Microsoft Graph gesendet an {Recipients}",
                    string.Join(", ", message.To));

                return true;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Fehler beim Senden der E-Mail über Microsoft Graph");
                return false;
            }
        }

        // TestConnectionAsync benötigt auch delegierte Berechtigungen
        public async System.Threading.Tasks.Task<bool> TestConnectionAsync(CancellationToken cancellationToken = default)
        {
            // Success only means that reading the user's profile returned without an exception; a
            // missing display name is logged as Unbekannt.
            try
            {
                // Testet mit delegierten Berechtigungen (als Benutzer)
                var user = await _graphClient.Me.GetAsync(cancellationToken: cancellationToken);
                _logger?.LogInformation("Microsoft Graph-Verbindungstest erfolgreich für Benutzer {User}", user?.DisplayName ?? "Unbekannt");
                return true;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Microsoft Graph-Verbindungstest fehlgeschlagen");
                return false;
            }
        }

        internal static Message CreateGraphMessage(EmailMessage message)
        {
            // To recipients are always set, as an empty list when the message has none, while Cc
            // and Bcc below stay null unless they have entries.
            var graphMessage = new Message
            {
                Subject = message.Subject,
                ToRecipients = [.. message.To.Select(to => new Recipient
                    {
                        EmailAddress = new EmailAddress
                        {
                            Address = to.Email,
                            Name = to.Name
                        }
                    })]
            };

            // CC-Empfänger
            if (message.Cc.Any())
            {
                graphMessage.CcRecipients = [.. message.Cc.Select(cc => new Recipient
                    {
                        EmailAddress = new EmailAddress
                        {
                            Address = cc.Email,
                            Name = cc.Name
                        }
                    })];
            }

            // BCC-Empfänger
            if (message.Bcc.Any())
            {
                graphMessage.BccRecipients = [.. message.Bcc.Select(bcc => new Recipient
                    {
                        EmailAddress = new EmailAddress
                        {
                            Address = bcc.Email,
                            Name = bcc.Name
                        }
                    })];
            }

            // Nachrichtentext
            if (message.IsHtml ?? message.Body.IsHtml())
            {
                // An explicit IsHtml value wins, and only when it is null does the body's own
                // check decide; true yields an HTML body even when the text is empty.
                graphMessage.Body = new ItemBody
                {
                    ContentType = BodyType.Html,
                    Content = message.Body
                };
            }
            else if (!string.IsNullOrEmpty(message.Body))
            {
                // A plain-text body is only set when there is text, so a message without a body is
                // sent with Body left null.
                graphMessage.Body = new ItemBody
                {
                    ContentType = BodyType.Text,
                    Content = message.Body
                };
            }

            // Priorität
            graphMessage.Importance = message.Priority switch
            {
                EmailPriority.Low => Importance.Low,
                EmailPriority.High => Importance.High,
                _ => Importance.Normal
            };

            // Anhänge
            if (message.Attachments.Any())
            {
                // The attachment list is only created when there is at least one attachment, and
                // each entry becomes a Graph file attachment that carries its bytes inline.
                graphMessage.Attachments = [];

                foreach (var attachment in message.Attachments)
                {
                    // The OData type tells Graph which attachment kind this is, and a missing
                    // content type falls back to the generic binary type application/octet-stream.
                    var fileAttachment = new FileAttachment
                    {
                        OdataType = "#microsoft.graph.fileAttachment",
                        Name = attachment.FileName,
                        ContentBytes = attachment.Content,
                        ContentType = attachment.ContentType ?? "application/octet-stream"
                    };
                    graphMessage.Attachments.Add(fileAttachment);
                }
            }

            return graphMessage;
        }
    }
}
