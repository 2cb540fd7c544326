/*
 * Lets the user edit, as multiline text, the mapping of postal codes or place names to area codes,
 * with a built-in default list to start from. The caller passes the current list, which the
 * constructor stores in AreaCodes. Load copies it into the text box with Windows line endings. On
 * OK the text is checked with PhoneAreaCodes.Parse. Only an error-free text is written back to
 * AreaCodes in normalized form, and it then closes with OK; Cancel leaves AreaCodes as it was
 * passed in.
 */
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Fenster für die Ortsvorwahlen nach Postleitzahl/Ort. Kein Ein-Feld-Dialog: die Tabelle soll
/// sichtbar sein und mehrzeilig bearbeitet werden, mit Standardliste zum Zurücksetzen und Hilfetext.
/// </summary>
public partial class AreaCodesDialog : Form
{
    /// <summary>Die erzeugte Liste (nur nach DialogResult.OK aussagekräftig).</summary>
    public string AreaCodes { get; private set; } = string.Empty;

    /// <summary>
    /// Also the base of the list constructor, so controls, localization and icon are set up before
    /// AreaCodes is assigned.
    /// </summary>
    public AreaCodesDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <param name="areaCodes">Aktuell eingestellte Liste.</param>
    public AreaCodesDialog(string areaCodes) : this()
    {
        // Held in the property until Load copies it into the text box.
        AreaCodes = areaCodes;
    }

    private void AreaCodesDialog_Load(object? sender, EventArgs e)
    {
        // Stored lists use "\n" line endings; the multiline TextBox needs Environment.NewLine to
        // show separate lines.
        txtAreaCodes.Text = WindowsLines(AreaCodes);
        txtAreaCodes.Select(0, 0);
        ActiveControl = txtAreaCodes;
    }

    /// <summary>Einstellungstext im Textfeld einheitlich mit Windows-Zeilenenden.</summary>
    private static string WindowsLines(string text) =>
        text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);

    private void btnDefault_Click(object? sender, EventArgs e)
    {
        // Asks for confirmation only when the box holds non-whitespace text; an empty or blank
        // list is replaced without a question.
        if (txtAreaCodes.Text.Trim().Length > 0 &&
            !DialogHelper.Confirm(this, L.T("Die Liste durch die Standardliste ersetzen? Eigene Einträge gehen dabei verloren."), Text))
        {
            return;
        }
        // Written with "\n" and passed through WindowsLines like a loaded list. The leading "#"
        // line is a comment.
        txtAreaCodes.Text = WindowsLines(
            "# Postleitzahl oder Ort = Ortsvorwahl (ohne 0). Gilt für Nummern ohne Vorwahl in Quellen mit „Spalten für PLZ/Ort“.\n" +
            "1010-1239 = 1\n" +
            "Wien = 1\n" +
            "8010, 8020, 8036, 8041, 8042, 8043, 8045, 8051, 8052, 8053, 8054, 8055 = 316\n" +
            "Graz = 316\n" +
            "4020, 4030, 4040 = 732\n" +
            "Linz = 732\n" +
            "5020, 5023, 5026 = 662\n" +
            "Salzburg = 662\n" +
            "6020, 6080 = 512\n" +
            "Innsbruck = 512\n" +
            "9020 = 463\n" +
            "Klagenfurt, Klagenfurt am Wörthersee = 463\n" +
            "9500 = 4242\n" +
            "Villach = 4242\n" +
            "3100 = 2742\n" +
            "St. Pölten, Sankt Pölten = 2742\n" +
            "4600 = 7242\n" +
            "Wels = 7242\n" +
            "4400 = 7252\n" +
            "Steyr = 7252\n" +
            "2700 = 2622\n" +
            "Wiener Neustadt = 2622\n" +
            "7000 = 2682\n" +
            "Eisenstadt = 2682\n" +
            "6900 = 5574\n" +
            "Bregenz = 5574\n" +
            "6850 = 5572\n" +
            "Dornbirn = 5572\n" +
            "6800 = 5522\n" +
            "Feldkirch = 5522\n" +
            "8700 = 3842\n" +
            "Leoben = 3842\n" +
            "3500 = 2732\n" +
            "Krems, Krems an der Donau = 2732\n" +
            "2500 = 2252\n" +
            "Baden = 2252\n" +
            "2340 = 2236\n" +
            "Mödling = 2236\n" +
            "3300 = 7472\n" +
            "Amstetten = 7472\n" +
            "6330 = 5372\n" +
            "Kufstein = 5372");
    }

    private void btnOk_Click(object? sender, EventArgs e)
    {
        PhoneAreaCodes parsed = PhoneAreaCodes.Parse(txtAreaCodes.Text);
        // A single unreadable line blocks saving; at most the first 10 errors are listed, and the
        // dialog stays open for correction.
        if (parsed.Errors.Count > 0)
        {
            DialogHelper.Warn(this,
                L.T("Diese Zeilen werden nicht verstanden (Format „PLZ oder Ort = Vorwahl“):") +
                Environment.NewLine + string.Join(Environment.NewLine, parsed.Errors.Take(10)),
                txtAreaCodes);
            return;
        }
        // Saved with "\n" endings and trailing whitespace trimmed, e.g. "a = 1\r\nb = 2\r\n"
        // becomes "a = 1\nb = 2".
        AreaCodes = txtAreaCodes.Text.Replace("\r\n", "\n").TrimEnd();
        // Setting DialogResult on a form shown with ShowDialog closes it.
        DialogResult = DialogResult.OK;
    }
}
