/*
 * Searches the profile's mails, contacts, calendar events, tasks and notes, and turns a chosen
 * result into content to insert into a message being composed. LoadAsync chooses a path by kind.
 * Mails and events come from a single search call, and their folder names are looked up through an
 * id-to-name map. Contacts, tasks and notes are loaded folder by folder through PerFolderAsync.
 * Every result becomes an OutlookItemRow that carries the original object in Item. BuildAsync
 * later switches on that object's runtime type and returns either a file attachment or an HTML
 * block built with the Encode, Line and Block helpers.
 */
using System.Net;
using System.Text;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Sucht in Mails, Kontakten, Terminen, Aufgaben und Notizen - und baut den
/// gewählten Posten in eine <see cref="OutlookItemInsertion"/>.
/// </summary>
public static class OutlookItems
{
    /// <summary>Höchstens so viele Treffer; einzelne Posteingänge sind groß.</summary>
    private const int MaxRows = 500;

    /// <summary>Der Überschriftstext des Dialogs zu diesem Postenart.</summary>
    public static string Title(OutlookItemKind kind) => kind switch
    {
        OutlookItemKind.Mail => L.T("E-Mail-Nachricht einfügen"),
        OutlookItemKind.Contact => L.T("Kontakt einfügen"),
        OutlookItemKind.Event => L.T("Termin einfügen"),
        OutlookItemKind.Task => L.T("Aufgabe einfügen"),
        _ => L.T("Notiz einfügen"),
    };

    /// <summary>
    /// Alle Posten der Art - durchsucht und auf die ersten
    /// <see cref="MaxRows"/> gekürzt.
    /// </summary>
    /// <remarks>
    /// Bei "kein Suchwort" kommt alles.
    /// </remarks>
    public static async Task<List<OutlookItemRow>> LoadAsync(
        ProfileSession session, OutlookItemKind kind, string? search)
    {
        // A blank or whitespace-only search becomes null, and any other search is trimmed. The
        // mail and event searches receive an empty string in place of null, while the per-folder
        // loaders receive the null itself.
        search = string.IsNullOrWhiteSpace(search) ? null : search.Trim();

        var rows = new List<OutlookItemRow>();
        switch (kind)
        {
            case OutlookItemKind.Mail:
            {
                // ToDictionary throws if two folders share an id. An item whose FolderId is
                // missing from the map gets an empty Folder text through GetValueOrDefault.
                var folders = (await session.Items.GetFoldersAsync(FolderKind.Mail))
                    .ToDictionary(f => f.Id, f => f.Name);
                // Here the search itself is limited to MaxRows, so the final Take has nothing left
                // to cut for mails.
                foreach (var m in await session.Mail.SearchAsync(search ?? string.Empty,
                    folderIds: null, take: MaxRows,
                    fields: MailSearchField.All))
                    rows.Add(new OutlookItemRow
                    {
                        Kind = kind,
                        Title = string.IsNullOrWhiteSpace(m.Subject) ? L.T("(kein Betreff)") : m.Subject,
                        Detail = $"{(string.IsNullOrWhiteSpace(m.FromName) ? m.FromAddress : m.FromName)} · " +
                                 $"{m.ReceivedUtc.ToLocalTime():g}",
                        Folder = folders.GetValueOrDefault(m.FolderId, string.Empty),
                        Item = m,
                    });
                break;
            }
            case OutlookItemKind.Contact:
            {
                // Contacts are sorted within each folder by FileAs, using culture-aware and
                // case-insensitive comparison. The list is therefore grouped in folder order and
                // sorted by name inside each folder.
                foreach (var (folder, contacts) in await PerFolderAsync(session,
                    FolderKind.Contacts, (f, s) => session.Items.GetContactsAsync(f.Id, s), search))
                {
                    foreach (var c in contacts.OrderBy(c => c.FileAs, StringComparer.CurrentCultureIgnoreCase))
                        rows.Add(new OutlookItemRow
                        {
                            Kind = kind,
                            Title = c.FileAs,
                            Detail = string.Join(" · ", new[] { c.Company, c.PrimaryEmail }
                                .Where(x => !string.IsNullOrWhiteSpace(x))),
                            Folder = folder,
                            Item = c,
                        });
                }
                break;
            }
            case OutlookItemKind.Event:
            {
                var folders = (await session.Items.GetFoldersAsync(FolderKind.Calendar))
                    .ToDictionary(f => f.Id, f => f.Name);
                // The event search has no limit of its own, so only the Take at the end caps these
                // rows.
                foreach (var e in await session.Items.SearchEventsAsync(search ?? string.Empty))
                    rows.Add(new OutlookItemRow
                    {
                        Kind = kind,
                        Title = string.IsNullOrWhiteSpace(e.Subject) ? L.T("(kein Betreff)") : e.Subject,
                        Detail = When(e),
                        Folder = folders.GetValueOrDefault(e.FolderId, string.Empty),
                        Item = e,
                    });
                break;
            }
            case OutlookItemKind.Task:
            {
                foreach (var (folder, tasks) in await PerFolderAsync(session,
                    FolderKind.Tasks, (f, s) => session.Items.GetTasksAsync(f.Id, s), search))
                {
                    // Tasks keep the order the loader returns. Detail stays empty when a task has
                    // no due date.
                    foreach (var t in tasks)
                        rows.Add(new OutlookItemRow
                        {
                            Kind = kind,
                            Title = t.Subject,
                            Detail = t.DueDate is { } due ? L.T("Fällig: {0:d}", due) : string.Empty,
                            Folder = folder,
                            Item = t,
                        });
                }
                break;
            }
            default:
            {
                foreach (var (folder, notes) in await PerFolderAsync(session,
                    FolderKind.Notes, (f, s) => session.Items.GetNotesAsync(f.Id, s), search))
                {
                    // Notes show their creation time converted to local time in the short "g"
                    // date-time pattern.
                    foreach (var n in notes)
                        rows.Add(new OutlookItemRow
                        {
                            Kind = kind,
                            Title = n.Title,
                            Detail = n.CreatedUtc.ToLocalTime().ToString("g"),
                            Folder = folder,
                            Item = n,
                        });
                }
                break;
            }
        }

        // The cap is applied only after every folder has been loaded. For example, contact folders
        // with 300, 250 and 10 matches give 560 rows; Take(500) keeps all 300 from the first
        // folder, 200 from the second and none from the third.
        return rows.Take(MaxRows).ToList();
    }

    /// <summary>
    /// Jede Sammlung der Art einzeln geladen, mit ihrem Namen.
    /// </summary>
    private static async Task<List<(string Name, List<T> Items)>> PerFolderAsync<T>(
        ProfileSession session, FolderKind kind,
        Func<FolderItem, string?, Task<List<T>>> load, string? search)
    {
        // Folders are loaded one after another. Each load is awaited before the next folder
        // starts, and a folder with no matches still adds an entry whose list is empty.
        var result = new List<(string Name, List<T> Items)>();
        foreach (var f in await session.Items.GetFoldersAsync(kind))
            result.Add((f.Name, await load(f, search)));
        return result;
    }

    /// <summary>Der Zeitraum als Text: ganztägig, eintägig oder von-bis.</summary>
    private static string When(CalendarEvent e)
    {
        var start = e.StartUtc.ToLocalTime();
        var end = e.EndUtc.ToLocalTime();
        if (e.AllDay) return L.T("{0:d} (ganztägig)", e.StartUtc);
        // When start and end fall on the same local date, the end shows only its time: for
        // example, a start date with 09:00 followed by just 10:30. Across midnight, both ends show
        // the full date and time.
        return start.Date == end.Date ? $"{start:g} – {end:t}" : $"{start:g} – {end:g}";
    }

    /// <summary>
    /// Den Posten zu seiner Einfügung aufbrechen.
    /// </summary>
    /// <remarks>
    /// Mail: die Nachricht als EML-Anhang, oder ihre Kopfzeilen und ihr Text im Text.
    /// Kontakt, Termin, Aufgabe: als VCF/ICS/Textdatei, oder der Posten ausgeschrieben
    /// im Text.
    /// Notiz: ihr Text, im Anhang oder im Text.
    /// </remarks>
    public static async Task<OutlookItemInsertion?> BuildAsync(
        ProfileSession session, OutlookItemRow row, bool asAttachment)
    {
        switch (row.Item)
        {
            case MailItem m:
            {
                // When no MIME content is available, nothing is inserted and the caller receives
                // null.
                var mime = await session.Mail.GetMimeAsync(m);
                if (mime is null) return null;
                // The stream is disposed when this case block ends, after the message has been
                // fully loaded from it.
                using var stream = new MemoryStream(mime);
                var message = await MimeKit.MimeMessage.LoadAsync(stream);
                if (asAttachment)
                    return new OutlookItemInsertion { Attachment = ComposeLogic.AsEmlAttachment(message) };

                // The HTML body is used as it is. Only the fallbacks, the text body or else the
                // preview, are HTML-encoded with their line breaks turned into <br>.
                var body = message.HtmlBody ?? Encode(message.TextBody ?? m.Preview);
                return new OutlookItemInsertion
                {
                    Html = MailHeader(message) + body + "<br>",
                };
            }
            case ContactItem c:
                // The vCard export receives a one-element collection holding just this contact,
                // and FileAs becomes the file name.
                return asAttachment
                    ? new OutlookItemInsertion
                    {
                        Attachment = TextAttachment(c.FileAs, ".vcf", "text/vcard",
                            VCardConverter.ExportVCard([c])),
                    }
                    : new OutlookItemInsertion { Html = ContactHtml(c) };
            // The calendar file is named after the event subject with the .ics extension.
            case CalendarEvent e:
                return asAttachment
                    ? new OutlookItemInsertion
                    {
                        Attachment = TextAttachment(e.Subject, ".ics", "text/calendar",
                            IcsConverter.Export(e)),
                    }
                    : new OutlookItemInsertion { Html = EventHtml(e) };
            // The same TaskText output serves as the plain text file and, once encoded, as the
            // inline HTML.
            case TaskItem t:
                return asAttachment
                    ? new OutlookItemInsertion
                    {
                        Attachment = TextAttachment(t.Subject, ".txt", "text/plain", TaskText(t)),
                    }
                    : new OutlookItemInsertion { Html = Encode(TaskText(t)) + "<br>" };
            // A note's text goes out unchanged as a .txt file, or encoded with <br> line breaks
            // when inserted inline.
            case NoteItem n:
                return asAttachment
                    ? new OutlookItemInsertion
                    {
                        Attachment = TextAttachment(n.Title, ".txt", "text/plain", n.Text),
                    }
                    : new OutlookItemInsertion { Html = Encode(n.Text) + "<br>" };
            default:
                return null;
        }
    }

    /// <summary>Eine Textdatei als Anhang - unter einem sicheren Dateinamen.</summary>
    private static ComposeAttachment TextAttachment(string name, string extension,
        string contentType, string content) => new()
    {
        FileName = ComposeLogic.SafeFileName(name) + extension,
        ContentType = contentType,
        Content = new UTF8Encoding(false).GetBytes(content),
    };

    // -------------------------------------------------------------------
    // HTML-Blöcke
    // -------------------------------------------------------------------

    private static string Encode(string? text)
        => WebUtility.HtmlEncode(text ?? string.Empty).Replace("\r\n", "<br>").Replace("\n", "<br>");

    /// <summary>
    /// A blank value yields an empty string, so optional fields simply drop out of a block. The
    /// label is only HTML-encoded, while the value also has its line breaks converted.
    /// </summary>
    private static string Line(string label, string? value) =>
        string.IsNullOrWhiteSpace(value)
            ? string.Empty
            : $"<b>{WebUtility.HtmlEncode(label)}:</b> {Encode(value)}<br>";

    /// <summary>Kopfzeilen einer übernommenen Mail.</summary>
    private static string MailHeader(MimeKit.MimeMessage message) =>
        "<div style=\"border-left:3px solid #0f6cbd;padding-left:10px;margin:6px 0\">" +
        Line(L.T("Von"), message.From.ToString()) +
        Line(L.T("Gesendet"), message.Date.LocalDateTime.ToString("f", System.Globalization.CultureInfo.CurrentCulture)) +
        Line(L.T("An"), message.To.ToString()) +
        Line(L.T("Cc"), message.Cc.ToString()) +
        Line(L.T("Betreff"), message.Subject) +
        "</div>";

    /// <summary>Der eingerückte Block um einen ausgeschriebenen Posten.</summary>
    private static string Block(string content) =>
        "<div style=\"border-left:3px solid #0f6cbd;padding-left:10px;margin:6px 0\">" + content + "</div><br>";

    /// <summary>
    /// Builds the contact card. Its name comes first in bold, then one line for each non-empty
    /// field, all wrapped by Block in the indented frame.
    /// </summary>
    private static string ContactHtml(ContactItem c)
    {
        var sb = new StringBuilder();
        sb.Append($"<b>{WebUtility.HtmlEncode(c.FileAs)}</b><br>");
        // Company and department are joined with ", " after blank parts are dropped. For example,
        // Company "X" with an empty department gives "X". If both are blank, the joined text is
        // empty and Line leaves the line out.
        sb.Append(Line(L.T("Firma"), string.Join(", ", new[] { c.Company, c.Department }
            .Where(x => !string.IsNullOrWhiteSpace(x)))));
        sb.Append(Line(L.T("Position"), c.JobTitle));
        // Each non-blank address becomes its own mailto link. The address is HTML-encoded both in
        // the href and in the visible text.
        foreach (var email in c.Emails.Where(e => !string.IsNullOrWhiteSpace(e)))
            sb.Append($"<b>{WebUtility.HtmlEncode(L.T("E-Mail"))}:</b> " +
                      $"<a href=\"mailto:{WebUtility.HtmlEncode(email)}\">{WebUtility.HtmlEncode(email)}</a><br>");
        sb.Append(Line(L.T("Telefon (geschäftlich)"), c.BusinessPhone));
        sb.Append(Line(L.T("Mobil"), c.MobilePhone));
        sb.Append(Line(L.T("Telefon (privat)"), c.HomePhone));
        sb.Append(Line(L.T("Fax"), c.BusinessFax));
        // An empty address is passed as null so that Line skips it, rather than printing whatever
        // the address's ToString returns.
        sb.Append(Line(L.T("Adresse"), c.BusinessAddress.IsEmpty ? null : c.BusinessAddress.ToString()));
        sb.Append(Line(L.T("Adresse (privat)"), c.HomeAddress.IsEmpty ? null : c.HomeAddress.ToString()));
        // The web page appears as encoded text, not as a link.
        if (!string.IsNullOrWhiteSpace(c.WebPage))
            sb.Append($"<b>{WebUtility.HtmlEncode(L.T("Webseite"))}:</b> {WebUtility.HtmlEncode(c.WebPage)}<br>");
        return Block(sb.ToString());
    }

    /// <summary>
    /// Builds the event block: the subject in bold, then the time range from When, the location and
    /// the organizer. The organizer name falls back to the organizer address when the name is
    /// blank.
    /// </summary>
    private static string EventHtml(CalendarEvent e)
    {
        var sb = new StringBuilder();
        sb.Append($"<b>{WebUtility.HtmlEncode(e.Subject)}</b><br>");
        sb.Append(Line(L.T("Zeit"), When(e)));
        sb.Append(Line(L.T("Ort"), e.Location));
        sb.Append(Line(L.T("Organisator"),
            string.IsNullOrWhiteSpace(e.OrganizerName) ? e.OrganizerAddress : e.OrganizerName));
        // The event body is appended as HTML without encoding, separated from the fields above by
        // a line break.
        if (!string.IsNullOrWhiteSpace(e.BodyHtml)) sb.Append("<br>").Append(e.BodyHtml);
        return Block(sb.ToString());
    }

    /// <summary>
    /// Produces plain text with one line per field. It is used both as a file's content and, after
    /// Encode, as inline HTML.
    /// </summary>
    private static string TaskText(TaskItem t)
    {
        var sb = new StringBuilder();
        sb.AppendLine(t.Subject);
        if (t.StartDate is { } start) sb.AppendLine(L.T("Beginn: {0:d}", start));
        if (t.DueDate is { } due) sb.AppendLine(L.T("Fällig: {0:d}", due));
        // A completed task shows the completed text. Otherwise the percentage is formatted in, so
        // a PercentComplete of 40 gives "40 % erledigt".
        sb.AppendLine(L.T("Status: {0}", t.IsCompleted
            ? L.T("Erledigt")
            : L.T("{0} % erledigt", t.PercentComplete)));
        if (!string.IsNullOrWhiteSpace(t.Body)) { sb.AppendLine(); sb.AppendLine(t.Body); }
        // TrimEnd removes the line break left by the last AppendLine, so the inline HTML does not
        // end in an extra <br> before the one its caller adds.
        return sb.ToString().TrimEnd();
    }
}
