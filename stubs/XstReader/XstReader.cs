// Stand-in for the XstReader library (reader for Outlook data files .pst/.ost), which no package
// registry serves. Parsing the PST format would outgrow its only caller (IxneVio's PstFileReader),
// so this is a plain stand-in: opening a file reports that PST files can't be read here. The other
// members exist only so the caller compiles; without an opened file none of them is ever reached.
using WelnoTix.Localization;

namespace XstReader;

/// <summary>A read error of the data file.</summary>
public class XstException : Exception
{
    public XstException(string message) : base(message)
    {
    }
}

/// <summary>An opened Outlook data file.</summary>
public sealed class XstFile : IDisposable
{
    public XstFile(string path)
    {
        if (!File.Exists(path))
            throw new FileNotFoundException(L.T("Die Datei {0} wurde nicht gefunden.", path), path);
        throw new XstException(L.T("Outlook-Datendateien (.pst) können in dieser Ausgabe nicht gelesen werden."));
    }

    public XstFolder RootFolder => throw NotOpen();

    public void Dispose()
    {
    }

    internal static XstException NotOpen() => new(L.T("Die Outlook-Datendatei ist nicht geöffnet."));
}

/// <summary>One MAPI property.</summary>
public sealed class XstProperty
{
    public object? Value { get; init; }
}

/// <summary>The MAPI properties of an element.</summary>
public sealed class XstPropertySet
{
    public XstProperty? Get(ushort tag) => null;
}

/// <summary>Folder, message, recipient or attachment of the data file.</summary>
public abstract class XstElement
{
    public XstPropertySet Properties { get; } = new();

    public string? DisplayName { get; protected set; }

    public XstFile XstFile => throw XstFile.NotOpen();

    public void ClearContents()
    {
    }
}

public sealed class XstFolder : XstElement
{
    public int ContentCount => 0;

    public IEnumerable<XstFolder> GetFolders() => [];

    public IEnumerable<XstMessage> GetMessages() => [];
}

public sealed class XstMessage : XstElement
{
    public bool IsRead { get; }

    public DateTime? LastModificationTime { get; }

    public XstRecipientSet Recipients { get; } = new();

    public IEnumerable<XstAttachment> GetAttachments() => [];
}

public sealed class XstRecipientSet
{
    public IEnumerable<XstRecipient> Items => [];
}

public sealed class XstRecipient : XstElement
{
    public bool IsGeneratedFromMessageProperties { get; }
}

public sealed class XstAttachment : XstElement
{
    public bool IsFile { get; }

    public bool IsEmail { get; }

    public string? LongFileName { get; }

    public string? FileName { get; }

    public string? ContentId { get; }

    public XstMessage? AttachedEmailMessage => null;

    public void SaveToStream(Stream stream) => throw XstFile.NotOpen();
}
