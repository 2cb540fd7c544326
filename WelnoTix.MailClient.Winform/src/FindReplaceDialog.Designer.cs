using System.Drawing;
using System.Windows.Forms;

namespace WelnoTix.MailClient
{
  partial class FindReplaceDialog
  {
    private System.ComponentModel.IContainer components;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null) components.Dispose();
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      toolTip = new ToolTip(components);
      lblFind = new Label();
      txtFind = new TextBox();
      lblReplace = new Label();
      txtReplace = new TextBox();
      chkMatchCase = new CheckBox();
      chkWholeWord = new CheckBox();
      lblStatus = new Label();
      btnFindNext = new Button();
      btnFindPrevious = new Button();
      btnReplace = new Button();
      btnReplaceAll = new Button();
      btnClose = new Button();
      SuspendLayout();
      // 
      // lblFind
      // 
      lblFind.AutoSize = true;
      lblFind.Location = new Point(12, 15);
      lblFind.Name = "lblFind";
      lblFind.Size = new Size(70, 15);
      lblFind.TabIndex = 0;
      lblFind.Text = "Suchen nach:";
      // 
      // txtFind
      // 
      txtFind.Location = new Point(118, 12);
      txtFind.Name = "txtFind";
      toolTip.SetToolTip(txtFind, "Text, der im Nachrichtentext gesucht wird");
      txtFind.Size = new Size(262, 23);
      txtFind.TabIndex = 1;
      txtFind.TextChanged += txtFind_TextChanged;
      // 
      // lblReplace
      // 
      lblReplace.AutoSize = true;
      lblReplace.Location = new Point(12, 46);
      lblReplace.Name = "lblReplace";
      lblReplace.Size = new Size(83, 15);
      lblReplace.TabIndex = 2;
      lblReplace.Text = "Ersetzen durch:";
      // 
      // txtReplace
      // 
      txtReplace.Location = new Point(118, 43);
      txtReplace.Name = "txtReplace";
      toolTip.SetToolTip(txtReplace, "Text, der an Stelle des gefundenen Textes eingesetzt wird");
      txtReplace.Size = new Size(262, 23);
      txtReplace.TabIndex = 3;
      // 
      // chkMatchCase
      // 
      chkMatchCase.AutoSize = true;
      chkMatchCase.Location = new Point(12, 78);
      chkMatchCase.Name = "chkMatchCase";
      toolTip.SetToolTip(chkMatchCase, "Nur Treffer mit gleicher Groß- und Kleinschreibung finden");
      chkMatchCase.Size = new Size(197, 19);
      chkMatchCase.TabIndex = 4;
      chkMatchCase.Text = "Groß-/Kleinschreibung beachten";
      chkMatchCase.UseVisualStyleBackColor = true;
      chkMatchCase.CheckedChanged += option_CheckedChanged;
      // 
      // chkWholeWord
      // 
      chkWholeWord.AutoSize = true;
      chkWholeWord.Location = new Point(12, 102);
      chkWholeWord.Name = "chkWholeWord";
      toolTip.SetToolTip(chkWholeWord, "Nur Treffer finden, die ein ganzes Wort sind");
      chkWholeWord.Size = new Size(120, 19);
      chkWholeWord.TabIndex = 5;
      chkWholeWord.Text = "Nur ganze Wörter";
      chkWholeWord.UseVisualStyleBackColor = true;
      chkWholeWord.CheckedChanged += option_CheckedChanged;
      // 
      // lblStatus
      // 
      lblStatus.AutoEllipsis = true;
      lblStatus.ForeColor = SystemColors.GrayText;
      lblStatus.Location = new Point(12, 130);
      lblStatus.Name = "lblStatus";
      lblStatus.Size = new Size(368, 18);
      lblStatus.TabIndex = 6;
      // 
      // btnFindNext
      // 
      btnFindNext.Location = new Point(392, 11);
      btnFindNext.Name = "btnFindNext";
      toolTip.SetToolTip(btnFindNext, "Nächste Fundstelle markieren");
      btnFindNext.Size = new Size(120, 27);
      btnFindNext.TabIndex = 7;
      btnFindNext.Text = "Weitersuchen";
      btnFindNext.UseVisualStyleBackColor = true;
      btnFindNext.Click += btnFindNext_Click;
      // 
      // btnFindPrevious
      // 
      btnFindPrevious.Location = new Point(392, 42);
      btnFindPrevious.Name = "btnFindPrevious";
      toolTip.SetToolTip(btnFindPrevious, "Vorherige Fundstelle markieren");
      btnFindPrevious.Size = new Size(120, 27);
      btnFindPrevious.TabIndex = 8;
      btnFindPrevious.Text = "Vorheriges";
      btnFindPrevious.UseVisualStyleBackColor = true;
      btnFindPrevious.Click += btnFindPrevious_Click;
      // 
      // btnReplace
      // 
      btnReplace.Location = new Point(392, 73);
      btnReplace.Name = "btnReplace";
      toolTip.SetToolTip(btnReplace, "Markierte Fundstelle ersetzen und zur nächsten springen");
      btnReplace.Size = new Size(120, 27);
      btnReplace.TabIndex = 9;
      btnReplace.Text = "Ersetzen";
      btnReplace.UseVisualStyleBackColor = true;
      btnReplace.Click += btnReplace_Click;
      // 
      // btnReplaceAll
      // 
      btnReplaceAll.Location = new Point(392, 104);
      btnReplaceAll.Name = "btnReplaceAll";
      toolTip.SetToolTip(btnReplaceAll, "Alle Fundstellen im Nachrichtentext ersetzen");
      btnReplaceAll.Size = new Size(120, 27);
      btnReplaceAll.TabIndex = 10;
      btnReplaceAll.Text = "Alle ersetzen";
      btnReplaceAll.UseVisualStyleBackColor = true;
      btnReplaceAll.Click += btnReplaceAll_Click;
      // 
      // btnClose
      // 
      btnClose.DialogResult = DialogResult.Cancel;
      btnClose.Location = new Point(392, 135);
      btnClose.Name = "btnClose";
      toolTip.SetToolTip(btnClose, "Fenster schließen");
      btnClose.Size = new Size(120, 27);
      btnClose.TabIndex = 11;
      btnClose.Text = "Schließen";
      btnClose.UseVisualStyleBackColor = true;
      btnClose.Click += btnClose_Click;
      // 
      // FindReplaceDialog
      // 
      AcceptButton = btnFindNext;
      AutoScaleDimensions = new SizeF(7F, 15F);
      AutoScaleMode = AutoScaleMode.Font;
      CancelButton = btnClose;
      ClientSize = new Size(524, 174);
      Controls.Add(lblFind);
      Controls.Add(txtFind);
      Controls.Add(lblReplace);
      Controls.Add(txtReplace);
      Controls.Add(chkMatchCase);
      Controls.Add(chkWholeWord);
      Controls.Add(lblStatus);
      Controls.Add(btnFindNext);
      Controls.Add(btnFindPrevious);
      Controls.Add(btnReplace);
      Controls.Add(btnReplaceAll);
      Controls.Add(btnClose);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      KeyPreview = true;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "FindReplaceDialog";
      ShowIcon = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.Manual;
      Text = "Suchen und Ersetzen";
      FormClosed += FindReplaceDialog_FormClosed;
      Shown += FindReplaceDialog_Shown;
      KeyDown += FindReplaceDialog_KeyDown;
      ResumeLayout(false);
      PerformLayout();
    }

    #endregion

    private Label lblFind;
    private TextBox txtFind;
    private Label lblReplace;
    private TextBox txtReplace;
    private CheckBox chkMatchCase;
    private CheckBox chkWholeWord;
    private Label lblStatus;
    private Button btnFindNext;
    private Button btnFindPrevious;
    private Button btnReplace;
    private Button btnReplaceAll;
    private Button btnClose;
    private ToolTip toolTip;
  }
}
