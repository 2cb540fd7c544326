/*
 * Checks that the Linux host sends new-mail notifications only while the stored
 * DesktopNotification option is on. A shell script named notify-send is put first on PATH and
 * appends its arguments to a log. The test then opens a session on the default profile and gets
 * the host that the sync engine uses through a non-public constructor. One mail is reported with
 * the option off and one with it on, and afterwards the log must hold only the second subject.
 */
using System.Reflection;
using WelnoTix.MailClient.IxneVio.Linux;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

/// <summary>The new-mail notification of the Linux host follows AppOptions.DesktopNotification.</summary>
public sealed class NewMailNotificationTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temp folder for the profile, the script and the log, and
    /// Dispose deletes it.
    /// </summary>
    readonly string _folder = NewFolder();

    public void Dispose() => DeleteFolder(_folder);

    [Fact]
    public async Task No_notification_while_the_option_is_off()
    {
        UseFolder(_folder);
        // notify-send is looked up on PATH: a stand-in there notes every notification.
        var bin = Directory.CreateDirectory(Path.Combine(_folder, "bin")).FullName;
        var log = Path.Combine(_folder, "notify.log");
        // Each call appends its arguments as one line to the log, so the log records every subject
        // that was notified.
        File.WriteAllText(Path.Combine(bin, "notify-send"), $"#!/bin/sh\necho \"$@\" >> '{log}'\n");
        File.SetUnixFileMode(Path.Combine(bin, "notify-send"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var path = Environment.GetEnvironmentVariable("PATH");
        // Prepending the folder makes this script win over any installed notify-send. PATH is
        // process-wide, so the outer finally restores it.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        // The random id makes both subjects unique, so a match in the log can only come from this
        // run.
        var id = Guid.NewGuid().ToString("N");
        try
        {
            await TestAppBuilder.Session.Dispatch(async () =>
            {
                var session = await LinuxHost.OpenAsync(null, DefaultProfile());
                try
                {
                    // The host the program hands to the sync engine, which calls it for new mail.
                    var host = (ISyncHost)Activator.CreateInstance(typeof(LinuxHost),
                        BindingFlags.Instance | BindingFlags.NonPublic, null, [null], null)!;
                    var options = await AppOptions.LoadAsync(session.Store);
                    options.PlaySound = false;
                    options.DesktopNotification = false;
                    // The option is saved to session.Store before each OnNewMail call.
                    await options.SaveAsync(session.Store);
                    host.OnNewMail(new MailAccount(), [new MailItem { Subject = "aus-" + id }], []);
                    // There is no event to wait for here, so 60 pumps of 25 ms (about 1.5 s) give
                    // an unwanted notification time to reach the log.
                    await Pump(60);

                    options.DesktopNotification = true;
                    await options.SaveAsync(session.Store);
                    host.OnNewMail(new MailAccount(), [new MailItem { Subject = "an-" + id }], []);
                    await Until(() => File.Exists(log) && File.ReadAllText(log).Contains("an-" + id), 10);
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
        // The "aus-" subject was reported while the option was off.
        Assert.DoesNotContain("aus-" + id, notified);
    }
}
