/*
 * Checks that the file-backed template store keeps layouts and templates in a JSON file that a
 * second store on the same path reads back. Saving a template with an existing Id replaces it,
 * deleting removes it, and deleting an unknown layout Id passes without an exception.
 */
namespace WelnoTix.MailClient.Tests;

public class FileMailTemplateStoreTests
{
    [Fact]
    public async Task TemplatesAndLayoutsSurviveInTheFileAndSaveReplacesById()
    {
        // The path lies in a subfolder that does not exist yet, and the saves that follow still
        // succeed there.
        string path = Path.Combine(Directory.CreateTempSubdirectory("tplstore-").FullName, "sub", "vorlagen.json");
        var store = new FileMailTemplateStore(path);
        await store.SaveLayoutAsync(new MailLayout { Id = "firma", Html = "<div>{{Inhalt}}</div>" });
        await store.SaveTemplateAsync(new MailTemplate { Id = "angebot", Subject = "Alt", LayoutId = "firma" });
        await store.SaveTemplateAsync(new MailTemplate { Id = "angebot", Subject = "Neu", LayoutId = "firma", Cc = "a@example.test" });
        await store.SaveTemplateAsync(new MailTemplate { Id = "gruss", Subject = "Hallo" });
        await store.DeleteTemplateAsync("gruss");
        await store.DeleteLayoutAsync("gibt-es-nicht");

        // A second store on the same file sees what the first one wrote.
        var reopened = new FileMailTemplateStore(path);
        var template = Assert.Single(await reopened.GetTemplatesAsync());
        Assert.Equal(("angebot", "Neu", "firma", "a@example.test"), (template.Id, template.Subject, template.LayoutId, template.Cc));
        Assert.Equal("<div>{{Inhalt}}</div>", Assert.Single(await reopened.GetLayoutsAsync()).Html);
        Assert.Equal("Datei: " + path, reopened.Description);
    }
}
