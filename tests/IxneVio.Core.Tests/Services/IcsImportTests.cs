/*
 * Writes an iCalendar file with one weekly recurring event and imports it twice into the default
 * calendar folder of a fresh profile session. The first import must create the event, and its
 * occurrences, subject, location and detected meeting provider are checked. The second import of
 * the same file must update the event rather than add another. Each instance works under its own
 * temp root, set in the constructor through ProfileManager.Configure and removed in Dispose.
 */
using Microsoft.Data.Sqlite;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace IxneVio.Core.Tests.Services;

[Collection(nameof(ProfileFolders))]
public sealed class IcsImportTests : IDisposable
{
    /// <summary>
    /// A GUID per instance keeps parallel or repeated runs in separate folders.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "ixnevio-ics-" + Guid.NewGuid().ToString("N"));

    public IcsImportTests() => ProfileManager.Configure(Path.Combine(_root, "app"), Path.Combine(_root, "data"));

    public void Dispose()
    {
        // Pooled SQLite connections can keep the database file open, so the pools are cleared
        // before the folder tree is deleted.
        SqliteConnection.ClearAllPools();
        Directory.Delete(_root, true);
    }

    [Fact]
    public async Task IcsFile_ImportsSeriesWithMeetingLink_AndASecondImportUpdatesInsteadOfDuplicating()
    {
        var path = Path.Combine(_root, "termine.ics");
        // The ICS file is written before the session opens, so the root must already exist.
        Directory.CreateDirectory(_root);
        // Lines are joined with CRLF; the trailing empty string gives the last line its CRLF as
        // well.
        await File.WriteAllTextAsync(path, string.Join("\r\n",
            "BEGIN:VCALENDAR", "VERSION:2.0", "PRODID:-//Test//DE", "BEGIN:VEVENT", "UID:serie-1@example.org",
            "DTSTART:20250106T090000Z", "DTEND:20250106T100000Z", "RRULE:FREQ=WEEKLY;COUNT=3",
            "SUMMARY:Jour fixe", "LOCATION:Raum 2",
            "DESCRIPTION:Einwahl:\\nhttps://teams.microsoft.com/l/meetup-join/19%3ameeting", "END:VEVENT", "END:VCALENDAR", ""));

        await using var session = await ProfileSession.OpenAsync(
            new MailProfile { Name = "Test", FilePath = ProfileManager.SuggestFilePath("Test") }, new AppSettings());
        // The local account must exist before its default calendar folder is looked up.
        await session.Accounts.EnsureLocalAccountAsync();
        var folder = (await session.Items.GetDefaultFolderAsync(FolderKind.Calendar))!;

        var result = await IcsConverter.ImportAsync(session, folder, path);
        Assert.Equal((1, 0), (result.Created, result.Updated));
        var occurrences = await session.Items.GetOccurrencesAsync([folder.Id],
            new DateTime(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2025, 3, 1, 0, 0, 0, DateTimeKind.Utc));
        // FREQ=WEEKLY with COUNT=3 from day 6 yields days 6, 13 and 20, all of which fall inside
        // the queried window.
        Assert.Equal([6, 13, 20], occurrences.Select(o => o.StartUtc.Day));
        var ev = occurrences[0].Event;
        Assert.Equal(("Jour fixe", "Raum 2"), (ev.Subject, ev.Location));
        // The link sits only in the description, whose escaped \n is a line break; detection
        // therefore has to read the body, not just the location.
        Assert.Equal(OnlineMeetingProvider.Teams, OnlineMeetings.Detect(ev.Location, ev.BodyHtml).Provider);

        var again = await IcsConverter.ImportAsync(session, folder, path);
        // Importing the same file again counts as one update and no new event.
        Assert.Equal((0, 1), (again.Created, again.Updated));
    }
}
