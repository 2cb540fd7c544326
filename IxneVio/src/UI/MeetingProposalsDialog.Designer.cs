using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.UI {
  partial class MeetingProposalsDialog {
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label lblInfo;
    private System.Windows.Forms.Label lblProposals;
    private System.Windows.Forms.ListView lvProposals;
    private System.Windows.Forms.ColumnHeader colSubject;
    private System.Windows.Forms.ColumnHeader colAttendees;
    private System.Windows.Forms.ColumnHeader colSent;
    private System.Windows.Forms.ColumnHeader colStatus;
    private System.Windows.Forms.ColumnHeader colKind;
    private System.Windows.Forms.Label lblFilter;
    private System.Windows.Forms.ComboBox cmbFilter;
    private System.Windows.Forms.Label lblSlots;
    private System.Windows.Forms.ListView lvSlots;
    private System.Windows.Forms.ColumnHeader colTime;
    private System.Windows.Forms.ColumnHeader colState;
    private System.Windows.Forms.CheckBox chkInvite;
    private System.Windows.Forms.Button btnConfirm;
    private System.Windows.Forms.Button btnDiscard;
    private System.Windows.Forms.Button btnClose;
    private System.Windows.Forms.ToolTip toolTip;

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null))
        components.Dispose();
      base.Dispose(disposing);
    }

    #region Vom Windows Form-Designer generierter Code

    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.lblInfo = new System.Windows.Forms.Label();
      this.lblProposals = new System.Windows.Forms.Label();
      this.lvProposals = new System.Windows.Forms.ListView();
      this.colSubject = new System.Windows.Forms.ColumnHeader();
      this.colAttendees = new System.Windows.Forms.ColumnHeader();
      this.colSent = new System.Windows.Forms.ColumnHeader();
      this.colStatus = new System.Windows.Forms.ColumnHeader();
      this.colKind = new System.Windows.Forms.ColumnHeader();
      this.lblFilter = new System.Windows.Forms.Label();
      this.cmbFilter = new System.Windows.Forms.ComboBox();
      this.lblSlots = new System.Windows.Forms.Label();
      this.lvSlots = new System.Windows.Forms.ListView();
      this.colTime = new System.Windows.Forms.ColumnHeader();
      this.colState = new System.Windows.Forms.ColumnHeader();
      this.chkInvite = new System.Windows.Forms.CheckBox();
      this.btnConfirm = new System.Windows.Forms.Button();
      this.btnDiscard = new System.Windows.Forms.Button();
      this.btnClose = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // lblInfo
      // 
      this.lblInfo.Location = new System.Drawing.Point(12, 9);
      this.lblInfo.Name = "lblInfo";
      this.lblInfo.Size = new System.Drawing.Size(736, 32);
      this.lblInfo.TabIndex = 0;
      this.lblInfo.Text = "Terminvorschläge aus gesendeten Nachrichten (Einfügen → Terminvorschläge). Bestätigen Sie die Zeit, die gewählt wurde: Sie wird gebucht, die übrigen Einträge „mit Vorbehalt“ werden gelöscht.";
      // 
      // lblProposals
      // 
      this.lblProposals.AutoSize = true;
      this.lblProposals.Location = new System.Drawing.Point(12, 46);
      this.lblProposals.Name = "lblProposals";
      this.lblProposals.Size = new System.Drawing.Size(113, 15);
      this.lblProposals.TabIndex = 1;
      this.lblProposals.Text = "&Terminvorschläge:";
      // 
      // lvProposals
      // 
      this.lvProposals.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colSubject,
            this.colAttendees,
            this.colSent,
            this.colStatus,
            this.colKind});
      this.lvProposals.FullRowSelect = true;
      this.lvProposals.HideSelection = false;
      this.lvProposals.Location = new System.Drawing.Point(12, 64);
      this.lvProposals.MultiSelect = true;
      this.lvProposals.Name = "lvProposals";
      this.lvProposals.Size = new System.Drawing.Size(736, 170);
      this.lvProposals.TabIndex = 2;
      this.lvProposals.UseCompatibleStateImageBehavior = false;
      this.lvProposals.View = System.Windows.Forms.View.Details;
      this.toolTip.SetToolTip(this.lvProposals, "Gesendete Nachrichten mit Terminvorschlägen");
      this.lvProposals.SelectedIndexChanged += new System.EventHandler(this.lvProposals_SelectedIndexChanged);
      // 
      // colSubject
      // 
      this.colSubject.Text = "Betreff";
      this.colSubject.Width = 190;
      // 
      // colAttendees
      // 
      this.colAttendees.Text = "Teilnehmer";
      this.colAttendees.Width = 160;
      // 
      // colSent
      // 
      this.colSent.Text = "Gesendet";
      this.colSent.Width = 110;
      // 
      // colStatus
      // 
      this.colStatus.Text = "Status";
      this.colStatus.Width = 150;
      // 
      // colKind
      // 
      this.colKind.Text = "Termintyp / Ort";
      this.colKind.Width = 110;
      // 
      // lblFilter
      // 
      this.lblFilter.AutoSize = true;
      this.lblFilter.Location = new System.Drawing.Point(480, 46);
      this.lblFilter.Name = "lblFilter";
      this.lblFilter.Size = new System.Drawing.Size(56, 15);
      this.lblFilter.TabIndex = 9;
      this.lblFilter.Text = "&Anzeigen:";
      // 
      // cmbFilter
      // 
      this.cmbFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbFilter.FormattingEnabled = true;
      this.cmbFilter.Location = new System.Drawing.Point(560, 42);
      this.cmbFilter.Name = "cmbFilter";
      this.cmbFilter.Size = new System.Drawing.Size(188, 23);
      this.cmbFilter.TabIndex = 10;
      this.toolTip.SetToolTip(this.cmbFilter, "Welche Terminvorschläge angezeigt werden");
      this.cmbFilter.SelectedIndexChanged += new System.EventHandler(this.cmbFilter_SelectedIndexChanged);
      // 
      // lblSlots
      // 
      this.lblSlots.AutoSize = true;
      this.lblSlots.Location = new System.Drawing.Point(12, 244);
      this.lblSlots.Name = "lblSlots";
      this.lblSlots.Size = new System.Drawing.Size(142, 15);
      this.lblSlots.TabIndex = 3;
      this.lblSlots.Text = "Vorgeschlagene &Zeiten:";
      // 
      // lvSlots
      // 
      this.lvSlots.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colTime,
            this.colState});
      this.lvSlots.FullRowSelect = true;
      this.lvSlots.HideSelection = false;
      this.lvSlots.Location = new System.Drawing.Point(12, 262);
      this.lvSlots.MultiSelect = false;
      this.lvSlots.Name = "lvSlots";
      this.lvSlots.Size = new System.Drawing.Size(736, 150);
      this.lvSlots.TabIndex = 4;
      this.lvSlots.UseCompatibleStateImageBehavior = false;
      this.lvSlots.View = System.Windows.Forms.View.Details;
      this.toolTip.SetToolTip(this.lvSlots, "Vorgeschlagene Zeiten – Doppelklick bestätigt die Zeit");
      this.lvSlots.SelectedIndexChanged += new System.EventHandler(this.lvSlots_SelectedIndexChanged);
      this.lvSlots.DoubleClick += new System.EventHandler(this.btnConfirm_Click);
      // 
      // colTime
      // 
      this.colTime.Text = "Zeit";
      this.colTime.Width = 380;
      // 
      // colState
      // 
      this.colState.Text = "Im Kalender";
      this.colState.Width = 330;
      // 
      // chkInvite
      // 
      this.chkInvite.AutoSize = true;
      this.chkInvite.Location = new System.Drawing.Point(12, 422);
      this.chkInvite.Name = "chkInvite";
      this.chkInvite.Size = new System.Drawing.Size(420, 19);
      this.chkInvite.TabIndex = 5;
      this.chkInvite.Text = "&Einladung an die Teilnehmer senden (An = erforderlich, Cc = optional)";
      this.chkInvite.UseVisualStyleBackColor = true;
      this.toolTip.SetToolTip(this.chkInvite, "Beim Bestätigen eine Besprechungsanfrage an die Empfänger senden");
      // 
      // btnConfirm
      // 
      this.btnConfirm.Location = new System.Drawing.Point(12, 450);
      this.btnConfirm.Name = "btnConfirm";
      this.btnConfirm.Size = new System.Drawing.Size(170, 27);
      this.btnConfirm.TabIndex = 6;
      this.btnConfirm.Text = "Zeit &bestätigen";
      this.btnConfirm.UseVisualStyleBackColor = true;
      this.toolTip.SetToolTip(this.btnConfirm, "Gewählte Zeit buchen und die übrigen Einträge „mit Vorbehalt“ löschen");
      this.btnConfirm.Click += new System.EventHandler(this.btnConfirm_Click);
      // 
      // btnDiscard
      // 
      this.btnDiscard.Location = new System.Drawing.Point(188, 450);
      this.btnDiscard.Name = "btnDiscard";
      this.btnDiscard.Size = new System.Drawing.Size(170, 27);
      this.btnDiscard.TabIndex = 7;
      this.btnDiscard.Text = "Vorschlag &verwerfen";
      this.btnDiscard.UseVisualStyleBackColor = true;
      this.toolTip.SetToolTip(this.btnDiscard, "Vorschlag verwerfen und alle Einträge „mit Vorbehalt“ löschen");
      this.btnDiscard.Click += new System.EventHandler(this.btnDiscard_Click);
      // 
      // btnClose
      // 
      this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnClose.Location = new System.Drawing.Point(660, 450);
      this.btnClose.Name = "btnClose";
      this.btnClose.Size = new System.Drawing.Size(88, 27);
      this.btnClose.TabIndex = 8;
      this.btnClose.Text = "Schließen";
      this.btnClose.UseVisualStyleBackColor = true;
      this.toolTip.SetToolTip(this.btnClose, "Fenster schließen");
      // 
      // MeetingProposalsDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnClose;
      this.ClientSize = new System.Drawing.Size(760, 489);
      this.Controls.Add(this.lblInfo);
      this.Controls.Add(this.cmbFilter);
      this.Controls.Add(this.lblFilter);
      this.Controls.Add(this.lblProposals);
      this.Controls.Add(this.lvProposals);
      this.Controls.Add(this.lblSlots);
      this.Controls.Add(this.lvSlots);
      this.Controls.Add(this.chkInvite);
      this.Controls.Add(this.btnConfirm);
      this.Controls.Add(this.btnDiscard);
      this.Controls.Add(this.btnClose);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "MeetingProposalsDialog";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Offene Terminvorschläge";
      this.Load += new System.EventHandler(this.MeetingProposalsDialog_Load);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
   }
}
