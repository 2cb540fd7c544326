/*
 * Loads poll summaries through Polls.LoadAsync when the dialog is first shown and on each refresh.
 * They are listed in a combo box with their vote counts, and the result text of the selected poll
 * is shown. _polls and the combo items are kept in the same order, so a combo index is also a list
 * index.
 */
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Wertet die eingegangenen Stimmen der Abstimmungen aus, je Frage.</summary>
public class PollResultsDialog : Form
{
    private readonly ProfileSession? _session;
    private List<PollSummary> _polls = [];
    private ComboBox cboPoll = null!;
    private TextBox txtResult = null!;
    private Button btnRefresh = null!;
    private Button btnClose = null!;

    public PollResultsDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    public PollResultsDialog(ProfileSession session) : this()
    {
        _session = session;
        // Loading waits for Shown, so the window is already visible while the summaries are
        // fetched.
        Shown += async (_, _) => await LoadAsync();
    }

    private async Task LoadAsync()
    {
        if (_session is null)
            return;
        // The question is remembered so the same poll is selected again after reloading.
        var selected = cboPoll.SelectedIndex >= 0 ? _polls[cboPoll.SelectedIndex].Question : null;
        try
        {
            _polls = await Polls.LoadAsync(_session);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Abstimmung auswerten"), ex);
            return;
        }
        if (IsDisposed)
            return;
        cboPoll.Items.Clear();
        // Each entry shows the question and its vote count: a question with 3 votes appears as
        // "Lunch? (3)".
        cboPoll.Items.AddRange([.. _polls.Select(p => $"{p.Question} ({p.Votes.Count})")]);
        // With no polls the combo box stays empty, and only the hint text is shown.
        if (_polls.Count == 0)
            txtResult.Text = L.T("Es sind noch keine Antworten auf eine Abstimmung eingegangen.");
        else
            cboPoll.SelectedIndex = Math.Max(0, _polls.FindIndex(p => p.Question == selected));
    }

    private void cboPoll_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (cboPoll.SelectedIndex >= 0)
            txtResult.Text = _polls[cboPoll.SelectedIndex].ToText().ReplaceLineEndings(Environment.NewLine);
    }

    private void InitializeComponent()
    {
        cboPoll = new ComboBox();
        txtResult = new TextBox();
        btnRefresh = new Button();
        btnClose = new Button();
        SuspendLayout();
        cboPoll.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        cboPoll.DropDownStyle = ComboBoxStyle.DropDownList;
        cboPoll.Location = new Point(12, 12);
        cboPoll.Name = "cboPoll";
        cboPoll.Size = new Size(536, 23);
        cboPoll.TabIndex = 0;
        cboPoll.SelectedIndexChanged += cboPoll_SelectedIndexChanged;
        txtResult.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        txtResult.Location = new Point(12, 44);
        txtResult.Multiline = true;
        txtResult.Name = "txtResult";
        txtResult.ReadOnly = true;
        txtResult.ScrollBars = ScrollBars.Vertical;
        txtResult.Size = new Size(536, 282);
        txtResult.TabIndex = 1;
        btnRefresh.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnRefresh.Location = new Point(342, 338);
        btnRefresh.Name = "btnRefresh";
        btnRefresh.Size = new Size(100, 27);
        btnRefresh.TabIndex = 2;
        btnRefresh.Text = "&Aktualisieren";
        btnRefresh.Click += async (_, _) => await LoadAsync();
        btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnClose.DialogResult = DialogResult.Cancel;
        btnClose.Location = new Point(448, 338);
        btnClose.Name = "btnClose";
        btnClose.Size = new Size(100, 27);
        btnClose.TabIndex = 3;
        btnClose.Text = "Schließen";
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnClose;
        ClientSize = new Size(560, 377);
        Controls.AddRange([cboPoll, txtResult, btnRefresh, btnClose]);
        MinimizeBox = false;
        MinimumSize = new Size(420, 300);
        Name = "PollResultsDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Abstimmung auswerten";
        ResumeLayout(false);
        PerformLayout();
    }
}
