/*
 * Edits a profile's salutation data: given names with a gender code, titles with male and female
 * forms, and greeting templates per language. On load the session's salutation service supplies
 * the base data, kept in _base, and the own changes, copied into the working copy _own. The three
 * tabs show the merge of both, and every edit is written only into _own. OK, update and upload all
 * go through SaveAsync, which first pushes pending grid edits and the visible templates into _own,
 * and update and upload then reload everything. The _filling flag is shared by the fill methods
 * and the title grid handler so that programmatic cell writes are not taken as user edits. Without
 * a session, load, OK, update and upload return at once.
 */
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Vornamen und Titel, die für die Standardanrede erkannt werden.
/// </summary>
public class SalutationDataDialog : Form
{
    /// <summary>
    /// GenderText maps by position into a parallel text array, and GenderCode maps by position in
    /// colGender.Items, so all three lists must keep the order F, M, D, U. For example "M" is index
    /// 1, shown as "männlich", and "männlich" maps back to "M".
    /// </summary>
    private static readonly string[] GenderCodes = ["F", "M", "D", "U"];
    /// <summary>
    /// Null when the parameterless constructor is used; load, OK, update and upload then return
    /// before touching the service.
    /// </summary>
    private readonly ProfileSession? _session;

    /// <summary>
    /// Read from the service and not edited here; used for the counts, as the fallback in CodeOf,
    /// in every merge, and to decide what TakeTemplates stores and which title deletions are
    /// recorded.
    /// </summary>
    private SalutationData _base = new();
    /// <summary>
    /// Every edit in the dialog lands here, and SaveAsync hands this object to the service.
    /// </summary>
    private SalutationData _own = new();
    /// <summary>
    /// The sorted union of base and own names; it must be rebuilt by LoadAllNames whenever a name
    /// is added to or removed from _own.
    /// </summary>
    private List<string> _allNames = [];
    /// <summary>
    /// The rows of the virtual name grid; every row index the grid reports is an index into this
    /// list, not into _allNames.
    /// </summary>
    private List<string> _names = [];
    private bool _filling;
    /// <summary>
    /// FillTemplates shows this language and TakeTemplates stores under it, so it may only change
    /// between those two calls, as SwitchTemplateLanguage does.
    /// </summary>
    private string _templateLanguage = L.Language;

    public SalutationDataDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    public SalutationDataDialog(ProfileSession session)
        : this()
    {
        _session = session;
    }

    /// <summary>
    /// The handler is async void, so exceptions are caught here: no caller awaits it.
    /// </summary>
    private async void SalutationDataDialog_Load(object? sender, EventArgs e)
    {
        if (_session is null)
        {
            return;
        }

        try
        {
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Anredendaten laden"), ex);
        }

        // Upload rights are checked even after a failed load, as that step needs only the session
        // and identity.
        await CheckUploadAsync();
    }

    /// <summary>
    /// Darf der Benutzer die Anredendaten hochladen? Dafür muss der Lizenzserver eine Mitarbeiterin kennen.
    /// </summary>
    private async Task CheckUploadAsync()
    {
        // When this returns early, btnExport and chkAllLanguages keep the Visible = false set in
        // InitializeComponent.
        var identity = DcServices.Current.CreateFeedbackIdentity();
        if (_session is null || identity is null || IxneVioAppContext.Current?.IsDemo == true)
        {
            return;
        }

        try
        {
            // The button is shown only when the service answers true.
            btnExport.Visible = await _session.Salutations.CanUploadAsync(identity.ApplyTo);
        }
        catch (Exception ex)
        {
            Log.Error("Berechtigung zum Hochladen der Anredendaten prüfen", ex);
            // If the server cannot be asked, admins from the local settings still get the upload
            // button.
            btnExport.Visible = _session.Settings.IsAdmin;
        }

        // The all-languages switch is only offered to those who may upload.
        chkAllLanguages.Visible = btnExport.Visible;
    }

    private async Task LoadDataAsync()
    {
        // The null-forgiving operator relies on every caller checking _session first, as Load, OK,
        // update and upload do.
        var service = _session!.Salutations;
        service.Invalidate();
        _base = await service.GetBaseDataAsync();

        // Arbeitskopie der eigenen Änderungen
        var own = await service.GetOwnDataAsync();
        // New collections are built instead of keeping the service's, so edits reach the service
        // only through SaveAsync, and Cancel leaves its data untouched. The name and template
        // dictionaries ignore case, so "anna" and "Anna" are a single entry.
        _own = new SalutationData
        {
            Names = new Dictionary<string, string>(own.Names, StringComparer.OrdinalIgnoreCase),
            Titles = own.Titles.Select(SalutationData.Copy).ToList(),
            RemovedTitles = own.RemovedTitles.ToList(),
            Templates = new Dictionary<string, string>(own.Templates, StringComparer.OrdinalIgnoreCase),
            LanguageTemplates = own.LanguageTemplates.ToDictionary(
                l => l.Key, l => new Dictionary<string, string>(l.Value, StringComparer.OrdinalIgnoreCase),
                StringComparer.OrdinalIgnoreCase)
        };

        // UpdateInfo counts _base and _own, so it must come after both are set.
        var state = await service.GetStateAsync();
        UpdateInfo(state);

        // LoadAllNames must run before FillNames, which filters _allNames.
        LoadAllNames();
        FillNames();
        FillTitles();
        FillTemplates();
    }

    private void UpdateInfo(SalutationState state)
    {
        // The source reads "licence server" only when a download is known and it is the base
        // version in use; an empty downloaded version always means the shipped data.
        var source = state.DownloadedVersion.Length > 0 && state.DownloadedVersion == _base.Version
            ? L.T("vom Lizenzserver")
            : L.T("mit dem Programm ausgeliefert");
        // A check time at or near DateTime.MinValue means no check yet, so no date is shown.
        var checked_ = state.LastCheckUtc > DateTime.MinValue.AddDays(1)
            ? L.T(", zuletzt nachgefragt am {0:d} um {0:t}", state.LastCheckUtc.ToLocalTime())
            : string.Empty;

        // The own title count adds the removed titles; two changed titles and one deletion show as
        // "3 Titel". The template count adds the default templates and each per-language
        // dictionary.
        lblInfo.Text = L.T("Grundfassung {0} ({1}{2}): {3:N0} Vornamen, {4:N0} Titel.",
            VersionText(_base.Version), source, checked_, _base.Names.Count, _base.Titles.Count)
            + Environment.NewLine
            + L.T("Eigene Änderungen: {0} Vornamen, {1} Titel, {2} Vorlagen – sie gehen der Grundfassung vor. ",
                _own.Names.Count, _own.Titles.Count + _own.RemovedTitles.Count,
                _own.Templates.Count + _own.LanguageTemplates.Values.Sum(t => t.Count))
            + L.T("Neue Fassungen kommen einmal am Tag vom Lizenzserver.");
    }

    /// <summary>
    /// Eine Fassung von Vornamen und Titeln ist aus irgendeinem Zeitpunkt; ohne Eintrag ist es die Grundausstattung.
    /// </summary>
    private static string VersionText(string version)
    {
        // A version has the form yyyyMMddHHmm in UTC, e.g. "202401311530" is 31 Jan 2024 15:30
        // UTC; anything else is shown as the shipped base set.
        return DateTime.TryParseExact(version, "yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AssumeUniversal, out var date)
            ? L.T("vom {0:d}", date.ToLocalTime())
            : L.T("(Grundausstattung)");
    }

    // Vornamen ------------------------------------------------

    private void txtNameSearch_TextChanged(object? sender, EventArgs e)
    {
        // Each keystroke filters the whole name list again.
        FillNames();
    }

    private void NamesFilter_CheckedChanged(object? sender, EventArgs e)
    {
        // Switching radio buttons raises CheckedChanged on the one losing its check and on the one
        // gaining it; this test refills once per switch instead of twice.
        if (sender is RadioButton { Checked: true })
        {
            FillNames();
        }
    }

    /// <summary>
    /// Ob ein Eintrag zur eingestellten Ansicht gehört.
    /// </summary>
    private static bool MatchesFilter(bool edited, RadioButton open, RadioButton editedOnly)
    {
        // With "nicht bearbeitet" chosen only unedited entries pass, with "bearbeitet" only edited
        // ones, and with neither of these every entry passes.
        return open.Checked ? !edited : !editedOnly.Checked || edited;
    }

    private void LoadAllNames()
    {
        _allNames = _base.Names.Keys.Concat(_own.Names.Keys)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    private void FillNames()
    {
        var search = txtNameSearch.Text.Trim();
        // The search matches the start of a name ignoring case, so "an" finds "Anna" but not
        // "Johanna". For the view filter a name counts as edited when its gender code is not "U",
        // whether it comes from _own or from the base data; a base name with "F" therefore appears
        // under "bearbeitet".
        var showAll = search.Length == 0 && rdoNamesAll.Checked;
        // With no search text and "alle" chosen, the full list is shared instead of copied, so
        // _names and _allNames are then the same object until the next fill.
        _names = showAll
            ? _allNames
            : _allNames.Where(n => (search.Length == 0 || n.StartsWith(search, StringComparison.OrdinalIgnoreCase))
                && MatchesFilter(SalutationData.NormalizeCode(CodeOf(n)) != "U", rdoNamesOpen, rdoNamesEdited))
                .ToList();

        // Die Liste ist sehr lang; sie wird bei Bedarf gefüllt, damit sie schnell angezeigt wird.
        dgvNames.RowCount = 0;
        // RowCount is first set to 0 so the virtual grid drops every cached row; only setting the
        // new count would keep stale cells when the count stays the same.
        dgvNames.RowCount = _names.Count;
        dgvNames.Invalidate();

        // The label says "Treffer" whenever a search or a view filter narrows the list.
        lblNameCount.Text = showAll
            ? $"{_names.Count:N0} Vornamen."
            : $"{_names.Count:N0} Treffer.";
    }

    /// <summary>
    /// Das Geschlecht des Vornamens in dieser Arbeitskopie; ohne Eintrag das der Grundfassung.
    /// </summary>
    private string CodeOf(string name)
    {
        // The own working copy wins over the base data; a name found in neither gets "U".
        if (_own.Names.TryGetValue(name, out var code))
        {
            return code;
        }

        if (_base.Names.TryGetValue(name, out code))
        {
            return code;
        }

        return "U";
    }

    private void dgvNames_CellValueNeeded(object? sender, DataGridViewCellValueEventArgs e)
    {
        // The grid asks by row number and _names is replaced on every fill, so indices outside the
        // current list are ignored.
        if (e.RowIndex < 0 || e.RowIndex >= _names.Count)
        {
            return;
        }

        var name = _names[e.RowIndex];
        if (e.ColumnIndex == colName.Index)
        {
            e.Value = name;
            return;
        }

        if (e.ColumnIndex == colGender.Index)
        {
            // GenderText returns one of the colGender items, so the combo cell always has a value
            // from its own item list to show.
            e.Value = GenderText(CodeOf(name));
        }
    }

    private void dgvNames_CellValuePushed(object? sender, DataGridViewCellValueEventArgs e)
    {
        if (e.RowIndex < 0 || e.RowIndex >= _names.Count || e.ColumnIndex != colGender.Index)
        {
            return;
        }

        // The pushed value is the display text of the combo cell; GenderCode maps it back by
        // position in colGender.Items, so that item list must stay in the same order as
        // GenderCodes.
        _own.Names[_names[e.RowIndex]] = GenderCode(e.Value);
        // Repainting the row makes the grid ask CellValueNeeded again. The list is not filtered
        // again, so a name edited under "nicht bearbeitet" stays visible until the next fill.
        dgvNames.InvalidateRow(e.RowIndex);
    }

    private void btnAddName_Click(object? sender, EventArgs e)
    {
        // The search box doubles as the input for a new name.
        var name = txtNameSearch.Text.Trim();
        if (name.Length == 0)
        {
            DialogHelper.Warn(this, L.T("Den neuen Vornamen bitte ins Suchfeld schreiben, dann „Hinzufügen“."), txtNameSearch);
            return;
        }

        // An existing name is not overwritten; only a new one is added with "U", and the sorted
        // list must be rebuilt before the fill can find it.
        if (!_allNames.Contains(name, StringComparer.OrdinalIgnoreCase))
        {
            // „Unbekannt“ ist bei einem neuen Namen die ehrliche Voreinstellung.
            _own.Names[name] = "U";
            LoadAllNames();
        }

        FillNames();

        // The index can be -1: with "bearbeitet" chosen, a new name gets "U", counts as unedited
        // and is filtered out, so no cell is focused.
        var row = _names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
        if (row >= 0)
        {
            // Putting the current cell on the gender column lets the user choose the gender at
            // once.
            dgvNames.CurrentCell = dgvNames.Rows[row].Cells[colGender.Index];
            dgvNames.Focus();
        }
    }

    private static string GenderText(string code)
    {
        var index = Array.IndexOf(GenderCodes, SalutationData.NormalizeCode(code));
        // The index follows GenderCodes (F, M, D, U); a code that NormalizeCode does not turn into
        // one of these falls back to index 3, "unbekannt".
        return new[] { "weiblich", "männlich", "divers", "unbekannt" }[index < 0 ? 3 : index];
    }

    private string GenderCode(object? text)
    {
        // Items.IndexOf compares with object equality; null becomes the empty string, which no
        // item matches, so it gives "U".
        var index = colGender.Items.IndexOf(text ?? string.Empty);
        // Text that is not one of the combo items becomes "U" rather than failing.
        return index < 0 ? "U" : GenderCodes[index];
    }

    private void Grid_CurrentCellDirtyStateChanged(object? sender, EventArgs e)
    {
        // Ankreuzfelder und Auswahllisten schreiben den Wert erst heraus, wenn die Zelle die Markierung verliert.
        if (sender is DataGridView { IsCurrentCellDirty: true } grid
            && (grid.CurrentCell is DataGridViewCheckBoxCell or DataGridViewComboBoxCell))
        {
            // Committing at once makes CellValuePushed and CellValueChanged fire on each click, so
            // the own data is up to date even if the dialog is closed while the cell still has
            // focus.
            grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }
    }

    // Titel ---------------------------------------------------

    private void txtTitleSearch_TextChanged(object? sender, EventArgs e)
    {
        FillTitles();
    }

    private void TitlesFilter_CheckedChanged(object? sender, EventArgs e)
    {
        // As with the names, only the newly checked button refills the grid.
        if (sender is RadioButton { Checked: true })
        {
            FillTitles();
        }
    }

    /// <summary>
    /// Ein Titel gilt als bearbeitet, wenn beide Anreden eingetragen sind oder er weggelassen bzw. unverändert übernommen wird.
    /// </summary>
    private static bool IsEditedTitle(TitleEntry t)
    {
        // Example: a title with only the male form filled in, without Ignore or Keep, counts as
        // unedited and appears under "nicht bearbeitet".
        return (!string.IsNullOrWhiteSpace(t.Male) && !string.IsNullOrWhiteSpace(t.Female)) || t.Ignore || t.Keep;
    }

    private void FillTitles()
    {
        var search = txtTitleSearch.Text.Trim();
        var all = chkAllLanguages.Checked;
        // With chkAllLanguages unchecked only titles whose Lang equals L.Language are shown. The
        // search looks for the text anywhere in the title or in either form. Sorting by title and
        // then by LanguageOrder keeps the same title in several languages together, in the order
        // of L.Languages.
        var list = SalutationData.Merge(_base, _own).Titles
            .Where(t => all || t.Lang == L.Language)
            .Where(t => search.Length == 0
                || t.Title.Contains(search, StringComparison.OrdinalIgnoreCase)
                || t.Male.Contains(search, StringComparison.OrdinalIgnoreCase)
                || t.Female.Contains(search, StringComparison.OrdinalIgnoreCase))
            .Where(t => MatchesFilter(IsEditedTitle(t), rdoTitlesOpen, rdoTitlesEdited))
            .OrderBy(t => t.Title, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(t => LanguageOrder(t.Lang))
            .ToList();

        // Each Rows.Add writes cells and would otherwise reach dgvTitles_CellValueChanged as if
        // the user had typed.
        _filling = true;
        colLanguage.Visible = all;
        dgvTitles.Rows.Clear();
        foreach (var entry in list)
        {
            var index = dgvTitles.Rows.Add(entry.Lang, entry.Title, entry.Male, entry.Female, entry.Ignore, entry.Keep);
            // The Tag keeps the key the row was filled with; CellValueChanged compares it with the
            // edited key to detect a renamed title or a changed language.
            dgvTitles.Rows[index].Tag = (entry.Lang, entry.Title);
        }
        _filling = false;

        lblTitleCount.Text = L.T("{0:N0} Titel. Ohne Eintrag bleibt ein Titel in der Anrede, wie er ist.", list.Count);
    }

    private void dgvTitles_CellValueChanged(object? sender, DataGridViewCellEventArgs e)
    {
        // _filling guards against the grid's own Rows.Add and cell writes during a refill, which
        // would otherwise each be taken as a user edit and added to the own titles.
        if (_filling || e.RowIndex < 0)
        {
            return;
        }

        var row = dgvTitles.Rows[e.RowIndex];
        // While the title cell is empty nothing is stored, so a row typed into the new-row line is
        // saved only once it has a title; the whole row is then read.
        var title = (row.Cells[colTitle.Index].Value as string ?? string.Empty).Trim();
        if (title.Length == 0)
        {
            return;
        }

        // Eine Zeile ohne gültige Sprache bekommt die Sprache der Oberfläche.
        if (L.Find(row.Cells[colLanguage.Index].Value as string) is null)
        {
            // The language cell is set under _filling so that writing it does not re-enter this
            // handler.
            _filling = true;
            row.Cells[colLanguage.Index].Value = L.Language;
            _filling = false;
        }

        // After the fix-up above, the cell holds either a value L.Find accepted or L.Language.
        var language = (string)row.Cells[colLanguage.Index].Value!;

        // Wird ein schon gespeicherter Titel (Titel oder Sprache) geändert, ersetzt sein Eintrag den alten.
        if (row.Tag is (string oldLanguage, string oldTitle)
            && SalutationData.TitleKey(oldLanguage, oldTitle)
                != SalutationData.TitleKey(language, title))
        {
            // refill: false keeps the grid from being rebuilt while this row is being edited.
            // Example: renaming "Dr." to "Dr. med." drops the old own entry and, if the base data
            // has "Dr.", records it as removed; the new key is then added below.
            DeleteTitles([(oldLanguage, oldTitle)], refill: false);
        }

        // The Tag now holds the new key, so a later edit of the same row compares against it.
        row.Tag = (language, title);

        // The own titles and the removed list are keyed by language and title; removing both
        // before adding keeps at most one own entry per key and cancels an earlier deletion of the
        // same title.
        _own.Titles.RemoveAll(t => SalutationData.TitleKey(t) == SalutationData.TitleKey(language, title));
        _own.RemovedTitles.RemoveAll(t => t == SalutationData.RemovedEntry(language, title));

        // The entry is built from every cell of the row, not only the changed one. The code "de"
        // is stored as an empty Language and every other code as it is.
        _own.Titles.Add(new TitleEntry
        {
            Title = title,
            Male = (row.Cells[colMale.Index].Value as string ?? string.Empty).Trim(),
            Female = (row.Cells[colFemale.Index].Value as string ?? string.Empty).Trim(),
            Ignore = row.Cells[colIgnore.Index].Value is true,
            Keep = row.Cells[colKeep.Index].Value is true,
            Language = language == "de" ? string.Empty : language
        });
    }

    /// <summary>
    /// Die Stelle einer Sprache unter den angebotenen; -1 für eine unbekannte.
    /// </summary>
    private static int LanguageOrder(string code)
    {
        // Returns -1 for a code not in L.Languages; set as SelectedIndex this leaves the combo
        // without a selection.
        return L.Languages.ToList().FindIndex(l => l.Code == code);
    }

    /// <summary>
    /// Der Titel einer Zeile und seine Sprache; ohne Sprache die, in der die Eingabe läuft.
    /// </summary>
    private (string language, string title) RowTitle(DataGridViewRow row)
    {
        // Uses the same language fallback as dgvTitles_CellValueChanged, so deleting and resetting
        // look up the key the row was stored under.
        var language = row.Cells[colLanguage.Index].Value as string;
        return (language is not null && L.Find(language) is not null ? language : L.Language,
            (row.Cells[colTitle.Index].Value as string ?? string.Empty).Trim());
    }

    private void btnDeleteTitles_Click(object? sender, EventArgs e)
    {
        // Rows of selected cells are gathered as well, so one selected cell is enough. The new-row
        // placeholder and rows without a title are dropped. Distinct first removes repeated rows
        // and then repeated (language, title) tuples, which compare by value.
        var titles = dgvTitles.SelectedRows.Cast<DataGridViewRow>()
            .Concat(dgvTitles.SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningRow))
            .Where(r => !r.IsNewRow)
            .Distinct()
            .Select(RowTitle)
            .Where(t => t.title.Length > 0)
            .Distinct()
            .ToList();
        if (titles.Count == 0)
        {
            DialogHelper.Warn(this, L.T("Bitte zuerst die Titel markieren, die gelöscht werden sollen (mehrere mit Strg oder Umschalt)."), dgvTitles);
            return;
        }

        // One title is named in the question; several are only counted.
        var message = titles.Count == 1
            ? L.T("Den Titel „{0}“ löschen?", titles[0].title)
            : L.T("{0} Titel löschen?", titles.Count);
        if (!DialogHelper.Confirm(this, message + L.T(" Ohne Eintrag bleibt ein Titel in der Anrede, wie er ist."), Text))
        {
            return;
        }

        DeleteTitles(titles);
    }

    private void dgvTitles_UserDeletingRow(object? sender, DataGridViewRowCancelEventArgs e)
    {
        // The grid's own deletion is cancelled so that rows go only through the confirm step and
        // DeleteTitles; BeginInvoke runs that after the key event has finished.
        e.Cancel = true;
        BeginInvoke(() => btnDeleteTitles_Click(sender, EventArgs.Empty));
    }

    private void DeleteTitles(IEnumerable<(string language, string title)> titles, bool refill = true)
    {
        foreach (var (language, title) in titles)
        {
            _own.Titles.RemoveAll(t => SalutationData.TitleKey(t) == SalutationData.TitleKey(language, title));

            // Ein Titel der Grundfassung lässt sich nur für die eigenen Daten löschen; sie merken sich das.
            var removed = SalutationData.RemovedEntry(language, title);
            // A removal is only recorded for titles the base data has, and at most once; a title
            // existing only in the own data is simply dropped from the list.
            if (_base.FindTitle(title, language) is not null && !_own.RemovedTitles.Contains(removed))
            {
                _own.RemovedTitles.Add(removed);
            }
        }

        if (refill)
        {
            FillTitles();
        }
    }

    // Anrede-Vorlagen -----------------------------------------

    private IEnumerable<(string Key, TextBox Box)> TemplateBoxes()
    {
        // The keys must match those of SalutationData.DefaultTemplatesFor, which is indexed with
        // them directly; an unknown key throws there.
        return
        [
            ("Sie.M", txtSieMale), ("Sie.F", txtSieFemale), ("Sie.U", txtSieOther),
            ("Du.M", txtDuMale), ("Du.F", txtDuFemale), ("Du.U", txtDuOther),
            ("Ohne", txtNoName)
        ];
    }

    /// <summary>
    /// Each box shows the merged template for _templateLanguage, so it holds the own text where one
    /// is stored and the base text otherwise.
    /// </summary>
    private void FillTemplates()
    {
        var merged = SalutationData.Merge(_base, _own);
        _filling = true;
        // _filling is set while the boxes are filled, although Template_Changed does not look at
        // it; the preview is cleared afterwards instead.
        foreach (var (key, box) in TemplateBoxes())
        {
            box.Text = merged.Template(key, _templateLanguage);
        }
        _filling = false;
        // Each box write raises TextChanged, so without this the label would keep the preview of
        // txtNoName, the last box filled.
        lblTemplatePreview.Text = string.Empty;
    }

    private void chkAllLanguages_CheckedChanged(object? sender, EventArgs e)
    {
        // The combo is filled once, in L.Languages order, so a combo index is also an index into
        // L.Languages; cmbTemplateLanguage_SelectedIndexChanged and LanguageOrder rely on that.
        lblTemplateLanguage.Visible = cmbTemplateLanguage.Visible = chkAllLanguages.Checked;
        if (cmbTemplateLanguage.Items.Count == 0)
        {
            foreach (var language in L.Languages)
            {
                cmbTemplateLanguage.Items.Add(language.NativeName);
            }
        }
        if (!chkAllLanguages.Checked)
        {
            SwitchTemplateLanguage(L.Language);
        }
        // Called after the language is switched back so the combo shows the template language;
        // this can raise SelectedIndexChanged, which then does nothing because the language is
        // already current.
        cmbTemplateLanguage.SelectedIndex = LanguageOrder(_templateLanguage);
        // FillTitles reads the checkbox for its language filter, so the titles grid is refilled.
        FillTitles();
    }

    private void cmbTemplateLanguage_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (cmbTemplateLanguage.SelectedIndex >= 0)
        {
            // The combo index maps back to the code through L.Languages, in the order the combo
            // was filled.
            SwitchTemplateLanguage(L.Languages[cmbTemplateLanguage.SelectedIndex].Code);
        }
    }

    /// <summary>
    /// Die Vorlagen wechseln auf eine andere Sprache, ohne sie zu verlieren.
    /// </summary>
    private void SwitchTemplateLanguage(string language)
    {
        // Without this check, choosing the current language again would rebuild the own templates
        // from the boxes and fill the boxes once more.
        if (language == _templateLanguage)
        {
            return;
        }

        // TakeTemplates must run while _templateLanguage still names the language the boxes show;
        // swapping these lines would store the old texts under the new language.
        TakeTemplates();
        _templateLanguage = language;
        FillTemplates();
    }

    private void Template_Changed(object? sender, EventArgs e)
    {
        if (sender is not TextBox box)
        {
            return;
        }

        // Every template box must appear in TemplateBoxes, or First throws.
        var key = TemplateBoxes().First(t => t.Box == box).Key;
        // The key picks the sample person: "Ohne" gets an empty person, keys ending in ".U" get a
        // person with a fixed gender but none set, ".F" keys a woman and the other keys a man,
        // both with the title "Dr.". The handler also runs on Enter, so focusing a box shows its
        // example without any typing.
        var female = key.EndsWith(".F", StringComparison.Ordinal);
        var person = key == "Ohne"
            ? new SalutationPerson()
            : key.EndsWith(".U", StringComparison.Ordinal)
                ? new SalutationPerson
                {
                    GivenName = L.T("Kim"),
                    Surname = L.T("Berger"),
                    GenderFixed = true
                }
                : new SalutationPerson
                {
                    GivenName = female ? L.T("Susanne") : L.T("Franz"),
                    Surname = female ? L.T("Mayer") : L.T("Huber"),
                    Title = "Dr.",
                    GenderFixed = true,
                    Gender = female ? NameGender.Female : NameGender.Male
                };

        // An empty box shows the default template in the preview, matching the hint that an empty
        // field counts as the default.
        var template = box.Text.Trim().Length == 0 ? SalutationData.DefaultTemplatesFor(_templateLanguage)[key] : box.Text;
        // The example is filled against the merge of _base and the current _own, so it uses
        // unsaved changes held in _own.
        lblTemplatePreview.Text = L.T("Beispiel: ")
            + Salutations.Fill(template, person, SalutationData.Merge(_base, _own));
    }

    private void btnDefaultTemplates_Click(object? sender, EventArgs e)
    {
        foreach (var (key, box) in TemplateBoxes())
        {
            // Only the boxes change here. _own changes later in TakeTemplates, and a default text
            // equal to the base template is not stored there.
            box.Text = SalutationData.DefaultTemplatesFor(_templateLanguage)[key];
        }
    }

    /// <summary>
    /// Die Eingaben werden nur übernommen, wenn sie von der Vorgabe abweichen; sonst bleiben
    /// die Vorlagen der Grundfassung in Kraft.
    /// </summary>
    private void TakeTemplates()
    {
        // The language's own templates are rebuilt from the boxes each time; a box that is empty
        // or equal to the base text is left out, so the base template stays in force for it.
        var own = _own.TemplatesOf(_templateLanguage);
        // Clearing first means a box the user emptied or set back to the base text loses its
        // earlier own entry.
        own.Clear();
        foreach (var (key, box) in TemplateBoxes())
        {
            var text = box.Text.Trim();
            // Example: if the base "Sie.M" reads the same as the box, nothing is stored, and a
            // later new base version changes this greeting too.
            if (text.Length > 0 && text != _base.Template(key, _templateLanguage))
            {
                own[key] = text;
            }
        }
    }

    /// <summary>
    /// Die Änderungen am sichtbaren Blatt verwerfen; es kommen die Vorgaben aus der Grundfassung.
    /// </summary>
    private void btnResetOwn_Click(object? sender, EventArgs e)
    {
        // The reset acts only on the tab that is visible.
        if (tabData.SelectedTab == tabNames)
        {
            foreach (DataGridViewRow row in dgvNames.SelectedRows)
            {
                if (row.Index >= 0 && row.Index < _names.Count)
                {
                    // The name grid is virtual, so row.Index points into the current filtered
                    // _names list, not into _allNames.
                    _own.Names.Remove(_names[row.Index]);
                }
            }

            // The list is rebuilt because a name that existed only in _own, such as one just
            // added, vanishes entirely once its own entry is removed.
            LoadAllNames();
            FillNames();
        }
        else if (tabData.SelectedTab == tabTemplates)
        {
            // Only the templates of the shown language are reset; own templates of other languages
            // stay.
            _own.TemplatesOf(_templateLanguage).Clear();
            FillTemplates();
        }
        else
        {
            // Unlike the delete button, the reset looks only at SelectedRows and not at selected
            // cells.
            foreach (DataGridViewRow row in dgvTitles.SelectedRows)
            {
                // A row that was never saved has no own entry, so RemoveAll finds nothing to
                // remove for it.
                var title = RowTitle(row);
                // Only own title entries are dropped; a base title recorded in RemovedTitles stays
                // deleted.
                _own.Titles.RemoveAll(t => SalutationData.TitleKey(t) == SalutationData.TitleKey(title.language, title.title));
            }

            FillTitles();
        }
    }

    /// <summary>
    /// Exceptions are not caught here; each caller shows them and keeps the dialog and its edits
    /// open.
    /// </summary>
    private async Task SaveAsync()
    {
        // EndEdit pushes a value still being typed into a cell, and TakeTemplates copies the
        // visible language's boxes into _own, before anything is saved.
        dgvNames.EndEdit();
        dgvTitles.EndEdit();
        TakeTemplates();

        var service = _session!.Salutations;
        // The whole working copy is saved, including the own templates of languages not shown.
        await service.SaveOwnDataAsync(_own);
        // Invalidate after saving makes the next read go back to stored data instead of an earlier
        // cached state.
        service.Invalidate();
    }

    private async void btnOk_Click(object? sender, EventArgs e)
    {
        if (_session is null)
        {
            return;
        }

        try
        {
            await SaveAsync();
            // Setting DialogResult closes the modal dialog. After a failed save it stays open with
            // the edits kept.
            DialogResult = DialogResult.OK;
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Anredendaten speichern"), ex);
        }
    }

    private async void btnUpdate_Click(object? sender, EventArgs e)
    {
        if (_session is null)
        {
            return;
        }

        // The finally block enables the button again and restores the cursor even when saving or
        // updating fails.
        btnUpdate.Enabled = false;
        UseWaitCursor = true;
        try
        {
            // Own changes are saved first because LoadDataAsync afterwards replaces the working
            // copy with what is stored.
            await SaveAsync();
            // A null result means no newer version was found.
            var version = await _session.Salutations.UpdateFromServerAsync(true);
            // The reload replaces _base and _own and refills all three tabs, so the info label
            // shows the new version.
            await LoadDataAsync();
            MessageBox.Show(this,
                version is null
                    ? L.T("Die Anredendaten sind aktuell.")
                    : L.T("Die Anredendaten wurden aktualisiert (Fassung {0}).", VersionText(version)),
                Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Anredendaten aktualisieren"), ex);
        }
        finally
        {
            UseWaitCursor = false;
            btnUpdate.Enabled = true;
        }
    }

    // Hochladen (nur für Benutzer, die der Lizenzserver als Mitarbeiterin kennt)

    private async void btnExport_Click(object? sender, EventArgs e)
    {
        // The identity is fetched again at click time instead of reusing the one from
        // CheckUploadAsync.
        var identity = DcServices.Current.CreateFeedbackIdentity();
        if (_session is null || identity is null)
        {
            return;
        }

        if (!DialogHelper.Confirm(this,
            L.T("Vornamen, Titel und Anrede-Vorlagen samt Ihren eigenen Änderungen als neue Fassung für alle Benutzer auf den Lizenzserver hochladen? Die Programme holen sie innerhalb eines Tages."),
            Text))
        {
            return;
        }

        // Disabling the button while the upload runs keeps a second click from starting another
        // upload.
        btnExport.Enabled = false;
        UseWaitCursor = true;
        try
        {
            // Saving before the upload makes the own changes part of the uploaded version, as the
            // confirm text says.
            await SaveAsync();
            // The returned version is formatted by VersionText for the message after the reload.
            var version = await _session.Salutations.UploadAsync(identity.ApplyTo);
            await LoadDataAsync();
            MessageBox.Show(this, L.T("Hochgeladen (Fassung {0}). Die Programme der Benutzer holen sie innerhalb eines Tages.", VersionText(version)),
                Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Anredendaten hochladen"), ex);
        }
        finally
        {
            UseWaitCursor = false;
            btnExport.Enabled = true;
        }
    }

    // Oberfläche ----------------------------------------------

    private System.ComponentModel.IContainer? components;
    private Label lblInfo;
    private TabControl tabData;
    private TabPage tabNames;
    private TextBox txtNameSearch;
    private Button btnAddName;
    private Label lblNameCount;
    private DataGridView dgvNames;
    private Label lblNamesShow;
    private RadioButton rdoNamesOpen;
    private RadioButton rdoNamesEdited;
    private RadioButton rdoNamesAll;
    private DataGridViewTextBoxColumn colName;
    /// <summary>
    /// Its items are set in InitializeComponent in the order F, M, D, U, matching GenderCodes.
    /// </summary>
    private DataGridViewComboBoxColumn colGender;
    private TabPage tabTitles;
    private TextBox txtTitleSearch;
    private Label lblTitleCount;
    private DataGridView dgvTitles;
    private Button btnDeleteTitles;
    private Label lblTitlesShow;
    private RadioButton rdoTitlesOpen;
    private RadioButton rdoTitlesEdited;
    private RadioButton rdoTitlesAll;
    private DataGridViewTextBoxColumn colTitle;
    private DataGridViewTextBoxColumn colMale;
    private DataGridViewTextBoxColumn colFemale;
    private DataGridViewCheckBoxColumn colIgnore;
    private DataGridViewCheckBoxColumn colKeep;
    private TabPage tabTemplates;
    private Label lblTemplatesHint;
    private Label lblSieMale;
    private TextBox txtSieMale;
    private Label lblSieFemale;
    private TextBox txtSieFemale;
    private Label lblSieOther;
    private TextBox txtSieOther;
    private Label lblDuMale;
    private TextBox txtDuMale;
    private Label lblDuFemale;
    private TextBox txtDuFemale;
    private Label lblDuOther;
    private TextBox txtDuOther;
    private Label lblNoName;
    private TextBox txtNoName;
    private Label lblTemplatePreview;
    private Button btnDefaultTemplates;
    private Button btnResetOwn;
    private Button btnUpdate;
    private Button btnExport;
    private Button btnOk;
    private Button btnCancel;
    /// <summary>
    /// Its items are a fixed list of codes set in InitializeComponent, and the column is shown only
    /// while chkAllLanguages is checked.
    /// </summary>
    private DataGridViewComboBoxColumn colLanguage;
    private CheckBox chkAllLanguages;
    private Label lblTemplateLanguage;
    /// <summary>
    /// Has no items until chkAllLanguages is first toggled; chkAllLanguages_CheckedChanged then
    /// fills it.
    /// </summary>
    private ComboBox cmbTemplateLanguage;
    private ToolTip toolTip;

    /// <summary>
    /// components holds the tool tip; the child controls are disposed by the base Form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the controls and wires every handler above. The name grid runs in VirtualMode through
    /// CellValueNeeded and CellValuePushed, while the title grid holds real rows. Each template box
    /// sends Enter and TextChanged to Template_Changed. btnCancel is the CancelButton and returns
    /// Cancel, so closing that way saves nothing from _own.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);
        lblInfo = new Label();
        tabData = new TabControl();
        tabNames = new TabPage();
        txtNameSearch = new TextBox();
        btnAddName = new Button();
        lblNameCount = new Label();
        dgvNames = new DataGridView();
        lblNamesShow = new Label();
        rdoNamesOpen = new RadioButton();
        rdoNamesEdited = new RadioButton();
        rdoNamesAll = new RadioButton();
        colName = new DataGridViewTextBoxColumn();
        colGender = new DataGridViewComboBoxColumn();
        tabTitles = new TabPage();
        txtTitleSearch = new TextBox();
        lblTitleCount = new Label();
        dgvTitles = new DataGridView();
        btnDeleteTitles = new Button();
        lblTitlesShow = new Label();
        rdoTitlesOpen = new RadioButton();
        rdoTitlesEdited = new RadioButton();
        rdoTitlesAll = new RadioButton();
        colTitle = new DataGridViewTextBoxColumn();
        colMale = new DataGridViewTextBoxColumn();
        colFemale = new DataGridViewTextBoxColumn();
        colIgnore = new DataGridViewCheckBoxColumn();
        colKeep = new DataGridViewCheckBoxColumn();
        colLanguage = new DataGridViewComboBoxColumn();
        tabTemplates = new TabPage();
        lblTemplatesHint = new Label();
        lblSieMale = new Label();
        txtSieMale = new TextBox();
        lblSieFemale = new Label();
        txtSieFemale = new TextBox();
        lblSieOther = new Label();
        txtSieOther = new TextBox();
        lblDuMale = new Label();
        txtDuMale = new TextBox();
        lblDuFemale = new Label();
        txtDuFemale = new TextBox();
        lblDuOther = new Label();
        txtDuOther = new TextBox();
        lblNoName = new Label();
        txtNoName = new TextBox();
        lblTemplatePreview = new Label();
        btnDefaultTemplates = new Button();
        btnResetOwn = new Button();
        btnUpdate = new Button();
        btnExport = new Button();
        btnOk = new Button();
        btnCancel = new Button();
        chkAllLanguages = new CheckBox();
        lblTemplateLanguage = new Label();
        cmbTemplateLanguage = new ComboBox();
        tabData.SuspendLayout();
        tabNames.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)dgvNames).BeginInit();
        tabTitles.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)dgvTitles).BeginInit();
        tabTemplates.SuspendLayout();
        SuspendLayout();
        //
        // lblInfo
        //
        lblInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblInfo.ForeColor = Color.FromArgb(104, 112, 114);
        lblInfo.Location = new Point(12, 10);
        lblInfo.Name = "lblInfo";
        lblInfo.Size = new Size(696, 50);
        lblInfo.TabIndex = 0;
        lblInfo.Text = "Vornamen (Geschlecht) und Titel für die Standardanrede.";
        //
        // tabData
        //
        tabData.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        tabData.Controls.Add(tabNames);
        tabData.Controls.Add(tabTitles);
        tabData.Controls.Add(tabTemplates);
        tabData.Location = new Point(12, 64);
        tabData.Name = "tabData";
        tabData.SelectedIndex = 0;
        tabData.Size = new Size(696, 400);
        tabData.TabIndex = 1;
        //
        // tabNames
        //
        tabNames.Controls.Add(txtNameSearch);
        tabNames.Controls.Add(btnAddName);
        tabNames.Controls.Add(lblNameCount);
        tabNames.Controls.Add(lblNamesShow);
        tabNames.Controls.Add(rdoNamesOpen);
        tabNames.Controls.Add(rdoNamesEdited);
        tabNames.Controls.Add(rdoNamesAll);
        tabNames.Controls.Add(dgvNames);
        tabNames.Location = new Point(4, 24);
        tabNames.Name = "tabNames";
        tabNames.Padding = new Padding(3);
        tabNames.Size = new Size(688, 372);
        tabNames.TabIndex = 0;
        tabNames.Text = "Vornamen";
        tabNames.UseVisualStyleBackColor = true;
        //
        // txtNameSearch
        //
        txtNameSearch.Location = new Point(8, 8);
        txtNameSearch.Name = "txtNameSearch";
        txtNameSearch.PlaceholderText = "Vorname suchen …";
        txtNameSearch.Size = new Size(260, 23);
        txtNameSearch.TabIndex = 0;
        txtNameSearch.TextChanged += txtNameSearch_TextChanged;
        toolTip.SetToolTip(txtNameSearch, "Vornamen suchen – oder neuen Vornamen eingeben und „Hinzufügen“ wählen");
        //
        // btnAddName
        //
        btnAddName.Location = new Point(274, 7);
        btnAddName.Name = "btnAddName";
        btnAddName.Size = new Size(100, 25);
        btnAddName.TabIndex = 1;
        btnAddName.Text = "&Hinzufügen";
        btnAddName.UseVisualStyleBackColor = true;
        btnAddName.Click += btnAddName_Click;
        toolTip.SetToolTip(btnAddName, "Eingegebenen Vornamen in die Liste aufnehmen");
        //
        // lblNameCount
        //
        lblNameCount.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblNameCount.ForeColor = Color.FromArgb(104, 112, 114);
        lblNameCount.Location = new Point(382, 11);
        lblNameCount.Name = "lblNameCount";
        lblNameCount.Size = new Size(298, 18);
        lblNameCount.TabIndex = 2;
        //
        // lblNamesShow
        //
        lblNamesShow.AutoSize = true;
        lblNamesShow.Location = new Point(8, 42);
        lblNamesShow.Name = "lblNamesShow";
        lblNamesShow.Size = new Size(59, 15);
        lblNamesShow.TabIndex = 3;
        lblNamesShow.Text = "Anzeigen:";
        //
        // rdoNamesOpen
        //
        rdoNamesOpen.AutoSize = true;
        rdoNamesOpen.Location = new Point(80, 40);
        rdoNamesOpen.Name = "rdoNamesOpen";
        rdoNamesOpen.Size = new Size(115, 19);
        rdoNamesOpen.TabIndex = 4;
        rdoNamesOpen.Text = "&nicht bearbeitet";
        rdoNamesOpen.UseVisualStyleBackColor = true;
        rdoNamesOpen.CheckedChanged += NamesFilter_CheckedChanged;
        toolTip.SetToolTip(rdoNamesOpen, "Nur Vornamen zeigen, die Sie noch nicht bearbeitet haben");
        //
        // rdoNamesEdited
        //
        rdoNamesEdited.AutoSize = true;
        rdoNamesEdited.Location = new Point(205, 40);
        rdoNamesEdited.Name = "rdoNamesEdited";
        rdoNamesEdited.Size = new Size(83, 19);
        rdoNamesEdited.TabIndex = 5;
        rdoNamesEdited.Text = "&bearbeitet";
        rdoNamesEdited.UseVisualStyleBackColor = true;
        rdoNamesEdited.CheckedChanged += NamesFilter_CheckedChanged;
        toolTip.SetToolTip(rdoNamesEdited, "Nur Vornamen zeigen, die Sie geändert haben");
        //
        // rdoNamesAll
        //
        rdoNamesAll.AutoSize = true;
        rdoNamesAll.Checked = true;
        rdoNamesAll.Location = new Point(298, 40);
        rdoNamesAll.Name = "rdoNamesAll";
        rdoNamesAll.Size = new Size(45, 19);
        rdoNamesAll.TabIndex = 6;
        rdoNamesAll.TabStop = true;
        rdoNamesAll.Text = "alle";
        rdoNamesAll.UseVisualStyleBackColor = true;
        rdoNamesAll.CheckedChanged += NamesFilter_CheckedChanged;
        toolTip.SetToolTip(rdoNamesAll, "Alle Vornamen zeigen");
        //
        // dgvNames
        //
        dgvNames.AllowUserToAddRows = false;
        dgvNames.AllowUserToDeleteRows = false;
        dgvNames.AllowUserToResizeRows = false;
        dgvNames.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        dgvNames.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        dgvNames.BackgroundColor = SystemColors.Window;
        dgvNames.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dgvNames.Columns.AddRange(new DataGridViewColumn[] { colName, colGender });
        dgvNames.EditMode = DataGridViewEditMode.EditOnEnter;
        dgvNames.Location = new Point(8, 66);
        dgvNames.Name = "dgvNames";
        dgvNames.RowHeadersWidth = 24;
        dgvNames.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        dgvNames.Size = new Size(672, 298);
        dgvNames.TabIndex = 7;
        dgvNames.VirtualMode = true;
        dgvNames.CellValueNeeded += dgvNames_CellValueNeeded;
        dgvNames.CellValuePushed += dgvNames_CellValuePushed;
        dgvNames.CurrentCellDirtyStateChanged += Grid_CurrentCellDirtyStateChanged;
        toolTip.SetToolTip(dgvNames, "Vornamen und ihr Geschlecht für die Anrede");
        //
        // colName
        //
        colName.FillWeight = 60F;
        colName.HeaderText = "Vorname";
        colName.ToolTipText = "Vorname";
        colName.Name = "colName";
        colName.ReadOnly = true;
        //
        // colGender
        //
        colGender.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
        colGender.FillWeight = 40F;
        colGender.HeaderText = "Geschlecht";
        colGender.ToolTipText = "Geschlecht, nach dem die Anrede gewählt wird";
        colGender.Items.AddRange(new object[] { "weiblich", "männlich", "divers", "unbekannt" });
        colGender.Name = "colGender";
        //
        // tabTitles
        //
        tabTitles.Controls.Add(txtTitleSearch);
        tabTitles.Controls.Add(lblTitleCount);
        tabTitles.Controls.Add(lblTitlesShow);
        tabTitles.Controls.Add(rdoTitlesOpen);
        tabTitles.Controls.Add(rdoTitlesEdited);
        tabTitles.Controls.Add(rdoTitlesAll);
        tabTitles.Controls.Add(btnDeleteTitles);
        tabTitles.Controls.Add(dgvTitles);
        tabTitles.Location = new Point(4, 24);
        tabTitles.Name = "tabTitles";
        tabTitles.Padding = new Padding(3);
        tabTitles.Size = new Size(688, 372);
        tabTitles.TabIndex = 1;
        tabTitles.Text = "Titel";
        tabTitles.UseVisualStyleBackColor = true;
        //
        // txtTitleSearch
        //
        txtTitleSearch.Location = new Point(8, 8);
        txtTitleSearch.Name = "txtTitleSearch";
        txtTitleSearch.PlaceholderText = "Titel suchen …";
        txtTitleSearch.Size = new Size(260, 23);
        txtTitleSearch.TabIndex = 0;
        txtTitleSearch.TextChanged += txtTitleSearch_TextChanged;
        toolTip.SetToolTip(txtTitleSearch, "Titel suchen");
        //
        // lblTitleCount
        //
        lblTitleCount.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblTitleCount.ForeColor = Color.FromArgb(104, 112, 114);
        lblTitleCount.Location = new Point(276, 11);
        lblTitleCount.Name = "lblTitleCount";
        lblTitleCount.Size = new Size(404, 18);
        lblTitleCount.TabIndex = 1;
        //
        // lblTitlesShow
        //
        lblTitlesShow.AutoSize = true;
        lblTitlesShow.Location = new Point(8, 42);
        lblTitlesShow.Name = "lblTitlesShow";
        lblTitlesShow.Size = new Size(59, 15);
        lblTitlesShow.TabIndex = 2;
        lblTitlesShow.Text = "Anzeigen:";
        //
        // rdoTitlesOpen
        //
        rdoTitlesOpen.AutoSize = true;
        rdoTitlesOpen.Location = new Point(80, 40);
        rdoTitlesOpen.Name = "rdoTitlesOpen";
        rdoTitlesOpen.Size = new Size(115, 19);
        rdoTitlesOpen.TabIndex = 3;
        rdoTitlesOpen.Text = "&nicht bearbeitet";
        rdoTitlesOpen.UseVisualStyleBackColor = true;
        rdoTitlesOpen.CheckedChanged += TitlesFilter_CheckedChanged;
        toolTip.SetToolTip(rdoTitlesOpen, "Nur Titel zeigen, die Sie noch nicht bearbeitet haben");
        //
        // rdoTitlesEdited
        //
        rdoTitlesEdited.AutoSize = true;
        rdoTitlesEdited.Location = new Point(205, 40);
        rdoTitlesEdited.Name = "rdoTitlesEdited";
        rdoTitlesEdited.Size = new Size(83, 19);
        rdoTitlesEdited.TabIndex = 4;
        rdoTitlesEdited.Text = "&bearbeitet";
        rdoTitlesEdited.UseVisualStyleBackColor = true;
        rdoTitlesEdited.CheckedChanged += TitlesFilter_CheckedChanged;
        toolTip.SetToolTip(rdoTitlesEdited, "Nur Titel zeigen, die Sie geändert haben");
        //
        // rdoTitlesAll
        //
        rdoTitlesAll.AutoSize = true;
        rdoTitlesAll.Checked = true;
        rdoTitlesAll.Location = new Point(298, 40);
        rdoTitlesAll.Name = "rdoTitlesAll";
        rdoTitlesAll.Size = new Size(45, 19);
        rdoTitlesAll.TabIndex = 5;
        rdoTitlesAll.TabStop = true;
        rdoTitlesAll.Text = "alle";
        rdoTitlesAll.UseVisualStyleBackColor = true;
        rdoTitlesAll.CheckedChanged += TitlesFilter_CheckedChanged;
        toolTip.SetToolTip(rdoTitlesAll, "Alle Titel zeigen");
        //
        // btnDeleteTitles
        //
        btnDeleteTitles.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnDeleteTitles.Location = new Point(560, 35);
        btnDeleteTitles.Name = "btnDeleteTitles";
        btnDeleteTitles.Size = new Size(120, 27);
        btnDeleteTitles.TabIndex = 6;
        btnDeleteTitles.Text = "&Titel löschen";
        btnDeleteTitles.UseVisualStyleBackColor = true;
        btnDeleteTitles.Click += btnDeleteTitles_Click;
        toolTip.SetToolTip(btnDeleteTitles, "Markierte Titel löschen");
        //
        // dgvTitles
        //
        dgvTitles.AllowUserToResizeRows = false;
        dgvTitles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        dgvTitles.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        dgvTitles.BackgroundColor = SystemColors.Window;
        dgvTitles.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dgvTitles.Columns.AddRange(new DataGridViewColumn[] { colLanguage, colTitle, colMale, colFemale, colIgnore, colKeep });
        dgvTitles.EditMode = DataGridViewEditMode.EditOnEnter;
        dgvTitles.Location = new Point(8, 66);
        dgvTitles.Name = "dgvTitles";
        dgvTitles.RowHeadersWidth = 24;
        dgvTitles.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        dgvTitles.Size = new Size(672, 298);
        dgvTitles.TabIndex = 7;
        dgvTitles.CellValueChanged += dgvTitles_CellValueChanged;
        dgvTitles.UserDeletingRow += dgvTitles_UserDeletingRow;
        dgvTitles.CurrentCellDirtyStateChanged += Grid_CurrentCellDirtyStateChanged;
        toolTip.SetToolTip(dgvTitles, "Titel und wie sie in der Anrede erscheinen");
        //
        // colTitle
        //
        colTitle.FillWeight = 25F;
        colTitle.HeaderText = "Titel";
        colTitle.ToolTipText = "Titel, wie er im Namen steht";
        colTitle.Name = "colTitle";
        //
        // colMale
        //
        colMale.FillWeight = 25F;
        colMale.HeaderText = "Anrede männlich";
        colMale.ToolTipText = "Titel in der Anrede eines Mannes";
        colMale.Name = "colMale";
        //
        // colFemale
        //
        colFemale.FillWeight = 25F;
        colFemale.HeaderText = "Anrede weiblich";
        colFemale.ToolTipText = "Titel in der Anrede einer Frau";
        colFemale.Name = "colFemale";
        //
        // colIgnore
        //
        colIgnore.FillWeight = 12F;
        colIgnore.HeaderText = "Weglassen";
        colIgnore.Name = "colIgnore";
        colIgnore.ToolTipText = "Titel in der Anrede weglassen (z. B. BSc, MBA)";
        //
        // colKeep
        //
        colKeep.FillWeight = 13F;
        colKeep.HeaderText = "Unverändert";
        colKeep.Name = "colKeep";
        colKeep.ToolTipText = "Titel so übernehmen, wie er ist";
        //
        // colLanguage
        //
        colLanguage.FillWeight = 10F;
        colLanguage.HeaderText = "Sprache";
        colLanguage.Items.AddRange(new object[] { "de", "en", "fr", "ru", "zh", "pl", "hu" });
        colLanguage.Name = "colLanguage";
        colLanguage.ToolTipText = "Sprache der Anrede, in der dieser Titel gilt";
        colLanguage.Visible = false;
        //
        // tabTemplates
        //
        tabTemplates.Controls.Add(lblTemplatesHint);
        tabTemplates.Controls.Add(lblSieMale);
        tabTemplates.Controls.Add(txtSieMale);
        tabTemplates.Controls.Add(lblSieFemale);
        tabTemplates.Controls.Add(txtSieFemale);
        tabTemplates.Controls.Add(lblSieOther);
        tabTemplates.Controls.Add(txtSieOther);
        tabTemplates.Controls.Add(lblDuMale);
        tabTemplates.Controls.Add(txtDuMale);
        tabTemplates.Controls.Add(lblDuFemale);
        tabTemplates.Controls.Add(txtDuFemale);
        tabTemplates.Controls.Add(lblDuOther);
        tabTemplates.Controls.Add(txtDuOther);
        tabTemplates.Controls.Add(lblNoName);
        tabTemplates.Controls.Add(txtNoName);
        tabTemplates.Controls.Add(lblTemplatePreview);
        tabTemplates.Controls.Add(btnDefaultTemplates);
        tabTemplates.Controls.Add(lblTemplateLanguage);
        tabTemplates.Controls.Add(cmbTemplateLanguage);
        tabTemplates.Location = new Point(4, 24);
        tabTemplates.Name = "tabTemplates";
        tabTemplates.Padding = new Padding(3);
        tabTemplates.Size = new Size(688, 372);
        tabTemplates.TabIndex = 2;
        tabTemplates.Text = "Anrede-Vorlagen";
        tabTemplates.UseVisualStyleBackColor = true;
        //
        // lblTemplatesHint
        //
        lblTemplatesHint.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblTemplatesHint.ForeColor = Color.FromArgb(104, 112, 114);
        lblTemplatesHint.Location = new Point(8, 8);
        lblTemplatesHint.Name = "lblTemplatesHint";
        lblTemplatesHint.Size = new Size(672, 36);
        lblTemplatesHint.TabIndex = 0;
        lblTemplatesHint.Text = "Platzhalter: {{Titel}}, {{Vorname}}, {{Nachname}}. Leere Platzhalter hinterlassen keine doppelten Leerzeichen; das Satzzeichen am Ende („!“ oder „,“) gehört zur Vorlage. Ein leeres Feld gilt als Vorgabe.";
        //
        // lblSieMale
        //
        lblSieMale.AutoSize = true;
        lblSieMale.Location = new Point(8, 55);
        lblSieMale.Name = "lblSieMale";
        lblSieMale.Size = new Size(92, 15);
        lblSieMale.TabIndex = 1;
        lblSieMale.Text = "Sie, &männlich:";
        //
        // txtSieMale
        //
        txtSieMale.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        txtSieMale.Location = new Point(204, 52);
        txtSieMale.Name = "txtSieMale";
        txtSieMale.Size = new Size(476, 23);
        txtSieMale.TabIndex = 2;
        txtSieMale.Enter += Template_Changed;
        txtSieMale.TextChanged += Template_Changed;
        toolTip.SetToolTip(txtSieMale, "Anrede per Sie für Männer");
        //
        // lblSieFemale
        //
        lblSieFemale.AutoSize = true;
        lblSieFemale.Location = new Point(8, 87);
        lblSieFemale.Name = "lblSieFemale";
        lblSieFemale.Size = new Size(88, 15);
        lblSieFemale.TabIndex = 3;
        lblSieFemale.Text = "Sie, &weiblich:";
        //
        // txtSieFemale
        //
        txtSieFemale.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        txtSieFemale.Location = new Point(204, 84);
        txtSieFemale.Name = "txtSieFemale";
        txtSieFemale.Size = new Size(476, 23);
        txtSieFemale.TabIndex = 4;
        txtSieFemale.Enter += Template_Changed;
        txtSieFemale.TextChanged += Template_Changed;
        toolTip.SetToolTip(txtSieFemale, "Anrede per Sie für Frauen");
        //
        // lblSieOther
        //
        lblSieOther.AutoSize = true;
        lblSieOther.Location = new Point(8, 119);
        lblSieOther.Name = "lblSieOther";
        lblSieOther.Size = new Size(187, 15);
        lblSieOther.TabIndex = 5;
        lblSieOther.Text = "Sie, Geschlecht &unbekannt:";
        //
        // txtSieOther
        //
        txtSieOther.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        txtSieOther.Location = new Point(204, 116);
        txtSieOther.Name = "txtSieOther";
        txtSieOther.Size = new Size(476, 23);
        txtSieOther.TabIndex = 6;
        txtSieOther.Enter += Template_Changed;
        txtSieOther.TextChanged += Template_Changed;
        toolTip.SetToolTip(txtSieOther, "Anrede per Sie, wenn das Geschlecht unbekannt ist");
        //
        // lblDuMale
        //
        lblDuMale.AutoSize = true;
        lblDuMale.Location = new Point(8, 159);
        lblDuMale.Name = "lblDuMale";
        lblDuMale.Size = new Size(88, 15);
        lblDuMale.TabIndex = 7;
        lblDuMale.Text = "Du, m&ännlich:";
        //
        // txtDuMale
        //
        txtDuMale.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        txtDuMale.Location = new Point(204, 156);
        txtDuMale.Name = "txtDuMale";
        txtDuMale.Size = new Size(476, 23);
        txtDuMale.TabIndex = 8;
        txtDuMale.Enter += Template_Changed;
        txtDuMale.TextChanged += Template_Changed;
        toolTip.SetToolTip(txtDuMale, "Anrede per Du für Männer");
        //
        // lblDuFemale
        //
        lblDuFemale.AutoSize = true;
        lblDuFemale.Location = new Point(8, 191);
        lblDuFemale.Name = "lblDuFemale";
        lblDuFemale.Size = new Size(84, 15);
        lblDuFemale.TabIndex = 9;
        lblDuFemale.Text = "Du, w&eiblich:";
        //
        // txtDuFemale
        //
        txtDuFemale.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        txtDuFemale.Location = new Point(204, 188);
        txtDuFemale.Name = "txtDuFemale";
        txtDuFemale.Size = new Size(476, 23);
        txtDuFemale.TabIndex = 10;
        txtDuFemale.Enter += Template_Changed;
        txtDuFemale.TextChanged += Template_Changed;
        toolTip.SetToolTip(txtDuFemale, "Anrede per Du für Frauen");
        //
        // lblDuOther
        //
        lblDuOther.AutoSize = true;
        lblDuOther.Location = new Point(8, 223);
        lblDuOther.Name = "lblDuOther";
        lblDuOther.Size = new Size(183, 15);
        lblDuOther.TabIndex = 11;
        lblDuOther.Text = "Du, Geschlecht u&nbekannt:";
        //
        // txtDuOther
        //
        txtDuOther.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        txtDuOther.Location = new Point(204, 220);
        txtDuOther.Name = "txtDuOther";
        txtDuOther.Size = new Size(476, 23);
        txtDuOther.TabIndex = 12;
        txtDuOther.Enter += Template_Changed;
        txtDuOther.TextChanged += Template_Changed;
        toolTip.SetToolTip(txtDuOther, "Anrede per Du, wenn das Geschlecht unbekannt ist");
        //
        // lblNoName
        //
        lblNoName.AutoSize = true;
        lblNoName.Location = new Point(8, 263);
        lblNoName.Name = "lblNoName";
        lblNoName.Size = new Size(128, 15);
        lblNoName.TabIndex = 13;
        lblNoName.Text = "&Ohne Namen:";
        //
        // txtNoName
        //
        txtNoName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        txtNoName.Location = new Point(204, 260);
        txtNoName.Name = "txtNoName";
        txtNoName.Size = new Size(476, 23);
        txtNoName.TabIndex = 14;
        txtNoName.Enter += Template_Changed;
        txtNoName.TextChanged += Template_Changed;
        toolTip.SetToolTip(txtNoName, "Anrede, wenn kein Name bekannt ist");
        //
        // lblTemplatePreview
        //
        lblTemplatePreview.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblTemplatePreview.ForeColor = Color.FromArgb(104, 112, 114);
        lblTemplatePreview.Location = new Point(204, 292);
        lblTemplatePreview.Name = "lblTemplatePreview";
        lblTemplatePreview.Size = new Size(476, 36);
        lblTemplatePreview.TabIndex = 15;
        //
        // btnDefaultTemplates
        //
        btnDefaultTemplates.Location = new Point(8, 332);
        btnDefaultTemplates.Name = "btnDefaultTemplates";
        btnDefaultTemplates.Size = new Size(180, 27);
        btnDefaultTemplates.TabIndex = 16;
        btnDefaultTemplates.Text = "&Vorgaben einsetzen";
        btnDefaultTemplates.UseVisualStyleBackColor = true;
        btnDefaultTemplates.Click += btnDefaultTemplates_Click;
        toolTip.SetToolTip(btnDefaultTemplates, "Vorgegebene Anrede-Vorlagen in die Felder einsetzen");
        //
        // btnResetOwn
        //
        btnResetOwn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnResetOwn.Location = new Point(488, 471);
        btnResetOwn.Name = "btnResetOwn";
        btnResetOwn.Size = new Size(220, 27);
        btnResetOwn.TabIndex = 4;
        btnResetOwn.Text = "Eigene Änderung &zurücknehmen";
        btnResetOwn.UseVisualStyleBackColor = true;
        btnResetOwn.Click += btnResetOwn_Click;
        toolTip.SetToolTip(btnResetOwn, "Ihre Änderungen an den markierten Einträgen verwerfen");
        //
        // btnUpdate
        //
        btnUpdate.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnUpdate.Location = new Point(12, 513);
        btnUpdate.Name = "btnUpdate";
        btnUpdate.Size = new Size(150, 27);
        btnUpdate.TabIndex = 5;
        btnUpdate.Text = "Jetzt &aktualisieren";
        btnUpdate.UseVisualStyleBackColor = true;
        btnUpdate.Click += btnUpdate_Click;
        toolTip.SetToolTip(btnUpdate, "Neueste Anredendaten vom Lizenzserver holen");
        //
        // btnExport
        //
        btnExport.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnExport.Location = new Point(170, 513);
        btnExport.Name = "btnExport";
        btnExport.Size = new Size(220, 27);
        btnExport.TabIndex = 6;
        btnExport.Text = "Auf den &Lizenzserver hochladen…";
        btnExport.UseVisualStyleBackColor = true;
        btnExport.Visible = false;
        btnExport.Click += btnExport_Click;
        toolTip.SetToolTip(btnExport, "Eigene Änderungen für alle Benutzer auf den Lizenzserver hochladen");
        //
        // btnOk
        //
        btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOk.Location = new Point(524, 513);
        btnOk.Name = "btnOk";
        btnOk.Size = new Size(88, 27);
        btnOk.TabIndex = 7;
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = true;
        btnOk.Click += btnOk_Click;
        toolTip.SetToolTip(btnOk, "Änderungen speichern und schließen");
        //
        // btnCancel
        //
        btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(620, 513);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(88, 27);
        btnCancel.TabIndex = 8;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCancel, "Schließen, ohne zu speichern");
        //
        // chkAllLanguages
        //
        chkAllLanguages.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        chkAllLanguages.AutoSize = true;
        chkAllLanguages.Location = new Point(12, 476);
        chkAllLanguages.Name = "chkAllLanguages";
        chkAllLanguages.Size = new Size(150, 19);
        chkAllLanguages.TabIndex = 7;
        chkAllLanguages.Text = "&Alle Sprachen anzeigen";
        chkAllLanguages.UseVisualStyleBackColor = true;
        chkAllLanguages.Visible = false;
        chkAllLanguages.CheckedChanged += chkAllLanguages_CheckedChanged;
        toolTip.SetToolTip(chkAllLanguages, "Titel und Vorlagen aller Sprachen anzeigen");
        //
        // lblTemplateLanguage
        //
        lblTemplateLanguage.AutoSize = true;
        lblTemplateLanguage.Location = new Point(330, 338);
        lblTemplateLanguage.Name = "lblTemplateLanguage";
        lblTemplateLanguage.Size = new Size(124, 15);
        lblTemplateLanguage.TabIndex = 18;
        lblTemplateLanguage.Text = "Sprache der Vorlagen:";
        lblTemplateLanguage.Visible = false;
        //
        // cmbTemplateLanguage
        //
        cmbTemplateLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbTemplateLanguage.FormattingEnabled = true;
        cmbTemplateLanguage.Location = new Point(470, 334);
        cmbTemplateLanguage.Name = "cmbTemplateLanguage";
        cmbTemplateLanguage.Size = new Size(140, 23);
        cmbTemplateLanguage.TabIndex = 19;
        cmbTemplateLanguage.Visible = false;
        cmbTemplateLanguage.SelectedIndexChanged += cmbTemplateLanguage_SelectedIndexChanged;
        toolTip.SetToolTip(cmbTemplateLanguage, "Sprache, deren Anrede-Vorlagen bearbeitet werden");
        //
        // SalutationDataDialog
        //
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(720, 552);
        Controls.Add(lblInfo);
        Controls.Add(tabData);
        Controls.Add(btnResetOwn);
        Controls.Add(btnUpdate);
        Controls.Add(btnExport);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);
        Controls.Add(chkAllLanguages);
        MinimizeBox = false;
        MinimumSize = new Size(640, 420);
        Name = "SalutationDataDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Anreden: Vornamen und Titel";
        Load += SalutationDataDialog_Load;
        tabData.ResumeLayout(false);
        tabNames.ResumeLayout(false);
        tabNames.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)dgvNames).EndInit();
        tabTitles.ResumeLayout(false);
        tabTitles.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)dgvTitles).EndInit();
        tabTemplates.ResumeLayout(false);
        tabTemplates.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
