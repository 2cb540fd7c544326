/*
 * Runs one of two flows, export or import of selected settings, chosen by the flag given to the
 * constructor. The Load handler relabels the export-worded designer controls for import. The
 * browse button fills the path box, and the run button validates the input before awaiting an
 * export or an import through SettingsTransfer. The busy flag blocks a second run while one is
 * awaited. Failures of the caught exception types end in ShowProblem. The two-argument constructor
 * must be used, because the parameterless one leaves no session.
 */
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// „Datei → Einstellungen exportieren“ und „– importieren“: schreibt die gewählten
/// Posten (<see cref="SettingsParts"/>) als verschlüsselte Datei – und importiert
/// sie auf einem anderen Arbeitsplatz wieder.
/// </summary>
public partial class SettingsTransferDialog : Form
{
    /// <summary>
    /// Null only when the parameterless constructor was used; Session then throws instead of
    /// returning it.
    /// </summary>
    private readonly ProfileSession? _session;
    /// <summary>
    /// True for export, false for import; set once, then read by Load, browse and run.
    /// </summary>
    private readonly bool _export;
    /// <summary>
    /// Guards the async void run handler, because the form keeps handling clicks while an export or
    /// import is awaited.
    /// </summary>
    private bool _busy;

    public SettingsTransferDialog()
    {
        // Localizer.Apply is handed the form only after InitializeComponent has created its
        // controls.
        InitializeComponent();
        Localizer.Apply(this);
    }

    /// <summary>
    /// Chains to the parameterless constructor, so the controls are built and localised before the
    /// fields are set.
    /// </summary>
    public SettingsTransferDialog(ProfileSession session, bool export)
        : this()
    {
        _session = session;
        _export  = export;
    }

    /// <summary>
    /// The InvalidOperationException is among the types btnRun_Click catches, so a missing session
    /// shows up as a warning.
    /// </summary>
    private ProfileSession Session => _session ?? throw new InvalidOperationException();

    /// <summary>Welche Bereiche angehakt sind, als <see cref="SettingsParts"/>.</summary>
    private SettingsParts SelectedParts()
    {
        // With only Accounts and Rules ticked this yields Accounts | Rules; with nothing ticked it
        // stays None, which btnRun_Click rejects.
        var parts = SettingsParts.None;
        if (chkAccounts.Checked)   parts |= SettingsParts.Accounts;
        if (chkSignatures.Checked) parts |= SettingsParts.Signatures;
        if (chkTemplates.Checked)  parts |= SettingsParts.Templates;
        if (chkRules.Checked)      parts |= SettingsParts.Rules;
        if (chkCategories.Checked) parts |= SettingsParts.Categories;
        if (chkSalutations.Checked) parts |= SettingsParts.Salutations;
        if (chkOptions.Checked)    parts |= SettingsParts.Options;
        return parts;
    }

    /// <summary>
    /// Runs after the constructor has set _export; the designer texts are the export wording.
    /// </summary>
    private void SettingsTransferDialog_Load(object? sender, EventArgs e)
    {
        Icon = IxneVioAppContext.WindowIcon;

        // Export returns here, keeping the designer layout: confirmation box shown, replace box
        // hidden.
        if (_export)
        {
            // Export: Datei wählen und sie mit einem Kennwort verschlüsseln.
            Text = L.T("Einstellungen exportieren");
            lblIntro.Text = L.T("Schreibt die Einstellungen in eine verschlüsselte Datei, die Sie auf einem anderen Gerät importieren können. Nachrichten, Termine und Kontakte kommen nicht mit – die holt IxneVio dort vom Server.");
            btnRun.Text = L.T("&Exportieren");
            lblStatus.Text = L.T("Die Datei enthält auch Ihre Kennwörter. Sie ist mit dem Kennwort verschlüsselt, das Sie hier wählen – bewahren Sie beides getrennt auf.");
            return;
        }

        // Import: Datei wählen und das Kennwort eintragen, das beim Export vergeben wurde.
        Text = L.T("Einstellungen importieren");
        lblIntro.Text = L.T("Übernimmt die Einstellungen aus einer Datei, die Sie mit „Einstellungen exportieren“ auf einem anderen Gerät erzeugt haben. Was es hier schon gibt, bleibt unverändert, außer Sie wählen „Vorhandene Elemente ersetzen“.");
        btnRun.Text = L.T("&Importieren");
        toolTip.SetToolTip(btnRun, L.T("Gewählte Einstellungen aus der Datei übernehmen"));
        lblPassword.Text = L.T("K&ennwort der Datei:");
        // Import hides the confirmation row and shows the replace box, which the designer placed
        // in that same row.
        lblPassword2.Visible = false;
        txtPassword2.Visible = false;
        chkReplace.Visible = true;
        lblStatus.Text = L.T("Wählen Sie die Datei und geben Sie das Kennwort ein, das beim Export vergeben wurde.");
    }

    // ------------------------------------------------------------------
    // Datei wählen
    // ------------------------------------------------------------------

    private void btnBrowse_Click(object? sender, EventArgs e)
    {
        if (_export)
        {
            // The using declaration disposes the dialog when this branch ends.
            using var save = new SaveFileDialog();
            save.Title    = L.T("Einstellungen exportieren");
            save.Filter   = L.T("Einstellungsdatei (*.dcsettings)|*.dcsettings");
            save.DefaultExt = "dcsettings";
            // The file name takes the current date, for example "IxneVio-2024-03-07". DefaultExt
            // then adds ".dcsettings".
            save.FileName = "IxneVio-" + DateTime.Today.ToString("yyyy-MM-dd");
            if (save.ShowDialog(this) == DialogResult.OK)
                txtFile.Text = save.FileName;
        }
        else
        {
            using var open = new OpenFileDialog();
            open.Title  = L.T("Einstellungen importieren");
            // Unlike the save filter, this one adds an all-files entry, so a renamed file can
            // still be picked.
            open.Filter = L.T("Einstellungsdatei (*.dcsettings)|*.dcsettings|Alle Dateien (*.*)|*.*");
            if (open.ShowDialog(this) == DialogResult.OK)
                txtFile.Text = open.FileName;
        }
    }

    // ------------------------------------------------------------------
    // Exportieren / Importieren
    // ------------------------------------------------------------------

    private async void btnRun_Click(object? sender, EventArgs e)
    {
        if (_busy) return;

        // A path of only spaces trims to empty and is rejected below; the password is not trimmed.
        string path = txtFile.Text.Trim();
        var parts = SelectedParts();

        // Checks run in order: path, ticked parts, password, then the export-only match; the first
        // failure warns and returns before SetBusy.
        if (path.Length == 0)
        {
            ShowProblem(_export
                ? L.T("Bitte wählen Sie, wohin die Datei geschrieben werden soll.")
                : L.T("Bitte wählen Sie die Einstellungsdatei."));
            return;
        }
        if (parts == SettingsParts.None)
        {
            ShowProblem(L.T("Bitte mindestens einen Punkt anhaken."));
            return;
        }
        if (txtPassword.Text.Length == 0)
        {
            ShowProblem(_export
                ? L.T("Bitte ein Kennwort für die Datei angeben.")
                : L.T("Bitte geben Sie das Kennwort der Datei ein."));
            return;
        }
        if (_export && txtPassword.Text != txtPassword2.Text)
        {
            ShowProblem(L.T("Die beiden Kennwörter sind nicht gleich."));
            return;
        }

        SetBusy(true);
        // Only I/O, data-format, access and invalid-operation exceptions become a warning; other
        // exceptions leave this async void handler after finally has re-enabled the button.
        try
        {
            if (_export) await ExportAsync(path, parts);
            else         await ImportAsync(path, parts);
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException or InvalidOperationException)
        {
            ShowProblem(ex.Message);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async Task ExportAsync(string path, SettingsParts parts)
    {
        // The status label and the message box are updated only after both the package build and
        // the file write have succeeded.
        byte[] package = await SettingsTransfer.ExportAsync(Session, parts, txtPassword.Text);
        await File.WriteAllBytesAsync(path, package);

        lblStatus.Text = L.T("Die Einstellungen wurden in „{0}“ geschrieben.", path);
        MessageBox.Show(this,
            L.T("Die Einstellungen wurden exportiert.") + Environment.NewLine + Environment.NewLine
            + path + Environment.NewLine + Environment.NewLine
            + L.T("Kopieren Sie die Datei auf das andere Gerät und wählen Sie dort Datei → Einstellungen importieren."),
            Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    private async Task ImportAsync(string path, SettingsParts parts)
    {
        // Datei lesen und das Kennwort prüfen, ohne noch etwas zu übernehmen – ein falsches
        // Kennwort darf nichts ändern.
        byte[] data = await File.ReadAllBytesAsync(path);
        string password = txtPassword.Text;
        // The password is copied to a local first, so the thread-pool work reads no TextBox.
        SettingsPackage package = await Task.Run(() => SettingsTransfer.Decode(data, password));

        // Example: ticked Accounts | Rules against a file holding only Signatures gives None, so
        // nothing is imported.
        var available = SettingsTransfer.PartsIn(package);
        if ((parts & available) == SettingsParts.None)
        {
            ShowProblem(L.T("Die Datei enthält nichts von dem, was angehakt ist."));
            // A normal return, so the caller's finally still clears the busy state.
            return;
        }

        // The replace box's state is passed as the last argument.
        var result = await SettingsTransfer.ImportAsync(Session, package, parts, chkReplace.Checked);

        // Only non-zero counts get a line. The login and folder notes are added after the fallback
        // line, so they can follow "nothing new".
        var lines = new List<string>();
        if (result.AccountsAdded   > 0) lines.Add(L.T("Konten hinzugefügt: {0}",          result.AccountsAdded));
        if (result.AccountsUpdated > 0) lines.Add(L.T("Konten aktualisiert: {0}",          result.AccountsUpdated));
        if (result.Signatures      > 0) lines.Add(L.T("Signaturen: {0}",                   result.Signatures));
        if (result.Templates       > 0) lines.Add(L.T("Vorlagen und Schnelltexte: {0}",    result.Templates));
        if (result.Rules           > 0) lines.Add(L.T("Regeln: {0}",                       result.Rules));
        if (result.Categories      > 0) lines.Add(L.T("Kategorien: {0}",                   result.Categories));
        if (result.Salutations     > 0) lines.Add(L.T("Anreden: {0}",                      result.Salutations));
        if (result.OptionsApplied)      lines.Add(L.T("Optionen übernommen (wirksam nach einem Neustart von IxneVio)."));
        if (lines.Count == 0)           lines.Add(L.T("Es gab nichts Neues zu übernehmen."));
        if (result.NeedLogin > 0)
            lines.Add(L.T("Microsoft-365-Konten, bei denen Sie sich neu anmelden müssen (die Anmeldung gilt nur auf dem alten Gerät): {0}", result.NeedLogin));
        if (result.RulesWithoutFolder > 0)
            lines.Add(L.T("Regeln mit einem Zielordner, den es hier noch nicht gibt, sind ausgeschaltet – wählen Sie nach der ersten Synchronisierung den Ordner und schalten Sie sie ein: {0}", result.RulesWithoutFolder));

        // The status label joins the lines with spaces; the message box shows them one per line.
        lblStatus.Text = string.Join(" ", lines);
        MessageBox.Show(this, string.Join(Environment.NewLine, lines),
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Keeps the re-entry flag, wait cursor and run button in step; btnRun_Click sets it before
    /// awaiting and clears it in finally.
    /// </summary>
    private void SetBusy(bool busy)
    {
        _busy = busy;
        UseWaitCursor = busy;
        btnRun.Enabled = !busy;
    }

    /// <summary>
    /// Shared by validation failures, caught exceptions and the import mismatch: the message goes
    /// to the status label and a modal warning.
    /// </summary>
    private void ShowProblem(string message)
    {
        lblStatus.Text = message;
        MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }
}
