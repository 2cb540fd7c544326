using System;
using System.Linq;
using System.Threading.Tasks;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Findet die E-Mail zu einer Aufgabe und ihren Text.</summary>
public static class TaskMailLink
{
    /// <summary>Die mit der Aufgabe verknüpfte E-Mail. Fehlt sie, wird für Aufgaben im Ordner
    /// „Gekennzeichnete E-Mails“ die jüngste gekennzeichnete E-Mail desselben Kontos mit gleichem
    /// Betreff geliefert.</summary>
    public static async Task<MailItem?> FindMailAsync(ProfileSession session, TaskItem task)
    {
        // A stored link wins. If the linked id no longer resolves, the subject fallback below is
        // used.
        if (!string.IsNullOrEmpty(task.LinkedMailId)
            && await session.Store.GetAsync<MailItem>(Collections.Messages,
                task.LinkedMailId).ConfigureAwait(false) is { } linked)
            return linked;
        // The subject is trimmed here, and candidates are trimmed and compared ignoring case.
        var subject = task.Subject.Trim();
        if (string.IsNullOrEmpty(task.FolderId) || subject.Length == 0)
            return null;
        var folder = await session.Store.GetAsync<FolderItem>(Collections.Folders,
            task.FolderId).ConfigureAwait(false);
        // The fallback applies only when the task's folder has exactly this name.
        if (folder?.Name != "Gekennzeichnete E-Mails")
            return null;
        // Only flagged messages of the task's own account are considered.
        var flagged = await session.Store.QueryAsync<MailItem>(Collections.Messages,
            StoreQuery.All().Where("AccountId", task.AccountId)
                .Where("Flag", QueryOp.Ne, FlagStatus.None)).ConfigureAwait(false);
        // If several messages match, the newest received one is returned. If none match, the
        // result is null.
        return flagged.Where(m => string.Equals(m.Subject.Trim(), subject, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(m => m.ReceivedUtc).FirstOrDefault();
    }

    /// <summary>Der Klartext der E-Mail; liefert die Vorschau, wenn der Körper leer ist.</summary>
    public static string BodyText(MailItem mail) =>
        mail.BodyText.Length > 0 ? mail.BodyText : mail.Preview;
}
