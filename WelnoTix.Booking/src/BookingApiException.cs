/*
 * Carries the HTTP status and the server's error code for a failed booking call, and IsNotAllowed
 * tests that code for "not_allowed".
 */
using System.Net;

namespace WelnoTix.Booking;

/// <summary>A non-2xx answer of the booking server.</summary>
public sealed class BookingApiException : Exception
{
    public BookingApiException(string message, HttpStatusCode status, string code = "") : base(message)
    {
        Status = status;
        Code = code;
    }

    public HttpStatusCode Status { get; }

    public string Code { get; }

    public bool IsNotAllowed => Code == "not_allowed";
}
