/*
 * Lets the user build a chart from pasted data, with a live preview. Any change to the kind,
 * title, data or either checkbox reruns UpdatePreview, which parses the text into a fresh
 * ChartSpec, renders it to PNG bytes and shows them. The last spec and bytes stay in fields so
 * that OK can close the dialog with image HTML built from them. Cancel closes with null.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Imaging;
using WelnoTix.MailClient.IxneVio.Services;
using System;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Dialog zum Einfügen eines einfachen Diagramms in den HTML-Text: Art, Daten
/// (Excel-Einfügen), Werte/Legende, Titel – mit Live-Vorschau. Liefert die
/// Zeile <c>&lt;img src="data:..."&gt;</c> als Ergebnis.
/// </summary>
public partial class ChartWindow : Window
{
    private byte[] _png = Array.Empty<byte>();
    private ChartSpec _spec = new();

    public ChartWindow()
    {
        InitializeComponent(true);
        UiText.Apply(this);
        KindBox.ItemsSource = ComposeObjects.ChartKindNames();
        // This selection happens before the handlers are attached, so the explicit call at the end
        // builds the first preview.
        KindBox.SelectedIndex = 0;
        DataBox.Text = ComposeObjects.ChartSample();
        KindBox.SelectionChanged += (_, _) => UpdatePreview();
        TitleBox.TextChanged += (_, _) => UpdatePreview();
        DataBox.TextChanged += (_, _) => UpdatePreview();
        ValuesCheck.IsCheckedChanged += (_, _) => UpdatePreview();
        LegendCheck.IsCheckedChanged += (_, _) => UpdatePreview();
        OkButton.Click += (_, _) => Close(ComposeObjects.ImageHtml(_png, _spec.Width,
                                          _spec.Title.Length > 0 ? _spec.Title : L.T("Diagramm")));
        CancelButton.Click += (_, _) => Close(null);
        UpdatePreview();
    }

    private void UpdatePreview()
    {
        if (KindBox.SelectedIndex < 0) return;
        var spec = new ChartSpec
        {
            Kind = (ChartKind)KindBox.SelectedIndex,
            Title = (TitleBox.Text ?? string.Empty).Trim(),
            ShowValues = ValuesCheck.IsChecked == true,
            ShowLegend = LegendCheck.IsChecked == true
        };
        ChartData.Parse(DataBox.Text ?? string.Empty, spec, L.T("Reihe"));
        _spec = spec;
        _png = ChartRenderer.Render(spec);
        using var stream = new System.IO.MemoryStream(_png);
        Preview.Source = new Avalonia.Media.Imaging.Bitmap(stream);
        // OK stays disabled while parsing yields no series or no categories, for example on empty
        // data.
        OkButton.IsEnabled = spec.Series.Count > 0 && spec.Categories.Count > 0;
    }
}
