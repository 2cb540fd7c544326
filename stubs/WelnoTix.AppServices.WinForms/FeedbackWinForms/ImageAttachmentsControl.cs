// Stand-in for WelnoTix.Feedback.WinForms.ImageAttachmentsControl, the attachment panel of the vendor's WinForms
// feedback windows (no registry serves it): pictures and files from a file dialog, the clipboard, drag and drop or a
// screenshot of the program window, shown as thumbnails.
using System.Drawing;
using WelnoTix.Feedback.Client;

namespace WelnoTix.Feedback.WinForms;

/// <summary>Die Anhänge einer Meldung: Bilder als Vorschau, andere Dateien mit ihrem Namen.</summary>
public class ImageAttachmentsControl : UserControl
{
    private const int ThumbSize = 96;

    private readonly List<FeedbackAttachment> _attachments = [];
    private readonly ListView lstImages;
    private readonly ImageList imgThumbs;
    private readonly Label lblEmpty;
    private readonly Button btnAdd;
    private readonly Button btnPaste;
    private readonly Button btnScreenshot;
    private readonly Button btnRemove;
    /// <summary>Zählt die Bildschirmfotos für fortlaufende Namen.</summary>
    private int _screenshots;

    public ImageAttachmentsControl()
    {
        imgThumbs = new ImageList { ImageSize = new Size(ThumbSize, ThumbSize), ColorDepth = ColorDepth.Depth32Bit };
        lstImages = new ListView
        {
            Name = "lstImages", Dock = DockStyle.Fill, LargeImageList = imgThumbs, View = View.LargeIcon,
            MultiSelect = true, HideSelection = false, AllowDrop = true
        };
        lblEmpty = new Label
        {
            Name = "lblEmpty", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, ForeColor = SystemColors.GrayText,
            Text = L.T("Bilder hierher ziehen, mit Strg+V einfügen oder über die Schaltflächen hinzufügen.")
        };
        btnAdd = new Button { Name = "btnAdd", Text = L.T("Hinzufügen…"), AutoSize = true };
        btnPaste = new Button { Name = "btnPaste", Text = L.T("Einfügen"), AutoSize = true };
        btnScreenshot = new Button { Name = "btnScreenshot", Text = L.T("Bildschirmfoto"), AutoSize = true };
        btnRemove = new Button { Name = "btnRemove", Text = L.T("Entfernen"), AutoSize = true, Enabled = false };
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, WrapContents = false };
        buttons.Controls.AddRange([btnAdd, btnPaste, btnScreenshot, btnRemove]);
        Controls.Add(lblEmpty);
        Controls.Add(lstImages);
        Controls.Add(buttons);
        MinimumSize = new Size(300, 150);

        btnAdd.Click += (_, _) => AddFromDialog();
        btnPaste.Click += (_, _) =>
        {
            if (!PasteFromClipboard())
                MessageBox.Show(this, L.T("In der Zwischenablage ist kein Bild."), L.T("Bilder"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        };
        btnScreenshot.Click += (_, _) => AddScreenshot();
        btnRemove.Click += (_, _) => RemoveSelected();
        lstImages.SelectedIndexChanged += (_, _) => btnRemove.Enabled = lstImages.SelectedIndices.Count > 0;
        lstImages.DoubleClick += (_, _) => ShowSelected();
        lstImages.KeyDown += (_, e) =>
        {
            if (e.KeyCode == Keys.Delete) { RemoveSelected(); e.Handled = true; }
            else if (e.KeyCode == Keys.V && e.Control) { PasteFromClipboard(); e.Handled = true; }
        };
        lstImages.DragEnter += (_, e) =>
            e.Effect = e.Data?.GetDataPresent(DataFormats.FileDrop) == true ? DragDropEffects.Copy : DragDropEffects.None;
        lstImages.DragDrop += (_, e) =>
        {
            if (e.Data?.GetData(DataFormats.FileDrop) is string[] files) AddFiles(files);
        };
        ShowAttachments(false);
    }

    /// <summary>Höchstanzahl der Anhänge.</summary>
    public int MaxImages { get; set; } = 5;

    /// <summary>Höchstgröße je Anhang in Bytes.</summary>
    public int MaxBytes { get; set; } = 5 * 1024 * 1024;

    /// <summary>Ob auch andere Dateien als Bilder aufgenommen werden.</summary>
    public bool AcceptFiles { get; set; }

    /// <summary>Das Fenster für Bildschirmfotos; ohne Angabe das Fenster, dem das Formular dieses Felds gehört.</summary>
    public Form? CaptureWindow { get; set; }

    public IReadOnlyList<FeedbackAttachment> Attachments => _attachments.ToList();

    public event EventHandler? AttachmentsChanged;

    /// <summary>Nimmt einen Anhang auf; <c>false</c> (mit Hinweis), wenn schon so viele da sind, wie erlaubt.</summary>
    public bool Add(FeedbackAttachment attachment)
    {
        if (_attachments.Count >= MaxImages)
        {
            MessageBox.Show(this, L.T("Höchstens {0} Anhänge auf einmal.", MaxImages), L.T("Anhänge"),
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }
        _attachments.Add(attachment);
        ShowAttachments(true);
        return true;
    }

    /// <summary>Entfernt alle Anhänge.</summary>
    public void Clear()
    {
        _attachments.Clear();
        ShowAttachments(true);
    }

    /// <summary>Fügt Bilder (bzw. Dateien) oder Bilddaten aus der Zwischenablage ein; <c>false</c>, wenn nichts Passendes darin ist.</summary>
    public bool PasteFromClipboard()
    {
        try
        {
            if (Clipboard.ContainsFileDropList())
            {
                var files = Clipboard.GetFileDropList().Cast<string>()
                    .Where(f => File.Exists(f) && (AcceptFiles || ImageTools.IsImageFile(f))).ToList();
                if (files.Count > 0)
                {
                    AddFiles(files);
                    return true;
                }
            }
            if (!Clipboard.ContainsImage()) return false;
            using var image = Clipboard.GetImage();
            if (image is null) return false;
            Add(ImageTools.FromImage(image, ImageTools.ScreenshotName(), MaxBytes));
            return true;
        }
        catch (Exception ex) when (ex is System.Runtime.InteropServices.ExternalException or IOException)
        {
            return false;
        }
    }

    private void AddFromDialog()
    {
        using var dialog = new OpenFileDialog
        {
            Title = L.T("Anhänge hinzufügen"),
            Multiselect = true,
            Filter = AcceptFiles
                ? L.T("Alle Dateien") + "|*.*|" + ImageTools.Filter
                : ImageTools.Filter + "|" + L.T("Alle Dateien") + "|*.*"
        };
        if (dialog.ShowDialog(this) == DialogResult.OK) AddFiles(dialog.FileNames);
    }

    private void AddFiles(IEnumerable<string> files)
    {
        foreach (var file in files)
        {
            if (ImageTools.IsImageFile(file))
            {
                var (attachment, error) = ImageTools.FromFile(file, MaxBytes);
                if (attachment is null)
                {
                    MessageBox.Show(this, error, L.T("Anhänge"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    continue;
                }
                if (!Add(attachment)) return;
            }
            else if (AcceptFiles)
            {
                var info = new FileInfo(file);
                if (info.Length > MaxBytes)
                {
                    MessageBox.Show(this, L.T("„{0}“ ist zu groß (höchstens {1}).", info.Name, FeedbackAttachments.SizeText(MaxBytes)),
                        L.T("Anhänge"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    continue;
                }
                if (!Add(new FeedbackAttachment(info.Name, File.ReadAllBytes(file)))) return;
            }
            else
            {
                MessageBox.Show(this, L.T("„{0}“ ist kein unterstütztes Bild (PNG, JPEG, GIF, BMP).", Path.GetFileName(file)),
                    L.T("Anhänge"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }

    private void AddScreenshot()
    {
        var window = CaptureWindow ?? FindForm()?.Owner;
        using var shot = ImageTools.Capture(window);
        if (shot is null) return;
        _screenshots++;
        Add(ImageTools.FromImage(shot, ImageTools.ScreenshotName(_screenshots), MaxBytes));
    }

    private void RemoveSelected()
    {
        foreach (var index in lstImages.SelectedIndices.Cast<int>().OrderByDescending(i => i))
            _attachments.RemoveAt(index);
        ShowAttachments(true);
    }

    /// <summary>Zeigt das gewählte Bild groß.</summary>
    private void ShowSelected()
    {
        if (lstImages.SelectedIndices.Count == 0) return;
        var attachment = _attachments[lstImages.SelectedIndices[0]];
        var image = attachment.IsImage ? ImageTools.Load(attachment.Data) : null;
        if (image is null) return;
        using var viewer = new Form
        {
            Text = attachment.FileName, StartPosition = FormStartPosition.CenterParent, ShowInTaskbar = false,
            ClientSize = new Size(Math.Min(image.Width, 1200), Math.Min(image.Height, 800))
        };
        viewer.Controls.Add(new PictureBox { Dock = DockStyle.Fill, Image = image, SizeMode = PictureBoxSizeMode.Zoom });
        viewer.FormClosed += (_, _) => image.Dispose();
        viewer.ShowDialog(this);
    }

    private void ShowAttachments(bool changed)
    {
        lstImages.BeginUpdate();
        lstImages.Items.Clear();
        foreach (var image in imgThumbs.Images.Cast<Image>().ToList()) image.Dispose();
        imgThumbs.Images.Clear();
        for (var i = 0; i < _attachments.Count; i++)
        {
            var attachment = _attachments[i];
            using var thumb = attachment.IsImage ? ImageTools.Thumbnail(attachment.Data, ThumbSize) : null;
            imgThumbs.Images.Add(Framed(thumb, attachment.FileName));
            lstImages.Items.Add(new ListViewItem(attachment.FileName, i)
            {
                ToolTipText = attachment.FileName + " (" + FeedbackAttachments.SizeText(attachment.Data.Length) + ")"
            });
        }
        lstImages.EndUpdate();
        lblEmpty.Visible = _attachments.Count == 0;
        lstImages.Visible = !lblEmpty.Visible;
        btnRemove.Enabled = false;
        if (changed) AttachmentsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Die Vorschau mittig auf der quadratischen Kachel; ohne Bild die Dateiendung.</summary>
    private static Bitmap Framed(Image? thumb, string fileName)
    {
        var tile = new Bitmap(ThumbSize, ThumbSize);
        using var g = Graphics.FromImage(tile);
        g.Clear(Color.Transparent);
        if (thumb is not null)
        {
            g.DrawImage(thumb, (ThumbSize - thumb.Width) / 2, (ThumbSize - thumb.Height) / 2, thumb.Width, thumb.Height);
        }
        else
        {
            var ext = Path.GetExtension(fileName).TrimStart('.').ToUpperInvariant();
            using var font = new Font(SystemFonts.DefaultFont.FontFamily, 14, FontStyle.Bold);
            TextRenderer.DrawText(g, "📎" + Environment.NewLine + ext, font, new Rectangle(0, 0, ThumbSize, ThumbSize),
                SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
        return tile;
    }
}
