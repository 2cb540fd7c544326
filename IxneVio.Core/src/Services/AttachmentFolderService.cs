/*
 * Remembers a file-system folder per contact address as records in the store's attachment-folder
 * collection, keyed by AttachmentFolderItem.IdFor. SetAsync deletes the record when the path is
 * blank and otherwise upserts the trimmed address and path with a UTC timestamp. FolderForAsync
 * asks PartnerAsync for the message's other party, tries that address first and then the sender
 * and To recipients, and returns the first remembered folder that still exists on disk.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>The attachment folder remembered per contact (see <see cref="AttachmentFolderItem"/>).</summary>
public sealed class AttachmentFolderService
{
    private readonly ProfileSession _session;

    public AttachmentFolderService(ProfileSession session)
    {
        _session = session;
    }

    private IMailStore Store => _session.Store;

    public async Task<string?> GetAsync(string address)
    {
        // A blank address returns null without reading the store.
        if (string.IsNullOrWhiteSpace(address))
        {
            return null;
        }
        var item = await Store.GetAsync<AttachmentFolderItem>(Collections.AttachmentFolders, AttachmentFolderItem.IdFor(address)).ConfigureAwait(false);
        // A stored record whose path is empty counts as no folder.
        return item is { Path.Length: > 0 } ? item.Path : null;
    }

    public Task SetAsync(string address, string path)
    {
        return string.IsNullOrWhiteSpace(path)
            ? Store.DeleteAsync<AttachmentFolderItem>(Collections.AttachmentFolders, AttachmentFolderItem.IdFor(address))
            : Store.UpsertAsync(
                Collections.AttachmentFolders,
                new AttachmentFolderItem
                {
                    Id = AttachmentFolderItem.IdFor(address),
                    Address = address.Trim(),
                    Path = path.Trim(),
                    ModifiedUtc = DateTime.UtcNow,
                });
    }

    /// <summary>The other party of a message: the sender unless it is an own address, else the first recipient that is not own - else the sender.</summary>
    public async Task<string?> PartnerAsync(MailItem item)
    {
        var accounts = await _session.Accounts.GetSendingAccountsAsync().ConfigureAwait(false);
        var own = ComposeLogic.OwnAddresses(accounts);
        var from = item.FromAddress.Trim();
        // The sender is lowered before the check against the own-address set, and an empty sender
        // is never returned from this branch.
        if (from.Length > 0 && !own.Contains(from.ToLowerInvariant()))
        {
            return from;
        }
        // For a message sent from an own account to alice and bob, this returns alice. If every
        // recipient is own, the trimmed sender is returned, which can be an empty string.
        return item.To.Select(a => a.Address.Trim()).FirstOrDefault(a => a.Length > 0 && !own.Contains(a.ToLowerInvariant()))
            ?? from;
    }

    /// <summary>The remembered folder of the first address of the message (partner first, see <see cref="PartnerAsync"/>) whose folder still exists.</summary>
    public async Task<string?> FolderForAsync(MailItem item)
    {
        // The case-insensitive Distinct drops the repeat when the partner is the sender, so each
        // address is looked up once.
        var addresses = new[] { await PartnerAsync(item).ConfigureAwait(false), item.FromAddress }
            .Concat(item.To.Select(a => a.Address))
            .Where(a => !string.IsNullOrWhiteSpace(a))
            .Distinct(StringComparer.OrdinalIgnoreCase);
        foreach (var address in addresses)
        {
            var path = await GetAsync(address).ConfigureAwait(false);
            // A remembered folder that no longer exists on disk is skipped, and the next address
            // is tried.
            if (path != null && System.IO.Directory.Exists(path))
            {
                return path;
            }
        }
        return null;
    }
}
