using System;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.MailClient.Winform;

namespace WelnoTix.MailClient;

/// <summary>
/// Bildeigenschaften: Link, dem ein Klick auf das Bild folgt, Alternativtext und die Breite,
/// in der der Editor das Bild einfügt.
/// </summary>
public partial class ImagePropertiesDialog : Form
{
    private int _naturalWidth;

    public ImagePropertiesDialog()
    {
        InitializeComponent();
        WelnoTix.Localization.WinForms.Localizer.Apply(this);
        Font = MailTheme.UiFont;
    }

    /// <summary>Der Link, den ein Klick auf das Bild öffnet – leer bedeutet „kein Link".</summary>
    public string Link
    {
        get => NormalizeLink(txtLink.Text);
        set => txtLink.Text = value ?? string.Empty;
    }

    /// <summary>Alternativtext, den Mailprogramme anzeigen, wenn das Bild fehlt –
    /// leer lässt das Attribut weg.</summary>
    public string AltText
    {
        get => txtAlt.Text.Trim();
        set => txtAlt.Text = value ?? string.Empty;
    }

    /// <summary>Die Breite, in der der Editor das Bild einfügt, in Pixeln – die Höhe folgt
    /// den Seitenverhältnissen des Bildes.</summary>
    public int ImageWidth
    {
        get => (int)numWidth.Value;
        // Values outside 16 to 2000 are clamped rather than throwing from the NumericUpDown.
        set => numWidth.Value = Math.Clamp(value, (int)numWidth.Minimum, (int)numWidth.Maximum);
    }

    /// <summary>Die Pixelbreite der Bilddatei selbst – der Knopf <c>Originalgröße</c> zeigt
    /// sie an und stellt sie ein.</summary>
    public int NaturalWidth
    {
        get => _naturalWidth;
        set
        {
            _naturalWidth = value;
            // A natural width of zero or less means it is unknown, so the button is disabled and
            // shows no size.
            btnOriginal.Enabled = value > 0;
            btnOriginal.Text = value > 0 ? L.T("&Originalgröße ({0} Pixel)", value) : L.T("&Originalgröße");
        }
    }

    /// <summary>Eine reine Adresse wird zum Klick-Link: mit „@" und ohne „/" als E-Mail
    /// (<c>mailto:</c>), sonst als Website (<c>https://</c>) – schon eingetippte Schemata
    /// bleiben unangetastet.</summary>
    public static string NormalizeLink(string? text)
    {
        var value = (text ?? string.Empty).Trim();
        // A bare scheme, as left over from a placeholder, counts as no link.
        if (value.Length == 0 || value == "https://" || value == "http://")
            return string.Empty;
        // Any colon is treated as an existing scheme, so "host:8080" is also kept unchanged.
        if (value.Contains(':'))
            return value;
        if (!value.Contains('@') || value.Contains('/'))
            return "https://" + value;
        return "mailto:" + value;
    }

    // Events
    private void btnOriginal_Click(object? sender, EventArgs e)
    {
        if (_naturalWidth > 0) ImageWidth = _naturalWidth;
    }

    private void ImagePropertiesDialog_Shown(object? sender, EventArgs e)
    {
        // Selecting the text lets typing replace an existing link at once.
        txtLink.SelectAll();
        txtLink.Focus();
    }
}
