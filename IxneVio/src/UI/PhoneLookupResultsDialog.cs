/*
 * Shows which known phone numbers one mail rule found in which messages, with the name and source
 * from the phone directory, and lets the user copy the list as tab-separated text. The data
 * constructor first runs the parameterless one, which builds the controls, then stores the rule,
 * directory, per-message hits, message total and location phrase. Nothing is displayed until the
 * Load event, which writes the summary and fills one list row per hit with the hit kept in the
 * row's Tag. The copy button later reads those rows and Tags back.
 */
using System.Text;

using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Zeigt die in Nachrichten gefundenen Telefonnummern mit den zugehörigen Namen.</summary>
public class PhoneLookupResultsDialog : Form
{
    /// <summary>
    /// One entry per message that had hits. It starts empty, so a dialog made with the
    /// parameterless constructor shows an empty list.
    /// </summary>
    private readonly List<(MailItem Item, List<PhoneHit> Hits)> _results = new();
    private readonly MailRule? _rule;
    private readonly PhoneDirectory? _directory;
    /// <summary>
    /// Number of messages searched, shown in the summary. _where is inserted into the same sentence
    /// as given.
    /// </summary>
    private readonly int _total;
    private readonly string _where = string.Empty;

    private System.ComponentModel.IContainer? components;
    private Label lblSummary = null!;
    private ListView lvResults = null!;
    private ColumnHeader colDate = null!;
    private ColumnHeader colFrom = null!;
    private ColumnHeader colSubject = null!;
    private ColumnHeader colNumber = null!;
    private ColumnHeader colName = null!;
    private ColumnHeader colSource = null!;
    private Button btnCopy = null!;
    private Button btnClose = null!;
    private ToolTip toolTip = null!;

    public PhoneLookupResultsDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <summary>
    /// The results list is kept by reference, not copied. It is read only when the dialog loads.
    /// </summary>
    public PhoneLookupResultsDialog(MailRule rule, PhoneDirectory directory, List<(MailItem Item, List<PhoneHit> Hits)> results,
        int total, string where) : this()
    {
        _rule = rule;
        _directory = directory;
        _results = results;
        _total = total;
        _where = where;
    }

    private void PhoneLookupResultsDialog_Load(object? sender, EventArgs e)
    {
        // The designer constructor leaves both unset; the dialog then keeps its placeholder text
        // and an empty list.
        if (_rule is null || _directory is null)
            return;

        // An empty rule name is shown as a placeholder so the quoted name in the summary is never
        // blank.
        var name = _rule.Name.Length > 0 ? _rule.Name : "(ohne Namen)";
        // Counts hits, not messages. For example, three messages with 2, 1 and 1 hits give 3 for
        // {1} and 4 for {4}.
        var hits = _results.Sum(r => r.Hits.Count);
        lblSummary.Text = (_results.Count == 0
            ? L.T("Die Regel „{0}“ hat in den {1} Nachrichten {2} keine bekannte Telefonnummer gefunden.", name, _total, _where)
            : L.T("Die Regel „{0}“ hat in {1} von {2} Nachrichten {3} {4} bekannte Telefonnummern gefunden.", name, _results.Count, _total, _where, hits))
                          + Environment.NewLine + string.Join(" · ", _directory.Report);
        // Directory load problems are listed in the report line; red text makes them stand out.
        if (_directory.HasErrors)
            lblSummary.ForeColor = Color.Firebrick;

        lvResults.BeginUpdate();
        try
        {
            // Newest messages first; a message with several hits yields one row per hit, all
            // sharing its date, sender and subject.
            foreach (var (item, itemHits) in _results.OrderByDescending(r => r.Item.ReceivedUtc))
            {
                foreach (var hit in itemHits)
                {
                    // The hit is kept on the row so copying can rebuild the international form
                    // without parsing the shown text.
                    var row = new ListViewItem(item.ReceivedUtc.ToLocalTime().ToString("dd.MM.yyyy HH:mm")) { Tag = hit };
                    // Falls back to the sender address when the display name is empty.
                    row.SubItems.Add(item.FromName.Length > 0 ? item.FromName : item.FromAddress);
                    row.SubItems.Add(item.Subject);
                    row.SubItems.Add(hit.Text);
                    // An extension is appended to the name, giving "name (Durchwahl 123)" for
                    // extension "123".
                    row.SubItems.Add(hit.Name + (hit.Extension.Length > 0 ? " (Durchwahl " + hit.Extension + ")" : string.Empty));
                    row.SubItems.Add(hit.Source);
                    // The international display form appears only as the row tooltip.
                    // ShowItemToolTips is set in InitializeComponent.
                    row.ToolTipText = PhoneNumbers.Display(hit.Number);
                    lvResults.Items.Add(row);
                }
            }
        }
        finally
        {
            lvResults.EndUpdate();
        }

        // Columns are sized after filling, so widths match the actual content.
        DialogHelper.FitColumns(lvResults);
        // Nothing to copy when no hits were found.
        btnCopy.Enabled = lvResults.Items.Count > 0;
    }

    private void btnCopy_Click(object? sender, EventArgs e)
    {
        // Header row gets one column more than the list shows: the international form of each
        // number, which the list only shows as a tooltip.
        var text = new StringBuilder();
        // Headers are taken from the columns at copy time, so they carry the localized texts.
        text.AppendLine(string.Join("\t", lvResults.Columns.Cast<ColumnHeader>().Select(c => c.Text).Append(L.T("International"))));
        foreach (ListViewItem item in lvResults.Items)
            text.AppendLine(string.Join("\t", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text.Replace('\t', ' ').Replace('\n', ' '))
                .Append(item.Tag is PhoneHit hit ? PhoneNumbers.Display(hit.Number) : string.Empty)));
        Clipboard.SetText(text.ToString());
    }

    /// <summary>
    /// Disposing the container also releases the tooltip, which was created inside it.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// The column order here must match the order in which Load adds sub-items. btnClose is both
    /// Accept and Cancel button, so Enter and Esc both close the dialog with Cancel.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);
        lblSummary = new Label();
        lvResults = new ListView();
        colDate = new ColumnHeader();
        colFrom = new ColumnHeader();
        colSubject = new ColumnHeader();
        colNumber = new ColumnHeader();
        colName = new ColumnHeader();
        colSource = new ColumnHeader();
        btnCopy = new Button();
        btnClose = new Button();
        SuspendLayout();
        //
        // lblSummary
        //
        lblSummary.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblSummary.Location = new Point(12, 10);
        lblSummary.Name = "lblSummary";
        lblSummary.Size = new Size(836, 48);
        lblSummary.TabIndex = 0;
        lblSummary.Text = "Ergebnis";
        //
        // lvResults
        //
        lvResults.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lvResults.Columns.AddRange(new ColumnHeader[] { colDate, colFrom, colSubject, colNumber, colName, colSource });
        lvResults.FullRowSelect = true;
        lvResults.HideSelection = false;
        lvResults.Location = new Point(12, 62);
        lvResults.Name = "lvResults";
        lvResults.ShowItemToolTips = true;
        lvResults.Size = new Size(836, 400);
        lvResults.TabIndex = 1;
        lvResults.UseCompatibleStateImageBehavior = false;
        lvResults.View = View.Details;
        //
        // colDate
        //
        colDate.Name = "colDate";
        colDate.Text = "Datum";
        colDate.Width = 110;
        //
        // colFrom
        //
        colFrom.Name = "colFrom";
        colFrom.Text = "Absender";
        colFrom.Width = 150;
        //
        // colSubject
        //
        colSubject.Name = "colSubject";
        colSubject.Text = "Betreff";
        colSubject.Width = 200;
        //
        // colNumber
        //
        colNumber.Name = "colNumber";
        colNumber.Text = "Nummer";
        colNumber.Width = 120;
        //
        // colName
        //
        colName.Name = "colName";
        colName.Text = "Name";
        colName.Width = 160;
        //
        // colSource
        //
        colSource.Name = "colSource";
        colSource.Text = "Quelle";
        colSource.Width = 90;
        //
        // btnCopy
        //
        btnCopy.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnCopy.Location = new Point(12, 472);
        btnCopy.Name = "btnCopy";
        btnCopy.Size = new Size(160, 27);
        btnCopy.TabIndex = 2;
        btnCopy.Text = "Liste &kopieren (Excel)";
        btnCopy.UseVisualStyleBackColor = true;
        btnCopy.Click += btnCopy_Click;
        toolTip.SetToolTip(btnCopy, "Liste in die Zwischenablage kopieren, zum Einfügen in Excel");
        //
        // btnClose
        //
        btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnClose.DialogResult = DialogResult.Cancel;
        btnClose.Location = new Point(760, 472);
        btnClose.Name = "btnClose";
        btnClose.Size = new Size(88, 27);
        btnClose.TabIndex = 3;
        btnClose.Text = "Schließen";
        btnClose.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnClose, "Fenster schließen");
        //
        // PhoneLookupResultsDialog
        //
        AcceptButton = btnClose;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnClose;
        ClientSize = new Size(860, 510);
        Controls.Add(lblSummary);
        Controls.Add(lvResults);
        Controls.Add(btnCopy);
        Controls.Add(btnClose);
        MinimizeBox = false;
        MinimumSize = new Size(560, 360);
        Name = "PhoneLookupResultsDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Namen zu Telefonnummern – Ergebnis";
        Load += PhoneLookupResultsDialog_Load;
        ResumeLayout(false);
    }
}
