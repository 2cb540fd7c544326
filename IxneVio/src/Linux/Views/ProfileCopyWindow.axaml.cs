/*
 * Shows a modal Avalonia dialog that copies all data of a source mail profile into a target
 * profile chosen from the other profiles in the list. The constructor wires the buttons and fills
 * a combo box of candidate targets sorted by name. NewTargetAsync can create and save a fresh
 * profile that uses the other storage kind, then preselects it. StartAsync asks for confirmation,
 * locks the controls, opens stores for both profiles and runs ProfileCopier on a worker thread,
 * with progress posted back to the UI. The _running flag and _cts are shared with the close
 * handlers, so closing during a copy cancels it instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Übernimmt die Daten eines Profils (Konten, Ordner, Nachrichten samt Anhängen,
/// Termine, Kontakte, Aufgaben, Notizen, Kategorien, Signaturen, Regeln,
/// Optionen) in ein anderes Profil. Das Quellprofil bleibt unverändert.
/// Der Zielspeicher muss leer sein – dieses Fenster legt auf Wunsch ein
/// frisches, leeres Zielprofil (MongoDB- oder Datei-Profil) an.
/// </summary>
public partial class ProfileCopyWindow : Window
{
    /// <summary>
    /// This empty list is only used by the parameterless constructor; the other constructor
    /// replaces it with the caller's list.
    /// </summary>
    private readonly ProfileList _list = new();
    private readonly MailProfile? _source;
    /// <summary>
    /// Runs parallel to the TargetBox items: entry i of the box is _targets[i], and FillTargets
    /// rebuilds both together.
    /// </summary>
    private List<MailProfile> _targets = [];
    private CancellationTokenSource? _cts;
    private bool _running;

    /// <summary>
    /// Only loads the XAML; with no handlers wired and _source null, NewTargetAsync and StartAsync
    /// return early.
    /// </summary>
    public ProfileCopyWindow()
    {
        InitializeComponent();
    }

    public ProfileCopyWindow(ProfileList list, MailProfile source)
        : this()
    {
        _list = list;
        _source = source;
        UiText.Apply(this);

        SourceText.Text = source.Name + "  (" + source.StorageDescription + ")";
        TargetBox.SelectionChanged += (_, _) => UpdateInfo();
        NewTargetButton.Click += async (_, _) => await NewTargetAsync();
        StartButton.Click += async (_, _) => await StartAsync();
        CloseButton.Click += (_, _) =>
        {
            // During a copy, the Close button only requests cancellation; the finally block in
            // StartAsync restores its label.
            if (_running)
            {
                _cts?.Cancel();
            }
            else
            {
                Close(null);
            }
        };
        // Vetoes any close while copying and requests cancellation; the user can close once
        // StartAsync has cleared _running.
        Closing += (_, e) =>
        {
            if (!_running)
            {
                return;
            }
            _cts?.Cancel();
            e.Cancel = true;
        };

        FillTargets(null);
    }

    /// <summary>
    /// Zeigt das Fenster und liefert das Profil, in das übernommen wurde;
    /// <c>null</c> wenn nichts übernommen wurde.
    /// </summary>
    public static async Task<MailProfile?> RunAsync(
        Window? owner, ProfileList list, MailProfile source)
    {
        var window = new ProfileCopyWindow(list, source);
        return await window.ShowDialog<MailProfile?>(owner);
    }

    /// <summary>
    /// Yields null when nothing is selected or the index is out of range, e.g. SelectedIndex -1 on
    /// an empty list.
    /// </summary>
    private MailProfile? Target => TargetBox.SelectedIndex >= 0 && TargetBox.SelectedIndex < _targets.Count
        ? _targets[TargetBox.SelectedIndex]
        : null;

    /// <summary>
    /// Das geöffnete Profil – dieses Fenster darf es nicht als Ziel verwenden
    /// (das Ziel muss exklusiv geschrieben werden können).
    /// </summary>
    private static bool IsOpenHere(MailProfile profile)
    {
        return ProfileSelectWindow.OpenProfileId == profile.Id;
    }

    private void FillTargets(string? selectId)
    {
        // Only the source is excluded here; whether the target is the profile opened in this
        // window is checked later in StartAsync.
        _targets = _list.Profiles
            .Where(p => p.Id != _source?.Id)
            .OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
        TargetBox.ItemsSource = _targets.Select(p => p.Name).ToList();

        // With selectId null, FindIndex returns -1, so the first entry is chosen, or -1 when there
        // are no targets.
        var index = _targets.FindIndex(p => p.Id == selectId);
        TargetBox.SelectedIndex = index >= 0 ? index : (_targets.Count > 0 ? 0 : -1);
        UpdateInfo();
    }

    private void UpdateInfo()
    {
        var target = Target;
        var text = L.T("Übernommen werden Konten, Ordner, Nachrichten mit Inhalt und Anlagen, " +
            "Termine, Kontakte, Aufgaben, Notizen, Kategorien, Signaturen, Regeln und Optionen. " +
            "Das Quellprofil bleibt unverändert. Das Zielprofil muss leer sein – am einfachsten " +
            "mit „Neues Profil…“ anlegen.");
        if (_source is not null && IsOpenHere(_source))
        {
            text += L.T(" Das Quellprofil ist gerade geöffnet; neue Nachrichten während der Übernahme kommen im Zielprofil beim nächsten Abgleich.");
        }
        if (target is not null)
        {
            text += Environment.NewLine + "Ziel: " + target.StorageDescription;
        }
        InfoText.Text = text;
        // Start stays disabled while a copy runs or when no target exists.
        StartButton.IsEnabled = !_running && target is not null;
    }

    /// <summary>
    /// Legt ein frisches, leeres Zielprofil an (die jeweils andere Speicherart
    /// als das Quellprofil, Vorschläge für Datei/Datenbank) und wählt es aus.
    /// </summary>
    private async Task NewTargetAsync()
    {
        if (_source is null)
        {
            return;
        }
        // Flips the storage kind: a File source named "A" gives a MongoDB target named "A
        // (MongoDB)", and any other source gives a File target.
        var profile = new MailProfile
        {
            Name = _source.Name + (_source.Storage == StorageKind.File ? " (MongoDB)" : " (Datei)"),
            Storage = _source.Storage == StorageKind.File ? StorageKind.MongoDb : StorageKind.File
        };
        if (profile.Storage == StorageKind.File)
        {
            profile.FilePath = ProfileManager.SuggestFilePath(profile.Name);
        }
        else
        {
            profile.MongoConnectionString = Program.Settings.Defaults.MongoConnectionString;
            profile.MongoDatabase = ProfileEditWindow.SuggestDatabase(profile.Name);
        }
        // If the edit dialog is cancelled, nothing is added or saved.
        if (!await ProfileEditWindow.EditAsync(this, profile))
        {
            return;
        }
        // The profile stays in the list and is selected even if saving fails; the failure is only
        // reported.
        _list.Profiles.Add(profile);
        try
        {
            ProfileManager.Save(_list);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Profil speichern"), ex);
        }
        FillTargets(profile.Id);
    }

    private async Task StartAsync()
    {
        if (_source is null || Target is not { } target)
        {
            return;
        }
        if (IsOpenHere(target))
        {
            await Dialogs.InfoAsync(this, Title ?? string.Empty,
                L.T("Das Zielprofil ist in diesem Fenster geöffnet. Bitte ein anderes Zielprofil wählen."));
            return;
        }
        var confirm = L.T("Alle Daten aus „{0}“ nach „{1}“ übernehmen?{2}{3}",
                _source.Name, target.Name, Environment.NewLine, Environment.NewLine) +
            L.T("Das Zielprofil darf dabei nicht in einer anderen Instanz geöffnet sein.");
        if (!await Dialogs.ConfirmAsync(this, Title ?? string.Empty, confirm))
        {
            return;
        }

        _running = true;
        _cts = new CancellationTokenSource();
        StartButton.IsEnabled = false;
        NewTargetButton.IsEnabled = false;
        TargetBox.IsEnabled = false;
        CloseButton.Content = L.T("Abbrechen");

        // Created on the UI thread, so reports from the worker run there; Maximum is at least 1,
        // and with Total 0 or 1 only the step name is shown.
        var reporter = new Progress<CopyProgress>(p =>
        {
            Progress.Maximum = Math.Max(1, p.Total);
            Progress.Value = Math.Min(Progress.Maximum, p.Done);
            ProgressText.Text = p.Total > 1
                ? L.T("{0}: {1} von {2}", p.Step, p.Done, p.Total)
                : p.Step;
        });

        // When target.CreateStore throws, targetStore still refers to the source store, and the
        // finally block relies on this.
        var sourceStore = _source.CreateStore();
        // Both come from MailProfile.CreateStore, so they share one type; until the target is
        // created, targetStore only points at the source store.
        var targetStore = sourceStore;
        try
        {
            targetStore = target.CreateStore();
            var token = _cts.Token;
            // Passing the token to Task.Run also raises OperationCanceledException when
            // cancellation happens before the copy starts.
            await Task.Run(() => ProfileCopier.CopyAsync(sourceStore, targetStore, reporter, token), token);
            // Cleared before Close(target), because the Closing handler would otherwise veto the
            // close and cancel again.
            _running = false;
            var ask = L.T("Die Daten wurden nach „{0}“ übernommen.{1}{2}",
                    target.Name, Environment.NewLine, Environment.NewLine) +
                L.T("Soll dieses Profil künftig beim Start verwendet werden (Standard)?");
            if (await Dialogs.ConfirmAsync(this, Title ?? string.Empty, ask))
            {
                _list.DefaultProfileId = target.Id;
                ProfileManager.Save(_list);
            }
            Close(target);
        }
        catch (OperationCanceledException)
        {
            // Copied data is not removed on cancellation, so the target is left partly filled.
            ProgressText.Text = L.T("Abgebrochen. Das Zielprofil enthält einen Teil der Daten – " +
                "vor einem neuen Versuch bitte ein neues, leeres Zielprofil verwenden.");
        }
        catch (Exception ex)
        {
            Log.Error("Profil übernehmen", ex);
            ProgressText.Text = L.T("Fehler: ") + ex.Message;
            await Dialogs.InfoAsync(this, Title ?? string.Empty, ex.Message);
        }
        finally
        {
            _running = false;
            sourceStore.Dispose();
            // Skips the second Dispose when the target store was never created and still refers to
            // the source store.
            if (!ReferenceEquals(targetStore, sourceStore))
            {
                targetStore.Dispose();
            }
            CloseButton.Content = L.T("Schließen");
            NewTargetButton.IsEnabled = true;
            TargetBox.IsEnabled = true;
            // Re-evaluates the Start button from the current selection, now that _running is
            // false.
            UpdateInfo();
        }
    }
}
