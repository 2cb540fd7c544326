/*
 * Runs once with the exit option on and once with it off. Each run opens a profile, puts one
 * message into the local account's trash, saves the option and closes the profile. It then reopens
 * the profile and counts what is left in the trash folder. With the option on the expected count
 * is 0, with it off it is 1.
 */
using WelnoTix.MailClient.IxneVio.Linux;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

/// <summary>„Gelöschte Elemente beim Beenden leeren“: closing the profile at exit empties the trash only with the option on.</summary>
public sealed class EmptyTrashOnExitTests : IDisposable
{
    readonly string _folder = NewFolder();

    public void Dispose() => DeleteFolder(_folder);

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Trash_is_emptied_at_exit_only_with_the_option_on(bool emptyTrashOnExit)
    {
        UseFolder(_folder);
        var left = await TestAppBuilder.Session.Dispatch(async () =>
        {
            var profile = DefaultProfile();
            var session = await LinuxHost.OpenAsync(null, profile);
            var local = await session.Accounts.GetLocalAccountAsync();
            var trash = await session.Store.GetSpecialFolderAsync(local.Id, SpecialFolder.Trash);
            await session.Store.UpsertAsync(Collections.Messages, new MailItem { AccountId = local.Id, FolderId = trash.Id, Subject = "Gelöscht" });
            var options = await AppOptions.LoadAsync(session.Store);
            options.EmptyTrashOnExit = emptyTrashOnExit;
            await options.SaveAsync(session.Store);
            // What the application's Exit handler runs when the program quits.
            await LinuxHost.CloseAsync();

            // The same profile object is reopened, so the count reads what the first close left
            // behind. trash.Id from the first session is reused as the folder key.
            session = await LinuxHost.OpenAsync(null, profile);
            try
            {
                // The count is returned out of the dispatched call, so the assertion runs outside
                // the UI work after both sessions are closed.
                return await session.Store.CountAsync(Collections.Messages, StoreQuery.By("FolderId", trash.Id));
            }
            finally
            {
                await LinuxHost.CloseAsync();
            }
        }, CancellationToken.None);
        Assert.Equal(emptyTrashOnExit ? 0 : 1, left);
    }
}
