/*
 * Turns Outlook PST data into stored messages in a profile. PrepareTarget and AddFolder find or
 * create mail folders and record the ones the import treats as new in the result.
 * ExistingMessageIds seeds a set that Save then updates to skip repeated Message-IDs. The builder
 * helpers fill a MimeMessage from header text and item properties, and Save writes it, imports it
 * and persists its read state, date and flag. RtfBody turns compressed or plain RTF bodies into
 * text, or into the HTML they wrap, and Wait blocks on the async session calls.
 */
using System.Text;

using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

using MimeKit;
using MimeKit.IO.Filters;
using MimeKit.Tnef;
using MimeKit.Utils;

using static WelnoTix.Localization.L;

namespace WelnoTix.MailClient.IxneVio.Import;

public static class PstImportCommon
{
    /// <summary>
    /// Save maps only these two numbers, and any other flag value becomes FlagStatus.None.
    /// </summary>
    public const int FlagMarked = 2; // OutlookFlagStatus.Marked
    public const int FlagComplete = 1; // OutlookFlagStatus.Complete
    /// <summary>
    /// AddRecipient sends these kinds to Cc and Bcc, and every other kind, unknown values included,
    /// goes to To.
    /// </summary>
    private const int RecipientCc = 2; // OutlookRecipientType.Cc
    private const int RecipientBcc = 3; // OutlookRecipientType.Bcc

    /// <summary>
    /// With a non-empty Subfolder, the folder is found or created under Parent, or at top level
    /// when Parent is null. With an empty Subfolder, Parent is used as is, and a null Parent throws
    /// with a localized message.
    /// </summary>
    public static (MailAccount account, FolderItem target) PrepareTarget(
        ProfileSession session, PstImportTarget destination, PstImportResult result)
    {
        var account = destination.Account;
        var target = destination.Subfolder.Length > 0
            ? Wait(GetOrCreateFolderAsync(session, account, destination.Parent, destination.Subfolder, result))
            : destination.Parent ?? throw new InvalidOperationException(T("Bitte einen Namen für den Zielordner eingeben."));
        result.TargetFolderId = target.Id;
        return (account, target);
    }

    /// <summary>
    /// An empty name is replaced by a localized placeholder and written back through ref, so the
    /// caller sees the name actually used. Folders is counted even when the folder already existed.
    /// </summary>
    public static FolderItem AddFolder(
        ProfileSession session, MailAccount account, FolderItem parent, ref string name, PstImportResult result)
    {
        if (name.Length == 0) name = T("(ohne Namen)");
        var folder = Wait(GetOrCreateFolderAsync(session, account, parent, name, result));
        result.Folders++;
        return folder;
    }

    /// <summary>
    /// Comparison is ordinal, and empty ids are left out, so messages without an id never count as
    /// duplicates. Save adds to this set, so share one set across all saves into the same target.
    /// </summary>
    public static HashSet<string> ExistingMessageIds(ProfileSession session, FolderItem target)
    {
        return Wait(session.Mail.GetMessagesAsync(target.Id))
            .Select(m => m.MessageId)
            .Where(id => id.Length > 0)
            .ToHashSet(StringComparer.Ordinal);
    }

    /// <summary>
    /// Reports on the first item, on every 25th and on the last. For count 60 that is items 1, 25,
    /// 50 and 60.
    /// </summary>
    public static void ReportItem(IProgress<string> progress, string folderName, int index, int count)
    {
        if (index == 1 || index % 25 == 0 || index == count)
            progress.Report(T("{0}: {1} von {2}", folderName, index, count));
    }

    public static void Save(
        ProfileSession session, FolderItem target, HashSet<string> existing,
        MimeMessage message, bool isRead, DateTime? received, int flagStatus, PstImportResult result)
    {
        var messageId = message.MessageId ?? string.Empty;
        // HashSet.Add returns false when the id is already present, which covers ids found in the
        // folder and ids saved earlier in this run. Messages with no id are always imported.
        if (messageId.Length > 0 && !existing.Add(messageId))
        {
            result.Duplicates++;
            return;
        }

        using var stream = new MemoryStream();
        message.WriteTo(stream);
        // The last argument tells the import whether the target folder is one recorded as new in
        // the result.
        var item = Wait(session.Mail.ImportAsync(target, stream.ToArray(), result.NewFolderIds.Contains(target.Id)));
        item.IsRead = isRead;
        // Dates whose year falls outside 1602 to 4499 are ignored, and the imported item keeps the
        // date set by the import. A date with an unspecified kind is converted as if it were local
        // time.
        if (received is { } date && date.Year is > 1601 and < 4500)
            item.ReceivedUtc = date.ToUniversalTime();
        item.Flag = flagStatus == FlagMarked ? FlagStatus.Flagged
            : flagStatus == FlagComplete ? FlagStatus.Completed
            : FlagStatus.None;
        // The read state, date and flag set above are persisted only by this upsert.
        Wait(session.Store.UpsertAsync(Collections.Messages, item));
        result.Messages++;
    }

    public static MimeMessage FromHeaders(string headers)
    {
        // Trimming and appending a blank line ends the header block, so the message parses with an
        // empty body.
        var parsed = MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(headers.TrimEnd() + "\r\n\r\n")));
        // These headers are removed so that later AddSender and AddRecipient calls start from
        // empty address lists. Subject, Message-ID and other headers are kept.
        foreach (var header in new[] { HeaderId.From, HeaderId.Date, HeaderId.Cc, HeaderId.To })
            parsed.Headers.RemoveAll(header);
        return parsed;
    }

    /// <summary>
    /// Strips any Message-ID and Subject header that a fresh MimeMessage carries, so a message
    /// built from properties gets only what SetMessageId and the caller set.
    /// </summary>
    public static MimeMessage EmptyMessage()
    {
        var message = new MimeMessage();
        message.Headers.RemoveAll(HeaderId.MessageId);
        message.Headers.RemoveAll(HeaderId.Subject);
        return message;
    }

    public static void AddSender(MimeMessage message, string name, string address)
    {
        // An address without '@' is replaced by a placeholder address when a name exists. If both
        // name and address are unusable, no From entry is added.
        if (address.Contains('@'))
            message.From.Add(new MailboxAddress(name, address));
        else if (name.Length > 0)
            message.From.Add(new MailboxAddress(name, "unknown@invalid"));
    }

    public static void AddRecipient(MimeMessage message, int kind, string name, string address)
    {
        // Recipients without '@' in the address are dropped.
        if (!address.Contains('@')) return;
        var mailbox = new MailboxAddress(name == address ? string.Empty : name, address);
        (kind switch { RecipientCc => message.Cc, RecipientBcc => message.Bcc, _ => message.To }).Add(mailbox);
    }

    public static void SetMessageId(MimeMessage message, string id)
    {
        // Angle brackets and spaces are stripped from both ends, so "<abc@x>" becomes "abc@x". An
        // id that is empty after trimming gets a generated one, so every message leaves here with
        // an id.
        id = id.Trim('<', '>', ' ');
        message.MessageId = id.Length > 0 ? id : MimeUtils.GenerateMessageId();
    }

    /// <param name="importance">0 = low, 1 = normal, 2 = high (<c>OlImportance</c>).</param>
    public static void SetImportance(MimeMessage message, int importance)
    {
        // 1 and any other value leave the importance unset.
        if (importance == 2) message.Importance = MessageImportance.High;
        else if (importance == 0) message.Importance = MessageImportance.Low;
    }

    public static void AddAttachment(BodyBuilder builder, string name, byte[] data, string contentId)
    {
        // An attachment becomes an inline linked resource only when its content id is non-empty
        // and the HTML body already contains "cid:" plus that id, ignoring case. HtmlBody must
        // therefore be set before attachments are added, or every part becomes a regular
        // attachment.
        contentId = contentId.Trim('<', '>', ' ');
        if (contentId.Length > 0 && builder.HtmlBody?.Contains("cid:" + contentId, StringComparison.OrdinalIgnoreCase) == true)
            builder.LinkedResources.Add(name, data).ContentId = contentId;
        else
            builder.Attachments.Add(name, data);
    }

    private static async Task<FolderItem> GetOrCreateFolderAsync(
        ProfileSession session, MailAccount account, FolderItem? parent, string name, PstImportResult result)
    {
        // Matches a mail folder with the same parent id (null means top level) and the same name,
        // compared case-insensitively in the current culture.
        var existing = (await session.Store.GetFoldersAsync(account.Id).ConfigureAwait(false))
            .FirstOrDefault(f => f.Kind == FolderKind.Mail
                                && f.ParentId == parent?.Id
                                && string.Equals(f.Name, name, StringComparison.CurrentCultureIgnoreCase));
        if (existing is not null)
        {
            // An existing folder with no RemoteId is recorded as new, the same way a created one
            // is.
            if (existing.RemoteId is null) result.NewFolderIds.Add(existing.Id);
            return existing;
        }

        var created = await session.Mail.CreateFolderAsync(account, parent, name, FolderKind.Mail).ConfigureAwait(false);
        result.NewFolderIds.Add(created.Id);
        return created;
    }

    /// <summary>
    /// GetAwaiter().GetResult() blocks and rethrows the task's own exception rather than an
    /// AggregateException.
    /// </summary>
    public static T Wait<T>(Task<T> task) => task.GetAwaiter().GetResult();

    public static void Wait(Task task) => task.GetAwaiter().GetResult();
}

/// <summary>
/// Converts RTF bodies to text, or to the HTML embedded in them when the RTF marks itself as
/// converted from HTML.
/// </summary>
internal static class RtfBody
{
    /// <summary>
    /// When one of these control words appears, the rest of its group is dropped until the closing
    /// brace restores the outer state.
    /// </summary>
    private static readonly HashSet<string> SkipGroups = new(StringComparer.Ordinal)
    {
        "fonttbl", "colortbl", "stylesheet", "info", "pict", "object", "header", "headerl",
        "headerr", "headerf", "footer", "footerl", "footerr", "footerf", "listtable",
        "listoverridetable", "rsidtbl", "generator", "xmlnstbl", "themedata", "colorschememapping",
        "latentstyles", "datastore", "mmathPr", "pgdsctbl", "filetbl", "revtbl", "userprops",
        "operator", "author", "company", "title", "fldinst", "mhtmltag",
    };

    static RtfBody()
    {
        // Registering the code page provider lets GetEncoding resolve Windows code pages such as
        // 1252 named by \ansicpg.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    /// <summary>Decompress an LZFu body (MS-OXRTFCP).</summary>
    public static string? Decompress(byte[] compressed)
    {
        var raw = new RtfCompressedToRtf().Flush(compressed, 0, compressed.Length, out var outIndex, out var outCount);
        // Latin1 maps each byte to one char, so the RTF bytes reach Extract unchanged. A null
        // return means there was no output.
        return outCount > 0 ? Encoding.Latin1.GetString(raw, outIndex, outCount) : null;
    }

    /// <summary>Text of an uncompressed RTF body. Sets <paramref name="isHtml"/> when the RTF carries embedded HTML.</summary>
    public static string Extract(string rtf, out bool isHtml)
    {
        // \fromhtml1 is searched for only in the first 1024 characters.
        isHtml = rtf.AsSpan(0, Math.Min(rtf.Length, 1024)).IndexOf("\\fromhtml1".AsSpan(), StringComparison.Ordinal) >= 0;
        return new Reader(rtf, isHtml).Run();
    }

    /// <summary>
    /// Per-group parser state, copied onto a stack at '{' and restored at '}'.
    /// </summary>
    private struct State
    {
        public bool Skip, HtmlRtf, HtmlTag;
        public int UnicodeSkip;
        public bool Ignorable;
    }

    private sealed class Reader
    {
        private readonly string _rtf;
        private readonly bool _html;

        public Reader(string rtf, bool html)
        {
            _rtf = rtf;
            _html = html;
        }

        private State _state;
        private int _pos;
        private readonly StringBuilder _text = new();
        private readonly List<byte> _bytes = [];   // characters below U+0100, decoded in batches
        private readonly Stack<State> _stack = new();
        /// <summary>
        /// Bytes decode as Latin1 until an \ansicpg control word sets a code page.
        /// </summary>
        private Encoding _encoding = Encoding.Latin1;

        public string Run()
        {
            _state.UnicodeSkip = 1;
            while (_pos < _rtf.Length)
            {
                var c = _rtf[_pos++];
                switch (c)
                {
                    case '{':
                        // The pushed copy keeps the outer flags. Clearing Ignorable stops a
                        // pending \* from leaking into the new group.
                        _stack.Push(_state);
                        _state.Ignorable = false;
                        break;
                    case '}':
                        // An unmatched '}' is ignored, so the outer state is never lost.
                        if (_stack.Count > 0) _state = _stack.Pop();
                        break;
                    case '\\':
                        ControlWord();
                        break;
                    // Raw line breaks in RTF source are not text, while \par and backslash-newline
                    // are.
                    case '\r':
                    case '\n':
                        break;
                    default:
                        // Literal characters are batched as bytes and decoded later with the
                        // current code page.
                        AddByte((byte)c);
                        break;
                }
            }
            Flush();
            return _text.ToString();
        }

        /// <summary>
        /// Text is emitted unless the group is skipped. Text marked by \htmlrtf is suppressed
        /// unless it sits inside an \htmltag group, which is how RTF-only markup is dropped from
        /// HTML bodies.
        /// </summary>
        private bool Output => !_state.Skip && (_state.HtmlTag || !_state.HtmlRtf);

        /// <summary>
        /// Runs after a backslash. It handles a control symbol, or a control word with an optional
        /// signed number and one delimiting space.
        /// </summary>
        private void ControlWord()
        {
            if (_pos >= _rtf.Length) return;
            var c = _rtf[_pos];
            if (!char.IsAsciiLetter(c))
            {
                _pos++;
                switch (c)
                {
                    case '\\':
                    case '{':
                    case '}':
                        AddByte((byte)c);
                        return;
                    case '\'':
                        // \'hh adds one byte. For example, \'e9 adds 0xE9, which code page 1252
                        // decodes as é. When the hex is invalid, only the quote is consumed.
                        if (_pos + 2 <= _rtf.Length && byte.TryParse(_rtf.AsSpan(_pos, 2), System.Globalization.NumberStyles.HexNumber, null, out var hex))
                        {
                            _pos += 2;
                            AddByte(hex);
                        }
                        return;
                    case '~':
                        AddChar('\u00A0');
                        return;
                    case '_':
                        AddChar('\u2011');
                        return;
                    case '*':
                        // \* marks only the next control word as an ignorable destination.
                        _state.Ignorable = true;
                        return;
                    // A backslash followed by a line break acts like \par.
                    case '\r':
                    case '\n':
                        AddChar('\n');
                        return;
                    default:
                        return;
                }
            }

            var start = _pos;
            while (_pos < _rtf.Length && char.IsAsciiLetter(_rtf[_pos])) _pos++;
            var word = _rtf[start.._pos];
            int? number = null;
            var numStart = _pos;
            if (_pos < _rtf.Length && _rtf[_pos] == '-') _pos++;
            while (_pos < _rtf.Length && char.IsAsciiDigit(_rtf[_pos])) _pos++;
            if (_pos > numStart && int.TryParse(_rtf.AsSpan(numStart, _pos - numStart), out var n)) number = n;
            if (_pos < _rtf.Length && _rtf[_pos] == ' ') _pos++;

            // The \* mark is consumed by this word, whichever case below handles it.
            var ignorable = _state.Ignorable;
            _state.Ignorable = false;

            switch (word)
            {
                case "htmltag":
                    // \*\htmltag turns output back on for its group, even inside an otherwise
                    // skipped group.
                    if (ignorable) { _state.HtmlTag = true; _state.Skip = false; return; }
                    break;
                case "htmlrtf":
                    // \htmlrtf and \htmlrtf1 switch suppression on, and \htmlrtf0 switches it off,
                    // because a missing number compares unequal to 0.
                    _state.HtmlRtf = number != 0;
                    return;
                case "ansicpg":
                    if (number is > 0)
                    {
                        // Pending bytes are flushed first so they decode with the old code page.
                        // An unknown page keeps the current encoding.
                        try { Flush(); _encoding = Encoding.GetEncoding(number.Value); }
                        catch (Exception ex) when (ex is ArgumentException or NotSupportedException) { }
                        return;
                    }
                    break;
                case "uc":
                    if (number is >= 0) { _state.UnicodeSkip = number.Value; return; }
                    break;
                case "u":
                    if (number is { } u)
                    {
                        AddChar(u < 0 ? (char)(u + 65536) : (char)u);
                        SkipFallback();
                        return;
                    }
                    break;
                case "par" or "line":
                    AddChar('\n');
                    return;
                case "tab" or "cell":
                    AddChar('\t');
                    return;
                case "row":
                    AddChar('\n');
                    return;
                case "lquote": AddChar('\u2018'); return;
                case "rquote": AddChar('\u2019'); return;
                case "ldblquote": AddChar('\u201C'); return;
                case "rdblquote": AddChar('\u201D'); return;
                case "bullet": AddChar('\u2022'); return;
                case "endash": AddChar('\u2013'); return;
                case "emdash": AddChar('\u2014'); return;
            }

            // Control words not handled above start skipping their group if they follow \* or are
            // listed in SkipGroups.
            if (ignorable || SkipGroups.Contains(word))
                _state.Skip = true;
        }

        private void SkipFallback()
        {
            for (var i = 0; i < _state.UnicodeSkip && _pos < _rtf.Length; i++)
            {
                var c = _rtf[_pos];
                if (c is '{' or '}') return;
                if (c == '\\') { if (_pos + 3 < _rtf.Length && _rtf[_pos + 1] == '\'') _pos += 4; else return; }
                else _pos++;
            }
        }

        private void AddByte(byte value)
        {
            if (!Output) return;
            _bytes.Add(value);
        }

        private void AddChar(char c)
        {
            if (!Output) return;
            // Pending bytes are flushed first so the text stays in source order, and newlines are
            // written as CRLF.
            Flush();
            _text.Append(c == '\n' ? "\r\n" : c.ToString());
        }

        private void Flush()
        {
            if (_bytes.Count == 0) return;
            // Decoding the batch at once lets multibyte code pages combine bytes from adjacent \'
            // escapes into one character.
            _text.Append(_encoding.GetString(_bytes.ToArray()));
            _bytes.Clear();
        }
    }
}
