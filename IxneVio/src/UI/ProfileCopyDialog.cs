/*
 * Copies all data of one mail profile into another one, which is either picked from the list or
 * newly created. Run sets the profile list and the source before the dialog is shown. Load then
 * fills the target box, and UpdateInfo keeps the hint text and the Start button in step with the
 * selection and the _running flag. Start opens a store for each profile and runs ProfileCopier on
 * a worker task, with progress marshalled back to the labels. On success it sets DialogResult OK
 * so that Run returns the selected target. While a copy runs, the close button and closing the
 * window only cancel the token.
 */
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;
using L = WelnoTix.Localization.L;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Dialog zum Übernehmen aller Daten eines Profils in ein anderes.</summary>
public partial class ProfileCopyDialog : Form
{
    /// <summary>
    /// Starts as an empty list so that a dialog built without Run still loads; Run replaces it
    /// through the object initializer.
    /// </summary>
    private ProfileList _list = new();
    private MailProfile? _source;
    private CancellationTokenSource? _cts;
    /// <summary>
    /// True only while a copy is in progress; it blocks the Start button and turns closing into
    /// cancelling.
    /// </summary>
    private bool _running;

    public ProfileCopyDialog()
    {
        InitializeComponent();
        WelnoTix.Localization.WinForms.Localizer.Apply(this);
    }

    /// <summary>Zeigt den Dialog modal; liefert das (angelegte) Zielprofil oder null.</summary>
    public static MailProfile? Run(IWin32Window owner, ProfileList list, MailProfile source)
    {
        // The initializer runs after the constructor but before ShowDialog, so Load already sees
        // the list and the source.
        using var dlg = new ProfileCopyDialog { _list = list, _source = source };
        return dlg.ShowDialog(owner) == DialogResult.OK
            ? dlg.cboTarget.SelectedItem as MailProfile
            : null;
    }

    /// <summary>
    /// Compares ids with the profile of the current session; with no current context the comparison
    /// is false.
    /// </summary>
    private static bool IsOpenHere(MailProfile profile) => IxneVioAppContext.Current?.Session.Profile.Id == profile.Id;

    private void ProfileCopyDialog_Load(object? sender, EventArgs e)
    {
        Icon = IxneVioAppContext.WindowIcon;
        lblSource.Text = _source == null ? string.Empty : $"{_source.Name}  ({_source.StorageDescription})";
        FillTargets();
    }

    private void FillTargets(string? selectId = null)
    {
        cboTarget.Items.Clear();
        // The source is left out by Id, and the rest are sorted by name with current-culture,
        // case-insensitive comparison.
        foreach (var p in _list.Profiles.Where(p => p.Id != _source?.Id).OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            cboTarget.Items.Add(p);
        }

        // A requested id, such as a profile just created, wins; otherwise the first entry is
        // selected, and an empty list leaves nothing selected.
        var select = cboTarget.Items.Cast<MailProfile>().FirstOrDefault(p => p.Id == selectId);
        if (select != null)
        {
            cboTarget.SelectedItem = select;
        }
        else if (cboTarget.Items.Count > 0)
        {
            cboTarget.SelectedIndex = 0;
        }

        UpdateInfo();
    }

    private void UpdateInfo()
    {
        var target = cboTarget.SelectedItem as MailProfile;
        var info = L.T("Übernommen werden Konten, Ordner, Nachrichten mit Inhalt und Anlagen, Termine, Kontakte, Aufgaben, Notizen, Kategorien, Signaturen, Regeln und Optionen. Das Quellprofil bleibt unverändert. Das Zielprofil muss leer sein – am einfachsten mit „Neues Profil…“ anlegen.");
        if (_source != null && IsOpenHere(_source))
        {
            info += L.T(" Das Quellprofil ist gerade geöffnet; neue Nachrichten während der Übernahme kommen im Zielprofil beim nächsten Abgleich.");
        }

        if (target != null)
        {
            info += $"{Environment.NewLine}Ziel: {target.StorageDescription}";
        }

        lblInfo.Text = info;
        // Start needs both an idle dialog and a chosen target.
        btnStart.Enabled = !_running && target != null;
    }

    private void cboTarget_SelectedIndexChanged(object? sender, EventArgs e) => UpdateInfo();

    /// <summary>Legt ein neues Zielprofil an – MongoDB-Profile standardmäßig als Datei, und umgekehrt.</summary>
    private void btnNewTarget_Click(object? sender, EventArgs e)
    {
        if (_source == null)
        {
            return;
        }

        // The new profile uses the other storage kind. For example, a MongoDb source named "Work"
        // gives "Work (Datei)" stored as a file, and any other source gives a MongoDb profile with
        // " (MongoDB)" appended.
        var profile = new MailProfile
        {
            Name = _source.Name + (_source.Storage == StorageKind.MongoDb ? " (Datei)" : " (MongoDB)"),
            Storage = _source.Storage == StorageKind.MongoDb ? StorageKind.File : StorageKind.MongoDb
        };
        if (profile.Storage == StorageKind.File)
        {
            profile.FilePath = ProfileManager.SuggestFilePath(profile.Name);
        }
        else
        {
            profile.MongoConnectionString = AppSettings.Load().Defaults.MongoConnectionString;
            profile.MongoDatabase = ProfileEditDialog.SuggestDatabase(profile.Name);
        }

        // If the user cancels the edit dialog, nothing is added to the list.
        if (!ProfileEditDialog.Edit(this, profile))
        {
            return;
        }

        // The profile stays in the list and gets selected even when saving fails; the error is
        // only shown.
        _list.Profiles.Add(profile);
        try
        {
            ProfileManager.Save(_list);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Profil speichern"), ex);
        }

        FillTargets(profile.Id);
    }

    private async void btnStart_Click(object? sender, EventArgs e)
    {
        if (_source == null || cboTarget.SelectedItem is not MailProfile target)
        {
            return;
        }

        // A target that is open in this window is refused before anything is written.
        if (IsOpenHere(target))
        {
            MessageBox.Show(this, L.T("Das Zielprofil ist in diesem Fenster geöffnet. Bitte ein anderes Zielprofil wählen."), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        var confirm = MessageBox.Show(
            this,
            L.T("Alle Daten aus „{0}“ nach „{1}“ übernehmen?{2}{3}", _source.Name, target.Name, Environment.NewLine, Environment.NewLine) +
            L.T("Das Zielprofil darf dabei nicht in einer anderen Instanz geöffnet sein."),
            Text,
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question);
        if (confirm != DialogResult.Yes)
        {
            return;
        }

        _running = true;
        _cts = new CancellationTokenSource();
        btnStart.Enabled = false;
        btnNewTarget.Enabled = cboTarget.Enabled = false;
        btnClose.Text = L.T("Abbrechen");
        UseWaitCursor = true;

        // The Progress is created on the UI thread, so its callback updates the controls there.
        // Maximum is at least 1 and Value is clamped; Total 0 and Done 0 give Max 1, Value 0 and
        // only the step name.
        var reporter = new Progress<CopyProgress>(p =>
        {
            progress.Maximum = Math.Max(1, p.Total);
            progress.Value = Math.Min(progress.Maximum, p.Done);
            lblProgress.Text = p.Total > 1 ? L.T("{0}: {1} von {2}", p.Step, p.Done, p.Total) : p.Step;
        });
        var sourceStore = _source.CreateStore();
        // Starting equal to the source store lets the finally block tell whether a separate target
        // store was opened; if CreateStore throws, only the source is disposed.
        var targetStore = sourceStore;
        try
        {
            targetStore = target.CreateStore();
            var token = _cts.Token;
            // The token also goes to Task.Run, so a cancel before the task starts ends in
            // OperationCanceledException as well.
            await Task.Run(() => ProfileCopier.CopyAsync(sourceStore, targetStore, reporter, token), token);
            _running = false;

            if (MessageBox.Show(this, L.T("Die Daten wurden nach „{0}“ übernommen.{1}{2}", target.Name, Environment.NewLine, Environment.NewLine) +
                    L.T("Soll dieses Profil künftig beim Start verwendet werden (Standard)?"),
                Text, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
            {
                // If saving the default fails here, the generic catch reports it as an error even
                // though the copy finished.
                _list.DefaultProfileId = target.Id;
                ProfileManager.Save(_list);
            }

            // On a modal dialog this closes the window, and Run then returns the selected target.
            DialogResult = DialogResult.OK;
        }
        catch (OperationCanceledException)
        {
            lblProgress.Text = L.T("Abgebrochen. Das Zielprofil enthält einen Teil der Daten – vor einem neuen Versuch bitte ein neues, leeres Zielprofil verwenden.");
        }
        catch (Exception ex)
        {
            Log.Error("Profil übernehmen", ex);
            lblProgress.Text = L.T("Fehler: ") + ex.Message;
            MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            _running = false;
            sourceStore.Dispose();
            // The target store is disposed only when it is a separate object.
            if (!ReferenceEquals(targetStore, sourceStore))
            {
                targetStore.Dispose();
            }
            UseWaitCursor = false;
            btnClose.Text = L.T("Schließen");
            btnNewTarget.Enabled = cboTarget.Enabled = true;
            UpdateInfo();
        }
    }

    private void btnClose_Click(object? sender, EventArgs e)
    {
        if (_running)
        {
            // Cancel only sends a request; the finally block in btnStart_Click restores the
            // buttons and texts.
            _cts?.Cancel();
            return;
        }

        Close();
    }

    private void ProfileCopyDialog_FormClosing(object? sender, FormClosingEventArgs e)
    {
        if (_running)
        {
            _cts?.Cancel();
            // The window stays open until the copy stops, so the user has to close it again
            // afterwards.
            e.Cancel = true;
        }
    }
}
