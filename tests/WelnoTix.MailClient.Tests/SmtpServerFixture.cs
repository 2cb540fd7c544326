/*
 * Runs a Python SMTP server as a child process and reads what it delivers. The constructor picks a
 * free port, passes port, maildir, user and password to the script, and blocks until the script
 * prints ready. Config builds client settings for that server, Received polls the maildir for a
 * subject, and Dispose kills the process tree and deletes the temp folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using MimeKit;

namespace WelnoTix.MailClient.Tests;

/// <summary>Starts smtp_server.py (aiosmtpd) on 127.0.0.1 with a maildir in a temp folder and stops it afterwards.</summary>
public sealed class SmtpServerFixture : IDisposable
{
    public const string User = "tester";
    public const string Password = "geheim";

    private readonly Process _process;
    private readonly string _folder = Directory.CreateTempSubdirectory("smtp-test-").FullName;

    public int Port { get; }

    public SmtpServerFixture()
    {
        // Port 0 makes the OS choose a free port, which is read back and released for the script
        // to bind.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        _process = Process.Start(new ProcessStartInfo("/usr/bin/python3")
        {
            ArgumentList = { Path.Combine(AppContext.BaseDirectory, "smtp_server.py"), Port.ToString(), Path.Combine(_folder, "maildir"), User, Password },
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        })!;
        // Waits up to 20 seconds for the first stdout line; anything but exactly ready fails with
        // the script's stderr.
        Task<string?> ready = _process.StandardOutput.ReadLineAsync();
        if (!ready.Wait(TimeSpan.FromSeconds(20)) || ready.Result != "ready")
            throw new InvalidOperationException("SMTP server did not start: " + _process.StandardError.ReadToEnd());
    }

    public MailConfig Config(string password = Password) => new()
    {
        DefaultProvider = EmailProvider.SMTP,
        Smtp = new SmtpConfig { Host = "127.0.0.1", Port = Port, EnableSsl = false, Authentication = AuthenticationType.Basic, Username = User, Password = password }
    };

    /// <summary>The stored message with the subject, waiting briefly for the server to write it.</summary>
    public MimeMessage Received(string subject)
    {
        string folder = Path.Combine(_folder, "maildir", "new");
        // 50 polls at 100 ms give a message about five seconds to appear in maildir/new.
        for (int i = 0; i < 50; i++)
        {
            foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder) : [])
            {
                MimeMessage message = MimeMessage.Load(file);
                if (message.Subject == subject) return message;
            }
            Thread.Sleep(100);
        }
        throw new Xunit.Sdk.XunitException("No message with subject " + subject);
    }

    public void Dispose()
    {
        _process.Kill(true);
        _process.WaitForExit();
        _process.Dispose();
        Directory.Delete(_folder, true);
    }
}
