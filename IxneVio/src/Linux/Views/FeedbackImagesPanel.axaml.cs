/*
 * Collects feedback attachments from a file picker, drag and drop, the clipboard and window
 * screenshots, and shows them in ImageList. Files pass through AddStorageItemsAsync, and bitmaps
 * are converted first. Both reach AddAsync, the only place that appends to the private entry list
 * and the one that enforces MaxImages. Every change to the list ends in Refresh, which rebinds the
 * list, disables the remove button and raises AttachmentsChanged. Attachments builds a new list
 * from the entries on each read.
 */
using System.Collections.Generic;
using System.IO;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class FeedbackImagesPanel : UserControl
{
    /// <summary>Höchst­anzahl der Anhänge.</summary>
    public int MaxImages { get; set; } = 5;

    /// <summary>Höchst­größe je Anhang in Bytes.</summary>
    public int MaxBytes { get; set; } = 5 * 1024 * 1024;

    /// <summary>Ob auch andere Dateien als Bilder aufgenommen werden.</summary>
    public bool AcceptFiles { get; set; }

    /// <summary>Fenster für Bildschirmfotos.</summary>
    public Window? CaptureWindow { get; set; }

    /// <summary>Anhänge.</summary>
    public IReadOnlyList<FeedbackAttachment> Attachments =>
        _entries.Select(e => e.Attachment).ToList();

    /// <summary>Änderung der Anhänge.</summary>
    public event EventHandler? AttachmentsChanged;

    /// <summary>
    /// Entries keep insertion order, and each entry carries the display text together with the
    /// attachment that Attachments hands out.
    /// </summary>
    private readonly List<FeedbackImageEntry> _entries = [];
    /// <summary>
    /// Counts screenshots taken with the button, so they are named ScreenshotName(1),
    /// ScreenshotName(2) and so on. Clear does not reset it, and pasted bitmaps always use number
    /// 1.
    /// </summary>
    private int _screenshots;

    /// <summary>Leere Anhang­leiste.</summary>
    public FeedbackImagesPanel()
    {
        InitializeComponent();

        AddButton.Click += async (_, _) => await AddFromPickerAsync();

        PasteButton.Click += async (_, _) =>
        {
            // False means nothing usable was found or an exception was logged, so the user gets a
            // notice. The Ctrl/Command+V path further down shows no such notice.
            if (!await PasteFromClipboardAsync())
            {
                await Dialogs.InfoAsync(Owner, L.T("Bilder"), L.T("In der Zwischenablage ist kein Bild."));
            }
        };

        ScreenshotButton.Click += async (_, _) => await AddScreenshotAsync();

        RemoveButton.Click += (_, _) => RemoveSelected();

        // With no selection collection, the lifted comparison null > 0 yields false, so the button
        // stays disabled.
        ImageList.SelectionChanged += (_, _) =>
            RemoveButton.IsEnabled = ImageList.SelectedItems?.Count > 0;

        // Doppelklick zeigt ein Bild groß.
        ImageList.DoubleTapped += async (_, _) =>
        {
            if (ImageList.SelectedItem is FeedbackImageEntry entry && entry.IsImage
                && entry.Data is { } data)
            {
                await ImageViewerWindow.ShowAsync(Owner, entry.FileName, data);
            }
        };

        ImageList.KeyDown += async (_, e) =>
        {
            if (e.Key == Key.Delete)
            {
                RemoveSelected();
                // Marking the key as handled stops the list from also processing Delete itself.
                e.Handled = true;
            }
            else if (e.Key == Key.V && e.KeyModifiers.HasFlag(PlatformKeys.Command))
            {
                // Handled is set before the await because the routed event finishes routing once
                // the handler first yields.
                e.Handled = true;
                await PasteFromClipboardAsync();
            }
        };

        // Dateien per Ziehen hinzufügen
        DragDrop.SetAllowDrop(this, true);
        // Shows the copy cursor only when the dragged data carries files. Anything else is refused
        // before it is dropped.
        AddHandler(DragDrop.DragOverEvent, (_, e) =>
            e.DragEffects = e.DataTransfer.Contains(DataFormat.File)
                ? DragDropEffects.Copy : DragDropEffects.None);
        AddHandler(DragDrop.DropEvent, async (_, e) =>
        {
            var items = e.DataTransfer.TryGetFiles();
            if (items is not null)
            {
                await AddStorageItemsAsync(items);
            }
        });

        Refresh();
    }

    /// <summary>
    /// Throws when the panel is not hosted in a Window, so dialogs, the picker and screenshots
    /// require the panel to be attached.
    /// </summary>
    private Window Owner => TopLevel.GetTopLevel(this) as Window ?? throw new InvalidOperationException();

    /// <summary>Entfernt alle Anhänge.</summary>
    public void Clear()
    {
        _entries.Clear();
        Refresh();
    }

    /// <summary>Fügt ein Bild aus der Zwischenablage ein; false, wenn keines da ist.</summary>
    public async Task<bool> PasteFromClipboardAsync()
    {
        var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
        if (clipboard is null)
        {
            return false;
        }
        try
        {
            // Kopierte Bilder oder Dateien
            var files = await clipboard.TryGetFilesAsync();
            // Files are tried first. If none are accepted, for example a copied text file while
            // AcceptFiles is false, the code falls through to bitmap data.
            if (files is not null && files.Length > 0)
            {
                // With AcceptFiles, any IStorageFile is taken and folders are excluded. Otherwise
                // only items with a local path that FeedbackImages treats as an image are taken.
                var picked = files.Where(f => AcceptFiles
                    ? f is IStorageFile
                    : f.TryGetLocalPath() is { } p && FeedbackImages.IsImageFile(p)).ToList();
                if (picked.Count > 0)
                {
                    await AddStorageItemsAsync(picked);
                    return true;
                }
            }

            // Bilddaten (Bildschirmfoto­ausschnitt)
            using var bitmap = await clipboard.TryGetBitmapAsync();
            if (bitmap is null)
            {
                return false;
            }
            // The bitmap is converted within MaxBytes before AddAsync applies the count limit.
            await AddAsync(FeedbackImages.FromBitmap(bitmap, FeedbackImages.ScreenshotName(1), MaxBytes));
            return true;
        }
        catch (Exception ex)
        {
            LinuxServices.WriteLog(L.T("Bild aus der Zwischenablage einfügen"), ex);
            return false;
        }
    }

    /// <summary>Ob die Zwischenablage Text enthält.</summary>
    public async Task<bool> ClipboardHasTextAsync()
    {
        var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
        if (clipboard is null)
        {
            return false;
        }
        try
        {
            // Any clipboard failure is read as having no text.
            return !string.IsNullOrEmpty(await clipboard.TryGetTextAsync());
        }
        catch (Exception)
        {
            return false;
        }
    }

    private async Task AddFromPickerAsync()
    {
        var imagesType = new FilePickerFileType(L.T("Bilder")) { Patterns = FeedbackImages.Patterns };
        // The filter order is swapped so that "All files" is listed first when the panel accepts
        // non-image files.
        var anyType = new FilePickerFileType(L.T("Alle Dateien")) { Patterns = ["*"] };
        var files = await Owner.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = L.T("Anhänge hinzufügen"),
            AllowMultiple = true,
            FileTypeFilter = AcceptFiles ? [anyType, imagesType] : [imagesType, anyType]
        });
        await AddStorageItemsAsync(files);
    }

    private async Task AddScreenshotAsync()
    {
        // Without an explicit CaptureWindow, the context window is derived from the owner of the
        // window that hosts this panel.
        var window = CaptureWindow ?? FeedbackUi.ContextWindow(Owner.Owner as Window);
        using var bitmap = FeedbackImages.Capture(window);
        if (bitmap is null)
        {
            return;
        }
        // The counter is raised only after a successful capture, so a failed capture leaves no gap
        // in the numbering.
        _screenshots++;
        await AddAsync(FeedbackImages.FromBitmap(bitmap, FeedbackImages.ScreenshotName(_screenshots), MaxBytes));
    }

    /// <summary>Fügt gewählte, gezogene oder eingefügte Dateien an: Bilder verkleinert, andere Dateien nur, wenn die
    /// Tafel Dateien annimmt und sie klein genug sind.</summary>
    private async Task AddStorageItemsAsync(IEnumerable<IStorageItem> items)
    {
        foreach (var item in items)
        {
            // Items without a local path, or whose file no longer exists, are skipped without a
            // message.
            if (item.TryGetLocalPath() is not { } path || !File.Exists(path))
                continue;
            FeedbackAttachment? attachment;
            string? error;
            // Images go through FromFile, which returns either an attachment or an error. Other
            // files are refused unless AcceptFiles is set, then size-checked, then read whole.
            if (FeedbackImages.IsImageFile(path))
                (attachment, error) = FeedbackImages.FromFile(path, MaxBytes);
            else if (!AcceptFiles)
                (attachment, error) = (null, L.T("„{0}“ ist kein Bild – angehängt werden können nur Bilder.", Path.GetFileName(path)));
            else if (new FileInfo(path).Length > MaxBytes)
                (attachment, error) = (null, L.T("„{0}“ ist zu groß (höchstens {1}).", Path.GetFileName(path), FeedbackAttachments.SizeText(MaxBytes)));
            else
            {
                try
                {
                    (attachment, error) = (new FeedbackAttachment(Path.GetFileName(path), await File.ReadAllBytesAsync(path)), null);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    (attachment, error) = (null, L.T("„{0}“ kann nicht gelesen werden: {1}", Path.GetFileName(path), ex.Message));
                }
            }
            // Per-file errors are shown and the loop moves on to the next item. Only the count
            // limit in AddAsync ends the loop early.
            if (error is not null)
                await Dialogs.InfoAsync(Owner, L.T("Anhänge"), error);
            // A refused attachment (too many) stops the remaining ones.
            else if (attachment is not null && !await AddAsync(attachment))
                return;
        }
    }

    private async Task<bool> AddAsync(FeedbackAttachment attachment)
    {
        // With MaxImages 5 and five entries present, a sixth attachment is refused with a notice
        // and false is returned.
        if (_entries.Count >= MaxImages)
        {
            await Dialogs.InfoAsync(Owner, L.T("Anhänge"),
                L.T("Höchstens {0} Anhänge auf einmal.", MaxImages));
            return false;
        }
        // The label joins the name and size, for example "a.png (" + SizeText(length) + ")", and
        // the attachment itself is kept for Attachments.
        _entries.Add(new FeedbackImageEntry(attachment.FileName, attachment.Data,
            attachment.FileName, attachment.FileName + " (" +
            FeedbackAttachments.SizeText(attachment.Data.Length) + ")", attachment.IsImage)
        {
            Attachment = attachment
        });
        Refresh();
        return true;
    }

    private void RemoveSelected()
    {
        if (ImageList.SelectedItems is not { Count: > 0 } selected)
        {
            return;
        }
        // The selection is copied first, entries are removed one by one, and Refresh then runs
        // once.
        foreach (var entry in selected.OfType<FeedbackImageEntry>().ToList())
        {
            _entries.Remove(entry);
        }
        Refresh();
    }

    private void Refresh()
    {
        // A fresh copy gives ItemsSource a new reference, so the list rebinds. That also drops the
        // selection, which is why the remove button is disabled afterwards.
        ImageList.ItemsSource = _entries.ToList();
        EmptyText.IsVisible = _entries.Count == 0;
        RemoveButton.IsEnabled = false;
        AttachmentsChanged?.Invoke(this, EventArgs.Empty);
    }
}
