using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient;

/// <summary>
/// Reads the quick parts (snippets) of the IxneVio profile that IxneVio opens by default, for the
/// import in <see cref="SnippetsDialog"/>.
/// </summary>
public static class IxneVioSnippets
{
    /// <summary>Whether an IxneVio profile exists on this computer.</summary>
    public static bool IsAvailable => ProfileManager.Load().Profiles.Count > 0;

    /// <summary>The snippets of the default profile; <paramref name="profileName"/> gets its name.</summary>
    public static List<MailSnippet> Load(out string profileName)
    {
        var list = ProfileManager.Load();
        var profile = list.Profiles.FirstOrDefault(p => p.Id == list.DefaultProfileId)
                      ?? list.Profiles.FirstOrDefault()
                      ?? throw new InvalidOperationException(L.T("Es ist kein IxneVio-Profil eingerichtet."));
        profileName = profile.Name;

        using var store = profile.CreateStore();
        store.InitializeAsync().GetAwaiter().GetResult();
        return store.QueryAsync(Collections.Templates, StoreQuery.By("Kind", TemplateKind.Snippet)).GetAwaiter().GetResult()
            .Select(t => new MailSnippet(t.Name, t.Html))
            .ToList();
    }
}
