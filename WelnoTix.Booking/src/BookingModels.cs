namespace WelnoTix.Booking;

/// <summary>
/// The booking page settings as the server publishes them.
/// </summary>
public sealed class BookingPageSettings
{
    /// <summary>Page title as the customer sees it.</summary>
    public string Title { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;
    public string OwnerName { get; set; } = string.Empty;
    public string NotifyEmail { get; set; } = string.Empty;
    /// <summary>IANA time zone, e.g. "Europe/Vienna".</summary>
    public string TimeZone { get; set; } = "Europe/Vienna";
    public List<AppointmentType> Types { get; set; } = new();

    public List<WeeklyHours> Hours { get; set; } = new();

    public int MinLeadHours { get; set; } = 24;
    public int MaxDaysAhead { get; set; } = 60;
    public int SlotStepMinutes { get; set; } = 30;
    public bool Enabled { get; set; } = true;

    public string Language { get; set; } = string.Empty;
}

/// <summary>One weekday of the normal week, in local time, e.g. From "08:00" To "17:00".</summary>
public sealed class WeeklyHours
{
    public DayOfWeek Day { get; set; }
    public string From { get; set; } = "08:00";
    public string To { get; set; } = "17:00";

    /// <summary>Parses "h:mm", "hh:mm" or a bare hour; only times from zero to twenty-four hours count.</summary>
    public static bool TryParseTime(string text, out TimeSpan time)
    {
        return TimeSpan.TryParseExact((text ?? string.Empty).Trim(), new[] { @"h\:mm", @"hh\:mm", "%h" }, null, out time)
               && time >= TimeSpan.Zero && time <= TimeSpan.FromHours(24);
    }
}

/// <summary>One block of blocked time in UTC.</summary>
public sealed class BusyBlock
{
    public DateTime StartUtc { get; set; }
    public DateTime EndUtc { get; set; }
}

/// <summary>Blocked times together with the window they describe.</summary>
public sealed class BusyUpload
{
    public DateTime FromUtc { get; set; }
    public DateTime ToUtc { get; set; }
    public List<BusyBlock> Blocks { get; set; } = new();
}

/// <summary>Confirms or declines a request, with an optional note.</summary>
public sealed class BookingDecision
{
    public bool Confirm { get; set; }
    public string Note { get; set; } = string.Empty;
}

public sealed class BookingEntered
{
    public string EventId { get; set; } = string.Empty;
}

public sealed class SlugSuggestions
{
    public List<SlugSuggestion> Suggestions { get; set; } = [];
}

public sealed class SlugSuggestion
{
    public string Slug { get; set; } = string.Empty;
    public bool Available { get; set; }
}

public sealed class AccessRequestResult
{
    public string Status { get; set; } = string.Empty;
}

/// <summary>One slot on offer.</summary>
public sealed class ProposalSlotInfo
{
    public int Index { get; set; }
    public DateTime StartUtc { get; set; }
    public DateTime EndUtc { get; set; }
}

public sealed class ProposalLinks
{
    public List<string> Links { get; set; } = [];
}

public sealed class ProposalActivation
{
    public string Subject { get; set; } = string.Empty;
    public List<ProposalAttendee> Attendees { get; set; } = [];
}

/// <summary>A stored proposal.</summary>
public sealed class ProposalInfo
{
    public string Id { get; set; } = string.Empty;
    public ProposalState State { get; set; }
    public int? BookedIndex { get; set; }
    public DateTime? BookedUtc { get; set; }
    public string BookedVia { get; set; } = string.Empty;
    public DateTime ModifiedUtc { get; set; }
}

public sealed class ProposalDecision
{
    public int? SlotIndex { get; set; }
    public bool Notify { get; set; }
}
