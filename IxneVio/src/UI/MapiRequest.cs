/*
 * Reads a compose request, handed over as a UTF-8 text file of tab-separated lines with a leading
 * tag, into recipient lists, subject, body and attachments. Load unescapes every field, reads
 * attachment bytes at once and then deletes the whole folder that holds the request file.
 * CleanupStale removes request folders in the temp area that are more than a day old, which
 * catches what a failed or skipped deletion left behind.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using MimeKit;
using System.Text;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Eine Verfassen-Anfrage der MAPI-Hülle: Empfänger, Betreff, Text und Anlagen.
/// Die Hülle schreibt sie in eine kleine Datei, die Primärinstanz liest sie und
/// öffnet das Verfassen-Fenster – denselben Weg geht eine Link-/JSON-Übergabe.
/// </summary>
public sealed class MapiRequest
{
    public List<EmailContact> To { get; } = new();
    public List<EmailContact> Cc { get; } = new();
    public List<EmailContact> Bcc { get; } = new();
    public string Subject { get; private set; } = string.Empty;
    public string Body { get; private set; } = string.Empty;
    public List<EmailAttachment> Attachments { get; } = new();

    /// <summary>Liest die Anfragedatei. Die übergebenen Dateien werden – samt ihres
    /// Temp-Ordners – nach dem Einlesen gelöscht; sie gehören nur der Übergabe.</summary>
    public static MapiRequest Load(string path)
    {
        MapiRequest request = new();

        // Each line is split on raw tabs before unescaping, so a tab inside a field must arrive as
        // \t and becomes a real tab only afterwards. Lines with an unknown tag or too few fields
        // are ignored, and a later subject or body line overwrites an earlier one.
        foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
        {
            string[] parts = line.Split('\t').Select(Unescape).ToArray();
            switch (parts[0])
            {
                case "subject" when parts.Length > 1: request.Subject = parts[1]; break;
                case "body" when parts.Length > 1: request.Body = parts[1]; break;
                // The when guard covers all three tags. An empty or blank name field becomes null,
                // which leaves a contact with only an address.
                case "to" or "cc" or "bcc" when parts.Length > 2:
                    EmailContact contact = new()
                    {
                        Name = string.IsNullOrWhiteSpace(parts[1]) ? null : parts[1],
                        Email = parts[2]
                    };
                    List<EmailContact> list = parts[0] == "cc" ? request.Cc
                        : parts[0] == "bcc" ? request.Bcc : request.To;
                    list.Add(contact);
                    break;
                // Field 1 is the source file and field 2 the shown file name, whose extension
                // alone picks the MIME type. The bytes are read here because the folder is deleted
                // right after the loop.
                case "attach" when parts.Length > 2:
                    request.Attachments.Add(new EmailAttachment
                    {
                        FileName = parts[2],
                        ContentType = MimeTypes.GetMimeType(parts[2]),
                        Content = File.ReadAllBytes(parts[1])
                    });
                    break;
            }
        }

        TryDelete(Path.GetDirectoryName(path));
        return request;
    }

    public static void CleanupStale()
    {
        try
        {
            DirectoryInfo root = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "IxneVio", L.T("Mapi")));
            if (!root.Exists)
            {
                return;
            }

            foreach (DirectoryInfo folder in root.GetDirectories()
                .Where(d => d.CreationTimeUtc < DateTime.UtcNow.AddDays(-1)))
            {
                TryDelete(folder.FullName);
            }
        }
        catch (Exception ex)
        {
            Log.Error("MAPI-Anfragen aufräumen", ex);
        }
    }

    /// <summary>
    /// Failures from files in use or from missing rights are swallowed, and any other exception
    /// type reaches the caller.
    /// </summary>
    private static void TryDelete(string? folder)
    {
        try
        {
            if (folder != null && Directory.Exists(folder))
            {
                Directory.Delete(folder, recursive: true);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Eine noch in Benutzung befindliche Datei räumt der Aufräum-Lauf ab.
        }
    }

    /// <summary>
    /// In escapes, \n, \r and \t map to control characters and any other escaped character stands
    /// for itself, so \\ yields one backslash. A lone trailing backslash is kept. For example, a\tb
    /// becomes a, tab, b.
    /// </summary>
    private static string Unescape(string s)
    {
        if (!s.Contains('\\'))
        {
            return s;
        }

        StringBuilder sb = new(s.Length);
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c != '\\' || i + 1 == s.Length)
            {
                sb.Append(c);
                continue;
            }

            sb.Append(s[++i] switch { 'n' => '\n', 'r' => '\r', 't' => '\t', var n => n });
        }

        return sb.ToString();
    }
}
