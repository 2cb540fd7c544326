/*
 * Lets the user pick a SmartArt layout and colour and enter one item per line. The window closes
 * with the PNG bytes from SmartArt.Build, or with null on cancel. Changing the layout refreshes
 * the hint. It also swaps in that layout's sample text, but only while the text box still equals
 * the last sample loaded.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.MailClient.IxneVio.Services;
using System.Linq;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// SmartArt zeichnen. Die Einträge trennen sich im Textfeld mit Zeilenumbruch.
/// </summary>
public partial class SmartArtWindow : Window
{
    /// <summary>
    /// Last sample written into ItemsBox. It starts empty, so the first layout selection fills the
    /// still-empty box.
    /// </summary>
    private string _sample = string.Empty;

    public SmartArtWindow()
    {
        InitializeComponent();
        UiText.Apply(this);
        LayoutBox.ItemsSource = System.Enum.GetValues<SmartArtLayout>()
            .Select(SmartArt.LayoutName).ToList();
        ColorBox.ItemsSource = Enumerable.Range(0, SmartArt.ColorNames.Length)
            .Select(SmartArt.ColorName).ToList();
        ColorBox.SelectedIndex = 0;

        LayoutBox.SelectionChanged += (_, _) =>
        {
            if (LayoutBox.SelectedIndex < 0) return;
            // The index is cast to the enum, which relies on LayoutBox listing the enum values in
            // GetValues order.
            var layout = (SmartArtLayout)LayoutBox.SelectedIndex;
            HintText.Text = SmartArt.Hint(layout);
            // Beispiel nachladen, solange Sie noch nichts eingetragen haben.
            if ((ItemsBox.Text ?? string.Empty) == _sample)
            {
                _sample = SmartArt.Sample(layout);
                ItemsBox.Text = _sample;
            }
        };
        // Setting the index raises SelectionChanged, which loads the initial hint and sample.
        LayoutBox.SelectedIndex = 1;

        OkButton.Click += (_, _) =>
        {
            var items = (ItemsBox.Text ?? string.Empty)
                .Split('\n');
            var png = SmartArt.Build((SmartArtLayout)LayoutBox.SelectedIndex, items,
                ColorBox.SelectedIndex);
            // An empty result keeps the window open.
            if (png.Length > 0)
                Close(png);
        };
        CancelButton.Click += (_, _) => Close(null);
    }
}
