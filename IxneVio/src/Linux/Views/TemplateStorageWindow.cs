/*
 * An Avalonia dialog that edits where a mail profile keeps its templates. The profile constructor
 * fills the fields from the profile and wires the radio buttons and the four buttons. Radio
 * changes only toggle which inputs are usable. Test runs a MongoDB ping off the UI thread under a
 * time limit. OK validates just the chosen store, normalizes the file path, then writes to the
 * profile and closes with true, while Cancel closes with false and leaves the profile untouched.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Profiles;
using MongoDB.Bson;
using MongoDB.Driver;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Lets the user choose where the profile's mail templates and layouts are stored: nowhere, in a
/// template file (locally or on a network share that several users can use together), or in a
/// MongoDB database (the same one the CRM tool uses).
/// </summary>
public partial class TemplateStorageWindow : Window
{
    /// <summary>
    /// Appended by OkAsync only when the entered path has no extension at all, so "team" becomes
    /// "team.dctemplates.json" but "team.json" is kept as is.
    /// </summary>
    private const string FileExtension = ".dctemplates.json";

    /// <summary>
    /// Null only when the parameterless constructor is used; OkAsync then returns without doing
    /// anything.
    /// </summary>
    private readonly MailProfile? _profile;

    /// <summary>
    /// Only loads the XAML; no handlers are wired here, so the buttons do nothing unless the
    /// profile constructor runs.
    /// </summary>
    public TemplateStorageWindow()
    {
        InitializeComponent();
    }

    public TemplateStorageWindow(MailProfile profile) : this()
    {
        _profile = profile;
        UiText.Apply(this);

        // Any of the three radios changing re-runs UpdateEnabled, so the enabled state always
        // follows the current choice.
        foreach (var option in new[] { NoneRadio, FileRadio, MongoRadio })
            option.IsCheckedChanged += (_, _) => UpdateEnabled();
        BrowseButton.Click += async (_, _) => await BrowseAsync();
        TestButton.Click += async (_, _) => await TestAsync();
        OkButton.Click += async (_, _) => await OkAsync();
        CancelButton.Click += (_, _) => Close(false);

        var p = profile;
        // An empty stored path is replaced by a path suggested from the profile name, so the box
        // is never blank when the dialog opens.
        FileBox.Text = string.IsNullOrWhiteSpace(p.TemplateFilePath)
            ? ProfileManager.SuggestTemplateFilePath(p.Name)
            : p.TemplateFilePath!;
        // Fallback order: the template-specific string, else the profile's own MongoDB connection
        // if the profile already stores its data in MongoDB, else the program default.
        var mongo = p.TemplateMongoConnectionString;
        if (string.IsNullOrWhiteSpace(mongo))
            mongo = p.Storage == StorageKind.MongoDb ? p.MongoConnectionString : Program.Settings.Defaults.MongoConnectionString;
        ConnectionBox.Text = mongo;
        DatabaseBox.Text = p.TemplateMongoDatabase;

        // Each radio is set from the enum. The explicit UpdateEnabled call covers the case where
        // no IsChecked value changed and so no handler fired.
        NoneRadio.IsChecked = p.TemplateStorage == TemplateStorageKind.None;
        FileRadio.IsChecked = p.TemplateStorage == TemplateStorageKind.File;
        MongoRadio.IsChecked = p.TemplateStorage == TemplateStorageKind.MongoDb;
        UpdateEnabled();
    }

    /// <summary>
    /// Resolves to true only when OkAsync passed validation and wrote to the profile; Cancel yields
    /// false.
    /// </summary>
    public static async Task<bool> EditAsync(Window owner, MailProfile profile)
        => await new TemplateStorageWindow(profile).ShowDialog<bool>(owner);

    /// <summary>
    /// The file path and the MongoDB section are only editable when their radio button is chosen;
    /// switching between them does not wipe the other store's settings.
    /// </summary>
    private void UpdateEnabled()
    {
        var file = FileRadio.IsChecked == true;
        var mongo = MongoRadio.IsChecked == true;
        FileLabel.IsEnabled = FileBox.IsEnabled = BrowseButton.IsEnabled = file;
        ConnectionLabel.IsEnabled = ConnectionBox.IsEnabled = DatabaseLabel.IsEnabled =
            DatabaseBox.IsEnabled = TestButton.IsEnabled = mongo;
        FileLabel.Opacity = file ? 1 : 0.5;
        ConnectionLabel.Opacity = DatabaseLabel.Opacity = mongo ? 1 : 0.5;
        TestResultText.IsVisible = mongo;
    }

    private async Task BrowseAsync()
    {
        var current = (FileBox.Text ?? string.Empty).Trim();
        // A save picker lets the user name a file that does not exist yet. The overwrite prompt is
        // off because picking an existing file here means using it.
        var picked = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = L.T("Vorlagendatei auswählen oder neu anlegen"),
            FileTypeChoices =
            [
                new FilePickerFileType(L.T("Vorlagendatei (*.dctemplates.json)")) { Patterns = ["*.dctemplates.json"] },
                new FilePickerFileType(L.T("JSON-Dateien (*.json)")) { Patterns = ["*.json"] }
            ],
            DefaultExtension = "json",
            ShowOverwritePrompt = false,
            SuggestedStartLocation = await ProfileEditWindow.StartFolderAsync(this, current),
            SuggestedFileName = Path.GetFileName(current)
        });
        // Only picks with a local file-system path are taken; otherwise the box keeps its previous
        // text.
        if (picked?.TryGetLocalPath() is { } path)
            FileBox.Text = path;
    }

    /// <summary>
    /// Connects to the configured MongoDB and verifies that the configured database is reachable.
    /// Only checks - nothing is created.
    /// </summary>
    private async Task TestAsync()
    {
        var connection = (ConnectionBox.Text ?? string.Empty).Trim();
        var database = (DatabaseBox.Text ?? string.Empty).Trim();
        if (connection.Length == 0 || database.Length == 0)
        {
            ProfileEditWindow.ShowTestResult(TestResultText, L.T("Bitte Verbindung und Datenbank angeben."), false);
            return;
        }

        // The button is disabled so a second test cannot start while one runs.
        TestButton.IsEnabled = false;
        TestResultText.Foreground = AppTheme.Brush("TextMuted");
        TestResultText.Text = L.T("Verbindung wird geprüft …");
        try
        {
            // Task.Run keeps the driver's blocking work off the UI thread.
            var test = Task.Run(async () =>
            {
                var clientSettings = MongoClientSettings.FromConnectionString(connection);
                // The driver's 15 s server-selection timeout lies inside the outer 20 s limit, so
                // the driver's own, more specific error normally arrives first.
                clientSettings.ServerSelectionTimeout = TimeSpan.FromSeconds(15);
                using var client = new MongoClient(clientSettings);
                var db = client.GetDatabase(database);
                await db.RunCommandAsync<BsonDocument>(new BsonDocument("ping", 1));
                using var cursor = await db.ListCollectionNamesAsync();
                return (await cursor.ToListAsync()).Count;
            });
            // Observes the exception of a task that may be abandoned after the timeout, so its
            // failure is not left unobserved.
            _ = test.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
            if (await Task.WhenAny(test, Task.Delay(TimeSpan.FromSeconds(20))) != test)
                throw new TimeoutException(L.T("Der Server hat innerhalb von 20 Sekunden nicht geantwortet."));
            // Awaiting rethrows any driver error into the catch below; a count of zero is reported
            // as an empty but reachable database.
            var collections = await test;
            ProfileEditWindow.ShowTestResult(TestResultText,
                collections > 0
                    ? L.T("Verbindung erfolgreich – die Datenbank „{0}“ ist erreichbar.", database)
                    : L.T("Verbindung erfolgreich – die Datenbank „{0}“ ist noch leer.", database),
                true);
        }
        catch (Exception ex)
        {
            // GetBaseException unwraps wrapper exceptions so the user sees the innermost message.
            ProfileEditWindow.ShowTestResult(TestResultText, L.T("Verbindung fehlgeschlagen: ") + ex.GetBaseException().Message, false);
        }
        finally
        {
            // Re-enabled only if MongoDB is still chosen, since the user may have switched radios
            // while the test ran.
            TestButton.IsEnabled = MongoRadio.IsChecked == true;
        }
    }

    /// <summary>
    /// Shows the message in an info dialog, then puts focus back on the field that needs
    /// correcting.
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

        var file = (FileBox.Text ?? string.Empty).Trim();
        var connection = (ConnectionBox.Text ?? string.Empty).Trim();
        var database = (DatabaseBox.Text ?? string.Empty).Trim();
        var useFile = FileRadio.IsChecked == true;
        var useMongo = MongoRadio.IsChecked == true;

        // Only the chosen store's fields are validated; the other store's fields are neither
        // checked nor saved.
        if (useFile)
        {
            if (file.Length == 0)
            {
                await WarnAsync(L.T("Bitte den Pfad der Vorlagendatei angeben."), FileBox);
                return;
            }
            try
            {
                // GetFullPath resolves a relative path against the current directory.
                // CreateDirectory makes any missing parent folders, and invalid or unreachable
                // paths throw into the catch.
                if (!Path.HasExtension(file))
                    file += FileExtension;
                file = Path.GetFullPath(file);
                Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            }
            catch (Exception ex)
            {
                await WarnAsync(L.T("Der Pfad der Vorlagendatei ist ungültig oder nicht erreichbar:") + Environment.NewLine + ex.Message, FileBox);
                return;
            }
        }
        else if (useMongo)
        {
            if (connection.Length == 0)
            {
                await WarnAsync("Bitte die MongoDB-Verbindungszeichenfolge angeben (z. B. mongodb://server:27017).", ConnectionBox);
                return;
            }
            try
            {
                // The MongoUrl is built only to parse the string; a malformed string throws and is
                // reported.
                _ = new MongoUrl(connection);
            }
            catch (Exception ex)
            {
                await WarnAsync(L.T("Die Verbindungszeichenfolge ist ungültig:") + Environment.NewLine + ex.Message, ConnectionBox);
                return;
            }
            if (!ProfileEditWindow.IsValidDatabaseName(database))
            {
                await WarnAsync(L.T("Bitte einen gültigen Datenbanknamen angeben (höchstens 63 Zeichen, ohne Leerzeichen und ohne / \\ . \" $ * < > : | ?)."), DatabaseBox);
                return;
            }
        }

        // The profile is changed only after every check passed. Choosing None keeps the previously
        // saved file and MongoDB values.
        _profile.TemplateStorage = useFile ? TemplateStorageKind.File : useMongo ? TemplateStorageKind.MongoDb : TemplateStorageKind.None;
        if (useFile)
            _profile.TemplateFilePath = file;
        else if (useMongo)
        {
            _profile.TemplateMongoConnectionString = connection;
            _profile.TemplateMongoDatabase = database;
        }
        Close(true);
    }
}
