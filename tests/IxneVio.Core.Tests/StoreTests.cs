/*
 * Exercises SqliteMailStore directly: each test gets a new database under a unique temp root,
 * stores items of each collection and reads them back to check that fields survive. The tests also
 * check that queries by field and search text find items, and that deletes remove both the item
 * and its search entries and log a change. RoundTripAsync upserts an item and returns what
 * GetAsync yields for its Id, so assertions look at the reloaded item. InitializeAsync configures
 * ProfileManager before the store is created, and DisposeAsync disposes the store before deleting
 * the folder that holds its file.
 */
using MimeKit;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;

namespace IxneVio.Core.Tests;

[Collection(nameof(ProfileFolders))]
public sealed class StoreTests : IAsyncLifetime
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "ixnevio-store-" + Guid.NewGuid().ToString("N"));
    private SqliteMailStore _store = null!;

    public async Task InitializeAsync()
    {
        ProfileManager.Configure(Path.Combine(_root, "app"), Path.Combine(_root, "data"));
        // The file name uses the store's own extension and sits in the configured data folder.
        _store = new SqliteMailStore(Path.Combine(_root, "data", "test" + SqliteMailStore.FileExtension));
        await _store.InitializeAsync();
    }

    public Task DisposeAsync()
    {
        _store.Dispose();
        Directory.Delete(_root, true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The null-forgiving operator relies on the item existing right after its upsert.
    /// </summary>
    private async Task<T> RoundTripAsync<T>(CollectionDef<T> collection, T item) where T : StoreItem
    {
        await _store.UpsertAsync(collection, item);
        return (await _store.GetAsync(collection, item.Id))!;
    }

    [Fact]
    public async Task AccountFolderAndMessage_RoundTripWithMimeBodyAndAttachment()
    {
        // The alias and the compose font are both checked after the reload.
        var account = await RoundTripAsync(Collections.Accounts, new MailAccount
        {
            Name = "Privat", EmailAddress = "anna@example.org", Aliases = { "info@example.org" },
            ComposeFont = new ComposeFont { Family = "Arial", Size = 12 },
        });
        Assert.Equal("Arial", account.ComposeFont.Family);
        // The alias is stored as info@… but matched with an upper-case local part, so sender
        // matching ignores case.
        Assert.True(account.HasSenderAddress("INFO@example.org"));
        var inbox = await RoundTripAsync(Collections.Folders, new FolderItem
        { AccountId = account.Id, Name = "Posteingang", Kind = FolderKind.Mail, Special = SpecialFolder.Inbox });

        // Builds a message with a text body and a PDF attachment; MessageMapper.ToBytes serialises
        // it, CreateItem receives the byte length as size, and SaveBodyAsync stores the item
        // together with those bytes.
        var message = new MimeMessage { Subject = "Angebot" };
        message.From.Add(new MailboxAddress("Franz Huber", "franz@example.org"));
        message.To.Add(new MailboxAddress("Anna", "anna@example.org"));
        var body = new BodyBuilder { TextBody = "Guten Tag" };
        body.Attachments.Add("bericht.pdf", new byte[] { 1, 2, 3 }, new ContentType("application", "pdf"));
        message.Body = body.ToMessageBody();
        var mime = MessageMapper.ToBytes(message);
        await MessageMapper.SaveBodyAsync(_store, MessageMapper.CreateItem(message, account.Id, inbox.Id, mime.Length), mime);

        // Querying by FolderId must return exactly the one message saved into the inbox.
        var stored = Assert.Single(await _store.QueryAsync(Collections.Messages, StoreQuery.By("FolderId", inbox.Id)));
        Assert.Equal(("Angebot", "franz@example.org", true), (stored.Subject, stored.FromAddress, stored.BodyAvailable));
        Assert.Equal("bericht.pdf", Assert.Single(stored.Attachments).FileName);
        // The stored blob must equal the serialised bytes exactly, and parsing it back must give
        // the same subject.
        Assert.Equal(mime, await _store.GetBlobAsync(stored.Id));
        Assert.Equal("Angebot", MessageMapper.Parse((await _store.GetBlobAsync(stored.Id))!).Subject);
        Assert.Equal(inbox.Id, (await _store.GetSpecialFolderAsync(account.Id, SpecialFolder.Inbox)).Id);
        // der Name der Anlage gehört zum Suchtext
        Assert.Single(await _store.QueryAsync(Collections.Messages, StoreQuery.All().Search("bericht")));
    }

    [Fact]
    public async Task CalendarContactsTasksNotesAndSettings_RoundTrip()
    {
        // Weekly on Mondays with a count of 4; the exception date lies one week after the first
        // start.
        var weekly = new RecurrencePattern { Frequency = RecurrenceFrequency.Weekly, DaysOfWeek = { DayOfWeek.Monday }, Count = 4 };
        var ev = await RoundTripAsync(Collections.Events, new CalendarEvent
        {
            Subject = "Jour fixe", StartUtc = new DateTime(2025, 3, 3, 8, 0, 0, DateTimeKind.Utc),
            EndUtc = new DateTime(2025, 3, 3, 9, 0, 0, DateTimeKind.Utc), Recurrence = weekly,
            ExceptionDatesUtc = { new DateTime(2025, 3, 10, 8, 0, 0, DateTimeKind.Utc) },
            Attendees = { new Attendee { Name = "Franz", Address = "franz@example.org", Response = AttendeeResponse.Accepted } },
        });
        Assert.Equal((RecurrenceFrequency.Weekly, DayOfWeek.Monday, 4), (ev.Recurrence!.Frequency, ev.Recurrence.DaysOfWeek.Single(), ev.Recurrence.Count));
        Assert.Single(ev.ExceptionDatesUtc);
        Assert.Equal(AttendeeResponse.Accepted, ev.Attendees.Single().Response);

        var contact = await RoundTripAsync(Collections.Contacts, new ContactItem
        {
            GivenName = "François", Surname = "Huber", Emails = { "f.huber@example.org" }, Photo = [9, 8],
            BusinessAddress = new PostalAddress { City = "Graz" }, Birthday = new DateTime(1980, 5, 1, 0, 0, 0, DateTimeKind.Utc),
        });
        // PrimaryEmail comes from the only entry in Emails, and the photo keeps both of its bytes.
        Assert.Equal(("f.huber@example.org", "Graz", 2), (contact.PrimaryEmail, contact.BusinessAddress.City, contact.Photo!.Length));
        var group = await RoundTripAsync(Collections.Contacts, new ContactItem { IsGroup = true, DisplayName = "Team", Members = { new AddressInfo("Anna", "anna@example.org") } });
        Assert.Equal("anna@example.org", group.Members.Single().Address);

        var task = await RoundTripAsync(Collections.Tasks, new TaskItem
        { Subject = "Steuer", DueDate = new DateTime(2025, 4, 30, 0, 0, 0, DateTimeKind.Utc), Status = TaskState.InProgress, PercentComplete = 40, Recurrence = new RecurrencePattern { Frequency = RecurrenceFrequency.Yearly } });
        // IsRecurring is true because Recurrence is set, and IsCompleted is false while the status
        // is InProgress at 40 percent.
        Assert.Equal((TaskState.InProgress, 40, true, false), (task.Status, task.PercentComplete, task.IsRecurring, task.IsCompleted));
        // Queries can filter on an enum field by passing the enum value.
        Assert.Single(await _store.QueryAsync(Collections.Tasks, StoreQuery.By("Status", TaskState.InProgress)));

        var note = await RoundTripAsync(Collections.Notes, new NoteItem { Text = "Einkaufen\nMilch", Color = NoteColor.Green });
        // The title is the first line of the text, so "Einkaufen\nMilch" gives "Einkaufen".
        Assert.Equal(("Einkaufen", NoteColor.Green), (note.Title, note.Color));

        // The unchecked cast keeps the 32-bit pattern as a negative int, and it must come back
        // unchanged.
        var category = await RoundTripAsync(Collections.Categories, new CategoryItem { Name = "Rot", Color = unchecked((int)0xFFE74856), SortOrder = 1 });
        Assert.Equal(unchecked((int)0xFFE74856), category.Color);
        var template = await RoundTripAsync(Collections.Templates, new MailTemplateItem
        {
            Kind = TemplateKind.Message, Name = "Angebot", Subject = "Ihr Angebot", Html = "<p>Hallo</p>",
            Attachments = { new TemplateAttachment { FileName = "logo.png", ContentId = "logo", Content = [1, 2] } },
        });
        Assert.Equal(("Ihr Angebot", "logo"), (template.Subject, template.Attachments.Single().ContentId));
        Assert.Single(await _store.QueryAsync(Collections.Templates, StoreQuery.By("Kind", TemplateKind.Message)));
        var signature = await RoundTripAsync(Collections.Signatures, new SignatureItem { Name = "Kurz", Html = "<div>Grüße</div>" });
        Assert.Equal("<div>Grüße</div>", signature.Html);
        var rule = await RoundTripAsync(Collections.Rules, new MailRule
        {
            Name = "Telefon", Kind = RuleKind.PhoneLookup,
            PhoneLookup = new PhoneLookupSettings { Sources = { new PhoneSource { Kind = PhoneSourceKind.Csv, Path = "/tmp/nummern.csv" } } },
        });
        Assert.Equal("/tmp/nummern.csv", rule.PhoneLookup.Sources.Single().Path);

        var commands = new ExternalCommandList { Commands = { new ExternalCommand { Name = "Öffnen", Target = "xdg-open" } } };
        // Approval is given by copying the command's current fingerprint, and it has to survive
        // being saved as a setting.
        commands.Commands[0].ApprovedFingerprint = commands.Commands[0].Fingerprint;
        await _store.SetSettingAsync(SettingKeys.ExternalCommands, commands);
        var loaded = (await _store.GetSettingAsync<ExternalCommandList>(SettingKeys.ExternalCommands)).Commands.Single();
        Assert.True(loaded.IsApproved);
        // Changing the target changes the fingerprint, so the stored approval no longer matches.
        loaded.Target = "rm";
        Assert.False(loaded.IsApproved); // ein geänderter Befehl verlangt eine neue Freigabe
    }

    [Fact]
    public async Task Search_IgnoresAccents_AndDeleteRemovesItemAndIndex()
    {
        // A FolderId is set so the logged delete change can be checked for it.
        var contact = new ContactItem { GivenName = "François", Surname = "Weiß", FolderId = "f1" };
        await _store.UpsertAsync(Collections.Contacts, contact);
        Assert.Single(await _store.QueryAsync(Collections.Contacts, StoreQuery.All().Search("franc")));
        // "franc" finds "François" although the accent differs, while "ois" from inside the word
        // finds nothing, so matching starts at word beginnings.
        Assert.Empty(await _store.QueryAsync(Collections.Contacts, StoreQuery.All().Search("ois")));

        // The sequence is read before the delete, so exactly one change follows it.
        var seq = await _store.GetLastChangeSeqAsync();
        await _store.DeleteAsync(Collections.Contacts, contact.Id, contact.FolderId);
        Assert.Null(await _store.GetAsync(Collections.Contacts, contact.Id));
        Assert.Empty(await _store.QueryAsync(Collections.Contacts, StoreQuery.All().Search("franc")));
        var change = Assert.Single(await _store.GetChangesSinceAsync(seq));
        Assert.Equal((ChangeKind.Delete, contact.Id, "f1"), (change.Kind, change.ItemId, change.FolderId));
    }

    [Fact]
    public async Task Search_InEmailPart_FindsTheWholeAddress()
    {
        await _store.UpsertAsync(Collections.Contacts, new ContactItem { GivenName = "François", Surname = "Huber", Emails = { "f.huber@example.org" } });
        // The full address, with its dot and @, must match when the search is limited to the email
        // part.
        Assert.Single(await _store.QueryAsync(Collections.Contacts, StoreQuery.All().Search("f.huber@example.org").SearchIn(["email"])));
    }

    [Fact]
    public async Task DeleteMany_WithSearchText_RemovesTheMatchingItems()
    {
        await _store.UpsertAsync(Collections.Contacts, new ContactItem { GivenName = "François", Surname = "Weiß", FolderId = "f1" });
        // Deletes whatever the search query matches within folder f1, which leaves the collection
        // empty.
        await _store.DeleteManyAsync(Collections.Contacts, StoreQuery.All().Search("franc"), "f1");
        Assert.Empty(await _store.QueryAsync(Collections.Contacts, StoreQuery.All()));
    }
}
