using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Reine Ordner-/Konto-Hilfsfunktionen für die Postfachansicht: Sortierung der Konten
/// und der Ordnerbaum (lokale Konten auf der Hauptebene voran, Systemordner zuerst).
/// Rein, ohne Zustand – einzeln testbar.
/// </summary>
public static class PimFolders
{
    /// <summary>
    /// Reihenfolge der Konten: lokale zuletzt, davor per Sortierfolge, dann nach Anzeigename.
    /// </summary>
    public static List<MailAccount> SortAccounts(IEnumerable<MailAccount> accounts) =>
        accounts.OrderBy(a => a.Kind == AccountKind.Local ? 1 : 0)
            .ThenBy(a => a.SortOrder)
            .ThenBy(a => a.DisplayName, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

    /// <summary>
    /// Gibt <paramref name="folders"/> als Baum in Anzeigereihenfolge zurück: Systemordner
    /// vor eigenen, dann nach Länge des Postfachnamens, Sortierfolge und Name – je Ebene.
    /// Ein Ordner gilt als Wurzel, wenn sein Elternordner fehlt oder nicht in der
    /// Liste steht (z. B. Teilmengen nach einer Suche).
    /// </summary>
    public static List<(FolderItem Folder, int Depth)> Tree(
        IEnumerable<FolderItem> folders, Func<FolderItem, bool>? isDefault = null)
    {
        // The list is materialised once because Walk filters it again on every level; a lazy
        // source would otherwise be enumerated per call.
        var all = folders.ToList();
        // A parent id that is not in this set makes its folder a root, so subsets after a search
        // still show every folder.
        var ids = all.Select(f => f.Id).ToHashSet();
        var result = new List<(FolderItem, int)>();
        Walk(null, 0);
        return result;

        void Walk(string? parentId, int depth)
        {
            // A parent cycle would recurse forever; past depth 32 the branch is dropped silently
            // and its folders never appear.
            if (depth > 32) return; // Sicherheitsnetz gegen defekte Eltern-Verweise
            foreach (var f in all
                         .Where(f => parentId is null
                             ? f.ParentId is null || !ids.Contains(f.ParentId)
                             : f.ParentId == parentId)
                         .OrderBy(f => (isDefault?.Invoke(f) ?? false) || f.IsDefault ? 0 : 1)
                         .ThenBy(f => f.Mailbox.Length)
                         .ThenBy(f => f.SortOrder)
                         .ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase))
            {
                // Depth-first, parent before children: the result is already in display order with
                // indentation depth.
                result.Add((f, depth));
                Walk(f.Id, depth + 1);
            }
        }
    }

    /// <summary>
    /// Kürzestes Intervall (Minuten) aller aktiven Konten mit Auto-Aktualisierung,
    /// <c>null</c>, wenn keines aktiv ist – dann gibt es im Postfach auch nichts von selbst
    /// zu aktualisieren.
    /// </summary>
    public static int? RefreshMinutes(IEnumerable<MailAccount> accounts)
    {
        var minutes = accounts
            .Where(a => a.Enabled && a.Kind != AccountKind.Local && a.SyncIntervalMinutes > 0)
            .Select(a => a.SyncIntervalMinutes)
            .ToList();
        // Min() throws on an empty sequence, so the empty case returns null instead; local,
        // disabled and zero-interval accounts never count.
        return minutes.Count > 0 ? minutes.Min() : null;
    }
}
