/*
 * Runs a four-page account setup on the tab control: address, account kind, login and done. The
 * Next button dispatches on the current page. The address page searches for servers on a worker
 * thread and fills the choice list. The choice page either starts a browser login or prepares the
 * login page. The login page checks the password, and every success passes through Finish to the
 * done page. `_busy` blocks overlapping operations, `_cts` is replaced for each operation and
 * cancelled on close, and `_partial` carries the last incomplete result into the manual setup
 * path, which can close the dialog from any page except the done page.
 */
using System.ComponentModel;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Konto-Assistent: der Nutzer gibt E-Mail-Adresse, Name und Anzeigenamen an, der
/// Assistent sucht die Server, nennt die zur Adresse passenden Kontoarten und meldet
/// dann per Kennwort oder im Browser an. Bei Fehlschlag lässt sich das Konto von
/// Hand verfeinern.
/// </summary>
public partial class AccountWizardDialog : Form
{
    /// <summary>
    /// Holds one source per running operation; NewToken replaces it and OnFormClosed cancels it, so
    /// closing the window stops a search or login that is still running.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Holds the choices found for the address in `_choicesFor`; FindChoicesAsync reuses them when
    /// the trimmed address matches ignoring case, so Back then Next with the same address skips a
    /// second search.
    /// </summary>
    private List<SetupChoice> _choices = [];
    private string _choicesFor = string.Empty;
    /// <summary>
    /// Holds the last incomplete result from a password login or Harbor test; btnManual_Click
    /// reuses it only if its account kind and address still match the current choice and address.
    /// </summary>
    private AutoSetupResult? _partial;
    /// <summary>
    /// Holds the result set by Finish; it is copied to Result only when the user confirms on the
    /// done page.
    /// </summary>
    private AutoSetupResult? _done;
    /// <summary>
    /// Set only through SetBusy. Next, Back and the double-click handler return early while it is
    /// true, so a second async operation cannot start on top of a running one.
    /// </summary>
    private bool _busy;

    /// <summary>
    /// InitializeComponent must run first so the controls and their texts exist before the form is
    /// handed to Localizer.Apply.
    /// </summary>
    public AccountWizardDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <summary>Das fertige oder von Hand einzurichtende Konto.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public AutoSetupResult? Result { get; private set; }

    /// <summary>Nach dem Anlegen direkt die Account-Einstellungen öffnen.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool OpenSettings { get; private set; }

    /// <summary>
    /// Null when nothing is selected or the tag is not a SetupChoice; the list does not allow
    /// multi-select, so at most one item counts.
    /// </summary>
    private SetupChoice? SelectedChoice => lvChoices.SelectedItems.Count > 0
        ? lvChoices.SelectedItems[0].Tag as SetupChoice : null;

    /// <summary>
    /// Every opening starts on the address page through ShowPage, which also sets the buttons and
    /// the focus.
    /// </summary>
    private void AccountWizardDialog_Shown(object? sender, EventArgs e) => ShowPage(tabEmail);

    /// <summary>Zeigt eine Seite und passt Überschrift, Schritt, Buttons und
    /// Eingabefokus an.</summary>
    private void ShowPage(TabPage page)
    {
        tabs.SelectedTab = page;
        // Clears the status on every page change, so an error from one step does not remain
        // visible on the next.
        SetStatus(string.Empty, false);
        // Back is hidden on the first and last pages, Manual only on the done page, and on the
        // done page Next becomes the Finish button.
        btnBack.Visible = page != tabEmail && page != tabDone;
        btnManual.Visible = page != tabDone;
        btnNext.Text = page == tabDone ? L.T("&Fertig") : L.T("&Weiter >");
        if (page == tabEmail)
        {
            lblHeading.Text = L.T("Neues Konto einrichten");
            lblStep.Text = L.T("Schritt 1 von 3: E-Mail-Adresse");
            // Picks the focus from the two fields. An empty address with a filled name focuses the
            // address, an empty name focuses the name, and when both are filled the address gets
            // the focus.
            ActiveControl = txtEmail.Text.Length == 0 && txtName.Text.Length > 0 ? txtEmail
                : txtName.Text.Length == 0 ? txtName : txtEmail;
        }
        else if (page == tabChoice)
        {
            lblHeading.Text = L.T("Kontoart wählen");
            lblStep.Text = L.T("Schritt 2 von 3: Kontoart für {0}", txtEmail.Text.Trim());
            ActiveControl = lvChoices;
        }
        else if (page == tabLogin)
        {
            lblHeading.Text = L.T("Anmelden");
            lblStep.Text = L.T("Schritt 3 von 3: Anmeldedaten");
            ActiveControl = txtPassword;
        }
        else
        {
            lblHeading.Text = L.T("Fertig");
            lblStep.Text = L.T("Das Konto ist eingerichtet.");
            ActiveControl = btnNext;
        }
    }

    private void SetStatus(string text, bool error)
    {
        lblStatus.ForeColor = error ? Theme.Danger : Theme.TextMuted;
        lblStatus.Text = text;
    }

    /// <summary>
    /// Disables all input and navigation except Cancel, so the user can still close the window,
    /// which cancels the token. Only busy=true writes the status, so callers can show an error
    /// right after SetBusy(false).
    /// </summary>
    private void SetBusy(bool busy, string text = "")
    {
        _busy = busy;
        txtName.Enabled = txtAccountName.Enabled = txtEmail.Enabled = txtUser.Enabled = txtPassword.Enabled =
            lvChoices.Enabled = !busy;
        btnNext.Enabled = btnBack.Enabled = btnManual.Enabled = !busy;
        UseWaitCursor = busy;
        if (busy) SetStatus(text, false);
    }

    /// <summary>
    /// Disposes the previous source before replacing it. The timeout cancels the token by itself:
    /// 60 s for the search, 5 min for the browser login and 120 s for the password check.
    /// </summary>
    private CancellationToken NewToken(TimeSpan timeout)
    {
        _cts?.Dispose();
        _cts = new CancellationTokenSource(timeout);
        return _cts.Token;
    }

    /// <summary>
    /// Since this is also the form's accept button, Enter lands here too; the `_busy` check keeps a
    /// repeated press from starting a second run. On the done page it hands `_done` to Result and
    /// closes with OK.
    /// </summary>
    private async void btnNext_Click(object? sender, EventArgs e)
    {
        if (_busy) return;
        if (tabs.SelectedTab == tabEmail) await FindChoicesAsync();
        else if (tabs.SelectedTab == tabChoice) await ChooseAsync();
        else if (tabs.SelectedTab == tabLogin) await LoginAsync();
        else
        {
            Result = _done;
            OpenSettings = chkMoreSettings.Checked;
            DialogResult = DialogResult.OK;
        }
    }

    private void btnBack_Click(object? sender, EventArgs e)
    {
        if (_busy) return;
        // From the login page Back returns to the choices; from the choice page it returns to the
        // address. The button is hidden on the other pages.
        ShowPage(tabs.SelectedTab == tabLogin ? tabChoice : tabEmail);
    }

    // SEITE 1: E-Mail-Adresse → Server suchen → Kontoarten nennen.
    private async Task FindChoicesAsync()
    {
        string email = txtEmail.Text.Trim();
        if (email.Length == 0 || !email.Contains('@') || !MailProviderDetector.DomainOf(email).Contains('.'))
        {
            DialogHelper.Warn(this, L.T("Bitte eine gültige E-Mail-Adresse eingeben."), txtEmail);
            return;
        }
        // Searches only when the address differs from the one the current list was built for;
        // otherwise the old list and its selection stay as they are.
        if (!email.Equals(_choicesFor, StringComparison.OrdinalIgnoreCase))
        {
            SetBusy(true, L.T("Server werden gesucht …"));
            CancellationToken token = NewToken(TimeSpan.FromSeconds(60));
            try
            {
                // The Progress object is created on the UI thread, so status texts reported from
                // the worker thread are posted back to the label.
                var progress = new Progress<string>(text => lblStatus.Text = text);
                _choices = await Task.Run(() => AccountAutoSetup.FindChoicesAsync(
                    email, IxneVioAppContext.Current?.Settings, progress, token));
                // Recorded only after a successful search, so a cancelled search runs again on the
                // next Next.
                _choicesFor = email;
            }
            catch (OperationCanceledException)
            {
                // The form may have been closed while the search was awaited; after closing, the
                // controls must no longer be touched.
                if (!IsDisposed) { SetBusy(false); SetStatus(L.T("Die Suche wurde abgebrochen (keine Antwort)."), true); }
                return;
            }
            if (IsDisposed) return;
            SetBusy(false);
            FillChoices();
        }
        ShowPage(tabChoice);
    }

    private void FillChoices()
    {
        lvChoices.BeginUpdate();
        try
        {
            lvChoices.Items.Clear();
            foreach (SetupChoice choice in _choices)
            {
                var item = new ListViewItem(choice.Title) { Tag = choice };
                item.SubItems.Add(choice.Detail);
                if (!choice.Found) item.ForeColor = Theme.TextMuted;
                lvChoices.Items.Add(item);
            }
            // Preselects, focuses and bolds the first entry as the recommendation;
            // UpdateChoiceInfo at the end fills the info text for it.
            if (lvChoices.Items.Count > 0)
            {
                lvChoices.Items[0].Selected = true;
                lvChoices.Items[0].Focused = true;
                lvChoices.Items[0].Font = new Font(lvChoices.Font, FontStyle.Bold);
            }
        }
        finally { lvChoices.EndUpdate(); }
        // The intro text depends on whether any choice was actually found or all are unconfirmed
        // suggestions.
        lblChoiceIntro.Text = _choices.Any(c => c.Found)
            ? L.T("Gefunden – bitte die &Kontoart wählen (die erste wird empfohlen):")
            : L.T("Keine Server gefunden – bitte die &Kontoart wählen; die Adressen werden beim Anmelden gesucht:");
        UpdateChoiceInfo();
    }

    private void lvChoices_SelectedIndexChanged(object? sender, EventArgs e) => UpdateChoiceInfo();

    /// <summary>
    /// A double-click acts like Next on the choice page, but only when idle and an item is
    /// selected.
    /// </summary>
    private async void lvChoices_DoubleClick(object? sender, EventArgs e)
    {
        if (!_busy && SelectedChoice != null) await ChooseAsync();
    }

    private void UpdateChoiceInfo()
    {
        SetupChoice? choice = SelectedChoice;
        // Shows the description, followed on a new line by a note for choices that were not found;
        // the text stays empty when nothing is selected.
        lblChoiceInfo.Text = choice == null ? string.Empty
            : choice.Description + (choice.Found ? string.Empty
            : Environment.NewLine + L.T("Nicht automatisch gefunden – die Anmeldung zeigt, ob es passt."));
    }

    // SEITE 2 → 3: ohne Kennwort im Browser anmelden, sonst nach Benutzername und
    // Kennwort fragen.
    private async Task ChooseAsync()
    {
        SetupChoice? choice = SelectedChoice;
        if (choice == null)
        {
            DialogHelper.Warn(this, L.T("Bitte eine Kontoart wählen."), lvChoices);
            return;
        }
        // Choices without a password skip the login page and go straight to the browser login.
        if (!choice.UsesPassword)
        {
            await BrowserLoginAsync(choice);
            return;
        }
        // Tag records the address the username was filled in for. A username the user changed is
        // kept while the address stays the same; once the address changes, it is replaced by the
        // provider's username or by the address.
        if (txtUser.Text.Trim().Length == 0 || txtUser.Tag as string != txtEmail.Text.Trim())
        {
            txtUser.Text = choice.Mail?.UserName is { Length: > 0 } name ? name : txtEmail.Text.Trim();
            txtUser.Tag = txtEmail.Text.Trim();
        }
        lblLoginIntro.Text = L.T("Anmeldung für {0} über {1}.", txtEmail.Text.Trim(), choice.Title) +
            (choice.Detail.Length > 0 ? " (" + choice.Detail + ")" : string.Empty);
        // Exchange kinds and CalDAV get fixed hints; all other kinds use the provider note if it
        // has one.
        lblUserHint.Text = choice.Kind switch
        {
            SetupChoiceKind.ActiveSync or SetupChoiceKind.Ews => L.T(
                "Meist die E-Mail-Adresse, bei manchen Exchange-Servern DOMÄNE\\benutzer. Die Serveradresse sucht IxneVio per Autodiscover."),
            SetupChoiceKind.CalDav => L.T(
                "Meist die E-Mail-Adresse oder der Benutzername am Server (bei Stalwart der Kontoname)."),
            _ => choice.Mail?.Note is { Length: > 0 } note ? note : L.T("Meist die E-Mail-Adresse."),
        };
        ShowPage(tabLogin);
    }

    /// <summary>Anmeldung im Browser (Microsoft, Harbor, Google) und Anzeige
    /// im Erfolgsfall.</summary>
    private async Task BrowserLoginAsync(SetupChoice choice)
    {
        IxneVioAppContext? app = IxneVioAppContext.Current;
        // Without an application context the method returns without a message.
        if (app == null) return;
        // The account is built from the current fields before login, and the chosen auth call
        // receives that object.
        MailAccount account = AccountAutoSetup.CreateAccount(
            choice, txtName.Text, txtEmail.Text, accountName: txtAccountName.Text);
        SetBusy(true, L.T("Anmeldung im Browser läuft … Bitte dort anmelden und den Zugriff bestätigen."));
        CancellationToken token = NewToken(TimeSpan.FromMinutes(5));
        try
        {
            // Microsoft 365 gets the window handle; Harbor and Google get a callback that opens
            // the login URL through shell execute, that is, in the default browser.
            if (choice.Kind == SetupChoiceKind.Microsoft365)
                await GraphAuth.LoginInteractiveAsync(account, app.Settings, Handle, token);
            else if (choice.IsHarbor)
                await HarborAuth.LoginInteractiveAsync(account, url =>
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true }),
                    token, app.Settings);
            else
                await GoogleAuth.LoginInteractiveAsync(account, app.Settings,
                    url => System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true }),
                    token);
        }
        catch (OperationCanceledException)
        {
            if (!IsDisposed) { SetBusy(false); SetStatus(L.T("Die Anmeldung wurde abgebrochen."), true); }
            return;
        }
        catch (Exception ex) when (choice.Kind == SetupChoiceKind.Microsoft365 &&
                                  GraphAuth.IsConsentRequired(ex))
        {
            if (IsDisposed) return;
            SetBusy(false);
            SetStatus(L.T("Ihre Organisation muss IxneVio erst freigeben (Administratorzustimmung)."), true);
            AdminConsentDialog.ShowFor(this, account, app.Settings, afterFailedLogin: true);
            return;
        }
        catch (Exception ex)
        {
            if (!IsDisposed)
            {
                SetBusy(false);
                SetStatus(L.T("Anmeldung fehlgeschlagen: ") + ex.Message, true);
            }
            return;
        }
        // For Harbor the busy state and the remaining time of the five-minute token carry over
        // into the mailbox test.
        if (IsDisposed) return;
        // Harbor-Zugang: gleich gegen das Postfach testen und das Ergebnis zeigen.
        // Google trägt die E-Mail-Adresse als Benutzernamen ein.
        if (choice.IsHarbor)
        {
            await TestHarborAsync(account, app, token);
            return;
        }
        SetBusy(false);
        // For Google the username is taken from GoogleAuth.AddressOf after login.
        if (choice.Kind == SetupChoiceKind.Google)
            account.UserName = GoogleAuth.AddressOf(account);
        Finish(new AutoSetupResult { Account = account, Complete = true });
    }

    /// <summary>Harbor-Anmeldung im Browser: testen, ob der Zugriff auf das
    /// Postfach gelingt; ein Fehlschlag wird angezeigt.</summary>
    private async Task TestHarborAsync(MailAccount account, IxneVioAppContext app, CancellationToken token)
    {
        SetBusy(true, L.T("Zugriff auf das Postfach wird geprüft …"));
        AutoSetupResult result;
        try
        {
            var progress = new Progress<string>(text => lblStatus.Text = text);
            result = await Task.Run(() => Services.AccountAutoSetup.TestHarborAsync(
                account, OAuthContext.Of(app.Settings), progress, token));
        }
        catch (Exception ex)
        {
            if (!IsDisposed) { SetBusy(false); SetStatus(L.T("Anmeldung fehlgeschlagen: ") + ex.Message, true); }
            return;
        }
        if (IsDisposed) return;
        SetBusy(false);
        // An incomplete result is kept for manual setup and its Problem is shown, while the wizard
        // stays on the choice page.
        if (!result.Complete)
        {
            _partial = result;
            SetStatus(result.Problem, true);
            return;
        }
        Finish(result);
    }

    // ANMELDUNG: Kennwort (+ Benutzername) anwenden, das passende Profil testen,
    // das Konto anlegen oder den Fehler melden.
    private async Task LoginAsync()
    {
        SetupChoice? choice = SelectedChoice;
        if (choice == null) return;
        // The password is checked only for being non-empty and is passed on untrimmed.
        if (txtPassword.Text.Length == 0)
        {
            DialogHelper.Warn(this, L.T("Bitte das Kennwort eingeben."), txtPassword);
            return;
        }
        SetBusy(true, L.T("Anmeldung wird geprüft …"));
        CancellationToken token = NewToken(TimeSpan.FromSeconds(120));
        AutoSetupResult result;
        try
        {
            var progress = new Progress<string>(text => lblStatus.Text = text);
            // The control values are read on the UI thread into locals before Task.Run, because
            // the worker thread must not touch the text boxes.
            string name = txtName.Text, email = txtEmail.Text, user = txtUser.Text, password = txtPassword.Text, account = txtAccountName.Text;
            result = await Task.Run(() => AccountAutoSetup.CompleteAsync(
                choice, name, email, user, password, IxneVioAppContext.Current?.Settings, progress, token, account));
        }
        catch (OperationCanceledException)
        {
            if (!IsDisposed) { SetBusy(false); SetStatus(L.T("keine Antwort (Zeitüberschreitung)"), true); }
            return;
        }
        if (IsDisposed) return;
        SetBusy(false);
        if (!result.Complete)
        {
            _partial = result;
            // Adds a hint that leads the user to manual setup, which reuses `_partial`.
            SetStatus(result.Problem + " " +
                L.T("Angaben prüfen oder „Manuell einrichten…“ wählen."), true);
            return;
        }
        Finish(result);
    }

    /// <summary>Das gelungene Ergebnis kurz bestätigen.</summary>
    private void Finish(AutoSetupResult result)
    {
        _done = result;
        MailAccount account = result.Account;
        string message = L.T("Das Konto „{0}“ ({1}) ist eingerichtet.",
            account.DisplayName, AccountsDialog.KindText(account.Kind));
        // Microsoft 365 and JMAP get the line about syncing all data kinds; for other kinds a DAV
        // account adds its host; the closing line is always added.
        if (account.Kind is AccountKind.Microsoft365 or AccountKind.Jmap)
        {
            message += Environment.NewLine + Environment.NewLine +
                L.T("E-Mail, Kalender, Kontakte und Aufgaben werden abgeglichen.");
        }
        else if (result.DavAccount != null)
        {
            message += Environment.NewLine + Environment.NewLine +
                L.T("Kalender und Kontakte werden zusätzlich über {0} abgeglichen.", result.DavAccount.IncomingHost);
        }
        message += Environment.NewLine + Environment.NewLine +
            L.T("Mit „Fertig“ wird das Konto gespeichert und der erste Abgleich beginnt.");
        lblDone.Text = message;
        ShowPage(tabDone);
    }

    // ESKALATION: das angelegte (ggf. unvollständige) Konto von Hand verfeinern.
    private void btnManual_Click(object? sender, EventArgs e)
    {
        string email = txtEmail.Text.Trim();
        // On the address page any old selection is ignored, so manual setup starts from the IMAP
        // default.
        SetupChoice? choice = tabs.SelectedTab == tabEmail ? null : SelectedChoice;
        // Ohne gewählte Kontoart: IMAP vorschlagen und – falls die Adresse zu einem
        // Anbieter gehört – dessen Angaben hinterlegen.
        choice ??= new SetupChoice { Kind = SetupChoiceKind.Imap, Mail = MailProviderDetector.Detect(email) };
        AutoSetupResult? kept = _partial?.Account.Kind == choice.AccountKind
            && _partial.Account.EmailAddress.Equals(email, StringComparison.OrdinalIgnoreCase) ? _partial : null;
        MailAccount account = kept?.Account ?? AccountAutoSetup.CreateAccount(choice, txtName.Text, email, accountName: txtAccountName.Text);
        // The username is taken only on the login page, because only there could the user have
        // seen and edited it.
        if (txtUser.Text.Trim().Length > 0 && tabs.SelectedTab == tabLogin)
            account.UserName = txtUser.Text.Trim();
        // A typed password is passed only through SecretProtector into the account's
        // ProtectedPassword.
        if (txtPassword.Text.Length > 0)
            account.ProtectedPassword = SecretProtector.Protect(txtPassword.Text);
        Result = new AutoSetupResult { Account = account, DavUrl = kept?.DavUrl ?? string.Empty };
        DialogResult = DialogResult.OK;
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        base.OnFormClosed(e);
        // Cancels a still-running operation; the awaiting code then finds the form disposed and
        // returns without touching its controls.
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
    }
}
