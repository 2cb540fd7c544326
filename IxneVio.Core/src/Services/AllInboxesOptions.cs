using WelnoTix.MailClient.IxneVio.Storage;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// The user's "All Inboxes" selection — which mailboxes appear in the
/// combined view. Only two kinds are configurable: a private inbox
/// (<c>mbox:&lt;uuid&gt;</c>) or a shared inbox (<c>si:&lt;id&gt;:INBOX</c>)
/// the user has access to. Everything else shows with its own color,
/// always.
///
/// Stored as its own settings row ("allinboxes-mailboxes") rather than
/// inside <see cref="AppConfig"/>, so it doesn't show up in the regular
/// Settings window, which saves the whole config object on OK and would
/// clobber any changes made from the dialog (and vice versa).
/// </summary>
public sealed class AllInboxesOptions
{
    /// <summary>
    /// This is the settings row key; renaming it orphans previously saved choices.
    /// </summary>
    public const string SettingKey = "allinboxes-mailboxes";

    /// <summary>IDs of the mailboxes the user excluded.</summary>
    public List<string> Excluded { get; set; } = new();

    /// <summary>Per-mailbox color override, keyed by mailbox ID. Empty/
    /// missing falls back to the default.</summary>
    public Dictionary<string, int> Colors { get; set; } = new();

    /// <summary>Per shared-inbox include-checkbox state (checked = show in
    /// All Inboxes). A shared inbox missing from this dictionary defaults
    /// to included.</summary>
    public Dictionary<string, bool> SharedIncluded { get; set; } = new();

    public static Task<AllInboxesOptions> LoadAsync(IMailStore store)
        => store.GetSettingAsync<AllInboxesOptions>(SettingKey);

    public Task SaveAsync(IMailStore store) => store.SetSettingAsync(SettingKey, this);

    public bool SameAs(AllInboxesOptions other)
    {
        // Excluded is compared as a set, so order and duplicates don't matter: ["a","a","b"]
        // equals ["b","a"]. The other list is not null-checked, so a null Excluded throws here.
        if (!Excluded.ToHashSet().SetEquals(other.Excluded)) return false;
        // Matching counts plus every key found in the other dictionary with an equal value means
        // both hold the same pairs, whatever their insertion order.
        if (Colors.Count != other.Colors.Count) return false;
        foreach (var c in Colors)
            if (!other.Colors.TryGetValue(c.Key, out var v) || v != c.Value) return false;
        // An absent shared inbox and one stored as true both show as included, but they still
        // compare as different here.
        if (SharedIncluded.Count != other.SharedIncluded.Count) return false;
        foreach (var c in SharedIncluded)
            if (!other.SharedIncluded.TryGetValue(c.Key, out var v) || v != c.Value) return false;
        return true;
    }
}
