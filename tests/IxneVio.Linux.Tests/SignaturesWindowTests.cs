using Avalonia.Controls;
using WelnoTix.MailClient.IxneVio.Linux;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Model;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

/// <summary>"Signaturen" (the signatures window) over two stored signatures.</summary>
public sealed class SignaturesWindowTests : IDisposable
{
    readonly string _folder = NewFolder();

    public void Dispose() => DeleteFolder(_folder);

    /// <summary>Signatures only shown, one after the other, are left as stored on OK; the editor shows the last one chosen.</summary>
    [Fact]
    public async Task Shown_signatures_stay_as_stored_on_OK()
    {
        UseFolder(_folder);
        await TestAppBuilder.Session.Dispatch(async () =>
        {
            var session = await LinuxHost.OpenAsync(null, DefaultProfile());
            try
            {
                var stored = new[] { new SignatureItem { Name = "Alice", Html = "-- <br>A." }, new SignatureItem { Name = "Bob", Html = "Gruß<br>B." } };
                foreach (var signature in stored) await session.Items.SaveSignatureAsync(signature);
                var window = new SignaturesWindow(session);
                window.Show();
                var list = window.FindControl<ListBox>("SignatureList")!;
                await Until(() => list.SelectedIndex == 0);
                await Pump();
                list.SelectedIndex = 1;
                await Pump();
                // A signature chosen while the editor still loads the one before is shown as well.
                list.SelectedIndex = 0;
                list.SelectedIndex = 1;
                var editor = window.FindControl<HtmlEditor>("Editor")!;
                await Until(async () => (await editor.GetHtmlAsync()).Contains("B."));
                Click(window.FindControl<Button>("OkButton")!);
                await Until(() => !window.IsVisible);
                Assert.Equal(stored.Select(s => (s.Html, s.ModifiedUtc)), (await session.Items.GetSignaturesAsync()).Select(s => (s.Html, s.ModifiedUtc)));
            }
            finally
            {
                await LinuxHost.CloseAsync();
            }
            return true;
        }, CancellationToken.None);
    }
}
