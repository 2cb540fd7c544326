using System.ComponentModel;
using System.Windows.Forms;

namespace WelnoTix.MailClient.IxneVio.UI;

partial class FolderPickerDialog
{
   private IContainer components = null!;
   private Label lblPrompt;
   private TreeView treeFolders;
   private CheckBox chkOption;
   private Button btnNewFolder;
   private Button btnOk;
   private Button btnCancel;
   private ToolTip toolTip;

   protected override void Dispose(bool disposing)
   {
      if (disposing && components != null) components.Dispose();
      base.Dispose(disposing);
   }

   #region Windows Form Designer generated code

   private void InitializeComponent()
   {
      components = new Container();
      toolTip = new ToolTip(components);
      lblPrompt = new Label();
      treeFolders = new TreeView();
      chkOption = new CheckBox();
      btnNewFolder = new Button();
      btnOk = new Button();
      btnCancel = new Button();
      SuspendLayout();
      //
      // lblPrompt
      //
      lblPrompt.AutoSize = true;
      lblPrompt.Location = new System.Drawing.Point(12, 12);
      lblPrompt.Name = "lblPrompt";
      lblPrompt.Size = new System.Drawing.Size(112, 15);
      lblPrompt.TabIndex = 0;
      lblPrompt.Text = "&Ordner auswählen:";
      //
      // treeFolders
      //
      treeFolders.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
      treeFolders.HideSelection = false;
      treeFolders.Location = new System.Drawing.Point(12, 33);
      treeFolders.Name = "treeFolders";
      treeFolders.Size = new System.Drawing.Size(376, 358);
      treeFolders.TabIndex = 1;
      toolTip.SetToolTip(treeFolders, "Ordner wählen – Doppelklick übernimmt ihn");
      treeFolders.AfterSelect += treeFolders_AfterSelect;
      treeFolders.NodeMouseDoubleClick += treeFolders_NodeMouseDoubleClick;
      //
      // chkOption
      //
      chkOption.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
      chkOption.Location = new System.Drawing.Point(12, 397);
      chkOption.Name = "chkOption";
      chkOption.Size = new System.Drawing.Size(376, 22);
      chkOption.TabIndex = 5;
      chkOption.UseVisualStyleBackColor = true;
      chkOption.Visible = false;
      //
      // btnNewFolder
      //
      btnNewFolder.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      btnNewFolder.Location = new System.Drawing.Point(12, 431);
      btnNewFolder.Name = "btnNewFolder";
      btnNewFolder.Size = new System.Drawing.Size(120, 27);
      btnNewFolder.TabIndex = 2;
      btnNewFolder.Text = "&Neuer Ordner…";
      btnNewFolder.UseVisualStyleBackColor = true;
      toolTip.SetToolTip(btnNewFolder, "Neuen Unterordner im markierten Ordner anlegen");
      btnNewFolder.Click += btnNewFolder_Click;
      //
      // btnOk
      //
      btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      btnOk.Location = new System.Drawing.Point(206, 431);
      btnOk.Name = "btnOk";
      btnOk.Size = new System.Drawing.Size(88, 27);
      btnOk.TabIndex = 3;
      btnOk.Text = "OK";
      btnOk.UseVisualStyleBackColor = true;
      toolTip.SetToolTip(btnOk, "Markierten Ordner übernehmen");
      btnOk.Click += btnOk_Click;
      //
      // btnCancel
      //
      btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      btnCancel.DialogResult = DialogResult.Cancel;
      btnCancel.Location = new System.Drawing.Point(300, 431);
      btnCancel.Name = "btnCancel";
      btnCancel.Size = new System.Drawing.Size(88, 27);
      btnCancel.TabIndex = 4;
      btnCancel.Text = "Abbrechen";
      btnCancel.UseVisualStyleBackColor = true;
      toolTip.SetToolTip(btnCancel, "Fenster schließen, ohne Änderungen zu übernehmen");
      //
      // FolderPickerDialog
      //
      AcceptButton = btnOk;
      AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
      AutoScaleMode = AutoScaleMode.Font;
      CancelButton = btnCancel;
      ClientSize = new System.Drawing.Size(400, 470);
      Controls.Add(lblPrompt);
      Controls.Add(treeFolders);
      Controls.Add(chkOption);
      Controls.Add(btnNewFolder);
      Controls.Add(btnOk);
      Controls.Add(btnCancel);
      MinimizeBox = false;
      MinimumSize = new System.Drawing.Size(340, 390);
      Name = "FolderPickerDialog";
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "Ordner auswählen";
      ResumeLayout(false);
      PerformLayout();
   }

   #endregion
}
