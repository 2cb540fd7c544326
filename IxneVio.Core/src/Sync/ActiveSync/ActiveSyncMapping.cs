/*
 * Converts between ActiveSync ApplicationData XML and the mail, calendar, contact and task models,
 * in both directions. The Apply methods copy a server element onto an existing model, reading
 * children through the V, Str and Int helpers, which return null, an empty string or a fallback
 * when a child is missing or cannot be parsed. The Data methods build a fresh ApplicationData
 * element from a model, and BuildMime serialises a mail item to raw MIME bytes. Incoming dates
 * pass through ParseDate and outgoing dates through CompactDate or IsoDate. All-day events and
 * date-only fields are shifted between local midnight and UTC, so results depend on the machine's
 * local time zone.
 */
using System.Globalization;
using System.Xml.Linq;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Sync.ActiveSync;

/// <summary>
/// Übersetzung zwischen ActiveSync-ApplicationData und den domänenspezifischen Modellen.
/// Die XML-Namespaces stammen aus <see cref="ActiveSyncClient"/>.
/// </summary>
public static class ActiveSyncMapping
{
    /// <summary>
    /// Returns the text of the named direct child, or null when it is absent. Element looks only
    /// one level down, so nested values such as FlagStatus inside Flag need the parent element
    /// passed in.
    /// </summary>
    private static string V(XElement e, XNamespace ns, string name)
    {
        return e.Element(ns + name)?.Value;
    }

    /// <summary>
    /// Gives an empty string instead of null, so a missing element never puts null into a model's
    /// string property.
    /// </summary>
    private static string Str(XElement e, XNamespace ns, string name)
    {
        return V(e, ns, name) ?? string.Empty;
    }

    /// <summary>
    /// Uses invariant culture. A missing element, empty text, a value such as "1.0" or one beyond
    /// the Int32 range all yield the fallback rather than throwing.
    /// </summary>
    private static int Int(XElement e, XNamespace ns, string name, int fallback = 0)
    {
        return int.TryParse(V(e, ns, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v)
            ? v
            : fallback;
    }

    /// <summary>ActiveSync-Datum: UTC "yyyyMMdd'T'HHmmss'Z'" bzw. ISO mit lokalem Zeitversatz.</summary>
    public static DateTime? ParseDate(string text)
    {
        // Blank input gives null, so callers can write ParseDate(...) ?? existingValue.
        if (string.IsNullOrWhiteSpace(text)) return null;
        text = text.Trim();
        // Tries the compact form first, with or without the trailing Z, and reads it as UTC in
        // both cases.
        if (DateTime.TryParseExact(text, ["yyyyMMdd'T'HHmmss'Z'", "yyyyMMdd'T'HHmmss"],
            CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var utc))
            return DateTime.SpecifyKind(utc, DateTimeKind.Utc);
        // Falls back to general parsing for ISO text with fractional seconds or an offset. An
        // explicit offset is converted to UTC, and text without one is taken as UTC. SpecifyKind
        // then forces Kind to Utc.
        if (DateTime.TryParse(text, CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var other))
            return DateTime.SpecifyKind(other, DateTimeKind.Utc);
        // Any other text yields null; this method never throws on bad input.
        return null;
    }

    /// <summary>UTC in das ActiveSync-Compact-Format ("yyyyMMdd'T'HHmmss'Z'") formatieren.</summary>
    public static string CompactDate(DateTime utc)
    {
        // ToUniversalTime treats Local and Unspecified values as local time and leaves Utc values
        // unchanged. An Unspecified value that already holds UTC would therefore be shifted.
        return utc.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
    }

    /// <summary>UTC in das ActiveSync-ISO-Format (Fractional-Seconds) formatieren.</summary>
    public static string IsoDate(DateTime utc)
    {
        // The milliseconds are always written as .000, so any sub-second part is dropped.
        return utc.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.000'Z'", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Parses an address list with MimeKit and keeps the Mailboxes of the parsed list. If parsing
    /// fails, the whole trimmed text becomes one entry with only Address set.
    /// </summary>
    private static List<AddressInfo> Addresses(string text)
    {
        var list = new List<AddressInfo>();
        // Empty input gives an empty list, never null.
        if (string.IsNullOrWhiteSpace(text)) return list;
        if (InternetAddressList.TryParse(ParserOptions.Default, text, out var mimeList))
            foreach (var entry in mimeList.Mailboxes)
                list.Add(new AddressInfo { Name = entry.Name ?? string.Empty, Address = entry.Address });
        else
            list.Add(new AddressInfo { Address = text.Trim() });
        return list;
    }

    /// <summary>
    /// The out type defaults to 1 and stays 1 when Body or its Type child is missing or not
    /// numeric. Callers treat 2 as HTML and anything else as plain text.
    /// </summary>
    private static string BodyData(XElement app, out int type)
    {
        type = 1;
        var body = app.Element(ActiveSyncClient.Base + "Body");
        if (body == null) return string.Empty;
        if (int.TryParse(V(body, ActiveSyncClient.Base, "Type"), out var t))
            type = t;
        return V(body, ActiveSyncClient.Base, "Data") ?? string.Empty;
    }

    private static XElement BodyElement(string text, bool html)
    {
        // The size is the UTF-8 byte count, not the character count. For example, "für" gives 4
        // because ü takes two bytes.
        var bytes = System.Text.Encoding.UTF8.GetByteCount(text);
        return new XElement(ActiveSyncClient.Base + "Body",
            new XElement(ActiveSyncClient.Base + "Type", html ? "2" : "1"),
            new XElement(ActiveSyncClient.Base + "EstimatedDataSize",
                bytes.ToString(CultureInfo.InvariantCulture)),
            new XElement(ActiveSyncClient.Base + "Data", text));
    }

    // ================================================================= Mail

    /// <summary>
    /// Wendet Server-Eigenschaften einer Inbox-Zeile auf ein bestehendes E-Mail-Modell an. Felder, die
    /// im Abruf-Set gefehlt haben, bleiben unangerührt.
    /// </summary>
    public static void ApplyEmail(MailItem item, XElement app)
    {
        // Each property is overwritten only when its element is present, so a partial server
        // response keeps the other local values.
        if (app.Element(ActiveSyncClient.Mail + "Subject") != null)
            item.Subject = Str(app, ActiveSyncClient.Mail, "Subject");
        if (app.Element(ActiveSyncClient.Mail + "From") != null)
        {
            // Only the first parsed mailbox is used. If the value yields no mailbox, FromName and
            // FromAddress stay unchanged.
            var from = Addresses(Str(app, ActiveSyncClient.Mail, "From")).FirstOrDefault();
            if (from != null)
            {
                item.FromName = from.Name;
                item.FromAddress = from.Address;
            }
        }
        if (app.Element(ActiveSyncClient.Mail + "To") != null)
            item.To = Addresses(Str(app, ActiveSyncClient.Mail, "To"));
        if (app.Element(ActiveSyncClient.Mail + "Cc") != null)
            item.Cc = Addresses(Str(app, ActiveSyncClient.Mail, "Cc"));
        // DateReceived sets both the received and the sent time. A missing or unparsable date
        // leaves both unchanged.
        if (ParseDate(V(app, ActiveSyncClient.Mail, "DateReceived")) is { } received)
        {
            item.ReceivedUtc = received;
            item.SentUtc = received;
        }
        if (app.Element(ActiveSyncClient.Mail + "Read") != null)
            item.IsRead = Int(app, ActiveSyncClient.Mail, "Read") != 0;
        // The fallback 1 maps unparsable text to Normal, and every value other than 0 and 2 also
        // becomes Normal.
        if (app.Element(ActiveSyncClient.Mail + "Importance") != null)
            item.Importance = Int(app, ActiveSyncClient.Mail, "Importance", 1) switch
            {
                0 => Importance.Low,
                2 => Importance.High,
                _ => Importance.Normal
            };
        // FlagStatus is read inside the Flag element. An empty Flag gives None, and FlagDueUtc is
        // cleared whenever a Flag element is present.
        if (app.Element(ActiveSyncClient.Mail + "Flag") is { } flag)
        {
            item.Flag = Int(flag, ActiveSyncClient.Mail, "FlagStatus") switch
            {
                1 => FlagStatus.Completed,
                2 => FlagStatus.Flagged,
                _ => FlagStatus.None
            };
            item.FlagDueUtc = null;
        }
        if (app.Element(ActiveSyncClient.Base + "Body") != null)
        {
            var text = BodyData(app, out var type);
            // Only a preview of at most 200 as passed to HtmlUtil.Preview is stored from the body.
            item.Preview = HtmlUtil.Preview(text, 200);
        }
        // HasAttachments becomes true only if at least one Attachment has IsInline 0, or has it
        // missing or unparsable, because Int falls back to 0. Only inline attachments, or none,
        // gives false.
        if (app.Element(ActiveSyncClient.Base + "Attachments") != null)
            item.HasAttachments = app.Element(ActiveSyncClient.Base + "Attachments")!
                .Elements(ActiveSyncClient.Base + "Attachment")
                .Any(a => Int(a, ActiveSyncClient.Base, "IsInline") == 0);
        if (app.Element(ActiveSyncClient.Mail2 + "ConversationId") is { } cid)
            item.ConversationKey = cid.Value;
        // Verbs 1 and 2 mark the item answered and verb 3 marks it forwarded; other verbs change
        // nothing. A missing execution time keeps the earlier timestamp, and neither flag is ever
        // cleared here.
        if (app.Element(ActiveSyncClient.Mail2 + "LastVerbExecuted") != null)
        {
            var verb = Int(app, ActiveSyncClient.Mail2, "LastVerbExecuted");
            var time = ParseDate(V(app, ActiveSyncClient.Mail2, "LastVerbExecutionTime"));
            if (verb is 1 or 2) { item.IsAnswered = true; item.AnsweredUtc = time ?? item.AnsweredUtc; }
            else if (verb == 3) { item.IsForwarded = true; item.ForwardedUtc = time ?? item.ForwardedUtc; }
        }
    }

    /// <summary>Baut MIME-Bytes aus einem lokalen Modell und dem gewählten Text.</summary>
    public static byte[] BuildMime(MailItem item, string body, bool html)
    {
        // The DateTimeOffset constructor with a zero offset throws if ReceivedUtc has Local kind
        // and the local offset is not zero.
        var message = new MimeMessage { Subject = item.Subject, Date = new DateTimeOffset(item.ReceivedUtc, TimeSpan.Zero) };
        // An empty FromAddress leaves out the From header. Recipients with empty addresses are
        // skipped in the two loops below.
        if (item.FromAddress.Length > 0)
            message.From.Add(new MailboxAddress(item.FromName, item.FromAddress));
        foreach (var recipient in item.To.Where(a => a.Address.Length > 0))
            message.To.Add(new MailboxAddress(recipient.Name, recipient.Address));
        foreach (var recipient in item.Cc.Where(a => a.Address.Length > 0))
            message.Cc.Add(new MailboxAddress(recipient.Name, recipient.Address));
        // A new Message-ID is generated on each call, so two builds of the same item give
        // different bytes.
        message.MessageId = MimeKit.Utils.MimeUtils.GenerateMessageId();
        // The message is a single text part with no attachments; html selects text/html instead of
        // text/plain.
        message.Body = new TextPart(html ? "html" : "plain") { Text = body };
        using var ms = new MemoryStream();
        message.WriteTo(ms);
        return ms.ToArray();
    }

    // ================================================================= Calendar

    /// <summary>
    /// Wendet Server-Eigenschaften einer Kalender-Zeile auf ein bestehendes Termin-Modell an.
    /// </summary>
    public static void ApplyEvent(CalendarEvent ev, XElement app, MailAccount account)
    {
        // Unlike ApplyEmail, this method overwrites every field, so a missing element resets that
        // field to empty, false or a default.
        ev.Subject = Str(app, ActiveSyncClient.CalendarNamespace, "Subject");
        ev.Location = Str(app, ActiveSyncClient.CalendarNamespace, "Location");
        ev.ICalUid = Str(app, ActiveSyncClient.CalendarNamespace, "UID");
        ev.AllDay = Int(app, ActiveSyncClient.CalendarNamespace, "AllDayEvent") != 0;
        // A missing start keeps the current StartUtc. A missing end becomes equal to the start.
        var start = ParseDate(V(app, ActiveSyncClient.CalendarNamespace, "StartTime")) ?? ev.StartUtc;
        var end = ParseDate(V(app, ActiveSyncClient.CalendarNamespace, "EndTime")) ?? start;
        if (ev.AllDay)
        {
            // Der Server liefert einen ganztägigen Termin als UTC-Mitternacht des LOKALEN Datums (in Westeuropa
            // 22./23. Uhr des Vortags). Der Wert wird in lokale Zeit gebracht und zu einem reinen
            // Kalenderdatum gemacht.
            ev.StartUtc = DateTime.SpecifyKind(start.ToLocalTime().AddHours(12).Date, DateTimeKind.Utc);
            // Example in UTC+1: an end sent as 23:00 UTC becomes local 00:00 of the exclusive end
            // day. Subtracting 12 hours gives noon of the day before, and .Date plus one day
            // brings it back to the end day. A one-day event therefore keeps a one-day span, and
            // the ±12 hours absorb any zone offset.
            ev.EndUtc = DateTime.SpecifyKind(
                end.ToLocalTime().AddHours(-12).Date.AddDays(1), DateTimeKind.Utc);
            // A collapsed or inverted range is widened to exactly one day.
            if (ev.EndUtc <= ev.StartUtc) ev.EndUtc = ev.StartUtc.AddDays(1);
        }
        else
        {
            // Timed events keep the parsed UTC instants unchanged.
            ev.StartUtc = start;
            ev.EndUtc = end;
        }
        // The fallback 2 makes a missing or unknown status Busy.
        ev.ShowAs = Int(app, ActiveSyncClient.CalendarNamespace, "BusyStatus", 2) switch
        {
            0 => ShowAs.Free,
            1 => ShowAs.Tentative,
            3 => ShowAs.OutOfOffice,
            4 => ShowAs.WorkingElsewhere,
            _ => ShowAs.Busy
        };
        // A Sensitivity of 2 or more counts as private; a missing value gives 0, which is not
        // private.
        ev.IsPrivate = Int(app, ActiveSyncClient.CalendarNamespace, "Sensitivity") >= 2;
        // Reminder is null only when the element is absent; a present but unparsable value gives 0
        // minutes.
        ev.ReminderMinutes = app.Element(ActiveSyncClient.CalendarNamespace + "Reminder") != null
            ? Int(app, ActiveSyncClient.CalendarNamespace, "Reminder")
            : null;
        ev.OrganizerName = Str(app, ActiveSyncClient.CalendarNamespace, "Organizer_Name");
        ev.OrganizerAddress = Str(app, ActiveSyncClient.CalendarNamespace, "Organizer_Email");
        ev.Categories = app.Element(ActiveSyncClient.CalendarNamespace + "Categories")
            ?.Elements(ActiveSyncClient.CalendarNamespace + "Category").Select(c => c.Value).ToList() ?? [];
        {
            // A body of type 2 is stored as HTML. Anything else goes through HtmlUtil.FromText,
            // and that includes a missing body, which arrives as an empty string.
            var notesText = BodyData(app, out var notesFormat);
            ev.BodyHtml = notesFormat == 2 ? notesText : HtmlUtil.FromText(notesText);
        }
        ev.Attendees = app.Element(ActiveSyncClient.CalendarNamespace + "Attendees")
            ?.Elements(ActiveSyncClient.CalendarNamespace + "Attendee")
            .Select(a =>
            {
                // Status 3 maps to Accepted, 2 to Tentative and 4 to Declined; every other value,
                // missing included, maps to None. The second tuple element is discarded.
                var (response, _) = Int(a, ActiveSyncClient.CalendarNamespace, "Attendee_Status") switch
                {
                    3 => (AttendeeResponse.Accepted, 0),
                    2 => (AttendeeResponse.Tentative, 0),
                    4 => (AttendeeResponse.Declined, 0),
                    _ => (AttendeeResponse.None, 0)
                };
                return new Attendee
                {
                    Name = Str(a, ActiveSyncClient.CalendarNamespace, "Attendee_Name"),
                    Address = Str(a, ActiveSyncClient.CalendarNamespace, "Attendee_Email"),
                    Required = Int(a, ActiveSyncClient.CalendarNamespace, "Attendee_Type", 1) != 2,
                    Response = response
                };
            }).ToList() ?? [];
        // Only MeetingStatus 5 or 7 marks the event cancelled.
        ev.IsCancelled = Int(app, ActiveSyncClient.CalendarNamespace, "MeetingStatus") is 5 or 7;
        var me = account.EmailAddress;
        // This must run after Attendees and OrganizerAddress are set. The account counts as
        // organizer when there are no attendees, no organizer address, or the organizer matches
        // the account address ignoring case. Otherwise the account's own attendee response is
        // used, or None if the account is not listed.
        ev.MyResponse = ev.Attendees.Count == 0 || ev.OrganizerAddress.Length == 0
            || ev.OrganizerAddress.Equals(me, StringComparison.OrdinalIgnoreCase)
            ? AttendeeResponse.Organizer
            : ev.Attendees.FirstOrDefault(a => a.Address.Equals(me, StringComparison.OrdinalIgnoreCase))?.Response
              ?? AttendeeResponse.None;
        // Null when there is no Recurrence element or its type is unsupported.
        ev.Recurrence = ParseRecurrence(app.Element(ActiveSyncClient.CalendarNamespace + "Recurrence"));
        // Only exceptions with a nonzero Exception_Deleted become exception dates; modified
        // occurrences are ignored. Start times that cannot be parsed are dropped.
        ev.ExceptionDatesUtc = app.Element(ActiveSyncClient.CalendarNamespace + "Exceptions")
            ?.Elements(ActiveSyncClient.CalendarNamespace + "Exception")
            .Where(x => Int(x, ActiveSyncClient.CalendarNamespace, "Exception_Deleted") != 0)
            .Select(x => ParseDate(V(x, ActiveSyncClient.CalendarNamespace, "Exception_StartTime")))
            .Where(d => d.HasValue).Select(d => d!.Value).ToList() ?? [];
        // Rows from the server are always stored as master or single events, never as occurrences.
        ev.IsOccurrence = false;
    }

    /// <summary>
    /// Reverse of RecurrenceData. It returns null for a missing element, and the interval is
    /// clamped so that 0, negative or missing values become 1.
    /// </summary>
    private static RecurrencePattern? ParseRecurrence(XElement r)
    {
        if (r == null) return null;
        var pattern = new RecurrencePattern
        {
            Interval = Math.Max(1, Int(r, ActiveSyncClient.CalendarNamespace, "Recurrence_Interval", 1))
        };
        // The fallback -1 turns a missing type into null, as does every type other than 0, 1, 2
        // and 5.
        switch (Int(r, ActiveSyncClient.CalendarNamespace, "Recurrence_Type", -1))
        {
            case 0: pattern.Frequency = RecurrenceFrequency.Daily; break;
            case 1:
                pattern.Frequency = RecurrenceFrequency.Weekly;
                // Bit d stands for DayOfWeek d, with Sunday at bit 0. For example, 34 = 2 + 32
                // sets bits 1 and 5, which gives Monday and Friday.
                var dayMask = Int(r, ActiveSyncClient.CalendarNamespace, "Recurrence_DayOfWeek");
                for (var d = 0; d < 7; d++)
                    if ((dayMask & (1 << d)) != 0) pattern.DaysOfWeek.Add((DayOfWeek)d);
                break;
            case 2:
                pattern.Frequency = RecurrenceFrequency.Monthly;
                // DayOfMonth is 0 when the element is missing.
                pattern.DayOfMonth = Int(r, ActiveSyncClient.CalendarNamespace, "Recurrence_DayOfMonth");
                break;
            case 5:
                pattern.Frequency = RecurrenceFrequency.Yearly;
                pattern.DayOfMonth = Int(r, ActiveSyncClient.CalendarNamespace, "Recurrence_DayOfMonth");
                pattern.Month = Int(r, ActiveSyncClient.CalendarNamespace, "Recurrence_MonthOfYear");
                break;
            default: return null;
        }
        // Count is 0 when there is no Occurrences element.
        pattern.Count = Int(r, ActiveSyncClient.CalendarNamespace, "Recurrence_Occurrences");
        // Until is reduced to its local calendar date, so the end is stored as a date only.
        if (ParseDate(V(r, ActiveSyncClient.CalendarNamespace, "Recurrence_Until")) is { } until)
            pattern.EndDate = until.ToLocalTime().Date;
        return pattern;
    }

    /// <summary>Baut die ApplicationData eines Termins, der neu angelegt (ClientId gesetzt) oder geändert wird.</summary>
    public static XElement EventData(CalendarEvent ev, MailAccount account)
    {
        // Each call builds a new element. The TimeZone blob always describes the local machine's
        // zone, not any zone stored on the event.
        var app = new XElement(ActiveSyncClient.AirSyncNamespace + "ApplicationData");
        app.Add(new XElement(ActiveSyncClient.CalendarNamespace + "TimeZone", TimeZoneBlob(TimeZoneInfo.Local)));
        app.Add(new XElement(ActiveSyncClient.CalendarNamespace + "AllDayEvent", ev.AllDay ? "1" : "0"));
        app.Add(new XElement(ActiveSyncClient.CalendarNamespace + "BusyStatus", ev.ShowAs switch
        {
            ShowAs.Free => "0",
            ShowAs.Tentative => "1",
            ShowAs.OutOfOffice => "3",
            ShowAs.WorkingElsewhere => "4",
            _ => "2"
        }));
        // DtStamp is the current UTC time at build, so repeated builds differ.
        var tz = new XElement(ActiveSyncClient.CalendarNamespace + "DtStamp", CompactDate(DateTime.UtcNow));
        app.Add(tz);
        DateTime start, end;
        if (ev.AllDay)
        {
            // Reverses ApplyEvent's all-day handling: the stored date is taken as local midnight
            // and converted to UTC. In UTC+1, for example, it is sent as 23:00 UTC of the previous
            // day.
            start = DateTime.SpecifyKind(ev.StartUtc.Date, DateTimeKind.Local).ToUniversalTime();
            end = DateTime.SpecifyKind(ev.EndUtc.Date, DateTimeKind.Local).ToUniversalTime();
            // A zero or negative span is widened to one day.
            if (end <= start) end = start.AddDays(1);
        }
        else
        {
            start = ev.StartUtc;
            end = ev.EndUtc;
        }
        app.Add(new XElement(ActiveSyncClient.CalendarNamespace + "EndTime", CompactDate(end)));
        app.Add(new XElement(ActiveSyncClient.CalendarNamespace + "Location", ev.Location));
        // A missing reminder is left out.
        if (ev.ReminderMinutes.HasValue)
            app.Add(new XElement(ActiveSyncClient.CalendarNamespace + "Reminder",
                ev.ReminderMinutes.GetValueOrDefault().ToString(CultureInfo.InvariantCulture)));
        // Only 2 (private) or 0 is sent.
        app.Add(new XElement(ActiveSyncClient.CalendarNamespace + "Sensitivity", ev.IsPrivate ? "2" : "0"));
        app.Add(new XElement(ActiveSyncClient.CalendarNamespace + "Subject", ev.Subject));
        app.Add(new XElement(ActiveSyncClient.CalendarNamespace + "StartTime", CompactDate(start)));
        app.Add(new XElement(ActiveSyncClient.CalendarNamespace + "UID", ev.ICalUid));
        // With attendees, the event is sent as a meeting. An empty organizer name or address falls
        // back to the account's values.
        if (ev.Attendees.Count > 0)
        {
            app.Add(new XElement(ActiveSyncClient.CalendarNamespace + "MeetingStatus", "1"));
            app.Add(new XElement(ActiveSyncClient.CalendarNamespace + "Organizer_Name",
                ev.OrganizerName.Length > 0 ? ev.OrganizerName : account.DisplayName));
            app.Add(new XElement(ActiveSyncClient.CalendarNamespace + "Organizer_Email",
                ev.OrganizerAddress.Length > 0 ? ev.OrganizerAddress : account.EmailAddress));
            // Attendees with empty addresses are skipped, and an empty name falls back to the
            // address. If every address is empty, an empty Attendees element is still added.
            app.Add(new XElement(ActiveSyncClient.CalendarNamespace + "Attendees",
                ev.Attendees.Where(a => a.Address.Length > 0).Select(a =>
                    new XElement(ActiveSyncClient.CalendarNamespace + "Attendee",
                        new XElement(ActiveSyncClient.CalendarNamespace + "Attendee_Email", a.Address),
                        new XElement(ActiveSyncClient.CalendarNamespace + "Attendee_Name",
                            a.Name.Length > 0 ? a.Name : a.Address),
                        new XElement(ActiveSyncClient.CalendarNamespace + "Attendee_Type", a.Required ? "1" : "2")))));
        }
        else
            app.Add(new XElement(ActiveSyncClient.CalendarNamespace + "MeetingStatus", "0"));
        var recurrence = ev.Recurrence;
        // A null recurrence or one with Frequency None writes no Recurrence element.
        if (recurrence is { Frequency: not RecurrenceFrequency.None })
            app.Add(RecurrenceData(ev, recurrence));
        if (ev.Categories.Count > 0)
            app.Add(new XElement(ActiveSyncClient.CalendarNamespace + "Categories", ev.Categories.Select(c =>
                new XElement(ActiveSyncClient.CalendarNamespace + "Category", c))));
        // The body is always sent as HTML, type 2.
        if (ev.BodyHtml.Length > 0)
            app.Add(BodyElement(ev.BodyHtml, html: true));
        return app;
    }

    private static XElement RecurrenceData(CalendarEvent ev, RecurrencePattern r)
    {
        var node = new XElement(ActiveSyncClient.CalendarNamespace + "Recurrence");
        // All-day StartUtc already holds the calendar date, while timed starts are converted to
        // local time first. The default weekday, day and month come from the local date: 23:30 UTC
        // in UTC+1 is 00:30 local, which falls on the next day's weekday.
        var startLocal = ev.AllDay ? ev.StartUtc : ev.StartUtc.ToLocalTime();
        switch (r.Frequency)
        {
            case RecurrenceFrequency.Daily:
                node.Add(new XElement(ActiveSyncClient.CalendarNamespace + "Recurrence_Type", "0"));
                break;
            case RecurrenceFrequency.Weekly:
                node.Add(new XElement(ActiveSyncClient.CalendarNamespace + "Recurrence_Type", "1"));
                break;
            case RecurrenceFrequency.Monthly:
                node.Add(new XElement(ActiveSyncClient.CalendarNamespace + "Recurrence_Type", "2"));
                break;
            // Every frequency other than Daily, Weekly and Monthly is written as type 5.
            default:
                node.Add(new XElement(ActiveSyncClient.CalendarNamespace + "Recurrence_Type", "5"));
                break;
        }
        // Occurrences is written only for a positive count.
        if (r.Count > 0)
            node.Add(new XElement(ActiveSyncClient.CalendarNamespace + "Recurrence_Occurrences",
                r.Count.ToString(CultureInfo.InvariantCulture)));
        node.Add(new XElement(ActiveSyncClient.CalendarNamespace + "Recurrence_Interval",
            Math.Max(1, r.Interval).ToString(CultureInfo.InvariantCulture)));
        if (r.Frequency == RecurrenceFrequency.Weekly)
        {
            // With no days chosen, the start's weekday is used. Distinct stops a repeated day from
            // adding its bit twice: Monday and Friday give 2 + 32 = 34, the mask ParseRecurrence
            // reads back.
            var days = r.DaysOfWeek.Count > 0 ? r.DaysOfWeek : [startLocal.DayOfWeek];
            node.Add(new XElement(ActiveSyncClient.CalendarNamespace + "Recurrence_DayOfWeek",
                days.Distinct().Sum(d => 1 << (int)d).ToString(CultureInfo.InvariantCulture)));
        }
        // A DayOfMonth or Month of 0 or less falls back to the local start date.
        if (r.Frequency is RecurrenceFrequency.Monthly or RecurrenceFrequency.Yearly)
            node.Add(new XElement(ActiveSyncClient.CalendarNamespace + "Recurrence_DayOfMonth",
                (r.DayOfMonth > 0 ? r.DayOfMonth : startLocal.Day).ToString(CultureInfo.InvariantCulture)));
        if (r.Frequency == RecurrenceFrequency.Yearly)
            node.Add(new XElement(ActiveSyncClient.CalendarNamespace + "Recurrence_MonthOfYear",
                (r.Month > 0 ? r.Month : startLocal.Month).ToString(CultureInfo.InvariantCulture)));
        // A nonzero count returns early, so Until is never written next to an occurrence count.
        if (r.Count != 0) return node;
        if (r.EndDate is { } endDate)
        {
            // Until is the last second of the end date in local time, converted to UTC. In UTC+1,
            // 23:59:59 local becomes 22:59:59 UTC on the same date.
            var until = DateTime.SpecifyKind(endDate.Date.AddDays(1).AddSeconds(-1), DateTimeKind.Local)
                .ToUniversalTime();
            node.Add(new XElement(ActiveSyncClient.CalendarNamespace + "Recurrence_Until", CompactDate(until)));
        }
        return node;
    }

    /// <summary>
    /// SYSTEMTIME-Bytefeld für das Zeitzonenfeld der Kalender-Ressource.
    /// </summary>
    public static string TimeZoneBlob(TimeZoneInfo tz)
    {
        // Fixed 172-byte buffer: bias at 0, standard name at 4, standard transition at 68,
        // daylight name at 88, daylight transition at 152, daylight delta at 168. Anything not
        // written stays zero.
        var bytes = new byte[172];
        void Name(int offset, string text)
        {
            // Names are cut to 31 characters, which is at most 62 UTF-16 bytes. They end before
            // offsets 68 and 152, so they never overwrite the transition slots.
            System.Text.Encoding.Unicode.GetBytes(text.Length > 31 ? text[..31] : text).CopyTo(bytes, offset);
        }

        // The offset is negated in minutes: UTC+1 gives -60 and UTC-5 gives 300.
        BitConverter.GetBytes(-(int)tz.BaseUtcOffset.TotalMinutes).CopyTo(bytes, 0);
        Name(4, tz.StandardName);
        Name(88, tz.DaylightName);
        // Only an adjustment rule that covers today and has a floating transition is used. Zones
        // without DST, or with a fixed-date rule, keep zeroed transitions.
        var rule = tz.SupportsDaylightSavingTime
            ? tz.GetAdjustmentRules().FirstOrDefault(r =>
                r.DateStart <= DateTime.Today && r.DateEnd >= DateTime.Today
                && !r.DaylightTransitionStart.IsFixedDateRule)
            : null;
        // Ohne aktuelle Regel bleiben die Übergangsfelder 0 (kein Wechsel).

        void SystemTime(int offset, TimeZoneInfo.TransitionTime t)
        {
            // Writes six 16-bit fields in order: year 0, month, weekday, week, hour and minute.
            // The seconds and milliseconds fields that follow stay zero.
            BitConverter.GetBytes((short)0).CopyTo(bytes, offset);
            BitConverter.GetBytes((short)t.Month).CopyTo(bytes, offset + 2);
            BitConverter.GetBytes((short)(int)t.DayOfWeek).CopyTo(bytes, offset + 4);
            BitConverter.GetBytes((short)t.Week).CopyTo(bytes, offset + 6);
            BitConverter.GetBytes((short)t.TimeOfDay.Hour).CopyTo(bytes, offset + 8);
            BitConverter.GetBytes((short)t.TimeOfDay.Minute).CopyTo(bytes, offset + 10);
        }

        if (rule != null)
        {
            // The end of daylight time fills the standard slot and the start of daylight time
            // fills the daylight slot. The delta is negated, so a one-hour shift is written as
            // -60.
            SystemTime(68, rule.DaylightTransitionEnd);
            SystemTime(152, rule.DaylightTransitionStart);
            BitConverter.GetBytes(-(int)rule.DaylightDelta.TotalMinutes).CopyTo(bytes, 168);
        }
        return Convert.ToBase64String(bytes);
    }

    // ================================================================= Contacts

    /// <summary>
    /// Wendet ein ausgelesenes ActiveSync-Element auf ein vorhandenes oder neues Kontaktmodell an.
    /// </summary>
    public static void ApplyContact(ContactItem c, XElement app)
    {
        // Every field is overwritten, and a missing element becomes an empty string.
        c.GivenName = Str(app, ActiveSyncClient.ContactsNamespace, "FirstName");
        c.MiddleName = Str(app, ActiveSyncClient.ContactsNamespace, "MiddleName");
        c.Surname = Str(app, ActiveSyncClient.ContactsNamespace, "LastName");
        c.Title = Str(app, ActiveSyncClient.ContactsNamespace, "Title");
        c.Suffix = Str(app, ActiveSyncClient.ContactsNamespace, "Suffix");
        c.DisplayName = Str(app, ActiveSyncClient.ContactsNamespace, "FileAs");
        c.Company = Str(app, ActiveSyncClient.ContactsNamespace, "CompanyName");
        c.Department = Str(app, ActiveSyncClient.ContactsNamespace, "Department");
        c.JobTitle = Str(app, ActiveSyncClient.ContactsNamespace, "JobTitle");
        // Each Email slot may hold "Name <address>" text, and the first parsed mailbox's address
        // is kept. Empty slots are dropped, so the list compacts: with only Email2Address set, the
        // list has one entry.
        c.Emails = new[] { "Email1Address", "Email2Address", "Email3Address" }
            .Select(n => Addresses(Str(app, ActiveSyncClient.ContactsNamespace, n)).FirstOrDefault()?.Address
                         ?? Str(app, ActiveSyncClient.ContactsNamespace, n))
            .Where(e => e.Length > 0).ToList();
        c.BusinessPhone = Str(app, ActiveSyncClient.ContactsNamespace, "BusinessPhoneNumber");
        c.MobilePhone = Str(app, ActiveSyncClient.ContactsNamespace, "MobilePhoneNumber");
        c.HomePhone = Str(app, ActiveSyncClient.ContactsNamespace, "HomePhoneNumber");
        c.BusinessFax = Str(app, ActiveSyncClient.ContactsNamespace, "BusinessFaxNumber");
        c.WebPage = Str(app, ActiveSyncClient.ContactsNamespace, "WebPage");
        // Nickname is always cleared because it is never read from the server.
        c.Nickname = string.Empty;
        c.BusinessAddress = new PostalAddress
        {
            Street = Str(app, ActiveSyncClient.ContactsNamespace, "BusinessAddressStreet"),
            PostalCode = Str(app, ActiveSyncClient.ContactsNamespace, "BusinessAddressPostalCode"),
            City = Str(app, ActiveSyncClient.ContactsNamespace, "BusinessAddressCity"),
            State = Str(app, ActiveSyncClient.ContactsNamespace, "BusinessAddressState"),
            Country = Str(app, ActiveSyncClient.ContactsNamespace, "BusinessAddressCountry")
        };
        c.HomeAddress = new PostalAddress
        {
            Street = Str(app, ActiveSyncClient.ContactsNamespace, "HomeAddressStreet"),
            PostalCode = Str(app, ActiveSyncClient.ContactsNamespace, "HomeAddressPostalCode"),
            City = Str(app, ActiveSyncClient.ContactsNamespace, "HomeAddressCity"),
            State = Str(app, ActiveSyncClient.ContactsNamespace, "HomeAddressState"),
            Country = Str(app, ActiveSyncClient.ContactsNamespace, "HomeAddressCountry")
        };
        // Keeps only the date part of the UTC value, or null if missing or unparsable.
        c.Birthday = ParseDate(V(app, ActiveSyncClient.ContactsNamespace, "Birthday"))?.Date;
        // Notes take the body data as is, whatever its type.
        c.Notes = BodyData(app, out _);
        c.Categories = app.Element(ActiveSyncClient.ContactsNamespace + "Categories")
            ?.Elements(ActiveSyncClient.ContactsNamespace + "Category").Select(x => x.Value).ToList() ?? [];
        // An absent or empty Picture clears the photo. Malformed Base64 is swallowed and leaves
        // the previous photo in place.
        var photo = V(app, ActiveSyncClient.ContactsNamespace, "Picture");
        if (!string.IsNullOrEmpty(photo))
        {
            try { c.Photo = Convert.FromBase64String(photo); }
            catch (FormatException) { }
        }
        else c.Photo = null;
    }

    /// <summary>Baut die ApplicationData für neu angelegte (ClientId gesetzt) oder geänderte Kontakte.</summary>
    public static XElement ContactData(ContactItem c)
    {
        // AddValue skips null and empty values, so empty fields are left out instead of being sent
        // blank. The Birthday is sent as UTC midnight of its date.
        var app = new XElement(ActiveSyncClient.AirSyncNamespace + "ApplicationData");
        if (c.Birthday.HasValue)
            AddValue("Birthday", IsoDate(DateTime.SpecifyKind(c.Birthday.Value.Date, DateTimeKind.Utc)));
        AddValue("BusinessAddressCity", c.BusinessAddress.City);
        AddValue("BusinessAddressCountry", c.BusinessAddress.Country);
        AddValue("BusinessAddressPostalCode", c.BusinessAddress.PostalCode);
        AddValue("BusinessAddressState", c.BusinessAddress.State);
        AddValue("BusinessAddressStreet", c.BusinessAddress.Street);
        AddValue("BusinessFaxNumber", c.BusinessFax);
        AddValue("BusinessPhoneNumber", c.BusinessPhone);
        if (c.Categories.Count > 0)
            app.Add(new XElement(ActiveSyncClient.ContactsNamespace + "Categories", c.Categories.Select(x =>
                new XElement(ActiveSyncClient.ContactsNamespace + "Category", x))));
        AddValue("CompanyName", c.Company);
        AddValue("Department", c.Department);
        // ElementAtOrDefault gives null beyond the list's end, which AddValue then skips. Only the
        // first three addresses are ever sent.
        AddValue("Email1Address", c.Emails.ElementAtOrDefault(0));
        AddValue("Email2Address", c.Emails.ElementAtOrDefault(1));
        AddValue("Email3Address", c.Emails.ElementAtOrDefault(2));
        // FileAs comes from DisplayName, the same field ApplyContact fills from FileAs, and falls
        // back to the FileAs property when DisplayName is empty.
        AddValue("FileAs", c.DisplayName.Length > 0 ? c.DisplayName : c.FileAs);
        AddValue("FirstName", c.GivenName);
        AddValue("HomeAddressCity", c.HomeAddress.City);
        AddValue("HomeAddressCountry", c.HomeAddress.Country);
        AddValue("HomeAddressPostalCode", c.HomeAddress.PostalCode);
        AddValue("HomeAddressState", c.HomeAddress.State);
        AddValue("HomeAddressStreet", c.HomeAddress.Street);
        AddValue("HomePhoneNumber", c.HomePhone);
        AddValue("JobTitle", c.JobTitle);
        AddValue("LastName", c.Surname);
        AddValue("MiddleName", c.MiddleName);
        AddValue("MobilePhoneNumber", c.MobilePhone);
        AddValue("Suffix", c.Suffix);
        AddValue("Title", c.Title);
        AddValue("WebPage", c.WebPage);
        // Exchange lehnt Fotos jenseits von 48 KB ab
        if (c.Photo is { Length: > 0 and < 48000 })
            AddValue("Picture", Convert.ToBase64String(c.Photo));
        // Notes are always sent as plain text, type 1.
        if (c.Notes.Length > 0)
            app.Add(BodyElement(c.Notes, html: false));
        return app;

        // Local function that appends to the captured app element. C# allows declaring it after
        // the return statement.
        void AddValue(string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                app.Add(new XElement(ActiveSyncClient.ContactsNamespace + name, value));
        }
    }

    // ================================================================= Tasks

    /// <summary>Wendet ein ausgelesenes ActiveSync-Element auf ein vorhandenes Aufgabenmodell an.</summary>
    public static void ApplyTask(TaskItem t, XElement app)
    {
        t.Subject = Str(app, ActiveSyncClient.TasksNamespace, "Subject");
        var raw = BodyData(app, out var bodyType);
        // An HTML body, type 2, is converted to plain text; any other body is stored unchanged.
        t.Body = bodyType == 2 ? HtmlUtil.ToText(raw) : raw;
        // Start and due dates keep only their date part, with Kind Utc. A missing or unparsable
        // value gives null.
        t.StartDate = ParseDate(V(app, ActiveSyncClient.TasksNamespace, "StartDate"))?.Date is { } start
            ? DateTime.SpecifyKind(start, DateTimeKind.Utc)
            : null;
        t.DueDate = ParseDate(V(app, ActiveSyncClient.TasksNamespace, "DueDate"))?.Date is { } due
            ? DateTime.SpecifyKind(due, DateTimeKind.Utc)
            : null;
        // A completed task without a DateCompleted value is stamped with the current time.
        var complete = Int(app, ActiveSyncClient.TasksNamespace, "Complete") != 0;
        t.CompletedUtc = complete
            ? ParseDate(V(app, ActiveSyncClient.TasksNamespace, "DateCompleted")) ?? DateTime.UtcNow
            : null;
        // Only Completed or NotStarted can result, so any local in-progress status and percentage
        // is replaced on every sync.
        t.Status = complete ? TaskState.Completed : TaskState.NotStarted;
        t.PercentComplete = complete ? 100 : 0;
        t.Importance = Int(app, ActiveSyncClient.TasksNamespace, "Importance", 1) switch
        {
            0 => Importance.Low,
            2 => Importance.High,
            _ => Importance.Normal
        };
        // The reminder time is passed only when ReminderSet is nonzero; otherwise null is passed.
        TaskRules.ApplyServerReminder(t,
            Int(app, ActiveSyncClient.TasksNamespace, "ReminderSet") != 0
                ? ParseDate(V(app, ActiveSyncClient.TasksNamespace, "ReminderTime"))
                : null);
        t.Categories = app.Element(ActiveSyncClient.TasksNamespace + "Categories")
            ?.Elements(ActiveSyncClient.TasksNamespace + "Category").Select(x => x.Value).ToList() ?? [];
    }

    /// <summary>Baut die ApplicationData für neu angelegte (ClientId gesetzt) oder geänderte Aufgaben.</summary>
    public static XElement TaskData(TaskItem t)
    {
        // The body is always sent as plain text and only when it is not empty.
        var app = new XElement(ActiveSyncClient.AirSyncNamespace + "ApplicationData");
        if (t.Body.Length > 0)
            app.Add(BodyElement(t.Body, html: false));
        if (t.Categories.Count > 0)
            app.Add(new XElement(ActiveSyncClient.TasksNamespace + "Categories", t.Categories.Select(x =>
                new XElement(ActiveSyncClient.TasksNamespace + "Category", x))));
        // Complete is derived from Status alone. DateCompleted falls back to the current time when
        // CompletedUtc is null.
        var done = t.Status == TaskState.Completed;
        app.Add(new XElement(ActiveSyncClient.TasksNamespace + "Complete", done ? "1" : "0"));
        if (done)
            app.Add(new XElement(ActiveSyncClient.TasksNamespace + "DateCompleted",
                IsoDate(t.CompletedUtc ?? DateTime.UtcNow)));
        if (t.DueDate.HasValue)
        {
            // Each date is sent twice: as UTC midnight of the date, and as local midnight
            // converted to UTC. In UTC+1, for example, the second is 23:00 UTC of the previous
            // day. StartDate below follows the same pattern.
            app.Add(new XElement(ActiveSyncClient.TasksNamespace + "DueDate",
                IsoDate(DateTime.SpecifyKind(t.DueDate.Value.Date, DateTimeKind.Utc))));
            app.Add(new XElement(ActiveSyncClient.TasksNamespace + "UtcDueDate",
                IsoDate(DateTime.SpecifyKind(t.DueDate.Value.Date, DateTimeKind.Local).ToUniversalTime())));
        }
        // Sends the enum's underlying integer.
        app.Add(new XElement(ActiveSyncClient.TasksNamespace + "Importance",
            ((int)t.Importance).ToString(CultureInfo.InvariantCulture)));
        // A reminder is sent only when a time is set and it has not been dismissed; otherwise
        // ReminderSet is 0 and no time is written.
        var reminder = t.ReminderUtc.HasValue && !t.ReminderDismissed;
        app.Add(new XElement(ActiveSyncClient.TasksNamespace + "ReminderSet", reminder ? "1" : "0"));
        if (reminder)
            app.Add(new XElement(ActiveSyncClient.TasksNamespace + "ReminderTime", IsoDate(t.ReminderUtc!.Value)));
        // Sensitivity is always sent as 0.
        app.Add(new XElement(ActiveSyncClient.TasksNamespace + "Sensitivity", "0"));
        if (t.StartDate.HasValue)
        {
            app.Add(new XElement(ActiveSyncClient.TasksNamespace + "StartDate",
                IsoDate(DateTime.SpecifyKind(t.StartDate.Value.Date, DateTimeKind.Utc))));
            app.Add(new XElement(ActiveSyncClient.TasksNamespace + "UtcStartDate",
                IsoDate(DateTime.SpecifyKind(t.StartDate.Value.Date, DateTimeKind.Local).ToUniversalTime())));
        }
        // Subject is always written, even when it is empty.
        app.Add(new XElement(ActiveSyncClient.TasksNamespace + "Subject", t.Subject));
        return app;
    }
}
