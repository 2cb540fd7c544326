/*
 * Turns a profile's settings into a password-encrypted byte file and writes such a file back into
 * another profile. On export, CreatePackageAsync gathers the selected parts into a
 * SettingsPackage, and Encode serializes it to JSON, deflates it and seals it with AES-GCM. On
 * import, Decode reverses those steps, PartsIn narrows the requested parts to what the package
 * really holds, and ImportAsync writes each part into the target store. Import runs in a fixed
 * order: account ID mapping first, then signatures, accounts, categories, templates, rules,
 * salutations and options. Account, signature and folder IDs from the source machine are
 * translated or cleared on the way in.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.IO.Compression;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Sync;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Exports settings from one IxneVio profile and imports them into another; the files
/// also serve as manual backups.
///
/// Transferred: mail accounts (password and refresh tokens included), signatures,
/// templates, categories, rules, salutations, external commands and the server-side
/// options. Local accounts, folders, contacts and mails are never included.
/// Passwords and tokens are stored in the file encrypted with AES-GCM under a user-specified
/// password, so they never appear in it in plain text. On import they are protected again
/// for the target machine.
/// </summary>
public static class SettingsTransfer
{
    /// <summary>Known extension for our settings file.</summary>
    public const string FileExtension = ".dcsettings";
    /// <summary>
    /// File header. It is written first and checked by IsSettingsFile. It is also passed to AES-GCM
    /// as associated data, so a file whose header bytes differ fails authentication.
    /// </summary>
    static readonly byte[] Magic = Encoding.ASCII.GetBytes("DCSET1");
    /// <summary>
    /// PBKDF2 round count and the byte sizes of the header fields. The fixed header after the magic
    /// is 16 + 12 + 16 = 44 bytes, and Encode and Decode both compute their offsets from these
    /// constants.
    /// </summary>
    const int Iterations = 600_000, SaltSize = 16, NonceSize = 12, TagSize = 16;
    /// <summary>
    /// Shared by the package serialization and by Clone; compact output keeps the file small before
    /// compression.
    /// </summary>
    static readonly JsonSerializerOptions Json = new() { WriteIndented = false };
    /// <summary>
    /// Keys of the server-side settings that make up the options part.
    /// </summary>
    static readonly string[] OptionKeys = ["options", "autoreplies", "defaultaccount", "booking" ];

    // ------------------------------------------------------------- Export.
    /// <summary>Creates the package and encodes it as an encrypted transfer file.</summary>
    public static async Task<byte[]> ExportAsync(ProfileSession session, SettingsParts parts,
        string password)
        => Encode(await CreatePackageAsync(session, parts).ConfigureAwait(false), password);

    /// <summary>
    /// Collects the selected parts of a profile's settings: accounts with their credentials,
    /// signatures, templates, categories, rules, salutations, external commands and the
    /// server-side options. Secrets are included decrypted; the package itself is neither
    /// compressed nor encrypted.
    /// </summary>
    public static async Task<SettingsPackage> CreatePackageAsync(ProfileSession session,
        SettingsParts parts)
    {
        var store = session.Store;
        // Records the source machine name and UI language alongside the selected parts, so the
        // target can show where the file came from.
        var package = new SettingsPackage { Parts = parts, Machine = Environment.MachineName, Language = L.Language };

        // Local accounts are filtered out here, so they never reach the package even when the
        // Accounts flag is set.
        var mailAccounts = (await session.Accounts.GetAllAsync().ConfigureAwait(false))
            .Where(a => a.Kind != AccountKind.Local).ToList();
        if (parts.HasFlag(SettingsParts.Accounts))
            foreach (var account in mailAccounts)
                package.Accounts.Add(ToExport(account));

        // A package exported with only Accounts still carries signatures, even though its Parts
        // lacks the Signatures flag. ImportAsync checks for the Accounts flag as well, so those
        // signatures still come across.
        if (parts.HasFlag(SettingsParts.Signatures) || parts.HasFlag(SettingsParts.Accounts))
            // The signatures move along with the accounts even if only those are transferred –
            // otherwise an account's signature reference would dangle on the target machine.
            package.Signatures = await session.Items.GetSignaturesAsync().ConfigureAwait(false);

        if (parts.HasFlag(SettingsParts.Templates))
            package.Templates = await session.Items.GetTemplatesAsync().ConfigureAwait(false);

        if (parts.HasFlag(SettingsParts.Categories))
            package.Categories = await session.Items.GetCategoriesAsync().ConfigureAwait(false);

        // Salutations consist of the salutation collection plus the separate "salutation.own"
        // setting, which is added only when it holds a value.
        if (parts.HasFlag(SettingsParts.Salutations))
        {
            package.Salutations = await store.QueryAsync<SalutationItem>(
                Collections.Salutations, StoreQuery.All()).ConfigureAwait(false);
            await AddSettingAsync(package, store, "salutation.own").ConfigureAwait(false);
        }
        // Each option key is copied as raw JSON. Keys that were never set are skipped, which is
        // why PartsIn checks for at least one of them.
        if (parts.HasFlag(SettingsParts.Options))
            foreach (var key in OptionKeys)
                await AddSettingAsync(package, store, key).ConfigureAwait(false);

        // The Rules part also carries the external commands. They are stored as a serialized
        // string under the "externalcommands" settings key and read back by ImportRulesAsync.
        if (parts.HasFlag(SettingsParts.Rules))
        {
            // The ID of the rule's target folder is not valid on the target machine;
            // it is stored as account ID and folder path. It is remapped when importing,
            // or the rule is disabled if the folder is not there.
            var folders = new Dictionary<string, List<FolderItem>>();
            foreach (var rule in await session.Items.GetRulesAsync().ConfigureAwait(false))
                package.Rules.Add(await ToExportAsync(store, rule, folders).ConfigureAwait(false));

            var commands = await ExternalCommands.LoadAsync(store).ConfigureAwait(false);
            // With no commands configured, the key is left out completely, and ImportRulesAsync
            // then skips the command step.
            if (commands.Count > 0)
                package.Settings["externalcommands"] = ExternalCommands.Export(commands);
        }
        return package;
    }

    /// <summary>Adds the server-side setting, if it has been set.</summary>
    static async Task AddSettingAsync(SettingsPackage package, IMailStore store, string key)
    {
        // A missing setting and one with empty JSON are both treated as unset and add nothing to
        // the package.
        var setting = await store.GetAsync<SettingItem>(Collections.Settings, key).ConfigureAwait(false);
        if (setting is not null && !string.IsNullOrEmpty(setting.Json))
            package.Settings[key] = setting.Json;
    }

    /// <summary>
    /// Builds one export entry. The secrets go into separate plain-text fields, and the cloned
    /// account keeps only portable data.
    /// </summary>
    static ExportAccount ToExport(MailAccount source)
    {
        // The account is cloned through a JSON round trip. Blanking fields below therefore changes
        // only the copy, never the MailAccount object the session returned.
        var account = Clone(source);
        var export = new ExportAccount
        {
            Password = SecretProtector.Unprotect(source.ProtectedPassword),
            SmtpPassword = SecretProtector.Unprotect(source.SmtpProtectedPassword),
            GoogleRefreshToken = SecretProtector.Unprotect(source.GoogleProtectedRefreshToken),
            GoogleClientSecret = SecretProtector.Unprotect(source.GoogleProtectedClientSecret),
            Account = account,
        };
        // The protected forms are only readable on this machine; their plain values already sit in
        // the export fields above.
        account.ProtectedPassword = account.SmtpProtectedPassword = string.Empty;
        account.GoogleProtectedRefreshToken = account.GoogleProtectedClientSecret = string.Empty;
        // Protected on this machine or machine-specific.
        account.HarborProtectedRefreshToken = string.Empty;
        // These IDs belong to this machine's sign-in cache and default folders. ImportAsync keeps
        // the target's own values for an existing account and leaves them empty for a new one.
        account.MsalAccountId = string.Empty;
        account.DefaultCalendarId = account.DefaultContactFolderId = string.Empty;
        // Status of the server, not a setting; the target determines it itself.
        account.LastError = string.Empty;
        // A new account on the target gets NeedsLogin from its own rule in ImportAsync, not from
        // this flag.
        account.NeedsLogin = false;
        return export;
    }

    /// <summary>
    /// Exports a rule with its move target turned into an account ID plus a folder path. A rule
    /// without a move target is returned unchanged.
    /// </summary>
    static async Task<ExportRule> ToExportAsync(IMailStore store, MailRule rule,
        Dictionary<string, List<FolderItem>> folderCache)
    {
        var export = new ExportRule { Rule = Clone(rule) };
        if (string.IsNullOrEmpty(rule.MoveToFolderId))
            return export;
        var folder = await store.GetAsync<FolderItem>(Collections.Folders, rule.MoveToFolderId)
            .ConfigureAwait(false);
        // If the referenced folder no longer exists, the path stays empty. On import such a rule
        // keeps an empty target and stays enabled, because only a non-empty path that cannot be
        // found disables it.
        if (folder is not null)
        {
            var all = await FoldersOfAsync(store, folder.AccountId, folderCache).ConfigureAwait(false);
            export.FolderAccountId = folder.AccountId;
            export.FolderPath = PathOf(folder, all);
        }
        // The folder ID of the source machine does not exist on the target machine.
        export.Rule.MoveToFolderId = string.Empty;
        return export;
    }

    /// <summary>
    /// Memoizes the folders per account in the given dictionary. Export and import each pass their
    /// own dictionary, so a cached list lives only for one operation.
    /// </summary>
    static async Task<List<FolderItem>> FoldersOfAsync(IMailStore store, string accountId,
        Dictionary<string, List<FolderItem>> cache)
    {
        if (!cache.TryGetValue(accountId, out var folders))
            cache[accountId] = folders = await store.GetFoldersAsync(accountId).ConfigureAwait(false);
        return folders;
    }

    /// <summary>
    /// Path of the folder within its account in a stable form: mailbox and folder names
    /// instead of IDs, which differ between machines.
    /// </summary>
    public static string PathOf(FolderItem folder, IReadOnlyCollection<FolderItem> all)
    {
        // Names are collected leaf first and inserted at the front, so the result reads from root
        // to leaf.
        var names = new List<string>();
        var current = folder;
        // The depth limit ends the walk after 50 levels, so a parent chain that loops back on
        // itself cannot run forever. A parent ID with no match in all ends the walk early, as a
        // root would.
        for (var depth = 0; current is not null && depth < 50; depth++)
        {
            names.Insert(0, current.Name);
            var parentId = current.ParentId;
            current = parentId is null ? null : all.FirstOrDefault(f => f.Id == parentId);
        }
        // Example: folder "Sub" whose parent "Inbox" has no parent, in mailbox "Main", gives
        // "main|Inbox/Sub". The mailbox is lower-cased so the comparison on import ignores its
        // case, while folder names must match exactly.
        return folder.Mailbox.ToLowerInvariant() + "|" + string.Join("/", names);
    }

    // --------------------------------------------------------- File format.
    /// <summary>Encodes the package into the file format, encrypted with a user-given password.</summary>
    /// <exception cref="ArgumentException">password is empty.</exception>
    public static byte[] Encode(SettingsPackage package, string password)
    {
        // An empty password is refused before any work is done; Decode has no such check.
        if (string.IsNullOrEmpty(password))
            throw new ArgumentException(L.T("Bitte ein Kennwort für die Datei angeben."), nameof(password));

        var json = JsonSerializer.SerializeToUtf8Bytes(package, Json);
        using var compressedOut = new MemoryStream();
        // leaveOpen is true so the memory stream survives the DeflateStream. Disposing the
        // deflater at the end of this using block writes its final block; reading ToArray before
        // that would return incomplete data.
        using (var deflate = new DeflateStream(compressedOut, CompressionLevel.Optimal, true))
            deflate.Write(json);
        var compressed = compressedOut.ToArray();

        // A fresh random salt and nonce for each file. Two exports with the same password
        // therefore get different keys and never reuse a nonce.
        var salt = RandomNumberGenerator.GetBytes(SaltSize);
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        // GCM adds no padding, so the ciphertext is exactly as long as the compressed data; the
        // 16-byte tag is kept apart.
        var cipher = new byte[compressed.Length];
        var tag = new byte[TagSize];
        using (var aes = new AesGcm(DeriveKey(password, salt), TagSize))
            aes.Encrypt(nonce, compressed, cipher, tag, Magic);
        // The plain JSON and the deflated bytes both hold decrypted secrets. They are overwritten
        // as soon as the ciphertext exists.
        CryptographicOperations.ZeroMemory(compressed);
        CryptographicOperations.ZeroMemory(json);

        // Layout: magic, salt (16), nonce (12), tag (16), ciphertext. Decode reads the fields back
        // at the same offsets.
        var result = new byte[Magic.Length + SaltSize + NonceSize + TagSize + cipher.Length];
        var offset = 0;
        foreach (var part in new[] { Magic, salt, nonce, tag, cipher })
        {
            part.CopyTo(result, offset);
            offset += part.Length;
        }
        return result;
    }

    /// <summary>
    /// Checks by the file header whether the data is one of our settings files.
    /// </summary>
    public static bool IsSettingsFile(byte[] data)
        => data.Length > Magic.Length + SaltSize + NonceSize + TagSize
           && data.AsSpan(0, Magic.Length).SequenceEqual(Magic);

    /// <summary>Decodes the file with the user-given password.</summary>
    /// <exception cref="WrongSettingsPasswordException">Wrong password.</exception>
    public static SettingsPackage Decode(byte[] data, string password)
    {
        // The length check inside IsSettingsFile ensures every slice below lies within the array
        // and that at least one ciphertext byte follows the header.
        if (!IsSettingsFile(data))
            throw new InvalidDataException(L.T("Das ist keine Einstellungsdatei von IxneVio."));

        // Only the salt is copied into an array, because DeriveKey takes a byte[]; nonce, tag and
        // ciphertext stay as views into data.
        var salt = data.AsSpan(Magic.Length, SaltSize).ToArray();
        var nonce = data.AsSpan(Magic.Length + SaltSize, NonceSize);
        var tag = data.AsSpan(Magic.Length + SaltSize + NonceSize, TagSize);
        var cipher = data.AsSpan(Magic.Length + SaltSize + NonceSize + TagSize);

        var compressed = new byte[cipher.Length];
        try
        {
            using var aes = new AesGcm(DeriveKey(password, salt), TagSize);
            // A wrong password and altered file contents both make tag verification fail, so both
            // end up as WrongSettingsPasswordException.
            aes.Decrypt(nonce, cipher, tag, compressed, Magic);
        }
        catch (CryptographicException)
        {
            throw new WrongSettingsPasswordException();
        }

        try
        {
            // Decompression streams straight into the deserializer, so the full JSON text is never
            // built as a separate string.
            using var deflate = new DeflateStream(new MemoryStream(compressed), CompressionMode.Decompress);
            var package = JsonSerializer.Deserialize<SettingsPackage>(deflate, Json)
                ?? throw new InvalidDataException(L.T("Die Einstellungsdatei ist beschädigt."));
            // Only version 1 or lower is accepted; a package from a newer format is rejected with
            // a message asking for an update.
            if (package.Version > 1)
                throw new InvalidDataException(L.T(
                    "Die Einstellungsdatei stammt von einer neueren Version von IxneVio. Bitte aktualisieren Sie das Programm."));
            return package;
        }
        catch (JsonException)
        {
            throw new InvalidDataException(L.T("Die Einstellungsdatei ist beschädigt."));
        }
        finally
        {
            // Runs on success and on every exception, clearing the decrypted buffer that contains
            // the plain secrets.
            CryptographicOperations.ZeroMemory(compressed);
        }
    }

    /// <summary>
    /// PBKDF2 with SHA-256 at the iteration count above gives a 32-byte key, so AES-GCM runs as
    /// AES-256.
    /// </summary>
    static byte[] DeriveKey(string password, byte[] salt)
        => Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, Iterations, HashAlgorithmName.SHA256, 32);

    // -------------------------------------------------------- Contents.
    /// <summary>Parts that actually exist in the package.</summary>
    public static SettingsParts PartsIn(SettingsPackage package)
    {
        // A part counts only if the exporter selected it and it holds data. Example: a package
        // exported with Accounts but no accounts in it reports Accounts as absent.
        var present = SettingsParts.None;
        if (package.Parts.HasFlag(SettingsParts.Accounts) && package.Accounts.Count > 0)
            present |= SettingsParts.Accounts;
        if (package.Parts.HasFlag(SettingsParts.Signatures) && package.Signatures.Count > 0)
            present |= SettingsParts.Signatures;
        if (package.Parts.HasFlag(SettingsParts.Templates) && package.Templates.Count > 0)
            present |= SettingsParts.Templates;
        if (package.Parts.HasFlag(SettingsParts.Rules) && package.Rules.Count > 0)
            present |= SettingsParts.Rules;
        if (package.Parts.HasFlag(SettingsParts.Categories) && package.Categories.Count > 0)
            present |= SettingsParts.Categories;
        // Salutations count as present even with an empty list, as long as the own salutation
        // setting was exported.
        if (package.Parts.HasFlag(SettingsParts.Salutations) && (package.Salutations.Count > 0
            || package.Settings.ContainsKey("salutation.own")))
            present |= SettingsParts.Salutations;
        if (package.Parts.HasFlag(SettingsParts.Options) && OptionKeys.Any(package.Settings.ContainsKey))
            present |= SettingsParts.Options;
        return present;
    }

    // ---------------------------------------------------------------- Import.
    /// <summary>
    /// Stores the settings in the enclosed parts of the package in this profile.
    /// </summary>
    public static async Task<SettingsImportResult> ImportAsync(ProfileSession session,
        SettingsPackage package, SettingsParts parts, bool replaceExisting,
        CancellationToken ct = default)
    {
        var result = new SettingsImportResult();
        var store = session.Store;
        // Requested parts that are missing from the package are dropped here, so every later
        // HasFlag check means the part was both wanted and delivered.
        parts &= PartsIn(package);

        // Maps the source's account IDs to this machine: signatures and rules of the same
        // account should find the same account as on the source machine, even if the ID differs.
        var accountIds = new Dictionary<string, string>();
        // The account mapping is built even when Accounts is not imported, because signatures,
        // rules and options all use it.
        var existingAccounts = await session.Accounts.GetAllAsync().ConfigureAwait(false);
        foreach (var account in package.Accounts)
        {
            // An account is matched by kind and e-mail address, ignoring case; the source ID is
            // not used for matching.
            var existing = existingAccounts.FirstOrDefault(a =>
                a.Kind == account.Account.Kind && string.Equals(
                    a.EmailAddress, account.Account.EmailAddress, StringComparison.OrdinalIgnoreCase));
            // Without a match the source ID is kept, unless an unrelated account here already uses
            // it. Example: source ID "a1" is taken, so a new ID is assigned, and rules and options
            // later follow it through this map.
            accountIds[account.Account.Id] = existing?.Id
                ?? (existingAccounts.Any(a => a.Id == account.Account.Id)
                    ? StoreItem.NewId() : account.Account.Id);
        }

        // Signatures first, so that the accounts' references to them can be remapped.
        var signatureIds = new Dictionary<string, string>();
        // Entered for Accounts alone as well, so that the signatures referenced by imported
        // accounts exist and can be mapped.
        if (parts.HasFlag(SettingsParts.Signatures) || parts.HasFlag(SettingsParts.Accounts))
        {
            var signatures = await session.Items.GetSignaturesAsync().ConfigureAwait(false);
            foreach (var signature in package.Signatures)
            {
                ct.ThrowIfCancellationRequested();
                // A signature is matched by ID first, then by identical name and HTML. It can only
                // differ in content when it was matched by ID.
                var existing = signatures.FirstOrDefault(x => x.Id == signature.Id)
                    ?? signatures.FirstOrDefault(x => x.Name == signature.Name && x.Html == signature.Html);
                if (existing is not null)
                {
                    signatureIds[signature.Id] = existing.Id;
                    // An existing signature is overwritten only when replacing and only when the
                    // Signatures part itself was chosen. Importing accounts alone never changes an
                    // existing signature.
                    if (replaceExisting && parts.HasFlag(SettingsParts.Signatures)
                        && (existing.Name != signature.Name || existing.Html != signature.Html))
                    {
                        existing.Name = signature.Name;
                        existing.Html = signature.Html;
                        existing.ModifiedUtc = DateTime.UtcNow;
                        await session.Items.SaveSignatureAsync(existing).ConfigureAwait(false);
                        result.Signatures++;
                    }
                }
                else if (parts.HasFlag(SettingsParts.Signatures)
                    || package.Accounts.Any(a => UsesSignature(a.Account, signature.Id)))
                {
                    signature.ModifiedUtc = DateTime.UtcNow;
                    await session.Items.SaveSignatureAsync(signature).ConfigureAwait(false);
                    // Added to the local list so later package entries with the same ID or content
                    // find it and are not saved twice.
                    signatures.Add(signature);
                    signatureIds[signature.Id] = signature.Id;
                    result.Signatures++;
                }
            }
        }

        if (parts.HasFlag(SettingsParts.Accounts))
            foreach (var export in package.Accounts)
            {
                ct.ThrowIfCancellationRequested();
                // Every package account has an entry, because the mapping loop above covers all of
                // package.Accounts.
                var targetId = accountIds[export.Account.Id];
                var existing = existingAccounts.FirstOrDefault(a => a.Id == targetId);
                if (existing is not null && !replaceExisting)
                    continue;   // Existing accounts are to remain untouched.

                var account = export.Account;
                // Reuses the deserialized package object directly; the package should not be
                // imported a second time after this.
                account.Id = targetId;
                RemapSignatures(account, signatureIds);
                if (existing is not null)
                {
                    // Keep machine-dependent state.
                    account.MsalAccountId = existing.MsalAccountId;
                    account.DefaultCalendarId = existing.DefaultCalendarId;
                    account.DefaultContactFolderId = existing.DefaultContactFolderId;
                    // The target's sort order is kept, so an updated account stays in its place in
                    // the list.
                    account.SortOrder = existing.SortOrder;
                    // Overwrite credentials only if the package contains them.
                    account.ProtectedPassword = export.Password.Length > 0
                        ? SecretProtector.Protect(export.Password) : existing.ProtectedPassword;
                    account.SmtpProtectedPassword = export.SmtpPassword.Length > 0
                        ? SecretProtector.Protect(export.SmtpPassword) : existing.SmtpProtectedPassword;
                    account.GoogleProtectedRefreshToken = export.GoogleRefreshToken.Length > 0
                        ? SecretProtector.Protect(export.GoogleRefreshToken)
                        : existing.GoogleProtectedRefreshToken;
                    account.GoogleProtectedClientSecret = export.GoogleClientSecret.Length > 0
                        ? SecretProtector.Protect(export.GoogleClientSecret)
                        : existing.GoogleProtectedClientSecret;
                    // This token was cleared on export, so the target's own token is always kept.
                    account.HarborProtectedRefreshToken = existing.HarborProtectedRefreshToken;
                    await session.Accounts.UpdateAsync(account).ConfigureAwait(false);
                    result.AccountsUpdated++;
                }
                else
                {
                    account.ProtectedPassword = SecretProtector.Protect(export.Password);
                    account.SmtpProtectedPassword = SecretProtector.Protect(export.SmtpPassword);
                    account.GoogleProtectedRefreshToken = SecretProtector.Protect(export.GoogleRefreshToken);
                    account.GoogleProtectedClientSecret = SecretProtector.Protect(export.GoogleClientSecret);
                    account.HarborProtectedRefreshToken = string.Empty;
                    // Microsoft 365 accounts and accounts that use HarborAuth carry no usable
                    // token after transfer. They are marked for a new sign-in and counted for the
                    // caller.
                    account.NeedsLogin = account.Kind == AccountKind.Microsoft365 || HarborAuth.UsesHarbor(account);
                    if (account.NeedsLogin)
                        result.NeedLogin++;
                    await session.Accounts.AddAsync(account).ConfigureAwait(false);
                    // Added to the list so a later package entry mapped to the same ID is handled
                    // as an update instead of being added twice.
                    existingAccounts.Add(account);
                    result.AccountsAdded++;
                }
            }

        if (parts.HasFlag(SettingsParts.Categories))
        {
            var categories = await session.Items.GetCategoriesAsync().ConfigureAwait(false);
            foreach (var category in package.Categories)
            {
                // Categories are matched by name only, ignoring case under the current culture;
                // the color is the only field a replace changes.
                var existing = categories.FirstOrDefault(x =>
                    string.Equals(x.Name, category.Name, StringComparison.CurrentCultureIgnoreCase));
                if (existing is not null)
                {
                    // An unchanged color is skipped without counting, so Categories counts only
                    // categories actually saved.
                    if (!replaceExisting || existing.Color == category.Color)
                        continue;
                    existing.Color = category.Color;
                    existing.ModifiedUtc = DateTime.UtcNow;
                    await session.Items.SaveCategoryAsync(existing).ConfigureAwait(false);
                }
                else
                {
                    // A new category keeps its source ID unless that ID is already used here.
                    category.Id = categories.Any(x => x.Id == category.Id) ? StoreItem.NewId() : category.Id;
                    category.ModifiedUtc = DateTime.UtcNow;
                    await session.Items.SaveCategoryAsync(category).ConfigureAwait(false);
                    categories.Add(category);
                }
                result.Categories++;
            }
        }

        if (parts.HasFlag(SettingsParts.Templates))
        {
            var templates = await session.Items.GetTemplatesAsync().ConfigureAwait(false);
            foreach (var template in package.Templates)
            {
                ct.ThrowIfCancellationRequested();
                // A template is matched by ID, then by kind plus name ignoring case. With replace
                // on, the package version overwrites the match under the existing ID.
                var existing = templates.FirstOrDefault(x => x.Id == template.Id)
                    ?? templates.FirstOrDefault(x => x.Kind == template.Kind
                        && string.Equals(x.Name, template.Name, StringComparison.CurrentCultureIgnoreCase));
                if (existing is not null && !replaceExisting)
                    continue;
                if (existing is not null)
                    template.Id = existing.Id;
                template.ModifiedUtc = DateTime.UtcNow;
                await session.Items.SaveTemplateAsync(template).ConfigureAwait(false);
                if (existing is null)
                    templates.Add(template);
                result.Templates++;
            }
        }

        if (parts.HasFlag(SettingsParts.Rules))
            await ImportRulesAsync(session, package, accountIds, replaceExisting, result, ct)
                .ConfigureAwait(false);

        if (parts.HasFlag(SettingsParts.Salutations))
        {
            foreach (var salutation in package.Salutations)
            {
                // Salutations are matched only by ID; one with an unknown ID is always inserted.
                if (await store.GetAsync<SalutationItem>(Collections.Salutations, salutation.Id)
                        .ConfigureAwait(false) is not null && !replaceExisting)
                    continue;
                salutation.ModifiedUtc = DateTime.UtcNow;
                await store.UpsertAsync(Collections.Salutations, salutation).ConfigureAwait(false);
                result.Salutations++;
            }
            // The own salutation is a setting of its own, as in the salutation manager.
            if (package.Settings.TryGetValue("salutation.own", out var own)
                && (replaceExisting || !await HasSettingAsync(store, "salutation.own").ConfigureAwait(false)))
                await SetRawSettingAsync(store, "salutation.own", own).ConfigureAwait(false);
        }

        if (parts.HasFlag(SettingsParts.Options))
        {
            // Only the known option keys are applied; "salutation.own" and "externalcommands" are
            // handled in their own parts.
            foreach (var setting in package.Settings.Where(p => OptionKeys.Contains(p.Key)))
            {
                var (key, json) = setting;
                // Settings such as the default account and the booking link refer to account IDs;
                // they are mapped to the accounts of the target machine where the ID differs.
                foreach (var mapping in accountIds.Where(p => p.Key != p.Value))
                    json = json.Replace(mapping.Key, mapping.Value, StringComparison.Ordinal);
                if (key == "options")
                {
                    // The folder view stays the target machine's own and is not taken over.
                    var options = JsonSerializer.Deserialize<AppOptions>(json, Json) ?? new AppOptions();
                    // Any expanded, collapsed or favorite folder lists in the package are replaced
                    // by empty ones before saving, so the target starts from a fresh folder view.
                    options.ExpandedMailFolders = new();
                    options.CollapsedMailFolders = new();
                    options.FavoriteOrder = new();
                    await options.SaveAsync(store).ConfigureAwait(false);
                    // The running program instance uses the values from the time of its start –
                    // the transferred ones are to take effect without a restart.
                    session.ApplyServerOptions(options);
                }
                else
                {
                    await SetRawSettingAsync(store, key, json).ConfigureAwait(false);
                }
            }
            // Set whenever the Options part was imported, which PartsIn guarantees means at least
            // one option key was present.
            result.OptionsApplied = true;
        }
        return result;
    }

    static async Task ImportRulesAsync(ProfileSession session, SettingsPackage package,
        Dictionary<string, string> accountIds, bool replaceExisting, SettingsImportResult result,
        CancellationToken ct)
    {
        // External commands go in before the rules; a failure while importing them is logged and
        // does not stop the rule import.
        var commandsJson = package.Settings.GetValueOrDefault("externalcommands");
        if (commandsJson is not null)
        {
            try
            {
                var existing = await ExternalCommands.LoadAsync(session.Store).ConfigureAwait(false);
                var add = ExternalCommands.Import(commandsJson)
                    .Where(c => replaceExisting || existing.All(x => x.Id != c.Id)).ToList();
                if (add.Count > 0)
                {
                    ExternalCommands.Merge(existing, add);
                    await ExternalCommands.SaveAsync(session.Store, existing).ConfigureAwait(false);
                }
            }
            catch (InvalidDataException ex)
            {
                Log.Error("Externe Befehle übernehmen", ex);
            }
        }

        // Account and folder references are remapped to this machine.
        var rules = await session.Items.GetRulesAsync().ConfigureAwait(false);
        var folders = new Dictionary<string, List<FolderItem>>();
        foreach (var export in package.Rules)
        {
            ct.ThrowIfCancellationRequested();
            var rule = export.Rule;
            // A rule is matched by ID, then by kind plus name ignoring case; an existing match
            // keeps its ID and its position.
            var existing = rules.FirstOrDefault(x => x.Id == rule.Id)
                ?? rules.FirstOrDefault(x => x.Kind == rule.Kind
                    && string.Equals(x.Name, rule.Name, StringComparison.CurrentCultureIgnoreCase));
            if (existing is not null && !replaceExisting)
                continue;
            if (existing is not null)
            {
                rule.Id = existing.Id;
                rule.SortOrder = existing.SortOrder;
            }
            else
            {
                // A new rule goes after all existing ones. Example: sort orders 0 and 3 give 4,
                // and an empty list gives 0.
                rule.SortOrder = rules.Select(r => r.SortOrder + 1).DefaultIfEmpty().Max();
            }
            // An account reference the map does not know, such as one to an account that was not
            // exported, stays as it is.
            if (rule.AccountId.Length > 0)
                rule.AccountId = accountIds.GetValueOrDefault(rule.AccountId, rule.AccountId);
            // Cleared again so a rule without a path never points at a folder ID from the source
            // machine.
            rule.MoveToFolderId = string.Empty;
            if (export.FolderPath.Length > 0)
            {
                var accountId = accountIds.GetValueOrDefault(export.FolderAccountId, export.FolderAccountId);
                // The target folder is looked up by its path among the account's folders here.
                var all = await FoldersOfAsync(session.Store, accountId, folders).ConfigureAwait(false);
                // Each folder's path is rebuilt with PathOf and compared with the exported path as
                // plain strings, so a renamed or moved folder on the target is not found.
                var folder = all.FirstOrDefault(f => PathOf(f, all) == export.FolderPath);
                if (folder is not null)
                    rule.MoveToFolderId = folder.Id;
                else
                {
                    // Without its target folder the rule cannot work – it is disabled instead.
                    rule.Enabled = false;
                    result.RulesWithoutFolder++;
                }
            }
            rule.ModifiedUtc = DateTime.UtcNow;
            await session.Items.SaveRuleAsync(rule).ConfigureAwait(false);
            // Added to the list so a later package rule with the same name is treated as a match
            // for it.
            if (existing is null)
                rules.Add(rule);
            result.Rules++;
        }
    }

    /// <summary>
    /// Checks the account's own signature IDs and those of each sender signature entry, for new
    /// mails and replies alike.
    /// </summary>
    static bool UsesSignature(MailAccount account, string id)
        => account.SignatureIdNew == id || account.SignatureIdReply == id
           || account.SenderSignatures.Any(s => s.SignatureIdNew == id || s.SignatureIdReply == id);

    /// <summary>
    /// Remaps the account's signature references; references to signatures that were not
    /// imported are cleared.
    /// </summary>
    static void RemapSignatures(MailAccount account, Dictionary<string, string> ids)
    {
        // An empty reference stays empty. A signature that was neither matched nor imported maps
        // to an empty string, so the account ends up with no signature rather than a broken
        // reference.
        string Map(string? id) => string.IsNullOrEmpty(id) ? string.Empty
            : ids.GetValueOrDefault(id, string.Empty);
        account.SignatureIdNew = Map(account.SignatureIdNew);
        account.SignatureIdReply = Map(account.SignatureIdReply);
        foreach (var sender in account.SenderSignatures)
        {
            // A null sender entry means no own choice, so it is left null; mapping it would turn
            // it into an empty string.
            if (sender.SignatureIdNew is not null)
                sender.SignatureIdNew = Map(sender.SignatureIdNew);
            if (sender.SignatureIdReply is not null)
                sender.SignatureIdReply = Map(sender.SignatureIdReply);
        }
    }

    /// <summary>
    /// Existence only: a stored setting with empty JSON still counts as set here, unlike in
    /// AddSettingAsync.
    /// </summary>
    static async Task<bool> HasSettingAsync(IMailStore store, string key)
        => await store.GetAsync<SettingItem>(Collections.Settings, key).ConfigureAwait(false) is not null;

    /// <summary>
    /// Stores the JSON text as it is, under the key as ID, creating or overwriting the setting.
    /// </summary>
    static Task SetRawSettingAsync(IMailStore store, string key, string json)
        => store.UpsertAsync(Collections.Settings, new SettingItem
        {
            Id = key,
            Json = json,
            ModifiedUtc = DateTime.UtcNow,
        });

    /// <summary>
    /// Deep copy through a JSON round trip with the shared options. Only members the serializer
    /// handles are copied.
    /// </summary>
    static T Clone<T>(T value)
        => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, Json), Json)!;
}
