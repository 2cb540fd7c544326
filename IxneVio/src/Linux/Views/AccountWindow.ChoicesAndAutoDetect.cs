using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.LogicalTree;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;
using WelnoTix.MailClient.IxneVio.Sync.Jmap;
using WelnoTix.MailClient.IxneVio.Sync.MapiHttp;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class AccountWindow : Avalonia.Controls.Window
{
    /// <summary>
    /// List this account's writable contact folders for the default contact target.
    /// </summary>
    async System.Threading.Tasks.Task LoadContactFoldersAsync()
    {
        List<FolderItem> folders = [];
        try
        {
            if (_session is not null && _account is not null && !_isNew)
            {
                var all = await _session.Items.GetFoldersAsync(FolderKind.Contacts);
                // Folders without a mailbox come first, then by mailbox; inside one, the "default"
                // remote folder precedes the rest by name.
                folders = [.. all.Where(f => f.AccountId == _account.Id && !f.ReadOnly)
                             .OrderBy(f => f.Mailbox.Length == 0 ? 0 : 1)
                             .ThenBy(f => f.Mailbox, StringComparer.OrdinalIgnoreCase)
                             .ThenBy(f => f.RemoteId == "default" ? 0 : 1)
                             .ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase)];
            }
        }
        catch (Exception error)
        {
            await Dialogs.ErrorAsync(this, L.T("Kontaktordner laden"), error);
        }
        // After a load error the list is empty, so the group below is hidden.
        if (_account is null) return;

        // The main folder first (its name as the entry text), the rest as their own folders.
        var main = ItemService.MainContactFolder(folders);
        // The first entry's empty id stands for the main folder; the stored setting is selected by
        // these ids.
        List<Entry<string>> items2 =
        [
            new(main is null ? L.T("Eigene Kontakte") : L.T("Eigene Kontakte ({0})", main.Name), string.Empty)
        ];
        // The main folder is left out here because the first entry already stands for it.
        items2.AddRange(folders.Where(f => f != main)
                               .Select(f => new Entry<string>(f.Name, f.Id)));
        DefaultContactsBox.ItemsSource = items2;
        SelectValue(DefaultContactsBox, _account.DefaultContactFolderId);

        // Without contact folders (a fresh account) the whole group stays hidden.
        _contactChoice = folders.Count > 0;
        DefaultContactsCaption.IsVisible = DefaultContactsBox.IsVisible = _contactChoice;
        // With a single folder only the main entry exists, so there is nothing to choose.
        DefaultContactsBox.IsEnabled = folders.Count > 1;
    }

    ///<summary>Fill the signature selections of the new message and reply from the stored signatures.</summary>
    async System.Threading.Tasks.Task LoadSignaturesAsync()
    {
        // The "(keine)" entry with an empty id is always offered, even when loading fails.
        List<Entry<string>> entries = [new("(keine)", string.Empty)];
        try
        {
            if (_session is not null)
                entries.AddRange((await _session.Items.GetSignaturesAsync())
                                 .Select(s => new Entry<string>(s.Name, s.Id)));
        }
        catch (Exception error)
        {
            await Dialogs.ErrorAsync(this, L.T("Signaturen laden"), error);
        }
        if (_account is null) return;

        SigNewBox.ItemsSource = entries;
        // Each box gets its own list instance.
        SigReplyBox.ItemsSource = entries.ToList();
        SelectValue(SigNewBox, _account.SignatureIdNew);
        SelectValue(SigReplyBox, _account.SignatureIdReply);
    }

    ///<summary>Show the current compose font as a live sample in its own colour.</summary>
    void ShowComposeFont()
    {
        // Without an own font selection, the standard compose font is shown.
        var font = _composeFont ?? ComposeBaseFont.Default;
        var text = $"{font.Family}, {font.SizeText} pt";
        if (font.Bold) text += ", fett";
        if (font.Italic) text += ", kursiv";
        if (font.Underline) text += ", unterstrichen";
        ComposeFontSample.Text = _composeFont is null ? text + " (Standard)" : text;
        // The pt size, capped at 11 pt, is converted to device independent pixels
        // for the preview.
        ComposeFontSample.FontFamily =
            new Avalonia.Media.FontFamily(font.Family + ", Arial, sans-serif");
        // Example: 14 pt is capped to 11 and shown at 11 × 96 / 72 ≈ 14.67 px; 9 pt becomes 12 px.
        ComposeFontSample.FontSize = Math.Min(font.Size, 11) * 96.0 / 72.0;
        ComposeFontSample.FontWeight = font.Bold
            ? Avalonia.Media.FontWeight.Bold : Avalonia.Media.FontWeight.Normal;
        ComposeFontSample.FontStyle = font.Italic
            ? Avalonia.Media.FontStyle.Italic : Avalonia.Media.FontStyle.Normal;
        ComposeFontSample.TextDecorations = font.Underline
            ? Avalonia.Media.TextDecorations.Underline : null;
        // A colour that does not parse is shown in black.
        ComposeFontSample.Foreground = Avalonia.Media.Color.TryParse(font.Color, out var c)
            ? new Avalonia.Media.SolidColorBrush(c) : Avalonia.Media.Brushes.Black;
        ComposeFontResetButton.IsEnabled = _composeFont is not null;
    }

    ///<summary>Open the font picker for the mail compose font.</summary>
    async System.Threading.Tasks.Task ChooseComposeFontAsync()
    {
        // The account setting holds no line height, so it is cleared on the way in and out.
        var picked = await new FontWindow(
            (_composeFont ?? ComposeBaseFont.Default) with { LineHeight = 0 }).ShowDialog<ComposeBaseFont?>(this);
        // A cancelled picker returns null and keeps the previous font.
        if (picked is null) return;
        _composeFont = picked with { LineHeight = 0 };
        ShowComposeFont();
    }

    void UpdateRemoveFromServer()
    {
        // Removal from the server only applies while mail is left there, and the day count only
        // when both boxes are checked.
        RemoveFromServerBox.IsEnabled = LeaveOnServerBox.IsChecked == true;
        var active = LeaveOnServerBox.IsChecked == true && RemoveFromServerBox.IsChecked == true;
        RemoveDaysBox.IsEnabled = RemoveDaysUnit.IsEnabled = active;
    }

    void UpdateSmtpEnabled()
    {
        // A separate login is only possible with authentication on and "same as incoming" off;
        // dimmed captions mark the disabled fields.
        SmtpSameBox.IsEnabled = SmtpAuthBox.IsChecked == true;
        var own = SmtpAuthBox.IsChecked == true && SmtpSameBox.IsChecked != true;
        SmtpUserCaption.IsEnabled = SmtpUserBox.IsEnabled = SmtpPasswordCaption.IsEnabled =
            SmtpPasswordBox.IsEnabled = SmtpPasswordHint.IsEnabled = own;
        SmtpUserCaption.Opacity = SmtpPasswordCaption.Opacity = SmtpPasswordHint.Opacity = own ? 1 : 0.5;
    }

    void UpdateLoginStatus(string? error = null)
    {
        if (_account is null) return;
        // Order: an explicit error wins, then a missing sign-in, then an expired one.
        if (error is not null)
        {
            LoginStatus.Foreground = Danger;
            LoginStatus.Text = error;
        }
        else if (string.IsNullOrEmpty(_account.MsalAccountId))
        {
            LoginStatus.Foreground = Danger;
            LoginStatus.Text = L.T("Nicht angemeldet – bitte „Anmelden…“ wählen.");
        }
        else if (_account.NeedsLogin)
        {
            LoginStatus.Foreground = Danger;
            LoginStatus.Text = L.T("Die Anmeldung ist abgelaufen – bitte erneut anmelden.");
        }
        else
        {
            LoginStatus.Foreground = Accent;
            LoginStatus.Text = string.IsNullOrWhiteSpace(_account.EmailAddress)
                ? "Angemeldet."
                : L.T("Angemeldet als {0}.", _account.EmailAddress);
        }
    }

    async Task WarnAsync(string text, Avalonia.Controls.Control? focus = null)
    {
        // Jump to the tab that actually holds the complained-about field.
        if (focus is not null)
        {
            // The nearest enclosing tab is brought to front so the focused field is visible.
            var tab = focus.GetLogicalAncestors().OfType<Avalonia.Controls.TabItem>().FirstOrDefault();
            if (tab is not null) Tabs.SelectedItem = tab;
        }

        await Dialogs.InfoAsync(this, Title ?? L.T("Kontoeinstellungen"), text);
        focus?.Focus();
    }

    async Task CopyAsync(string text)
    {
        // Without a clipboard the copy silently does nothing.
        if (Clipboard is not null) await Clipboard.SetTextAsync(text);
    }

    void InSecurityChanged()
    {
        // Ignored while the form is being filled in code, so a port from the provider table or
        // discovery survives the security change that follows it.
        if (_loading || _account is null) return;
        // No selection (index -1) is read as the first entry instead of an undefined value.
        var security = (ConnectionSecurity)Math.Max(0, InSecurityBox.SelectedIndex);
        // POP3 takes 995 with TLS and 110 otherwise, IMAP 993 and 143; any other security value
        // leaves the port as entered.
        int? defaultPort = _account.Kind == AccountKind.Pop3
            ? security switch { ConnectionSecurity.SslTls => 995, ConnectionSecurity.StartTls or ConnectionSecurity.None => 110, _ => null }
            : security switch { ConnectionSecurity.SslTls => 993, ConnectionSecurity.StartTls or ConnectionSecurity.None => 143, _ => null };
        if (defaultPort is int port) InPortBox.Value = port;
    }

    void OutSecurityChanged()
    {
        if (_loading) return;
        var security = (ConnectionSecurity)Math.Max(0, OutSecurityBox.SelectedIndex);
        // TLS gets 465; none and STARTTLS get 587; anything else keeps the entered port.
        if (security switch { ConnectionSecurity.SslTls => (int?)465,
                              ConnectionSecurity.None or ConnectionSecurity.StartTls => 587,
                              _ => null } is int port)
            OutPortBox.Value = port;
    }

    /// <summary>
    /// Fill in the complete server settings from the email address: provider table first,
    /// otherwise the settings the server's autoconfig/autodiscover hands out.
    /// </summary>
    async System.Threading.Tasks.Task AutoDetectAsync()
    {
        if (_account is null) return;
        var email = Text(EmailBox);
        var domain = MailProviderDetector.DomainOf(email);
        // A domain without a dot counts as not entered.
        if (domain.Length == 0 || !domain.Contains('.'))
        {
            await WarnAsync(L.T("Bitte zuerst die E-Mail-Adresse eintragen (Registerkarte „Allgemein“)."), EmailBox);
            return;
        }
        // DAV, Exchange and JMAP accounts have their own discovery and skip the provider table.
        if (IsDav) { await DetectDavAsync(InHostBox, null); return; }
        // Exchange (MAPI over HTTP): resolve the server through Autodiscover.
        if (IsMapi) { await DetectMapiAsync(email); return; }

        // JMAP needs nothing but the service address.
        if (IsJmap)
        {
            var hostUrl = await DiscoverAsync<string>(AutoDetectButton,
                ct => JmapClient.DiscoverAsync(email, ct));
            if (hostUrl is not null)
                InHostBox.Text = hostUrl;
            else
                await WarnAsync(L.T(
                    "Für „{0}“ wurde kein JMAP-Dienst gefunden. Bitte die Serveradresse eintragen.", domain),
                    InHostBox);
            return;
        }

        // Known providers come from the static table (also offline).
        var settings = MailProviderDetector.Detect(email);

        // No match: ask autoconfig/autodiscover for concrete settings within a few
        // seconds – for domains that are not in the provider table.
        if (!settings.Known)
        {
            var found = await DiscoverAsync<MailServerSettings>(AutoDetectButton,
                ct => ServerDiscovery.DiscoverMailAsync(email, ct));
            // Without a discovery result the table's guess is kept and filled in as unknown.
            if (found is not null) settings = found;
        }

        // POP3 accounts get their POP3 server, IMAP accounts their IMAP server – a single
        // combined field would not work for both cases.
        _loading = true;
        // The port is set before the security index, so the change handlers must see _loading and
        // keep quiet; otherwise they would replace the port just filled in with their default.
        try
        {
            if (_account.Kind == AccountKind.Pop3)
            {
                if (settings.Pop3Host is null)
                {
                    // Cleared before the warning is awaited, so the form is not left in the
                    // loading state while it is open; the finally block clears it again.
                    _loading = false;
                    await WarnAsync(L.T(
                        "{0} bietet kein POP3 an. Bitte legen Sie ein IMAP-Konto an.", settings.Provider));
                    return;
                }
                InHostBox.Text = settings.Pop3Host;
                InPortBox.Value = settings.Pop3Port;
                // The index cast relies on the security list's entries being in the same order as
                // the ConnectionSecurity values; the same holds for the outgoing box below.
                InSecurityBox.SelectedIndex = (int)settings.Pop3Security;
            }
            else
            {
                InHostBox.Text = settings.ImapHost;
                InPortBox.Value = settings.ImapPort;
                InSecurityBox.SelectedIndex = (int)settings.ImapSecurity;
            }
            OutHostBox.Text = settings.SmtpHost;
            OutPortBox.Value = settings.SmtpPort;
            OutSecurityBox.SelectedIndex = (int)settings.SmtpSecurity;

            // Sending authentication goes through the incoming account on all providers –
            // always switch it on, same account is the default.
            SmtpAuthBox.IsChecked = true;
            SmtpSameBox.IsChecked = true;

            // Overwrite the user name only when nothing is entered yet.
            if (Text(UserBox).Length == 0)
                UserBox.Text = settings.UserName.Length > 0 ? settings.UserName : email;
        }
        finally
        {
            _loading = false;
            // Runs also after the early POP3 return, so the login fields follow the checkboxes
            // just set.
            UpdateSmtpEnabled();
        }

        // The unknown-provider text quotes the host just filled in, which for POP3 is the POP3
        // server.
        var text = settings.Known
            ? L.T("Die Servereinstellungen für {0} wurden eingetragen.", settings.Provider)
            : L.T(
                  "Für „{0}“ ist kein Anbieter hinterlegt. Eingetragen wurden die üblichen Servernamen ({1}, {2}) – ",
                  domain, Text(InHostBox), settings.SmtpHost) +
              L.T("bitte prüfen Sie die Angaben, z. B. mit „Verbindung testen“.");
        if (settings.Note.Length > 0) text += Environment.NewLine + Environment.NewLine + settings.Note;

        var draft = GoogleDraft();
        if (GoogleAuth.IsGoogleAccount(draft) && GoogleAuth.IsConfigured(draft, Program.Settings))
            text += Environment.NewLine + Environment.NewLine +
                    L.T("Einfacher geht es ohne App-Passwort: Registerkarte „Google“ → „E-Mail (IMAP/SMTP) mit der Google-Anmeldung abrufen und senden“ einschalten und „Bei Google anmelden…“ wählen.");
        UpdateGoogleStatus(null);

        // With CalDAV/CardDAV switched on and no address entered yet, look for it as well.
        if (DavTab.IsVisible && DavBox.IsChecked == true && Text(DavUrlBox).Length == 0)
            await DetectDavAsync(DavUrlBox, DavStatus);

        await Dialogs.InfoAsync(this, L.T("Automatisch ermitteln"), text);
    }

    ///<summary>
    /// Exchange account: find the server through Autodiscover with the entered password,
    /// enter it as the incoming server and, while still empty, as the outgoing server.
    /// </summary>
    async System.Threading.Tasks.Task DetectMapiAsync(string email)
    {
        const int exchangeSmtpPort = 587;          // Exchange’s own outgoing server port
        // Autodiscover needs a login, so there is no attempt without a password.
        var password = IncomingPassword;
        if (password.Length == 0)
        {
            await WarnAsync(L.T(
                "Bitte zuerst das Kennwort eintragen – Autodiscover verlangt eine Anmeldung."),
                PasswordBox);
            return;
        }

        // The discovery works on a copy filled from the form, so the stored account stays
        // untouched; AutoDetectAsync has already returned when _account is null.
        var temp = Clone(_account!);
        ReadInto(temp);
        temp.EmailAddress = email;
        if (temp.UserName.Length == 0) temp.UserName = email;

        // Any discovery still running is cancelled first, since all discoveries share this source;
        // the 40 second timer cancels this one as well.
        _discoverCts?.Cancel();
        _discoverCts = new CancellationTokenSource(TimeSpan.FromSeconds(40));
        var cancel = _discoverCts.Token;

        AutoDetectButton.IsEnabled = false;
        Cursor = new(StandardCursorType.Wait);
        // Assigned only inside the try; the catch returns, so host is always set below.
        string host;
        try
        {
            // Off the UI thread.
            host = await Task.Run(() => MapiClient.DiscoverHostAsync(temp, password, cancel),
                                  cancel);
        }
        catch (Exception error)
        {
            // A timeout surfaces as OperationCanceledException from the timer token; other errors
            // show their innermost message.
            var text = error is OperationCanceledException
                ? L.T("keine Antwort (Zeitüberschreitung)") : error.GetBaseException().Message;
            await Dialogs.InfoAsync(this, L.T("Automatisch ermitteln"),
                L.T("Autodiscover hat keinen Server gefunden.") + Environment.NewLine +
                Environment.NewLine + text);
            return;
        }
        finally
        {
            // Restored on success and failure alike.
            Cursor = Avalonia.Input.Cursor.Default;
            AutoDetectButton.IsEnabled = true;
        }

        _loading = true;
        bool filledSmtp = false;
        try
        {
            InHostBox.Text = host;
            // A user name already entered is kept.
            if (Text(UserBox).Length == 0) UserBox.Text = email;
            // The sending server is the same host – pre-fill it while the field is empty.
            if (Text(OutHostBox).Length == 0)
            {
                // An outgoing server already entered is never overwritten.
                OutHostBox.Text = host;
                OutPortBox.Value = exchangeSmtpPort;
                OutSecurityBox.SelectedIndex = (int)ConnectionSecurity.StartTls;
                SmtpAuthBox.IsChecked = true;
                SmtpSameBox.IsChecked = true;
                filledSmtp = true;
            }
        }
        finally
        {
            _loading = false;
            UpdateSmtpEnabled();
        }

        var message = L.T("Gefunden: {0}", host);
        if (filledSmtp)
            message += Environment.NewLine + Environment.NewLine +
                       L.T("Als Postausgangsserver wurde {0} (Port 587, STARTTLS) eingetragen – bitte mit „Verbindung testen“ prüfen.", host);
        await Dialogs.InfoAsync(this, L.T("Automatisch ermitteln"), message);
    }

    /// <summary>
    /// Run a discovery with the generic 40 seconds timeout and disabled button, and hand
    /// back null on timeout or network errors.
    /// </summary>
    async Task<TResult?> DiscoverAsync<TResult>(Avalonia.Controls.Control button,
        Func<CancellationToken, Task<TResult?>> search) where TResult : class
    {
        _discoverCts?.Cancel();
        _discoverCts = new CancellationTokenSource(TimeSpan.FromSeconds(40));
        var cancel = _discoverCts.Token;

        button.IsEnabled = false;
        Cursor = new(StandardCursorType.Wait);
        // Only timeouts and HTTP failures become null; any other exception still reaches the
        // caller after the button and cursor are restored.
        try { return await search(cancel); }
        catch (Exception error) when (error is OperationCanceledException or HttpRequestException)
        {
            return null;
        }
        finally
        {
            Cursor = Avalonia.Input.Cursor.Default;
            button.IsEnabled = true;
        }
    }

    /// <summary>
    /// Discover CalDAV/CardDAV endpoints for the domain of the email address and the entered
    /// mail server, which may sit on another host than the mail domain. Fills the target
    /// field when a result is found, otherwise hints at the manual entry.
    /// </summary>
    async System.Threading.Tasks.Task DetectDavAsync(
        Avalonia.Controls.TextBox target, Avalonia.Controls.TextBlock? status)
    {
        var email = Text(EmailBox);
        if (!MailProviderDetector.DomainOf(email).Contains('.'))
        {
            await WarnAsync(L.T("Bitte zuerst die E-Mail-Adresse eintragen (Registerkarte „Allgemein“)."), EmailBox);
            return;
        }

        // The incoming server serves as a further hint, unless this is a DAV account
        // or the field holds a URL.
        var mailHost = Text(InHostBox);
        // A URL in the field is no host name and would mislead the search.
        if (IsDav || mailHost.Contains("://")) mailHost = string.Empty;

        if (status is not null)
        {
            status.Foreground = Muted;
            status.Text = L.T("Suche läuft …");
        }

        // The button that started the search is the one disabled during it.
        var found = await DiscoverAsync(IsDav ? AutoDetectButton : DavDetectButton,
            ct => ServerDiscovery.DiscoverDavAsync(email, mailHost, ct));
        if (found is not null)
        {
            target.Text = found.Url;
            var text = L.T("Gefunden: {0}", found.Url) +
                       Environment.NewLine + L.T("Quelle: {0}", found.Source);
            if (status is not null)
            {
                status.Foreground = Accent;
                status.Text = text;
            }
            else
                await Dialogs.InfoAsync(this, L.T("Automatisch ermitteln"), text);
            return;
        }

        const string manual =
            "Für diese Domain wurde kein CalDAV/CardDAV-Dienst gefunden. "+
            "Bitte die Adresse des Servers von Hand eintragen (z. B. https://server/SOGo/dav/).";

        if (status is not null)
        {
            status.Foreground = Danger;
            status.Text = L.T("Für diese Domain wurde kein CalDAV/CardDAV-Dienst gefunden. Bitte die Adresse des Servers von Hand eintragen (z. B. https://server/SOGo/dav/).");
        }
        else
            await Dialogs.InfoAsync(this, L.T("Automatisch ermitteln"), L.T(manual));
    }

    void UpdateDavEnabled()
    {
        var enabled = DavBox.IsChecked == true;
        DavUrlCaption.IsEnabled = DavUrlBox.IsEnabled = DavDetectButton.IsEnabled =
            DavStatus.IsEnabled = enabled;
        DavUrlCaption.Opacity = enabled ? 1 : 0.5;
    }
}
