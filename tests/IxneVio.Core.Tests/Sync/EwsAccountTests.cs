/*
 * Runs an ExchangeEws account against a local EWS endpoint and checks mail in both directions plus
 * a calendar save. A separate EwsClient puts a MIME message into the server inbox, which the
 * session's sync must store in the local Inbox folder. A queued send must show up on the SMTP
 * side. A calendar event saved locally must then appear on the server inside the synced calendar
 * folder. Because syncing runs in the background, each result is awaited through UntilAsync or the
 * base class's receive and send helpers rather than read at once.
 */
using System.Text;
using System.Xml.Linq;
using MimeKit;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;
using WelnoTix.MailClient.IxneVio.Sync.Ews;

namespace IxneVio.Core.Tests.Sync;

/// <summary>An EWS account against the EWS stand-in (.ci/servers/ews.sh, 127.0.0.1:22081), which relays to aiosmtpd.</summary>
[Collection(nameof(ProfileFolders))]
public sealed class EwsAccountTests : ProfileSessionTests
{
    protected override int Tries => 120;

    /// <summary>
    /// ISyncHost with no window, no reaction to new mail and no interactive login.
    /// </summary>
    private sealed class Host : ISyncHost
    {
        public nint OwnerWindowHandle => 0;
        public void OnNewMail(MailAccount account, IReadOnlyList<MailItem> messages, IReadOnlyList<string> sounds) { }
        /// <summary>
        /// Login requests are declined at once, so the sync never waits on a user.
        /// </summary>
        public Task<bool> RequestLoginAsync(MailAccount account, string reason) => Task.FromResult(false);
    }

    [Fact]
    public async Task EwsAccount_ReceivesFromTheInbox_SendsThroughTheServer_AndSavesAppointmentsToItsCalendar()
    {
        // The GUID tag makes subjects and the Message-ID unique, so the waits below match only
        // this run's items.
        var tag = Guid.NewGuid().ToString("N");
        var account = new MailAccount
        {
            Kind = AccountKind.ExchangeEws, Name = "EWS", EmailAddress = "alice@ixnevio.test",
            IncomingHost = "http://127.0.0.1:22081/EWS/Exchange.asmx", ProtectedPassword = SecretProtector.Protect("pw1")
        };
        // another client puts a mail into the server's inbox
        using var other = new EwsClient(account, "pw1");
        var mime = $"From: Bob <bob@ixnevio.test>\r\nTo: alice@ixnevio.test\r\nSubject: in {tag}\r\nMessage-ID: <{tag}@test>\r\n\r\nHallo\r\n";
        // The raw MIME is sent as base64 of its UTF-8 bytes inside a Message element, created
        // directly in the server's distinguished inbox folder.
        await other.CreateAsync(new XElement(EwsClient.TypesNamespace + "Message", new XElement(EwsClient.TypesNamespace + "MimeContent",
            Convert.ToBase64String(Encoding.UTF8.GetBytes(mime)))), EwsClient.Distinguished("inbox"), CancellationToken.None);

        // Passing the account lets the session set it up and start syncing it.
        await using var session = await OpenSessionAsync(account, _ => new Host());

        var received = await ReceivedAsync(session, account, "in " + tag);
        Assert.Equal(SpecialFolder.Inbox, (await session.Store.GetAsync<FolderItem>(Collections.Folders, received.FolderId))!.Special);
        Assert.Equal("bob@ixnevio.test", received.FromAddress);

        await session.Mail.QueueSendAsync(account, new MimeMessage([], [MailboxAddress.Parse("bob@ixnevio.test")], "out " + tag,
            new TextPart("plain") { Text = "Gesendet über EWS" }));
        await SentThroughSmtpAsync("out " + tag);

        // Waits for a calendar folder that has a RemoteId, meaning it came from the server; the
        // event needs that folder to be uploaded into.
        var calendar = await UntilAsync(async () => (await session.Store.GetFoldersAsync(account.Id))
            .FirstOrDefault(f => f.Kind == FolderKind.Calendar && f.RemoteId is not null));
        // Tomorrow, 09:00 to 10:00 UTC.
        var ev = new CalendarEvent
        {
            AccountId = account.Id, FolderId = calendar.Id, Subject = "Termin " + tag,
            StartUtc = DateTime.UtcNow.Date.AddDays(1).AddHours(9), EndUtc = DateTime.UtcNow.Date.AddDays(1).AddHours(10)
        };
        await session.Items.SaveEventAsync(ev);
        // The RemoteId appears only after the sync has uploaded the event, so the test polls the
        // store until it is set.
        var remoteId = await UntilAsync(async () => (await session.Store.GetAsync<CalendarEvent>(Collections.Events, ev.Id))?.RemoteId);
        var onServer = Assert.Single(await other.GetItemsAsync([remoteId], EwsMapping.EventShape(), CancellationToken.None));
        Assert.Equal("Termin " + tag, onServer.Element(EwsClient.TypesNamespace + "Subject")?.Value);
        // The server item's parent folder must be the same synced calendar folder.
        Assert.Equal(calendar.RemoteId, (string?)onServer.Element(EwsClient.TypesNamespace + "ParentFolderId")?.Attribute("Id"));
    }
}
