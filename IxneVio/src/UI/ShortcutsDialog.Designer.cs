namespace WelnoTix.MailClient.IxneVio.UI;

partial class ShortcutsDialog
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer? components = null;

    private System.Windows.Forms.Label lblInfo;
    private System.Windows.Forms.ListView lvCommands;
    private System.Windows.Forms.ColumnHeader colCommand;
    private System.Windows.Forms.ColumnHeader colShortcut;
    private System.Windows.Forms.Label lblNew;
    private System.Windows.Forms.TextBox txtShortcut;
    private System.Windows.Forms.Button btnRemove;
    private System.Windows.Forms.Button btnResetOne;
    private System.Windows.Forms.Label lblMessage;
    private System.Windows.Forms.Button btnResetAll;
    private System.Windows.Forms.Button btnOk;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.ToolTip toolTip;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new System.Windows.Forms.ToolTip(components);
        lblInfo = new System.Windows.Forms.Label();
        lvCommands = new System.Windows.Forms.ListView();
        colCommand = new System.Windows.Forms.ColumnHeader();
        colShortcut = new System.Windows.Forms.ColumnHeader();
        lblNew = new System.Windows.Forms.Label();
        txtShortcut = new System.Windows.Forms.TextBox();
        btnRemove = new System.Windows.Forms.Button();
        btnResetOne = new System.Windows.Forms.Button();
        lblMessage = new System.Windows.Forms.Label();
        btnResetAll = new System.Windows.Forms.Button();
        btnOk = new System.Windows.Forms.Button();
        btnCancel = new System.Windows.Forms.Button();
        SuspendLayout();
        // 
        // lblInfo
        // 
        lblInfo.Location = new System.Drawing.Point(12, 9);
        lblInfo.Name = "lblInfo";
        lblInfo.Size = new System.Drawing.Size(616, 34);
        lblInfo.TabIndex = 0;
        lblInfo.Text = "Befehl wählen, in das Feld „Neues Kürzel“ klicken und die gewünschte Tastenkombination drücken (mit Strg, Alt oder Umschalt bzw. eine Funktionstaste).";
        // 
        // lvCommands
        // 
        lvCommands.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        lvCommands.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { colCommand, colShortcut });
        lvCommands.FullRowSelect = true;
        lvCommands.HideSelection = false;
        lvCommands.Location = new System.Drawing.Point(12, 46);
        lvCommands.MultiSelect = false;
        lvCommands.Name = "lvCommands";
        lvCommands.Size = new System.Drawing.Size(616, 330);
        lvCommands.TabIndex = 1;
        lvCommands.UseCompatibleStateImageBehavior = false;
        lvCommands.View = System.Windows.Forms.View.Details;
        lvCommands.SelectedIndexChanged += lvCommands_SelectedIndexChanged;
        toolTip.SetToolTip(lvCommands, "Befehle und ihre Tastenkürzel");
        // 
        // colCommand
        // 
        colCommand.Text = "Befehl";
        colCommand.Width = 380;
        // 
        // colShortcut
        // 
        colShortcut.Text = "Tastenkürzel";
        colShortcut.Width = 210;
        // 
        // lblNew
        // 
        lblNew.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom;
        lblNew.Location = new System.Drawing.Point(12, 394);
        lblNew.Name = "lblNew";
        lblNew.Size = new System.Drawing.Size(104, 18);
        lblNew.TabIndex = 2;
        lblNew.Text = "Neues Kürzel:";
        // 
        // txtShortcut
        // 
        txtShortcut.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom;
        txtShortcut.Location = new System.Drawing.Point(122, 390);
        txtShortcut.Name = "txtShortcut";
        txtShortcut.ReadOnly = true;
        txtShortcut.Size = new System.Drawing.Size(220, 23);
        txtShortcut.TabIndex = 3;
        txtShortcut.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        toolTip.SetToolTip(txtShortcut, "Hier klicken und die gewünschte Tastenkombination drücken");
        // 
        // btnRemove
        // 
        btnRemove.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom;
        btnRemove.Location = new System.Drawing.Point(350, 389);
        btnRemove.Name = "btnRemove";
        btnRemove.Size = new System.Drawing.Size(96, 25);
        btnRemove.TabIndex = 4;
        btnRemove.Text = "&Entfernen";
        btnRemove.UseVisualStyleBackColor = true;
        btnRemove.Click += btnRemove_Click;
        toolTip.SetToolTip(btnRemove, "Tastenkürzel vom gewählten Befehl entfernen");
        // 
        // btnResetOne
        // 
        btnResetOne.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom;
        btnResetOne.Location = new System.Drawing.Point(452, 389);
        btnResetOne.Name = "btnResetOne";
        btnResetOne.Size = new System.Drawing.Size(176, 25);
        btnResetOne.TabIndex = 5;
        btnResetOne.Text = "&Befehl zurücksetzen";
        btnResetOne.UseVisualStyleBackColor = true;
        btnResetOne.Click += btnResetOne_Click;
        toolTip.SetToolTip(btnResetOne, "Vorgegebenes Kürzel für den gewählten Befehl wiederherstellen");
        // 
        // lblMessage
        // 
        lblMessage.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Bottom;
        lblMessage.Location = new System.Drawing.Point(12, 424);
        lblMessage.Name = "lblMessage";
        lblMessage.Size = new System.Drawing.Size(616, 36);
        lblMessage.TabIndex = 6;
        // 
        // btnResetAll
        // 
        btnResetAll.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom;
        btnResetAll.Location = new System.Drawing.Point(12, 474);
        btnResetAll.Name = "btnResetAll";
        btnResetAll.Size = new System.Drawing.Size(176, 27);
        btnResetAll.TabIndex = 7;
        btnResetAll.Text = "&Standard wiederherstellen";
        btnResetAll.UseVisualStyleBackColor = true;
        btnResetAll.Click += btnResetAll_Click;
        toolTip.SetToolTip(btnResetAll, "Vorgegebene Kürzel für alle Befehle wiederherstellen");
        // 
        // btnOk
        // 
        btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
        btnOk.Location = new System.Drawing.Point(440, 474);
        btnOk.Name = "btnOk";
        btnOk.Size = new System.Drawing.Size(88, 27);
        btnOk.TabIndex = 8;
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnOk, "Tastenkürzel speichern und schließen");
        // 
        // btnCancel
        // 
        btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btnCancel.Location = new System.Drawing.Point(540, 474);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(88, 27);
        btnCancel.TabIndex = 9;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCancel, "Schließen, ohne zu speichern");
        // 
        // ShortcutsDialog
        // 
        AcceptButton = btnOk;
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new System.Drawing.Size(640, 513);
        Controls.Add(lblInfo);
        Controls.Add(lvCommands);
        Controls.Add(lblNew);
        Controls.Add(txtShortcut);
        Controls.Add(btnRemove);
        Controls.Add(btnResetOne);
        Controls.Add(lblMessage);
        Controls.Add(btnResetAll);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);
        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new System.Drawing.Size(560, 480);
        Name = "ShortcutsDialog";
        ShowInTaskbar = false;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Tastenkürzel";
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion
}
