/*
 * Collects a .pst path, a target account or folder and an optional subfolder name, passes them to
 * PstFileReader.ImportAsync and reports the resulting counts. On opening, the target defaults to
 * the local account with no folder. The folder picker can replace it with a writable, non-group
 * folder, which also switches the target to that folder's account. The _cts field doubles as the
 * running flag: StartAsync won't start while it is set, the close button and window closing cancel
 * through it instead of closing, and StartAsync's finally block clears it. The subfolder box
 * follows the file name until the user enters something else.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Import;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.Linux.Views
{
    /// <summary>
    /// Importiert die E-Mails einer Outlook-Datendatei (.pst) in einen Postfach-Ordner,
    /// ohne Outlook: die Datei wird direkt gelesen
    /// (siehe <see cref="PstFileReader"/>). Per Unterordner-Angabe lässt sich der gesamte Baum
    /// unter ein eigenes Verzeichnis legen.
    /// </summary>
    public partial class PstImportWindow : Window
    {
        /// <summary>
        /// These are null only when the parameterless constructor was used; Session then throws,
        /// and StartAsync and ChooseTargetAsync return early.
        /// </summary>
        private readonly ProfileSession? _session;
        private readonly MailFolderTree? _tree;
        /// <summary>
        /// Non-null exactly while an import runs; set and cleared only in StartAsync.
        /// </summary>
        private CancellationTokenSource? _cts;
        private MailAccount? _account;
        private FolderItem? _parent;
        /// <summary>
        /// Last value FileChanged wrote into the subfolder box, used to tell whether the box still
        /// holds an untouched suggestion.
        /// </summary>
        private string _suggestedTarget = string.Empty;

        /// <summary>Parameterloser Konstruktor (auch für den Avalonia-Designer); lädt das XAML.</summary>
        public PstImportWindow()
        {
            InitializeComponent();
        }

        public PstImportWindow(ProfileSession session, MailFolderTree tree) : this()
        {
            _session = session;
            _tree = tree;
            UiText.Apply(this);

            BrowseButton.Click += async (_, _) => await BrowseAsync();
            TargetButton.Click += async (_, _) => await ChooseTargetAsync();
            // Noch nicht gewählte Unterordner-Vorbelegung folgt dem Dateinamen.
            FileBox.TextChanged += (_, _) => FileChanged();
            StartButton.Click += async (_, _) => await StartAsync();
            CloseButton.Click += (_, _) =>
            {
                // While importing, the button only requests cancellation; the dialog stays open
                // until StartAsync resets _cts, and a further click then closes it.
                if (_cts != null) _cts.Cancel();
                else Close();
            };
            // Laufender Import darf den Dialog nicht zufällig schließen.
            Closing += (_, e) =>
            {
                // Without an import, closing proceeds normally; otherwise the import is cancelled
                // and this close is vetoed, so the user closes again afterwards.
                if (_cts == null) return;
                _cts.Cancel();
                e.Cancel = true;
            };
            // Until this completes successfully, _account stays null and StartAsync does nothing.
            Opened += async (_, _) => await LoadTargetAsync();
        }

        private ProfileSession Session => _session ?? throw new InvalidOperationException();

        // ---------------- Ziel ----------------

        private async Task LoadTargetAsync()
        {
            try
            {
                // Vorgabe: das lokale Konto, ohne Ordner.
                var account = await Session.Accounts.GetLocalAccountAsync();
                await SetTargetAsync(account, null);
            }
            catch (Exception exception)
            {
                await Dialogs.ErrorAsync(this, L.T("Ordner laden"), exception);
            }
        }

        /// <summary>
        /// Builds the breadcrumb by walking ParentId links upward from the chosen folder and
        /// inserting each name at the front. For example, folder "Projekte" under "Archiv" in
        /// account "Privat" gives "Privat › Archiv › Projekte".
        /// </summary>
        private async Task SetTargetAsync(MailAccount account, FolderItem? parent)
        {
            _account = account;
            _parent = parent;
            var parts = new System.Collections.Generic.List<string>();
            if (parent != null)
            {
                // ToDictionary throws on duplicate folder Ids; both callers catch that and show an
                // error.
                var folders = (await Session.Store.GetFoldersAsync(account.Id))
                    .ToDictionary(folder => folder.Id);
                // The walk ends at a root, at a ParentId missing from the dictionary, or after 50
                // names, so cyclic parent links cannot loop forever.
                for (FolderItem? folder = parent; folder != null && parts.Count < 50; folder = folder.ParentId != null ? folders.GetValueOrDefault(folder.ParentId) : null)
                    parts.Insert(0, folder.Name);
            }
            parts.Insert(0, account.DisplayName);
            TargetBox.Text = string.Join(" › ", parts);
        }

        private async Task ChooseTargetAsync()
        {
            if (_tree == null) return;
            var folder = await FolderPickerWindow.PickAsync(this, _tree, L.T("Zielordner wählen"));
            if (folder == null) return;
            // Group mailboxes and read-only folders are rejected here, so the previous target
            // stays in place.
            if (GraphConnector.IsGroupMailbox(folder.Mailbox))
            {
                await Dialogs.InfoAsync(this, Title ?? string.Empty,
                    L.T("In eine Microsoft-365-Gruppe lassen sich keine Nachrichten importieren. Bitte einen anderen Zielordner wählen."));
                return;
            }
            if (folder.ReadOnly)
            {
                await Dialogs.InfoAsync(this, Title ?? string.Empty,
                    L.T("In diesen Ordner kann nicht geschrieben werden. Bitte einen anderen Zielordner wählen."));
                return;
            }
            try
            {
                // Ziel wird das Konto, zu dem der gewählte Ordner gehört.
                var account = await Session.Mail.GetAccountAsync(folder.AccountId);
                if (account != null) await SetTargetAsync(account, folder);
            }
            catch (Exception exception)
            {
                await Dialogs.ErrorAsync(this, L.T("Ordner laden"), exception);
            }
        }

        // ---------------- Datei ----------------

        private async Task BrowseAsync()
        {
            var files = await StorageProvider.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = L.T("Outlook-Datendatei wählen"),
                AllowMultiple = false,
                FileTypeFilter = new[]
                {
                    new Avalonia.Platform.Storage.FilePickerFileType(L.T("Outlook-Datendateien"))
                    {
                        // Both spellings are listed so upper-case extensions match on
                        // case-sensitive file systems.
                        Patterns = new[] { "*.pst", "*.PST" }
                    }
                }
            });
            if (files.Count > 0)
            {
                // TryGetLocalPath yields null for items without a local path; the box is then left
                // as it was.
                var path = files[0].TryGetLocalPath();
                if (path != null) FileBox.Text = path;
            }
        }

        private void FileChanged()
        {
            // Suggestion is the bare file name, e.g. "/home/x/archiv 2020.pst" gives "archiv
            // 2020".
            var suggestion = Path.GetFileNameWithoutExtension((FileBox.Text ?? string.Empty).Trim());
            var current = (SubfolderBox.Text ?? string.Empty).Trim();
            // Nur übernehmen, was noch niemand angefasst hat – getippte Angaben sind heilig.
            if (current.Length == 0 || current == _suggestedTarget)
                SubfolderBox.Text = _suggestedTarget = suggestion;
        }

        // ---------------- Import ----------------

        private async Task StartAsync()
        {
            // Ignores clicks while a run is active or before a target account is known.
            if (_session == null || _cts != null || _account == null) return;
            // Surrounding double quotes are removed, as in a pasted quoted path.
            var path = (FileBox.Text ?? string.Empty).Trim().Trim('"');
            if (path.Length == 0 || !File.Exists(path))
            {
                await Dialogs.InfoAsync(this, Title ?? string.Empty,
                    L.T("Bitte eine vorhandene Outlook-Datendatei (.pst) wählen."));
                return;
            }
            var subfolder = (SubfolderBox.Text ?? string.Empty).Trim();
            // Importing straight into an account root is refused; either a subfolder name or a
            // folder target is required.
            if (subfolder.Length == 0 && _parent == null)
            {
                await Dialogs.InfoAsync(this, Title ?? string.Empty,
                    L.T("Bitte einen Unterordner angeben oder als Zielordner einen Ordner statt des Kontos wählen."));
                return;
            }
            var target = new PstImportTarget(_account, _parent, subfolder);
            // Display path for the final message, taken from the breadcrumb as it stands at start.
            var targetPath = TargetBox.Text + (subfolder.Length > 0 ? " › " + subfolder : string.Empty);
            // Only decides whether the summary mentions the background upload.
            var upload = MailService.HasRemoteFolders(_account);

            _cts = new CancellationTokenSource();
            SetBusy(true);
            StatusText.Text = L.T("Outlook-Datendatei wird geöffnet…");
            var progress = new Progress<string>(text => StatusText.Text = text);
            try
            {
                var result = await PstFileReader.ImportAsync(_session, path, target, progress, _cts.Token);
                // Singular text only for exactly one message; zero or more uses the plural form.
                var text = result.Messages == 1
                    ? L.T("1 Nachricht in {0} Ordnern übernommen.", result.Folders)
                    : L.T("{0} Nachrichten in {1} Ordnern übernommen.", result.Messages, result.Folders);
                if (result.Duplicates > 0)
                    text += " " + L.T("{0} waren schon vorhanden.", result.Duplicates);
                if (result.NotMail > 0)
                    text += " " + L.T("{0} Elemente sind keine E-Mails (z. B. Besprechungsanfragen) und wurden ausgelassen.", result.NotMail);
                StatusText.Text = text;
                var message = text + Environment.NewLine + Environment.NewLine
                    + L.T("Sie finden die Nachrichten unter „{0}“.", targetPath);
                if (upload && result.Messages > 0)
                    message += " " + L.T("Sie werden im Hintergrund auf den Server hochgeladen; bei vielen Nachrichten kann das eine Weile dauern.");
                // At most 15 error lines are listed, with an ellipsis line when more exist.
                if (result.Errors.Count > 0)
                    message += Environment.NewLine + Environment.NewLine
                        + L.T("Nicht übernommen ({0}):", result.Errors.Count) + Environment.NewLine
                        + string.Join(Environment.NewLine, result.Errors.Take(15))
                        + (result.Errors.Count > 15 ? Environment.NewLine + "…" : string.Empty);
                await Dialogs.InfoAsync(this, Title ?? string.Empty, message);
            }
            catch (OperationCanceledException)
            {
                // Messages imported before the cancellation remain in the target.
                StatusText.Text = L.T("Abgebrochen. Bereits übernommene Nachrichten bleiben; ein erneuter Import ergänzt den Rest.");
            }
            catch (Exception exception)
            {
                StatusText.Text = L.T("Fehler: ") + exception.Message;
                await Dialogs.ErrorAsync(this, L.T("PST-Import"), exception);
            }
            finally
            {
                // Runs on success, cancellation and failure alike, so the dialog always returns to
                // its idle state and can be closed or restarted.
                _cts.Dispose();
                _cts = null;
                SetBusy(false);
            }
        }

        /// <summary>
        /// Toggles the progress bar, locks every input, relabels the close button as cancel and
        /// shows a wait cursor while busy.
        /// </summary>
        private void SetBusy(bool busy)
        {
            Progress.IsVisible = busy;
            FileBox.IsEnabled = BrowseButton.IsEnabled = TargetButton.IsEnabled =
                SubfolderBox.IsEnabled = StartButton.IsEnabled = !busy;
            CloseButton.Content = busy ? L.T("Abbrechen") : L.T("Schließen");
            Cursor = busy ? new Cursor(StandardCursorType.Wait) : null;
        }
    }
}
