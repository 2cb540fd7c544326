/*
 * Checks the sync engine's wire codecs without a server. It covers WBXML encoding and decoding for
 * ActiveSync, both against exact bytes and as round trips; the ActiveSync mappings between
 * calendar, contact and task items and XML; the text of DavTasks; JMAP keyword handling; the MAPI
 * binary writer and reader; and which connector type the account worker builds for each account
 * kind. Each test builds its input in memory, so the tests share no state and may run in any
 * order.
 */
using System.Reflection;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;
using WelnoTix.MailClient.IxneVio.Sync.ActiveSync;
using WelnoTix.MailClient.IxneVio.Sync.Jmap;
using WelnoTix.MailClient.IxneVio.Sync.MapiHttp;

namespace IxneVio.Core.Tests.Sync;

/// <summary>Wire codecs and the connector choice of the sync engine; no server involved.</summary>
public class SyncCodecTests
{
    /// <summary>
    /// The FolderHierarchy namespace as Wbxml knows it; Encode accepts an element built in it only
    /// if its name lies on that code page.
    /// </summary>
    private static readonly XNamespace Fh = Wbxml.Ns("FolderHierarchy");

    [Fact]
    public void Wbxml_FolderSyncMatchesTheProtocolBytes()
    {
        // Encoding must reproduce the expected array byte for byte, and decoding that array must
        // give back a tree deep-equal to this one.
        var body = new XElement(Fh + "FolderSync", new XElement(Fh + "SyncKey", "0"));
        // MS-ASWBXML: header 03 01 6A 00, SWITCH_PAGE 7, FolderSync|content, SyncKey|content, STR_I "0", END, END.
        byte[] expected = [0x03, 0x01, 0x6A, 0x00, 0x00, 0x07, 0x56, 0x52, 0x03, 0x30, 0x00, 0x01, 0x01];
        Assert.Equal(expected, Wbxml.Encode(body));
        Assert.True(XNode.DeepEquals(body, Wbxml.Decode(expected)));
    }

    [Fact]
    public void Wbxml_PageSwitchesEmptyTagsAndOpaqueDataRoundTrip()
    {
        // The cast wraps at 256, so the 300 bytes run 0 to 255 and then 0 to 43, and every byte
        // value occurs.
        var mime = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray(); // length needs a multi-byte integer
        // ClientId holds a non-ASCII character, SaveInSentItems is an empty tag, and Mime carries
        // Base64 text with the opaque attribute; all three must come back unchanged from the round
        // trip.
        var body = new XElement(ActiveSyncClient.Compose + "SendMail",
            new XElement(ActiveSyncClient.Compose + "ClientId", "Ä-1"),
            new XElement(ActiveSyncClient.Compose + "SaveInSentItems"),
            new XElement(ActiveSyncClient.Compose + "Mime", new XAttribute("opaque", "1"), Convert.ToBase64String(mime)));
        // Nests elements of the AirSync, Mail and Base namespaces in one document, so the encoder
        // has to switch pages and switch back for the trailing SyncKey.
        var sync = new XElement(ActiveSyncClient.AirSyncNamespace + "Sync", new XElement(ActiveSyncClient.AirSyncNamespace + "Collections",
            new XElement(ActiveSyncClient.AirSyncNamespace + "Collection",
                new XElement(ActiveSyncClient.AirSyncNamespace + "ApplicationData",
                    new XElement(ActiveSyncClient.Mail + "Read", "1"),
                    new XElement(ActiveSyncClient.Base + "Body", new XElement(ActiveSyncClient.Base + "Type", "2"))),
                new XElement(ActiveSyncClient.AirSyncNamespace + "SyncKey", "7"))));
        foreach (var doc in new[] { body, sync })
            Assert.True(XNode.DeepEquals(doc, Wbxml.Decode(Wbxml.Encode(doc))), doc.ToString());
        // Beyond structural equality, the Mime text must decode to exactly the original 300 bytes.
        var decoded = Wbxml.Decode(Wbxml.Encode(body))!;
        Assert.Equal(mime, Convert.FromBase64String(decoded.Element(ActiveSyncClient.Compose + "Mime")!.Value));
        // An element whose name is on no code page is refused with ArgumentException instead of
        // being written.
        Assert.Throws<ArgumentException>(() => Wbxml.Encode(new XElement(Fh + "NoSuchTag")));
        // A five-byte input that ends before its elements are closed must fail with
        // FormatException, not return a partial tree.
        Assert.Throws<FormatException>(() => Wbxml.Decode([0x03, 0x01, 0x6A, 0x00, 0x56]));
    }

    [Fact]
    public void ActiveSync_EventFromServerAndEveryWrittenDocumentEncodes()
    {
        var c = ActiveSyncClient.CalendarNamespace;
        // An event as the server sends it: compact UTC times, a meeting status, the account's own
        // attendee entry, recurrence days and one deleted occurrence.
        var app = new XElement(ActiveSyncClient.AirSyncNamespace + "ApplicationData",
            new XElement(c + "Subject", "Besprechung"),
            new XElement(c + "StartTime", "20250303T090000Z"),
            new XElement(c + "EndTime", "20250303T100000Z"),
            new XElement(c + "Reminder", "15"),
            new XElement(c + "Organizer_Email", "chef@ixnevio.test"),
            new XElement(c + "MeetingStatus", "5"),
            new XElement(c + "Attendees", new XElement(c + "Attendee",
                new XElement(c + "Attendee_Email", "alice@ixnevio.test"), new XElement(c + "Attendee_Status", "3"))),
            new XElement(c + "Recurrence", new XElement(c + "Recurrence_Type", "1"), new XElement(c + "Recurrence_DayOfWeek", "10")),
            new XElement(c + "Exceptions", new XElement(c + "Exception",
                new XElement(c + "Exception_Deleted", "1"), new XElement(c + "Exception_StartTime", "20250305T090000Z"))));
        // The address equals the attendee entry, whose status the asserts below expect as the
        // user's own Accepted response.
        var account = new MailAccount { EmailAddress = "alice@ixnevio.test" };
        var ev = new CalendarEvent();
        ActiveSyncMapping.ApplyEvent(ev, XElement.Parse(app.ToString()), account);
        // "20250303T090000Z" must come back as 9:00 with DateTimeKind.Utc, not converted to local
        // time.
        Assert.Equal(new DateTime(2025, 3, 3, 9, 0, 0, DateTimeKind.Utc), ev.StartUtc);
        Assert.Equal(15, ev.ReminderMinutes);
        // MeetingStatus 5 is expected to mark the event cancelled, and Recurrence_DayOfWeek 10 to
        // give Monday and Wednesday.
        Assert.True(ev.IsCancelled);
        Assert.Equal(AttendeeResponse.Accepted, ev.MyResponse);
        Assert.Equal([DayOfWeek.Monday, DayOfWeek.Wednesday], ev.Recurrence!.DaysOfWeek);
        // The deleted exception contributes its start time to ExceptionDatesUtc.
        Assert.Equal([new DateTime(2025, 3, 5, 9, 0, 0, DateTimeKind.Utc)], ev.ExceptionDatesUtc);
        // Every element the mapping writes must exist in the code pages, or the Sync command fails.
        foreach (var data in new[] { ActiveSyncMapping.EventData(ev, account), app,
                     ActiveSyncMapping.ContactData(new ContactItem { GivenName = "Eva", Surname = "Muster", Emails = ["eva@ixnevio.test"], Categories = ["K"], BusinessPhone = "1", Birthday = new DateTime(1990, 1, 2), BusinessAddress = { City = "Graz" } }),
                     ActiveSyncMapping.TaskData(new TaskItem { Subject = "Aufgabe", DueDate = DateTime.UtcNow, Categories = ["A"] }) })
            Assert.NotEmpty(Wbxml.Encode(data));
    }

    [Fact]
    public void ActiveSync_EventWithoutReminderIsSentWithoutOne()
    {
        // A null ReminderMinutes must leave the Reminder element out entirely, not write an empty
        // or zero value.
        var data = ActiveSyncMapping.EventData(new CalendarEvent { Subject = "Ohne Erinnerung", ReminderMinutes = null }, new MailAccount());
        Assert.Null(data.Element(ActiveSyncClient.CalendarNamespace + "Reminder"));
    }

    [Fact]
    public void DavTasks_TextWithBackslashesSurvivesTheRoundTrip()
    {
        // The subject holds backslash, semicolon and comma, the characters iCalendar text escapes.
        // The body holds literal backslash-n pairs next to a real line break, so an unescape that
        // turned "\n" into a newline would alter "C:\new\notes".
        var task = new TaskItem { Subject = @"Ordner C:\neu; Teil, zwei", Body = "Pfad C:\\new\\notes\nzweite Zeile" };
        var parsed = DavTasks.Parse(DavTasks.Build(task))!;
        Assert.Equal((task.Subject, task.Body), (parsed.Subject, parsed.Body));
    }

    [Fact]
    public void Jmap_KeywordsAndFlagPatches()
    {
        var item = new MailItem { Flag = FlagStatus.Flagged };
        // ApplyKeywords reports whether it changed the item: $seen sets IsRead and a false
        // $flagged clears the existing flag, so this call returns true.
        Assert.True(JmapMapping.ApplyKeywords(item, new JsonObject { ["$seen"] = true, ["$flagged"] = false }));
        Assert.True(item.IsRead);
        Assert.Equal(FlagStatus.None, item.Flag);
        // The item is already read, and this keyword differing only in case must report no change.
        Assert.False(JmapMapping.ApplyKeywords(item, new JsonObject { ["$SEEN"] = true }));
        // FlagKeyword turns a flag action string into the keyword and value to patch: completing
        // clears $flagged, answering sets $answered.
        Assert.Equal(("$flagged", false), JmapMapping.FlagKeyword("complete:1"));
        Assert.Equal(("$answered", true), JmapMapping.FlagKeyword("answered:1"));
    }

    [Fact]
    public void Mapi_WriterAndReaderAgreeAndShortRepliesFail()
    {
        // Each writer call appends in order, and the reader must consume the same sequence;
        // Remaining of zero afterwards shows that AsciiZ also consumed the terminating zero byte.
        var bytes = new MapiWriter().U8(0xFE).U16(0x1234).U32(0xA5A5A5A5).U64(42).AsciiZ("/o=IxneVio").ToArray();
        var reader = new MapiReader(bytes);
        Assert.Equal(0xFE, reader.U8());
        Assert.Equal(0x1234, reader.U16());
        Assert.Equal(0xA5A5A5A5u, reader.U32());
        Assert.Equal(42ul, reader.U64());
        Assert.Equal("/o=IxneVio", reader.AsciiZ());
        Assert.Equal(0, reader.Remaining);
        // Two bytes are too few for a U32, so the reader must throw MapiException rather than read
        // past the end.
        Assert.Throws<MapiException>(() => new MapiReader([1, 2]).U32());
    }

    [Fact]
    public void SyncEngine_PicksTheConnectorOfEveryAccountKind()
    {
        // CreateConnector is a private static method of AccountWorker, reached by reflection; if
        // it is renamed or moved, the null-forgiving operators make the test fail here.
        var create = Type.GetType("WelnoTix.MailClient.IxneVio.Sync.AccountWorker, IxneVio.Core")!
            .GetMethod("CreateConnector", BindingFlags.NonPublic | BindingFlags.Static)!;
        var expected = new Dictionary<AccountKind, Type>
        {
            [AccountKind.Imap] = typeof(ImapConnector), [AccountKind.Pop3] = typeof(Pop3Connector),
            [AccountKind.Microsoft365] = typeof(GraphConnector), [AccountKind.Local] = typeof(LocalConnector),
            [AccountKind.CalDav] = typeof(DavConnector), [AccountKind.ExchangeActiveSync] = typeof(ActiveSyncConnector),
            [AccountKind.ExchangeMapiHttp] = typeof(MapiHttpConnector),
            [AccountKind.ExchangeEws] = typeof(WelnoTix.MailClient.IxneVio.Sync.Ews.EwsConnector), [AccountKind.Jmap] = typeof(JmapConnector),
        };
        // Comparing against every AccountKind value makes a newly added kind without an entry fail
        // this test.
        Assert.Equal(Enum.GetValues<AccountKind>().Order(), expected.Keys.Order());
        // Each call gets an account with only Kind set, and IsType requires the exact connector
        // type, not a subclass.
        foreach (var (kind, type) in expected)
            Assert.IsType(type, create.Invoke(null, [new MailAccount { Kind = kind }]));
    }
}
