/*
 * Lets the user pick a source program, read its items into a checked, grouped list and then import
 * the checked items into the open session. Picking a source resets the option boxes, the profile
 * row and the list. A scan builds an options snapshot and replaces `_entries` with the result of
 * `OutlookImporter.ScanAsync`. `FillList` mirrors `_entries` into `lvItems`, each item tagged with
 * its entry, so ticking a row writes `Selected` straight back into the entry. Import sends the
 * selected, importable entries to `ImportAsync` and then marks them as existing. `_busy` and
 * `_cts` tie both long operations to the close button, which cancels instead of closing while work
 * runs.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using WelnoTix.MailClient.IxneVio.Import;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Uebernimmt Einstellungen und Inhalte aus Outlook, Thunderbird oder eM Client.
/// Das jeweilige Programm wird immer nur gelesen.
/// </summary>
public partial class OutlookImportDialog : Form
{
    /// <summary>Die Programme in der Combobox, in dieser Reihenfolge.</summary>
    private static readonly ImportSource[] Sources =
    [
        ImportSource.Outlook,
        ImportSource.Thunderbird,
        ImportSource.EmClient,
    ];

    /// <summary>
    /// Null when the parameterless constructor is used; scanning and importing then return at once.
    /// </summary>
    private readonly ProfileSession? _session;
    /// <summary>
    /// Result of the last scan, replaced on every scan and cleared on every source change. The list
    /// rows hold these same objects in `Tag`, so row checks and `Selected` stay in step.
    /// </summary>
    private List<OutlookImportEntry> _entries = [];
    /// <summary>Weitere .oft-Dateien, die im Dialog dazugewaehlt wurden.</summary>
    private readonly List<string> _extraOftFiles = [];
    /// <summary>
    /// A new instance is created per scan or import; `FormClosing` cancels it while `_busy` is set.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Set only by `SetBusy`; blocks closing, keeps the import button disabled and makes
    /// `DetectRunningProfileAsync` drop its late result.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// True while `FillList` rebuilds the rows, so `lvItems_ItemCheck` ignores the check changes
    /// that creating items raises.
    /// </summary>
    private bool _filling;
    /// <summary>
    /// The order matches the rows of `clbProfiles`, because `FillProfiles` adds them in this order;
    /// `SelectedProfiles` maps checked row indices back through it.
    /// </summary>
    private List<OutlookProfile> _profiles = [];
    /// <summary>
    /// Three states chosen in `FillProfiles`: null means nothing detected, an empty string means
    /// running but the name could not be read, otherwise it holds the running profile's name.
    /// </summary>
    private string? _runningProfile;
    /// <summary>Ob die Profil-Zeile samt Profilliste ueberhaupt gezeigt wird. Sie erscheint
    /// nur, wenn mehr als ein Outlook-Profil vorhanden ist.</summary>
    private bool _profilesShown = true;
    /// <summary>So weit rueckt "Was einlesen" hoch, wenn die Profil-Zeile ausgeblendet ist.</summary>
    private int _profilesShift;

    /// <summary>
    /// `Apply` runs after `InitializeComponent`, so every control it translates already exists.
    /// </summary>
    public OutlookImportDialog() { InitializeComponent(); Localization.WinForms.Localizer.Apply(this); }

    public OutlookImportDialog(ProfileSession session) : this() => _session = session;

    /// <summary>
    /// Before `Load` fills the combo the index is -1, which falls back to Outlook; otherwise the
    /// index maps into `Sources`, because the combo items are added in that order.
    /// </summary>
    private ImportSource Source =>
        cboSource.SelectedIndex < 0 ? ImportSource.Outlook : Sources[cboSource.SelectedIndex];

    private string SourceName => ClientImporter.SourceName(Source);

    private void OutlookImportDialog_Load(object? sender, EventArgs e)
    {
        Icon = IxneVioAppContext.WindowIcon;
        // Setting `SelectedIndex` below raises `cboSource_SelectedIndexChanged`, which does the
        // actual setup of options, profiles and status.
        foreach (var source in Sources)
            cboSource.Items.Add(ClientImporter.SourceName(source));

        // Das erste verfuegbare Programm wird vorgewaehlt.
        var first = Array.FindIndex(Sources, OutlookImporter.IsAvailable);
        // `FindIndex` returns -1 when no program is available, so index 0 is chosen and the
        // handler then shows that it is unavailable.
        cboSource.SelectedIndex = first >= 0 ? first : 0;
    }

    private void cboSource_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // Entries from the previous source are dropped, so an import can never mix sources.
        _entries = [];
        FillList();
        btnImport.Enabled = false;

        var source = Source;
        var sourceAvailable = OutlookImporter.IsAvailable(source);
        // True only for the Outlook source with the classic program present; for example, the
        // Outlook source without it still allows signatures and quick parts, but not accounts,
        // rules or favorites.
        var outlook = source == ImportSource.Outlook && OutlookImporter.OutlookInstalled;

        // Was im angewaehlten Programm gar nicht vorkommt, wird ausgegraut und nicht angehakt.
        Dictionary<CheckBox, bool> options = new()
        {
            [chkAccounts] = source != ImportSource.Outlook || outlook,
            [chkSignatures] = true,
            [chkQuickParts] = source != ImportSource.Thunderbird,
            [chkTemplates] = source == ImportSource.EmClient || outlook,
            [chkCategories] = source != ImportSource.Outlook || outlook,
            [chkRules] = source != ImportSource.Outlook || outlook,
            [chkContacts] = source != ImportSource.Outlook || outlook,
            [chkAppointments] = source != ImportSource.Outlook || outlook,
            [chkFavorites] = outlook,
        };
        // A box is enabled only if the program exists and the option applies to it. The default
        // ticks set here replace the designer's; contacts and appointments always start unticked
        // even when enabled.
        foreach (var (box, available) in options)
        {
            box.Enabled = sourceAvailable && available;
            box.Checked = box.Enabled && box != chkContacts && box != chkAppointments;
        }

        // Only the captions change with the source; the boxes themselves and the options they feed
        // stay the same.
        chkQuickParts.Text = source == ImportSource.EmClient
            ? Localization.L.T("Te&xtbausteine (als Schnelltexte)")
            : Localization.L.T("Sc&hnellbausteine (als Schnelltexte)");
        chkTemplates.Text = source == ImportSource.Outlook
            ? Localization.L.T("&Vorlagen (.oft)") : Localization.L.T("&Vorlagen");
        chkCategories.Text = source == ImportSource.Thunderbird
            ? Localization.L.T("&Kategorien (Schlagwörter)") : Localization.L.T("&Kategorien");
        chkRules.Text = source == ImportSource.Thunderbird
            ? Localization.L.T("&Regeln (Filter)") : Localization.L.T("&Regeln");

        btnScan.Enabled = sourceAvailable;
        btnOftFiles.Visible = source == ImportSource.Outlook;
        // The extra .oft button is shown only for Outlook and works only with the classic program.
        btnOftFiles.Enabled = outlook;

        // With `outlook` false the profile list becomes empty, which hides the profile row.
        LoadProfiles(outlook);
        lblStatus.Text = source switch
        {
            ImportSource.Outlook => !sourceAvailable ? OutlookComReader.NotAvailableText()
                : !outlook && OutlookComReader.NewOutlookInstalled
                    ? Localization.L.T("Nur das neue Outlook ist installiert: Regeln, Kategorien, Konten, Kontakte und Termine lassen sich nur aus Outlook (klassisch) übernehmen, Signaturen und Schnellbausteine schon.")
                : !outlook ? Localization.L.T("Outlook (klassisch) ist nicht installiert – Signaturen und Schnellbausteine lassen sich trotzdem aus den Dateien übernehmen.") : "",
            ImportSource.Thunderbird => sourceAvailable
                ? Localization.L.T("Thunderbird-Profil: {0}", ThunderbirdReader.FindProfile())
                : Localization.L.T("Thunderbird wurde auf diesem Rechner nicht gefunden."),
            ImportSource.EmClient => sourceAvailable
                ? Localization.L.T("eM-Client-Daten: {0}", EmClientReader.RootFolder)
                : Localization.L.T("eM Client wurde auf diesem Rechner nicht gefunden."),
            _ => "",
        };
    }

    /// <summary>
    /// Liest die Outlook-Profile und sucht nach dem Profil, mit dem Outlook
    /// gerade laeuft (es ist dann fuer eine weitere Anmeldung gesperrt).
    /// </summary>
    private void LoadProfiles(bool outlookCom)
    {
        // Profiles are read only when classic Outlook is present; otherwise the list is empty.
        _profiles = outlookCom ? OutlookComReader.ReadProfiles() : [];
        _runningProfile = null;
        // The row appears only with two or more profiles; with one, `ProfilesToRead` uses it
        // without asking.
        ShowProfiles(_profiles.Count > 1);

        // Pre-ticks the default profile, else the first one; with no profiles nothing is ticked.
        var check = _profiles.FirstOrDefault(p => p.IsDefault) ?? _profiles.FirstOrDefault();
        FillProfiles(check is null ? [] : [check.Name]);

        // Detection runs only when the choice matters and Outlook is running; the task is
        // deliberately not awaited.
        if (_profiles.Count > 1 && OutlookComReader.IsRunning)
            _ = DetectRunningProfileAsync();
    }

    private void FillProfiles(List<string> check)
    {
        clbProfiles.Items.Clear();
        foreach (var profile in _profiles)
        {
            // The running profile is matched case-insensitively and only flagged in the caption;
            // the underlying name used for reading stays in `_profiles`.
            var text = profile.IsDefault ? Localization.L.T("{0} (Standard)", profile.Name) : profile.Name;
            if (!string.IsNullOrEmpty(_runningProfile)
                && string.Equals(_runningProfile, profile.Name, StringComparison.OrdinalIgnoreCase))
            {
                text += Localization.L.T(" – in Outlook geöffnet");
            }
            // Ticks a row when its name is in `check`, ignoring case.
            clbProfiles.Items.Add(text, check.Contains(profile.Name, StringComparer.OrdinalIgnoreCase));
        }

        lblProfileHint.Text = _runningProfile switch
        {
            null => Localization.L.T("Was in mehreren Profilen vorkommt (z. B. dasselbe Konto), erscheint nur einmal in der Liste. Outlook wird dazu je Profil kurz unsichtbar gestartet und wieder beendet."),
            "" => Localization.L.T("Outlook ist geöffnet – eingelesen werden kann nur das Profil, mit dem es läuft. Zum Einlesen weiterer Profile Outlook bitte schließen."),
            _ => Localization.L.T("Outlook ist mit dem Profil „{0}“ geöffnet – nur dieses lässt sich einlesen. Zum Einlesen weiterer Profile Outlook bitte schließen.", _runningProfile),
        };
    }

    private async Task DetectRunningProfileAsync()
    {
        string? running;
        // The name is read on an STA thread. A COM or invalid-operation failure becomes an empty
        // string, meaning "running, name unknown".
        try { running = await StaThread.RunAsync(OutlookComReader.RunningProfileName); }
        catch (Exception ex) when (ex is COMException or InvalidOperationException)
        {
            running = "";
        }
        // After the await the dialog may be closed, busy, switched to another source or reduced to
        // one profile; the result is then discarded.
        if (IsDisposed || _busy || Source != ImportSource.Outlook || _profiles.Count < 2)
            return;

        _runningProfile = running;
        // Keeps the user's ticks unless the running name matches a known profile, in which case
        // only that one is ticked. For example, profiles A, B and C with "b" running tick only B.
        var check = SelectedProfiles();
        if (!string.IsNullOrEmpty(running) && _profiles.Any(p => string.Equals(p.Name, running, StringComparison.OrdinalIgnoreCase)))
            check = [running];

        FillProfiles(check);
    }

    private List<string> SelectedProfiles() =>
        clbProfiles.CheckedIndices.Cast<int>().Select(i => _profiles[i].Name).ToList();

    /// <summary>Blendet die Profil-Zeile samt "Was einlesen" entsprechend ein oder aus.</summary>
    private void ShowProfiles(bool show)
    {
        // Calls with the current state do nothing, so the shift is never applied twice.
        if (show == _profilesShown)
            return;

        // The distance is measured just before hiding. `_profilesShown` starts true, so a hide
        // always comes before a show; with the designer layout it is 158 - 82 = 76.
        if (!show)
            // Merken, um wieviel "Was einlesen" rueckt.
            _profilesShift = grpWhat.Top - pnlProfiles.Top;
        var shift = show ? _profilesShift : -_profilesShift;

        pnlProfiles.Visible = show;
        grpWhat.Top += shift;
        // The list top moves with the group while its height changes the other way, so its bottom
        // stays put; hiding takes top 276 to 200 and height 268 to 344.
        lvItems.SetBounds(lvItems.Left, lvItems.Top + shift, lvItems.Width, lvItems.Height - shift);
        _profilesShown = show;
    }

    private void ShowProfileColumn(bool show)
    {
        // Adding or removing twice is avoided by comparing with the column's current presence.
        if (show == lvItems.Columns.Contains(colProfile))
            return;

        if (show)
        {
            // Details shrinks to make room but never below 80; with the designer widths, 200 - 125
            // = 75 becomes 80.
            colDetail.Width = Math.Max(80, colDetail.Width - colProfile.Width);
            lvItems.Columns.Add(colProfile);
        }
        else
        {
            lvItems.Columns.Remove(colProfile);
            colDetail.Width += colProfile.Width;
        }
    }

    /// <summary>
    /// Die angehakten Profile bzw. das einzige Profil, wenn die Profil-Liste ausgeblendet ist.
    /// </summary>
    private List<string> ProfilesToRead()
    {
        // Only Outlook reads by profile; other sources get an empty list.
        if (Source != ImportSource.Outlook)
            return [];
        if (_profilesShown)
            return SelectedProfiles();
        // With the row hidden, the only profile is used, or none when there is no profile.
        return _profiles.Count == 1 ? [_profiles[0].Name] : [];
    }

    /// <summary>
    /// A snapshot taken at scan time; the spread copies `_extraOftFiles`, so files added later do
    /// not change a scan already running.
    /// </summary>
    private OutlookImportOptions Options() => new()
    {
        OutlookProfiles = ProfilesToRead(),
        Signatures = chkSignatures.Checked,
        QuickParts = chkQuickParts.Checked,
        Templates = chkTemplates.Checked,
        Categories = chkCategories.Checked,
        Rules = chkRules.Checked,
        Favorites = chkFavorites.Checked,
        Accounts = chkAccounts.Checked,
        Contacts = chkContacts.Checked,
        Appointments = chkAppointments.Checked,
        ExtraTemplateFiles = [.. _extraOftFiles],
    };

    private void btnOftFiles_Click(object? sender, EventArgs e)
    {
        using var dialog = new OpenFileDialog
        {
            Title = Localization.L.T("Weitere Outlook-Vorlagen wählen"),
            Filter = Localization.L.T("Outlook-Vorlagen (*.oft)|*.oft"),
            Multiselect = true,
        };
        if (dialog.ShowDialog(this) != DialogResult.OK)
            return;

        foreach (var file in dialog.FileNames)
        {
            // Duplicates are skipped ignoring case; the list keeps growing across source changes.
            if (!_extraOftFiles.Contains(file, StringComparer.OrdinalIgnoreCase))
                _extraOftFiles.Add(file);
        }
        // Ticks templates so the chosen files are actually read by the next scan.
        chkTemplates.Checked = true;
        lblStatus.Text = _extraOftFiles.Count == 1
            ? Localization.L.T("1 weitere Vorlage gewählt – mit „Einlesen“ in die Liste holen.")
            : Localization.L.T("{0} weitere Vorlagen gewählt – mit „Einlesen“ in die Liste holen.", _extraOftFiles.Count);
    }

    // --- Einlesen -----------------------------------------------------------

    private void SetBusy(bool busy, string text)
    {
        _busy = busy;
        progress.Visible = busy;
        grpWhat.Enabled = !busy;
        pnlProfiles.Enabled = !busy;
        cboSource.Enabled = !busy;
        // Import is possible only when idle and at least one entry is selected.
        btnImport.Enabled = !busy && _entries.Any(x => x.Selected);
        btnSelectAll.Enabled = btnSelectNone.Enabled = !busy;
        // While busy the close button reads as cancel; `OutlookImportDialog_FormClosing` turns the
        // click into a cancellation.
        btnClose.Text = busy ? Localization.L.T("Abbrechen") : Localization.L.T("Schließen");
        UseWaitCursor = busy;
        lblStatus.Text = text;
    }

    private async void btnScan_Click(object? sender, EventArgs e)
    {
        // Without a session nothing can be compared or imported.
        if (_session is null)
            return;

        // Kontakte und Termine eines Microsoft-365-Kontos werden schon mit dem Server
        // abgeglichen – sie aus Outlook zu holen, ergaebe Dubletten.
        if (Source == ImportSource.Outlook
            && (chkContacts.Checked || chkAppointments.Checked)
            && (await _session.Accounts.GetAllAsync()).Any(a => a.Kind == AccountKind.Microsoft365)
            && MessageBox.Show(this, "Kontakte und Termine eines Microsoft-365-Kontos gleicht IxneVio bereits mit dem Server ab. Aus Outlook übernommen würden sie zusätzlich in „Persönliche Ordner“ kopiert (doppelt)." + Environment.NewLine + Environment.NewLine + Localization.L.T("Trotzdem einlesen?"), Text,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            return;

        var options = Options();
        // Signatures, quick parts and templates need no profile; every other option does when the
        // profile row is shown.
        if (_profilesShown && options.OutlookProfiles.Count == 0
            && (options.Accounts || options.Categories || options.Rules || options.Favorites || options.Contacts || options.Appointments))
        {
            MessageBox.Show(this, Localization.L.T("Bitte mindestens ein Outlook-Profil anhaken."), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            clbProfiles.Focus();
            return;
        }

        _cts = new CancellationTokenSource();
        SetBusy(true, Localization.L.T("{0} wird gelesen…", SourceName));
        // `Progress<T>` captures the UI context here, so status texts from the importer are posted
        // back to the UI thread.
        var progress = new Progress<string>(t => lblStatus.Text = t);

        try
        {
            var importer = new OutlookImporter(_session, Source);
            _entries = await importer.ScanAsync(options, progress, _cts.Token);

            FillList();
            // Already existing items come back unselected, so this count can be lower than the
            // total.
            var selected = _entries.Count(x => x.Selected);
            SetBusy(false, _entries.Count == 0
                ? Localization.L.T("Nichts gefunden.")
                : Localization.L.T("{0} Elemente gefunden, {1} zur Übernahme vorgemerkt (bereits vorhandene sind nicht angehakt).", _entries.Count, selected));

            // Notes are shown only after the list and status are updated.
            if (importer.Notes.Count > 0)
            {
                MessageBox.Show(this, string.Join(Environment.NewLine + Environment.NewLine, importer.Notes),
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        catch (OperationCanceledException) { SetBusy(false, "Abgebrochen."); }
        catch (Exception ex)
        {
            // The message goes to the status line and the full exception to the shared error
            // display.
            SetBusy(false, Localization.L.T("Fehler: ") + ex.Message);
            Program.ShowError(Localization.L.T("Einlesen aus {0}", SourceName), ex);
        }
    }

    private void FillList()
    {
        _filling = true;
        lvItems.BeginUpdate();
        lvItems.Items.Clear();
        lvItems.Groups.Clear();
        // The profile column appears only if at least one entry carries a profile.
        ShowProfileColumn(_entries.Any(x => x.Profile.Length > 0));

        // `GroupBy` keeps the order in which each kind first occurs, so groups follow the
        // importer's result order.
        foreach (var grouping in _entries.GroupBy(x => x.Kind))
        {
            // The default arm labels appointments and any kind not listed above.
            var group = new ListViewGroup(grouping.Key switch
            {
                OutlookImportKind.Signature => Localization.L.T("Signaturen"),
                OutlookImportKind.Snippet => Source == ImportSource.EmClient
                    ? Localization.L.T("Schnelltexte (aus Textbausteinen)")
                : Localization.L.T("Schnelltexte (aus Schnellbausteinen)"),
                OutlookImportKind.Template => Localization.L.T("Vorlagen"),
                OutlookImportKind.Category => Localization.L.T("Kategorien"),
                OutlookImportKind.Rule => Localization.L.T("Regeln"),
                OutlookImportKind.Favorite => Localization.L.T("Favoriten (Ordner im Bereich Favoriten anzeigen)"),
                OutlookImportKind.Account => Localization.L.T("Konten"),
                OutlookImportKind.Contact => Localization.L.T("Kontakte → Persönliche Ordner"),
                _ => Localization.L.T("Termine → Persönliche Ordner"),
            });
            lvItems.Groups.Add(group);

            foreach (var entry in grouping)
            {
                // The entry's `Selected` sets the initial tick; entries that cannot be imported
                // are drawn in the muted color.
                var item = new ListViewItem(entry.Name.Length == 0 ? "(ohne Namen)" : entry.Name, group)
                {
                    Tag = entry,
                    Checked = entry.Selected,
                    ForeColor = entry.IsImportable ? Theme.Text : Theme.TextMuted,
                };
                item.SubItems.Add(Localization.L.T(entry.KindText));
                // Falls back to the entry's source when it has no detail text.
                item.SubItems.Add(entry.Detail.Length > 0 ? entry.Detail : entry.Source);
                item.SubItems.Add(entry.StatusText);
                item.SubItems.Add(entry.ProfileText);
                lvItems.Items.Add(item);
            }
        }

        lvItems.EndUpdate();
        _filling = false;
    }

    private void lvItems_ItemCheck(object? sender, ItemCheckEventArgs e)
    {
        // Rows created by `FillList` or without an entry are ignored.
        if (_filling || lvItems.Items[e.Index].Tag is not OutlookImportEntry entry)
            return;

        // Ticking an entry that cannot be imported is undone by rewriting the new value, so the
        // row stays unticked.
        if (!entry.IsImportable && e.NewValue == CheckState.Checked)
        {
            e.NewValue = CheckState.Unchecked;
            return;
        }
        entry.Selected = e.NewValue == CheckState.Checked;
        // `_busy` is checked here as well, so ticking during a run cannot enable import.
        btnImport.Enabled = !_busy && _entries.Any(x => x.Selected);
    }

    private void SetAll(bool value)
    {
        // Setting `Checked` raises `lvItems_ItemCheck`, which updates `Selected` and the import
        // button; entries that cannot be imported are left alone.
        foreach (ListViewItem item in lvItems.Items)
        {
            if (item.Tag is OutlookImportEntry entry && entry.IsImportable)
                item.Checked = value;
        }
    }

    private void btnSelectAll_Click(object? sender, EventArgs e) => SetAll(true);
    private void btnSelectNone_Click(object? sender, EventArgs e) => SetAll(false);

    private async void btnImport_Click(object? sender, EventArgs e)
    {
        if (_session is null)
            return;

        // Both flags are checked, so an entry can only be imported when it is selected and
        // importable.
        var selected = _entries.Where(x => x.Selected && x.IsImportable).ToList();
        if (selected.Count == 0)
            return;

        _cts = new CancellationTokenSource();
        SetBusy(true, Localization.L.T("Übernehmen…"));
        var progress = new Progress<string>(t => lblStatus.Text = t);

        try
        {
            var importer = new OutlookImporter(_session, Source);
            var result = await importer.ImportAsync(selected, chkOverwrite.Checked, progress, _cts.Token);

            // One line per imported kind, showing the count before the kind text taken from the
            // first selected entry of that kind; for example, three signatures give "3 × "
            // followed by that text.
            List<string> messages =
            [
                .. result.Imported.Select(kv => $"{kv.Value} × {Localization.L.T(selected.First(x => x.Kind == kv.Key).KindText)}"),
            ];
            if (result.Skipped > 0)
                messages.Add(Localization.L.T("{0} bereits vorhanden, nicht ersetzt", result.Skipped));
            if (result.Imported.ContainsKey(OutlookImportKind.Account))
                messages.Add(string.Empty + Environment.NewLine + Localization.L.T("Neue Konten: beim ersten Abgleich wird nach Kennwort bzw. Microsoft-365-Anmeldung gefragt."));
            if (result.Imported.ContainsKey(OutlookImportKind.Snippet))
                messages.Add(Localization.L.T("Schnellbausteine finden Sie beim Verfassen unter „Einfügen → Schnellbausteine“ oder mit F3 nach dem Namen."));
            messages.AddRange(result.Notes);
            if (result.Errors.Count > 0)
            {
                messages.Add(string.Empty);
                messages.Add(Localization.L.T("Fehler:"));
                // Only the first 15 errors are listed, which keeps the message box a readable
                // size.
                messages.AddRange(result.Errors.Take(15));
            }

            // The dialog is unlocked before the modal summary appears.
            SetBusy(false, Localization.L.T("Übernahme abgeschlossen."));
            MessageBox.Show(this, string.Join(Environment.NewLine, messages), Text, MessageBoxButtons.OK,
                result.Errors.Count > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);

            // Uebernommene Elemente gelten fortan als vorhanden.
            foreach (var entry in selected)
            {
                // The imported entries count as existing from now on and are unticked, so the
                // rebuilt list cannot offer them again.
                entry.Exists = true;
                entry.Selected = false;
            }
            FillList();
            btnImport.Enabled = false;
        }
        catch (OperationCanceledException) { SetBusy(false, Localization.L.T("Abgebrochen – bereits übernommene Elemente bleiben erhalten.")); }
        catch (Exception ex)
        {
            SetBusy(false, Localization.L.T("Fehler: ") + ex.Message);
            Program.ShowError(Localization.L.T("Aus {0} übernehmen", SourceName), ex);
        }
    }

    /// <summary>Solange eingelesen oder uebernommen wird, bricht Schliessen nur den Vorgang ab.</summary>
    private void OutlookImportDialog_FormClosing(object? sender, FormClosingEventArgs e)
    {
        if (_busy)
        {
            // While work runs, closing, including through `CancelButton` or the window frame, only
            // cancels it and the dialog stays open.
            _cts?.Cancel();
            e.Cancel = true;
        }
    }
}
