using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelnoTix.MailClient.Winform.Controls;
using WelnoTix.ObjectExtensions;
using WelnoTix.Localization;
using WelnoTix.MongoDbFramework;
using WelnoTix.WinForm.Controls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace WelnoTix.MailClient;

public partial class NewMailForm : Form
{
    /// <summary>
    /// Zeigt den noch unbestätigten Vorschlag der Begrüßung.
    /// </summary>
    private void UpdateGreetingBar()
    {
        var greeting = PendingGreeting();
        tlpHeader.SuspendLayout();
        lblGreeting.Visible = greeting != null;
        flpGreeting.Visible = greeting != null;
        if (greeting != null)
        {
            var recipient = string.IsNullOrWhiteSpace(greeting.Contact.Name)
                ? greeting.Contact.Email
                : greeting.Contact.Name;
            lblGreetingText.Text = L.T("Vorschlag für {0}:  {1}", recipient, greeting.Greeting.Text);
            toolTips.SetToolTip(lblGreetingText, greeting.Greeting.Hint ?? string.Empty);
            lnkGreetingSave.Visible = GreetingSaver != null;
            lnkGreetingEdit.Visible = GreetingEditor != null;
        }
        lnkGreetingSave.TabStop = false;
        lnkGreetingEdit.TabStop = false;
        lnkGreetingReject.TabStop = false;
        tlpHeader.ResumeLayout(true);
    }

    /// <summary>Die Mailbasis – einmalig aus dem Dienstanbieter aufgelöst.</summary>
    private MailDbContext MailDb
    {
        get
        {
            // The flag is set before the lookup, so a failed or missing registration is tried only
            // once and then stays null for the life of the form.
            if (_mailDbResolved) return _mailDb;
            _mailDbResolved = true;
            try { _mailDb = _services?.GetService<MailDbContext>(); }
            catch (Exception ex) { _logger?.LogWarning(ex, L.T("MailClient-Datenbank konnte nicht aufgelöst werden")); }
            return _mailDb;
        }
    }
    /// <summary>Der Zwischenspeicher der Mailbasis; ist er nicht registriert, wird er
    /// aus der Mailbasis angelegt.</summary>
    private MailTemplateCache TemplateCache
    {
        get
        {
            if (_templateCacheResolved) return _templateCache;
            _templateCacheResolved = true;
            try { _templateCache = _services?.GetService<MailTemplateCache>(); }
            catch (Exception ex) { _logger?.LogWarning(ex, L.T("Vorlagen-Speicher konnte nicht aufgelöst werden")); }
            // Without a registered cache but with a mail database, a private cache is built over
            // that database; without either, every loader falls back to an empty list.
            if (_templateCache == null && MailDb != null)
                _templateCache = new MailTemplateCache(MailDb);
            return _templateCache;
        }
    }
    /// <summary>
    /// Startet das Laden der Vorlagen aus der Mailbasis; ohne Speicher eine leere Liste.
    /// </summary>
    private Task<List<MailTemplateInfo>> StartLoadingDatabaseTemplates()
        => TemplateCache?.GetTemplatesAsync()
           ?? Task.FromResult(new List<MailTemplateInfo>());
    /// <summary>Startet das Laden der Signaturen des Benutzers aus der Mailbasis;
    /// ohne Speicher eine leere Liste.</summary>
    private Task<List<UserMailSignature>> StartLoadingDatabaseSignatures()
        => TemplateCache?.GetSignaturesAsync(SignatureUserName)
           ?? Task.FromResult(new List<UserMailSignature>());

    private Task<List<UserMailSnippet>> StartLoadingDatabaseSnippets()
        => TemplateCache?.GetSnippetsAsync(SignatureUserName)
           ?? Task.FromResult(new List<UserMailSnippet>());

    private async Task<string> DatabaseDefaultSignatureAsync()
    {
        // Returns null as soon as the host provides its own signatures or no mail database exists,
        // so the database default only applies when the form manages signatures itself.
        if (SignatureProvider != null || MailDb == null) return null;
        Task<List<UserMailSignature>>       signatures = StartLoadingDatabaseSignatures();
        Task<UserMailSetting> setting = TemplateCache?.GetUserSettingAsync(SignatureUserName) ?? Task.FromResult<UserMailSetting>(null);
        Task loading = Task.WhenAll(signatures, setting);
        // Five seconds is the upper bound; on timeout or a faulted load no default signature is
        // used (null), and the loading tasks are left running, not cancelled.
        if (await Task.WhenAny(loading, Task.Delay(TimeSpan.FromSeconds(5))) != loading || !loading.IsCompletedSuccessfully)
            return null;
        return UserMailSetting.FindDefaultSignature(setting.Result, signatures.Result)?.Html;
    }

    /// <summary>Liest die Benutzereinstellungen und übernimmt daraus Absender und Grundschrift.</summary>
    private async Task ApplyUserSettingsAsync()
    {
        MailTemplateCache cache = TemplateCache;
        if (cache == null || MailDb == null) return;
        try
        {
            Task<UserMailSetting> loading = cache.GetUserSettingAsync(SignatureUserName);
            // A slow or failing settings read must not hold up the form: after five seconds or on
            // failure the form keeps its current sender and font.
            if (await Task.WhenAny(loading, Task.Delay(TimeSpan.FromSeconds(5))) != loading || !loading.IsCompletedSuccessfully) return;
            var setting = loading.Result;
            if (setting == null) return;
            // Ein vom aufrufenden Programm vorgegebener Absender bleibt maßgeblich; sonst greift der Absender der Einstellungen.
            if (!_fromSetByHost && !string.IsNullOrWhiteSpace(setting.FromEmail))
            {
                cmbFrom.Text = FormatContact(new EmailContact { Name = setting.FromName, Email = setting.FromEmail });
            }
            await ApplyBaseFontAsync(MailBaseFont.FromSetting(setting));
        }
        catch (Exception ex) { _logger?.LogWarning(ex, L.T("Benutzereinstellungen konnten nicht gelesen werden")); }
    }

    /// <summary>"Name &lt;adresse&gt;", wenn ein Anzeigename vorhanden ist.</summary>
    private static string FormatContact(EmailContact contact)
        => string.IsNullOrWhiteSpace(contact.Name)
            ? contact.Email
            : contact.Name + " <" + contact.Email + ">";

    /// <summary>Findet die Auswahl eines Eintrags nach der Adresse.</summary>
    private string FindSenderItem(string email)
        => cmbFrom.Items.Cast<object>()
            .Select(i => i.ToString() ?? string.Empty)
            .FirstOrDefault(i => string.Equals(
                RecipientBox.ParseAddresses(i).FirstOrDefault()?.Email,
                email, StringComparison.OrdinalIgnoreCase));

    /// <summary>Fügt einen Absender in die Auswahl ein, sofern er noch nicht enthalten ist.</summary>
    private void AddSenderItem(EmailContact contact)
    {
        if (string.IsNullOrWhiteSpace(contact.Email) || FindSenderItem(contact.Email) != null) return;
        cmbFrom.Items.Add(FormatContact(contact));
    }

    /// <summary>
    /// Wählt den Absender einer angewendeten Vorlage im Absenderfeld aus und trägt ihn
    /// bei Bedarf in die Auswahl ein.
    /// </summary>
    private void SelectTemplateSender(EmailContact from)
    {
        AddSenderItem(from);
        // Marked as chosen by the user so later automatic sender updates treat the template sender
        // as a deliberate choice.
        _fromChosenByUser = true;
        string item = FindSenderItem(from.Email) ?? FormatContact(from);
        // Assigning only on a real change avoids firing TextChanged for an identical value.
        if (!string.Equals(cmbFrom.Text, item, StringComparison.Ordinal)) cmbFrom.Text = item;
    }

    /// <summary>
    /// Füllt die Auswahl der Absender mit dem vorgegebenen Absender und den Absendern
    /// der Vorlagen.
    /// </summary>
    private async Task FillSenderListAsync()
    {
        // Runs only while the list is empty, so a second call never adds duplicates or reloads the
        // templates.
        if (cmbFrom.Items.Count > 0) return;

        // Die vorgegebene Absenderadresse des aufrufenden Programms steht ohne Datenbankzugriff sofort bereit.
        EmailContact initial = From;
        // The host sender is added only when it contains an '@', so a bare name or empty value
        // does not appear as a choice.
        if (!string.IsNullOrWhiteSpace(initial.Email) && initial.Email.Contains('@')) AddSenderItem(initial);

        List<MailTemplateInfo> templates;
        try
        {
            if (TemplateProvider != null) templates = TemplateProvider().ToList();
            else
            {
                // Die Absenderliste darf die Maske niemals blockieren.
                Task<List<MailTemplateInfo>> loading = StartLoadingDatabaseTemplates();
                // On timeout or failure the list keeps only the host sender; templates that load
                // later are not added.
                if (await Task.WhenAny(loading, Task.Delay(TimeSpan.FromSeconds(5))) != loading || !loading.IsCompletedSuccessfully) return;
                templates = loading.Result;
            }
        }
        catch (Exception ex) { _logger?.LogWarning(ex, L.T("Absender der Vorlagen konnten nicht gelesen werden")); return; }
        // The form may have been closed during the await; touching cmbFrom after disposal would
        // throw.
        if (IsDisposed) return;
        foreach (var from in templates.Select(t => t.From).Where(f => f != null)
            .OrderBy(f => FormatContact(f), StringComparer.CurrentCultureIgnoreCase))
            AddSenderItem(from);
    }

    /// <summary>
    /// Liefert die Empfängervorschläge zu einer Eingabe. Quellen sind die bisherigen
    /// Verwendungen aus der Datenbank und die Kontakte der aufrufenden Anwendung; deren
    /// Gruppen stehen vorn. Die übrigen Vorschläge sind nach Anzahl der Verwendungen,
    /// letzter Verwendung und Fundreihenfolge sortiert.
    /// </summary>
    private IEnumerable<EmailContact> SuggestRecipients(string query)
    {
        // Until the history load has finished successfully, suggestions come only from host
        // contacts; a faulted load behaves like an empty history.
        List<UserMailRecipient> history = _recipientHistory is { IsCompletedSuccessfully: true } loading
            ? loading.Result : new List<UserMailRecipient>();
        var found = new Dictionary<string, (EmailContact Contact, int Count, DateTime Last, int Order)>(StringComparer.OrdinalIgnoreCase);
        int order = 0;
        foreach (UserMailRecipient entry in history)
        {
            if (Matches(entry.Email, entry.Name, query))
                found[entry.Email] = (new EmailContact { Email = entry.Email, Name = entry.Name },
                    entry.UseCount, entry.LastUsed, order++);
        }
        var collected = new List<EmailContact>();
        if (_contactSuggestions != null)
        {
            IEnumerable<EmailContact> contacts;
            try { contacts = _contactSuggestions(query) ?? Enumerable.Empty<EmailContact>(); }
            catch (Exception ex) { _logger?.LogWarning(ex, L.T("Adressvorschläge der Anwendung konnten nicht gelesen werden")); contacts = Enumerable.Empty<EmailContact>(); }
            // Gruppen der Anwendung stehen vor den einzelnen Adressen.
            collected.AddRange(contacts.OfType<EmailContactGroup>());
            // Null entries and entries without an address are skipped; groups were taken above and
            // are not keyed by address.
            foreach (EmailContact contact in contacts.Where(c => c is not EmailContactGroup && c != null && !string.IsNullOrWhiteSpace(c.Email)))
            {
                // A host contact that is also in the history replaces name and details with the
                // host's version but keeps the history's count, last use and position, so it ranks
                // as before.
                if (found.TryGetValue(contact.Email, out var known))
                    found[contact.Email] = (contact, known.Count, known.Last, known.Order);
                else
                    found[contact.Email] = (contact, 0, DateTime.MinValue, order++);
            }
        }
        // Example: history a (3 uses), b (1 use), host-only c: groups first, then a, b, c.
        return collected.Concat(found.Values
            .OrderByDescending(x => x.Count).ThenByDescending(x => x.Last).ThenBy(x => x.Order)
            .Select(x => x.Contact)).ToList();
    }

    /// <summary>Prüft, ob Adresse oder Name die Eingabe enthalten.</summary>
    private static bool Matches(string email, string name, string query)
        => email.Contains(query, StringComparison.CurrentCultureIgnoreCase)
           || (!string.IsNullOrEmpty(name) && name.Contains(query, StringComparison.CurrentCultureIgnoreCase));

    /// <summary>
    /// Benachrichtigt die registrierten Versand-Handler über die gesendete Nachricht.
    /// </summary>
    private async Task NotifySentHandlersAsync(EmailMessage message)
    {
        List<IMailSentHandler> handlers;
        // A failure while resolving handlers is logged and the handlers are skipped; the message
        // is already sent at this point.
        try { handlers = _services?.GetServices<IMailSentHandler>().ToList() ?? new List<IMailSentHandler>(); }
        catch (Exception ex) { _logger?.LogWarning(ex, L.T("Versand-Handler konnten nicht aufgelöst werden")); return; }
        if (handlers.Count == 0) return;
        // Database and template id are captured on the UI thread before the work moves to the
        // thread pool.
        MailDbContext mailDb = MailDb;
        string templateId = message.TemplateId;
        try
        {
            await Task.Run(async () =>
            {
                // Die Vorlage wird passend zur Nachricht geholt; fehlt sie, reicht die Nachricht allein.
                MailTemplate template = null;
                if (mailDb != null && !string.IsNullOrWhiteSpace(templateId))
                    template = mailDb.MailTemplates.Find(t => t.Id == templateId, true).FirstOrDefault();
                // Handlers run one after another; the first exception stops the remaining ones and
                // leads to the warning below.
                foreach (IMailSentHandler handler in handlers)
                    await handler.MailSentAsync(message, template, default);
            });
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, L.T("Nachbearbeitung nach dem Versand fehlgeschlagen"));
            MessageBox.Show(this, L.T("Die Nachricht wurde gesendet, die Einträge danach (z. B. History/Todo im CRM) aber nicht angelegt:{0}{1}", Environment.NewLine, ErrorText(ex)),
                L.T("Senden"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// Merkt die Empfänger der gesendeten Nachricht im Hintergrund für künftige Vorschläge.
    /// </summary>
    private void RegisterRecipientUse(EmailMessage message)
    {
        MailDbContext mailDb = MailDb;
        if (!RememberRecipients || mailDb == null) return;
        string userName = SignatureUserName;
        // Die Werte werden vor dem Start gelesen, da die Maske danach geschlossen werden kann.
        MailTemplateCache cache = TemplateCache;
        ILogger<NewMailForm> logger = _logger;
        // Recipients from To, Cc and Bcc are merged, blanks dropped and duplicates removed by
        // trimmed address ignoring case, keeping the first occurrence with its name.
        List<EmailContact> recipients = ((message.To ?? new List<EmailContact>()).Concat(message.Cc ?? new List<EmailContact>()).Concat(message.Bcc ?? new List<EmailContact>()))
            .Where(c => c != null && !string.IsNullOrWhiteSpace(c.Email))
            .GroupBy(c => c.Email.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First()).ToList();
        // Fire-and-forget: the form does not wait, and errors are only logged because no window
        // may remain to show them.
        Task.Run(() =>
        {
            try
            {
                foreach (EmailContact recipient in recipients)
                    mailDb.UserMailRecipients.RegisterUse(userName, recipient.Email, recipient.Name);
                // The recipient cache is invalidated after all writes so the next suggestions read
                // the updated counts.
                cache?.InvalidateRecipients(userName);
            }
            catch (Exception ex) { logger?.LogWarning(ex, L.T("Verwendete Empfänger konnten nicht gespeichert werden")); }
        });
    }

    /// <summary>
    /// Hängt den Befehl zum Verwalten an ein Kontextmenü an – nur wenn eine Mailbasis vorhanden ist.
    /// </summary>
    private void AppendManageItem(ContextMenuStrip menu, ToolStripSeparator separator, ToolStripMenuItem item)
    {
        if (MailDb == null) return;
        menu.Items.Add(separator);
        menu.Items.Add(item);
    }

    private void miManageTemplates_Click(object sender, EventArgs e)
    {
        if (TemplateManager != null) { TemplateManager(this); return; }
        MailDbContext mailDb = MailDb;
        if (mailDb == null) return;
        using (var dialog = new MailTemplatesForm(mailDb)) dialog.ShowDialog(this);
        // Invalidated even when the dialog was cancelled, since the dialog may already have saved
        // changes.
        TemplateCache?.InvalidateTemplates();
    }

    private async void miManageSignatures_Click(object sender, EventArgs e)
    {
        if (SignatureManager != null)
        {
            try { await SignatureManager(this); }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, L.T("Signaturverwaltung fehlgeschlagen"));
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return;
        }
        MailDbContext mailDb = MailDb;
        if (mailDb == null) return;
        using (var dialog = new SignaturesDialog(mailDb, SignatureUserName))
        { if (dialog.ShowDialog(this) != DialogResult.OK) return; }
        TemplateCache?.InvalidateSignatures(SignatureUserName);
        TemplateCache?.InvalidateUserSetting(SignatureUserName);
        // A default signature passed in by the host always takes precedence over the database one.
        if (DefaultSignatureHtml == null) _defaultSignature = await DatabaseDefaultSignatureAsync();
    }

    /// <summary>
    /// Setzt den Text einer Vorlage, ergänzt um die Standardsignatur, sofern sie bereits
    /// eingefügt war, und ersetzt nach dem Anzeigen der Maske die Variablen.
    /// </summary>
    private async Task SetTemplateBodyAsync(string html)
    {
        // The default signature is appended again only if it was already inserted, so swapping
        // templates keeps it without adding it when it was not wanted.
        await SetBodyCoreAsync(_defaultSignatureApplied ? AppendDefaultSignature(html) : html);
        // Before the form is shown the variables are not resolved here, because a dialog for
        // missing values needs a visible owner.
        if (_shown.Task.IsCompleted) await ResolveVariablesAsync();
    }

    /// <summary>
    /// Ersetzt die Variablen in Betreff und Nachrichtentext und fragt fehlende Werte bei Bedarf ab.
    /// </summary>
    private async Task ResolveVariablesAsync()
    {
        try
        {
            string originalSubject = txtSubject.Text;
            string originalBody = editor.PlainTextMode ? editor.PlainText : await editor.GetHtmlAsync();
            // Text without placeholders is left untouched, so the editor content is not rewritten
            // needlessly.
            if (!originalSubject.HasVariables() && !originalBody.HasVariables()) return;
            string subject = ApplyVariables(originalSubject);
            string body = ApplyVariables(originalBody);
            if (AskForMissingVariables)
            {
                // Missing values are searched after the first replacement, so the dialog asks only
                // for placeholders that are still open.
                List<string> missing = FindMissingVariables(subject, body, out var blocks);
                if (missing.Count > 0 || blocks.Count > 0)
                {
                    using var missingDialog = new MissingVariablesDialog(missing, blocks);
                    if (missingDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        MergeVariables(missingDialog.Variables, missingDialog.RepeatedVariables);
                        // Replacement runs on the already partly replaced text; values that were
                        // replaced before stay as they are.
                        subject = ApplyVariables(subject);
                        body = ApplyVariables(body);
                    }
                }
            }
            // Writing back only changed text keeps the cursor and undo history when nothing was
            // replaced.
            if (subject != originalSubject) txtSubject.Text = subject;
            if (body != originalBody)
            {
                if (editor.PlainTextMode) editor.PlainText = body;
                else await editor.SetHtmlAsync(body);
            }
        }
        catch (Exception ex) { _logger?.LogWarning(ex, L.T("Variablen konnten nicht ersetzt werden")); }
    }

    /// <summary>
    /// Ersetzt die bekannten Variablen in einem Text.
    /// </summary>
    private string ApplyVariables(string text)
        => string.IsNullOrEmpty(text) ? text : text.ReplaceVariables(Variables, RepeatedVariables);

    /// <summary>
    /// Übernimmt Variablen in die bekannten Werte; ein gleichnamiger vorhandener Eintrag wird ersetzt.
    /// </summary>
    private void MergeVariables(IEnumerable<Variable> variables, IEnumerable<RepeatedVariable> repeatedVariables)
    {
        Variables ??= new();
        RepeatedVariables ??= new();
        foreach (Variable variable in variables)
        {
            // Names are compared case-sensitively; the newly entered value wins over an older one
            // with the same name.
            Variables.RemoveAll(v => v.Name == variable.Name);
            Variables.Add(variable);
        }
        foreach (RepeatedVariable block in repeatedVariables)
        {
            RepeatedVariables.RemoveAll(r => r.Name == block.Name);
            RepeatedVariables.Add(block);
        }
    }

    /// <summary>
    /// Sucht die noch nicht ersetzten Variablen und Wiederholungsblöcke in Betreff und Nachrichtentext.
    /// </summary>
    private List<string> FindMissingVariables(string subject, string body, out List<RepeatedVariable> blocks)
    {
        var missing = new List<string>();
        blocks = new List<RepeatedVariable>();
        // Subject and body are scanned in that order; a name found in both is listed only once.
        foreach (var text in new[] { subject, body })
        {
            if (string.IsNullOrEmpty(text) || !text.HasVariables()) continue;
            try
            {
                foreach (RepeatedVariable block in text.GetRepeatedVariables())
                    if (!blocks.Any(b => b.Name == block.Name)) blocks.Add(block);
                foreach (Variable variable in text.GetVariables())
                    if (!string.IsNullOrWhiteSpace(variable.Name) && !missing.Contains(variable.Name)) missing.Add(variable.Name);
            }
            catch (Exception ex)
            {
                // A text that cannot be parsed is skipped, and the dialog shows whatever was found
                // in the other text.
                _logger?.LogDebug(ex, L.T("Variablen konnten nicht vollständig gelesen werden"));
            }
        }
        return missing;
    }
}
