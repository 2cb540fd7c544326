/*
 * A borderless start window shows the logo, the name, the version and the profile being opened.
 * ShowFor builds, fills, shows and paints it in one call and returns it to the caller. Colours
 * come from Theme, and OnPaint draws a thin frame because the form has no border of its own.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Profiles;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Startbild, solange ein Profil geöffnet wird: Logo, Name, Version und welches Profil geöffnet wird.
/// Schließt sich beim Entsorgen.
/// </summary>
public class SplashForm : Form
{
    private PictureBox picLogo = null!;
    private Label lblName = null!;
    private Label lblProfile = null!;
    private Label lblVersion = null!;

    public SplashForm()
    {
        InitializeComponent();
        Icon = IxneVioAppContext.WindowIcon;
        BackColor = Theme.Surface;
        lblName.ForeColor = Theme.AccentDark;
        lblProfile.ForeColor = Theme.Text;
        lblVersion.ForeColor = Theme.TextMuted;
    }

    /// <summary>Zeigt das Startbild für das Öffnen von <paramref name="profile"/> sofort an.</summary>
    public static SplashForm ShowFor(MailProfile profile)
    {
        var splash = new SplashForm();
        // The logo is requested at 64 logical pixels scaled to the monitor's DPI, matching the
        // 64-by-64 picture box.
        splash.picLogo.Image = DialogHelper.Logo(splash.LogicalToDeviceUnits(64));
        splash.lblProfile.Text = L.T("Profil „{0}“ wird geöffnet …", profile.Name);
        splash.lblVersion.Text = L.T("Version ") + DialogHelper.AppVersion;
        splash.Show();
        // Painted at once: the caller pumps messages only while it waits.
        splash.Update();
        return splash;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        using var pen = new Pen(Theme.Border);
        // Subtracting 1 keeps the right and bottom edges of the rectangle inside the client area.
        e.Graphics.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
    }

    private void InitializeComponent()
    {
        picLogo = new PictureBox();
        lblName = new Label();
        lblProfile = new Label();
        lblVersion = new Label();
        ((System.ComponentModel.ISupportInitialize)picLogo).BeginInit();
        SuspendLayout();
        picLogo.Location = new Point(24, 28);
        picLogo.Name = "picLogo";
        picLogo.Size = new Size(64, 64);
        picLogo.SizeMode = PictureBoxSizeMode.Zoom;
        lblName.AutoSize = true;
        lblName.Font = new Font("Segoe UI", 20F, FontStyle.Bold);
        lblName.Location = new Point(100, 28);
        lblName.Name = "lblName";
        lblName.Text = "IxneVio";
        lblProfile.Location = new Point(102, 72);
        lblProfile.Name = "lblProfile";
        lblProfile.Size = new Size(300, 40);
        lblProfile.UseMnemonic = false;
        lblVersion.Location = new Point(102, 118);
        lblVersion.Name = "lblVersion";
        lblVersion.Size = new Size(300, 20);
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(420, 160);
        Controls.AddRange([picLogo, lblName, lblProfile, lblVersion]);
        FormBorderStyle = FormBorderStyle.None;
        Name = "SplashForm";
        ShowInTaskbar = true;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "IxneVio";
        ((System.ComponentModel.ISupportInitialize)picLogo).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
