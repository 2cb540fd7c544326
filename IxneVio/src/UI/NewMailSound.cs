/*
 * Plays the sound for newly arrived mail. PlayFiles tries a list of candidate files in order and
 * falls back to PlayDefault, which first follows the user's sound-scheme entry for the mail event,
 * then a Windows media file, then a system sound.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;
using Microsoft.Win32;
using System.Media;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Ton für neu ankommende Nachrichten. Die Vorgabe folgt dem Windows-Ereignis
/// „Neue E-Mail-Benachrichtigung“ (Systemsound-Schema) – lässt sich die
/// Vorgabe nicht spielen, der Windows-Mailton bzw. ein Systemton.
/// </summary>
public static class NewMailSound
{
    public const string FileFilter = "WAV|*.wav";

    public static string WindowsMediaFolder
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Media");

    public static void PlayFiles(IEnumerable<string> files)
    {
        foreach (string file in files)
        {
            string path = Environment.ExpandEnvironmentVariables(file);
            // Environment variables in each entry are expanded first. The first existing file that
            // plays ends the search.
            if (File.Exists(path) && TryPlay(path))
            {
                return;
            }

            Log.Info($"Ton der Regel nicht gefunden oder nicht abspielbar: {path}");
        }

        PlayDefault();
    }

    public static void PlayDefault()
    {
        try
        {
            using RegistryKey? key = Registry.CurrentUser.OpenSubKey(
                @"AppEvents\Schemes\Apps\.Default\MailBeep\.Current");

            if (key != null)
            {
                string assigned = Environment.ExpandEnvironmentVariables(key.GetValue(null) as string ?? string.Empty);
                // An empty assignment means the scheme has no sound for this event, so nothing
                // plays and no fallback is tried. A missing key or an unplayable file moves on to
                // the fallbacks.
                if (assigned.Length == 0)
                {
                    return;
                }

                if (File.Exists(assigned) && TryPlay(assigned))
                {
                    return;
                }
            }

            string windows = Path.Combine(WindowsMediaFolder, "Windows Notify Email.wav");
            if (File.Exists(windows) && TryPlay(windows))
            {
                return;
            }

            SystemSounds.Asterisk.Play();
        }
        catch (Exception ex)
        {
            Log.Error("Ton für neue Nachrichten", ex);
        }
    }

    public static bool TryPlay(string path)
    {
        try
        {
            // Only the listed exception types count as a failure here. Other exceptions propagate:
            // PlayDefault's outer catch logs them, but PlayFiles does not catch them.
            new SoundPlayer(path).Play();
            return true;
        }
        catch (Exception ex) when (ex is InvalidOperationException
                                               or FileNotFoundException or IOException or UriFormatException)
        {
            Log.Error($"Ton abspielen: {path}", ex);
            return false;
        }
    }
}
