using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using System.Runtime.InteropServices;
using Microsoft.CSharp.RuntimeBinder;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>
/// Importiert eine Outlook-Datendatei (*.pst). Der Weg hier geht über
/// Outlook selbst: die Datei wird als zusätzlicher Speicher in Outlook
/// geöffnet, die Ordner werden eingelesen, danach wird der Speicher wieder
/// entfernt.
///
/// Bewusst spät gebunden (Dynamic-Aufrufe statt Interop-Referenz):
/// vorhandenes Outlook wird weiterverwendet.
///
/// Ohne Outlook gibt es einen zweiten Weg: <see cref="PstFileReader"/>
/// liest die Datei direkt.
///
/// Läuft an einem STA-Thread ― COM bündelt Outlook so (siehe
/// <see cref="StaThread"/>).
/// </summary>
public static partial class PstMailImporter
{
    // Outlook-OlItemType.olMailItem.
    private const int ItemTypeMail = 0;

    // Outlook-OlObjectClass.olMail – alles andere im Ordner ist keine
    // Nachricht, zum Beispiel ein Kalendertermin.
    private const int ClassMail = 43;

    // OlBodyFormat.
    private const int FormatHtml = 2;
    private const int FormatRichText = 3;

    // MAPI-Eigenschaften, die Outlook nicht ohne Weiteres liefert, sich aber
    // ueber PropertyAccessor holen lassen.
    private const string PropHeaders = "http://schemas.microsoft.com/mapi/proptag/0x007D001F";
    /// <summary>
    /// These are MAPI string property tags read through PropertyAccessor.
    /// </summary>
    private const string PropMessageId = "http://schemas.microsoft.com/mapi/proptag/0x1035001F";
    private const string PropContentId = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";
    private const string PropSmtpAddress = "http://schemas.microsoft.com/mapi/proptag/0x39FE001F";

    /// <summary>Ob der Import über Outlook läuft; sonst wird direkt aus der Datei gelesen.</summary>
    public static bool UsesOutlook => OutlookComReader.IsAvailable;

    public static async Task<PstImportResult> ImportAsync(
        ProfileSession session,
        string pstPath,
        PstImportTarget destination,
        IProgress<string> progress,
        CancellationToken ct)
    {
        // The absolute path is needed because the store lookup compares this path against the
        // paths Outlook reports.
        string fullPath = Path.GetFullPath(pstPath);
        // This runs before either import path, so an OST file is rejected whether or not Outlook
        // is installed.
        PstFileReader.ThrowIfOst(fullPath);
        if (UsesOutlook)
        {
            // StaThread.RunAsync runs Outlook automation on an STA thread. A null result means
            // Outlook could not be started, so the direct reader is used instead.
            var result = await StaThread.RunAsync(() => Run(session, fullPath, destination, progress, ct)).ConfigureAwait(false);
            if (result is not null)
                return result;
        }
        return await Task.Run(() => PstFileReader.Import(session, fullPath, destination, progress, ct), ct).ConfigureAwait(false);
    }

    private static PstImportResult Run(
        ProfileSession session,
        string pstPath,
        PstImportTarget destination,
        IProgress<string> progress,
        CancellationToken ct)
    {
        Type outlookType = OutlookComReader.ComType
                           ?? throw new InvalidOperationException(OutlookComReader.NotAvailableText());

        // Läuft Outlook schon? Dann darf es beim Aufräumen nicht geschlossen
        // werden – das Programm des Anwenders haengt an genau dieser Instanz.
        bool outlookWasRunning = Process.GetProcessesByName("OUTLOOK").Length > 0;

        dynamic application;
        try
        {
            application = Activator.CreateInstance(outlookType)
                          ?? throw new InvalidOperationException(L.T("Outlook konnte nicht gestartet werden."));
        }
        catch (COMException ex)
        {
            // Kein Outlook installiert: es gibt einen zweiten Weg, die Datei
            // direkt zu lesen – siehe PstFileReader.
            Log.Error("PST-Import: Outlook starten", ex);
            // A null result makes ImportAsync fall back to reading the file directly with
            // PstFileReader instead of failing.
            return null!;
        }

        dynamic? mapi = null, store = null, root = null;
        bool storeAdded = false;
        var result = new PstImportResult();
        // A GUID in the folder name keeps parallel imports from sharing a temp directory. The
        // finally block deletes the whole tree, and delete errors are ignored.
        string tempDir = Path.Combine(Path.GetTempPath(), "IxneVio-PST-" + Guid.NewGuid().ToString("N"));
        try
        {
            mapi = application.GetNamespace("MAPI");
            progress.Report(L.T("Outlook-Datendatei wird geöffnet…"));

            // Ist die Datei schon in Outlook eingebunden, wird sie nur
            // benutzt; sonst wird sie hinzugefügt und am Ende wieder entfernt.
            store = FindStore(mapi, pstPath);
            if (store == null)
            {
                mapi.AddStore(pstPath);
                storeAdded = true;
                // The store is looked up again after AddStore because AddStore returns nothing
                // usable. If the lookup still finds nothing, the file could not be opened.
                store = FindStore(mapi, pstPath)
                        ?? throw new InvalidOperationException(L.T("Outlook konnte die Datei „{0}“ nicht öffnen.", pstPath));
            }

            root = store.GetRootFolder();
            Directory.CreateDirectory(tempDir);

            (MailAccount account, FolderItem targetFolder) = PstImportCommon.PrepareTarget(session, destination, result);

            ImportFolders(session, account, root, targetFolder, result, tempDir, progress, ct);
            return result;
        }
        finally
        {
            // The store has to be removed before root, store and mapi are released, because
            // RemoveStore needs the live root folder object.
            try
            {
                // Nur einen selbst hinzugefügten Speicher wieder entfernen.
                if (storeAdded && root != null)
                {
                    // RemoveStore takes the store's root folder, not the path. It only runs when
                    // the store was added here, so a data file the user already had attached stays
                    // in Outlook.
                    mapi.RemoveStore(root);
                }
            }
            catch (Exception ex) when (ex is COMException || ex is RuntimeBinderException)
            {
                Log.Error("PST-Datei aus Outlook entfernen", ex);
            }

            Release(root);
            Release(store);
            Release(mapi);

            if (!outlookWasRunning)
            {
                try
                {
                    application.Quit();
                }
                catch (COMException) { }
            }
            // The application reference is released even when Quit fails or is skipped.
            Release(application);

            try
            {
                Directory.Delete(tempDir, recursive: true);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }

}
