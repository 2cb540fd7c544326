/*
 * Renders text into a PNG with a WordArt-like look and turns it into an img element for insertion.
 * Load fills the font, shape and style lists. The change event of every input control calls
 * UpdatePreview, which renders a new PNG through WordArtRenderer, stores it with its width and
 * shows a copy in the preview. btnOK_Click builds Html from the stored PNG, its width and the
 * current text, so the caller reads Html after the dialog closes with OK.
 */
using System.ComponentModel;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Imaging;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

// Fügt einen Schriftzug als Bild mit WordArt-Anmutung ein: Form, Schriftart,
// Größe, Fett/Kursiv und vorgefertigte Stile. Der Text dient zugleich als
// Alternativtext des Bildes.
public class WordArtDialog : Form
{
  // Erzeugtes Bild (PNG) und dessen natürliche Breite.
  private int _width;
  private IContainer? components = null;
  private Label lblText = null!;
  private TextBox txtText = null!;
  private Label lblFont = null!;
  private ComboBox cmbFont = null!;
  private Label lblSize = null!;
  private NumericUpDown numSize = null!;
  private CheckBox chkBold = null!;
  private CheckBox chkItalic = null!;
  private Label lblShape = null!;
  private ComboBox cmbShape = null!;
  private Label lblStyle = null!;
  private ListBox lstStyle = null!;
  private PictureBox picPreview = null!;
  private Button btnOK = null!;
  private Button btnCancel = null!;
  private ToolTip toolTip = null!;
  private byte[] _png = [];

  // Das komplette <img>-Element mit Alternativtext.
  public string Html { get; private set; } = string.Empty;

  public WordArtDialog()
  {
    InitializeComponent();
    // Runs after InitializeComponent so that the controls and their texts already exist when it is
    // applied.
    Localizer.Apply(this);
  }

  private void WordArtDialog_Load(object? sender, EventArgs e)
  {
    Icon = IxneVioAppContext.WindowIcon;
    // The icon is set even in the designer, but the lists stay empty there.
    if (DesignMode) return;

    cmbFont.Items.AddRange(FontFamily.Families.Select(f => f.Name).ToArray());
    // Prefers the first of these fonts that is installed, else the first listed family.
    string? family = new[] { "Segoe UI", "Arial" }.FirstOrDefault(n => cmbFont.Items.Contains(n));
    cmbFont.SelectedItem = family ?? cmbFont.Items[0];

    cmbShape.Items.AddRange(ComposeObjects.WordArtShapeNames());
    cmbShape.SelectedIndex = 0;
    lstStyle.Items.AddRange(ComposeObjects.WordArtStyleNames());
    // Setting the text already fires input_Changed, but nothing renders until a style is selected,
    // so the preview is drawn once below.
    txtText.Text = L.T("Hallo");
    lstStyle.SelectedIndex = 0;
    UpdatePreview();
  }

  private void input_Changed(object? sender, EventArgs e) => UpdatePreview();

  // Rendert die Vorschau neu; danach steht das PNG zum Einfügen bereit.
  private void UpdatePreview()
  {
    // During loading the lists are still empty; rendering waits until font, shape and style are
    // all chosen.
    if (cmbFont.SelectedItem is not string family || cmbShape.SelectedIndex < 0 || lstStyle.SelectedIndex < 0) return;
    // Shape is cast from the combo index and Style is passed as a list index, so both lists must
    // keep the order that the renderer expects.
    var spec = new WordArtSpec
    {
      Text = txtText.Text, Family = family, Size = (int)numSize.Value, Bold = chkBold.Checked,
      Italic = chkItalic.Checked, Style = lstStyle.SelectedIndex, Shape = (WordArtShape)cmbShape.SelectedIndex,
    };
    int height = 0;
    // The renderer sets the width through out; btnOK_Click passes this stored width on, so it must
    // belong to the same render as _png.
    _png = WordArtRenderer.Render(spec, out _width, out height);
    Image? old = picPreview.Image;
    // The copied Bitmap no longer depends on the stream, which can be closed at once.
    using (var ms = new MemoryStream(_png))
      using (Image img = Image.FromStream(ms)) picPreview.Image = new Bitmap(img);
    // The old image is disposed only after the new one is shown, so the PictureBox never holds a
    // disposed image.
    old?.Dispose();
    // Whitespace-only text still renders but cannot be inserted.
    btnOK.Enabled = txtText.Text.Trim().Length > 0;
  }

  private void btnOK_Click(object? sender, EventArgs e)
  {
    // The text becomes the image's alternative text. If the dialog is cancelled instead, Html
    // stays empty.
    Html = ComposeObjects.ImageHtml(_png, _width, txtText.Text);
    DialogResult = DialogResult.OK;
    Close();
  }

  protected override void Dispose(bool disposing)
  {
    // components holds only the ToolTip; the controls are disposed by the base Form through its
    // Controls collection.
    if (disposing && components != null) components.Dispose();
    base.Dispose(disposing);
  }

  /// <summary>
  /// Wires the change event of each input to input_Changed, sets Bold on by default, and makes
  /// Enter and Escape trigger Insert and Cancel.
  /// </summary>
  private void InitializeComponent()
  {
    components = new System.ComponentModel.Container();
    toolTip = new ToolTip(components);
    lblText = new Label();
    txtText = new TextBox();
    lblFont = new Label();
    cmbFont = new ComboBox();
    lblSize = new Label();
    numSize = new NumericUpDown();
    chkBold = new CheckBox();
    chkItalic = new CheckBox();
    lblShape = new Label();
    cmbShape = new ComboBox();
    lblStyle = new Label();
    lstStyle = new ListBox();
    picPreview = new PictureBox();
    btnOK = new Button();
    btnCancel = new Button();
    ((ISupportInitialize)numSize).BeginInit();
    ((ISupportInitialize)picPreview).BeginInit();
    SuspendLayout();
    //
    // lblText
    //
    lblText.AutoSize = true;
    lblText.Location = new Point(12, 15);
    lblText.Name = "lblText";
    lblText.Size = new Size(34, 15);
    lblText.TabIndex = 0;
    lblText.Text = "Text:";
    //
    // txtText
    //
    txtText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
    txtText.Location = new Point(80, 12);
    txtText.Name = "txtText";
    txtText.Size = new Size(488, 23);
    txtText.TabIndex = 1;
    toolTip.SetToolTip(txtText, "Text des WordArt-Schriftzugs");
    txtText.TextChanged += input_Changed;
    //
    // lblFont
    //
    lblFont.AutoSize = true;
    lblFont.Location = new Point(12, 46);
    lblFont.Name = "lblFont";
    lblFont.Size = new Size(44, 15);
    lblFont.TabIndex = 2;
    lblFont.Text = "Schrift:";
    //
    // cmbFont
    //
    cmbFont.DropDownStyle = ComboBoxStyle.DropDownList;
    cmbFont.Location = new Point(80, 43);
    cmbFont.Name = "cmbFont";
    cmbFont.Size = new Size(180, 23);
    cmbFont.TabIndex = 3;
    toolTip.SetToolTip(cmbFont, "Schriftart des Schriftzugs");
    cmbFont.SelectedIndexChanged += input_Changed;
    //
    // lblSize
    //
    lblSize.AutoSize = true;
    lblSize.Location = new Point(272, 46);
    lblSize.Name = "lblSize";
    lblSize.Size = new Size(45, 15);
    lblSize.TabIndex = 4;
    lblSize.Text = "Größe:";
    //
    // numSize
    //
    numSize.Location = new Point(322, 43);
    numSize.Maximum = new decimal([200, 0, 0, 0]);
    numSize.Minimum = new decimal([12, 0, 0, 0]);
    numSize.Name = "numSize";
    numSize.Size = new Size(60, 23);
    numSize.TabIndex = 5;
    numSize.Value = new decimal([64, 0, 0, 0]);
    toolTip.SetToolTip(numSize, "Schriftgröße in Punkt");
    numSize.ValueChanged += input_Changed;
    //
    // chkBold
    //
    chkBold.AutoSize = true;
    chkBold.Checked = true;
    chkBold.CheckState = CheckState.Checked;
    chkBold.Location = new Point(398, 45);
    chkBold.Name = "chkBold";
    chkBold.Size = new Size(48, 19);
    chkBold.TabIndex = 6;
    chkBold.Text = "Fett";
    chkBold.UseVisualStyleBackColor = true;
    toolTip.SetToolTip(chkBold, "Schriftzug fett darstellen");
    chkBold.CheckedChanged += input_Changed;
    //
    // chkItalic
    //
    chkItalic.AutoSize = true;
    chkItalic.Location = new Point(456, 45);
    chkItalic.Name = "chkItalic";
    chkItalic.Size = new Size(58, 19);
    chkItalic.TabIndex = 7;
    chkItalic.Text = "Kursiv";
    chkItalic.UseVisualStyleBackColor = true;
    toolTip.SetToolTip(chkItalic, "Schriftzug kursiv darstellen");
    chkItalic.CheckedChanged += input_Changed;
    //
    // lblShape
    //
    lblShape.AutoSize = true;
    lblShape.Location = new Point(12, 77);
    lblShape.Name = "lblShape";
    lblShape.Size = new Size(34, 15);
    lblShape.TabIndex = 8;
    lblShape.Text = "Form:";
    //
    // cmbShape
    //
    cmbShape.DropDownStyle = ComboBoxStyle.DropDownList;
    cmbShape.Location = new Point(80, 74);
    cmbShape.Name = "cmbShape";
    cmbShape.Size = new Size(180, 23);
    cmbShape.TabIndex = 9;
    toolTip.SetToolTip(cmbShape, "Form, in die der Text gebogen wird");
    cmbShape.SelectedIndexChanged += input_Changed;
    //
    // lblStyle
    //
    lblStyle.AutoSize = true;
    lblStyle.Location = new Point(12, 108);
    lblStyle.Name = "lblStyle";
    lblStyle.Size = new Size(38, 15);
    lblStyle.TabIndex = 10;
    lblStyle.Text = "Stil:";
    //
    // lstStyle
    //
    lstStyle.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
    lstStyle.FormattingEnabled = true;
    lstStyle.ItemHeight = 15;
    lstStyle.Location = new Point(12, 128);
    lstStyle.Name = "lstStyle";
    lstStyle.Size = new Size(150, 214);
    lstStyle.TabIndex = 11;
    toolTip.SetToolTip(lstStyle, "Farben und Effekte des Schriftzugs");
    lstStyle.SelectedIndexChanged += input_Changed;
    //
    // picPreview
    //
    picPreview.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
    picPreview.BackColor = Color.White;
    picPreview.BorderStyle = BorderStyle.FixedSingle;
    picPreview.Location = new Point(172, 108);
    picPreview.Name = "picPreview";
    picPreview.Size = new Size(396, 234);
    picPreview.SizeMode = PictureBoxSizeMode.Zoom;
    picPreview.TabIndex = 12;
    picPreview.TabStop = false;
    //
    // btnOK
    //
    btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
    btnOK.Location = new Point(386, 356);
    btnOK.Name = "btnOK";
    btnOK.Size = new Size(88, 27);
    btnOK.TabIndex = 13;
    btnOK.Text = "Einfügen";
    btnOK.UseVisualStyleBackColor = true;
    toolTip.SetToolTip(btnOK, "Schriftzug als Bild in die Nachricht einfügen");
    btnOK.Click += btnOK_Click;
    //
    // btnCancel
    //
    btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
    btnCancel.DialogResult = DialogResult.Cancel;
    btnCancel.Location = new Point(480, 356);
    btnCancel.Name = "btnCancel";
    btnCancel.Size = new Size(88, 27);
    btnCancel.TabIndex = 14;
    btnCancel.Text = "Abbrechen";
    btnCancel.UseVisualStyleBackColor = true;
    toolTip.SetToolTip(btnCancel, "Schließen, ohne etwas einzufügen");
    //
    // WordArtDialog
    //
    AcceptButton = btnOK;
    CancelButton = btnCancel;
    Text = "WordArt einfügen";
    AutoScaleDimensions = new SizeF(7F, 15F);
    AutoScaleMode = AutoScaleMode.Font;
    ClientSize = new Size(580, 395);
    Controls.Add(btnCancel);
    Controls.Add(btnOK);
    Controls.Add(picPreview);
    Controls.Add(lstStyle);
    Controls.Add(lblStyle);
    Controls.Add(cmbShape);
    Controls.Add(lblShape);
    Controls.Add(chkItalic);
    Controls.Add(chkBold);
    Controls.Add(numSize);
    Controls.Add(lblSize);
    Controls.Add(cmbFont);
    Controls.Add(lblFont);
    Controls.Add(txtText);
    Controls.Add(lblText);
    MaximizeBox = false;
    MinimizeBox = false;
    MinimumSize = new Size(560, 380);
    Name = "WordArtDialog";
    ShowInTaskbar = false;
    StartPosition = FormStartPosition.CenterParent;
    Load += WordArtDialog_Load;
    ((ISupportInitialize)numSize).EndInit();
    ((ISupportInitialize)picPreview).EndInit();
    ResumeLayout(false);
    PerformLayout();
  }
}
