/*
 * Shows one MailRule in a dialog, lets the user edit its conditions and actions, and writes the
 * result back into that same object. The constructor wires the control events, and the window's
 * Opened event starts LoadAsync. LoadAsync copies the rule's fields into the controls and fills
 * the account, category and command lists from the ProfileSession. While it runs, the _loading
 * flag mutes the handlers that tick checkboxes automatically. OkAsync checks every input first and
 * only then assigns all rule fields, closing with true; Cancel closes with false and leaves the
 * rule unchanged. ServerAccountId and SuggestConditions must be set before the window opens,
 * because LoadAsync reads them.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Ein Eintrag der Auswahllisten (Konto bzw. externer Befehl): angezeigter Text und interne Kennung.</summary>
file sealed record Choice(string Id, string Text)
{
    /// <summary>
    /// Returning Text makes the combo boxes show the label, while code reads Id from the selected
    /// Choice.
    /// </summary>
    public override string ToString() => Text;
}

/// <summary>
/// Dialog zum Anlegen und Bearbeiten einer E-Mail-Regel. Abgeglichen wird Outlook-Klassik nachempfunden:
/// Bedingungen (Absender, An/Cc, Betreff, Text, Alle Nachrichten) werden nur geprüft, wenn das Kästchen
/// davor angekreuzt ist. Ebenso zählen Aktionen nur, wenn ihr Kästchen angekreuzt ist.
/// Serverregeln laufen auf dem Server von Microsoft 365; dafür ist das Konto fest vorgegeben und die
/// lokalen Aktionen sind gesperrt.
/// </summary>
public partial class RuleEditWindow : Window {
    /// <summary>
    /// The rule being edited; OkAsync overwrites its fields directly, so the caller sees changes
    /// only after the dialog closes with true.
    /// </summary>
    private readonly MailRule? _rule;
    private readonly ProfileSession? _session;

    /// <summary>Das E-Mail-Konto, aus dessen Regeln der Aufruf kommt – für Serverregeln Pflicht (→ M365-Regel auf dessen Server).</summary>
    public string ServerAccountId { get; set; } = string.Empty;

    /// <summary>
    /// A non-empty ServerAccountId switches the dialog into server-rule mode; an empty one means a
    /// local rule.
    /// </summary>
    private bool ServerMode => ServerAccountId.Length > 0;

    /// <summary>
    /// Holds the move target's folder ID, while MoveFolderBox only shows its readable path, so the
    /// two must be updated together.
    /// </summary>
    private string _moveFolderId = string.Empty;
    private string _suggestedFrom = string.Empty;
    private string _suggestedSubject = string.Empty;
    /// <summary>
    /// Starts as true so that events raised while the window is built and filled are ignored;
    /// LoadAsync clears it in its finally block.
    /// </summary>
    private bool _loading = true;

    /// <summary>Für den XAML-Designer.</summary>
    public RuleEditWindow() => InitializeComponent();

    /// <summary>
    /// Handlers are attached here, but the controls are filled only when the window opens, so
    /// settings made between construction and showing are still picked up.
    /// </summary>
    public RuleEditWindow(MailRule rule, ProfileSession session) : this() {
        _rule = rule;
        _session = session;
        UiText.Apply(this);

        // Tippt der Benutzer in ein Textfeld, schaltet sich dessen Bedingungs-Kästchen automatisch ein –
        // so ist die Bedingung aktiv, ohne extra anzukreuzen. Während des Ladens ignoriert (sonst würde das
        // Einfüllen der Eingabe seine eigenen Kästchen überschreiben).
        foreach (var (check, box) in ConditionPairs)
            box.TextChanged += (_, _) => { if (!_loading) check.IsChecked = Trimmed(box).Length > 0; };

        // Ticking or unticking "all messages" enables or disables every condition control at once.
        AllMessagesCheck.IsCheckedChanged += (_, _) => UpdateConditionControls();
        // Picking a category ticks its checkbox; clearing the selection does not untick it.
        CategoryBox.SelectionChanged += (_, _) => { if (!_loading && CategoryBox.SelectedIndex >= 0) CategoryCheck.IsChecked = true; };
        ForwardBox.TextChanged += (_, _) => { if (!_loading) ForwardCheck.IsChecked = Trimmed(ForwardBox).Length > 0; };
        // Both attachment text boxes feed the same checkbox, so it stays ticked while either one
        // has text.
        SavePatternBox.TextChanged += (_, _) => SaveAttachmentsTextChanged();
        SavePathBox.TextChanged += (_, _) => SaveAttachmentsTextChanged();
        SoundBox.TextChanged += (_, _) => { if (!_loading) SoundCheck.IsChecked = Trimmed(SoundBox).Length > 0; };
        // Picking a command ticks its checkbox; clearing the selection does not untick it.
        CommandBox.SelectionChanged += (_, _) => { if (!_loading && CommandBox.SelectedIndex >= 0) RunCommandCheck.IsChecked = true; };

        BrowseSavePathButton.Click += async (_, _) => await BrowseSavePathAsync();
        BrowseSoundButton.Click += async (_, _) => await BrowseSoundAsync();
        PlaySoundButton.Click += async (_, _) => await PlaySoundAsync();
        PickFolderButton.Click += async (_, _) => await PickFolderAsync();
        OkButton.Click += async (_, _) => await OkAsync();
        CancelButton.Click += (_, _) => Close(false);
        // Loading waits for Opened so that error dialogs and the folder path lookup have a visible
        // owner window.
        Opened += async (_, _) => await LoadAsync();
    }

    /// <summary>Von „Regel aus dieser E-Mail erstellen…": legt Absender/Betreff als Vorbelegung für die Bedingungen fest.</summary>
    public void SuggestConditions(string from, string subject) {
        // Only stored here; LoadAsync later copies these values into the From and Subject boxes if
        // they are still empty.
        _suggestedFrom = from;
        _suggestedSubject = subject;
    }

    /// <summary>Bedingungs-Kästchen und ihr jeweiliges Textfeld.</summary>
    private (CheckBox Check, TextBox Box)[] ConditionPairs => new[] {
        (FromCheck, FromBox), (ToCheck, ToBox), (SubjectCheck, SubjectBox), (BodyCheck, BodyBox),
    };

    /// <summary>
    /// A null Text counts as empty, so every length check on user input works on a non-null,
    /// trimmed string.
    /// </summary>
    private static string Trimmed(TextBox box) => (box.Text ?? string.Empty).Trim();

    private async Task LoadAsync() {
        // The designer constructor leaves _rule and _session null, so nothing is loaded there.
        if (_rule is null || _session is null) return;
        var r = _rule;
        _loading = true;
        // An empty name marks a new rule, which gets a generic title instead of the rule name.
        Title = r.Name.Length == 0 ? L.T("Neue Regel") : L.T("Regel – ") + r.Name;
        NameBox.Text = r.Name;
        SharedMailboxesCheck.IsChecked = r.IncludeSharedMailboxes;

        // Bedingungen: das zugehörige Kästchen ist genau dann angehakt, wenn ein Text eingetragen ist.
        FromBox.Text = r.FromContains; FromCheck.IsChecked = r.FromContains.Length > 0;
        ToBox.Text = r.ToContains; ToCheck.IsChecked = r.ToContains.Length > 0;
        SubjectBox.Text = r.SubjectContains; SubjectCheck.IsChecked = r.SubjectContains.Length > 0;
        // Vorschläge aus der E-Mail nur in leere Felder übernehmen.
        if (string.IsNullOrEmpty(FromBox.Text)) FromBox.Text = _suggestedFrom;
        if (string.IsNullOrEmpty(SubjectBox.Text)) SubjectBox.Text = _suggestedSubject;
        BodyBox.Text = r.BodyContains; BodyCheck.IsChecked = r.BodyContains.Length > 0;
        AttachmentsCheck.IsChecked = r.OnlyWithAttachments;
        HighImportanceCheck.IsChecked = r.OnlyHighImportance;
        AllMessagesCheck.IsChecked = r.AllMessages;
        // Called directly because the handler on AllMessagesCheck may not fire if the value is
        // unchanged.
        UpdateConditionControls();

        MarkReadCheck.IsChecked = r.MarkAsRead;
        FlagCheck.IsChecked = r.Flag;
        ForwardBox.Text = r.ForwardTo; ForwardCheck.IsChecked = r.ForwardTo.Length > 0;
        SavePatternBox.Text = r.SaveAttachmentsPattern;
        SavePathBox.Text = r.SaveAttachmentsPath;
        // The attachment action counts as on only when a target path is stored; a pattern without
        // a path loads unticked.
        SaveAttachmentsCheck.IsChecked = r.SaveAttachmentsPath.Length > 0;
        SoundBox.Text = r.PlaySoundFile; SoundCheck.IsChecked = r.PlaySoundFile.Length > 0;
        DeleteCheck.IsChecked = r.Delete;
        StopCheck.IsChecked = r.StopProcessing;
        _moveFolderId = r.MoveToFolderId;
        // A rule moves mail exactly when it has a stored folder ID; there is no separate flag.
        MoveCheck.IsChecked = _moveFolderId.Length > 0;

        NameBox.Focus();
        try {
            var accounts = (await _session.Accounts.GetAllAsync())
                .OrderBy(a => a.SortOrder)
                .ToList();
            var categories = (await _session.Items.GetCategoriesAsync()).Select(c => c.Name).ToList();
            var commands = await ExternalCommands.LoadAsync(_session.Store);

            // Resolved before any list is filled; for a folder that no longer exists,
            // FolderPathAsync returns a placeholder text instead of failing.
            var moveText = _moveFolderId.Length > 0 ? await FolderPathAsync(_moveFolderId) : string.Empty;

            // The first entry, with an empty ID, stands for all accounts, which matches a rule
            // whose AccountId is empty.
            var accountChoices = new List<Choice> { new(string.Empty, L.T("Alle Konten")) };
            accountChoices.AddRange(accounts.Select(a => new Choice(a.Id, a.DisplayName)));
            // An account ID that matches no existing account stays selectable under a placeholder
            // label, so saving does not silently switch the rule to all accounts.
            if (r.AccountId.Length > 0 && accounts.All(a => a.Id != r.AccountId))
                accountChoices.Add(new Choice(r.AccountId, L.T("(entferntes Konto)")));
            AccountBox.ItemsSource = accountChoices;
            // In server mode, the calling account is selected regardless of what the rule stored;
            // if no entry matches, the list falls back to all accounts.
            AccountBox.SelectedItem = accountChoices.FirstOrDefault(c => c.Id == (ServerMode ? ServerAccountId : r.AccountId)) ?? accountChoices[0];
            if (ServerMode) ApplyServerMode();

            // Eine Kategorie, die es nicht (mehr) gibt, bleibt trotzdem wählbar – sonst ginge sie beim Speichern der Regel verloren.
            if (r.AssignCategory.Length > 0 && !categories.Contains(r.AssignCategory)) categories.Add(r.AssignCategory);
            CategoryBox.ItemsSource = categories;
            CategoryBox.SelectedItem = r.AssignCategory.Length > 0 ? r.AssignCategory : null;
            CategoryCheck.IsChecked = r.AssignCategory.Length > 0;

            MoveFolderBox.Text = moveText;

            // Disabled commands still appear, with a suffix, so that a rule already using one
            // keeps its selection.
            var commandChoices = commands.Select(c => new Choice(c.Id, c.Enabled ? c.Name : L.T("{0} (ausgeschaltet)", c.Name))).ToList();
            if (r.RunCommandId.Length > 0 && commands.All(c => c.Id != r.RunCommandId))
                commandChoices.Add(new Choice(r.RunCommandId, L.T("(Befehl entfernt)")));
            CommandBox.ItemsSource = commandChoices;
            CommandBox.SelectedItem = commandChoices.FirstOrDefault(c => c.Id == r.RunCommandId);
            RunCommandCheck.IsChecked = r.RunCommandId.Length > 0;
            // With no commands at all, both controls are locked, so the command action cannot be
            // chosen.
            if (commandChoices.Count == 0) RunCommandCheck.IsEnabled = CommandBox.IsEnabled = false;

            // Externe Befehle gibt es bei Serverregeln nicht.
            if (ServerMode) {
                // Clears any stored command; OkAsync also writes an empty command ID in server
                // mode.
                RunCommandCheck.IsChecked = false; RunCommandCheck.IsEnabled = CommandBox.IsEnabled = false;
            }
        } catch (Exception ex) {
            // On failure, the fields set before the try block remain, but the lists may stay
            // unfilled.
            await Dialogs.ErrorAsync(this, L.T("Regel laden"), ex);
        } finally {
            // Cleared even after an error, so the automatic checkbox handlers always become
            // active.
            _loading = false;
        }
    }

    /// <summary>
    /// Regel am Server (Microsoft 365): fest an das aufrufende Konto gebunden, ohne freigegebene Postfächer.
    /// Nachverfolgung, Anlagen speichern und Ton stehen nicht zur Verfügung.
    /// </summary>
    private void ApplyServerMode() {
        AccountBox.IsEnabled = false;
        SharedMailboxesCheck.IsChecked = false; SharedMailboxesCheck.IsEnabled = false;
        // These are unticked before being disabled, so OkAsync reads them as false and saves no
        // flag, attachment path or sound for a server rule.
        FlagCheck.IsChecked = SaveAttachmentsCheck.IsChecked = SoundCheck.IsChecked = false;

        foreach (var control in new Control[] { FlagCheck, SaveAttachmentsCheck, SavePatternBox, SavePathBox, BrowseSavePathButton, SoundCheck, SoundBox, BrowseSoundButton, PlaySoundButton })
            control.IsEnabled = false;

        HintText.Text = L.T("Serverregel: Sie läuft auf dem Server von Microsoft 365, auch wenn IxneVio nicht geöffnet ist. Nachverfolgung, Anlagen speichern, Ton und externe Befehle gibt es nur bei lokalen Regeln.");
    }

    /// <summary>Den Ordnerpfad mit Konto und übergeordneten Ordnern zum Anzeigetext zusammensetzen (offline).</summary>
    private async Task<string> FolderPathAsync(string folderId) {
        // Returns a placeholder text when the folder is gone; it does not throw.
        var folder = await _session!.Store.GetAsync<FolderItem>(Collections.Folders, folderId);
        if (folder is null) return L.T("(Ordner nicht mehr vorhanden)");

        // Only folders of the same account are indexed, so the parent chain stops at the account
        // boundary.
        var accountFolders = (await _session.Store.GetFoldersAsync(folder.AccountId)).ToDictionary(f => f.Id);
        var parts = new List<string>();
        // Walks up through the parent IDs, inserting each name at the front, which yields
        // root-to-leaf order; the limit of 20 levels ends the loop even if the parent links form a
        // cycle.
        for (FolderItem? current = folder; current is not null && parts.Count < 20;
             current = current.ParentId is not null && accountFolders.TryGetValue(current.ParentId, out var parent) ? parent : null)
            parts.Insert(0, current.Name);

        var account = await _session.Store.GetAsync<MailAccount>(Collections.Accounts, folder.AccountId);
        // An account that is gone is simply left out, so the path then starts at the top folder.
        if (account is not null) parts.Insert(0, account.DisplayName);
        return string.Join(" › ", parts);
    }

    private void UpdateConditionControls() {
        // The lifted negation yields null for an undetermined checkbox, and ?? true then enables
        // the conditions. Example: IsChecked true gives false (controls disabled); null gives
        // true.
        bool conditions = !AllMessagesCheck.IsChecked ?? true;
        foreach (var control in new Control[] { FromCheck, FromBox, ToCheck, ToBox, SubjectCheck, SubjectBox, BodyCheck, BodyBox,
            AttachmentsCheck, HighImportanceCheck })
            control.IsEnabled = conditions;
    }

    /// <summary>„Anlagen speichern" schaltet sich an, sobald Dateiname oder Zielordner eingetragen werden (umgekehrt beim Leeren entsprechend).</summary>
    private void SaveAttachmentsTextChanged() {
        // Nothing changes during loading, so the checkbox state set by LoadAsync survives the text
        // being filled in.
        if (!_loading)
            SaveAttachmentsCheck.IsChecked = Trimmed(SavePatternBox).Length > 0 || Trimmed(SavePathBox).Length > 0;
    }

    /// <summary>Der Zielordner für die Anlagen lässt sich ganz normal im Dateimanager auswählen.</summary>
    private async Task BrowseSavePathAsync() {
        var options = new FolderPickerOpenOptions { Title = L.T("Ordner für die Anlagen wählen"), AllowMultiple = false };
        // %NAME% variables are expanded before the existence check, so a stored path such as
        // %HOME%/Belege can still serve as the start folder.
        var start = Environment.ExpandEnvironmentVariables(Trimmed(SavePathBox));
        if (start.Length > 0 && Directory.Exists(start))
            options.SuggestedStartLocation = await StorageProvider.TryGetFolderFromPathAsync(start);

        var picked = await StorageProvider.OpenFolderPickerAsync(options);
        // Picked folders without a local file system path are ignored and leave the text box
        // unchanged.
        var path = picked.Count > 0 ? picked[0].TryGetLocalPath() : null;
        if (!string.IsNullOrEmpty(path))
            SavePathBox.Text = path;       // löst `SaveAttachmentsTextChanged` aus
    }

    /// <summary>Eine WAV-Datei für „Ton abspielen" wählen und sie zur Probe abspielen.</summary>
    private async Task BrowseSoundAsync() {
        var options = new FilePickerOpenOptions {
            Title = L.T("Ton für die Regel wählen"),
            AllowMultiple = false,
            FileTypeFilter = new[] { new FilePickerFileType(L.T("Tondateien (*.wav)")) { Patterns = new[] { "*.wav", "*.WAV" } } },
        };
        // Im Verzeichnis der bisherigen Datei öffnen, sonst in die üblichen System-Klänge.
        var start = Environment.ExpandEnvironmentVariables(Trimmed(SoundBox));
        // Starts in the folder of the current file if that file exists, otherwise in
        // /usr/share/sounds, otherwise wherever the platform picker chooses.
        var directory = start.Length > 0 && File.Exists(start) ? Path.GetDirectoryName(start)
            : Directory.Exists("/usr/share/sounds") ? "/usr/share/sounds" : null;
        if (directory is not null)
            options.SuggestedStartLocation = await StorageProvider.TryGetFolderFromPathAsync(directory);

        var picked = await StorageProvider.OpenFilePickerAsync(options);
        var path = picked.Count > 0 ? picked[0].TryGetLocalPath() : null;
        if (string.IsNullOrEmpty(path)) return;
        SoundBox.Text = path;
        // The chosen file is played once as a preview; the result is ignored here.
        TryPlay(path);
    }

    /// <summary>Den eingetragenen Klang probehalber abspielen; ohne Eintrag öffnet sich zuerst die Auswahl.</summary>
    private async Task PlaySoundAsync() {
        var path = Environment.ExpandEnvironmentVariables(Trimmed(SoundBox));
        if (path.Length == 0) { await BrowseSoundAsync(); return; }
        // File.Exists is checked first, so no player is started for a missing file, and both cases
        // lead to the same warning.
        if (!File.Exists(path) || !TryPlay(path))
            await WarnAsync(L.T("Die Tondatei „{0}“ lässt sich nicht abspielen. Bitte eine WAV-Datei wählen.", path), SoundBox);
    }

    /// <summary>Die Datei mit dem ersten vorhandenen der gängigen Abspielprogramme abspielen.</summary>
    internal static bool TryPlay(string path) {
        // Players are tried in this order; the first one that starts a process ends the search.
        foreach (var player in new[] { "paplay", "pw-play", "aplay" }) {
            try {
                var psi = new System.Diagnostics.ProcessStartInfo(player) {
                    UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true,
                };
                // The -q option silences aplay; the other players get only the file path.
                if (player == "aplay") psi.ArgumentList.Add("-q");
                psi.ArgumentList.Add(path);
                // The output streams are redirected, so the player's messages do not appear on the
                // application's console; disposing the Process object does not stop playback.
                using var process = System.Diagnostics.Process.Start(psi);
                if (process != null) return true;        // Abspielprogramm gestartet (der Prozess läuft weiter)
            } catch (Exception) {
                // Diesen Spieler gibt es nicht – den nächsten versuchen.
            }
        }
        // Returned only when every player failed to start, for example because none of them is
        // installed.
        return false;
    }

    /// <summary>Zielordner nach Konto gruppiert im Ordnerdialog wählen.</summary>
    private async Task PickFolderAsync() {
        if (_session is null) return;
        FolderItem? folder;
        try {
            var allAccounts = await _session.Accounts.GetAllAsync();
            // Only enabled accounts and their mail folders are offered as move targets.
            var accounts = allAccounts.Where(a => a.Enabled).ToList();
            var folders = new List<FolderItem>();
            foreach (var account in accounts)
                folders.AddRange((await _session.Store.GetFoldersAsync(account.Id)).Where(f => f.Kind == FolderKind.Mail));
            var tree = new MailFolderTree(accounts, folders, (AllInboxesOptions?)null);
            folder = await FolderPickerWindow.PickAsync(this, tree, L.T("Zielordner für die Regel"));
        } catch (Exception ex) {
            await Dialogs.ErrorAsync(this, L.T("Zielordner für die Regel"), ex);
            return;
        }

        // Closing the picker without a choice keeps the previous target and checkbox state.
        if (folder is null) return;
        _moveFolderId = folder.Id;
        MoveCheck.IsChecked = true;
        // If the path lookup fails, the bare folder name is shown instead, while the selected ID
        // is still kept.
        try { MoveFolderBox.Text = await FolderPathAsync(folder.Id); } catch (Exception) { MoveFolderBox.Text = folder.Name; }
    }

    private async Task WarnAsync(string message, Control focus) {
        // Uses the window title for the message box, or a generic title if the window has none.
        await Dialogs.InfoAsync(this, Title ?? L.T("Regel"), message);
        // Focus goes to the control that needs attention once the message box is closed.
        focus?.Focus();
    }

    private async Task OkAsync() {
        // Every check below returns early, before any field of _rule is written, so a rejected
        // save leaves the rule unchanged.
        if (_rule is null) return;
        if (!(AllMessagesCheck.IsChecked ?? false)) {
            foreach (var (check, box) in ConditionPairs) {
                if ((check.IsChecked ?? false) && Trimmed(box).Length == 0) {
                    // The checkbox label is reused in the message, without its trailing colon; a
                    // label such as "Subject:" becomes "Subject".
                    await WarnAsync(L.T("Bitte einen Text für „{0}“ eingeben.", ((check.Content as string) ?? string.Empty).TrimEnd(':')), box);
                    return;
                }
            }
        }

        // Bedingungen: nur angekreuzte Felder zählen, bei „Alle Nachrichten“ keines.
        string ConditionText(CheckBox check, TextBox box) =>
            (AllMessagesCheck.IsChecked ?? false) || !(check.IsChecked ?? false) ? string.Empty : Trimmed(box);
        var from = ConditionText(FromCheck, FromBox);
        var to = ConditionText(ToCheck, ToBox);
        var subject = ConditionText(SubjectCheck, SubjectBox);
        var body = ConditionText(BodyCheck, BodyBox);
        // The attachment and importance checkboxes count as conditions too, so either one alone is
        // enough to pass.
        if (!(AllMessagesCheck.IsChecked ?? false) && from.Length == 0 && to.Length == 0 && subject.Length == 0 && body.Length == 0
            && !(AttachmentsCheck.IsChecked ?? false) && !(HighImportanceCheck.IsChecked ?? false)) {
            await WarnAsync(L.T("Bitte mindestens eine Bedingung auswählen (oder „Alle Nachrichten“)."), AllMessagesCheck);
            return;
        }

        // Aktionen: nur angekreuzte zählen.
        if ((MoveCheck.IsChecked ?? false) && _moveFolderId.Length == 0) {
            await WarnAsync(L.T("Bitte den Zielordner auswählen."), PickFolderButton);
            return;
        }
        // Serverregel: verschoben wird am Server, daher nur in Ordner desselben Kontos.
        if (ServerMode && (MoveCheck.IsChecked ?? false)
            && await _session!.Store.GetAsync<FolderItem>(Collections.Folders, _moveFolderId) is { } moveTarget
            && moveTarget.AccountId != ServerAccountId) {
            await WarnAsync(L.T("Eine Serverregel kann nur in Ordner desselben Kontos verschieben."), PickFolderButton);
            return;
        }
        // ?? binds tighter than ?:, so an unticked or undetermined category checkbox yields an
        // empty category.
        string category = CategoryCheck.IsChecked ?? false ? (CategoryBox.SelectedItem as string ?? string.Empty) : string.Empty;
        if ((CategoryCheck.IsChecked ?? false) && category.Length == 0) {
            await WarnAsync(L.T("Bitte die Kategorie auswählen."), CategoryBox);
            return;
        }

        string forwardTo = string.Empty;
        if (ForwardCheck.IsChecked ?? false) {
            var recipients = (ForwardBox.Text ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // A valid entry must contain "@" and, after trimming, no space.
            if (recipients.Length == 0 || recipients.Any(a => !a.Contains('@') || a.Contains(' '))) {
                await WarnAsync(L.T("Bitte gültige E-Mail-Adressen für „Weiterleiten an“ eingeben (mehrere mit Semikolon trennen)."), ForwardBox);
                return;
            }
            forwardTo = string.Join("; ", recipients);
        }

        // „Anlagen speichern": der Zielordner ist Pflicht und muss ein vollständiger Pfad sein.
        string savePattern = string.Empty, savePath = string.Empty;
        if (SaveAttachmentsCheck.IsChecked ?? false) {
            savePath = Trimmed(SavePathBox);
            if (savePath.Length == 0) {
                await WarnAsync(L.T("Bitte den Zielordner für die Anlagen eingeben."), SavePathBox);
                return;
            }
            // Only the expanded form must be an absolute path, but the unexpanded text is stored,
            // so %HOME%/Belege is accepted and saved as typed.
            if (!Path.IsPathFullyQualified(Environment.ExpandEnvironmentVariables(savePath))) {
                await WarnAsync(L.T("Bitte einen vollständigen Pfad für die Anlagen eingeben (z. B. /home/benutzer/Belege)."), SavePathBox);
                return;
            }
            // The pattern text is normalized into single-space-separated patterns; without a path,
            // neither pattern nor path is saved.
            savePattern = string.Join(" ", RuleEngine.SplitPatterns(SavePatternBox.Text ?? string.Empty));
        }

        var sound = SoundCheck.IsChecked ?? false ? Trimmed(SoundBox) : string.Empty;
        if (SoundCheck.IsChecked ?? false) {
            // As with the attachment path, the stored value keeps its variables, while the checks
            // run on the expanded path.
            var soundPath = Environment.ExpandEnvironmentVariables(sound);
            // Kein veralteter Verweis wird stillschweigend gespeichert.
            if (sound.Length == 0 || !File.Exists(soundPath)
                || !string.Equals(Path.GetExtension(soundPath), ".wav", StringComparison.OrdinalIgnoreCase)) {
                await WarnAsync(L.T("Bitte eine vorhandene Tondatei (.wav) für „Ton abspielen“ wählen."), SoundBox);
                return;
            }
        }

        // The ID comes from the selected Choice, so a removed command with its placeholder entry
        // still passes this check.
        var commandId = RunCommandCheck.IsChecked ?? false ? (CommandBox.SelectedItem as Choice)?.Id ?? string.Empty : string.Empty;
        if ((RunCommandCheck.IsChecked ?? false) && commandId.Length == 0) {
            await WarnAsync(L.T("Bitte den externen Befehl auswählen."), CommandBox);
            return;
        }

        // A folder ID chosen earlier is dropped when the move checkbox is unticked.
        string moveToFolderId = MoveCheck.IsChecked ?? false ? _moveFolderId : string.Empty;
        // Stop processing is not counted here, so a rule that only stops processing is rejected.
        if (moveToFolderId.Length == 0 && !(MarkReadCheck.IsChecked ?? false) && !(FlagCheck.IsChecked ?? false) && category.Length == 0
            && !(DeleteCheck.IsChecked ?? false) && forwardTo.Length == 0
            && savePath.Length == 0 && sound.Length == 0 && commandId.Length == 0) {
            await WarnAsync(L.T("Bitte mindestens eine Aktion auswählen."), MoveCheck);
            return;
        }

        var r = _rule;
        // Server rules are always tied to the calling account, whatever the disabled account box
        // shows.
        r.AccountId = ServerMode ? ServerAccountId : ((AccountBox.SelectedItem as Choice)?.Id ?? string.Empty);
        // Shared mailboxes are never included for server rules, even if the rule stored them
        // before.
        r.IncludeSharedMailboxes = !ServerMode && (SharedMailboxesCheck.IsChecked ?? false);
        r.FromContains = from;
        r.ToContains = to;
        r.SubjectContains = subject;
        r.BodyContains = body;
        r.AllMessages = AllMessagesCheck.IsChecked ?? false;
        // Under "all messages", the attachment and importance filters are stored as off even when
        // their boxes are ticked.
        r.OnlyWithAttachments = !(AllMessagesCheck.IsChecked ?? false) && (AttachmentsCheck.IsChecked ?? false);
        r.OnlyHighImportance = !(AllMessagesCheck.IsChecked ?? false) && (HighImportanceCheck.IsChecked ?? false);
        r.MoveToFolderId = moveToFolderId;
        r.MarkAsRead = MarkReadCheck.IsChecked ?? false;
        r.Flag = FlagCheck.IsChecked ?? false;
        r.AssignCategory = category;
        r.Delete = DeleteCheck.IsChecked ?? false;
        r.ForwardTo = forwardTo;
        r.SaveAttachmentsPattern = savePattern;
        r.SaveAttachmentsPath = savePath;
        r.PlaySoundFile = sound;
        // Cleared for server rules, to match the disabled command controls.
        r.RunCommandId = ServerMode ? string.Empty : commandId;
        r.StopProcessing = StopCheck.IsChecked ?? false;

        var name = Trimmed(NameBox);
        if (name.Length == 0) {
            var folderText = MoveFolderBox.Text ?? string.Empty;
            var commandText = (CommandBox.SelectedItem as Choice)?.Text;
            // Without a name, one is built from the rule description, using the shown folder path
            // and command label for the lookups.
            var described = RuleDescription.Describe(r, _ => folderText, _ => commandText);
            // Descriptions longer than 60 characters are cut. Example: a 75-character description
            // becomes its first 60 characters plus "…".
            name = described.Length > 60 ? described[..60] + "…" : described;
        }
        r.Name = name;
        r.ModifiedUtc = DateTime.UtcNow;
        // The true result tells the caller that _rule now holds the edited values.
        Close(true);
    }
}
