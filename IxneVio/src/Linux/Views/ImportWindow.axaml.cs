/*
 * Lets the user pick a source mail client (Thunderbird, or eM Client when its reader reports it
 * available), scan it for importable items, tick which ones to take over, and import them into the
 * current profile session. Changing the source or profile discards the scanned entries and resets
 * the option checkboxes. A scan fills _entries through ClientImporter.ScanAsync, and FillList
 * turns them into grouped header and item rows. Scan and import both go through SetBusy, which
 * locks the controls and makes the close button cancel the running operation through the shared
 * CancellationTokenSource.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Import;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class ImportWindow : Window
{
    /// <summary>
    /// Null only when the parameterless constructor is used; ScanAsync and ImportAsync then return
    /// early, and the Session property throws.
    /// </summary>
    private readonly ProfileSession? _session;
    /// <summary>
    /// Results of the last scan; replaced whenever the source or profile changes.
    /// </summary>
    private List<OutlookImportEntry> _entries = new();
    private List<ThunderbirdProfile> _profiles = new();
    /// <summary>
    /// Same order as the SourceBox items, so the Source property can map the selected index back to
    /// a source.
    /// </summary>
    private List<ImportSource> _sources = new();
    /// <summary>
    /// A new instance is created for each scan and import; the close button and the Closing handler
    /// cancel whichever one is current.
    /// </summary>
    private CancellationTokenSource? _cts;
    private bool _busy;

    public ImportWindow()
    {
        // Only loads the XAML; no handlers are wired and no session is set.
        InitializeComponent();
    }

    public ImportWindow(ProfileSession session) : this()
    {
        _session = session;
        UiText.Apply(this);
        // Thunderbird is always first, so index 0 is a valid default even when eM Client is
        // missing.
        _sources = EmClientReader.IsAvailable
            ? new() { ImportSource.Thunderbird, ImportSource.EmClient }
            : new() { ImportSource.Thunderbird };
        SourceBox.ItemsSource = _sources.Select(ClientImporter.SourceName).ToList();
        // The index is set before SelectionChanged is subscribed, so no handler runs here;
        // SourceChanged is therefore called explicitly at the end.
        SourceBox.SelectedIndex = 0;
        SourceBox.SelectionChanged += (_, _) => SourceChanged();
        ProfileBox.SelectionChanged += (_, _) => ProfileChanged();
        ScanButton.Click += async (_, _) => await ScanAsync();
        ImportButton.Click += async (_, _) => await ImportAsync();
        SelectAllButton.Click += (_, _) => SetAll(true);
        SelectNoneButton.Click += (_, _) => SetAll(false);
        // While busy the button cancels instead of closing; the window stays open until
        // SetBusy(false) clears the flag.
        CloseButton.Click += (_, _) =>
        {
            if (_busy)
                _cts?.Cancel();
            else
                Close();
        };
        // A title-bar close while busy is vetoed and turned into a cancel; the user has to close
        // again once the operation has stopped.
        Closing += (_, e) =>
        {
            if (!_busy)
                return;
            _cts?.Cancel();
            e.Cancel = true;
        };
        SourceChanged();
    }

    private ProfileSession Session => _session ?? throw new InvalidOperationException();
    /// <summary>
    /// Falls back to Thunderbird when the index is out of range, for example -1 while the list is
    /// being replaced.
    /// </summary>
    private ImportSource Source =>
        SourceBox.SelectedIndex < 0 || SourceBox.SelectedIndex >= _sources.Count ? ImportSource.Thunderbird : _sources[SourceBox.SelectedIndex];
    private string SourceName => ClientImporter.SourceName(Source);

    /// <summary>Quelle gewechselt: Profilliste/Optionen neu auf die gewählte Quelle abstimmen.</summary>
    private void SourceChanged()
    {
        // Old results belong to the previous source and must not be imported under the new one.
        _entries = new();
        FillList();
        ImportButton.IsEnabled = false;
        if (Source == ImportSource.EmClient)
            LoadEmClient();
        else
            LoadProfiles();
    }

    /// <summary>eM Client: keine Profile, Favoriten aus.</summary>
    private void LoadEmClient()
    {
        _profiles = new();
        ProfileBox.ItemsSource = null;
        ProfileBox.IsEnabled = false;
        ProfileHint.Text = L.T("eM Client darf dabei geöffnet bleiben.");
        WhatTitle.Text = L.T("Aus eM Client einlesen");
        QuickPartsCheck.Content = L.T("Textbausteine (als Schnelltexte)");
        var ok = EmClientReader.IsAvailable;
        // With eM Client available, every option is enabled, and all except contacts and
        // appointments start checked.
        foreach (var check in new[] { AccountsCheck, SignaturesCheck, QuickPartsCheck, TemplatesCheck, CategoriesCheck, RulesCheck, ContactsCheck, AppointmentsCheck })
        {
            check.IsEnabled = ok;
            check.IsChecked = ok && check != ContactsCheck && check != AppointmentsCheck;
        }
        // Favorites are never offered for eM Client.
        FavoritesCheck.IsEnabled = false;
        FavoritesCheck.IsChecked = false;
        ScanButton.IsEnabled = ok;
        StatusText.Text = ok
            ? L.T("eM-Client-Daten: {0}", EmClientReader.RootFolder)
            : L.T("eM Client wurde auf diesem Rechner nicht gefunden.");
    }

    private void LoadProfiles()
    {
        _profiles = ThunderbirdReader.FindProfiles();
        ProfileHint.Text = L.T("Thunderbird darf dabei geöffnet bleiben.");
        WhatTitle.Text = L.T("Aus Thunderbird einlesen");
        ProfileBox.ItemsSource = _profiles.Select(p => p.IsDefault ? L.T("{0} (Standard)", p.Name) : p.Name).ToList();
        var any = _profiles.Count > 0;
        ProfileBox.SelectedIndex = any ? 0 : -1;
        // With exactly one profile it is preselected and the box stays disabled, since there is
        // nothing to choose.
        ProfileBox.IsEnabled = _profiles.Count > 1;
        foreach (var check in new[] { AccountsCheck, SignaturesCheck, CategoriesCheck, RulesCheck, ContactsCheck, AppointmentsCheck })
        {
            check.IsEnabled = any;
            check.IsChecked = any && check != ContactsCheck && check != AppointmentsCheck;
        }
        QuickPartsCheck.Content = L.T("Schnellbausteine (als Schnelltexte)");
        // Quick parts, templates and favorites are not offered for Thunderbird.
        foreach (var check in new[] { QuickPartsCheck, TemplatesCheck, FavoritesCheck })
        {
            check.IsEnabled = false;
            check.IsChecked = false;
        }
        ScanButton.IsEnabled = any;
        if (!any)
            StatusText.Text = L.T("Thunderbird wurde auf diesem Rechner nicht gefunden.");
    }

    private ThunderbirdProfile? SelectedProfile =>
        ProfileBox.SelectedIndex < 0 || ProfileBox.SelectedIndex >= _profiles.Count ? null : _profiles[ProfileBox.SelectedIndex];

    private void ProfileChanged()
    {
        _entries = new();
        FillList();
        ImportButton.IsEnabled = false;
        if (Source == ImportSource.Thunderbird && SelectedProfile is { } profile)
            StatusText.Text = L.T("Thunderbird-Profil: {0}", profile.Folder);
    }

    /// <summary>
    /// ThunderbirdProfile is null for eM Client, and Favorites is always false whatever
    /// FavoritesCheck shows.
    /// </summary>
    private OutlookImportOptions Options() => new()
    {
        ThunderbirdProfile = Source == ImportSource.Thunderbird ? SelectedProfile?.Folder : null,
        Signatures = SignaturesCheck.IsChecked == true,
        QuickParts = QuickPartsCheck.IsChecked == true,
        Templates = TemplatesCheck.IsChecked == true,
        Categories = CategoriesCheck.IsChecked == true,
        Rules = RulesCheck.IsChecked == true,
        Favorites = false,
        Accounts = AccountsCheck.IsChecked == true,
        Contacts = ContactsCheck.IsChecked == true,
        Appointments = AppointmentsCheck.IsChecked == true,
    };

    private void SetBusy(bool busy, string text)
    {
        _busy = busy;
        Progress.IsVisible = busy;
        // When not busy, SourceBox is always enabled. For eM Client the others depend on
        // availability; for Thunderbird they need at least one profile, except quick parts and
        // templates, which stay off. ProfileBox also needs more than one profile. Example:
        // Thunderbird with one profile leaves ProfileBox disabled and AccountsCheck enabled.
        foreach (var control in new Control[] { SourceBox, ProfileBox, AccountsCheck, SignaturesCheck, QuickPartsCheck, TemplatesCheck, CategoriesCheck, RulesCheck, ContactsCheck, AppointmentsCheck, ScanButton })
            control.IsEnabled = !busy && (Source == ImportSource.EmClient
                ? control == SourceBox || EmClientReader.IsAvailable
                : control == SourceBox || (_profiles.Count > 0 && control != QuickPartsCheck && control != TemplatesCheck)) && (control != ProfileBox || _profiles.Count > 1);
        ImportButton.IsEnabled = !busy && _entries.Any(x => x.Selected);
        SelectAllButton.IsEnabled = SelectNoneButton.IsEnabled = !busy;
        CloseButton.Content = busy ? L.T("Abbrechen") : L.T("Schließen");
        Cursor = busy ? new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Wait) : null;
        StatusText.Text = text;
    }

    private async Task ScanAsync()
    {
        // && binds tighter than ||, so this returns when there is no session or when Thunderbird
        // has no selected profile.
        if (_session == null || Source == ImportSource.Thunderbird && SelectedProfile == null)
            return;
        var options = Options();
        _cts = new CancellationTokenSource();
        SetBusy(true, L.T("{0} wird gelesen…", SourceName));
        // Progress<T> captures the UI synchronization context at construction, so status updates
        // from the importer are posted back to the UI thread.
        var progress = new Progress<string>(t => StatusText.Text = t);
        try
        {
            var importer = new ClientImporter(Session, Source);
            _entries = await importer.ScanAsync(options, progress, _cts.Token);
            FillList();
            var selected = _entries.Count(x => x.Selected);
            // Entries that already exist come back unselected, so the selected count can be lower
            // than the total.
            SetBusy(false, _entries.Count == 0
                ? L.T("Nichts gefunden.")
                : L.T("{0} Elemente gefunden, {1} zur Übernahme vorgemerkt (bereits vorhandene sind nicht angehakt).", _entries.Count, selected));
            // Notes are shown only after the busy state is cleared, so the window is usable again
            // behind the dialog.
            if (importer.Notes.Count > 0)
                await Dialogs.InfoAsync(this, Title ?? string.Empty, string.Join(Environment.NewLine + Environment.NewLine, importer.Notes));
        }
        catch (OperationCanceledException)
        {
            SetBusy(false, L.T("Abgebrochen."));
        }
        catch (Exception e)
        {
            SetBusy(false, L.T("Fehler: ") + e.Message);
            await Dialogs.ErrorAsync(this, L.T("Einlesen aus {0}", SourceName), e);
        }
    }

    private void FillList()
    {
        var rows = new List<ImportRow>();
        // GroupBy keeps the order in which kinds first appear; each group gets one header row
        // followed by its entries.
        foreach (var group in _entries.GroupBy(x => x.Kind))
        {
            rows.Add(ImportRow.ForHeader(group.Key switch
            {
                OutlookImportKind.Signature => L.T("Signaturen"),
                OutlookImportKind.Snippet => L.T("Schnelltexte (aus Schnellbausteinen)"),
                OutlookImportKind.Template => L.T("Vorlagen"),
                OutlookImportKind.Category => L.T("Kategorien"),
                OutlookImportKind.Rule => L.T("Regeln"),
                OutlookImportKind.Favorite => L.T("Favoriten (Ordner im Bereich Favoriten anzeigen)"),
                OutlookImportKind.Account => L.T("Konten"),
                OutlookImportKind.Contact => L.T("Kontakte → Persönliche Ordner"),
                _ => L.T("Termine → Persönliche Ordner"),
            }));
            foreach (var entry in group)
                rows.Add(new ImportRow(entry, () => ImportButton.IsEnabled = !_busy && _entries.Any(x => x.Selected)));
        }
        ItemList.ItemsSource = rows;
    }

    private void SetAll(bool value)
    {
        // Rows whose CanCheck is false are left unchanged.
        if (ItemList.ItemsSource is not IEnumerable<ImportRow> rows)
            return;
        foreach (var row in rows.Where(r => r.CanCheck))
            row.IsChecked = value;
    }

    private async Task ImportAsync()
    {
        if (_session == null)
            return;
        // Only entries that are both selected and importable are passed on; with none, nothing
        // happens.
        var selected = _entries.Where(x => x.Selected && x.IsImportable).ToList();
        if (selected.Count == 0)
            return;
        _cts = new CancellationTokenSource();
        SetBusy(true, L.T("Übernehmen…"));
        var progress = new Progress<string>(t => StatusText.Text = t);
        try
        {
            var result = await new ClientImporter(Session, Source).ImportAsync(selected, OverwriteCheck.IsChecked == true, progress, _cts.Token);
            // One line per imported kind, labelled with the KindText of the first selected entry
            // of that kind; for example, three signatures give "3 × " followed by the translated
            // kind text.
            var done = result.Imported.Select(kv => $"{kv.Value} × {L.T(selected.First(x => x.Kind == kv.Key).KindText)}").ToList();
            if (result.Skipped > 0)
                done.Add(L.T("{0} bereits vorhanden, nicht ersetzt", result.Skipped));
            if (result.Imported.ContainsKey(OutlookImportKind.Account))
                done.Add(string.Empty + Environment.NewLine + L.T("Neue Konten: beim ersten Abgleich wird nach Kennwort bzw. Microsoft-365-Anmeldung gefragt."));
            done.AddRange(result.Notes);
            if (result.Errors.Count > 0)
            {
                done.Add(string.Empty);
                done.Add(L.T("Fehler:"));
                // At most the first 15 errors are listed to keep the dialog readable.
                done.AddRange(result.Errors.Take(15));
            }
            SetBusy(false, L.T("Übernahme abgeschlossen."));
            await Dialogs.InfoAsync(this, Title ?? string.Empty, string.Join(Environment.NewLine, done));
            // Runs after the dialog is dismissed; imported entries are shown as existing and
            // unchecked, so a second click cannot import them again.
            foreach (var x in selected)
            {
                x.Exists = true;
                x.Selected = false;
            }
            FillList();
            ImportButton.IsEnabled = false;
        }
        catch (OperationCanceledException)
        {
            // On cancel the entries are not marked as existing, although some of them may already
            // have been imported.
            SetBusy(false, L.T("Abgebrochen – bereits übernommene Elemente bleiben erhalten."));
        }
        catch (Exception e)
        {
            SetBusy(false, L.T("Fehler: ") + e.Message);
            await Dialogs.ErrorAsync(this, L.T("Aus {0} übernehmen", SourceName), e);
        }
    }
}
