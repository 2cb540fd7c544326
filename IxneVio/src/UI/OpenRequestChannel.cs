using System.Diagnostics;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
///     Dünner Kanal zwischen Shell-Aufrufer und Hauptfenster: eine bereits laufende Instanz
///     übernimmt die Aufrufe der später gestarteten, statt ein zweites Fenster aufzumachen.
///     Der Kanalname enthält Benutzer und Sitzung.
/// </summary>
public sealed class OpenRequestChannel : IDisposable
{
    /// <summary>
    /// User, domain and session id go into the pipe name so instances of other users or in other
    /// sessions never answer each other.
    /// </summary>
    private static readonly string PipeName =
        $"IxneVio.Open.{Environment.UserDomainName}.{Environment.UserName}." +
        Process.GetCurrentProcess().SessionId;

    private readonly CancellationTokenSource _cts = new();

    private OpenRequestChannel()
    {
    }

    [DllImport("user32.dll")]
    private static extern bool AllowSetForegroundWindow(int processId);

    /// <summary>Gib den Aufruf an die laufende Instanz weiter. <c>false</c>, wenn keine antwortet.</summary>
    public static bool TrySend(string[] args)
    {
        try
        {
            using var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut, PipeOptions.CurrentUserOnly);
            // Waits 800 ms for a running instance; a timeout means there is none, and TrySend
            // returns false so this launch opens its own window.
            pipe.Connect(800);
            // Der laufenden Instanz erlauben, ihr Fenster in den Vordergrund zu holen.
            AllowSetForegroundWindow(-1);

            using var writer = new StreamWriter(pipe, new UTF8Encoding(false), leaveOpen: true);
            using var reader = new StreamReader(pipe, Encoding.UTF8, false, 1024, leaveOpen: true);
            // Protocol: first the argument count, then one argument per line; line feeds inside an
            // argument become spaces so they cannot split the framing.
            writer.WriteLine(args.Length);
            foreach (var arg in args)
                writer.WriteLine(arg.Replace('\n', ' '));
            writer.Flush();
            // Auf die Quittung der laufenden Instanz warten.
            return reader.ReadLine() == "OK";
        }
        catch (Exception ex) when (ex is TimeoutException or IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>Kanal öffnen und Aufrufe an den Handler melden lassen.</summary>
    public static OpenRequestChannel Listen(Action<string[]> handler)
    {
        var channel = new OpenRequestChannel();
        _ = Task.Run(() => channel.LoopAsync(handler));
        return channel;
    }

    private async Task LoopAsync(Action<string[]> handler)
    {
        while (!_cts.IsCancellationRequested)
            try
            {
                // Für jeden Aufruf ein frischer Kanal.
                var server = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
                try
                {
                    await server.WaitForConnectionAsync(_cts.Token);
                    // Reader and writer leave the pipe open; the pipe is disposed only in the
                    // outer finally, after the writer has been flushed and disposed.
                    using var reader = new StreamReader(server, Encoding.UTF8, false, 1024, leaveOpen: true);
                    var writer = new StreamWriter(server, new UTF8Encoding(false), leaveOpen: true);
                    try
                    {
                        // A missing or non-numeric count reads as zero arguments, and counts are
                        // clamped to 0..256 to bound how many lines are read.
                        var count = int.TryParse(await reader.ReadLineAsync(_cts.Token), out var n)
                            ? Math.Clamp(n, 0, 256)
                            : 0;
                        var args = new List<string>();
                        for (var i = 0; i < count; i++)
                            args.Add(await reader.ReadLineAsync(_cts.Token) ?? string.Empty);

                        // Der Aufrufer wartet auf die Quittung — erst danach schließt der Kanal wieder.
                        await writer.WriteLineAsync("OK");
                        await writer.FlushAsync();
                        // The handler runs on this pool thread, not the UI thread, and only after
                        // the acknowledgement is sent, so a slow handler does not delay the
                        // sender.
                        handler(args.ToArray());
                    }
                    finally
                    {
                        await writer.DisposeAsync();
                    }
                }
                finally
                {
                    await server.DisposeAsync();
                }
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                Log.Error("Weitergereichter Aufruf", ex);
                // After an unexpected error the loop pauses half a second before opening a new
                // pipe, so repeated failures do not spin.
                await Task.Delay(500);
            }
    }

    public void Dispose()
    {
        // Cancelling ends the wait for a connection with OperationCanceledException and so ends
        // the loop.
        _cts.Cancel();
    }
}
