/*
 * Holds two tests on a temporary folder that Dispose deletes. The first clicks each of two save
 * buttons in a new compose window, with its own subject, and waits until the local account's
 * Drafts folder holds a message with that subject. The second opens a profile whose templates live
 * in a JSON file and points it at another file through the profile select, edit and template
 * storage windows. A template then saved by the still open session must land only in the new file.
 */
using System.Text.Json;
using Avalonia.Controls;
using WelnoTix.MailClient.IxneVio.Linux;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Storage;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

/// <summary>The compose window's "Entwurf"/"Speichern" buttons; a template storage changed for the open profile.</summary>
public sealed class DraftButtonsAndTemplateStorageTests : IDisposable
{
    readonly string _folder = NewFolder();

    public void Dispose() => DeleteFolder(_folder);

    /// <summary>The ribbon's "Entwurf" and the command bar's "Speichern" store the draft in Drafts, as Ctrl+S does (not the .eml file picker).</summary>
    [Fact]
    public Task Draft_buttons_save_into_Drafts() => RunAsync("Mail", async (window, session) =>
    {
        await ComposeWindow.NewAsync(window, session);
        var compose = window.OwnedWindows.OfType<ComposeWindow>().Last();
        var drafts = await session.Store.GetSpecialFolderAsync((await session.Accounts.GetLocalAccountAsync()).Id, SpecialFolder.Drafts);
        foreach (var button in new[] { "SaveButton", "BarSaveButton" })
        {
            // A fresh Guid per button keeps the two subjects apart, so the second wait cannot be
            // met by the draft from the first button.
            string subject = button + " " + Guid.NewGuid();
            compose.FindControl<TextBox>("SubjectBox")!.Text = subject;
            Click(compose.FindControl<Button>(button)!);
            await Until(async () => (await session.Mail.GetMessagesAsync(drafts!.Id)).Any(m => m.Subject == subject));
        }
        compose.Close();
    });

    /// <summary>
    /// Profil wechseln → Bearbeiten → Vorlagen… → another template file, OK: the open session saves the next template
    /// into that file, not into the one it used before nor into the profile.
    /// </summary>
    [Fact]
    public async Task Template_storage_changed_for_the_open_profile_is_used_at_once()
    {
        string before = Path.Combine(_folder, "vorher.dctemplates.json"), after = Path.Combine(_folder, "nachher.dctemplates.json");
        UseFolder(_folder);
        await TestAppBuilder.Session.Dispatch(async () =>
        {
            var session = await LinuxHost.OpenAsync(null, DefaultProfile(p => { p.TemplateStorage = TemplateStorageKind.File; p.TemplateFilePath = before; }));
            try
            {
                // Templates are read once under the old file before the change, so the later save
                // has to move away from a storage the session has already used.
                await session.Items.GetTemplatesWithStorageAsync(TemplateKind.Message);
                var select = new ProfileSelectWindow(ProfileManager.Load());
                select.Show();
                Click(select.FindControl<Button>("EditButton")!);
                await Until(() => select.OwnedWindows.OfType<ProfileEditWindow>().Any());
                var edit = select.OwnedWindows.OfType<ProfileEditWindow>().Single();
                Click(edit.FindControl<Button>("TemplatesButton")!);
                await Until(() => edit.OwnedWindows.OfType<TemplateStorageWindow>().Any());
                var storage = edit.OwnedWindows.OfType<TemplateStorageWindow>().Single();
                storage.FindControl<TextBox>("FileBox")!.Text = after;
                Click(storage.FindControl<Button>("OkButton")!);
                await Until(() => !storage.IsVisible);
                Click(edit.FindControl<Button>("OkButton")!);
                // The test waits until the reloaded profile list carries the new path, which shows
                // the edit window's OK has persisted it before the session is used.
                await Until(() => ProfileManager.Load().Profiles.Single().TemplateFilePath == after);
                select.Close();

                string name = "Vorlage " + Guid.NewGuid();
                await session.Items.SaveTemplateToStorageAsync(new MailTemplateItem { Kind = TemplateKind.Message, Name = name, Subject = "Betreff", Html = "<p>Text</p>" });
                using var json = JsonDocument.Parse(File.ReadAllText(after));
                Assert.Contains(json.RootElement.GetProperty("Templates").EnumerateArray(), t => t.GetProperty("Description").GetString() == name);
                // Together with the check above, these rule out the old file and the profile's
                // Templates collection as places the template went.
                Assert.False(File.Exists(before));
                Assert.Empty(await session.Store.QueryAsync(Collections.Templates, StoreQuery.All()));
            }
            finally
            {
                // CloseAsync runs in finally, so the static session is closed for the next test
                // even when an assertion fails.
                await LinuxHost.CloseAsync();
            }
            return true;
        }, CancellationToken.None);
    }
}
