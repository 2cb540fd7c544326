using Avalonia.Controls;
using Avalonia.Platform.Storage;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;
using System.IO;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

// Sichern mit Ziel – der Auswahl-Dialog von GTK nennt unter Linux den Dateinamen und
// fragt schon beim Anklicken nach dem Überschreiben, aber er hängt die Endung des
// Anhangs nicht an. Mit einem Ziel aus dem Dateisystem schreiben wir deshalb selbst
// und machen die Endung fest; andere Ziele laufen unverändert über den Dialog.
public static class AttachmentSave
{
    // Der Stream einer offenen Datei, oder null wenn der Vorgang anders endet
    // (Abbruch oder die Bestätigung beim Überschreiben wird verneint).
    public static async Task<Stream?> OpenAsync(Window owner, IStorageFile file,
        string originalName, string title)
    {
        // Null for targets without a local path, which get no extension fix.
        var chosen = file.TryGetLocalPath();
        if (chosen == null)
            return await file.OpenWriteAsync();

        var path = AttachmentFiles.KeepExtension(chosen, originalName);
        // The name already carries the extension, so the picker's own overwrite question has
        // covered it.
        if (path == chosen)
            return await file.OpenWriteAsync();

        // Bei der Endung ergänzen wir einen Namen, der noch nicht da ist. Was aber
        // schon da ist, soll gefragt werden: sonst würde Sichern still etwas ersetzen.
        if (File.Exists(path)
            && !await Dialogs.ConfirmAsync(owner, title,
                L.T("„{0}“ ist bereits vorhanden. Ersetzen?", Path.GetFileName(path))))
            return null;

        // Der Dialog legt die Datei leer an, bevor wir sie kennen: die leere Datei
        // darf nicht als Gegenstand des Überschreibens stehen bleiben.
        if (File.Exists(chosen) && new FileInfo(chosen).Length == 0)
            File.Delete(chosen);
        // Reached only when path is new or replacing it was confirmed; File.Create truncates an
        // existing file. The caller owns the returned stream.
        return File.Create(path);
    }
}
