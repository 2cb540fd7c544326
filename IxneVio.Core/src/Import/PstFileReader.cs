/*
 * Imports the mail folders of an Outlook data file into a profile session, turning each mail item
 * into a MimeKit message through the XstReader library. Import opens the file, picks a top folder
 * and prepares the target, then ImportFolders walks the folder tree depth first: each mail folder
 * gets a target folder, its items go through ToMime and PstImportCommon.Save, and then its
 * subfolders follow. Messages reads a folder's contents table through XstReader internals resolved
 * once in the static constructor, and falls back to the public GetMessages when any of them is
 * missing. Read errors of single folders, messages, recipients and attachments are recorded or
 * logged and skipped, while cancellation always propagates. Raw contents are cleared after each
 * message and each folder to bound memory.
 */
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using MimeKit;
using XstReader;

namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>
/// Importiert Microsoft-Outlook-Datendateien (.pst) über <c>XstReader</c>: die Mailordner
/// und ihre Nachrichten werden als MIME-Nachrichten in das Ziel übernommen. Die Quelldatei
/// wird nur gelesen; Lesefehler einzelner Ordner und Nachrichten landen in
/// <see cref="PstImportResult.Errors"/>.
/// </summary>
public static class PstFileReader
{
    // MAPI-Eigenschaftskennungen (ohne Typteil):
    private const ushort PropImportance = 0x0017;
    /// <summary>
    /// Properties are looked up by tag alone, and Text, Number and Time accept a value only of the
    /// expected runtime type, so a tag stored with another type reads as empty or null.
    /// </summary>
    private const ushort PropMessageClass = 0x001A;
    private const ushort PropSubject = 0x0037;
    private const ushort PropClientSubmitTime = 0x0039;
    private const ushort PropSentRepresentingName = 0x0042;
    private const ushort PropSentRepresentingEmail = 0x0065;
    private const ushort PropHeaders = 0x007D;
    private const ushort PropRecipientType = 0x0C15;
    private const ushort PropSenderName = 0x0C1A;
    private const ushort PropSenderEmail = 0x0C1F;
    private const ushort PropDeliveryTime = 0x0E06;
    private const ushort PropBody = 0x1000;
    private const ushort PropRtfCompressed = 0x1009;
    private const ushort PropHtml = 0x1013;
    private const ushort PropNativeBody = 0x1016;
    private const ushort PropMessageId = 0x1035;
    private const ushort PropFlagStatus = 0x1090;
    private const ushort PropDisplayName = 0x3001;
    private const ushort PropEmailAddress = 0x3003;
    private const ushort PropContainerClass = 0x3613;
    private const ushort PropAttachMimeTag = 0x370E;
    private const ushort PropSmtpAddress = 0x39FE;
    private const ushort PropInternetCodepage = 0x3FDE;
    private const ushort PropSenderSmtp = 0x5D01;
    private const ushort PropSentRepresentingSmtp = 0x5D02;

    /// <summary>
    /// Compared with the PropNativeBody value in ToMime; any other value, including a missing
    /// property, lets ToMime look for an HTML or compressed RTF body.
    /// </summary>
    private const int NativeBodyPlain = 1;

    /// <summary>
    /// Höchste Tiefe eingebetteter <c>message/rfc822</c>-Nachrichten.
    /// </summary>
    private const int MaxEmbeddedDepth = 3;

    // Innenleben von XstReader, per Reflexion – die Inhaltstabelle eines Ordners wird
    // unmittelbar gelesen (s. Messages()):
    private static readonly Type? NidType; // XstReader.NID (Knotenkennung)
    private static readonly System.Reflection.PropertyInfo? NidProperty; // XstElement.Nid
    private static readonly System.Reflection.PropertyInfo? LtpProperty; // XstFile.Ltp
    private static readonly System.Reflection.MethodInfo? InitializeMethod; // XstMessage.Initialize(NID, XstFolder)
    private static readonly System.Reflection.MethodInfo? ReadTableMethod; // <XstMessage>(…this NID table)
    /// <summary>
    /// Messages keeps the upper bits of the folder's node id and puts this value into the low five
    /// bits to address the folder's contents table.
    /// </summary>
    private const uint ContentsTable = 0x0E; // NID_TYPE_CONTENTS_TABLE

    /// <summary>
    /// Every reflection lookup here gives null when the member is not found instead of throwing, so
    /// a differing XstReader layout only turns off the direct path in Messages.
    /// </summary>
    static PstFileReader()
    {
        NidType = typeof(XstFile).Assembly.GetType("XstReader.NID");
        NidProperty = typeof(XstElement).GetProperty("Nid",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        LtpProperty = typeof(XstFile).GetProperty("Ltp",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic
            | System.Reflection.BindingFlags.DeclaredOnly);
        InitializeMethod = NidType is null ? null : typeof(XstMessage).GetMethod("Initialize",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
            null, [NidType, typeof(XstFolder)], null);
        // Looks for the generic ReadTable on the type of the Ltp property whose first of three
        // parameters is the NID type, and closes it over XstMessage.
        ReadTableMethod = LtpProperty?.PropertyType.GetMethods().FirstOrDefault(m =>
            m is { Name: "ReadTable", IsGenericMethodDefinition: true }
            && m.GetParameters().Length == 3
            && m.GetParameters()[0].ParameterType == NidType)?
            .MakeGenericMethod(typeof(XstMessage));

        // Windows-1252/Latin-1-Körper gehören dem Codepage-Anbieter:
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    /// <summary>
    /// Runs synchronously; the XstFile is disposed when the method returns, and errors from opening
    /// the file or preparing the target are not caught here and reach the caller.
    /// </summary>
    public static PstImportResult Import(ProfileSession session, string path,
        PstImportTarget destination, IProgress<string>? progress, CancellationToken ct)
    {
        progress?.Report(L.T("Outlook-Datendatei wird geöffnet…"));

        var result = new PstImportResult();
        using var file = new XstFile(path);
        var root = TopFolder(file.RootFolder);
        var (account, parent) = PstImportCommon.PrepareTarget(session, destination, result);
        ImportFolders(session, account, root, parent, result, progress, ct);
        return result;
    }

    /// <summary>
    /// Wie <see cref="Import"/>, aber im Hintergrund – XstReader arbeitet synchron; eine
    /// Outlook-Datendatei kann groß sein, der UI-Thread soll beim Lesen nicht blockieren.
    /// </summary>
    public static Task<PstImportResult> ImportAsync(ProfileSession session, string pstPath,
        PstImportTarget destination, IProgress<string> progress, CancellationToken ct)
    {
        // The path is made absolute and checked before Task.Run, so a relative path resolves
        // against the current directory at call time and the .ost error is thrown to the caller
        // directly instead of through the task.
        string path = Path.GetFullPath(pstPath);
        ThrowIfOst(path);
        // Passing ct to Task.Run means an already cancelled token leaves the task cancelled
        // without starting the import.
        return Task.Run(() => Import(session, path, destination, progress, ct), ct);
    }

    /// <summary>
    /// Offlinedateien (.ost) sind nur ein Zwischenspeicher des Postfachs – die Nachrichten
    /// liegen auf dem Server.
    /// </summary>
    public static void ThrowIfOst(string path)
    {
        if (IsOst(path))
            throw new InvalidOperationException(
                L.T("„{0}“ ist eine Offlinedatei (.ost), nur ein Zwischenspeicher des Postfachs. " +
                    "Die Nachrichten liegen auf dem Server – das Konto im IxneVio einrichten " +
                    "oder in Outlook als .pst exportieren.", Path.GetFileName(path)));
    }

    public static bool IsOst(string path)
    {
        // The case-insensitive extension check comes first; the header check below also catches a
        // renamed file.
        if (Path.GetExtension(path).Equals(".ost", StringComparison.OrdinalIgnoreCase))
            return true;
        try
        {
            // FileShare.ReadWrite lets the check open a file that another process still has open
            // for writing.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            byte[] header = new byte[10];
            // A file shorter than ten bytes counts as not offline; otherwise the first four bytes
            // and bytes 8 and 9 must match the fixed values.
            return stream.Read(header, 0, header.Length) == header.Length
                   && header.AsSpan(0, 4).SequenceEqual("!BDN"u8) && header[8] == (byte)'S' && header[9] == (byte)'O';
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // An unreadable file is reported as not offline, so ThrowIfOst passes and XstFile
            // reports the actual error when it opens the file.
            return false;
        }
    }

    /// <summary>
    /// Picks the folder that holds the mail tree by scoring candidates, and falls back to the root.
    /// </summary>
    private static XstFolder TopFolder(XstFolder root)
    {
        XstFolder? best = null;
        int bestScore = 0;
        // Candidates are every first-level folder followed by its own subfolders, so two levels
        // are searched.
        foreach (var folder in root.GetFolders().SelectMany(f => f.GetFolders().Prepend(f)))
        {
            // Each subfolder with an "IPF." container class adds 1000 and each other subfolder
            // adds 1; a folder with three IPF subfolders and two others scores 3002.
            int score = folder.GetFolders().Sum(f => ContainerClass(f).StartsWith("IPF.", StringComparison.OrdinalIgnoreCase) ? 1000 : 1);
            // Only a strictly higher score replaces the best, so on a tie the earlier candidate
            // wins; a tree without any subfolders keeps best null.
            if (score > bestScore) { best = folder; bestScore = score; }
        }
        return best ?? root;
    }

    private static string ContainerClass(XstFolder folder) => Text(folder, PropContainerClass);

    /// <summary>Mailordner, nicht aber Kontakte, Termine, Journal & Co.</summary>
    private static bool IsMailFolder(XstFolder folder)
    {
        string container = ContainerClass(folder);
        // A folder without a container class counts as a mail folder.
        return container.Length == 0
               || container.StartsWith("IPF.Note", StringComparison.OrdinalIgnoreCase)
               || container.StartsWith("IPF.Imap", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// An empty class counts as mail; "IPM.Note" must match exactly or be followed by a dot, so
    /// "IPM.Notes" is not mail.
    /// </summary>
    private static bool IsMail(string messageClass)
        => messageClass.Length == 0
           || messageClass.Equals("IPM.Note", StringComparison.OrdinalIgnoreCase)
           || messageClass.StartsWith("IPM.Note.", StringComparison.OrdinalIgnoreCase);

    private static void ImportFolders(ProfileSession session, MailAccount account, XstFolder source,
        FolderItem? target, PstImportResult result, IProgress<string>? progress, CancellationToken ct)
    {
        // Items of a folder are imported before its subfolders, and the subfolders are created
        // under the folder made for their parent.
        foreach (var folder in source.GetFolders())
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                if (!IsMailFolder(folder))
                    continue;
                string name = (folder.DisplayName ?? string.Empty).Trim();
                // The name is passed by reference, and the value after the call is the one used
                // for progress and error messages.
                var created = PstImportCommon.AddFolder(session, account, target, ref name, result);
                ImportItems(session, folder, created, name, result, progress, ct);
                ImportFolders(session, account, folder, created, result, progress, ct);
            }
            // Ein einzelner fehlerhafter Ordner darf den Import nicht abbrechen.
            catch (Exception ex) when (IsReadError(ex))
            {
                // Only errors that IsReadError accepts are recorded; any other exception ends the
                // whole import.
                result.Errors.Add(L.T("Ordner: {0}", ex.Message));
            }
            finally
            {
                // Also runs when a non-mail folder is skipped with continue, so every visited
                // folder releases its contents.
                folder.ClearContents();
            }
        }
    }

    private static void ImportItems(ProfileSession session, XstFolder folder, FolderItem target,
        string folderName, PstImportResult result, IProgress<string>? progress, CancellationToken ct)
    {
        // An empty folder returns before the existing message ids or the contents table are read.
        int total = folder.ContentCount;
        if (total <= 0)
            return;
        // The existing ids are read once per folder and handed to every Save call so duplicates
        // can be counted.
        var existing = PstImportCommon.ExistingMessageIds(session, target);

        IEnumerator<XstMessage> enumerator;
        try
        {
            // Getting the enumerator sits in its own try because Messages can already fail while
            // the contents table is opened; that failure skips only this folder.
            enumerator = Messages(folder).GetEnumerator();
        }
        catch (Exception ex) when (IsReadError(ex))
        {
            result.Errors.Add(L.T("Ordner: {0}", ex.Message));
            return;
        }

        using (enumerator)
        {
            int index = 0;
            while (true)
            {
                // Cancellation is checked before each read, and the catch filters below exclude
                // OperationCanceledException so it always propagates.
                ct.ThrowIfCancellationRequested();
                try
                {
                    if (!enumerator.MoveNext())
                        break;
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    // Inhaltstabelle unlesbar – die übrigen Nachrichten sind nicht erreichbar.
                    result.Errors.Add(L.T("{0}: Weitere Nachrichten konnten nicht gelesen werden – {1}",
                        folderName, ex.Message));
                    // After a failed MoveNext the enumerator cannot continue, so the loop ends and
                    // the folder keeps what was saved so far.
                    break;
                }

                index++;
                // ContentCount can be lower than the number of rows actually read; with total 10
                // and index 12 the report shows 12 of 12 instead of exceeding the total.
                PstImportCommon.ReportItem(progress, folderName, index, Math.Max(total, index));

                // Nach jeder Nachricht die Rohdaten wieder freigeben, sonst wächst der
                // Speicherbedarf mit der Größe der Datei.
                var item = enumerator.Current;
                try
                {
                    MimeMessage message;
                    try
                    {
                        if (!IsMail(Text(item, PropMessageClass)))
                        {
                            result.NotMail++;
                            // The continue still runs the finally below, so skipped items release
                            // their contents too.
                            continue;
                        }
                        message = ToMime(item, 0);
                    }
                    catch (Exception ex) when (!(ex is OperationCanceledException))
                    {
                        string subject;
                        // Reading the subject can fail for the same broken item, so it has its own
                        // guard and falls back to "?".
                        try { subject = Subject(item); } catch (Exception) { subject = "?"; }
                        result.Errors.Add($"{folderName}: „{subject}“ – {ex.Message}");
                        continue;
                    }

                    // A missing flag status is passed as 0; the delivery time is passed as read
                    // and may be null.
                    PstImportCommon.Save(session, target, existing, message, item.IsRead,
                        Time(item, PropDeliveryTime), Number(item, PropFlagStatus) ?? 0, result);
                }
                finally
                {
                    // Runs after a saved, skipped or failed item alike.
                    item.ClearContents();
                }
            }
        }
    }

    /// <summary>Lesefehler der Datei – andere Fehler werden durchgereicht.</summary>
    private static bool IsReadError(Exception ex) => ex
        is XstException or EndOfStreamException or IndexOutOfRangeException
           or InvalidCastException or NullReferenceException or Microsoft.CSharp.RuntimeBinder.RuntimeBinderException
           or System.Reflection.TargetInvocationException;

    /// <summary>
    /// Die Nachrichten eines Ordners, unmittelbar aus seiner Inhaltstabelle gelesen; fehlt
    /// das erwartete Innenleben von XstReader, bleibt es bei <c>GetMessages()</c>.
    /// </summary>
    private static IEnumerable<XstMessage> Messages(XstFolder folder)
    {
        // Any missing reflected member means the internal layout differs, and the public
        // GetMessages is used instead.
        if (NidType is null || NidProperty is null || LtpProperty is null || InitializeMethod is null
            || ReadTableMethod is null)
            return folder.GetMessages(); // Innenleben anders – öffentlicher Weg
        // Reads the folder's internal node id and its dwValue field as an unsigned number.
        uint nid = (uint)NidType.GetField("dwValue")!.GetValue(NidProperty.GetValue(folder))!;
        // Clears the low five bits and sets the contents table type: a node id of 0x2022 becomes
        // 0x2020, and then 0x202E.
        object contents = Activator.CreateInstance(NidType, nid & 0xFFFFFFE0u | ContentsTable)!;
        // Passed as the second argument of ReadTable; it wraps an id in a new NID and calls the
        // internal Initialize with this folder.
        Action<XstMessage, uint> initialize = (message, id) => InitializeMethod.Invoke(message,
            [Activator.CreateInstance(NidType, id)!, folder]);
        try
        {
            return ((IEnumerable<XstMessage>)ReadTableMethod.Invoke(LtpProperty.GetValue(folder.XstFile),
                [contents, initialize, null!])!);
        }
        catch (System.Reflection.TargetInvocationException ex) when (ex.InnerException is not null)
        {
            // Rethrows the inner exception with its original stack trace, so callers see the
            // XstReader exception type, which IsReadError and the other filters match directly.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            throw;
        }
    }

    // --- Nachricht ---------------------------------------------------------------------

    /// <summary>
    /// Baut die Nachricht aus ihren erhaltenen <c>PidTagTransportMessageHeaders</c>.
    /// Fehlen sie, wird aus Umschlag und Inhalt zusammengesetzt.
    /// </summary>
    private static MimeMessage ToMime(XstMessage item, int depth)
    {
        // Stored transport headers are parsed first; each envelope field below is filled from MAPI
        // properties only when the headers left it empty.
        string headers = Text(item, PropHeaders);
        var message = headers.Length > 0
            ? PstImportCommon.FromHeaders(headers)
            : PstImportCommon.EmptyMessage();

        if (message.From.Count == 0)
        {
            string sender = First(Text(item, PropSenderName), Text(item, PropSentRepresentingName));
            // The four address properties are tried in this order, and the first value containing
            // '@' wins; if none does, the address is empty.
            string address = new[] { PropSenderSmtp, PropSenderEmail, PropSentRepresentingSmtp,
                PropSentRepresentingEmail }.Select(tag => Text(item, tag))
                .FirstOrDefault(a => a.Contains('@')) ?? string.Empty;
            PstImportCommon.AddSender(message, sender, address);
        }
        // Recipients are added from the recipient table only when both To and Cc are empty, so
        // parsed header recipients are never mixed with table entries.
        if (message.To.Count == 0 && message.Cc.Count == 0)
            AddRecipients(item, message);
        if (string.IsNullOrEmpty(message.Subject))
            message.Subject = Subject(item);
        if (message.Date == DateTimeOffset.MinValue)
        {
            // Falls back from submit time to delivery time to the last modification time.
            var date = Time(item, PropClientSubmitTime)
                ?? Time(item, PropDeliveryTime) ?? item.LastModificationTime;
            // A date in year 1601 or earlier, or in 4500 or later, is replaced by the current
            // time; a valid date is converted to local time first.
            message.Date = date is { Year: > 1601 and < 4500 } valid
                ? new DateTimeOffset(valid.ToLocalTime())
                : DateTimeOffset.Now;
        }
        if (string.IsNullOrEmpty(message.MessageId))
            PstImportCommon.SetMessageId(message, Text(item, PropMessageId));
        // A missing importance property is passed as 1.
        PstImportCommon.SetImportance(message, Number(item, PropImportance) ?? 1);

        // A signed body replaces the whole body, so neither text, HTML nor attachments are added
        // for such a message.
        var signed = SignedBody(item);
        if (signed is not null)
        {
            message.Body = signed;
            return message;
        }

        var body = new BodyBuilder { TextBody = Text(item, PropBody) };
        if (Number(item, PropNativeBody) != NativeBodyPlain)
        {
            string html = Html(item);
            // Compressed RTF is only tried when no HTML property was found, and only when
            // Decompress returns text.
            if (html.Length == 0 && item.Properties.Get(PropRtfCompressed)?.Value is byte[] rtf
                && rtf.Length > 0 && RtfBody.Decompress(rtf) is { } rtfText)
            {
                // Der RTF-Körper kann Text oder HTML sein – das Ergebnis wird geprüft.
                string inner = RtfBody.Extract(rtfText, out bool isHtml);
                // RTF text only becomes the text body when the message had no plain text body.
                if (isHtml) html = inner;
                else if (body.TextBody.Length == 0) body.TextBody = inner.Trim();
            }
            if (html.Length > 0)
                body.HtmlBody = html;
        }
        // The depth is passed on so that embedded messages stop at MaxEmbeddedDepth.
        AddAttachments(item, body, depth);
        message.Body = body.ToMessageBody();
        return message;
    }

    /// <summary>
    /// HTML-Körper: Text- oder Byte-Eigenschaft; Bytes in der Codepage der Nachricht,
    /// ansonsten UTF-8.
    /// </summary>
    private static string Html(XstMessage item)
    {
        switch (item.Properties.Get(PropHtml)?.Value)
        {
            case string s:
                return s;
            case byte[] raw when raw.Length > 0:
                // UTF-8 stays in use when the codepage is missing, zero or negative, or unknown to
                // Encoding.GetEncoding; that error is swallowed.
                var encoding = Encoding.UTF8;
                if (Number(item, PropInternetCodepage) is { } codepage and > 0)
                {
                    try { encoding = Encoding.GetEncoding(codepage); }
                    catch (Exception ex) when (ex is ArgumentException or NotSupportedException) { }
                }
                // Trailing null characters of the stored bytes are removed after decoding.
                return encoding.GetString(raw).TrimEnd('\0');
            default:
                // A missing property, an empty byte array and any other value type all give an
                // empty string.
                return string.Empty;
        }
    }

    /// <summary>
    /// Eine <c>IPM.Note.SMIME.MultipartSigned</c>-Nachricht: ihr signierter Körper liegt als
    /// Anlage (MIME-Typ <c>multipart/signed</c>) vor. <see langword="null"/>, wenn der
    /// übliche Aufbau genügt.
    /// </summary>
    private static MimeEntity? SignedBody(XstMessage item)
    {
        if (!Text(item, PropMessageClass).StartsWith("IPM.Note.SMIME.MultipartSigned", StringComparison.OrdinalIgnoreCase))
            return null;
        // Takes the first file attachment whose MIME tag starts with multipart/signed; a message
        // of this class without one keeps the normal body path.
        var attachment = item.GetAttachments()
            .FirstOrDefault(a => a.IsFile
                                 && Text(a, PropAttachMimeTag).StartsWith("multipart/signed", StringComparison.OrdinalIgnoreCase));
        if (attachment is null)
            return null;
        try
        {
            using var stream = new MemoryStream();
            attachment.SaveToStream(stream);
            stream.Position = 0;
            // Parses the saved attachment bytes as the complete MIME body of the message.
            return MimeEntity.Load(stream);
        }
        catch (Exception ex) when (ex is FormatException or XstException)
        {
            Log.Error("PST-Import: signierte Nachricht", ex);
            // On a parse or read error the message is built with the normal body instead.
            return null;
        }
    }

    private static void AddRecipients(XstMessage item, MimeMessage message)
    {
        // Errors of a single recipient are ignored, so the remaining recipients are still added.
        foreach (var recipient in item.Recipients.Items)
        {
            // Aus den Nachrichteneigenschaften erzeugte Einträge überspringen:
            if (recipient.IsGeneratedFromMessageProperties)
                continue;
            try
            {
                string name = First(Text(recipient, PropDisplayName), recipient.DisplayName ?? string.Empty);
                string address = new[] { Text(recipient, PropSmtpAddress), Text(recipient, PropEmailAddress) }
                    .FirstOrDefault(a => a.Contains('@')) ?? string.Empty;
                // The recipient type is cut to its low four bits and defaults to 1 when missing.
                PstImportCommon.AddRecipient(message, (Number(recipient, PropRecipientType) ?? 1) & 0x0F, name, address);
            }
            catch (Exception ex) when (ex is XstException or MimeKit.ParseException) { }
        }
    }

    /// <summary>
    /// Anlagen der Nachricht: eingebettete Nachrichten als .eml (bis
    /// <see cref="MaxEmbeddedDepth"/> tief), Dateien mit ihrer Content-ID. Fehler einer
    /// Anlage werden protokolliert und übergangen.
    /// </summary>
    private static void AddAttachments(XstMessage item, BodyBuilder builder, int depth)
    {
        // The enumerator is driven by hand so that MoveNext itself sits inside the try and a
        // failing attachment only skips that attachment.
        using var attachments = item.GetAttachments().GetEnumerator();
        while (true)
        {
            try
            {
                if (!attachments.MoveNext())
                    return;
                var attachment = attachments.Current;
                // The name is the first non-empty of long file name, file name and display name.
                string name = First(attachment.LongFileName ?? string.Empty, attachment.FileName ?? string.Empty,
                    attachment.DisplayName ?? string.Empty);
                if (attachment.IsEmail)
                {
                    // The top message is depth 0; a message at depth 3 drops its own embedded
                    // messages, as does an embedded message that cannot be read.
                    if (depth >= MaxEmbeddedDepth || attachment.AttachedEmailMessage is not { } inner)
                        continue;
                    var child = ToMime(inner, depth + 1);
                    // Without an attachment name the embedded subject is used, and "Anlage" when
                    // that is empty too.
                    if (name.Length == 0) name = First(child.Subject ?? string.Empty, L.T("Anlage"));
                    using var stream = new MemoryStream();
                    child.WriteTo(stream);
                    // The name is sanitized before ".eml" is appended, and the bytes are the
                    // complete serialized child message.
                    builder.Attachments.Add(SafeFileName(name) + ".eml", stream.ToArray(),
                        new ContentType("message", "rfc822"));
                }
                else if (attachment.IsFile)
                {
                    using var stream = new MemoryStream();
                    attachment.SaveToStream(stream);
                    // The content id is passed along, or an empty string when there is none.
                    PstImportCommon.AddAttachment(builder, name.Length > 0 ? name : L.T("Anlage"),
                        stream.ToArray(), attachment.ContentId ?? string.Empty);
                }
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // Every attachment error except cancellation is logged and the loop continues with
                // the next attachment.
                Log.Error("PST-Import: Anlage", ex);
            }
        }
    }

    /// <summary>
    /// Betreff: beginnt die Eigenschaft mit dem Steuerzeichen 0x01, fallen es und das
    /// folgende Zeichen weg.
    /// </summary>
    private static string Subject(XstMessage item)
    {
        string subject = Text(item, PropSubject);
        // "\x01X Hello" becomes "Hello"; a subject without the leading control character is
        // returned as read.
        return subject.Length >= 2 && subject[0] == '\x01' ? subject[2..].Trim() : subject;
    }

    // --- Werte -------------------------------------------------------------------------

    /// <summary>Dateiname für eine Anlage-eml – ungültige Dateinamenzeichen werden durch '_' ersetzt.</summary>
    private static string SafeFileName(string name)
        => new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray()).Trim();

    /// <summary>
    /// Returns the first non-empty value, or an empty string when all values are empty.
    /// </summary>
    private static string First(params string[] values) => values.FirstOrDefault(v => v.Length > 0) ?? string.Empty;

    /// <summary>Zeichenketten-Eigenschaft, ohne Nullzeichen und Leerraum an den Rändern.</summary>
    private static string Text(XstElement element, ushort tag)
        => (Value(element, tag) as string)?.Trim('\0', ' ', '\r', '\n', '\t') ?? string.Empty;

    /// <summary>Ganzzahl-Eigenschaft (32 Bit).</summary>
    private static int? Number(XstElement element, ushort tag)
        => Value(element, tag) is int value ? value : null;

    /// <summary>
    /// Null when the property is missing or does not hold a DateTime.
    /// </summary>
    private static DateTime? Time(XstElement element, ushort tag)
        => Value(element, tag) as DateTime?;

    /// <summary>
    /// Wert einer Eigenschaft; <see langword="null"/>, wenn sie fehlt.
    /// </summary>
    private static object? Value(XstElement element, ushort tag)
        => element.Properties.Get(tag)?.Value;
}
