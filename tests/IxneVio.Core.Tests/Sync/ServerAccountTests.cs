/*
 * Runs end-to-end account scenarios against local IMAP, POP3, SMTP, JMAP, ActiveSync and DAV
 * servers. Each test builds a MailAccount, opens a fresh profile session with a prompt host, and
 * polls with UntilAsync until the sync engine has stored or delivered the expected item. A
 * per-instance GUID tag in subjects and collection names keeps mail left on the shared servers by
 * other runs from matching. MailKit's ImapClient plays the other party, putting mail in or
 * checking the server's Sent folder, and a plain HttpClient creates, inspects and removes the DAV
 * collections.
 */
using System.Net;
using System.Text;
using MailKit.Net.Imap;
using MailKit.Search;
using MimeKit;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace IxneVio.Core.Tests.Sync;

/// <summary>
/// Accounts against the local servers of .ci/servers: Dovecot IMAP 22143 / POP3 22110 and aiosmtpd 22587 (mail.sh),
/// Radicale 22232 (mail.sh), Cyrus JMAP 22008 with its IMAP 22144 (cyrus.sh), SOGo ActiveSync 22020 (sogo.sh). Each test opens a profile, adds the
/// account through <see cref="AccountService"/> and lets the session's sync engine do the work.
/// </summary>
[Collection(nameof(ProfileFolders))]
public sealed class ServerAccountTests : ProfileSessionTests
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own tag.
    /// </summary>
    private readonly string _tag = Guid.NewGuid().ToString("N");

    /// <summary>A password prompt answers with <see cref="Password"/>.</summary>
    private sealed class Host(ProfileSession session) : PromptHost(session)
    {
        /// <summary>
        /// What every prompt returns. Null leaves the prompt unanswered.
        /// </summary>
        public string? Password { get; init; }
        /// <summary>
        /// The number of prompts asked so far. The wrong-password test expects exactly one.
        /// </summary>
        public int Prompts;
        /// <summary>
        /// Incremented with Interlocked because the sync engine, not the test, calls this.
        /// </summary>
        public override Task<string?> AskPasswordAsync(MailAccount account, string reason) { Interlocked.Increment(ref Prompts); return Task.FromResult(Password); }
    }

    /// <summary>
    /// Assigned by OpenAsync's host factory, so it is only set once a session has been opened.
    /// </summary>
    private Host _host = null!;

    /// <summary>
    /// The factory stores the new host in _host before the coordinator starts with it.
    /// </summary>
    private Task<ProfileSession> OpenAsync(MailAccount account, string? promptPassword = null) =>
        OpenSessionAsync(account, session => _host = new Host(session) { Password = promptPassword });

    /// <summary>Another client puts a mail from Bob into the IMAP server's INBOX.</summary>
    private static async Task AppendAsync(int port, string user, string subject)
    {
        using var imap = new ImapClient();
        await imap.ConnectAsync("127.0.0.1", port, MailKit.Security.SecureSocketOptions.None);
        // Logs in with pw1 whatever password the account under test holds, so the mail is there
        // even for a wrong-password account.
        await imap.AuthenticateAsync(user, "pw1");
        var message = new MimeMessage([MailboxAddress.Parse("bob@ixnevio.test")], [MailboxAddress.Parse("alice@ixnevio.test")], subject,
            new TextPart("plain") { Text = "Hallo Alice" });
        await imap.Inbox.AppendAsync(new MailKit.AppendRequest(message));
        await imap.DisconnectAsync(true);
    }

    /// <summary>
    /// The From list is empty; only Bob is a recipient.
    /// </summary>
    private static MimeMessage Outgoing(string subject) =>
        new([], [MailboxAddress.Parse("bob@ixnevio.test")], subject, new TextPart("plain") { Text = "Gesendet aus IxneVio" });

    /// <summary>
    /// The incoming port is 22110 for POP3 and 22143 otherwise, all without TLS. The password is
    /// protected with the key the base constructor installed, so the session can unprotect it.
    /// </summary>
    private static MailAccount Dovecot(AccountKind kind, string password) => new()
    {
        Kind = kind, Name = kind.ToString(), EmailAddress = "alice@ixnevio.test", UserName = "alice@ixnevio.test",
        IncomingHost = "127.0.0.1", IncomingPort = kind == AccountKind.Pop3 ? 22110 : 22143, IncomingSecurity = ConnectionSecurity.None,
        ProtectedPassword = SecretProtector.Protect(password),
        SmtpHost = "127.0.0.1", SmtpPort = 22587, SmtpSecurity = ConnectionSecurity.None,
    };

    [Fact]
    public async Task Imap_ReceivesSends_AndKeepsTheCopyInSentOnTheServer()
    {
        var account = Dovecot(AccountKind.Imap, "pw1");
        // The mail is appended before the session opens, so the first sync must fetch it.
        await AppendAsync(22143, "alice@ixnevio.test", "in " + _tag);
        await using var session = await OpenAsync(account);

        var received = await ReceivedAsync(session, account, "in " + _tag);
        // The stored mail's folder must be the one marked Inbox.
        Assert.Equal(SpecialFolder.Inbox, (await session.Store.GetAsync<FolderItem>(Collections.Folders, received.FolderId))!.Special);

        await session.Mail.QueueSendAsync(account, Outgoing("out " + _tag));
        // The SMTP sink writes the envelope recipient into the stored file, which shows the mail
        // went to Bob.
        Assert.Contains("X-Envelope-To: bob@ixnevio.test", File.ReadAllText(await SentThroughSmtpAsync("out " + _tag)));
        using var imap = new ImapClient();
        await imap.ConnectAsync("127.0.0.1", 22143, MailKit.Security.SecureSocketOptions.None);
        await imap.AuthenticateAsync("alice@ixnevio.test", "pw1");
        // A separate read-only IMAP login checks the server's Sent folder. UntilAsync needs a
        // non-null value, so the probe returns the folder once the search finds the subject.
        var sent = await imap.GetFolderAsync("Sent");
        await sent.OpenAsync(MailKit.FolderAccess.ReadOnly);
        await UntilAsync(async () => (await sent.SearchAsync(SearchQuery.SubjectContains("out " + _tag))).Count > 0 ? sent : null);
    }

    [Fact]
    public async Task Imap_WithoutACopyOnTheServer_KeepsTheSentMailInSent()
    {
        var account = Dovecot(AccountKind.Imap, "pw1");
        // With no copy on the server, the sent mail must end up in the local Sent folder instead.
        account.SaveSentOnServer = false;
        await using var session = await OpenAsync(account);
        // Sent once the folders are known: mail sent before the first sync has no Sent folder to stay in.
        var sent = await UntilAsync(() => session.Store.GetSpecialFolderAsync(account.Id, SpecialFolder.Sent));

        await session.Mail.QueueSendAsync(account, Outgoing("local sent " + _tag));
        await SentThroughSmtpAsync("local sent " + _tag);
        await UntilAsync(async () => (await session.Store.QueryAsync<MailItem>(Collections.Messages, StoreQuery.By("FolderId", sent.Id)))
            .FirstOrDefault(m => m.Subject == "local sent " + _tag));
    }

    [Fact]
    public async Task Imap_WrongPassword_AsksForThePasswordAndThenSyncs()
    {
        // The stored password is wrong, while the prompt answers pw1.
        var account = Dovecot(AccountKind.Imap, "falsch");
        await AppendAsync(22143, "alice@ixnevio.test", "login " + _tag);
        await using var session = await OpenAsync(account, promptPassword: "pw1");

        await ReceivedAsync(session, account, "login " + _tag);
        // The failed login led to exactly one prompt, and the saved account no longer needs a
        // login.
        Assert.Equal(1, _host.Prompts);
        Assert.False((await session.Store.GetAsync<MailAccount>(Collections.Accounts, account.Id))!.NeedsLogin);
    }

    [Fact]
    public async Task Pop3_Receives()
    {
        // POP3 reads the same Dovecot mailbox, so a mail appended over IMAP on 22143 can be
        // fetched on 22110.
        var account = Dovecot(AccountKind.Pop3, "pw1");
        await AppendAsync(22143, "alice@ixnevio.test", "pop " + _tag);
        await using var session = await OpenAsync(account);

        var received = await ReceivedAsync(session, account, "pop " + _tag);
        Assert.Equal("bob@ixnevio.test", received.FromAddress);
    }

    [Fact]
    public async Task Jmap_ReceivesAndSends()
    {
        // The user name is the bare "alice" and IncomingHost is the JMAP URL. No SMTP host is set,
        // yet the sending below must reach the SMTP sink.
        var account = new MailAccount
        {
            Kind = AccountKind.Jmap, Name = "JMAP", EmailAddress = "alice@ixnevio.test", UserName = "alice",
            IncomingHost = "http://127.0.0.1:22008/jmap/", ProtectedPassword = SecretProtector.Protect("pw1"),
        };
        // The incoming mail goes through Cyrus's own IMAP port 22144, not Dovecot's.
        await AppendAsync(22144, "alice", "jmap in " + _tag);
        await using var session = await OpenAsync(account);

        await ReceivedAsync(session, account, "jmap in " + _tag);
        await session.Mail.QueueSendAsync(account, Outgoing("jmap out " + _tag));
        await SentThroughSmtpAsync("jmap out " + _tag);
    }

    [Fact]
    public async Task ActiveSync_SyncsTheFolders_AndSends()
    {
        var account = new MailAccount
        {
            Kind = AccountKind.ExchangeActiveSync, Name = "EAS", EmailAddress = "alice@ixnevio.test", UserName = "alice@ixnevio.test",
            IncomingHost = "http://127.0.0.1:22020/SOGo/Microsoft-Server-ActiveSync", ProtectedPassword = SecretProtector.Protect("pw1"),
        };
        await using var session = await OpenAsync(account);

        // The Inbox counts as synced once it has a RemoteId from the server; only then is the mail
        // sent.
        await UntilAsync(async () => (await session.Store.GetFoldersAsync(account.Id))
            .FirstOrDefault(f => f.Special == SpecialFolder.Inbox && f.RemoteId is not null));
        await session.Mail.QueueSendAsync(account, Outgoing("eas out " + _tag));
        await SentThroughSmtpAsync("eas out " + _tag);
    }

    [Fact]
    public async Task CalDav_PullsAndPushesAnEventAContactAndATask()
    {
        // The client never creates collections: a calendar, a task list and an address book of this test's own.
        using var http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:22232/alice/") };
        // Preemptive Basic authentication for the collection setup and the server-side checks.
        http.DefaultRequestHeaders.Authorization = new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("alice:pw1")));
        http.DefaultRequestHeaders.ConnectionClose = true; // Radicale answers HTTP/1.0 and closes each connection
        async Task SendAsync(string method, string path, string body, string type, HttpStatusCode expected)
        {
            using var response = await http.SendAsync(new HttpRequestMessage(new HttpMethod(method), path) { Content = new StringContent(body, Encoding.UTF8, type) });
            Assert.Equal(expected, response.StatusCode);
        }
        // An MKCALENDAR body that limits the calendar to one component type and names it with the
        // tag.
        string Calendar(string comp) => $"""<C:mkcalendar xmlns:D="DAV:" xmlns:C="urn:ietf:params:xml:ns:caldav"><D:set><D:prop><D:displayname>{comp} {_tag}</D:displayname><C:supported-calendar-component-set><C:comp name="{comp}"/></C:supported-calendar-component-set></D:prop></D:set></C:mkcalendar>""";
        await SendAsync("MKCALENDAR", $"cal-{_tag}/", Calendar("VEVENT"), "application/xml", HttpStatusCode.Created);
        await SendAsync("MKCALENDAR", $"tasks-{_tag}/", Calendar("VTODO"), "application/xml", HttpStatusCode.Created);
        await SendAsync("MKCOL", $"book-{_tag}/", $"""<D:mkcol xmlns:D="DAV:" xmlns:CR="urn:ietf:params:xml:ns:carddav"><D:set><D:prop><D:resourcetype><D:collection/><CR:addressbook/></D:resourcetype><D:displayname>Kontakte {_tag}</D:displayname></D:prop></D:set></D:mkcol>""", "application/xml", HttpStatusCode.Created);
        try
        {
            // The event lies on the next UTC day; the same day stamps the task.
            var day = DateTime.UtcNow.Date.AddDays(1).ToString("yyyyMMdd");
            await SendAsync("PUT", $"cal-{_tag}/ev.ics", $"BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//test//DE\r\nBEGIN:VEVENT\r\nUID:ev-{_tag}\r\nDTSTAMP:{day}T080000Z\r\nDTSTART:{day}T090000Z\r\nDTEND:{day}T100000Z\r\nSUMMARY:Termin {_tag}\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n", "text/calendar", HttpStatusCode.Created);
            await SendAsync("PUT", $"tasks-{_tag}/t.ics", $"BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//test//DE\r\nBEGIN:VTODO\r\nUID:t-{_tag}\r\nDTSTAMP:{day}T080000Z\r\nSUMMARY:Aufgabe {_tag}\r\nEND:VTODO\r\nEND:VCALENDAR\r\n", "text/calendar", HttpStatusCode.Created);
            await SendAsync("PUT", $"book-{_tag}/c.vcf", $"BEGIN:VCARD\r\nVERSION:3.0\r\nUID:c-{_tag}\r\nFN:Karla {_tag}\r\nN:{_tag};Karla;;;\r\nEMAIL:karla@ixnevio.test\r\nEND:VCARD\r\n", "text/vcard", HttpStatusCode.Created);

            // The account gets only the server root, yet items from the three tag collections are
            // expected below.
            var account = new MailAccount
            {
                Kind = AccountKind.CalDav, Name = "DAV", EmailAddress = "alice@ixnevio.test", UserName = "alice",
                IncomingHost = "http://127.0.0.1:22232/", ProtectedPassword = SecretProtector.Protect("pw1"),
            };
            await using var session = await OpenAsync(account);

            // pulled from the server
            var ev = await UntilAsync(async () => (await session.Store.QueryAsync<CalendarEvent>(Collections.Events, StoreQuery.By("AccountId", account.Id))).FirstOrDefault(e => e.Subject == "Termin " + _tag));
            var task = await UntilAsync(async () => (await session.Store.QueryAsync<TaskItem>(Collections.Tasks, StoreQuery.By("AccountId", account.Id))).FirstOrDefault(t => t.Subject == "Aufgabe " + _tag));
            // The contact is found by its surname, which the vCard's N line sets to the tag.
            var contact = await UntilAsync(async () => (await session.Store.QueryAsync<ContactItem>(Collections.Contacts, StoreQuery.By("AccountId", account.Id))).FirstOrDefault(c => c.Surname == _tag));
            Assert.Equal("karla@ixnevio.test", contact.PrimaryEmail);
            // a data account carries no mail, so it has no mail folder (no outbox)
            Assert.DoesNotContain(await session.Store.GetFoldersAsync(account.Id), f => f.Kind == FolderKind.Mail);

            // pushed to the server: new items in the same folders
            await session.Items.SaveEventAsync(new CalendarEvent { AccountId = account.Id, FolderId = ev.FolderId, Subject = "Neu " + _tag, StartUtc = ev.StartUtc.AddHours(2), EndUtc = ev.EndUtc.AddHours(2) });
            await session.Items.SaveTaskAsync(new TaskItem { AccountId = account.Id, FolderId = task.FolderId, Subject = "Neue Aufgabe " + _tag });
            await session.Items.SaveContactAsync(new ContactItem { AccountId = account.Id, FolderId = contact.FolderId, GivenName = "Kurt", Surname = "Neu" + _tag, DisplayName = "Kurt Neu" + _tag });
            // Each pair names a collection and a text the pushed item must contain there. The
            // contact is matched by its surname alone.
            foreach (var (path, text) in new[] { ($"cal-{_tag}/", "SUMMARY:Neu " + _tag), ($"tasks-{_tag}/", "SUMMARY:Neue Aufgabe " + _tag), ($"book-{_tag}/", "Neu" + _tag) })
                await UntilAsync(async () => await FindOnServerAsync(http, path, text));
        }
        finally
        {
            // Deleted in finally, so a failed assertion does not leave the tag's collections on
            // the server.
            foreach (var path in new[] { $"cal-{_tag}/", $"tasks-{_tag}/", $"book-{_tag}/" })
                (await http.DeleteAsync(path)).Dispose();
        }
    }

    [Fact]
    public async Task CalDav_AFailedOperation_LeavesTheNextOneOfTheBatchWorking()
    {
        var account = new MailAccount
        {
            Kind = AccountKind.CalDav, Name = "DAV", EmailAddress = "alice@ixnevio.test", UserName = "alice",
            IncomingHost = "http://127.0.0.1:22232/", ProtectedPassword = SecretProtector.Protect("pw1"),
        };
        // Opened without an account so the operations can be stored before the account's first
        // sync is requested.
        await using var session = await OpenSessionAsync(null, s => _host = new Host(s));
        // Bob's collection is closed to Alice, so the first delete fails; the second one finds nothing to delete and is done.
        var failing = new PendingOperation { AccountId = account.Id, Kind = PendingOperationKind.DeleteEvent, RemoteId = $"/bob/{_tag}.ics", CreatedUtc = DateTime.UtcNow.AddMinutes(-1) };
        var next = new PendingOperation { AccountId = account.Id, Kind = PendingOperationKind.DeleteEvent, RemoteId = $"/alice/{_tag}.ics" };
        // The account is stored first: operations of an unknown account are removed by the engine.
        await session.Accounts.AddAsync(account);
        // Both operations are stored in one call, so one sync run meets them together.
        await session.Store.UpsertManyAsync(Collections.Pending, [failing, next]);
        await session.RequestSyncAsync(account.Id);

        // The probe maps three states to values. The operation being gone gives "done". Tried and
        // still present gives its LastError, which fails the equality. Not yet tried gives null
        // and keeps polling.
        var outcome = await UntilAsync(async () => await session.Store.GetAsync<PendingOperation>(Collections.Pending, next.Id) is { } left
            ? left.Attempts > 0 ? left.LastError : null : "done");
        Assert.Equal("done", outcome);
        // The failed operation stays stored with its attempt count raised.
        Assert.True((await session.Store.GetAsync<PendingOperation>(Collections.Pending, failing.Id))!.Attempts > 0);
    }

    /// <summary>The body of the first resource in a collection that contains the text, or null.</summary>
    private static async Task<string?> FindOnServerAsync(HttpClient http, string collection, string text)
    {
        // PROPFIND with Depth 1 lists the collection and its direct members.
        using var list = await http.SendAsync(new HttpRequestMessage(new HttpMethod("PROPFIND"), collection) { Headers = { { "Depth", "1" } } });
        var xml = await list.Content.ReadAsStringAsync();
        // Takes each href whatever its namespace prefix and skips those ending in '/', such as the
        // collection itself.
        foreach (var href in System.Text.RegularExpressions.Regex.Matches(xml, "<[A-Za-z]*:?href>([^<]+)</").Select(m => m.Groups[1].Value).Where(h => !h.EndsWith('/')))
        {
            // The hrefs are server paths, resolved against the base address.
            var body = await http.GetStringAsync(new Uri(http.BaseAddress!, href));
            if (body.Contains(text)) return body;
        }
        return null;
    }
}
