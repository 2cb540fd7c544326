using WelnoTix.MailClient.Winform.Controls;

namespace WelnoTix.MailClient.IxneVio.UI;

partial class SnippetManagerDialog
{
    private System.ComponentModel.IContainer components;
    private Label lblSnippets;
    private ListBox lstSnippets;
    private Button btnNew;
    private Button btnRename;
    private Button btnDelete;
    private Label lblEditor;
    private Panel pnlEditor;
    private HtmlBodyEditor edtSnippet;
    private TextBox txtHtml;
    private ToolStrip toolFormat;
    private ToolStripComboBox tbFont;
    private ToolStripComboBox tbFontSize;
    private ToolStripSeparator tbSep1;
    private ToolStripButton tbBold;
    private ToolStripButton tbItalic;
    private ToolStripButton tbUnderline;
    private ToolStripButton tbColor;
    private ToolStripSeparator tbSep2;
    private ToolStripButton tbAlignLeft;
    private ToolStripButton tbAlignCenter;
    private ToolStripButton tbAlignRight;
    private ToolStripDropDownButton tbLineSpacing;
    private ToolStripMenuItem miLineSpacingPlaceholder;
    private ToolStripSeparator tbSep3;
    private ToolStripButton tbBullets;
    private ToolStripButton tbNumbers;
    private ToolStripSeparator tbSep4;
    private ToolStripButton tbLink;
    private ToolStripButton tbImage;
    private ToolStripButton tbTable;
    private ToolStripDropDownButton tbSymbol;
    private ToolStripSeparator tbSep5;
    private ToolStripButton tbClearFormat;
    private ToolStripButton tbSource;
    private Label lblQuestions;
    private TextBox txtQuestions;
    private Button btnOk;
    private Button btnCancel;
    private ToolTip toolTip;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);
        lblSnippets = new Label();
        lstSnippets = new ListBox();
        btnNew = new Button();
        btnRename = new Button();
        btnDelete = new Button();
        lblEditor = new Label();
        pnlEditor = new Panel();
        edtSnippet = new HtmlBodyEditor();
        txtHtml = new TextBox();
        toolFormat = new ToolStrip();
        tbFont = new ToolStripComboBox();
        tbFontSize = new ToolStripComboBox();
        tbSep1 = new ToolStripSeparator();
        tbBold = new ToolStripButton();
        tbItalic = new ToolStripButton();
        tbUnderline = new ToolStripButton();
        tbColor = new ToolStripButton();
        tbSep2 = new ToolStripSeparator();
        tbAlignLeft = new ToolStripButton();
        tbAlignCenter = new ToolStripButton();
        tbAlignRight = new ToolStripButton();
        tbLineSpacing = new ToolStripDropDownButton();
        miLineSpacingPlaceholder = new ToolStripMenuItem();
        tbSep3 = new ToolStripSeparator();
        tbBullets = new ToolStripButton();
        tbNumbers = new ToolStripButton();
        tbSep4 = new ToolStripSeparator();
        tbLink = new ToolStripButton();
        tbImage = new ToolStripButton();
        tbTable = new ToolStripButton();
        tbSymbol = new ToolStripDropDownButton();
        tbSep5 = new ToolStripSeparator();
        tbClearFormat = new ToolStripButton();
        tbSource = new ToolStripButton();
        lblQuestions = new Label();
        txtQuestions = new TextBox();
        btnOk = new Button();
        btnCancel = new Button();
        pnlEditor.SuspendLayout();
        toolFormat.SuspendLayout();
        SuspendLayout();
        //
        // lblSnippets
        //
        lblSnippets.AutoSize = true;
        lblSnippets.Location = new Point(12, 12);
        lblSnippets.Name = "lblSnippets";
        lblSnippets.Size = new Size(104, 15);
        lblSnippets.TabIndex = 0;
        lblSnippets.Text = "&Schnellbausteine:";
        //
        // lstSnippets
        //
        lstSnippets.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
        lstSnippets.FormattingEnabled = true;
        lstSnippets.IntegralHeight = false;
        lstSnippets.ItemHeight = 15;
        lstSnippets.Location = new Point(12, 32);
        lstSnippets.Name = "lstSnippets";
        lstSnippets.Size = new Size(250, 310);
        lstSnippets.TabIndex = 1;
        lstSnippets.SelectedIndexChanged += lstSnippets_SelectedIndexChanged;
        toolTip.SetToolTip(lstSnippets, "Vorhandene Schnellbausteine – zum Bearbeiten wählen");
        //
        // btnNew
        //
        btnNew.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnNew.Location = new Point(12, 348);
        btnNew.Name = "btnNew";
        btnNew.Size = new Size(70, 27);
        btnNew.TabIndex = 2;
        btnNew.Text = "&Neu…";
        btnNew.UseVisualStyleBackColor = true;
        btnNew.Click += btnNew_Click;
        toolTip.SetToolTip(btnNew, "Neuen Schnellbaustein anlegen");
        //
        // btnRename
        //
        btnRename.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnRename.Location = new Point(86, 348);
        btnRename.Name = "btnRename";
        btnRename.Size = new Size(100, 27);
        btnRename.TabIndex = 3;
        btnRename.Text = "&Umbenennen…";
        btnRename.UseVisualStyleBackColor = true;
        btnRename.Click += btnRename_Click;
        toolTip.SetToolTip(btnRename, "Gewählten Schnellbaustein umbenennen");
        //
        // btnDelete
        //
        btnDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnDelete.Location = new Point(190, 348);
        btnDelete.Name = "btnDelete";
        btnDelete.Size = new Size(72, 27);
        btnDelete.TabIndex = 4;
        btnDelete.Text = "&Löschen";
        btnDelete.UseVisualStyleBackColor = true;
        btnDelete.Click += btnDelete_Click;
        toolTip.SetToolTip(btnDelete, "Gewählten Schnellbaustein löschen");
        //
        // lblEditor
        //
        lblEditor.AutoSize = true;
        lblEditor.Location = new Point(276, 12);
        lblEditor.Name = "lblEditor";
        lblEditor.Size = new Size(170, 15);
        lblEditor.TabIndex = 5;
        lblEditor.Text = "Schnellbaustein &bearbeiten:";
        //
        // pnlEditor
        //
        pnlEditor.Controls.Add(edtSnippet);
        pnlEditor.Controls.Add(txtHtml);
        pnlEditor.Controls.Add(toolFormat);
        pnlEditor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        pnlEditor.BorderStyle = BorderStyle.FixedSingle;
        pnlEditor.Location = new Point(276, 32);
        pnlEditor.Name = "pnlEditor";
        pnlEditor.Size = new Size(612, 343);
        pnlEditor.TabIndex = 6;
        //
        // edtSnippet
        //
        edtSnippet.Dock = DockStyle.Fill;
        edtSnippet.Location = new Point(0, 25);
        edtSnippet.Name = "edtSnippet";
        edtSnippet.Size = new Size(610, 316);
        edtSnippet.TabIndex = 0;
        edtSnippet.LinkRequested += edtSnippet_LinkRequested;
        edtSnippet.SelectionStateChanged += edtSnippet_SelectionStateChanged;
        //
        // txtHtml
        //
        txtHtml.Dock = DockStyle.Fill;
        txtHtml.Font = new Font("Consolas", 9f, FontStyle.Regular, GraphicsUnit.Point);
        txtHtml.Location = new Point(0, 25);
        txtHtml.Multiline = true;
        txtHtml.Name = "txtHtml";
        txtHtml.ScrollBars = ScrollBars.Both;
        txtHtml.Size = new Size(610, 316);
        txtHtml.TabIndex = 1;
        txtHtml.Visible = false;
        txtHtml.WordWrap = false;
        toolTip.SetToolTip(txtHtml, "HTML-Quelltext des Schnellbausteins");
        //
        // toolFormat
        //
        toolFormat.Items.AddRange(new ToolStripItem[]
        {
            tbFont, tbFontSize, tbSep1, tbBold, tbItalic, tbUnderline, tbColor, tbSep2, tbAlignLeft, tbAlignCenter,
            tbAlignRight, tbLineSpacing, tbSep3, tbBullets, tbNumbers, tbSep4, tbLink, tbImage, tbTable, tbSymbol,
            tbSep5, tbClearFormat, tbSource
        });
        toolFormat.GripStyle = ToolStripGripStyle.Hidden;
        toolFormat.Location = new Point(0, 0);
        toolFormat.Name = "toolFormat";
        toolFormat.Size = new Size(610, 25);
        toolFormat.TabIndex = 2;
        toolFormat.Text = "Format";
        //
        // tbFont
        //
        tbFont.DropDownStyle = ComboBoxStyle.DropDownList;
        tbFont.Name = "tbFont";
        tbFont.Size = new Size(120, 25);
        tbFont.ToolTipText = "Schriftart des markierten Textes";
        tbFont.Items.AddRange(new object[]
        {
            "Arial", "Calibri", "Cambria", "Candara", "Century Gothic", "Consolas", "Courier New", "Georgia",
            "Segoe UI", "Tahoma", "Times New Roman", "Trebuchet MS", "Verdana"
        });
        tbFont.SelectedIndexChanged += tbFont_SelectedIndexChanged;
        //
        // tbFontSize
        //
        tbFontSize.DropDownStyle = ComboBoxStyle.DropDownList;
        tbFontSize.Name = "tbFontSize";
        tbFontSize.Size = new Size(50, 25);
        tbFontSize.ToolTipText = "Schriftgröße des markierten Textes in Punkt";
        tbFontSize.Items.AddRange(new object[] { "8", "9", "10", "11", "12", "14", "16", "18", "20", "24", "28", "36" });
        tbFontSize.SelectedIndexChanged += tbFontSize_SelectedIndexChanged;
        //
        // tbSep1
        //
        tbSep1.Name = "tbSep1";
        tbSep1.Size = new Size(6, 25);
        //
        // tbBold
        //
        tbBold.DisplayStyle = ToolStripItemDisplayStyle.Image;
        tbBold.Name = "tbBold";
        tbBold.Size = new Size(23, 22);
        tbBold.Text = "Fett";
        tbBold.ToolTipText = "Fett (Strg+B)";
        tbBold.Click += tbBold_Click;
        //
        // tbItalic
        //
        tbItalic.DisplayStyle = ToolStripItemDisplayStyle.Image;
        tbItalic.Name = "tbItalic";
        tbItalic.Size = new Size(23, 22);
        tbItalic.Text = "Kursiv";
        tbItalic.ToolTipText = "Kursiv (Strg+I)";
        tbItalic.Click += tbItalic_Click;
        //
        // tbUnderline
        //
        tbUnderline.DisplayStyle = ToolStripItemDisplayStyle.Image;
        tbUnderline.Name = "tbUnderline";
        tbUnderline.Size = new Size(23, 22);
        tbUnderline.Text = "Unterstrichen";
        tbUnderline.ToolTipText = "Unterstrichen (Strg+U)";
        tbUnderline.Click += tbUnderline_Click;
        //
        // tbColor
        //
        tbColor.DisplayStyle = ToolStripItemDisplayStyle.Image;
        tbColor.Name = "tbColor";
        tbColor.Size = new Size(23, 22);
        tbColor.Text = "Schriftfarbe";
        tbColor.ToolTipText = "Farbe des markierten Textes wählen";
        tbColor.Click += tbColor_Click;
        //
        // tbSep2
        //
        tbSep2.Name = "tbSep2";
        tbSep2.Size = new Size(6, 25);
        //
        // tbAlignLeft
        //
        tbAlignLeft.DisplayStyle = ToolStripItemDisplayStyle.Image;
        tbAlignLeft.Name = "tbAlignLeft";
        tbAlignLeft.Size = new Size(23, 22);
        tbAlignLeft.Text = "Linksbündig";
        tbAlignLeft.ToolTipText = "Absatz linksbündig ausrichten";
        tbAlignLeft.Click += tbAlign_Click;
        //
        // tbAlignCenter
        //
        tbAlignCenter.DisplayStyle = ToolStripItemDisplayStyle.Image;
        tbAlignCenter.Name = "tbAlignCenter";
        tbAlignCenter.Size = new Size(23, 22);
        tbAlignCenter.Text = "Zentriert";
        tbAlignCenter.ToolTipText = "Absatz zentrieren";
        tbAlignCenter.Click += tbAlign_Click;
        //
        // tbAlignRight
        //
        tbAlignRight.DisplayStyle = ToolStripItemDisplayStyle.Image;
        tbAlignRight.Name = "tbAlignRight";
        tbAlignRight.Size = new Size(23, 22);
        tbAlignRight.Text = "Rechtsbündig";
        tbAlignRight.ToolTipText = "Absatz rechtsbündig ausrichten";
        tbAlignRight.Click += tbAlign_Click;
        //
        // tbLineSpacing
        //
        tbLineSpacing.DisplayStyle = ToolStripItemDisplayStyle.Image;
        tbLineSpacing.DropDownItems.AddRange(new ToolStripItem[] { miLineSpacingPlaceholder });
        tbLineSpacing.Name = "tbLineSpacing";
        tbLineSpacing.Size = new Size(29, 22);
        tbLineSpacing.Text = "Zeilenabstand";
        tbLineSpacing.ToolTipText = "Zeilenabstand und Abstand zwischen den Absätzen – ohne Markierung für den ganzen Baustein";
        tbLineSpacing.DropDownOpening += tbLineSpacing_DropDownOpening;
        //
        // miLineSpacingPlaceholder
        //
        miLineSpacingPlaceholder.Name = "miLineSpacingPlaceholder";
        miLineSpacingPlaceholder.Size = new Size(260, 22);
        miLineSpacingPlaceholder.Text = "Zeilenabstand";
        //
        // tbSep3
        //
        tbSep3.Name = "tbSep3";
        tbSep3.Size = new Size(6, 25);
        //
        // tbBullets
        //
        tbBullets.DisplayStyle = ToolStripItemDisplayStyle.Image;
        tbBullets.Name = "tbBullets";
        tbBullets.Size = new Size(23, 22);
        tbBullets.Text = "Aufzählung";
        tbBullets.ToolTipText = "Aufzählung mit Punkten beginnen oder beenden";
        tbBullets.Click += tbBullets_Click;
        //
        // tbNumbers
        //
        tbNumbers.DisplayStyle = ToolStripItemDisplayStyle.Image;
        tbNumbers.Name = "tbNumbers";
        tbNumbers.Size = new Size(23, 22);
        tbNumbers.Text = "Nummerierung";
        tbNumbers.ToolTipText = "Nummerierte Liste beginnen oder beenden";
        tbNumbers.Click += tbNumbers_Click;
        //
        // tbSep4
        //
        tbSep4.Name = "tbSep4";
        tbSep4.Size = new Size(6, 25);
        //
        // tbLink
        //
        tbLink.DisplayStyle = ToolStripItemDisplayStyle.Image;
        tbLink.Name = "tbLink";
        tbLink.Size = new Size(23, 22);
        tbLink.Text = "Link";
        tbLink.ToolTipText = "Link einfügen – bei markiertem Bild: Bildeigenschaften (Strg+K)";
        tbLink.Click += tbLink_Click;
        //
        // tbImage
        //
        tbImage.DisplayStyle = ToolStripItemDisplayStyle.Image;
        tbImage.Name = "tbImage";
        tbImage.Size = new Size(23, 22);
        tbImage.Text = "Bild";
        tbImage.ToolTipText = "Bild einfügen";
        tbImage.Click += tbImage_Click;
        //
        // tbTable
        //
        tbTable.DisplayStyle = ToolStripItemDisplayStyle.Image;
        tbTable.Name = "tbTable";
        tbTable.Size = new Size(23, 22);
        tbTable.Text = "Tabelle";
        tbTable.ToolTipText = "Tabelle einfügen";
        tbTable.Click += tbTable_Click;
        //
        // tbSymbol
        //
        tbSymbol.DisplayStyle = ToolStripItemDisplayStyle.Image;
        tbSymbol.Name = "tbSymbol";
        tbSymbol.Size = new Size(29, 22);
        tbSymbol.Text = "Symbol";
        tbSymbol.ToolTipText = "Symbol einfügen (Telefon, E-Mail, Internet …) – kommt auf allen Geräten an";
        //
        // tbSep5
        //
        tbSep5.Name = "tbSep5";
        tbSep5.Size = new Size(6, 25);
        //
        // tbClearFormat
        //
        tbClearFormat.DisplayStyle = ToolStripItemDisplayStyle.Image;
        tbClearFormat.Name = "tbClearFormat";
        tbClearFormat.Size = new Size(23, 22);
        tbClearFormat.Text = "Formatierung löschen";
        tbClearFormat.ToolTipText = "Formatierung des markierten Textes entfernen";
        tbClearFormat.Click += tbClearFormat_Click;
        //
        // tbSource
        //
        tbSource.DisplayStyle = ToolStripItemDisplayStyle.Image;
        tbSource.Name = "tbSource";
        tbSource.Size = new Size(23, 22);
        tbSource.Text = "HTML";
        tbSource.ToolTipText = "HTML-Quelltext bearbeiten";
        tbSource.CheckOnClick = true;
        tbSource.Click += tbSource_Click;
        //
        // lblQuestions
        //
        lblQuestions.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        lblQuestions.AutoSize = true;
        lblQuestions.Location = new Point(12, 388);
        lblQuestions.Name = "lblQuestions";
        lblQuestions.Size = new Size(520, 15);
        lblQuestions.TabIndex = 7;
        lblQuestions.Text = "&Typische Fragen (eine je Zeile) – wird eine ähnliche Frage zitiert, wird der Baustein vorgeschlagen:";
        //
        // txtQuestions
        //
        txtQuestions.AcceptsReturn = true;
        txtQuestions.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        txtQuestions.Location = new Point(12, 408);
        txtQuestions.Multiline = true;
        txtQuestions.Name = "txtQuestions";
        txtQuestions.ScrollBars = ScrollBars.Vertical;
        txtQuestions.Size = new Size(876, 124);
        txtQuestions.TabIndex = 8;
        txtQuestions.TextChanged += txtQuestions_TextChanged;
        toolTip.SetToolTip(txtQuestions, "Fragen, auf die dieser Baustein antwortet, eine je Zeile");
        //
        // btnOk
        //
        btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOk.Location = new Point(706, 543);
        btnOk.Name = "btnOk";
        btnOk.Size = new Size(88, 27);
        btnOk.TabIndex = 9;
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = true;
        btnOk.Click += btnOk_Click;
        toolTip.SetToolTip(btnOk, "Schnellbausteine speichern und schließen");
        //
        // btnCancel
        //
        btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(800, 543);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(88, 27);
        btnCancel.TabIndex = 10;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCancel, "Schließen, ohne zu speichern");
        //
        // SnippetManagerDialog
        //
        AcceptButton = btnOk;
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(900, 580);
        Controls.Add(lblSnippets);
        Controls.Add(lstSnippets);
        Controls.Add(btnNew);
        Controls.Add(btnRename);
        Controls.Add(btnDelete);
        Controls.Add(lblEditor);
        Controls.Add(pnlEditor);
        Controls.Add(lblQuestions);
        Controls.Add(txtQuestions);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);
        MinimizeBox = false;
        MinimumSize = new Size(800, 520);
        Name = "SnippetManagerDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Schnellbausteine";
        Load += SnippetManagerDialog_Load;
        pnlEditor.ResumeLayout(false);
        pnlEditor.PerformLayout();
        toolFormat.ResumeLayout(false);
        toolFormat.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
