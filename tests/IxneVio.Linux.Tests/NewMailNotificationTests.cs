using System.Reflection;
using Avalonia.Threading;
using WelnoTix.MailClient.IxneVio.Linux;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;

namespace IxneVio.Linux.Tests;

/// <summary>The new-mail notification of the Linux host follows AppOptions.DesktopNotification.</summary>
public sealed class NewMailNotificationTests : IDisposable
{
    readonly string _folder = Path.Combine(Path.GetTempPath(), "ixnevio-test-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        try { Directory.Delete(_folder, recursive: true); }
        catch (IOException) { }
    }

    [Fact]
    public async Task No_notification_while_the_option_is_off()
    {
        ProfileManager.Configure(Path.Combine(_folder, "config"), Path.Combine(_folder, "data"));
        SecretProtector.Provider = new KeyringProtection();
        // notify-send is looked up on PATH: a stand-in there notes every notification.
        var bin = Directory.CreateDirectory(Path.Combine(_folder, "bin")).FullName;
        var log = Path.Combine(_folder, "notify.log");
        File.WriteAllText(Path.Combine(bin, "notify-send"), $"#!/bin/sh\necho \"$@\" >> '{log}'\n");
        File.SetUnixFileMode(Path.Combine(bin, "notify-send"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        var id = Guid.NewGuid().ToString("N");
        try
        {
            await TestAppBuilder.Session.Dispatch(async () =>
            {
                var list = ProfileManager.Load();
                var session = await LinuxHost.OpenAsync(null, ProfileManager.EnsureDefaultProfile(list));
                try
                {
                    // The host the program hands to the sync engine, which calls it for new mail.
                    var host = (ISyncHost)Activator.CreateInstance(typeof(LinuxHost),
                        BindingFlags.Instance | BindingFlags.NonPublic, null, [null], null)!;
                    var options = await AppOptions.LoadAsync(session.Store);
                    options.PlaySound = false;
                    options.DesktopNotification = false;
                    await options.SaveAsync(session.Store);
                    host.OnNewMail(new MailAccount(), [new MailItem { Subject = "aus-" + id }], []);
                    for (int i = 0; i < 60; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(25); }

                    options.DesktopNotification = true;
                    await options.SaveAsync(session.Store);
                    host.OnNewMail(new MailAccount(), [new MailItem { Subject = "an-" + id }], []);
                    for (int i = 0; i < 400 && !(File.Exists(log) && File.ReadAllText(log).Contains("an-" + id)); i++)
                    {
                        Dispatcher.UIThread.RunJobs();
                        await Task.Delay(25);
                    }
                }
                finally
                {
                    await LinuxHost.CloseAsync();
                }
                return true;
            }, CancellationToken.None);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
        var notified = File.ReadAllText(log);
        Assert.Contains("an-" + id, notified);
        Assert.DoesNotContain("aus-" + id, notified);
    }
}
