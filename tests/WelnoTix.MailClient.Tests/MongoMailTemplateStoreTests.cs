/*
 * Runs the file-store round trip against a MongoDB server on the local default port: a layout and
 * two templates are saved, the repeated Id replaces the first template, one template is deleted,
 * and a fresh store on the same database reads back the result.
 */
namespace WelnoTix.MailClient.Tests;

/// <summary>The MongoDB template store against the MongoDB stand-in (stubs/MongoServer, .ci/servers/mongo.sh, 127.0.0.1:27017).</summary>
public class MongoMailTemplateStoreTests
{
    [Fact]
    public async Task TemplatesAndLayoutsRoundTripAndSaveReplacesById()
    {
        // A new database name per run keeps documents from earlier runs out of the single-template
        // assertion.
        string database = "ixnevio_" + Guid.NewGuid().ToString("N");
        var store = MongoMailTemplateStore.Create("mongodb://127.0.0.1:27017", database);
        await store.SaveLayoutAsync(new MailLayout { Id = "firma", Html = "<div>{{Inhalt}}</div>" });
        await store.SaveTemplateAsync(new MailTemplate { Id = "angebot", Subject = "Alt", LayoutId = "firma" });
        await store.SaveTemplateAsync(new MailTemplate { Id = "angebot", Subject = "Neu", LayoutId = "firma", Cc = "a@example.test" });
        await store.SaveTemplateAsync(new MailTemplate { Id = "gruss", Subject = "Hallo" });
        await store.DeleteTemplateAsync("gruss");

        // A second store on the same database sees what the first one wrote.
        var reopened = MongoMailTemplateStore.Create("mongodb://127.0.0.1:27017", database);
        var template = Assert.Single(await reopened.GetTemplatesAsync());
        Assert.Equal(("angebot", "Neu", "firma", "a@example.test"), (template.Id, template.Subject, template.LayoutId, template.Cc));
        Assert.Equal("<div>{{Inhalt}}</div>", Assert.Single(await reopened.GetLayoutsAsync()).Html);
    }
}
