/*
 * Copies one mail store's complete data set into another, empty store, one collection at a time,
 * reporting progress for each step. CopyAsync first initializes both stores and calls
 * CheckTargetAsync, throwing if the target holds non-local accounts or any messages, events,
 * contacts, tasks or notes. Small collections are moved by CopyCollectionAsync in Id-ordered
 * pages. Messages are moved by CopyMessagesAsync, which transfers each page's MIME blobs in
 * parallel before saving that page's records.
 */
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Storage;

using static WelnoTix.Localization.L;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Fortschritt einer Profilkopie.</summary>
public sealed record CopyProgress(string Step, int Done, int Total);

/// <summary>
/// Kopiert den gesamten Satz persönlicher Daten von einer Datenablage in eine andere –
/// für den Einstiegsassistenten.
///
/// Das Zielprofil muss leer sein. Kopiert wird in Paketen; die MIME-Bytes einer Seite werden
/// je Nachricht parallel übertragen.
/// </summary>
public static class ProfileCopier
{
    /// <summary>
    /// Records per page for the small collections; messages use their own smaller page size.
    /// </summary>
    private const int PageSize = 500;

    /// <summary>
    /// Prüft, ob das Zielprofil wirklich leer ist. <c>null</c> bei leerem Profil, sonst eine
    /// Meldung. Die Kopie macht das zu ihrem ersten Schritt.
    /// </summary>
    public static async Task<string?> CheckTargetAsync(IMailStore target)
    {
        // Lokale Konten zählen nicht
        if ((await target.QueryAsync(Collections.Accounts, StoreQuery.All()).ConfigureAwait(false))
            .Any(a => a.Kind != AccountKind.Local))
            return T("Das Zielprofil enthält bereits E-Mail-Konten.");
        // All five count tasks start as soon as the array is built, so the counts run together;
        // they are awaited in array order, and the first collection with entries decides the
        // message.
        foreach (var (name, count) in new[]
        {
            (T("Nachrichten"), target.CountAsync(Collections.Messages, StoreQuery.All())),
            (T("Termine"), target.CountAsync(Collections.Events, StoreQuery.All())),
            ("Kontakte", target.CountAsync(Collections.Contacts, StoreQuery.All())),
            ("Aufgaben", target.CountAsync(Collections.Tasks, StoreQuery.All())),
            (T("Notizen"), target.CountAsync(Collections.Notes, StoreQuery.All())),
        })
        {
            if (await count.ConfigureAwait(false) > 0)
                return T("Das Zielprofil enthält bereits {0}.", name);
        }
        // Reached when the target has at most local accounts and none of the checked collections
        // has entries.
        return null;
    }

    public static async Task CopyAsync(
        IMailStore source, IMailStore target,
        IProgress<CopyProgress> progress, CancellationToken ct)
    {
        await source.InitializeAsync(ct).ConfigureAwait(false);
        await target.InitializeAsync(ct).ConfigureAwait(false);

        var emptyCheck = await CheckTargetAsync(target).ConfigureAwait(false);
        // The check's message is extended with the reason the copy stops; nothing has been written
        // to the target yet.
        if (emptyCheck is not null)
            throw new InvalidOperationException(emptyCheck
                + T(" Daten werden nur in ein leeres Profil übernommen."));

        // The emptiness check lets local accounts through and does not look at folders, categories
        // or settings, so these four collections are cleared here and afterwards hold only what
        // comes from the source.
        await target.DeleteManyAsync(Collections.Accounts, StoreQuery.All()).ConfigureAwait(false);
        await target.DeleteManyAsync(Collections.Folders, StoreQuery.All()).ConfigureAwait(false);
        await target.DeleteManyAsync(Collections.Categories, StoreQuery.All()).ConfigureAwait(false);
        await target.DeleteManyAsync(Collections.Settings, StoreQuery.All()).ConfigureAwait(false);

        // Each step finishes before the next starts, so a cancellation or failure leaves the
        // target holding exactly the steps completed so far.
        await CopyCollectionAsync(source, target, Collections.Accounts, T("Konten"), progress, ct).ConfigureAwait(false);
        await CopyCollectionAsync(source, target, Collections.Folders, T("Ordner"), progress, ct).ConfigureAwait(false);
        await CopyCollectionAsync(source, target, Collections.Categories, T("Kategorien"), progress, ct).ConfigureAwait(false);
        await CopyCollectionAsync(source, target, Collections.Signatures, T("Signaturen"), progress, ct).ConfigureAwait(false);
        await CopyCollectionAsync(source, target, Collections.Salutations, T("Anreden"), progress, ct).ConfigureAwait(false);
        await CopyCollectionAsync(source, target, Collections.AttachmentFolders, T("Anlagenordner"), progress, ct).ConfigureAwait(false);
        await CopyCollectionAsync(source, target, Collections.SenderChoices, T("Standardabsender"), progress, ct).ConfigureAwait(false);

        await CopyCollectionAsync(source, target, Collections.Templates, T("Vorlagen und Schnelltexte"), progress, ct).ConfigureAwait(false);
        await CopyCollectionAsync(source, target, Collections.CitationAnswers, T("Gelernte Antworten"), progress, ct).ConfigureAwait(false);
        await CopyCollectionAsync(source, target, Collections.Rules, T("Regeln"), progress, ct).ConfigureAwait(false);
        await CopyCollectionAsync(source, target, Collections.Settings, T("Einstellungen"), progress, ct).ConfigureAwait(false);

        await CopyCollectionAsync(source, target, Collections.Events, T("Termine"), progress, ct).ConfigureAwait(false);
        await CopyCollectionAsync(source, target, Collections.Contacts, "Kontakte", progress, ct).ConfigureAwait(false);
        await CopyCollectionAsync(source, target, Collections.Tasks, "Aufgaben", progress, ct).ConfigureAwait(false);
        await CopyCollectionAsync(source, target, Collections.Notes, T("Notizen"), progress, ct).ConfigureAwait(false);

        await CopyMessagesAsync(source, target, progress, ct).ConfigureAwait(false);

        await CopyCollectionAsync(source, target, Collections.Pending, T("Offene Aufträge"), progress, ct).ConfigureAwait(false);

        // A final report of 1 of 1 marks the end of the whole copy for the progress display.
        progress.Report(new CopyProgress(T("Fertig"), 1, 1));
    }

    /// <summary>Eine kleine Sammlung ohne Nachrichtenkörper in einem Rutsch je Seite.</summary>
    private static async Task CopyCollectionAsync<T>(
        IMailStore source, IMailStore target, CollectionDef<T> def, string step,
        IProgress<CopyProgress> progress, CancellationToken ct) where T : StoreItem
    {
        // The count is taken once, so the loop stops after that many records; if the source
        // shrinks meanwhile, the empty-page check below ends it early.
        var total = (int)await source.CountAsync(def, StoreQuery.All()).ConfigureAwait(false);
        var done = 0;
        progress.Report(new CopyProgress(step, 0, total));
        while (done < total)
        {
            ct.ThrowIfCancellationRequested();
            // Sorting by Id keeps offset paging stable: with 1200 records the pages are read at
            // offsets 0, 500 and 1000, hold 500, 500 and 200 records, and progress reports 500,
            // 1000 and 1200 of 1200.
            var page = await source.QueryAsync(def, StoreQuery.All().OrderByAsc("Id").Limit(PageSize, done))
                .ConfigureAwait(false);
            if (page.Count == 0) break;
            // The page's records are written to the target as they were read from the source.
            await target.UpsertManyAsync(def, page).ConfigureAwait(false);
            done += page.Count;
            progress.Report(new CopyProgress(step, done, total));
        }
    }

    private static async Task CopyMessagesAsync(
        IMailStore source, IMailStore target, IProgress<CopyProgress> progress, CancellationToken ct)
    {
        // Messages are paged at 100 instead of PageSize, since every message in a page may also
        // carry a MIME blob transferred along with it.
        const int messagePage = 100;
        var total = (int)await source.CountAsync(Collections.Messages, StoreQuery.All()).ConfigureAwait(false);
        var done = 0;
        progress.Report(new CopyProgress("Nachrichten", 0, total));

        while (done < total)
        {
            ct.ThrowIfCancellationRequested();
            var page = await source.QueryAsync(
                Collections.Messages, StoreQuery.All().OrderByAsc("Id").Limit(messagePage, done)).ConfigureAwait(false);
            if (page.Count == 0) break;

            // Only messages flagged with an available body have a blob to fetch; up to 8 transfers
            // run at once, and each callback changes only its own item.
            await Parallel.ForEachAsync(page.Where(i => i.BodyAvailable),
                new ParallelOptions { MaxDegreeOfParallelism = 8, CancellationToken = ct },
                async (item, token) =>
                {
                    var mime = await source.GetBlobAsync(item.Id).ConfigureAwait(false);
                    // A missing blob clears the flag, so the stored record says there is no body
                    // instead of pointing to a blob the target lacks.
                    if (mime is null) { item.BodyAvailable = false; return; }
                    // The blob is stored under the same Id as its message record.
                    await target.PutBlobAsync(item.Id, mime).ConfigureAwait(false);
                    // Körperfelder nur aus der MIME ergänzen, wenn sie im Datensatz noch fehlen
                    if (item.BodyText.Length == 0)
                    {
                        // Only the body fields are filled in; the headers copied with the record
                        // stay.
                        try { MessageMapper.Apply(item, MessageMapper.Parse(mime), headers: false); }
                        catch (FormatException) { /* kaputte MIME: Datensatz so übernehmen, wie er ist */ }
                    }
                }).ConfigureAwait(false);

            // Anhangsindex im Zielprofil zurücksetzen
            foreach (var item in page) item.AttachmentIndexed = false;

            // Records are written only after every blob transfer of the page has finished, so they
            // carry the flags and body fields set above, including the reset attachment index
            // flag.
            await target.UpsertManyAsync(Collections.Messages, page).ConfigureAwait(false);
            // Advancing by the page's actual count keeps the next offset aligned with the records
            // already copied.
            done += page.Count;
            progress.Report(new CopyProgress("Nachrichten", done, total));
        }
    }
}
