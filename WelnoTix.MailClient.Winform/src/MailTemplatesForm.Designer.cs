namespace WelnoTix.MailClient
{
  partial class MailTemplatesForm
  {
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.TabControl tvEmailTemplates;
    private System.Windows.Forms.TabPage tabTemplates;
    private System.Windows.Forms.TabPage tabLayouts;
    private WelnoTix.WinForm.Controls.BoundPanel bpTemplate;
    private WelnoTix.WinForm.Controls.BoundPanelGroupBox gbTemplate;
    private WelnoTix.WinForm.Controls.BoundWebView wvTemplate;
    private WelnoTix.WinForm.Controls.SearchableListView lvTemplates;
    private WelnoTix.WinForm.Controls.BoundPanel bpLayout;
    private WelnoTix.WinForm.Controls.BoundPanelGroupBox gbLayout;
    private WelnoTix.WinForm.Controls.BoundWebView wvLayout;
    private WelnoTix.WinForm.Controls.SearchableListView lvLayouts;
    private Microsoft.Web.WebView2.WinForms.WebView2 wvPreview;
    private System.Windows.Forms.Button btnAddMe;
    private System.Windows.Forms.Button btnAddAttachment;
    private System.Windows.Forms.OpenFileDialog ofdAttachment;
    private System.Windows.Forms.ListView lvAttachments;
    private System.Windows.Forms.ColumnHeader colAttachmentName;
    private System.Windows.Forms.ColumnHeader colAttachmentFolder;
    private System.Windows.Forms.ContextMenuStrip cmsAttachments;
    private System.Windows.Forms.ToolStripMenuItem mnuViewAttachment;
    private System.Windows.Forms.ToolStripMenuItem mnuOpenAttachmentFolder;
    private System.Windows.Forms.ToolStripMenuItem mnuRemoveAttachment;
    private System.Windows.Forms.Button btnViewAttachment;
    private System.Windows.Forms.Button btnRemoveAttachment;
    private System.Windows.Forms.ToolTip toolTip;

    protected override void Dispose( bool disposing )
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Vom Windows Form-Designer generierter Code

    /// <summary>
    /// Erforderliche Methode für die Designerunterstützung.
    /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.toolTip = new System.Windows.Forms.ToolTip( this.components );
      this.tvEmailTemplates = new System.Windows.Forms.TabControl();
      this.tabTemplates = new System.Windows.Forms.TabPage();
      this.bpTemplate = new WelnoTix.WinForm.Controls.BoundPanel();
      this.gbTemplate = new WelnoTix.WinForm.Controls.BoundPanelGroupBox();
      this.wvPreview = new Microsoft.Web.WebView2.WinForms.WebView2();
      this.wvTemplate = new WelnoTix.WinForm.Controls.BoundWebView();
      this.lvTemplates = new WelnoTix.WinForm.Controls.SearchableListView();
      this.tabLayouts = new System.Windows.Forms.TabPage();
      this.bpLayout = new WelnoTix.WinForm.Controls.BoundPanel();
      this.gbLayout = new WelnoTix.WinForm.Controls.BoundPanelGroupBox();
      this.wvLayout = new WelnoTix.WinForm.Controls.BoundWebView();
      this.lvLayouts = new WelnoTix.WinForm.Controls.SearchableListView();
      this.btnAddMe = new System.Windows.Forms.Button();
      this.btnAddAttachment = new System.Windows.Forms.Button();
      this.ofdAttachment = new System.Windows.Forms.OpenFileDialog();
      this.lvAttachments = new System.Windows.Forms.ListView();
      this.colAttachmentName = new System.Windows.Forms.ColumnHeader();
      this.colAttachmentFolder = new System.Windows.Forms.ColumnHeader();
      this.cmsAttachments = new System.Windows.Forms.ContextMenuStrip( this.components );
      this.mnuViewAttachment = new System.Windows.Forms.ToolStripMenuItem();
      this.mnuOpenAttachmentFolder = new System.Windows.Forms.ToolStripMenuItem();
      this.mnuRemoveAttachment = new System.Windows.Forms.ToolStripMenuItem();
      this.btnViewAttachment = new System.Windows.Forms.Button();
      this.btnRemoveAttachment = new System.Windows.Forms.Button();
      this.cmsAttachments.SuspendLayout();
      this.tvEmailTemplates.SuspendLayout();
      this.tabTemplates.SuspendLayout();
      this.gbTemplate.SuspendLayout();
      ( (System.ComponentModel.ISupportInitialize)( this.wvPreview ) ).BeginInit();
      ( (System.ComponentModel.ISupportInitialize)( this.wvTemplate ) ).BeginInit();
      this.tabLayouts.SuspendLayout();
      this.gbLayout.SuspendLayout();
      ( (System.ComponentModel.ISupportInitialize)( this.wvLayout ) ).BeginInit();
      this.SuspendLayout();
      //
      // tvEmailTemplates
      //
      this.tvEmailTemplates.Controls.Add( this.tabTemplates );
      this.tvEmailTemplates.Controls.Add( this.tabLayouts );
      this.tvEmailTemplates.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tvEmailTemplates.Location = new System.Drawing.Point( 0, 0 );
      this.tvEmailTemplates.Name = "tvEmailTemplates";
      this.tvEmailTemplates.SelectedIndex = 0;
      this.tvEmailTemplates.Size = new System.Drawing.Size( 1784, 961 );
      this.tvEmailTemplates.TabIndex = 0;
      //
      // tabTemplates
      //
      this.tabTemplates.Controls.Add( this.btnRemoveAttachment );
      this.tabTemplates.Controls.Add( this.btnViewAttachment );
      this.tabTemplates.Controls.Add( this.lvAttachments );
      this.tabTemplates.Controls.Add( this.btnAddAttachment );
      this.tabTemplates.Controls.Add( this.btnAddMe );
      this.tabTemplates.Controls.Add( this.bpTemplate );
      this.tabTemplates.Controls.Add( this.gbTemplate );
      this.tabTemplates.Controls.Add( this.lvTemplates );
      this.tabTemplates.Location = new System.Drawing.Point( 4, 24 );
      this.tabTemplates.Name = "tabTemplates";
      this.tabTemplates.Padding = new System.Windows.Forms.Padding( 3 );
      this.tabTemplates.Size = new System.Drawing.Size( 1872, 988 );
      this.tabTemplates.TabIndex = 0;
      this.tabTemplates.Text = "Vorlagen";
      this.tabTemplates.UseVisualStyleBackColor = true;
      //
      // bpTemplate
      //
      this.bpTemplate.AdjustHeightToParent = false;
      this.bpTemplate.AutoSave = true;
      this.bpTemplate.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.bpTemplate.Location = new System.Drawing.Point( 603, 16 );
      this.bpTemplate.MyControlBeyondName = "gbTemplate";
      this.bpTemplate.MyListView = "lvTemplates";
      this.bpTemplate.MyObjectName = "Template";
      this.bpTemplate.MyRepositoryName = "Templates";
      this.bpTemplate.Name = "bpTemplate";
      this.bpTemplate.ShowCopyButton = true;
      this.bpTemplate.ShowDefaultButtons = true;
      this.bpTemplate.ShowSelectionBox = false;
      this.bpTemplate.Size = new System.Drawing.Size( 811, 87 );
      this.bpTemplate.TabIndex = 1;
      //
      // gbTemplate
      //
      this.gbTemplate.Controls.Add( this.wvPreview );
      this.gbTemplate.Controls.Add( this.wvTemplate );
      this.gbTemplate.Location = new System.Drawing.Point( 603, 119 );
      this.gbTemplate.Name = "gbTemplate";
      this.gbTemplate.Size = new System.Drawing.Size( 1263, 844 );
      this.gbTemplate.TabIndex = 2;
      this.gbTemplate.TabStop = false;
      //
      // wvPreview
      //
      this.wvPreview.AllowExternalDrop = true;
      this.wvPreview.CreationProperties = null;
      this.wvPreview.DefaultBackgroundColor = System.Drawing.Color.White;
      this.wvPreview.Location = new System.Drawing.Point( 654, 25 );
      this.wvPreview.Name = "wvPreview";
      this.toolTip.SetToolTip( this.wvPreview, "Vorschau der gewählten Vorlage bzw. des gewählten Layouts" );
      this.wvPreview.Size = new System.Drawing.Size( 603, 709 );
      this.wvPreview.TabIndex = 1;
      this.wvPreview.ZoomFactor = 1D;
      //
      // wvTemplate
      //
      this.wvTemplate.AllowExternalDrop = true;
      this.wvTemplate.CreationProperties = null;
      this.wvTemplate.DefaultBackgroundColor = System.Drawing.Color.White;
      this.wvTemplate.EditOnDoubleClick = true;
      this.wvTemplate.ExternalEditor = "";
      this.wvTemplate.GenerateHtml = null;
      this.wvTemplate.Html = "";
      this.wvTemplate.Location = new System.Drawing.Point( 13, 21 );
      this.wvTemplate.MyPreviewer = "wvPreview";
      this.wvTemplate.Name = "wvTemplate";
      this.wvTemplate.ObjectName = "Template";
      this.wvTemplate.OnSave = null;
      this.wvTemplate.PropertyName = "Html";
      this.wvTemplate.RefreshInterval = 5;
      this.wvTemplate.Size = new System.Drawing.Size( 618, 713 );
      this.wvTemplate.TabIndex = 0;
      this.wvTemplate.ZoomFactor = 1D;
      //
      // lvTemplates
      //
      this.lvTemplates.BooleanFalseText = "";
      this.lvTemplates.BooleanTrueText = "X";
      this.lvTemplates.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.lvTemplates.ExcelFileName = "";
      this.lvTemplates.ExcelLineFinder = false;
      this.lvTemplates.HideSearchBar = false;
      this.lvTemplates.IsDynamic = false;
      this.lvTemplates.Location = new System.Drawing.Point( 18, 16 );
      this.lvTemplates.Margin = new System.Windows.Forms.Padding( 4, 3, 4, 3 );
      this.lvTemplates.MyObjectName = "Template";
      this.lvTemplates.MyRepositoryName = "Templates";
      this.lvTemplates.Name = "lvTemplates";
      this.toolTip.SetToolTip( this.lvTemplates, "Vorlagen – zum Bearbeiten auswählen" );
      this.lvTemplates.ReadableObjectName = "";
      this.lvTemplates.SAPNoCharacter = "";
      this.lvTemplates.SAPStyleYesNo = false;
      this.lvTemplates.SAPYesCharacter = "+";
      this.lvTemplates.ShowDeletedCheckBox = false;
      this.lvTemplates.ShowId = true;
      this.lvTemplates.ShowItemCount = false;
      this.lvTemplates.ShowLineFinder = false;
      this.lvTemplates.Size = new System.Drawing.Size( 578, 837 );
      this.lvTemplates.TabIndex = 0;
      //
      // tabLayouts
      //
      this.tabLayouts.Controls.Add( this.bpLayout );
      this.tabLayouts.Controls.Add( this.gbLayout );
      this.tabLayouts.Controls.Add( this.lvLayouts );
      this.tabLayouts.Location = new System.Drawing.Point( 4, 24 );
      this.tabLayouts.Name = "tabLayouts";
      this.tabLayouts.Padding = new System.Windows.Forms.Padding( 3 );
      this.tabLayouts.Size = new System.Drawing.Size( 1872, 988 );
      this.tabLayouts.TabIndex = 1;
      this.tabLayouts.Text = "Layouts";
      this.tabLayouts.UseVisualStyleBackColor = true;
      //
      // bpLayout
      //
      this.bpLayout.AdjustHeightToParent = false;
      this.bpLayout.AutoSave = true;
      this.bpLayout.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.bpLayout.Location = new System.Drawing.Point( 592, 6 );
      this.bpLayout.MyControlBeyondName = "gbLayout";
      this.bpLayout.MyListView = "lvLayouts";
      this.bpLayout.MyObjectName = "Layout";
      this.bpLayout.MyRepositoryName = "Layouts";
      this.bpLayout.Name = "bpLayout";
      this.bpLayout.ShowCopyButton = true;
      this.bpLayout.ShowDefaultButtons = true;
      this.bpLayout.ShowSelectionBox = false;
      this.bpLayout.Size = new System.Drawing.Size( 811, 87 );
      this.bpLayout.TabIndex = 4;
      //
      // gbLayout
      //
      this.gbLayout.Controls.Add( this.wvLayout );
      this.gbLayout.Location = new System.Drawing.Point( 592, 109 );
      this.gbLayout.Name = "gbLayout";
      this.gbLayout.Size = new System.Drawing.Size( 811, 488 );
      this.gbLayout.TabIndex = 5;
      this.gbLayout.TabStop = false;
      //
      // wvLayout
      //
      this.wvLayout.AllowExternalDrop = true;
      this.wvLayout.CreationProperties = null;
      this.wvLayout.DefaultBackgroundColor = System.Drawing.Color.White;
      this.wvLayout.EditOnDoubleClick = true;
      this.wvLayout.ExternalEditor = "";
      this.wvLayout.GenerateHtml = null;
      this.wvLayout.Html = "";
      this.wvLayout.Location = new System.Drawing.Point( 13, 21 );
      this.wvLayout.MyPreviewer = "";
      this.wvLayout.Name = "wvLayout";
      this.wvLayout.ObjectName = "Layout";
      this.wvLayout.OnSave = null;
      this.wvLayout.PropertyName = "Html";
      this.wvLayout.RefreshInterval = 5;
      this.wvLayout.Size = new System.Drawing.Size( 792, 448 );
      this.wvLayout.TabIndex = 0;
      this.wvLayout.ZoomFactor = 1D;
      //
      // lvLayouts
      //
      this.lvLayouts.BooleanFalseText = "";
      this.lvLayouts.BooleanTrueText = "X";
      this.lvLayouts.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.lvLayouts.ExcelFileName = "";
      this.lvLayouts.ExcelLineFinder = false;
      this.lvLayouts.HideSearchBar = false;
      this.lvLayouts.IsDynamic = false;
      this.lvLayouts.Location = new System.Drawing.Point( 7, 6 );
      this.lvLayouts.Margin = new System.Windows.Forms.Padding( 4, 3, 4, 3 );
      this.lvLayouts.MyObjectName = "Layout";
      this.lvLayouts.MyRepositoryName = "Layouts";
      this.lvLayouts.Name = "lvLayouts";
      this.toolTip.SetToolTip( this.lvLayouts, "Layouts – zum Bearbeiten auswählen" );
      this.lvLayouts.ReadableObjectName = "";
      this.lvLayouts.SAPNoCharacter = "";
      this.lvLayouts.SAPStyleYesNo = false;
      this.lvLayouts.SAPYesCharacter = "+";
      this.lvLayouts.ShowDeletedCheckBox = false;
      this.lvLayouts.ShowId = true;
      this.lvLayouts.ShowItemCount = false;
      this.lvLayouts.ShowLineFinder = false;
      this.lvLayouts.Size = new System.Drawing.Size( 578, 900 );
      this.lvLayouts.TabIndex = 3;
      //
      // btnAddMe
      //
      this.btnAddMe.AutoSize = true;
      this.btnAddMe.Location = new System.Drawing.Point( 1430, 16 );
      this.btnAddMe.Name = "btnAddMe";
      this.toolTip.SetToolTip( this.btnAddMe, "Ihren Benutzer zu den Benutzern hinzufügen, die diese Vorlage sehen" );
      this.btnAddMe.Size = new System.Drawing.Size( 110, 25 );
      this.btnAddMe.TabIndex = 3;
      this.btnAddMe.Text = "mich hinzufügen";
      this.btnAddMe.UseVisualStyleBackColor = true;
      this.btnAddMe.Click += new System.EventHandler( this.btnAddMe_Click );
      //
      // btnAddAttachment
      //
      this.btnAddAttachment.AutoSize = true;
      this.btnAddAttachment.Location = new System.Drawing.Point( 1430, 47 );
      this.btnAddAttachment.Name = "btnAddAttachment";
      this.toolTip.SetToolTip( this.btnAddAttachment, "Datei als Anhang zur Vorlage hinzufügen" );
      this.btnAddAttachment.Size = new System.Drawing.Size( 110, 25 );
      this.btnAddAttachment.TabIndex = 4;
      this.btnAddAttachment.Text = "Datei hinzufügen…";
      this.btnAddAttachment.UseVisualStyleBackColor = true;
      this.btnAddAttachment.Click += new System.EventHandler( this.btnAddAttachment_Click );
      //
      // ofdAttachment
      //
      this.ofdAttachment.Multiselect = true;
      this.ofdAttachment.Title = "Anhänge der Vorlage auswählen";
      //
      // lvAttachments
      //
      this.lvAttachments.AllowDrop = true;
      this.lvAttachments.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.colAttachmentName,
            this.colAttachmentFolder} );
      this.lvAttachments.ContextMenuStrip = this.cmsAttachments;
      this.lvAttachments.FullRowSelect = true;
      this.lvAttachments.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this.lvAttachments.Location = new System.Drawing.Point( 1430, 109 );
      this.lvAttachments.Name = "lvAttachments";
      this.toolTip.SetToolTip( this.lvAttachments, "Anhänge der Vorlage – Doppelklick öffnet die Datei" );
      this.lvAttachments.ShowItemToolTips = true;
      this.lvAttachments.Size = new System.Drawing.Size( 400, 90 );
      this.lvAttachments.TabIndex = 5;
      this.lvAttachments.UseCompatibleStateImageBehavior = false;
      this.lvAttachments.View = System.Windows.Forms.View.Details;
      this.lvAttachments.SelectedIndexChanged += new System.EventHandler( this.lvAttachments_SelectedIndexChanged );
      this.lvAttachments.DragDrop += new System.Windows.Forms.DragEventHandler( this.lvAttachments_DragDrop );
      this.lvAttachments.DragEnter += new System.Windows.Forms.DragEventHandler( this.lvAttachments_DragEnter );
      this.lvAttachments.DoubleClick += new System.EventHandler( this.lvAttachments_DoubleClick );
      this.lvAttachments.KeyDown += new System.Windows.Forms.KeyEventHandler( this.lvAttachments_KeyDown );
      //
      // colAttachmentName
      //
      this.colAttachmentName.Text = "Datei";
      this.colAttachmentName.Width = 160;
      //
      // colAttachmentFolder
      //
      this.colAttachmentFolder.Text = "Ordner";
      this.colAttachmentFolder.Width = 215;
      //
      // cmsAttachments
      //
      this.cmsAttachments.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.mnuViewAttachment,
            this.mnuOpenAttachmentFolder,
            this.mnuRemoveAttachment} );
      this.cmsAttachments.Name = "cmsAttachments";
      this.cmsAttachments.Size = new System.Drawing.Size( 181, 70 );
      this.cmsAttachments.Opening += new System.ComponentModel.CancelEventHandler( this.cmsAttachments_Opening );
      //
      // mnuViewAttachment
      //
      this.mnuViewAttachment.Name = "mnuViewAttachment";
      this.mnuViewAttachment.ToolTipText = "Anhang mit dem zuständigen Programm öffnen";
      this.mnuViewAttachment.Size = new System.Drawing.Size( 180, 22 );
      this.mnuViewAttachment.Text = "Ansehen";
      this.mnuViewAttachment.Click += new System.EventHandler( this.btnViewAttachment_Click );
      //
      // mnuOpenAttachmentFolder
      //
      this.mnuOpenAttachmentFolder.Name = "mnuOpenAttachmentFolder";
      this.mnuOpenAttachmentFolder.ToolTipText = "Ordner mit dem Anhang im Explorer öffnen";
      this.mnuOpenAttachmentFolder.Size = new System.Drawing.Size( 180, 22 );
      this.mnuOpenAttachmentFolder.Text = "Ordner öffnen";
      this.mnuOpenAttachmentFolder.Click += new System.EventHandler( this.mnuOpenAttachmentFolder_Click );
      //
      // mnuRemoveAttachment
      //
      this.mnuRemoveAttachment.Name = "mnuRemoveAttachment";
      this.mnuRemoveAttachment.ToolTipText = "Anhang aus der Vorlage entfernen";
      this.mnuRemoveAttachment.Size = new System.Drawing.Size( 180, 22 );
      this.mnuRemoveAttachment.Text = "Entfernen";
      this.mnuRemoveAttachment.Click += new System.EventHandler( this.btnRemoveAttachment_Click );
      //
      // btnViewAttachment
      //
      this.btnViewAttachment.AutoSize = true;
      this.btnViewAttachment.Enabled = false;
      this.btnViewAttachment.Location = new System.Drawing.Point( 1430, 78 );
      this.btnViewAttachment.Name = "btnViewAttachment";
      this.toolTip.SetToolTip( this.btnViewAttachment, "Markierten Anhang mit dem zuständigen Programm öffnen" );
      this.btnViewAttachment.Size = new System.Drawing.Size( 110, 25 );
      this.btnViewAttachment.TabIndex = 6;
      this.btnViewAttachment.Text = "Ansehen";
      this.btnViewAttachment.UseVisualStyleBackColor = true;
      this.btnViewAttachment.Click += new System.EventHandler( this.btnViewAttachment_Click );
      //
      // btnRemoveAttachment
      //
      this.btnRemoveAttachment.AutoSize = true;
      this.btnRemoveAttachment.Enabled = false;
      this.btnRemoveAttachment.Location = new System.Drawing.Point( 1546, 78 );
      this.btnRemoveAttachment.Name = "btnRemoveAttachment";
      this.toolTip.SetToolTip( this.btnRemoveAttachment, "Markierten Anhang aus der Vorlage entfernen" );
      this.btnRemoveAttachment.Size = new System.Drawing.Size( 110, 25 );
      this.btnRemoveAttachment.TabIndex = 7;
      this.btnRemoveAttachment.Text = "Entfernen";
      this.btnRemoveAttachment.UseVisualStyleBackColor = true;
      this.btnRemoveAttachment.Click += new System.EventHandler( this.btnRemoveAttachment_Click );
      //
      // MailTemplatesForm
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF( 7F, 15F );
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size( 1784, 961 );
      this.Controls.Add( this.tvEmailTemplates );
      this.MinimizeBox = false;
      this.Name = "MailTemplatesForm";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Vorlagen verwalten";
      this.VisibleChanged += new System.EventHandler( this.MailTemplatesForm_VisibleChanged );
      this.tvEmailTemplates.ResumeLayout( false );
      this.tabTemplates.ResumeLayout( false );
      this.tabTemplates.PerformLayout();
      this.gbTemplate.ResumeLayout( false );
      ( (System.ComponentModel.ISupportInitialize)( this.wvPreview ) ).EndInit();
      ( (System.ComponentModel.ISupportInitialize)( this.wvTemplate ) ).EndInit();
      this.tabLayouts.ResumeLayout( false );
      this.gbLayout.ResumeLayout( false );
      ( (System.ComponentModel.ISupportInitialize)( this.wvLayout ) ).EndInit();
      this.cmsAttachments.ResumeLayout( false );
      this.ResumeLayout( false );

    }

    #endregion
  }
}
