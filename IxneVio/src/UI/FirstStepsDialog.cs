using System.Diagnostics;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Begrüßung „Erste Schritte“, einmal kurz nach dem ersten Start, jederzeit über
/// Hilfe öffnen. Zeigt, was zu Beginn einzurichten ist, und verweist auf die
/// PDF-Anleitung.
/// </summary>
public partial class FirstStepsDialog : Form
{
    /// <summary>Im Vordergrund zeigen.</summary>
    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        TopMost = true;
        Activate();
        BringToFront();
    }

    /// <summary>Pfad der mitgelieferten PDF-Anleitung, sprachgerecht.</summary>
    public static string PdfPath => HandbookFile("First Steps.pdf");

    /// <summary>
    /// Datei aus dem Ordner Handbuch, je Sprache wählbar (Handbuch/&lt;Sprache&gt;/&lt;name&gt;),
    /// im Deutschen Vorgabe (Handbuch/&lt;name&gt;).
    /// </summary>
    public static string HandbookFile(string name)
    {
        var dir = Path.Combine(AppContext.BaseDirectory, "Handbuch");
        var localized = Path.Combine(dir, L.Language, name);
        // German always uses Handbuch/<name>, even if a language subfolder exists. Other languages
        // fall back to that German file when no localized copy is present. For example, language
        // "en" gives Handbuch/en/First Steps.pdf only if that file exists.
        return L.IsGerman || !File.Exists(localized) ? Path.Combine(dir, name) : localized;
    }

    /// <summary>Kontrollkästchen: Hinweis beim nächsten Start nicht mehr zeigen.</summary>
    public bool DontShowAgain => chkDontShow.Checked;

    public FirstStepsDialog()
    {
        InitializeComponent();
        // Runs after InitializeComponent so the designer texts can be replaced.
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <summary>Öffnet die PDF-Anleitung mit dem vom Windows bestimmten Programm.</summary>
    public static void OpenPdf(IWin32Window owner)
    {
        // A missing guide shows a notice instead of letting Process.Start throw.
        if (File.Exists(PdfPath))
        {
            // UseShellExecute must be true. .NET defaults it to false, and a PDF is not an
            // executable, so the shell has to pick the associated viewer.
            Process.Start(new ProcessStartInfo(PdfPath) { UseShellExecute = true });
        }
        else
        {
            MessageBox.Show(owner, L.T("„Erste Schritte“ wurde nicht mitinstalliert."),
                L.T("Erste Schritte"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    private void btnOpen_Click(object sender, EventArgs e)
    {
        OpenPdf(this);
    }
}
