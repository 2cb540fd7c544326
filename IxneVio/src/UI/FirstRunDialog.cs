using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Begrüßung beim allerersten Start (kein Konto, keine Importquelle gefunden).
/// Bietet die drei Wege, etwas zu übernehmen, statt einen leeren Mailer zu zeigen.
/// </summary>
public partial class FirstRunDialog : Form
{
    /// <summary>Der vom Anwender gewählte Weg.</summary>
    public FirstRunChoice Choice { get; private set; }

    public FirstRunDialog()
    {
        InitializeComponent();
        // Runs after InitializeComponent, because the controls must exist before their texts can
        // be translated.
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <summary>Im Vordergrund zeigen.</summary>
    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Keeps the welcome dialog from opening behind other windows at start.
        TopMost = true;
        Activate();
        BringToFront();
    }

    private void btnAccount_Click(object sender, EventArgs e) => Pick(FirstRunChoice.Account);
    private void btnSettings_Click(object sender, EventArgs e) => Pick(FirstRunChoice.Settings);
    private void btnProgram_Click(object sender, EventArgs e) => Pick(FirstRunChoice.Program);

    private void Pick(FirstRunChoice choice)
    {
        // Choice is meaningful only when DialogResult is OK. Quit returns Cancel and leaves Choice
        // at its default.
        Choice = choice;
        DialogResult = DialogResult.OK;
        Close();
    }

}
