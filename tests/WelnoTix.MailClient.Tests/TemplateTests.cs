/*
 * Tests how a stored template and layout become an outgoing message, how content is merged into a
 * layout, and template visibility and sender parsing. FromTemplate copies subject, sender and
 * recipients. It wraps the template HTML in the layout, loads attachment files from disk and lists
 * the unreadable paths instead of failing.
 */
namespace WelnoTix.MailClient.Tests;

public class TemplateTests
{
    [Fact]
    public void FromTemplateFillsMessageInLayoutAndReportsMissingAttachments()
    {
        string file = Path.Combine(Directory.CreateTempSubdirectory("tpl-").FullName, "preise.pdf");
        File.WriteAllBytes(file, [4, 5, 6]);
        string missing = Path.Combine(Path.GetTempPath(), "gibt-es-nicht.pdf");
        // Cc holds one valid address and one invalid entry padded with spaces; only the trimmed
        // valid one reaches the message. Attachments names an existing and a missing file the same
        // way.
        var template = new MailTemplate
        {
            Id = "angebot",
            Subject = "Ihr Angebot",
            Html = "<p>{{Anrede}}, Preis 5$</p>",
            From = "Vertrieb <vertrieb@example.test>",
            Cc = " chef@example.test ; kein-gueltiger-eintrag ",
            Bcc = "archiv@example.test",
            Attachments = file + "; " + missing,
        };
        var layout = new MailLayout { Id = "firma", Html = "<html><body><div>Kopf</div>{{ inhalt }}<div>Fuß</div></body></html>" };

        var message = new EmailMessage();
        message.FromTemplate(template, layout, out List<string> missingAttachments);

        Assert.Equal("angebot", message.TemplateId);
        Assert.Equal("Ihr Angebot", message.Subject);
        // The placeholder written as {{ inhalt }} with spaces and lower case is matched, while
        // {{Anrede}} and the dollar sign pass through unchanged.
        Assert.Equal("<html><body><div>Kopf</div><p>{{Anrede}}, Preis 5$</p><div>Fuß</div></body></html>", message.Body);
        Assert.Equal(("vertrieb@example.test", "Vertrieb"), (message.From.Email, message.From.Name));
        Assert.Equal(["chef@example.test"], message.Cc.Select(c => c.Email));
        Assert.Equal(["archiv@example.test"], message.Bcc.Select(c => c.Email));
        EmailAttachment attachment = Assert.Single(message.Attachments);
        Assert.Equal(("preise.pdf", "application/pdf"), (attachment.FileName, attachment.ContentType));
        Assert.Equal([4, 5, 6], attachment.Content);
        Assert.Equal([missing], missingAttachments);
    }

    [Theory]
    // Without a placeholder the content goes to the end of the body, or of the layout without one.
    [InlineData("<html><body><h1>Kopf</h1></body></html>", "<p>x</p>", "<html><body><h1>Kopf</h1><p>x</p></body></html>")]
    [InlineData("<div>Kopf</div>", "<p>x</p>", "<div>Kopf</div><p>x</p>")]
    // Only the body of a whole document is inserted; every placeholder is filled.
    [InlineData("<td>{{Body}}</td><td>{{MAILBODY}}</td>", "<html><head><title>t</title></head><body class=\"a\"><p>x</p></body></html>", "<td><p>x</p></td><td><p>x</p></td>")]
    [InlineData("", "<p>x</p>", "<p>x</p>")]
    public void MergeIntoLayout(string layout, string content, string expected)
        => Assert.Equal(expected, EmailMessageExtensions.MergeIntoLayout(layout, content));

    [Fact]
    public void TemplateVisibilityAndSenderParsing()
    {
        // A template without users is visible to everyone.
        Assert.True(new MailTemplate().IsVisibleFor("anna"));
        var template = new MailTemplate { Users = "FIRMA\\anna; bernd" };
        Assert.True(template.IsVisibleFor("Anna", "firma"));
        Assert.False(template.IsVisibleFor("anna"));
        Assert.True(template.IsVisibleFor("BERND"));
        // Text without an address gives null; an address alone gives a contact without a name.
        Assert.Null(MailTemplate.ParseContact("kein Absender"));
        Assert.Null(MailTemplate.ParseContact(" "));
        Assert.Null(MailTemplate.ParseContact("nur@example.test")!.Name);
    }
}
