namespace WelnoTix.MailClient.Winform;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using WelnoTix.Localization;
using Microsoft.Win32;

/// <summary>
/// Öffnet Links aus der Anwendung heraus an das zum Schema registrierte Programm.
/// <para>
/// Schemata, die Code ausführen oder Dateien öffnen können, bleiben gesperrt (<c>file:</c>, <c>javascript:</c>, <c>search-ms:</c>, …),
/// <c>http:</c>, <c>https:</c>, <c>mailto:</c> und ähnliche werden direkt geöffnet, alle anderen nur nach einer Rückfrage.
/// Rückfragen stellt <see cref="LinkConfirmDialog"/>; die Freigabe gilt für den laufenden Prozess oder dauerhaft.
/// </para>
/// </summary>
public static class ExternalLinks
{
    /// <summary>Schemata, die ohne Rückfrage geöffnet werden.</summary>
    private static readonly HashSet<string> DirectSchemes = new(StringComparer.OrdinalIgnoreCase) { "http", "https", "mailto", "tel", "callto", "sip" };

    /// <summary>Schemata, die nie geöffnet und nie freigegeben werden.</summary>
    private static readonly HashSet<string> BlockedSchemes = new(StringComparer.OrdinalIgnoreCase)
    {
        "file", "javascript", "vbscript", "data", "about", "blob", "res", "shell", "hcp", "ms-msdt", "search-ms", "search",
        "ms-officecmd", "ms-appinstaller", "ms-excel", "ms-word", "ms-powerpoint", "ms-access", "ms-cxh", "ms-cxh-full",
        "ms-settings", "ms-its", "mk", "its", "jar", "ldap", "microsoft-edge", "ms-browser-extension", "ms-quick-assist",
    };

    /// <summary>Dateiname der Liste; ohne gesetzten <see cref="StorePath"/> bleibt die Freigabe allein im Speicher.</summary>
    public static string? StorePath { get; set; }

    /// <summary>Die dauerhaft freigegebenen Schemata, alphabetisch.</summary>
    public static IReadOnlyList<string> TrustedSchemes => LoadTrusted().OrderBy(scheme => scheme, StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// Ersetzt die Liste der dauerhaft freigegebenen Schemata und speichert sie.
    /// Gesperrte Schemata fallen still aus der Liste; Freigaben dieses Laufs bleiben nur, wenn sie auch in der neuen Liste stehen.
    /// </summary>
    public static void SetTrustedSchemes(IEnumerable<string> schemes)
    {
        // Entries are trimmed, a trailing colon is removed and the result is lower-cased. Empty
        // and blocked schemes are dropped, so a blocked scheme cannot be trusted through the
        // settings.
        _trustedSchemes = new(schemes.Select(static scheme => scheme.Trim().TrimEnd(':').ToLowerInvariant()).Where(scheme => scheme.Length > 0 && !BlockedSchemes.Contains(scheme)), StringComparer.OrdinalIgnoreCase);
        // Session approvals of schemes missing from the new list are revoked. Removing a scheme
        // therefore takes effect at once.
        ConfirmedSchemes.RemoveWhere(scheme => !_trustedSchemes.Contains(scheme));
        SaveTrusted();
    }

    public static string? Scheme(string? uri)
    {
        // Only an RFC 3986 style scheme at the very start is recognised. Anything else returns
        // null, and Open refuses it.
        var match = SchemeRegex.Match(uri ?? string.Empty);
        return match.Success ? match.Groups[1].Value.ToLowerInvariant() : null;
    }

    /// <summary>Öffnet die URI mit dem registrierten Programm; <c>false</c> bei fehlendem oder gesperrtem Schema, fehlendem Programm oder abgelehnter Rückfrage.</summary>
    public static bool Open(IWin32Window owner, string uri)
    {
        var scheme = Scheme(uri);
        // Blocked schemes are checked before anything else. They can never be opened, even if they
        // appear in the stored list.
        if (scheme is null || BlockedSchemes.Contains(scheme))
        {
            return false;
        }

        if (!DirectSchemes.Contains(scheme))
        {
            // Only schemes registered as a URL protocol are offered. Otherwise the shell would
            // show its own dialog or fail.
            if (!IsRegistered(scheme))
            {
                MessageBox.Show(owner, L.T("Für Links mit „{0}:“ ist auf diesem Computer kein Programm registriert.\n\n{1}", scheme, Shorten(uri)), L.T("Link öffnen"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            // Session approvals and stored approvals both skip the question.
            if (!ConfirmedSchemes.Contains(scheme) && !LoadTrusted().Contains(scheme))
            {
                using var dialog = new LinkConfirmDialog(uri, scheme, ProgramName(scheme));
                if (dialog.ShowDialog(owner) != DialogResult.OK)
                {
                    return false;
                }

                // OK without Session or Always opens the link once and records nothing.
                if (dialog.Choice == LinkTrust.Session)
                {
                    ConfirmedSchemes.Add(scheme);
                }
                else if (dialog.Choice == LinkTrust.Always)
                {
                    LoadTrusted().Add(scheme);
                    SaveTrusted();
                }
            }
        }

        // UseShellExecute passes the URI to the program registered for the scheme.
        try
        {
            Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
        }
        catch (Win32Exception)
        {
            return false;
        }

        return true;
    }

    /// <summary>Die Rückfrage nennt den Link nur leicht gekürzt, damit sie auf einen kleinen Monitor passt.</summary>
    private static string Shorten(string uri) => uri.Length > 300 ? uri[..300] + "…" : uri;

    /// <summary>Das Schema am Anfang der URI.</summary>
    private static readonly Regex SchemeRegex = new("^([a-z][a-z0-9+.\\-]*):", RegexOptions.IgnoreCase);

    /// <summary>Die dauerhaft freigegebenen Schemata; beim ersten Zugriff aus der Datei gelesen, Änderungen schreibt <see cref="SaveTrusted"/>.</summary>
    private static HashSet<string>? _trustedSchemes;

    /// <summary>Schemata, die nur für den laufenden Prozess freigegeben sind, seit er geöffnet wurde.</summary>
    private static readonly HashSet<string> ConfirmedSchemes = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Lädt die dauerhaft freigegebenen Schemata beim ersten Zugriff aus der Datei; gesperrte Schemata werden übergangen.</summary>
    private static HashSet<string> LoadTrusted()
    {
        if (_trustedSchemes is not null)
        {
            return _trustedSchemes;
        }

        // The set is created before reading. If reading fails it stays empty and cached, and the
        // file is not read again in this process.
        _trustedSchemes = new(StringComparer.OrdinalIgnoreCase);
        try
        {
            if (StorePath is not null && File.Exists(StorePath))
            {
                // A file that holds JSON null counts as an empty list.
                foreach (var entry in JsonSerializer.Deserialize<List<string>>(File.ReadAllText(StorePath)) ?? [])
                {
                    // Blocked schemes in the file are skipped, so editing the file by hand cannot
                    // unblock them.
                    if (!string.IsNullOrWhiteSpace(entry) && !BlockedSchemes.Contains(entry))
                    {
                        _trustedSchemes.Add(entry.ToLowerInvariant());
                    }
                }
            }
        }
        catch (Exception exception) when (exception is IOException or JsonException or UnauthorizedAccessException)
        {
            // Die Liste ist ein Komfort: ist sie nicht lesbar, wird wieder jedes berührte Schema erfragt.
        }

        return _trustedSchemes;
    }

    private static void SaveTrusted()
    {
        if (StorePath is null)
        {
            return;
        }

        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath)!);
            // The list is saved sorted through TrustedSchemes, which keeps the file stable between
            // saves.
            File.WriteAllText(StorePath, JsonSerializer.Serialize((IReadOnlyList<string>)TrustedSchemes, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Wie beim Lesen: das Speichern ist Komfort, die Freigabe bleibt bis zum Ende des Prozesses gültig.
        }
    }

    /// <summary>Prüft, ob auf diesem Computer ein Programm für das Schema registriert ist.</summary>
    private static bool IsRegistered(string scheme)
    {
        try
        {
            using var key = Registry.ClassesRoot.OpenSubKey(scheme);
            // A key under HKCR counts as a protocol only if it has a "URL Protocol" value.
            return key?.GetValue("URL Protocol") is not null;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Vorzugsweise der angezeigte Programmname, sonst der Kurztitel des Registrierungswertes (<c>URL:Steam Protocol</c>).</summary>
    private static string ProgramName(string scheme)
    {
        try
        {
            using var key = Registry.ClassesRoot.OpenSubKey(scheme);
            var value = key?.GetValue(null) as string;
            if (!string.IsNullOrWhiteSpace(value) && !value.StartsWith("URL:", StringComparison.OrdinalIgnoreCase))
            {
                return value;
            }

            // "URL:Steam Protocol" gives "Steam Protocol". An empty default value falls back to
            // the scheme name.
            return string.IsNullOrWhiteSpace(value) ? scheme : value[4..].Trim();
        }
        catch
        {
            return scheme;
        }
    }
}
