/*
 * Shows an image's link, alt text and width for editing, then closes with an edited copy on OK or
 * null on Cancel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Dialog für die Bildeigenschaften; gibt die geänderte Kopie oder null zurück.
/// </summary>
public partial class ImagePropertiesWindow : Window
{
    public ImagePropertiesWindow()
    {
        this.InitializeComponent();
    }

    public ImagePropertiesWindow(EditorImage image) : this()
    {
        UiText.Apply(this);
        LinkBox.Text = image.Href;
        AltBox.Text = image.Alt;
        // A width of zero or less falls back to the natural width, e.g. Width 0 and NaturalWidth
        // 640 shows 640.
        WidthBox.Value = image.Width > 0 ? image.Width : image.NaturalWidth;
        OriginalButton.IsEnabled = image.NaturalWidth > 0;
        OriginalButton.Click += (_, _) => WidthBox.Value = image.NaturalWidth;

        // Texts are trimmed, with null read as empty, and an empty width box keeps the old width.
        OkButton.Click += (_, _) => Close(image with
        {
            Href = (LinkBox.Text ?? string.Empty).Trim(),
            Alt = (AltBox.Text ?? string.Empty).Trim(),
            Width = (int)(WidthBox.Value ?? image.Width)
        });
        CancelButton.Click += (_, _) => Close(null);
    }
}
