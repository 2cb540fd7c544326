using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>One row of a distribution-list members menu: a group member (its email address and
/// display name).</summary>
public sealed class GroupMemberEntry
{
    public GroupMemberEntry(AddressInfo address) => Info = address;

    public AddressInfo Info { get; }
    /// <summary>
    /// Name and Address read through Info on every access, never copied.
    /// </summary>
    public string Name => Info.Name;
    public string Address => Info.Address;
}
