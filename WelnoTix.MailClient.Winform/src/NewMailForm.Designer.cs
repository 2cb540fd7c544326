using System.Drawing;
using System.Windows.Forms;
using WelnoTix.MailClient.Winform;

namespace WelnoTix.MailClient
{
    partial class NewMailForm
    {
        private void InitializeComponentPart3()
        {
            rbnShortcuts.Icon = MailIcon.Keyboard;
            rbnShortcuts.IconColor = Color.FromArgb(15, 108, 189);
            rbnShortcuts.Large = true;
            rbnShortcuts.Location = new Point(4, 3);
            rbnShortcuts.Name = "rbnShortcuts";
            rbnShortcuts.Size = new Size(70, 74);
            rbnShortcuts.TabIndex = 0;
            rbnShortcuts.TabStop = false;
            rbnShortcuts.Text = "Tastenkombinationen";
            toolTips.SetToolTip(rbnShortcuts, "Tastenkombinationen im Verfassen-Fenster");
            rbnShortcuts.Click += rbnShortcuts_Click;
            // 
            // rbnHelpQuickParts
            // 
            rbnHelpQuickParts.Icon = MailIcon.QuickParts;
            rbnHelpQuickParts.IconColor = Color.FromArgb(15, 108, 189);
            rbnHelpQuickParts.Large = true;
            rbnHelpQuickParts.Location = new Point(4, 3);
            rbnHelpQuickParts.Name = "rbnHelpQuickParts";
            rbnHelpQuickParts.Size = new Size(70, 74);
            rbnHelpQuickParts.TabIndex = 0;
            rbnHelpQuickParts.TabStop = false;
            rbnHelpQuickParts.Text = "Schnellbausteine";
            toolTips.SetToolTip(rbnHelpQuickParts, "So funktionieren Schnellbausteine (F3)");
            rbnHelpQuickParts.Click += rbnHelpQuickParts_Click;
            // 
            // rbnQuickParts
            // 
            rbnQuickParts.DropDownMenu = ctxQuickParts;
            rbnQuickParts.Icon = MailIcon.QuickParts;
            rbnQuickParts.IconColor = Color.FromArgb(15, 108, 189);
            rbnQuickParts.Large = true;
            rbnQuickParts.Location = new Point(4, 3);
            rbnQuickParts.Name = "rbnQuickParts";
            rbnQuickParts.Size = new Size(70, 74);
            rbnQuickParts.TabIndex = 0;
            rbnQuickParts.TabStop = false;
            rbnQuickParts.Text = "Schnellbausteine";
            toolTips.SetToolTip(rbnQuickParts, "Schnellbaustein einfügen – oder Namen tippen und F3 drücken");
            // 
            // rbnCollapse
            // 
            rbnCollapse.Icon = MailIcon.ChevronUp;
            rbnCollapse.Location = new Point(1080, 70);
            rbnCollapse.Name = "rbnCollapse";
            rbnCollapse.Size = new Size(36, 22);
            rbnCollapse.TabIndex = 7;
            rbnCollapse.TabStop = false;
            toolTips.SetToolTip(rbnCollapse, "Menüband ausblenden");
            rbnCollapse.Click += rbnCollapse_Click;
            // 
            // pnlHeader
            // 
            pnlHeader.AutoSize = true;
            pnlHeader.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            pnlHeader.Controls.Add(tlpHeader);
            pnlHeader.Dock = DockStyle.Fill;
            pnlHeader.Location = new Point(0, 140);
            pnlHeader.Margin = new Padding(0);
            pnlHeader.Name = "pnlHeader";
            pnlHeader.Padding = new Padding(10, 6, 10, 4);
            pnlHeader.Size = new Size(1120, 150);
            pnlHeader.TabIndex = 0;
            // 
            // tlpHeader
            // 
            tlpHeader.AutoSize = true;
            tlpHeader.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tlpHeader.ColumnCount = 3;
            tlpHeader.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 74F));
            tlpHeader.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize, 100F));
            tlpHeader.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute));
            tlpHeader.Dock = DockStyle.Top;
            tlpHeader.Location = new Point(10, 6);
            tlpHeader.Margin = new Padding(0);
            tlpHeader.Name = "tlpHeader";
            tlpHeader.RowCount = 6;
            tlpHeader.RowStyles.Add(new RowStyle(SizeType.Absolute));
            tlpHeader.RowStyles.Add(new RowStyle(SizeType.Absolute));
            tlpHeader.RowStyles.Add(new RowStyle(SizeType.Absolute));
            tlpHeader.RowStyles.Add(new RowStyle(SizeType.Absolute));
            tlpHeader.RowStyles.Add(new RowStyle(SizeType.Absolute));
            tlpHeader.RowStyles.Add(new RowStyle(SizeType.Absolute));
            tlpHeader.Size = new Size(1100, 140);
            tlpHeader.TabIndex = 0;
            tlpHeader.Controls.Add(lblFrom, 0, 0);
            tlpHeader.Controls.Add(fpFrom, 1, 0);
            tlpHeader.Controls.Add(btnSenderMemory, 2, 0);
            tlpHeader.Controls.Add(lblTo, 0, 1);
            tlpHeader.Controls.Add(boxTo, 1, 1);
            tlpHeader.Controls.Add(btnPickTo, 2, 1);
            tlpHeader.Controls.Add(lblCc, 0, 2);
            tlpHeader.Controls.Add(boxCc, 1, 2);
            tlpHeader.Controls.Add(btnPickCc, 2, 2);
            tlpHeader.Controls.Add(lblBcc, 0, 3);
            tlpHeader.Controls.Add(boxBcc, 1, 3);
            tlpHeader.Controls.Add(btnPickBcc, 2, 3);
            tlpHeader.Controls.Add(lblSubject, 0, 4);
            tlpHeader.Controls.Add(fpSubject, 1, 4);
            tlpHeader.Controls.Add(lblGreeting, 0, 5);
            tlpHeader.Controls.Add(flpGreeting, 1, 5);
            // 
            // lblFrom
            // 
            lblFrom.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            lblFrom.AutoSize = false;
            lblFrom.Location = new Point(0, 6);
            lblFrom.Margin = new Padding(0, 6, 6, 0);
            lblFrom.Name = "lblFrom";
            lblFrom.Size = new Size(68, 20);
            lblFrom.TabIndex = 0;
            lblFrom.Text = "Von";
            lblFrom.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblTo
            // 
            lblTo.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            lblTo.AutoSize = false;
            lblTo.Margin = new Padding(0, 8, 6, 0);
            lblTo.Name = "lblTo";
            lblTo.Size = new Size(68, 20);
            lblTo.TabIndex = 2;
            lblTo.Text = "An";
            lblTo.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblCc
            // 
            lblCc.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            lblCc.AutoSize = false;
            lblCc.Margin = new Padding(0, 8, 6, 0);
            lblCc.Name = "lblCc";
            lblCc.Size = new Size(68, 20);
            lblCc.TabIndex = 5;
            lblCc.Text = "Cc";
            lblCc.TextAlign = ContentAlignment.MiddleLeft;
            lblCc.Visible = false;
            // 
            // lblBcc
            // 
            lblBcc.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            lblBcc.AutoSize = false;
            lblBcc.Margin = new Padding(0, 8, 6, 0);
            lblBcc.Name = "lblBcc";
            lblBcc.Size = new Size(68, 20);
            lblBcc.TabIndex = 8;
            lblBcc.Text = "Bcc";
            lblBcc.TextAlign = ContentAlignment.MiddleLeft;
            lblBcc.Visible = false;
            // 
            // lblSubject
            // 
            lblSubject.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            lblSubject.AutoSize = false;
            lblSubject.Margin = new Padding(0, 8, 6, 0);
            lblSubject.Name = "lblSubject";
            lblSubject.Size = new Size(68, 20);
            lblSubject.TabIndex = 11;
            lblSubject.Text = "Betreff";
            lblSubject.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // fpFrom
            // 
            fpFrom.Controls.Add(cmbFrom);
            fpFrom.Dock = DockStyle.Fill;
            fpFrom.Margin = new Padding(0, 2, 0, 2);
            fpFrom.Name = "fpFrom";
            fpFrom.Size = new Size(950, 28);
            fpFrom.TabIndex = 1;
            // 
            // cmbFrom
            // 
            cmbFrom.FlatStyle = FlatStyle.Flat;
            cmbFrom.FormattingEnabled = true;
            cmbFrom.Location = new Point(4, 2);
            cmbFrom.Name = "cmbFrom";
            toolTips.SetToolTip(cmbFrom, "Konto bzw. Adresse, von der die Nachricht gesendet wird");
            cmbFrom.Size = new Size(400, 23);
            cmbFrom.TabIndex = 0;
            cmbFrom.SelectionChangeCommitted += cmbFrom_SelectionChangeCommitted;
            cmbFrom.TextChanged += cmbFrom_TextChanged;
            cmbFrom.TextUpdate += cmbFrom_TextUpdate;
            // 
            // btnSenderMemory
            // 
            btnSenderMemory.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnSenderMemory.Icon = MailIcon.Bookmark;
            btnSenderMemory.Margin = new Padding(4, 3, 0, 2);
            btnSenderMemory.Name = "btnSenderMemory";
            btnSenderMemory.Size = new Size(30, 26);
            btnSenderMemory.TabIndex = 2;
            btnSenderMemory.TabStop = false;
            btnSenderMemory.Visible = false;
            toolTips.SetToolTip(btnSenderMemory, "Diesen Absender für die Empfänger merken");
            btnSenderMemory.Click += btnSenderMemory_Click;
            // 
            // boxTo
            // 
            boxTo.Dock = DockStyle.Fill;
            boxTo.Margin = new Padding(0, 2, 0, 2);
            boxTo.Name = "boxTo";
            boxTo.Placeholder = "Empfänger eingeben oder aus den Kontakten wählen";
            boxTo.Size = new Size(950, 32);
            boxTo.TabIndex = 3;
            boxTo.RecipientsChanged += recipientBox_RecipientsChanged;
            boxTo.RecipientEditRequested += recipientBox_RecipientEditRequested;
            // 
            // boxCc
            // 
            boxCc.Dock = DockStyle.Fill;
            boxCc.Margin = new Padding(0, 2, 0, 2);
            boxCc.Name = "boxCc";
            boxCc.Placeholder = "Kopie an";
            boxCc.Size = new Size(950, 32);
            boxCc.TabIndex = 6;
            boxCc.Visible = false;
            boxCc.RecipientsChanged += recipientBox_RecipientsChanged;
            boxCc.RecipientEditRequested += recipientBox_RecipientEditRequested;
            // 
            // boxBcc
            // 
            boxBcc.Dock = DockStyle.Fill;
            boxBcc.Margin = new Padding(0, 2, 0, 2);
            boxBcc.Name = "boxBcc";
            boxBcc.Placeholder = "Blindkopie an";
            boxBcc.Size = new Size(950, 32);
            boxBcc.TabIndex = 9;
            boxBcc.Visible = false;
            boxBcc.RecipientsChanged += recipientBox_RecipientsChanged;
            boxBcc.RecipientEditRequested += recipientBox_RecipientEditRequested;
            // 
            // btnPickTo
            // 
            btnPickTo.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnPickTo.Icon = MailIcon.Person;
            btnPickTo.Margin = new Padding(4, 3, 0, 2);
            btnPickTo.Name = "btnPickTo";
            btnPickTo.Size = new Size(30, 26);
            btnPickTo.TabIndex = 4;
            btnPickTo.TabStop = false;
            toolTips.SetToolTip(btnPickTo, "Empfänger aus den Kontakten hinzufügen");
            btnPickTo.Click += btnPickTo_Click;
            // 
            // btnPickCc
            // 
            btnPickCc.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnPickCc.Icon = MailIcon.Person;
            btnPickCc.Margin = new Padding(4, 3, 0, 2);
            btnPickCc.Name = "btnPickCc";
            btnPickCc.Size = new Size(30, 26);
            btnPickCc.TabIndex = 7;
            btnPickCc.TabStop = false;
            btnPickCc.Visible = false;
            toolTips.SetToolTip(btnPickCc, "Kopie-Empfänger hinzufügen");
            btnPickCc.Click += btnPickCc_Click;
            // 
            // btnPickBcc
            // 
            btnPickBcc.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnPickBcc.Icon = MailIcon.Person;
            btnPickBcc.Margin = new Padding(4, 3, 0, 2);
            btnPickBcc.Name = "btnPickBcc";
            btnPickBcc.Size = new Size(30, 26);
            btnPickBcc.TabIndex = 10;
            btnPickBcc.TabStop = false;
            btnPickBcc.Visible = false;
            toolTips.SetToolTip(btnPickBcc, "Blindkopie-Empfänger hinzufügen");
            btnPickBcc.Click += btnPickBcc_Click;
            // 
            // fpSubject
            // 
            fpSubject.Controls.Add(txtSubject);
            fpSubject.Dock = DockStyle.Fill;
            fpSubject.Margin = new Padding(0, 2, 0, 2);
            fpSubject.Name = "fpSubject";
            fpSubject.Size = new Size(950, 28);
            fpSubject.TabIndex = 12;
            // 
            // txtSubject
            // 
            txtSubject.BorderStyle = BorderStyle.None;
            txtSubject.Location = new Point(4, 6);
            txtSubject.Name = "txtSubject";
            toolTips.SetToolTip(txtSubject, "Betreff der Nachricht");
            txtSubject.PlaceholderText = "Betreff";
            txtSubject.Size = new Size(900, 16);
            txtSubject.TabIndex = 0;
            txtSubject.TextChanged += txtSubject_TextChanged;
            // 
            // lblGreeting
            // 
            lblGreeting.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            lblGreeting.AutoSize = false;
            lblGreeting.Margin = new Padding(0, 6, 6, 0);
            lblGreeting.Name = "lblGreeting";
            lblGreeting.Size = new Size(68, 20);
            lblGreeting.TabIndex = 13;
            lblGreeting.Text = "Anrede";
            lblGreeting.TextAlign = ContentAlignment.MiddleLeft;
            lblGreeting.Visible = false;
            // 
            // flpGreeting
            // 
            flpGreeting.AutoSize = true;
            flpGreeting.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flpGreeting.Controls.Add(lblGreetingText);
            flpGreeting.Controls.Add(lnkGreetingSave);
            flpGreeting.Controls.Add(lnkGreetingEdit);
            flpGreeting.Controls.Add(lnkGreetingReject);
            flpGreeting.Dock = DockStyle.Fill;
            flpGreeting.Margin = new Padding(0, 2, 0, 2);
            flpGreeting.Name = "flpGreeting";
            flpGreeting.Size = new Size(950, 24);
            flpGreeting.TabIndex = 14;
            flpGreeting.Visible = false;
            flpGreeting.WrapContents = false;
            // 
            // lblGreetingText
            // 
            lblGreetingText.AutoSize = true;
            lblGreetingText.Margin = new Padding(4, 4, 12, 0);
            lblGreetingText.Name = "lblGreetingText";
            lblGreetingText.Size = new Size(200, 15);
            lblGreetingText.TabIndex = 0;
            lblGreetingText.Text = "Vorschlag";
            // 
            // lnkGreetingSave
            // 
            lnkGreetingSave.AutoSize = true;
            lnkGreetingSave.Margin = new Padding(0, 4, 10, 0);
            lnkGreetingSave.Name = "lnkGreetingSave";
            lnkGreetingSave.Size = new Size(59, 15);
            lnkGreetingSave.TabIndex = 1;
            lnkGreetingSave.Text = "Speichern";
            toolTips.SetToolTip(lnkGreetingSave, "Anrede für diesen Empfänger speichern – sie kommt dann in diese und jede weitere Nachricht an ihn");
            lnkGreetingSave.LinkClicked += lnkGreetingSave_LinkClicked;
            // 
            // lnkGreetingEdit
            // 
            lnkGreetingEdit.AutoSize = true;
            lnkGreetingEdit.Margin = new Padding(0, 4, 10, 0);
            lnkGreetingEdit.Name = "lnkGreetingEdit";
            lnkGreetingEdit.Size = new Size(50, 15);
            lnkGreetingEdit.TabIndex = 2;
            lnkGreetingEdit.Text = "Ändern…";
            toolTips.SetToolTip(lnkGreetingEdit, "Anrede ändern und speichern");
            lnkGreetingEdit.LinkClicked += lnkGreetingEdit_LinkClicked;
            // 
            // lnkGreetingReject
            // 
            lnkGreetingReject.AutoSize = true;
            lnkGreetingReject.Margin = new Padding(0, 4, 10, 0);
            lnkGreetingReject.Name = "lnkGreetingReject";
            lnkGreetingReject.Size = new Size(55, 15);
            lnkGreetingReject.TabIndex = 3;
            lnkGreetingReject.Text = "Ablehnen";
            toolTips.SetToolTip(lnkGreetingReject, "Vorschlag verwerfen – die Nachricht bleibt ohne Anrede");
            lnkGreetingReject.LinkClicked += lnkGreetingReject_LinkClicked;
            // 
            // barFormat
            // 
            barFormat.Controls.Add(cmbFontFamily);
            barFormat.Controls.Add(cmbFontSize);
            barFormat.Controls.Add(sepFormat1);
            barFormat.Controls.Add(btnBold);
            barFormat.Controls.Add(btnItalic);
            barFormat.Controls.Add(btnUnderline);
            barFormat.Controls.Add(btnStrike);
            barFormat.Controls.Add(btnTextColor);
            barFormat.Controls.Add(btnHighlight);
            barFormat.Controls.Add(sepFormat2);
            barFormat.Controls.Add(btnBullets);
            barFormat.Controls.Add(btnNumbers);
            barFormat.Controls.Add(btnOutdent);
            barFormat.Controls.Add(btnIndent);
            barFormat.Controls.Add(sepFormat3);
            barFormat.Controls.Add(btnAlignLeft);
            barFormat.Controls.Add(btnAlignCenter);
            barFormat.Controls.Add(btnAlignRight);
            barFormat.Controls.Add(btnAlignJustify);
            barFormat.Controls.Add(sepFormat4);
            barFormat.Controls.Add(btnLink);
            barFormat.Controls.Add(btnUnlink);
            barFormat.Controls.Add(btnImage);
            barFormat.Controls.Add(btnHorizontalRule);
            barFormat.Controls.Add(btnQuote);
            barFormat.Controls.Add(sepFormat5);
            barFormat.Controls.Add(btnFormatPainter);
            barFormat.Controls.Add(btnClearFormat);
            barFormat.Controls.Add(btnUndo);
            barFormat.Controls.Add(btnRedo);
            barFormat.Dock = DockStyle.Fill;
            barFormat.Location = new Point(0, 290);
            barFormat.Margin = new Padding(0);
            barFormat.Name = "barFormat";
            barFormat.Size = new Size(1120, 40);
            barFormat.TabIndex = 3;
            // 
            // cmbFontFamily
            // 
            cmbFontFamily.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbFontFamily.FlatStyle = FlatStyle.Flat;
            cmbFontFamily.FormattingEnabled = true;
            cmbFontFamily.Items.AddRange(new object[] { "Segoe UI", "Arial", "Calibri", "Verdana", "Tahoma", "Times New Roman", "Georgia", "Courier New", "Consolas" });
            cmbFontFamily.Location = new Point(8, 8);
            cmbFontFamily.Name = "cmbFontFamily";
            toolTips.SetToolTip(cmbFontFamily, "Schriftart des markierten Textes");
            cmbFontFamily.Size = new Size(150, 23);
            cmbFontFamily.TabIndex = 0;
            cmbFontFamily.SelectedIndexChanged += cmbFontFamily_SelectedIndexChanged;
            // 
            // cmbFontSize
            // 
            cmbFontSize.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbFontSize.FlatStyle = FlatStyle.Flat;
            cmbFontSize.FormattingEnabled = true;
            cmbFontSize.Items.AddRange(new object[] { "8", "9", "10", "11", "12", "14", "16", "18", "24", "36" });
            cmbFontSize.Location = new Point(160, 8);
            cmbFontSize.Name = "cmbFontSize";
            toolTips.SetToolTip(cmbFontSize, "Schriftgröße des markierten Textes");
            cmbFontSize.Size = new Size(58, 23);
            cmbFontSize.TabIndex = 1;
            cmbFontSize.SelectedIndexChanged += cmbFontSize_SelectedIndexChanged;
            // 
            // sepFormat1
            // 
            sepFormat1.Location = new Point(220, 5);
            sepFormat1.Name = "sepFormat1";
            sepFormat1.Size = new Size(9, 30);
            sepFormat1.TabIndex = 2;
            sepFormat1.TabStop = false;
            // 
            // btnBold
            // 
            btnBold.Icon = MailIcon.Bold;
            btnBold.Location = new Point(231, 6);
            btnBold.Name = "btnBold";
            btnBold.Size = new Size(36, 28);
            btnBold.TabIndex = 3;
            btnBold.Tag = "bold";
            toolTips.SetToolTip(btnBold, "Fett (Strg+B)");
            btnBold.Click += formatCommand_Click;
            // 
            // btnItalic
            // 
            btnItalic.Icon = MailIcon.Italic;
            btnItalic.Location = new Point(269, 6);
            btnItalic.Name = "btnItalic";
            btnItalic.Size = new Size(36, 28);
            btnItalic.TabIndex = 4;
            btnItalic.Tag = "italic";
            toolTips.SetToolTip(btnItalic, "Kursiv (Strg+I)");
            btnItalic.Click += formatCommand_Click;
            // 
            // btnUnderline
            // 
            btnUnderline.Icon = MailIcon.Underline;
            btnUnderline.Location = new Point(307, 6);
            btnUnderline.Name = "btnUnderline";
            btnUnderline.Size = new Size(36, 28);
            btnUnderline.TabIndex = 5;
            btnUnderline.Tag = "underline";
            toolTips.SetToolTip(btnUnderline, "Unterstrichen (Strg+U)");
            btnUnderline.Click += formatCommand_Click;
            // 
            // btnStrike
            // 
            btnStrike.Icon = MailIcon.Strikethrough;
            btnStrike.Location = new Point(345, 6);
            btnStrike.Name = "btnStrike";
            btnStrike.Size = new Size(36, 28);
            btnStrike.TabIndex = 6;
            btnStrike.Tag = "strikeThrough";
            toolTips.SetToolTip(btnStrike, "Markierten Text durchstreichen");
            btnStrike.Click += formatCommand_Click;
            // 
            // btnTextColor
            // 
            btnTextColor.Icon = MailIcon.TextColor;
            btnTextColor.Location = new Point(383, 6);
            btnTextColor.Name = "btnTextColor";
            btnTextColor.Size = new Size(36, 28);
            btnTextColor.TabIndex = 7;
            toolTips.SetToolTip(btnTextColor, "Farbe des markierten Textes wählen");
            btnTextColor.Click += btnTextColor_Click;
            // 
            // btnHighlight
            // 
            btnHighlight.Icon = MailIcon.Highlight;
            btnHighlight.Location = new Point(421, 6);
            btnHighlight.Name = "btnHighlight";
            btnHighlight.Size = new Size(36, 28);
            btnHighlight.TabIndex = 8;
            toolTips.SetToolTip(btnHighlight, "Markierten Text farbig hervorheben");
            btnHighlight.Click += btnHighlight_Click;
            // 
            // sepFormat2
            // 
            sepFormat2.Location = new Point(459, 5);
            sepFormat2.Name = "sepFormat2";
            sepFormat2.Size = new Size(9, 30);
            sepFormat2.TabIndex = 9;
            sepFormat2.TabStop = false;
            // 
            // btnBullets
            // 
            btnBullets.Icon = MailIcon.BulletList;
            btnBullets.Location = new Point(470, 6);
            btnBullets.Name = "btnBullets";
            btnBullets.Size = new Size(36, 28);
            btnBullets.TabIndex = 10;
            btnBullets.Tag = "insertUnorderedList";
            toolTips.SetToolTip(btnBullets, "Markierte Absätze als Aufzählung formatieren");
            btnBullets.Click += formatCommand_Click;
            // 
            // btnNumbers
            // 
            btnNumbers.Icon = MailIcon.NumberList;
            btnNumbers.Location = new Point(508, 6);
            btnNumbers.Name = "btnNumbers";
            btnNumbers.Size = new Size(36, 28);
            btnNumbers.TabIndex = 11;
            btnNumbers.Tag = "insertOrderedList";
            toolTips.SetToolTip(btnNumbers, "Markierte Absätze als nummerierte Liste formatieren");
            btnNumbers.Click += formatCommand_Click;
            // 
            // btnOutdent
            // 
            btnOutdent.Icon = MailIcon.IndentLess;
            btnOutdent.Location = new Point(546, 6);
            btnOutdent.Name = "btnOutdent";
            btnOutdent.Size = new Size(36, 28);
            btnOutdent.TabIndex = 12;
            btnOutdent.Tag = "outdent";
            toolTips.SetToolTip(btnOutdent, "Einzug verkleinern");
            btnOutdent.Click += formatCommand_Click;
            // 
            // btnIndent
            // 
            btnIndent.Icon = MailIcon.IndentMore;
            btnIndent.Location = new Point(584, 6);
            btnIndent.Name = "btnIndent";
            btnIndent.Size = new Size(36, 28);
            btnIndent.TabIndex = 13;
            btnIndent.Tag = "indent";
            toolTips.SetToolTip(btnIndent, "Einzug vergrößern");
            btnIndent.Click += formatCommand_Click;
            // 
            // sepFormat3
            // 
            sepFormat3.Location = new Point(622, 5);
            sepFormat3.Name = "sepFormat3";
            sepFormat3.Size = new Size(9, 30);
            sepFormat3.TabIndex = 14;
            sepFormat3.TabStop = false;
            // 
            // btnAlignLeft
            // 
            btnAlignLeft.Icon = MailIcon.AlignLeft;
            btnAlignLeft.Location = new Point(633, 6);
            btnAlignLeft.Name = "btnAlignLeft";
            btnAlignLeft.Size = new Size(36, 28);
            btnAlignLeft.TabIndex = 15;
            btnAlignLeft.Tag = "justifyLeft";
            toolTips.SetToolTip(btnAlignLeft, "Absatz linksbündig ausrichten");
            btnAlignLeft.Click += formatCommand_Click;
            // 
            // btnAlignCenter
            // 
            btnAlignCenter.Icon = MailIcon.AlignCenter;
            btnAlignCenter.Location = new Point(671, 6);
            btnAlignCenter.Name = "btnAlignCenter";
            btnAlignCenter.Size = new Size(36, 28);
            btnAlignCenter.TabIndex = 16;
            btnAlignCenter.Tag = "justifyCenter";
            toolTips.SetToolTip(btnAlignCenter, "Absatz zentrieren");
            btnAlignCenter.Click += formatCommand_Click;
            // 
            // btnAlignRight
            // 
            btnAlignRight.Icon = MailIcon.AlignRight;
            btnAlignRight.Location = new Point(709, 6);
            btnAlignRight.Name = "btnAlignRight";
            btnAlignRight.Size = new Size(36, 28);
            btnAlignRight.TabIndex = 17;
            btnAlignRight.Tag = "justifyRight";
            toolTips.SetToolTip(btnAlignRight, "Absatz rechtsbündig ausrichten");
            btnAlignRight.Click += formatCommand_Click;
            // 
            // btnAlignJustify
            // 
            btnAlignJustify.Icon = MailIcon.AlignJustify;
            btnAlignJustify.Location = new Point(747, 6);
            btnAlignJustify.Name = "btnAlignJustify";
            btnAlignJustify.Size = new Size(36, 28);
            btnAlignJustify.TabIndex = 18;
            btnAlignJustify.Tag = "justifyFull";
            toolTips.SetToolTip(btnAlignJustify, "Absatz im Blocksatz ausrichten");
            btnAlignJustify.Click += formatCommand_Click;
            // 
            // sepFormat4
            // 
            sepFormat4.Location = new Point(785, 5);
            sepFormat4.Name = "sepFormat4";
            sepFormat4.Size = new Size(9, 30);
            sepFormat4.TabIndex = 19;
            sepFormat4.TabStop = false;
            // 
            // btnLink
            // 
            btnLink.Icon = MailIcon.Link;
            btnLink.Location = new Point(796, 6);
            btnLink.Name = "btnLink";
            btnLink.Size = new Size(36, 28);
            btnLink.TabIndex = 20;
            toolTips.SetToolTip(btnLink, "Link einfügen (Strg+K)");
            btnLink.Click += btnLink_Click;
            // 
            // btnUnlink
            // 
            btnUnlink.Icon = MailIcon.Unlink;
            btnUnlink.Location = new Point(834, 6);
            btnUnlink.Name = "btnUnlink";
            btnUnlink.Size = new Size(36, 28);
            btnUnlink.TabIndex = 21;
            btnUnlink.Tag = "unlink";
            toolTips.SetToolTip(btnUnlink, "Link entfernen");
            btnUnlink.Click += formatCommand_Click;
            // 
            // btnImage
            // 
            btnImage.Icon = MailIcon.Image;
            btnImage.Location = new Point(872, 6);
            btnImage.Name = "btnImage";
            btnImage.Size = new Size(36, 28);
            btnImage.TabIndex = 22;
            toolTips.SetToolTip(btnImage, "Bild im Text einfügen");
            btnImage.Click += btnImage_Click;
            // 
            // btnHorizontalRule
            // 
            btnHorizontalRule.Icon = MailIcon.HorizontalRule;
            btnHorizontalRule.Location = new Point(910, 6);
            btnHorizontalRule.Name = "btnHorizontalRule";
            btnHorizontalRule.Size = new Size(36, 28);
            btnHorizontalRule.TabIndex = 23;
            btnHorizontalRule.Tag = "insertHorizontalRule";
            toolTips.SetToolTip(btnHorizontalRule, "Trennlinie einfügen");
            btnHorizontalRule.Click += formatCommand_Click;
            // 
            // btnQuote
            // 
            btnQuote.Icon = MailIcon.Quote;
            btnQuote.Location = new Point(948, 6);
            btnQuote.Name = "btnQuote";
            btnQuote.Size = new Size(36, 28);
            btnQuote.TabIndex = 24;
            toolTips.SetToolTip(btnQuote, "Als Zitat formatieren");
            btnQuote.Click += btnQuote_Click;
            // 
            // sepFormat5
            // 
            sepFormat5.Location = new Point(986, 5);
            sepFormat5.Name = "sepFormat5";
            sepFormat5.Size = new Size(9, 30);
            sepFormat5.TabIndex = 25;
            sepFormat5.TabStop = false;
            // 
            // btnFormatPainter
            // 
            btnFormatPainter.Icon = MailIcon.FormatPainter;
            btnFormatPainter.Location = new Point(1111, 6);
            btnFormatPainter.Name = "btnFormatPainter";
            btnFormatPainter.Size = new Size(36, 28);
            btnFormatPainter.TabIndex = 29;
            toolTips.SetToolTip(btnFormatPainter, "Format übertragen (Strg+Umschalt+C / Strg+Umschalt+V)\r\nDoppelklick: auf mehrere Stellen übertragen, Esc beendet");
            btnFormatPainter.Click += formatPainter_Click;
            btnFormatPainter.DoubleClick += formatPainter_DoubleClick;
            // 
            // btnClearFormat
            // 
            btnClearFormat.Icon = MailIcon.ClearFormat;
            btnClearFormat.Location = new Point(997, 6);
            btnClearFormat.Name = "btnClearFormat";
            btnClearFormat.Size = new Size(36, 28);
            btnClearFormat.TabIndex = 26;
            btnClearFormat.Tag = "removeFormat";
            toolTips.SetToolTip(btnClearFormat, "Formatierung des markierten Textes entfernen");
            btnClearFormat.Click += formatCommand_Click;
            // 
            // btnUndo
            // 
            btnUndo.Icon = MailIcon.Undo;
            btnUndo.Location = new Point(1035, 6);
            btnUndo.Name = "btnUndo";
            btnUndo.Size = new Size(36, 28);
            btnUndo.TabIndex = 27;
            btnUndo.Tag = "undo";
            toolTips.SetToolTip(btnUndo, "Rückgängig (Strg+Z)");
            btnUndo.Click += rbnUndo_Click;
            // 
            // btnRedo
            // 
            btnRedo.Icon = MailIcon.Redo;
            btnRedo.Location = new Point(1073, 6);
            btnRedo.Name = "btnRedo";
            btnRedo.Size = new Size(36, 28);
            btnRedo.TabIndex = 28;
            btnRedo.Tag = "redo";
            toolTips.SetToolTip(btnRedo, "Wiederholen (Strg+Y)");
            btnRedo.Click += rbnRedo_Click;
            // 
            // editor
            // 
            editor.Dock = DockStyle.Fill;
            editor.Location = new Point(0, 330);
            editor.Margin = new Padding(0);
            editor.Name = "editor";
            editor.Size = new Size(1120, 456);
            editor.TabIndex = 1;
            editor.ContentChanged += editor_ContentChanged;
            editor.SelectionStateChanged += editor_SelectionStateChanged;
            editor.SendRequested += editor_SendRequested;
            editor.LinkRequested += editor_LinkRequested;
            editor.FileDropped += editor_FileDropped;
            editor.FilesPasted += editor_FilesPasted;
            editor.QuickPartRequested += editor_QuickPartRequested;
            editor.FormatPainterChanged += editor_FormatPainterChanged;
            editor.DefaultFontPicked += editor_DefaultFontPicked;
            editor.SaveQuickPartRequested += editor_SaveQuickPartRequested;
            editor.QuoteSelectionRequested += editor_QuoteSelectionRequested;
            editor.CitationSuggestionsRequested += editor_CitationSuggestionsRequested;
            // 
            // attachments
            // 
            attachments.AutoSize = true;
            attachments.Dock = DockStyle.Fill;
            attachments.Location = new Point(0, 786);
            attachments.Margin = new Padding(0);
            attachments.Name = "attachments";
            attachments.Size = new Size(1120, 0);
            attachments.TabIndex = 4;
            attachments.AttachmentsChanged += attachments_AttachmentsChanged;
            // 
            // pnlStatus
            // 
            pnlStatus.Controls.Add(tlpStatus);
            pnlStatus.Dock = DockStyle.Fill;
            pnlStatus.Location = new Point(0, 830);
            pnlStatus.Margin = new Padding(0);
            pnlStatus.Name = "pnlStatus";
            pnlStatus.Size = new Size(1120, 26);
            pnlStatus.TabIndex = 5;
            // 
            // tlpStatus
            // 
            tlpStatus.ColumnCount = 3;
            tlpStatus.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize, 100F));
            tlpStatus.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute));
            tlpStatus.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute));
            tlpStatus.Dock = DockStyle.Fill;
            tlpStatus.Location = new Point(0, 0);
            tlpStatus.Margin = new Padding(0);
            tlpStatus.Name = "tlpStatus";
            tlpStatus.RowCount = 1;
            tlpStatus.RowStyles.Add(new RowStyle(SizeType.AutoSize, 100F));
            tlpStatus.Size = new Size(1120, 26);
            tlpStatus.TabIndex = 0;
            tlpStatus.Controls.Add(lblStatus, 0, 0);
            tlpStatus.Controls.Add(prgSending, 1, 0);
            tlpStatus.Controls.Add(lblStatusRight, 2, 0);
            // 
            // lblStatus
            // 
            lblStatus.AutoSize = false;
            lblStatus.Dock = DockStyle.Fill;
            lblStatus.Margin = new Padding(10, 0, 6, 0);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(800, 26);
            lblStatus.TabIndex = 0;
            lblStatus.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // prgSending
            // 
            prgSending.Anchor = AnchorStyles.Right;
            prgSending.Margin = new Padding(0, 5, 8, 5);
            prgSending.MarqueeAnimationSpeed = 30;
            prgSending.Name = "prgSending";
            toolTips.SetToolTip(prgSending, "Fortschritt beim Senden");
            prgSending.Size = new Size(140, 12);
            prgSending.Style = ProgressBarStyle.Marquee;
            prgSending.TabIndex = 1;
            prgSending.Visible = false;
            // 
            // lblStatusRight
            // 
            lblStatusRight.Anchor = AnchorStyles.Right;
            lblStatusRight.AutoSize = true;
            lblStatusRight.Margin = new Padding(0, 0, 12, 0);
            lblStatusRight.Name = "lblStatusRight";
            lblStatusRight.TabIndex = 2;
            lblStatusRight.TextAlign = ContentAlignment.MiddleRight;
            // 
            // ctxAttach
            // 
            ctxAttach.Items.AddRange(new ToolStripItem[] { miRecentFiles, miRecentNone, miAttachPlacesSeparator, miAttachFile, miFavoriteFolders, miInsertImage });
            ctxAttach.Name = "ctxAttach";
            ctxAttach.Size = new Size(261, 120);
            ctxAttach.Opening += ctxAttach_Opening;
            // 
            // miAttachFile
            // 
            miAttachFile.Name = "miAttachFile";
            miAttachFile.ToolTipText = "Datei an die Nachricht anhängen";
            miAttachFile.Size = new Size(260, 22);
            miAttachFile.Text = "Datei anhängen...";
            miAttachFile.Click += miAttachFile_Click;
            // 
            // miInsertImage
            // 
            miInsertImage.Name = "miInsertImage";
            miInsertImage.ToolTipText = "Bild im Text einfügen";
            miInsertImage.Size = new Size(260, 22);
            miInsertImage.Text = "Bild im Text einfügen...";
            miInsertImage.Click += miInsertImage_Click;
            // 
            // miAttachPlacesSeparator
            // 
            miAttachPlacesSeparator.Name = "miAttachPlacesSeparator";
            miAttachPlacesSeparator.Size = new Size(257, 6);
            // 
            // miRecentFiles
            // 
            miRecentFiles.Enabled = false;
            miRecentFiles.Name = "miRecentFiles";
            miRecentFiles.ToolTipText = "Zuletzt angehängte Dateien erneut anhängen";
            miRecentFiles.Size = new Size(260, 22);
            miRecentFiles.Text = "Zuletzt verwendete Dateien";
            // 
            // miRecentNone
            // 
            miRecentNone.Enabled = false;
            miRecentNone.Name = "miRecentNone";
            miRecentNone.Size = new Size(260, 22);
            miRecentNone.Text = "(keine)";
            // 
            // miFavoriteFolders
            // 
            miFavoriteFolders.DropDownItems.AddRange(new ToolStripItem[] { miFavoritesSeparator, miFavoriteAdd, miFavoriteRemove });
            miFavoriteFolders.Name = "miFavoriteFolders";
            miFavoriteFolders.ToolTipText = "Datei aus einem Favoriten-Ordner anhängen";
            miFavoriteFolders.Size = new Size(260, 22);
            miFavoriteFolders.Text = "Favoriten";
            miFavoriteFolders.DropDownOpening += miFavoriteFolders_DropDownOpening;
            // 
            // miFavoritesSeparator
            // 
            miFavoritesSeparator.Name = "miFavoritesSeparator";
            miFavoritesSeparator.Size = new Size(177, 6);
            // 
            // miFavoriteAdd
            // 
            miFavoriteAdd.Name = "miFavoriteAdd";
            miFavoriteAdd.ToolTipText = "Ordner zu den Favoriten hinzufügen";
            miFavoriteAdd.Size = new Size(180, 22);
            miFavoriteAdd.Text = "Ordner hinzufügen...";
            miFavoriteAdd.Click += miFavoriteAdd_Click;
            // 
            // miFavoriteRemove
            // 
            miFavoriteRemove.DropDownItems.AddRange(new ToolStripItem[] { miFavoriteRemoveNone });
            miFavoriteRemove.Name = "miFavoriteRemove";
            miFavoriteRemove.ToolTipText = "Ordner aus den Favoriten entfernen";
            miFavoriteRemove.Size = new Size(180, 22);
            miFavoriteRemove.Text = "Ordner entfernen";
            // 
            // miFavoriteRemoveNone
            // 
            miFavoriteRemoveNone.Enabled = false;
            miFavoriteRemoveNone.Name = "miFavoriteRemoveNone";
            miFavoriteRemoveNone.Size = new Size(180, 22);
            miFavoriteRemoveNone.Text = "(keine)";
            // 
            // ctxTemplate
            // 
            ctxTemplate.Items.AddRange(new ToolStripItem[] { miTemplatePlaceholder, miManageTemplatesSeparator, miManageTemplates });
            ctxTemplate.Name = "ctxTemplate";
            ctxTemplate.Size = new Size(261, 54);
            ctxTemplate.Opening += ctxTemplate_Opening;
            // 
            // miTemplatePlaceholder
            // 
            miTemplatePlaceholder.Enabled = false;
            miTemplatePlaceholder.Name = "miTemplatePlaceholder";
            miTemplatePlaceholder.Size = new Size(260, 22);
            miTemplatePlaceholder.Text = "...";
            // 
            // miManageTemplatesSeparator
            // 
            miManageTemplatesSeparator.Name = "miManageTemplatesSeparator";
            miManageTemplatesSeparator.Size = new Size(257, 6);
            // 
            // miManageTemplates
            // 
            miManageTemplates.Name = "miManageTemplates";
            miManageTemplates.ToolTipText = "Vorlagen anlegen, bearbeiten und löschen";
            miManageTemplates.Size = new Size(260, 22);
            miManageTemplates.Text = "Vorlagen verwalten...";
            miManageTemplates.Click += miManageTemplates_Click;
            // 
            // ctxSignature
            // 
            ctxSignature.Items.AddRange(new ToolStripItem[] { miSignaturePlaceholder, miManageSignaturesSeparator, miManageSignatures });
            ctxSignature.Name = "ctxSignature";
            ctxSignature.Size = new Size(261, 54);
            ctxSignature.Opening += ctxSignature_Opening;
            // 
            // miSignaturePlaceholder
            // 
            miSignaturePlaceholder.Enabled = false;
            miSignaturePlaceholder.Name = "miSignaturePlaceholder";
            miSignaturePlaceholder.Size = new Size(260, 22);
            miSignaturePlaceholder.Text = "...";
            // 
            // miManageSignaturesSeparator
            // 
            miManageSignaturesSeparator.Name = "miManageSignaturesSeparator";
            miManageSignaturesSeparator.Size = new Size(257, 6);
            // 
            // miManageSignatures
            // 
            miManageSignatures.Name = "miManageSignatures";
            miManageSignatures.ToolTipText = "Signaturen anlegen, bearbeiten und löschen";
            miManageSignatures.Size = new Size(260, 22);
            miManageSignatures.Text = "Signaturen verwalten...";
            miManageSignatures.Click += miManageSignatures_Click;
            // 
            // ctxPriority
            // 
            ctxPriority.Items.AddRange(new ToolStripItem[] { miPriorityHigh, miPriorityNormal, miPriorityLow });
            ctxPriority.Name = "ctxPriority";
            ctxPriority.Size = new Size(261, 70);
            // 
            // miPriorityHigh
            // 
            miPriorityHigh.Name = "miPriorityHigh";
            miPriorityHigh.ToolTipText = "Nachricht als sehr wichtig kennzeichnen";
            miPriorityHigh.Size = new Size(260, 22);
            miPriorityHigh.Text = "Hoch";
            miPriorityHigh.Click += miPriorityHigh_Click;
            // 
            // miPriorityNormal
            // 
            miPriorityNormal.Checked = true;
            miPriorityNormal.CheckState = CheckState.Checked;
            miPriorityNormal.Name = "miPriorityNormal";
            miPriorityNormal.ToolTipText = "Nachricht mit normaler Wichtigkeit senden";
            miPriorityNormal.Size = new Size(260, 22);
            miPriorityNormal.Text = "Normal";
            miPriorityNormal.Click += miPriorityNormal_Click;
            // 
            // miPriorityLow
            // 
            miPriorityLow.Name = "miPriorityLow";
            miPriorityLow.ToolTipText = "Nachricht als wenig wichtig kennzeichnen";
            miPriorityLow.Size = new Size(260, 22);
            miPriorityLow.Text = "Niedrig";
            miPriorityLow.Click += miPriorityLow_Click;
            // 
            // ctxOptions
            // 
            ctxOptions.Items.AddRange(new ToolStripItem[] { miReadReceipt, miDeliveryReceipt, miOptionsSeparator1, miReplyTo, miOptionsSeparator2, miShowCc, miShowBcc, miOptionsSeparator3, miSaveDefaultFrom });
            ctxOptions.Name = "ctxOptions";
            ctxOptions.Size = new Size(261, 154);
            ctxOptions.Opening += ctxOptions_Opening;
            // 
            // miReadReceipt
            // 
            miReadReceipt.Name = "miReadReceipt";
            miReadReceipt.ToolTipText = "Lesebestätigung vom Empfänger anfordern";
            miReadReceipt.Size = new Size(260, 22);
            miReadReceipt.Text = "Lesebestätigung anfordern";
            miReadReceipt.Click += miReadReceipt_Click;
            // 
            // miDeliveryReceipt
            // 
            miDeliveryReceipt.Name = "miDeliveryReceipt";
            miDeliveryReceipt.ToolTipText = "Zustellbestätigung vom Mailserver anfordern";
            miDeliveryReceipt.Size = new Size(260, 22);
            miDeliveryReceipt.Text = "Übermittlungsbestätigung anfordern";
            miDeliveryReceipt.Click += miDeliveryReceipt_Click;
            // 
            // miOptionsSeparator1
            // 
            miOptionsSeparator1.Name = "miOptionsSeparator1";
            miOptionsSeparator1.Size = new Size(257, 6);
            // 
            // miReplyTo
            // 
            miReplyTo.Name = "miReplyTo";
            miReplyTo.ToolTipText = "Abweichende Antwortadresse festlegen";
            miReplyTo.Size = new Size(260, 22);
            miReplyTo.Text = "Antwortadresse festlegen...";
            miReplyTo.Click += miReplyTo_Click;
            // 
            // miOptionsSeparator2
            // 
            miOptionsSeparator2.Name = "miOptionsSeparator2";
            miOptionsSeparator2.Size = new Size(257, 6);
            // 
            // miShowCc
            // 
            miShowCc.Name = "miShowCc";
            miShowCc.ToolTipText = "Feld „Cc“ ein- oder ausblenden";
            miShowCc.Size = new Size(260, 22);
            miShowCc.Text = "Cc-Feld anzeigen";
        }
    }
}
