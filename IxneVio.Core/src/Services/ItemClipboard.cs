using System.Text;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Sync;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Erzeugt Dateien aus den ausgewählten Objekten, die die Zwischenablage
/// anhängt – genau so, als hätte der Benutzer sie im Explorer kopiert. Die
/// Nachrichten kommen im <c>.eml</c>-Format des Postfachs, die Termine und
/// Kontakte als iCal- und vCard-Dateien.
/// </summary>
public static class ItemClipboard
{
    /// <summary>Die ausgewählten Nachrichten als Dateien im MIME-Format.</summary>
    public static async Task<List<string>> MessageFilesAsync(
        ProfileSession session, IReadOnlyCollection<MailItem> items,
        System.Threading.CancellationToken ct = default)
    {
        var files = new List<(string Name, byte[] Bytes)>();
        foreach (var item in items)
        {
            // A message whose MIME source comes back null is skipped, so fewer paths than items
            // may be returned.
            var bytes = await session.Mail.GetMimeAsync(item, ct).ConfigureAwait(false);
            if (bytes != null)
                files.Add((ComposeLogic.SafeFileName(item.Subject) + ".eml", bytes));
        }
        return WriteFiles(files);
    }

    /// <summary>Die Kontakte als vCard-Dateien, eine je Kontakt.</summary>
    public static List<string> ContactFiles(IReadOnlyCollection<ContactItem> items)
        => WriteFiles(items.Select(c => (
            ContactCommands.SafeFileName(ContactText.DisplayForMail(c)) + ".vcf",
            Text(VCardConverter.ExportVCard(new[] { c })))).ToList());

    /// <summary>Die Termine als iCal-Dateien, einer je Termin.</summary>
    public static List<string> EventFiles(IReadOnlyCollection<CalendarEvent> items)
        => WriteFiles(items.Select(e => (
            ComposeLogic.SafeFileName(e.Subject) + ".ics",
            Text(IcsConverter.Export(e)))).ToList());

    /// <summary>Die Aufgaben als iCal-Dateien, eine je Aufgabe.</summary>
    public static List<string> TaskFiles(IReadOnlyCollection<TaskItem> items)
        => WriteFiles(items.Select(t => (
            ComposeLogic.SafeFileName(t.Subject) + ".ics",
            Text(DavTasks.Build(t)))).ToList());

    /// <summary>Die Notizen als Textdateien, eine je Notiz.</summary>
    public static List<string> NoteFiles(IReadOnlyCollection<NoteItem> items)
        => WriteFiles(items.Select(n => (
            ComposeLogic.SafeFileName(n.Title) + ".txt",
            Text(n.Text))).ToList());

    // ---- Text für den Programmweg -----------------------------------------

    /// <summary>
    /// Die ausgewählten Nachrichten als Text, in dem Absender, Empfänger und
    /// Inhalt darstehen – genug, um eine neue Nachricht daraus zu machen.
    /// </summary>
    public static string MessagesAsText(IReadOnlyCollection<MailItem> items)
        => Join(items.Select(i => string.Join(
            Environment.NewLine,
            L.T("Von: {0}", Address(i.FromName, i.FromAddress)),
            L.T("An: {0}", string.Join("; ", i.To.Select(a => Address(a.Name, a.Address)))),
            L.T("Gesendet: {0}", i.ReceivedUtc.ToLocalTime().ToString("g")),
            L.T("Betreff: {0}", i.Subject),
            string.Empty,
            i.BodyText.Length > 0 ? i.BodyText : i.Preview)));

    /// <summary>Die ausgewählten Kontakte als Text, mit allem, was sie ausmacht.</summary>
    public static string ContactsAsText(IReadOnlyCollection<ContactItem> items) => Join(items.Select(c =>
    {
        var lines = new List<string> { ContactText.DisplayForMail(c) };
        // The job title is shown only together with a company, never on its own.
        if (c.Company.Length > 0) lines.Add(c.JobTitle.Length > 0 ? c.JobTitle + ", " + c.Company : c.Company);
        lines.AddRange(c.Emails.Where(e => e.Length > 0));
        foreach (var (label, phone) in new[] { (L.T("Geschäftlich"), c.BusinessPhone), (L.T("Mobil"), c.MobilePhone), (L.T("Privat"), c.HomePhone) })
            if (phone.Length > 0) lines.Add(label + ": " + phone);
        return string.Join(Environment.NewLine, lines);
    }));

    /// <summary>Die ausgewählten Termine als Text, mit Zeit und Ort.</summary>
    public static string EventsAsText(IReadOnlyCollection<CalendarEvent> items) => Join(items.Select(e =>
    {
        var lines = new List<string> { e.Subject, Period(e) };
        if (e.Location.Length > 0) lines.Add(L.T("Ort: {0}", e.Location));
        // Removes the subject or the period line when either is empty.
        return string.Join(Environment.NewLine, lines.Where(l => l.Length > 0));
    }));

    /// <summary>Die ausgewählten Aufgaben als Text, mit Fälligkeit.</summary>
    public static string TasksAsText(IReadOnlyCollection<TaskItem> items) => Join(items.Select(t =>
    {
        var lines = new List<string> { t.Subject };
        if (t.DueDate is { } due) lines.Add(L.T("Fällig: {0}", due.ToString("d")));
        if (t.Body.Length > 0) lines.Add(t.Body);
        return string.Join(Environment.NewLine, lines);
    }));

    /// <summary>Die ausgewählten Notizen als Text.</summary>
    public static string NotesAsText(IReadOnlyCollection<NoteItem> items) => Join(items.Select(n => n.Text));

    /// <summary>
    /// Shows "Name &lt;address&gt;" when both parts are present, otherwise whichever one is
    /// non-empty. If both are empty the result is empty.
    /// </summary>
    private static string Address(string name, string address)
        => name.Length > 0 && address.Length > 0
            ? name + " <" + address + ">" : name.Length > 0 ? name : address;

    private static string Period(CalendarEvent e)
    {
        // A timed event shows the start date and time but only the end time, even when it ends on
        // a later day.
        if (!e.AllDay)
            return $"{e.StartUtc.ToLocalTime():g} – {e.EndUtc.ToLocalTime():t}";
        // An all-day event ends at midnight after its last day, so an end date one day after the
        // start is a single day and shows only the start date. Start 2024-05-03 with end
        // 2024-05-04 shows one date, while end 2024-05-06 shows a range. Equal start and end dates
        // also count as one day.
        return e.StartUtc.Date != e.EndUtc.Date.AddDays(-1) && e.StartUtc.Date != e.EndUtc.Date
            ? e.StartUtc.ToLocalTime().ToString("d") + " – " + e.EndUtc.ToLocalTime().ToString("d")
            : e.StartUtc.ToLocalTime().ToString("d");
    }

    /// <summary>
    /// Empty blocks are dropped, so items with no text leave no extra blank lines. The remaining
    /// blocks are separated by one blank line.
    /// </summary>
    private static string Join(IEnumerable<string> blocks)
        => string.Join(Environment.NewLine + Environment.NewLine, blocks.Where(b => b.Length > 0));

    /// <summary>
    /// UTF-8 without a byte-order mark, so .vcf, .ics and .txt files begin directly with their
    /// content.
    /// </summary>
    private static byte[] Text(string text) => new UTF8Encoding(false).GetBytes(text);

    /// <summary>Die Dateien an einen neuen, verborgenen Ablageplatz schreiben, schreibgeschützt.</summary>
    private static List<string> WriteFiles(IReadOnlyCollection<(string Name, byte[] Bytes)> files)
    {
        var paths = new List<string>();
        // With no items, no folder is created and the list stays empty.
        if (files.Count == 0) return paths;
        // Der Ablageplatz ist nur für den Benutzer, nicht für alle, die an diesen Rechner kommen.
        var folder = Path.Combine(Path.GetTempPath(), "IxneVio", Guid.NewGuid().ToString("N")[..8]);
        // The folder is created before any file is written, and every call gets a fresh one named
        // by eight hex digits of a new GUID. Files from one copy therefore never meet files from
        // another.
        FileNames.CreatePrivateFolder(folder, true);
        foreach (var (name, bytes) in files)
        {
            // Two items with the same subject would otherwise get the same name. UniquePath makes
            // each name distinct within the folder, so each item still gets its own file and its
            // own entry in the returned list.
            var path = AttachmentFiles.UniquePath(folder, AttachmentFiles.SafeName(name));
            File.WriteAllBytes(path, bytes);
            // The file is marked read-only only after it is written, since WriteAllBytes would
            // fail on a read-only file.
            File.SetAttributes(path, FileAttributes.ReadOnly);
            paths.Add(path);
        }
        return paths;
    }
}
