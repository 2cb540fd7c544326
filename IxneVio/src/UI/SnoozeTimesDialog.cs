/*
 * Keeps a sorted list of minute values without duplicates behind the list box, and rebuilds the
 * list box from it on every change through Fill, which then calls UpdateEnabled. Adding multiplies
 * the entered number by a factor from SnoozeTimes.UnitMinutes. Removing drops the selected values,
 * and the default button reloads SnoozeTimes.DefaultMinutes. List box positions match Minutes
 * positions only right after Fill, so selected indices are turned into values before the list is
 * rebuilt.
 */
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Bearbeitet die Stufen des „Erneut erinnern in:“-Menüs: Minuten, Stunden, Tage oder Wochen
/// ergänzen, vorhandene entfernen und auf die Standardwerte zurücksetzen. „Vor dem Start“ und
/// „Individuell“ stehen immer am Ende des Menüs und erscheinen nicht in dieser Liste.
/// </summary>
public class SnoozeTimesDialog : Form
{
    /// <summary>
    /// The order must match SnoozeTimes.UnitMinutes, because btnAdd_Click takes the combo box index
    /// of the shown text to pick the factor.
    /// </summary>
    private static readonly string[] UnitTexts = ["Minuten", "Stunden", "Tage", "Wochen"];

    private Label lblInfo = null!;
    private ListBox lstTimes = null!;
    private Button btnRemove = null!;
    private Button btnDefault = null!;
    private NumericUpDown numValue = null!;
    private ComboBox cboUnit = null!;
    private Button btnAdd = null!;
    private Button btnOk = null!;
    private Button btnCancel = null!;

    /// <summary>Die Stufen in Minuten, aufsteigend und ohne Doppelte.</summary>
    public List<int> Minutes { get; private set; } = [];

    public SnoozeTimesDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
        // Items are added in UnitTexts order, and selecting index 0 gives btnAdd_Click a valid
        // unit from the start.
        cboUnit.Items.AddRange([.. UnitTexts.Select(t => L.T(t))]);
        cboUnit.SelectedIndex = 0;
    }

    public SnoozeTimesDialog(IEnumerable<int> minutes) : this() => Fill(minutes);

    private void Fill(IEnumerable<int> minutes, int? select = null)
    {
        // Distinct and Order keep the rule of Minutes: appending 30 to [10, 30, 60] still yields
        // [10, 30, 60].
        Minutes = minutes.Distinct().Order().ToList();
        lstTimes.Items.Clear();
        lstTimes.Items.AddRange([.. Minutes.Select(SnoozeTimes.Format)]);
        // The value to select is a minute value; it is selected only if it is in the list.
        if (select is int value && Minutes.IndexOf(value) is >= 0 and int index)
            lstTimes.SelectedIndex = index;
        UpdateEnabled();
    }

    private void UpdateEnabled()
    {
        // With four entries, selecting one to three of them enables removal, but selecting all
        // four disables it.
        int selected = lstTimes.SelectedIndices.Count;
        // Mindestens ein Wert bleibt immer übrig.
        btnRemove.Enabled = selected > 0 && selected < Minutes.Count;
        btnOk.Enabled = Minutes.Count > 0;
    }

    private void Remove()
    {
        int index = lstTimes.SelectedIndex;
        // The values are collected before Fill, because Fill clears the items and with them the
        // selected indices.
        var removed = lstTimes.SelectedIndices.Cast<int>().Select(i => Minutes[i]).ToHashSet();
        Fill(Minutes.Where(m => !removed.Contains(m)));
        // Keeps the cursor at the same place, so repeated removals take the following entries.
        if (Minutes.Count > 0)
            lstTimes.SelectedIndex = Math.Clamp(index, 0, Minutes.Count - 1);
    }

    private void btnAdd_Click(object? sender, EventArgs e)
    {
        // Math.Max turns a SelectedIndex of -1 into the first unit. For example, 2 with the second
        // unit gives 2 times UnitMinutes[1].
        int add = (int)numValue.Value * SnoozeTimes.UnitMinutes[Math.Max(0, cboUnit.SelectedIndex)];
        // Passing add as the selection highlights the new entry, or the existing entry if Fill
        // merged a duplicate.
        Fill(Minutes.Append(add), add);
    }

    private void lstTimes_KeyDown(object? sender, KeyEventArgs e)
    {
        // Checking btnRemove.Enabled holds the Delete key to the same rule as the button.
        if (e.KeyCode == Keys.Delete && btnRemove.Enabled)
        {
            e.Handled = true;
            Remove();
        }
    }

    private void InitializeComponent()
    {
        lblInfo = new Label();
        lstTimes = new ListBox();
        btnRemove = new Button();
        btnDefault = new Button();
        numValue = new NumericUpDown();
        cboUnit = new ComboBox();
        btnAdd = new Button();
        btnOk = new Button();
        btnCancel = new Button();
        ((System.ComponentModel.ISupportInitialize)numValue).BeginInit();
        SuspendLayout();
        lblInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblInfo.Location = new Point(12, 9);
        lblInfo.Name = "lblInfo";
        lblInfo.Size = new Size(416, 48);
        lblInfo.Text = "Diese Zeiten stehen im Fenster „Erinnerungen“ unter „Erneut erinnern in:“. Dahinter folgen immer „5 Minuten vor dem Start“ und „Individuell“.";
        lstTimes.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lstTimes.IntegralHeight = false;
        lstTimes.Location = new Point(12, 60);
        lstTimes.Name = "lstTimes";
        lstTimes.SelectionMode = SelectionMode.MultiExtended;
        lstTimes.Size = new Size(322, 236);
        lstTimes.TabIndex = 0;
        lstTimes.SelectedIndexChanged += (_, _) => UpdateEnabled();
        lstTimes.KeyDown += lstTimes_KeyDown;
        btnRemove.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnRemove.Location = new Point(340, 60);
        btnRemove.Name = "btnRemove";
        btnRemove.Size = new Size(88, 27);
        btnRemove.TabIndex = 1;
        btnRemove.Text = "&Entfernen";
        btnRemove.Click += (_, _) => Remove();
        btnDefault.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnDefault.Location = new Point(340, 93);
        btnDefault.Name = "btnDefault";
        btnDefault.Size = new Size(88, 27);
        btnDefault.TabIndex = 2;
        btnDefault.Text = "&Standard";
        btnDefault.Click += (_, _) => Fill(SnoozeTimes.DefaultMinutes);
        numValue.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        numValue.Location = new Point(12, 305);
        numValue.Maximum = 999;
        numValue.Minimum = 1;
        numValue.Name = "numValue";
        numValue.Size = new Size(80, 23);
        numValue.TabIndex = 3;
        numValue.Value = 1;
        cboUnit.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        cboUnit.DropDownStyle = ComboBoxStyle.DropDownList;
        cboUnit.Location = new Point(98, 305);
        cboUnit.Name = "cboUnit";
        cboUnit.Size = new Size(110, 23);
        cboUnit.TabIndex = 4;
        btnAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnAdd.Location = new Point(214, 303);
        btnAdd.Name = "btnAdd";
        btnAdd.Size = new Size(100, 27);
        btnAdd.TabIndex = 5;
        btnAdd.Text = "&Hinzufügen";
        btnAdd.Click += btnAdd_Click;
        btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOk.DialogResult = DialogResult.OK;
        btnOk.Location = new Point(246, 344);
        btnOk.Name = "btnOk";
        btnOk.Size = new Size(88, 27);
        btnOk.TabIndex = 6;
        btnOk.Text = "OK";
        btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(340, 344);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(88, 27);
        btnCancel.TabIndex = 7;
        btnCancel.Text = "Abbrechen";
        AcceptButton = btnOk;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(440, 383);
        Controls.AddRange([lblInfo, lstTimes, btnRemove, btnDefault, numValue, cboUnit, btnAdd, btnOk, btnCancel]);
        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new Size(380, 300);
        Name = "SnoozeTimesDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Zeiten für „Erneut erinnern“";
        ((System.ComponentModel.ISupportInitialize)numValue).EndInit();
        ResumeLayout(false);
    }
}
