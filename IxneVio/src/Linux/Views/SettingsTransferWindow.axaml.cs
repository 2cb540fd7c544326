/*
 * Exports this device's settings into a password-protected file or imports such a file, in a
 * window whose mode is fixed when it is built. The constructor adjusts texts and controls for the
 * chosen mode and wires the buttons. BrowseAsync only fills the path box. RunAsync reads path,
 * password and the ticked parts, validates them, and then calls ExportAsync or ImportAsync. The
 * _busy flag, set through SetBusy, keeps a second run from starting while one is still awaiting.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;

using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

using L = WelnoTix.Localization.L;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

// Datei → „Einstellungen exportieren …“ und „… importieren …“: schreibt die
// Einstellungen dieses Geräts in eine passwortgeschützte Datei oder übernimmt
// sie — etwa nach der Einrichtung auf einem neuen Rechner.
public partial class SettingsTransferWindow : Window
{
    /// <summary>
    /// One file-type entry shared by the save picker and the open picker; the open picker also adds
    /// an "all files" choice after it.
    /// </summary>
    private static readonly FilePickerFileType SettingsFiles
        = new(L.T("Einstellungsdatei (*.dcsettings)")) { Patterns = ["*.dcsettings"] };

    /// <summary>
    /// Stays null when the parameterless constructor is used; any later access through Session then
    /// throws.
    /// </summary>
    private readonly ProfileSession? _session;
    /// <summary>
    /// Fixed at construction; every mode-dependent branch in the window reads this same value.
    /// </summary>
    private readonly bool _export;
    /// <summary>
    /// True from SetBusy(true) until the finally block in RunAsync, so repeated clicks during an
    /// await return early.
    /// </summary>
    private bool _busy;

    public SettingsTransferWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Chains to this() so the named controls exist before any of their texts are set.
    /// </summary>
    public SettingsTransferWindow(ProfileSession session, bool export) : this()
    {
        _session = session;
        _export = export;

        // Runs before the mode-specific assignments below, so those assignments are the last
        // writes to Title and the texts.
        UiText.Apply(this);
        if (export)
        {
            Title = L.T("Einstellungen exportieren");
            IntroText.Text = L.T("Schreibt die Einstellungen in eine verschlüsselte Datei, die Sie auf einem anderen Gerät" +
                                 " importieren können. Nachrichten, Termine und Kontakte kommen nicht mit – die holt" +
                                 " IxneVio dort vom Server.");
            RunButton.Content = L.T("Exportieren");
            StatusText.Text = L.T("Die Datei enthält auch Ihre Kennwörter. Sie ist mit dem Kennwort verschlüsselt, das Sie" +
                                  " hier wählen – bewahren Sie beides getrennt auf.");
        }
        else
        {
            Title = L.T("Einstellungen importieren");
            IntroText.Text = L.T("Übernimmt die Einstellungen aus einer Datei, die Sie mit „Einstellungen exportieren“" +
                                 " auf einem anderen Gerät erzeugt haben. Was es hier schon gibt, bleibt unverändert," +
                                 " außer Sie wählen „Vorhandene Elemente ersetzen“.");
            RunButton.Content = L.T("Importieren");
            PasswordCaption.Text = L.T("Kennwort der Datei:");
            // Import needs no confirmation, so the second password row is hidden; RunAsync
            // compares the two boxes only in export mode.
            Password2Caption.IsVisible = false;
            Password2Box.IsVisible = false;
            ReplaceCheck.IsVisible = true;
            StatusText.Text = L.T("Wählen Sie die Datei und geben Sie das Kennwort ein, das beim Export vergeben wurde.");
        }

        // Handlers are attached only in this constructor, so a window made with the parameterless
        // constructor has inert buttons.
        BrowseButton.Click += async (_, _) => await BrowseAsync();
        RunButton.Click += async (_, _) => await RunAsync();
        CloseButton.Click += (_, _) => Close();
    }

    /// <summary>
    /// Throws InvalidOperationException when no session was given; RunAsync catches that type and
    /// shows its message.
    /// </summary>
    private ProfileSession Session => _session ?? throw new InvalidOperationException();

    // Die angehakten Teile.
    private SettingsParts SelectedParts()
    {
        // Builds a flag set with OR; IsChecked is a nullable bool, so an unchecked or
        // indeterminate box adds nothing. Ticking Accounts and Rules, for example, yields Accounts
        // | Rules.
        SettingsParts parts = SettingsParts.None;
        if (AccountsCheck.IsChecked == true)
            parts |= SettingsParts.Accounts;
        if (SignaturesCheck.IsChecked == true)
            parts |= SettingsParts.Signatures;
        if (TemplatesCheck.IsChecked == true)
            parts |= SettingsParts.Templates;
        if (RulesCheck.IsChecked == true)
            parts |= SettingsParts.Rules;
        if (CategoriesCheck.IsChecked == true)
            parts |= SettingsParts.Categories;
        if (SalutationsCheck.IsChecked == true)
            parts |= SettingsParts.Salutations;
        if (OptionsCheck.IsChecked == true)
            parts |= SettingsParts.Options;
        return parts;
    }

    private async Task BrowseAsync()
    {
        if (_export)
        {
            // The suggested name carries today's date in yyyy-MM-dd form, and the picker asks
            // before overwriting an existing file.
            IStorageFile? target = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = L.T("Einstellungen exportieren"),
                SuggestedFileName = "IxneVio-" + DateTime.Today.ToString("yyyy-MM-dd") + ".dcsettings",
                DefaultExtension = "dcsettings",
                ShowOverwritePrompt = true,
                FileTypeChoices = [SettingsFiles]
            });
            // A cancelled picker or a file without a local path leaves the box unchanged.
            string? path = target?.TryGetLocalPath();
            if (path != null)
                FileBox.Text = path;
            return;
        }
        IReadOnlyList<IStorageFile> files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = L.T("Einstellungen importieren"),
            AllowMultiple = false,
            FileTypeFilter = [SettingsFiles, new FilePickerFileType(L.T("Alle Dateien (*.*)")) { Patterns = ["*"] }]
        });
        if (files.Count > 0)
        {
            string? path = files[0].TryGetLocalPath();
            if (path != null)
                FileBox.Text = path;
        }
    }

    private async Task RunAsync()
    {
        if (_busy)
            return;
        // The path is trimmed but the password is not, so leading or trailing spaces count as part
        // of the password.
        string path = (FileBox.Text ?? string.Empty).Trim();
        string password = PasswordBox.Text ?? string.Empty;
        SettingsParts parts = SelectedParts();

        // Checks run in order (path, parts, password, confirmation); only the first failing
        // message is shown, both in the status line and in a dialog.
        string? problem = null;
        if (path.Length == 0)
            problem = _export ? L.T("Bitte wählen Sie, wohin die Datei geschrieben werden soll.")
                              : L.T("Bitte wählen Sie die Einstellungsdatei.");
        else if (parts == SettingsParts.None)
            problem = L.T("Bitte mindestens einen Punkt anhaken.");
        else if (password.Length == 0)
            problem = _export ? L.T("Bitte ein Kennwort für die Datei angeben.")
                              : L.T("Bitte geben Sie das Kennwort der Datei ein.");
        else if (_export && password != (Password2Box.Text ?? string.Empty))
            problem = L.T("Die beiden Kennwörter sind nicht gleich.");
        if (problem != null)
        {
            StatusText.Text = problem;
            await Dialogs.InfoAsync(this, Title ?? string.Empty, problem);
            return;
        }

        // Set before the try block so that finally always clears it, even when the operation
        // throws.
        SetBusy(true);
        try
        {
            if (_export)
                await ExportAsync(path, parts, password);
            else
                await ImportAsync(path, parts, password);
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException
                                       or InvalidOperationException)
        {
            StatusText.Text = ex.Message;
            await Dialogs.InfoAsync(this, Title ?? string.Empty, ex.Message);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async Task ExportAsync(string path, SettingsParts parts, string password)
    {
        // The whole file is built in memory and then written in one call, replacing any file
        // already at the path.
        byte[] file = await SettingsTransfer.ExportAsync(Session, parts, password);
        await File.WriteAllBytesAsync(path, file);
        StatusText.Text = L.T("Die Einstellungen wurden in „{0}“ geschrieben.", path);
        await Dialogs.InfoAsync(this, Title ?? string.Empty,
            L.T("Die Einstellungen wurden exportiert.") + "\n\n" + path + "\n\n" +
            L.T("Kopieren Sie die Datei auf das andere Gerät und wählen Sie dort Datei → Einstellungen importieren."));
    }

    private async Task ImportAsync(string path, SettingsParts parts, string password)
    {
        byte[] data = await File.ReadAllBytesAsync(path);
        // Decoding runs on the thread pool; an exception it raises comes back through the await
        // into RunAsync's handler.
        SettingsPackage package = await Task.Run(() => SettingsTransfer.Decode(data, password));

        // Intersects the ticked parts with those in the file. For example, Rules ticked against a
        // file holding Accounts | Signatures gives None, so nothing is imported.
        if ((parts & SettingsTransfer.PartsIn(package)) == SettingsParts.None)
        {
            StatusText.Text = L.T("Die Datei enthält nichts von dem, was angehakt ist.");
            await Dialogs.InfoAsync(this, Title ?? string.Empty, StatusText.Text);
            return;
        }

        // The replace checkbox decides whether existing items are overwritten; the checkbox is
        // only shown in import mode.
        SettingsImportResult result = await SettingsTransfer.ImportAsync(
            Session, package, parts, ReplaceCheck.IsChecked == true);

        // Counts of zero are left out. The "nothing new" line depends only on the count lines
        // above it, so it can still appear together with the two notices that follow.
        var lines = new List<string>();
        if (result.AccountsAdded > 0)
            lines.Add(L.T("Konten hinzugefügt: {0}", result.AccountsAdded));
        if (result.AccountsUpdated > 0)
            lines.Add(L.T("Konten aktualisiert: {0}", result.AccountsUpdated));
        if (result.Signatures > 0)
            lines.Add(L.T("Signaturen: {0}", result.Signatures));
        if (result.Templates > 0)
            lines.Add(L.T("Vorlagen und Schnelltexte: {0}", result.Templates));
        if (result.Rules > 0)
            lines.Add(L.T("Regeln: {0}", result.Rules));
        if (result.Categories > 0)
            lines.Add(L.T("Kategorien: {0}", result.Categories));
        if (result.Salutations > 0)
            lines.Add(L.T("Anreden: {0}", result.Salutations));
        if (result.OptionsApplied)
            lines.Add(L.T("Optionen übernommen (wirksam nach einem Neustart von IxneVio)."));
        if (lines.Count == 0)
            lines.Add(L.T("Es gab nichts Neues zu übernehmen."));
        if (result.NeedLogin > 0)
            lines.Add(L.T("Microsoft-365-Konten, bei denen Sie sich neu anmelden müssen (die Anmeldung gilt nur auf" +
                          " dem alten Gerät): {0}", result.NeedLogin));
        if (result.RulesWithoutFolder > 0)
            lines.Add(L.T("Regeln mit einem Zielordner, den es hier noch nicht gibt, sind ausgeschaltet – wählen Sie" +
                          " nach der ersten Synchronisierung den Ordner und schalten Sie sie ein: {0}",
                result.RulesWithoutFolder));

        // The same lines go to the status bar joined by spaces and to the dialog joined by
        // newlines.
        StatusText.Text = string.Join(" ", lines);
        await Dialogs.InfoAsync(this, Title ?? string.Empty, string.Join("\n", lines));
    }

    private void SetBusy(bool busy)
    {
        _busy = busy;
        // The progress indicator and the run button switch together, so the button is disabled
        // exactly while work is in progress.
        Progress.IsVisible = busy;
        RunButton.IsEnabled = !busy;
    }
}
