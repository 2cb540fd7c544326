/*
 * Sets up the mail compose form's ribbon groups and buttons, including their icons, layout, German
 * captions, tooltips and click handlers.
 */
using WelnoTix.MailClient.Winform;
using WelnoTix.Localization.WinForms;
using WelnoTix.WinForm.Controls;
using Microsoft.Web.WebView2.WinForms;
using MimeKit;
using System;
using System.Drawing;
using System.Text.Json;
using System.Windows.Forms;

namespace WelnoTix.MailClient
{
    public partial class NewMailForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Buttons repeated on several tabs, such as importance and dictation, share one click
        /// handler.
        /// </summary>
        private void InitializeComponentPart2()
        {
            // grpTags
            this.grpTags.Name = "grpTags";
            this.grpTags.Size = new Size(190, 95);
            this.grpTags.Tab = "Nachricht";
            this.grpTags.TabIndex = 4;
            // 
            // rbnHighImportance
            // 
            this.rbnHighImportance.Icon = MailIcon.Important;
            this.rbnHighImportance.IconColor = Color.FromArgb(196, 43, 28);
            this.rbnHighImportance.Location = new Point(4, 3);
            this.rbnHighImportance.Name = "rbnHighImportance";
            this.toolTips.SetToolTip(this.rbnHighImportance, "Nachricht als sehr wichtig kennzeichnen");
            this.rbnHighImportance.Size = new Size(160, 22);
            this.rbnHighImportance.TabIndex = 0;
            this.rbnHighImportance.TabStop = false;
            this.rbnHighImportance.Text = "Wichtigkeit: hoch";
            this.rbnHighImportance.Click += new EventHandler(this.rbnHighImportance_Click);
            // 
            // rbnLowImportance
            // 
            this.rbnLowImportance.Icon = MailIcon.LowImportance;
            this.rbnLowImportance.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnLowImportance.Location = new Point(4, 27);
            this.rbnLowImportance.Name = "rbnLowImportance";
            this.toolTips.SetToolTip(this.rbnLowImportance, "Nachricht als wenig wichtig kennzeichnen");
            this.rbnLowImportance.Size = new Size(181, 22);
            this.rbnLowImportance.TabIndex = 1;
            this.rbnLowImportance.TabStop = false;
            this.rbnLowImportance.Text = "Wichtigkeit: niedrig";
            this.rbnLowImportance.Click += new EventHandler(this.rbnLowImportance_Click);
            // 
            // grpOptions
            // 
            this.grpOptions.Controls.Add(this.rbnShowCc);
            this.grpOptions.Controls.Add(this.rbnShowBcc);
            this.grpOptions.Controls.Add(this.rbnReplyTo);
            this.grpOptions.Controls.Add(this.rbnReadReceipt);
            this.grpOptions.Controls.Add(this.rbnDeliveryReceipt);
            this.grpOptions.Controls.Add(this.rbnSaveDefaultFrom);
            this.grpOptions.Icon = MailIcon.Settings;
            this.grpOptions.Location = new Point(1040, 0);
            this.grpOptions.Name = "grpOptions";
            this.grpOptions.Size = new Size(324, 95);
            this.grpOptions.Tab = "Optionen";
            this.grpOptions.TabIndex = 5;
            this.grpOptions.Caption = "Optionen";
            // 
            // grpOptImportance
            // 
            this.grpOptImportance.Controls.Add(this.rbnOptHighImportance);
            this.grpOptImportance.Controls.Add(this.rbnOptLowImportance);
            this.grpOptImportance.Icon = MailIcon.Important;
            this.grpOptImportance.Location = new Point(1364, 0);
            this.grpOptImportance.Name = "grpOptImportance";
            this.grpOptImportance.Size = new Size(190, 95);
            this.grpOptImportance.Tab = "Optionen";
            this.grpOptImportance.TabIndex = 6;
            this.grpOptImportance.Caption = "Wichtigkeit";
            // 
            // rbnOptHighImportance
            // 
            this.rbnOptHighImportance.Icon = MailIcon.Important;
            this.rbnOptHighImportance.IconColor = Color.FromArgb(196, 43, 28);
            this.rbnOptHighImportance.Location = new Point(4, 3);
            this.rbnOptHighImportance.Name = "rbnOptHighImportance";
            this.toolTips.SetToolTip(this.rbnOptHighImportance, "Nachricht als sehr wichtig kennzeichnen");
            this.rbnOptHighImportance.Size = new Size(160, 22);
            this.rbnOptHighImportance.TabIndex = 0;
            this.rbnOptHighImportance.TabStop = false;
            this.rbnOptHighImportance.Text = "Wichtigkeit: hoch";
            this.rbnOptHighImportance.Click += new EventHandler(this.rbnHighImportance_Click);
            // 
            // rbnOptLowImportance
            // 
            this.rbnOptLowImportance.Icon = MailIcon.LowImportance;
            this.rbnOptLowImportance.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnOptLowImportance.Location = new Point(4, 27);
            this.rbnOptLowImportance.Name = "rbnOptLowImportance";
            this.toolTips.SetToolTip(this.rbnOptLowImportance, "Nachricht als wenig wichtig kennzeichnen");
            this.rbnOptLowImportance.Size = new Size(181, 22);
            this.rbnOptLowImportance.TabIndex = 1;
            this.rbnOptLowImportance.TabStop = false;
            this.rbnOptLowImportance.Text = "Wichtigkeit: niedrig";
            this.rbnOptLowImportance.Click += new EventHandler(this.rbnLowImportance_Click);
            // 
            // rbnShowCc
            // 
            this.rbnShowCc.Icon = MailIcon.Person;
            this.rbnShowCc.Location = new Point(4, 3);
            this.rbnShowCc.Name = "rbnShowCc";
            this.rbnShowCc.Size = new Size(55, 22);
            this.rbnShowCc.TabIndex = 0;
            this.rbnShowCc.TabStop = false;
            this.rbnShowCc.Text = "Cc";
            this.toolTips.SetToolTip(this.rbnShowCc, "Feld \"Cc\" ein- oder ausblenden");
            this.rbnShowCc.Click += new EventHandler(this.miShowCc_Click);
            // 
            // rbnShowBcc
            // 
            this.rbnShowBcc.Icon = MailIcon.Person;
            this.rbnShowBcc.Location = new Point(4, 27);
            this.rbnShowBcc.Name = "rbnShowBcc";
            this.rbnShowBcc.Size = new Size(62, 22);
            this.rbnShowBcc.TabIndex = 1;
            this.rbnShowBcc.TabStop = false;
            this.rbnShowBcc.Text = "Bcc";
            this.toolTips.SetToolTip(this.rbnShowBcc, "Feld \"Bcc\" ein- oder ausblenden");
            this.rbnShowBcc.Click += new EventHandler(this.miShowBcc_Click);
            // 
            // rbnReplyTo
            // 
            this.rbnReplyTo.Icon = MailIcon.Reply;
            this.rbnReplyTo.Location = new Point(4, 51);
            this.rbnReplyTo.Name = "rbnReplyTo";
            this.rbnReplyTo.Size = new Size(132, 22);
            this.rbnReplyTo.TabIndex = 2;
            this.rbnReplyTo.TabStop = false;
            this.rbnReplyTo.Text = "Antwort an...";
            this.toolTips.SetToolTip(this.rbnReplyTo, "Abweichende Antwortadresse festlegen");
            this.rbnReplyTo.Click += new EventHandler(this.miReplyTo_Click);
            // 
            // rbnReadReceipt
            // 
            this.rbnReadReceipt.Icon = MailIcon.ReadReceipt;
            this.rbnReadReceipt.Location = new Point(138, 3);
            this.rbnReadReceipt.Name = "rbnReadReceipt";
            this.toolTips.SetToolTip(this.rbnReadReceipt, "Lesebestätigung vom Empfänger anfordern");
            this.rbnReadReceipt.Size = new Size(146, 22);
            this.rbnReadReceipt.TabIndex = 3;
            this.rbnReadReceipt.TabStop = false;
            this.rbnReadReceipt.Text = "Lesebestätigung";
            this.rbnReadReceipt.Click += new EventHandler(this.miReadReceipt_Click);
            // 
            // rbnDeliveryReceipt
            // 
            this.rbnDeliveryReceipt.Icon = MailIcon.DeliveryReceipt;
            this.rbnDeliveryReceipt.Location = new Point(138, 27);
            this.rbnDeliveryReceipt.Name = "rbnDeliveryReceipt";
            this.toolTips.SetToolTip(this.rbnDeliveryReceipt, "Zustellbestätigung vom Mailserver anfordern");
            this.rbnDeliveryReceipt.Size = new Size(167, 22);
            this.rbnDeliveryReceipt.TabIndex = 4;
            this.rbnDeliveryReceipt.TabStop = false;
            this.rbnDeliveryReceipt.Text = "Zustellbestätigung";
            this.rbnDeliveryReceipt.Click += new EventHandler(this.miDeliveryReceipt_Click);
            // 
            // rbnSaveDefaultFrom
            // 
            this.rbnSaveDefaultFrom.Icon = MailIcon.Save;
            this.rbnSaveDefaultFrom.Location = new Point(138, 51);
            this.rbnSaveDefaultFrom.Name = "rbnSaveDefaultFrom";
            this.rbnSaveDefaultFrom.Size = new Size(181, 22);
            this.rbnSaveDefaultFrom.TabIndex = 5;
            this.rbnSaveDefaultFrom.TabStop = false;
            this.rbnSaveDefaultFrom.Text = "Als Standardabsender";
            this.toolTips.SetToolTip(this.rbnSaveDefaultFrom, "Aktuellen Absender als Standard speichern");
            this.rbnSaveDefaultFrom.Click += new EventHandler(this.miSaveDefaultFrom_Click);
            // 
            // grpFormat
            // 
            this.grpFormat.Controls.Add(this.rbnHtml);
            this.grpFormat.Controls.Add(this.rbnPlainText);
            this.grpFormat.Controls.Add(this.rbnHtmlSource);
            this.grpFormat.Controls.Add(this.rbnDefaultFont);
            this.grpFormat.Icon = MailIcon.Code;
            this.grpFormat.Location = new Point(1364, 0);
            this.grpFormat.Name = "grpFormat";
            this.grpFormat.Size = new Size(338, 95);
            this.grpFormat.Tab = "Text formatieren";
            this.grpFormat.TabIndex = 6;
            this.grpFormat.Caption = "Format";
            // 
            // rbnHtml
            // 
            this.rbnHtml.Icon = MailIcon.RichText;
            this.rbnHtml.Location = new Point(4, 3);
            this.rbnHtml.Name = "rbnHtml";
            this.toolTips.SetToolTip(this.rbnHtml, "Nachricht mit Formatierungen (HTML) schreiben");
            this.rbnHtml.Size = new Size(69, 22);
            this.rbnHtml.TabIndex = 0;
            this.rbnHtml.TabStop = false;
            this.rbnHtml.Text = "HTML";
            this.rbnHtml.Click += new EventHandler(this.miHtml_Click);
            // 
            // rbnPlainText
            // 
            this.rbnPlainText.Icon = MailIcon.PlainText;
            this.rbnPlainText.Location = new Point(4, 27);
            this.rbnPlainText.Name = "rbnPlainText";
            this.toolTips.SetToolTip(this.rbnPlainText, "Nachricht als reinen Text ohne Formatierungen schreiben");
            this.rbnPlainText.Size = new Size(97, 22);
            this.rbnPlainText.TabIndex = 1;
            this.rbnPlainText.TabStop = false;
            this.rbnPlainText.Text = "Nur Text";
            this.rbnPlainText.Click += new EventHandler(this.miPlainText_Click);
            // 
            // rbnHtmlSource
            // 
            this.rbnHtmlSource.Icon = MailIcon.Code;
            this.rbnHtmlSource.Location = new Point(4, 51);
            this.rbnHtmlSource.Name = "rbnHtmlSource";
            this.toolTips.SetToolTip(this.rbnHtmlSource, "HTML-Quelltext der Nachricht bearbeiten");
            this.rbnHtmlSource.Size = new Size(160, 22);
            this.rbnHtmlSource.TabIndex = 2;
            this.rbnHtmlSource.TabStop = false;
            this.rbnHtmlSource.Text = "HTML-Quelltext...";
            this.rbnHtmlSource.Click += new EventHandler(this.miEditHtmlSource_Click);
            // 
            // rbnDefaultFont
            // 
            this.rbnDefaultFont.Icon = MailIcon.Settings;
            this.rbnDefaultFont.Location = new Point(166, 3);
            this.rbnDefaultFont.Name = "rbnDefaultFont";
            this.rbnDefaultFont.Size = new Size(167, 22);
            this.rbnDefaultFont.TabIndex = 3;
            this.rbnDefaultFont.TabStop = false;
            this.rbnDefaultFont.Text = "Standardschrift...";
            this.toolTips.SetToolTip(this.rbnDefaultFont, "Schrift und Größe für neue Nachrichten festlegen");
            this.rbnDefaultFont.Click += new EventHandler(this.miDefaultFont_Click);
            // 
            // grpBasicText
            // 
            this.grpBasicText.Controls.Add(this.rbnBold);
            this.grpBasicText.Controls.Add(this.rbnItalic);
            this.grpBasicText.Controls.Add(this.rbnUnderline);
            this.grpBasicText.Controls.Add(this.rbnBullets);
            this.grpBasicText.Controls.Add(this.rbnNumbers);
            this.grpBasicText.Controls.Add(this.rbnClearFormat);
            this.grpBasicText.Controls.Add(this.rbnTextColor);
            this.grpBasicText.Controls.Add(this.rbnHighlight);
            this.grpBasicText.Controls.Add(this.rbnStrike);
            this.grpBasicText.Icon = MailIcon.Bold;
            this.grpBasicText.Location = new Point(4, 28);
            this.grpBasicText.Name = "grpBasicText";
            this.grpBasicText.Size = new Size(120, 95);
            this.grpBasicText.Tab = "Nachricht";
            this.grpBasicText.TabIndex = 8;
            this.grpBasicText.Caption = "Text";
            // 
            // rbnBold
            // 
            this.rbnBold.Icon = MailIcon.Bold;
            this.rbnBold.Location = new Point(4, 3);
            this.rbnBold.Name = "rbnBold";
            this.rbnBold.Size = new Size(28, 22);
            this.rbnBold.TabIndex = 0;
            this.rbnBold.TabStop = false;
            this.rbnBold.Tag = "bold";
            this.toolTips.SetToolTip(this.rbnBold, "Fett (Strg+B)");
            this.rbnBold.Click += new EventHandler(this.formatCommand_Click);
            // 
            // rbnItalic
            // 
            this.rbnItalic.Icon = MailIcon.Italic;
            this.rbnItalic.Location = new Point(4, 3);
            this.rbnItalic.Name = "rbnItalic";
            this.rbnItalic.Size = new Size(28, 22);
            this.rbnItalic.TabIndex = 0;
            this.rbnItalic.TabStop = false;
            this.rbnItalic.Tag = "italic";
            this.toolTips.SetToolTip(this.rbnItalic, "Kursiv (Strg+I)");
            this.rbnItalic.Click += new EventHandler(this.formatCommand_Click);
            // 
            // rbnUnderline
            // 
            this.rbnUnderline.Icon = MailIcon.Underline;
            this.rbnUnderline.Location = new Point(4, 3);
            this.rbnUnderline.Name = "rbnUnderline";
            this.rbnUnderline.Size = new Size(28, 22);
            this.rbnUnderline.TabIndex = 0;
            this.rbnUnderline.TabStop = false;
            this.rbnUnderline.Tag = "underline";
            this.toolTips.SetToolTip(this.rbnUnderline, "Unterstrichen (Strg+U)");
            this.rbnUnderline.Click += new EventHandler(this.formatCommand_Click);
            // 
            // rbnBullets
            // 
            this.rbnBullets.Icon = MailIcon.BulletList;
            this.rbnBullets.Location = new Point(4, 3);
            this.rbnBullets.Name = "rbnBullets";
            this.rbnBullets.Size = new Size(28, 22);
            this.rbnBullets.TabIndex = 0;
            this.rbnBullets.TabStop = false;
            this.rbnBullets.Tag = "insertUnorderedList";
            this.toolTips.SetToolTip(this.rbnBullets, "Markierte Absätze als Aufzählung formatieren");
            this.rbnBullets.Click += new EventHandler(this.formatCommand_Click);
            // 
            // rbnNumbers
            // 
            this.rbnNumbers.Icon = MailIcon.NumberList;
            this.rbnNumbers.Location = new Point(4, 3);
            this.rbnNumbers.Name = "rbnNumbers";
            this.rbnNumbers.Size = new Size(28, 22);
            this.rbnNumbers.TabIndex = 0;
            this.rbnNumbers.TabStop = false;
            this.rbnNumbers.Tag = "insertOrderedList";
            this.toolTips.SetToolTip(this.rbnNumbers, "Markierte Absätze als nummerierte Liste formatieren");
            this.rbnNumbers.Click += new EventHandler(this.formatCommand_Click);
            // 
            // rbnClearFormat
            // 
            this.rbnClearFormat.Icon = MailIcon.ClearFormat;
            this.rbnClearFormat.Location = new Point(4, 3);
            this.rbnClearFormat.Name = "rbnClearFormat";
            this.rbnClearFormat.Size = new Size(28, 22);
            this.rbnClearFormat.TabIndex = 0;
            this.rbnClearFormat.TabStop = false;
            this.rbnClearFormat.Tag = "removeFormat";
            this.toolTips.SetToolTip(this.rbnClearFormat, "Formatierung des markierten Textes entfernen");
            this.rbnClearFormat.Click += new EventHandler(this.formatCommand_Click);
            // 
            // rbnTextColor
            // 
            this.rbnTextColor.Icon = MailIcon.TextColor;
            this.rbnTextColor.IconColor = Color.FromArgb(196, 43, 28);
            this.rbnTextColor.Location = new Point(4, 3);
            this.rbnTextColor.Name = "rbnTextColor";
            this.rbnTextColor.Size = new Size(28, 22);
            this.rbnTextColor.TabIndex = 0;
            this.rbnTextColor.TabStop = false;
            this.toolTips.SetToolTip(this.rbnTextColor, "Farbe des markierten Textes wählen");
            this.rbnTextColor.Click += new EventHandler(this.btnTextColor_Click);
            // 
            // rbnHighlight
            // 
            this.rbnHighlight.Icon = MailIcon.Highlight;
            this.rbnHighlight.IconColor = Color.FromArgb(214, 160, 0);
            this.rbnHighlight.Location = new Point(4, 3);
            this.rbnHighlight.Name = "rbnHighlight";
            this.rbnHighlight.Size = new Size(28, 22);
            this.rbnHighlight.TabIndex = 0;
            this.rbnHighlight.TabStop = false;
            this.toolTips.SetToolTip(this.rbnHighlight, "Markierten Text farbig hervorheben");
            this.rbnHighlight.Click += new EventHandler(this.btnHighlight_Click);
            // 
            // rbnStrike
            // 
            this.rbnStrike.Icon = MailIcon.Strikethrough;
            this.rbnStrike.Location = new Point(4, 3);
            this.rbnStrike.Name = "rbnStrike";
            this.rbnStrike.Size = new Size(28, 22);
            this.rbnStrike.TabIndex = 0;
            this.rbnStrike.TabStop = false;
            this.rbnStrike.Tag = "strikeThrough";
            this.toolTips.SetToolTip(this.rbnStrike, "Markierten Text durchstreichen");
            this.rbnStrike.Click += new EventHandler(this.formatCommand_Click);
            // 
            // grpMsgInclude
            // 
            this.grpMsgInclude.Controls.Add(this.rbnMsgAttach);
            this.grpMsgInclude.Controls.Add(this.rbnMsgLink);
            this.grpMsgInclude.Controls.Add(this.rbnMsgSignature);
            this.grpMsgInclude.Icon = MailIcon.Attach;
            this.grpMsgInclude.Location = new Point(4, 28);
            this.grpMsgInclude.Name = "grpMsgInclude";
            this.grpMsgInclude.Size = new Size(120, 95);
            this.grpMsgInclude.Tab = "Nachricht";
            this.grpMsgInclude.TabIndex = 9;
            this.grpMsgInclude.Caption = "Einschließen";
            // 
            // rbnMsgAttach
            // 
            this.rbnMsgAttach.DropDownMenu = this.ctxAttach;
            this.rbnMsgAttach.Icon = MailIcon.Attach;
            this.rbnMsgAttach.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnMsgAttach.Large = true;
            this.rbnMsgAttach.Location = new Point(4, 3);
            this.rbnMsgAttach.Name = "rbnMsgAttach";
            this.rbnMsgAttach.Size = new Size(70, 74);
            this.rbnMsgAttach.TabIndex = 0;
            this.rbnMsgAttach.TabStop = false;
            this.rbnMsgAttach.Text = "Datei anfügen";
            this.toolTips.SetToolTip(this.rbnMsgAttach, "Datei an die Nachricht anhängen");
            this.rbnMsgAttach.Click += new EventHandler(this.btnAttach_Click);
            // 
            // rbnMsgLink
            // 
            this.rbnMsgLink.Icon = MailIcon.Link;
            this.rbnMsgLink.Location = new Point(4, 3);
            this.rbnMsgLink.Name = "rbnMsgLink";
            this.rbnMsgLink.Size = new Size(120, 22);
            this.rbnMsgLink.TabIndex = 0;
            this.rbnMsgLink.TabStop = false;
            this.rbnMsgLink.Text = "Link";
            this.toolTips.SetToolTip(this.rbnMsgLink, "Link einfügen (Strg+K)");
            this.rbnMsgLink.Click += new EventHandler(this.btnLink_Click);
            // 
            // rbnMsgSignature
            // 
            this.rbnMsgSignature.DropDownMenu = this.ctxSignature;
            this.rbnMsgSignature.Icon = MailIcon.Signature;
            this.rbnMsgSignature.Location = new Point(4, 3);
            this.rbnMsgSignature.Name = "rbnMsgSignature";
            this.toolTips.SetToolTip(this.rbnMsgSignature, "Signatur einfügen oder Signaturen verwalten");
            this.rbnMsgSignature.Size = new Size(120, 22);
            this.rbnMsgSignature.TabIndex = 0;
            this.rbnMsgSignature.TabStop = false;
            this.rbnMsgSignature.Text = "Signatur";
            // 
            // grpVoice
            // 
            this.grpVoice.Controls.Add(this.rbnDictate);
            this.grpVoice.Icon = MailIcon.Microphone;
            this.grpVoice.Location = new Point(4, 28);
            this.grpVoice.Name = "grpVoice";
            this.grpVoice.Size = new Size(120, 95);
            this.grpVoice.Tab = "Nachricht";
            this.grpVoice.TabIndex = 10;
            this.grpVoice.Caption = "Sprache";
            // 
            // rbnDictate
            // 
            this.rbnDictate.Icon = MailIcon.Microphone;
            this.rbnDictate.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnDictate.Large = true;
            this.rbnDictate.Location = new Point(4, 3);
            this.rbnDictate.Name = "rbnDictate";
            this.rbnDictate.Size = new Size(70, 74);
            this.rbnDictate.TabIndex = 0;
            this.rbnDictate.TabStop = false;
            this.rbnDictate.Text = "Diktieren";
            this.toolTips.SetToolTip(this.rbnDictate, "Windows-Spracheingabe starten (Win+H) und in den Nachrichtentext diktieren");
            this.rbnDictate.Click += new EventHandler(this.rbnDictate_Click);
            // 
            // grpMsgTemplates
            // 
            this.grpMsgTemplates.Controls.Add(this.rbnMsgTemplates);
            this.grpMsgTemplates.Icon = MailIcon.Template;
            this.grpMsgTemplates.Location = new Point(4, 28);
            this.grpMsgTemplates.Name = "grpMsgTemplates";
            this.grpMsgTemplates.Size = new Size(120, 95);
            this.grpMsgTemplates.Tab = "Nachricht";
            this.grpMsgTemplates.TabIndex = 11;
            this.grpMsgTemplates.Caption = "Vorlagen";
            // 
            // rbnMsgTemplates
            // 
            this.rbnMsgTemplates.DropDownMenu = this.ctxTemplate;
            this.rbnMsgTemplates.Icon = MailIcon.Template;
            this.rbnMsgTemplates.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnMsgTemplates.Large = true;
            this.rbnMsgTemplates.Location = new Point(4, 3);
            this.rbnMsgTemplates.Name = "rbnMsgTemplates";
            this.rbnMsgTemplates.Size = new Size(70, 74);
            this.rbnMsgTemplates.TabIndex = 0;
            this.rbnMsgTemplates.TabStop = false;
            this.rbnMsgTemplates.Text = "Vorlagen anzeigen";
            this.toolTips.SetToolTip(this.rbnMsgTemplates, "Vorlage laden (Betreff, Text, Anhänge)");
            // 
            // grpTables
            // 
            this.grpTables.Controls.Add(this.rbnTable);
            this.grpTables.Icon = MailIcon.Table;
            this.grpTables.Location = new Point(4, 28);
            this.grpTables.Name = "grpTables";
            this.grpTables.Size = new Size(120, 95);
            this.grpTables.Tab = "Einfügen";
            this.grpTables.TabIndex = 12;
            this.grpTables.Caption = "Tabellen";
            // 
            // rbnTable
            // 
            this.rbnTable.DropDownMenu = this.ctxTable;
            this.rbnTable.Icon = MailIcon.Table;
            this.rbnTable.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnTable.Large = true;
            this.rbnTable.Location = new Point(4, 3);
            this.rbnTable.Name = "rbnTable";
            this.rbnTable.Size = new Size(70, 74);
            this.rbnTable.TabIndex = 0;
            this.rbnTable.TabStop = false;
            this.rbnTable.Text = "Tabelle";
            this.toolTips.SetToolTip(this.rbnTable, "Tabelle einfügen");
            // 
            // grpIllustrations
            // 
            this.grpIllustrations.Controls.Add(this.rbnImage);
            this.grpIllustrations.Controls.Add(this.rbnShapes);
            this.grpIllustrations.Controls.Add(this.rbnPictograms);
            this.grpIllustrations.Controls.Add(this.rbnScreenshot);
            this.grpIllustrations.Controls.Add(this.rbnChart);
            this.grpIllustrations.Controls.Add(this.rbnSmartArt);
            this.grpIllustrations.Icon = MailIcon.Image;
            this.grpIllustrations.Location = new Point(4, 28);
            this.grpIllustrations.Name = "grpIllustrations";
            this.grpIllustrations.Size = new Size(120, 95);
            this.grpIllustrations.Tab = "Einfügen";
            this.grpIllustrations.TabIndex = 13;
            this.grpIllustrations.Caption = "Illustrationen";
            // 
            // grpLinks
            // 
            this.grpLinks.Controls.Add(this.rbnLink);
            this.grpLinks.Controls.Add(this.rbnBookmark);
            this.grpLinks.Icon = MailIcon.Link;
            this.grpLinks.Location = new Point(4, 28);
            this.grpLinks.Name = "grpLinks";
            this.grpLinks.Size = new Size(120, 95);
            this.grpLinks.Tab = "Einfügen";
            this.grpLinks.TabIndex = 14;
            this.grpLinks.Caption = "Links";
            // 
            // grpMeeting
            // 
            this.grpMeeting.Controls.Add(this.rbnMeetingSuggestions);
            this.grpMeeting.Icon = MailIcon.Calendar;
            this.grpMeeting.Location = new Point(4, 28);
            this.grpMeeting.Name = "grpMeeting";
            this.grpMeeting.Size = new Size(120, 95);
            this.grpMeeting.Tab = "Einfügen";
            this.grpMeeting.TabIndex = 22;
            this.grpMeeting.Caption = "Termine";
            this.grpMeeting.Visible = false;
            // 
            // rbnMeetingSuggestions
            // 
            this.rbnMeetingSuggestions.Icon = MailIcon.Calendar;
            this.rbnMeetingSuggestions.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnMeetingSuggestions.Large = true;
            this.rbnMeetingSuggestions.Location = new Point(4, 3);
            this.rbnMeetingSuggestions.Name = "rbnMeetingSuggestions";
            this.rbnMeetingSuggestions.Size = new Size(90, 74);
            this.rbnMeetingSuggestions.TabIndex = 0;
            this.rbnMeetingSuggestions.TabStop = false;
            this.rbnMeetingSuggestions.Text = "Terminvorschläge";
            this.toolTips.SetToolTip(this.rbnMeetingSuggestions, "Freie Zeiten aus Ihren Kalendern als Terminvorschläge einfügen");
            this.rbnMeetingSuggestions.Click += new EventHandler(this.rbnMeetingSuggestions_Click);
            // 
            // grpInsertText
            // 
            this.grpInsertText.Controls.Add(this.rbnTextBox);
            this.grpInsertText.Controls.Add(this.rbnWordArt);
            this.grpInsertText.Controls.Add(this.rbnDropCap);
            this.grpInsertText.Controls.Add(this.rbnDateTime);
            this.grpInsertText.Controls.Add(this.rbnTextFromFile);
            this.grpInsertText.Icon = MailIcon.TextBox;
            this.grpInsertText.Location = new Point(4, 28);
            this.grpInsertText.Name = "grpInsertText";
            this.grpInsertText.Size = new Size(120, 95);
            this.grpInsertText.Tab = "Einfügen";
            this.grpInsertText.TabIndex = 15;
            this.grpInsertText.Caption = "Text";
            // 
            // rbnDateTime
            // 
            this.rbnDateTime.DropDownMenu = this.ctxDateTime;
            this.rbnDateTime.Icon = MailIcon.DateTime;
            this.rbnDateTime.Location = new Point(4, 3);
            this.rbnDateTime.Name = "rbnDateTime";
            this.rbnDateTime.Size = new Size(120, 22);
            this.rbnDateTime.TabIndex = 0;
            this.rbnDateTime.TabStop = false;
            this.rbnDateTime.Text = "Datum und Uhrzeit";
            this.toolTips.SetToolTip(this.rbnDateTime, "Aktuelles Datum und Uhrzeit einfügen");
            // 
            // rbnSymbol
            // 
            this.rbnSymbol.DropDownMenu = this.ctxSymbol;
            this.rbnSymbol.Icon = MailIcon.Symbol;
            this.rbnSymbol.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnSymbol.Large = true;
            this.rbnSymbol.Location = new Point(4, 3);
            this.rbnSymbol.Name = "rbnSymbol";
            this.rbnSymbol.Size = new Size(70, 74);
            this.rbnSymbol.TabIndex = 0;
            this.rbnSymbol.TabStop = false;
            this.rbnSymbol.Text = "Symbol";
            this.toolTips.SetToolTip(this.rbnSymbol, "Sonderzeichen einfügen");
            // 
            // rbnShapes
            // 
            this.rbnShapes.DropDownMenu = this.ctxShapes;
            this.rbnShapes.Icon = MailIcon.Shapes;
            this.rbnShapes.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnShapes.Large = true;
            this.rbnShapes.Location = new Point(4, 3);
            this.rbnShapes.Name = "rbnShapes";
            this.rbnShapes.Size = new Size(70, 74);
            this.rbnShapes.TabIndex = 0;
            this.rbnShapes.TabStop = false;
            this.rbnShapes.Text = "Formen";
            this.toolTips.SetToolTip(this.rbnShapes, "Form einfügen");
            // 
            // rbnPictograms
            // 
            this.rbnPictograms.DropDownMenu = this.ctxPictograms;
            this.rbnPictograms.Icon = MailIcon.Pictogram;
            this.rbnPictograms.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnPictograms.Large = true;
            this.rbnPictograms.Location = new Point(4, 3);
            this.rbnPictograms.Name = "rbnPictograms";
            this.rbnPictograms.Size = new Size(80, 74);
            this.rbnPictograms.TabIndex = 0;
            this.rbnPictograms.TabStop = false;
            this.rbnPictograms.Text = "Piktogramme";
            this.toolTips.SetToolTip(this.rbnPictograms, "Piktogramm (Emoji) einfügen");
            // 
            // rbnScreenshot
            // 
            this.rbnScreenshot.Icon = MailIcon.Screenshot;
            this.rbnScreenshot.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnScreenshot.Large = true;
            this.rbnScreenshot.Location = new Point(4, 3);
            this.rbnScreenshot.Name = "rbnScreenshot";
            this.rbnScreenshot.Size = new Size(70, 74);
            this.rbnScreenshot.TabIndex = 0;
            this.rbnScreenshot.TabStop = false;
            this.rbnScreenshot.Text = "Screenshot";
            this.toolTips.SetToolTip(this.rbnScreenshot, "Bildschirmfoto im Text einfügen");
            this.rbnScreenshot.Click += new EventHandler(this.rbnScreenshot_Click);
            // 
            // rbnBookmark
            // 
            this.rbnBookmark.Icon = MailIcon.Bookmark;
            this.rbnBookmark.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnBookmark.Large = true;
            this.rbnBookmark.Location = new Point(4, 3);
            this.rbnBookmark.Name = "rbnBookmark";
            this.rbnBookmark.Size = new Size(70, 74);
            this.rbnBookmark.TabIndex = 0;
            this.rbnBookmark.TabStop = false;
            this.rbnBookmark.Text = "Textmarke";
            this.toolTips.SetToolTip(this.rbnBookmark, "Textmarke (Sprungziel für Links) einfügen");
            this.rbnBookmark.Click += new EventHandler(this.rbnBookmark_Click);
            // 
            // rbnTextBox
            // 
            this.rbnTextBox.Icon = MailIcon.TextBox;
            this.rbnTextBox.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnTextBox.Large = true;
            this.rbnTextBox.Location = new Point(4, 3);
            this.rbnTextBox.Name = "rbnTextBox";
            this.rbnTextBox.Size = new Size(70, 74);
            this.rbnTextBox.TabIndex = 0;
            this.rbnTextBox.TabStop = false;
            this.rbnTextBox.Text = "Textfeld";
            this.toolTips.SetToolTip(this.rbnTextBox, "Umrandetes Textfeld einfügen");
            this.rbnTextBox.Click += new EventHandler(this.rbnTextBox_Click);
            // 
            // rbnDropCap
            // 
            this.rbnDropCap.Icon = MailIcon.DropCap;
            this.rbnDropCap.Location = new Point(4, 3);
            this.rbnDropCap.Name = "rbnDropCap";
            this.rbnDropCap.Size = new Size(120, 22);
            this.rbnDropCap.TabIndex = 0;
            this.rbnDropCap.TabStop = false;
            this.rbnDropCap.Text = "Initiale";
            this.toolTips.SetToolTip(this.rbnDropCap, "Ersten Buchstaben des markierten Textes als Initiale hervorheben");
            this.rbnDropCap.Click += new EventHandler(this.rbnDropCap_Click);
            // 
            // rbnTextFromFile
            // 
            this.rbnTextFromFile.Icon = MailIcon.Template;
            this.rbnTextFromFile.Location = new Point(4, 3);
            this.rbnTextFromFile.Name = "rbnTextFromFile";
            this.rbnTextFromFile.Size = new Size(120, 22);
            this.rbnTextFromFile.TabIndex = 0;
            this.rbnTextFromFile.TabStop = false;
            this.rbnTextFromFile.Text = "Objekt";
            this.toolTips.SetToolTip(this.rbnTextFromFile, "Text aus Datei einfügen");
            this.rbnTextFromFile.Click += new EventHandler(this.rbnTextFromFile_Click);
            // 
            // grpSymbols
            // 
            this.grpSymbols.Controls.Add(this.rbnFormula);
            this.grpSymbols.Controls.Add(this.rbnSymbol);
            this.grpSymbols.Controls.Add(this.rbnHorizontalRule);
            this.grpSymbols.Icon = MailIcon.Symbol;
            this.grpSymbols.Location = new Point(4, 28);
            this.grpSymbols.Name = "grpSymbols";
            this.grpSymbols.Size = new Size(120, 95);
            this.grpSymbols.Tab = "Einfügen";
            this.grpSymbols.TabIndex = 23;
            this.grpSymbols.Caption = "Symbole";
            // 
            // rbnFormula
            // 
            this.rbnFormula.DropDownMenu = this.ctxFormula;
            this.rbnFormula.Icon = MailIcon.Formula;
            this.rbnFormula.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnFormula.Large = true;
            this.rbnFormula.Location = new Point(4, 3);
            this.rbnFormula.Name = "rbnFormula";
            this.rbnFormula.Size = new Size(70, 74);
            this.rbnFormula.TabIndex = 0;
            this.rbnFormula.TabStop = false;
            this.rbnFormula.Text = "Formel";
            this.toolTips.SetToolTip(this.rbnFormula, "Formel oder mathematisches Zeichen einfügen");
            // 
            // rbnOutlookItem
            // 
            this.rbnOutlookItem.DropDownMenu = this.ctxOutlookItem;
            this.rbnOutlookItem.Icon = MailIcon.Template;
            this.rbnOutlookItem.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnOutlookItem.Large = true;
            this.rbnOutlookItem.Location = new Point(4, 3);
            this.rbnOutlookItem.Name = "rbnOutlookItem";
            this.rbnOutlookItem.Size = new Size(70, 74);
            this.rbnOutlookItem.TabIndex = 0;
            this.rbnOutlookItem.TabStop = false;
            this.rbnOutlookItem.Text = "Outlook-Element";
            this.toolTips.SetToolTip(this.rbnOutlookItem, "Nachricht, Kontakt, Termin, Aufgabe oder Notiz einfügen");
            // 
            // rbnChart
            // 
            this.rbnChart.Icon = MailIcon.Chart;
            this.rbnChart.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnChart.Large = true;
            this.rbnChart.Location = new Point(4, 3);
            this.rbnChart.Name = "rbnChart";
            this.rbnChart.Size = new Size(70, 74);
            this.rbnChart.TabIndex = 0;
            this.rbnChart.TabStop = false;
            this.rbnChart.Tag = "Chart";
            this.rbnChart.Text = "Diagramm";
            this.toolTips.SetToolTip(this.rbnChart, "Diagramm als Bild einfügen");
            this.rbnChart.Click += new EventHandler(this.insertObject_Click);
            // 
            // rbnSmartArt
            // 
            this.rbnSmartArt.Icon = MailIcon.SmartArt;
            this.rbnSmartArt.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnSmartArt.Large = true;
            this.rbnSmartArt.Location = new Point(4, 3);
            this.rbnSmartArt.Name = "rbnSmartArt";
            this.rbnSmartArt.Size = new Size(70, 74);
            this.rbnSmartArt.TabIndex = 0;
            this.rbnSmartArt.TabStop = false;
            this.rbnSmartArt.Tag = "SmartArt";
            this.rbnSmartArt.Text = "SmartArt";
            this.toolTips.SetToolTip(this.rbnSmartArt, "Liste, Prozess, Zyklus, Hierarchie, Matrix oder Pyramide einfügen");
            this.rbnSmartArt.Click += new EventHandler(this.insertObject_Click);
            // 
            // rbnWordArt
            // 
            this.rbnWordArt.Icon = MailIcon.WordArt;
            this.rbnWordArt.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnWordArt.Large = true;
            this.rbnWordArt.Location = new Point(4, 3);
            this.rbnWordArt.Name = "rbnWordArt";
            this.rbnWordArt.Size = new Size(70, 74);
            this.rbnWordArt.TabIndex = 0;
            this.rbnWordArt.TabStop = false;
            this.rbnWordArt.Tag = "WordArt";
            this.rbnWordArt.Text = "WordArt";
            this.toolTips.SetToolTip(this.rbnWordArt, "Text mit Effekten als Bild einfügen");
            this.rbnWordArt.Click += new EventHandler(this.insertObject_Click);
            // 
            // rbnPoll
            // 
            this.rbnPoll.DropDownMenu = this.ctxPoll;
            this.rbnPoll.Icon = MailIcon.Poll;
            this.rbnPoll.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnPoll.Large = true;
            this.rbnPoll.Location = new Point(4, 3);
            this.rbnPoll.Name = "rbnPoll";
            this.rbnPoll.Size = new Size(70, 74);
            this.rbnPoll.TabIndex = 0;
            this.rbnPoll.TabStop = false;
            this.rbnPoll.Text = "Abstimmung";
            this.toolTips.SetToolTip(this.rbnPoll, "Abstimmung einfügen oder auswerten");
            // 
            // grpParagraph
            // 
            this.grpParagraph.Controls.Add(this.rbnParBullets);
            this.grpParagraph.Controls.Add(this.rbnParNumbers);
            this.grpParagraph.Controls.Add(this.rbnParQuote);
            this.grpParagraph.Controls.Add(this.rbnParOutdent);
            this.grpParagraph.Controls.Add(this.rbnParIndent);
            this.grpParagraph.Controls.Add(this.rbnParRule);
            this.grpParagraph.Controls.Add(this.rbnParAlignLeft);
            this.grpParagraph.Controls.Add(this.rbnParAlignCenter);
            this.grpParagraph.Controls.Add(this.rbnParAlignRight);
            this.grpParagraph.Controls.Add(this.rbnParAlignJustify);
            this.grpParagraph.Controls.Add(this.rbnParLineSpacing);
            this.grpParagraph.Icon = MailIcon.AlignLeft;
            this.grpParagraph.Location = new Point(4, 28);
            this.grpParagraph.Name = "grpParagraph";
            this.grpParagraph.Size = new Size(120, 95);
            this.grpParagraph.Tab = "Text formatieren";
            this.grpParagraph.TabIndex = 16;
            this.grpParagraph.Caption = "Absatz";
            // 
            // rbnParBullets
            // 
            this.rbnParBullets.Icon = MailIcon.BulletList;
            this.rbnParBullets.Location = new Point(4, 3);
            this.rbnParBullets.Name = "rbnParBullets";
            this.rbnParBullets.Size = new Size(28, 22);
            this.rbnParBullets.TabIndex = 0;
            this.rbnParBullets.TabStop = false;
            this.rbnParBullets.Tag = "insertUnorderedList";
            this.toolTips.SetToolTip(this.rbnParBullets, "Markierte Absätze als Aufzählung formatieren");
            this.rbnParBullets.Click += new EventHandler(this.formatCommand_Click);
            // 
            // rbnParNumbers
            // 
            this.rbnParNumbers.Icon = MailIcon.NumberList;
            this.rbnParNumbers.Location = new Point(4, 3);
            this.rbnParNumbers.Name = "rbnParNumbers";
            this.rbnParNumbers.Size = new Size(28, 22);
            this.rbnParNumbers.TabIndex = 0;
            this.rbnParNumbers.TabStop = false;
            this.rbnParNumbers.Tag = "insertOrderedList";
            this.toolTips.SetToolTip(this.rbnParNumbers, "Markierte Absätze als nummerierte Liste formatieren");
            this.rbnParNumbers.Click += new EventHandler(this.formatCommand_Click);
            // 
            // rbnParQuote
            // 
            this.rbnParQuote.Icon = MailIcon.Quote;
            this.rbnParQuote.Location = new Point(4, 3);
            this.rbnParQuote.Name = "rbnParQuote";
            this.rbnParQuote.Size = new Size(28, 22);
            this.rbnParQuote.TabIndex = 0;
            this.rbnParQuote.TabStop = false;
            this.toolTips.SetToolTip(this.rbnParQuote, "Als Zitat formatieren");
            this.rbnParQuote.Click += new EventHandler(this.btnQuote_Click);
            // 
            // rbnParOutdent
            // 
            this.rbnParOutdent.Icon = MailIcon.IndentLess;
            this.rbnParOutdent.Location = new Point(4, 3);
            this.rbnParOutdent.Name = "rbnParOutdent";
            this.rbnParOutdent.Size = new Size(28, 22);
            this.rbnParOutdent.TabIndex = 0;
            this.rbnParOutdent.TabStop = false;
            this.rbnParOutdent.Tag = "outdent";
            this.toolTips.SetToolTip(this.rbnParOutdent, "Einzug verkleinern");
            this.rbnParOutdent.Click += new EventHandler(this.formatCommand_Click);
            // 
            // rbnParIndent
            // 
            this.rbnParIndent.Icon = MailIcon.IndentMore;
            this.rbnParIndent.Location = new Point(4, 3);
            this.rbnParIndent.Name = "rbnParIndent";
            this.rbnParIndent.Size = new Size(28, 22);
            this.rbnParIndent.TabIndex = 0;
            this.rbnParIndent.TabStop = false;
            this.rbnParIndent.Tag = "indent";
            this.toolTips.SetToolTip(this.rbnParIndent, "Einzug vergrößern");
            this.rbnParIndent.Click += new EventHandler(this.formatCommand_Click);
            // 
            // rbnParRule
            // 
            this.rbnParRule.Icon = MailIcon.HorizontalRule;
            this.rbnParRule.Location = new Point(4, 3);
            this.rbnParRule.Name = "rbnParRule";
            this.rbnParRule.Size = new Size(28, 22);
            this.rbnParRule.TabIndex = 0;
            this.rbnParRule.TabStop = false;
            this.rbnParRule.Tag = "insertHorizontalRule";
            this.toolTips.SetToolTip(this.rbnParRule, "Trennlinie einfügen");
            this.rbnParRule.Click += new EventHandler(this.formatCommand_Click);
            // 
            // rbnParAlignLeft
            // 
            this.rbnParAlignLeft.Icon = MailIcon.AlignLeft;
            this.rbnParAlignLeft.Location = new Point(4, 3);
            this.rbnParAlignLeft.Name = "rbnParAlignLeft";
            this.rbnParAlignLeft.Size = new Size(28, 22);
            this.rbnParAlignLeft.TabIndex = 0;
            this.rbnParAlignLeft.TabStop = false;
            this.rbnParAlignLeft.Tag = "justifyLeft";
            this.toolTips.SetToolTip(this.rbnParAlignLeft, "Absatz linksbündig ausrichten");
            this.rbnParAlignLeft.Click += new EventHandler(this.formatCommand_Click);
            // 
            // rbnParAlignCenter
            // 
            this.rbnParAlignCenter.Icon = MailIcon.AlignCenter;
            this.rbnParAlignCenter.Location = new Point(4, 3);
            this.rbnParAlignCenter.Name = "rbnParAlignCenter";
            this.rbnParAlignCenter.Size = new Size(28, 22);
            this.rbnParAlignCenter.TabIndex = 0;
            this.rbnParAlignCenter.TabStop = false;
            this.rbnParAlignCenter.Tag = "justifyCenter";
            this.toolTips.SetToolTip(this.rbnParAlignCenter, "Absatz zentrieren");
            this.rbnParAlignCenter.Click += new EventHandler(this.formatCommand_Click);
            // 
            // rbnParAlignRight
            // 
            this.rbnParAlignRight.Icon = MailIcon.AlignRight;
            this.rbnParAlignRight.Location = new Point(4, 3);
            this.rbnParAlignRight.Name = "rbnParAlignRight";
            this.rbnParAlignRight.Size = new Size(28, 22);
            this.rbnParAlignRight.TabIndex = 0;
            this.rbnParAlignRight.TabStop = false;
            this.rbnParAlignRight.Tag = "justifyRight";
            this.toolTips.SetToolTip(this.rbnParAlignRight, "Absatz rechtsbündig ausrichten");
            this.rbnParAlignRight.Click += new EventHandler(this.formatCommand_Click);
            // 
            // rbnParAlignJustify
            // 
            this.rbnParAlignJustify.Icon = MailIcon.AlignJustify;
            this.rbnParAlignJustify.Location = new Point(4, 3);
            this.rbnParAlignJustify.Name = "rbnParAlignJustify";
            this.rbnParAlignJustify.Size = new Size(28, 22);
            this.rbnParAlignJustify.TabIndex = 0;
            this.rbnParAlignJustify.TabStop = false;
            this.rbnParAlignJustify.Tag = "justifyFull";
            this.toolTips.SetToolTip(this.rbnParAlignJustify, "Absatz im Blocksatz ausrichten");
            this.rbnParAlignJustify.Click += new EventHandler(this.formatCommand_Click);
            // 
            // rbnParLineSpacing
            // 
            this.rbnParLineSpacing.DropDownMenu = this.ctxLineSpacing;
            this.rbnParLineSpacing.Icon = MailIcon.LineSpacing;
            this.rbnParLineSpacing.Location = new Point(4, 3);
            this.rbnParLineSpacing.Name = "rbnParLineSpacing";
            this.rbnParLineSpacing.Size = new Size(40, 22);
            this.rbnParLineSpacing.TabIndex = 0;
            this.rbnParLineSpacing.TabStop = false;
            this.toolTips.SetToolTip(this.rbnParLineSpacing, "Zeilenabstand der markierten Absätze wählen");
            // 
            // grpStyles
            // 
            this.grpStyles.Controls.Add(this.rbnStyleNormal);
            this.grpStyles.Controls.Add(this.rbnStyleHeading1);
            this.grpStyles.Controls.Add(this.rbnStyleHeading2);
            this.grpStyles.Controls.Add(this.rbnStyleHeading3);
            this.grpStyles.Icon = MailIcon.Heading;
            this.grpStyles.Location = new Point(4, 28);
            this.grpStyles.Name = "grpStyles";
            this.grpStyles.Size = new Size(120, 95);
            this.grpStyles.Tab = "Text formatieren";
            this.grpStyles.TabIndex = 17;
            this.grpStyles.Caption = "Formatvorlagen";
            // 
            // rbnStyleNormal
            // 
            this.rbnStyleNormal.Icon = MailIcon.Paragraph;
            this.rbnStyleNormal.Location = new Point(4, 3);
            this.rbnStyleNormal.Name = "rbnStyleNormal";
            this.rbnStyleNormal.Size = new Size(120, 22);
            this.rbnStyleNormal.TabIndex = 0;
            this.rbnStyleNormal.TabStop = false;
            this.rbnStyleNormal.Tag = "div";
            this.rbnStyleNormal.Text = "Standard";
            this.toolTips.SetToolTip(this.rbnStyleNormal, "Markierten Absatz als normalen Text formatieren");
            this.rbnStyleNormal.Click += new EventHandler(this.rbnStyle_Click);
            // 
            // rbnStyleHeading1
            // 
            this.rbnStyleHeading1.Icon = MailIcon.Heading;
            this.rbnStyleHeading1.Location = new Point(4, 3);
            this.rbnStyleHeading1.Name = "rbnStyleHeading1";
            this.toolTips.SetToolTip(this.rbnStyleHeading1, "Markierten Absatz als Überschrift 1 formatieren");
            this.rbnStyleHeading1.Size = new Size(120, 22);
            this.rbnStyleHeading1.TabIndex = 0;
            this.rbnStyleHeading1.TabStop = false;
            this.rbnStyleHeading1.Tag = "h1";
            this.rbnStyleHeading1.Text = "Überschrift 1";
            this.rbnStyleHeading1.Click += new EventHandler(this.rbnStyle_Click);
            // 
            // rbnStyleHeading2
            // 
            this.rbnStyleHeading2.Icon = MailIcon.Heading;
            this.rbnStyleHeading2.Location = new Point(4, 3);
            this.rbnStyleHeading2.Name = "rbnStyleHeading2";
            this.toolTips.SetToolTip(this.rbnStyleHeading2, "Markierten Absatz als Überschrift 2 formatieren");
            this.rbnStyleHeading2.Size = new Size(120, 22);
            this.rbnStyleHeading2.TabIndex = 0;
            this.rbnStyleHeading2.TabStop = false;
            this.rbnStyleHeading2.Tag = "h2";
            this.rbnStyleHeading2.Text = "Überschrift 2";
            this.rbnStyleHeading2.Click += new EventHandler(this.rbnStyle_Click);
            // 
            // rbnStyleHeading3
            // 
            this.rbnStyleHeading3.Icon = MailIcon.Heading;
            this.rbnStyleHeading3.Location = new Point(4, 3);
            this.rbnStyleHeading3.Name = "rbnStyleHeading3";
            this.toolTips.SetToolTip(this.rbnStyleHeading3, "Markierten Absatz als Überschrift 3 formatieren");
            this.rbnStyleHeading3.Size = new Size(120, 22);
            this.rbnStyleHeading3.TabIndex = 0;
            this.rbnStyleHeading3.TabStop = false;
            this.rbnStyleHeading3.Tag = "h3";
            this.rbnStyleHeading3.Text = "Überschrift 3";
            this.rbnStyleHeading3.Click += new EventHandler(this.rbnStyle_Click);
            // 
            // grpEditing
            // 
            this.grpEditing.Controls.Add(this.rbnUndo);
            this.grpEditing.Controls.Add(this.rbnRedo);
            this.grpEditing.Controls.Add(this.rbnFind);
            this.grpEditing.Controls.Add(this.rbnReplace);
            this.grpEditing.Controls.Add(this.rbnSelectAll);
            this.grpEditing.Icon = MailIcon.Undo;
            this.grpEditing.Location = new Point(4, 28);
            this.grpEditing.Name = "grpEditing";
            this.grpEditing.Size = new Size(120, 95);
            this.grpEditing.Tab = "Text formatieren";
            this.grpEditing.TabIndex = 18;
            this.grpEditing.Caption = "Bearbeiten";
            // 
            // rbnUndo
            // 
            this.rbnUndo.Icon = MailIcon.Undo;
            this.rbnUndo.Location = new Point(4, 3);
            this.rbnUndo.Name = "rbnUndo";
            this.rbnUndo.Size = new Size(120, 22);
            this.rbnUndo.TabIndex = 0;
            this.rbnUndo.TabStop = false;
            this.rbnUndo.Tag = "undo";
            this.rbnUndo.Text = "Rückgängig";
            this.toolTips.SetToolTip(this.rbnUndo, "Rückgängig (Strg+Z)");
            this.rbnUndo.Click += new EventHandler(this.rbnUndo_Click);
            // 
            // rbnRedo
            // 
            this.rbnRedo.Icon = MailIcon.Redo;
            this.rbnRedo.Location = new Point(4, 3);
            this.rbnRedo.Name = "rbnRedo";
            this.rbnRedo.Size = new Size(120, 22);
            this.rbnRedo.TabIndex = 0;
            this.rbnRedo.TabStop = false;
            this.rbnRedo.Tag = "redo";
            this.rbnRedo.Text = "Wiederholen";
            this.toolTips.SetToolTip(this.rbnRedo, "Wiederholen (Strg+Y)");
            this.rbnRedo.Click += new EventHandler(this.rbnRedo_Click);
            // 
            // rbnFind
            // 
            this.rbnFind.Icon = MailIcon.Search;
            this.rbnFind.Location = new Point(4, 3);
            this.rbnFind.Name = "rbnFind";
            this.rbnFind.Size = new Size(120, 22);
            this.rbnFind.TabIndex = 0;
            this.rbnFind.TabStop = false;
            this.rbnFind.Text = "Suchen";
            this.toolTips.SetToolTip(this.rbnFind, "Im Nachrichtentext suchen (Strg+F)");
            this.rbnFind.Click += new EventHandler(this.rbnFind_Click);
            // 
            // rbnReplace
            // 
            this.rbnReplace.Icon = MailIcon.Replace;
            this.rbnReplace.Location = new Point(4, 3);
            this.rbnReplace.Name = "rbnReplace";
            this.rbnReplace.Size = new Size(120, 22);
            this.rbnReplace.TabIndex = 0;
            this.rbnReplace.TabStop = false;
            this.rbnReplace.Text = "Ersetzen";
            this.toolTips.SetToolTip(this.rbnReplace, "Text im Nachrichtentext suchen und ersetzen (Strg+H)");
            this.rbnReplace.Click += new EventHandler(this.rbnReplace_Click);
            // 
            // rbnSelectAll
            // 
            this.rbnSelectAll.Icon = MailIcon.SelectAll;
            this.rbnSelectAll.Location = new Point(4, 3);
            this.rbnSelectAll.Name = "rbnSelectAll";
            this.rbnSelectAll.Size = new Size(120, 22);
            this.rbnSelectAll.TabIndex = 0;
            this.rbnSelectAll.TabStop = false;
            this.rbnSelectAll.Text = "Alles markieren";
            this.toolTips.SetToolTip(this.rbnSelectAll, "Gesamten Nachrichtentext markieren (Strg+A)");
            this.rbnSelectAll.Click += new EventHandler(this.rbnSelectAll_Click);
            // 
            // grpProofing
            // 
            this.grpProofing.Controls.Add(this.rbnSpelling);
            this.grpProofing.Controls.Add(this.rbnWordCount);
            this.grpProofing.Icon = MailIcon.Spelling;
            this.grpProofing.Location = new Point(4, 28);
            this.grpProofing.Name = "grpProofing";
            this.grpProofing.Size = new Size(120, 95);
            this.grpProofing.Tab = "Überprüfen";
            this.grpProofing.TabIndex = 19;
            this.grpProofing.Caption = "Rechtschreibung";
            // 
            // rbnSpelling
            // 
            this.rbnSpelling.Icon = MailIcon.Spelling;
            this.rbnSpelling.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnSpelling.Large = true;
            this.rbnSpelling.Location = new Point(4, 3);
            this.rbnSpelling.Name = "rbnSpelling";
            this.rbnSpelling.Size = new Size(70, 74);
            this.rbnSpelling.TabIndex = 0;
            this.rbnSpelling.TabStop = false;
            this.rbnSpelling.Text = "Rechtschreibung";
            this.toolTips.SetToolTip(this.rbnSpelling, "Rechtschreibprüfung beim Schreiben ein- oder ausschalten");
            this.rbnSpelling.Click += new EventHandler(this.rbnSpelling_Click);
            // 
            // rbnWordCount
            // 
            this.rbnWordCount.Icon = MailIcon.WordCount;
            this.rbnWordCount.Location = new Point(4, 3);
            this.rbnWordCount.Name = "rbnWordCount";
            this.rbnWordCount.Size = new Size(120, 22);
            this.rbnWordCount.TabIndex = 0;
            this.rbnWordCount.TabStop = false;
            this.rbnWordCount.Text = "Wörter zählen";
            this.toolTips.SetToolTip(this.rbnWordCount, "Wörter und Zeichen zählen");
            this.rbnWordCount.Click += new EventHandler(this.rbnWordCount_Click);
            // 
            // grpReviewVoice
            // 
            this.grpReviewVoice.Controls.Add(this.rbnReviewDictate);
            this.grpReviewVoice.Icon = MailIcon.Microphone;
            this.grpReviewVoice.Location = new Point(4, 28);
            this.grpReviewVoice.Name = "grpReviewVoice";
            this.grpReviewVoice.Size = new Size(120, 95);
            this.grpReviewVoice.Tab = "Überprüfen";
            this.grpReviewVoice.TabIndex = 20;
            this.grpReviewVoice.Caption = "Sprache";
            // 
            // rbnReviewDictate
            // 
            this.rbnReviewDictate.Icon = MailIcon.Microphone;
            this.rbnReviewDictate.IconColor = Color.FromArgb(15, 108, 189);
            this.rbnReviewDictate.Large = true;
            this.rbnReviewDictate.Location = new Point(4, 3);
            this.rbnReviewDictate.Name = "rbnReviewDictate";
            this.rbnReviewDictate.Size = new Size(70, 74);
            this.rbnReviewDictate.TabIndex = 0;
            this.rbnReviewDictate.TabStop = false;
            this.rbnReviewDictate.Text = "Diktieren";
            this.toolTips.SetToolTip(this.rbnReviewDictate, "Windows-Spracheingabe starten (Win+H) und in den Nachrichtentext diktieren");
            this.rbnReviewDictate.Click += new EventHandler(this.rbnDictate_Click);
            // 
            // grpHelp
            // 
            this.grpHelp.Controls.Add(this.rbnShortcuts);
            this.grpHelp.Controls.Add(this.rbnHelpQuickParts);
            this.grpHelp.Icon = MailIcon.Help;
            this.grpHelp.Location = new Point(4, 28);
            this.grpHelp.Name = "grpHelp";
            this.grpHelp.Size = new Size(120, 95);
            this.grpHelp.Tab = "Hilfe";
            this.grpHelp.TabIndex = 21;
            this.grpHelp.Caption = "Hilfe";
        }
    }
}
