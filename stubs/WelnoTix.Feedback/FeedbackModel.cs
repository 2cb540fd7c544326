// Stand-in for the data types of the vendor's feedback board client (WelnoTix.Feedback.Client), which no registry serves.
// The board is kept on this machine by FeedbackClient (see there).
using System.Net;

namespace WelnoTix.Feedback.Client;

/// <summary>Die Tafeln, auf denen Meldungen landen.</summary>
public enum FeedbackBoard { Feedback, Suggestion, Support, DevToDev }

/// <summary>Wie sich der Absender ausweist.</summary>
public enum FeedbackIdentityKind { Device, VerifiedEmail, LicenseId, PublisherContact }

/// <summary>Der Absender von Meldungen, Kommentaren und Stimmen.</summary>
public class FeedbackIdentity
{
    protected FeedbackIdentity(FeedbackIdentityKind kind, string email, string key, string? folder)
    {
        Kind = kind;
        Email = email;
        Key = key;
        Folder = folder;
    }

    public FeedbackIdentityKind Kind { get; }
    public string Email { get; protected set; }
    /// <summary>Woran die eigenen Meldungen und Stimmen erkannt werden.</summary>
    public string Key { get; protected set; }
    /// <summary>Der Ordner, in dem die Identität (und die Tafel) liegt, sonst <c>null</c>.</summary>
    public string? Folder { get; }

    /// <summary>Weist eine Anfrage an einen Dienst des Herstellers mit dieser Identität aus.</summary>
    public void ApplyTo(HttpRequestMessage request)
    {
        request.Headers.Remove("X-Feedback-Identity");
        request.Headers.Add("X-Feedback-Identity", Kind + ":" + Key);
    }

    public static FeedbackIdentity License(string email, string key)
        => new(FeedbackIdentityKind.LicenseId, email, "license:" + key, null);

    public static FeedbackIdentity Device(string folder)
    {
        var file = Path.Combine(folder, "feedback-device.id");
        string id;
        try
        {
            id = File.Exists(file) ? File.ReadAllText(file).Trim() : string.Empty;
            if (id.Length == 0)
            {
                id = Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(folder);
                File.WriteAllText(file, id);
            }
        }
        catch (IOException)
        {
            id = Environment.MachineName;
        }
        return new FeedbackIdentity(FeedbackIdentityKind.Device, string.Empty, "device:" + id, folder);
    }

    public static VerifiedEmailIdentity VerifiedEmail(string folder, string product) => new(folder, product);
}

/// <summary>Eine per Code bestätigte E-Mail-Adresse; gespeichert im Datenordner.</summary>
public sealed class VerifiedEmailIdentity : FeedbackIdentity
{
    internal VerifiedEmailIdentity(string folder, string product)
        : base(FeedbackIdentityKind.VerifiedEmail, string.Empty, string.Empty, folder)
    {
        File = Path.Combine(folder, product + ".feedback-email");
        try
        {
            if (System.IO.File.Exists(File)) Confirm(System.IO.File.ReadAllText(File).Trim(), save: false);
        }
        catch (IOException)
        {
        }
    }

    new string File { get; }

    /// <summary>Ob die Adresse bestätigt ist.</summary>
    public bool IsReady => Email.Length > 0;

    internal void Confirm(string email, bool save = true)
    {
        Email = email;
        Key = email.Length > 0 ? "email:" + email.ToLowerInvariant() : string.Empty;
        if (save)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(File)!);
            System.IO.File.WriteAllText(File, email);
        }
    }
}

/// <summary>Ein Fehler der Tafel.</summary>
public sealed class FeedbackException(string message, HttpStatusCode? statusCode = null, Exception? inner = null)
    : Exception(message, inner)
{
    public HttpStatusCode? StatusCode { get; } = statusCode;
    public bool IsUnreachable => StatusCode is null;
    public bool IsUnauthorized => StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden;
}

/// <summary>Was die Tafel annimmt.</summary>
public sealed record FeedbackConfig(bool Voting, int FilesPerPost, int FileBytes, bool AcceptsFiles, int MaxTextLength, bool Updates);

/// <summary>Eine Spalte (ein Stand) der Tafel.</summary>
public sealed record FeedbackStatus(string Id, string Name, string Color, bool Done);

/// <summary>Eine Datei, die mit einer Meldung oder einem Kommentar geschickt wird.</summary>
public sealed record FeedbackAttachment(string FileName, byte[] Data)
{
    public bool IsImage => FeedbackAttachments.IsImageName(FileName);
}

/// <summary>Eine gespeicherte Datei einer Meldung.</summary>
public sealed record FeedbackImageInfo(string Id, string FileName, long Size)
{
    public bool IsImage => FeedbackAttachments.IsImageName(FileName);
}

public static class FeedbackAttachments
{
    static readonly string[] ImageExtensions = [".png", ".jpg", ".jpeg", ".gif", ".bmp"];

    internal static bool IsImageName(string fileName)
        => ImageExtensions.Contains(Path.GetExtension(fileName).ToLowerInvariant());

    /// <summary>Größe für Menschen, z. B. „12 KB“.</summary>
    public static string SizeText(long bytes)
        => bytes < 1024 ? bytes + " B"
            : bytes < 1024 * 1024 ? Math.Round(bytes / 1024.0) + " KB"
            : Math.Round(bytes / (1024.0 * 1024), 1) + " MB";
}

/// <summary>Eine neue Meldung.</summary>
public sealed class FeedbackSubmission
{
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public string Context { get; set; } = string.Empty;
    public bool IsBug { get; set; }
    /// <summary>Wunsch: Update-Infos an die Adresse.</summary>
    public bool SubscribeUpdates { get; set; }
    /// <summary>Nach dem Senden: ob die Update-Infos bestellt sind.</summary>
    public bool UpdatesSubscribed { get; set; }
    public List<FeedbackAttachment> Images { get; } = [];
}

/// <summary>Eine Zeile der eigenen Meldungen.</summary>
public sealed record FeedbackSummary(string Id, string Text, FeedbackStatus Status, DateTime CreatedUtc, DateTime ChangedUtc,
    int Comments, bool Unread);

public sealed record FeedbackComment(string Author, bool FromTeam, DateTime CreatedUtc, string Text,
    FeedbackImageInfo[] Images, FeedbackImageInfo[] Files)
{
    public FeedbackImageInfo[] Attachments => [.. Images, .. Files];
}

/// <summary>Eine Meldung mit Verlauf.</summary>
public sealed record FeedbackDetail(string Id, string Text, FeedbackStatus Status, DateTime CreatedUtc, DateTime? DoneUtc,
    string Version, FeedbackComment[] Comments, FeedbackImageInfo[] Attachments);

/// <summary>Ein Vorschlag zur Abstimmung; <see cref="Mine"/> ist „yes“, „no“ oder leer.</summary>
public sealed record FeedbackVote(string Id, string Text, string Status, bool Open, int Yes, int No, string Mine);

/// <summary>Ob Update-Infos an die Adresse bestellt sind.</summary>
public sealed record UpdateStatus(bool Subscribed, string? Email);

public sealed class FeedbackClientOptions
{
    public string ServerUrl { get; set; } = string.Empty;
    public string Product { get; set; } = string.Empty;
    public FeedbackIdentity? Identity { get; set; }
    public FeedbackBoard Board { get; set; } = FeedbackBoard.Feedback;
    public string AppVersion { get; set; } = string.Empty;
}
