using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using WelnoTix.Localization;

namespace WelnoTix.MailClient;

/// <summary>A recipient as it travels between another program and IxneVio.</summary>
public sealed class DcLinkRecipient
{
    public string Email { get; set; } = string.Empty;

    public string? Name { get; set; }

    public static List<DcLinkRecipient> From(IEnumerable<EmailContact>? contacts)
        => contacts?.Where(c => !string.IsNullOrWhiteSpace(c.Email))
               .Select(c => new DcLinkRecipient { Email = c.Email, Name = c.Name })
               .ToList() ?? [];
}

/// <summary>
/// A request of another program to IxneVio: "proposeMeeting" (IxneVio shows its meeting proposal
/// dialog and answers with the HTML block) or "proposalsSent" (the mail with the proposals went out).
/// </summary>
public sealed class DcLinkRequest
{
    public string Command { get; set; } = string.Empty;

    public string Subject { get; set; } = string.Empty;

    /// <summary>Address of the sender's mailbox.</summary>
    public string From { get; set; } = string.Empty;

    public List<DcLinkRecipient> To { get; set; } = [];

    public List<DcLinkRecipient> Cc { get; set; } = [];

    /// <summary>Ids of the proposals in the sent mail ("proposalsSent").</summary>
    public List<string> ProposalIds { get; set; } = [];
}

/// <summary>IxneVio's answer to a <see cref="DcLinkRequest"/>.</summary>
public sealed class DcLinkResponse
{
    public bool Ok { get; set; }

    /// <summary>The user closed IxneVio's dialog without a proposal.</summary>
    public bool Cancelled { get; set; }

    public string? Error { get; set; }

    /// <summary>The proposal block to insert into the mail.</summary>
    public string? Html { get; set; }

    /// <summary>Id under which IxneVio keeps the proposals; empty when none.</summary>
    public string ProposalId { get; set; } = string.Empty;
}

/// <summary>
/// The bridge of other programs to a running IxneVio of the same user and session: one JSON request
/// line over a named pipe, one JSON answer line back. A "proposals sent" notice that no IxneVio takes
/// is kept in a file until an IxneVio takes it at its next start (<see cref="TakePending"/>).
/// </summary>
public static class IxneVioLink
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private static readonly object PendingLock = new();

    /// <summary>User, domain and session are part of the name, so instances of others never answer.</summary>
    internal static readonly string PipeName =
        $"IxneVio.Api.{Environment.UserDomainName}.{Environment.UserName}." + Process.GetCurrentProcess().SessionId;

    /// <summary>File of the notices that no IxneVio has taken yet.</summary>
    public static string PendingPath { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IxneVio", "pending-link-requests.json");

    /// <summary>
    /// Sends a request to the running IxneVio and waits for its answer (the user may first work in
    /// its dialog); null when no IxneVio is running.
    /// </summary>
    public static async Task<DcLinkResponse?> SendAsync(DcLinkRequest request, CancellationToken cancellationToken = default)
    {
        using var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
        try
        {
            await pipe.ConnectAsync(800, cancellationToken);
        }
        catch (TimeoutException)
        {
            return null;
        }

        using var reader = new StreamReader(pipe, Encoding.UTF8, false, 4096, leaveOpen: true);
        await using var writer = new StreamWriter(pipe, new UTF8Encoding(false), leaveOpen: true);
        await writer.WriteLineAsync(JsonSerializer.Serialize(request, Json));
        await writer.FlushAsync(cancellationToken);
        var line = await reader.ReadLineAsync(cancellationToken)
                   ?? throw new IOException(L.T("IxneVio hat die Verbindung ohne Antwort beendet."));
        return JsonSerializer.Deserialize<DcLinkResponse>(line, Json);
    }

    /// <summary>
    /// Tells IxneVio that the mail with the proposals went out. When no IxneVio is running (false) or
    /// the running one does not know the proposals (another profile), the notice is kept for the next start.
    /// </summary>
    public static async Task<bool> ReportSentAsync(EmailMessage message, IReadOnlyList<string> proposalIds)
    {
        var request = new DcLinkRequest
        {
            Command = "proposalsSent",
            Subject = message.Subject ?? string.Empty,
            From = message.From?.Email ?? string.Empty,
            To = DcLinkRecipient.From(message.To),
            Cc = DcLinkRecipient.From(message.Cc),
            ProposalIds = proposalIds.ToList(),
        };

        DcLinkResponse? response;
        try
        {
            response = await SendAsync(request);
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException)
        {
            response = null;
        }

        if (response is { Ok: true })
            return true;
        AddPending(request);
        return response != null;
    }

    /// <summary>Takes (and removes) the kept notices that <paramref name="belongsHere"/> accepts.</summary>
    public static List<DcLinkRequest> TakePending(Func<DcLinkRequest, bool> belongsHere)
    {
        lock (PendingLock)
        {
            var all = ReadPending();
            var taken = all.Where(belongsHere).ToList();
            if (taken.Count > 0)
                WritePending(all.Except(taken).ToList());
            return taken;
        }
    }

    private static void AddPending(DcLinkRequest request)
    {
        lock (PendingLock)
        {
            var all = ReadPending();
            all.Add(request);
            WritePending(all);
        }
    }

    private static List<DcLinkRequest> ReadPending()
    {
        try
        {
            return File.Exists(PendingPath)
                ? JsonSerializer.Deserialize<List<DcLinkRequest>>(File.ReadAllText(PendingPath), Json) ?? []
                : [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    private static void WritePending(List<DcLinkRequest> requests)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(PendingPath)!);
        File.WriteAllText(PendingPath, JsonSerializer.Serialize(requests, Json));
    }
}

/// <summary>IxneVio's end of <see cref="IxneVioLink"/>: answers the requests of other programs.</summary>
public sealed class ApiChannel : IDisposable
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly CancellationTokenSource _cts = new();

    private ApiChannel()
    {
    }

    /// <summary>Opens the channel; each request is passed to <paramref name="handler"/> and its answer sent back.</summary>
    public static ApiChannel Listen(Func<DcLinkRequest, Task<DcLinkResponse>> handler)
    {
        var channel = new ApiChannel();
        _ = Task.Run(() => channel.LoopAsync(handler));
        return channel;
    }

    private async Task LoopAsync(Func<DcLinkRequest, Task<DcLinkResponse>> handler)
    {
        while (!_cts.IsCancellationRequested)
        {
            try
            {
                var server = new NamedPipeServerStream(IxneVioLink.PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
                await server.WaitForConnectionAsync(_cts.Token);
                // Each connection is answered on its own, so a dialog open for one program does not block the next.
                _ = AnswerAsync(server, handler);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (IOException)
            {
                await Task.Delay(500);
            }
        }
    }

    private async Task AnswerAsync(NamedPipeServerStream server, Func<DcLinkRequest, Task<DcLinkResponse>> handler)
    {
        await using (server)
        {
            try
            {
                using var reader = new StreamReader(server, Encoding.UTF8, false, 4096, leaveOpen: true);
                await using var writer = new StreamWriter(server, new UTF8Encoding(false), leaveOpen: true);
                var line = await reader.ReadLineAsync(_cts.Token);
                DcLinkResponse response;
                try
                {
                    var request = string.IsNullOrWhiteSpace(line) ? null : JsonSerializer.Deserialize<DcLinkRequest>(line, Json);
                    response = request == null
                        ? new DcLinkResponse { Error = L.T("Leere Anfrage.") }
                        : await handler(request);
                }
                catch (JsonException e)
                {
                    response = new DcLinkResponse { Error = e.Message };
                }
                await writer.WriteLineAsync(JsonSerializer.Serialize(response, Json));
                await writer.FlushAsync();
            }
            catch (Exception e) when (e is IOException or OperationCanceledException)
            {
            }
        }
    }

    public void Dispose() => _cts.Cancel();
}
