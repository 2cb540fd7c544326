/*
 * Exercises compose on Linux against the local test mail servers. WithAccountAsync opens the main
 * window on a fresh profile, adds alice's IMAP account and waits until its Drafts folder is known,
 * then runs the test body on the UI dispatcher. NewMailAsync and Type fill a compose window, and
 * DraftsAsync reads drafts back from the store. Sent mail is checked in the SMTP sink folder, and
 * saved drafts through a direct IMAP connection. The template test uses its own profile without an
 * account, and the editor test loads the embedded HTML into a web view when a display is
 * available.
 */
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Interactivity;
using FolderAccess = MailKit.FolderAccess;
using MailKit.Net.Imap;
using MailKit.Search;
using WelnoTix.MailClient.IxneVio.Linux;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

/// <summary>
/// Compose on Linux with an IMAP account on the local Dovecot/aiosmtpd: drafts saved, reopened and sent; the
/// template storage the profile names; the HTML editor's document.
/// </summary>
public sealed class ComposeDraftTests : IDisposable
{
    static HeadlessUnitTestSession Session => TestAppBuilder.Session;
    /// <summary>
    /// Root of the test servers' working files; the default applies when the variable is unset or
    /// empty, and the SMTP sink lies below it.
    /// </summary>
    static readonly string Servers = Environment.GetEnvironmentVariable("IXNEVIO_SERVERS") is { Length: > 0 } s ? s : "/tmp/ixnevio-servers";
    readonly string _folder = NewFolder();

    public void Dispose() => DeleteFolder(_folder);

    /// <summary>Opens the main window on a fresh profile with alice's IMAP account set up as the account window does.</summary>
    async Task WithAccountAsync(Func<MainWindow, ProfileSession, Task> test, Action<MailProfile>? setup = null)
    {
        // Each test instance works in its own folder, which Dispose deletes again.
        UseFolder(_folder);
        await Session.Dispatch(() => OpenMainWindowAsync(DefaultProfile(setup), new MainWindow { Width = 1400, Height = 900 }, async (window, session) =>
        {
            // Attaches the session with offerAccounts off; the account is added directly below.
            await window.AttachAsync(session, offerAccounts: false);
            var account = new MailAccount
            {
                Kind = AccountKind.Imap, Name = "Alice", SenderName = "Alice", EmailAddress = "alice@ixnevio.test",
                IncomingHost = "127.0.0.1", IncomingPort = 22143, IncomingSecurity = ConnectionSecurity.None,
                UserName = "alice@ixnevio.test", ProtectedPassword = SecretProtector.Protect("pw1"),
                SmtpHost = "127.0.0.1", SmtpPort = 22587, SmtpSecurity = ConnectionSecurity.None,
            };
            await session.Accounts.AddAsync(account);
            // Waits until folder sync has found the server's Drafts folder, so saved drafts have
            // somewhere to be uploaded.
            await Until(async () => (await session.Store.GetFoldersAsync(account.Id))
                .Any(f => f.Special == SpecialFolder.Drafts && f.RemoteId != null));
            await test(window, session);
            return true;
        }), CancellationToken.None);
    }

    /// <summary>Opens a new mail to bob with the subject, types the text into the editor's text box.</summary>
    static async Task<ComposeWindow> NewMailAsync(MainWindow window, ProfileSession session, string subject, string text)
    {
        await ComposeWindow.NewAsync(window, session, [new AddressInfo("Bob", "bob@ixnevio.test")], subject);
        // The window just opened is the last owned compose window.
        var compose = window.OwnedWindows.OfType<ComposeWindow>().Last();
        await Pump();
        Type(compose, text);
        return compose;
    }

    static void Type(ComposeWindow compose, string text)
    {
        var editor = compose.FindControl<HtmlEditor>("Editor")!;
        // Type writes into the editor's text box, so the editor must be in plain-text mode.
        Assert.True(editor.PlainTextMode);
        var box = editor.Children.OfType<TextBox>().Single();
        box.Text = text;
    }

    static async Task<List<MailItem>> DraftsAsync(ProfileSession session, string subject)
    {
        var accounts = await session.Accounts.GetAllAsync();
        var drafts = new List<MailItem>();
        foreach (var account in accounts)
            if (await session.Store.GetSpecialFolderAsync(account.Id, SpecialFolder.Drafts) is { } folder)
                drafts.AddRange((await session.Mail.GetMessagesAsync(folder.Id)).Where(m => m.Subject == subject));
        return drafts;
    }

    /// <summary>
    /// A plain-text draft comes back from the store as the renderer's pre block; reopened and sent, the mail
    /// must reach the SMTP server as the text that was typed, not as encoded markup.
    /// </summary>
    [Fact]
    public async Task Plain_text_draft_reopened_and_sent_arrives_as_typed()
    {
        string subject = "Entwurf " + Guid.NewGuid();
        // CRLF line breaks and angle brackets: if the body went out as encoded markup, "<mit>"
        // would not arrive as typed.
        string text = "Hallo Bob,\r\nzwei Zeilen <mit> Klammern.\r\nGruß Alice";
        await WithAccountAsync(async (window, session) =>
        {
            var compose = await NewMailAsync(window, session, subject, text);
            // Ctrl+S saves the draft; the test waits until exactly one copy is in the store.
            compose.KeyPress(Key.S, RawInputModifiers.Control, PhysicalKey.S, "s");
            await Until(async () => (await DraftsAsync(session, subject)).Count == 1);
            compose.Close();

            var draft = (await DraftsAsync(session, subject)).Single();
            await ComposeWindow.OpenDraftAsync(window, session, draft);
            var reopened = window.OwnedWindows.OfType<ComposeWindow>().Last();
            await Pump();
            // Sends by raising the click event; the sink is then polled for a file containing the
            // unique subject.
            reopened.FindControl<Button>("SendButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            string sink = Path.Combine(Servers, "smtp-sink", "new");
            string? file = null;
            // The lambda assigns file as a side effect, so after the wait it holds the matching
            // path.
            await Until(() => Task.FromResult((file = Directory.GetFiles(sink).FirstOrDefault(f => File.ReadAllText(f).Contains(subject))) != null));
            var sent = await MimeKit.MimeMessage.LoadAsync(file!);
            // No HTML part may be present: the reopened draft must go out as plain text only.
            Assert.Null(sent.HtmlBody);
            // Line endings are normalised and trailing whitespace dropped before comparing, since
            // the sent text may use CRLF and end with a line break.
            Assert.Equal(text.Replace("\r\n", "\n"), sent.TextBody.Replace("\r\n", "\n").TrimEnd());
        });
    }

    /// <summary>Saving a draft a second time replaces the copy on the IMAP server instead of adding one.</summary>
    [Fact]
    public async Task Saving_a_draft_twice_leaves_one_on_the_server()
    {
        string subject = "Zweimal " + Guid.NewGuid();
        await WithAccountAsync(async (window, session) =>
        {
            var compose = await NewMailAsync(window, session, subject, "Erster Stand");
            compose.KeyPress(Key.S, RawInputModifiers.Control, PhysicalKey.S, "s");
            // The first save must reach the server, with RemoteId set, before the second, so the
            // second has a server copy to replace.
            await Until(async () => (await DraftsAsync(session, subject)).Any(d => d.RemoteId != null));
            Type(compose, "Zweiter Stand");
            compose.KeyPress(Key.S, RawInputModifiers.Control, PhysicalKey.S, "s");
            // Done once exactly one stored draft with a RemoteId is left and the pending queue
            // holds nothing but SyncNow entries, so no upload or delete is still outstanding.
            await Until(async () => (await DraftsAsync(session, subject)) is [{ RemoteId: not null } d]
                && (await session.Store.QueryAsync(Collections.Pending, StoreQuery.All())).Count(o => o.Kind != PendingOperationKind.SyncNow) == 0);

            using var imap = new ImapClient();
            await imap.ConnectAsync("127.0.0.1", 22143, MailKit.Security.SecureSocketOptions.None);
            await imap.AuthenticateAsync("alice@ixnevio.test", "pw1");
            var account = (await session.Accounts.GetAllAsync()).Single(a => a.Kind == AccountKind.Imap);
            // The Drafts folder's RemoteId is the IMAP folder name used to open it.
            var drafts = await imap.GetFolderAsync((await session.Store.GetSpecialFolderAsync(account.Id, SpecialFolder.Drafts))!.RemoteId!);
            await drafts.OpenAsync(FolderAccess.ReadOnly);
            // NotDeleted leaves out messages only flagged \Deleted and not yet expunged, so a
            // replaced copy in that state does not count.
            var found = await drafts.SearchAsync(SearchQuery.SubjectContains(subject).And(SearchQuery.NotDeleted));
            Assert.Single(found);
            var kept = await drafts.GetMessageAsync(found[0]);
            // The one remaining copy must carry the second text.
            Assert.Contains("Zweiter Stand", kept.TextBody);
            await imap.DisconnectAsync(true);
        });
    }

    /// <summary>Templates saved while the profile names a template file land in that file and are read from it.</summary>
    [Fact]
    public async Task Templates_saved_with_file_storage_land_in_that_file()
    {
        // The template file lies in the test's own folder, which Dispose removes.
        string file = Path.Combine(_folder, "vorlagen.dctemplates.json");
        string name = "Vorlage " + Guid.NewGuid();
        UseFolder(_folder);
        await Session.Dispatch(async () =>
        {
            var profile = DefaultProfile(p =>
            {
                p.TemplateStorage = TemplateStorageKind.File;
                p.TemplateFilePath = file;
            });
            // Opens a session for this profile without a main window.
            var session = await LinuxHost.OpenAsync(null, profile);
            try
            {
                await session.Items.SaveTemplateToStorageAsync(new MailTemplateItem { Kind = TemplateKind.Message, Name = name, Subject = "Betreff", Html = "<p>Text</p>" });
                using var json = JsonDocument.Parse(File.ReadAllText(file));
                // The file holds a Templates array whose entries carry the template name as
                // Description.
                Assert.Contains(json.RootElement.GetProperty("Templates").EnumerateArray(), t => t.GetProperty("Description").GetString() == name);
                // Reading through the storage-aware call must return the same template with its
                // HTML.
                Assert.Contains(await session.Items.GetTemplatesWithStorageAsync(TemplateKind.Message), t => t.Name == name && t.Html == "<p>Text</p>");
                // Nothing may be written to the store's Templates collection while file storage is
                // set.
                Assert.Empty(await session.Store.QueryAsync(Collections.Templates, StoreQuery.All()));
            }
            finally
            {
                // Closing in finally keeps a failed assert from leaving the session open.
                await LinuxHost.CloseAsync();
            }
            return true;
        }, CancellationToken.None);
    }

    /// <summary>Every function HtmlEditor calls in its document.</summary>
    static readonly string[] EditorFunctions =
    [
        "setHtml", "getHtml", "getMailHtml", "getText", "selText", "selHtml", "insertHtml", "insertQuote", "quoteAtCaret",
        "replaceSignature", "setGreeting", "replaceQuickText", "insertTable", "imageInfo", "setImage", "deleteImage",
        "setPlaceholder", "setSpellcheck", "setPasteTidy", "insertTidyHtml", "setBaseStyle", "setFontSize", "setLineHeight",
        "setBlockSpacing", "tidySpacing", "startPainter", "stopPainter", "painterPointerUp", "caretToStart", "focusEditor",
        "focusBelowGreeting", "exec", "setAutoEmoji", "setShortcuts",
    ];

    /// <summary>
    /// The editor's document is embedded under the name HtmlEditor loads. With WebKitGTK and a display (Xvfb) it is
    /// loaded into a real web view: every function HtmlEditor calls exists, getHtml answers what setHtml put in, and
    /// the change reaches the host as a "dirty" message. Without a display only the names are looked for in the text.
    /// </summary>
    [Fact]
    public async Task Editor_document_loads_and_answers_getHtml_after_setHtml()
    {
        // HtmlEditor loads its document from this manifest resource name in its own assembly.
        using var stream = typeof(HtmlEditor).Assembly.GetManifestResourceStream("IxneVio.Editor.html");
        Assert.NotNull(stream);
        string document = new StreamReader(stream).ReadToEnd();
        // The document must contain this image source list; it is checked as text whether or not a
        // display exists.
        Assert.Contains("img-src data: cid: blob:", document);
        // Without DISPLAY or WebKit, only a text search for each function declaration is possible.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")) || !WebKitSupport.IsAvailable)
        {
            Assert.All(EditorFunctions, f => Assert.Contains("function " + f + "(", document));
            return;
        }
        await Session.Dispatch(async () =>
        {
            var dialog = new NativeWebDialog();
            // Continuations run asynchronously, so the awaiting test code does not resume inside
            // the navigation event handler.
            var loaded = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            var messages = new List<string>();
            dialog.NavigationCompleted += (_, _) => loaded.TrySetResult();
            dialog.WebMessageReceived += (_, e) => messages.Add(e.Body ?? string.Empty);
            dialog.Show();
            try
            {
                dialog.NavigateToString(document);
                // WhenAny returns the load task only if navigation completes within 30 seconds;
                // otherwise the delay wins and the assert fails.
                Assert.Same(loaded.Task, await Task.WhenAny(loaded.Task, Task.Delay(TimeSpan.FromSeconds(30))));
                async Task<string> Call(string expression)
                {
                    // Wrapping the value in {v:…} and stringifying always yields JSON; if the
                    // result comes back as a quoted string, it is decoded once more before v is
                    // read.
                    string raw = await dialog.InvokeScript("JSON.stringify({v:" + expression + "})") ?? string.Empty;
                    if (raw.StartsWith('"')) raw = JsonSerializer.Deserialize<string>(raw)!;
                    return JsonDocument.Parse(raw).RootElement.GetProperty("v").GetString()!;
                }
                // Each "typeof name" yields "function" when the name is defined, so for two names
                // the expected string would be "function,function".
                Assert.Equal(string.Join(",", EditorFunctions.Select(_ => "function")),
                    await Call("[" + string.Join(",", EditorFunctions.Select(f => "typeof " + f)) + "].join()"));
                // The HTML is serialized as a JSON string, which is also a valid script string
                // literal.
                await dialog.InvokeScript("setHtml(" + JsonSerializer.Serialize("<div>Hallo <b>Welt</b></div>") + ")");
                Assert.Equal("<div>Hallo <b>Welt</b></div>", await Call("getHtml()"));
                // The change made by setHtml must reach the host as a web message containing
                // "dirty".
                await Until(() => Task.FromResult(messages.Any(m => m.Contains("\"dirty\""))));
            }
            finally
            {
                // Closes the dialog even when an assert fails.
                dialog.Close();
            }
            return true;
        }, CancellationToken.None);
    }

    /// <summary>Polls until the condition holds, running the dispatcher in between; fails after 60 seconds.</summary>
    static Task Until(Func<Task<bool>> condition) => PimProgram.Until(condition, 60);
}
