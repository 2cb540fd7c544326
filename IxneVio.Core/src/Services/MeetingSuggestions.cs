using WelnoTix.Booking;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.Localization;
using System.Globalization;
using System.Net;
using System.Text;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Finds free meeting slots within the configured working hours, with room around other
/// appointments, and renders them as an HTML proposal.</summary>
public static class MeetingSuggestions
{
    public const int StepMinutes = 15;

    /// <summary>The free slots, at most <paramref name="count"/>, starting at the beginning of the
    /// day after <paramref name="startDays"/> days. Only days within
    /// <paramref name="rangeDays"/> are regarded.</summary>
    public static List<MeetingSlot> Generate(
        MeetingSuggestionOptions options,
        IEnumerable<MeetingSlot> busy,
        DateTime now,
        IEnumerable<MeetingSlot>? previous = null,
        IEnumerable<MeetingSlot>? existing = null)
    {
        var duration = TimeSpan.FromMinutes(Math.Max(StepMinutes, options.DurationMinutes));
        // Clamp the working day to one day (a misspelled value in the settings must not throw).
        var from = Math.Clamp(options.FromMinutes ?? 8 * 60, 0, 24 * 60);
        var to = Math.Clamp(options.ToMinutes ?? 17 * 60, 0, 24 * 60);
        var wanted = Math.Max(1, options.Count);

        var busyList = busy
            .Where(b => b.End > b.Start)
            .OrderBy(b => b.Start)
            .ToList();
        var before = TimeSpan.FromMinutes(Math.Max(0, options.BeforeMinutes));
        var after = TimeSpan.FromMinutes(Math.Max(0, options.AfterMinutes));
        var previousList = (previous ?? []).ToList();
        var candidates = new List<MeetingSlot>();
        var firstDay = now.Date.AddDays(Math.Max(0, options.StartDays));
        for (var d = 0; d < Math.Max(1, options.RangeDays); d++)
        {
            var day = firstDay.AddDays(d);
            foreach (var (windowFrom, windowTo) in Windows(options, day.DayOfWeek, from, to))
                // Steps are multiples of the slot step – recognisable, reproducible starting points.
                for (var minute = (windowFrom + StepMinutes - 1) / StepMinutes * StepMinutes;
                     minute + duration.TotalMinutes <= windowTo;
                     minute += StepMinutes)
                {
                    var slot = new MeetingSlot(day.AddMinutes(minute), day.AddMinutes(minute) + duration);
                    var needStart = slot.Start - before;
                    var needEnd = slot.End + after;
                    if (needStart < now || busyList.Any(b => b.Start < needEnd && b.End > needStart))
                        continue;
                    candidates.Add(slot);
                }
        }
        // Slots that already exist are the fixed reference pattern, new proposals are arranged around them.
        var existingList = (existing ?? []).ToList();
        var anchor = existingList.Count;
        var span = Math.Max(60, to - from);
        // Position of a day among the days that offer candidates.
        var dates = candidates.Select(c => c.Start.Date).Distinct().OrderBy(d => d).ToList();

        double Position(DateTime date) => dates.Count(d => d < date.Date);
        var perStep = Math.Max(1, (double)dates.Count / (anchor + wanted));

        while (existingList.Count < anchor + wanted)
        {
            MeetingSlot? best = null;
            var bestScore = double.MaxValue;
            foreach (var candidate in candidates)
            {
                if (existingList.Any(x => x.Start < candidate.End && x.End > candidate.Start))
                    continue;
                double score = 0;
                var position = Position(candidate.Start);
                foreach (var other in existingList)
                {
                    if (other.Start.Date == candidate.Start.Date)
                        score += 100 + 60 * TimeCloseness(other, candidate, span);
                    // Days close to those already chosen are penalised.
                    score += 40 * Math.Max(0, 1 - Math.Abs(Position(other.Start) - position) / perStep);
                    if (other.Start.DayOfWeek == candidate.Start.DayOfWeek)
                        score += 10;
                    // Close start times are penalised as well.
                    score += 30 * TimeCloseness(other, candidate, span);
                }
                foreach (var other in previousList)
                {
                    if (other.Start == candidate.Start)
                        score += 60;
                    else if (other.Start.Date == candidate.Start.Date)
                        score += 20 + 30 * TimeCloseness(other, candidate, span);
                }
                // Marginal preference for the earliest possible time.
                score += (candidate.Start.Date - firstDay).TotalDays * 0.1;
                if (score < bestScore)
                {
                    bestScore = score;
                    best = candidate;
                }
            }
            if (best is null) break;
            existingList.Add(best.Value);
        }
        return existingList.Skip(anchor).OrderBy(c => c.Start).ToList();
    }

    /// <summary>The closeness of the start times within the day, 1 when equal, 0 at a third of the
    /// working day's length apart or more.</summary>
    private static double TimeCloseness(MeetingSlot a, MeetingSlot b, int span)
    {
        var distance = Math.Abs(a.Start.TimeOfDay.TotalMinutes - b.Start.TimeOfDay.TotalMinutes);
        return Math.Max(0, 1 - distance / (span / 3.0));
    }

    /// <summary>Whether a slot that is suggested once still qualifies – still free, in the
    /// working hours, with the recorded room around it. Null slot: request again.</summary>
    public static MeetingSlot? Recheck(
        MeetingSuggestionOptions options,
        IEnumerable<MeetingSlot> busy,
        DateTime now,
        DateTime start)
    {
        var duration = TimeSpan.FromMinutes(Math.Max(StepMinutes, options.DurationMinutes));
        var minute = start.Hour * 60 + start.Minute;
        var from = Math.Clamp(options.FromMinutes ?? 8 * 60, 0, 24 * 60);
        var to = Math.Clamp(options.ToMinutes ?? 17 * 60, 0, 24 * 60);
        if (!Windows(options, start.DayOfWeek, from, to).Any(w => minute >= w.From && minute + duration.TotalMinutes <= w.To))
            return null;
        var slot = new MeetingSlot(start, start + duration);
        var needStart = slot.Start - TimeSpan.FromMinutes(Math.Max(0, options.BeforeMinutes));
        var needEnd = slot.End + TimeSpan.FromMinutes(Math.Max(0, options.AfterMinutes));
        return needStart >= now && !busy.Any(b => b.End > b.Start && b.Start < needEnd && b.End > needStart)
            ? slot
            : null;
    }

    /// <summary>Every configured working-hours window on <paramref name="day"/>, clipped to the
    /// working day, its start rounded up to the step grid. Nothing on days that are not configured.
    /// With no working-hours schedule, the single <paramref name="from"/>–<paramref name="to"/>
    /// window; with one, its windows of that day.</summary>
    private static IEnumerable<(int From, int To)> Windows(
        MeetingSuggestionOptions options, DayOfWeek day, int from, int to)
    {
        if (!(options.Days ?? []).Contains(day)) yield break;
        var ranges = options.Hours is null
            ? [(from, to)]
            : WorkHours.Ranges(options.Hours, day);
        foreach (var (windowFrom, windowTo) in ranges)
        {
            var start = (Math.Max(windowFrom, from) + StepMinutes - 1) / StepMinutes * StepMinutes;
            var end = Math.Min(windowTo, to);
            if (end > start)
                yield return (start, end);
        }
    }

    /// <summary>The IDs of the calendars of the conflict check; without a selection, those of the
    /// main calendar of each account.</summary>
    public static List<string> BusyCalendarIds(
        MeetingSuggestionOptions options, IReadOnlyList<FolderItem> calendars)
    {
        var selected = calendars
            .Where(c => options.CalendarIds.Contains(c.Id))
            .Select(c => c.Id)
            .ToList();
        if (selected.Count > 0) return selected;
        return calendars
            .GroupBy(c => c.AccountId)
            .Select(ItemService.MainCalendar)
            .Where(c => c is not null)
            .Select(c => c!.Id)
            .ToList();
    }

    public static async Task<List<MeetingSlot>> LoadBusyAsync(
        ProfileSession session, IEnumerable<string> calendarIds, DateTime fromLocal, DateTime toLocal)
    {
        // Free appointments do not claim the time; all-day appointments block their whole days.
        var occurrences = await session.Items.GetOccurrencesAsync(calendarIds, fromLocal.ToUniversalTime(), toLocal.ToUniversalTime())
            .ConfigureAwait(false);
        return occurrences
            .Where(o => o.Event.ShowAs != ShowAs.Free)
            .Select(o => o.Event.AllDay
                ? new MeetingSlot(
                    o.LocalStart.Date,
                    o.LocalEnd.Date > o.LocalStart.Date ? o.LocalEnd.Date : o.LocalStart.Date.AddDays(1))
                : new MeetingSlot(o.LocalStart, o.LocalEnd))
            .ToList();
    }

    /// <summary>The slot as "Date, Time – Time".</summary>
    public static string Format(MeetingSlot slot)
        => L.T("{0}, {1} – {2} Uhr",
            slot.Start.ToString("D"), slot.Start.ToString("t"), slot.End.ToString("t"));

    /// <summary>The default text before the list – edited in the composed mail.</summary>
    public static string DefaultIntro => L.T("Folgende Termine wären bei mir möglich:");

    /// <summary>The default text after the list.</summary>
    public static string DefaultOutro => L.T("Bitte geben Sie mir Bescheid, welcher Termin Ihnen passt.");

    /// <summary>The suggestions as HTML: the list in the order they are given, a link behind the
    /// date when one is given, location kind and location below.</summary>
    public static string ToHtml(
        IEnumerable<MeetingSlot> slots,
        string? intro,
        string? location,
        string? outro,
        IReadOnlyList<string>? links = null,
        OnlineMeetingProvider online = OnlineMeetingProvider.None)
    {
        var items = string.Concat(slots.Select((s, i) => links is not null && i < links.Count
            ? "<li><a href=\"" + Encode(links[i]) + "\">" + Encode(Format(s)) + "</a></li>"
            : "<li>" + Encode(Format(s)) + "</li>"));
        var sb = new System.Text.StringBuilder();
        if (!string.IsNullOrWhiteSpace(intro))
            sb.Append("<p>").Append(Encode(intro.Trim())).Append("</p>");
        sb.Append("<ul>").Append(items).Append("</ul>");
        if (links is { Count: > 0 })
            sb.Append("<p>").Append(Encode(L.T("Ein Klick auf den passenden Termin genügt, um ihn zu buchen."))).Append("</p>");
        // Online meeting: its kind; otherwise, with a location, on site. The location follows below.
        if (online != OnlineMeetingProvider.None)
            sb.Append("<p>").Append(Encode(OnlineMeetings.KindText(online))).Append("</p>");
        else if (!string.IsNullOrWhiteSpace(location))
            sb.Append("<p>").Append(Encode(L.T("Art: Vor Ort"))).Append("</p>");
        if (!string.IsNullOrWhiteSpace(location)
            && (online == OnlineMeetingProvider.None || location.Trim() != OnlineMeetings.Name(online)))
            sb.Append("<p>").Append(Encode(L.T("Ort: {0}", location.Trim()))).Append("</p>");
        if (!string.IsNullOrWhiteSpace(outro))
            sb.Append("<p>").Append(Encode(outro.Trim())).Append("</p>");
        return sb.ToString();
    }

    private static string Encode(string text)
        => WebUtility.HtmlEncode(text).Replace("\r\n", "\n").Replace("\n", "<br>");

    /// <summary>Orders the slots by their start, registers them with the booking server when it
    /// offers links, and remembers them in the proposal list.
    /// Returns the mail text and the ID of the remembered suggestion.</summary>
    public static async Task<(string Html, string ProposalId)> ProposeAsync(
        ProfileSession session,
        MeetingSuggestionOptions options,
        IReadOnlyList<MeetingSlot> slots,
        string subject,
        IReadOnlyList<AddressInfo> recipients,
        MeetingType? type)
    {
        // The recipient gets the suggestions in chronological order.
        var ordered = slots.OrderBy(s => s.Start).ToList();
        if (!options.DoNotEnter && !(await session.Items.GetFoldersAsync(FolderKind.Calendar).ConfigureAwait(false))
            .Any(f => f.Id == options.TargetCalendarId))
            throw new InvalidOperationException(L.T("Der Kalender für die Terminvorschläge wurde nicht gefunden."));

        var proposal = new MeetingProposal
        {
            Subject = subject,
            Attendees = MeetingProposal.AttendeesFrom(recipients.Select(r => (r.Address, r.Name)), []),
            CalendarId = options.DoNotEnter ? string.Empty : options.TargetCalendarId,
            Location = options.Location,
            Online = options.Online,
            TypeName = type?.Name ?? string.Empty,
            Slots = ordered.Select((s, i) => new ProposalSlot
            {
                StartUtc = s.Start.ToUniversalTime(),
                EndUtc = s.End.ToUniversalTime(),
                Index = i,
            }).ToList(),
        };
        // Register the suggestion with the booking server when it offers links – otherwise the recipient looks at a dead booking page.
        List<string>? links = null;
        var booking = new BookingSync(session);
        if (await booking.OffersProposalLinksAsync().ConfigureAwait(false))
        {
            try
            {
                links = await booking.RegisterProposalAsync(proposal).ConfigureAwait(false);
                proposal.OnServer = true;
            }
            catch (Exception ex) when (ex is BookingApiException or HttpRequestException or TaskCanceledException)
            {
                throw new InvalidOperationException(
                    L.T("Die Links zum Buchen konnten beim Terminserver nicht angemeldet werden: ") + ex.Message, ex);
            }
        }
        await MeetingProposalList.UpdateAsync(session.Store, list => list.Items.Add(proposal)).ConfigureAwait(false);
        return (ToHtml(ordered, options.IntroText ?? DefaultIntro, options.Location, options.OutroText ?? DefaultOutro, links, options.Online), proposal.Id);
    }

    /// <summary>Enters the suggestion's slots as tentative appointments and notes each
    /// appointment's ID in its slot.</summary>
    public static async Task EnterTentativeAsync(ProfileSession session, string proposalId)
    {
        var list = await MeetingProposalList.LoadAsync(session.Store).ConfigureAwait(false);
        var proposal = list.Items.FirstOrDefault(p => p.Id == proposalId);
        if (proposal is null || proposal.CalendarId.Length == 0 || proposal.Slots.All(s => s.EventId.Length > 0))
            return;
        var calendar = (await session.Items.GetFoldersAsync(FolderKind.Calendar).ConfigureAwait(false))
            .FirstOrDefault(f => f.Id == proposal.CalendarId)
            ?? throw new InvalidOperationException(L.T("Der Kalender für die Terminvorschläge wurde nicht gefunden."));
        var title = proposal.Subject.Length > 0 ? proposal.Subject : L.T("Termin");
        var with = string.Join(", ", proposal.Attendees.Select(a =>
            string.IsNullOrWhiteSpace(a.Name) ? a.Address : a.Name + " <" + a.Address + ">"));
        var listHtml = string.Join("", proposal.Slots.Select(s => "<li>" + WebUtility.HtmlEncode(Format(s.Local)) + "</li>"));
        var body = "<p>" + WebUtility.HtmlEncode(with.Length > 0
                ? L.T("Terminvorschlag an {0}.", with)
                : L.T("Terminvorschlag.")) + "</p>"
            + (proposal.Online != OnlineMeetingProvider.None
                ? "<p>" + WebUtility.HtmlEncode(OnlineMeetings.KindText(proposal.Online)) + "</p>"
                : proposal.Location.Length > 0 ? "<p>" + WebUtility.HtmlEncode(L.T("Art: Vor Ort")) + "</p>" : string.Empty)
            + (proposal.TypeName.Length > 0
                ? "<p>" + WebUtility.HtmlEncode(L.T("Termintyp: {0}", proposal.TypeName)) + "</p>"
                : string.Empty)
            + "<p>" + WebUtility.HtmlEncode(L.T("Alle vorgeschlagenen Zeiten:")) + "</p><ul>" + listHtml + "</ul>"
            + "<p>" + WebUtility.HtmlEncode(L.T("Bestätigen: Kalender → Offene Terminvorschläge.")) + "</p>";
        var entered = new Dictionary<DateTime, string>();
        // Only slots without an appointment yet are entered.
        foreach (var slot in proposal.Slots.Where(s => s.EventId.Length == 0))
        {
            var ev = new CalendarEvent
            {
                AccountId = calendar.AccountId,
                FolderId = calendar.Id,
                Subject = title,
                Location = proposal.Location,
                BodyHtml = body,
                StartUtc = slot.StartUtc,
                EndUtc = slot.EndUtc,
                ShowAs = ShowAs.Tentative,
                ReminderMinutes = null,
            };
            await session.Items.SaveEventAsync(ev).ConfigureAwait(false);
            entered[slot.StartUtc] = ev.Id;
        }
        await MeetingProposalList.UpdateAsync(session.Store, list =>
        {
            foreach (var slot in list.Items.Where(p => p.Id == proposalId).SelectMany(p => p.Slots))
                if (slot.EventId.Length == 0 && entered.TryGetValue(slot.StartUtc, out var id))
                    slot.EventId = id;
        }).ConfigureAwait(false);
    }
}
