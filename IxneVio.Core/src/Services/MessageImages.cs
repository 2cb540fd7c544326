namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Loads the images a newsletter points at by URL so it can draw itself.
/// </summary>
/// <remarks>
/// <para>
/// The request says nothing. No cookie is attached, so the image server learns
/// the address it was asked for and no more. Fetching an image is signalling:
/// it tells the sender the message was opened at all.
/// </para>
/// </remarks>
public static class MessageImages
{
    /// <summary>
    /// Largest image accepted, in bytes. Anything bigger is not loaded.
    /// </summary>
    public const int MaxBytes = 10 * 1024 * 1024;

    // Connections are kept by a handler. The same ten images load on every open of
    // the same newsletter, and a fresh client per load meant a fresh connect and a
    // fresh certificate negotiation each time.
    private static readonly HttpClient Http = CreateClient();

    /// <summary>
    /// One client serves every load, so the handler settings below apply to every image request;
    /// they cannot be changed per call.
    /// </summary>
    private static HttpClient CreateClient()
    {
        var handler = new SocketsHttpHandler
        {
            // A remote server must not see session cookies set some other way.
            UseCookies = false,
            // Trackers redirect, CDNs redirect.
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 5,
            // A server that does not answer in ten seconds does not answer.
            ConnectTimeout = TimeSpan.FromSeconds(10),
            AutomaticDecompression = System.Net.DecompressionMethods.All,
        };
        // Timeout bounds the whole request including redirects, so a slow image costs at most
        // twenty seconds even after a quick connect.
        var c = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(20) };
        c.DefaultRequestHeaders.UserAgent.ParseAdd("IxneVio");
        return c;
    }

    /// <summary>
    /// Image bytes for a message already stored as an image URI. Nothing is
    /// fetched; the sender shipped the drawing.
    /// </summary>
    public static byte[]? DecodeDataUri(string? src)
    {
        // Only base64 data URIs are decoded; a plain-text or percent-encoded data URI returns
        // null.
        if (src is null || !src.StartsWith("data:", StringComparison.OrdinalIgnoreCase)) return null;
        int comma = src.IndexOf(',');
        if (comma < 0 ||
            !src.AsSpan(0, comma).EndsWith(";base64", StringComparison.OrdinalIgnoreCase)) return null;
        // Whitespace at either end of the payload is trimmed before decoding; whitespace inside it
        // is left to the decoder.
        try { return Convert.FromBase64String(src[(comma + 1)..].Trim()); }
        catch (FormatException) { return null; } // a broken drawing is not this program's.
    }

    /// <summary>Bytes for <paramref name="url"/>, or <c>null</c> when they are not there.</summary>
    public static async Task<byte[]?> LoadAsync(string url, CancellationToken ct = default)
    {
        // Relative URLs and schemes such as file or ftp are refused before any request is made.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) ||
            uri.Scheme is not ("http" or "https"))
            return null;

        try
        {
            // Headers first. A declared size that is too big is refused before a byte
            // is read.
            using var response = await Http
                .GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, ct)
                .ConfigureAwait(false);

            if (!response.IsSuccessStatusCode) return null;
            // A missing Content-Length passes this check; the loop below then enforces the limit.
            if (response.Content.Headers.ContentLength is > MaxBytes) return null;

            await using var stream = await response.Content
                .ReadAsStreamAsync(ct)
                .ConfigureAwait(false);

            using var ms = new MemoryStream();
            var buffer = new byte[81920];
            int read;
            // The limit is checked before each write, so the buffer never grows past MaxBytes; an
            // image of exactly MaxBytes is accepted, one byte more returns null.
            while ((read = await stream.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
            {
                // The declared length can be wrong, and cannot be trusted to stop a
                // chunked stream.
                if (ms.Length + read > MaxBytes) return null;
                ms.Write(buffer, 0, read);
            }
            return ms.ToArray();
        }
        // "Not displayed" is a valid outcome of this method, not an error to be
        // surfaced: the body is already present, and an image that did not arrive
        // changes nothing else.
        catch (Exception ex) when
            (ex is HttpRequestException or TaskCanceledException or IOException)
        {
            // A cancelled token also ends here, so the caller sees null rather than an exception.
            return null;
        }
    }
}
