namespace WelnoTix.Booking;

/// <summary>One kind of appointment a customer can book, e.g. "Erstgespräch, 30 Minuten".</summary>
public sealed class AppointmentType
{
    /// <summary>A fresh id per new type; a loaded type keeps its stored id, so renaming keeps its identity.</summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = string.Empty;
    public int Minutes { get; set; } = 30;
    /// <summary>Free time kept after the appointment.</summary>
    public int BufferMinutes { get; set; }
    /// <summary>Name of the online meeting or remote-support tool; empty for an appointment in person.</summary>
    public string Online { get; set; } = string.Empty;
    public string Location { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
}

/// <summary>Registers a booking page on the server.</summary>
public sealed class RegisterPageRequest
{
    public string Slug { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string LicenseKey { get; set; } = string.Empty;
    public BookingPageSettings Settings { get; set; } = new();
}

/// <summary>The page as the server registered it, with the token for all further calls.</summary>
public sealed class RegisterPageResponse
{
    public string Slug { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
}

/// <summary>Asks the operator of the booking server for access.</summary>
public sealed class AccessRequest
{
    public string Email { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public string NotifyEmail { get; set; } = string.Empty;
    public string AppVersion { get; set; } = string.Empty;
    public string Language { get; set; } = string.Empty;
}

/// <summary>A customer's booking request as the server reports it.</summary>
public sealed class BookingRequestInfo
{
    public string Id { get; set; } = string.Empty;
    public BookingStatus Status { get; set; }
    public string TypeName { get; set; } = string.Empty;
    public DateTime StartUtc { get; set; }
    public DateTime EndUtc { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public string CustomerEmail { get; set; } = string.Empty;
    public string CustomerPhone { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string Location { get; set; } = string.Empty;
    public string Online { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string DecisionNote { get; set; } = string.Empty;
    /// <summary>The calendar entry the client reported through MarkEntered; empty until then.</summary>
    public string ClientEventId { get; set; } = string.Empty;
    public DateTime CreatedUtc { get; set; }
    public DateTime ModifiedUtc { get; set; }
}

/// <summary>A proposal with the slots the customer may pick from.</summary>
public sealed class ProposalUpload
{
    public string Subject { get; set; } = string.Empty;
    public string Location { get; set; } = string.Empty;
    public string TypeName { get; set; } = string.Empty;
    public string Online { get; set; } = string.Empty;
    public List<ProposalSlotInfo> Slots { get; set; } = [];
}

/// <summary>Someone the proposal goes to.</summary>
public sealed class ProposalAttendee
{
    public string Address { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public bool Required { get; set; } = true;
}
