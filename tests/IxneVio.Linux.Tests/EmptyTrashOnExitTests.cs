using WelnoTix.MailClient.IxneVio.Linux;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;

namespace IxneVio.Linux.Tests;

/// <summary>„Gelöschte Elemente beim Beenden leeren“: closing the profile at exit empties the trash only with the option on.</summary>
public sealed class EmptyTrashOnExitTests : IDisposable
{
    readonly string _folder = Path.Combine(Path.GetTempPath(), "ixnevio-test-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        try { Directory.Delete(_folder, recursive: true); }
        catch (IOException) { }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Trash_is_emptied_at_exit_only_with_the_option_on(bool emptyTrashOnExit)
    {
        ProfileManager.Configure(Path.Combine(_folder, "config"), Path.Combine(_folder, "data"));
        SecretProtector.Provider = new KeyringProtection();
        var left = await TestAppBuilder.Session.Dispatch(async () =>
        {
            var list = ProfileManager.Load();
            var profile = ProfileManager.EnsureDefaultProfile(list);
            ProfileManager.Save(list);
            var session = await LinuxHost.OpenAsync(null, profile);
            var local = await session.Accounts.GetLocalAccountAsync();
            var trash = await session.Store.GetSpecialFolderAsync(local.Id, SpecialFolder.Trash);
            await session.Store.UpsertAsync(Collections.Messages, new MailItem { AccountId = local.Id, FolderId = trash.Id, Subject = "Gelöscht" });
            var options = await AppOptions.LoadAsync(session.Store);
            options.EmptyTrashOnExit = emptyTrashOnExit;
            await options.SaveAsync(session.Store);
            // What the application's Exit handler runs when the program quits.
            await LinuxHost.CloseAsync();

            session = await LinuxHost.OpenAsync(null, profile);
            try
            {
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
