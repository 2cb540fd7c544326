/*
 * Copies mail from an Outlook store, reached through COM late binding, into a profile session.
 * FindStore picks the open store whose file path matches a given path. ImportFolders walks the
 * folder tree depth-first, making a target folder for each mail folder, filling it through
 * ImportItems and then recursing into its subfolders. COM collections, folders and items are
 * released in finally blocks, and COM or binder failures become entries in result.Errors instead
 * of stopping the run.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using System.Runtime.InteropServices;

namespace WelnoTix.MailClient.IxneVio.Import;

public static partial class PstMailImporter
{
    /// <summary>
    /// Returns the first store whose FilePath, expanded with Path.GetFullPath, equals path ignoring
    /// case, so path should already be a full path; non-matching stores are released here, but the
    /// returned store is not, and the caller must release it.
    /// </summary>
    static dynamic? FindStore(dynamic ns, string path)
    {
        dynamic stores = ns.Stores;
        try
        {
            // Outlook collections are 1-based, so the loop runs from 1 through Count inclusive.
            for (int i = 1; i <= (int)stores.Count; i++)
            {
                dynamic store = stores.Item(i);
                string p;
                try
                {
                    p = (string)S(store.FilePath);
                }
                catch (Exception ex) when (ex is COMException or Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                {
                    // A store whose FilePath cannot be read counts as having no path and is never
                    // matched.
                    p = string.Empty;
                }
                if (p.Length > 0 && string.Equals(Path.GetFullPath(p), path, StringComparison.OrdinalIgnoreCase))
                {
                    return store;
                }
                Release(store);
            }
            return null;
        }
        finally
        {
            Release(stores);
        }
    }

    static void ImportFolders(ProfileSession session, MailAccount account, dynamic source, FolderItem target,
                               PstImportResult result, string temp, IProgress<string>? progress, CancellationToken ct)
    {
        dynamic folders = source.Folders;
        try
        {
            for (int i = 1; i <= (int)folders.Count; i++)
            {
                // Cancellation is not caught below, so it ends the whole import after the finally
                // blocks release the current folder and collection.
                ct.ThrowIfCancellationRequested();
                dynamic folder = folders.Item(i);
                try
                {
                    // Mail-Ordner nach ItemType (0 = olMailItem) importieren,
                    // Kontakt- und Kalenderordner überspringen
                    if ((int)folder.DefaultItemType != 0) continue;
                    string name = (string)S(folder.Name);
                    // name is passed by ref, so the progress and error text use whatever value
                    // AddFolder leaves in it.
                    var mailFolder = PstImportCommon.AddFolder(session, account, target, ref name, result);

                    ImportItems(session, folder, mailFolder, name, result, temp, progress, ct);
                    // Subfolders go under the newly created folder, after its own items are done.
                    ImportFolders(session, account, folder, mailFolder, result, temp, progress, ct);
                }
                catch (Exception ex) when (ex is COMException or Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                {
                    // A failure here skips the rest of this folder and its subtree, but sibling
                    // folders still import.
                    result.Errors.Add(L.T("Ordner: {0}", ex.Message));
                }
                finally
                {
                    Release(folder);
                }
            }
        }
        finally
        {
            Release(folders);
        }
    }

    /// <summary>
    /// Imports the mail items of one Outlook folder, as <see cref="PstFileReader"/> does for the file: items
    /// that are not mail are counted, an item that cannot be read gets one error entry and the rest still
    /// import. Cancellation ends the folder; every item is released after use.
    /// </summary>
    static void ImportItems(ProfileSession session, dynamic folder, FolderItem target, string folderName,
                            PstImportResult result, string temp, IProgress<string>? progress, CancellationToken ct)
    {
        dynamic items = folder.Items;
        try
        {
            int total = (int)items.Count;
            // An empty folder returns before loading message IDs; the finally still releases
            // items.
            if (total <= 0) return;
            // Message-IDs already in the target folder, so PstImportCommon.Save counts re-imported
            // messages as duplicates.
            var existing = PstImportCommon.ExistingMessageIds(session, target);
            for (int i = 1; i <= total; i++)
            {
                ct.ThrowIfCancellationRequested();
                if (progress is not null) PstImportCommon.ReportItem(progress, folderName, i, total);
                dynamic? item = null;
                try
                {
                    MimeKit.MimeMessage message;
                    try
                    {
                        item = items.Item(i);
                        // Non-mail items are only counted; continue still runs the finally, so the
                        // item is released.
                        if ((int)item.Class != ClassMail)
                        {
                            result.NotMail++;
                            continue;
                        }
                        message = ToMime((object)item, temp);
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        string subject;
                        // Reading the subject may fail for the same broken item.
                        try { subject = S(item?.Subject); } catch (Exception) { subject = "?"; }
                        // For example, a failing item in Inbox with subject Hello gives "Inbox:
                        // „Hello“ – " followed by the exception message.
                        result.Errors.Add($"{folderName}: „{subject}“ – {ex.Message}");
                        continue;
                    }
                    // ReceivedTime, UnRead and FlagStatus are read outside the inner try, so a COM
                    // failure here ends this folder's import and is reported by ImportFolders.
                    DateTime received = item.ReceivedTime;
                    // The read flag passed on is the negation of UnRead.
                    PstImportCommon.Save(session, target, existing, message, !(bool)item.UnRead,
                        received, (int)item.FlagStatus, result);
                }
                finally
                {
                    Release(item);
                }
            }
        }
        finally
        {
            Release(items);
        }
    }
}
