using System.Windows.Forms;

namespace WelnoTix.MailClient.IxneVio.UI;

partial class AccountsDialog
{
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Vom Windows Form Designer generierter Code

    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.lblInfo = new System.Windows.Forms.Label();
        this.lvAccounts = new System.Windows.Forms.ListView();
        this.colName = new System.Windows.Forms.ColumnHeader();
        this.colKind = new System.Windows.Forms.ColumnHeader();
        this.colAddress = new System.Windows.Forms.ColumnHeader();
        this.colStatus = new System.Windows.Forms.ColumnHeader();
        this.btnNew = new System.Windows.Forms.Button();
        this.btnEdit = new System.Windows.Forms.Button();
        this.btnRemove = new System.Windows.Forms.Button();
        this.btnUp = new System.Windows.Forms.Button();
        this.btnDown = new System.Windows.Forms.Button();
        this.btnLogin = new System.Windows.Forms.Button();
        this.btnSync = new System.Windows.Forms.Button();
        this.btnDefault = new System.Windows.Forms.Button();
        this.btnTransfer = new System.Windows.Forms.Button();
        this.lblHint = new System.Windows.Forms.Label();
        this.btnClose = new System.Windows.Forms.Button();
        this.toolTip = new System.Windows.Forms.ToolTip(this.components);
        this.SuspendLayout();
        // 
        // lblInfo
        // 
        this.lblInfo.AutoSize = true;
        this.lblInfo.Location = new System.Drawing.Point(12, 12);
        this.lblInfo.Name = "lblInfo";
        this.lblInfo.Size = new System.Drawing.Size(370, 15);
        this.lblInfo.TabIndex = 0;
        this.lblInfo.Text = "Konten dieses Profils – Doppelklick öffnet die Einstellungen:";
        // 
        // lvAccounts
        // 
        this.lvAccounts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName, this.colKind, this.colAddress, this.colStatus});
        this.lvAccounts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
        this.lvAccounts.FullRowSelect = true;
        this.lvAccounts.HideSelection = false;
        this.lvAccounts.Location = new System.Drawing.Point(12, 34);
        this.lvAccounts.MultiSelect = false;
        this.lvAccounts.Name = "lvAccounts";
        this.lvAccounts.ShowItemToolTips = true;
        this.lvAccounts.Size = new System.Drawing.Size(524, 344);
        this.lvAccounts.TabIndex = 1;
        this.lvAccounts.UseCompatibleStateImageBehavior = false;
        this.lvAccounts.View = System.Windows.Forms.View.Details;
        this.lvAccounts.SelectedIndexChanged += new System.EventHandler(this.lvAccounts_SelectedIndexChanged);
        this.lvAccounts.Resize += new System.EventHandler(this.lvAccounts_Resize);
        this.lvAccounts.DoubleClick += new System.EventHandler(this.lvAccounts_DoubleClick);
        this.lvAccounts.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvAccounts_KeyDown);
        // 
        // colName
        // 
        this.colName.Name = "colName";
        this.colName.Text = "Name";
        this.colName.Width = 150;
        // 
        // colKind
        // 
        this.colKind.Name = "colKind";
        this.colKind.Text = "Typ";
        this.colKind.Width = 110;
        // 
        // colAddress
        // 
        this.colAddress.Name = "colAddress";
        this.colAddress.Text = "E-Mail-Adresse";
        this.colAddress.Width = 160;
        // 
        // colStatus
        // 
        this.colStatus.Name = "colStatus";
        this.colStatus.Text = "Status";
        this.colStatus.Width = 110;
        // 
        // btnNew
        // 
        this.btnNew.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.btnNew.Location = new System.Drawing.Point(548, 34);
        this.btnNew.Name = "btnNew";
        this.btnNew.Size = new System.Drawing.Size(120, 27);
        this.btnNew.TabIndex = 2;
        this.btnNew.Text = "&Neu…";
        this.btnNew.UseVisualStyleBackColor = true;
        this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
        this.toolTip.SetToolTip(this.btnNew, "Neues E-Mail-Konto anlegen");
        // 
        // btnEdit
        // 
        this.btnEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.btnEdit.Location = new System.Drawing.Point(548, 67);
        this.btnEdit.Name = "btnEdit";
        this.btnEdit.Size = new System.Drawing.Size(120, 27);
        this.btnEdit.TabIndex = 3;
        this.btnEdit.Text = "&Ändern…";
        this.btnEdit.UseVisualStyleBackColor = true;
        this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
        this.toolTip.SetToolTip(this.btnEdit, "Einstellungen des markierten Kontos öffnen");
        // 
        // btnRemove
        // 
        this.btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.btnRemove.Location = new System.Drawing.Point(548, 100);
        this.btnRemove.Name = "btnRemove";
        this.btnRemove.Size = new System.Drawing.Size(120, 27);
        this.btnRemove.TabIndex = 4;
        this.btnRemove.Text = "&Entfernen";
        this.btnRemove.UseVisualStyleBackColor = true;
        this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
        this.toolTip.SetToolTip(this.btnRemove, "Markiertes Konto aus diesem Profil entfernen");
        // 
        // btnUp
        // 
        this.btnUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.btnUp.Location = new System.Drawing.Point(548, 141);
        this.btnUp.Name = "btnUp";
        this.btnUp.Size = new System.Drawing.Size(120, 27);
        this.btnUp.TabIndex = 5;
        this.btnUp.Text = "Nach &oben";
        this.btnUp.UseVisualStyleBackColor = true;
        this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
        this.toolTip.SetToolTip(this.btnUp, "Markiertes Konto in der Ordnerliste nach oben schieben");
        // 
        // btnDown
        // 
        this.btnDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.btnDown.Location = new System.Drawing.Point(548, 174);
        this.btnDown.Name = "btnDown";
        this.btnDown.Size = new System.Drawing.Size(120, 27);
        this.btnDown.TabIndex = 6;
        this.btnDown.Text = "Nach &unten";
        this.btnDown.UseVisualStyleBackColor = true;
        this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
        this.toolTip.SetToolTip(this.btnDown, "Markiertes Konto in der Ordnerliste nach unten schieben");
        // 
        // btnLogin
        // 
        this.btnLogin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.btnLogin.Location = new System.Drawing.Point(548, 215);
        this.btnLogin.Name = "btnLogin";
        this.btnLogin.Size = new System.Drawing.Size(120, 27);
        this.btnLogin.TabIndex = 7;
        this.btnLogin.Text = "Jetzt &anmelden";
        this.btnLogin.UseVisualStyleBackColor = true;
        this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
        this.toolTip.SetToolTip(this.btnLogin, "Beim markierten Konto jetzt anmelden");
        // 
        // btnSync
        // 
        this.btnSync.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.btnSync.Location = new System.Drawing.Point(548, 248);
        this.btnSync.Name = "btnSync";
        this.btnSync.Size = new System.Drawing.Size(120, 27);
        this.btnSync.TabIndex = 8;
        this.btnSync.Text = "&Senden/Empfangen";
        this.btnSync.UseVisualStyleBackColor = true;
        this.btnSync.Click += new System.EventHandler(this.btnSync_Click);
        this.toolTip.SetToolTip(this.btnSync, "Markiertes Konto jetzt abgleichen");
        // 
        // btnDefault
        // 
        this.btnDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.btnDefault.Location = new System.Drawing.Point(548, 289);
        this.btnDefault.Name = "btnDefault";
        this.btnDefault.Size = new System.Drawing.Size(120, 27);
        this.btnDefault.TabIndex = 9;
        this.btnDefault.Text = "Als S&tandard";
        this.btnDefault.UseVisualStyleBackColor = true;
        this.btnDefault.Click += new System.EventHandler(this.btnDefault_Click);
        this.toolTip.SetToolTip(this.btnDefault, "Neue Nachrichten, auch aus anderen Programmen, von diesem Konto senden");
        // 
        // btnTransfer
        // 
        this.btnTransfer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.btnTransfer.Location = new System.Drawing.Point(548, 330);
        this.btnTransfer.Name = "btnTransfer";
        this.btnTransfer.Size = new System.Drawing.Size(120, 27);
        this.btnTransfer.TabIndex = 10;
        this.btnTransfer.Text = "Aufs &Handy…";
        this.btnTransfer.UseVisualStyleBackColor = true;
        this.btnTransfer.Click += new System.EventHandler(this.btnTransfer_Click);
        this.toolTip.SetToolTip(this.btnTransfer, "Konten per QR-Code in die Handy-App übernehmen");
        // 
        // lblHint
        // 
        this.lblHint.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
        this.lblHint.AutoEllipsis = true;
        this.lblHint.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(104)))), ((int)(((byte)(112)))), ((int)(((byte)(114)))));
        this.lblHint.Location = new System.Drawing.Point(12, 389);
        this.lblHint.Name = "lblHint";
        this.lblHint.Size = new System.Drawing.Size(556, 18);
        this.lblHint.TabIndex = 11;
        this.lblHint.Text = "Die persönlichen Ordner sind lokal und können weder geändert noch entfernt werden" +
    ".";
        // 
        // btnClose
        // 
        this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnClose.Location = new System.Drawing.Point(580, 383);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new System.Drawing.Size(88, 27);
        this.btnClose.TabIndex = 12;
        this.btnClose.Text = "Schließen";
        this.btnClose.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.btnClose, "Fenster schließen");
        // 
        // AccountsDialog
        // 
        this.AcceptButton = this.btnClose;
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnClose;
        this.ClientSize = new System.Drawing.Size(680, 420);
        this.Controls.Add(this.lblInfo);
        this.Controls.Add(this.lvAccounts);
        this.Controls.Add(this.btnNew);
        this.Controls.Add(this.btnEdit);
        this.Controls.Add(this.btnRemove);
        this.Controls.Add(this.btnUp);
        this.Controls.Add(this.btnDown);
        this.Controls.Add(this.btnLogin);
        this.Controls.Add(this.btnSync);
        this.Controls.Add(this.btnDefault);
        this.Controls.Add(this.btnTransfer);
        this.Controls.Add(this.lblHint);
        this.Controls.Add(this.btnClose);
        this.MinimizeBox = false;
        this.MinimumSize = new System.Drawing.Size(600, 400);
        this.Name = "AccountsDialog";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Kontoeinstellungen";
        this.Load += new System.EventHandler(this.AccountsDialog_Load);
        this.Shown += new System.EventHandler(this.AccountsDialog_Shown);
        this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AccountsDialog_FormClosed);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion

    private Label lblInfo;
    private ListView lvAccounts;
    private ColumnHeader colName;
    private ColumnHeader colKind;
    private ColumnHeader colAddress;
    private ColumnHeader colStatus;
    private Button btnNew;
    private Button btnEdit;
    private Button btnRemove;
    private Button btnUp;
    private Button btnDown;
    private Button btnLogin;
    private Button btnSync;
    private Button btnDefault;
    private Button btnTransfer;
    private Label lblHint;
    private Button btnClose;
    private ToolTip toolTip;
}
