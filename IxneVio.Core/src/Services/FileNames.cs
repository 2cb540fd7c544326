/*
 * Builds file-system names and folders from outside input. Sanitize swaps each character that
 * IsInvalidChar rejects for a replacement: control characters below 32 and the characters in
 * Invalid. CreatePrivateFolder makes or narrows a folder so that, outside Windows, only its owner
 * can use it.
 */
using System;
using System.IO;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Dateinamen aus Nutzer-, Server- und Mailinhalten.
/// </summary>
public static class FileNames
{
    public static bool IsInvalidChar(char c)
    {
        return c < 32 || Invalid.Contains(c);
    }

    /// <summary>
    /// Owner read, write and execute (0700); any permission bit outside this mask counts as too
    /// open.
    /// </summary>
    private const UnixFileMode OwnerOnly =
        UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute;

    /// <summary>
    /// Ein Ordner nur für den eigenen Benutzer.
    /// </summary>
    public static void CreatePrivateFolder(string path, bool tighten = true)
    {
        if (OperatingSystem.IsWindows())
        {
            Directory.CreateDirectory(path);
            return;
        }

        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path, OwnerOnly);
            return;
        }

        if (!tighten)
        {
            return;
        }

        try
        {
            UnixFileMode mode = File.GetUnixFileMode(path);
            // With 0755, mode & ~OwnerOnly leaves 0055, so the folder is reset to 0700; 0700 or
            // 0600 leave nothing and are not touched.
            if ((mode & ~OwnerOnly) != 0)
            {
                File.SetUnixFileMode(path, OwnerOnly);
            }
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            // Ein fremder Besitzer, den wir nicht ändern dürfen: so lassen.
        }
    }

    private const string Invalid = "\"<>|:*?\\/";

    public static string Sanitize(string name, char replacement = '_')
    {
        // The output has the same length as the input, so "a:b/c" becomes "a_b_c".
        return string.Create(name.Length, name, (span, s) =>
        {
            for (int i = 0; i < s.Length; i++)
            {
                span[i] = IsInvalidChar(s[i]) ? replacement : s[i];
            }
        });
    }
}
