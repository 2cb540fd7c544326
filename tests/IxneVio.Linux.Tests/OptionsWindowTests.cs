/*
 * Writes a row of JSON that can't be parsed into the profile's settings table and then checks that
 * the options window keeps its OK button disabled once its error dialog is closed. The session is
 * opened without a main window and closed in finally, so the shared static host is free again for
 * the next test.
 */
using Avalonia.Controls;
using Avalonia.VisualTree;
using Microsoft.Data.Sqlite;
using WelnoTix.MailClient.IxneVio.Linux;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

/// <summary>"Optionen" (the options window) over a profile whose stored options can't be read.</summary>
public sealed class OptionsWindowTests : IDisposable
{
    readonly string _folder = NewFolder();

    public void Dispose() => DeleteFolder(_folder);

    /// <summary>After the error, OK stays disabled, so the shown defaults can't replace the stored options.</summary>
    [Fact]
    public async Task Unreadable_options_are_not_overwritten()
    {
        UseFolder(_folder);
        await TestAppBuilder.Session.Dispatch(async () =>
        {
            var profile = DefaultProfile();
            var session = await LinuxHost.OpenAsync(null, profile);
            try
            {
                // With pooling off, disposing this connection closes the database file instead of
                // keeping the connection in a pool.
                using (var connection = new SqliteConnection($"Data Source={profile.FilePath};Pooling=False"))
                {
                    connection.Open();
                    using var command = connection.CreateCommand();
                    // A lone "{" is cut-off JSON, so reading the options fails. INSERT OR REPLACE
                    // also overwrites any options row the session has already stored.
                    command.CommandText = "INSERT OR REPLACE INTO settings (id, json) VALUES ('options', '{')";
                    command.ExecuteNonQuery();
                }
                var window = new OptionsWindow(session);
                window.Show();
                // The error shows up as a dialog owned by the window, so its appearance means
                // loading has already run.
                await Until(() => window.OwnedWindows.OfType<DialogWindow>().Any());
                window.OwnedWindows.OfType<DialogWindow>().Single().Close();
                // Lets closing the dialog, and the window's reaction to it, run before the state
                // of OK is checked.
                await Pump();
                Assert.False(window.GetVisualDescendants().OfType<Button>().Single(b => b.Name == "OkButton").IsEnabled);
                window.Close();
            }
            finally
            {
                await LinuxHost.CloseAsync();
            }
            return true;
        }, CancellationToken.None);
    }
}
