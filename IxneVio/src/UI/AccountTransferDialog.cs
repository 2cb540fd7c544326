using QRCoder;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Konten aufs Handy übertragen: die angehakten Konten mit Einstellungen, auf Wunsch dazu Signaturen
/// samt Einstellungen, als QR-Code. Das Paket ist mit einem frischen Einmalcode verschlüsselt – wer den
/// Code nicht kennt, kommt nicht an die Kennwörter. Zu große Pakete wechseln sich als mehrere QR-Codes ab.
/// </summary>
public class AccountTransferDialog : Form
{
    private readonly ProfileSession? _session;
    private List<MailAccount> _accounts = [];
    private List<SignatureItem> _signatures = [];
    private readonly Dictionary<double, List<SignatureItem>> _shrunk = [];
    private bool _autoSignature;
    private MailFolderTree? _tree;
    private bool _loaded;
    private string _note = string.Empty;
    private DateTime _validUntilUtc;
    private int _generation;
    private readonly List<Bitmap> _parts = [];
    private int _partIndex;
    private System.ComponentModel.IContainer components = null!;
    private Label lblIntro = null!;
    private Label lblAccounts = null!;
    private CheckedListBox clbAccounts = null!;
    private CheckBox chkSignatures = null!;
    private Label lblValid = null!;
    private PictureBox picQr = null!;
    private Label lblCodeCaption = null!;
    private Label lblCode = null!;
    private Label lblHint = null!;
    private Button btnNewCode = null!;
    private Button btnClose = null!;
    private Timer tmrValid = null!;
    private Timer tmrParts = null!;

    public AccountTransferDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
        lblValid.ForeColor = lblHint.ForeColor = Theme.TextMuted;
    }

    public AccountTransferDialog(ProfileSession session) : this()
    {
        _session = session;
    }

    private async void AccountTransferDialog_Shown(object? sender, EventArgs e)
    {
        if (_session == null)
            return;
        try
        {
            // Local accounts are never transferred, so they get no check box.
            _accounts = (await _session.Accounts.GetAllAsync())
                .Where(a => a.Kind != AccountKind.Local)
                .OrderBy(a => a.SortOrder)
                .ToList();
            foreach (var graph in _accounts.Where(a => a.Kind == AccountKind.Microsoft365 && a.LoginName.Length == 0))
            {
                // Anmeldename nachholen, falls er beim Neuanlegen noch nicht feststand.
                graph.LoginName = await GraphAuth.GetLoginNameAsync(graph, _session.Settings);
            }
            _signatures = await _session.Items.GetSignaturesAsync();
            _tree = await MailFolderTree.LoadAsync(_session);
            _autoSignature = (await AppOptions.LoadAsync(_session.Store)).AutoSignature;
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Konten übertragen"), ex);
            return;
        }
        if (IsDisposed)
            return;
        foreach (var account in _accounts)
            clbAccounts.Items.Add(Describe(account), account.Enabled);
        _loaded = true;
        await GenerateAsync();
    }

    private static string Describe(MailAccount a)
    {
        var kind = AccountsDialog.KindText(a.Kind);
        return a.EmailAddress.Length > 0 && a.EmailAddress != a.DisplayName
            ? $"{a.DisplayName} ({kind}, {a.EmailAddress})"
            : $"{a.DisplayName} ({kind})";
    }

    private async void tmrValid_Tick(object? sender, EventArgs e) => await ValidTickAsync();

    private async Task ValidTickAsync()
    {
        var left = _validUntilUtc - DateTime.UtcNow;
        if (left <= TimeSpan.Zero)
        {
            await GenerateAsync();
            return;
        }
        lblValid.Text = _note + L.T("Gültig noch {0}:{1:00} Minuten – danach entsteht ein neuer Code.",
            left.Minutes, left.Seconds);
    }

    private void tmrParts_Tick(object? sender, EventArgs e)
    {
        if (_parts.Count < 2)
            return;
        _partIndex = (_partIndex + 1) % _parts.Count;
        picQr.Image = _parts[_partIndex];
    }

    private async Task GenerateAsync()
    {
        // Each run takes a new number; a run that finishes after a newer one has started is
        // discarded, so only the latest selection reaches the screen.
        var generation = ++_generation;
        tmrValid.Stop();
        tmrParts.Stop();
        if (!_loaded)
            return;
        var selected = clbAccounts.CheckedIndices.Cast<int>().Select(i => _accounts[i]).ToList();
        if (selected.Count == 0)
        {
            ShowNoCode(L.T("Bitte mindestens ein Konto anhaken."));
            return;
        }
        var code = AccountTransfer.NewCode();
        var withSignatures = chkSignatures.Checked;
        var autoSignature = _autoSignature;
        List<byte[]> pngs;
        List<string> omitted;
        try
        {
            // Shrinking signatures and encoding several QR codes runs in the background, so the
            // window does not freeze.
            (pngs, omitted) = await Task.Run(() =>
            {
                var (parts, omittedNames) = AccountTransfer.BuildParts(selected, _signatures, Shrunk, code, withSignatures, autoSignature, _tree);
                return (parts.Count > AccountTransfer.MaxParts ? new List<byte[]>() : parts.Select(QrPng).ToList(), omittedNames);
            });
        }
        catch (Exception ex)
        {
            if (generation == _generation)
                Program.ShowError(L.T("Konten übertragen"), ex);
            return;
        }
        // A newer run is under way, or the window closed while the codes were made.
        if (generation != _generation || IsDisposed)
            return;
        if (pngs.Count == 0)
        {
            ShowNoCode(L.T("Zu viele Konten für die Übertragung – bitte weniger anhaken und nacheinander übertragen."));
            return;
        }
        picQr.Image = null;
        ClearParts();
        foreach (var png in pngs)
            _parts.Add(new Bitmap(new MemoryStream(png)));
        _partIndex = 0;
        picQr.Image = _parts[0];
        if (_parts.Count > 1)
            tmrParts.Start();
        // Shows the code split after the third digit, e.g. "123456" becomes "123 456".
        lblCode.Text = code[..3] + " " + code[3..];
        _validUntilUtc = DateTime.UtcNow + AccountTransfer.Validity;
        _note = omitted.Count > 0
            ? (omitted.Count == 1
                ? L.T("Die Signatur „{0}“ ist zu groß für die Übertragung und wird nicht übertragen. ", omitted[0])
                : L.T("Die Signaturen {0} sind zu groß für die Übertragung und werden nicht übertragen. ",
                    string.Join(", ", omitted.Select(n => "„" + n + "“"))))
            : _parts.Count > 1 ? L.T("{0} QR-Codes wechseln sich ab – das Handy einfach daraufhalten, bis alle gelesen sind. ", _parts.Count) : string.Empty;
        lblValid.ForeColor = omitted.Count > 0 ? Theme.Danger : Theme.TextMuted;
        await ValidTickAsync();
        tmrValid.Start();
    }

    private void ShowNoCode(string text)
    {
        picQr.Image = null;
        ClearParts();
        lblCode.Text = "––– –––";
        lblValid.ForeColor = Theme.TextMuted;
        lblValid.Text = text;
    }

    /// <summary>Die Signaturen mit verkleinerten Bildern, nach Stufe zwischengespeichert.</summary>
    private List<SignatureItem> Shrunk(double scale)
    {
        // Overlapping background runs can fill the cache at the same time.
        lock (_shrunk)
        {
            if (!_shrunk.TryGetValue(scale, out var items))
            {
                items = _signatures.Select(s => new SignatureItem { Id = s.Id, Name = s.Name, Html = TransferImages.Shrink(s.Html, scale) }).ToList();
                _shrunk[scale] = items;
            }
            return items;
        }
    }

    /// <summary>Ein QR-Code als PNG: Schwarz auf Weiß, 8 Pixel je Modul, mit Ruhezone.</summary>
    private static byte[] QrPng(string text)
    {
        using var generator = new QRCodeGenerator();
        using var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.M);
        return new PngByteQRCode(data).GetGraphic(8, drawQuietZones: true);
    }

    private void ClearParts()
    {
        foreach (var bitmap in _parts)
            bitmap.Dispose();
        _parts.Clear();
    }

    private void clbAccounts_ItemCheck(object? sender, ItemCheckEventArgs e)
    {
        // The new state is applied only after this event, so the code is made afterwards. Boxes
        // ticked while the list is filled make none.
        if (_loaded)
            BeginInvoke(async () => await GenerateAsync());
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        tmrValid.Stop();
        tmrParts.Stop();
        picQr.Image = null;
        ClearParts();
        base.OnFormClosed(e);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        lblIntro = new Label();
        lblAccounts = new Label();
        clbAccounts = new CheckedListBox();
        chkSignatures = new CheckBox();
        lblValid = new Label();
        picQr = new PictureBox();
        lblCodeCaption = new Label();
        lblCode = new Label();
        lblHint = new Label();
        btnNewCode = new Button();
        btnClose = new Button();
        tmrValid = new Timer(components);
        tmrParts = new Timer(components);
        ((System.ComponentModel.ISupportInitialize)picQr).BeginInit();
        SuspendLayout();
        lblIntro.Location = new Point(12, 9);
        lblIntro.Name = "lblIntro";
        lblIntro.Size = new Size(636, 36);
        lblIntro.Text = "In der Handy-App unter „Konto hinzufügen“ auf „Vom PC übernehmen“ tippen, den QR-Code scannen und den Code eingeben.";
        lblAccounts.AutoSize = true;
        lblAccounts.Location = new Point(12, 50);
        lblAccounts.Name = "lblAccounts";
        lblAccounts.Text = "Diese Konten übertragen:";
        clbAccounts.CheckOnClick = true;
        clbAccounts.IntegralHeight = false;
        clbAccounts.Location = new Point(12, 70);
        clbAccounts.Name = "clbAccounts";
        clbAccounts.Size = new Size(290, 220);
        clbAccounts.TabIndex = 0;
        clbAccounts.ItemCheck += clbAccounts_ItemCheck;
        chkSignatures.Checked = true;
        chkSignatures.Location = new Point(12, 296);
        chkSignatures.Name = "chkSignatures";
        chkSignatures.Size = new Size(290, 22);
        chkSignatures.TabIndex = 1;
        chkSignatures.Text = "&Signaturen samt Einstellungen mitübertragen";
        chkSignatures.CheckedChanged += async (_, _) => await GenerateAsync();
        lblValid.Location = new Point(12, 322);
        lblValid.Name = "lblValid";
        lblValid.Size = new Size(290, 66);
        picQr.BackColor = Color.White;
        picQr.Location = new Point(324, 50);
        picQr.Name = "picQr";
        picQr.Size = new Size(318, 318);
        picQr.SizeMode = PictureBoxSizeMode.Zoom;
        lblCodeCaption.AutoSize = true;
        lblCodeCaption.Location = new Point(324, 382);
        lblCodeCaption.Name = "lblCodeCaption";
        lblCodeCaption.Text = "Code:";
        lblCode.AutoSize = true;
        lblCode.Font = new Font("Segoe UI", 20F, FontStyle.Bold);
        lblCode.Location = new Point(370, 370);
        lblCode.Name = "lblCode";
        lblCode.Text = "––– –––";
        lblHint.Location = new Point(12, 412);
        lblHint.Name = "lblHint";
        lblHint.Size = new Size(636, 36);
        lblHint.Text = "Der QR-Code enthält die Kennwörter verschlüsselt; entschlüsseln lassen sie sich nur mit dem Code. Microsoft-365-Konten melden sich am Handy einmal neu an.";
        btnNewCode.Location = new Point(460, 456);
        btnNewCode.Name = "btnNewCode";
        btnNewCode.Size = new Size(88, 27);
        btnNewCode.TabIndex = 2;
        btnNewCode.Text = "&Neuer Code";
        btnNewCode.Click += async (_, _) => await GenerateAsync();
        btnClose.DialogResult = DialogResult.Cancel;
        btnClose.Location = new Point(554, 456);
        btnClose.Name = "btnClose";
        btnClose.Size = new Size(88, 27);
        btnClose.TabIndex = 3;
        btnClose.Text = "Schließen";
        tmrValid.Interval = 1000;
        tmrValid.Tick += tmrValid_Tick;
        tmrParts.Interval = 700;
        tmrParts.Tick += tmrParts_Tick;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnClose;
        ClientSize = new Size(660, 495);
        Controls.AddRange([lblIntro, lblAccounts, clbAccounts, chkSignatures, lblValid, picQr, lblCodeCaption, lblCode, lblHint, btnNewCode, btnClose]);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "AccountTransferDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Konten aufs Handy übertragen";
        Shown += AccountTransferDialog_Shown;
        ((System.ComponentModel.ISupportInitialize)picQr).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
