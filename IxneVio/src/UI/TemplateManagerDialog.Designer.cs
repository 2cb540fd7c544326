namespace WelnoTix.MailClient.IxneVio.UI
{
    partial class TemplateManagerDialog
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tabMain = new System.Windows.Forms.TabControl();
            this.tabTemplates = new System.Windows.Forms.TabPage();
            this.lstTemplates = new System.Windows.Forms.ListView();
            this.colTplDescription = new System.Windows.Forms.ColumnHeader();
            this.colTplId = new System.Windows.Forms.ColumnHeader();
            this.btnTplNew = new System.Windows.Forms.Button();
            this.btnTplCopy = new System.Windows.Forms.Button();
            this.btnTplDelete = new System.Windows.Forms.Button();
            this.lblTplId = new System.Windows.Forms.Label();
            this.txtTplId = new System.Windows.Forms.TextBox();
            this.lblTplDescription = new System.Windows.Forms.Label();
            this.txtTplDescription = new System.Windows.Forms.TextBox();
            this.lblTplSubject = new System.Windows.Forms.Label();
            this.txtTplSubject = new System.Windows.Forms.TextBox();
            this.lblTplLayout = new System.Windows.Forms.Label();
            this.cboTplLayout = new System.Windows.Forms.ComboBox();
            this.chkTplManual = new System.Windows.Forms.CheckBox();
            this.lblTplCc = new System.Windows.Forms.Label();
            this.txtTplCc = new System.Windows.Forms.TextBox();
            this.lblTplBcc = new System.Windows.Forms.Label();
            this.txtTplBcc = new System.Windows.Forms.TextBox();
            this.lblTplUsers = new System.Windows.Forms.Label();
            this.txtTplUsers = new System.Windows.Forms.TextBox();
            this.btnTplAddMe = new System.Windows.Forms.Button();
            this.lblTplAttachments = new System.Windows.Forms.Label();
            this.txtTplAttachments = new System.Windows.Forms.TextBox();
            this.btnTplAddAttachment = new System.Windows.Forms.Button();
            this.tabTplBody = new System.Windows.Forms.TabControl();
            this.tabTplEdit = new System.Windows.Forms.TabPage();
            this.edtTemplate = new WelnoTix.MailClient.Winform.Controls.HtmlBodyEditor();
            this.toolTpl = new System.Windows.Forms.ToolStrip();
            this.tbBold = new System.Windows.Forms.ToolStripButton();
            this.tbItalic = new System.Windows.Forms.ToolStripButton();
            this.tbUnderline = new System.Windows.Forms.ToolStripButton();
            this.tbSep1 = new System.Windows.Forms.ToolStripSeparator();
            this.tbBullets = new System.Windows.Forms.ToolStripButton();
            this.tbNumbers = new System.Windows.Forms.ToolStripButton();
            this.tbSep2 = new System.Windows.Forms.ToolStripSeparator();
            this.tbLink = new System.Windows.Forms.ToolStripButton();
            this.tbImage = new System.Windows.Forms.ToolStripButton();
            this.tbSep3 = new System.Windows.Forms.ToolStripSeparator();
            this.tbVariable = new System.Windows.Forms.ToolStripButton();
            this.tabTplSource = new System.Windows.Forms.TabPage();
            this.txtTplHtml = new System.Windows.Forms.TextBox();
            this.tabTplPreview = new System.Windows.Forms.TabPage();
            this.webTplPreview = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.tabLayouts = new System.Windows.Forms.TabPage();
            this.lstLayouts = new System.Windows.Forms.ListView();
            this.colLayDescription = new System.Windows.Forms.ColumnHeader();
            this.colLayId = new System.Windows.Forms.ColumnHeader();
            this.btnLayNew = new System.Windows.Forms.Button();
            this.btnLayDelete = new System.Windows.Forms.Button();
            this.lblLayId = new System.Windows.Forms.Label();
            this.txtLayId = new System.Windows.Forms.TextBox();
            this.lblLayDescription = new System.Windows.Forms.Label();
            this.txtLayDescription = new System.Windows.Forms.TextBox();
            this.lblLayHint = new System.Windows.Forms.Label();
            this.tabLayBody = new System.Windows.Forms.TabControl();
            this.tabLayHtml = new System.Windows.Forms.TabPage();
            this.txtLayHtml = new System.Windows.Forms.TextBox();
            this.tabLayPreview = new System.Windows.Forms.TabPage();
            this.webLayPreview = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.btnStorage = new System.Windows.Forms.Button();
            this.lblStorage = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.ofdAttachment = new System.Windows.Forms.OpenFileDialog();
            this.tabMain.SuspendLayout();
            this.tabTemplates.SuspendLayout();
            this.tabTplBody.SuspendLayout();
            this.tabTplEdit.SuspendLayout();
            this.toolTpl.SuspendLayout();
            this.tabTplSource.SuspendLayout();
            this.tabTplPreview.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.webTplPreview)).BeginInit();
            this.tabLayouts.SuspendLayout();
            this.tabLayBody.SuspendLayout();
            this.tabLayHtml.SuspendLayout();
            this.tabLayPreview.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.webLayPreview)).BeginInit();
            this.SuspendLayout();
            // 
            // tabMain
            // 
            this.tabMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tabMain.Controls.Add(this.tabTemplates);
            this.tabMain.Controls.Add(this.tabLayouts);
            this.tabMain.Location = new System.Drawing.Point(12, 12);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new System.Drawing.Size(1156, 690);
            this.tabMain.TabIndex = 0;
            // 
            // tabTemplates
            // 
            this.tabTemplates.Controls.Add(this.lstTemplates);
            this.tabTemplates.Controls.Add(this.btnTplNew);
            this.tabTemplates.Controls.Add(this.btnTplCopy);
            this.tabTemplates.Controls.Add(this.btnTplDelete);
            this.tabTemplates.Controls.Add(this.lblTplId);
            this.tabTemplates.Controls.Add(this.txtTplId);
            this.tabTemplates.Controls.Add(this.lblTplDescription);
            this.tabTemplates.Controls.Add(this.txtTplDescription);
            this.tabTemplates.Controls.Add(this.lblTplSubject);
            this.tabTemplates.Controls.Add(this.txtTplSubject);
            this.tabTemplates.Controls.Add(this.lblTplLayout);
            this.tabTemplates.Controls.Add(this.cboTplLayout);
            this.tabTemplates.Controls.Add(this.chkTplManual);
            this.tabTemplates.Controls.Add(this.lblTplCc);
            this.tabTemplates.Controls.Add(this.txtTplCc);
            this.tabTemplates.Controls.Add(this.lblTplBcc);
            this.tabTemplates.Controls.Add(this.txtTplBcc);
            this.tabTemplates.Controls.Add(this.lblTplUsers);
            this.tabTemplates.Controls.Add(this.txtTplUsers);
            this.tabTemplates.Controls.Add(this.btnTplAddMe);
            this.tabTemplates.Controls.Add(this.lblTplAttachments);
            this.tabTemplates.Controls.Add(this.txtTplAttachments);
            this.tabTemplates.Controls.Add(this.btnTplAddAttachment);
            this.tabTemplates.Controls.Add(this.tabTplBody);
            this.tabTemplates.Location = new System.Drawing.Point(4, 24);
            this.tabTemplates.Name = "tabTemplates";
            this.tabTemplates.Padding = new System.Windows.Forms.Padding(3);
            this.tabTemplates.Size = new System.Drawing.Size(1148, 662);
            this.tabTemplates.TabIndex = 0;
            this.tabTemplates.Text = "Vorlagen";
            this.tabTemplates.UseVisualStyleBackColor = true;
            // 
            // lstTemplates
            // 
            this.lstTemplates.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.lstTemplates.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.colTplDescription, this.colTplId });
            this.lstTemplates.FullRowSelect = true;
            this.lstTemplates.HideSelection = false;
            this.lstTemplates.Location = new System.Drawing.Point(6, 6);
            this.lstTemplates.MultiSelect = false;
            this.lstTemplates.Name = "lstTemplates";
            this.lstTemplates.Size = new System.Drawing.Size(300, 616);
            this.lstTemplates.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lstTemplates.TabIndex = 0;
            this.lstTemplates.UseCompatibleStateImageBehavior = false;
            this.lstTemplates.View = System.Windows.Forms.View.Details;
            this.lstTemplates.SelectedIndexChanged += new System.EventHandler(this.lstTemplates_SelectedIndexChanged);
            this.toolTip.SetToolTip(this.lstTemplates, "Vorhandene Vorlagen – zum Bearbeiten wählen");
            // 
            // colTplDescription
            // 
            this.colTplDescription.Text = "Beschreibung";
            this.colTplDescription.Width = 170;
            // 
            // colTplId
            // 
            this.colTplId.Text = "Name";
            this.colTplId.Width = 110;
            // 
            // btnTplNew
            // 
            this.btnTplNew.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnTplNew.Location = new System.Drawing.Point(6, 628);
            this.btnTplNew.Name = "btnTplNew";
            this.btnTplNew.Size = new System.Drawing.Size(70, 27);
            this.btnTplNew.TabIndex = 1;
            this.btnTplNew.Text = "&Neu…";
            this.btnTplNew.UseVisualStyleBackColor = true;
            this.btnTplNew.Click += new System.EventHandler(this.btnTplNew_Click);
            this.toolTip.SetToolTip(this.btnTplNew, "Neue Vorlage anlegen");
            // 
            // btnTplCopy
            // 
            this.btnTplCopy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnTplCopy.Location = new System.Drawing.Point(80, 628);
            this.btnTplCopy.Name = "btnTplCopy";
            this.btnTplCopy.Size = new System.Drawing.Size(90, 27);
            this.btnTplCopy.TabIndex = 2;
            this.btnTplCopy.Text = "&Kopieren…";
            this.btnTplCopy.UseVisualStyleBackColor = true;
            this.btnTplCopy.Click += new System.EventHandler(this.btnTplCopy_Click);
            this.toolTip.SetToolTip(this.btnTplCopy, "Kopie der gewählten Vorlage anlegen");
            // 
            // btnTplDelete
            // 
            this.btnTplDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnTplDelete.Location = new System.Drawing.Point(174, 628);
            this.btnTplDelete.Name = "btnTplDelete";
            this.btnTplDelete.Size = new System.Drawing.Size(72, 27);
            this.btnTplDelete.TabIndex = 3;
            this.btnTplDelete.Text = "&Löschen";
            this.btnTplDelete.UseVisualStyleBackColor = true;
            this.btnTplDelete.Click += new System.EventHandler(this.btnTplDelete_Click);
            this.toolTip.SetToolTip(this.btnTplDelete, "Gewählte Vorlage löschen");
            // 
            // lblTplId
            // 
            this.lblTplId.AutoSize = true;
            this.lblTplId.Location = new System.Drawing.Point(318, 9);
            this.lblTplId.Name = "lblTplId";
            this.lblTplId.Size = new System.Drawing.Size(42, 15);
            this.lblTplId.TabIndex = 4;
            this.lblTplId.Text = "Name:";
            // 
            // txtTplId
            // 
            this.txtTplId.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTplId.Location = new System.Drawing.Point(424, 6);
            this.txtTplId.Name = "txtTplId";
            this.txtTplId.ReadOnly = true;
            this.txtTplId.Size = new System.Drawing.Size(718, 23);
            this.txtTplId.TabIndex = 5;
            this.txtTplId.TabStop = false;
            this.toolTip.SetToolTip(this.txtTplId, "Name der Vorlage");
            // 
            // lblTplDescription
            // 
            this.lblTplDescription.AutoSize = true;
            this.lblTplDescription.Location = new System.Drawing.Point(318, 38);
            this.lblTplDescription.Name = "lblTplDescription";
            this.lblTplDescription.Size = new System.Drawing.Size(82, 15);
            this.lblTplDescription.TabIndex = 6;
            this.lblTplDescription.Text = "&Beschreibung:";
            // 
            // txtTplDescription
            // 
            this.txtTplDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTplDescription.Location = new System.Drawing.Point(424, 35);
            this.txtTplDescription.Name = "txtTplDescription";
            this.txtTplDescription.Size = new System.Drawing.Size(718, 23);
            this.txtTplDescription.TabIndex = 7;
            this.txtTplDescription.TextChanged += new System.EventHandler(this.TemplateField_Changed);
            this.toolTip.SetToolTip(this.txtTplDescription, "Beschreibung, die bei der Auswahl der Vorlage erscheint");
            // 
            // lblTplSubject
            // 
            this.lblTplSubject.AutoSize = true;
            this.lblTplSubject.Location = new System.Drawing.Point(318, 67);
            this.lblTplSubject.Name = "lblTplSubject";
            this.lblTplSubject.Size = new System.Drawing.Size(49, 15);
            this.lblTplSubject.TabIndex = 8;
            this.lblTplSubject.Text = "Be&treff:";
            // 
            // txtTplSubject
            // 
            this.txtTplSubject.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTplSubject.Location = new System.Drawing.Point(424, 64);
            this.txtTplSubject.Name = "txtTplSubject";
            this.txtTplSubject.Size = new System.Drawing.Size(718, 23);
            this.txtTplSubject.TabIndex = 9;
            this.txtTplSubject.TextChanged += new System.EventHandler(this.TemplateField_Changed);
            this.toolTip.SetToolTip(this.txtTplSubject, "Betreff, den die Vorlage einsetzt");
            // 
            // lblTplLayout
            // 
            this.lblTplLayout.AutoSize = true;
            this.lblTplLayout.Location = new System.Drawing.Point(318, 96);
            this.lblTplLayout.Name = "lblTplLayout";
            this.lblTplLayout.Size = new System.Drawing.Size(46, 15);
            this.lblTplLayout.TabIndex = 10;
            this.lblTplLayout.Text = "L&ayout:";
            // 
            // cboTplLayout
            // 
            this.cboTplLayout.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTplLayout.FormattingEnabled = true;
            this.cboTplLayout.Location = new System.Drawing.Point(424, 93);
            this.cboTplLayout.Name = "cboTplLayout";
            this.cboTplLayout.Size = new System.Drawing.Size(300, 23);
            this.cboTplLayout.TabIndex = 11;
            this.cboTplLayout.SelectedIndexChanged += new System.EventHandler(this.cboTplLayout_SelectedIndexChanged);
            this.toolTip.SetToolTip(this.cboTplLayout, "Layout, in das der Text der Vorlage eingebettet wird");
            // 
            // chkTplManual
            // 
            this.chkTplManual.AutoSize = true;
            this.chkTplManual.Location = new System.Drawing.Point(740, 95);
            this.chkTplManual.Name = "chkTplManual";
            this.chkTplManual.Size = new System.Drawing.Size(282, 19);
            this.chkTplManual.TabIndex = 12;
            this.chkTplManual.Text = "Im &Verfassen-Fenster anbieten (manueller Versand)";
            this.chkTplManual.UseVisualStyleBackColor = true;
            this.chkTplManual.CheckedChanged += new System.EventHandler(this.TemplateField_Changed);
            this.toolTip.SetToolTip(this.chkTplManual, "Vorlage beim Verfassen zur Auswahl anbieten");
            // 
            // lblTplCc
            // 
            this.lblTplCc.AutoSize = true;
            this.lblTplCc.Location = new System.Drawing.Point(318, 125);
            this.lblTplCc.Name = "lblTplCc";
            this.lblTplCc.Size = new System.Drawing.Size(24, 15);
            this.lblTplCc.TabIndex = 13;
            this.lblTplCc.Text = "&Cc:";
            // 
            // txtTplCc
            // 
            this.txtTplCc.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTplCc.Location = new System.Drawing.Point(424, 122);
            this.txtTplCc.Name = "txtTplCc";
            this.txtTplCc.PlaceholderText = "Adressen, getrennt mit ;";
            this.txtTplCc.Size = new System.Drawing.Size(718, 23);
            this.txtTplCc.TabIndex = 14;
            this.txtTplCc.TextChanged += new System.EventHandler(this.TemplateField_Changed);
            this.toolTip.SetToolTip(this.txtTplCc, "Empfänger, die eine Kopie erhalten, mit Strichpunkt getrennt");
            // 
            // lblTplBcc
            // 
            this.lblTplBcc.AutoSize = true;
            this.lblTplBcc.Location = new System.Drawing.Point(318, 154);
            this.lblTplBcc.Name = "lblTplBcc";
            this.lblTplBcc.Size = new System.Drawing.Size(30, 15);
            this.lblTplBcc.TabIndex = 15;
            this.lblTplBcc.Text = "B&cc:";
            // 
            // txtTplBcc
            // 
            this.txtTplBcc.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTplBcc.Location = new System.Drawing.Point(424, 151);
            this.txtTplBcc.Name = "txtTplBcc";
            this.txtTplBcc.PlaceholderText = "Adressen, getrennt mit ;";
            this.txtTplBcc.Size = new System.Drawing.Size(718, 23);
            this.txtTplBcc.TabIndex = 16;
            this.txtTplBcc.TextChanged += new System.EventHandler(this.TemplateField_Changed);
            this.toolTip.SetToolTip(this.txtTplBcc, "Empfänger, die eine Blindkopie erhalten, mit Strichpunkt getrennt");
            // 
            // lblTplUsers
            // 
            this.lblTplUsers.AutoSize = true;
            this.lblTplUsers.Location = new System.Drawing.Point(318, 183);
            this.lblTplUsers.Name = "lblTplUsers";
            this.lblTplUsers.Size = new System.Drawing.Size(55, 15);
            this.lblTplUsers.TabIndex = 17;
            this.lblTplUsers.Text = "Ben&utzer:";
            // 
            // txtTplUsers
            // 
            this.txtTplUsers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTplUsers.Location = new System.Drawing.Point(424, 180);
            this.txtTplUsers.Name = "txtTplUsers";
            this.txtTplUsers.PlaceholderText = "Windows-Benutzer, getrennt mit ; – leer = alle";
            this.txtTplUsers.Size = new System.Drawing.Size(630, 23);
            this.txtTplUsers.TabIndex = 18;
            this.txtTplUsers.TextChanged += new System.EventHandler(this.TemplateField_Changed);
            this.toolTip.SetToolTip(this.txtTplUsers, "Windows-Benutzer, die die Vorlage sehen – leer = alle");
            // 
            // btnTplAddMe
            // 
            this.btnTplAddMe.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnTplAddMe.Location = new System.Drawing.Point(1060, 179);
            this.btnTplAddMe.Name = "btnTplAddMe";
            this.btnTplAddMe.Size = new System.Drawing.Size(82, 25);
            this.btnTplAddMe.TabIndex = 19;
            this.btnTplAddMe.Text = "+ &Mich";
            this.btnTplAddMe.UseVisualStyleBackColor = true;
            this.btnTplAddMe.Click += new System.EventHandler(this.btnTplAddMe_Click);
            this.toolTip.SetToolTip(this.btnTplAddMe, "Ihren Windows-Benutzernamen bei den Benutzern eintragen");
            // 
            // lblTplAttachments
            // 
            this.lblTplAttachments.AutoSize = true;
            this.lblTplAttachments.Location = new System.Drawing.Point(318, 212);
            this.lblTplAttachments.Name = "lblTplAttachments";
            this.lblTplAttachments.Size = new System.Drawing.Size(56, 15);
            this.lblTplAttachments.TabIndex = 20;
            this.lblTplAttachments.Text = "An&hänge:";
            // 
            // txtTplAttachments
            // 
            this.txtTplAttachments.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTplAttachments.Location = new System.Drawing.Point(424, 209);
            this.txtTplAttachments.Name = "txtTplAttachments";
            this.txtTplAttachments.PlaceholderText = "Vollständige Dateipfade, getrennt mit ;";
            this.txtTplAttachments.Size = new System.Drawing.Size(630, 23);
            this.txtTplAttachments.TabIndex = 21;
            this.txtTplAttachments.TextChanged += new System.EventHandler(this.TemplateField_Changed);
            this.toolTip.SetToolTip(this.txtTplAttachments, "Dateien, die die Vorlage anhängt, mit Strichpunkt getrennt");
            // 
            // btnTplAddAttachment
            // 
            this.btnTplAddAttachment.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnTplAddAttachment.Location = new System.Drawing.Point(1060, 208);
            this.btnTplAddAttachment.Name = "btnTplAddAttachment";
            this.btnTplAddAttachment.Size = new System.Drawing.Size(82, 25);
            this.btnTplAddAttachment.TabIndex = 22;
            this.btnTplAddAttachment.Text = "+ &Datei…";
            this.btnTplAddAttachment.UseVisualStyleBackColor = true;
            this.btnTplAddAttachment.Click += new System.EventHandler(this.btnTplAddAttachment_Click);
            this.toolTip.SetToolTip(this.btnTplAddAttachment, "Datei als Anhang hinzufügen");
            // 
            // tabTplBody
            // 
            this.tabTplBody.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tabTplBody.Controls.Add(this.tabTplEdit);
            this.tabTplBody.Controls.Add(this.tabTplSource);
            this.tabTplBody.Controls.Add(this.tabTplPreview);
            this.tabTplBody.Location = new System.Drawing.Point(318, 240);
            this.tabTplBody.Name = "tabTplBody";
            this.tabTplBody.SelectedIndex = 0;
            this.tabTplBody.Size = new System.Drawing.Size(824, 416);
            this.tabTplBody.TabIndex = 23;
            this.tabTplBody.SelectedIndexChanged += new System.EventHandler(this.tabTplBody_SelectedIndexChanged);
            // 
            // tabTplEdit
            // 
            this.tabTplEdit.Controls.Add(this.edtTemplate);
            this.tabTplEdit.Controls.Add(this.toolTpl);
            this.tabTplEdit.Location = new System.Drawing.Point(4, 24);
            this.tabTplEdit.Name = "tabTplEdit";
            this.tabTplEdit.Size = new System.Drawing.Size(816, 388);
            this.tabTplEdit.TabIndex = 0;
            this.tabTplEdit.Text = "Text";
            this.tabTplEdit.UseVisualStyleBackColor = true;
            // 
            // edtTemplate
            // 
            this.edtTemplate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.edtTemplate.Location = new System.Drawing.Point(0, 25);
            this.edtTemplate.Name = "edtTemplate";
            this.edtTemplate.Size = new System.Drawing.Size(816, 363);
            this.edtTemplate.TabIndex = 1;
            // 
            // toolTpl
            // 
            this.toolTpl.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolTpl.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.tbBold, this.tbItalic, this.tbUnderline, this.tbSep1, this.tbBullets, this.tbNumbers, this.tbSep2, this.tbLink, this.tbImage, this.tbSep3, this.tbVariable });
            this.toolTpl.Location = new System.Drawing.Point(0, 0);
            this.toolTpl.Name = "toolTpl";
            this.toolTpl.Size = new System.Drawing.Size(816, 25);
            this.toolTpl.TabIndex = 0;
            this.toolTpl.Text = "Format";
            // 
            // tbBold
            // 
            this.tbBold.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tbBold.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.tbBold.Name = "tbBold";
            this.tbBold.Size = new System.Drawing.Size(23, 22);
            this.tbBold.Text = "F";
            this.tbBold.ToolTipText = "Fett (Strg+B)";
            this.tbBold.Click += new System.EventHandler(this.tbBold_Click);
            // 
            // tbItalic
            // 
            this.tbItalic.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tbItalic.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point);
            this.tbItalic.Name = "tbItalic";
            this.tbItalic.Size = new System.Drawing.Size(23, 22);
            this.tbItalic.Text = "K";
            this.tbItalic.ToolTipText = "Kursiv (Strg+I)";
            this.tbItalic.Click += new System.EventHandler(this.tbItalic_Click);
            // 
            // tbUnderline
            // 
            this.tbUnderline.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tbUnderline.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point);
            this.tbUnderline.Name = "tbUnderline";
            this.tbUnderline.Size = new System.Drawing.Size(23, 22);
            this.tbUnderline.Text = "U";
            this.tbUnderline.ToolTipText = "Unterstrichen (Strg+U)";
            this.tbUnderline.Click += new System.EventHandler(this.tbUnderline_Click);
            // 
            // tbSep1
            // 
            this.tbSep1.Name = "tbSep1";
            this.tbSep1.Size = new System.Drawing.Size(6, 25);
            // 
            // tbBullets
            // 
            this.tbBullets.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tbBullets.Name = "tbBullets";
            this.tbBullets.Size = new System.Drawing.Size(49, 22);
            this.tbBullets.Text = "• Liste";
            this.tbBullets.ToolTipText = "Aufzählung mit Punkten beginnen oder beenden";
            this.tbBullets.Click += new System.EventHandler(this.tbBullets_Click);
            // 
            // tbNumbers
            // 
            this.tbNumbers.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tbNumbers.Name = "tbNumbers";
            this.tbNumbers.Size = new System.Drawing.Size(51, 22);
            this.tbNumbers.Text = "1. Liste";
            this.tbNumbers.ToolTipText = "Nummerierte Liste beginnen oder beenden";
            this.tbNumbers.Click += new System.EventHandler(this.tbNumbers_Click);
            // 
            // tbSep2
            // 
            this.tbSep2.Name = "tbSep2";
            this.tbSep2.Size = new System.Drawing.Size(6, 25);
            // 
            // tbLink
            // 
            this.tbLink.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tbLink.Name = "tbLink";
            this.tbLink.Size = new System.Drawing.Size(40, 22);
            this.tbLink.Text = "Link…";
            this.tbLink.ToolTipText = "Link einfügen";
            this.tbLink.Click += new System.EventHandler(this.tbLink_Click);
            // 
            // tbImage
            // 
            this.tbImage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tbImage.Name = "tbImage";
            this.tbImage.Size = new System.Drawing.Size(42, 22);
            this.tbImage.Text = "Bild…";
            this.tbImage.ToolTipText = "Bild einfügen";
            this.tbImage.Click += new System.EventHandler(this.tbImage_Click);
            // 
            // tbSep3
            // 
            this.tbSep3.Name = "tbSep3";
            this.tbSep3.Size = new System.Drawing.Size(6, 25);
            // 
            // tbVariable
            // 
            this.tbVariable.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tbVariable.Name = "tbVariable";
            this.tbVariable.Size = new System.Drawing.Size(80, 22);
            this.tbVariable.Text = "Platzhalter…";
            this.tbVariable.ToolTipText = "Platzhalter {{Name}} einfügen – wird beim Verfassen abgefragt";
            this.tbVariable.Click += new System.EventHandler(this.tbVariable_Click);
            // 
            // tabTplSource
            // 
            this.tabTplSource.Controls.Add(this.txtTplHtml);
            this.tabTplSource.Location = new System.Drawing.Point(4, 24);
            this.tabTplSource.Name = "tabTplSource";
            this.tabTplSource.Size = new System.Drawing.Size(816, 388);
            this.tabTplSource.TabIndex = 1;
            this.tabTplSource.Text = "HTML";
            this.tabTplSource.UseVisualStyleBackColor = true;
            // 
            // txtTplHtml
            // 
            this.txtTplHtml.AcceptsReturn = true;
            this.txtTplHtml.AcceptsTab = true;
            this.txtTplHtml.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtTplHtml.Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.txtTplHtml.Location = new System.Drawing.Point(0, 0);
            this.txtTplHtml.MaxLength = 0;
            this.txtTplHtml.Multiline = true;
            this.txtTplHtml.Name = "txtTplHtml";
            this.txtTplHtml.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtTplHtml.Size = new System.Drawing.Size(816, 388);
            this.txtTplHtml.TabIndex = 0;
            this.txtTplHtml.WordWrap = false;
            this.toolTip.SetToolTip(this.txtTplHtml, "HTML-Quelltext der Vorlage");
            // 
            // tabTplPreview
            // 
            this.tabTplPreview.Controls.Add(this.webTplPreview);
            this.tabTplPreview.Location = new System.Drawing.Point(4, 24);
            this.tabTplPreview.Name = "tabTplPreview";
            this.tabTplPreview.Size = new System.Drawing.Size(816, 388);
            this.tabTplPreview.TabIndex = 2;
            this.tabTplPreview.Text = "Vorschau mit Layout";
            this.tabTplPreview.UseVisualStyleBackColor = true;
            // 
            // webTplPreview
            // 
            this.webTplPreview.AllowExternalDrop = false;
            this.webTplPreview.CreationProperties = null;
            this.webTplPreview.DefaultBackgroundColor = System.Drawing.Color.White;
            this.webTplPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webTplPreview.Location = new System.Drawing.Point(0, 0);
            this.webTplPreview.Name = "webTplPreview";
            this.webTplPreview.Size = new System.Drawing.Size(816, 388);
            this.webTplPreview.TabIndex = 0;
            this.webTplPreview.ZoomFactor = 1D;
            // 
            // tabLayouts
            // 
            this.tabLayouts.Controls.Add(this.lstLayouts);
            this.tabLayouts.Controls.Add(this.btnLayNew);
            this.tabLayouts.Controls.Add(this.btnLayDelete);
            this.tabLayouts.Controls.Add(this.lblLayId);
            this.tabLayouts.Controls.Add(this.txtLayId);
            this.tabLayouts.Controls.Add(this.lblLayDescription);
            this.tabLayouts.Controls.Add(this.txtLayDescription);
            this.tabLayouts.Controls.Add(this.lblLayHint);
            this.tabLayouts.Controls.Add(this.tabLayBody);
            this.tabLayouts.Location = new System.Drawing.Point(4, 24);
            this.tabLayouts.Name = "tabLayouts";
            this.tabLayouts.Padding = new System.Windows.Forms.Padding(3);
            this.tabLayouts.Size = new System.Drawing.Size(1148, 662);
            this.tabLayouts.TabIndex = 1;
            this.tabLayouts.Text = "Layouts";
            this.tabLayouts.UseVisualStyleBackColor = true;
            // 
            // lstLayouts
            // 
            this.lstLayouts.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.lstLayouts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.colLayDescription, this.colLayId });
            this.lstLayouts.FullRowSelect = true;
            this.lstLayouts.HideSelection = false;
            this.lstLayouts.Location = new System.Drawing.Point(6, 6);
            this.lstLayouts.MultiSelect = false;
            this.lstLayouts.Name = "lstLayouts";
            this.lstLayouts.Size = new System.Drawing.Size(300, 616);
            this.lstLayouts.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lstLayouts.TabIndex = 0;
            this.lstLayouts.UseCompatibleStateImageBehavior = false;
            this.lstLayouts.View = System.Windows.Forms.View.Details;
            this.lstLayouts.SelectedIndexChanged += new System.EventHandler(this.lstLayouts_SelectedIndexChanged);
            this.toolTip.SetToolTip(this.lstLayouts, "Vorhandene Layouts – zum Bearbeiten wählen");
            // 
            // colLayDescription
            // 
            this.colLayDescription.Text = "Beschreibung";
            this.colLayDescription.Width = 170;
            // 
            // colLayId
            // 
            this.colLayId.Text = "Name";
            this.colLayId.Width = 110;
            // 
            // btnLayNew
            // 
            this.btnLayNew.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnLayNew.Location = new System.Drawing.Point(6, 628);
            this.btnLayNew.Name = "btnLayNew";
            this.btnLayNew.Size = new System.Drawing.Size(70, 27);
            this.btnLayNew.TabIndex = 1;
            this.btnLayNew.Text = "&Neu…";
            this.btnLayNew.UseVisualStyleBackColor = true;
            this.btnLayNew.Click += new System.EventHandler(this.btnLayNew_Click);
            this.toolTip.SetToolTip(this.btnLayNew, "Neues Layout anlegen");
            // 
            // btnLayDelete
            // 
            this.btnLayDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnLayDelete.Location = new System.Drawing.Point(80, 628);
            this.btnLayDelete.Name = "btnLayDelete";
            this.btnLayDelete.Size = new System.Drawing.Size(72, 27);
            this.btnLayDelete.TabIndex = 2;
            this.btnLayDelete.Text = "&Löschen";
            this.btnLayDelete.UseVisualStyleBackColor = true;
            this.btnLayDelete.Click += new System.EventHandler(this.btnLayDelete_Click);
            this.toolTip.SetToolTip(this.btnLayDelete, "Gewähltes Layout löschen");
            // 
            // lblLayId
            // 
            this.lblLayId.AutoSize = true;
            this.lblLayId.Location = new System.Drawing.Point(318, 9);
            this.lblLayId.Name = "lblLayId";
            this.lblLayId.Size = new System.Drawing.Size(42, 15);
            this.lblLayId.TabIndex = 3;
            this.lblLayId.Text = "Name:";
            // 
            // txtLayId
            // 
            this.txtLayId.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLayId.Location = new System.Drawing.Point(424, 6);
            this.txtLayId.Name = "txtLayId";
            this.txtLayId.ReadOnly = true;
            this.txtLayId.Size = new System.Drawing.Size(718, 23);
            this.txtLayId.TabIndex = 4;
            this.txtLayId.TabStop = false;
            this.toolTip.SetToolTip(this.txtLayId, "Name des Layouts");
            // 
            // lblLayDescription
            // 
            this.lblLayDescription.AutoSize = true;
            this.lblLayDescription.Location = new System.Drawing.Point(318, 38);
            this.lblLayDescription.Name = "lblLayDescription";
            this.lblLayDescription.Size = new System.Drawing.Size(82, 15);
            this.lblLayDescription.TabIndex = 5;
            this.lblLayDescription.Text = "&Beschreibung:";
            // 
            // txtLayDescription
            // 
            this.txtLayDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLayDescription.Location = new System.Drawing.Point(424, 35);
            this.txtLayDescription.Name = "txtLayDescription";
            this.txtLayDescription.Size = new System.Drawing.Size(718, 23);
            this.txtLayDescription.TabIndex = 6;
            this.txtLayDescription.TextChanged += new System.EventHandler(this.LayoutField_Changed);
            this.toolTip.SetToolTip(this.txtLayDescription, "Beschreibung, die bei der Auswahl des Layouts erscheint");
            // 
            // lblLayHint
            // 
            this.lblLayHint.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblLayHint.ForeColor = System.Drawing.Color.FromArgb(104, 112, 114);
            this.lblLayHint.Location = new System.Drawing.Point(424, 64);
            this.lblLayHint.Name = "lblLayHint";
            this.lblLayHint.Size = new System.Drawing.Size(718, 18);
            this.lblLayHint.TabIndex = 7;
            this.lblLayHint.Text = "Der Text der Vorlage wird an der Stelle {{Inhalt}} eingesetzt (ebenso {{Body}}, {{Content}}, {{Template}} oder {{Mailbody}}).";
            this.lblLayHint.UseMnemonic = false;
            // 
            // tabLayBody
            // 
            this.tabLayBody.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tabLayBody.Controls.Add(this.tabLayHtml);
            this.tabLayBody.Controls.Add(this.tabLayPreview);
            this.tabLayBody.Location = new System.Drawing.Point(318, 88);
            this.tabLayBody.Name = "tabLayBody";
            this.tabLayBody.SelectedIndex = 0;
            this.tabLayBody.Size = new System.Drawing.Size(824, 568);
            this.tabLayBody.TabIndex = 8;
            this.tabLayBody.SelectedIndexChanged += new System.EventHandler(this.tabLayBody_SelectedIndexChanged);
            // 
            // tabLayHtml
            // 
            this.tabLayHtml.Controls.Add(this.txtLayHtml);
            this.tabLayHtml.Location = new System.Drawing.Point(4, 24);
            this.tabLayHtml.Name = "tabLayHtml";
            this.tabLayHtml.Size = new System.Drawing.Size(816, 540);
            this.tabLayHtml.TabIndex = 0;
            this.tabLayHtml.Text = "HTML";
            this.tabLayHtml.UseVisualStyleBackColor = true;
            // 
            // txtLayHtml
            // 
            this.txtLayHtml.AcceptsReturn = true;
            this.txtLayHtml.AcceptsTab = true;
            this.txtLayHtml.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtLayHtml.Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.txtLayHtml.Location = new System.Drawing.Point(0, 0);
            this.txtLayHtml.MaxLength = 0;
            this.txtLayHtml.Multiline = true;
            this.txtLayHtml.Name = "txtLayHtml";
            this.txtLayHtml.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtLayHtml.Size = new System.Drawing.Size(816, 540);
            this.txtLayHtml.TabIndex = 0;
            this.txtLayHtml.WordWrap = false;
            this.txtLayHtml.TextChanged += new System.EventHandler(this.LayoutField_Changed);
            this.toolTip.SetToolTip(this.txtLayHtml, "HTML-Quelltext des Layouts mit dem Platzhalter {{Inhalt}}");
            // 
            // tabLayPreview
            // 
            this.tabLayPreview.Controls.Add(this.webLayPreview);
            this.tabLayPreview.Location = new System.Drawing.Point(4, 24);
            this.tabLayPreview.Name = "tabLayPreview";
            this.tabLayPreview.Size = new System.Drawing.Size(816, 540);
            this.tabLayPreview.TabIndex = 1;
            this.tabLayPreview.Text = "Vorschau";
            this.tabLayPreview.UseVisualStyleBackColor = true;
            // 
            // webLayPreview
            // 
            this.webLayPreview.AllowExternalDrop = false;
            this.webLayPreview.CreationProperties = null;
            this.webLayPreview.DefaultBackgroundColor = System.Drawing.Color.White;
            this.webLayPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webLayPreview.Location = new System.Drawing.Point(0, 0);
            this.webLayPreview.Name = "webLayPreview";
            this.webLayPreview.Size = new System.Drawing.Size(816, 540);
            this.webLayPreview.TabIndex = 0;
            this.webLayPreview.ZoomFactor = 1D;
            // 
            // btnStorage
            // 
            this.btnStorage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnStorage.Location = new System.Drawing.Point(12, 711);
            this.btnStorage.Name = "btnStorage";
            this.btnStorage.Size = new System.Drawing.Size(120, 27);
            this.btnStorage.TabIndex = 1;
            this.btnStorage.Text = "&Speicherort…";
            this.btnStorage.UseVisualStyleBackColor = true;
            this.btnStorage.Click += new System.EventHandler(this.btnStorage_Click);
            this.toolTip.SetToolTip(this.btnStorage, "Speicherort der Vorlagen ändern");
            // 
            // lblStorage
            // 
            this.lblStorage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblStorage.AutoEllipsis = true;
            this.lblStorage.ForeColor = System.Drawing.Color.FromArgb(104, 112, 114);
            this.lblStorage.Location = new System.Drawing.Point(140, 717);
            this.lblStorage.Name = "lblStorage";
            this.lblStorage.Size = new System.Drawing.Size(830, 18);
            this.lblStorage.TabIndex = 2;
            this.lblStorage.Text = "";
            this.lblStorage.UseMnemonic = false;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.Location = new System.Drawing.Point(986, 711);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(88, 27);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            this.toolTip.SetToolTip(this.btnOk, "Vorlagen speichern und schließen");
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(1080, 711);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(88, 27);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Abbrechen";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.toolTip.SetToolTip(this.btnCancel, "Schließen, ohne zu speichern");
            // 
            // ofdAttachment
            // 
            this.ofdAttachment.Multiselect = true;
            this.ofdAttachment.Title = "Anhänge der Vorlage auswählen";
            // 
            // TemplateManagerDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(1180, 750);
            this.Controls.Add(this.tabMain);
            this.Controls.Add(this.btnStorage);
            this.Controls.Add(this.lblStorage);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(960, 620);
            this.Name = "TemplateManagerDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Vorlagen";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TemplateManagerDialog_FormClosing);
            this.Load += new System.EventHandler(this.TemplateManagerDialog_Load);
            this.tabMain.ResumeLayout(false);
            this.tabTemplates.ResumeLayout(false);
            this.tabTemplates.PerformLayout();
            this.tabTplBody.ResumeLayout(false);
            this.tabTplEdit.ResumeLayout(false);
            this.tabTplEdit.PerformLayout();
            this.toolTpl.ResumeLayout(false);
            this.toolTpl.PerformLayout();
            this.tabTplSource.ResumeLayout(false);
            this.tabTplSource.PerformLayout();
            this.tabTplPreview.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.webTplPreview)).EndInit();
            this.tabLayouts.ResumeLayout(false);
            this.tabLayouts.PerformLayout();
            this.tabLayBody.ResumeLayout(false);
            this.tabLayHtml.ResumeLayout(false);
            this.tabLayHtml.PerformLayout();
            this.tabLayPreview.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.webLayPreview)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TabControl tabMain;
        private System.Windows.Forms.TabPage tabTemplates;
        private System.Windows.Forms.ListView lstTemplates;
        private System.Windows.Forms.ColumnHeader colTplDescription;
        private System.Windows.Forms.ColumnHeader colTplId;
        private System.Windows.Forms.Button btnTplNew;
        private System.Windows.Forms.Button btnTplCopy;
        private System.Windows.Forms.Button btnTplDelete;
        private System.Windows.Forms.Label lblTplId;
        private System.Windows.Forms.TextBox txtTplId;
        private System.Windows.Forms.Label lblTplDescription;
        private System.Windows.Forms.TextBox txtTplDescription;
        private System.Windows.Forms.Label lblTplSubject;
        private System.Windows.Forms.TextBox txtTplSubject;
        private System.Windows.Forms.Label lblTplLayout;
        private System.Windows.Forms.ComboBox cboTplLayout;
        private System.Windows.Forms.CheckBox chkTplManual;
        private System.Windows.Forms.Label lblTplCc;
        private System.Windows.Forms.TextBox txtTplCc;
        private System.Windows.Forms.Label lblTplBcc;
        private System.Windows.Forms.TextBox txtTplBcc;
        private System.Windows.Forms.Label lblTplUsers;
        private System.Windows.Forms.TextBox txtTplUsers;
        private System.Windows.Forms.Button btnTplAddMe;
        private System.Windows.Forms.Label lblTplAttachments;
        private System.Windows.Forms.TextBox txtTplAttachments;
        private System.Windows.Forms.Button btnTplAddAttachment;
        private System.Windows.Forms.TabControl tabTplBody;
        private System.Windows.Forms.TabPage tabTplEdit;
        private WelnoTix.MailClient.Winform.Controls.HtmlBodyEditor edtTemplate;
        private System.Windows.Forms.ToolStrip toolTpl;
        private System.Windows.Forms.ToolStripButton tbBold;
        private System.Windows.Forms.ToolStripButton tbItalic;
        private System.Windows.Forms.ToolStripButton tbUnderline;
        private System.Windows.Forms.ToolStripSeparator tbSep1;
        private System.Windows.Forms.ToolStripButton tbBullets;
        private System.Windows.Forms.ToolStripButton tbNumbers;
        private System.Windows.Forms.ToolStripSeparator tbSep2;
        private System.Windows.Forms.ToolStripButton tbLink;
        private System.Windows.Forms.ToolStripButton tbImage;
        private System.Windows.Forms.ToolStripSeparator tbSep3;
        private System.Windows.Forms.ToolStripButton tbVariable;
        private System.Windows.Forms.TabPage tabTplSource;
        private System.Windows.Forms.TextBox txtTplHtml;
        private System.Windows.Forms.TabPage tabTplPreview;
        private Microsoft.Web.WebView2.WinForms.WebView2 webTplPreview;
        private System.Windows.Forms.TabPage tabLayouts;
        private System.Windows.Forms.ListView lstLayouts;
        private System.Windows.Forms.ColumnHeader colLayDescription;
        private System.Windows.Forms.ColumnHeader colLayId;
        private System.Windows.Forms.Button btnLayNew;
        private System.Windows.Forms.Button btnLayDelete;
        private System.Windows.Forms.Label lblLayId;
        private System.Windows.Forms.TextBox txtLayId;
        private System.Windows.Forms.Label lblLayDescription;
        private System.Windows.Forms.TextBox txtLayDescription;
        private System.Windows.Forms.Label lblLayHint;
        private System.Windows.Forms.TabControl tabLayBody;
        private System.Windows.Forms.TabPage tabLayHtml;
        private System.Windows.Forms.TextBox txtLayHtml;
        private System.Windows.Forms.TabPage tabLayPreview;
        private Microsoft.Web.WebView2.WinForms.WebView2 webLayPreview;
        private System.Windows.Forms.Button btnStorage;
        private System.Windows.Forms.Label lblStorage;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.OpenFileDialog ofdAttachment;
        private System.Windows.Forms.ToolTip toolTip;
    }
}
