/*
 * Each test instance points the static ProfileManager folders at a new temp root, then creates,
 * saves and reloads profiles and opens their SQLite stores. Other tests check fallbacks for an
 * unreadable profiles.json, a missing default profile and a corrupt store file. Because the
 * folders are shared static state, the ProfileFolders collection runs these tests one after
 * another.
 */
using Microsoft.Data.Sqlite;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Storage;

namespace IxneVio.Core.Tests;

/// <summary>Tests that point the static <see cref="ProfileManager"/> folders at a temp folder run one after another.</summary>
[CollectionDefinition(nameof(ProfileFolders), DisableParallelization = true)]
public sealed class ProfileFolders
{
}

/// <summary>
/// Joining the collection keeps other tests from repointing the static folders while these run.
/// </summary>
[Collection(nameof(ProfileFolders))]
public sealed class ProfileTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "ixnevio-core-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own GUID-named root.
    /// </summary>
    public ProfileTests() => ProfileManager.Configure(Path.Combine(_root, "app"), Path.Combine(_root, "data"));

    public void Dispose()
    {
        // Pooled connections can keep the database file open, which would make the recursive
        // delete fail.
        SqliteConnection.ClearAllPools();
        Directory.Delete(_root, true);
    }

    [Fact]
    public async Task Profiles_AreCreatedListedReloaded_AndANewProfileGetsItsOwnStore()
    {
        var list = ProfileManager.Load();
        Assert.Empty(list.Profiles); // noch keine profiles.json
        var first = ProfileManager.EnsureDefaultProfile(list);
        var second = new MailProfile { Name = "Büro", FilePath = ProfileManager.SuggestFilePath("Büro") };
        list.Profiles.Add(second);
        ProfileManager.Save(list);

        var reloaded = ProfileManager.Load();
        // The reload must keep both profiles in the order they were added, first then second.
        Assert.Equal([first.Id, second.Id], reloaded.Profiles.Select(p => p.Id));
        Assert.Equal(first.Id, ProfileManager.EnsureDefaultProfile(reloaded).Id);
        Assert.StartsWith(ProfileManager.DataFolder, second.FilePath);

        using var store = reloaded.Profiles[1].CreateStore();
        await store.InitializeAsync();
        Assert.True(File.Exists(second.FilePath));
        await store.SetSettingAsync(SettingKeys.Options, new SyncStatusInfo { Text = "bereit" });
        Assert.Equal("bereit", (await store.GetSettingAsync<SyncStatusInfo>(SettingKeys.Options)).Text);
    }

    [Fact]
    public async Task BrokenOrStaleData_ListFallsBackAndCorruptStoreIsRefused()
    {
        Directory.CreateDirectory(ProfileManager.AppDataFolder);
        var path = Path.Combine(ProfileManager.AppDataFolder, "profiles.json");
        File.WriteAllText(path, "{ kaputt");
        Assert.Empty(ProfileManager.Load().Profiles);
        // The unreadable list is not simply dropped; it is kept beside the original as a .bak
        // file.
        Assert.True(File.Exists(path + ".bak"));

        // ein verschwundenes Standardprofil fällt auf das erste zurück, ohne ein neues anzulegen
        var list = new ProfileList { DefaultProfileId = "weg", Profiles = { new MailProfile { Name = "A" } } };
        Assert.Same(list.Profiles[0], ProfileManager.EnsureDefaultProfile(list));
        Assert.Single(list.Profiles);

        var file = Path.Combine(ProfileManager.DataFolder, "kaputt" + SqliteMailStore.FileExtension);
        Directory.CreateDirectory(ProfileManager.DataFolder);
        // 4096 copies of one byte are no valid SQLite file, so InitializeAsync must throw rather
        // than start a fresh store.
        File.WriteAllBytes(file, Enumerable.Repeat((byte)0x5A, 4096).ToArray());
        using var store = new SqliteMailStore(file);
        await Assert.ThrowsAsync<SqliteException>(() => store.InitializeAsync());
    }
}
