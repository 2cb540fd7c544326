/*
 * Lets the user edit the salutation data of a profile session: first names with a gender,
 * salutation titles and templates per language. When the window opens, LoadAsync asks the
 * session's salutation service for base data, own data and state, then fills the name, title and
 * template lists. The own data goes into _own, which is rebuilt with case-insensitive
 * dictionaries; a name's gender code is read from _own before _base, and gender changes are
 * written back into _own. The constructor only wires control events, and the designer constructor
 * leaves _session null, so LoadAsync then returns at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Pflegt die Anredendaten: Vornamen mit Geschlecht, Anredetitel,
/// Vorlagen je Sprache, Statistik.
/// </summary>
public partial class SalutationDataWindow : Window
{
    /// <summary>
    /// Null only for the designer constructor; the Session property throws in that case.
    /// </summary>
    private readonly ProfileSession? _session;
    /// <summary>
    /// Four display texts. A name row's GenderIndex selects one of them, and GenderIndex falls back
    /// to 3, the last entry, for any unrecognized code, so the order here matters.
    /// </summary>
    private readonly List<string> _genderTexts = new();
    /// <summary>
    /// Sorted union of base and own names with case-insensitive duplicates removed; LoadAllNames
    /// rebuilds it after a name is added.
    /// </summary>
    private List<string> _allNames = [];
    /// <summary>
    /// Rows currently bound to NamesList. Every FillNames call replaces them, so AddNameAsync looks
    /// up its row only after refilling.
    /// </summary>
    private List<SalutationNameRow> _names = [];
    private readonly ObservableCollection<SalutationTitleRow> _titles = new();

    private SalutationData _base = new();
    private SalutationData _own = new();
    /// <summary>
    /// While true, selection changes in TemplateLanguageBox do not switch the template language.
    /// </summary>
    private bool _filling;
    /// <summary>
    /// Starts at the UI language; the default-templates button loads the defaults of this language.
    /// </summary>
    private string _templateLanguage = L.Language;

    /// <summary>Nur für den Designer.</summary>
    public SalutationDataWindow()
    {
        InitializeComponent();
    }

    /// <param name="session">Die bearbeitete Sitzung.</param>
    public SalutationDataWindow(ProfileSession session) : this()
    {
        _session = session;
        UiText.Apply(this);

        _genderTexts.AddRange(new[] { L.T("weiblich"), L.T("männlich"), L.T("divers"), L.T("unbekannt") });
        TitlesList.ItemsSource = _titles;

        NameSearchBox.TextChanged += (_, _) => FillNames();
        // Switching radio buttons raises IsCheckedChanged on both the old and the new button.
        // NamesFilterChanged refills only for the checked one, so each switch refills once.
        NamesOpenButton.IsCheckedChanged += NamesFilterChanged;
        NamesEditedButton.IsCheckedChanged += NamesFilterChanged;
        NamesAllButton.IsCheckedChanged += NamesFilterChanged;
        AddNameButton.Click += async (_, _) => await AddNameAsync();
        // Enter in the search box adds the typed name, so the search field doubles as the input
        // for new names.
        NameSearchBox.KeyDown += async (_, e) =>
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                await AddNameAsync();
            }
        };

        TitleSearchBox.TextChanged += (_, _) => FillTitles();
        TitlesOpenButton.IsCheckedChanged += TitlesFilterChanged;
        TitlesEditedButton.IsCheckedChanged += TitlesFilterChanged;
        TitlesAllButton.IsCheckedChanged += TitlesFilterChanged;
        DeleteTitlesButton.Click += async (_, _) => await DeleteSelectedTitlesAsync();
        TitlesList.KeyDown += async (_, e) =>
        {
            // Delete inside a TextBox edits text and must not delete the selected title rows.
            if (e.Key == Key.Delete && e.Source is not TextBox)
            {
                e.Handled = true;
                await DeleteSelectedTitlesAsync();
            }
        };
        // Fokus in einer Zeile macht sie zur gewählten
        TitlesList.AddHandler(InputElement.GotFocusEvent,
            (_, e) => SelectRowOf(TitlesList, e), RoutingStrategies.Bubble, true);
        // The final true argument also delivers focus events that inner controls have already
        // marked as handled.
        NamesList.AddHandler(InputElement.GotFocusEvent,
            (_, e) => SelectRowOf(NamesList, e), RoutingStrategies.Bubble, true);

        foreach (var (code, box) in TemplateBoxes())
        {
            box.TextChanged += (_, _) => TemplateChanged(box);
            box.GotFocus += (_, _) => TemplateChanged(box);
        }
        // Every box gets its default text, which raises TextChanged and so calls TemplateChanged
        // once per box.
        DefaultTemplatesButton.Click += (_, _) =>
        {
            foreach (var (code, box) in TemplateBoxes())
            {
                // Stammvorlagen der eingestellten Sprache
                box.Text = SalutationData.DefaultTemplatesFor(_templateLanguage)[code];
            }
        };
        AllLanguagesBox.IsCheckedChanged += (_, _) => AllLanguagesChanged();
        TemplateLanguageBox.SelectionChanged += (_, _) =>
        {
            // SelectedIndex is -1 when nothing is selected. Otherwise it indexes L.Languages
            // directly, so the box items must follow that order.
            if (!_filling && TemplateLanguageBox.SelectedIndex >= 0)
            {
                SwitchTemplateLanguage(L.Languages[TemplateLanguageBox.SelectedIndex].Code);
            }
        };

        ResetOwnButton.Click += (_, _) => ResetOwn();
        UpdateButton.Click += async (_, _) => await UpdateFromServerAsync();
        ExportButton.Click += async (_, _) => await ExportAsync();

        OkButton.Click += async (_, _) => await OkAsync();
        CancelButton.Click += (_, _) => Close(false);

        // Loading waits for Opened, so error dialogs have a shown owner window.
        Opened += async (_, _) => await LoadAsync();
    }

    private ProfileSession Session => _session ?? throw new InvalidOperationException();

    private async Task LoadAsync()
    {
        if (_session == null) return;
        try
        {
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Anredendaten laden"), ex);
        }
        // Runs even when loading failed, because the catch block only reports the error.
        await CheckUploadAsync();
    }

    // =================================================================
    // Anredendaten – Oberfläche
    // =================================================================

    private async Task LoadDataAsync()
    {
        var service = Session.Salutations;
        service.Invalidate();
        _base = await service.GetBaseDataAsync();
        var own = await service.GetOwnDataAsync();
        // New dictionaries with OrdinalIgnoreCase, so "anna" and "Anna" hit the same entry
        // regardless of the comparer the service used.
        _own = new SalutationData
        {
            Names = new Dictionary<string, string>(own.Names, StringComparer.OrdinalIgnoreCase),
            Titles = own.Titles.Select(SalutationData.Copy).ToList(),
            RemovedTitles = own.RemovedTitles.ToList(),
            Templates = new Dictionary<string, string>(own.Templates, StringComparer.OrdinalIgnoreCase),
            LanguageTemplates = own.LanguageTemplates.ToDictionary(l => l.Key,
                l => new Dictionary<string, string>(l.Value, StringComparer.OrdinalIgnoreCase),
                StringComparer.OrdinalIgnoreCase)
        };
        var state = await service.GetStateAsync();
        UpdateInfo(state);

        // _allNames must exist before FillNames reads it.
        LoadAllNames();
        FillNames();
        FillTitles();
        FillTemplates();
    }

    private void UpdateInfo(SalutationState state)
    {
        // The data counts as coming from the server only when a downloaded version exists and
        // matches the loaded base version; otherwise it counts as shipped with the program.
        var source = state.DownloadedVersion.Length > 0 && state.DownloadedVersion == _base.Version
            ? L.T("vom Lizenzserver")
            : L.T("mit dem Programm ausgeliefert");
        // An unset LastCheckUtc (DateTime.MinValue) falls below this threshold and suppresses the
        // last-check text.
        var last = state.LastCheckUtc > DateTime.MinValue.AddDays(1)
            ? L.T(", zuletzt nachgefragt am {0:d} um {0:t}", state.LastCheckUtc.ToLocalTime())
            : string.Empty;
        var own = _own;

        // Removed titles count as own title changes, and the template count adds the plain
        // templates to those of every language.
        InfoText.Text = L.T("Grundfassung {0} ({1}{2}): {3:N0} Vornamen, {4:N0} Titel.", VersionText(_base.Version), source,
                last, _base.Names.Count, _base.Titles.Count) + Environment.NewLine +
                       L.T("Eigene Änderungen: {0} Vornamen, {1} Titel, {2} Vorlagen – sie gehen der Grundfassung vor. ",
                           own.Names.Count, own.Titles.Count + own.RemovedTitles.Count,
                           own.Templates.Count + own.LanguageTemplates.Values.Sum(t => t.Count)) +
                       L.T("Neue Fassungen kommen einmal am Tag vom Lizenzserver.");
    }

    /// <summary>
    /// A twelve-digit year-month-day-hour-minute stamp is read as UTC and shown as a local date;
    /// any other string, including an empty one, yields the basic-equipment text.
    /// </summary>
    private static string VersionText(string version) =>
        DateTime.TryParseExact(version, "yyyyMMddHHmm", CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal, out var stamp)
            ? L.T("vom {0:d}", stamp.ToLocalTime())
            : L.T("(Grundausstattung)");

    /// <summary>
    /// Zeilenfilter: „offen“ zeigt nur unbearbeitete Zeilen, „bearbeitet“ nur bearbeitete,
    /// sonst alle.
    /// </summary>
    private static bool MatchesFilter(bool edited, RadioButton open, RadioButton editedOnly) =>
        open.IsChecked == true
            ? !edited
            : editedOnly.IsChecked != true || edited;

    /// <summary>
    /// Macht die Zeile, in der ein Feld den Fokus bekommt, zur gewählten.
    /// </summary>
    private static void SelectRowOf(ListBox list, RoutedEventArgs e)
    {
        // Focus landing on the ListBoxItem itself is left to the ListBox.
        if (e.Source is not Control source || source is ListBoxItem) return;
        var item = source.FindAncestorOfType<ListBoxItem>();
        // eine schon gewählte Zeile lässt die bestehende Auswahl stehen
        if (item?.DataContext is { } row && list.SelectedItems?.Contains(row) != true)
        {
            // Assigning SelectedItem replaces a multi-selection with just this row.
            list.SelectedItem = row;
        }
    }

    private void NamesFilterChanged(object? sender, RoutedEventArgs e)
    {
        if (sender is RadioButton { IsChecked: true }) FillNames();
    }

    private void LoadAllNames()
    {
        // Distinct keeps the first spelling it meets, so a base spelling wins over an own spelling
        // that differs only in case.
        _allNames = _base.Names.Keys.Concat(_own.Names.Keys)
            .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    private void FillNames()
    {
        var search = (NameSearchBox.Text ?? string.Empty).Trim();
        // ohne Suchtext und mit „Alle“ gilt die ganze Liste
        var everything = search.Length == 0 && NamesAllButton.IsChecked == true;
        // The shortcut reuses _allNames itself without filtering. Otherwise a name must start with
        // the search text and pass the filter, where "edited" means its normalized code is not
        // "U". Example: with "open" checked, only names of unknown gender remain.
        var shown = everything ? _allNames
            : _allNames.Where(n => (search.Length == 0 || n.StartsWith(search, StringComparison.OrdinalIgnoreCase))
                && MatchesFilter(SalutationData.NormalizeCode(CodeOf(n)) != "U",
                    NamesOpenButton, NamesEditedButton)).ToList();
        _names = shown.Select(n => new SalutationNameRow(n, _genderTexts, GenderIndex(CodeOf(n)),
            NameGenderChanged)).ToList();
        NamesList.ItemsSource = _names;
        NameCountText.Text = everything ? L.T("{0:N0} Vornamen.", _names.Count) : L.T("{0:N0} Treffer.", _names.Count);
    }

    private string CodeOf(string name)
    {
        // Own entries come first; a name found in neither dictionary counts as "U".
        if (_own.Names.TryGetValue(name, out var code)) return code;
        return _base.Names.TryGetValue(name, out code) ? code : "U";
    }

    private static int GenderIndex(string code)
    {
        var index = Array.IndexOf(GenderCodes, SalutationData.NormalizeCode(code));
        return index >= 0 ? index : 3;
    }

    /// <summary>
    /// Writes into _own even when the new gender equals the base value, so the name then counts as
    /// an own change.
    /// </summary>
    private void NameGenderChanged(SalutationNameRow row) => _own.Names[row.Name] = GenderCodes[row.GenderIndex];

    private async Task AddNameAsync()
    {
        var name = (NameSearchBox.Text ?? string.Empty).Trim();
        if (name.Length == 0)
        {
            await Dialogs.InfoAsync(this, Title ?? string.Empty,
                L.T("Den neuen Vornamen bitte ins Suchfeld schreiben, dann „Hinzufügen“."));
            NameSearchBox.Focus();
            return;
        }

        // A name already known, in any case, is not added again but only selected below.
        if (!_allNames.Contains(name, StringComparer.OrdinalIgnoreCase))
        {
            // neuer Vorname, Vorgabe „Unbekannt“
            _own.Names[name] = "U";
            LoadAllNames();
        }

        // The search text is still in the box, so the new name is among the hits unless the filter
        // hides it, for example a new "U" name under "edited". Then row is null and nothing is
        // selected.
        FillNames();
        var row = _names.FirstOrDefault(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
        if (row != null)
        {
            NamesList.SelectedItem = row;
            NamesList.ScrollIntoView(row);
            NamesList.Focus();
        }
    }
}
