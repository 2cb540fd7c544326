/*
 * Sets up feedback by e-mail against a local SMTP server and submits a suggestion. It then starts
 * the votes flow: the sign-in window gets an address and sends a code, the test reads that code
 * from the server's Maildir sink and confirms it, and the votes list must then contain the
 * suggestion. Profiles use a temporary folder, and Dispose resets the services to default settings
 * before deleting it.
 */
using System.Text.RegularExpressions;
using Avalonia.Controls;
using Avalonia.Interactivity;
using MimeKit;
using WelnoTix.Feedback.Client;
using WelnoTix.MailClient.IxneVio.Linux;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

/// <summary>
/// Hilfe → Abstimmungen: the e-mail code is mailed through the local SMTP server named by Feedback:ServerUrl, confirms
/// the address, and the vote list then shows a suggestion written by Hilfe → Vorschlag.
/// </summary>
public sealed class FeedbackVotesTests : IDisposable
{
    readonly string _folder = NewFolder();
    /// <summary>
    /// The sink directory comes from IXNEVIO_SERVERS when that is set, otherwise from a fixed
    /// default, and is read as a Maildir with new and cur subfolders.
    /// </summary>
    static readonly string Sink = Path.Combine(Environment.GetEnvironmentVariable("IXNEVIO_SERVERS") ?? "/tmp/ixnevio-servers", "smtp-sink");

    public void Dispose()
    {
        LinuxServices.Configure(new AppSettings());
        DeleteFolder(_folder);
    }

    [Fact]
    public async Task Mailed_code_confirms_and_the_vote_list_shows_the_suggestion()
    {
        ProfileManager.Configure(Path.Combine(_folder, "config"), Path.Combine(_folder, "data"));
        LinuxServices.Configure(new AppSettings { Feedback = { Access = "Email", ServerUrl = "smtp://127.0.0.1:22587" } });
        var id = Guid.NewGuid().ToString("N");
        var email = $"feedback-{id}@ixnevio.test";
        var suggestion = "Vorschlag " + id;

        var shown = await TestAppBuilder.Session.Dispatch(async () =>
        {
            await LinuxServices.CreateFeedbackUi(FeedbackBoard.Suggestion).Client.SubmitAsync(new FeedbackSubmission { Text = suggestion });
            var owner = new Window();
            owner.Show();
            try
            {
                // ShowVotesAsync is not awaited here. It keeps running while the test fills the
                // sign-in window, and is awaited only after the votes window is closed.
                var votes = LinuxServices.ShowVotesAsync(owner);
                var signIn = await WaitFor(() => owner.OwnedWindows.OfType<EmailSignInWindow>().FirstOrDefault());
                signIn.FindControl<TextBox>("EmailBox")!.Text = email;
                signIn.FindControl<Button>("SendCodeButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                signIn.FindControl<TextBox>("CodeBox")!.Text = await WaitFor(() => CodeMailedTo(email));
                signIn.FindControl<Button>("ConfirmButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                var window = await WaitFor(() => owner.OwnedWindows.OfType<FeedbackVotesWindow>().FirstOrDefault());
                var list = window.FindControl<ListBox>("VoteList")!;
                var rows = await WaitFor(() => list.ItemsSource?.Cast<FeedbackVoteRow>().ToList() is { Count: > 0 } r ? r : null);
                window.Close();
                await votes;
                return rows.Select(r => r.Text).ToList();
            }
            finally
            {
                owner.Close();
            }
        }, CancellationToken.None);
        Assert.Contains(suggestion, shown);
    }

    /// <summary>The six-digit code of the mail to <paramref name="email"/> in the SMTP server's sink Maildir.</summary>
    static string? CodeMailedTo(string email)
    {
        // Maildir keeps unread mail in new and seen mail in cur, so both are scanned. The first
        // mail to the address wins, and null tells WaitFor to keep probing.
        foreach (var file in Directory.GetFiles(Path.Combine(Sink, "new")).Concat(Directory.GetFiles(Path.Combine(Sink, "cur"))))
        {
            var message = MimeMessage.Load(file);
            if (message.To.Mailboxes.Any(m => m.Address == email))
                return Regex.Match(message.TextBody ?? string.Empty, @"\b\d{6}\b").Value;
        }
        return null;
    }

    static async Task<T> WaitFor<T>(Func<T?> probe) where T : class
    {
        // found is set inside the condition, so the value that ended the wait is the one returned
        // without calling probe again.
        T? found = null;
        await Until(() => (found = probe()) != null, 10);
        return found!;
    }
}
