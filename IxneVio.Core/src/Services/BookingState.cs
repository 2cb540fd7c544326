/*
 * Holds booking sync progress, kept apart from BookingSettings under the store key
 * "booking.state": cursors and last-run times for requests, proposals and busy uploads, the last
 * error text, and a string-to-string map of events.
 */
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

public sealed class BookingState
{
    public DateTime? RequestsCursorUtc { get; set; }

    public DateTime? LastSyncUtc { get; set; }

    public DateTime? LastBusyUploadUtc { get; set; }

    public DateTime? ProposalsCursorUtc { get; set; }

    public static Task<BookingState?> LoadAsync(IMailStore store) =>
        store.GetSettingAsync<BookingState>("booking.state");

    public Task SaveAsync(IMailStore store) => store.SetSettingAsync("booking.state", this);

    public string LastError { get; set; } = string.Empty;

    public Dictionary<string, string> Events { get; set; } = [];

    public string Slug { get; set; } = string.Empty;
}
