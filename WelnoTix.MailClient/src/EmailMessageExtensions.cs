using System.Text.RegularExpressions;
using MimeKit;

namespace WelnoTix.MailClient;

/// <summary>
/// Füllt eine <see cref="EmailMessage"/> aus einer Vorlage und setzt den Vorlagentext in ein Layout ein.
/// </summary>
public static class EmailMessageExtensions
{
    /// <summary>Platzhalter, an deren Stelle ein Layout den Text der Vorlage aufnimmt.</summary>
    private static readonly Regex ContentPlaceholderRegex = new(@"\{\{\s*(Inhalt|Body|Content|Template|Mailbody)\s*\}\}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex BodyInnerRegex = new(@"<body\b[^>]*>(?<inner>.*)</body\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
    private static readonly Regex BodyEndRegex = new(@"</body\s*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Setzt den Inhalt an jeder Stelle eines Platzhalters (<c>{{Inhalt}}</c>, <c>{{Body}}</c>, <c>{{Content}}</c>,
    /// <c>{{Template}}</c>, <c>{{Mailbody}}</c>) in das Layout ein. Ist der Inhalt ein ganzes HTML-Dokument, zählt nur
    /// sein body. Ohne Platzhalter steht der Inhalt am Ende des body, ohne body am Ende des Layouts.
    /// </summary>
    public static string MergeIntoLayout(string? layoutHtml, string? contentHtml)
    {
        string content = contentHtml ?? string.Empty;
        Match body = BodyInnerRegex.Match(content);
        if (body.Success)
        {
            content = body.Groups["inner"].Value;
        }

        if (string.IsNullOrEmpty(layoutHtml))
        {
            return content;
        }

        if (ContentPlaceholderRegex.IsMatch(layoutHtml))
        {
            // The evaluator keeps "$" in the content from being read as a substitution.
            return ContentPlaceholderRegex.Replace(layoutHtml, _ => content);
        }

        Match end = BodyEndRegex.Match(layoutHtml);
        return end.Success ? layoutHtml.Insert(end.Index, content) : layoutHtml + content;
    }

    /// <summary>
    /// Übernimmt Betreff, Text (im Layout), Absender, Cc, Bcc und Anhänge einer Vorlage. Anhänge sind Dateipfade;
    /// die nicht gefundenen stehen danach in <paramref name="missingAttachments"/>.
    /// </summary>
    public static void FromTemplate(this EmailMessage message, MailTemplate template, MailLayout? layout, out List<string> missingAttachments)
    {
        missingAttachments = [];
        message.TemplateId = template.Id;
        message.Subject = template.Subject ?? string.Empty;
        message.Body = string.IsNullOrEmpty(layout?.Html) ? template.Html ?? string.Empty : MergeIntoLayout(layout.Html, template.Html);

        EmailContact? from = template.FromContact;
        if (from != null)
        {
            message.From = from;
        }

        message.Cc.AddRange(template.CcList.Select(MailTemplate.ParseContact).OfType<EmailContact>());
        message.Bcc.AddRange(template.BccList.Select(MailTemplate.ParseContact).OfType<EmailContact>());

        foreach (string path in template.AttachmentsList)
        {
            if (!File.Exists(path))
            {
                missingAttachments.Add(path);
                continue;
            }

            string fileName = Path.GetFileName(path);
            message.Attachments.Add(new EmailAttachment
            {
                FileName = fileName,
                Content = File.ReadAllBytes(path),
                ContentType = MimeTypes.GetMimeType(fileName)
            });
        }
    }

    /// <summary>
    /// Lädt die Vorlage mit ihrem Layout aus der Mail-Datenbank und übernimmt sie; nicht gefundene Anhänge kommen zu
    /// <paramref name="missingAttachments"/> hinzu.
    /// </summary>
    public static void FromTemplate(this EmailMessage message, MailDbContext db, string templateId, ref List<string> missingAttachments)
    {
        MailTemplate? template = db.MailTemplates.FindById(templateId);
        if (template == null)
        {
            throw new InvalidOperationException($"Die Vorlage '{templateId}' wurde nicht gefunden.");
        }

        MailLayout? layout = string.IsNullOrWhiteSpace(template.LayoutId) ? null : db.MailLayouts.FindById(template.LayoutId);
        message.FromTemplate(template, layout, out List<string> missing);
        (missingAttachments ??= []).AddRange(missing);
    }

    /// <summary>
    /// Ohne Mail-Datenbank trägt die Nachricht nur die Id der Vorlage.
    /// </summary>
    public static void FromTemplate(this EmailMessage message, string templateId, ref List<string> missingAttachments)
    {
        message.TemplateId = templateId;
    }
}
