/*
 * Shows a modal window that explains why an organization administrator must approve the app, and
 * offers three actions: open the admin-consent URL in the browser, copy the URL, or copy an
 * explanation together with the URL. Callers go through ShowFor. It uses the private constructor,
 * which first chains to the parameterless one to build and localize the controls, then derives the
 * URL and the custom-app flag from the account and settings. The Load handler later fills the
 * title and the read-only text box from those fields. AdminText supplies both the on-screen
 * administrator section and the clipboard explanation, so the two cannot drift apart.
 */
using System.Diagnostics;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Erklärt dem Anwender, warum eine Freigabe durch die IT nötig ist – und was damit technisch
/// freigeschaltet wird. Für die IT dasselbe Geschäft auf Administratorenebene: Link öffnen,
/// anmelden, zustimmen, fertig. Die Erklärung steht im Fenster und als kopierbarer Text bereit.
/// </summary>
public partial class AdminConsentDialog : Form
{
    /// <summary>
    /// Set only in the private constructor, so a form created through the parameterless designer
    /// constructor keeps an empty URL.
    /// </summary>
    private readonly string _url = string.Empty;
    /// <summary>
    /// Chooses between the two wordings of step 3 in AdminText.
    /// </summary>
    private readonly bool _customApp;
    /// <summary>
    /// Switches both the window title and the first sentence of UserText to the wording used after
    /// a refused sign-in.
    /// </summary>
    private readonly bool _afterFailedLogin;

    /// <summary>
    /// Für den Windows-Formulardesigner. Das Fenster verlangt Konto und
    /// Einstellungen; es wird mit <see cref="ShowFor"/> geöffnet.
    /// </summary>
    public AdminConsentDialog()
    {
        InitializeComponent();
        // Runs after InitializeComponent so the controls it is applied to already exist.
        Localizer.Apply(this);
    }

    /// <summary>
    /// The fields are read only in the Load handler, which fires on ShowDialog, so setting them
    /// after the chained constructor is early enough.
    /// </summary>
    private AdminConsentDialog(MailAccount account, AppSettings settings, bool afterFailedLogin) : this()
    {
        _url = GraphAuth.AdminConsentUrl(account, settings);
        _customApp = GraphAuth.UsesCustomApp(account, settings);
        _afterFailedLogin = afterFailedLogin;
    }

    /// <summary>
    /// <paramref name="afterFailedLogin"/>: true, wenn Microsoft die Freigabe soeben verweigert
    /// hat; dann nennt der Titel im Fenster die fehlende Freigabe durch die IT.
    /// </summary>
    public static void ShowFor(IWin32Window? owner, MailAccount account, AppSettings settings, bool afterFailedLogin)
    {
        // The using declaration disposes the form once the modal loop in ShowDialog has returned.
        using var dialog = new AdminConsentDialog(account, settings, afterFailedLogin);
        if (owner is null)
        {
            // Without an owner, CenterParent has no parent to center on, so the window is centered
            // on the screen instead.
            dialog.StartPosition = FormStartPosition.CenterScreen;
        }
        dialog.ShowDialog(owner);
    }

    private void AdminConsentDialog_Load(object? sender, EventArgs e)
    {
        Icon = IxneVioAppContext.WindowIcon;
        if (_afterFailedLogin)
        {
            // Replaces the designer title only in the failed-login case; otherwise the title
            // localized by Localizer.Apply stays.
            lblTitle.Text = L.T("Microsoft verlangt eine Freigabe durch Ihre IT");
        }
        // The user section comes first, then one blank line, then the administrator section.
        txtInfo.Text = UserText() + Environment.NewLine + Environment.NewLine + AdminText();
        // Puts the caret at the start with nothing highlighted, so the text opens scrolled to the
        // top.
        txtInfo.Select(0, 0);
        // Focus moves to the Close button, so pressing Enter closes the window instead of landing
        // in the text box.
        btnClose.Select();
    }

    /// <summary>Text für den Anwender: was geschieht und was er tun soll.</summary>
    private string UserText()
    {
        string nl = Environment.NewLine;
        // Only the opening sentence depends on _afterFailedLogin. Each fragment is translated
        // separately by L.T and then concatenated, so a translation has to match the fragment
        // split.
        return
            (_afterFailedLogin
                ? L.T("Die Anmeldung ist nicht abgeschlossen, weil Ihre Organisation IxneVio noch nicht freigegeben hat. ")
                : L.T("Beim ersten Anmelden fragt Microsoft, ob IxneVio auf Ihr Postfach zugreifen darf. ")) +
            L.T("In vielen Organisationen darf das nur ein Administrator bestätigen – Microsoft zeigt dann ") +
            L.T("„Genehmigung erforderlich“ bzw. „Need admin approval“. Das ist eine übliche Sicherheitseinstellung von ") +
            L.T("Microsoft 365 und kein Fehler. Ein Administrator stimmt einmal für die ganze Organisation zu; danach ") +
            L.T("melden sich alle Kolleginnen und Kollegen ohne diesen Schritt an.") +
            nl + nl +
            L.T("Sind Sie selbst Administrator, wählen Sie „Als Administrator freigeben“. Sonst senden Sie Ihrer IT den ") +
            L.T("Link („Link kopieren“) oder diese Erklärung samt Link („Text für die IT kopieren“). Danach in ") +
            L.T("IxneVio erneut „Anmelden“ wählen.");
    }

    /// <summary>Erklärung für die IT: was die App braucht und was sie nicht tut.</summary>
    private string AdminText()
    {
        string nl = Environment.NewLine;
        // Builds four sections: reason, scope of the approval, delegated permissions, and
        // procedure. Only step 3 varies, by _customApp.
        return
            L.T("WARUM JETZT") + nl +
            L.T("Microsoft schaltet den bisherigen Zugang für E-Mail-Programme zu Exchange Online (Exchange Web Services, ") +
            L.T("EWS) ab 1. Oktober 2026 ab. Andere Programme als Outlook müssen deshalb über Microsoft Graph zugreifen, ") +
            L.T("die aktuelle Schnittstelle von Microsoft – so auch IxneVio. Graph lässt nur Apps zu, die in der ") +
            L.T("Organisation freigegeben sind. Ob Benutzer das selbst dürfen oder nur ein Administrator, legt die ") +
            L.T("Organisation fest; die Freigabe nur durch Administratoren ist die von Microsoft empfohlene Einstellung.") +
            nl + nl +
            L.T("WAS DIE FREIGABE ERLAUBT – UND WAS NICHT") + nl +
            L.T("• Nur delegierte Berechtigungen: IxneVio handelt ausschließlich im Namen des angemeldeten Benutzers ") +
            L.T("und sieht nur, was dieser Benutzer auch in Outlook sieht.") + nl +
            L.T("• Keine Anwendungsberechtigungen: Ohne angemeldeten Benutzer ist kein Zugriff möglich, auch nicht auf ") +
            L.T("andere Postfächer der Organisation.") + nl +
            L.T("• E-Mails, Termine und Kontakte gehen direkt zwischen dem PC und Microsoft, nicht über Server von ") +
            L.T("WelnoTix.at. IxneVio speichert kein Kennwort; die Anmeldung liegt verschlüsselt (Windows-DPAPI) ") +
            L.T("auf dem PC des Benutzers.") + nl +
            L.T("• Die Freigabe lässt sich jederzeit widerrufen: Microsoft Entra Admin Center → Unternehmensanwendungen → ") +
            L.T("Eintrag der App → Berechtigungen bzw. Löschen.") +
            nl + nl +
            L.T("BERECHTIGUNGEN (MICROSOFT GRAPH, DELEGIERT)") + nl +
            L.T("• User.Read – eigener Name und eigene Adresse für die Anmeldung") + nl +
            L.T("• Mail.ReadWrite, Mail.Send – E-Mails lesen, ablegen, verschieben, löschen und senden") + nl +
            L.T("• Calendars.ReadWrite – Kalender und Besprechungen") + nl +
            L.T("• Contacts.ReadWrite – Kontakte") + nl +
            L.T("• Tasks.ReadWrite – Aufgaben (Microsoft To Do)") + nl +
            L.T("• MailboxSettings.ReadWrite – automatische Antworten (Abwesenheit), Zeitzone") + nl +
            L.T("• Mail.ReadWrite.Shared, Mail.Send.Shared, Calendars.ReadWrite.Shared – Postfächer und Kalender von ") +
            L.T("Kollegen oder freigegebene Postfächer, auf die der Benutzer in Exchange bereits Zugriff hat") + nl +
            L.T("• Contacts.ReadWrite.Shared – Kontaktordner dieser Postfächer (z. B. als Ablage für neue Kontakte)") + nl +
            L.T("• User.ReadBasic.All – Namen und Adressen im Verzeichnis, um solche Postfächer automatisch zu finden") + nl +
            L.T("• Group.ReadWrite.All – Unterhaltungen und Kalender der Microsoft-365-Gruppen, in denen der Benutzer ") +
            L.T("Mitglied ist (z. B. „Alle Mitarbeiter“)") + nl +
            L.T("• offline_access – angemeldet bleiben, ohne sich bei jedem Start neu anzumelden") + nl +
            nl +
            "ABLAUF" + nl +
            L.T("1. Den Link öffnen und mit einem Konto als Globaler Administrator, Anwendungsadministrator oder ") +
            L.T("Cloudanwendungsadministrator anmelden.") + nl +
            L.T("2. Die angezeigten Berechtigungen prüfen und „Akzeptieren“ wählen.") + nl +
            (_customApp
                ? L.T("3. Microsoft leitet danach auf „localhost“ weiter; eine Fehlerseite dort ist normal und kann geschlossen werden.")
                : L.T("3. Danach zeigt eine Seite von WelnoTix.at das Ergebnis an. WelnoTix.at erfährt dabei nur, ob und für welche Organisation (Mandanten-ID) zugestimmt wurde.")) + nl +
            L.T("4. Der Benutzer meldet sich in IxneVio erneut an.");
    }

    private void btnConsent_Click(object? sender, EventArgs e)
    {
        try
        {
            // UseShellExecute lets the shell open the URL in the default browser instead of
            // starting it as an executable.
            Process.Start(new ProcessStartInfo(_url) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // Any failure to launch the browser is reported with this title, and the dialog stays
            // open.
            Program.ShowError(L.T("Administratorzustimmung"), ex);
        }
    }

    private void btnCopyLink_Click(object? sender, EventArgs e)
    {
        // Copies only the bare consent URL.
        Clipboard.SetText(_url);
        // Uses the window title as the message box caption.
        MessageBox.Show(this, L.T("Der Link wurde in die Zwischenablage kopiert."), Text,
            MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    private void btnCopyText_Click(object? sender, EventArgs e)
    {
        string nl = Environment.NewLine;
        // Unlike the window text, this leaves out the user section and puts the URL directly after
        // the request line, ahead of the administrator explanation.
        Clipboard.SetText(
            L.T("Bitte IxneVio für Microsoft 365 freigeben (Administratorzustimmung).") + nl + nl +
            L.T("Link zur Freigabe:") + nl + _url + nl + nl +
            AdminText());
        MessageBox.Show(this,
            L.T("Erklärung und Link wurden in die Zwischenablage kopiert – z. B. zum Einfügen in eine E-Mail an Ihre IT."),
            Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }
}
