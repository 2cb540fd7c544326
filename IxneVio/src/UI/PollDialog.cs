/*
 * Collects a question, answer lines and a reply address, and turns them into an HTML block through
 * Polls.Build. Html is set only when that succeeds, together with DialogResult.OK; the cancel
 * button closes without touching Html, which then stays empty.
 */
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Fügt eine Abstimmung in die Nachricht ein: Frage, Antworten (eine je Zeile) und die Adresse, an der
/// die Stimmen eingehen. Jede Antwort wird ein Link, der eine vorbereitete E-Mail öffnet.
/// </summary>
public class PollDialog : Form
{
    private Label lblQuestion = null!;
    private TextBox txtQuestion = null!;
    private Label lblOptions = null!;
    private TextBox txtOptions = null!;
    private Label lblReply = null!;
    private TextBox txtReply = null!;
    private Label lblHint = null!;
    private Button btnOk = null!;
    private Button btnCancel = null!;

    /// <summary>Der einzufügende HTML-Block.</summary>
    public string Html { get; private set; } = string.Empty;

    public PollDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <param name="replyAddress">Adresse, an der die Antworten eingehen.</param>
    public PollDialog(string replyAddress) : this()
    {
        // The default answers are separated by \n, which a multiline TextBox does not show as line
        // breaks, so they are converted to the platform newline first.
        txtOptions.Text = Polls.DefaultOptions().Replace("\n", Environment.NewLine);
        txtReply.Text = replyAddress;
    }

    private void btnOk_Click(object? sender, EventArgs e)
    {
        // Lines gives one string per line of the answer box, blank lines included; which of them
        // count as answers is up to Polls.Build.
        string html = Polls.Build(txtQuestion.Text, txtOptions.Lines, txtReply.Text);
        // An empty result means the input was incomplete, so the dialog stays open for correction.
        if (html.Length == 0)
        {
            // The control passed along is the question box when the question is blank, otherwise
            // the reply box.
            DialogHelper.Warn(this, L.T("Bitte Frage, mindestens eine Antwort und die Adresse für die Antworten angeben."),
                txtQuestion.Text.Trim().Length == 0 ? txtQuestion : txtReply);
            return;
        }
        Html = html;
        // Setting DialogResult on a modal form closes it.
        DialogResult = DialogResult.OK;
    }

    private void InitializeComponent()
    {
        lblQuestion = new Label();
        txtQuestion = new TextBox();
        lblOptions = new Label();
        txtOptions = new TextBox();
        lblReply = new Label();
        txtReply = new TextBox();
        lblHint = new Label();
        btnOk = new Button();
        btnCancel = new Button();
        SuspendLayout();
        lblQuestion.AutoSize = true;
        lblQuestion.Location = new Point(12, 12);
        lblQuestion.Name = "lblQuestion";
        lblQuestion.Text = "&Frage:";
        txtQuestion.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        txtQuestion.Location = new Point(12, 32);
        txtQuestion.Name = "txtQuestion";
        txtQuestion.Size = new Size(456, 23);
        txtQuestion.TabIndex = 1;
        lblOptions.AutoSize = true;
        lblOptions.Location = new Point(12, 64);
        lblOptions.Name = "lblOptions";
        lblOptions.Text = "&Antworten (eine je Zeile):";
        txtOptions.AcceptsReturn = true;
        txtOptions.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        txtOptions.Location = new Point(12, 84);
        txtOptions.Multiline = true;
        txtOptions.Name = "txtOptions";
        txtOptions.ScrollBars = ScrollBars.Vertical;
        txtOptions.Size = new Size(456, 150);
        txtOptions.TabIndex = 3;
        lblReply.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        lblReply.AutoSize = true;
        lblReply.Location = new Point(12, 244);
        lblReply.Name = "lblReply";
        lblReply.Text = "Antworten a&n:";
        txtReply.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        txtReply.Location = new Point(12, 264);
        txtReply.Name = "txtReply";
        txtReply.Size = new Size(456, 23);
        txtReply.TabIndex = 5;
        lblHint.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lblHint.ForeColor = Color.FromArgb(104, 112, 114);
        lblHint.Location = new Point(12, 294);
        lblHint.Name = "lblHint";
        lblHint.Size = new Size(456, 36);
        lblHint.Text = "Jede Antwort wird ein Link, der eine vorbereitete E-Mail an diese Adresse öffnet. Die Stimmen werten Sie später mit Abstimmung auswerten aus.";
        btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOk.Location = new Point(274, 340);
        btnOk.Name = "btnOk";
        btnOk.Size = new Size(94, 27);
        btnOk.TabIndex = 6;
        btnOk.Text = "Einfügen";
        btnOk.Click += btnOk_Click;
        btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(374, 340);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(94, 27);
        btnCancel.TabIndex = 7;
        btnCancel.Text = "Abbrechen";
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(480, 379);
        Controls.AddRange([lblQuestion, txtQuestion, lblOptions, txtOptions, lblReply, txtReply, lblHint, btnOk, btnCancel]);
        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new Size(400, 360);
        Name = "PollDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Abstimmung einfügen";
        ResumeLayout(false);
        PerformLayout();
    }
}
