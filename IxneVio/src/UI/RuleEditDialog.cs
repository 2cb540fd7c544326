/*
 * Edits one MailRule in a modal form. Load copies the rule into the controls while _loading holds
 * back the auto-tick handlers, then awaits the store for accounts, categories, external commands
 * and the move folder's path, and fills the combo boxes. While the user works, text and selection
 * handlers tick the checkbox that belongs to each field. OK checks the conditions and actions in a
 * fixed order and stops at the first problem with a warning. Only when every check passes does it
 * write all values back onto the same MailRule object and set DialogResult. A non-empty
 * ServerAccountId locks the account and turns off local-only actions.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Dialog zum Anlegen oder Bearbeiten einer Filterregel ("Regeln und Benachrichtigungen verwalten").</summary>
public class RuleEditDialog : Form
{
    /// <summary>
    /// The rule is edited in place: btnOk_Click writes straight into this object, so the caller
    /// reads the result from its own reference after DialogResult.OK. It is null only for the
    /// designer constructor, and then Load and OK return at once.
    /// </summary>
    private readonly MailRule? _rule;
    /// <summary>
    /// Set together with _rule by the two-argument constructor. FolderPathAsync and btnOk_Click use
    /// it with the null-forgiving operator on that basis.
    /// </summary>
    private readonly ProfileSession? _session;
    /// <summary>
    /// The move target's ID, kept apart from txtMoveFolder, which shows only a readable path. It
    /// can stay non-empty while chkMove is unticked; btnOk_Click stores it only when the box is
    /// ticked.
    /// </summary>
    private string _moveFolderId = string.Empty;
    /// <summary>
    /// The three suggestion fields are read only in RuleEditDialog_Load, so SuggestConditions has
    /// to be called before the dialog is shown.
    /// </summary>
    private string _suggestedFrom = string.Empty;
    private string _suggestedSubject = string.Empty;
    private string _suggestedTo = string.Empty;
    /// <summary>
    /// True from the start of filling in Load until its finally block; every auto-tick handler
    /// returns early while it is set.
    /// </summary>
    private bool _loading;

    /// <summary>Konto-ID, falls die Regel für ein Konto angelegt wird, zu dem der Benutzer nur eine Serverregel anlegen darf.</summary>
    public string ServerAccountId { get; set; } = string.Empty;

    /// <summary>Liegt die Regel auf dem Server des Kontos?</summary>
    bool ServerMode => ServerAccountId.Length > 0;

    /// <summary>Öffnet den Dialog zur Ansicht im Designer.</summary>
    public RuleEditDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <summary>Erstellt den Dialog für eine Regel.</summary>
    public RuleEditDialog(MailRule rule, ProfileSession session)
        : this()
    {
        // Chaining to this() means all controls exist before the rule and session are stored.
        _rule = rule;
        _session = session;
    }

    /// <summary>Übernimmt Bedingungen aus einer vorhandenen Nachricht (Schnellregel): Absender, Empfänger, Betreff.</summary>
    public void SuggestConditions(string from, string subject, string to = "")
    {
        _suggestedFrom = from;
        _suggestedSubject = subject;
        _suggestedTo = to;
    }

    private async void RuleEditDialog_Load(object? sender, EventArgs e)
    {
        // A dialog built with the designer constructor has nothing to load and keeps its empty
        // controls.
        if (_rule is null || _session is null) return;
        var rule = _rule;
        // While this flag is set, the TextChanged and SelectedIndexChanged handlers do not tick
        // checkboxes, so filling the controls from the rule leaves the stored options as they
        // were.
        _loading = true;

        Text = rule.Name.Length == 0 ? L.T("Neue Regel") : L.T("Regel – ") + rule.Name;

        txtName.Text = rule.Name;
        chkSharedMailboxes.Checked = rule.IncludeSharedMailboxes;
        txtFrom.Text = rule.FromContains;
        // Each condition box is ticked exactly when its stored text is non-empty. This mirrors
        // btnOk_Click, which saves an unticked condition as empty text.
        chkFrom.Checked = rule.FromContains.Length > 0;
        txtTo.Text = rule.ToContains;
        chkTo.Checked = rule.ToContains.Length > 0;
        txtSubject.Text = rule.SubjectContains;
        chkSubject.Checked = rule.SubjectContains.Length > 0;
        // Suggestions fill only the fields the rule leaves empty, and they go in after the
        // checkboxes are set. A quick rule therefore pre-fills the text without activating the
        // condition; the user still ticks it.
        if (txtFrom.Text.Length == 0) txtFrom.Text = _suggestedFrom;
        if (txtTo.Text.Length == 0) txtTo.Text = _suggestedTo;
        if (txtSubject.Text.Length == 0) txtSubject.Text = _suggestedSubject;
        txtBody.Text = rule.BodyContains;
        chkBody.Checked = rule.BodyContains.Length > 0;
        chkAttachments.Checked = rule.OnlyWithAttachments;
        chkHighImportance.Checked = rule.OnlyHighImportance;
        chkAllMessages.Checked = rule.AllMessages;
        // This is called directly because CheckedChanged only fires when the value actually
        // changes. An unchecked "all messages" would otherwise never disable or enable the
        // condition controls.
        UpdateConditionControls();

        chkMarkRead.Checked = rule.MarkAsRead;
        chkFlag.Checked = rule.Flag;
        txtForward.Text = rule.ForwardTo;
        chkForward.Checked = rule.ForwardTo.Length > 0;
        txtSavePattern.Text = rule.SaveAttachmentsPattern;
        txtSavePath.Text = rule.SaveAttachmentsPath;
        chkSaveAttachments.Checked = rule.SaveAttachmentsPath.Length > 0;
        txtSound.Text = rule.PlaySoundFile;
        chkSound.Checked = rule.PlaySoundFile.Length > 0;
        chkDelete.Checked = rule.Delete;
        chkStop.Checked = rule.StopProcessing;

        // Only the ID is taken here. The readable path needs a store lookup and is filled inside
        // the try block below.
        _moveFolderId = rule.MoveToFolderId;
        chkMove.Checked = _moveFolderId.Length > 0;
        ActiveControl = txtName;

        try
        {
            // Imported accounts are not offered as rule targets.
            var accounts = (await _session.Accounts.GetAllAsync()).Where(a => a.Kind != AccountKind.Local).OrderBy(a => a.SortOrder).ToList();
            var categories = (await _session.Items.GetCategoriesAsync()).Select(c => c.Name).ToList();
            var commands = await ExternalCommands.LoadAsync(_session.Store);
            // The path is looked up only when the rule has a move target. A failing lookup falls
            // through to the catch block like any other load error.
            string path = _moveFolderId.Length > 0 ? await FolderPathAsync(_moveFolderId) : string.Empty;
            // Several awaits have run since the dialog opened. If it was closed meanwhile,
            // touching its controls would hit disposed objects.
            if (IsDisposed) return;

            // The empty ID stands for "all accounts" and is what an unrestricted rule stores in
            // AccountId.
            cboAccount.Items.Add(new ComboEntry<string>(L.T("Alle Konten"), string.Empty));
            // Each entry pairs the display name with the account ID. DialogHelper.SelectValue and
            // SelectedValue work on that ID.
            foreach (var account in accounts)
                cboAccount.Items.Add(new ComboEntry<string>(account.DisplayName, account.Id));
            // The rule may point to an account that no longer exists. The ID gets its own entry so
            // that the selection, and with it the stored value, survives a save.
            if (rule.AccountId.Length > 0 && accounts.All(a => a.Id != rule.AccountId))
                cboAccount.Items.Add(new ComboEntry<string>(L.T("(entferntes Konto)"), rule.AccountId));
            // A server rule is always tied to ServerAccountId, whatever account the rule held
            // before.
            DialogHelper.SelectValue(cboAccount, ServerMode ? ServerAccountId : rule.AccountId);
            // ApplyServerMode runs after the selection, so the account box is disabled while it
            // already shows the server account.
            if (ServerMode)
                ApplyServerMode();

            if (rule.AssignCategory.Length > 0 && !categories.Contains(rule.AssignCategory))
                categories.Add(rule.AssignCategory);      // evtl. inzwischen entfernt - vorhandenen Wert erhalten
            // Categories are added as plain strings, so btnOk_Click can read SelectedItem back
            // with "as string".
            cboCategory.Items.AddRange(categories.Cast<object>().ToArray());
            // A null selection leaves the box empty. Any SelectedIndexChanged raised here is
            // ignored because _loading is still set.
            cboCategory.SelectedItem = rule.AssignCategory.Length > 0 ? rule.AssignCategory : null;
            chkCategory.Checked = rule.AssignCategory.Length > 0;

            txtMoveFolder.Text = path;

            // Disabled commands stay in the list and can still be chosen; only their text marks
            // them as switched off.
            foreach (var cmd in commands)
                cboCommand.Items.Add(new ComboEntry<string>(cmd.Enabled ? cmd.Name : L.T("{0} (ausgeschaltet)", cmd.Name), cmd.Id));
            // As with accounts, a deleted command keeps its ID through a placeholder entry.
            if (rule.RunCommandId.Length > 0 && commands.All(c => c.Id != rule.RunCommandId))
                cboCommand.Items.Add(new ComboEntry<string>(L.T("(Befehl entfernt)"), rule.RunCommandId));
            // Without a stored command nothing is selected, so the box stays empty instead of
            // showing the first command.
            if (rule.RunCommandId.Length > 0)
                DialogHelper.SelectValue(cboCommand, rule.RunCommandId);
            chkRunCommand.Checked = rule.RunCommandId.Length > 0;
            // With no commands at all, the action cannot be chosen, and the OK check for a missing
            // command is never reached.
            if (cboCommand.Items.Count == 0)
                chkRunCommand.Enabled = cboCommand.Enabled = false;
        }
        catch (Exception ex)
        {
            // On any load error the dialog stays open with the controls filled up to the failing
            // step, and _loading is still reset by finally.
            Program.ShowError(L.T("Regel laden"), ex);
        }
        finally { _loading = false; }
    }

    /// <summary>Blendet die Aktionen aus, die nur lokale Regeln ausführen können, und macht das im Dialog deutlich.</summary>
    void ApplyServerMode()
    {
        cboAccount.Enabled = chkSharedMailboxes.Enabled = false;           // die Regel gilt fest für dieses Konto
        chkSharedMailboxes.Checked = false;
        // Disabling alone would leave stored values in effect, which is why the next line also
        // unticks the checkboxes among these controls.
        foreach (var box in new Control[] { chkFlag, chkSaveAttachments, txtSavePattern, lblSavePath, txtSavePath, btnBrowseSavePath, chkSound, txtSound, btnBrowseSound, btnPlaySound, chkRunCommand, cboCommand })
            box.Enabled = false;                                            // braucht die laufende IxneVio-Instanz
        // Unchecking matters as well as disabling: a rule loaded with these actions would
        // otherwise keep them while the user could no longer change them.
        chkFlag.Checked = chkSaveAttachments.Checked = chkSound.Checked = chkRunCommand.Checked = false;
        // This replaces the general hint set in InitializeComponent, so only server rules show
        // this text.
        lblHint.Text = L.T("Serverregel: Sie läuft auf dem Server von Microsoft 365, auch wenn IxneVio nicht geöffnet ist. Nachverfolgung, Anlagen speichern, Ton und externe Befehle gibt es nur bei lokalen Regeln.");
    }

    /// <summary>
    /// Builds a readable path "Account › Parent › Folder" from the parent chain. For example, Inbox
    /// under account "Work" with subfolder "Invoices" gives "Work › Inbox › Invoices".
    /// </summary>
    private async System.Threading.Tasks.Task<string> FolderPathAsync(string folderId)
    {
        IMailStore store = _session!.Store;
        var folder = await store.GetAsync<FolderItem>(Collections.Folders, folderId);
        // A move target deleted since the rule was saved gives marker text instead of an
        // exception, so Load can still finish.
        if (folder is null) return L.T("(Ordner nicht mehr vorhanden)");
        // Only the folders of the target's own account are loaded. A ParentId pointing into
        // another account is therefore treated as missing.
        var folders = (await store.GetFoldersAsync(folder.AccountId)).ToDictionary(f => f.Id);
        var parts = new System.Collections.Generic.List<string>();
        FolderItem? current = folder;
        // At most 20 levels are walked. This also ends the loop if ParentId links ever form a
        // cycle.
        while (current is not null && parts.Count < 20)
        {
            // The walk starts at the target and climbs upward, so each name is inserted at the
            // front. Invoices, then Inbox, gives [Inbox, Invoices].
            parts.Insert(0, current.Name);
            // A parent missing from this account's folders ends the walk, so the path then starts
            // at the last folder that was found.
            current = current.ParentId is not null && folders.TryGetValue(current.ParentId, out var parent) ? parent : null;
        }
        // The account name goes in front only if the account still exists; otherwise the path
        // starts at the topmost folder found.
        var account = await store.GetAsync<MailAccount>(Collections.Accounts, folder.AccountId);
        if (account is not null) parts.Insert(0, account.DisplayName);
        return string.Join(" › ", parts);
    }

    /// <summary>Wird ein Bedingungsfeld ausgefüllt, wird die zugehörige Option automatisch aktiviert.</summary>
    private void conditionText_TextChanged(object? sender, EventArgs e)
    {
        if (_loading) return;
        if (sender is TextBox box)
        {
            // One handler serves all four condition boxes and finds the matching checkbox by
            // reference. Any other sender maps to null and changes nothing.
            var check = ReferenceEquals(box, txtFrom) ? chkFrom
                : ReferenceEquals(box, txtTo) ? chkTo
                : ReferenceEquals(box, txtSubject) ? chkSubject
                : ReferenceEquals(box, txtBody) ? chkBody : null;
            // A field holding only whitespace unticks its condition, matching the trimmed text
            // that is saved.
            if (check is not null) check.Checked = box.Text.Trim().Length > 0;
        }
    }

    private void chkAllMessages_CheckedChanged(object? sender, EventArgs e) => UpdateConditionControls();

    /// <summary>
    /// Disabling keeps the texts and ticks; btnOk_Click ignores them when "all messages" is set.
    /// </summary>
    private void UpdateConditionControls()
    {
        bool enabled = chkAllMessages.Checked == false;
        foreach (var control in new Control[] { chkFrom, txtFrom, chkTo, txtTo, chkSubject, txtSubject, chkBody, txtBody, chkAttachments, chkHighImportance })
            control.Enabled = enabled;
    }

    /// <summary>Wird eine Kategorie gewählt, wird die zugehörige Option automatisch aktiviert.</summary>
    private void cboCategory_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // SelectedIndex is -1 when the selection is cleared; only a real choice ticks the option.
        if (!_loading && cboCategory.SelectedIndex >= 0)
            chkCategory.Checked = true;
    }

    /// <summary>Wird eine Adresse eingetragen, wird die zugehörige Option automatisch aktiviert.</summary>
    private void txtForward_TextChanged(object? sender, EventArgs e)
    {
        // Clearing the address field unticks forwarding again, so the box follows the text in both
        // directions.
        if (!_loading) chkForward.Checked = txtForward.Text.Trim().Length > 0;
    }

    /// <summary>Wird ein Ziel oder Muster eingetragen, werden Anlagen automatisch speichern aktiviert.</summary>
    private void saveAttachments_TextChanged(object? sender, EventArgs e)
    {
        // Either field having text ticks the action; both must be empty to untick it.
        if (!_loading) chkSaveAttachments.Checked = txtSavePattern.Text.Trim().Length > 0 || txtSavePath.Text.Trim().Length > 0;
    }

    private void btnBrowseSavePath_Click(object? sender, EventArgs e)
    {
        using var dialog = new FolderBrowserDialog { Description = L.T("Ordner für die Anlagen wählen"), UseDescriptionForTitle = true };
        // Expanding lets a stored value such as %USERPROFILE%\Belege open in the real folder,
        // while the text box keeps the unexpanded form.
        var current = Environment.ExpandEnvironmentVariables(txtSavePath.Text.Trim());
        // The browser starts in the current folder only if it exists after expanding environment
        // variables.
        if (current.Length > 0 && Directory.Exists(current)) dialog.SelectedPath = current;
        // Writing the chosen path raises saveAttachments_TextChanged, which ticks
        // chkSaveAttachments.
        if (dialog.ShowDialog(this) == DialogResult.OK) txtSavePath.Text = dialog.SelectedPath;
    }

    private void cboCommand_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // Choosing a command ticks the action. Clearing the selection (index -1) does not untick
        // it.
        if (!_loading && cboCommand.SelectedIndex >= 0) chkRunCommand.Checked = true;
    }

    private void txtSound_TextChanged(object? sender, EventArgs e)
    {
        // As with forwarding, whitespace-only text counts as empty and unticks the sound action.
        if (!_loading) chkSound.Checked = txtSound.Text.Trim().Length > 0;
    }

    private void btnBrowseSound_Click(object? sender, EventArgs e)
    {
        // The filter offers only .wav files, the same extension btnOk_Click later requires.
        using var dialog = new OpenFileDialog { Title = L.T("Ton für die Regel wählen"), Filter = "WAV|*.wav" };
        var current = Environment.ExpandEnvironmentVariables(txtSound.Text.Trim());
        // File.Exists guarantees a file path here, so GetDirectoryName returns a directory.
        dialog.InitialDirectory = current.Length > 0 && File.Exists(current) ? Path.GetDirectoryName(current)! : NewMailSound.WindowsMediaFolder;
        if (dialog.ShowDialog(this) == DialogResult.OK)
        {
            // The new text raises txtSound_TextChanged and so ticks chkSound; the preview that
            // follows does not check its result.
            txtSound.Text = dialog.FileName;
            NewMailSound.TryPlay(dialog.FileName);
        }
    }

    private void btnPlaySound_Click(object? sender, EventArgs e)
    {
        var file = Environment.ExpandEnvironmentVariables(txtSound.Text.Trim());
        // With no file entered, Play acts like Browse.
        if (file.Length == 0) { btnBrowseSound_Click(sender, e); return; }
        // File.Exists is checked first, so TryPlay runs only for existing files; a false result
        // from TryPlay gives the same warning.
        if (!File.Exists(file) || !NewMailSound.TryPlay(file))
            DialogHelper.Warn(this, L.T("Die Tondatei „{0}“ lässt sich nicht abspielen. Bitte eine WAV-Datei wählen.", file), txtSound);
    }

    private async void btnPickFolder_Click(object? sender, EventArgs e)
    {
        if (_session is null) return;
        // The picker returns null when cancelled, and then nothing changes.
        var folder = FolderPickerDialog.Pick(this, _session, FolderKind.Mail, L.T("Zielordner für die Regel"));
        if (folder is null) return;
        // The ID and the tick are set before the awaited path lookup, so the choice counts even if
        // that lookup fails.
        _moveFolderId = folder.Id;
        chkMove.Checked = true;
        // The path lookup can fail; the folder name alone is then shown and the chosen ID is still
        // kept.
        try { txtMoveFolder.Text = await FolderPathAsync(folder.Id); }
        catch (Exception) { txtMoveFolder.Text = folder.Name; }
    }

    /// <summary>
    /// The checks run in order: condition texts, at least one condition, move target, server move
    /// account, category, forward addresses, attachment path, sound file, command, at least one
    /// action. The first failure warns, focuses the field and returns.
    /// </summary>
    private async void btnOk_Click(object? sender, EventArgs e)
    {
        if (_rule is null) return;
        // The flag is read once so that every check and stored value below sees the same state.
        var all = chkAllMessages.Checked;

        // Unchecked conditions, or every condition when "all messages" is set, save as empty text.
        // Text left in a box therefore never becomes an active condition.
        string Cond(CheckBox check, TextBox box) => all || !check.Checked ? string.Empty : box.Text.Trim();

        // Hakchen-Feld ist aktiv, der Text fehlt => Hinweis, ohne den Dialog zu schließen.
        foreach (var (check, box) in new[] { (chkFrom, txtFrom), (chkTo, txtTo), (chkSubject, txtSubject), (chkBody, txtBody) })
            if (!all && check.Checked && box.Text.Trim().Length == 0)
            {
                // The checkbox caption is reused as the field name. "&Absender enthält:" becomes
                // "Absender enthält" once the mnemonic ampersand and the trailing colon are
                // removed.
                DialogHelper.Warn(this, L.T("Bitte einen Text für „{0}“ eingeben.", check.Text.Replace("&", string.Empty).TrimEnd(':')), box);
                // Returning without setting DialogResult keeps the dialog open with the focus on
                // the empty box.
                return;
            }
        // Whitespace-only text cannot reach this line with its box ticked, because the loop above
        // stops on it.
        string from = Cond(chkFrom, txtFrom), to = Cond(chkTo, txtTo), subject = Cond(chkSubject, txtSubject), body = Cond(chkBody, txtBody);
        // Only empty condition texts and unticked flags fail here. "All messages" counts as a
        // condition on its own.
        if (!all && from.Length == 0 && to.Length == 0 && subject.Length == 0 && body.Length == 0
                     && chkAttachments.Checked == false && chkHighImportance.Checked == false)
        {
            DialogHelper.Warn(this, L.T("Bitte mindestens eine Bedingung auswählen (oder „Alle Nachrichten“)."), chkAllMessages);
            return;
        }
        // This catches a ticked move action when no folder was ever picked, since chkMove can be
        // ticked by hand.
        if (chkMove.Checked && _moveFolderId.Length == 0)
        { DialogHelper.Warn(this, L.T("Bitte den Zielordner auswählen."), btnPickFolder); return; }
        if (ServerMode && chkMove.Checked)
        {
            // Only a server rule must keep the move inside its own account. A folder that can no
            // longer be found passes this check.
            var target = await _session!.Store.GetAsync<FolderItem>(Collections.Folders, _moveFolderId);
            // The lookup awaits the store, so OK remains clickable during it and the handler can
            // run a second time.
            if (target is not null && target.AccountId != ServerAccountId)
            { DialogHelper.Warn(this, L.T("Eine Serverregel kann nur in Ordner desselben Kontos verschieben."), btnPickFolder); return; }
        }
        // The category box holds plain strings, so "as string" yields the name, or empty when
        // nothing is selected.
        string category = chkCategory.Checked ? cboCategory.SelectedItem as string ?? string.Empty : string.Empty;
        if (chkCategory.Checked && category.Length == 0)
        { DialogHelper.Warn(this, L.T("Bitte die Kategorie auswählen."), cboCategory); return; }

        string forward = string.Empty;
        if (chkForward.Checked)
        {
            var addresses = txtForward.Text.Split([';', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (addresses.Length == 0 || addresses.Any(a => a.Contains('@') == false || a.Contains(' ')))
            {
                DialogHelper.Warn(this, L.T("Bitte gültige E-Mail-Adressen für „Weiterleiten an“ eingeben (mehrere mit Semikolon trennen)."), txtForward);
                return;
            }
            forward = string.Join("; ", addresses);
        }

        string savePattern = string.Empty, savePath = string.Empty;
        if (chkSaveAttachments.Checked)
        {
            // The path is trimmed but stays unexpanded in the rule; only the check below uses the
            // expanded form.
            savePath = txtSavePath.Text.Trim();
            if (savePath.Length == 0)
            { DialogHelper.Warn(this, L.T("Bitte den Zielordner für die Anlagen eingeben."), txtSavePath); return; }
            // The check runs on the expanded path, but the text is saved unexpanded, so a path
            // such as %USERPROFILE%\Belege stays in that form in the rule.
            if (Path.IsPathFullyQualified(Environment.ExpandEnvironmentVariables(savePath)) == false)
            { DialogHelper.Warn(this, L.T("Bitte einen vollständigen Pfad für die Anlagen eingeben (z. B. C:\\Belege oder \\\\Server\\Freigabe)."), txtSavePath); return; }
            // Patterns are normalised to a space-separated list. Empty text stays empty, which the
            // field's hint describes as "all attachments".
            savePattern = string.Join(" ", RuleEngine.SplitPatterns(txtSavePattern.Text));
        }

        // The sound file is stored unexpanded as well; existence and the .wav extension are
        // checked on the expanded path.
        string soundFile = chkSound.Checked ? txtSound.Text.Trim() : string.Empty;
        if (chkSound.Checked)
        {
            var expanded = Environment.ExpandEnvironmentVariables(soundFile);
            if (soundFile.Length == 0 || File.Exists(expanded) == false
                || string.Equals(Path.GetExtension(expanded), ".wav", StringComparison.OrdinalIgnoreCase) == false)
            { DialogHelper.Warn(this, L.T("Bitte eine vorhandene Tondatei (.wav) für „Ton abspielen“ wählen."), txtSound); return; }
        }
        // The command ID comes from the selected entry's value, so a "(Befehl entfernt)"
        // placeholder passes and keeps its old ID.
        string commandId = chkRunCommand.Checked ? DialogHelper.SelectedValue<string>(cboCommand) ?? string.Empty : string.Empty;
        if (chkRunCommand.Checked && commandId.Length == 0)
        { DialogHelper.Warn(this, L.T("Bitte den externen Befehl auswählen."), cboCommand); return; }

        // An unticked move action saves an empty target even when _moveFolderId still holds an
        // earlier choice.
        string moveId = chkMove.Checked ? _moveFolderId : string.Empty;
        // Stopping further rules does not count as an action on its own; a rule needs at least one
        // real effect.
        if (moveId.Length == 0 && chkMarkRead.Checked == false && chkFlag.Checked == false && category.Length == 0
                               && chkDelete.Checked == false && forward.Length == 0
                               && savePath.Length == 0 && soundFile.Length == 0 && commandId.Length == 0)
        { DialogHelper.Warn(this, L.T("Bitte mindestens eine Aktion auswählen."), chkMove); return; }

        // Writing starts only after every check has passed, so a failed OK leaves the rule object
        // untouched.
        var rule = _rule;
        // The value written here matches what the dialog showed: server mode forces the account,
        // and an empty value means all accounts.
        rule.AccountId = ServerMode ? ServerAccountId : DialogHelper.SelectedValue<string>(cboAccount) ?? string.Empty;
        // Shared mailboxes are forced off in server mode, matching the unticked and disabled box.
        rule.IncludeSharedMailboxes = ServerMode == false && chkSharedMailboxes.Checked;
        rule.FromContains = from;
        rule.ToContains = to;
        rule.SubjectContains = subject;
        rule.BodyContains = body;
        rule.AllMessages = all;
        // With "all messages" set, the attachment and importance filters are stored as false even
        // if they are still ticked.
        rule.OnlyWithAttachments = all == false && chkAttachments.Checked;
        rule.OnlyHighImportance = all == false && chkHighImportance.Checked;
        // Each action takes the value checked above: empty text or false means the action is off.
        rule.MoveToFolderId = moveId;
        rule.MarkAsRead = chkMarkRead.Checked;
        rule.Flag = chkFlag.Checked;
        rule.AssignCategory = category;
        rule.Delete = chkDelete.Checked;
        rule.ForwardTo = forward;
        rule.SaveAttachmentsPattern = savePattern;
        rule.SaveAttachmentsPath = savePath;
        rule.PlaySoundFile = soundFile;
        // Server rules never store a command, even if one is somehow still selected.
        rule.RunCommandId = ServerMode ? string.Empty : commandId;
        // The stop flag is stored as shown; the action check above does not count it.
        rule.StopProcessing = chkStop.Checked;
        string name = txtName.Text.Trim();
        if (name.Length == 0)
        {
            // Without a name, the rule is named after its description. The folder and command are
            // resolved from what the dialog shows, not from the store.
            string desc = RulesDialog.Describe(rule,
                _ => txtMoveFolder.Text,
                _ => (cboCommand.SelectedItem as ComboEntry<string>)?.Text);
            // Long descriptions are cut to 60 characters plus an ellipsis, so a 75-character
            // description becomes its first 60 characters followed by "…".
            name = desc.Length > 60 ? desc[..60] + "…" : desc;
        }
        // A typed name is stored trimmed; only an empty one is replaced by the shortened
        // description.
        rule.Name = name;
        // The timestamp is taken in UTC at the moment of saving.
        rule.ModifiedUtc = DateTime.UtcNow;
        // Setting DialogResult closes the modal dialog. Every early return above leaves it open so
        // the user can correct the input.
        DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Child controls are disposed by the base Form through its Controls collection; components
    /// holds only what was created with it, here the tooltip.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components is not null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Created in InitializeComponent and passed to the ToolTip, which it then disposes.
    /// </summary>
    private System.ComponentModel.IContainer? components;
    private Label lblName;
    private TextBox txtName;
    private Label lblAccount;
    private ComboBox cboAccount;
    private CheckBox chkSharedMailboxes;
    private GroupBox grpConditions;
    private CheckBox chkAllMessages;
    private CheckBox chkFrom;
    private TextBox txtFrom;
    private CheckBox chkTo;
    private TextBox txtTo;
    private CheckBox chkSubject;
    private TextBox txtSubject;
    private CheckBox chkBody;
    private TextBox txtBody;
    private CheckBox chkAttachments;
    private CheckBox chkHighImportance;
    private GroupBox grpActions;
    private CheckBox chkMove;
    private TextBox txtMoveFolder;
    private Button btnPickFolder;
    private CheckBox chkMarkRead;
    private CheckBox chkFlag;
    private CheckBox chkCategory;
    private ComboBox cboCategory;
    private CheckBox chkForward;
    private TextBox txtForward;
    private CheckBox chkSaveAttachments;
    private TextBox txtSavePattern;
    private Label lblSavePath;
    private TextBox txtSavePath;
    private Button btnBrowseSavePath;
    private CheckBox chkSound;
    private TextBox txtSound;
    private Button btnBrowseSound;
    private Button btnPlaySound;
    private CheckBox chkRunCommand;
    private ComboBox cboCommand;
    private CheckBox chkDelete;
    private CheckBox chkStop;
    private Label lblHint;
    private Button btnOk;
    private Button btnCancel;
    private ToolTip toolTip;

    /// <summary>
    /// Creates every control, puts the conditions and actions into their two group boxes and wires
    /// all event handlers, including Load. AcceptButton makes Enter run btnOk_Click, and btnCancel
    /// closes through its DialogResult.Cancel without any handler. Two boxes keep their layout:
    /// txtMoveFolder is read-only, so the folder can only be set through the picker, and
    /// btnPickFolder is therefore the only way to set _moveFolderId.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);
        lblName = new Label();
        txtName = new TextBox();
        lblAccount = new Label();
        cboAccount = new ComboBox();
        chkSharedMailboxes = new CheckBox();
        grpConditions = new GroupBox();
        chkAllMessages = new CheckBox();
        chkFrom = new CheckBox();
        txtFrom = new TextBox();
        chkTo = new CheckBox();
        txtTo = new TextBox();
        chkSubject = new CheckBox();
        txtSubject = new TextBox();
        chkBody = new CheckBox();
        txtBody = new TextBox();
        chkAttachments = new CheckBox();
        chkHighImportance = new CheckBox();
        grpActions = new GroupBox();
        chkMove = new CheckBox();
        txtMoveFolder = new TextBox();
        btnPickFolder = new Button();
        chkMarkRead = new CheckBox();
        chkFlag = new CheckBox();
        chkCategory = new CheckBox();
        cboCategory = new ComboBox();
        chkForward = new CheckBox();
        txtForward = new TextBox();
        chkSaveAttachments = new CheckBox();
        txtSavePattern = new TextBox();
        lblSavePath = new Label();
        txtSavePath = new TextBox();
        btnBrowseSavePath = new Button();
        chkSound = new CheckBox();
        txtSound = new TextBox();
        btnBrowseSound = new Button();
        btnPlaySound = new Button();
        chkRunCommand = new CheckBox();
        cboCommand = new ComboBox();
        chkDelete = new CheckBox();
        chkStop = new CheckBox();
        lblHint = new Label();
        btnOk = new Button();
        btnCancel = new Button();
        grpConditions.SuspendLayout();
        grpActions.SuspendLayout();
        SuspendLayout();
        // 
        // lblName
        // 
        lblName.AutoSize = true;
        lblName.Location = new Point(12, 15);
        lblName.Name = "lblName";
        lblName.Size = new Size(100, 15);
        lblName.TabIndex = 0;
        lblName.Text = "&Name der Regel:";
        // 
        // txtName
        // 
        txtName.Location = new Point(140, 12);
        txtName.Name = "txtName";
        txtName.Size = new Size(428, 23);
        txtName.TabIndex = 1;
        toolTip.SetToolTip(txtName, "Name, unter dem die Regel in der Liste steht");
        // 
        // lblAccount
        // 
        lblAccount.AutoSize = true;
        lblAccount.Location = new Point(12, 44);
        lblAccount.Name = "lblAccount";
        lblAccount.Size = new Size(100, 15);
        lblAccount.TabIndex = 2;
        lblAccount.Text = "Gilt für &Konto:";
        // 
        // cboAccount
        // 
        cboAccount.DropDownStyle = ComboBoxStyle.DropDownList;
        cboAccount.FormattingEnabled = true;
        cboAccount.Location = new Point(140, 41);
        cboAccount.Name = "cboAccount";
        cboAccount.Size = new Size(428, 23);
        cboAccount.TabIndex = 3;
        toolTip.SetToolTip(cboAccount, "Konto, für dessen Nachrichten die Regel gilt");
        // 
        // chkSharedMailboxes
        // 
        chkSharedMailboxes.AutoSize = true;
        chkSharedMailboxes.Location = new Point(140, 70);
        chkSharedMailboxes.Name = "chkSharedMailboxes";
        chkSharedMailboxes.Size = new Size(196, 19);
        chkSharedMailboxes.TabIndex = 4;
        chkSharedMailboxes.Text = "Auch für &freigegebene Postfächer";
        chkSharedMailboxes.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkSharedMailboxes, "Regel auch auf freigegebene Postfächer dieses Kontos anwenden");
        // 
        // grpConditions
        // 
        grpConditions.Controls.Add(chkAllMessages);
        grpConditions.Controls.Add(chkFrom);
        grpConditions.Controls.Add(txtFrom);
        grpConditions.Controls.Add(chkTo);
        grpConditions.Controls.Add(txtTo);
        grpConditions.Controls.Add(chkSubject);
        grpConditions.Controls.Add(txtSubject);
        grpConditions.Controls.Add(chkBody);
        grpConditions.Controls.Add(txtBody);
        grpConditions.Controls.Add(chkAttachments);
        grpConditions.Controls.Add(chkHighImportance);
        grpConditions.Location = new Point(12, 102);
        grpConditions.Name = "grpConditions";
        grpConditions.Size = new Size(556, 207);
        grpConditions.TabIndex = 5;
        grpConditions.Text = "Bedingungen – alle ausgewählten müssen zutreffen";
        // 
        // chkAllMessages
        // 
        chkAllMessages.AutoSize = true;
        chkAllMessages.Location = new Point(12, 26);
        chkAllMessages.Name = "chkAllMessages";
        chkAllMessages.Size = new Size(122, 19);
        chkAllMessages.TabIndex = 0;
        chkAllMessages.Text = "Alle Nachr&ichten";
        chkAllMessages.UseVisualStyleBackColor = true;
        chkAllMessages.CheckedChanged += chkAllMessages_CheckedChanged;
        toolTip.SetToolTip(chkAllMessages, "Regel auf jede Nachricht anwenden, ohne Bedingung");
        // 
        // chkFrom
        // 
        chkFrom.AutoSize = true;
        chkFrom.Location = new Point(12, 55);
        chkFrom.Name = "chkFrom";
        chkFrom.Size = new Size(146, 19);
        chkFrom.TabIndex = 1;
        chkFrom.Text = "&Absender enthält:";
        chkFrom.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkFrom, "Nur Nachrichten, deren Absender diesen Text enthält");
        // 
        // txtFrom
        // 
        txtFrom.Location = new Point(190, 53);
        txtFrom.Name = "txtFrom";
        txtFrom.Size = new Size(350, 23);
        txtFrom.TabIndex = 2;
        txtFrom.TextChanged += conditionText_TextChanged;
        toolTip.SetToolTip(txtFrom, "Text im Absender, mehrere mit Strichpunkt trennen");
        // 
        // chkTo
        // 
        chkTo.AutoSize = true;
        chkTo.Location = new Point(12, 84);
        chkTo.Name = "chkTo";
        chkTo.Size = new Size(125, 19);
        chkTo.TabIndex = 3;
        chkTo.Text = "An/&Cc enthält:";
        chkTo.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkTo, "Nur Nachrichten, deren Empfänger diesen Text enthalten");
        // 
        // txtTo
        // 
        txtTo.Location = new Point(190, 82);
        txtTo.Name = "txtTo";
        txtTo.Size = new Size(350, 23);
        txtTo.TabIndex = 4;
        txtTo.TextChanged += conditionText_TextChanged;
        toolTip.SetToolTip(txtTo, "Empfänger oder Alias-Adresse, an die zugestellt wurde – mehrere mit Strichpunkt trennen");
        // 
        // chkSubject
        // 
        chkSubject.AutoSize = true;
        chkSubject.Location = new Point(12, 113);
        chkSubject.Name = "chkSubject";
        chkSubject.Size = new Size(139, 19);
        chkSubject.TabIndex = 5;
        chkSubject.Text = "&Betreff enthält:";
        chkSubject.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkSubject, "Nur Nachrichten, deren Betreff diesen Text enthält");
        // 
        // txtSubject
        // 
        txtSubject.Location = new Point(190, 111);
        txtSubject.Name = "txtSubject";
        txtSubject.Size = new Size(350, 23);
        txtSubject.TabIndex = 6;
        txtSubject.TextChanged += conditionText_TextChanged;
        toolTip.SetToolTip(txtSubject, "Text im Betreff, mehrere mit Strichpunkt trennen");
        // 
        // chkBody
        // 
        chkBody.AutoSize = true;
        chkBody.Location = new Point(12, 142);
        chkBody.Name = "chkBody";
        chkBody.Size = new Size(195, 19);
        chkBody.TabIndex = 7;
        chkBody.Text = "Nachrichten&text enthält:";
        chkBody.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkBody, "Nur Nachrichten, deren Text diesen Begriff enthält");
        // 
        // txtBody
        // 
        txtBody.Location = new Point(190, 140);
        txtBody.Name = "txtBody";
        txtBody.Size = new Size(350, 23);
        txtBody.TabIndex = 8;
        txtBody.TextChanged += conditionText_TextChanged;
        toolTip.SetToolTip(txtBody, "Text im Nachrichtentext, mehrere mit Strichpunkt trennen");
        // 
        // chkAttachments
        // 
        chkAttachments.AutoSize = true;
        chkAttachments.Location = new Point(12, 175);
        chkAttachments.Name = "chkAttachments";
        chkAttachments.Size = new Size(216, 19);
        chkAttachments.TabIndex = 9;
        chkAttachments.Text = "Nur Nachrichten mit An&lagen";
        chkAttachments.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkAttachments, "Nur Nachrichten berücksichtigen, die Anlagen haben");
        // 
        // chkHighImportance
        // 
        chkHighImportance.AutoSize = true;
        chkHighImportance.Location = new Point(270, 175);
        chkHighImportance.Name = "chkHighImportance";
        chkHighImportance.Size = new Size(286, 19);
        chkHighImportance.TabIndex = 10;
        chkHighImportance.Text = "Nur Nachrichten mit &hoher Wichtigkeit";
        chkHighImportance.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkHighImportance, "Nur Nachrichten mit hoher Wichtigkeit berücksichtigen");
        // 
        // grpActions
        // 
        grpActions.Controls.Add(chkMove);
        grpActions.Controls.Add(txtMoveFolder);
        grpActions.Controls.Add(btnPickFolder);
        grpActions.Controls.Add(chkMarkRead);
        grpActions.Controls.Add(chkFlag);
        grpActions.Controls.Add(chkCategory);
        grpActions.Controls.Add(cboCategory);
        grpActions.Controls.Add(chkForward);
        grpActions.Controls.Add(txtForward);
        grpActions.Controls.Add(chkSaveAttachments);
        grpActions.Controls.Add(txtSavePattern);
        grpActions.Controls.Add(lblSavePath);
        grpActions.Controls.Add(txtSavePath);
        grpActions.Controls.Add(btnBrowseSavePath);
        grpActions.Controls.Add(chkSound);
        grpActions.Controls.Add(txtSound);
        grpActions.Controls.Add(btnBrowseSound);
        grpActions.Controls.Add(btnPlaySound);
        grpActions.Controls.Add(chkRunCommand);
        grpActions.Controls.Add(cboCommand);
        grpActions.Controls.Add(chkDelete);
        grpActions.Controls.Add(chkStop);
        grpActions.Location = new Point(12, 317);
        grpActions.Name = "grpActions";
        grpActions.Size = new Size(556, 322);
        grpActions.TabIndex = 6;
        grpActions.Text = "Aktionen";
        // 
        // chkMove
        // 
        chkMove.AutoSize = true;
        chkMove.Location = new Point(12, 26);
        chkMove.Name = "chkMove";
        chkMove.Size = new Size(181, 19);
        chkMove.TabIndex = 0;
        chkMove.Text = "In &Ordner verschieben:";
        chkMove.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkMove, "Passende Nachrichten in einen Ordner verschieben");
        // 
        // txtMoveFolder
        // 
        txtMoveFolder.Location = new Point(190, 24);
        txtMoveFolder.Name = "txtMoveFolder";
        txtMoveFolder.ReadOnly = true;
        txtMoveFolder.Size = new Size(256, 23);
        txtMoveFolder.TabIndex = 1;
        txtMoveFolder.TabStop = false;
        toolTip.SetToolTip(txtMoveFolder, "Ordner, in den verschoben wird");
        // 
        // btnPickFolder
        // 
        btnPickFolder.Location = new Point(452, 23);
        btnPickFolder.Name = "btnPickFolder";
        btnPickFolder.Size = new Size(88, 25);
        btnPickFolder.TabIndex = 2;
        btnPickFolder.Text = "Aus&wählen…";
        btnPickFolder.UseVisualStyleBackColor = true;
        btnPickFolder.Click += btnPickFolder_Click;
        toolTip.SetToolTip(btnPickFolder, "Zielordner auswählen");
        // 
        // chkMarkRead
        // 
        chkMarkRead.AutoSize = true;
        chkMarkRead.Location = new Point(12, 57);
        chkMarkRead.Name = "chkMarkRead";
        chkMarkRead.Size = new Size(174, 19);
        chkMarkRead.TabIndex = 3;
        chkMarkRead.Text = "Als &gelesen markieren";
        chkMarkRead.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkMarkRead, "Passende Nachrichten als gelesen markieren");
        // 
        // chkFlag
        // 
        chkFlag.AutoSize = true;
        chkFlag.Location = new Point(270, 57);
        chkFlag.Name = "chkFlag";
        chkFlag.Size = new Size(244, 19);
        chkFlag.TabIndex = 4;
        chkFlag.Text = "Zur Nachverfolgung kenn&zeichnen";
        chkFlag.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkFlag, "Passende Nachrichten zur Nachverfolgung kennzeichnen");
        // 
        // chkCategory
        // 
        chkCategory.AutoSize = true;
        chkCategory.Location = new Point(12, 86);
        chkCategory.Name = "chkCategory";
        chkCategory.Size = new Size(160, 19);
        chkCategory.TabIndex = 5;
        chkCategory.Text = "Kat&egorie zuweisen:";
        chkCategory.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkCategory, "Passenden Nachrichten eine Kategorie zuweisen");
        // 
        // cboCategory
        // 
        cboCategory.DropDownStyle = ComboBoxStyle.DropDownList;
        cboCategory.FormattingEnabled = true;
        cboCategory.Location = new Point(190, 84);
        cboCategory.Name = "cboCategory";
        cboCategory.Size = new Size(350, 23);
        cboCategory.TabIndex = 6;
        cboCategory.SelectedIndexChanged += cboCategory_SelectedIndexChanged;
        toolTip.SetToolTip(cboCategory, "Kategorie, die zugewiesen wird");
        // 
        // chkForward
        // 
        chkForward.AutoSize = true;
        chkForward.Location = new Point(12, 115);
        chkForward.Name = "chkForward";
        chkForward.Size = new Size(139, 19);
        chkForward.TabIndex = 7;
        chkForward.Text = "&Weiterleiten an:";
        chkForward.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkForward, "Passende Nachrichten an eine Adresse weiterleiten");
        // 
        // txtForward
        // 
        txtForward.Location = new Point(190, 113);
        txtForward.Name = "txtForward";
        txtForward.Size = new Size(350, 23);
        txtForward.TabIndex = 8;
        txtForward.TextChanged += txtForward_TextChanged;
        toolTip.SetToolTip(txtForward, "E-Mail-Adresse, an die weitergeleitet wird");
        // 
        // chkSaveAttachments
        // 
        chkSaveAttachments.AutoSize = true;
        chkSaveAttachments.Location = new Point(12, 144);
        chkSaveAttachments.Name = "chkSaveAttachments";
        chkSaveAttachments.Size = new Size(153, 19);
        chkSaveAttachments.TabIndex = 9;
        chkSaveAttachments.Text = "Anlagen s&peichern:";
        chkSaveAttachments.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkSaveAttachments, "Anlagen passender Nachrichten in einem Ordner speichern");
        // 
        // txtSavePattern
        // 
        txtSavePattern.Location = new Point(190, 142);
        txtSavePattern.Name = "txtSavePattern";
        txtSavePattern.PlaceholderText = "z. B. *.xlsx *.pdf (leer = alle Anlagen)";
        txtSavePattern.Size = new Size(350, 23);
        txtSavePattern.TabIndex = 10;
        txtSavePattern.TextChanged += saveAttachments_TextChanged;
        toolTip.SetToolTip(txtSavePattern, "Nur Anlagen mit diesen Namensmustern speichern – leer = alle");
        // 
        // lblSavePath
        // 
        lblSavePath.AutoSize = true;
        lblSavePath.Location = new Point(30, 174);
        lblSavePath.Name = "lblSavePath";
        lblSavePath.Size = new Size(58, 15);
        lblSavePath.TabIndex = 11;
        lblSavePath.Text = "Zielpfa&d:";
        // 
        // txtSavePath
        // 
        txtSavePath.Location = new Point(190, 171);
        txtSavePath.Name = "txtSavePath";
        txtSavePath.Size = new Size(256, 23);
        txtSavePath.TabIndex = 12;
        txtSavePath.TextChanged += saveAttachments_TextChanged;
        toolTip.SetToolTip(txtSavePath, "Ordner, in dem die Anlagen gespeichert werden");
        // 
        // btnBrowseSavePath
        // 
        btnBrowseSavePath.Location = new Point(452, 170);
        btnBrowseSavePath.Name = "btnBrowseSavePath";
        btnBrowseSavePath.Size = new Size(88, 25);
        btnBrowseSavePath.TabIndex = 13;
        btnBrowseSavePath.Text = "D&urchsuchen…";
        btnBrowseSavePath.UseVisualStyleBackColor = true;
        btnBrowseSavePath.Click += btnBrowseSavePath_Click;
        toolTip.SetToolTip(btnBrowseSavePath, "Zielordner für die Anlagen wählen");
        // 
        // chkSound
        // 
        chkSound.AutoSize = true;
        chkSound.Location = new Point(12, 204);
        chkSound.Name = "chkSound";
        chkSound.Size = new Size(116, 19);
        chkSound.TabIndex = 14;
        chkSound.Text = "&Ton abspielen:";
        chkSound.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkSound, "Bei passenden Nachrichten einen Ton abspielen");
        // 
        // txtSound
        // 
        txtSound.Location = new Point(190, 202);
        txtSound.Name = "txtSound";
        txtSound.PlaceholderText = "Tondatei (.wav)";
        txtSound.Size = new Size(162, 23);
        txtSound.TabIndex = 15;
        txtSound.TextChanged += txtSound_TextChanged;
        toolTip.SetToolTip(txtSound, "Tondatei (.wav), die abgespielt wird");
        // 
        // btnBrowseSound
        // 
        btnBrowseSound.Location = new Point(358, 201);
        btnBrowseSound.Name = "btnBrowseSound";
        btnBrowseSound.Size = new Size(88, 25);
        btnBrowseSound.TabIndex = 16;
        btnBrowseSound.Text = "Durchsuchen…";
        btnBrowseSound.UseVisualStyleBackColor = true;
        btnBrowseSound.Click += btnBrowseSound_Click;
        toolTip.SetToolTip(btnBrowseSound, "Tondatei auswählen");
        // 
        // btnPlaySound
        // 
        btnPlaySound.Location = new Point(452, 201);
        btnPlaySound.Name = "btnPlaySound";
        btnPlaySound.Size = new Size(88, 25);
        btnPlaySound.TabIndex = 17;
        btnPlaySound.Text = "Anhö&ren";
        btnPlaySound.UseVisualStyleBackColor = true;
        btnPlaySound.Click += btnPlaySound_Click;
        toolTip.SetToolTip(btnPlaySound, "Gewählten Ton probehalber abspielen");
        // 
        // chkRunCommand
        // 
        chkRunCommand.AutoSize = true;
        chkRunCommand.Location = new Point(12, 233);
        chkRunCommand.Name = "chkRunCommand";
        chkRunCommand.Size = new Size(156, 19);
        chkRunCommand.TabIndex = 18;
        chkRunCommand.Text = "E&xternen Befehl ausführen:";
        chkRunCommand.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkRunCommand, "Bei passenden Nachrichten einen externen Befehl ausführen");
        // 
        // cboCommand
        // 
        cboCommand.DropDownStyle = ComboBoxStyle.DropDownList;
        cboCommand.FormattingEnabled = true;
        cboCommand.Location = new Point(190, 231);
        cboCommand.Name = "cboCommand";
        cboCommand.Size = new Size(350, 23);
        cboCommand.TabIndex = 19;
        cboCommand.SelectedIndexChanged += cboCommand_SelectedIndexChanged;
        toolTip.SetToolTip(cboCommand, "Externer Befehl, der ausgeführt wird");
        // 
        // chkDelete
        // 
        chkDelete.AutoSize = true;
        chkDelete.Location = new Point(12, 262);
        chkDelete.Name = "chkDelete";
        chkDelete.Size = new Size(356, 19);
        chkDelete.TabIndex = 20;
        chkDelete.Text = "Lö&schen (nach „Gelöschte Elemente“ verschieben)";
        chkDelete.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkDelete, "Passende Nachrichten nach „Gelöschte Elemente“ verschieben");
        // 
        // chkStop
        // 
        chkStop.AutoSize = true;
        chkStop.Location = new Point(12, 290);
        chkStop.Name = "chkStop";
        chkStop.Size = new Size(286, 19);
        chkStop.TabIndex = 21;
        chkStop.Text = "Danach &keine weiteren Regeln anwenden";
        chkStop.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkStop, "Nach dieser Regel keine weiteren Regeln auf die Nachricht anwenden");
        // 
        // lblHint
        // 
        lblHint.ForeColor = Color.FromArgb(104, 112, 114);
        lblHint.Location = new Point(12, 647);
        lblHint.Name = "lblHint";
        lblHint.Size = new Size(556, 32);
        lblHint.TabIndex = 7;
        lblHint.Text = "Hinweis: Regeln werden beim Empfang von der synchronisierenden Instanz ausgeführt. Mehrere Adressen bei „Weiterleiten an“ mit Semikolon trennen.";
        // 
        // btnOk
        // 
        btnOk.Location = new Point(386, 684);
        btnOk.Name = "btnOk";
        btnOk.Size = new Size(88, 27);
        btnOk.TabIndex = 8;
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = true;
        btnOk.Click += btnOk_Click;
        toolTip.SetToolTip(btnOk, "Regel speichern und schließen");
        // 
        // btnCancel
        // 
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(480, 684);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(88, 27);
        btnCancel.TabIndex = 9;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCancel, "Schließen, ohne zu speichern");
        // 
        // RuleEditDialog
        // 
        AcceptButton = btnOk;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(580, 723);
        Controls.Add(lblName);
        Controls.Add(txtName);
        Controls.Add(lblAccount);
        Controls.Add(cboAccount);
        Controls.Add(chkSharedMailboxes);
        Controls.Add(grpConditions);
        Controls.Add(grpActions);
        Controls.Add(lblHint);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "RuleEditDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Regel";
        Load += RuleEditDialog_Load;
        grpConditions.ResumeLayout(false);
        grpConditions.PerformLayout();
        grpActions.ResumeLayout(false);
        grpActions.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
