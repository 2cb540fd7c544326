/*
 * Turns mail accounts, their signatures and their "All inboxes" settings into an encrypted text
 * that fits in one or more QR codes, and imports that text into another profile. On the sending
 * side, BuildParts calls CreatePackage, which builds a TransferPackage where signatures are
 * referred to by list index. Encode then compresses it with Deflate and encrypts it with AES-GCM
 * under a key derived from the code, and SplitIntoParts cuts long results into numbered parts. If
 * there are too many parts, BuildParts tries shrunk signatures and then leaves signatures out. On
 * the receiving side, Decode reverses the encryption and checks the package age, and ImportAsync
 * adds what is missing and overwrites differing signatures, accounts and the signature automation
 * only after confirm returns true. ImportAsync first maps each package signature index to a local
 * signature id, and Differences and Fill both read that map, so signatures must be handled before
 * accounts.
 */
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Konten per QR-Code vom PC aufs Handy ("Aufs Handy übertragen").</summary>
/// <remarks>
/// Was drin ist: die Konten (Zugangsdaten samt Passwörtern, Server, Signatur-Zuordnung, Aliase, „Alle Posteingänge“),
/// ggf. die zugeordneten Signaturen (Name + HTML), die Signaturautomatik und die App-Sprache.
///
/// Der Inhalt liegt verschlüsselt im QR-Code (AES-GCM, Schlüssel aus einem sechsstelligen Code per PBKDF2).
/// Gültig 10 Minuten. Zu lange Texte werden auf mehrere QR-Codes verteilt.
///
/// Übernommen wird auf dem Handy, was dort fehlt — gleiche Adresse (Art+Adresse) = vorhanden,
/// gleicher Name+Inhalt Signatur = vorhanden. Vorhandene Konten, Signaturen und die „Automatik“ des Handys
/// werden nur auf Rückfrage und nur, wenn sie anders sind, überschrieben.
/// </remarks>
public static class AccountTransfer
{
    /// <summary>
    /// Besides marking a whole transfer text, the prefix is passed to AES-GCM as associated data in
    /// both Encode and Decode, so a text encrypted under a different prefix fails authentication
    /// and is reported as a wrong code.
    /// </summary>
    public const string Prefix = "DCACC1:";
    public static readonly TimeSpan Validity = TimeSpan.FromMinutes(10);

    /// <summary>Bis zu dieser Länge genügt ein einzelner QR-Code; darüber wird geteilt (<see cref="SplitIntoParts"/>).</summary>
    public const int MaxLength = 1600;

    /// <summary>Signatur, die ausgelassen wird: auf dem Handy ist schon eine mit gleichem Namen und Inhalt da.</summary>
    public const int Omitted = -2;

    /// <summary>
    /// A part has the form prefix, id, ":", "i/n", ":" and then up to PartLength characters of the
    /// full text; MaxParts is the part count BuildParts tries to stay within.
    /// </summary>
    public const string PartPrefix = "DCACCP:";
    public const int PartLength = 900;
    public const int MaxParts = 60;

    /// <summary>
    /// Never writes every property, including null and default values, so the JSON string
    /// comparisons in Differences see every field on both sides.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { DefaultIgnoreCondition = JsonIgnoreCondition.Never };
    private const int Iterations = 600_000;          // OWASP-Empfehlung für PBKDF2-SHA256 (2023): 600 000
    /// <summary>
    /// Byte sizes of the header that Encode writes before the ciphertext, in the order salt, nonce,
    /// tag; Decode slices the blob with the same sizes, so both must change together.
    /// </summary>
    private const int SaltSize = 16;
    private const int NonceSize = 12;
    private const int TagSize = 16;

    /// <summary>Sechsstelliger Zufallscode, aus dem der Schlüssel abgeleitet wird.</summary>
    public static string NewCode() => RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");

    /// <summary>
    /// A null text gives null == true, which is false; part texts start with PartPrefix instead and
    /// also return false here.
    /// </summary>
    public static bool IsTransferText(string? text) =>
        text?.StartsWith(Prefix, StringComparison.Ordinal) == true;

    /// <summary>Was der PC mitgibt. <paramref name="omitted"/> = Signaturen, die nicht übertragen werden (auf
    /// dem Handy gibt es schon eine gleichnamige mit demselben Inhalt).</summary>
    public static TransferPackage CreatePackage(IEnumerable<MailAccount> accounts, IEnumerable<SignatureItem> signatures,
        bool withSignatures, bool? autoSignature = null, ISet<string>? omitted = null, MailFolderTree? tree = null)
    {
        // The automation setting is only sent together with signatures; null tells ImportAsync to
        // leave the phone's setting alone.
        var package = new TransferPackage { WithSignatures = withSignatures, AutoSignature = withSignatures ? autoSignature : null, Language = L.Language };
        // ToDictionary throws if two signatures share an Id.
        var byId = signatures.ToDictionary(s => s.Id);
        var index = new Dictionary<string, int>();
        int MapSignature(string id)
        {
            // Returns -1 for no signature (signatures off, empty id, or an id not in the list),
            // Omitted (-2) for a signature left out on purpose, or else its index in
            // package.Signatures. A signature is added on first use only, so each appears once: if
            // account A uses s1 for new mail and s2 for replies and account B uses s1, then s1
            // gets 0, s2 gets 1 and B's new-mail signature is 0 too.
            if (!withSignatures || string.IsNullOrEmpty(id) || !byId.TryGetValue(id, out var s)) return -1;
            if (omitted?.Contains(id) == true) return Omitted;
            if (!index.TryGetValue(id, out var i))
            {
                i = package.Signatures.Count;
                package.Signatures.Add(new TransferSignature { Name = s.Name, Html = s.Html });
                index[id] = i;
            }
            return i;
        }

        // Local accounts are never sent; the others are sent with their passwords decrypted.
        foreach (var a in accounts.Where(a => a.Kind != AccountKind.Local))
        {
            var t = ToTransfer(a, MapSignature, withPasswords: true);
            // Gelesen aus dem Profil: ohne den Baum bleibt es auf dem Handy bei der Vorgabe für das Konto.
            if (tree is not null)
                t.AllInboxes = AllInboxesOf(tree, a);
            package.Accounts.Add(t);
        }
        // Danach alle übrigen, sonst fehlen Signaturen ohne jedes Konto.
        foreach (var s in byId.Values.OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            // Signatures already indexed through an account keep their number, and omitted ones
            // are still not added, so only unused signatures are appended here, sorted by name.
            MapSignature(s.Id);
        }
        return package;
    }

    /// <summary>Was der PC von einem Konto mitgibt: der Schalter und die Einzelpostfächer in „Alle Posteingänge“.</summary>
    public static TransferAllInboxes AllInboxesOf(MailFolderTree tree, MailAccount account)
    {
        // If the tree has no target for the account, OwnExcluded and OwnColor keep their default
        // values.
        TransferAllInboxes t = new();
        var target = tree.AllInboxesTargetOf(null, account);
        if (target is not null)
        {
            t.OwnExcluded = !tree.IsInAllInboxes(target);
            t.OwnColor = tree.AllInboxesColor(target);
        }
        // Only inbox folders of this account with a mailbox name count; names are trimmed and
        // lowercased, and when two folders give the same name, the first one's values are kept.
        foreach (var f in tree.Folders.Where(f => f.AccountId == account.Id && f.Special == SpecialFolder.Inbox && f.Mailbox.Length > 0))
        {
            var mailbox = f.Mailbox.Trim().ToLowerInvariant();
            if (t.Mailboxes.Any(m => m.Mailbox == mailbox)) continue;
            t.Mailboxes.Add(new TransferMailboxOption
            {
                Mailbox = mailbox,
                Included = tree.IsInAllInboxes(f),
                Color = tree.AllInboxesColor(f),
            });
        }
        // Alphabetisch fester Platz, unabhängig von der Reihenfolge am PC und am Handy.
        t.Mailboxes = t.Mailboxes.OrderBy(m => m.Mailbox, StringComparer.Ordinal).ToList();
        return t;
    }

    /// <summary>
    /// Reads the same information as the public overload, but from the phone's stored options
    /// instead of a folder tree, so Differences can compare both sides in one shape.
    /// </summary>
    private static TransferAllInboxes AllInboxesOf(AllInboxesOptions options, string accountId)
    {
        var own = MailFolderTree.OwnMailboxKey(accountId);
        // The shared key built with an empty mailbox name serves as the prefix of this account's
        // shared mailbox keys, and the mailbox name is whatever follows it in a key.
        var prefix = MailFolderTree.SharedMailboxKey(accountId, string.Empty);
        TransferAllInboxes t = new()
        {
            OwnExcluded = options.Excluded.Contains(own),
            OwnColor = options.Colors.GetValueOrDefault(own),
        };
        // Keys come from both dictionaries, without duplicates, so a mailbox that only has a color
        // still appears; its Included then falls back to false.
        foreach (var key in options.SharedIncluded.Keys.Concat(options.Colors.Keys)
            .Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).Distinct())
        {
            t.Mailboxes.Add(new TransferMailboxOption
            {
                Mailbox = key[prefix.Length..],
                Included = options.SharedIncluded.GetValueOrDefault(key),
                Color = options.Colors.GetValueOrDefault(key),
            });
        }
        return t;
    }

    /// <summary>Nur die Postfächer mit Abweichung vom Standard, in fester Reihenfolge — zum Vergleichen.</summary>
    private static TransferAllInboxes Effective(TransferAllInboxes a) => new()
    {
        OwnExcluded = a.OwnExcluded,
        OwnColor = a.OwnColor,
        Mailboxes = a.Mailboxes.Where(m => m.Included || m.Color != 0).OrderBy(m => m.Mailbox, StringComparer.Ordinal).ToList(),
    };

    /// <summary>Schreibt die Merkmale eines Kontos in das Profil des Handys.</summary>
    public static void ApplyAllInboxes(AllInboxesOptions options, string accountId, TransferAllInboxes t)
    {
        // The account's own entries are always removed first and only re-added when set, so the
        // package's values replace the phone's values, including a switch back to the default.
        var own = MailFolderTree.OwnMailboxKey(accountId);
        options.Excluded.Remove(own);
        if (t.OwnExcluded) options.Excluded.Add(own);
        options.Colors.Remove(own);
        if (t.OwnColor != 0) options.Colors[own] = t.OwnColor;
        // Mailboxes with an empty name are skipped. Shared mailboxes that are not in t keep their
        // existing entries, because nothing here removes them.
        foreach (var m in t.Mailboxes.Where(m => m.Mailbox.Length > 0))
        {
            var key = MailFolderTree.SharedMailboxKey(accountId, m.Mailbox);
            options.SharedIncluded[key] = m.Included;
            options.Colors.Remove(key);
            if (m.Color != 0) options.Colors[key] = m.Color; // 0 = Vorgabe = den Eintrag weglassen
        }
    }

    /// <summary>
    /// Microsoft 365 accounts never carry passwords, and the SMTP password is also left empty when
    /// SMTP uses the incoming credentials. Empty passwords are what Fill reads as keep the stored
    /// one. Sender entries keep null when no id is set, so null (not set) stays distinct from -1
    /// (no signature).
    /// </summary>
    private static TransferAccount ToTransfer(MailAccount a, Func<string, int> signature, bool withPasswords) => new()
    {
        Kind = a.Kind,
        Name = a.Name,
        SenderName = a.SenderName,
        EmailAddress = a.EmailAddress,
        ReplyTo = a.ReplyTo,
        Enabled = a.Enabled,
        IncomingHost = a.IncomingHost,
        IncomingPort = a.IncomingPort,
        IncomingSecurity = a.IncomingSecurity,
        UserName = a.UserName,
        Password = !withPasswords || a.Kind == AccountKind.Microsoft365 ? string.Empty : SecretProtector.Unprotect(a.ProtectedPassword),
        SmtpHost = a.SmtpHost,
        SmtpPort = a.SmtpPort,
        SmtpSecurity = a.SmtpSecurity,
        SmtpRequiresAuthentication = a.SmtpRequiresAuthentication,
        SmtpUseIncomingCredentials = a.SmtpUseIncomingCredentials,
        SmtpUserName = a.SmtpUserName,
        SmtpPassword = !withPasswords || a.Kind == AccountKind.Microsoft365 || a.SmtpUseIncomingCredentials
            ? string.Empty : SecretProtector.Unprotect(a.SmtpProtectedPassword),
        TenantId = a.TenantId,
        ClientId = a.ClientId,
        LoginName = a.LoginName,
        SharedMailboxes = a.SharedMailboxes.ToList(),
        DiscoveredMailboxes = a.DiscoveredMailboxes.ToList(),
        SharedTypeMailboxes = a.SharedTypeMailboxes.ToList(),
        SyncIntervalMinutes = a.SyncIntervalMinutes,
        QuickPollSeconds = a.QuickPollSeconds,
        OfflineDays = a.OfflineDays,
        OfflineMonths = a.OfflineMonths,
        LeaveOnServer = a.LeaveOnServer,
        RemoveFromServerDays = a.RemoveFromServerDays,
        SaveSentOnServer = a.SaveSentOnServer,
        UseIdle = a.UseIdle,
        SyncJunk = a.SyncJunk,
        AcceptAllCertificates = a.AcceptAllCertificates,
        SignatureNew = signature(a.SignatureIdNew),
        SignatureReply = signature(a.SignatureIdReply),
        Aliases = a.Aliases.ToList(),
        ShowAliasInList = a.ShowAliasInList,
        SenderSignatures = a.SenderSignatures.Select(e => new TransferSenderSignature
        {
            Address = e.Address,
            SignatureNew = e.SignatureIdNew is null ? null : signature(e.SignatureIdNew),
            SignatureReply = e.SignatureIdReply is null ? null : signature(e.SignatureIdReply),
        }).ToList(),
    };

    /// <summary>
    /// Each call draws a fresh salt and nonce, so encoding the same package with the same code
    /// twice gives different texts.
    /// </summary>
    public static string Encode(TransferPackage package, string code)
    {
        var plain = JsonSerializer.SerializeToUtf8Bytes(package, Json);
        using var compressed = new MemoryStream();
        // The inner using block disposes the DeflateStream before ToArray, which writes its last
        // compressed block; leaveOpen keeps the MemoryStream usable for reading afterwards.
        using (var deflate = new DeflateStream(compressed, CompressionLevel.SmallestSize, leaveOpen: true))
        {
            deflate.Write(plain);
        }
        var data = compressed.ToArray();
        var salt = RandomNumberGenerator.GetBytes(SaltSize);
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        var cipher = new byte[data.Length];
        var tag = new byte[TagSize];
        using (var aes = new AesGcm(DeriveKey(code, salt), TagSize))
        {
            aes.Encrypt(nonce, data, cipher, tag, Encoding.ASCII.GetBytes(Prefix));
        }
        CryptographicOperations.ZeroMemory(data);
        // Layout: 16-byte salt, 12-byte nonce, 16-byte tag, then the ciphertext, which is as long
        // as the compressed data. Example: 1,000 compressed bytes give a 1,044-byte blob, 1,392
        // Base64 characters, and 1,399 characters with the prefix, which still fits one code under
        // MaxLength.
        var blob = new byte[SaltSize + NonceSize + TagSize + cipher.Length];
        salt.CopyTo(blob, 0);
        nonce.CopyTo(blob, SaltSize);
        tag.CopyTo(blob, SaltSize + NonceSize);
        cipher.CopyTo(blob, SaltSize + NonceSize + TagSize);
        return Prefix + Convert.ToBase64String(blob);
    }

    /// <exception cref="WrongTransferCodeException">Falscher Code.</exception>
    /// <exception cref="InvalidDataException">Nicht lesbar / abgelaufen.</exception>
    public static TransferPackage Decode(string text, string code)
    {
        // Format problems (wrong prefix, bad Base64, a blob no longer than the header) raise
        // InvalidDataException. An authentication failure, whether from a wrong code or from
        // changed data, raises WrongTransferCodeException.
        if (!IsTransferText(text)) throw new InvalidDataException(L.T("Dieser QR-Code stammt nicht aus IxneVio („Aufs Handy übertragen“)."));
        byte[] blob;
        try { blob = Convert.FromBase64String(text[Prefix.Length..]); }
        catch (FormatException) { throw new InvalidDataException(L.T("Der QR-Code ist beschädigt. Bitte erneut scannen.")); }
        // A blob of exactly 44 bytes, which would hold an empty ciphertext, is also rejected.
        if (blob.Length <= SaltSize + NonceSize + TagSize) throw new InvalidDataException(L.T("Der QR-Code ist beschädigt. Bitte erneut scannen."));
        var salt = blob.AsSpan(0, SaltSize);
        var nonce = blob.AsSpan(SaltSize, NonceSize);
        var tag = blob.AsSpan(SaltSize + NonceSize, TagSize);
        var cipher = blob.AsSpan(SaltSize + NonceSize + TagSize);
        byte[] data = new byte[cipher.Length];
        try
        {
            // Only this side trims the code, so spaces typed around the code on the receiving side
            // do not matter.
            using var aes = new AesGcm(DeriveKey(code.Trim(), salt.ToArray()), TagSize);
            aes.Decrypt(nonce, cipher, tag, data, Encoding.ASCII.GetBytes(Prefix));
        }
        catch (CryptographicException)
        {
            throw new WrongTransferCodeException();
        }
        // The plaintext is JSON compressed with Deflate, the reverse of Encode.
        using var inflate = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress);
        var package = JsonSerializer.Deserialize<TransferPackage>(inflate, Json)
            ?? throw new InvalidDataException(L.T("Der QR-Code enthält keine Konten."));
        CryptographicOperations.ZeroMemory(data);
        // CreatedUtc comes from inside the encrypted package. A package is accepted from 5 minutes
        // in the future up to Validity plus 2 minutes (12 minutes) in the past: created 11 minutes
        // ago passes, while 13 minutes ago is rejected.
        var age = DateTime.UtcNow - package.CreatedUtc;
        if (age > Validity + TimeSpan.FromMinutes(2) || age < TimeSpan.FromMinutes(-5))
            throw new InvalidDataException(L.T("Dieser QR-Code ist abgelaufen. Bitte am PC einen neuen Code erzeugen."));
        return package;
    }

    /// <summary>
    /// PBKDF2 with SHA-256 and the given iteration count gives a 32-byte key, which makes AesGcm
    /// use AES-256. The same code and salt always give the same key, which is why the salt travels
    /// in the blob.
    /// </summary>
    private static byte[] DeriveKey(string key, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(key), salt, Iterations, HashAlgorithmName.SHA256, 256 / 8);

    /// <summary>Übernimmt, was auf dem Handy fehlt. Beim Aktualisieren nur auf Rückfrage (confirm).</summary>
    public static async Task<TransferResult> ImportAsync(ProfileSession session, TransferPackage package,
        Func<MailAccount, Task>? beforeAdd = null, Func<string, string, Task<bool>>? confirm = null)
    {
        // Phone accounts, All-inboxes options and signatures are each loaded once; the lists are
        // updated in memory as items are added, so later package entries see them.
        var existing = await session.Accounts.GetAllAsync().ConfigureAwait(false);
        var allInboxes = await AllInboxesOptions.LoadAsync(session.Store).ConfigureAwait(false);
        bool allInboxesChanged = false;
        var signatures = await session.Items.GetSignaturesAsync().ConfigureAwait(false);
        // Maps each package signature index to the local signature id that accounts will point to.
        var signatureIds = new Dictionary<int, string>();
        int signaturesAdded = 0, signaturesUpdated = 0;
        for (int i = 0; i < package.Signatures.Count; i++)
        {
            var s = package.Signatures[i];
            // Gleicher Name und Inhalt = vorhanden; gleicher Name mit anderem Inhalt wird nur auf Rückfrage ersetzt.
            var match = signatures.FirstOrDefault(x => x.Name == s.Name && x.Html == s.Html);
            if (match is null)
            {
                var sameName = signatures.FirstOrDefault(x => string.Equals(x.Name, s.Name, StringComparison.CurrentCultureIgnoreCase));
                if (sameName is null)
                {
                    match = new SignatureItem { Name = s.Name, Html = s.Html };
                    await session.Items.SaveSignatureAsync(match).ConfigureAwait(false);
                    // The new signature is added to the list, so a later package signature with
                    // the same name and content matches it instead of being saved twice.
                    signatures.Add(match);
                    signaturesAdded++;
                }
                else
                {
                    if (confirm is not null && await confirm(L.T("Signatur ändern"), L.T("Die Signatur „{0}“ gibt es auf dem Handy schon, mit anderem Inhalt. Durch die vom PC ersetzen?", sameName.Name)).ConfigureAwait(false))
                    {
                        sameName.Name = s.Name;
                        sameName.Html = s.Html;
                        sameName.ModifiedUtc = DateTime.UtcNow;
                        await session.Items.SaveSignatureAsync(sameName).ConfigureAwait(false);
                        signaturesUpdated++;
                    }
                    // Whether the user agrees or not, the index points to the phone's signature of
                    // that name, so accounts are linked to it either way.
                    match = sameName;
                }
            }
            signatureIds[i] = match.Id;
        }

        bool autoSignatureChanged = false;
        // The automation is only changed when the package carries a value, that value differs from
        // the phone's, and confirm exists and returns true.
        if (package.AutoSignature is { } auto)
        {
            var options = await AppOptions.LoadAsync(session.Store).ConfigureAwait(false);
            if (options.AutoSignature != auto && confirm is not null &&
                await confirm(L.T("Signaturautomatik"), auto
                    ? L.T("Am PC ist die Signaturautomatik eingeschaltet (Antworten an jemanden, dem noch nie geschrieben wurde, bekommen die Signatur für neue Nachrichten). Auf dem Handy auch einschalten?")
                    : L.T("Am PC ist die Signaturautomatik ausgeschaltet (Antworten bekommen immer die Signatur für Antworten). Auf dem Handy auch ausschalten?")).ConfigureAwait(false))
            {
                options.AutoSignature = auto;
                await options.SaveAsync(session.Store).ConfigureAwait(false);
                autoSignatureChanged = true;
            }
        }

        var added = new List<MailAccount>();
        var updated = new List<MailAccount>();
        var skipped = new List<string>();
        foreach (var t in package.Accounts)
        {
            // An account counts as present when Kind matches and the e-mail address matches
            // ignoring case.
            var current = existing.FirstOrDefault(a => a.Kind == t.Kind && string.Equals(a.EmailAddress, t.EmailAddress, StringComparison.OrdinalIgnoreCase));
            if (current is not null)
            {
                // Without differences, without a confirm callback, or when the user declines, the
                // account is left as it is and listed as skipped.
                var (settings, signature) = Differences(current, t, signatureIds, package.WithSignatures, allInboxes);
                var what = (settings, signature) switch
                {
                    (true, true) => L.T("Einstellungen und Standardsignaturen"),
                    (true, _) => L.T("Einstellungen"),
                    _ => L.T("Standardsignaturen"),
                };
                if (!(settings || signature) || confirm is null ||
                    !await confirm(L.T("Konto aktualisieren"), L.T("„{0}“ gibt es auf dem Handy schon, am PC sind die {1} anders. Vom PC übernehmen?", current.DisplayName, what)).ConfigureAwait(false))
                {
                    skipped.Add(t.EmailAddress);
                    continue;
                }
                // For existing accounts the package's WithSignatures decides whether signature
                // assignments are touched; new accounts always get them, and -1 indices become
                // empty ids.
                Fill(current, t, signatureIds, package.WithSignatures);
                if (t.AllInboxes is not null)
                {
                    ApplyAllInboxes(allInboxes, current.Id, t.AllInboxes);
                    allInboxesChanged = true;
                }
                current.ModifiedUtc = DateTime.UtcNow;
                await session.Accounts.UpdateAsync(current).ConfigureAwait(false);
                updated.Add(current);
            }
            else
            {
                var account = new MailAccount();
                Fill(account, t, signatureIds, true);
                if (t.AllInboxes is not null)
                {
                    ApplyAllInboxes(allInboxes, account.Id, t.AllInboxes);
                    allInboxesChanged = true;
                }
                // beforeAdd sees the filled account with its All-inboxes entries already applied,
                // before it is stored.
                if (beforeAdd is not null)
                    await beforeAdd(account).ConfigureAwait(false);
                await session.Accounts.AddAsync(account).ConfigureAwait(false);
                // Adding the new account to the list makes a later package entry with the same
                // kind and address take the update path.
                existing.Add(account);
                added.Add(account);
            }
        }
        // The options are saved once at the end, and only if at least one account applied
        // All-inboxes values.
        if (allInboxesChanged)
            await allInboxes.SaveAsync(session.Store).ConfigureAwait(false);
        return new TransferResult(added, skipped, updated, signaturesAdded, signaturesUpdated, autoSignatureChanged);
    }

    /// <summary>Was am PC anders ist als auf dem Handy: Einstellungen (samt Passwörtern) und Signaturzuordnungen getrennt.</summary>
    private static (bool Settings, bool Signatures) Differences(MailAccount current, TransferAccount incoming,
        Dictionary<int, string> signatureIds, bool withSignatures, AllInboxesOptions allInboxes)
    {
        // Signatur-Id auf dem Handy → Nummer im Paket (bei mehreren Nummern die erste).
        var indexOf = signatureIds
            .GroupBy(p => p.Value)
            .ToDictionary(g => g.Key, g => g.First().Key);
        // On the phone side, a signature id that no package index maps to becomes Omitted, and an
        // empty id becomes -1.
        int LookUpIndex(string id) => string.IsNullOrEmpty(id) ? -1 : indexOf.GetValueOrDefault(id, Omitted);
        // An incoming Omitted takes the phone's value, so it never counts as a difference; an
        // index without a local id becomes -1. Example: the phone uses id X, which index 3 maps
        // to, and the PC sends 3, so both sides read 3 and match.
        int ResolveSignature(int i, int phone) => i switch { Omitted => phone, _ when !signatureIds.ContainsKey(i) => -1, _ => i };
        var currentAccount = ToTransfer(current, LookUpIndex, withPasswords: false);
        // Tiefe Kopie über JSON: das übergebene Konto bleibt unverändert.
        var incomingAccount = JsonSerializer.Deserialize<TransferAccount>(JsonSerializer.Serialize(incoming, Json), Json)!;
        // The phone-side copy never carries passwords, so they are cleared here and compared
        // separately below, using the original incoming values.
        incomingAccount.Password = incomingAccount.SmtpPassword = string.Empty;
        // Ein leerer Anmeldename vom PC lässt den auf dem Handy stehen (wie in Fill).
        if (incomingAccount.LoginName.Length == 0)
            incomingAccount.LoginName = currentAccount.LoginName;
        // Gefundene Postfächer werden zusammengeführt (wie in Fill).
        incomingAccount.DiscoveredMailboxes = MergeMailboxes(currentAccount.DiscoveredMailboxes, incomingAccount.DiscoveredMailboxes);
        // The same merge Fill would do is applied here, so mailboxes that only the phone knows do
        // not count as a difference.
        incomingAccount.SharedTypeMailboxes = MergeMailboxes(currentAccount.SharedTypeMailboxes, incomingAccount.SharedTypeMailboxes);
        // Only mailboxes that differ from the default are compared, in a fixed order; if the PC
        // sent no All-inboxes data, the phone's data stands in, so that part counts as equal.
        var currentAllInboxes = Effective(AllInboxesOf(allInboxes, current.Id));
        incomingAccount.AllInboxes = incomingAccount.AllInboxes is null ? currentAllInboxes : Effective(incomingAccount.AllInboxes);
        currentAccount.AllInboxes = currentAllInboxes;
        // Merging with an empty list trims, lowercases, drops entries without "@" and sorts the
        // phone's lists, giving them the same form as the merged incoming lists.
        currentAccount.DiscoveredMailboxes = MergeMailboxes(currentAccount.DiscoveredMailboxes, []);
        currentAccount.SharedTypeMailboxes = MergeMailboxes(currentAccount.SharedTypeMailboxes, []);
        // Ausgelassene Signaturen bleiben wie auf dem Handy, unbekannte Nummern gelten als keine Signatur.
        incomingAccount.SignatureNew = ResolveSignature(incomingAccount.SignatureNew, currentAccount.SignatureNew);
        incomingAccount.SignatureReply = ResolveSignature(incomingAccount.SignatureReply, currentAccount.SignatureReply);
        foreach (var incomingSender in incomingAccount.SenderSignatures)
        {
            var currentSender = currentAccount.SenderSignatures.FirstOrDefault(x => string.Equals(x.Address, incomingSender.Address, StringComparison.OrdinalIgnoreCase));
            // A null entry stays null, Omitted takes the phone's value for the same address (null
            // if the phone has no such address), and any other index falls back to -1 when it is
            // unknown.
            incomingSender.SignatureNew = incomingSender.SignatureNew switch { null => null, Omitted => currentSender?.SignatureNew, int value => ResolveSignature(value, -1) };
            incomingSender.SignatureReply = incomingSender.SignatureReply switch { null => null, Omitted => currentSender?.SignatureReply, int value => ResolveSignature(value, -1) };
        }
        // A password counts as changed only if the PC sent a non-empty one that differs from the
        // phone's decrypted password.
        bool passwords = (incoming.Password.Length > 0 && incoming.Password != SecretProtector.Unprotect(current.ProtectedPassword)) ||
            (incoming.SmtpPassword.Length > 0 && incoming.SmtpPassword != SecretProtector.Unprotect(current.SmtpProtectedPassword));
        // Signature assignments are compared on their own, and only when signatures were sent;
        // then they are cleared on both sides, so the settings comparison below ignores them.
        bool signatures = withSignatures && JsonSerializer.Serialize(SignaturePart(currentAccount), Json) != JsonSerializer.Serialize(SignaturePart(incomingAccount), Json);
        (currentAccount.SignatureNew, currentAccount.SignatureReply) = (0, 0);
        (incomingAccount.SignatureNew, incomingAccount.SignatureReply) = (0, 0);
        currentAccount.SenderSignatures = incomingAccount.SenderSignatures = new();
        // Settings differ if a password changed or if any remaining field gives different JSON.
        return (passwords || JsonSerializer.Serialize(currentAccount, Json) != JsonSerializer.Serialize(incomingAccount, Json), signatures);
    }

    private static List<string> MergeMailboxes(IEnumerable<string> current, IEnumerable<string> incoming) =>
        current.Concat(incoming)
            .Select(m => m.Trim().ToLowerInvariant())
            .Where(m => m.Contains('@'))
            .Distinct(StringComparer.Ordinal)
            .OrderBy(m => m, StringComparer.Ordinal)
            .ToList();

    /// <summary>
    /// Sender entries are sorted by address and lowercased, so order and case alone do not make the
    /// signatures look different.
    /// </summary>
    private static object SignaturePart(TransferAccount t) =>
        new { t.SignatureNew, t.SignatureReply, SenderSignatures = t.SenderSignatures.OrderBy(e => e.Address, StringComparer.OrdinalIgnoreCase).Select(e => new { Address = e.Address.ToLowerInvariant(), e.SignatureNew, e.SignatureReply }).ToList() };

    /// <summary>
    /// All settings are overwritten from t. Passwords and the login name are only set when
    /// non-empty, so the empty values ToTransfer sends for Microsoft 365 accounts keep what the
    /// phone has stored.
    /// </summary>
    private static void Fill(MailAccount account, TransferAccount t, Dictionary<int, string> signatureIds, bool withSignatures)
    {
        account.Kind = t.Kind;
        account.Name = t.Name;
        account.SenderName = t.SenderName;
        account.EmailAddress = t.EmailAddress;
        account.ReplyTo = t.ReplyTo;
        account.Enabled = t.Enabled;
        account.IncomingHost = t.IncomingHost;
        account.IncomingPort = t.IncomingPort;
        account.IncomingSecurity = t.IncomingSecurity;
        account.UserName = t.UserName;
        if (t.Password.Length > 0) account.ProtectedPassword = SecretProtector.Protect(t.Password);
        account.SmtpHost = t.SmtpHost;
        account.SmtpPort = t.SmtpPort;
        account.SmtpSecurity = t.SmtpSecurity;
        account.SmtpRequiresAuthentication = t.SmtpRequiresAuthentication;
        account.SmtpUseIncomingCredentials = t.SmtpUseIncomingCredentials;
        account.SmtpUserName = t.SmtpUserName;
        if (t.SmtpPassword.Length > 0) account.SmtpProtectedPassword = SecretProtector.Protect(t.SmtpPassword);
        account.TenantId = t.TenantId;
        account.ClientId = t.ClientId;
        if (t.LoginName.Length > 0) account.LoginName = t.LoginName;
        account.SharedMailboxes = t.SharedMailboxes.ToList();
        // Found mailboxes are merged with the phone's, while SharedMailboxes is replaced outright.
        account.DiscoveredMailboxes = MergeMailboxes(account.DiscoveredMailboxes, t.DiscoveredMailboxes);
        account.SharedTypeMailboxes = MergeMailboxes(account.SharedTypeMailboxes, t.SharedTypeMailboxes);
        account.SyncIntervalMinutes = t.SyncIntervalMinutes;
        account.QuickPollSeconds = t.QuickPollSeconds;
        account.OfflineDays = t.OfflineDays;
        account.OfflineMonths = t.OfflineMonths;
        account.LeaveOnServer = t.LeaveOnServer;
        account.RemoveFromServerDays = t.RemoveFromServerDays;
        account.SaveSentOnServer = t.SaveSentOnServer;
        account.UseIdle = t.UseIdle;
        account.SyncJunk = t.SyncJunk;
        account.AcceptAllCertificates = t.AcceptAllCertificates;
        account.Aliases = t.Aliases.ToList();
        account.ShowAliasInList = t.ShowAliasInList;
        // Without signatures, every signature assignment on the phone stays as it is.
        if (!withSignatures) return;
        // Omitted keeps the phone's assignment; an index without a local id, such as -1, becomes
        // an empty id.
        if (t.SignatureNew != Omitted) account.SignatureIdNew = signatureIds.GetValueOrDefault(t.SignatureNew, string.Empty);
        if (t.SignatureReply != Omitted) account.SignatureIdReply = signatureIds.GetValueOrDefault(t.SignatureReply, string.Empty);
        // The old list is kept before it is replaced, because Omitted sender entries copy their
        // ids from it. Phone sender entries whose address the PC did not send are dropped.
        var previous = account.SenderSignatures;
        account.SenderSignatures = t.SenderSignatures.Select(e => new SenderSignature
        {
            Address = e.Address,
            SignatureIdNew = e.SignatureNew is { } n ? n switch { Omitted => Previous(previous, e.Address)?.SignatureIdNew, _ => signatureIds.GetValueOrDefault(n, string.Empty) } : null,
            SignatureIdReply = e.SignatureReply is { } r ? r switch { Omitted => Previous(previous, e.Address)?.SignatureIdReply, _ => signatureIds.GetValueOrDefault(r, string.Empty) } : null
        }).ToList();
    }

    /// <summary>
    /// Finds the entry by address ignoring case; returns null if there is none, which then leaves
    /// that id null.
    /// </summary>
    private static SenderSignature? Previous(List<SenderSignature> list, string address)
        => list.FirstOrDefault(x => string.Equals(x.Address, address, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Recognizes one piece of a split text; the pieces themselves do not start with Prefix.
    /// </summary>
    public static bool IsTransferPart(string? text) => text?.StartsWith(PartPrefix, StringComparison.Ordinal) == true;

    /// <summary>Zu lang für einen QR-Code: in Teile zu je <see cref="PartLength"/> Zeichen, mit gemeinsamer Kennung und Nummer „i/n“.</summary>
    public static List<string> SplitIntoParts(string text)
    {
        // A text of up to MaxLength characters comes back unchanged as a single part.
        if (text.Length <= MaxLength)
            return [text];
        // A random six-character hex id, in upper case, ties the parts of one text together.
        var id = RandomNumberGenerator.GetHexString(6, lowercase: false);
        // Rounds up: 2,000 characters give (2000 + 899) / 900 = 3 parts of 900, 900 and 200
        // characters; joining the chunks in order 1 to n gives the full text, Prefix included.
        var count = (text.Length + PartLength - 1) / PartLength;
        List<string> parts = new(count);
        for (int i = 0; i < count; i++)
        {
            parts.Add($"{PartPrefix}{id}:{i + 1}/{count}:{text.Substring(i * PartLength, Math.Min(PartLength, text.Length - i * PartLength))}");
        }
        return parts;
    }

    /// <summary>
    /// Paket und Aufteilung in QR-Codes. Zuerst mit den Signaturen wie
    /// angelegt; ist das zu groß, mit kleineren Bildern (<paramref name="shrunk"/>
    /// je Stufe); immer noch zu groß, werden Signaturen weggelassen – größte
    /// zuerst – statt dass die ganze Übertragung scheitert.
    /// </summary>
    public static (List<string> Parts, List<string> Omitted) BuildParts(List<MailAccount> accounts,
        List<SignatureItem> signatures, Func<double, List<SignatureItem>> shrunk, string code,
        bool withSignatures, bool autoSignature, MailFolderTree? tree)
    {
        // Each attempt runs the whole pipeline, including the PBKDF2 key derivation, with a new
        // salt, so the part count is measured on real output.
        List<string> Try(List<SignatureItem> items, ISet<string>? omitted) =>
            SplitIntoParts(Encode(CreatePackage(accounts, items, withSignatures, autoSignature, omitted, tree), code));

        // With signatures off or none present, one attempt is made and returned with no part-count
        // check, so it can exceed MaxParts.
        if (!withSignatures || signatures.Count == 0)
        {
            return (Try(signatures, null), new List<string>());
        }
        var candidate = signatures;
        // The first attempt already uses shrunk(1.5) and the second shrunk(1.0); after the loop,
        // candidate holds the last result.
        foreach (var scale in new[] { 1.5, 1.0 })
        {
            candidate = shrunk(scale);
            var parts = Try(candidate, null);
            if (parts.Count <= MaxParts)
            {
                return (parts, new List<string>());
            }
        }
        var omittedIds = new HashSet<string>();
        var omittedNames = new List<string>();
        // Weglassen, bis es passt – größte zuerst.
        foreach (var item in candidate.OrderByDescending(s => s.Html.Length))
        {
            omittedIds.Add(item.Id);
            omittedNames.Add(item.Name);
            var parts = Try(candidate, omittedIds);
            if (parts.Count <= MaxParts)
            {
                return (parts, omittedNames);
            }
        }
        // Selbst ohne alle Signaturen zu groß – die Anzeige meldet es.
        return (Try(candidate, omittedIds), omittedNames);
    }
}
