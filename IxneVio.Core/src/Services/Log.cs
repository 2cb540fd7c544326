/*
 * Appends timestamped lines to one log file per calendar day in the logs subfolder of the profile
 * data folder, and deletes log files whose last write is more than seven days old. Info and Error
 * both go through Write, which serializes appends with a lock and swallows I/O and access errors.
 * Cleanup is independent of writing.
 */
using System.IO;
using System.Linq;
using WelnoTix.MailClient.IxneVio.Profiles;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>

/// Eine Logdatei pro Tag im Datenordner; Dateien, die älter als sieben Tage sind, räumt

/// <see cref="Cleanup"/> weg.

/// </summary>

public static class Log

{

    /// <summary>
    /// Serializes appends within this process; the process id written into each line tells apart
    /// entries from several processes that share the same daily file.
    /// </summary>
    private static readonly object Sync = new();



    public static string Folder => Path.Combine(ProfileManager.DataFolder, "logs");



    public static void Info(string message) => Write("INFO", message);



    public static void Error(string message, System.Exception ex = null)

        => Write(ex is null ? "FEHLER" : "FEHLER", ex is null ? message : message + System.Environment.NewLine + ex);



    /// <summary>Eine Zeile mit Uhrzeit, Prozessnummer und Stufe anhängen; Schreibfehler bleiben still.</summary>

    static void Write(string level, string message)

    {

        // Only I/O and access errors are swallowed, so a failed log write does not reach the
        // caller; other exceptions still propagate.
        try

        {

            lock (Sync)

            {

                // The data folder is created before its logs subfolder.
                FileNames.CreatePrivateFolder(ProfileManager.DataFolder, true);

                FileNames.CreatePrivateFolder(Folder, true);

                File.AppendAllText(Path.Combine(Folder, $"IxneVio-{System.DateTime.Now:yyyyMMdd}.log"),

                    $"{System.DateTime.Now:HH:mm:ss.fff} [{System.Environment.ProcessId}] {level} {message}{System.Environment.NewLine}");

            }

        }

        catch (IOException) { }

        catch (System.UnauthorizedAccessException) { }

    }



    public static void Cleanup()

    {

        try

        {

            if (!Directory.Exists(Folder)) return;

            // Files qualify by last write time, so a file that was still appended to within the
            // last seven days is kept.
            foreach (string file in Directory.GetFiles(Folder, "*.log").Where(f => File.GetLastWriteTime(f) < System.DateTime.Now.AddDays(-7)))

                File.Delete(file);

        }

        catch (IOException) { }

        catch (System.UnauthorizedAccessException) { }

    }

}
