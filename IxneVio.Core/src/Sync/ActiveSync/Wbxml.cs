/*
 * Converts between ActiveSync XML trees and WBXML bytes. Element names travel as one-byte tokens
 * grouped into code pages: the static constructor builds the lookup tables from Pages, whose array
 * position is the page number, and Ns maps a page name to the XML namespace that stands for it.
 * Encode walks the tree depth-first and emits a page switch only when an element's page differs
 * from the one last used; Decode reads tokens back with a stack of open elements and throws
 * FormatException on truncated or malformed input. The opaque attribute lets Base64 text written
 * as raw bytes come back as the same Base64 text.
 */
using System.Text;
using System.Xml.Linq;

namespace WelnoTix.MailClient.IxneVio.Sync.ActiveSync;

/// <summary>
/// WBXML 1.3 codec with the ActiveSync code pages (MS-ASWBXML). Every code page is one XML
/// namespace (<see cref="Ns"/>); elements with the attribute <c>opaque="1"</c> carry Base64 text
/// that goes over the wire as OPAQUE bytes, and OPAQUE data read back gets the same attribute.
/// </summary>
public static class Wbxml
{
    /// <summary>
    /// These are WBXML global tokens; Decode tests for them before treating a byte as a tag, which
    /// is why tag tokens start at 0x05 and never collide with 0x00 to 0x04.
    /// </summary>
    private const byte SwitchPage = 0x00, End = 0x01, Entity = 0x02, StrI = 0x03, StrT = 0x83, Opaque = 0xC3;
    /// <summary>
    /// In a tag byte the low six bits are the token, 0x40 marks content ending in END, and 0x80
    /// marks attributes.
    /// </summary>
    private const byte HasContent = 0x40, HasAttributes = 0x80;

    /// <summary>Tag names per code page; the first name has token 0x05, "-" marks an unused token.</summary>
    private static readonly (string Name, string Tags)[] Pages =
    [
        ("AirSync", "Sync Responses Add Change Delete Fetch SyncKey ClientId ServerId Status Collection Class Version CollectionId GetChanges MoreAvailable WindowSize Commands Options FilterType Truncation RtfTruncation Conflict Collections ApplicationData DeletesAsMoves NotifyGUID Supported SoftDelete MIMESupport MIMETruncation Wait Limit Partial ConversationMode MaxItems HeartbeatInterval"),
        ("Contacts", "Anniversary AssistantName AssistantPhoneNumber Birthday Body BodySize BodyTruncated Business2PhoneNumber BusinessAddressCity BusinessAddressCountry BusinessAddressPostalCode BusinessAddressState BusinessAddressStreet BusinessFaxNumber BusinessPhoneNumber CarPhoneNumber Categories Category Children Child CompanyName Department Email1Address Email2Address Email3Address FileAs FirstName Home2PhoneNumber HomeAddressCity HomeAddressCountry HomeAddressPostalCode HomeAddressState HomeAddressStreet HomeFaxNumber HomePhoneNumber JobTitle LastName MiddleName MobilePhoneNumber OfficeLocation OtherAddressCity OtherAddressCountry OtherAddressPostalCode OtherAddressState OtherAddressStreet PagerNumber RadioPhoneNumber Spouse Suffix Title WebPage YomiCompanyName YomiFirstName YomiLastName CompressedRTF Picture Alias WeightedRank"),
        ("Email", "Attachment Attachments AttName AttSize Att0Id AttMethod AttRemoved Body BodySize BodyTruncated DateReceived DisplayName DisplayTo Importance MessageClass Subject Read To Cc From ReplyTo AllDayEvent Categories Category DtStamp EndTime InstanceType BusyStatus Location MeetingRequest Organizer RecurrenceId Reminder ResponseRequested Recurrences Recurrence Recurrence_Type Recurrence_Until Recurrence_Occurrences Recurrence_Interval Recurrence_DayOfWeek Recurrence_DayOfMonth Recurrence_WeekOfMonth Recurrence_MonthOfYear StartTime Sensitivity TimeZone GlobalObjId ThreadTopic MIMEData MIMETruncated MIMESize InternetCPID Flag FlagStatus ContentClass FlagType CompleteTime DisallowNewTimeProposal"),
        ("AirNotify", ""),
        ("Calendar", "TimeZone AllDayEvent Attendees Attendee Attendee_Email Attendee_Name Body BodyTruncated BusyStatus Categories Category CompressedRTF DtStamp EndTime Exception Exceptions Exception_Deleted Exception_StartTime Location MeetingStatus Organizer_Email Organizer_Name Recurrence Recurrence_Type Recurrence_Until Recurrence_Occurrences Recurrence_Interval Recurrence_DayOfWeek Recurrence_DayOfMonth Recurrence_WeekOfMonth Recurrence_MonthOfYear Reminder Sensitivity Subject StartTime UID Attendee_Status Attendee_Type - - - - - - - - DisallowNewTimeProposal ResponseRequested AppointmentReplyTime ResponseType CalendarType IsLeapMonth FirstDayOfWeek OnlineMeetingConfLink OnlineMeetingExternalLink ClientUid"),
        ("Move", "MoveItems Move SrcMsgId SrcFldId DstFldId Response Status DstMsgId"),
        ("GetItemEstimate", "GetItemEstimate Version Collections Collection Class CollectionId DateTime Estimate Response Status"),
        ("FolderHierarchy", "Folders Folder DisplayName ServerId ParentId Type Response Status ContentClass Changes Add Delete Update SyncKey FolderCreate FolderDelete FolderUpdate FolderSync Count Version"),
        ("MeetingResponse", "CalendarId CollectionId MeetingResponse RequestId Request Result Status UserResponse Version InstanceId"),
        ("Tasks", "Body BodySize BodyTruncated Categories Category Complete DateCompleted DueDate UtcDueDate Importance Recurrence Recurrence_Type Recurrence_Start Recurrence_Until Recurrence_Occurrences Recurrence_Interval Recurrence_DayOfMonth Recurrence_DayOfWeek Recurrence_WeekOfMonth Recurrence_MonthOfYear Recurrence_Regenerate Recurrence_DeadOccur ReminderSet ReminderTime Sensitivity StartDate UtcStartDate Subject CompressedRTF OrdinalDate SubOrdinalDate CalendarType IsLeapMonth FirstDayOfWeek"),
        ("ResolveRecipients", "ResolveRecipients Response Status Type Recipient DisplayName EmailAddress Certificates Certificate MiniCertificate Options To CertificateRetrieval RecipientCount MaxCertificates MaxAmbiguousRecipients CertificateCount Availability StartTime EndTime MergedFreeBusy Picture MaxSize Data MaxPictures"),
        ("ValidateCert", "ValidateCert Certificates Certificate CertificateChain CheckCRL Status"),
        ("Contacts2", "CustomerId GovernmentId IMAddress IMAddress2 IMAddress3 ManagerName CompanyMainPhone AccountName NickName MMS"),
        ("Ping", "Ping AutdState Status HeartbeatInterval Folders Folder Id Class MaxFolders"),
        ("Provision", "Provision Policies Policy PolicyType PolicyKey Data Status RemoteWipe EASProvisionDoc DevicePasswordEnabled AlphanumericDevicePasswordRequired DeviceEncryptionEnabled PasswordRecoveryEnabled - AttachmentsEnabled MinDevicePasswordLength MaxInactivityTimeDeviceLock MaxDevicePasswordFailedAttempts MaxAttachmentSize AllowSimpleDevicePassword DevicePasswordExpiration DevicePasswordHistory AllowStorageCard AllowCamera RequireDeviceEncryption AllowUnsignedApplications AllowUnsignedInstallationPackages MinDevicePasswordComplexCharacters AllowWiFi AllowTextMessaging AllowPOPIMAPEmail AllowBluetooth AllowIrDA RequireManualSyncWhenRoaming AllowDesktopSync MaxCalendarAgeFilter AllowHTMLEmail MaxEmailAgeFilter MaxEmailBodyTruncationSize MaxEmailHTMLBodyTruncationSize RequireSignedSMIMEMessages RequireEncryptedSMIMEMessages RequireSignedSMIMEAlgorithm RequireEncryptionSMIMEAlgorithm AllowSMIMEEncryptionAlgorithmNegotiation AllowSMIMESoftCerts AllowBrowser AllowConsumerEmail AllowRemoteDesktop AllowInternetSharing UnapprovedInROMApplicationList ApplicationName ApprovedApplicationList Hash AccountOnlyRemoteWipe"),
        ("Search", "Search - Store Name Query Options Range Status Response Result Properties Total EqualTo Value And Or FreeText - DeepTraversal LongId RebuildResults LessThan GreaterThan - - UserName Password ConversationId Picture MaxSize MaxPictures"),
        ("GAL", "DisplayName Phone Office Title Company Alias FirstName LastName HomePhone MobilePhone EmailAddress Picture Status Data"),
        ("AirSyncBase", "BodyPreference Type TruncationSize AllOrNone - Body Data EstimatedDataSize Truncated Attachments Attachment DisplayName FileReference Method ContentId ContentLocation IsInline NativeBodyType ContentType Preview BodyPartPreference BodyPart Status"),
        ("Settings", "Settings Status Get Set Oof OofState StartTime EndTime OofMessage AppliesToInternal AppliesToExternalKnown AppliesToExternalUnknown Enabled ReplyMessage BodyType DevicePassword Password DeviceInformation Model IMEI FriendlyName OS OSLanguage PhoneNumber UserInformation EmailAddresses SmtpAddress UserAgent EnableOutboundSMS MobileOperator PrimarySmtpAddress Accounts Account AccountId AccountName UserDisplayName SendDisabled - RightsManagementInformation"),
        ("DocumentLibrary", "LinkId DisplayName IsFolder CreationDate LastModifiedDate IsHidden ContentLength ContentType"),
        ("ItemOperations", "ItemOperations Fetch Store Options Range Total Properties Data Status Response Version Schema Part EmptyFolderContents DeleteSubFolders UserName Password Move DstFldId ConversationId MoveAlways"),
        ("ComposeMail", "SendMail SmartForward SmartReply SaveInSentItems ReplaceMime - Source FolderId ItemId LongId InstanceId Mime ClientId Status AccountId"),
        ("Email2", "UmCallerID UmUserNotes UmAttDuration UmAttOrder ConversationId ConversationIndex LastVerbExecuted LastVerbExecutionTime ReceivedAsBcc Sender CalendarType IsLeapMonth AccountId FirstDayOfWeek MeetingMessageType"),
        ("Notes", "Subject MessageClass LastModifiedDate Categories Category"),
    ];

    /// <summary>
    /// Maps a namespace name such as 'AirSync:' to its page number; Write uses it to find an
    /// element's page.
    /// </summary>
    private static readonly Dictionary<string, int> PageOfNamespace = new();
    /// <summary>
    /// Used only by Write; an element missing from this table cannot be encoded.
    /// </summary>
    private static readonly Dictionary<(int Page, string Name), byte> TokenOfName = new();
    /// <summary>
    /// Used only by Decode; a token missing from this table is still decoded, under a placeholder
    /// name.
    /// </summary>
    private static readonly Dictionary<(int Page, byte Token), string> NameOfToken = new();

    static Wbxml()
    {
        // The page number is the index in Pages, so reordering or removing an entry changes every
        // token's page on the wire.
        for (var page = 0; page < Pages.Length; page++)
        {
            PageOfNamespace[Ns(Pages[page].Name).NamespaceName] = page;
            var tags = Pages[page].Tags.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < tags.Length; i++)
            {
                // A '-' still takes its position, so the tags after it keep their token values.
                if (tags[i] == "-") continue;
                // The tag at index i gets token 0x05 + i; in AirSync, Sync is 0x05 and Responses
                // 0x06.
                TokenOfName[(page, tags[i])] = (byte)(0x05 + i);
                NameOfToken[(page, (byte)(0x05 + i))] = tags[i];
            }
        }
    }

    /// <summary>The XML namespace standing for a code page, e.g. <c>Ns("AirSync")</c>.</summary>
    public static XNamespace Ns(string codePage) => XNamespace.Get(codePage + ":");

    /// <summary>Encodes a document: WBXML 1.3, unknown public id, UTF-8, no string table.</summary>
    public static byte[] Encode(XElement root)
    {
        using var output = new MemoryStream();
        // The header is version 1.3 (0x03), public id 1 for unknown, charset 0x6A for UTF-8, and a
        // string table of length 0.
        output.Write([0x03, 0x01, 0x6A, 0x00]);
        // Page 0 is the page both encoder and decoder start in, so an AirSync root needs no
        // switch.
        var page = 0;
        Write(output, root, ref page);
        return output.ToArray();
    }

    private static void Write(Stream output, XElement element, ref int page)
    {
        // Elements outside the known namespaces or with names not in Pages throw ArgumentException
        // instead of being written.
        if (!PageOfNamespace.TryGetValue(element.Name.NamespaceName, out var elementPage)
            || !TokenOfName.TryGetValue((elementPage, element.Name.LocalName), out var token))
            throw new ArgumentException($"WBXML: unbekanntes Element {element.Name}");
        // page is passed by ref and shared across the whole walk, so after a child on another page
        // the next element switches back only if its own page differs.
        if (elementPage != page)
        {
            output.WriteByte(SwitchPage);
            output.WriteByte((byte)elementPage);
            page = elementPage;
        }
        var opaque = element.Attribute("opaque") != null;
        // An element with no children, empty text and no opaque attribute is written as the bare
        // token without the content bit and without END.
        if (!element.HasElements && element.Value.Length == 0 && !opaque)
        {
            output.WriteByte(token);
            return;
        }
        output.WriteByte((byte)(token | HasContent));
        // Child elements take priority; text mixed in beside child elements is not written.
        if (element.HasElements)
        {
            foreach (var child in element.Elements())
                Write(output, child, ref page);
        }
        else if (opaque)
        {
            // The opaque text must be valid Base64, otherwise Convert.FromBase64String throws
            // FormatException; the length follows OPAQUE as a multi-byte integer.
            var data = Convert.FromBase64String(element.Value);
            output.WriteByte(Opaque);
            WriteInt(output, data.Length);
            output.Write(data);
        }
        else
        {
            // Inline strings are UTF-8 terminated by a zero byte.
            output.WriteByte(StrI);
            output.Write(Encoding.UTF8.GetBytes(element.Value));
            output.WriteByte(0);
        }
        // END closes the content opened by the 0x40 bit.
        output.WriteByte(End);
    }

    private static void WriteInt(Stream output, int value)
    {
        // Multi-byte integer: 7 bits per byte, most significant first, continuation bit 0x80.
        Span<byte> buffer = stackalloc byte[5];
        // Five bytes suffice because 5 × 7 = 35 bits cover every 32-bit value; i counts down from
        // the end so groups are stored most significant first.
        var i = buffer.Length;
        var v = (uint)value;
        do
        {
            // The last byte written, the first one filled, has no continuation bit, all earlier
            // ones have it; 300 = 2 × 128 + 44 gives 0x82 0x2C, and 0 gives the single byte 0x00
            // because the loop runs at least once.
            buffer[--i] = (byte)((v & 0x7Fu) | (i == buffer.Length - 1 ? 0u : 0x80u));
            v >>= 7;
        } while (v != 0);
        // Only the filled tail of the buffer is written.
        output.Write(buffer[i..]);
    }

    /// <summary>Decodes a WBXML document; null for a document without a root element.</summary>
    public static XElement? Decode(byte[] data)
    {
        var reader = new Reader(data);
        reader.Byte(); // version
        // A public id of 0 means the id is given as a string table index, which is read and
        // ignored.
        if (reader.Int() == 0) reader.Int(); // public id given as string table index
        reader.Int(); // charset: ActiveSync always uses UTF-8
        // The string table is kept only for STR_T references.
        var table = reader.Bytes(reader.Int());
        var page = 0;
        XElement? root = null;
        // open holds the elements whose content is still being read; its top receives children and
        // text.
        var open = new Stack<XElement>();
        while (!reader.AtEnd)
        {
            var b = reader.Byte();
            switch (b)
            {
                case SwitchPage:
                    page = reader.Byte();
                    continue;
                // END with nothing open is malformed.
                case End:
                    if (open.Count == 0) throw new FormatException("WBXML: END ohne offenes Element.");
                    open.Pop();
                    continue;
                case StrI:
                    Text(open, reader.CString());
                    continue;
                case StrT:
                    var offset = reader.Int();
                    // A STR_T string runs from its offset to the next zero byte in the table, or
                    // to the table's end if there is none.
                    var stop = Array.IndexOf(table, (byte)0, offset);
                    Text(open, Encoding.UTF8.GetString(table, offset, (stop < 0 ? table.Length : stop) - offset));
                    continue;
                case Entity:
                    // ENTITY carries a Unicode code point as a multi-byte integer and adds that
                    // character as text.
                    Text(open, char.ConvertFromUtf32(reader.Int()));
                    continue;
                case Opaque:
                    if (open.Count == 0) throw new FormatException("WBXML: Daten außerhalb eines Elements.");
                    // Marking the element with opaque="1" lets Encode write it back as OPAQUE
                    // bytes instead of a string.
                    open.Peek().SetAttributeValue("opaque", "1");
                    Text(open, Convert.ToBase64String(reader.Bytes(reader.Int())));
                    continue;
            }
            // Tags with the attribute bit are rejected before any element is created.
            if ((b & HasAttributes) != 0) throw new FormatException("WBXML: Attribute werden von ActiveSync nicht verwendet.");
            var token = (byte)(b & 0x3F);
            // Pages beyond the table get the namespace 'PageN:' and unknown tokens the name
            // UnknownXX, so a document with unmapped tags still decodes.
            var ns = Ns(page < Pages.Length ? Pages[page].Name : "Page" + page);
            var name = NameOfToken.TryGetValue((page, token), out var known) ? known : $"Unknown{token:X2}";
            var element = new XElement(ns + name);
            // The first element at top level becomes the root; later top-level elements are
            // created but attached nowhere.
            if (open.Count > 0) open.Peek().Add(element);
            else root ??= element;
            // Only tags with the content bit stay open until a matching END.
            if ((b & HasContent) != 0) open.Push(element);
        }
        // A cut-off response must not pass as a shorter document.
        if (open.Count > 0) throw new FormatException("WBXML: Daten enden vorzeitig.");
        // A document with a header but no tags returns null.
        return root;
    }

    private static void Text(Stack<XElement> open, string text)
    {
        // Text outside any open element is malformed and throws.
        if (open.Count == 0) throw new FormatException("WBXML: Text außerhalb eines Elements.");
        open.Peek().Add(text);
    }

    /// <summary>
    /// Reads sequentially through the captured array; every read past the end throws
    /// FormatException instead of returning partial data.
    /// </summary>
    private sealed class Reader(byte[] data)
    {
        private int _position;

        public bool AtEnd => _position >= data.Length;

        public byte Byte() => _position < data.Length ? data[_position++] : throw new FormatException("WBXML: Daten enden vorzeitig.");

        public int Int()
        {
            var value = 0;
            // A multi-byte integer may use at most five bytes; a fifth byte that still has the
            // continuation bit set makes the number invalid.
            for (var i = 0; i < 5; i++)
            {
                var b = Byte();
                value = (value << 7) | (b & 0x7F);
                if ((b & 0x80) == 0) return value;
            }
            throw new FormatException("WBXML: ungültige Zahl.");
        }

        public byte[] Bytes(int count)
        {
            // A negative count or one reaching past the data throws before any byte is copied.
            if (count < 0 || _position + count > data.Length) throw new FormatException("WBXML: Daten enden vorzeitig.");
            var result = data.AsSpan(_position, count).ToArray();
            _position += count;
            return result;
        }

        public string CString()
        {
            // The string ends at the next zero byte; the position moves past that terminator.
            var stop = Array.IndexOf(data, (byte)0, _position);
            if (stop < 0) throw new FormatException("WBXML: Zeichenkette ohne Ende.");
            var text = Encoding.UTF8.GetString(data, _position, stop - _position);
            _position = stop + 1;
            return text;
        }
    }
}
