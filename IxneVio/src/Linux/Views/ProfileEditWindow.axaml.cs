/*
 * Edits one MailProfile in a modal dialog. The constructor fills the controls from the profile,
 * using suggested or default values where fields are empty. While the user types a name, the file
 * and database suggestions follow it, but only as long as those fields still show the previous
 * suggestion. The radio buttons switch the file controls and the MongoDB controls on and off, and
 * the test button checks a MongoDB connection in the background under a time limit. OK validates
 * the active storage choice and only then writes back into the profile; the template settings are
 * edited on a separate copy, so Cancel discards those changes too.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Storage;
using MongoDB.Driver;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class ProfileEditWindow : Window
{
    /// <summary>
    /// Written only in OkAsync; it is null when the parameterless constructor is used, and OkAsync
    /// checks for that.
    /// </summary>
    private readonly MailProfile _profile;
    /// <summary>
    /// Working copy that TemplateStorageWindow edits; it reaches _profile only when OK succeeds.
    /// </summary>
    private readonly MailProfile _templateSettings = new();
    /// <summary>
    /// True while the constructor sets NameBox.Text, so the TextChanged handler does not rewrite
    /// the suggestions during loading.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Last suggested values: NameChanged compares the boxes against these to tell whether the user
    /// has typed their own value.
    /// </summary>
    private string _suggestedFile = string.Empty;
    private string _suggestedDatabase = string.Empty;

    public ProfileEditWindow()
    {
        InitializeComponent();
    }

    public ProfileEditWindow(MailProfile profile) : this()
    {
        _profile = profile;
        UiText.Apply(this);

        NameBox.TextChanged += (_, _) => NameChanged();
        FileRadio.IsCheckedChanged += (_, _) => UpdateEnabled();
        MongoRadio.IsCheckedChanged += (_, _) => UpdateEnabled();
        BrowseButton.Click += async (_, _) => await BrowseAsync();
        TestButton.Click += async (_, _) => await TestAsync();
        TemplatesButton.Click += async (_, _) => await TemplatesAsync();
        OkButton.Click += async (_, _) => await OkAsync();
        CancelButton.Click += (_, _) => Close(false);

        // The handlers are already attached at this point, so setting NameBox.Text below raises
        // NameChanged, which returns early because of this flag.
        _loading = true;
        var p = profile;
        Title = string.IsNullOrWhiteSpace(p.Name)
            ? L.T("Neues Profil")
            : L.T("Profil – ") + p.Name;

        _suggestedFile = ProfileManager.SuggestFilePath(p.Name);
        _suggestedDatabase = SuggestDatabase(p.Name);

        NameBox.Text = p.Name;
        // An empty path falls back to the suggestion, so FileBox equals _suggestedFile and later
        // name edits keep replacing it.
        FileBox.Text = string.IsNullOrWhiteSpace(p.FilePath) ? _suggestedFile : p.FilePath;
        var conn = p.MongoConnectionString;
        ConnectionBox.Text = string.IsNullOrWhiteSpace(conn)
            ? Program.Settings.Defaults.MongoConnectionString
            : conn;
        DatabaseBox.Text = string.IsNullOrWhiteSpace(p.MongoDatabase) ? _suggestedDatabase : p.MongoDatabase;

        // If Storage is neither kind, both radios stay unchecked and UpdateEnabled treats the
        // dialog as being in MongoDB mode.
        FileRadio.IsChecked = p.Storage == StorageKind.File;
        MongoRadio.IsChecked = p.Storage == StorageKind.MongoDb;

        _templateSettings.CopyTemplateSettingsFrom(p);
        TemplatesText.Text = _templateSettings.TemplateStorageDescription;

        _loading = false;
        // Called explicitly because IsCheckedChanged does not fire when a radio keeps its value,
        // which leaves the enabled state unset.
        UpdateEnabled();

        // Focus and selection are set once the window is open, so typing replaces the whole name.
        Opened += (_, _) =>
        {
            NameBox.Focus();
            NameBox.SelectAll();
        };
    }

    /// <summary>Bearbeitet das Profil und liefert true bei „OK“.</summary>
    public static async Task<bool> EditAsync(Window owner, MailProfile profile)
        => await new ProfileEditWindow(profile).ShowDialog<bool>(owner);

    /// <summary>Datenbank-Vorschlag aus dem Profilnamen (nur ASCII-Buchstaben und -Ziffern).</summary>
    public static string SuggestDatabase(string profileName)
    {
        // Keeps only ASCII letters and digits. For example, "Büro 2" gives "IxneVio_Bro2".
        // If nothing is left, the localized "Profil" is used.
        string safe = new string((profileName).Where(c => c < 128 && char.IsLetterOrDigit(c)).ToArray());
        return "IxneVio_" + (safe.Length == 0 ? L.T("Profil") : safe);
    }

    private void UpdateEnabled()
    {
        // In file mode only the path controls are usable; otherwise the connection, database and
        // test controls are. Disabled labels are dimmed to half opacity.
        bool file = FileRadio.IsChecked == true;
        FileBox.IsEnabled = BrowseButton.IsEnabled = FileLabel.IsEnabled = file;
        ConnectionBox.IsEnabled = DatabaseBox.IsEnabled = TestButton.IsEnabled
            = ConnectionLabel.IsEnabled = DatabaseLabel.IsEnabled = !file;
        FileLabel.Opacity = file ? 1.0 : 0.5;
        ConnectionLabel.Opacity = DatabaseLabel.Opacity = file ? 0.5 : 1.0;
        TestResultText.IsVisible = !file;
    }

    private void NameChanged()
    {
        if (_loading)
            return;

        // Example: the name changes from "A" to "AB". FileBox still holds the suggestion for "A",
        // so it becomes the suggestion for "AB"; a path the user typed is left alone. The stored
        // suggestion is updated either way, so the next comparison uses the latest one.
        string name = (NameBox.Text ?? string.Empty).Trim();
        string suggestedFile = ProfileManager.SuggestFilePath(name);
        if (string.Equals(FileBox.Text, _suggestedFile, StringComparison.Ordinal))
            FileBox.Text = suggestedFile;
        _suggestedFile = suggestedFile;

        string suggestedDb = SuggestDatabase(name);
        if (DatabaseBox.Text == _suggestedDatabase)
            DatabaseBox.Text = suggestedDb;
        _suggestedDatabase = suggestedDb;
    }

    /// <summary>
    /// The current, unsaved name, storage kind and connection are passed in so the template dialog
    /// sees the form's state. The description is refreshed only when that dialog returns true.
    /// </summary>
    private async Task TemplatesAsync()
    {
        _templateSettings.Name = (NameBox.Text ?? string.Empty).Trim();
        _templateSettings.Storage = MongoRadio.IsChecked == true ? StorageKind.MongoDb : StorageKind.File;
        _templateSettings.MongoConnectionString = (ConnectionBox.Text ?? string.Empty).Trim();
        if (await TemplateStorageWindow.EditAsync(this, _templateSettings))
            TemplatesText.Text = _templateSettings.TemplateStorageDescription;
    }

    /// <summary>Startordner des Speichern-Dialogs – das Verzeichnis des angegebenen Dateipfads.</summary>
    internal static async Task<IStorageFolder?> StartFolderAsync(Window owner, string current)
    {
        string dir;
        // An invalid path can make GetDirectoryName throw; that case, like an empty or missing
        // directory, falls back to the data folder, which is created if it does not exist.
        try
        {
            dir = Path.GetDirectoryName(current) ?? string.Empty;
        }
        catch (ArgumentException)
        {
            dir = string.Empty;
        }

        if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
        {
            dir = ProfileManager.DataFolder;
            Directory.CreateDirectory(dir);
        }

        // If the folder cannot be resolved, the result is null and the picker uses its own start
        // location.
        return await owner.StorageProvider.TryGetFolderFromPathAsync(dir);
    }

    private async Task BrowseAsync()
    {
        string current = (FileBox.Text ?? string.Empty).Trim();
        // An existing data file is a valid choice, so no overwrite prompt is shown; the current
        // file name is offered as the default.
        var options = new FilePickerSaveOptions
        {
            Title = L.T("Datendatei auswählen oder neu anlegen"),
            FileTypeChoices = new[]
            {
                new FilePickerFileType(L.T("IxneVio-Datendatei (*.dcmd)")) { Patterns = new[] { "*.dcmd" } }
            },
            DefaultExtension = "dcmd",
            ShowOverwritePrompt = false,
            SuggestedStartLocation = await StartFolderAsync(this, current),
            SuggestedFileName = Path.GetFileName(current)
        };
        var file = await StorageProvider.SaveFilePickerAsync(options);
        // The result is null on cancel or when the chosen item has no local path; FileBox is then
        // left unchanged.
        string? path = file?.TryGetLocalPath();
        if (path is not null)
            FileBox.Text = path;
    }

    private async Task TestAsync()
    {
        string connection = (ConnectionBox.Text ?? string.Empty).Trim();
        string database = (DatabaseBox.Text ?? string.Empty).Trim();
        if (connection.Length == 0 || database.Length == 0)
        {
            ShowTestResult(TestResultText, L.T("Bitte Verbindung und Datenbank angeben."), ok: false);
            return;
        }

        // Disabled for the duration of the test so that tests cannot overlap.
        TestButton.IsEnabled = false;
        TestResultText.Foreground = AppTheme.Brush("TextMuted");
        TestResultText.Text = L.T("Verbindung wird geprüft …");
        try
        {
            // Runs off the UI thread. The 15-second token limits InitializeAsync, and the store
            // and the token source are disposed when the test ends.
            Task test = Task.Run(async () =>
            {
                using var store = new MongoMailStore(connection, database);
                using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(15));
                await store.InitializeAsync(cts.Token).ConfigureAwait(false);
            });
            // Observes the exception so that a task abandoned after the timeout and faulting later
            // does not surface as unobserved.
            _ = test.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
            // The outer 20-second wait catches the case where the call does not honor its token; a
            // late test task is simply abandoned.
            Task result = await Task.WhenAny(test, Task.Delay(TimeSpan.FromSeconds(20)));
            if (!ReferenceEquals(result, test))
                throw new TimeoutException(L.T("Der Server hat innerhalb von 20 Sekunden nicht geantwortet."));

            // Rethrows the test's failure, if any, into the catch below.
            await test;
            ShowTestResult(TestResultText,
                L.T("Verbindung erfolgreich – die Datenbank „{0}“ ist bereit.", database),
                ok: true);
        }
        catch (Exception ex)
        {
            // GetBaseException takes the innermost message instead of an AggregateException
            // wrapper.
            ShowTestResult(TestResultText, L.T("Verbindung fehlgeschlagen: ") + ex.GetBaseException().Message, ok: false);
        }
        finally
        {
            // The user may have switched to file mode during the test, so the button is only
            // re-enabled in MongoDB mode.
            TestButton.IsEnabled = MongoRadio.IsChecked == true;
        }
    }

    /// <summary>Färbt das Testergebnis in der Akzentfarbe (Erfolg) bzw. rot (Fehler).</summary>
    internal static void ShowTestResult(TextBlock target, string text, bool ok)
    {
        target.Foreground = ok ? AppTheme.Brush("Accent") : AppTheme.Brush("Danger");
        target.Text = text;
    }

    /// <summary>
    /// The info dialog uses the window title, and focus returns afterwards to the control that
    /// failed validation.
    /// </summary>
    private async Task WarnAsync(string message, Control focus)
    {
        await Dialogs.InfoAsync(this, Title ?? string.Empty, message);
        focus.Focus();
    }

    private async Task OkAsync()
    {
        if (_profile is null)
            return;

        string name = (NameBox.Text ?? string.Empty).Trim();
        if (name.Length == 0)
        {
            await WarnAsync(L.T("Bitte einen Namen für das Profil eingeben."), NameBox);
            return;
        }

        // Connection and database are read in both modes, but they are only checked and stored in
        // MongoDB mode.
        string file = string.Empty;
        string connection = (ConnectionBox.Text ?? string.Empty).Trim();
        string database = (DatabaseBox.Text ?? string.Empty).Trim();
        if (FileRadio.IsChecked == true)
        {
            file = (FileBox.Text ?? string.Empty).Trim();
            if (file.Length == 0)
            {
                await WarnAsync(L.T("Bitte den Pfad der Datendatei angeben."), FileBox);
                return;
            }

            try
            {
                // Example: "mail" becomes "mail.dcmd", while "mail.txt" keeps its extension.
                // GetFullPath then resolves relative input against the process's current
                // directory.
                if (!Path.HasExtension(file))
                    file += ".dcmd";
                file = Path.GetFullPath(file);
                // Creates the parent folder; any exception from these three steps is reported as
                // an invalid path.
                Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            }
            catch (Exception ex)
            {
                await WarnAsync(L.T("Der Pfad der Datendatei ist ungültig oder nicht erreichbar:")
                    + Environment.NewLine + ex.Message, FileBox);
                return;
            }
        }
        else
        {
            if (connection.Length == 0)
            {
                await WarnAsync("Bitte die MongoDB-Verbindungszeichenfolge angeben (z. B. mongodb://server:27017).", ConnectionBox);
                return;
            }

            try
            {
                // Only parses the string to check its format; no connection is opened here.
                _ = new MongoUrl(connection);
            }
            catch (Exception ex)
            {
                await WarnAsync(L.T("Die Verbindungszeichenfolge ist ungültig:")
                    + Environment.NewLine + ex.Message, ConnectionBox);
                return;
            }

            if (!IsValidDatabaseName(database))
            {
                await WarnAsync(L.T("Bitte einen gültigen Datenbanknamen angeben (höchstens 63 Zeichen, ohne Leerzeichen und ohne / \\ . \" $ * < > : | ?)."), DatabaseBox);
                return;
            }
        }

        // Reached only after all checks pass, so a rejected input leaves the profile untouched.
        _profile.Name = name;
        _profile.CopyTemplateSettingsFrom(_templateSettings);
        _profile.Storage = FileRadio.IsChecked == true ? StorageKind.File : StorageKind.MongoDb;
        // Only the active mode's fields are overwritten; the other mode's stored values stay as
        // they were.
        if (FileRadio.IsChecked == true)
        {
            _profile.FilePath = file;
        }
        else
        {
            _profile.MongoConnectionString = connection;
            _profile.MongoDatabase = database;
        }

        // The true result becomes the return value of EditAsync.
        Close(true);
    }

    internal static bool IsValidDatabaseName(string database)
    {
        // MongoDB-Beschränkungen für Datenbanknamen (siehe Namespace-Regeln des Servers).
        int len = database.Length;
        // Example: "" and "mail.db" fail, while "IxneVio_Work1" passes. The length counts UTF-16
        // characters, and non-ASCII letters are not rejected here.
        return len is > 0 and <= 63
            && database.IndexOfAny(['/', '\\', '.', '"', '$', '*', '<', '>', ':', '|', '?', ' ']) < 0;
    }
}
