/*
 * Tests three parts of the booking library: the remote support guide rendered as HTML and as text,
 * time parsing in WeeklyHours, and BookingApiClient. The client is run against a local
 * HttpListener that answers exactly four requests with JSON chosen by path. The listener returns
 * 401 with an empty body for any other path. It records each request's method, path with query,
 * Authorization header and body, so the requests the client sent can be checked once the serving
 * task ends.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using WelnoTix.Booking;
using WelnoTix.Localization;

namespace WelnoTix.Libraries.Tests;

public class BookingTests
{
    [Fact]
    public void RemoteSupportGuideIsTranslatedNumberedAndLinked()
    {
        var html = RemoteSupport.Html(L.For("en"), RemoteSupport.AnyDesk, separator: "<hr>");
        // The separator appears HTML-escaped inside the first paragraph rather than as markup.
        Assert.StartsWith("<p>&lt;hr&gt;<br><b>Remote support with AnyDesk</b><br>", html);
        Assert.Contains("<a href=\"https://download.anydesk.com/AnyDesk.exe\">", html);
        // The HTML steps are numbered and joined with <br>, and at least four of them are present.
        Assert.Contains("<br>4. ", html);

        // Quick Assist has three steps; an own download replaces the built-in hint.
        var text = RemoteSupport.Text(L.For("de"), RemoteSupport.QuickAssist, " https://downloads.invalid/qs.exe ");
        var lines = text.Split('\n');
        Assert.Equal(["Fernwartung mit Microsoft Quick Assist", "So bereiten Sie die Fernwartung vor:"], lines[..2]);
        Assert.Equal("1. Laden Sie das Programm hier herunter: https://downloads.invalid/qs.exe", lines[2]);
        // The two heading lines plus three steps make five lines.
        Assert.Equal(5, lines.Length);
    }

    /// <summary>
    /// An hours value of -1 marks text that must fail to parse. "25:00" is out of range and "8.30"
    /// uses a dot. A bare hour such as "8" means 8:00, and surrounding spaces are allowed.
    /// </summary>
    [Theory]
    [InlineData("8", 8, 0)]
    [InlineData(" 7:05 ", 7, 5)]
    [InlineData("25:00", -1, 0)]
    [InlineData("8.30", -1, 0)]
    public void WeeklyHoursParsesOnlyTimesOfDay(string text, int hours, int minutes)
    {
        Assert.Equal(hours >= 0, WeeklyHours.TryParseTime(text, out var time));
        if (hours >= 0)
            Assert.Equal(new TimeSpan(hours, minutes, 0), time);
    }

    [Fact]
    public async Task ClientTalksToTheServerAndMapsItsErrors()
    {
        var port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var seen = new List<string>();
        var serving = Task.Run(async () =>
        {
            // The four iterations match the client's four calls: register, get requests, decide
            // and update settings.
            for (var i = 0; i < 4; i++)
            {
                var context = await listener.GetContextAsync();
                var request = context.Request;
                var body = await new StreamReader(request.InputStream).ReadToEndAsync();
                seen.Add($"{request.HttpMethod} {request.Url!.PathAndQuery} {request.Headers["Authorization"]} {body}");
                var (status, answer) = request.Url.AbsolutePath switch
                {
                    "/api/pages" => (200, """{"slug":"praxis","token":"t1","url":"http://127.0.0.1/praxis"}"""),
                    "/api/pages/praxis/requests" => (200, """[{"id":"r1","status":1,"customerName":"Anna","startUtc":"2030-01-02T09:00:00Z"}]"""),
                    "/api/pages/praxis/requests/r1/decision" => (403, """{"code":"not_allowed","error":"Nicht erlaubt."}"""),
                    _ => (401, "")
                };
                context.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });

        using var client = new BookingApiClient($"http://127.0.0.1:{port}");
        var page = await client.RegisterAsync(new RegisterPageRequest
        {
            Slug = "praxis", Email = "a@b.invalid", LicenseKey = "K", Settings = { Title = "Termine" }
        });
        Assert.Equal(("praxis", "t1"), (page.Slug, page.Token));

        var requests = await client.GetRequestsAsync("praxis", "t1", new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        var single = Assert.Single(requests);
        // The status value 1 maps to Confirmed, and a message missing from the JSON comes back as
        // an empty string.
        Assert.Equal((BookingStatus.Confirmed, "Anna", string.Empty), (single.Status, single.CustomerName, single.Message));

        var refused = await Assert.ThrowsAsync<BookingApiException>(() =>
            client.DecideAsync("praxis", "t1", "r1", new BookingDecision { Confirm = true }));
        Assert.True(refused.IsNotAllowed);
        // The 403 body's code "not_allowed" sets IsNotAllowed, and its "error" field becomes the
        // exception message.
        Assert.Equal("Nicht erlaubt.", refused.Message);

        var stale = await Assert.ThrowsAsync<BookingApiException>(() =>
            client.UpdateSettingsAsync("alt", "t0", new BookingPageSettings()));
        Assert.Equal(HttpStatusCode.Unauthorized, stale.Status);
        // The 401 has no body, so the message is the client's own text and Status carries the HTTP
        // code.
        Assert.StartsWith("Der Zugangsschlüssel", stale.Message);

        // Awaiting here makes sure all four entries are in seen before it is inspected.
        await serving;
        Assert.Contains("\"licenseKey\":\"K\"", seen[0]);
        Assert.Contains("\"settings\":{\"title\":\"Termine\"", seen[0]);
        // The since value is sent in round-trip UTC form with its colons percent-encoded, and the
        // token travels as a Bearer header.
        Assert.StartsWith("GET /api/pages/praxis/requests?since=2030-01-01T00%3A00%3A00.0000000Z Bearer t1", seen[1]);
    }

    /// <summary>
    /// Binding to port 0 lets the system pick an unused port, which is released again for the
    /// HttpListener.
    /// </summary>
    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
