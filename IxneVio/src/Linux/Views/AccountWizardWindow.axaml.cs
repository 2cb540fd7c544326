/*
 * Runs a modal account-setup dialog with four panels: address, account type, credentials and a
 * closing summary. Only one panel is visible at a time, and `_page` records which. `NextAsync`
 * moves forward according to `_page`, and the Back button moves backward from the same field. A
 * server search or sign-in runs off the UI thread under a single replaceable
 * `CancellationTokenSource`. Its results are cached together with the address they were made for,
 * so revisiting a step with the same address does not repeat work. The window only fills `Result`
 * and closes, through the Done page or through `Manual`, and the caller reads the outcome
 * afterwards.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using CheckBox = Avalonia.Controls.CheckBox;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;
using WelnoTix.Localization;
using ListBox = Avalonia.Controls.ListBox;
using Panel = Avalonia.Controls.Panel;
using TextBox = Avalonia.Controls.TextBox;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Kontoeinrichtung in drei Schritten: zuerst E-Mail-Adresse, dann Kontoart, dann Anmeldedaten. Legt selbst nichts an: das Ergebnis holt die aufrufende Seite ab.</summary>
public partial class AccountWizardWindow : Window
{
    /// <summary>
    /// Both brushes are looked up from the theme on every access, not cached.
    /// </summary>
    private static IBrush Danger => AppTheme.Brush("Danger");
    private static IBrush Muted => AppTheme.Brush("TextMuted");

    /// <summary>
    /// Choices from the last search; `_choicesFor` holds the address they belong to, so Back and
    /// then Next with the same address skips a new search.
    /// </summary>
    private List<SetupChoice> _choices = new();
    private string _choicesFor = string.Empty;
    /// <summary>
    /// Address for which `UserBox` was last prefilled, so a user name typed by hand survives while
    /// the address stays the same.
    /// </summary>
    private string _userFor = string.Empty;
    /// <summary>
    /// At most one live token source; `NewToken` disposes the previous one before replacing it.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Incomplete result of the last failed sign-in, with the address it was made for, kept for
    /// `Manual` to reuse.
    /// </summary>
    private AutoSetupResult? _partial;
    private string _partialFor = string.Empty;
    /// <summary>
    /// Set by `Finish`, copied to `Result` only when Done is pressed on the last page.
    /// </summary>
    private AutoSetupResult? _done;
    /// <summary>
    /// Guards against re-entry from the Next button, a double tap or Enter while an operation is
    /// running.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Starts at `EmailPage`; Back, Next and `Manual` all branch on it.
    /// </summary>
    private Control? _page;

    public AccountWizardWindow()
    {
        InitializeComponent();
        UiText.Apply(this);
        _page = EmailPage;
        NextButton.Click += async (_, _) => await NextAsync();
        // From `LoginPage` Back returns to `ChoicePage`, from any other page to `EmailPage`; the
        // button is hidden on the first and last pages anyway.
        BackButton.Click += (_, _) => { if (!_busy) ShowPage(_page == LoginPage ? ChoicePage : EmailPage); };
        ManualButton.Click += (_, _) => Manual();
        // Closing with false leaves `Result` null.
        CancelButton.Click += (_, _) => Close(false);
        ChoiceList.SelectionChanged += (_, _) => UpdateChoiceInfo();
        // Double tap and Enter act like Next on the choice page, but only when a row is selected.
        ChoiceList.DoubleTapped += async (_, _) => { if (!_busy && SelectedChoice is not null) await ChooseAsync(); };
        ChoiceList.KeyDown += async (_, e) =>
        {
            if (e.Key == Key.Enter && !_busy && SelectedChoice is not null)
            {
                // Marks Enter as handled so it is not processed further once the choice is taken.
                e.Handled = true;
                await ChooseAsync();
            }
        };
        // Cancels a running search or sign-in when the window closes, and clears the field so a
        // later `NewToken` does not dispose it twice.
        Closed += (_, _) => { _cts?.Cancel(); _cts?.Dispose(); _cts = null; };
        Opened += (_, _) => ShowPage(EmailPage);
    }

    /// <summary>
    /// Null when cancelled; otherwise set either from `_done` or by `Manual`.
    /// </summary>
    public AutoSetupResult? Result { get; private set; }

    /// <summary>Ob „Weitere Einstellungen öffnen“ beim Abschluss angekreuzt war.</summary>
    public bool OpenSettings { get; private set; }

    /// <summary>
    /// Null when nothing is selected or the selected item is not a `SetupChoiceRow`.
    /// </summary>
    private SetupChoice? SelectedChoice => (ChoiceList.SelectedItem as SetupChoiceRow)?.Choice;

    private static string Text(TextBox box) => (box.Text ?? string.Empty).Trim();

    /// <summary>
    /// Also clears the status line, so an error message disappears on any page change.
    /// </summary>
    private void ShowPage(Control page)
    {
        _page = page;
        EmailPage.IsVisible = page == EmailPage;
        ChoicePage.IsVisible = page == ChoicePage;
        LoginPage.IsVisible = page == LoginPage;
        DonePage.IsVisible = page == DonePage;
        SetStatus(string.Empty, false);
        BackButton.IsVisible = page != EmailPage && page != DonePage;
        ManualButton.IsVisible = page != DonePage;
        NextButton.Content = page == DonePage ? L.T("Fertig") : L.T("Weiter >");
        // Focus goes to the name box while it is empty, otherwise to the address box.
        if (page == EmailPage)
        {
            HeadingText.Text = L.T("Neues Konto einrichten");
            StepText.Text = L.T("Schritt 1 von 3: E-Mail-Adresse");
            (Text(NameBox).Length == 0 ? (Control)NameBox : EmailBox).Focus();
        }
        else if (page == ChoicePage)
        {
            HeadingText.Text = L.T("Kontoart wählen");
            StepText.Text = L.T("Schritt 2 von 3: Kontoart für {0}", Text(EmailBox));
            ChoiceList.Focus();
        }
        else if (page == LoginPage)
        {
            HeadingText.Text = L.T("Anmelden");
            StepText.Text = L.T("Schritt 3 von 3: Anmeldedaten");
            PasswordBox.Focus();
        }
        else
        {
            HeadingText.Text = L.T("Fertig");
            StepText.Text = L.T("Das Konto ist eingerichtet.");
            NextButton.Focus();
        }
    }

    private void SetStatus(string text, bool error)
    {
        StatusText.Foreground = error ? Danger : Muted;
        StatusText.Text = text;
    }

    /// <summary>
    /// Disables every input while busy; leaving busy does not clear the status, so the last
    /// progress text stays until `SetStatus` overwrites it.
    /// </summary>
    private void SetBusy(bool busy, string text = "")
    {
        _busy = busy;
        NameBox.IsEnabled = EmailBox.IsEnabled = UserBox.IsEnabled = PasswordBox.IsEnabled =
            ChoiceList.IsEnabled = ManualButton.IsEnabled = BackButton.IsEnabled = NextButton.IsEnabled = !busy;
        Cursor = busy ? new Cursor(StandardCursorType.Wait) : Cursor.Default;
        if (busy) SetStatus(text, false);
    }

    /// <summary>
    /// The source cancels itself after the timeout, so a timeout arrives as
    /// `OperationCanceledException` like a close does.
    /// </summary>
    private CancellationToken NewToken(TimeSpan timeout)
    {
        _cts?.Dispose();
        _cts = new CancellationTokenSource(timeout);
        return _cts.Token;
    }

    private async Task NextAsync()
    {
        if (_busy) return;
        if (_page == EmailPage) await FindChoicesAsync();
        else if (_page == ChoicePage) await ChooseAsync();
        else if (_page == LoginPage) await LoginAsync();
        else
        {
            // Only this branch turns the finished result into `Result`.
            Result = _done;
            OpenSettings = MoreSettingsBox.IsChecked == true;
            Close(true);
        }
    }

    private async Task FindChoicesAsync()
    {
        var email = Text(EmailBox);
        // Rejects an address without '@' or whose domain part from `DomainOf` has no dot, before
        // any network lookup starts.
        if (email.Length == 0 || !email.Contains('@') || !MailProviderDetector.DomainOf(email).Contains('.'))
        {
            await Dialogs.InfoAsync(this, Title ?? string.Empty, L.T("Bitte eine gültige E-Mail-Adresse eingeben."));
            EmailBox.Focus();
            return;
        }

        // Case-insensitive comparison, so changing only the letter case keeps the cached choices.
        if (!email.Equals(_choicesFor, StringComparison.OrdinalIgnoreCase))
        {
            SetBusy(true, L.T("Server werden gesucht …"));
            var token = NewToken(TimeSpan.FromSeconds(60));
            try
            {
                // `Progress<string>` is created on the UI thread, so reports from the background
                // task are posted back to it and may touch `StatusText`.
                var progress = new Progress<string>(text => StatusText.Text = text);
                // The search runs on the thread pool with a 60-second limit; `_choicesFor` is
                // updated only after it succeeds.
                _choices = await Task.Run(() => AccountAutoSetup.FindChoicesAsync(email, Program.Settings, progress, token));
                _choicesFor = email;
            }
            catch (OperationCanceledException)
            {
                SetBusy(false);
                SetStatus(L.T("Die Suche wurde abgebrochen (keine Antwort)."), true);
                return;
            }
            SetBusy(false);
            // The first row is shown in bold as the recommendation; choices that were not found
            // are drawn with the muted brush.
            var rows = _choices.Select((c, i) => new SetupChoiceRow
            {
                Choice = c,
                Title = c.Title,
                Detail = c.Detail,
                Weight = i == 0 ? Avalonia.Media.FontWeight.Bold : Avalonia.Media.FontWeight.Normal,
                Brush = c.Found ? AppTheme.Brush("Text") : Muted
            }).ToList();
            ChoiceList.ItemsSource = rows;
            // Preselects the first row; with an empty list `FirstOrDefault` yields null and
            // nothing is selected.
            ChoiceList.SelectedItem = rows.FirstOrDefault();
            ChoiceIntro.Text = _choices.Any(c => c.Found)
                ? L.T("Gefunden – bitte die Kontoart wählen (die erste wird empfohlen):")
                : L.T("Keine Server gefunden – bitte die Kontoart wählen; die Adressen werden beim Anmelden gesucht:");
            UpdateChoiceInfo();
        }
        ShowPage(ChoicePage);
    }

    private void UpdateChoiceInfo()
    {
        var choice = SelectedChoice;
        // Not-found choices get an extra line saying that only the sign-in will show whether they
        // fit.
        ChoiceInfo.Text = choice is null ? string.Empty
            : choice.Description + (choice.Found ? string.Empty : Environment.NewLine + L.T("Nicht automatisch gefunden – die Anmeldung zeigt, ob es passt."));
    }

    private async Task ChooseAsync()
    {
        var choice = SelectedChoice;
        if (choice is null) { await Dialogs.InfoAsync(this, Title ?? string.Empty, L.T("Bitte eine Kontoart wählen.")); return; }
        // Choices without a password go straight to the browser sign-in and skip the credentials
        // page.
        if (!choice.UsesPassword)
        {
            await BrowserLoginAsync(choice);
            return;
        }
        if (Text(UserBox).Length == 0 || _userFor != Text(EmailBox))
        {
            UserBox.Text = !string.IsNullOrEmpty(choice.Mail?.UserName) ? choice.Mail!.UserName : Text(EmailBox);
            _userFor = Text(EmailBox);
        }
        LoginIntro.Text = L.T("Anmeldung für {0} über {1}.", Text(EmailBox), choice.Title)
            + (choice.Detail.Length > 0 ? " (" + choice.Detail + ")" : string.Empty);
        // The hint depends on the kind: JMAP first, then ActiveSync or EWS, then the provider's
        // note, and a generic text last.
        UserHint.Text = choice.Kind == SetupChoiceKind.Jmap
            ? L.T("Meist die E-Mail-Adresse oder der Benutzername am Server (bei Stalwart der Kontoname).")
            : (choice.Kind == SetupChoiceKind.ActiveSync || choice.Kind == SetupChoiceKind.Ews)
                ? L.T("Meist die E-Mail-Adresse, bei manchen Exchange-Servern DOMÄNE\\benutzer. Die Serveradresse sucht IxneVio per Autodiscover.")
                : (!string.IsNullOrEmpty(choice.Mail?.Note) ? choice.Mail!.Note! : L.T("Meist die E-Mail-Adresse."));
        ShowPage(LoginPage);
    }

    /// <summary>Microsoft-365-, Google- und Stalwart-Konten: die Anmeldung läuft im Browser, keine Angaben nötig.</summary>
    private async Task BrowserLoginAsync(SetupChoice choice)
    {
        // The account is created before sign-in, because each auth call writes its tokens into
        // this object.
        var account = AccountAutoSetup.CreateAccount(choice, NameBox.Text ?? string.Empty, Text(EmailBox));
        SetBusy(true, L.T("Anmeldung im Browser läuft … Bitte dort anmelden und den Zugriff bestätigen."));
        // Five minutes allow for the user working in the browser.
        var token = NewToken(TimeSpan.FromMinutes(5));
        try
        {
            if (choice.Kind == SetupChoiceKind.Microsoft365)
                await GraphAuth.LoginInteractiveAsync(account, Program.Settings, null, token);
            else if (choice.IsHarbor)
                await HarborAuth.LoginInteractiveAsync(account, Shell.Open, token, Program.Settings);
            else
                await GoogleAuth.LoginInteractiveAsync(account, Program.Settings, Shell.Open, token);
        }
        catch (OperationCanceledException)
        {
            SetBusy(false);
            SetStatus(L.T("Die Anmeldung wurde abgebrochen."), true);
            return;
        }
        catch (Exception ex) when (choice.Kind == SetupChoiceKind.Microsoft365 && GraphAuth.IsConsentRequired(ex))
        {
            SetBusy(false);
            SetStatus(L.T("Ihre Organisation muss IxneVio erst freigeben (Administratorzustimmung)."), true);
            await AdminConsentWindow.ShowForAsync(this, account, Program.Settings, true);
            return;
        }
        catch (Exception ex)
        {
            SetBusy(false);
            SetStatus(L.T("Anmeldung fehlgeschlagen: ") + ex.Message, true);
            return;
        }
        // Harbor accounts go on to a mailbox test that reuses the same token, so both steps share
        // the five-minute limit.
        if (choice.IsHarbor)
        {
            await TestHarborAsync(account, token);
            return;
        }
        SetBusy(false);
        // For Google the user name is taken from the signed-in account via `AddressOf`, not from
        // the typed address.
        if (choice.Kind == SetupChoiceKind.Google)
            account.UserName = GoogleAuth.AddressOf(account);
        Finish(new AutoSetupResult { Account = account, Complete = true });
    }

    /// <summary>Nach der Stalwart-Anmeldung: prüft den Zugriff auf das Postfach.</summary>
    private async Task TestHarborAsync(MailAccount account, CancellationToken token)
    {
        SetBusy(true, L.T("Zugriff auf das Postfach wird geprüft …"));
        AutoSetupResult result;
        try
        {
            var progress = new Progress<string>(text => StatusText.Text = text);
            result = await Task.Run(() => AccountAutoSetup.TestHarborAsync(account, OAuthContext.Of(Program.Settings), progress, token));
        }
        catch (Exception ex)
        {
            SetBusy(false);
            SetStatus(L.T("Anmeldung fehlgeschlagen: ") + ex.Message, true);
            return;
        }
        SetBusy(false);
        // An incomplete result is kept with its address so that `Manual` can carry it into the
        // settings window.
        if (!result.Complete)
        {
            _partial = result;
            _partialFor = Text(EmailBox);
            SetStatus(result.Problem, true);
            return;
        }
        Finish(result);
    }

    private async Task LoginAsync()
    {
        var choice = SelectedChoice;
        // Without a selection Next does nothing here, with no message.
        if (choice is null) return;
        var password = PasswordBox.Text ?? string.Empty;
        if (password.Length == 0)
        {
            await Dialogs.InfoAsync(this, Title ?? string.Empty, L.T("Bitte das Kennwort eingeben."));
            PasswordBox.Focus();
            return;
        }
        SetBusy(true, L.T("Anmeldung wird geprüft …"));
        // Control texts are read on the UI thread before `Task.Run`, and the background call
        // receives only plain strings.
        var token = NewToken(TimeSpan.FromSeconds(120));
        AutoSetupResult result;
        try
        {
            var progress = new Progress<string>(text => StatusText.Text = text);
            var name = NameBox.Text ?? string.Empty;
            var email = Text(EmailBox);
            var user = Text(UserBox);
            result = await Task.Run(() => AccountAutoSetup.CompleteAsync(choice, name, email, user, password, Program.Settings,
                progress, token));
        }
        catch (OperationCanceledException)
        {
            SetBusy(false);
            SetStatus(L.T("keine Antwort (Zeitüberschreitung)"), true);
            return;
        }
        SetBusy(false);
        if (!result.Complete)
        {
            _partial = result;
            _partialFor = Text(EmailBox);
            // Stays on the login page so the user can correct the details or switch to manual
            // setup.
            SetStatus(result.Problem + " " + L.T("Angaben prüfen oder „Manuell einrichten…“ wählen."), true);
            return;
        }
        Finish(result);
    }

    /// <summary>
    /// Only shows the summary; the account is taken over when Done is pressed, through `NextAsync`.
    /// </summary>
    private void Finish(AutoSetupResult result)
    {
        _done = result;
        var account = result.Account;
        var text = L.T("Das Konto „{0}“ ({1}) ist eingerichtet.", account.DisplayName, AccountsWindow.KindText(account.Kind));
        // These account kinds sync mail and PIM data themselves; for others, a found DAV account
        // is mentioned with its host.
        if (account.Kind == AccountKind.Microsoft365 || HarborAuth.UsesHarbor(account) || GoogleAuth.IsGoogleAccount(account))
            text += Environment.NewLine + Environment.NewLine + L.T("E-Mail, Kalender, Kontakte und Aufgaben werden abgeglichen.");
        else if (result.DavAccount is not null)
            text += Environment.NewLine + Environment.NewLine + L.T("Kalender und Kontakte werden zusätzlich über {0} abgeglichen.", result.DavAccount.IncomingHost);
        DoneText.Text = text + Environment.NewLine + Environment.NewLine + L.T("Mit „Fertig“ wird das Konto gespeichert und der erste Abgleich beginnt.");
        ShowPage(DonePage);
    }

    /// <summary>Übernimmt die bisher eingetragenen Angaben ins Einstellungsfenster (Konto und getrennte Server).</summary>
    private void Manual()
    {
        var email = Text(EmailBox);
        // Von der Adressseite aus ist noch nichts ausgewählt: die Vorlage ergibt sich aus der Adresse.
        var choice = _page != EmailPage ? SelectedChoice : null;
        choice ??= new SetupChoice { Kind = SetupChoiceKind.Imap, Mail = MailProviderDetector.Detect(email) };
        // A partial result from a failed sign-in is reused only if it was made for the same address
        // and its account kind matches the chosen type. Otherwise a fresh account is built from the
        // template, and no DavUrl is passed on.
        var used = _partial is not null && _partialFor.Equals(email, StringComparison.OrdinalIgnoreCase)
            && _partial.Account.Kind == choice.AccountKind ? _partial : null;
        // A reused partial account keeps whatever the failed sign-in had already filled in;
        // otherwise a new one is built from the choice.
        var account = used?.Account ?? AccountAutoSetup.CreateAccount(choice, NameBox.Text ?? string.Empty, email);
        // The typed user name is applied only from the login page, where that box is in use.
        if (Text(UserBox).Length > 0 && _page == LoginPage)
            account.UserName = Text(UserBox);
        // A non-empty password is stored only in protected form on the account.
        if (!string.IsNullOrEmpty(PasswordBox.Text))
            account.ProtectedPassword = SecretProtector.Protect(PasswordBox.Text);
        // Unlike `Finish`, `Complete` is not set here.
        Result = new AutoSetupResult { Account = account, DavUrl = used?.DavUrl ?? string.Empty };
        Close(true);
    }
}
