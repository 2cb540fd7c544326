/*
 * Immutable value record pairing a URL string with a source string.
 */
using System.Net.Http.Headers;

namespace WelnoTix.MailClient.IxneVio.Services;

public sealed record DavEndpoint(string Url, string Source);
