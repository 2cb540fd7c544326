using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;

#pragma warning disable CS8632

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Anredendaten: Namen, Titel und Grußformeln. Eigene Einträge ergänzen oder überschreiben die Daten des Servers.
/// </summary>
public partial class SalutationDataWindow : Window
{
    private static readonly string[] GenderCodes = ["F", "M", "D", "U"];

    /// <summary>Alle in der Anwendung verfügbaren Sprachen.</summary>
    private static readonly IReadOnlyList<string> LanguageCodes = L.Languages.Select(l => l.Code).ToList();

    /// <summary>Ein Schalter der Filterreihe wurde gewählt; der abgewählte zählt nicht.</summary>
    private void TitlesFilterChanged(object? sender, RoutedEventArgs e)
    {
        // Radio buttons in a group raise this for the button being cleared as well as the one
        // being chosen; acting only on the checked one rebuilds the list once per switch.
        if (sender is RadioButton { IsChecked: true })
        {
            FillTitles();
        }
    }

    /// <summary>Gilt ein Titel als bearbeitet: beide Formen gesetzt oder Ignorieren bzw. Behalten gewählt?</summary>
    private static bool IsEditedTitle(TitleEntry t)
    {
        // A title with one or both forms blank counts as edited only if Ignore or Keep is set.
        if (string.IsNullOrWhiteSpace(t.Male) || string.IsNullOrWhiteSpace(t.Female))
        {
            return t.Ignore || t.Keep;
        }

        return true;
    }

    /// <summary>Füllt die Titelliste mit dem, was Suchfeld und Sprachwahl zeigen sollen.</summary>
    private void FillTitles()
    {
        var search = (TitleSearchBox.Text ?? string.Empty).Trim();
        var all = AllLanguagesBox.IsChecked == true;
        var titles = SalutationData.Merge(_base, _own).Titles
            .Where(t => all || t.Lang == L.Language)
            .Where(t => search.Length == 0 || t.Title.Contains(search, StringComparison.OrdinalIgnoreCase) || t.Male.Contains(search, StringComparison.OrdinalIgnoreCase) || t.Female.Contains(search, StringComparison.OrdinalIgnoreCase))
            .Where(t => MatchesFilter(IsEditedTitle(t), TitlesOpenButton, TitlesEditedButton))
            .OrderBy(t => t.Title, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(t => LanguageOrder(t.Lang))
            .ToList();

        // While set, TitleRowChanged returns at once, so loading rows does not write them back
        // into _own.
        _filling = true;
        LanguageHeader.IsVisible = all;
        _titles.Clear();
        foreach (var t in titles)
        {
            _titles.Add(NewTitleRow(t));
        }

        // The empty row is added even when no title matches, so a new title can always be entered.
        AddEmptyTitleRow();
        _filling = false;
        TitleCountText.Text = L.T("{0:N0} Titel. Ohne Eintrag bleibt ein Titel in der Anrede, wie er ist.", titles.Count);
    }

    /// <summary>Eine Zeile für die Titelliste; ohne Titel wird die leere Zeile angelegt.</summary>
    private SalutationTitleRow NewTitleRow(TitleEntry? t)
    {
        var row = new SalutationTitleRow(LanguageCodes, AllLanguagesBox.IsChecked == true, TitleRowChanged);
        if (t is not null)
        {
            row.Load(t.Lang, t.Title, t.Male, t.Female, t.Ignore, t.Keep);
            row.Original = (t.Lang, t.Title);
        }

        return row;
    }

    /// <summary>Die letzte, leere Zeile zum Anlegen eines neuen Titels.</summary>
    private void AddEmptyTitleRow()
    {
        var row = NewTitleRow(null);
        row.IsNew = true;
        _titles.Add(row);
    }

    /// <summary>Übernimmt eine geänderte Zeile in den eigenen Bestand; ein umbenannter Titel ersetzt den alten.</summary>
    private void TitleRowChanged(SalutationTitleRow row)
    {
        if (_filling)
        {
            return;
        }

        var title = row.Title.Trim();
        if (title.Length == 0)
        {
            return;
        }

        // A row with an unknown language is moved to the display language. The flag keeps SetLang
        // from re-entering this handler.
        if (L.Find(row.Lang) is null)
        {
            _filling = true;
            row.SetLang(L.Language);
            _filling = false;
        }

        var language = row.Lang;
        // A change of title or language removes the entry under the old key. The list is not
        // refilled here, because that would replace the row being edited.
        if (row.Original is { } old && old.Item1 is { } oldLanguage && old.Item2 is { } oldTitle
            && SalutationData.TitleKey(oldLanguage, oldTitle) != SalutationData.TitleKey(language, title))
        {
            DeleteTitles([(oldLanguage, oldTitle)], false);
        }

        row.Original = (language, title);
        // The entry is replaced, not added twice. Any removal mark is dropped so the title shows
        // again.
        _own.Titles.RemoveAll(t => SalutationData.TitleKey(t) == SalutationData.TitleKey(language, title));
        _own.RemovedTitles.RemoveAll(t => t == SalutationData.RemovedEntry(language, title));
        _own.Titles.Add(new TitleEntry
        {
            Title = title,
            Male = row.Male.Trim(),
            Female = row.Female.Trim(),
            Ignore = row.Ignore,
            Keep = row.Keep,
            Language = language == "de" ? string.Empty : language
        });

        // Once the empty row holds a title it becomes an ordinary row, and a new empty row
        // follows, so exactly one stays at the end.
        if (row.IsNew)
        {
            row.IsNew = false;
            AddEmptyTitleRow();
        }
    }

    /// <summary>Stelle einer Sprache in der Sprachliste; eine unbekannte ergibt -1.</summary>
    private static int LanguageOrder(string code) =>
        L.Languages.ToList().FindIndex(l => l.Code == code);

    /// <summary>Sprache und Titel einer Zeile, für Abgleich und Löschung; der Titel ohne Rand.</summary>
    private static (string, string) RowTitle(SalutationTitleRow row)
    {
        var language = row.Lang;
        // Uses the same fallback to the display language as TitleRowChanged, so keys match those
        // written there.
        return (language is not null && L.Find(language) is not null ? language : L.Language, row.Title.Trim());
    }

    /// <summary>Löscht die markierten Titel erst, nachdem gefragt wurde.</summary>
    private async Task DeleteSelectedTitlesAsync()
    {
        // The empty row, blank titles and duplicate (language, title) pairs are left out.
        var titles = (TitlesList.SelectedItems?.OfType<SalutationTitleRow>() ?? [])
            .Where(r => !r.IsNew).Select(RowTitle).Where(t => t.Item2.Length > 0).Distinct().ToList();
        if (titles.Count == 0)
        {
            await Dialogs.InfoAsync(this, Title ?? string.Empty, L.T("Bitte zuerst die Titel markieren, die gelöscht werden sollen (mehrere mit Strg oder Umschalt)."));
            TitlesList.Focus();

            return;
        }

        var question = titles.Count == 1
            ? L.T("Den Titel „{0}“ löschen?", titles[0].Item2)
            : L.T("{0} Titel löschen?", titles.Count);
        if (!await Dialogs.ConfirmAsync(this, Title ?? string.Empty, question + L.T(" Ohne Eintrag bleibt ein Titel in der Anrede, wie er ist.")))
        {
            return;
        }

        DeleteTitles(titles);
    }

    /// <summary>Löscht Titel (Sprache, Titel) aus dem eigenen Bestand und merkt sich, was im Server liegt, damit es gelöscht bleibt.</summary>
    private void DeleteTitles(IEnumerable<(string Language, string Title)> titles, bool refill = true)
    {
        foreach (var t in titles)
        {
            var language = t.Language;
            var title = t.Title;
            _own.Titles.RemoveAll(o => SalutationData.TitleKey(o) == SalutationData.TitleKey(language, title));
            var removed = SalutationData.RemovedEntry(language, title);
            // Only titles the server supplies need a removal mark; an own-only title is gone once
            // removed from _own. An existing mark is not added again.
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

    /// <summary>Die Grußformeln mit ihrem Schlüssel und dem Feld, in dem sie stehen.</summary>
    private IEnumerable<(string Code, TextBox Box)> TemplateBoxes() =>
    [
        ("Sie.M", SieMaleBox),
        ("Sie.F", SieFemaleBox),
        ("Sie.U", SieOtherBox),
        ("Du.M", DuMaleBox),
        ("Du.F", DuFemaleBox),
        ("Du.U", DuOtherBox),
        ("Ohne", NoNameBox)
    ];

    /// <summary>Schreibt die Grußformeln der Anzeigesprache in die Ansicht.</summary>
    private void FillTemplates()
    {
        var templates = SalutationData.Merge(_base, _own);
        _filling = true;
        foreach (var (code, box) in TemplateBoxes())
        {
            box.Text = templates.Template(code, _templateLanguage);
        }

        _filling = false;
        TemplatePreviewText.Text = string.Empty;
    }

    /// <summary>„Alle Sprachen" umgeschaltet.</summary>
    private void AllLanguagesChanged()
    {
        var all = AllLanguagesBox.IsChecked == true;
        // The language picker for the greetings is shown only in all-languages mode.
        TemplateLanguageCaption.IsVisible = TemplateLanguageBox.IsVisible = all;
        if (TemplateLanguageBox.ItemCount == 0)
        {
            // The list of language names is filled once, on the first switch.
            TemplateLanguageBox.ItemsSource = L.Languages.Select(l => l.NativeName).ToList();
        }

        if (!all)
        {
            SwitchTemplateLanguage(L.Language);
        }

        _filling = true;
        TemplateLanguageBox.SelectedIndex = LanguageOrder(_templateLanguage);
        _filling = false;
        FillTitles();
    }

    /// <summary>Wechsel der Anzeigesprache der Grußformeln; nichts geht verloren, was geschrieben ist.</summary>
    private void SwitchTemplateLanguage(string language)
    {
        if (language == _templateLanguage)
        {
            return;
        }

        // The fields still hold the old language's greetings. Taking them first keeps those edits
        // when the fields are refilled.
        TakeTemplates();
        _templateLanguage = language;
        FillTemplates();
    }

    /// <summary>Eine Grußformel wurde geändert: In Vorschau einsetzen.</summary>
    private void TemplateChanged(TextBox box)
    {
        if (_filling)
        {
            return;
        }

        // First throws for a box not listed in TemplateBoxes, so only those seven boxes may call
        // this.
        var code = TemplateBoxes().First(t => ReferenceEquals(t.Box, box)).Code;
        var female = code.EndsWith(".F", StringComparison.Ordinal);
        // "Ohne" previews with an empty person, ".U" with a fixed person of no gender, the others
        // with a gendered person titled "Dr.".
        var person = code == "Ohne"
            ? new SalutationPerson()
            : code.EndsWith(".U", StringComparison.Ordinal)
                ? new SalutationPerson { GivenName = L.T("Kim"), Surname = L.T("Berger"), GenderFixed = true }
                : new SalutationPerson
                {
                    GivenName = female ? L.T("Susanne") : L.T("Franz"),
                    Surname = female ? L.T("Mayer") : L.T("Huber"),
                    Title = "Dr.",
                    GenderFixed = true,
                    Gender = female ? NameGender.Female : NameGender.Male
                };
        // A blank field previews the language's default greeting, not an empty one.
        var template = (box.Text ?? string.Empty).Trim().Length == 0
            ? SalutationData.DefaultTemplatesFor(_templateLanguage)[code]
            : box.Text;
        TemplatePreviewText.Text = L.T("Beispiel: ") + Salutations.Fill(template, person, SalutationData.Merge(_base, _own));
    }

    /// <summary>Übernimmt die Grußformeln in den eigenen Bestand; was der Fassung des Servers gleicht, bleibt weg.</summary>
    private void TakeTemplates()
    {
        var templates = _own.TemplatesOf(_templateLanguage);
        // The set is rebuilt from the fields. Blank values and values equal to the server's are
        // left out, so only real overrides are stored.
        templates.Clear();
        foreach (var (code, box) in TemplateBoxes())
        {
            var value = (box.Text ?? string.Empty).Trim();
            if (value.Length > 0 && value != _base.Template(code, _templateLanguage))
            {
                templates[code] = value;
            }
        }
    }

    /// <summary>Verwirft eigene Einträge der sichtbaren Ansicht: markierte Namen oder Titel, sonst die Grußformeln der Sprache.</summary>
    private void ResetOwn()
    {
        if (DataTabs.SelectedItem == NamesTab)
        {
            foreach (var r in (NamesList.SelectedItems?.OfType<SalutationNameRow>() ?? []).ToList())
            {
                _own.Names.Remove(r.Name);
            }

            LoadAllNames();
            FillNames();
        }
        else if (DataTabs.SelectedItem == TemplatesTab)
        {
            _own.TemplatesOf(_templateLanguage).Clear();
            FillTemplates();
        }
        else
        {
            foreach (var row in (TitlesList.SelectedItems?.OfType<SalutationTitleRow>() ?? []).ToList())
            {
                var (language, title) = RowTitle(row);
                _own.Titles.RemoveAll(t => SalutationData.TitleKey(t) == SalutationData.TitleKey(language, title));
            }

            FillTitles();
        }
    }

    /// <summary>Übernimmt die Grußformeln und speichert den eigenen Bestand.</summary>
    private async Task SaveAsync()
    {
        // The visible language's greetings are still only in the fields, so they are taken before
        // saving.
        TakeTemplates();
        var service = Session.Salutations;
        await service.SaveOwnDataAsync(_own);
        service.Invalidate();
    }

    /// <summary>Speichert und schließt das Fenster; bei einem Fehler bleibt es offen.</summary>
    private async Task OkAsync()
    {
        if (_session is null)
        {
            return;
        }

        // Disabled against a second save while this one runs. It is enabled again only on error,
        // because on success the window closes.
        OkButton.IsEnabled = false;
        try
        {
            await SaveAsync();
            Close(true);
        }
        catch (Exception ex)
        {
            OkButton.IsEnabled = true;
            await Dialogs.ErrorAsync(this, L.T("Anredendaten speichern"), ex);
        }
    }

    /// <summary>Speichert den eigenen Bestand, holt die Daten des Servers und lädt die Ansicht neu.</summary>
    private async Task UpdateFromServerAsync()
    {
        if (_session is null)
        {
            return;
        }

        UpdateButton.IsEnabled = false;
        Cursor = new Cursor(StandardCursorType.Wait);
        try
        {
            // Own entries are saved first so the update and reload do not discard what was edited.
            await SaveAsync();
            var version = await _session.Salutations.UpdateFromServerAsync(true, CancellationToken.None);
            await LoadDataAsync();
            // Reset before the dialog so the wait cursor is not shown while it is open.
            Cursor = null;
            // A null version means the data was already current.
            await Dialogs.InfoAsync(this, Title ?? string.Empty, version is not null
                ? L.T("Die Anredendaten wurden aktualisiert (Fassung {0}).", VersionText(version))
                : L.T("Die Anredendaten sind aktuell."));
        }
        catch (Exception ex)
        {
            Cursor = null;
            await Dialogs.ErrorAsync(this, L.T("Anredendaten aktualisieren"), ex);
        }
        finally
        {
            Cursor = null;
            UpdateButton.IsEnabled = true;
        }
    }
}
