namespace WelnoTix.MailClient.IxneVio.UI;

partial class ExternalCommandsDialog
{
    private System.ComponentModel.IContainer components = null!;
    private System.Windows.Forms.Label lblHint = null!;
    private System.Windows.Forms.ListView lvCommands = null!;
    private System.Windows.Forms.ColumnHeader colName = null!;
    private System.Windows.Forms.ColumnHeader colTarget = null!;
    private System.Windows.Forms.ColumnHeader colScope = null!;
    private System.Windows.Forms.ColumnHeader colButton = null!;
    private System.Windows.Forms.Button btnNew = null!;
    private System.Windows.Forms.Button btnEdit = null!;
    private System.Windows.Forms.Button btnCopy = null!;
    private System.Windows.Forms.Button btnDelete = null!;
    private System.Windows.Forms.Button btnUp = null!;
    private System.Windows.Forms.Button btnDown = null!;
    private System.Windows.Forms.Button btnExport = null!;
    private System.Windows.Forms.Button btnImport = null!;
    private System.Windows.Forms.Button btnOk = null!;
    private System.Windows.Forms.Button btnCancel = null!;
    private System.Windows.Forms.ToolTip toolTip = null!;

    /// <summary>Clean up any resources being used.</summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>Required method for Designer support - do not modify the contents of this method with the code editor.</summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);
        lblHint = new Label();
        lvCommands = new ListView();
        colName = new ColumnHeader();
        colTarget = new ColumnHeader();
        colScope = new ColumnHeader();
        colButton = new ColumnHeader();
        btnNew = new Button();
        btnEdit = new Button();
        btnCopy = new Button();
        btnDelete = new Button();
        btnUp = new Button();
        btnDown = new Button();
        btnExport = new Button();
        btnImport = new Button();
        btnOk = new Button();
        btnCancel = new Button();
        SuspendLayout();
        //
        // lblHint
        //
        lblHint.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblHint.Location = new Point(12, 10);
        lblHint.Name = "lblHint";
        lblHint.Size = new Size(676, 48);
        lblHint.TabIndex = 0;
        lblHint.Text = "Externe Befehle starten zu einer Nachricht ein Programm oder öffnen eine Adresse – über das Kontextmenü der Nachrichtenliste, in der geöffneten Nachricht, als Schaltfläche oder über eine Regel. Das Kontrollkästchen schaltet einen Befehl ein oder aus.";
        //
        // lvCommands
        //
        lvCommands.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lvCommands.CheckBoxes = true;
        lvCommands.Columns.AddRange(new ColumnHeader[] { colName, colTarget, colScope, colButton });
        lvCommands.FullRowSelect = true;
        lvCommands.HideSelection = false;
        lvCommands.Location = new Point(12, 64);
        lvCommands.MultiSelect = false;
        lvCommands.Name = "lvCommands";
        lvCommands.Size = new Size(564, 336);
        lvCommands.TabIndex = 1;
        lvCommands.UseCompatibleStateImageBehavior = false;
        lvCommands.View = View.Details;
        toolTip.SetToolTip(lvCommands, "Externe Befehle – Haken schaltet ein oder aus, Doppelklick bearbeitet");
        lvCommands.ItemChecked += lvCommands_ItemChecked;
        lvCommands.SelectedIndexChanged += lvCommands_SelectedIndexChanged;
        lvCommands.DoubleClick += btnEdit_Click;
        //
        // colName
        //
        colName.Text = "Name";
        colName.Width = 150;
        //
        // colTarget
        //
        colTarget.Text = "Programm / Adresse";
        colTarget.Width = 230;
        //
        // colScope
        //
        colScope.Text = "Gilt für";
        colScope.Width = 90;
        //
        // colButton
        //
        colButton.Text = "Schaltfläche";
        colButton.Width = 80;
        //
        // btnNew
        //
        btnNew.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnNew.Location = new Point(588, 64);
        btnNew.Name = "btnNew";
        btnNew.Size = new Size(100, 27);
        btnNew.TabIndex = 2;
        btnNew.Text = "&Neu…";
        btnNew.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnNew, "Neuen externen Befehl anlegen");
        btnNew.Click += btnNew_Click;
        //
        // btnEdit
        //
        btnEdit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnEdit.Location = new Point(588, 97);
        btnEdit.Name = "btnEdit";
        btnEdit.Size = new Size(100, 27);
        btnEdit.TabIndex = 3;
        btnEdit.Text = "&Bearbeiten…";
        btnEdit.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnEdit, "Markierten Befehl bearbeiten");
        btnEdit.Click += btnEdit_Click;
        //
        // btnCopy
        //
        btnCopy.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnCopy.Location = new Point(588, 130);
        btnCopy.Name = "btnCopy";
        btnCopy.Size = new Size(100, 27);
        btnCopy.TabIndex = 4;
        btnCopy.Text = "&Kopieren…";
        btnCopy.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCopy, "Kopie des markierten Befehls anlegen und bearbeiten");
        btnCopy.Click += btnCopy_Click;
        //
        // btnDelete
        //
        btnDelete.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnDelete.Location = new Point(588, 163);
        btnDelete.Name = "btnDelete";
        btnDelete.Size = new Size(100, 27);
        btnDelete.TabIndex = 5;
        btnDelete.Text = "&Löschen";
        btnDelete.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnDelete, "Markierten Befehl löschen");
        btnDelete.Click += btnDelete_Click;
        //
        // btnUp
        //
        btnUp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnUp.Location = new Point(588, 204);
        btnUp.Name = "btnUp";
        btnUp.Size = new Size(100, 27);
        btnUp.TabIndex = 6;
        btnUp.Text = "Nach &oben";
        btnUp.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnUp, "Markierten Befehl in der Liste nach oben schieben");
        btnUp.Click += btnUp_Click;
        //
        // btnDown
        //
        btnDown.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnDown.Location = new Point(588, 237);
        btnDown.Name = "btnDown";
        btnDown.Size = new Size(100, 27);
        btnDown.TabIndex = 7;
        btnDown.Text = "Nach &unten";
        btnDown.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnDown, "Markierten Befehl in der Liste nach unten schieben");
        btnDown.Click += btnDown_Click;
        //
        // btnExport
        //
        btnExport.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnExport.Location = new Point(588, 278);
        btnExport.Name = "btnExport";
        btnExport.Size = new Size(100, 27);
        btnExport.TabIndex = 8;
        btnExport.Text = "&Exportieren…";
        btnExport.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnExport, "Befehle in eine Datei exportieren, z. B. für andere Computer");
        btnExport.Click += btnExport_Click;
        //
        // btnImport
        //
        btnImport.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnImport.Location = new Point(588, 311);
        btnImport.Name = "btnImport";
        btnImport.Size = new Size(100, 27);
        btnImport.TabIndex = 9;
        btnImport.Text = "&Importieren…";
        btnImport.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnImport, "Befehle aus einer exportierten Datei übernehmen");
        btnImport.Click += btnImport_Click;
        //
        // btnOk
        //
        btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOk.Location = new Point(494, 411);
        btnOk.Name = "btnOk";
        btnOk.Size = new Size(94, 27);
        btnOk.TabIndex = 10;
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnOk, "Eingaben übernehmen und Fenster schließen");
        btnOk.Click += btnOk_Click;
        //
        // btnCancel
        //
        btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(594, 411);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(94, 27);
        btnCancel.TabIndex = 11;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCancel, "Fenster schließen, ohne Änderungen zu übernehmen");
        //
        // ExternalCommandsDialog
        //
        AcceptButton = btnOk;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(700, 450);
        Controls.Add(lblHint);
        Controls.Add(lvCommands);
        Controls.Add(btnNew);
        Controls.Add(btnEdit);
        Controls.Add(btnCopy);
        Controls.Add(btnDelete);
        Controls.Add(btnUp);
        Controls.Add(btnDown);
        Controls.Add(btnExport);
        Controls.Add(btnImport);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);
        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new Size(600, 420);
        Name = "ExternalCommandsDialog";
        ShowIcon = true;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Externe Befehle";
        Load += ExternalCommandsDialog_Load;
        ResumeLayout(false);
    }

    #endregion
}
