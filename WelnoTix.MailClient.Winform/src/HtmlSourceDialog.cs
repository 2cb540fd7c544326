using System.Windows.Forms;
using WelnoTix.MailClient.Winform;

namespace WelnoTix.MailClient;

/// <summary>
/// Dialog zum Bearbeiten des HTML-Quelltexts einer Nachricht.
/// </summary>
public partial class HtmlSourceDialog : Form
{
    public HtmlSourceDialog()
    {
        InitializeComponent();
        // Localisation runs after InitializeComponent so it replaces the designer's German texts.
        WelnoTix.Localization.WinForms.Localizer.Apply(this);
        Font = MailTheme.UiFont;
    }

    /// <summary>Der HTML-Quelltext, der bearbeitet werden soll.</summary>
    public string Html
    {
        get => txtHtml.Text;
        // Null is stored as an empty text, so Html never returns null.
        set => txtHtml.Text = value ?? string.Empty;
    }
}
