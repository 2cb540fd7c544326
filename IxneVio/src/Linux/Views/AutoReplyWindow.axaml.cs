/*
 * Lets the user view and edit the automatic-reply settings of a profile's Microsoft 365 accounts,
 * one account at a time. Opening the window runs LoadAsync, which fills the account list and
 * selects the first entry. That selection triggers AccountChangedAsync, which reads the account's
 * settings from the store once, caches them and shows them. Edits to any control mark the current
 * account as modified, and switching accounts or saving copies the controls back into the cached
 * settings. SaveAsync then queues one pending operation per modified account and closes the window
 * with true.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using static WelnoTix.MailClient.IxneVio.Sync.GraphConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Automatische Antworten (Abwesenheitsnotiz, Out-of-Office) für die Microsoft-365-Konten eines
/// Profils. Die Einstellungen je Konto werden aus dem lokalen Speicher gelesen; geänderte Einstellungen
/// werden beim Speichern als eigene ausstehende Vorgänge (<c>UpdateAutoReply</c>) eingereiht.</summary>
public partial class AutoReplyWindow : Window
{
    /// <summary>
    /// Loaded settings per account id, each read from the store at most once; ReadInto changes
    /// these same objects, and SaveAsync serializes them.
    /// </summary>
    private readonly Dictionary<string, AutoReplySettings> _settings = new();
    // Die zuletzt angezeigten Nachrichten je Konto als Text – zum Vergleichen, ob sie geändert wurden
    // (sonst entsteht aus der Umwandlung HTML→Text ↔ Text→HTML eine ungewollte Änderung).
    private readonly Dictionary<string, (string Internal, string External)> _shownTexts = new();
    /// <summary>
    /// Ids of accounts edited since they were shown; SaveAsync queues only these, and an id is
    /// never removed once added.
    /// </summary>
    private readonly HashSet<string> _modified = new();
    private readonly ProfileSession? _session;
    private WelnoTix.MailClient.IxneVio.Model.MailAccount? _current;
    /// <summary>
    /// Starts true so control events raised during construction and loading are ignored until
    /// LoadAsync clears it.
    /// </summary>
    private bool _loading = true;

    /// <summary>
    /// ToString returns Text so the account box shows the prepared label instead of the record's
    /// default text.
    /// </summary>
    private sealed record AccountChoice(WelnoTix.MailClient.IxneVio.Model.MailAccount Account, string Text)
    {
        public override string ToString() => Text;
    }

    public AutoReplyWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Wires every editing control to SettingChanged, so any change marks the current account as
    /// modified.
    /// </summary>
    public AutoReplyWindow(ProfileSession session) : this()
    {
        _session = session;
        UiText.Apply(this);
        AccountBox.SelectionChanged += async (_, _) => await AccountChangedAsync();
        OffButton.IsCheckedChanged += (_, _) => SettingChanged();
        OnButton.IsCheckedChanged += (_, _) => SettingChanged();
        ScheduledBox.IsCheckedChanged += (_, _) => SettingChanged();
        StartDate.SelectedDateChanged += (_, _) => SettingChanged();
        StartTime.SelectedTimeChanged += (_, _) => SettingChanged();
        EndDate.SelectedDateChanged += (_, _) => SettingChanged();
        EndTime.SelectedTimeChanged += (_, _) => SettingChanged();
        InternalBox.TextChanged += (_, _) => SettingChanged();
        ExternalBox.TextChanged += (_, _) => SettingChanged();
        AudienceBox.SelectionChanged += (_, _) => SettingChanged();
        OkButton.Click += async (_, _) => await SaveAsync();
        CancelButton.Click += (_, _) => Close(false);
        // Loading waits for Opened so that error dialogs have a shown window as their owner.
        Opened += async (_, _) => await LoadAsync();
    }

    private async Task LoadAsync()
    {
        if (_session is null)
        {
            return;
        }
        List<MailAccount> accounts;
        try
        {
            // Only Microsoft 365 accounts are offered, in their configured sort order.
            accounts = (await _session.Accounts.GetAllAsync())
                .Where(a => a.Kind == AccountKind.Microsoft365)
                .OrderBy(a => a.SortOrder)
                .ToList();
        }
        catch (Exception exception)
        {
            await Dialogs.ErrorAsync(this, L.T("Konten laden"), exception);
            return;
        }
        if (accounts.Count == 0)
        {
            // Ohne passendes Konto nur den Hinweis und einen Schließen-Knopf zeigen.
            NoAccountsText.IsVisible = true;
            SettingsPanel.IsVisible = false;
            AccountBox.IsEnabled = false;
            OkButton.IsVisible = false;
            CancelButton.Content = L.T("Schließen");
            CancelButton.IsDefault = true;
            return;
        }
        // The label is the display name, followed by the address in parentheses unless the address
        // is blank or equal to the name.
        AccountBox.ItemsSource = accounts
            .Select(a => new AccountChoice(a, string.IsNullOrWhiteSpace(a.EmailAddress) || a.EmailAddress == a.DisplayName
                ? a.DisplayName
                : a.DisplayName + " (" + a.EmailAddress + ")"))
            .ToList();
        // _loading must be cleared before selecting index 0, or AccountChangedAsync would ignore
        // that first selection.
        _loading = false;
        AccountBox.SelectedIndex = 0;
    }

    private async Task AccountChangedAsync()
    {
        // Re-selecting the account already shown does nothing, so edits in the controls are not
        // overwritten.
        if (_loading || _session is null || AccountBox.SelectedItem is not AccountChoice choice || ReferenceEquals(choice.Account, _current))
        {
            return;
        }
        // Eine nicht gespeicherte Änderung am vorigen Konto übernehmen, bevor man umschaltet.
        if (_current is not null && _modified.Contains(_current.Id))
        {
            // This must run before _current changes, because the controls still hold the previous
            // account's values.
            ReadInto(_current.Id);
        }
        _current = choice.Account;
        // The panel stays disabled while settings load, so nothing can be edited for an account
        // that is not yet shown.
        SettingsPanel.IsEnabled = false;
        try
        {
            if (!_settings.TryGetValue(choice.Account.Id, out var settings))
            {
                settings = await _session.Store.GetSettingAsync<AutoReplySettings>(AutoReplyKey(choice.Account.Id));
                _settings[choice.Account.Id] = settings;
                // The plain-text form of both messages is stored once as the baseline that
                // ReadInto compares against.
                _shownTexts[choice.Account.Id] = (HtmlUtil.ToText(settings.InternalMessage), HtmlUtil.ToText(settings.ExternalMessage));
            }
            // During the await the user may have picked another account; in that case the stale
            // result is cached but not shown.
            if (!ReferenceEquals(_current, choice.Account))
            {
                return;
            }
            ShowSettings(settings, choice.Account.Id);
        }
        catch (Exception exception)
        {
            await Dialogs.ErrorAsync(this, L.T("Automatische Antworten laden"), exception);
        }
        finally
        {
            // The panel is re-enabled only if the current account's settings were loaded, so after
            // a load error it stays disabled.
            SettingsPanel.IsEnabled = _current is not null && _settings.ContainsKey(_current.Id);
        }
    }

    private void ShowSettings(AutoReplySettings s, string accountId)
    {
        // Setting the controls below raises their change events; _loading keeps SettingChanged
        // from marking the account as modified.
        _loading = true;
        try
        {
            // Any status other than "disabled", including an unknown one, shows as switched on.
            var enabled = !string.Equals(s.Status, "disabled", StringComparison.OrdinalIgnoreCase);
            OnButton.IsChecked = enabled;
            OffButton.IsChecked = !enabled;
            ScheduledBox.IsChecked = string.Equals(s.Status, "scheduled", StringComparison.OrdinalIgnoreCase);

            // Zeitraum voreinstellen: ab der nächsten vollen Stunde für einen Tag.
            var now = DateTime.Now;
            // Without a stored period, a time of 14:37 gives a start of 15:00 today and an end of
            // 15:00 tomorrow.
            var start = (s.StartUtc?.ToLocalTime()) ?? new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0).AddHours(1);
            var end = (s.EndUtc?.ToLocalTime()) ?? start.AddDays(1);
            StartDate.SelectedDate = start.Date;
            StartTime.SelectedTime = new TimeSpan(start.Hour, start.Minute, 0);
            EndDate.SelectedDate = end.Date;
            EndTime.SelectedTime = new TimeSpan(end.Hour, end.Minute, 0);

            var (internalShown, externalShown) = _shownTexts.GetValueOrDefault(accountId);
            InternalBox.Text = internalShown ?? string.Empty;
            ExternalBox.Text = externalShown ?? string.Empty;
            // An unknown audience value is shown as the third choice, which ReadInto saves as
            // "all".
            AudienceBox.SelectedIndex = s.ExternalAudience switch { "none" => 0, "contactsOnly" => 1, _ => 2 };
            ReadUtcText.Text = s.ReadUtc is null
                ? L.T("Noch nicht vom Server gelesen – der Stand wird bei der nächsten Synchronisierung abgerufen.")
                : L.T("Stand der letzten Synchronisierung: {0:dd.MM.yyyy HH:mm}", s.ReadUtc.Value.ToLocalTime());
        }
        finally
        {
            _loading = false;
        }
        // This runs after _loading is cleared and sets which controls are enabled for the values
        // just shown.
        UpdateEnabled();
    }

    /// <summary>
    /// A missing date counts as today and a missing time as midnight, so these values are never
    /// null.
    /// </summary>
    private DateTime StartValue => (StartDate.SelectedDate ?? DateTime.Today).Date + (StartTime.SelectedTime ?? TimeSpan.Zero);
    private DateTime EndValue => (EndDate.SelectedDate ?? DateTime.Today).Date + (EndTime.SelectedTime ?? TimeSpan.Zero);

    /// <summary>
    /// Each control depends on the one before it: the schedule needs replies switched on, the
    /// period needs the schedule, and the external text needs an audience other than none.
    /// </summary>
    private void UpdateEnabled()
    {
        var enabled = OnButton.IsChecked == true;
        ScheduledBox.IsEnabled = enabled;
        var scheduled = enabled && ScheduledBox.IsChecked == true;
        StartCaption.IsEnabled = StartDate.IsEnabled = StartTime.IsEnabled =
            EndCaption.IsEnabled = EndDate.IsEnabled = EndTime.IsEnabled = scheduled;
        StartCaption.Opacity = EndCaption.Opacity = scheduled ? 1 : 0.5;
        MessagesTabs.IsEnabled = enabled;
        ExternalBox.IsEnabled = enabled && AudienceBox.SelectedIndex > 0;
    }

    private void SettingChanged()
    {
        if (_loading)
        {
            return;
        }
        if (_current is not null)
        {
            _modified.Add(_current.Id);
        }
        UpdateEnabled();
    }

    private void ReadInto(string accountId)
    {
        var s = _settings[accountId];
        var scheduled = ScheduledBox.IsChecked == true;
        // Off wins over the schedule box, so a checked schedule with replies switched off is still
        // saved as "disabled".
        s.Status = OffButton.IsChecked == true ? "disabled" : scheduled ? "scheduled" : "alwaysEnabled";
        // Without a schedule, StartUtc and EndUtc keep their earlier values.
        if (scheduled)
        {
            s.StartUtc = StartValue.ToUniversalTime();
            s.EndUtc = EndValue.ToUniversalTime();
        }
        // Eine Nachricht nur dann aus dem Text zurückwandeln, wenn sie im Fenster geändert wurde – sonst
        // überschreibt die Umwandlung die unveränderte Formatierung (Links, Fettdruck …) mit unformatiertem Text.
        var (internalShown, externalShown) = _shownTexts.GetValueOrDefault(accountId);
        var internalText = InternalBox.Text ?? string.Empty;
        var externalText = ExternalBox.Text ?? string.Empty;
        if (internalText != internalShown)
        {
            s.InternalMessage = HtmlUtil.FromText(internalText);
        }
        if (externalText != externalShown)
        {
            s.ExternalMessage = HtmlUtil.FromText(externalText);
        }
        // The baseline moves to the text just read, so a later call only converts the messages if
        // they change again.
        _shownTexts[accountId] = (internalText, externalText);
        // This is the inverse of the mapping in ShowSettings: index 0 becomes "none", 1 becomes
        // "contactsOnly", and any other index becomes "all".
        s.ExternalAudience = AudienceBox.SelectedIndex switch { 0 => "none", 1 => "contactsOnly", _ => "all" };
    }

    private async Task SaveAsync()
    {
        if (_session is null)
        {
            return;
        }
        if (_current is not null && _modified.Contains(_current.Id))
        {
            // The period check applies only when replies are on and scheduled; an end equal to the
            // start is also rejected.
            if (OnButton.IsChecked == true && ScheduledBox.IsChecked == true && EndValue <= StartValue)
            {
                await Dialogs.InfoAsync(this, Title ?? string.Empty, L.T("Das Ende des Zeitraums muss nach dem Beginn liegen."));
                EndDate.Focus();
                return;
            }
            ReadInto(_current.Id);
        }
        // OK stays disabled while operations are queued, so a second click can't start another
        // save during the awaits.
        OkButton.IsEnabled = false;
        try
        {
            // Jede geänderte Einstellung als eigenen ausstehenden Vorgang einreihen.
            foreach (var accountId in _modified)
            {
                // Each account's whole settings object is serialized as JSON into its own pending
                // operation.
                await _session.EnqueueAsync(new PendingOperation
                {
                    AccountId = accountId,
                    Kind = PendingOperationKind.SetAutoReply,
                    Data = JsonSerializer.Serialize(_settings[accountId]),
                });
            }
            Close(true);
        }
        catch (Exception exception)
        {
            // If queuing fails, the window stays open and OK is enabled again; operations queued
            // before the failure remain queued.
            OkButton.IsEnabled = true;
            await Dialogs.ErrorAsync(this, L.T("Automatische Antworten speichern"), exception);
        }
    }
}
