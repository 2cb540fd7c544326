/*
 * Shows a dialog where the user picks text, font, shape, style, size, bold and italic, and sees a
 * PNG preview that is rendered again on every change. The constructor fills the pickers and
 * connects each control's change event to UpdatePreview. It then renders once, so a preview and
 * PNG exist before any user input. UpdatePreview keeps the latest PNG bytes and width in fields,
 * and OK passes them to ComposeObjects.ImageHtml as the dialog result, while Cancel closes with
 * null.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Imaging;
using WelnoTix.MailClient.IxneVio.Services;
using System.Linq;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>WordArt-Auswahl: Schrift, Schnitt, Form und Stil live im Vorschau-Bild. OK fügt es als PNG ein (siehe <see cref="ComposeObjects.ImageHtml"/>).</summary>
public partial class WordArtWindow : Window
{
    /// <summary>
    /// Latest rendered PNG, replaced on each successful preview; stays empty if no render has
    /// happened yet.
    /// </summary>
    private byte[] _png = System.Array.Empty<byte>();
    private int _width;

    public WordArtWindow()
    {
        InitializeComponent();
        UiText.Apply(this);

        var names = Avalonia.Media.FontManager.Current.SystemFonts.Select(f => f.Name).Distinct()
            .OrderBy(n => n, System.StringComparer.CurrentCultureIgnoreCase).ToList();
        // Fallback entry so that names[0] below always exists.
        if (names.Count == 0) names.Add("Sans");
        FontBox.ItemsSource = names;
        // Picks the first preferred family that is installed, otherwise the alphabetically first
        // font.
        FontBox.SelectedItem = new[] { "Segoe UI", "Arial", "DejaVu Sans" }.FirstOrDefault(names.Contains) ?? names[0];

        ShapeBox.ItemsSource = ComposeObjects.WordArtShapeNames();
        ShapeBox.SelectedIndex = 0;
        StyleList.ItemsSource = ComposeObjects.WordArtStyleNames();
        StyleList.SelectedIndex = 0;

        TextBox.Text = L.T("Hallo");
        TextBox.TextChanged += (_, _) => UpdatePreview();
        FontBox.SelectionChanged += (_, _) => UpdatePreview();
        ShapeBox.SelectionChanged += (_, _) => UpdatePreview();
        StyleList.SelectionChanged += (_, _) => UpdatePreview();
        SizeBox.ValueChanged += (_, _) => UpdatePreview();
        BoldCheck.IsCheckedChanged += (_, _) => UpdatePreview();
        ItalicCheck.IsCheckedChanged += (_, _) => UpdatePreview();

        OkButton.Click += (_, _) => Close(ComposeObjects.ImageHtml(_png, _width, TextBox.Text ?? string.Empty));
        CancelButton.Click += (_, _) => Close(null);
        UpdatePreview();
    }

    private void UpdatePreview()
    {
        var family = FontBox.SelectedItem as string;
        // Skips rendering while any picker has no selection (index -1), keeping the previous PNG
        // and width.
        if (family == null || ShapeBox.SelectedIndex < 0 || StyleList.SelectedIndex < 0)
        {
            return;
        }

        // The shape index is cast straight to WordArtShape, so the list order must match the enum
        // values.
        var spec = new WordArtSpec
        {
            Text = TextBox.Text ?? string.Empty,
            Family = family,
            Size = (int)(SizeBox.Value ?? 64),
            Bold = BoldCheck.IsChecked ?? false,
            Italic = ItalicCheck.IsChecked ?? false,
            Style = StyleList.SelectedIndex,
            Shape = (WordArtShape)ShapeBox.SelectedIndex,
        };
        _png = WordArtRenderer.Render(spec, out _width, out _);
        using var stream = new System.IO.MemoryStream(_png);
        Preview.Source = new Bitmap(stream);
        // OK stays disabled for blank text; for example "  " trims to length 0.
        OkButton.IsEnabled = (TextBox.Text ?? string.Empty).Trim().Length > 0;
    }
}
