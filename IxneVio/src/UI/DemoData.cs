/*
 * Fills a profile with sample data for screenshots: one IMAP account with categories, mails spread
 * over several folders, calendar events, contacts, tasks, notes, signatures, snippets, rules,
 * file-based mail templates and booking settings. SeedAsync stores the account and its standard
 * folders first, then runs the seed steps in a fixed order. Mail seeding creates the project and
 * newsletter folders that rule seeding later finds by name, and signature seeding saves the
 * account again with the new signature ids. All dates come from one Today value taken when the
 * class is first used, so relative days stay consistent across every step. The mail, calendar,
 * contact, task and note steps return early without seeding when their folder lookup yields null.
 */
using System.Drawing;
using System.Text;
using WelnoTix.Booking;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;
using MimeKit;
using MimeKit.Utils;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Demo-Inhalte für Screenshots: Konto mit mehreren Ordnern und Mails, Kalender, Kontakte, Aufgaben,
/// Notizen, Signaturen, Textbausteine, Vorlagen, Regel-Beispiele und die Terminbuchung.
/// </summary>
internal static class DemoData
{
    /// <summary>
    /// Used as the account name and again as the company name of the internal contacts and in the
    /// signature text.
    /// </summary>
    public const string AccountName = "Demo GmbH";
    /// <summary>
    /// Display name on outgoing mail, as organizer of every seeded event and in the From header of
    /// every message filed under Sent.
    /// </summary>
    public const string SenderName = "Anna Berger";
    /// <summary>
    /// Doubles as login user name and as the fallback To address for received mails whose target
    /// folder has no mailbox of its own.
    /// </summary>
    public const string SenderAddress = "anna.berger@demo-firma.example";

    // Beispiel-Links für die Demo-Inhalte.
    public const string NavisionLink = "navision://client/run?company=Demo%20GmbH&page=42&bookmark=24-0815";
    public const string TeamsLink = "https://teams.microsoft.com/l/meetup-join/demo-besprechung";

    /// <summary>Id der Vorlage „Angebot Photovoltaik“ (samt Firmenlayout).</summary>
    public const string OfferTemplateId = "angebot";

    /// <summary>
    /// Each of these subject and title properties calls L.T on every read instead of caching, so
    /// they yield the translation active at the moment they are read.
    /// </summary>
    public static string OfferSubject => L.T("Anfrage Photovoltaik-Anlage Lagerhalle");

    public static string SignatureSubject => L.T("Zusammenarbeit Wallboxen");

    public static string CallbackSubject => L.T("Rückruf wegen Wartungsvertrag");

    public static string NavisionSubject => L.T("Auftrag 24-0815 freigegeben");

    public static string CustomerMeetingSubject => L.T("Kundentermin Huber Bau");

    public static string TeamMeetingSubject => L.T("Teambesprechung");

    public static string GroupName => L.T("Projektteam Sonnenhof");

    public static string TaskSubject => L.T("Angebot Huber Bau kalkulieren");

    public static string NoteTitle => L.T("Ideen Messestand");

    /// <summary>
    /// Surname of the first seeded contact; kept as a plain constant because C passes it through
    /// without translating it.
    /// </summary>
    public const string ContactHuberName = "Huber";
    /// <summary>
    /// Used as a sender address, as a contact's email, as an attendee, and as the name and mailbox
    /// of an extra mailbox folder.
    /// </summary>
    public const string ColleagueMailbox = "thomas.gruber@demo-firma.example";
    public const string OfficeMailbox = "office@demo-firma.example";
    /// <summary>
    /// To address written into every received mail that is filed in the group folder.
    /// </summary>
    public const string GroupAddress = "alle@demo-firma.example";
    public static string ColleagueSubject => L.T("Urlaubsvertretung: Anfrage Speicher Nachrüstung");

    /// <summary>
    /// Display name of the group mail folder and of the group's To address; the group calendar's
    /// name also includes it.
    /// </summary>
    public static string GroupFolderName => L.T("Alle Mitarbeiter");
    public static string GroupSubject => L.T("Betriebsausflug: Anmeldung bis Freitag");

    public static string ProjectName => L.T("Projekt Sonnenhof");

    /// <summary>
    /// Read once during type initialization; every relative date below derives from it, so a run
    /// that crosses midnight still uses the earlier day for all items.
    /// </summary>
    private static readonly DateTime Today = DateTime.Today;

    /// <summary>
    /// The order of the steps matters: the account must be stored and its folders ensured before
    /// mail seeding asks for the inbox and sent folders, and rules must come after mail because
    /// they look up folders created there.
    /// </summary>
    public static async Task SeedAsync(ProfileSession session, string templateFile)
    {
        var store = session.Store;

        var account = new MailAccount
        {
            Kind = AccountKind.Imap,
            Name = AccountName,
            SenderName = SenderName,
            EmailAddress = SenderAddress,
            IncomingHost = "pop.demo-firma.example",
            SmtpHost = "smtp.demo-firma.example",
            UserName = SenderAddress,
            ComposeFont = new ComposeFont { Family = "Calibri", Size = 11, Color = "#1f3864" },
            SortOrder = 0
        };
        // The account is persisted before any folder is created so that folders and items can
        // refer to account.Id.
        await store.UpsertAsync(Collections.Accounts, account).ConfigureAwait(false);
        // Creates the account's standard folders; SeedMailAsync depends on the inbox and sent
        // folders from this call and stops if either is missing.
        await session.Accounts.EnsureAccountFoldersAsync(account).ConfigureAwait(false);

        // Categories are renamed before mails are stored, so the category names written onto
        // mails, events, contacts and tasks match names that exist.
        await SeedCategoriesAsync(session).ConfigureAwait(false);
        await SeedMailAsync(session, account).ConfigureAwait(false);
        await SeedCalendarAsync(session).ConfigureAwait(false);
        await SeedContactsAsync(session).ConfigureAwait(false);
        await SeedTasksAsync(session).ConfigureAwait(false);
        await SeedNotesAsync(session).ConfigureAwait(false);
        // Runs after account creation because it writes the new signature ids back onto the same
        // account object and upserts it again.
        await SeedSignatureAsync(session, account).ConfigureAwait(false);
        await SeedSnippetsAsync(session).ConfigureAwait(false);
        await SeedRulesAsync(session, account).ConfigureAwait(false);
        // Writes to the given template file instead of the session store, so it is the only step
        // that needs no session.
        await SeedTemplatesAsync(templateFile).ConfigureAwait(false);
        await SeedBookingAsync(session, account).ConfigureAwait(false);
    }

    /// <summary>
    /// Richtet die Terminbuchung für das Demo-Konto ein: drei Terminarten, Sprechzeiten von Montag bis Freitag
    /// und der Hauptkalender als Kalender für die Buchungen.
    /// </summary>
    private static async Task SeedBookingAsync(ProfileSession session, MailAccount account)
    {
        // Starts from the defaults built from the stored app options and the account, then
        // overrides slug, token, URL, calendar, description, types and hours.
        var settings = BookingSettings.CreateDefault(await AppOptions.LoadAsync(session.Store).ConfigureAwait(false), account);
        settings.Slug = "anna-berger";
        settings.Token = "demo";
        settings.PageUrl = "https://appointments.booking-host.example".TrimEnd('/') + "/" + settings.Slug;
        // Bookings only target a calendar if MainCalendar picks one from the calendar folders;
        // when it returns null the calendar list keeps whatever the defaults put there.
        var calendar = ItemService.MainCalendar(await session.Items.GetFoldersAsync(FolderKind.Calendar).ConfigureAwait(false));
        if (calendar is not null)
            settings.CalendarIds.Add(calendar.Id);

        var page = settings.Page;
        page.Description = L.T("Wählen Sie eine Terminart und eine freie Zeit – ich bestätige Ihre Anfrage so rasch wie möglich.");
        // Clearing first replaces any default appointment types, so the page offers exactly these
        // three.
        page.Types.Clear();
        page.Types.Add(new AppointmentType
        {
            Name = L.T("Erstgespräch (Telefon)"), Minutes = 15,
            Description = L.T("Kurz kennenlernen")
        });
        // A 60-minute consultation with 15 minutes of buffer; the on-site visit below uses 90 plus
        // 30.
        page.Types.Add(new AppointmentType
        {
            Name = L.T("Beratung Photovoltaik"), Minutes = 60, BufferMinutes = 15,
            Description = L.T("Online oder in unserem Büro")
        });
        page.Types.Add(new AppointmentType
        {
            Name = L.T("Besichtigung vor Ort"), Minutes = 90, BufferMinutes = 30,
            Description = L.T("Bei Ihnen, inkl. Anfahrt")
        });
        // The hours list is cleared and rebuilt: Monday to Thursday get a morning block and an
        // afternoon block with a lunch gap from 12:00 to 13:00.
        page.Hours.Clear();
        foreach (var day in new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday })
        {
            page.Hours.Add(new WeeklyHours { Day = day, From = "09:00", To = "12:00" });
            page.Hours.Add(new WeeklyHours { Day = day, From = "13:00", To = "17:00" });
        }
        // Friday only gets the morning block, so the week has nine hour ranges in total.
        page.Hours.Add(new WeeklyHours { Day = DayOfWeek.Friday, From = "09:00", To = "12:00" });

        // All changes are made on the in-memory settings and persisted in this single save at the
        // end.
        await settings.SaveAsync(session.Store).ConfigureAwait(false);
    }

    private static async Task SeedCategoriesAsync(ProfileSession session)
    {
        // Six names; only categories that already exist are renamed, and none are created here.
        var names = new[] { L.T("Kunde"), L.T("Intern"), ProjectName, L.T("Privat"), L.T("Wichtig"), L.T("Später") };
        // Existing categories are sorted by SortOrder so that names go onto them in their display
        // order.
        var existing = (await session.Store.QueryAsync<CategoryItem>(Collections.Categories, StoreQuery.All()).ConfigureAwait(false)).OrderBy(c => c.SortOrder).ToList();
        var index = 0;
        foreach (var category in existing)
        {
            // With eight existing categories the loop renames the first six and leaves the last
            // two untouched; with four, only the first four names are used.
            if (index >= names.Length)
                break;
            category.Name = names[index++];
            await session.Items.SaveCategoryAsync(category).ConfigureAwait(false);
        }
    }

    private static async Task SeedMailAsync(ProfileSession session, MailAccount account)
    {
        var store = session.Store;
        // Both special folders must exist; if either is missing the method returns before creating
        // any folders or mails.
        var inbox = await store.GetSpecialFolderAsync(account.Id, SpecialFolder.Inbox).ConfigureAwait(false);
        var sent = await store.GetSpecialFolderAsync(account.Id, SpecialFolder.Sent).ConfigureAwait(false);
        if (inbox is null || sent is null)
            return;

        // Created under the inbox; SeedRulesAsync later finds this folder by the same localized
        // ProjectName.
        var project = await session.Mail.CreateFolderAsync(account, inbox, ProjectName, FolderKind.Mail).ConfigureAwait(false);
        // The name stays untranslated here, and the rule lookup in SeedRulesAsync compares against
        // the same literal "Newsletter".
        var newsletters = await session.Mail.CreateFolderAsync(account, inbox, "Newsletter", FolderKind.Mail).ConfigureAwait(false);
        // Marks the inbox and the two new subfolders as favorites and saves each of them again.
        foreach (var folder in new[] { inbox, project, newsletters })
        {
            folder.IsFavorite = true;
            await session.Items.SaveFolderAsync(folder).ConfigureAwait(false);
        }

        // Each call adds a separate mailbox folder with its own inbox; mails tagged Colleague or
        // Office are filed into those inboxes.
        var colleague = await MailboxInboxAsync(session, account, ColleagueMailbox).ConfigureAwait(false);
        var office = await MailboxInboxAsync(session, account, OfficeMailbox).ConfigureAwait(false);
        // Returns the group's mail folder; the reference is kept so the loop can tell group mails
        // apart with ReferenceEquals.
        var group = await GroupFolderAsync(session, account).ConfigureAwait(false);

        // Each DemoMail is routed by its Folder tag; entries without one default to "Inbox" and to
        // read, so only those that set Read: false appear unread.
        var messages = new List<DemoMail>
        {
            // Posteingang — deutsche Geschäftsmails, HTML-formatiert; Footer wie Signatur gestaltet.
            new(L.T("Franz Huber"), "franz.huber@huber-bau.example", OfferSubject,
                P(L.T("Sehr geehrte Frau Berger,")) +
                P(L.T("wir planen für unsere neue Lagerhalle in Beispielhausen eine Photovoltaik-Anlage mit rund 120 kWp und würden uns über ein Angebot freuen.")) +
                P(L.T("Die Dachpläne und den Stromverbrauch des letzten Jahres finden Sie im Anhang. Ein Termin vor Ort wäre nächste Woche möglich.")) +
                P("Mit freundlichen Grüßen<br>Franz Huber<br>Huber Bau GmbH · Werkstraße 12 · 4600 Beispielhausen"),
                DaysAgo: 0, Hour: 8, Read: false, Categories: [L.T("Kunde")],
                Files: [("Stromverbrauch-2025.csv", L.T("Monat;kWh\r\nJänner;18400\r\nFebruar;17100\r\nMärz;16300\r\n")),
                        ("Dachplan-Lagerhalle.txt", L.T("Dachfläche Süd: 820 m²\r\nNeigung: 12°\r\n"))],
                High: true),
            new(L.T("Lisa Wagner"), "lisa.wagner@demo-firma.example", L.T("Protokoll Teambesprechung"),
                P(L.T("Hallo Anna,")) + P(L.T("anbei das Protokoll von Montag. Die offenen Punkte habe ich als Aufgaben verteilt.")) +
                "<ul><li>Messestand: Entwurf bis Freitag</li><li>Website: neue Referenzen</li><li>Urlaubsplanung Sommer</li></ul>" +
                P("Liebe Grüße<br>Lisa"),
                DaysAgo: 0, Hour: 7, Read: false, Categories: [L.T("Intern")]),
            new(L.T("Stefan Wimmer"), "s.wimmer@wimmer-elektro.example", SignatureSubject,
                P(L.T("Sehr geehrte Frau Berger,")) +
                P(L.T("wir installieren seit Kurzem Wallboxen für Firmenparkplätze und suchen einen Partner für Photovoltaik. Hätten Sie Interesse an einem Kennenlernen?")) +
                P(L.T("Mit freundlichen Grüßen")) +
                P("Ing. Stefan Wimmer<br>Leitung Vertrieb<br>Wimmer Elektrotechnik GmbH<br>Industriestraße 8<br>4600 Beispielhausen<br>Tel.: +43 7242 55180-12<br>Mobil: +43 664 1234567<br>Fax: +43 7242 55180-99<br>www.wimmer-elektro.example"),
                DaysAgo: 0, Hour: 6, Read: false),
            new(L.T("Stadtwerke Musterstadt"), "service@stadtwerke.example", L.T("Ihre Rechnung Oktober"),
                P(L.T("Sehr geehrte Kundin, sehr geehrter Kunde,")) +
                P(L.T("Ihre Rechnung für Oktober steht zum Download bereit. Der Betrag von 1.284,50 € wird am 15. abgebucht.")) +
                P(L.T("Ihre Stadtwerke")),
                DaysAgo: 1, Hour: 16,
                Files: [("Rechnung-Oktober.txt", L.T("Rechnungsbetrag: 1.284,50 EUR\r\n"))]),
            new(L.T("Martin Leitner"), "m.leitner@architektur-leitner.example", L.T("Projekt Sonnenhof – Pläne Stand 3"),
                P(L.T("Liebe Frau Berger,")) +
                P(L.T("die überarbeiteten Pläne für den Sonnenhof sind fertig. Die Änderungen am Technikraum sind eingearbeitet.")) +
                P(L.T("Können wir die Pläne am Donnerstag gemeinsam durchgehen?")) + P("Beste Grüße<br>Martin Leitner"),
                DaysAgo: 1, Hour: 11, Read: false, Flagged: true, Categories: [ProjectName], Folder: "Project"),
            new(L.T("Sabine Koller"), "sabine.koller@koller-energie.example", CallbackSubject,
                P(L.T("Hallo Frau Berger,")) +
                P(L.T("bitte rufen Sie mich wegen der Verlängerung des Wartungsvertrags zurück – am besten vormittags.")) +
                P("Danke und liebe Grüße<br>Sabine Koller<br>+49 30 23125 199"),
                DaysAgo: 2, Hour: 9, Flagged: true, Categories: [L.T("Kunde")]),
            // Mail mit Navision-Link.
            new(L.T("Lisa Wagner"), "lisa.wagner@demo-firma.example", NavisionSubject,
                P(L.T("Hallo Anna,")) +
                P(L.T("der Auftrag 24-0815 von Huber Bau ist freigegeben. Hier der Beleg direkt in der Warenwirtschaft:")) +
                P("<a href=\"" + NavisionLink + "\">Auftrag 24-0815 in Navision öffnen</a>") +
                P("Liebe Grüße<br>Lisa"),
                DaysAgo: 1, Hour: 9, Read: false, Categories: [L.T("Intern")]),
            new("IT-Service", "it@demo-firma.example", L.T("Wartungsfenster Samstag"),
                P(L.T("Liebe Kolleginnen und Kollegen,")) +
                P(L.T("am Samstag von 8 bis 12 Uhr werden die Server gewartet. In dieser Zeit sind Laufwerke und VPN nicht erreichbar.")) +
                P(L.T("Euer IT-Service")),
                DaysAgo: 3, Hour: 14, Categories: [L.T("Intern")]),
            new("Energie-Newsletter", "news@energie-aktuell.example", L.T("Förderungen 2026: Das ändert sich"),
                P("<b>Neue Förderrichtlinien für Photovoltaik</b>") +
                P(L.T("Ab Jänner gelten neue Fördersätze für Anlagen bis 500 kWp. Die wichtigsten Änderungen im Überblick …")),
                DaysAgo: 4, Hour: 6, Folder: "Newsletter"),
            new(L.T("Thomas Gruber"), ColleagueMailbox, L.T("Mittagessen Freitag?"),
                P(L.T("Hi Anna,")) + P(L.T("hast du Freitag Zeit für ein Mittagessen? Ich würde gern kurz über den Messestand reden.")) + P(L.T("Thomas")),
                DaysAgo: 5, Hour: 12, Categories: [L.T("Privat")]),
            new(L.T("Martin Leitner"), "m.leitner@architektur-leitner.example", L.T("Projekt Sonnenhof – Terminvorschlag Baustelle"),
                P(L.T("Liebe Frau Berger,")) + P(L.T("für die Baustellenbegehung schlage ich den 12. um 10 Uhr vor.")) + P("Beste Grüße<br>Martin Leitner"),
                DaysAgo: 6, Hour: 10, Categories: [ProjectName], Folder: "Project"),
            new(L.T("Messe Beispielhausen"), "aussteller@messe.example", L.T("Ausstellerunterlagen Energiesparmesse"),
                P(L.T("Sehr geehrte Aussteller,")) + P(L.T("anbei erhalten Sie die Unterlagen für den Aufbau. Aufbautag ist Mittwoch ab 7 Uhr.")) + P(L.T("Ihr Messeteam")),
                DaysAgo: 8, Hour: 15, Files: [("Aufbauplan.txt", L.T("Halle 20, Stand 214\r\n"))]),
            // Gesendet.
            new(SenderName, SenderAddress, L.T("AW: Anfrage Wärmepumpe Einfamilienhaus"),
                P(L.T("Sehr geehrter Herr Maier,")) + P(L.T("vielen Dank für Ihre Anfrage. Gerne kommen wir nächste Woche zu einer Besichtigung vorbei.")) + P("Mit freundlichen Grüßen<br>Anna Berger"),
                DaysAgo: 2, Hour: 15, Read: true, Folder: "Sent"),
            new(SenderName, SenderAddress, L.T("Angebot Wartungsvertrag 2026"),
                P(L.T("Sehr geehrte Frau Koller,")) + P(L.T("anbei unser Angebot für die Verlängerung des Wartungsvertrags.")) + P("Mit freundlichen Grüßen<br>Anna Berger"),
                DaysAgo: 6, Hour: 9, Folder: "Sent"),
            // Postfach des Kollegen.
            new(L.T("Karl Steiner"), "k.steiner@steiner-hof.example", ColleagueSubject,
                P(L.T("Hallo Herr Gruber,")) + P(L.T("wir haben vor zwei Jahren unsere PV-Anlage bei Ihnen gekauft und möchten jetzt einen Stromspeicher nachrüsten. Was würde das kosten?")) + P("Viele Grüße<br>Karl Steiner"),
                DaysAgo: 0, Hour: 9, Read: false, Categories: [L.T("Kunde")], Folder: "Colleague"),
            // Gemeinsames Office-Postfach.
            new(L.T("Maria Hofer"), "maria.hofer@example.com", L.T("Bewerbung Lehrstelle Elektrotechnik"),
                P(L.T("Sehr geehrte Damen und Herren,")) + P(L.T("anbei sende ich Ihnen meine Bewerbung für die Lehrstelle als Elektrotechnikerin.")) + P("Mit freundlichen Grüßen<br>Maria Hofer"),
                DaysAgo: 1, Hour: 13, Read: false, Folder: "Office"),
            new(L.T("Paketdienst"), "noreply@paketdienst.example", L.T("Ihre Sendung wurde zugestellt"),
                P(L.T("Ihre Sendung 1234 5678 wurde heute um 10:42 Uhr zugestellt.")),
                DaysAgo: 2, Hour: 11, Folder: "Office"),
            // Gruppen-Ordner.
            new(L.T("Lisa Wagner"), "lisa.wagner@demo-firma.example", GroupSubject,
                P(L.T("Hallo zusammen,")) + P(L.T("der Betriebsausflug geht heuer an den Attersee. Bitte meldet euch bis Freitag hier in der Gruppe an.")) + P(L.T("Lisa")),
                DaysAgo: 0, Hour: 10, Read: false, Folder: "Group"),
            new(L.T("Thomas Gruber"), ColleagueMailbox, "AW: " + GroupSubject,
                P(L.T("Bin dabei – und bringe den Kuchen mit!")) + P(L.T("Thomas")),
                DaysAgo: 0, Hour: 11, Read: true, Folder: "Group")
        };

        // Each demo entry becomes a real MIME message, is serialized, and is stored as a mail item
        // in its target folder.
        foreach (var demo in messages)
        {
            // Unknown tags and the default "Inbox" both fall through to the inbox.
            var folder = demo.Folder switch
            {
                "Sent" => sent,
                "Project" => project,
                "Newsletter" => newsletters,
                "Colleague" => colleague,
                "Office" => office,
                "Group" => group,
                _ => inbox
            };

            var mime = new MimeMessage();
            // Sent mails always carry the account as sender and a generic customer as recipient,
            // whatever FromName and FromAddress say.
            if (demo.Folder == "Sent")
            {
                mime.From.Add(new MailboxAddress(SenderName, SenderAddress));
                mime.To.Add(new MailboxAddress(L.T("Kunde"), "kunde@example.com"));
            }
            else
            {
                mime.From.Add(new MailboxAddress(demo.FromName, demo.FromAddress));
                // The recipient depends on the folder: the group address for the group folder, the
                // folder's own mailbox address when it has one, and the account address otherwise.
                mime.To.Add(ReferenceEquals(folder, group)
                    ? new MailboxAddress(GroupFolderName, GroupAddress)
                    : folder.Mailbox.Length > 0
                        ? MailboxAddress.Parse(folder.Mailbox)
                        : new MailboxAddress(SenderName, SenderAddress));
            }
            mime.Subject = demo.Subject;
            // Date is Today minus DaysAgo plus Hour plus subject length modulo 50 minutes; a
            // 37-character subject two days back at hour 9 gives 09:37 two days ago, and a
            // 63-character one gives 09:13. DateTime.Today is local, so the offset is the local
            // one.
            mime.Date = new DateTimeOffset(Today.AddDays(-demo.DaysAgo).AddHours(demo.Hour).AddMinutes(demo.Subject.Length % 50));
            // Each message gets a fresh Message-ID under the demo domain, so seeding twice creates
            // distinct messages.
            mime.MessageId = MimeUtils.GenerateMessageId("demo-firma.example");
            if (demo.High)
                mime.Importance = MessageImportance.High;
            // The body is wrapped in a div that sets font family and size, so every demo mail
            // renders in the same 11pt face.
            var builder = new BodyBuilder
            {
                HtmlBody = "<div style=\"font-family:Segoe UI,Arial,sans-serif;font-size:11pt\">" + demo.Html + "</div>"
            };
            // A null Files array counts as none; each attachment's text is encoded as UTF-8 bytes.
            foreach (var (name, content) in demo.Files ?? [])
                builder.Attachments.Add(name, Encoding.UTF8.GetBytes(content));
            mime.Body = builder.ToMessageBody();

            // The serialized size is passed into CreateItem, and the same bytes are handed to
            // SaveBodyAsync afterwards.
            var bytes = MessageMapper.ToBytes(mime);
            var item = MessageMapper.CreateItem(mime, folder.AccountId, folder.Id, bytes.Length);
            // Read state, flag and categories are set on the item after CreateItem and before it
            // is saved, so the demo values are what goes into the save call.
            item.IsRead = demo.Read;
            item.Flag = demo.Flagged ? FlagStatus.Flagged : FlagStatus.None;
            // Copies the categories into a new array; null means no categories.
            item.Categories = [.. demo.Categories ?? []];
            await MessageMapper.SaveBodyAsync(session.Store, item, bytes).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Wraps a fragment in a paragraph without escaping, so callers can pass markup such as
    /// &lt;br&gt; and &lt;b&gt;.
    /// </summary>
    private static string P(string html) => "<p>" + html + "</p>";

    /// <summary>
    /// Legt einen zusätzlichen, nicht synchronisierten Postfach-Ordner mit eigenem Posteingang an.
    /// </summary>
    private static async Task<FolderItem> MailboxInboxAsync(ProfileSession session, MailAccount account, string mailbox)
    {
        // Parent node for the extra mailbox: no sync, RemoteId prefixed with "mbx:", and SortOrder
        // 1000 so it is listed after the regular folders with smaller sort values.
        var folder = new FolderItem
        {
            AccountId = account.Id, Kind = FolderKind.Mail, Mailbox = mailbox,
            Name = mailbox, RemoteId = "mbx:" + mailbox, NoSync = true, SortOrder = 1000
        };
        // The inbox is a child of the parent through folder.Id and uses the standard inbox display
        // name and order.
        var inbox = new FolderItem
        {
            AccountId = account.Id, Kind = FolderKind.Mail, Mailbox = mailbox,
            ParentId = folder.Id, Name = FolderNames.Display(SpecialFolder.Inbox),
            Special = SpecialFolder.Inbox, SortOrder = FolderNames.Order(SpecialFolder.Inbox)
        };
        // Both folders are written in one call, bypassing the mail service's folder creation.
        await session.Store.UpsertManyAsync(Collections.Folders, new List<FolderItem> { folder, inbox }).ConfigureAwait(false);
        // Only the inbox is returned, since mails are filed there rather than in the parent node.
        return inbox;
    }

    /// <summary>
    /// Gruppen-Ordner: Bereich „Gruppen“ mit einer Gruppe samt deren Kalender.
    /// </summary>
    private static async Task<FolderItem> GroupFolderAsync(ProfileSession session, MailAccount account)
    {
        // Top-level "Gruppen" node; SortOrder 1001 places it after the extra mailbox nodes with
        // 1000.
        var container = new FolderItem
        {
            AccountId = account.Id, Kind = FolderKind.Mail, Mailbox = "grp:", Name =  L.T("Gruppen"),
            RemoteId = "grp:", NoSync = true, SortOrder = 1001
        };
        // The group mail folder sits under the container and shares its "grp:demo-alle" mailbox
        // and RemoteId with the calendar below.
        var group = new FolderItem
        {
            AccountId = account.Id, Kind = FolderKind.Mail, Mailbox = "grp:demo-alle",
            RemoteId = "grp:demo-alle", ParentId = container.Id, Name = GroupFolderName
        };
        // Kalenderordner der Gruppe.
        var groupCalendar = new FolderItem
        {
            AccountId = account.Id, Kind = FolderKind.Calendar, Mailbox = "grp:demo-alle",
            RemoteId = "grp:demo-alle", Name = L.T("Kalender ({0})", GroupFolderName)
        };
        // The group calendar has no ParentId and a different Kind, so it is not nested under the
        // mail container.
        await session.Store.UpsertManyAsync(Collections.Folders, new List<FolderItem> { container, group, groupCalendar }).ConfigureAwait(false);
        // The mail folder is returned because the seeded group mails and the To-address choice in
        // SeedMailAsync refer to it.
        return group;
    }

    /// <summary>Tag des Kundentermins: morgen, an einem Sonntag heute.</summary>
    public static DateTime MeetingDay
        => Today.DayOfWeek == DayOfWeek.Sunday ? Today : Today.AddDays(1);

    /// <summary>
    /// Start of the current week. In C# unary minus binds before %, and the remainder keeps the
    /// dividend's sign: Wednesday (3) gives -9 % 7 = -2, Sunday (0) gives -6, and Monday gives 0.
    /// MeetingDay above picks tomorrow, or today if today is Sunday, so a Saturday run yields
    /// Sunday.
    /// </summary>
    private static DateTime Monday => Today.AddDays(-((int)Today.DayOfWeek + 6) % 7);

    private static async Task SeedCalendarAsync(ProfileSession session)
    {
        // With createLocal true a local calendar folder may be created; if none is available
        // nothing is seeded.
        var folder = await session.Items.GetDefaultFolderAsync(FolderKind.Calendar, createLocal: true).ConfigureAwait(false);
        if (folder is null)
            return;

        var events = new List<CalendarEvent>();
        // Wöchentliche Teambesprechung als Serie.
        var series = Ev(TeamMeetingSubject, Monday.AddDays(-14).AddHours(9), 1, "Besprechungsraum 1", [L.T("Intern")]);
        // Weekly on Monday with interval 1 matches the start date's weekday, so the first
        // occurrence is the start itself.
        series.Recurrence = new RecurrencePattern
        {
            Frequency = RecurrenceFrequency.Weekly, Interval = 1,
            DaysOfWeek = [DayOfWeek.Monday]
        };
        series.BodyHtml = "<p>Wöchentliche Abstimmung: Projekte, Termine, Urlaube.</p>";
        events.Add(series);
        // Placed at 10:00 on MeetingDay for 1.5 hours, which gives 10:00 to 11:30.
        var customer = Ev(CustomerMeetingSubject, MeetingDay.AddHours(10), 1.5,
            L.T("Huber Bau, Werkstraße 12, 4600 Beispielhausen"), [L.T("Kunde")]);
        customer.BodyHtml = "<p>Besichtigung Lagerhalle, Dachpläne mitnehmen.</p>";
        // One attendee has accepted and one declined, so both response states appear in the demo.
        customer.Attendees =
        [
            new Attendee { Name = L.T("Franz Huber"), Address = "franz.huber@huber-bau.example", Response = AttendeeResponse.Accepted },
            new Attendee { Name = L.T("Thomas Gruber"), Address = ColleagueMailbox, Response = AttendeeResponse.Declined }
        ];
        events.Add(customer);
        events.Add(Ev(L.T("Planbesprechung Sonnenhof"), Today.AddDays(3).AddHours(14), 2, L.T("Architekturbüro Leitner"), [ProjectName]));
        events.Add(Ev(L.T("Mittagessen mit Thomas"), Today.AddDays(2).AddHours(12), 1, L.T("Gasthaus zur Post"), [L.T("Privat")]));
        // Today at 15:00; the online meeting fields are set on the returned event before it is
        // added.
        var webinar = Ev(L.T("Webinar Förderungen 2026"), Today.AddHours(15), 1, L.T("Online"));
        webinar.OnlineMeetingProvider = OnlineMeetingProvider.GoogleMeet;
        webinar.OnlineMeetingUrl = "https://meet.google.com/abc-defg-hij";
        events.Add(webinar);
        events.Add(Ev(L.T("Angebote durchsehen"), Today.AddDays(-1).AddHours(8), 2));
        events.Add(Ev(L.T("Baustellenbegehung Sonnenhof"), Today.AddDays(8).AddHours(10), 2, L.T("Sonnenhof, Bauplatz"), [ProjectName]));
        events.Add(Ev(L.T("Zahnarzt"), Today.AddDays(4).AddHours(17), 1, "", [L.T("Privat")]));
        // Built with zero hours through Ev, then switched to all-day: start and end are re-stored
        // with the all-day flag, spanning Today plus 9 to Today plus 12 days and shown as out of
        // office.
        var fair = Ev(L.T("Energiesparmesse Beispielhausen"), Today.AddDays(9), 0);
        fair.AllDay = true;
        fair.StartUtc = RecurrenceExpander.ToStored(Today.AddDays(9), true);
        fair.EndUtc = RecurrenceExpander.ToStored(Today.AddDays(12), true);
        fair.ShowAs = ShowAs.OutOfOffice;
        fair.Location = L.T("Messe Beispielhausen, Halle 20");
        events.Add(fair);

        // Events are saved one by one after the list is complete, so an exception partway through
        // leaves the earlier events saved.
        foreach (var item in events)
            await session.Items.SaveEventAsync(item).ConfigureAwait(false);

        // Local helper that captures folder; start and end are stored as timed values via
        // ToStored, each event gets a fresh GUID-based UID, reminders are turned off and
        // categories are copied (null becomes empty).
        CalendarEvent Ev(string subject, DateTime start, double hours, string location = "", string[]? categories = null)
            => new()
            {
                AccountId = folder.AccountId, FolderId = folder.Id, ICalUid = Guid.NewGuid().ToString("N") + "@ixnevio",
                Subject = subject, Location = location,
                StartUtc = RecurrenceExpander.ToStored(start, false), EndUtc = RecurrenceExpander.ToStored(start.AddHours(hours), false),
                // Keine Erinnerung.
                ReminderMinutes = null, OrganizerName = SenderName, OrganizerAddress = SenderAddress,
                Categories = [.. categories ?? []]
            };
    }

    private static async Task SeedContactsAsync(ProfileSession session)
    {
        // Contacts go into the default contacts folder, created locally if needed; none are seeded
        // if the result is null.
        var folder = await session.Items.GetDefaultFolderAsync(FolderKind.Contacts, createLocal: true).ConfigureAwait(false);
        if (folder is null)
            return;

        // The Thomas contact's birthday uses the current month and min(Today.Day + 3, 28): on the
        // 10th it is the 13th, and on the 27th or later it is the 28th, which exists in every
        // month including February.
        var contacts = new List<ContactItem>
        {
            C(L.T("Franz"), ContactHuberName, L.T("Huber Bau GmbH"), L.T("Geschäftsführer"), "franz.huber@huber-bau.example", "+49 30 23125 220", "+49 171 39200 01", L.T("Werkstraße 12"), "4600", L.T("Beispielhausen"), [L.T("Kunde")], birthday: new DateTime(1968, 5, 14),
                notes: L.T("Interessiert an PV für die neue Lagerhalle.")),
            C(L.T("Martin"), L.T("Leitner"), L.T("Architektur Leitner"), L.T("Architekt"), "m.leitner@architektur-leitner.example", "+49 30 23125 300", "+49 171 39200 02", L.T("Planstraße 44"), "4000", L.T("Musterstadt"), [ProjectName]),
            C(L.T("Sabine"), L.T("Koller"), L.T("Koller Energie KG"), L.T("Einkauf"), "sabine.koller@koller-energie.example", "+49 30 23125 199", "", "Energieweg 8", "4000", L.T("Musterstadt"), [L.T("Kunde")]),
            C(L.T("Lisa"), L.T("Wagner"), L.T(AccountName), L.T("Projektleitung"), "lisa.wagner@demo-firma.example", "+49 30 23125 112", "+49 171 39200 12", L.T("Musterstraße 1"), "4000", L.T("Musterstadt"), [L.T("Intern")]),
            C(L.T("Thomas"), L.T("Gruber"), L.T(AccountName), L.T("Vertrieb"), ColleagueMailbox, "+49 30 23125 115", "+49 171 39200 15", L.T("Musterstraße 1"), "4000", L.T("Musterstadt"), [L.T("Intern")], birthday: new DateTime(1985, Today.Month, Math.Min(Today.Day + 3, 28))),
            C(L.T("Petra"), L.T("Maier"), "", "", "petra.maier@example.com", "", "+49 171 39200 44", "Gartenweg 3", "4060", L.T("Musterdorf")),
            C(L.T("Georg"), L.T("Brunner"), L.T("Elektro Brunner"), L.T("Meister"), "office@elektro-brunner.example", "+49 30 23125 388", "", L.T("Bahnhofstraße 5"), "4050", L.T("Musterau")),
            C(L.T("Eva"), L.T("Schmid"), L.T("Stadtgemeinde Beispielhausen"), L.T("Bauamt"), "eva.schmid@beispielhausen.example", "+49 30 23125 400", "", "Rathausplatz 1", "4600", L.T("Beispielhausen")),
            C(L.T("Klaus"), L.T("Fischer"), L.T("Fischer Immobilien"), L.T("Hausverwaltung"), "k.fischer@fischer-immo.example", "+49 30 23125 707", "+49 171 39200 71", L.T("Ringstraße 20"), "5000", L.T("Musterburg"), [L.T("Kunde")]),
            C(L.T("Julia"), L.T("Hofer"), L.T(AccountName), L.T("Buchhaltung"), "julia.hofer@demo-firma.example", "+49 30 23125 120", "", L.T("Musterstraße 1"), "4000", L.T("Musterstadt"), [L.T("Intern")])
        };
        // Regular contacts are saved before the distribution list.
        foreach (var contact in contacts)
            await session.Items.SaveContactAsync(contact).ConfigureAwait(false);

        // Ein Verteiler.
        var list = new ContactItem
        {
            AccountId = folder.AccountId, FolderId = folder.Id, IsGroup = true,
            DisplayName = GroupName,
            Members =
            [
                new AddressInfo(L.T("Martin Leitner"), "m.leitner@architektur-leitner.example"),
                new AddressInfo(L.T("Lisa Wagner"), "lisa.wagner@demo-firma.example"),
                new AddressInfo(L.T("Thomas Gruber"), ColleagueMailbox),
                new AddressInfo(L.T("Georg Brunner"), "office@elektro-brunner.example")
            ]
        };
        await session.Items.SaveContactAsync(list).ConfigureAwait(false);

        // Local helper that captures folder; the display name is "given surname", there is exactly
        // one email, and the country is always the translated "Österreich". BusinessAddress uses a
        // nested initializer, so it fills the object the property already holds instead of
        // assigning a new one.
        ContactItem C(string given, string surname, string company, string job, string email, string phone,
            string mobile, string street, string zip, string city, string[]? categories = null, DateTime? birthday = null, string notes = "")
            => new()
            {
                AccountId = folder.AccountId, FolderId = folder.Id, GivenName = given, Surname = surname,
                DisplayName = given + " " + surname, Company = company, JobTitle = job,
                Emails = [email], BusinessPhone = phone, MobilePhone = mobile, Birthday = birthday, Notes = notes,
                Categories = [.. categories ?? []],
                BusinessAddress = { Street = street, PostalCode = zip, City = city, Country = L.T("Österreich") }
            };
    }

    /// <summary>
    /// Keeps only the date and relabels the Kind as UTC without shifting the clock, so local 14:00
    /// on a day becomes 00:00 UTC on that same calendar day.
    /// </summary>
    private static DateTime LocalDate(DateTime date)
        => DateTime.SpecifyKind(date.Date, DateTimeKind.Utc);

    private static async Task SeedTasksAsync(ProfileSession session)
    {
        // Tasks go into the default tasks folder; nothing is seeded when it is unavailable.
        var folder = await session.Items.GetDefaultFolderAsync(FolderKind.Tasks, createLocal: true).ConfigureAwait(false);
        if (folder is null)
            return;

        // Due offsets range from five days ago to ten days ahead, so the list shows overdue,
        // due-soon and later tasks; the one overdue by five days is marked completed at 100
        // percent.
        var tasks = new[]
        {
            Tk(TaskSubject, 2, TaskState.InProgress, 40, Importance.High,
                L.T("120 kWp, Dachpläne im Mail vom Kunden."), [L.T("Kunde")]),
            Tk(L.T("Messestand-Entwurf fertigstellen"), 4, TaskState.InProgress, 60, Importance.Normal, "", [L.T("Intern")]),
            Tk(L.T("Referenzen für die Website sammeln"), 7, TaskState.NotStarted, 0, Importance.Normal),
            Tk(L.T("Wartungsvertrag Koller verlängern"), -1, TaskState.NotStarted, 0, Importance.High, "", [L.T("Kunde")]),
            Tk(L.T("Reisekostenabrechnung Oktober"), 10, TaskState.NotStarted, 0, Importance.Normal),
            Tk(L.T("Pläne Sonnenhof prüfen"), 1, TaskState.NotStarted, 0, Importance.Normal, "", [ProjectName]),
            Tk(L.T("Urlaubsantrag einreichen"), -5, TaskState.Completed, 100, Importance.Normal)
        };
        foreach (var task in tasks)
            await session.Items.SaveTaskAsync(task).ConfigureAwait(false);

        // Start is Today + min(due, 0) - 2, so it is always at least two days before the due date:
        // due in 4 days starts two days ago, and due 5 days ago starts seven days ago.
        TaskItem Tk(string subject, int dueInDays, TaskState state = TaskState.NotStarted,
            int percent = 0, Importance importance = Importance.Normal, string body = "", string[]? categories = null)
            => new()
            {
                AccountId = folder.AccountId, FolderId = folder.Id, Subject = subject, Body = body,
                StartDate = LocalDate(Today.AddDays(Math.Min(dueInDays, 0) - 2)), DueDate = LocalDate(Today.AddDays(dueInDays)),
                Status = state, PercentComplete = percent, Importance = importance, Categories = [.. categories ?? []]
            };
    }

    private static async Task SeedNotesAsync(ProfileSession session)
    {
        // Notes go into the default notes folder; nothing is seeded when it is unavailable.
        var folder = await session.Items.GetDefaultFolderAsync(FolderKind.Notes, createLocal: true).ConfigureAwait(false);
        if (folder is null)
            return;

        var notes = new[]
        {
            (Text: NoteTitle + L.T("\r\n- Großer Bildschirm mit Referenzprojekten\r\n- Modell einer PV-Anlage\r\n- Gewinnspiel: Energieberatung"), Color: NoteColor.Yellow),
            (Text: L.T("WLAN Besprechungsraum\r\nNetz: Gaeste-Demo\r\nKennwort steht an der Tafel"), Color: NoteColor.Green),
            (Text: L.T("Rückruf Petra Maier\r\nWärmepumpe, Besichtigung nächste Woche vereinbaren"), Color: NoteColor.Pink),
            (Text: L.T("Bücherliste\r\n- Energiewende kompakt\r\n- Speicher richtig planen"), Color: NoteColor.Blue)
        };
        // Base time is three days before now in UTC; each note adds seven hours before saving, so
        // the four notes are stamped at +7, +14, +21 and +28 hours in list order.
        var created = DateTime.UtcNow.AddDays(-3);
        foreach (var (text, color) in notes)
        {
            created = created.AddHours(7);
            await session.Items.SaveNoteAsync(new NoteItem { AccountId = folder.AccountId, FolderId = folder.Id, Text = text, Color = color, CreatedUtc = created }).ConfigureAwait(false);
        }
    }

    private static async Task SeedSignatureAsync(ProfileSession session, MailAccount account)
    {
        // The main signature embeds the logo as an inline PNG data URI, so it needs no external
        // image file.
        var signature = new SignatureItem
        {
            Name = "Standard",
            Html = "<div>Mit freundlichen Grüßen</div><div><br></div><div><b>Anna Berger</b><br>Vertrieb</div><div style=\"color:#00786E\">" +
                   AccountName + " · Musterstraße 1 · 4000 Musterstadt<br>+49 30 23125 100 · www.demo-firma.example</div>" +
                   // Logo als PNG-Data-URI.
                   "<div><br><a href=\"https://www.demo-firma.example\"><img src=\"data:image/png;base64," + LogoBase64() + "\" alt=\"" + AccountName + "\" width=\"160\"></a></div>"
        };
        var reply = new SignatureItem { Name = L.T("Kurz"), Html = "<div>Liebe Grüße<br>Anna</div>" };
        // Both signatures are saved first so their Ids can be written onto the account afterwards.
        await session.Items.SaveSignatureAsync(signature).ConfigureAwait(false);
        await session.Items.SaveSignatureAsync(reply).ConfigureAwait(false);
        // New mails get the full signature and replies the short one; the account is upserted
        // again so these ids are stored.
        account.SignatureIdNew = signature.Id;
        account.SignatureIdReply = reply.Id;
        await session.Store.UpsertAsync(Collections.Accounts, account).ConfigureAwait(false);
    }

    /// <summary>Zeichnet das Demo-Logo und liefert es als Base64-codiertes PNG.</summary>
    private static string LogoBase64()
    {
        // 320 by 80 pixels. The teal circle at (4,8) with diameter 64 and the yellow one at
        // (22,26) with diameter 28 both center on (36,40), so the yellow circle sits concentric
        // inside the teal one.
        using var bitmap = new Bitmap(320, 80);
        // The Graphics block closes before bitmap.Save, so the Graphics object is disposed when
        // the image is encoded.
        using (var g = System.Drawing.Graphics.FromImage(bitmap))
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            g.Clear(Color.White);
            using var teal = new SolidBrush(Color.FromArgb(0, 120, 110));
            // Bildzeichen: gelber Kreis auf türkisem Kreis.
            g.FillEllipse(teal, 4, 8, 64, 64);
            using var yellow = new SolidBrush(Color.FromArgb(255, 196, 0));
            g.FillEllipse(yellow, 22, 26, 28, 28);
            // Font sizes are in pixels, so 30 px and 18 px text fit the 80-pixel height: bold text
            // starts at y 6 and the thin line at y 46.
            using var bold = new Font("Segoe UI", 30, FontStyle.Bold, GraphicsUnit.Pixel);
            using var thin = new Font("Segoe UI", 18, FontStyle.Regular, GraphicsUnit.Pixel);
            // Schriftzug rechts neben dem Bildzeichen: fettes Wort, darunter eine dünne Zeile.
            g.DrawString(L.T("DEMO GmbH"), bold, teal, 78, 6);
            using var gray = new SolidBrush(Color.FromArgb(90, 90, 90));
            g.DrawString(L.T("Energie für Ihr Zuhause"), thin, gray, 81, 46);
        }
        // The PNG is encoded into memory and returned as Base64 for the data URI in the signature.
        using var stream = new System.IO.MemoryStream();
        bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
        return Convert.ToBase64String(stream.ToArray());
    }

    /// <summary>
    /// Each pair is an abbreviation and the text it stands for; only the callback abbreviation is
    /// passed through translation.
    /// </summary>
    private static async Task SeedSnippetsAsync(ProfileSession session)
    {
        // Textbausteine für den Editor.
        var snippets = new[]
        {
            ("mfg", L.T("Mit freundlichen Grüßen")),
            (L.T("rückruf"), L.T("Bitte rufen Sie mich unter +49 30 23125 100 zurück – ich bin vormittags am besten erreichbar.")),
            ("termin", L.T("Gerne bestätige ich den Termin. Bitte geben Sie mir Bescheid, falls sich etwas ändert.")),
            ("bank", L.T("Bankverbindung: Demo Bank, IBAN AT00 1234 5678 9012 3456"))
        };
        // Snippets are stored as mail templates of kind Snippet in the session store, not in the
        // template file.
        foreach (var (name, html) in snippets)
            await session.Items.SaveTemplateAsync(new MailTemplateItem { Name = name, Kind = TemplateKind.Snippet, Html = html }).ConfigureAwait(false);
    }

    /// <summary>Beispiel-Vorlagen „Angebot Photovoltaik“, „Terminbestätigung“, „Wartungserinnerung“, Layout „Firmenlayout“.</summary>
    private static async Task SeedTemplatesAsync(string templateFile)
    {
        // Writes into the given file through its own store, separate from the profile's session
        // store.
        var store = new FileMailTemplateStore(templateFile);
        // The layout is saved before the templates that name "firmenlayout" as their LayoutId; its
        // HTML has a {{Inhalt}} token inside the 640-pixel white table cell.
        await store.SaveLayoutAsync(new MailLayout
        {
            Id = "firmenlayout",
            Description = L.T("Firmenlayout Demo GmbH"),
            Html = "<!DOCTYPE html>\r\n<html>\r\n<head>\r\n<meta charset=\"utf-8\">\r\n</head>\r\n<body style=\"margin:0;background:#f2f5f5;font-family:'Segoe UI',Arial,sans-serif;font-size:11pt;color:#1e2426\">\r\n" +
                   "<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\"><tr><td align=\"center\" style=\"padding:24px\">\r\n<table width=\"640\" cellpadding=\"0\" cellspacing=\"0\" style=\"background:#ffffff\">\r\n" +
                   "<tr><td style=\"background:#00786e;color:#ffffff;padding:18px 28px;font-size:18pt\">Demo GmbH<br><span style=\"font-size:10pt\">Energie. Einfach. Gemacht.</span></td></tr>\r\n" +
                   "<tr><td style=\"padding:28px\">\r\n{{Inhalt}}\r\n</td></tr>\r\n" +
                   "<tr><td style=\"background:#e0f2f0;padding:14px 28px;font-size:8pt;color:#44585a\">Demo GmbH · Musterstraße 1 · 4000 Musterstadt · +49 30 23125 100 · www.demo-firma.example</td></tr>\r\n" +
                   "</table>\r\n</td></tr></table>\r\n</body>\r\n</html>"
        }).ConfigureAwait(false);
        // Its Id equals OfferTemplateId; it is the only template with a Bcc, and its body starts
        // with an {{Anrede}} token.
        await store.SaveTemplateAsync(new MailTemplate
        {
            Id = OfferTemplateId,
            Description = L.T("Angebot Photovoltaik"),
            Subject = L.T("Ihr Angebot für die Photovoltaik-Anlage"),
            LayoutId = "firmenlayout",
            ManualSending = true,
            Bcc = "vertrieb@demo-firma.example",
            Html = L.T("<p>{{Anrede}},</p><p>vielen Dank für Ihr Interesse an einer Photovoltaik-Anlage. Wie besprochen erhalten Sie unser Angebot.</p><ul><li>Planung und Förderabwicklung</li><li>Montage durch unser eigenes Team</li><li>10 Jahre Wartung inklusive</li></ul><p>Für Fragen stehe ich Ihnen jederzeit gerne zur Verfügung.</p>")
        }).ConfigureAwait(false);
        await store.SaveTemplateAsync(new MailTemplate
        {
            Id = "terminbestaetigung",
            Description = L.T("Terminbestätigung"),
            Subject = L.T("Bestätigung unseres Termins"),
            LayoutId = "firmenlayout",
            ManualSending = true,
            Html = L.T("<p>{{Anrede}},</p><p>hiermit bestätige ich unseren Termin. Ich freue mich auf das Gespräch.</p>")
        }).ConfigureAwait(false);
        // Unlike the other two templates this one names no LayoutId.
        await store.SaveTemplateAsync(new MailTemplate
        {
            Id = "wartung",
            Description = L.T("Wartungserinnerung"),
            Subject = L.T("Ihre jährliche Anlagenwartung"),
            ManualSending = true,
            Html = L.T("<p>{{Anrede}},</p><p>die jährliche Wartung Ihrer Anlage steht an. Bitte nennen Sie uns zwei Wunschtermine.</p>")
        }).ConfigureAwait(false);
    }

    private static async Task SeedRulesAsync(ProfileSession session, MailAccount account)
    {
        // Folders are matched by display name, so the project folder is found only under the same
        // translation used when SeedMailAsync created it; FirstOrDefault takes the first folder
        // with that name.
        var folders = await session.Store.GetFoldersAsync(account.Id).ConfigureAwait(false);
        var project = folders.FirstOrDefault(f => f.Name == ProjectName);
        var newsletter = folders.FirstOrDefault(f => f.Name == "Newsletter");
        await session.Items.SaveRuleAsync(new MailRule
        {
            Name = L.T("Projekt Sonnenhof einsortieren"), SubjectContains = L.T("Sonnenhof"),
            MoveToFolderId = project?.Id ?? string.Empty, AssignCategory = ProjectName, SortOrder = 0
        }).ConfigureAwait(false);
        // Matches senders whose address contains "news@", moves them to the newsletter folder when
        // one was found and marks them read.
        await session.Items.SaveRuleAsync(new MailRule
        {
            Name = L.T("Newsletter in eigenen Ordner"), FromContains = "news@",
            MoveToFolderId = newsletter?.Id ?? string.Empty, MarkAsRead = true, SortOrder = 1
        }).ConfigureAwait(false);
        // This rule neither moves mail nor sets a category; it only sets the flag on mails whose
        // subject contains the translated word.
        await session.Items.SaveRuleAsync(new MailRule
        {
            Name = L.T("Rechnungen kennzeichnen"), SubjectContains = L.T("Rechnung"), Flag = true, SortOrder = 2
        }).ConfigureAwait(false);
        // Anrufer-Erkennung über die Kontakte.
        await session.Items.SaveRuleAsync(new MailRule
        {
            Name = L.T("Anrufer aus den Kontakten"), Kind = RuleKind.PhoneLookup, SortOrder = 3,
            PhoneLookup = new PhoneLookupSettings
            {
                CountryCode = "43", AreaCode = "7242",
                Sources = { new PhoneSource { Name = L.T("Kontakte"), Kind = PhoneSourceKind.Contacts } }
            }
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Defaults make a mail read, unflagged, uncategorized, without attachments, normal importance
    /// and filed in the inbox; Files holds name and text pairs that become UTF-8 attachments.
    /// </summary>
    private sealed record DemoMail(string FromName, string FromAddress, string Subject, string Html, int DaysAgo, int Hour,
        bool Read = true, bool Flagged = false, string[]? Categories = null,
        (string Name, string Content)[]? Files = null, bool High = false, string Folder = "Inbox");
}
