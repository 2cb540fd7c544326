using System.Drawing;

namespace WelnoTix.Windows.Forms.Extensions;

/// <summary>
/// Kleines Fenster, das den Fortschritt einer längeren Arbeit (z. B. Hilfe-Update) anzeigt.
/// </summary>
public class frmStatus : Form
{
    private readonly Label lblStatus;

    public frmStatus()
    {
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        StartPosition = FormStartPosition.CenterScreen;
        ShowInTaskbar = false;
        ControlBox = false;
        TopMost = true;
        ClientSize = new Size(320, 60);
        lblStatus = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
        Controls.Add(lblStatus);
    }

    /// <summary>Zeigt den Stand sofort an, auch während der Oberflächen-Thread arbeitet.</summary>
    public void SetStatus(string text)
    {
        lblStatus.Text = text;
        lblStatus.Refresh();
    }
}
