/*
 * A modal Avalonia dialog explains why Microsoft 365 asks for administrator consent and hands the
 * consent link to the user or their IT staff. The account constructor asks GraphAuth once for the
 * consent URL and whether a custom app is used, stores both with the failed-login flag, and then
 * builds the info text from UserText and AdminText, which read those fields. The buttons then open
 * the link, copy it, copy an explanation for IT with the link, or close the dialog. ShowForAsync
 * creates the window and shows it modally over an owner.
 */
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class AdminConsentWindow : Window
{
    /// <summary>
    /// Only the account constructor assigns this; it is used by the open and copy buttons and in
    /// the text copied for IT.
    /// </summary>
    private readonly string _url = "";
    private readonly bool _customApp;
    private readonly bool _afterFailedLogin;

    /// <summary>
    /// Only loads the XAML: the fields keep their defaults, the info text is not built and no
    /// button handlers are attached.
    /// </summary>
    public AdminConsentWindow()
    {
        InitializeComponent();
    }

    public AdminConsentWindow(MailAccount account, AppSettings settings, bool afterFailedLogin)
        : this()
    {
        _url = GraphAuth.AdminConsentUrl(account, settings);
        // Chooses the wording of step 3 in AdminText: a localhost redirect page or a WelnoTix.at
        // result page.
        _customApp = GraphAuth.UsesCustomApp(account, settings);
        // Must be set before InfoBox is filled below, because UserText reads it to choose its
        // opening sentence.
        _afterFailedLogin = afterFailedLogin;

        UiText.Apply(this);
        // Comes after UiText.Apply, so it is the last write to TitleText in this constructor.
        if (afterFailedLogin) TitleText.Text = L.T("Microsoft verlangt eine Freigabe durch Ihre IT");
        // The blank line between the two parts separates the user explanation from the
        // administrator section.
        InfoBox.Text = UserText() + Environment.NewLine + Environment.NewLine + AdminText();

        // The URL goes to Shell.Open without waiting for or checking a result.
        ConsentButton.Click += (_, _) => Shell.Open(_url);
        CopyLinkButton.Click += async (_, _) =>
        {
            // The copy is awaited first, so the confirmation appears only after the copy call has
            // returned.
            await CopyAsync(_url);
            // Window.Title is nullable, so an empty caption is used when it is unset.
            await Dialogs.InfoAsync(this, Title ?? "", L.T("Der Link wurde in die Zwischenablage kopiert."));
        };
        CopyTextButton.Click += async (_, _) =>
        {
            var crlf = Environment.NewLine;
            // Built for the IT recipient: a request line, the labelled link, then AdminText,
            // without the user-facing UserText.
            await CopyAsync(L.T("Bitte IxneVio für Microsoft 365 freigeben (Administratorzustimmung).") + crlf + crlf
                + L.T("Link zur Freigabe:") + crlf + _url + crlf + crlf + AdminText());
            await Dialogs.InfoAsync(this, Title ?? "", L.T("Erklärung und Link wurden in die Zwischenablage kopiert – z. B. zum Einfügen in eine E-Mail an Ihre IT."));
        };
        CloseButton.Click += (_, _) => Close();
        // On opening, keyboard focus goes to Close rather than to the consent or copy buttons.
        Opened += (_, _) => CloseButton.Focus();
    }

    /// <summary>Erklärungsdialog – <paramref name="afterFailedLogin"/>: die Zustimmung fehlte noch.</summary>
    public static Task ShowForAsync(Window owner, MailAccount account, AppSettings settings, bool afterFailedLogin = false)
        => new AdminConsentWindow(account, settings, afterFailedLogin).ShowDialog(owner);

    private async Task CopyAsync(string text)
    {
        // The window's clipboard can be null; in that case nothing is copied and no error is
        // raised.
        var clipboard = Clipboard;
        if (clipboard is not null) await clipboard.SetTextAsync(text);
    }

    /// <summary>
    /// Only the first sentence depends on _afterFailedLogin; for example, with true the text opens
    /// with the unfinished-login sentence instead of the first-sign-in one. Each fragment is
    /// localized on its own through L.T and then concatenated.
    /// </summary>
    private string UserText()
    {
        var crlf = Environment.NewLine;
        return (_afterFailedLogin
                ? L.T("Die Anmeldung ist nicht abgeschlossen, weil Ihre Organisation IxneVio noch nicht freigegeben hat. ")
                : L.T("Beim ersten Anmelden fragt Microsoft, ob IxneVio auf Ihr Postfach zugreifen darf. "))
            + L.T("In vielen Organisationen darf das nur ein Administrator bestätigen – Microsoft zeigt dann ")
            + L.T("„Genehmigung erforderlich“ bzw. „Need admin approval“. Das ist eine übliche Sicherheitseinstellung von ")
            + L.T("Microsoft 365 und kein Fehler. Ein Administrator stimmt einmal für die ganze Organisation zu; danach ")
            + L.T("melden sich alle Kolleginnen und Kollegen ohne diesen Schritt an.")
            + crlf + crlf
            + L.T("Sind Sie selbst Administrator, wählen Sie „Als Administrator freigeben“. Sonst senden Sie Ihrer IT den ")
            + L.T("Link („Link kopieren“) oder diese Erklärung samt Link („Text für die IT kopieren“). Danach in ")
            + L.T("IxneVio erneut „Anmelden“ wählen.");
    }

    /// <summary>
    /// Sections are the reason, scope and limits, the delegated Graph permissions and the steps to
    /// follow. Only step 3 depends on _customApp. The same text is shown in the dialog and copied
    /// for IT.
    /// </summary>
    private string AdminText()
    {
        var crlf = Environment.NewLine;
        return L.T("WARUM JETZT") + crlf
            + L.T("Microsoft schaltet den bisherigen Zugang für E-Mail-Programme zu Exchange Online (Exchange Web Services, ")
            + L.T("EWS) ab 1. Oktober 2026 ab. Andere Programme als Outlook müssen deshalb über Microsoft Graph zugreifen, ")
            + L.T("die aktuelle Schnittstelle von Microsoft – so auch IxneVio. Graph lässt nur Apps zu, die in der ")
            + L.T("Organisation freigegeben sind. Ob Benutzer das selbst dürfen oder nur ein Administrator, legt die ")
            + L.T("Organisation fest; die Freigabe nur durch Administratoren ist die von Microsoft empfohlene Einstellung.")
            + crlf + crlf
            + L.T("WAS DIE FREIGABE ERLAUBT – UND WAS NICHT") + crlf
            + L.T("• Nur delegierte Berechtigungen: IxneVio handelt ausschließlich im Namen des angemeldeten Benutzers ")
            + L.T("und sieht nur, was dieser Benutzer auch in Outlook sieht.") + crlf
            + L.T("• Keine Anwendungsberechtigungen: Ohne angemeldeten Benutzer ist kein Zugriff möglich, auch nicht auf ")
            + L.T("andere Postfächer der Organisation.") + crlf
            + L.T("• E-Mails, Termine und Kontakte gehen direkt zwischen dem PC und Microsoft, nicht über Server von ")
            + L.T("WelnoTix.at. IxneVio speichert kein Kennwort; die Anmeldung liegt verschlüsselt (Windows-DPAPI) ")
            + L.T("auf dem PC des Benutzers.") + crlf
            + L.T("• Die Freigabe lässt sich jederzeit widerrufen: Microsoft Entra Admin Center → Unternehmensanwendungen → ")
            + L.T("Eintrag der App → Berechtigungen bzw. Löschen.")
            + crlf + crlf
            + L.T("BERECHTIGUNGEN (MICROSOFT GRAPH, DELEGIERT)") + crlf
            + L.T("• User.Read – eigener Name und eigene Adresse für die Anmeldung") + crlf
            + L.T("• Mail.ReadWrite, Mail.Send – E-Mails lesen, ablegen, verschieben, löschen und senden") + crlf
            + L.T("• Calendars.ReadWrite – Kalender und Besprechungen") + crlf
            + L.T("• Contacts.ReadWrite – Kontakte") + crlf
            + L.T("• Tasks.ReadWrite – Aufgaben (Microsoft To Do)") + crlf
            + L.T("• MailboxSettings.ReadWrite – automatische Antworten (Abwesenheit), Zeitzone") + crlf
            + L.T("• Mail.ReadWrite.Shared, Mail.Send.Shared, Calendars.ReadWrite.Shared – Postfächer und Kalender von ")
            + L.T("Kollegen oder freigegebene Postfächer, auf die der Benutzer in Exchange bereits Zugriff hat") + crlf
            + L.T("• Contacts.ReadWrite.Shared – Kontaktordner dieser Postfächer (z. B. als Ablage für neue Kontakte)") + crlf
            + L.T("• User.ReadBasic.All – Namen und Adressen im Verzeichnis, um solche Postfächer automatisch zu finden") + crlf
            + L.T("• Group.ReadWrite.All – Unterhaltungen und Kalender der Microsoft-365-Gruppen, in denen der Benutzer ")
            + L.T("Mitglied ist (z. B. „Alle Mitarbeiter“)") + crlf
            + L.T("• offline_access – angemeldet bleiben, ohne sich bei jedem Start neu anzumelden") + crlf
            + crlf
            + "ABLAUF" + crlf
            + L.T("1. Den Link öffnen und mit einem Konto als Globaler Administrator, Anwendungsadministrator oder ")
            + L.T("Cloudanwendungsadministrator anmelden.") + crlf
            + L.T("2. Die angezeigten Berechtigungen prüfen und „Akzeptieren“ wählen.") + crlf
            + (_customApp
                ? L.T("3. Microsoft leitet danach auf „localhost“ weiter; eine Fehlerseite dort ist normal und kann geschlossen werden.")
                : L.T("3. Danach zeigt eine Seite von WelnoTix.at das Ergebnis an. WelnoTix.at erfährt dabei nur, ob und für welche Organisation (Mandanten-ID) zugestimmt wurde.")) + crlf
            + L.T("4. Der Benutzer meldet sich in IxneVio erneut an.");
    }
}
