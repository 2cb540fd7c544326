/*
 * Runs the empty-trash-on-exit option end to end against the local IMAP server with Bob's mailbox.
 * Two tagged messages are appended straight to Trash through MailKit, and a profile session for
 * Bob receives them. The option is then switched on and saved, and the same quit step the front
 * ends run empties the trash. A fresh IMAP connection finally checks that Trash is empty.
 */
using MailKit;
using MailKit.Net.Imap;
using MimeKit;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace IxneVio.Core.Tests.Sync;

/// <summary>"Gelöschte Elemente beim Beenden leeren" against the local Dovecot, with Bob's mailbox, which no other test uses.</summary>
[Collection(nameof(ProfileFolders))]
public sealed class TrashAtExitTests : ProfileSessionTests
{
    /// <summary>
    /// Answers every password prompt with null, so no prompt waits on input during the test.
    /// </summary>
    private sealed class Host(ProfileSession session) : PromptHost(session)
    {
        public override Task<string?> AskPasswordAsync(MailAccount account, string reason) => Task.FromResult<string?>(null);
    }

    /// <summary>
    /// Plain-text connection to the test server on port 22143 with Bob's credentials; the caller
    /// disposes the client.
    /// </summary>
    private static async Task<ImapClient> BobAsync()
    {
        var imap = new ImapClient();
        await imap.ConnectAsync("127.0.0.1", 22143, MailKit.Security.SecureSocketOptions.None);
        await imap.AuthenticateAsync("bob@ixnevio.test", "pw2");
        return imap;
    }

    [Fact]
    public async Task Quit_WithTheOption_EmptiesTheTrashOnTheServer()
    {
        // A per-run tag keeps these subjects apart from messages left by earlier runs.
        var tag = Guid.NewGuid().ToString("N");
        using (var imap = await BobAsync())
            foreach (var subject in new[] { "trash 1 " + tag, "trash 2 " + tag })
                await (await imap.GetFolderAsync("Trash")).AppendAsync(new AppendRequest(
                    new MimeMessage([MailboxAddress.Parse("alice@ixnevio.test")], [MailboxAddress.Parse("bob@ixnevio.test")], subject, new TextPart("plain") { Text = "weg" })));
        var account = new MailAccount
        {
            Kind = AccountKind.Imap, Name = "Bob", EmailAddress = "bob@ixnevio.test", UserName = "bob@ixnevio.test",
            IncomingHost = "127.0.0.1", IncomingPort = 22143, IncomingSecurity = ConnectionSecurity.None, ProtectedPassword = SecretProtector.Protect("pw2"),
        };
        var session = await OpenSessionAsync(account, s => new Host(s));
        await ReceivedAsync(session, account, "trash 1 " + tag);
        await ReceivedAsync(session, account, "trash 2 " + tag);
        var options = await AppOptions.LoadAsync(session.Store);
        options.EmptyTrashOnExit = true;
        await options.SaveAsync(session.Store);

        // the quit of both front ends (LinuxHost.CloseAsync, MainForm_FormClosing and Program)
        if ((await AppOptions.LoadAsync(session.Store)).EmptyTrashOnExit) await session.Mail.EmptyTrashAsync();
        // The session is disposed before the check connects on its own.
        await session.DisposeAsync();

        using var check = await BobAsync();
        var trash = await check.GetFolderAsync("Trash");
        await trash.OpenAsync(FolderAccess.ReadOnly);
        // Counts the whole folder, so any message left in Bob's Trash, tagged or not, fails the
        // test.
        Assert.Equal(0, trash.Count);
    }
}
