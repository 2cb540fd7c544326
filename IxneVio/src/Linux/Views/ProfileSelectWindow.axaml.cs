/*
 * Shows the mail profiles at startup so the user can pick one, and lets them create, edit, copy,
 * remove, set as default or fill one with data. All of these change the ProfileList passed in,
 * which the caller shares. After each change the list is written with ProfileManager.Save and
 * redrawn by FillList. Edits are made on a JSON clone, which replaces the stored profile only once
 * the editor is confirmed with a unique name. ChooseAsync shows the window modally and gives back
 * the chosen profile, or null on cancel.
 */
using System.IO;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Profiles;
using MongoDB.Driver;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Auswahl und Verwaltung der Profile beim Programmstart.
/// </summary>
public partial class ProfileSelectWindow : Window
{
    /// <summary>
    /// This empty list is used only by the parameterless constructor; the public constructor
    /// replaces it with the caller's list.
    /// </summary>
    private readonly ProfileList _list = new();
    /// <summary>
    /// The profiles in display order: row i of ProfilesBox is _shown[i], which is how
    /// SelectedProfile maps a row back to a profile.
    /// </summary>
    private List<MailProfile> _shown = [];
    /// <summary>
    /// True while the constructor sets the checkbox, so that this programmatic change is not saved.
    /// </summary>
    private bool _loading;

    public ProfileSelectWindow()
    {
        InitializeComponent();
    }

    /// <param name="list">Der bereits geladene Profilbestand (gemeinsam mit dem Aufrufer).</param>
    public ProfileSelectWindow(ProfileList list) : this()
    {
        _list = list;
        UiText.Apply(this);
        ProfilesBox.SelectionChanged += (_, _) => UpdateButtons();
        ProfilesBox.DoubleTapped += (_, _) => Ok();
        NewButton.Click += async (_, _) => await NewAsync();
        EditButton.Click += async (_, _) => await EditAsync();
        CopyButton.Click += async (_, _) => await CopyAsync();
        RemoveButton.Click += async (_, _) => await RemoveAsync();
        DefaultButton.Click += async (_, _) => await SetDefaultAsync();
        TransferButton.Click += async (_, _) => await TransferAsync();
        AlwaysAskCheck.IsCheckedChanged += async (_, _) => await AlwaysAskChangedAsync();
        OkButton.Click += (_, _) => Ok();
        CancelButton.Click += (_, _) => Close(null);

        // Setting IsChecked raises IsCheckedChanged; with _loading set, AlwaysAskChangedAsync
        // returns without saving the value it just loaded.
        _loading = true;
        AlwaysAskCheck.IsChecked = _list.AlwaysAsk;
        _loading = false;
        FillList(_list.DefaultProfileId);
    }

    /// <summary>Öffnet das Fenster modal – liefert das gewählte Profil oder null.</summary>
    public static async Task<MailProfile?> ChooseAsync(Window owner)
    {
        // Cancel calls Close(null), so the task yields null when the user cancels; Ok closes with
        // the selected profile.
        return await new ProfileSelectWindow(ProfileManager.Load()).ShowDialog<MailProfile?>(owner);
    }

    /// <summary>Das in der Liste markierte Profil (null ohne Auswahl).</summary>
    private MailProfile? SelectedProfile =>
        ProfilesBox.SelectedIndex is >= 0 && ProfilesBox.SelectedIndex < _shown.Count
            ? _shown[ProfilesBox.SelectedIndex]
            : null;

    /// <summary><paramref name="selectId"/>: Profil, das gewählt bleiben/werden soll.</summary>
    private void FillList(string? selectId)
    {
        // Sorted by name, ignoring case under the current culture; the rows below are built from
        // the same sorted list so their indices match _shown.
        _shown = [.. _list.Profiles.OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase)];
        ProfilesBox.ItemsSource = _shown.Select(p => new ProfileRow(
            p.Id == _list.DefaultProfileId ? p.Name + L.T(" (Standard)") : p.Name,
            DescribeStorage(p),
            p.Id == _list.DefaultProfileId)).ToList();
        var index = _shown.FindIndex(p => p.Id == selectId);
        // If selectId is null or no longer in the list, the first row is selected, or nothing (-1)
        // when the list is empty, e.g. after removing the last profile.
        ProfilesBox.SelectedIndex = index >= 0 ? index : (_shown.Count > 0 ? 0 : -1);
        UpdateButtons();
    }

    /// <summary>Zusammenfassung des Speicherorts für die Liste.</summary>
    private static string DescribeStorage(MailProfile profile)
    {
        if (profile.Storage == StorageKind.File)
        {
            return L.T("Datendatei: ") + profile.FilePath;
        }
        // Any storage other than File is described as MongoDB; if the connection string cannot be
        // parsed and MongoUrl throws, only the database name is shown.
        try
        {
            var url = new MongoUrl(profile.MongoConnectionString);
            return L.T("MongoDB: {0} auf {1}", profile.MongoDatabase,
                string.Join(", ", url.Servers.Select(s => s.ToString())));
        }
        catch (Exception)
        {
            return "MongoDB: " + profile.MongoDatabase;
        }
    }

    private void UpdateButtons()
    {
        var profile = SelectedProfile;
        // Chained assignment: these five buttons are all enabled exactly when a row is selected.
        EditButton.IsEnabled = CopyButton.IsEnabled = RemoveButton.IsEnabled = OkButton.IsEnabled =
            TransferButton.IsEnabled = profile is not null;
        // Making the current default the default again is pointless, so the button is disabled for
        // it.
        DefaultButton.IsEnabled = profile is not null && profile.Id != _list.DefaultProfileId;
    }

    /// <summary>
    /// Returns false after showing the error; the callers ignore the result and still redraw, so
    /// the in-memory change remains even when writing failed.
    /// </summary>
    private async Task<bool> SaveAsync()
    {
        try
        {
            ProfileManager.Save(_list);
            return true;
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Profile speichern"), ex);
            return false;
        }
    }

    /// <summary>Liefert einen noch freien Profilnamen.</summary>
    private string UniqueName(string name)
    {
        // The counter is appended to the original name each time: if "Neues Profil" and "Neues
        // Profil (2)" exist, the result is "Neues Profil (3)".
        var result = name;
        var i = 2;
        while (_list.Profiles.Any(p => string.Equals(p.Name, result, StringComparison.CurrentCultureIgnoreCase)))
        {
            result = $"{name} ({i})";
            i++;
        }
        return result;
    }

    /// <summary>
    /// Bearbeitet ein Profil im Dialog und wiederholt bei einem doppelten Namen.
    /// </summary>
    private async Task<bool> EditProfileAsync(MailProfile profile, string? ownId)
    {
        // Each round reopens the editor with the values the user entered, until they cancel or
        // pick a name no other profile uses; ownId keeps the profile from clashing with itself.
        while (true)
        {
            if (!await ProfileEditWindow.EditAsync(this, profile))
            {
                return false;
            }
            if (!_list.Profiles.Any(p => p.Id != ownId &&
                    string.Equals(p.Name, profile.Name, StringComparison.CurrentCultureIgnoreCase)))
            {
                return true;
            }
            await Dialogs.InfoAsync(this, Title ?? string.Empty,
                L.T("Es gibt bereits ein Profil mit dem Namen „{0}“. Bitte wählen Sie einen anderen Namen.",
                    profile.Name));
        }
    }

    /// <summary>
    /// Das im Hauptfenster geöffnete Profil (null, solange keines geöffnet ist).
    /// </summary>
    internal static string? OpenProfileId
    {
        get
        {
            try
            {
                // An InvalidOperationException from this access is taken to mean that no profile
                // is open.
                return LinuxHost.Session.Profile.Id;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }

    private static bool IsOpenHere(MailProfile profile) => OpenProfileId == profile.Id;

    internal static MailProfile Clone(MailProfile profile)
    {
        // The round trip copies only the serialized properties, including Id, so the clone has the
        // same Id as the original until a caller changes it.
        return JsonSerializer.Deserialize<MailProfile>(JsonSerializer.Serialize(profile))
            ?? throw new InvalidOperationException();
    }

    private async Task NewAsync()
    {
        var profile = new MailProfile
        {
            Name = UniqueName(_list.Profiles.Count == 0 ? "Standard" : L.T("Neues Profil")),
        };
        // The new profile is not yet in the list, so its own Id excludes nothing and its name is
        // checked against every existing profile.
        if (!await EditProfileAsync(profile, profile.Id))
        {
            return;
        }

        _list.Profiles.Add(profile);
        // Ohne gültiges Standardprofil wird das neue Profil zum Standard.
        if (string.IsNullOrEmpty(_list.DefaultProfileId)
            || _list.Profiles.All(p => p.Id != _list.DefaultProfileId))
        {
            _list.DefaultProfileId = profile.Id;
        }
        await SaveAsync();
        FillList(profile.Id);
    }

    private async Task EditAsync()
    {
        var profile = SelectedProfile;
        if (profile is null)
        {
            return;
        }
        // The clone is edited so that cancelling leaves the stored profile untouched.
        var copy = Clone(profile);
        if (!await EditProfileAsync(copy, profile.Id))
        {
            return;
        }
        // A changed storage location is not applied to an open session; the user is only told it
        // takes effect on the next open.
        if (IsOpenHere(profile)
            && (copy.Storage != profile.Storage || copy.FilePath != profile.FilePath
                || copy.MongoDatabase != profile.MongoDatabase
                || copy.MongoConnectionString != profile.MongoConnectionString))
        {
            await Dialogs.InfoAsync(this, Title ?? string.Empty,
                L.T("Der geänderte Speicherort wird erst beim nächsten Öffnen des Profils verwendet."));
        }
        // A changed template storage is used by the open session at once.
        if (IsOpenHere(profile))
        {
            LinuxHost.Session.Items.UseTemplateStorageOf(copy);
        }
        // Found by reference, then replaced in place; the clone keeps the Id, so a default
        // pointing at this profile still matches.
        var index = _list.Profiles.IndexOf(profile);
        _list.Profiles[index] = copy;
        await SaveAsync();
        FillList(copy.Id);
    }

    /// <summary>
    /// Kopiert ein Profil mit neuer ID, neuem Namen und Vorschlagsdatei; bei eigener
    /// Datendatei wird angeboten, deren Daten zu übernehmen.
    /// </summary>
    private async Task CopyAsync()
    {
        var source = SelectedProfile;
        if (source is null)
        {
            return;
        }
        var copy = Clone(source);
        // A fresh Id in the "N" format, 32 hex digits without hyphens, so the copy is independent
        // of its source.
        copy.Id = Guid.NewGuid().ToString("N");
        copy.Name = UniqueName(L.T("Kopie von ") + source.Name);
        if (source.Storage == StorageKind.File)
        {
            // Only file profiles get a new suggested path; a MongoDB copy keeps the source's
            // database settings.
            copy.FilePath = ProfileManager.SuggestFilePath(copy.Name);
        }
        if (!await EditProfileAsync(copy, copy.Id))
        {
            return;
        }
        // Data is offered only when both profiles use files, the source file exists, the full
        // paths differ and the target file does not exist yet.
        if (source.Storage == StorageKind.File && copy.Storage == StorageKind.File
            && File.Exists(source.FilePath)
            && !string.Equals(Path.GetFullPath(source.FilePath), Path.GetFullPath(copy.FilePath),
                StringComparison.Ordinal)
            && !File.Exists(copy.FilePath))
        {
            var answer = await new DialogWindow(Title ?? string.Empty,
                    L.T("Sollen Konten, Ordner und Elemente aus der Datendatei von „{0}“ in die neue Datendatei übernommen werden?", source.Name)
                    + L.T("{0}{1}Nein = das neue Profil beginnt leer.", Environment.NewLine, Environment.NewLine),
                    [L.T("Ja"), L.T("Nein"), L.T("Abbrechen")])
                .ShowDialog<int>(this);
            // A negative answer or 2 (Abbrechen) drops the whole copy and nothing is added; 1
            // (Nein) adds the profile with an empty data file.
            if (answer is < 0 or 2)
            {
                return;
            }
            if (answer == 0 && !await CopyDataFileAsync(source.FilePath, copy.FilePath))
            {
                return;
            }
        }
        _list.Profiles.Add(copy);
        await SaveAsync();
        FillList(copy.Id);
    }

    private async Task<bool> CopyDataFileAsync(string source, string target)
    {
        try
        {
            // The target folder is created first; File.Copy with overwrite false fails rather than
            // replacing an existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(source, target, false);
            // A "-wal" file next to the source is copied under the matching target name when
            // present.
            if (File.Exists(source + "-wal"))
            {
                File.Copy(source + "-wal", target + "-wal", false);
            }
            return true;
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Datendatei kopieren"), ex);
            return false;
        }
    }

    /// <summary>Entfernt das Profil aus der Liste; seine Datendatei auf Wunsch mit.</summary>
    private async Task RemoveAsync()
    {
        var profile = SelectedProfile;
        if (profile is null)
            return;
        const string caption = "Profil entfernen";
        if (!await Dialogs.ConfirmAsync(this, L.T(caption), L.T("Profil „{0}“ entfernen?", profile.Name)))
            return;
        // Only offer to delete a data file that no other profile of this list uses.
        bool fileUsedByOthers = _list.Profiles.Any(p => p != profile && p.Storage == StorageKind.File
            && string.Equals(p.FilePath, profile.FilePath, StringComparison.OrdinalIgnoreCase));
        // Stays false when the profile uses MongoDB, its file is missing or another profile uses
        // the same file, so no file is ever deleted in those cases.
        bool deleteFile = false;
        if (profile.Storage == StorageKind.File && File.Exists(profile.FilePath) && !fileUsedByOthers)
        {
            int answer = await new DialogWindow(L.T(caption),
                L.T("Soll auch die Datendatei gelöscht werden?{0}{1}{2}", Environment.NewLine, Environment.NewLine, profile.FilePath),
                [L.T("Datendatei löschen"), L.T("Datei behalten"), L.T("Abbrechen")]).ShowDialog<int>(this);
            // As in CopyAsync, a negative answer or 2 cancels; 0 deletes the file and 1 keeps it.
            if (answer is < 0 or 2)
                return;
            deleteFile = answer == 0;
        }
        else if (profile.Storage == StorageKind.MongoDb)
        {
            await Dialogs.InfoAsync(this, L.T(caption),
                L.T("Die MongoDB-Datenbank „{0}“ bleibt erhalten und kann von anderen Profilen weiter verwendet werden.", profile.MongoDatabase));
        }
        // The data file and its "-wal"/"-shm" companions go before the profile leaves the list; if
        // that fails, the profile stays listed.
        if (deleteFile)
        {
            try
            {
                File.Delete(profile.FilePath);
                // The main file goes first; the companions are deleted only if they exist, so a
                // missing one raises no error.
                foreach (string extension in new[] { "-wal", "-shm" })
                    if (File.Exists(profile.FilePath + extension))
                        File.Delete(profile.FilePath + extension);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                await Dialogs.InfoAsync(this, L.T(caption),
                    L.T("Die Datendatei konnte nicht gelöscht werden – wird das Profil noch in einem anderen Fenster verwendet?")
                    + Environment.NewLine + Environment.NewLine + ex.Message);
                return;
            }
        }
        _list.Profiles.Remove(profile);
        // A removed default passes to the first remaining profile.
        if (_list.DefaultProfileId == profile.Id)
            _list.DefaultProfileId = _list.Profiles.FirstOrDefault()?.Id ?? string.Empty;
        await SaveAsync();
        // After removal the selection moves to the default, or to the first row if there is none.
        FillList(_list.DefaultProfileId);
    }

    private async Task SetDefaultAsync()
    {
        var profile = SelectedProfile;
        if (profile is null)
        {
            return;
        }
        // Only the Id is stored; FillList then marks this row as the default and disables the
        // button.
        _list.DefaultProfileId = profile.Id;
        await SaveAsync();
        FillList(profile.Id);
    }

    /// <summary>
    /// Übernimmt Daten in das gewählte Profil.
    /// </summary>
    private async Task TransferAsync()
    {
        var target = SelectedProfile;
        if (target is null)
        {
            return;
        }
        // ProfileCopyWindow gets the shared list; the list is redrawn only when it returns a
        // profile, which is then selected.
        var imported = await ProfileCopyWindow.RunAsync(this, _list, target);
        if (imported is not null)
        {
            FillList(imported.Id);
        }
    }

    /// <summary>Wird der Haken angeklickt, speichert den neuen Wert sofort.</summary>
    private async Task AlwaysAskChangedAsync()
    {
        if (_loading)
        {
            return;
        }
        // IsChecked is nullable; null is treated as unchecked.
        _list.AlwaysAsk = AlwaysAskCheck.IsChecked == true;
        await SaveAsync();
    }

    private void Ok()
    {
        // With no row selected, a double tap or OK does nothing and the window stays open.
        if (SelectedProfile is { } profile)
        {
            Close(profile);
        }
    }
}
