/*
 * Shows one feedback submission in a window. On opening it applies the server's upload and text
 * limits, loads the status columns and then the detail, which fills the status, metadata, reply
 * thread and attachment list. The user can reply with attachments, move the submission to another
 * column, open images and save other attachments. Sending and moving both reload the detail
 * afterwards. Every step that awaits the server checks `_closed` before touching controls, so a
 * window closed mid-load is left alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Abgabe-Detailfenster: Verlauf, Antworten, aller Anhänge, Verschieben.</summary>
public partial class FeedbackDetailWindow : Window, IFeedbackWindow
{
    // nur unter diesen Byte-Zahlen wird das Bild zur Vorschau geholt
    private const int PreviewBytes = 10 * 1024 * 1024;

    /// <summary>
    /// Resolved from the theme on every access, while the team colour is created once and never
    /// changes.
    /// </summary>
    private static IBrush GrayBrush => AppTheme.Brush("TextMuted");
    private static readonly IBrush TeamBrush = new SolidColorBrush(Color.FromRgb(0x00, 0x66, 0xcc));

    /// <summary>
    /// Null only when the parameterless constructor is used; every entry point returns early in
    /// that case.
    /// </summary>
    private readonly FeedbackUi? _ui;
    private string _id = string.Empty;
    /// <summary>
    /// Id of the submission's current status, set by ShowColumn; the move button stays disabled
    /// while this column is selected.
    /// </summary>
    private string _columnId = string.Empty;
    /// <summary>
    /// Set by the Closed event and checked after each await so late results are not written into a
    /// closed window.
    /// </summary>
    private bool _closed;
    /// <summary>
    /// Stays empty if loading the columns fails, so ShowColumn finds no match and hides the move
    /// panel.
    /// </summary>
    private List<ColumnItem> _columns = new();

    public FeedbackDetailWindow()
    {
        InitializeComponent();
    }

    public FeedbackDetailWindow(FeedbackUi ui, string id)
        : this()
    {
        _ui = ui;
        _id = id;
        UiText.Apply(this);
        Title = ui.Texts.One;
        SuggestionLabel.Text = ui.Texts.Your;

        ColumnBox.SelectionChanged += (_, _) =>
            MoveButton.IsEnabled = ColumnBox.SelectedItem is ColumnItem c && c.Column.Id != _columnId;
        MoveButton.Click += async (_, _) => await MoveAsync();

        // Uses the trimmed text, so a reply of only spaces keeps the send button disabled.
        ReplyBox.TextChanged += (_, _) => SendButton.IsEnabled = ReplyText.Length > 0;
        // Strg+V mit reinem Text in die Antwort, nicht ins Anhängefeld
        ReplyBox.AddHandler(KeyDownEvent, async (_, e) =>
        {
            // Registered with Tunnel routing, so it runs before the TextBox handles the key. If
            // the clipboard holds text, the TextBox pastes it normally; otherwise the clipboard
            // content goes to the attachments control.
            if (e.Key == Key.V && e.KeyModifiers.HasFlag(PlatformKeys.Command) &&
                !await Attachments.ClipboardHasTextAsync())
                await Attachments.PasteFromClipboardAsync();
        }, Avalonia.Interactivity.RoutingStrategies.Tunnel);

        // Doppelklick öffnet ein Bild bzw. speichert einen anderen Anhang
        ImageList.DoubleTapped += async (_, _) =>
        {
            if (ImageList.SelectedItem is not FeedbackImageEntry entry)
                return;
            // Only images with downloaded bytes open in the viewer; images above the preview limit
            // or that failed to load have null Data and are offered for saving instead.
            if (entry.IsImage && entry.Data is { } data)
                await ImageViewerWindow.ShowAsync(this, entry.FileName, data);
            else
                await SaveAttachmentAsync(entry);
        };

        SendButton.Click += async (_, _) => await SendAsync();
        CloseButton.Click += (_, _) => Close();

        Opened += async (_, _) => await OnOpenedAsync();
        Closed += (_, _) => _closed = true;
    }

    private string ReplyText
    {
        get { return ReplyBox.Text?.Trim() ?? string.Empty; }
    }

    private string Caption
    {
        get { return Title ?? string.Empty; }
    }

    private async Task OnOpenedAsync()
    {
        if (_ui is null)
            return;
        try
        {
            // If the config request fails, the controls keep their defaults and loading continues.
            FeedbackConfig config = await _ui.Client.GetConfigAsync();
            Attachments.MaxImages = config.FilesPerPost;
            Attachments.MaxBytes = config.FileBytes;
            Attachments.AcceptFiles = config.AcceptsFiles;
            ReplyBox.MaxLength = config.MaxTextLength;
        }
        catch (FeedbackException)
        {
        }
        // Columns are loaded first so that ShowColumn, called from ShowDetail, can find the
        // matching column item.
        await LoadColumnsAsync();
        await LoadDetailAsync();
    }

    private async Task LoadColumnsAsync()
    {
        try
        {
            IReadOnlyList<FeedbackStatus> columns = await _ui!.Client.GetColumnsAsync();
            if (_closed)
                return;
            _columns = columns.Select(c => new ColumnItem(c)).ToList();
            ColumnBox.ItemsSource = _columns;
        }
        catch (FeedbackException e) when (e.StatusCode != System.Net.HttpStatusCode.NotFound)
        {
            _ui!.LogError(_ui.Texts.Caption + ": Spalten laden", e);
        }
        catch (FeedbackException)
        {
        }
    }

    private void ShowColumn(FeedbackStatus status)
    {
        _columnId = status.Id;
        // A status missing from the column list gives a null selection and hides the move panel.
        ColumnItem? match = _columns.FirstOrDefault(i => i.Column.Id == status.Id);
        ColumnBox.SelectedItem = match;
        MovePanel.IsVisible = match is not null;
        // Disabled until the user picks a column other than the current one.
        MoveButton.IsEnabled = false;
    }

    private async Task LoadDetailAsync()
    {
        if (_ui is null)
            return;
        Cursor = new Cursor(StandardCursorType.Wait);
        try
        {
            FeedbackDetail detail = await _ui.Client.GetAsync(_id);
            if (_closed)
                return;
            ShowDetail(detail);
            await LoadImagesAsync(detail);
        }
        catch (FeedbackException e)
        {
            // The error replaces the metadata line only while the window is still open; the
            // finally block resets the cursor either way.
            if (!_closed)
                MetaText.Text = _ui.Texts.LoadFailed + e.Message;
        }
        finally
        {
            Cursor = Cursor.Default;
        }
    }

    private void ShowDetail(FeedbackDetail detail)
    {
        // The creation time is converted to local time and shown in the short "g" format.
        Title = $"{_ui!.Texts.One}{L.T(" vom ")}{detail.CreatedUtc.ToLocalTime():g}";
        StatusText.Text = detail.Status.Name + (detail.Status.Done ? " ✓" : string.Empty);
        StatusBadge.Background = FeedbackListWindow.BrushOf(detail.Status.Color);
        ShowColumn(detail.Status);
        // Optional parts are added only when present: an empty version string or a null DoneUtc
        // adds nothing.
        MetaText.Text = L.T("Eingereicht am {0:g}", detail.CreatedUtc.ToLocalTime()) +
            (detail.Version.Length > 0 ? L.T(" mit Version {0}", detail.Version) : string.Empty) +
            (detail.DoneUtc is { } done ? L.T(" · erledigt am {0:d}", done.ToLocalTime()) : string.Empty);
        SuggestionBox.Text = detail.Text.Replace("\r\n", "\n");

        var inlines = new Avalonia.Controls.Documents.InlineCollection();
        // The placeholder is shown only when there are no comments, so the loop below never runs
        // after it.
        if (detail.Comments.Length == 0)
            inlines.Add(new Avalonia.Controls.Documents.Run(L.T("Noch keine Antworten. Sobald es eine gibt, sehen Sie sie hier."))
            {
                Foreground = GrayBrush
            });
        foreach (FeedbackComment comment in detail.Comments)
        {
            // Two line breaks separate consecutive comments; the first comment gets none because
            // the collection is still empty.
            if (inlines.Count > 0)
            {
                inlines.Add(new Avalonia.Controls.Documents.LineBreak());
                inlines.Add(new Avalonia.Controls.Documents.LineBreak());
            }
            // Team replies show the author in team blue; the user's own replies show "Sie" in the
            // default colour (null foreground).
            inlines.Add(new Avalonia.Controls.Documents.Run(comment.FromTeam ? comment.Author : L.T("Sie"))
            {
                FontWeight = FontWeight.Bold,
                Foreground = comment.FromTeam ? TeamBrush : null
            });
            // Images and files are counted together; for example, 2 images and 1 file give " · 3
            // Anhang/Anhänge".
            inlines.Add(new Avalonia.Controls.Documents.Run($"  {comment.CreatedUtc.ToLocalTime():g}" +
                    (comment.Images.Length + comment.Files.Length > 0
                        ? L.T(" · {0} Anhang/Anhänge", comment.Images.Length + comment.Files.Length)
                        : string.Empty))
            {
                Foreground = GrayBrush
            });
            inlines.Add(new Avalonia.Controls.Documents.LineBreak());
            inlines.Add(new Avalonia.Controls.Documents.Run(comment.Text.Replace("\r\n", "\n")));
        }
        ThreadText.Inlines = inlines;
        // Scrolls to the end so the newest reply is visible.
        ThreadScroll.ScrollToEnd();
    }

    /// <summary>
    /// Builds one list from the submission's attachments, labelled with the window text, and each
    /// reply's attachments, labelled with the author or "Sie" plus the short date. Small images are
    /// downloaded one after another, and the list grows as each entry is added.
    /// </summary>
    private async Task LoadImagesAsync(FeedbackDetail detail)
    {
        // Anhänge des Vorschlags zuerst, danach die der Antworten
        List<(FeedbackImageInfo Info, string Label)> all = detail.Attachments
            .Select(i => (i, _ui!.Texts.One)).Concat(detail.Comments
            .SelectMany(c => c.Attachments.Select(i => (i, (c.FromTeam ? c.Author : L.T("Sie")) + " " + c.CreatedUtc.ToLocalTime().ToString("d"))))).ToList();
        ImagesLabel.Text = all.Count == 0 ? L.T("Anhänge: keine")
            : L.T("Anhänge (Doppelklick öffnet bzw. speichert):");
        ImageList.IsVisible = all.Count > 0;

        var entries = new List<FeedbackImageEntry>();
        // The list control starts empty, and a fresh copy of `entries` is assigned after each
        // addition.
        ImageList.ItemsSource = entries.ToList();
        foreach ((FeedbackImageInfo info, string label) in all)
        {
            byte[]? data = null;
            // nur ein Bild unter der Grenze holen, die übrigen dürfen den Speicher nicht füllen
            if (info.IsImage && info.Size <= PreviewBytes)
            {
                // A failed download is logged and the entry is still added with null data, so it
                // can be saved instead of previewed.
                try
                {
                    data = await _ui!.Client.GetImageAsync(detail.Id, info.Id);
                }
                catch (FeedbackException e)
                {
                    _ui!.LogError(_ui.Texts.Caption + ": Bild laden", e);
                }
                if (_closed)
                    return;
            }
            // Images are captioned with the label and other files with their file name; the longer
            // text adds the size and label.
            entries.Add(new FeedbackImageEntry(info.FileName, data,
                    info.IsImage ? label : info.FileName,
                    $"{info.FileName} ({FeedbackAttachments.SizeText(info.Size)}) · {label}", info.IsImage)
            {
                SuggestionId = detail.Id,
                Info = info
            });
            ImageList.ItemsSource = entries.ToList();
            // Drops the local reference before the next download.
            data = null;
        }
    }

    private async Task SaveAttachmentAsync(FeedbackImageEntry entry)
    {
        // Entries without Info carry no attachment id and cannot be downloaded.
        if (_ui is null || entry.Info is null)
            return;
        IStorageFile? file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            SuggestedFileName = entry.FileName,
            Title = L.T("Anhang speichern")
        });
        // Null means the user cancelled the picker.
        if (file is null)
            return;
        Cursor = new Cursor(StandardCursorType.Wait);
        try
        {
            // The target stream is disposed when the block ends, whether or not the download
            // succeeds.
            await using Stream target = await file.OpenWriteAsync();
            await _ui.Client.DownloadAsync(entry.SuggestionId, entry.Info.Id, target);
        }
        catch (Exception e) when (e is FeedbackException or IOException or UnauthorizedAccessException)
        {
            // Resets the cursor before the dialog so it does not stay on wait while the message is
            // shown; finally resets it again.
            Cursor = Cursor.Default;
            await Dialogs.InfoAsync(this, Caption, L.T("Der Anhang konnte nicht gespeichert werden: ") + e.Message);
        }
        finally
        {
            Cursor = Cursor.Default;
        }
    }

    private async Task MoveAsync()
    {
        if (_ui is null || ColumnBox.SelectedItem is not ColumnItem item)
            return;
        // A configured sending block also prevents moving, and its message is shown instead.
        string? blocked = _ui.Options.SendingDisabledMessage;
        if (blocked is not null)
        {
            await Dialogs.InfoAsync(this, Caption, blocked);
            return;
        }
        MoveButton.IsEnabled = false;
        Cursor = new Cursor(StandardCursorType.Wait);
        try
        {
            await _ui.Client.MoveAsync(_id, item.Column.Id);
            // Reloading runs ShowColumn again, which updates `_columnId` and disables the button
            // for the new column.
            await LoadDetailAsync();
        }
        catch (FeedbackException e)
        {
            Cursor = Cursor.Default;
            await Dialogs.InfoAsync(this, Caption, L.T("Das Verschieben ist fehlgeschlagen: ") + e.Message);
            // Re-applies the same rule as the selection handler, so the user can retry.
            MoveButton.IsEnabled = ColumnBox.SelectedItem is ColumnItem c && c.Column.Id != _columnId;
        }
        finally
        {
            Cursor = Cursor.Default;
        }
    }

    // jede Spalte wählbar, ohne Button kein Statuswechsel
    private sealed record ColumnItem(FeedbackStatus Column)
    {
        /// <summary>
        /// Text shown in the column box, with a check mark for columns that count as done.
        /// </summary>
        public override string ToString()
        {
            return Column.Name + (Column.Done ? " ✓" : string.Empty);
        }
    }

    private async Task SendAsync()
    {
        if (_ui is null || ReplyText.Length == 0)
            return;
        string? blocked = _ui.Options.SendingDisabledMessage;
        if (blocked is not null)
        {
            await Dialogs.InfoAsync(this, Caption, blocked);
            return;
        }
        SendButton.IsEnabled = false;
        Cursor = new Cursor(StandardCursorType.Wait);
        try
        {
            // Sends the name configured in the options together with the current attachments.
            await _ui.Client.CommentAsync(_id, _ui.Options.DefaultName, ReplyText, Attachments.Attachments);
            // The reply and attachments are cleared only after a successful send; on failure both
            // stay for a retry.
            ReplyBox.Text = string.Empty;
            Attachments.Clear();
            await LoadDetailAsync();
        }
        catch (FeedbackException e)
        {
            Cursor = Cursor.Default;
            await Dialogs.InfoAsync(this, Caption, L.T("Der Kommentar konnte nicht gesendet werden: ") + e.Message);
        }
        finally
        {
            Cursor = Cursor.Default;
            // Re-enables the button from the current text; after a successful send the box is
            // empty, so it stays disabled.
            SendButton.IsEnabled = ReplyText.Length > 0;
        }
    }
}
