using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Storage
{
    /// <summary>
    /// Convenience helpers layered over the raw document store.
    /// </summary>
    public static class MailStoreExtensions
    {
        /// <summary>
        /// One shared options instance is reused so serializer metadata caching applies across
        /// calls; compact output keeps stored blobs small.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            WriteIndented = false
        };

        /// <summary>Reads a JSON-serialised settings blob, falling back to default on missing/invalid data.</summary>
        public static async Task<T> GetSettingAsync<T>(this IMailStore store, string key)
            where T : new()
        {
            var item = await store.GetAsync<SettingItem>(Collections.Settings, key).ConfigureAwait(false);
            // A missing row and an empty Json string are both treated as "never saved".
            if (item == null || string.IsNullOrEmpty(item.Json))
            {
                return new T();
            }

            // Only JsonException is caught; a stored blob that no longer fits T's shape yields
            // defaults instead of failing the caller.
            try
            {
                // Deserialize returns null for the JSON literal "null", so that case also falls
                // back to a fresh default instance.
                return JsonSerializer.Deserialize<T>(item.Json, JsonOptions) ?? new T();
            }
            catch (JsonException)
            {
                return new T();
            }
        }

        /// <summary>Stores a JSON-serialised settings blob under the given key.</summary>
        public static Task SetSettingAsync<T>(this IMailStore store, string key, T value)
        {
            var item = new SettingItem
            {
                Id = key,
                Json = JsonSerializer.Serialize(value, JsonOptions),
                ModifiedUtc = System.DateTime.UtcNow,
            };
            // Upsert replaces any earlier value under the same key, and ModifiedUtc is reset on
            // every save.
            return store.UpsertAsync(Collections.Settings, item);
        }

        /// <summary>Returns all accounts ordered by sort order.</summary>
        public static async Task<List<MailAccount>> GetAccountsAsync(this IMailStore store)
        {
            return await store.QueryAsync<MailAccount>(
                Collections.Accounts,
                StoreQuery.All().OrderByAsc("SortOrder")).ConfigureAwait(false);
        }

        /// <summary>Returns all folders for an account.</summary>
        public static Task<List<FolderItem>> GetFoldersAsync(this IMailStore store, string accountId)
        {
            return store.QueryAsync<FolderItem>(
                Collections.Folders,
                StoreQuery.By("AccountId", accountId));
        }

        /// <summary>Resolves the special folder (if any) of an account.</summary>
        public static async Task<FolderItem> GetSpecialFolderAsync(
            this IMailStore store, string accountId, SpecialFolder special)
        {
            var folders = await store.QueryAsync<FolderItem>(
                Collections.Folders,
                StoreQuery.By("AccountId", accountId).Where("Special", special))
                .ConfigureAwait(false);
            // Shortest mailbox path wins, so a top-level folder beats a nested one with the same
            // special flag. Returns null when the account has no matching folder.
            return folders.OrderBy(f => f.Mailbox.Length).FirstOrDefault();
        }

        /// <summary>Resolves the default folder for a folder kind, preferring the shortest mailbox path, then top-level folders, then sort order.</summary>
        public static async Task<FolderItem> GetDefaultFolderAsync(
            this IMailStore store, string accountId, FolderKind kind)
        {
            var folders = await store.QueryAsync<FolderItem>(
                Collections.Folders,
                StoreQuery.By("AccountId", accountId).Where("Kind", kind))
                .ConfigureAwait(false);
            // Ties on path length go to folders without a parent (0 before 1), then to the lowest
            // SortOrder. An empty result yields null.
            return folders.OrderBy(f => f.Mailbox.Length)
                .ThenBy(f => f.ParentId != null ? 1 : 0)
                .ThenBy(f => f.SortOrder)
                .FirstOrDefault();
        }
    }
}
