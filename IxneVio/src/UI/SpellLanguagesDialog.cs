/*
 * Fills a checked list with the languages WindowsSpelling.SupportedLanguages reports, minus the
 * current culture, plus every code chosen before, and checks the chosen ones. Entries pair the
 * display name with the code and are sorted by name. SelectedLanguages reads the codes of the
 * checked entries back.
 */
using System.Globalization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.Winform.Controls;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Wählt die Sprachen, die die Rechtschreibprüfung neben der eigenen Sprache in Frage zieht: alle
/// Sprachen, für die Windows prüfen kann, dazu die bisher gewählten.
/// </summary>
public class SpellLanguagesDialog : Form
{
    private Label lblInfo = null!;
    private CheckedListBox clbLanguages = null!;
    private Button btnOk = null!;
    private Button btnCancel = null!;

    /// <summary>Die angehakten Sprachen (Sprachkennungen wie „en-US“).</summary>
    public List<string> SelectedLanguages =>
        clbLanguages.CheckedItems.Cast<ComboEntry<string>>().Select(e => e.Value).ToList();

    public SpellLanguagesDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    public SpellLanguagesDialog(IEnumerable<string> selected) : this()
    {
        // The list is built once because it is read twice: in the merge and again for each entry's
        // check state.
        var chosen = selected.ToList();
        // The user's own language is always checked, so it is not offered.
        var own = CultureInfo.CurrentCulture.Name;
        // Codes compare ignoring case, so a chosen "en-us" and a supported "en-US" give one entry,
        // keeping the form seen first. A chosen code equal to the own language still appears,
        // since it is added after the filter.
        var codes = WindowsSpelling.SupportedLanguages()
            .Where(c => !string.Equals(c, own, StringComparison.OrdinalIgnoreCase))
            .Concat(chosen)
            .Distinct(StringComparer.OrdinalIgnoreCase);
        // CultureInfo.GetCultureInfo throws for a name .NET does not recognise.
        foreach (var entry in codes.Select(c => new ComboEntry<string>(CultureInfo.GetCultureInfo(c).DisplayName, c))
                     .OrderBy(e => e.Text, StringComparer.CurrentCultureIgnoreCase))
            clbLanguages.Items.Add(entry, chosen.Contains(entry.Value, StringComparer.OrdinalIgnoreCase));
    }

    private void InitializeComponent()
    {
        lblInfo = new Label();
        clbLanguages = new CheckedListBox();
        btnOk = new Button();
        btnCancel = new Button();
        SuspendLayout();
        lblInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblInfo.Location = new Point(12, 9);
        lblInfo.Name = "lblInfo";
        lblInfo.Size = new Size(356, 36);
        lblInfo.Text = "Texte in diesen Sprachen werden zusätzlich zur eigenen Sprache geprüft.";
        clbLanguages.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        clbLanguages.CheckOnClick = true;
        clbLanguages.IntegralHeight = false;
        clbLanguages.Location = new Point(12, 48);
        clbLanguages.Name = "clbLanguages";
        clbLanguages.Size = new Size(356, 260);
        clbLanguages.TabIndex = 0;
        btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOk.DialogResult = DialogResult.OK;
        btnOk.Location = new Point(186, 320);
        btnOk.Name = "btnOk";
        btnOk.Size = new Size(88, 27);
        btnOk.TabIndex = 1;
        btnOk.Text = "OK";
        btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(280, 320);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(88, 27);
        btnCancel.TabIndex = 2;
        btnCancel.Text = "Abbrechen";
        AcceptButton = btnOk;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(380, 359);
        Controls.AddRange([lblInfo, clbLanguages, btnOk, btnCancel]);
        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new Size(320, 260);
        Name = "SpellLanguagesDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Weitere Sprachen";
        ResumeLayout(false);
    }
}
