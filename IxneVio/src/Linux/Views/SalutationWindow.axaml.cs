/*
 * A dialog for setting the salutation for one recipient address, together with the given name,
 * surname, gender and title forms it is built from. When the window opens, LoadAsync fills the
 * fields from a saved entry, or from a suggestion taken from the mail history, and then clears
 * _loading. After that, field edits call Rebuild, which regenerates the salutation text from the
 * current person and the loaded salutation data. Title forms can be stored on their own or stored
 * and uploaded. Saving may first apply the gender or title to all, then stores text, form and
 * person for the address and closes with the text.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Standardanrede je Empfänger pflegen: Anrede, Geschlecht, Titelformen.
/// </summary>
public partial class SalutationWindow : Window
{
    /// <summary>
    /// Indices into GenderScopeBox and TitleScopeBox. ScopeAll makes SaveAsync write gender or
    /// title forms into the shared data instead of only onto this person.
    /// </summary>
    private const int ScopeContact = 0;       // diese Adresse
    private const int ScopeAll = 1;           // Name bzw. Titel überall

    private readonly ProfileSession? _session;
    private readonly string _address = string.Empty;
    private readonly string _displayName;
    private readonly string _initialText;

    /// <summary>
    /// Salutation data loaded in LoadAsync and reloaded after title saves; while it is null,
    /// Rebuild and SaveAsync do nothing.
    /// </summary>
    private SalutationData? _data;
    /// <summary>
    /// Replaced by the suggestion's language in LoadAsync and used for title lookup, title
    /// resolving and building the text.
    /// </summary>
    private string _language = SalutationData.CurrentLanguage;
    /// <summary>
    /// Suppresses the change handlers while fields are filled by code. It stays true until
    /// LoadAsync finishes, and GivenChanged and ShowTitle set it for a moment.
    /// </summary>
    private bool _loading = true;
    /// <summary>Die gespeicherte Anrede; wird beim Schließen zurückgegeben.</summary>
    public string Result { get; private set; } = string.Empty;

    /// <summary>
    /// With this constructor _session stays null, so LoadAsync, the save methods and DeleteAsync
    /// return without doing anything.
    /// </summary>
    public SalutationWindow()
    {
        InitializeComponent();
    }

    public SalutationWindow(ProfileSession session, string address, string displayName,
        string? initialText = null) : this()
    {
        _session = session;
        // Trimmed once so that lookup, save and delete all use the same address key.
        _address = address.Trim();
        _displayName = displayName;
        _initialText = initialText;

        UiText.Apply(this);
        // Both radios share Field_Changed, which ignores the button being unchecked, so switching
        // Du/Sie rebuilds once. Given name and title edits have their own handlers because they
        // also refresh the gender or the title forms.
        DuRadio.IsCheckedChanged += (s, _) => Field_Changed(s);
        SieRadio.IsCheckedChanged += (s, _) => Field_Changed(s);
        GivenBox.TextChanged += (_, _) => GivenChanged();
        GenderBox.SelectionChanged += (s, _) => Field_Changed(s);
        SurnameBox.TextChanged += (s, _) => Field_Changed(s);
        TitleBox.TextChanged += (_, _) => TitleChanged();
        TitleModeBox.SelectionChanged += (s, _) => Field_Changed(s);
        TitleMaleBox.TextChanged += (s, _) => Field_Changed(s);
        TitleFemaleBox.TextChanged += (s, _) => Field_Changed(s);
        // Also fires when Rebuild writes the box, so Save is enabled whenever non-blank text is
        // shown.
        SalutationBox.TextChanged += (_, _) => SaveButton.IsEnabled = TextOf(SalutationBox).Trim().Length > 0;
        SaveTitleButton.Click += async (_, _) => await SaveTitleClickAsync();
        UploadTitleButton.Click += async (_, _) => await UploadTitleAsync();
        SaveButton.Click += async (_, _) => await SaveAsync();
        DeleteButton.Click += async (_, _) => await DeleteAsync();
        CancelButton.Click += (_, _) => Close();
        // Loading waits until the window is open, because LoadAsync shows wait cursors and later
        // focuses the salutation box.
        Opened += async (_, _) => await LoadAsync();
    }

    /// <summary>Öffnet das Fenster für eine Adresse und gibt die gespeicherte Anrede zurück.</summary>
    public static Task<string?> EditAsync(Window owner, ProfileSession session, string address,
        string displayName, string? initialText = null)
        => new SalutationWindow(session, address, displayName, initialText).ShowDialog<string?>(owner);

    private string DialogTitle => Title ?? string.Empty;
    private static string TextOf(TextBox box) => box.Text ?? string.Empty;

    // --- Laden ----------------------------------------------------------

    private async Task LoadAsync()
    {
        if (_session is null) return;

        RecipientText.Text = string.IsNullOrWhiteSpace(_displayName) || _displayName == _address
            ? _address : $"{_displayName} <{_address}>";
        ReasonText.Text = L.T("Der Mailverlauf wird ausgewertet …");
        GenderScopeBox.SelectedIndex = ScopeContact;
        TitleScopeBox.SelectedIndex = ScopeContact;
        Cursor = new Cursor(StandardCursorType.Wait);

        try
        {
            var service = _session.Salutations;
            _data = await service.GetDataAsync();
            var suggestion = await service.SuggestAsync(_address, _displayName, null, true);
            _language = suggestion.Language;
            var saved = await service.GetAsync(_address);

            var person = saved?.Person ?? suggestion.Person;
            // A saved form counts only if it is Du or Sie; any other value falls back to the
            // suggestion. Every form except Du checks the Sie radio.
            var form = saved?.Form is AddressForm.Du or AddressForm.Sie ? saved!.Form : suggestion.Form;
            DuRadio.IsChecked = form == AddressForm.Du;
            SieRadio.IsChecked = form != AddressForm.Du;

            GivenBox.Text = person.GivenName;
            SurnameBox.Text = person.Surname;
            SelectGender(person.EffectiveGender(_data));
            TitleBox.Text = person.Title;
            ShowTitle(person.TitleOverride);

            // Precedence: text passed by the caller, then the saved text, then the suggestion.
            SalutationBox.Text = _initialText ?? saved?.Text ?? suggestion.Text;

            var info = L.T("Erkannt aus dem Verlauf: ") + suggestion.Reason;
            if (saved is not null) info += Environment.NewLine + L.T("Gespeichert ist „{0}“.", saved.Text);
            // The suggestion is shown only when a form was recognized.
            if (suggestion.Form != AddressForm.Unknown)
                info += Environment.NewLine + L.T("Vorschlag: „{0}“.", suggestion.Text);
            ReasonText.Text = info;

            DeleteButton.IsVisible = saved is not null;
        }
        catch (Exception ex)
        {
            // Fields set before the failure keep their values. If _data stayed null, Rebuild and
            // SaveAsync stay inert.
            ReasonText.Text = L.T("Der Verlauf konnte nicht ausgewertet werden: ") + ex.Message;
        }
        finally
        {
            Cursor = Cursor.Default;
            // Cleared only after every field is set, so the handlers fired by those assignments
            // did not overwrite the loaded salutation with a rebuilt one.
            _loading = false;
        }

        // Runs after the try block, so title fields and upload permission are updated even when
        // loading failed.
        UpdateTitleFields();
        await CheckUploadAsync();
        SalutationBox.Focus();
        SalutationBox.SelectAll();
    }

    /// <summary>
    /// Darf der Benutzer neue Anreden und Titel allen zur Verfügung stellen?
    /// Nur dann erscheint der Knopf „… und hochladen“.
    /// </summary>
    private async Task CheckUploadAsync()
    {
        if (_session is null)
        {
            return;
        }
        var identity = LinuxServices.CreateFeedbackIdentity();
        if (identity is null)
        {
            return; // dann darf er es auch nicht
        }
        try
        {
            UploadTitleButton.IsVisible = await _session.Salutations.CanUploadAsync(identity.ApplyTo);
        }
        catch (Exception ex)
        {
            Log.Error("Berechtigung zum Hochladen der Anredendaten prüfen", ex);
            UploadTitleButton.IsVisible = _session.Settings.IsAdmin; // lieber zu viel anzeigen, der Server entscheidet
        }
    }

    private async Task WarnAsync(string message, Control focus)
    {
        await Dialogs.InfoAsync(this, DialogTitle, message);
        focus.Focus();
    }

    /// <summary>
    /// Index order 0 Male, 1 Female, 2 Diverse, 3 anything else; it must match SelectedGender and
    /// the item order of GenderBox.
    /// </summary>
    private void SelectGender(NameGender gender) =>
        GenderBox.SelectedIndex = gender switch
        {
            NameGender.Male => 0,
            NameGender.Female => 1,
            NameGender.Diverse => 2,
            _ => 3
        };

    private NameGender SelectedGender => GenderBox.SelectedIndex switch
    {
        0 => NameGender.Male,
        1 => NameGender.Female,
        2 => NameGender.Diverse,
        _ => NameGender.Unknown
    };

    /// <summary>Das zum Vornamen gelernte Geschlecht anzeigen.</summary>
    private void GivenChanged()
    {
        if (_loading || _data is null) return;
        // Keeps the GenderBox selection change from reaching Field_Changed, so the text is rebuilt
        // once, below, with the new gender.
        _loading = true;
        SelectGender(_data.GenderOf(TextOf(GivenBox)));
        _loading = false;
        Rebuild();
    }

    /// <summary>
    /// Eigene Titelformen der Person anzeigen, sonst die gelernten für ihren
    /// Titel.
    /// </summary>
    private void ShowTitle(TitleEntry? own)
    {
        var title = TextOf(TitleBox).Trim();
        // The person's own forms win. Otherwise the learned entry for this title and language is
        // used, and there is none when the title is empty or _data is missing.
        var entry = own ?? (title.Length == 0 || _data is null ? null : _data.FindTitle(title, _language));

        // The previous flag is restored rather than cleared, so a call during LoadAsync keeps the
        // handlers suppressed.
        var loading = _loading;
        _loading = true;
        if (entry is not null)
        {
            // Mode index 0 means own forms, 1 keep the title unchanged, 2 ignore it; Ignore takes
            // precedence over Keep.
            TitleModeBox.SelectedIndex = entry.Ignore ? 2 : entry.Keep == true ? 1 : 0;
            TitleMaleBox.Text = entry.Male;
            TitleFemaleBox.Text = entry.Female;
        }
        else
        {
            TitleModeBox.SelectedIndex = 0;
            // Without an entry the mode falls back to own forms, prefilled with whatever
            // ResolveTitle yields for each gender.
            TitleMaleBox.Text = title.Length == 0 || _data is null ? string.Empty : _data.ResolveTitle(title, NameGender.Male, _language);
            TitleFemaleBox.Text = title.Length == 0 || _data is null ? string.Empty : _data.ResolveTitle(title, NameGender.Female, _language);
        }
        _loading = loading;
    }

    /// <summary>Der Titel wurde von Hand geändert: eigene Formen verwerfen und die gelernten zeigen.</summary>
    private void TitleChanged()
    {
        // Skipped during loading so that assigning TitleBox does not discard the person's own
        // forms that ShowTitle just displayed.
        if (_loading) return;
        ShowTitle(null);
        UpdateTitleFields();
        Rebuild();
    }

    private void UpdateTitleFields()
    {
        var title = TextOf(TitleBox).Trim();
        var any = title.Length > 0;
        TitleModeBox.IsEnabled = TitleScopeBox.IsEnabled = any;
        // The form boxes are editable only in mode 0, because keep and ignore do not use them.
        TitleMaleBox.IsEnabled = TitleFemaleBox.IsEnabled = any && TitleModeBox.SelectedIndex == 0;

        var unknown = any && _data is not null && !_data.IsKnownTitle(title, _language);
        TitleUnknownPanel.IsVisible = unknown;
        if (unknown) TitleUnknownText.Text = L.T("„{0}“ steht nicht in der Titelliste. Formen oben eintragen:", title);
    }

    // --- Speichern ------------------------------------------------------

    /// <summary>Den angezeigten Titel als Eintrag.</summary>
    private TitleEntry CurrentTitle() => new()
    {
        Title = TextOf(TitleBox).Trim(),
        Male = TextOf(TitleMaleBox).Trim(),
        Female = TextOf(TitleFemaleBox).Trim(),
        Keep = TitleModeBox.SelectedIndex == 1,
        Ignore = TitleModeBox.SelectedIndex == 2,
        Language = _language == "de" ? string.Empty : _language
    };

    /// <summary>Die gewählte Person.</summary>
    private SalutationPerson CurrentPerson() => new()
    {
        GivenName = TextOf(GivenBox).Trim(),
        Surname = TextOf(SurnameBox).Trim(),
        Title = TextOf(TitleBox).Trim(),
        Gender = SelectedGender,
        GenderFixed = true,
        TitleOverride = TextOf(TitleBox).Trim().Length == 0 ? null : CurrentTitle()
    };

    /// <summary>Prüft und speichert den angezeigten Titel.</summary>
    private async Task<bool> SaveTitleAsync()
    {
        if (_session is null) return false;
        var title = CurrentTitle();
        // Both forms are required only in mode 0. The warning focuses the male box if it is empty,
        // otherwise the female box.
        if (!title.Ignore && !title.Keep && (title.Male.Length == 0 || title.Female.Length == 0))
        {
            await WarnAsync(L.T("Bitte die männliche und die weibliche Form des Titels eintragen (oder „ignorieren“ bzw. „unverändert lassen“ wählen)."),
                title.Male.Length == 0 ? TitleMaleBox : TitleFemaleBox);
            return false;
        }

        await _session.Salutations.SetTitleAsync(title);
        // Reloaded so that IsKnownTitle and Rebuild see the new entry.
        _data = await _session.Salutations.GetDataAsync();
        UpdateTitleFields();
        Rebuild();
        return true;
    }

    private async Task SaveTitleClickAsync()
    {
        try
        {
            // The bool result is not needed here; exceptions become an error dialog instead of
            // escaping the click handler.
            await SaveTitleAsync();
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Titel speichern"), ex);
        }
    }

    /// <summary>
    /// Den angezeigten Titel speichern und auf den Lizenzserver hochladen,
    /// damit ihn auch die übrigen Benutzer bekommen.
    /// </summary>
    private async Task UploadTitleAsync()
    {
        if (_session is null) return;

        var identity = LinuxServices.CreateFeedbackIdentity();
        if (identity is null)
        {
            return;
        }

        // Both title buttons stay disabled until finally, which also runs after the early return
        // on failed validation.
        SaveTitleButton.IsEnabled = UploadTitleButton.IsEnabled = false;
        Cursor = new Cursor(StandardCursorType.Wait);
        try
        {
            if (!await SaveTitleAsync()) return; // Leeres und Unvollständiges gar nicht erst schicken

            await _session.Salutations.UploadAsync(identity.ApplyTo);
            _data = await _session.Salutations.GetDataAsync();

            // Reset before the info dialog so it does not show the wait cursor; finally resets it
            // again.
            Cursor = Cursor.Default;
            await Dialogs.InfoAsync(this, DialogTitle,
                L.T("Der Titel ist in der Titelliste und auf dem Lizenzserver. Die Programme der Benutzer holen ihn innerhalb eines Tages."));
        }
        catch (Exception ex)
        {
            Cursor = Cursor.Default;
            await Dialogs.ErrorAsync(this, L.T("Titel hochladen"), ex);
        }
        finally
        {
            Cursor = Cursor.Default;
            SaveTitleButton.IsEnabled = UploadTitleButton.IsEnabled = true;
        }
    }

    private void Field_Changed(object? sender)
    {
        // Ignores changes made by code during loading, and the event from the radio button that is
        // becoming unchecked.
        if (_loading || (sender is RadioButton { IsChecked: not true })) return;
        // A mode change also decides whether the form boxes are editable.
        if (sender == TitleModeBox) UpdateTitleFields();
        Rebuild();
    }

    private void Rebuild()
    {
        if (_data is null) return;
        // Replaces the whole salutation text, including any edits made by hand.
        SalutationBox.Text = Salutations.Build(DuRadio.IsChecked == true ? AddressForm.Du : AddressForm.Sie,
            CurrentPerson(), _data, _language);
    }

    private async Task SaveAsync()
    {
        // Nothing is saved when the data failed to load, because the scope checks below need
        // _data.
        if (_session is null || _data is null) return;
        var text = TextOf(SalutationBox).Trim();
        if (text.Length == 0)
        {
            await WarnAsync(L.T("Bitte eine Anrede eingeben."), SalutationBox);
            return;
        }

        try
        {
            var service = _session.Salutations;
            var person = CurrentPerson();

            // Geschlecht auf „alle“ bzw. Titel auf „alle“: dann gilt es auch
            // für die übrigen, bevor die Anrede für diese Person gebildet wird.
            if (GenderScopeBox.SelectedIndex == ScopeAll && person.GivenName.Length > 0
                && SelectedGender != _data.GenderOf(person.GivenName))
            {
                // Written to all only when a given name is present and the chosen gender differs
                // from the learned one. The person then stores Unknown and not fixed, so it
                // follows the shared name gender.
                await service.SetNameGenderAsync(person.GivenName, SelectedGender);
                person.GenderFixed = false;
                person.Gender = NameGender.Unknown;
            }
            if (TitleScopeBox.SelectedIndex == ScopeAll && person.TitleOverride is not null)
            {
                // The forms go into the shared title list and are removed from the person, who
                // then uses the list entry.
                await service.SetTitleAsync(person.TitleOverride);
                person.TitleOverride = null;
            }

            await service.SaveAsync(_address, text,
                DuRadio.IsChecked == true ? AddressForm.Du : AddressForm.Sie, person);
            Result = text;
            // Close(text) hands the text to ShowDialog in EditAsync; Cancel closes with null.
            Close(text);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Anrede speichern"), ex);
        }
    }

    private async Task DeleteAsync()
    {
        // Nothing is deleted unless the user confirms.
        if (_session is null || !await Dialogs.ConfirmAsync(this, DialogTitle,
            L.T("Gespeicherte Anrede für diese Adresse löschen? Beim Verfassen wird dann wieder ein Vorschlag angeboten."),
            null, null)) return;

        try
        {
            await _session.Salutations.DeleteAsync(_address);
            Result = string.Empty;
            // An empty string tells the caller the entry was deleted, unlike null from Cancel.
            Close(string.Empty);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Anrede löschen"), ex);
        }
    }
}
