/*
 * Sets up the compose window's dropdown menus and form events, then resumes the suspended layouts.
 */
using System.ComponentModel;
using System.Net.Http.Headers;
using WelnoTix.WinForm.Controls;
using MimeKit;

namespace WelnoTix.MailClient;

/// <summary>
/// Nachricht verfassen
/// </summary>
public partial class NewMailForm : Form
{
    private void InitializeComponentPart4()
    {
        // 
        // miShowCc
        // 
        this.miShowCc.Click += this.miShowCc_Click;
        // 
        // miShowBcc
        // 
        this.miShowBcc.Name = "miShowBcc";
        this.miShowBcc.ToolTipText = "Feld „Bcc“ ein- oder ausblenden";
        this.miShowBcc.Size = new System.Drawing.Size(260, 22);
        this.miShowBcc.Text = "Bcc-Feld anzeigen";
        this.miShowBcc.Click += this.miShowBcc_Click;
        // 
        // miOptionsSeparator3
        // 
        this.miOptionsSeparator3.Name = "miOptionsSeparator3";
        this.miOptionsSeparator3.Size = new System.Drawing.Size(257, 6);
        // 
        // miSaveDefaultFrom
        // 
        this.miSaveDefaultFrom.Name = "miSaveDefaultFrom";
        this.miSaveDefaultFrom.ToolTipText = "Aktuellen Absender als Standard speichern";
        this.miSaveDefaultFrom.Size = new System.Drawing.Size(260, 22);
        this.miSaveDefaultFrom.Text = "Absender als Standard speichern";
        this.miSaveDefaultFrom.Click += this.miSaveDefaultFrom_Click;
        // 
        // ctxFormat
        // 
        this.ctxFormat.Items.AddRange([
            this.miHtml, this.miPlainText, this.miFormatSeparator1, this.miEditHtmlSource, this.miDefaultFont, this.miFormatSeparator2, this.miRichUnavailable
        ]);
        this.ctxFormat.Name = "ctxFormat";
        this.ctxFormat.Size = new System.Drawing.Size(261, 126);
        this.ctxFormat.Opening += this.ctxFormat_Opening;
        // 
        // miHtml
        // 
        this.miHtml.Checked = true;
        this.miHtml.CheckState = CheckState.Checked;
        this.miHtml.Name = "miHtml";
        this.miHtml.ToolTipText = "Nachricht mit Formatierungen (HTML) schreiben";
        this.miHtml.Size = new System.Drawing.Size(260, 22);
        this.miHtml.Text = "HTML";
        this.miHtml.Click += this.miHtml_Click;
        // 
        // miPlainText
        // 
        this.miPlainText.Name = "miPlainText";
        this.miPlainText.ToolTipText = "Nachricht als reinen Text ohne Formatierungen schreiben";
        this.miPlainText.Size = new System.Drawing.Size(260, 22);
        this.miPlainText.Text = "Nur Text";
        this.miPlainText.Click += this.miPlainText_Click;
        // 
        // miFormatSeparator1
        // 
        this.miFormatSeparator1.Name = "miFormatSeparator1";
        this.miFormatSeparator1.Size = new System.Drawing.Size(257, 6);
        // 
        // miEditHtmlSource
        // 
        this.miEditHtmlSource.Name = "miEditHtmlSource";
        this.miEditHtmlSource.ToolTipText = "HTML-Quelltext der Nachricht bearbeiten";
        this.miEditHtmlSource.Size = new System.Drawing.Size(260, 22);
        this.miEditHtmlSource.Text = "HTML-Quelltext bearbeiten...";
        this.miEditHtmlSource.Click += this.miEditHtmlSource_Click;
        // 
        // miDefaultFont
        // 
        this.miDefaultFont.Name = "miDefaultFont";
        this.miDefaultFont.ToolTipText = "Schrift und Größe für neue Nachrichten festlegen";
        this.miDefaultFont.Size = new System.Drawing.Size(260, 22);
        this.miDefaultFont.Text = "Standardschrift festlegen...";
        this.miDefaultFont.Click += this.miDefaultFont_Click;
        // 
        // miFormatSeparator2
        // 
        this.miFormatSeparator2.Name = "miFormatSeparator2";
        this.miFormatSeparator2.Size = new System.Drawing.Size(257, 6);
        this.miFormatSeparator2.Visible = false;
        // 
        // miRichUnavailable
        // 
        this.miRichUnavailable.Enabled = false;
        this.miRichUnavailable.Name = "miRichUnavailable";
        this.miRichUnavailable.Size = new System.Drawing.Size(260, 22);
        this.miRichUnavailable.Text = "HTML-Editor nicht verfügbar";
        this.miRichUnavailable.Visible = false;
        // 
        // ctxFile
        // 
        this.ctxFile.Items.AddRange([
            this.miFileSend, this.miFileSaveDraft, this.miFileSaveAs, this.miFileSeparator1, this.miFilePrint, this.miFileSeparator2, this.miFileClose
        ]);
        this.ctxFile.Name = "ctxFile";
        this.ctxFile.Size = new System.Drawing.Size(261, 158);
        // 
        // miFileSend
        // 
        this.miFileSend.Name = "miFileSend";
        this.miFileSend.ToolTipText = "Nachricht senden (Strg+Enter)";
        this.miFileSend.ShortcutKeyDisplayString = "Strg+Eingabe";
        this.miFileSend.Size = new System.Drawing.Size(260, 22);
        this.miFileSend.Text = "Senden";
        this.miFileSend.Click += this.btnSend_Click;
        // 
        // miFileSaveDraft
        // 
        this.miFileSaveDraft.Name = "miFileSaveDraft";
        this.miFileSaveDraft.ToolTipText = "Nachricht als Entwurf speichern";
        this.miFileSaveDraft.ShortcutKeyDisplayString = "Strg+S";
        this.miFileSaveDraft.Size = new System.Drawing.Size(260, 22);
        this.miFileSaveDraft.Text = "Speichern";
        this.miFileSaveDraft.Click += this.miFileSaveDraft_Click;
        // 
        // miFileSaveAs
        // 
        this.miFileSaveAs.Name = "miFileSaveAs";
        this.miFileSaveAs.ToolTipText = "Nachricht als .eml-Datei speichern";
        this.miFileSaveAs.Size = new System.Drawing.Size(260, 22);
        this.miFileSaveAs.Text = "Speichern unter (.eml)...";
        this.miFileSaveAs.Click += this.btnSave_Click;
        // 
        // miFileSeparator1
        // 
        this.miFileSeparator1.Name = "miFileSeparator1";
        this.miFileSeparator1.Size = new System.Drawing.Size(257, 6);
        // 
        // miFilePrint
        // 
        this.miFilePrint.Name = "miFilePrint";
        this.miFilePrint.ToolTipText = "Nachricht drucken";
        this.miFilePrint.ShortcutKeyDisplayString = "Strg+P";
        this.miFilePrint.Size = new System.Drawing.Size(260, 22);
        this.miFilePrint.Text = "Drucken...";
        this.miFilePrint.Click += this.miFilePrint_Click;
        // 
        // miFileSeparator2
        // 
        this.miFileSeparator2.Name = "miFileSeparator2";
        this.miFileSeparator2.Size = new System.Drawing.Size(257, 6);
        // 
        // miFileClose
        // 
        this.miFileClose.Name = "miFileClose";
        this.miFileClose.ToolTipText = "Fenster schließen";
        this.miFileClose.ShortcutKeyDisplayString = "Esc";
        this.miFileClose.Size = new System.Drawing.Size(260, 22);
        this.miFileClose.Text = "Schließen";
        this.miFileClose.Click += this.btnDiscard_Click;
        // 
        // ctxQuickParts
        // 
        this.ctxQuickParts.Items.AddRange([
            this.miQuickPartsPlaceholder, this.miManageQuickPartsSeparator, this.miManageQuickParts
        ]);
        this.ctxQuickParts.Name = "ctxQuickParts";
        this.ctxQuickParts.Size = new System.Drawing.Size(261, 26);
        this.ctxQuickParts.Opening += this.ctxQuickParts_Opening;
        this.ctxQuickParts.Opened += this.ctxQuickParts_Opened;
        this.ctxQuickParts.Closed += this.ctxQuickParts_Closed;
        // 
        // ctxCitations
        // 
        this.ctxCitations.Name = "ctxCitations";
        this.ctxCitations.ShowItemToolTips = true;
        this.ctxCitations.Size = new System.Drawing.Size(61, 4);
        this.ctxCitations.Closed += this.ctxCitations_Closed;
        // 
        // miQuickPartsPlaceholder
        // 
        this.miQuickPartsPlaceholder.Enabled = false;
        this.miQuickPartsPlaceholder.Name = "miQuickPartsPlaceholder";
        this.miQuickPartsPlaceholder.Size = new System.Drawing.Size(260, 22);
        this.miQuickPartsPlaceholder.Text = "...";
        // 
        // miManageQuickPartsSeparator
        // 
        this.miManageQuickPartsSeparator.Name = "miManageQuickPartsSeparator";
        this.miManageQuickPartsSeparator.Size = new System.Drawing.Size(257, 6);
        // 
        // miManageQuickParts
        // 
        this.miManageQuickParts.Name = "miManageQuickParts";
        this.miManageQuickParts.ToolTipText = "Schnellbausteine anlegen, bearbeiten und löschen";
        this.miManageQuickParts.Size = new System.Drawing.Size(260, 22);
        this.miManageQuickParts.Text = "Schnellbausteine verwalten...";
        this.miManageQuickParts.Click += this.miManageQuickParts_Click;
        // 
        // ctxTable
        // 
        this.ctxTable.Items.AddRange([
            this.miTable2x2, this.miTable3x3, this.miTable4x4, this.miTable2x5, this.miTableSeparator, this.miTableCustom
        ]);
        this.ctxTable.Name = "ctxTable";
        this.ctxTable.Size = new System.Drawing.Size(261, 136);
        // 
        // miTable2x2
        // 
        this.miTable2x2.Name = "miTable2x2";
        this.miTable2x2.ToolTipText = "Tabelle mit 2 Spalten und 2 Zeilen einfügen";
        this.miTable2x2.Size = new System.Drawing.Size(260, 22);
        this.miTable2x2.Tag = "2x2";
        this.miTable2x2.Text = "2 × 2";
        this.miTable2x2.Click += this.miTable_Click;
        // 
        // miTable3x3
        // 
        this.miTable3x3.Name = "miTable3x3";
        this.miTable3x3.ToolTipText = "Tabelle mit 3 Spalten und 3 Zeilen einfügen";
        this.miTable3x3.Size = new System.Drawing.Size(260, 22);
        this.miTable3x3.Tag = "3x3";
        this.miTable3x3.Text = "3 × 3";
        this.miTable3x3.Click += this.miTable_Click;
        // 
        // miTable4x4
        // 
        this.miTable4x4.Name = "miTable4x4";
        this.miTable4x4.ToolTipText = "Tabelle mit 4 Spalten und 4 Zeilen einfügen";
        this.miTable4x4.Size = new System.Drawing.Size(260, 22);
        this.miTable4x4.Tag = "4x4";
        this.miTable4x4.Text = "4 × 4";
        this.miTable4x4.Click += this.miTable_Click;
        // 
        // miTable2x5
        // 
        this.miTable2x5.Name = "miTable2x5";
        this.miTable2x5.ToolTipText = "Tabelle mit 2 Spalten und 5 Zeilen einfügen";
        this.miTable2x5.Size = new System.Drawing.Size(260, 22);
        this.miTable2x5.Tag = "5x2";
        this.miTable2x5.Text = "2 Spalten × 5 Zeilen";
        this.miTable2x5.Click += this.miTable_Click;
        // 
        // miTableSeparator
        // 
        this.miTableSeparator.Name = "miTableSeparator";
        this.miTableSeparator.Size = new System.Drawing.Size(257, 6);
        // 
        // miTableCustom
        // 
        this.miTableCustom.Name = "miTableCustom";
        this.miTableCustom.ToolTipText = "Tabelle mit frei wählbarer Spalten- und Zeilenzahl einfügen";
        this.miTableCustom.Size = new System.Drawing.Size(260, 22);
        this.miTableCustom.Text = "Tabelle einfügen...";
        this.miTableCustom.Click += this.miTableCustom_Click;
        // 
        // ctxDateTime
        // 
        this.ctxDateTime.Items.AddRange([
            this.miDateTimePlaceholder
        ]);
        this.ctxDateTime.Name = "ctxDateTime";
        this.ctxDateTime.Size = new System.Drawing.Size(261, 26);
        this.ctxDateTime.Opening += this.ctxDateTime_Opening;
        // 
        // miDateTimePlaceholder
        // 
        this.miDateTimePlaceholder.Enabled = false;
        this.miDateTimePlaceholder.Name = "miDateTimePlaceholder";
        this.miDateTimePlaceholder.Size = new System.Drawing.Size(260, 22);
        this.miDateTimePlaceholder.Text = "...";
        // 
        // ctxShapes
        // 
        this.ctxShapes.Items.AddRange([
            this.miShapesPlaceholder
        ]);
        this.ctxShapes.Name = "ctxShapes";
        this.ctxShapes.Size = new System.Drawing.Size(261, 26);
        this.ctxShapes.Opening += this.ctxShapes_Opening;
        // 
        // miShapesPlaceholder
        // 
        this.miShapesPlaceholder.Enabled = false;
        this.miShapesPlaceholder.Name = "miShapesPlaceholder";
        this.miShapesPlaceholder.Size = new System.Drawing.Size(260, 22);
        this.miShapesPlaceholder.Text = "...";
        // 
        // ctxPictograms
        // 
        this.ctxPictograms.Items.AddRange([
            this.miPictogramsPlaceholder
        ]);
        this.ctxPictograms.Name = "ctxPictograms";
        this.ctxPictograms.Size = new System.Drawing.Size(261, 26);
        this.ctxPictograms.Opening += this.ctxPictograms_Opening;
        // 
        // miPictogramsPlaceholder
        // 
        this.miPictogramsPlaceholder.Enabled = false;
        this.miPictogramsPlaceholder.Name = "miPictogramsPlaceholder";
        this.miPictogramsPlaceholder.Size = new System.Drawing.Size(260, 22);
        this.miPictogramsPlaceholder.Text = "...";
        // 
        // ctxFormula
        // 
        this.ctxFormula.Items.AddRange([
            this.miFormulaPlaceholder
        ]);
        this.ctxFormula.Name = "ctxFormula";
        this.ctxFormula.Size = new System.Drawing.Size(261, 26);
        this.ctxFormula.Opening += this.ctxFormula_Opening;
        // 
        // miFormulaPlaceholder
        // 
        this.miFormulaPlaceholder.Enabled = false;
        this.miFormulaPlaceholder.Name = "miFormulaPlaceholder";
        this.miFormulaPlaceholder.Size = new System.Drawing.Size(260, 22);
        this.miFormulaPlaceholder.Text = "...";
        // 
        // ctxImage
        // 
        this.ctxImage.Items.AddRange([
            this.miImageFile, this.miImageUrl
        ]);
        this.ctxImage.Name = "ctxImage";
        this.ctxImage.Size = new System.Drawing.Size(261, 48);
        // 
        // miImageFile
        // 
        this.miImageFile.Name = "miImageFile";
        this.miImageFile.ToolTipText = "Bild aus einer Datei in den Text einfügen";
        this.miImageFile.Size = new System.Drawing.Size(260, 22);
        this.miImageFile.Text = "Aus Datei...";
        this.miImageFile.Click += this.miInsertImage_Click;
        // 
        // miImageUrl
        // 
        this.miImageUrl.Name = "miImageUrl";
        this.miImageUrl.ToolTipText = "Bild von einer Webadresse in den Text einfügen";
        this.miImageUrl.Size = new System.Drawing.Size(260, 22);
        this.miImageUrl.Text = "Von Webadresse...";
        this.miImageUrl.Click += this.miImageUrl_Click;
        // 
        // ctxOutlookItem
        // 
        this.ctxOutlookItem.Items.AddRange([
            this.miOutlookMail, this.miOutlookContact, this.miOutlookEvent, this.miOutlookTask, this.miOutlookNote
        ]);
        this.ctxOutlookItem.Name = "ctxOutlookItem";
        this.ctxOutlookItem.Size = new System.Drawing.Size(261, 114);
        // 
        // miOutlookMail
        // 
        this.miOutlookMail.Name = "miOutlookMail";
        this.miOutlookMail.ToolTipText = "Eine E-Mail-Nachricht in den Text einfügen";
        this.miOutlookMail.Size = new System.Drawing.Size(260, 22);
        this.miOutlookMail.Tag = "Mail";
        this.miOutlookMail.Text = "E-Mail-Nachricht...";
        this.miOutlookMail.Click += this.miOutlookItem_Click;
        // 
        // miOutlookContact
        // 
        this.miOutlookContact.Name = "miOutlookContact";
        this.miOutlookContact.ToolTipText = "Einen Kontakt in den Text einfügen";
        this.miOutlookContact.Size = new System.Drawing.Size(260, 22);
        this.miOutlookContact.Tag = "Contact";
        this.miOutlookContact.Text = "Kontakt...";
        this.miOutlookContact.Click += this.miOutlookItem_Click;
        // 
        // miOutlookEvent
        // 
        this.miOutlookEvent.Name = "miOutlookEvent";
        this.miOutlookEvent.ToolTipText = "Einen Termin in den Text einfügen";
        this.miOutlookEvent.Size = new System.Drawing.Size(260, 22);
        this.miOutlookEvent.Tag = "Event";
        this.miOutlookEvent.Text = "Termin...";
        this.miOutlookEvent.Click += this.miOutlookItem_Click;
        // 
        // miOutlookTask
        // 
        this.miOutlookTask.Name = "miOutlookTask";
        this.miOutlookTask.ToolTipText = "Eine Aufgabe in den Text einfügen";
        this.miOutlookTask.Size = new System.Drawing.Size(260, 22);
        this.miOutlookTask.Tag = "Task";
        this.miOutlookTask.Text = "Aufgabe...";
        this.miOutlookTask.Click += this.miOutlookItem_Click;
        // 
        // miOutlookNote
        // 
        this.miOutlookNote.Name = "miOutlookNote";
        this.miOutlookNote.ToolTipText = "Eine Notiz in den Text einfügen";
        this.miOutlookNote.Size = new System.Drawing.Size(260, 22);
        this.miOutlookNote.Tag = "Note";
        this.miOutlookNote.Text = "Notiz...";
        this.miOutlookNote.Click += this.miOutlookItem_Click;
        // 
        // ctxPoll
        // 
        this.ctxPoll.Items.AddRange([
            this.miPollInsert, this.miPollResults
        ]);
        this.ctxPoll.Name = "ctxPoll";
        this.ctxPoll.Size = new System.Drawing.Size(261, 48);
        // 
        // miPollInsert
        // 
        this.miPollInsert.Name = "miPollInsert";
        this.miPollInsert.ToolTipText = "Abstimmung mit Antwortmöglichkeiten in die Nachricht einfügen";
        this.miPollInsert.Size = new System.Drawing.Size(260, 22);
        this.miPollInsert.Tag = "Poll";
        this.miPollInsert.Text = "Abstimmung einfügen...";
        this.miPollInsert.Click += this.insertObject_Click;
        // 
        // miPollResults
        // 
        this.miPollResults.Name = "miPollResults";
        this.miPollResults.ToolTipText = "Eingegangene Antworten auf eine Abstimmung auswerten";
        this.miPollResults.Size = new System.Drawing.Size(260, 22);
        this.miPollResults.Tag = "PollResults";
        this.miPollResults.Text = "Abstimmung auswerten...";
        this.miPollResults.Click += this.insertObject_Click;
        // 
        // ctxLineSpacing
        // 
        this.ctxLineSpacing.Items.AddRange([
            this.miLineSpacingPlaceholder
        ]);
        this.ctxLineSpacing.Name = "ctxLineSpacing";
        this.ctxLineSpacing.Size = new System.Drawing.Size(261, 26);
        this.ctxLineSpacing.Opening += this.ctxLineSpacing_Opening;
        // 
        // miLineSpacingPlaceholder
        // 
        this.miLineSpacingPlaceholder.Enabled = false;
        this.miLineSpacingPlaceholder.Name = "miLineSpacingPlaceholder";
        this.miLineSpacingPlaceholder.Size = new System.Drawing.Size(260, 22);
        this.miLineSpacingPlaceholder.Text = "...";
        // 
        // ctxSymbol
        // 
        this.ctxSymbol.Items.AddRange([
            this.miSymbolEuro, this.miSymbolCopyright, this.miSymbolRegistered, this.miSymbolTrademark, this.miSymbolSection, this.miSymbolDegree,
            this.miSymbolPlusMinus, this.miSymbolTimes, this.miSymbolDash, this.miSymbolEllipsis, this.miSymbolArrow, this.miSymbolCheck
        ]);
        this.ctxSymbol.Name = "ctxSymbol";
        this.ctxSymbol.Size = new System.Drawing.Size(261, 268);
        // 
        // miSymbolEuro
        // 
        this.miSymbolEuro.Name = "miSymbolEuro";
        this.miSymbolEuro.ToolTipText = "Euro-Zeichen einfügen";
        this.miSymbolEuro.Size = new System.Drawing.Size(260, 22);
        this.miSymbolEuro.Text = "€";
        this.miSymbolEuro.Click += this.miSymbol_Click;
        // 
        // miSymbolCopyright
        // 
        this.miSymbolCopyright.Name = "miSymbolCopyright";
        this.miSymbolCopyright.ToolTipText = "Copyright-Zeichen einfügen";
        this.miSymbolCopyright.Size = new System.Drawing.Size(260, 22);
        this.miSymbolCopyright.Text = "©";
        this.miSymbolCopyright.Click += this.miSymbol_Click;
        // 
        // miSymbolRegistered
        // 
        this.miSymbolRegistered.Name = "miSymbolRegistered";
        this.miSymbolRegistered.ToolTipText = "Zeichen für eingetragene Marke einfügen";
        this.miSymbolRegistered.Size = new System.Drawing.Size(260, 22);
        this.miSymbolRegistered.Text = "®";
        this.miSymbolRegistered.Click += this.miSymbol_Click;
        // 
        // miSymbolTrademark
        // 
        this.miSymbolTrademark.Name = "miSymbolTrademark";
        this.miSymbolTrademark.ToolTipText = "Markenzeichen einfügen";
        this.miSymbolTrademark.Size = new System.Drawing.Size(260, 22);
        this.miSymbolTrademark.Text = "™";
        this.miSymbolTrademark.Click += this.miSymbol_Click;
        // 
        // miSymbolSection
        // 
        this.miSymbolSection.Name = "miSymbolSection";
        this.miSymbolSection.ToolTipText = "Paragrafenzeichen einfügen";
        this.miSymbolSection.Size = new System.Drawing.Size(260, 22);
        this.miSymbolSection.Text = "§";
        this.miSymbolSection.Click += this.miSymbol_Click;
        // 
        // miSymbolDegree
        // 
        this.miSymbolDegree.Name = "miSymbolDegree";
        this.miSymbolDegree.ToolTipText = "Gradzeichen einfügen";
        this.miSymbolDegree.Size = new System.Drawing.Size(260, 22);
        this.miSymbolDegree.Text = "°";
        this.miSymbolDegree.Click += this.miSymbol_Click;
        // 
        // miSymbolPlusMinus
        // 
        this.miSymbolPlusMinus.Name = "miSymbolPlusMinus";
        this.miSymbolPlusMinus.ToolTipText = "Plus-Minus-Zeichen einfügen";
        this.miSymbolPlusMinus.Size = new System.Drawing.Size(260, 22);
        this.miSymbolPlusMinus.Text = "±";
        this.miSymbolPlusMinus.Click += this.miSymbol_Click;
        // 
        // miSymbolTimes
        // 
        this.miSymbolTimes.Name = "miSymbolTimes";
        this.miSymbolTimes.ToolTipText = "Malzeichen einfügen";
        this.miSymbolTimes.Size = new System.Drawing.Size(260, 22);
        this.miSymbolTimes.Text = "×";
        this.miSymbolTimes.Click += this.miSymbol_Click;
        // 
        // miSymbolDash
        // 
        this.miSymbolDash.Name = "miSymbolDash";
        this.miSymbolDash.ToolTipText = "Gedankenstrich einfügen";
        this.miSymbolDash.Size = new System.Drawing.Size(260, 22);
        this.miSymbolDash.Text = "–";
        this.miSymbolDash.Click += this.miSymbol_Click;
        // 
        // miSymbolEllipsis
        // 
        this.miSymbolEllipsis.Name = "miSymbolEllipsis";
        this.miSymbolEllipsis.ToolTipText = "Auslassungspunkte einfügen";
        this.miSymbolEllipsis.Size = new System.Drawing.Size(260, 22);
        this.miSymbolEllipsis.Text = "…";
        this.miSymbolEllipsis.Click += this.miSymbol_Click;
        // 
        // miSymbolArrow
        // 
        this.miSymbolArrow.Name = "miSymbolArrow";
        this.miSymbolArrow.ToolTipText = "Pfeil nach rechts einfügen";
        this.miSymbolArrow.Size = new System.Drawing.Size(260, 22);
        this.miSymbolArrow.Text = "→";
        this.miSymbolArrow.Click += this.miSymbol_Click;
        // 
        // miSymbolCheck
        // 
        this.miSymbolCheck.Name = "miSymbolCheck";
        this.miSymbolCheck.ToolTipText = "Häkchen einfügen";
        this.miSymbolCheck.Size = new System.Drawing.Size(260, 22);
        this.miSymbolCheck.Text = "✓";
        this.miSymbolCheck.Click += this.miSymbol_Click;
        // 
        // NewMailForm
        // 
        this.AllowDrop = true;
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(1120, 856);
        this.Controls.Add(this.tlpRoot);
        this.KeyPreview = true;
        this.MinimumSize = new System.Drawing.Size(940, MaxImageWidth);
        this.Name = nameof(NewMailForm);
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = "Neue E-Mail";
        this.FormClosing += this.NewMailForm_FormClosing;
        this.Load += this.NewMailForm_Load;
        this.Shown += this.NewMailForm_Shown;
        this.DragDrop += this.NewMailForm_DragDrop;
        this.DragEnter += this.NewMailForm_DragEnter;
        this.KeyDown += this.NewMailForm_KeyDown;
        this.tlpStatus.ResumeLayout(false);
        this.pnlStatus.ResumeLayout(false);
        this.fpSubject.ResumeLayout(false);
        this.flpGreeting.ResumeLayout(false);
        this.flpGreeting.PerformLayout();
        this.fpFrom.ResumeLayout(false);
        this.tlpHeader.ResumeLayout(false);
        this.pnlHeader.ResumeLayout(false);
        this.ctxAttach.ResumeLayout(false);
        this.ctxTemplate.ResumeLayout(false);
        this.ctxSignature.ResumeLayout(false);
        this.ctxPriority.ResumeLayout(false);
        this.ctxOptions.ResumeLayout(false);
        this.ctxFormat.ResumeLayout(false);
        this.ctxFile.ResumeLayout(false);
        this.ctxQuickParts.ResumeLayout(false);
        this.ctxCitations.ResumeLayout(false);
        this.ctxTable.ResumeLayout(false);
        this.ctxDateTime.ResumeLayout(false);
        this.ctxShapes.ResumeLayout(false);
        this.ctxPictograms.ResumeLayout(false);
        this.ctxFormula.ResumeLayout(false);
        this.ctxImage.ResumeLayout(false);
        this.ctxOutlookItem.ResumeLayout(false);
        this.ctxPoll.ResumeLayout(false);
        this.ctxLineSpacing.ResumeLayout(false);
        this.ctxSymbol.ResumeLayout(false);
        this.grpHelp.ResumeLayout(false);
        this.grpReviewVoice.ResumeLayout(false);
        this.grpProofing.ResumeLayout(false);
        this.grpEditing.ResumeLayout(false);
        this.grpMsgEditing.ResumeLayout(false);
        this.grpStyles.ResumeLayout(false);
        this.grpParagraph.ResumeLayout(false);
        this.grpInsertText.ResumeLayout(false);
        this.grpSymbols.ResumeLayout(false);
        this.grpLinks.ResumeLayout(false);
        this.grpMeeting.ResumeLayout(false);
        this.grpIllustrations.ResumeLayout(false);
        this.grpTables.ResumeLayout(false);
        this.grpMsgTemplates.ResumeLayout(false);
        this.grpVoice.ResumeLayout(false);
        this.grpMsgInclude.ResumeLayout(false);
        this.grpBasicText.ResumeLayout(false);
        this.grpFormat.ResumeLayout(false);
        this.grpOptions.ResumeLayout(false);
        this.grpOptImportance.ResumeLayout(false);
        this.grpTags.ResumeLayout(false);
        this.grpInsert.ResumeLayout(false);
        this.grpNames.ResumeLayout(false);
        this.grpClipboard.ResumeLayout(false);
        this.grpSend.ResumeLayout(false);
        this.grpMessage.ResumeLayout(false);
        this.ribbon.ResumeLayout(false);
        this.ribbon.PerformLayout();
        this.barFormat.ResumeLayout(false);
        this.barCommand.ResumeLayout(false);
        this.tlpRoot.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
