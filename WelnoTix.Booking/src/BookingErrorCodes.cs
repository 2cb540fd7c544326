namespace WelnoTix.Booking;

/// <summary>
/// Machine-readable codes returned by the booking endpoints alongside the
/// human-readable message, so a client can react to a specific failure
/// without having to parse UI text.
/// </summary>
public static class BookingErrorCodes
{
    /// <summary>
    /// The booking is not allowed at all. Not meant to be retried.
    /// </summary>
    public const string NotAllowed = "not_allowed";

    /// <summary>
    /// Not covered by the business plan.
    /// </summary>
    public const string License = "license";

    /// <summary>The requested time was taken at the moment of booking.</summary>
    public const string Taken = "taken";

    /// <summary>
    /// The booking was blocked.
    /// </summary>
    public const string Blocked = "blocked";

    /// <summary>
    /// A requested URL slug does not satisfy the format rules.
    /// </summary>
    public const string SlugInvalid = "slug_invalid";

    /// <summary>
    /// A booking limit has been reached.
    /// </summary>
    public const string Limit = "limit";
}
