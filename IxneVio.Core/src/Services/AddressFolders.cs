/*
 * Keeps a list of address-to-folder pairs, saved and loaded as one setting under the key
 * "addressfolders" through the mail store, and finds the messages in a folder that involve an
 * address. Both lookup and update trim the address and compare it case-insensitively, so " Bob@x "
 * and "bob@x" resolve to the same entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Maps a contact's email address to a mail folder.</summary>
public sealed class AddressFolders
{
    public List<AddressFolderEntry> Entries { get; set; } = new();

    /// <summary>The folder remembered for this address - or null.</summary>
    public string? FolderOf(string address)
        => Entries.FirstOrDefault(e => string.Equals(e.Address, address.Trim(), StringComparison.OrdinalIgnoreCase))?.FolderId;

    public void Set(string address, string folderId)
    {
        address = address.Trim();
        // An existing entry is found the same way FolderOf finds it, so its folder is overwritten
        // instead of a second entry being added for the same address.
        var entry = Entries.FirstOrDefault(e => string.Equals(e.Address, address, StringComparison.OrdinalIgnoreCase));
        if (entry == null)
        {
            Entries.Add(entry = new AddressFolderEntry { Address = address });
        }
        entry.FolderId = folderId;
    }

    public static Task<AddressFolders> LoadAsync(IMailStore store)
        => store.GetSettingAsync<AddressFolders>("addressfolders");

    public Task SaveAsync(IMailStore store) => store.SetSettingAsync("addressfolders", this);

    /// <summary>Every message in the folder to or from this address.</summary>
    public static async Task<List<MailItem>> MessagesWithAsync(ProfileSession session, string folderId, string address)
    {
        address = address.Trim();
        var messages = await session.Mail.GetMessagesAsync(folderId).ConfigureAwait(false);
        // A message counts if the trimmed sender or any trimmed To or Cc address equals the
        // address, ignoring case.
        return messages.Where(m => string.Equals(m.FromAddress.Trim(), address, StringComparison.OrdinalIgnoreCase)
            || m.To.Concat(m.Cc).Any(a => string.Equals(a.Address.Trim(), address, StringComparison.OrdinalIgnoreCase)))
            .ToList();
    }
}

public sealed class AddressFolderEntry
{
    public string Address { get; set; } = string.Empty;
    public string FolderId { get; set; } = string.Empty;
}
