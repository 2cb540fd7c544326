namespace WelnoTix.Booking;

/// <summary>Status of a booking request from a customer.</summary>
public enum BookingStatus
{
    /// <summary>
    /// Declaration order fixes the underlying values 0–3; reordering changes any stored number.
    /// </summary>
    Pending,
    Confirmed,
    Rejected,
    Cancelled
}

/// <summary>
/// State of an employee proposal (self-service booking link):
/// Draft (not sent yet) -> Open (sent, waiting for the customer) -> Booked
/// (the customer picked a slot), or Discarded (deleted again without ever
/// being booked).
/// </summary>
public enum ProposalState
{
    /// <summary>
    /// Values 0–3 follow declaration order; stored states depend on it.
    /// </summary>
    Draft,
    Open,
    Booked,
    Discarded
}
