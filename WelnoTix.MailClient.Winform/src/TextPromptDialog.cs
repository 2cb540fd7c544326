/*
 * A modal prompt for one line of text. The parameterless constructor builds the controls and then
 * applies the localizer and the theme font; the three-argument one then sets title, caption and
 * starting value. OK and Cancel close the dialog through AcceptButton and CancelButton, and when
 * it is shown the text is selected, so typing replaces it.
 */
using System.Drawing;
using System.Windows.Forms;
using WelnoTix.MailClient.Winform;

namespace WelnoTix.MailClient;

public class TextPromptDialog : Form
{
    private System.ComponentModel.IContainer components;
    private Label lblCaption;
    private TextBox txtInput;
    private Button btnOk;
    private Button btnCancel;
    private ToolTip toolTip;

    public TextPromptDialog()
    {
        InitializeComponent();
        Localization.WinForms.Localizer.Apply(this);
        Font = MailTheme.UiFont;
    }

    public TextPromptDialog(string title, string caption, string initialValue)
        : this()
    {
        Text = title;
        Caption = caption;
        Value = initialValue;
    }

    public string Caption
    {
        get { return lblCaption.Text; }
        set { lblCaption.Text = value; }
    }

    public string Value
    {
        get { return txtInput.Text; }
        // null becomes an empty string, so the box never holds null.
        set { txtInput.Text = value ?? string.Empty; }
    }

    private void TextPromptDialog_Shown(object sender, EventArgs e)
    {
        txtInput.SelectAll();
        txtInput.Focus();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);
        lblCaption = new Label();
        txtInput = new TextBox();
        btnOk = new Button();
        btnCancel = new Button();
        SuspendLayout();
        //
        // lblCaption
        //
        lblCaption.AutoSize = true;
        lblCaption.Location = new Point(12, 14);
        lblCaption.Name = "lblCaption";
        lblCaption.Size = new Size(38, 15);
        lblCaption.TabIndex = 0;
        lblCaption.Text = "Eingabe:";
        //
        // txtInput
        //
        txtInput.Location = new Point(12, 36);
        txtInput.Name = "txtInput";
        toolTip.SetToolTip(txtInput, "Hier den gewünschten Text eingeben");
        txtInput.Size = new Size(436, 23);
        txtInput.TabIndex = 1;
        //
        // btnOk
        //
        btnOk.DialogResult = DialogResult.OK;
        btnOk.Location = new Point(270, 72);
        btnOk.Name = "btnOk";
        toolTip.SetToolTip(btnOk, "Eingabe übernehmen");
        btnOk.Size = new Size(86, 27);
        btnOk.TabIndex = 2;
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = true;
        //
        // btnCancel
        //
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(362, 72);
        btnCancel.Name = "btnCancel";
        toolTip.SetToolTip(btnCancel, "Schließen, ohne etwas zu ändern");
        btnCancel.Size = new Size(86, 27);
        btnCancel.TabIndex = 3;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        //
        // TextPromptDialog
        //
        AcceptButton = btnOk;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(460, 116);
        Controls.Add(lblCaption);
        Controls.Add(txtInput);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "TextPromptDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Eingabe";
        Shown += TextPromptDialog_Shown;
        ResumeLayout(false);
        PerformLayout();
    }
}
