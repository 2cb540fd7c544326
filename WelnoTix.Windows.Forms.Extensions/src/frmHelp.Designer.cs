namespace WelnoTix.Windows.Forms.Extensions;

partial class frmHelp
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

    #region Vom Designer generierter Code

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmHelp));
        toolTip = new System.Windows.Forms.ToolTip(components);
        splMain = new System.Windows.Forms.SplitContainer();
        tvContents = new System.Windows.Forms.TreeView();
        pnlSearch = new System.Windows.Forms.Panel();
        pnlOptions = new System.Windows.Forms.Panel();
        chkOpenInApp = new System.Windows.Forms.CheckBox();
        txtSearch = new System.Windows.Forms.TextBox();
        btnInfo = new System.Windows.Forms.Button();
        splContent = new System.Windows.Forms.SplitContainer();
        pnlHelpText = new System.Windows.Forms.Panel();
        rtbHelpText = new System.Windows.Forms.RichTextBox();
        lblHelpText = new System.Windows.Forms.Label();
        pnlNotes = new System.Windows.Forms.Panel();
        rtbNotes = new System.Windows.Forms.RichTextBox();
        lblNotes = new System.Windows.Forms.Label();
        pnlHeader = new System.Windows.Forms.Panel();
        btnUnderline = new System.Windows.Forms.Button();
        btnBold = new System.Windows.Forms.Button();
        lnkForm = new System.Windows.Forms.LinkLabel();
        lblKey = new System.Windows.Forms.Label();
        txtReadableName = new System.Windows.Forms.TextBox();
        ((System.ComponentModel.ISupportInitialize)splMain).BeginInit();
        splMain.Panel1.SuspendLayout();
        pnlSearch.SuspendLayout();
        pnlOptions.SuspendLayout();
        splMain.Panel2.SuspendLayout();
        splMain.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)splContent).BeginInit();
        splContent.Panel1.SuspendLayout();
        splContent.Panel2.SuspendLayout();
        splContent.SuspendLayout();
        pnlHelpText.SuspendLayout();
        pnlNotes.SuspendLayout();
        pnlHeader.SuspendLayout();
        SuspendLayout();
        // 
        // splMain
        // 
        splMain.Dock = System.Windows.Forms.DockStyle.Fill;
        splMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
        splMain.Location = new System.Drawing.Point(12, 12);
        splMain.Name = "splMain";
        // 
        // splMain.Panel1
        // 
        splMain.Panel1.Controls.Add(tvContents);
        splMain.Panel1.Controls.Add(pnlOptions);
        splMain.Panel1.Controls.Add(pnlSearch);
        // 
        // splMain.Panel2
        // 
        splMain.Panel2.Controls.Add(splContent);
        splMain.Panel2.Controls.Add(pnlHeader);
        splMain.Size = new System.Drawing.Size(876, 576);
        splMain.SplitterDistance = 260;
        splMain.TabIndex = 0;
        // 
        // tvContents
        // 
        tvContents.Dock = System.Windows.Forms.DockStyle.Fill;
        tvContents.HideSelection = false;
        tvContents.Location = new System.Drawing.Point(0, 35);
        tvContents.Name = "tvContents";
        tvContents.Sorted = true;
        tvContents.Size = new System.Drawing.Size(260, 511);
        tvContents.TabIndex = 1;
        tvContents.BeforeSelect += tvContents_BeforeSelect;
        tvContents.AfterSelect += tvContents_AfterSelect;
        toolTip.SetToolTip(tvContents, "Inhaltsverzeichnis: Themen nach Fenstern geordnet, darunter die Felder des Fensters");
        // 
        // pnlSearch
        // 
        pnlSearch.Controls.Add(txtSearch);
        pnlSearch.Controls.Add(btnInfo);
        pnlSearch.Dock = System.Windows.Forms.DockStyle.Top;
        pnlSearch.Location = new System.Drawing.Point(0, 0);
        pnlSearch.Name = "pnlSearch";
        pnlSearch.Padding = new System.Windows.Forms.Padding(6);
        pnlSearch.Size = new System.Drawing.Size(260, 35);
        pnlSearch.TabIndex = 0;
        // 
        // txtSearch
        // 
        txtSearch.Dock = System.Windows.Forms.DockStyle.Fill;
        txtSearch.Location = new System.Drawing.Point(6, 6);
        txtSearch.Name = "txtSearch";
        txtSearch.PlaceholderText = "Suchen ...";
        txtSearch.Size = new System.Drawing.Size(225, 23);
        txtSearch.TabIndex = 0;
        txtSearch.TextChanged += txtSearch_TextChanged;
        txtSearch.KeyDown += txtSearch_KeyDown;
        toolTip.SetToolTip(txtSearch, "Themen suchen (Name, Hilfetext und Notizen); Pfeil nach unten oder Enter springt in die Treffer, Esc leert die Suche");
        // 
        // btnInfo
        // 
        btnInfo.CausesValidation = false;
        btnInfo.Dock = System.Windows.Forms.DockStyle.Right;
        btnInfo.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        btnInfo.Location = new System.Drawing.Point(231, 6);
        btnInfo.Name = "btnInfo";
        btnInfo.Size = new System.Drawing.Size(23, 23);
        btnInfo.TabIndex = 1;
        btnInfo.TabStop = false;
        btnInfo.Text = "?";
        btnInfo.UseVisualStyleBackColor = true;
        btnInfo.Click += btnInfo_Click;
        toolTip.SetToolTip(btnInfo, "So funktioniert die Hilfe (F1)");
        // 
        // pnlOptions
        // 
        pnlOptions.Controls.Add(chkOpenInApp);
        pnlOptions.Dock = System.Windows.Forms.DockStyle.Bottom;
        pnlOptions.Location = new System.Drawing.Point(0, 546);
        pnlOptions.Name = "pnlOptions";
        pnlOptions.Size = new System.Drawing.Size(260, 30);
        pnlOptions.TabIndex = 2;
        // 
        // chkOpenInApp
        // 
        chkOpenInApp.AutoSize = true;
        chkOpenInApp.Location = new System.Drawing.Point(6, 6);
        chkOpenInApp.Name = "chkOpenInApp";
        chkOpenInApp.Size = new System.Drawing.Size(203, 19);
        chkOpenInApp.TabIndex = 0;
        chkOpenInApp.Text = "Bereich in der Anwendung öffnen";
        chkOpenInApp.UseVisualStyleBackColor = true;
        chkOpenInApp.CheckedChanged += chkOpenInApp_CheckedChanged;
        toolTip.SetToolTip(chkOpenInApp, "Bei der Auswahl eines Themas den zugehörigen Bereich im Programm öffnen bzw. nach vorne holen");
        // 
        // splContent
        // 
        splContent.Dock = System.Windows.Forms.DockStyle.Fill;
        splContent.Location = new System.Drawing.Point(0, 56);
        splContent.Name = "splContent";
        splContent.Orientation = System.Windows.Forms.Orientation.Horizontal;
        // 
        // splContent.Panel1
        // 
        splContent.Panel1.Controls.Add(pnlHelpText);
        splContent.Panel1.Controls.Add(lblHelpText);
        // 
        // splContent.Panel2
        // 
        splContent.Panel2.Controls.Add(pnlNotes);
        splContent.Panel2.Controls.Add(lblNotes);
        splContent.Size = new System.Drawing.Size(636, 544);
        splContent.SplitterDistance = 340;
        splContent.TabIndex = 1;
        // 
        // pnlHelpText
        // 
        pnlHelpText.BackColor = System.Drawing.SystemColors.Window;
        pnlHelpText.Controls.Add(rtbHelpText);
        pnlHelpText.Dock = System.Windows.Forms.DockStyle.Fill;
        pnlHelpText.Location = new System.Drawing.Point(0, 23);
        pnlHelpText.Name = "pnlHelpText";
        pnlHelpText.Padding = new System.Windows.Forms.Padding(12, 6, 12, 12);
        pnlHelpText.Size = new System.Drawing.Size(636, 317);
        pnlHelpText.TabIndex = 1;
        // 
        // rtbHelpText
        // 
        rtbHelpText.BackColor = System.Drawing.SystemColors.Window;
        rtbHelpText.BorderStyle = System.Windows.Forms.BorderStyle.None;
        rtbHelpText.Dock = System.Windows.Forms.DockStyle.Fill;
        rtbHelpText.Location = new System.Drawing.Point(12, 6);
        rtbHelpText.Name = "rtbHelpText";
        rtbHelpText.ReadOnly = true;
        rtbHelpText.Size = new System.Drawing.Size(612, 299);
        rtbHelpText.TabIndex = 0;
        rtbHelpText.Text = "";
        rtbHelpText.LinkClicked += editor_LinkClicked;
        rtbHelpText.TextChanged += editor_TextChanged;
        rtbHelpText.Enter += editor_Enter;
        toolTip.SetToolTip(rtbHelpText, "Hilfetext zum gewählten Thema");
        // 
        // lblHelpText
        // 
        lblHelpText.Dock = System.Windows.Forms.DockStyle.Top;
        lblHelpText.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        lblHelpText.Location = new System.Drawing.Point(0, 0);
        lblHelpText.Name = "lblHelpText";
        lblHelpText.Padding = new System.Windows.Forms.Padding(10, 4, 0, 0);
        lblHelpText.Size = new System.Drawing.Size(636, 23);
        lblHelpText.TabIndex = 0;
        this.lblHelpText.Text = "Hilfe";
        // 
        // pnlNotes
        // 
        pnlNotes.BackColor = System.Drawing.SystemColors.Window;
        pnlNotes.Controls.Add(rtbNotes);
        pnlNotes.Dock = System.Windows.Forms.DockStyle.Fill;
        pnlNotes.Location = new System.Drawing.Point(0, 23);
        pnlNotes.Name = "pnlNotes";
        pnlNotes.Padding = new System.Windows.Forms.Padding(12, 6, 12, 12);
        pnlNotes.Size = new System.Drawing.Size(636, 177);
        pnlNotes.TabIndex = 1;
        // 
        // rtbNotes
        // 
        rtbNotes.BorderStyle = System.Windows.Forms.BorderStyle.None;
        rtbNotes.Dock = System.Windows.Forms.DockStyle.Fill;
        rtbNotes.Location = new System.Drawing.Point(12, 6);
        rtbNotes.Name = "rtbNotes";
        rtbNotes.Size = new System.Drawing.Size(612, 159);
        rtbNotes.TabIndex = 0;
        rtbNotes.Text = "";
        rtbNotes.LinkClicked += editor_LinkClicked;
        rtbNotes.TextChanged += editor_TextChanged;
        rtbNotes.Enter += editor_Enter;
        toolTip.SetToolTip(rtbNotes, "Eigene Notizen zum Thema; werden automatisch gespeichert und bleiben bei Updates erhalten");
        // 
        // lblNotes
        // 
        lblNotes.Dock = System.Windows.Forms.DockStyle.Top;
        lblNotes.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        lblNotes.Location = new System.Drawing.Point(0, 0);
        lblNotes.Name = "lblNotes";
        lblNotes.Padding = new System.Windows.Forms.Padding(10, 4, 0, 0);
        lblNotes.Size = new System.Drawing.Size(636, 23);
        lblNotes.TabIndex = 0;
        this.lblNotes.Text = "Eigene Notizen";
        // 
        // pnlHeader
        // 
        pnlHeader.Controls.Add(lnkForm);
        pnlHeader.Controls.Add(btnUnderline);
        pnlHeader.Controls.Add(btnBold);
        pnlHeader.Controls.Add(lblKey);
        pnlHeader.Controls.Add(txtReadableName);
        pnlHeader.Dock = System.Windows.Forms.DockStyle.Top;
        pnlHeader.Location = new System.Drawing.Point(0, 0);
        pnlHeader.Name = "pnlHeader";
        pnlHeader.Size = new System.Drawing.Size(636, 56);
        pnlHeader.TabIndex = 0;
        // 
        // btnUnderline
        // 
        btnUnderline.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        btnUnderline.BackgroundImage = (System.Drawing.Image)resources.GetObject("btnUnderline.BackgroundImage");
        btnUnderline.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
        btnUnderline.CausesValidation = false;
        btnUnderline.Location = new System.Drawing.Point(604, 8);
        btnUnderline.Name = "btnUnderline";
        btnUnderline.Size = new System.Drawing.Size(20, 20);
        btnUnderline.TabIndex = 3;
        btnUnderline.TabStop = false;
        btnUnderline.UseVisualStyleBackColor = true;
        btnUnderline.Click += btnUnderline_Click;
        toolTip.SetToolTip(btnUnderline, "Markierten Text unterstreichen");
        // 
        // btnBold
        // 
        btnBold.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        btnBold.BackgroundImage = (System.Drawing.Image)resources.GetObject("btnBold.BackgroundImage");
        btnBold.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
        btnBold.CausesValidation = false;
        btnBold.Location = new System.Drawing.Point(578, 8);
        btnBold.Name = "btnBold";
        btnBold.Size = new System.Drawing.Size(20, 20);
        btnBold.TabIndex = 2;
        btnBold.TabStop = false;
        btnBold.UseVisualStyleBackColor = true;
        btnBold.Click += btnBold_Click;
        toolTip.SetToolTip(btnBold, "Markierten Text fett");
        // 
        // lnkForm
        // 
        lnkForm.AutoSize = true;
        lnkForm.Location = new System.Drawing.Point(12, 34);
        lnkForm.Name = "lnkForm";
        lnkForm.Size = new System.Drawing.Size(107, 15);
        lnkForm.TabIndex = 4;
        lnkForm.TabStop = true;
        lnkForm.Text = "Zur Hilfe der Form";
        lnkForm.Visible = false;
        lnkForm.LinkClicked += lnkForm_LinkClicked;
        toolTip.SetToolTip(lnkForm, "Zur Hilfe des ganzen Fensters wechseln");
        // 
        // lblKey
        // 
        lblKey.AutoSize = true;
        lblKey.ForeColor = System.Drawing.SystemColors.GrayText;
        lblKey.Location = new System.Drawing.Point(12, 34);
        lblKey.Name = "lblKey";
        lblKey.Size = new System.Drawing.Size(0, 15);
        lblKey.TabIndex = 1;
        toolTip.SetToolTip(lblKey, "Schlüssel des Themas (Fenster#Feld)");
        // 
        // txtReadableName
        // 
        txtReadableName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        txtReadableName.BackColor = System.Drawing.SystemColors.Control;
        txtReadableName.BorderStyle = System.Windows.Forms.BorderStyle.None;
        txtReadableName.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
        txtReadableName.Location = new System.Drawing.Point(12, 8);
        txtReadableName.Name = "txtReadableName";
        txtReadableName.ReadOnly = true;
        txtReadableName.Size = new System.Drawing.Size(560, 22);
        txtReadableName.TabIndex = 0;
        txtReadableName.TextChanged += editor_TextChanged;
        toolTip.SetToolTip(txtReadableName, "Name des Themas im Inhaltsverzeichnis");
        // 
        // frmHelp
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(900, 600);
        Controls.Add(splMain);
        KeyPreview = true;
        Padding = new System.Windows.Forms.Padding(12);
        Name = "frmHelp";
        StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        Text = "Hilfe";
        FormClosed += frmHelp_FormClosed;
        FormClosing += frmHelp_FormClosing;
        VisibleChanged += frmHelp_VisibleChanged;
        KeyDown += frmHelp_KeyDown;
        pnlSearch.ResumeLayout(false);
        pnlSearch.PerformLayout();
        pnlOptions.ResumeLayout(false);
        pnlOptions.PerformLayout();
        splMain.Panel1.ResumeLayout(false);
        splMain.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)splMain).EndInit();
        splMain.ResumeLayout(false);
        splContent.Panel1.ResumeLayout(false);
        splContent.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)splContent).EndInit();
        splContent.ResumeLayout(false);
        pnlHelpText.ResumeLayout(false);
        pnlNotes.ResumeLayout(false);
        pnlHeader.ResumeLayout(false);
        pnlHeader.PerformLayout();
        ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.SplitContainer splMain;
    private System.Windows.Forms.TreeView tvContents;
    private System.Windows.Forms.Panel pnlSearch;
    private System.Windows.Forms.TextBox txtSearch;
    private System.Windows.Forms.Button btnInfo;
    private System.Windows.Forms.Panel pnlOptions;
    private System.Windows.Forms.CheckBox chkOpenInApp;
    private System.Windows.Forms.SplitContainer splContent;
    private System.Windows.Forms.Panel pnlHelpText;
    private System.Windows.Forms.RichTextBox rtbHelpText;
    private System.Windows.Forms.Label lblHelpText;
    private System.Windows.Forms.Panel pnlNotes;
    private System.Windows.Forms.RichTextBox rtbNotes;
    private System.Windows.Forms.Label lblNotes;
    private System.Windows.Forms.Panel pnlHeader;
    private System.Windows.Forms.Button btnUnderline;
    private System.Windows.Forms.Button btnBold;
    private System.Windows.Forms.LinkLabel lnkForm;
    private System.Windows.Forms.Label lblKey;
    private System.Windows.Forms.TextBox txtReadableName;
    private System.Windows.Forms.ToolTip toolTip;
}
