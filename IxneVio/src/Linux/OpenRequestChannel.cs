using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>
/// Nimmt Dateien und Adressen entgegen, die ein zweiter Start über eine benannte Leitung durchreicht. Der
/// Leitungsname hängt vom Datenordner ab, so bleiben Instanzen mit getrennten Datenordnern getrennt.
/// </summary>
public sealed class OpenRequestChannel : IDisposable
{
    /// <summary>Ein Kurzname des Datenordners für den Leitungsnamen.</summary>
    private static string FolderHash(int length) => Convert.ToHexStringLower(
        SHA256.HashData(Encoding.UTF8.GetBytes(ProfileManager.AppDataFolder)))[..length];

    /// <summary>
    /// Sender and listener must compute the same name from the same data folder. The macOS name is
    /// shorter and leaves out the user name.
    /// </summary>
    private static string PipeName => OperatingSystem.IsMacOS()
        ? "dce." + FolderHash(16) : "IxneVio.Open." + Environment.UserName + "." + FolderHash(12);

    private readonly CancellationTokenSource _cts = new();

    private OpenRequestChannel()
    {
    }

    /// <summary>Reicht die Argumente an eine laufende Instanz; <c>true</c>, wenn sie sie angenommen hat.</summary>
    public static bool TrySend(IReadOnlyList<string> args)
    {
        try
        {
            using NamedPipeClientStream client = new(".", PipeName, PipeDirection.InOut, PipeOptions.CurrentUserOnly);
            // Waits at most 800 ms. With no listener this times out, returns false and the caller
            // starts normally.
            client.Connect(800);
            using StreamWriter writer = new(client, new UTF8Encoding(false), leaveOpen: true);
            using StreamReader reader = new(client, Encoding.UTF8, false, 1024, leaveOpen: true);
            // Protocol: a count line, then one line per argument. Newlines become spaces because
            // each argument must fit on one line. For example, ["a.eml", "mailto:x"] is sent as
            // "2", "a.eml", "mailto:x".
            writer.WriteLine(args.Count);
            foreach (string arg in args) writer.WriteLine(arg.Replace('\n', ' '));
            writer.Flush();
            // True only if the listener read all lines and answered "OK".
            return reader.ReadLine() == "OK";
        }
        catch (Exception exception) when (exception is TimeoutException or IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>Lauscht im Hintergrund; <paramref name="handler"/> bekommt die Argumente auf einem Hintergrund-Thread.</summary>
    public static OpenRequestChannel Listen(Action<string[]> handler)
    {
        OpenRequestChannel channel = new();
        // Fire and forget: the loop runs on the thread pool until Dispose.
        Task.Run(() => channel.LoopAsync(handler));
        return channel;
    }

    /// <summary>Arbeitet Anfragen ab, bis der Kanal freigegeben wird.</summary>
    private async Task LoopAsync(Action<string[]> handler)
    {
        while (!_cts.IsCancellationRequested)
        {
            try
            {
                // A new server instance for each connection, created after the previous one is
                // disposed.
                await using NamedPipeServerStream server = new(PipeName, PipeDirection.InOut, -1,
                    PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
                await server.WaitForConnectionAsync(_cts.Token);
                using StreamReader reader = new(server, Encoding.UTF8, false, 1024, leaveOpen: true);
                await using StreamWriter writer = new(server, new UTF8Encoding(false), leaveOpen: true);
                string? number = await reader.ReadLineAsync(_cts.Token);
                // Unparsable input gives 0 and no arguments are read; "1000" is cut to 256.
                int count = int.TryParse(number, out int n) ? Math.Clamp(n, 0, 256) : 0;   // nur, was wir uns schicken
                var args = new List<string>();
                // A connection that closes early gives empty strings for the missing lines.
                for (int i = 0; i < count; i++) args.Add(await reader.ReadLineAsync(_cts.Token) ?? string.Empty);
                // "OK" is sent before the handler runs, so the sender reports success even if the
                // handler throws. That error is logged and listening continues.
                await writer.WriteLineAsync("OK");
                await writer.FlushAsync();
                handler(args.ToArray());
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception exception)
            {
                Log.Error("Weitergereichter Aufruf", exception);
                // Pauses after a failure so that repeated errors do not loop at full speed.
                await Task.Delay(500);
            }
        }
    }

    /// <summary>
    /// Cancelling ends the loop at its next wait or read.
    /// </summary>
    public void Dispose() => _cts.Cancel();
}
