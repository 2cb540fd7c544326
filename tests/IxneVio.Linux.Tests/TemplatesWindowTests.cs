using Avalonia.Controls;
using WelnoTix.MailClient.IxneVio.Linux;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Session;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

/// <summary>"Vorlagen" (the templates window): a shown profile template while the profile names a shared template storage, and "Neu".</summary>
public sealed class TemplatesWindowTests : IDisposable
{
    const string Html = "Die Lieferzeit betr&#228;gt 3 Tage.";
    readonly string _folder = NewFolder();

    public void Dispose() => DeleteFolder(_folder);

    /// <summary>
    /// Opens the profile with the template "Lieferzeit" in its own store, the templates window on it; <paramref name="test"/> gets
    /// the window once the template is shown, then OK is pressed and <paramref name="check"/> runs.
    /// </summary>
    async Task WithTemplateAsync(Action<MailProfile> storage, Action<TemplatesWindow> test, Func<ProfileSession, MailTemplateItem, Task> check)
    {
        UseFolder(_folder);
        await TestAppBuilder.Session.Dispatch(async () =>
        {
            var session = await LinuxHost.OpenAsync(null, DefaultProfile(storage));
            try
            {
                var template = new MailTemplateItem { Kind = TemplateKind.Message, Name = "Lieferzeit", Subject = "Lieferzeit", Html = Html };
                await session.Items.SaveTemplateAsync(template);
                var window = new TemplatesWindow(session, TemplateKind.Message);
                window.Show();
                await Until(() => window.FindControl<TextBox>("NameBox")!.Text == "Lieferzeit");
                await Pump();
                test(window);
                await Pump();
                Click(window.FindControl<Button>("OkButton")!);
                await Until(() => !window.IsVisible);
                await check(session, template);
            }
            finally
            {
                await LinuxHost.CloseAsync();
            }
            return true;
        }, CancellationToken.None);
    }

    /// <summary>OK without an edit leaves the shown template in the profile as it was; nothing goes to the template file.</summary>
    [Fact]
    public async Task Ok_without_edit_leaves_the_shown_template_where_and_as_it_was()
    {
        string file = Path.Combine(_folder, "vorlagen.dctemplates.json");
        await WithTemplateAsync(p => { p.TemplateStorage = TemplateStorageKind.File; p.TemplateFilePath = file; }, _ => { },
            async (session, template) =>
            {
                var kept = Assert.Single(await session.Items.GetTemplatesAsync(TemplateKind.Message));
                Assert.Equal((Html, template.ModifiedUtc), (kept.Html, kept.ModifiedUtc));
                Assert.False(File.Exists(file));
            });
    }

    /// <summary>A template whose name alone is changed reaches the MongoDB template storage with its text as it was, not escaped.</summary>
    [Fact]
    public async Task Renamed_template_keeps_its_text_in_the_Mongo_storage()
    {
        await WithTemplateAsync(p =>
            {
                p.TemplateStorage = TemplateStorageKind.MongoDb;
                p.TemplateMongoConnectionString = "mongodb://127.0.0.1:27017";
                p.TemplateMongoDatabase = "ixnevio_" + Guid.NewGuid().ToString("N");
            },
            window => window.FindControl<TextBox>("NameBox")!.Text = "Lieferzeit neu",
            async (session, _) =>
            {
                var saved = Assert.Single(await session.Profile.CreateTemplateStore()!.GetTemplatesAsync());
                Assert.Equal(("Lieferzeit neu", Html), (saved.Description, saved.Html));
            });
    }

    /// <summary>The new template is shown for editing: what is typed into it is stored with it on OK.</summary>
    [Fact]
    public async Task New_template_is_stored_as_typed()
    {
        UseFolder(_folder);
        await TestAppBuilder.Session.Dispatch(async () =>
        {
            var session = await LinuxHost.OpenAsync(null, DefaultProfile());
            try
            {
                await session.Items.SaveTemplateAsync(new MailTemplateItem { Kind = TemplateKind.Message, Name = "Lieferzeit", Html = "3 Tage" });
                var window = new TemplatesWindow(session, TemplateKind.Message);
                window.Show();
                await Until(() => window.FindControl<TextBox>("NameBox")!.Text == "Lieferzeit");
                await Pump();
                Click(window.FindControl<Button>("NewButton")!);
                await Until(() => window.OwnedWindows.OfType<DialogWindow>().Any());
                var prompt = window.OwnedWindows.OfType<DialogWindow>().Single();
                prompt.FindControl<TextBox>("InputBox")!.Text = "Sofort";
                Click((Button)prompt.FindControl<StackPanel>("ButtonPanel")!.Children[0]);
                await Pump();
                window.FindControl<TextBox>("SubjectBox")!.Text = "Ihre Anfrage";
                window.FindControl<HtmlEditor>("Editor")!.Children.OfType<TextBox>().Single().Text = "Kommt heute.";
                await Pump();
                Click(window.FindControl<Button>("OkButton")!);
                await Until(() => !window.IsVisible);
                var saved = Assert.Single(await session.Items.GetTemplatesAsync(TemplateKind.Message), t => t.Name == "Sofort");
                Assert.Equal(("Ihre Anfrage", "Kommt heute."), (saved.Subject, saved.Html));
            }
            finally
            {
                await LinuxHost.CloseAsync();
            }
            return true;
        }, CancellationToken.None);
    }
}
