using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Inserts a rendered SmartArt-like graphic into the composer. The dialog takes a layout, a
/// color set and the entries - one per line - and leaves the generated HTML in <see cref="Html"/>.
/// </summary>
public partial class SmartArtDialog : Form
{
    /// <summary>The generated HTML; only valid when the dialog was confirmed.</summary>
    public string Html { get; private set; } = string.Empty;

    public SmartArtDialog()
    {
        InitializeComponent();
        Localization.WinForms.Localizer.Apply(this);
    }

    private void SmartArtDialog_Load(object sender, EventArgs e)
    {
        Icon = IxneVioAppContext.WindowIcon;
        if (DesignMode) return;

        foreach (var layout in Enum.GetValues<SmartArtLayout>())
            cmbLayout.Items.Add(SmartArt.LayoutName(layout));
        for (var i = 0; i < SmartArt.ColorNames.Length; i++)
            cmbColor.Items.Add(SmartArt.ColorName(i));

        cmbColor.SelectedIndex = 0;
        // This raises SelectedIndexChanged, which fills the hint and sample.
        cmbLayout.SelectedIndex = 1;
    }

    /// <summary>
    /// Starts empty so the still-empty text box counts as untouched and the first layout selection
    /// fills in its sample.
    /// </summary>
    private string _sample = string.Empty;

    /// <summary>Switches the placeholder text and the hint to the chosen layout, without
    /// discarding anything the user typed.</summary>
    private void cmbLayout_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (cmbLayout.SelectedIndex < 0) return;
        // The index is cast straight to the enum, so items must stay in Enum.GetValues order with
        // layout values 0, 1, 2 and no gaps.
        var layout = (SmartArtLayout)cmbLayout.SelectedIndex;
        lblHint.Text = SmartArt.Hint(layout);
        // Only replace the entries while they are still the untouched sample of another layout.
        if (txtItems.Text == _sample)
        {
            _sample = SmartArt.Sample(layout);
            txtItems.Text = _sample;
        }
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
        var html = SmartArt.Build((SmartArtLayout)cmbLayout.SelectedIndex, txtItems.Lines, cmbColor.SelectedIndex);
        // An empty result keeps the dialog open and Html unchanged.
        if (html.Length == 0)
        {
            txtItems.Focus();
            return;
        }
        Html = html;
        DialogResult = DialogResult.OK;
        Close();
    }
}
