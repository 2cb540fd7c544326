/*
 * Moves calendar events between Microsoft Graph and the local CalendarEvent model: it searches a
 * calendar folder by words, stores the occurrences of a newly created series, picks one
 * representative occurrence of a series, copies event JSON into the model and builds the create or
 * update payload. Reads go through GraphHttp GetAllAsync or GetAsync. Each element that must
 * outlive its JsonDocument is cloned before it is kept. ApplyEvent fills a CalendarEvent from an
 * event element and calls ApplyOnlineMeeting, while EventJson and RecurrenceJson work in the other
 * direction. ApplyCreatedMeeting afterwards copies a Teams link that Graph generated for a meeting
 * EventJson asked it to create.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Sync;
/// <summary>
/// Microsoft 365 über die Microsoft Graph REST-API.
/// </summary>
public sealed partial class GraphConnector : IAccountConnector, IAsyncDisposable
{
    /// <summary>
    /// Returns true only when more events matched than were fetched. For example, 12 matches with
    /// max 10 add 10 entries to found and return true.
    /// </summary>
    private static async Task<bool> ScanEventsAsync(
        GraphHttp http, FolderItem folder, string text, int max,
        List<(FolderItem Folder, JsonElement Event)> found, CancellationToken ct)
    {
        // Splitting on spaces and dropping empty or blank entries means input that is empty or
        // only spaces has no words, so the method returns false without any request.
        string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (words.Length == 0)
        {
            return false;
        }

        // The listing selects only the four fields the filter needs and pages with $top=500. The
        // full event is fetched later, and only for matches that will be kept.
        List<JsonElement> rows = await http.GetAllAsync(
                CalendarPath(folder) + "/events?$select=id,subject,location,bodyPreview&$top=500", ct, 50000)
            .ConfigureAwait(false);
        // Every word must occur somewhere, case-insensitively in the current culture, but the
        // words may sit in different fields. The query "team review" matches the subject "Review"
        // with a preview containing "Team". The newline separators keep a word from matching
        // across the border between two fields.
        List<JsonElement> matches = rows.Where(e =>
        {
            string location = e.TryGetProperty("location", out JsonElement l) ? Str(l, "displayName") : string.Empty;
            string haystack = Str(e, "subject") + "\n" + location + "\n" + Str(e, "bodyPreview");
            return words.All(w => haystack.Contains(w, StringComparison.CurrentCultureIgnoreCase));
        }).ToList();

        foreach (JsonElement row in matches.Take(max))
        {
            // Each full fetch is a separate request, so cancellation is checked before each one.
            ct.ThrowIfCancellationRequested();
            using JsonDocument full = await http.GetAsync(
                $"{Root(folder.Mailbox)}/events/{Escape(Str(row, "id"))}?$select={EventSelect}",
                ct).ConfigureAwait(false);
            // Clone is required because the JsonDocument is disposed when this iteration ends.
            found.Add((folder, full.RootElement.Clone()));
        }

        return matches.Count > max;
    }

    /// <summary>
    /// Returns false without any request when masterId is empty. Otherwise it loads the series
    /// instances inside the account's offline calendar window, merges them into the store against
    /// the events already saved for the folder, and returns true.
    /// </summary>
    private static async Task<bool> LoadCreatedSeriesAsync(
        GraphHttp http, SyncContext ctx, FolderItem folder, string masterId, CancellationToken ct)
    {
        if (masterId.Length == 0)
        {
            return false;
        }

        // Only GraphException is caught, logged and turned into false. Cancellation and other
        // exceptions reach the caller.
        try
        {
            (DateTime from, DateTime to) = OfflineWindow.CalendarRange(ctx.Account, DateTime.UtcNow);
            // FormattableString.Invariant keeps the date format free of culture settings, and the
            // T and Z in the format are copied literally.
            List<JsonElement> instances = await http.GetAllAsync(
                    $"{Root(folder.Mailbox)}/events/{Escape(masterId)}/instances" +
                    FormattableString.Invariant($"?startDateTime={from:yyyy-MM-ddTHH:mm:ssZ}&endDateTime={to:yyyy-MM-ddTHH:mm:ssZ}") +
                    $"&$top=250&$select={EventSelect}",
                    ct, 100000)
                .ConfigureAwait(false);
            Dictionary<string, CalendarEvent> existing = await ExistingEventsAsync(ctx.Store, folder)
                .ConfigureAwait(false);
            await SaveEventsAsync(ctx, folder, instances, existing, false, DateTime.UtcNow).ConfigureAwait(false);
            return true;
        }
        catch (GraphException ex)
        {
            Log.Info("Vorkommen der neuen Serie nicht geladen: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Searches in three windows for an occurrence: the year from today, then the year before
    /// today, then the first year from the series start. It fetches the full event for the first
    /// hit and returns null when no window yields a row.
    /// </summary>
    private static async Task<JsonElement?> SeriesOccurrenceAsync(
        GraphHttp http, FolderItem folder, JsonElement master, CancellationToken ct)
    {
        string root = Root(folder.Mailbox);
        // The local function captures root, master and ct, so each window needs only its two
        // bounds. Each call asks for a single instance.
        async Task<List<JsonElement>> LoadAsync(DateTime from, DateTime to) =>
            await http.GetAllAsync(
                    $"{root}/events/{Escape(Str(master, "id"))}/instances" +
                    FormattableString.Invariant($"?startDateTime={from:yyyy-MM-ddTHH:mm:ssZ}&endDateTime={to:yyyy-MM-ddTHH:mm:ssZ}") +
                    $"&$top=1&$select={EventSelect}",
                    ct, 1).ConfigureAwait(false);

        DateTime today = DateTime.UtcNow.Date;
        List<JsonElement> rows = await LoadAsync(today, today.AddYears(1)).ConfigureAwait(false);
        JsonElement row = rows.FirstOrDefault();
        // The test uses rows.Count rather than row, because FirstOrDefault on an empty list gives
        // a default JsonElement and not null.
        if (rows.Count == 0)
        {
            rows = await LoadAsync(today.AddYears(-1), today).ConfigureAwait(false);
            row = rows.LastOrDefault();
        }

        // The window from the series start is tried only when the event has a readable start.
        if (rows.Count == 0 && ZoneDate(master, "start") is { } seriesStart)
        {
            rows = await LoadAsync(seriesStart.Date, seriesStart.Date.AddYears(1)).ConfigureAwait(false);
            row = rows.FirstOrDefault();
        }

        if (rows.Count == 0)
        {
            return null;
        }

        using JsonDocument full = await http.GetAsync(
            $"{root}/events/{Escape(Str(row, "id"))}?$select={EventSelect}",
            ct).ConfigureAwait(false);
        // The clone stays valid after the document is disposed by the using declaration.
        return full.RootElement.Clone();
    }

    /// <summary>
    /// Overwrites the mapped fields from the Graph event. The organizer fields are the exception
    /// and keep their old values when the event has no organizer.
    /// </summary>
    private static void ApplyEvent(CalendarEvent item, JsonElement e)
    {
        item.ICalUid = Str(e, "iCalUId");
        item.RemoteChangeKey = Str(e, "changeKey");
        item.Subject = Str(e, "subject");
        item.Location = e.TryGetProperty("location", out JsonElement locationValue)
            ? Str(locationValue, "displayName")
            : string.Empty;
        item.BodyHtml = e.TryGetProperty("body", out JsonElement bodyValue)
            ? Str(bodyValue, "content")
            : string.Empty;

        item.AllDay = Bool(e, "isAllDay");
        // A missing start falls back to the current time and a missing end falls back to the
        // start, which gives a zero-length event instead of an exception.
        item.StartUtc = ZoneDate(e, "start") ?? DateTime.UtcNow;
        item.EndUtc = ZoneDate(e, "end") ?? item.StartUtc;
        // Any unknown or missing showAs value, including "busy", becomes Busy.
        item.ShowAs = Str(e, "showAs") switch
        {
            "free"             => ShowAs.Free,
            "tentative"        => ShowAs.Tentative,
            "oof"              => ShowAs.OutOfOffice,
            "workingElsewhere" => ShowAs.WorkingElsewhere,
            _                  => ShowAs.Busy,
        };
        item.Importance = Str(e, "importance") switch
        {
            "high" => Importance.High,
            "low"  => Importance.Low,
            _      => Importance.Normal,
        };
        // Both "private" and "confidential" become IsPrivate. EventJson writes that flag back only
        // as "private".
        item.IsPrivate = Str(e, "sensitivity") is "private" or "confidential";
        item.Categories = Strings(e, "categories");
        // A reminder is kept only when it is switched on and a minute value is present. GetInt32
        // throws if that value is not an integer.
        item.ReminderMinutes =
            Bool(e, "isReminderOn") && e.TryGetProperty("reminderMinutesBeforeStart", out JsonElement reminder)
                ? reminder.GetInt32()
                : null;

        if (e.TryGetProperty("organizer", out JsonElement organizer))
        {
            AddressInfo info = Address(organizer);
            item.OrganizerName = info.Name;
            item.OrganizerAddress = info.Address;
        }

        // Any attendee type other than "optional" counts as required. A missing or non-array
        // attendees property gives an empty list.
        item.Attendees = e.TryGetProperty("attendees", out JsonElement attendees)
                         && attendees.ValueKind == JsonValueKind.Array
            ? attendees.EnumerateArray().Select(a =>
            {
                AddressInfo info = Address(a);
                return new Attendee
                {
                    Name = info.Name,
                    Address = info.Address,
                    Required = Str(a, "type") != "optional",
                };
            }).ToList()
            : new List<Attendee>();

        // Beim Organisator zählt nicht der Antwortstatus.
        item.MyResponse = Bool(e, "isOrganizer")
            ? AttendeeResponse.Organizer
            : (e.TryGetProperty("responseStatus", out JsonElement status)
                ? ParseResponse(Str(status, "response"))
                : AttendeeResponse.None);

        string graphType = Str(e, "type");
        // Both plain occurrences and modified exceptions of a series count as occurrences.
        item.IsOccurrence = graphType is "occurrence" or "exception";
        item.SeriesMasterRemoteId = Str(e, "seriesMasterId");
        // Recurrence is cleared and SeriesEndUtc equals EndUtc after every apply.
        item.Recurrence = null;
        item.IsCancelled = Bool(e, "isCancelled");
        ApplyOnlineMeeting(item, e);
        item.SeriesEndUtc = item.EndUtc;
        item.ModifiedUtc = DateTime.UtcNow;
    }

    /// <summary>
    /// Graph's own join link wins only for a Teams online meeting. Any other case goes to text
    /// detection in the location and body. If detection finds nothing, Graph's link (which may be
    /// empty) is kept with provider None.
    /// </summary>
    private static void ApplyOnlineMeeting(CalendarEvent item, JsonElement e)
    {
        string onlineUrl = e.TryGetProperty("onlineMeeting", out JsonElement online)
                           && online.ValueKind == JsonValueKind.Object
            ? Str(online, "joinUrl")
            : string.Empty;
        if (Bool(e, "isOnlineMeeting") && onlineUrl.Length > 0)
        {
            // An online meeting with a URL from another provider, such as skypeForBusiness, gives
            // None here. It then falls through to detection below.
            item.OnlineMeetingProvider = Str(e, "onlineMeetingProvider") == "teamsForBusiness"
                ? OnlineMeetingProvider.Teams
                : OnlineMeetingProvider.None;
            item.OnlineMeetingUrl = onlineUrl;
            if (item.OnlineMeetingProvider != OnlineMeetingProvider.None)
            {
                return;
            }
        }

        (item.OnlineMeetingProvider, item.OnlineMeetingUrl) =
            OnlineMeetings.Detect(item.Location, item.BodyHtml);
        if (item.OnlineMeetingProvider == OnlineMeetingProvider.None)
        {
            item.OnlineMeetingUrl = onlineUrl;
        }
    }

    /// <summary>
    /// Acts only when the event is marked Teams but has no link, which is the case in which
    /// EventJson asks Graph to create the meeting. It copies the generated link and, when present,
    /// the server's body.
    /// </summary>
    private static void ApplyCreatedMeeting(CalendarEvent ev, JsonElement e)
    {
        if (ev.OnlineMeetingProvider != OnlineMeetingProvider.Teams || ev.OnlineMeetingUrl.Length > 0)
        {
            return;
        }

        string onlineUrl = e.TryGetProperty("onlineMeeting", out JsonElement online) &&
                           online.ValueKind == JsonValueKind.Object
            ? Str(online, "joinUrl")
            : string.Empty;
        if (onlineUrl.Length == 0)
        {
            return;
        }

        ev.OnlineMeetingUrl = onlineUrl;
        if (e.TryGetProperty("body", out JsonElement body))
        {
            ev.BodyHtml = Str(body, "content");
        }
    }

    /// <summary>
    /// Any unlisted status, such as "none" or "notResponded", maps to None.
    /// </summary>
    private static AttendeeResponse ParseResponse(string s) => s switch
    {
        "accepted"            => AttendeeResponse.Accepted,
        "tentativelyAccepted" => AttendeeResponse.Tentative,
        "declined"            => AttendeeResponse.Declined,
        "organizer"           => AttendeeResponse.Organizer,
        _                     => AttendeeResponse.None,
    };

    // ------------------------------------------------------------------ Termin-Payload

    /// <summary>
    /// Erzeugt den Graph-Appointment-Payload (camelCase, passend zu dieser HTTP-Schicht).
    /// Textfelder werden bei jedem Update vollständig gesetzt, Zeiten und Wiederholung nur auf Wunsch.
    /// </summary>
    private static JsonObject EventJson(
        CalendarEvent ev, bool includeTimes, bool includeRecurrence = false)
    {
        // The reminder is sent as 0 minutes with isReminderOn false when there is none. Required
        // attendees are sent as "required" and all others as "optional".
        var json = new JsonObject
        {
            ["subject"] = ev.Subject,
            ["body"] = new JsonObject { ["contentType"] = "html", ["content"] = ev.BodyHtml },
            ["location"] = new JsonObject { ["displayName"] = ev.Location },
            ["showAs"] = ev.ShowAs switch
            {
                ShowAs.Free             => "free",
                ShowAs.Tentative        => "tentative",
                ShowAs.OutOfOffice      => "oof",
                ShowAs.WorkingElsewhere => "workingElsewhere",
                _                       => "busy",
            },
            ["importance"] = ev.Importance switch
            {
                Importance.High => "high",
                Importance.Low  => "low",
                _               => "normal",
            },
            ["sensitivity"] = ev.IsPrivate ? "private" : "normal",
            ["categories"] = StringArray(ev.Categories),
            ["isReminderOn"] = ev.ReminderMinutes.HasValue,
            ["reminderMinutesBeforeStart"] = ev.ReminderMinutes ?? 0,
            ["attendees"] = new JsonArray(ev.Attendees.Select(a => (JsonNode)new JsonObject
            {
                ["emailAddress"] = new JsonObject { ["name"] = a.Name, ["address"] = a.Address },
                ["type"] = a.Required ? "required" : "optional",
            }).ToArray()),
        };

        // Eine Teams-Besprechung ohne Link lässt Graph beim Speichern anlegen.
        if (ev.OnlineMeetingProvider == OnlineMeetingProvider.Teams && ev.OnlineMeetingUrl.Length == 0)
        {
            json["isOnlineMeeting"] = true;
            json["onlineMeetingProvider"] = "teamsForBusiness";
        }

        if (includeTimes)
        {
            // Ganztägige Termine ohne gültiges Ende umfassen mindestens einen Tag.
            json["isAllDay"] = ev.AllDay;
            // An all-day event whose end is not after its start is sent ending one day after the
            // start.
            json["start"] = Zone(ev.StartUtc, ev.AllDay);
            json["end"] = Zone(
                ev.AllDay && ev.EndUtc <= ev.StartUtc ? ev.StartUtc.AddDays(1) : ev.EndUtc,
                ev.AllDay);
        }

        // Wiederholung nur mitsenden, wenn explizit verlangt und der Termin ein Serientermin ist.
        if (includeRecurrence && ev.Recurrence is { Frequency: not RecurrenceFrequency.None } r)
        {
            // An all-day StartUtc already holds the calendar date; a timed start is read in local
            // time, like the pattern's days.
            DateTime origin = ev.AllDay ? ev.StartUtc : ev.StartUtc.ToLocalTime();
            // The same origin gives the range start date and the defaults for the pattern's
            // weekday, day of month and month.
            json["recurrence"] = RecurrenceJson(
                r,
                origin.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                origin);
        }

        return json;
    }

    /// <summary>
    /// A frequency other than Daily, Weekly or Monthly becomes absoluteYearly. The caller passes no
    /// pattern with frequency None.
    /// </summary>
    private static JsonObject RecurrenceJson(RecurrencePattern r, string startDate, DateTime startLocal)
    {
        // The interval is clamped to at least 1, so an interval of 0 is sent as 1.
        var pattern = new JsonObject
        {
            ["type"] = r.Frequency switch
            {
                RecurrenceFrequency.Daily   => "daily",
                RecurrenceFrequency.Weekly  => "weekly",
                RecurrenceFrequency.Monthly => "absoluteMonthly",
                _                           => "absoluteYearly",
            },
            ["interval"] = Math.Max(1, r.Interval),
        };
        if (r.Frequency == RecurrenceFrequency.Weekly)
        {
            // A weekly pattern without days repeats on the weekday of the start. A Tuesday start
            // sends ["tuesday"], the DayOfWeek name in lower case.
            List<DayOfWeek> days = r.DaysOfWeek.Count > 0 ? r.DaysOfWeek : [startLocal.DayOfWeek];
            pattern["daysOfWeek"] = StringArray(days.Select(
                d => d.ToString().ToLowerInvariant()));
        }

        if (r.Frequency is RecurrenceFrequency.Monthly or RecurrenceFrequency.Yearly)
        {
            // A day or month of 0 falls back to the start date. A yearly pattern without values
            // that starts on 14 March gives dayOfMonth 14 and month 3.
            pattern["dayOfMonth"] = r.DayOfMonth > 0 ? r.DayOfMonth : startLocal.Day;
        }

        if (r.Frequency == RecurrenceFrequency.Yearly)
        {
            pattern["month"] = r.Month > 0 ? r.Month : startLocal.Month;
        }

        var range = new JsonObject { ["startDate"] = startDate };
        // An end date takes precedence over a count. A count of 0 or less without an end date
        // gives a series with no end.
        if (r.EndDate is { } end)
        {
            range["type"] = "endDate";
            range["endDate"] = end.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
        else if (r.Count > 0)
        {
            range["type"] = "numbered";
            range["numberOfOccurrences"] = r.Count;
        }
        else
        {
            range["type"] = "noEnd";
        }

        return new JsonObject
        {
            ["pattern"] = pattern,
            ["range"] = range,
        };
    }
}
