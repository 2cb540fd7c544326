/*
 * Translates between Exchange Web Services XML item elements and the client's mail, calendar,
 * contact and task model objects, in both directions. The Apply methods read a server item element
 * into an existing model object. They use small lookup helpers that turn missing elements into
 * empty strings, false, zero or null. The Shape methods build the ItemShape requests that decide
 * which properties such an element carries. The Fields methods turn a model object into a list of
 * EwsField pairs of field URI and value element, where a null value means the field is to be
 * cleared. BuildItem assembles such a list into a new item element, while Updates turns it into
 * set and delete updates; FlagUpdates and VerbUpdates produce mail updates directly.
 */
using WelnoTix.MailClient.IxneVio.Sync.ActiveSync;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Sync.Ews
{
    /// <summary>Mapps EWS-XML-Elemente auf die Modelltypen des Clients (und zurück).</summary>
    public static class EwsMapping
    {
        #region Lesen (Element -> Modell)
        /// <summary>
        /// Returns the text of the named child in the types namespace, or an empty string when the
        /// child is absent, so callers never see null.
        /// </summary>
        private static string Str(XElement e, string name) => e.Element(EwsClient.TypesNamespace + name)?.Value ?? string.Empty;
        /// <summary>
        /// Only the exact lowercase text "true" yields true; an absent element, "True" or "1" all
        /// read as false.
        /// </summary>
        private static bool Bool(XElement e, string name) => e.Element(EwsClient.TypesNamespace + name)?.Value == "true";
        /// <summary>
        /// Parses as a floating number with invariant culture and truncates toward zero, so "15.0"
        /// gives 15 and "2.9" gives 2; an absent or unparsable element returns the fallback.
        /// </summary>
        private static int Int(XElement e, string name, int fallback = 0) => double.TryParse(e.Element(EwsClient.TypesNamespace + name)?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? (int)number : fallback;
        /// <summary>
        /// Date parsing is delegated to ActiveSyncMapping.ParseDate, which receives null when the
        /// element is missing.
        /// </summary>
        private static DateTime? Date(XElement e, string name) => ActiveSyncMapping.ParseDate(e.Element(EwsClient.TypesNamespace + name)?.Value);

        /// <summary>DateTime -> ISO-UTC für EWS.</summary>
        public static string Utc(DateTime utc) => utc.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

        /// <summary>
        /// Lowercase boolean text as written into XML values; it is the form Bool reads back as
        /// true.
        /// </summary>
        private static string Bit(bool value) => value ? "true" : "false";
        /// <summary>
        /// Builds an element in the types namespace; content may be text, child elements or
        /// sequences of elements, and null children are ignored by XElement.
        /// </summary>
        private static XElement V(string name, params object[] content) => new(EwsClient.TypesNamespace + name, content);

        /// <summary>
        /// Finds the value of the first ExtendedProperty whose PropertyTag equals the given tag, or
        /// null when none matches.
        /// </summary>
        private static string? Extended(XElement e, int tag)
        {
            foreach (var property in e.Elements(EwsClient.TypesNamespace + "ExtendedProperty"))
            {
                // The tag attribute may be written as hex with a 0x prefix or as decimal; both
                // forms are compared numerically below.
                var uri = (string?)property.Element(EwsClient.TypesNamespace + "ExtendedFieldURI")?.Attribute("PropertyTag");
                if (uri is null)
                {
                    continue;
                }
                // Example: a PropertyTag of "0x1090" parses as hex to 4240, as does the decimal
                // text "4240"; either matches FlagStatusTag. Unparsable tags simply fail the match
                // and the loop moves on.
                if ((uri.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? int.TryParse(uri[2..], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value) : int.TryParse(uri, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) && value == tag)
                {
                    // A matching property without a Value child returns null, the same as no
                    // match.
                    return property.Element(EwsClient.TypesNamespace + "Value")?.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Pairs the extended field URI with its Value, so the result serves both as the new value
        /// in a set update and as content of a created item.
        /// </summary>
        private static XElement ExtendedValue(int tag, string type, string value) => new(EwsClient.TypesNamespace + "ExtendedProperty", EwsClient.Extended(tag, type), V("Value", value));

        /// <summary>
        /// Reads the single Mailbox child of a container such as From or Organizer; returns null
        /// when the container or its Mailbox is missing, but a present Mailbox with empty name and
        /// address still yields an AddressInfo.
        /// </summary>
        private static AddressInfo? Mailbox(XElement? container) => container?.Element(EwsClient.TypesNamespace + "Mailbox") is { } mailbox ? new AddressInfo(Str(mailbox, "Name"), SmtpOf(Str(mailbox, "EmailAddress"))) : null;

        /// <summary>
        /// Unlike Mailbox, entries whose name and address are both empty are dropped, and a missing
        /// container gives an empty list rather than null.
        /// </summary>
        private static List<AddressInfo> Mailboxes(XElement? container) => container?.Elements(EwsClient.TypesNamespace + "Mailbox").Select(m => new AddressInfo(Str(m, "Name"), SmtpOf(Str(m, "EmailAddress")))).Where(a => a.Address.Length > 0 || a.Name.Length > 0).ToList() ?? new List<AddressInfo>();

        /// <summary>
        /// Strips a leading "smtp:" in any letter case, i.e. the first five characters, and trims
        /// surrounding whitespace; text without the prefix is only trimmed.
        /// </summary>
        private static string SmtpOf(string text) => text.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase) ? text[5..].Trim() : text.Trim();

        private static List<string> Categories(XElement e)
        {
            // Collects the non-empty String children of Categories; no container gives an empty
            // list.
            return e.Element(EwsClient.TypesNamespace + "Categories")?.Elements(EwsClient.TypesNamespace + "String").Select(s => s.Value).Where(s => s.Length > 0).ToList() ?? new List<string>();
        }

        /// <summary>
        /// An empty list produces null, which BuildItem omits and Updates turns into a delete of
        /// the categories field.
        /// </summary>
        private static XElement? CategoriesValue(List<string> categories) => categories.Count == 0 ? null : V("Categories", categories.Select(c => V("String", c)));

        /// <summary>
        /// Returns the body in the requested form, converting with HtmlUtil only when the server's
        /// BodyType differs from it; any BodyType other than HTML is taken as plain text.
        /// </summary>
        private static string Body(XElement e, bool html)
        {
            var body = e.Element(EwsClient.TypesNamespace + "Body");
            if (body is null)
            {
                return string.Empty;
            }
            var isHtml = string.Equals((string?)body.Attribute("BodyType"), "HTML", StringComparison.OrdinalIgnoreCase);
            return html ? (isHtml ? body.Value : HtmlUtil.FromText(body.Value)) : (isHtml ? HtmlUtil.ToText(body.Value) : body.Value);
        }

        /// <summary>
        /// BodyType follows the flag; the text is written as given, without conversion.
        /// </summary>
        private static XElement BodyValue(string text, bool html) => new(EwsClient.TypesNamespace + "Body", new XAttribute("BodyType", html ? "HTML" : "Text"), text);

        /// <summary>
        /// Unknown or missing importance reads as Normal; ImportanceText writes the same three
        /// names back.
        /// </summary>
        private static Importance ImportanceOf(XElement e) => Str(e, "Importance") switch { "Low" => Importance.Low, "High" => Importance.High, _ => Importance.Normal };
        private static string ImportanceText(Importance importance) => importance == Importance.Low ? "Low" : importance == Importance.High ? "High" : "Normal";
        /// <summary>
        /// Blank or whitespace-only values become a null value, so the field is cleared on update
        /// and omitted on creation; other values are trimmed.
        /// </summary>
        private static EwsField Text(string uri, string name, string? value) => new(EwsClient.Field(uri), string.IsNullOrWhiteSpace(value) ? null : V(name, value.Trim()));
        #endregion

        #region E-Mails
        /// <summary>
        /// Extended property tags for the mail flag and last-verb state, requested in MailShape,
        /// read with Extended and written by FlagUpdates and VerbUpdates.
        /// </summary>
        private const int FlagStatusTag = 0x1090;
        private const int FollowupIconTag = 0x1095;
        private const int LastVerbTag = 0x1081;
        private const int LastVerbTimeTag = 0x1082;
        /// <summary>
        /// Used only by the contact mapping, where this extended property carries the contact
        /// title.
        /// </summary>
        private const int DisplayNamePrefixTag = 0x3A45;

        /// <summary>
        /// Requests only the item id plus the listed properties, which are the ones ApplyEmail
        /// reads; a property read in ApplyEmail but not listed here reads as empty. FollowupIconTag
        /// is written by FlagUpdates but not requested.
        /// </summary>
        public static XElement MailShape() => new(EwsClient.MessagesNamespace + "ItemShape",
            new XElement(EwsClient.TypesNamespace + "BaseShape", "IdOnly"),
            new XElement(EwsClient.TypesNamespace + "AdditionalProperties",
                EwsClient.Field("item:Subject"), EwsClient.Field("item:DateTimeReceived"),
                EwsClient.Field("item:DateTimeSent"), EwsClient.Field("item:Size"),
                EwsClient.Field("item:HasAttachments"), EwsClient.Field("item:Importance"),
                EwsClient.Field("item:Categories"), EwsClient.Field("item:IsDraft"),
                EwsClient.Field("item:InReplyTo"), EwsClient.Field("item:ConversationId"),
                EwsClient.Field("message:From"), EwsClient.Field("message:ToRecipients"),
                EwsClient.Field("message:CcRecipients"), EwsClient.Field("message:IsRead"),
                EwsClient.Field("message:InternetMessageId"),
                EwsClient.Extended(FlagStatusTag, "Integer"),
                EwsClient.Extended(LastVerbTag, "Integer"), EwsClient.Extended(LastVerbTimeTag, "SystemTime")));

        /// <summary>Ergänzt eine MailItem um die aus den EWS-Daten gelesenen Felder.</summary>
        public static void ApplyEmail(MailItem item, XElement x)
        {
            // Most fields below are overwritten even when absent from the element, resetting them
            // to empty, false or zero; the sender, received time, conversation key and answered or
            // forwarded state change only when the server supplies something.
            item.Subject = Str(x, "Subject");
            var from = Mailbox(x.Element(EwsClient.TypesNamespace + "From"));
            if (from is not null)
            {
                item.FromName = from.Name;
                item.FromAddress = from.Address;
            }
            item.To = Mailboxes(x.Element(EwsClient.TypesNamespace + "ToRecipients"));
            item.Cc = Mailboxes(x.Element(EwsClient.TypesNamespace + "CcRecipients"));
            item.ReceivedUtc = Date(x, "DateTimeReceived") ?? item.ReceivedUtc;
            // A missing sent time takes the received time just set, not the item's previous sent
            // time.
            item.SentUtc = Date(x, "DateTimeSent") ?? item.ReceivedUtc;
            item.Size = Int(x, "Size");
            item.HasAttachments = Bool(x, "HasAttachments");
            item.Importance = ImportanceOf(x);
            item.Categories = Categories(x);
            item.IsDraft = Bool(x, "IsDraft");
            item.IsRead = Bool(x, "IsRead");
            // Angle brackets around message ids are trimmed, so the ids used as conversation key
            // fallbacks below are in bare form.
            item.MessageId = Str(x, "InternetMessageId").Trim('<', '>');
            item.InReplyTo = Str(x, "InReplyTo").Trim('<', '>');
            // The server's ConversationId attribute wins; without it an existing key is kept, and
            // only an empty key is derived from InReplyTo, else from the message's own id, so a
            // reply without a server conversation id takes its parent's id as key.
            var conversation = (string?)x.Element(EwsClient.TypesNamespace + "ConversationId")?.Attribute("Id");
            if (conversation is { Length: > 0 })
            {
                item.ConversationKey = conversation;
            }
            else if (item.ConversationKey.Length == 0)
            {
                item.ConversationKey = item.InReplyTo.Length > 0 ? item.InReplyTo : item.MessageId;
            }
            // Extended value "2" maps to Flagged and "1" to Completed, matching what FlagUpdates
            // writes; anything else, including absence, clears the flag.
            item.Flag = Extended(x, FlagStatusTag) switch { "2" => FlagStatus.Flagged, "1" => FlagStatus.Completed, _ => FlagStatus.None };
            // The due time is always cleared; MailShape requests no due property to fill it.
            item.FlagDueUtc = null;
            var verb = Extended(x, LastVerbTag);
            var verbTime = ActiveSyncMapping.ParseDate(Extended(x, LastVerbTimeTag));
            // Verb values 102 and 103 count as answered and 104 as forwarded; VerbUpdates writes
            // 102 and 104. These flags are only set here, never cleared, and their times keep the
            // previous value when the time property is missing.
            if (verb == "102" || verb == "103")
            {
                item.IsAnswered = true;
                item.AnsweredUtc = verbTime ?? item.AnsweredUtc;
            }
            else if (verb == "104")
            {
                item.IsForwarded = true;
                item.ForwardedUtc = verbTime ?? item.ForwardedUtc;
            }
        }

        /// <summary>Updates für das Flag dieser E-Mail.</summary>
        public static IEnumerable<XElement> FlagUpdates(bool on, bool complete)
        {
            // Turning the flag off deletes both the status and icon properties.
            if (!on)
            {
                yield return EwsClient.Delete(EwsClient.Extended(FlagStatusTag, "Integer"));
                yield return EwsClient.Delete(EwsClient.Extended(FollowupIconTag, "Integer"));
                yield break;
            }
            // Status "1" marks completed and "2" flagged, the pair ApplyEmail reads back.
            yield return EwsClient.Set(EwsClient.Extended(FlagStatusTag, "Integer"), ExtendedValue(FlagStatusTag, "Integer", complete ? "1" : "2"));
            // 6 = rotes Fähnchen gemäß Outlook-Taxonomie.
            if (complete)
            {
                // A completed flag carries no icon, so the icon property is removed.
                yield return EwsClient.Delete(EwsClient.Extended(FollowupIconTag, "Integer"));
            }
            else
            {
                yield return EwsClient.Set(EwsClient.Extended(FollowupIconTag, "Integer"), ExtendedValue(FollowupIconTag, "Integer", "6"));
            }
        }

        /// <summary>
        /// Marks a mail as answered or forwarded by writing the last-verb property together with
        /// the current UTC time.
        /// </summary>
        public static IEnumerable<XElement> VerbUpdates(bool forwarded, bool on)
        {
            if (!on)
            {
                // Switching off deletes only the verb; the time property stays on the server, and
                // ApplyEmail reads it only alongside a matching verb.
                yield return EwsClient.Delete(EwsClient.Extended(LastVerbTag, "Integer"));
                yield break;
            }
            // Forwarded writes 104 and otherwise 102, which ApplyEmail maps back to forwarded and
            // answered.
            yield return EwsClient.Set(EwsClient.Extended(LastVerbTag, "Integer"), ExtendedValue(LastVerbTag, "Integer", forwarded ? "104" : "102"));
            yield return EwsClient.Set(EwsClient.Extended(LastVerbTimeTag, "SystemTime"), ExtendedValue(LastVerbTimeTag, "SystemTime", Utc(DateTime.UtcNow)));
        }
        #endregion

        #region Ereignisse
        /// <summary>
        /// English month names in calendar order; index 0 is January, so index plus one is the
        /// month number used by ParseRecurrence and RecurrenceValue.
        /// </summary>
        private static readonly string[] Months = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

        /// <summary>
        /// Requests all properties with an HTML body, plus the UID, recurrence and deleted
        /// occurrences that ApplyEvent reads.
        /// </summary>
        public static XElement EventShape() => new(EwsClient.MessagesNamespace + "ItemShape",
            new XElement(EwsClient.TypesNamespace + "BaseShape", "AllProperties"),
            new XElement(EwsClient.TypesNamespace + "BodyType", "HTML"),
            new XElement(EwsClient.TypesNamespace + "AdditionalProperties",
                EwsClient.Field("calendar:UID"), EwsClient.Field("calendar:Recurrence"),
                EwsClient.Field("calendar:DeletedOccurrences")));

        /// <summary>
        /// Updates the given event from a server calendar item; the account address decides below
        /// whether the user is the organizer.
        /// </summary>
        public static void ApplyEvent(CalendarEvent ev, XElement x, MailAccount account)
        {
            ev.Subject = Str(x, "Subject");
            ev.Location = Str(x, "Location");
            // An empty UID leaves the existing ICalUid in place.
            var uid = Str(x, "UID");
            if (uid.Length > 0)
            {
                ev.ICalUid = uid;
            }
            // The change key is stored as empty when the server omits it.
            ev.RemoteChangeKey = (string?)x.Element(EwsClient.TypesNamespace + "ItemId")?.Attribute("ChangeKey") ?? string.Empty;
            ev.AllDay = Bool(x, "IsAllDayEvent");
            // A missing start keeps the current start; a missing end collapses to the start.
            var start = Date(x, "Start") ?? ev.StartUtc;
            var end = Date(x, "End") ?? start;
            if (ev.AllDay)
            {
                // All-day bounds become local calendar dates stored with UTC kind. Start adds
                // twelve hours before taking the date, so a local 23:00 start lands on the next
                // day while 01:00 stays; end subtracts twelve hours and adds a day, so an end at
                // local midnight stays that midnight.
                ev.StartUtc = DateTime.SpecifyKind(start.ToLocalTime().AddHours(12).Date, DateTimeKind.Utc);
                ev.EndUtc = DateTime.SpecifyKind(end.ToLocalTime().AddHours(-12).Date.AddDays(1), DateTimeKind.Utc);
                // A zero or negative span after rounding becomes one day.
                if (ev.EndUtc <= ev.StartUtc)
                {
                    ev.EndUtc = ev.StartUtc.AddDays(1);
                }
            }
            else
            {
                ev.StartUtc = start;
                ev.EndUtc = end;
            }
            // Unknown or missing status maps to Busy; EventFields writes the same names back.
            ev.ShowAs = Str(x, "LegacyFreeBusyStatus") switch { "Free" => ShowAs.Free, "Tentative" => ShowAs.Tentative, "OOF" => ShowAs.OutOfOffice, "WorkingElsewhere" => ShowAs.WorkingElsewhere, _ => ShowAs.Busy };
            // Both Private and Confidential read as private, while EventFields writes back only
            // Private or Normal.
            ev.IsPrivate = Str(x, "Sensitivity") is "Private" or "Confidential";
            ev.Importance = ImportanceOf(x);
            // When the reminder is set but the minutes are missing, 15 is assumed; no reminder
            // gives null.
            ev.ReminderMinutes = Bool(x, "ReminderIsSet") ? Int(x, "ReminderMinutesBeforeStart", 15) : null;
            var organizer = Mailbox(x.Element(EwsClient.TypesNamespace + "Organizer"));
            ev.OrganizerName = organizer?.Name ?? string.Empty;
            ev.OrganizerAddress = organizer?.Address ?? string.Empty;
            ev.Categories = Categories(x);
            ev.BodyHtml = Body(x, html: true);
            // Required attendees precede optional ones; attendees without an address are dropped
            // inside Attendees.
            ev.Attendees = Attendees(x.Element(EwsClient.TypesNamespace + "RequiredAttendees"), required: true)
                .Concat(Attendees(x.Element(EwsClient.TypesNamespace + "OptionalAttendees"), required: false)).ToList();
            ev.IsCancelled = Bool(x, "IsCancelled");
            var mine = account.EmailAddress;
            var response = Str(x, "MyResponseType");
            // The user counts as organizer when the server says Organizer, when there are no
            // attendees, when no organizer address is known, or when it equals the account address
            // ignoring case; only otherwise is the server response mapped through Response.
            ev.MyResponse = response != "Organizer" && ev.Attendees.Count > 0 && ev.OrganizerAddress.Length > 0 && !ev.OrganizerAddress.Equals(mine, StringComparison.OrdinalIgnoreCase) ? Response(response) : AttendeeResponse.Organizer;
            ev.Recurrence = ParseRecurrence(x.Element(EwsClient.TypesNamespace + "Recurrence"));
            // Each deleted occurrence's start becomes an exception date; entries without a
            // readable start are skipped.
            ev.ExceptionDatesUtc = x.Element(EwsClient.TypesNamespace + "DeletedOccurrences")?.Elements(EwsClient.TypesNamespace + "DeletedOccurrence").Select(d => Date(d, "Start")).Where(d => d.HasValue).Select(d => d!.Value).ToList() ?? new List<DateTime>();
            ev.IsOccurrence = false;
        }

        /// <summary>
        /// Maps attendee response text; Organizer counts as accepted here, and any unlisted value
        /// maps to None.
        /// </summary>
        private static AttendeeResponse Response(string text) => text switch
        {
            "Accept" or "Organizer" => AttendeeResponse.Accepted, "Tentative" => AttendeeResponse.Tentative, "Decline" => AttendeeResponse.Declined, _ => AttendeeResponse.None,
        };

        /// <summary>
        /// Builds attendees from the Attendee children of a container, each tagged with the given
        /// required flag; a missing container yields an empty sequence.
        /// </summary>
        private static IEnumerable<Attendee> Attendees(XElement? container, bool required) => container?.Elements(EwsClient.TypesNamespace + "Attendee").Select(a =>
        {
            var mailbox = Mailbox(a);
            return new Attendee { Name = mailbox?.Name ?? string.Empty, Address = mailbox?.Address ?? string.Empty, Required = required, Response = Response(Str(a, "ResponseType")) };
        }).Where(a => a.Address.Length > 0) ?? Enumerable.Empty<Attendee>();

        /// <summary>
        /// Returns null when there is no recurrence or its pattern is not one of the four handled
        /// kinds, so such series are read as non-recurring.
        /// </summary>
        private static RecurrencePattern? ParseRecurrence(XElement? r)
        {
            if (r is null)
            {
                return null;
            }
            var p = new RecurrencePattern();
            // The pattern is the first child whose name ends in Recurrence and is not one of the
            // three range elements, which share that suffix.
            var pattern = r.Elements().FirstOrDefault(e => e.Name.LocalName.EndsWith("Recurrence") && e.Name.LocalName is not "NoEndRecurrence" and not "EndDateRecurrence" and not "NumberedRecurrence");
            if (pattern is null)
            {
                return null;
            }
            // Interval defaults to 1 when absent and is raised to at least 1.
            p.Interval = Math.Max(1, Int(pattern, "Interval", 1));
            switch (pattern.Name.LocalName)
            {
                case "DailyRecurrence":
                    p.Frequency = RecurrenceFrequency.Daily;
                    break;
                case "WeeklyRecurrence":
                    p.Frequency = RecurrenceFrequency.Weekly;
                    // Day names are space-separated; Weekday and WeekendDay expand to their days,
                    // other names parse as DayOfWeek, and unparsable names are ignored. Duplicates
                    // are not removed here.
                    foreach (var day in Str(pattern, "DaysOfWeek").Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (day == "Weekday")
                        {
                            p.DaysOfWeek.AddRange(new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday });
                        }
                        else if (day == "WeekendDay")
                        {
                            p.DaysOfWeek.AddRange(new[] { DayOfWeek.Saturday, DayOfWeek.Sunday });
                        }
                        else if (Enum.TryParse<DayOfWeek>(day, out var d))
                        {
                            p.DaysOfWeek.Add(d);
                        }
                    }
                    break;
                case "AbsoluteMonthlyRecurrence":
                    p.Frequency = RecurrenceFrequency.Monthly;
                    p.DayOfMonth = Int(pattern, "DayOfMonth");
                    break;
                case "AbsoluteYearlyRecurrence":
                    p.Frequency = RecurrenceFrequency.Yearly;
                    // Yearly patterns always get interval 1, and RecurrenceValue writes no
                    // interval for them.
                    p.Interval = 1;
                    p.DayOfMonth = Int(pattern, "DayOfMonth");
                    // An unknown or missing month name gives index -1 and thus month 0.
                    p.Month = Array.IndexOf(Months, Str(pattern, "Month")) + 1;
                    break;
                default:
                    return null;
            }
            // An occurrence count and an end date are read independently; a NoEndRecurrence range
            // sets neither.
            var numbered = r.Element(EwsClient.TypesNamespace + "NumberedRecurrence");
            if (numbered is not null)
            {
                p.Count = Int(numbered, "NumberOfOccurrences");
            }
            var ends = r.Element(EwsClient.TypesNamespace + "EndDateRecurrence");
            if (ends is not null)
            {
                var until = Str(ends, "EndDate");
                // Only the leading yyyy-MM-dd part is parsed, so any time or offset suffix is
                // ignored.
                if (until is { Length: >= 10 } && DateTime.TryParseExact(until[..10], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
                {
                    p.EndDate = day.Date;
                }
            }
            return p;
        }

        /// <summary>
        /// Rebuilds the recurrence element from the pattern, filling unset days, day of month and
        /// month from the event start.
        /// </summary>
        private static XElement RecurrenceValue(CalendarEvent ev, RecurrencePattern r)
        {
            // For all-day events StartUtc already holds the local date (see ApplyEvent), so it is
            // used unchanged; timed events are converted to local time first.
            var origin = ev.AllDay ? ev.StartUtc : ev.StartUtc.ToLocalTime();
            // Weekly with no days uses the start's weekday; listed days are deduplicated and
            // sorted by enum value, Sunday first. Example: Friday, Monday, Friday with interval 0
            // give Interval 1 and "Monday Friday". Any frequency other than Daily, Weekly or
            // Monthly is written as yearly.
            XElement pattern = r.Frequency switch
            {
                RecurrenceFrequency.Daily => V("DailyRecurrence", V("Interval", Math.Max(1, r.Interval))),
                RecurrenceFrequency.Weekly => V("WeeklyRecurrence", V("Interval", Math.Max(1, r.Interval)), V("DaysOfWeek", string.Join(" ", (r.DaysOfWeek.Count > 0 ? r.DaysOfWeek.Distinct().OrderBy(d => d) : new[] { origin.DayOfWeek }.AsEnumerable()).Select(d => d.ToString())))),
                RecurrenceFrequency.Monthly => V("AbsoluteMonthlyRecurrence", V("Interval", Math.Max(1, r.Interval)), V("DayOfMonth", r.DayOfMonth > 0 ? r.DayOfMonth : origin.Day)),
                _ => V("AbsoluteYearlyRecurrence", V("DayOfMonth", r.DayOfMonth > 0 ? r.DayOfMonth : origin.Day), V("Month", Months[(r.Month > 0 ? r.Month : origin.Month) - 1])),
            };
            var start = origin.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // A positive count takes precedence over an end date; with neither, the series has no
            // end.
            XElement range = r.Count > 0 ? V("NumberedRecurrence", V("StartDate", start), V("NumberOfOccurrences", r.Count))
                : r.EndDate is { } until ? V("EndDateRecurrence", V("StartDate", start), V("EndDate", until.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))) : V("NoEndRecurrence", V("StartDate", start));
            return V("Recurrence", pattern, range);
        }

        /// <summary>Alle Felder eines CalendarEvent.</summary>
        public static List<EwsField> EventFields(CalendarEvent ev)
        {
            // Produces every writable field of the event, with null values for cleared fields, for
            // use by both BuildItem and Updates.
            DateTime start;
            DateTime end;
            if (ev.AllDay)
            {
                // Reverses ApplyEvent's all-day mapping: the stored date is reinterpreted as local
                // midnight and converted to UTC, and an empty span again becomes one day.
                start = DateTime.SpecifyKind(ev.StartUtc.Date, DateTimeKind.Local).ToUniversalTime();
                end = DateTime.SpecifyKind(ev.EndUtc.Date, DateTimeKind.Local).ToUniversalTime();
                if (end <= start)
                {
                    end = start.AddDays(1);
                }
            }
            else
            {
                start = ev.StartUtc;
                end = ev.EndUtc;
            }
            // Attendees without an address are not sent.
            var requiredList = ev.Attendees.Where(a => a.Required && a.Address.Length > 0).ToList();
            var optionalList = ev.Attendees.Where(a => !a.Required && a.Address.Length > 0).ToList();
            var fields = new List<EwsField>
            {
                new(EwsClient.Field("item:Subject"), V("Subject", ev.Subject)),
                new(EwsClient.Field("item:Sensitivity"), V("Sensitivity", ev.IsPrivate ? "Private" : "Normal")),
                new(EwsClient.Field("item:Body"), BodyValue(ev.BodyHtml, true)), new(EwsClient.Field("item:Categories"), CategoriesValue(ev.Categories)),
                new(EwsClient.Field("item:Importance"), V("Importance", ImportanceText(ev.Importance))),
                new(EwsClient.Field("item:ReminderIsSet"), V("ReminderIsSet", Bit(ev.ReminderMinutes is not null))),
            };
            if (ev.ReminderMinutes is { } minutes)
            {
                fields.Add(new EwsField(EwsClient.Field("item:ReminderMinutesBeforeStart"), V("ReminderMinutesBeforeStart", minutes)));
            }
            if (ev.ICalUid.Length > 0)
            {
                // The UID is marked create-only, so Updates never sends it and it is written only
                // when the item is created.
                fields.Add(new EwsField(EwsClient.Field("calendar:UID"), V("UID", ev.ICalUid), true));
            }
            fields.Add(new(EwsClient.Field("calendar:Start"), V("Start", Utc(start))));
            fields.Add(new(EwsClient.Field("calendar:End"), V("End", Utc(end))));
            fields.Add(new(EwsClient.Field("calendar:IsAllDayEvent"), V("IsAllDayEvent", Bit(ev.AllDay))));
            fields.Add(new(EwsClient.Field("calendar:LegacyFreeBusyStatus"), V("LegacyFreeBusyStatus", ev.ShowAs switch { ShowAs.Free => "Free", ShowAs.Tentative => "Tentative", ShowAs.OutOfOffice => "OOF", ShowAs.WorkingElsewhere => "WorkingElsewhere", _ => "Busy" })));
            fields.Add(Text("calendar:Location", "Location", ev.Location));
            fields.Add(new(EwsClient.Field("calendar:RequiredAttendees"), BuildAttendeeValue(requiredList, "RequiredAttendees")));
            fields.Add(new(EwsClient.Field("calendar:OptionalAttendees"), BuildAttendeeValue(optionalList, "OptionalAttendees")));
            // A missing pattern or Frequency None yields null, clearing the recurrence on update.
            fields.Add(new(EwsClient.Field("calendar:Recurrence"), ev.Recurrence is { Frequency: not RecurrenceFrequency.None } r ? RecurrenceValue(ev, r) : null));
            return fields;
        }

        /// <summary>
        /// Each attendee's name falls back to its address; an empty list gives null, so the
        /// attendee field is cleared on update.
        /// </summary>
        internal static XElement? BuildAttendeeValue(List<Attendee> list, string name) => list.Count == 0 ? null : V(name, list.Select(a => V("Attendee", V("Mailbox", V("Name", a.Name.Length > 0 ? a.Name : a.Address), V("EmailAddress", a.Address)))));
        #endregion

        #region Adressbuch
        /// <summary>
        /// Requests all properties with a text body plus the extended title property.
        /// </summary>
        public static XElement ContactShape() => new(EwsClient.MessagesNamespace + "ItemShape",
            new XElement(EwsClient.TypesNamespace + "BaseShape", "AllProperties"),
            new XElement(EwsClient.TypesNamespace + "BodyType", "Text"),
            new XElement(EwsClient.TypesNamespace + "AdditionalProperties", EwsClient.Extended(DisplayNamePrefixTag, "String")));

        /// <summary>
        /// Finds the first Entry with the given Key inside an indexed collection such as
        /// PhoneNumbers; null when the collection or entry is absent.
        /// </summary>
        private static XElement? Entry(XElement x, string container, string key) => x.Element(EwsClient.TypesNamespace + container)?.Elements(EwsClient.TypesNamespace + "Entry").FirstOrDefault(e => (string?)e.Attribute("Key") == key);
        /// <summary>
        /// A missing entry gives an empty address object rather than null.
        /// </summary>
        private static PostalAddress Address(XElement x, string key) => Entry(x, "PhysicalAddresses", key) is { } e ? new PostalAddress { Street = Str(e, "Street"), City = Str(e, "City"), State = Str(e, "State"), Country = Str(e, "CountryOrRegion"), PostalCode = Str(e, "PostalCode") } : new PostalAddress();

        public static void ApplyContact(ContactItem c, XElement x)
        {
            c.RemoteChangeKey = (string?)x.Element(EwsClient.TypesNamespace + "ItemId")?.Attribute("ChangeKey") ?? string.Empty;
            // The title comes from the extended property; absent, it is empty.
            c.Title = Extended(x, DisplayNamePrefixTag) ?? string.Empty;
            c.GivenName = Str(x, "GivenName");
            c.MiddleName = Str(x, "MiddleName");
            c.Surname = Str(x, "Surname");
            c.Suffix = Str(x, "Generation");
            c.Nickname = Str(x, "Nickname");
            var fileAs = Str(x, "FileAs");
            // FileAs is preferred over DisplayName whenever it is not empty.
            c.DisplayName = fileAs.Length > 0 ? fileAs : Str(x, "DisplayName");
            c.Company = Str(x, "CompanyName");
            c.Department = Str(x, "Department");
            c.JobTitle = Str(x, "JobTitle");
            // Up to three addresses are read in key order with smtp prefixes stripped; empty slots
            // are dropped, so a contact with only EmailAddress2 gets it at index 0.
            c.Emails = new[] { "EmailAddress1", "EmailAddress2", "EmailAddress3" }.Select(k => SmtpOf(Entry(x, "EmailAddresses", k)?.Value ?? string.Empty)).Where(e => e.Length > 0).ToList();
            c.BusinessPhone = Entry(x, "PhoneNumbers", "BusinessPhone")?.Value ?? string.Empty;
            c.MobilePhone = Entry(x, "PhoneNumbers", "MobilePhone")?.Value ?? string.Empty;
            c.HomePhone = Entry(x, "PhoneNumbers", "HomePhone")?.Value ?? string.Empty;
            c.BusinessFax = Entry(x, "PhoneNumbers", "BusinessFax")?.Value ?? string.Empty;
            c.BusinessAddress = Address(x, "Business");
            c.HomeAddress = Address(x, "Home");
            c.WebPage = Str(x, "BusinessHomePage");
            // Noon is added before taking the date, so a birthday at 23:00 moves to the next day
            // while one at 01:00 stays on its day.
            c.Birthday = Date(x, "Birthday") is { } birthday ? DateTime.SpecifyKind(birthday.AddHours(12).Date, DateTimeKind.Utc) : null;
            // Notes are kept as plain text, converting HTML bodies.
            c.Notes = Body(x, html: false);
            c.Categories = Categories(x);
        }

        public static List<EwsField> ContactFields(ContactItem c)
        {
            var fields = new List<EwsField>
            {
                new(EwsClient.Field("item:Body"), BodyValue(c.Notes, false)),
                new(EwsClient.Field("item:Categories"), CategoriesValue(c.Categories)),
                new(EwsClient.Extended(DisplayNamePrefixTag, "String"), string.IsNullOrWhiteSpace(c.Title) ? null : ExtendedValue(DisplayNamePrefixTag, "String", c.Title.Trim())),
                Text("contacts:FileAs", "FileAs", c.FileAs), Text("contacts:DisplayName", "DisplayName", c.DisplayName), Text("contacts:GivenName", "GivenName", c.GivenName),
                Text("contacts:MiddleName", "MiddleName", c.MiddleName), Text("contacts:Nickname", "Nickname", c.Nickname), Text("contacts:CompanyName", "CompanyName", c.Company),
            };
            // Three email slots are always emitted; a missing or empty slot yields null and so
            // deletes that key on update. Example: two addresses give entries for EmailAddress1
            // and EmailAddress2 and a delete for EmailAddress3.
            for (var i = 0; i < 3; i++)
            {
                var key = "EmailAddress" + (i + 1);
                var address = c.Emails.ElementAtOrDefault(i)?.Trim();
                fields.Add(new EwsField(EwsClient.Indexed("contacts:EmailAddress", key), string.IsNullOrEmpty(address) ? null : V("EmailAddresses", new XElement(EwsClient.TypesNamespace + "Entry", new XAttribute("Key", key), address))));
            }
            foreach (var (key, address) in new[] { ("Business", c.BusinessAddress), ("Home", c.HomeAddress) })
            {
                // Each part of each postal address is a separate indexed field; on creation
                // BuildItem merges consecutive parts into one Entry per key, so these fields must
                // stay adjacent in the list.
                foreach (var (name, value) in new[] { ("Street", address.Street), ("City", address.City), ("State", address.State), ("CountryOrRegion", address.Country), ("PostalCode", address.PostalCode) })
                {
                    fields.Add(new EwsField(EwsClient.Indexed("contacts:PhysicalAddress:" + name, key), string.IsNullOrWhiteSpace(value) ? null : V("PhysicalAddresses", new XElement(EwsClient.TypesNamespace + "Entry", new XAttribute("Key", key), V(name, value.Trim())))));
                }
            }
            // Phone entries hold text only, with no child elements, so BuildItem appends them as
            // separate entries instead of merging them.
            foreach (var (key, number) in new[] { ("BusinessFax", c.BusinessFax), ("BusinessPhone", c.BusinessPhone), ("HomePhone", c.HomePhone), ("MobilePhone", c.MobilePhone) })
            {
                fields.Add(new EwsField(EwsClient.Indexed("contacts:PhoneNumber", key), string.IsNullOrWhiteSpace(number) ? null : V("PhoneNumbers", new XElement(EwsClient.TypesNamespace + "Entry", new XAttribute("Key", key), number.Trim()))));
            }
            // The birthday date is written as midnight UTC, which ApplyContact's noon rounding
            // reads back as the same day.
            fields.Add(new EwsField(EwsClient.Field("contacts:Birthday"), c.Birthday is null ? null : V("Birthday", c.Birthday.Value.Date.ToString("yyyy-MM-dd'T00:00:00Z'", CultureInfo.InvariantCulture))));
            fields.Add(Text("contacts:BusinessHomePage", "BusinessHomePage", c.WebPage));
            fields.Add(Text("contacts:Department", "Department", c.Department));
            fields.Add(Text("contacts:Generation", "Generation", c.Suffix));
            fields.Add(Text("contacts:JobTitle", "JobTitle", c.JobTitle));
            fields.Add(Text("contacts:Surname", "Surname", c.Surname));
            return fields;
        }
        #endregion
        #region Aufgaben
        /// <summary>
        /// Requests all properties with a plain-text body.
        /// </summary>
        public static XElement TaskShape() => new(EwsClient.MessagesNamespace + "ItemShape",
            new XElement(EwsClient.TypesNamespace + "BaseShape", "AllProperties"),
            new XElement(EwsClient.TypesNamespace + "BodyType", "Text"));

        /// <summary>
        /// Server dates are converted to local time and their date kept, labeled UTC; TaskFields
        /// converts them back from local midnight.
        /// </summary>
        private static DateTime? TaskDate(XElement x, string name) => Date(x, name) is { } day ? DateTime.SpecifyKind(day.ToLocalTime().Date, DateTimeKind.Utc) : null;

        public static void ApplyTask(TaskItem t, XElement x)
        {
            t.RemoteChangeKey = (string?)x.Element(EwsClient.TypesNamespace + "ItemId")?.Attribute("ChangeKey") ?? string.Empty;
            t.Subject = Str(x, "Subject");
            t.Body = Body(x, html: false);
            t.StartDate = TaskDate(x, "StartDate");
            t.DueDate = TaskDate(x, "DueDate");
            // Unknown or missing status reads as NotStarted; WaitingOnOthers maps to Waiting.
            t.Status = Str(x, "Status") switch { "InProgress" => TaskState.InProgress, "Completed" => TaskState.Completed, "WaitingOnOthers" => TaskState.Waiting, "Deferred" => TaskState.Deferred, _ => TaskState.NotStarted };
            // A completed task always reads 100 percent; otherwise the value is clamped to 0 to
            // 100.
            t.PercentComplete = t.Status == TaskState.Completed ? 100 : Math.Clamp(Int(x, "PercentComplete"), 0, 100);
            // Completion time uses the server's value, else the earlier stored one, else now;
            // tasks that are not completed get null.
            t.CompletedUtc = t.Status == TaskState.Completed ? Date(x, "CompleteDate") ?? t.CompletedUtc ?? DateTime.UtcNow : null;
            t.Importance = ImportanceOf(x);
            // Reminder handling is left to TaskRules, which gets the server due time only when the
            // reminder flag is set.
            TaskRules.ApplyServerReminder(t, Bool(x, "ReminderIsSet") ? Date(x, "ReminderDueBy") : null);
            t.Categories = Categories(x);
        }

        public static List<EwsField> TaskFields(TaskItem t)
        {
            // Reinterprets the stored date as local midnight and sends it as UTC, the reverse of
            // TaskDate.
            XElement? LocalDate(string name, DateTime date) => V(name, Utc(DateTime.SpecifyKind(date.Date, DateTimeKind.Local).ToUniversalTime()));
            // A dismissed reminder is sent as not set even when a reminder time is stored.
            var reminder = t.ReminderUtc is not null && !t.ReminderDismissed;
            var completed = t.Status == TaskState.Completed;
            var fields = new List<EwsField>
            {
                new(EwsClient.Field("item:Subject"), V("Subject", t.Subject)), new(EwsClient.Field("item:Body"), BodyValue(t.Body, false)), new(EwsClient.Field("item:Categories"), CategoriesValue(t.Categories)),
                new(EwsClient.Field("item:Importance"), V("Importance", ImportanceText(t.Importance))),
            };
            if (reminder)
            {
                // ReminderDueBy is written only for an active reminder; otherwise it is neither
                // set nor deleted.
                fields.Add(new(EwsClient.Field("item:ReminderDueBy"), V("ReminderDueBy", Utc(t.ReminderUtc!.Value))));
            }
            fields.Add(new(EwsClient.Field("item:ReminderIsSet"), V("ReminderIsSet", Bit(reminder))));
            fields.Add(new(EwsClient.Field("task:DueDate"), t.DueDate is null ? null : LocalDate("DueDate", t.DueDate.Value)));
            // Completed tasks send 100 regardless of the stored percentage.
            fields.Add(new(EwsClient.Field("task:PercentComplete"), V("PercentComplete", completed ? 100 : Math.Clamp(t.PercentComplete, 0, 100))));
            fields.Add(new(EwsClient.Field("task:StartDate"), t.StartDate is null ? null : LocalDate("StartDate", t.StartDate.Value)));
            fields.Add(new(EwsClient.Field("task:Status"), V("Status", t.Status switch { TaskState.InProgress => "InProgress", TaskState.Completed => "Completed", TaskState.Waiting => "WaitingOnOthers", TaskState.Deferred => "Deferred", _ => "NotStarted" })));
            return fields;
        }

        /// <summary>
        /// Builds a new item element with the given name from the non-null field values in list
        /// order, for item creation.
        /// </summary>
        public static XElement BuildItem(string name, IEnumerable<EwsField> fields)
        {
            var item = new XElement(EwsClient.TypesNamespace + name);
            foreach (var value in fields.Select(f => f.Value).Where(v => v is not null).Select(v => v!))
            {
                // A value merges into the previous element only when it has the same name and
                // carries Entry children; only the last element is checked, so fields of one
                // indexed collection must be listed consecutively.
                var last = item.Elements().LastOrDefault();
                if (last is not null && last.Name == value.Name && value.Elements(EwsClient.TypesNamespace + "Entry").Any())
                {
                    foreach (var entry in value.Elements(EwsClient.TypesNamespace + "Entry"))
                    {
                        var key = (string?)entry.Attribute("Key");
                        // Example: Business Street then Business City; the City entry finds the
                        // Business entry and its City child is added to it, giving one entry with
                        // both, while a Home Street entry finds no Home entry and is appended.
                        var target = last.Elements(EwsClient.TypesNamespace + "Entry").FirstOrDefault(e => (string?)e.Attribute("Key") == key);
                        if (target is not null && entry.HasElements)
                        {
                            target.Add(entry.Elements());
                        }
                        else
                        {
                            // Entries without child elements, or with a key not yet present, are
                            // copied in as separate entries.
                            last.Add(new XElement(entry));
                        }
                    }
                }
                else
                {
                    // Adds a copy, leaving the field's own value element unattached.
                    item.Add(new XElement(value));
                }
            }
            return item;
        }

        /// <summary>
        /// Turns fields into update elements: create-only fields are skipped, null values become
        /// deletes of their URI and all others become sets.
        /// </summary>
        public static IEnumerable<XElement> Updates(IEnumerable<EwsField> fields) => fields.Where(f => !f.CreateOnly).Select(f => f.Value is null ? EwsClient.Delete(f.Uri) : EwsClient.Set(f.Uri, f.Value));

        #endregion
    }
}
