using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelnoTix.MailClient.Winform;
using WelnoTix.MailClient.Winform.Controls;
using WelnoTix.Localization;
using WelnoTix.WinForm.Controls;
using Microsoft.Extensions.Logging;

namespace WelnoTix.MailClient;

public partial class NewMailForm
{
	private void ApplyTheme()
	{
		BackColor = MailTheme.Surface;
		Font = MailTheme.UiFont;

		pnlHeader.BackColor = MailTheme.Surface;
		tlpHeader.BackColor = MailTheme.Surface;
		pnlStatus.BackColor = MailTheme.BarBackground;
		tlpStatus.BackColor = MailTheme.BarBackground;
		attachments.BackColor = MailTheme.HeaderBackground;

		foreach (Label lbl in new[] { lblFrom, lblTo, lblCc, lblBcc, lblSubject, lblGreeting })
		{
			lbl.Font = MailTheme.LabelFont;
			lbl.ForeColor = MailTheme.TextMuted;
			lbl.BackColor = Color.Transparent;
		}
		flpGreeting.BackColor = MailTheme.Surface;
		lblGreetingText.ForeColor = MailTheme.Text;

		lblStatus.Font = MailTheme.SmallFont;
		lblStatus.ForeColor = MailTheme.TextMuted;
		lblStatusRight.Font = MailTheme.SmallFont;
		lblStatusRight.ForeColor = MailTheme.TextMuted;

		cmbFrom.Font = MailTheme.UiFont;
		cmbFrom.BackColor = MailTheme.Surface;

		// The subject box uses the UI font family at a fixed 10 pt.
		txtSubject.Font = new Font(MailTheme.UiFont.FontFamily, 10f);
		txtSubject.BackColor = MailTheme.Surface;
		txtSubject.ForeColor = MailTheme.Text;

		cmbFontFamily.Font = MailTheme.UiFont;
		cmbFontSize.Font = MailTheme.UiFont;
	}

	/// <summary>
	/// Stellt die normale Briefschrift ein.
	/// </summary>
	private void SelectDefaultFont()
	{
		// The flag keeps these selection changes from being handled as user font picks. The
		// finally block clears it even if a selection throws.
		_suppressFontEvents = true;
		try
		{
			cmbFontFamily.SelectedIndex = 0;
			cmbFontSize.SelectedItem = "11";
		}
		finally
		{
			_suppressFontEvents = false;
		}
	}

	// ── Klick-Handler ────────────────────────────────────────────────────────

	private void btnSend_Click(object sender, System.EventArgs e)
		=> SendAsync();

	private void btnAttach_Click(object sender, System.EventArgs e)
		=> PickAttachments(null);

	private void btnSave_Click(object sender, System.EventArgs e)
		=> SaveAsEmlAsync();

	private void btnDiscard_Click(object sender, System.EventArgs e)
		=> Close();

	private void miAttachFile_Click(object sender, EventArgs e)
		=> PickAttachments(null);

	/// <summary>
	/// Das Menü "Datei anhängen" wird bei jedem Öffnen neu aufgebaut, damit neu
	/// angehängte Dateien in der Liste landen.
	/// </summary>
	private void ctxAttach_Opening(object sender, CancelEventArgs e)
	{
		// Alte Einträge zwischen "Zuletzt verwendet" und dem Hinweis "Keine Dateien" entfernen
		int firstSlot = ctxAttach.Items.IndexOf(miRecentFiles) + 1;
		// Everything between miRecentFiles and miRecentNone is treated as a generated entry and
		// removed. miRecentNone must therefore stay in ctxAttach after miRecentFiles, because it
		// is the only end marker this loop knows.
		while (!ReferenceEquals(ctxAttach.Items[firstSlot], miRecentNone))
		{
			ctxAttach.Items.RemoveAt(firstSlot);
		}

		// At most 12 recent files are listed. With none, only the placeholder shows.
		var recent = AttachmentPlaces.RecentFiles(12);
		for (int i = 0; i < recent.Count; i++)
		{
			var item = new ToolStripMenuItem(Path.GetFileName(recent[i]))
			{
				Tag = recent[i],
				ToolTipText = recent[i]
			};
			item.Click += miRecentFile_Click;
			// New entries go in before miRecentNone, so the placeholder is still the end marker
			// the next time the menu opens.
			ctxAttach.Items.Insert(firstSlot + i, item);
		}
		miRecentNone.Visible = recent.Count == 0;
	}

	private void miRecentFile_Click(object sender, EventArgs e)
	{
		if (sender is ToolStripItem item && item.Tag is string path)
		{
			AttachFile(path);
		}
	}

	/// <summary>
	/// Listet die Favoritenordner neu auf: oben zum Öffnen, im Untermenü "Entfernen"
	/// noch einmal zum Löschen aus den Favoriten.
	/// </summary>
	private void miFavoriteFolders_DropDownOpening(object sender, EventArgs e)
	{
		// Every item above miFavoritesSeparator was generated on an earlier opening. The separator
		// must stay in the drop-down, or the loop empties the whole menu, including the fixed
		// items below it.
		while (miFavoriteFolders.DropDownItems.Count > 0 &&
			!ReferenceEquals(miFavoriteFolders.DropDownItems[0], miFavoritesSeparator))
		{
			miFavoriteFolders.DropDownItems.RemoveAt(0);
		}

		// Clear also detaches miFavoriteRemoveNone. It is added back below only when there are no
		// favourites, so it never sits next to real folder entries.
		miFavoriteRemove.DropDownItems.Clear();

		var folders = AttachmentPlaces.FavoriteFolders();
		for (int i = 0; i < folders.Count; i++)
		{
			var item = new ToolStripMenuItem(AttachmentPlaces.FolderCaption(folders[i]))
			{
				Tag = folders[i],
				ToolTipText = folders[i]
			};
			item.Click += miFavoriteFolder_Click;
			// Inserting at index i keeps the folders in list order above the separator.
			miFavoriteFolders.DropDownItems.Insert(i, item);

			var removeItem = new ToolStripMenuItem(folders[i])
			{
				Tag = folders[i]
			};
			removeItem.Click += miFavoriteRemoveFolder_Click;
			miFavoriteRemove.DropDownItems.Add(removeItem);
		}
		miFavoritesSeparator.Visible = folders.Count > 0;

		if (folders.Count == 0)
		{
			miFavoriteRemove.DropDownItems.Add(miFavoriteRemoveNone);
		}
		// With no favourites the submenu is disabled, and the placeholder inside it is only shown
		// for consistency.
		miFavoriteRemove.Enabled = folders.Count > 0;
	}

	private void miFavoriteFolder_Click(object sender, EventArgs e)
	{
		if (sender is ToolStripItem item && item.Tag is string path)
		{
			PickAttachments(path);
		}
	}

	private void miFavoriteAdd_Click(object sender, EventArgs e)
	{
		using var dialog = new FolderBrowserDialog
		{
			Description = L.T("Ordner zu den Favoriten hinzufügen"),
			UseDescriptionForTitle = true
		};
		if (dialog.ShowDialog(this) != DialogResult.OK)
		{
			return;
		}

		try
		{
			AttachmentPlaces.AddFavoriteFolder(dialog.SelectedPath);
		}
		catch (Exception ex)
		{
			MessageBox.Show(this,
				L.T("Der Ordner konnte nicht gespeichert werden:{0}{1}", Environment.NewLine, ex.Message),
				L.T("Favoriten"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
	}

	private void miFavoriteRemoveFolder_Click(object sender, EventArgs e)
	{
		if (sender is ToolStripItem item && item.Tag is string path)
		{
			AttachmentPlaces.RemoveFavoriteFolder(path);
		}
	}

	/// <summary>
	/// Bild-Einfüge-Knopfhandler — siehe <see cref="InsertInlineImageAsync"/>.
	/// </summary>
	private void miInsertImage_Click(object sender, EventArgs e)
		=> InsertInlineImageAsync();

	private void miPriorityHigh_Click(object sender, EventArgs e)
		=> Priority = EmailPriority.High;

	private void miPriorityNormal_Click(object sender, EventArgs e)
		=> Priority = EmailPriority.Normal;

	private void miPriorityLow_Click(object sender, EventArgs e)
		=> Priority = EmailPriority.Low;

	/// <summary>
	/// Passt den Haken im Menü "Priorität" an den aktuellen Wert (<see cref="Priority"/>) an.
	/// </summary>
	private void UpdatePriorityMenu()
	{
		// Returns if the menu items do not exist yet. Priority can be set before the designer
		// controls are created.
		if (miPriorityHigh == null)
		{
			return;
		}
		miPriorityHigh.Checked = _priority == EmailPriority.High;
		miPriorityNormal.Checked = _priority == EmailPriority.Normal;
		miPriorityLow.Checked = _priority == EmailPriority.Low;
	}

	/// <summary>
	/// Beim Öffnen des Menüs "Optionen" spiegeln seine Punkte (Quittungen, Antwortadresse,
	/// Cc/Bcc) die aktuellen Einstellungen der Nachricht.
	/// </summary>
	private void ctxOptions_Opening(object sender, CancelEventArgs e)
	{
		miReadReceipt.Checked = _requestReadReceipt;
		miDeliveryReceipt.Checked = _requestDeliveryReceipt;
		miReplyTo.Text = _replyTo == null
			? L.T("Antwortadresse festlegen...")
			: "Antwortadresse: " + _replyTo.Email;
		miShowCc.Checked = boxCc.Visible;
		miShowBcc.Checked = boxBcc.Visible;
		// The "save default sender" item and its separator are shown only when a database is
		// present.
		miSaveDefaultFrom.Available = MailDb != null;
		// Trennlinie und Punkt gehören nur mit der Datenbank zusammen
		miOptionsSeparator3.Available = MailDb != null;
	}

	/// <summary>
	/// "Standardabsender": der aktuell eingetragene Absender wird Standard für neue Nachrichten.
	/// Nur möglich, wenn eine Datenbank zur Verfügung steht.
	/// </summary>
	private async void miSaveDefaultFrom_Click(object sender, EventArgs e)
	{
		// MailDb is read once, so the check and the background work use the same instance.
		var db = MailDb;
		if (db == null)
		{
			return;
		}

		var from = From;
		// Only a non-empty address containing '@' is accepted; no other validation happens here.
		if (string.IsNullOrWhiteSpace(from.Email) || !from.Email.Contains('@'))
		{
			MessageBox.Show(this,
				"Bitte zuerst einen gültigen Absender eintragen, z. B. \"Max Muster <max@firma.at>\".",
				L.T("Standardabsender"), MessageBoxButtons.OK, MessageBoxIcon.Information);
			cmbFrom.Focus();
			return;
		}

		// The user name is read on the UI thread before the database work moves to the thread
		// pool.
		var userName = SignatureUserName;
		try
		{
			// The database calls run off the UI thread. The await resumes on the UI thread, so
			// lblStatus can be set afterwards.
			await Task.Run(() =>
			{
				var setting = db.UserMailSettings.GetOrCreate(userName);
				setting.FromName = from.Name ?? string.Empty;
				setting.FromEmail = from.Email;
				db.UserMailSettings.Upsert(setting);
			});
			// The cached setting for this user is invalidated so the new sender is used.
			TemplateCache?.InvalidateUserSetting(userName);
			lblStatus.Text = L.T("Standardabsender gespeichert: {0}", FormatContact(from));
		}
		catch (Exception ex)
		{
			_logger?.LogWarning(ex, L.T("Standardabsender konnte nicht gespeichert werden"));
			MessageBox.Show(this,
				L.T("Der Standardabsender konnte nicht gespeichert werden:{0}{1}",
					Environment.NewLine, ex.Message),
				L.T("Standardabsender"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
	}

	/// <summary>
	/// "Lesebestätigung anfordern" — der Zustand lebt in <see cref="_requestReadReceipt"/>.
	/// </summary>
	private void miReadReceipt_Click(object sender, EventArgs e)
	{
		_requestReadReceipt = !_requestReadReceipt;
		MarkDirty();
		UpdateRibbonState();
	}

	/// <summary>"Übermittlungsbestätigung anfordern" — siehe <see cref="miReadReceipt_Click"/>.</summary>
	private void miDeliveryReceipt_Click(object sender, EventArgs e)
	{
		_requestDeliveryReceipt = !_requestDeliveryReceipt;
		MarkDirty();
		UpdateRibbonState();
	}

	/// <summary>"Antwortadresse festlegen..." öffnet die Eingabe der Antwortadresse.</summary>
	private void miReplyTo_Click(object sender, EventArgs e)
		=> EditReplyTo();

	/// <summary>"CC anzeigen" blendet das Cc-Feld ein oder aus.</summary>
	private void miShowCc_Click(object sender, EventArgs e)
		=> ShowCcBcc(!boxCc.Visible, null, true);

	/// <summary>"BCC anzeigen" blendet das Bcc-Feld ein oder aus.</summary>
	private void miShowBcc_Click(object sender, EventArgs e)
		=> ShowCcBcc(null, !boxBcc.Visible, true);

	/// <summary>
	/// Beim Öffnen des Menüs "Format" werden Nachrichtenformat, Quelltextbearbeitung
	/// und Standardschrift an den Zustand des Editors angepasst.
	/// </summary>
	private void ctxFormat_Opening(object sender, CancelEventArgs e)
	{
		miHtml.Checked = !editor.PlainTextMode;
		miHtml.Enabled = editor.IsRichAvailable;
		miPlainText.Checked = editor.PlainTextMode;
		// Den HTML-Quelltext gibt es nur im HTML-Modus
		miEditHtmlSource.Enabled = editor.IsRichAvailable && !editor.PlainTextMode;
		// The notice is shown only when rich editing is unavailable and a reason text exists.
		var fallback = !editor.IsRichAvailable && editor.RichUnavailableReason != null;
		miFormatSeparator2.Visible = fallback;
		miRichUnavailable.Visible = fallback;
		if (fallback)
		{
			miRichUnavailable.Text = editor.RichUnavailableReason;
		}
		// The default font entry is listed when either store exists, but it can only be used while
		// rich editing is available.
		miDefaultFont.Available = MailDb != null || SenderFontSaver != null;
		miDefaultFont.Enabled = editor.IsRichAvailable;
	}

	/// <summary>
	/// "Standard-Schriftart für neue Nachrichten festlegen...": öffnet den
	/// Windows-Schriftdialog mit der aktuellen Grundschrift als Vorschlag und speichert
	/// die Auswahl als Standard.
	/// </summary>
	private async void miDefaultFont_Click(object sender, EventArgs e)
	{
		if (MailDb == null && SenderFontSaver == null)
		{
			return;
		}

		MailBaseFont font;
		using (var dialog = new FontDialog())
		using (var current = _baseFont.ToFont())
		{
			dialog.ShowColor = true;
			dialog.ShowEffects = true;
			dialog.FontMustExist = true;
			dialog.AllowVerticalFonts = false;
			dialog.MinSize = 6;
			dialog.MaxSize = 72;
			dialog.Font = current;
			dialog.Color = _baseFont.ToColor();
			if (dialog.ShowDialog(this) != DialogResult.OK)
			{
				return;
			}

			font = MailBaseFont.FromFont(dialog.Font, dialog.Color);
			// Der Schriftdialog kennt keinen Zeilenabstand; der bisherige bleibt erhalten.
			font = font with { LineHeight = _baseFont.LineHeight };
		}
		await SaveDefaultFontAsync(font, false);
	}

	/// <summary>
	/// Im Editor gewählte Standardschrift; wird wie bei <see cref="miDefaultFont_Click"/> gespeichert.
	/// </summary>
	private async void editor_DefaultFontPicked(object? sender, MailBaseFont font)
	{
		// Der bisherige Zeilenabstand bleibt erhalten.
		await SaveDefaultFontAsync(font with { LineHeight = _baseFont.LineHeight }, false);
	}

	/// <summary>
	/// Menü "Zeilenabstand": setzt den Abstand am aktuellen Absatz; mit Datenbank oder
	/// Absender-Speicher lässt er sich zusätzlich als Standard für neue Nachrichten speichern.
	/// </summary>
	private void ctxLineSpacing_Opening(object sender, CancelEventArgs e)
	{
		// The menu is rebuilt on every opening, so Clear discards the previous items and their
		// handlers.
		ctxLineSpacing.Items.Clear();
		foreach (var height in MailBaseFont.LineHeights)
		{
			var lineHeight = height;
			ctxLineSpacing.Items.Add(new ToolStripMenuItem(MailBaseFont.LineHeightText(lineHeight),
				null, async (_, _) => await SetLineHeightAsync(lineHeight)));
		}
		ctxLineSpacing.Items.Add(new ToolStripMenuItem(L.T("Wie der übrige Text"),
			null, async (_, _) => await SetLineHeightAsync(0)));

		if (MailDb == null && SenderFontSaver == null)
		{
			return;
		}
		// Nur mit Datenbank oder Absender-Speicher wird der Zeilenabstand auch als Standard für neue
		// Nachrichten gespeichert.
		var defaultMenu = new ToolStripMenuItem(L.T("Standard für neue Nachrichten"));
		// A leading 0 stands for "no line height". The entry matching the current base font's line
		// height is checked.
		foreach (var height in MailBaseFont.LineHeights.Prepend(0d))
		{
			var lineHeight = height;
			var text = lineHeight > 0 ? MailBaseFont.LineHeightText(lineHeight) : L.T("Ohne Angabe");
			defaultMenu.DropDownItems.Add(new ToolStripMenuItem(text, null,
				async (_, _) => await SaveDefaultFontAsync(_baseFont with { LineHeight = lineHeight }, true))
				{ Checked = _baseFont.LineHeight == lineHeight });
		}
		ctxLineSpacing.Items.Add(new ToolStripSeparator());
		ctxLineSpacing.Items.Add(defaultMenu);
	}

	/// <summary>Setzt den Zeilenabstand nur am aktuellen Absatz.</summary>
	private async Task SetLineHeightAsync(double lineHeight)
	{
		await editor.SetLineHeightAsync(lineHeight, false);
		MarkDirty();
	}

	private static string LineHeightStatus(MailBaseFont font)
		=> font.LineHeight > 0 ? MailBaseFont.LineHeightText(font.LineHeight) : L.T("Ohne Angabe");

	/// <summary>
	/// Übernimmt die Grundschrift in den Editor und in die Schriftartenlisten.
	/// </summary>
	private async Task ApplyBaseFontAsync(MailBaseFont font)
	{
		_baseFont = font;
		await editor.SetBaseStyleAsync(font.Css);

		// Same suppression as in SelectDefaultFont. Only the lists are updated here, because the
		// editor already received the font above.
		_suppressFontEvents = true;
		try
		{
			// A family or size missing from the list is added first. Setting SelectedItem to a
			// value that is not in the Items collection would not select it.
			if (!cmbFontFamily.Items.Contains(font.Family))
			{
				cmbFontFamily.Items.Add(font.Family);
			}
			cmbFontFamily.SelectedItem = font.Family;

			if (!cmbFontSize.Items.Contains(font.SizeText))
			{
				cmbFontSize.Items.Add(font.SizeText);
			}
			cmbFontSize.SelectedItem = font.SizeText;
		}
		finally
		{
			_suppressFontEvents = false;
		}
	}

	/// <summary>Format ▸ HTML-Format.</summary>
	private void miHtml_Click(object sender, EventArgs e)
		=> SetPlainTextMode(false);

	/// <summary>Format ▸ Text-Format.</summary>
	private void miPlainText_Click(object sender, EventArgs e)
		=> SetPlainTextMode(true);

	/// <summary>
	/// "HTML-Quelltext bearbeiten": zeigt den HTML-Rohtext der Nachricht zum Bearbeiten.
	/// </summary>
	private void miEditHtmlSource_Click(object sender, EventArgs e)
		=> EditHtmlSourceAsync();

	/// <summary>
	/// Das Vorlagenmenü wird beim Aufklappen gefüllt.
	/// </summary>
	private void ctxTemplate_Opening(object sender, CancelEventArgs e)
	{
		FillTemplateMenu();
		if (TemplateManager != null)
		{
			// FillTemplateMenu clears all items, including these shared manage items, so they are
			// appended again on every opening.
			ctxTemplate.Items.Add(miManageTemplatesSeparator);
			ctxTemplate.Items.Add(miManageTemplates);
		}
		else
		{
			AppendManageItem(ctxTemplate, miManageTemplatesSeparator, miManageTemplates);
		}
	}

	private void FillTemplateMenu()
	{
		ctxTemplate.Items.Clear();
		List<MailTemplateInfo> templates;
		try
		{
			if (TemplateProvider != null)
			{
				templates = TemplateProvider().ToList();
			}
			else
			{
				var loading = StartLoadingDatabaseTemplates();
				// While the database load is still running, only a disabled notice appears.
				// Opening the menu again after the load finishes shows the templates.
				if (!loading.IsCompleted)
				{
					ctxTemplate.Items.Add(new ToolStripMenuItem(L.T("Vorlagen werden geladen...")) { Enabled = false });
					return;
				}
				if (!loading.IsCompletedSuccessfully)
				{
					_logger?.LogWarning(loading.Exception, L.T("Vorlagen konnten nicht aus der Datenbank gelesen werden"));
					ctxTemplate.Items.Add(new ToolStripMenuItem(L.T("Vorlagen konnten nicht geladen werden")) { Enabled = false });
					return;
				}
				// Result does not block here, because the task has already completed successfully.
				templates = loading.Result;
			}
		}
		catch (Exception ex)
		{
			// Nur diesen Menüaufbau abbrechen; der Rest des Fensters bleibt bedienbar.
			_logger?.LogWarning(ex, L.T("Vorlagen konnten nicht gelesen werden"));
			ctxTemplate.Items.Add(new ToolStripMenuItem(ex.Message) { Enabled = false });
			return;
		}

		if (templates.Count == 0)
		{
			ctxTemplate.Items.Add(new ToolStripMenuItem(L.T("Keine Vorlagen hinterlegt")) { Enabled = false });
			return;
		}

		foreach (var template in templates)
		{
			var templateId = template.Id;
			ctxTemplate.Items.Add(new ToolStripMenuItem(
				string.IsNullOrWhiteSpace(template.Description) ? templateId : template.Description,
				null, (_, _) => LoadTemplate(templateId)));
		}
	}

	/// <summary>
	/// Das Signaturmenü wird beim Aufklappen gefüllt.
	/// </summary>
	private void ctxSignature_Opening(object sender, CancelEventArgs e)
	{
		// As with templates, the fill clears the manage items, so they are appended afterwards.
		FillSignatureMenu();
		if (SignatureManager != null)
		{
			ctxSignature.Items.Add(miManageSignaturesSeparator);
			ctxSignature.Items.Add(miManageSignatures);
		}
		else
		{
			AppendManageItem(ctxSignature, miManageSignaturesSeparator, miManageSignatures);
		}
	}

	private void FillSignatureMenu()
	{
		ctxSignature.Items.Clear();
		List<MailSignature> signatures;
		try
		{
			if (SignatureProvider != null)
			{
				signatures = SignatureProvider().ToList();
			}
			else
			{
				var loading = StartLoadingDatabaseSignatures();
				if (!loading.IsCompleted)
				{
					ctxSignature.Items.Add(new ToolStripMenuItem(L.T("Signaturen werden geladen...")) { Enabled = false });
					return;
				}
				if (!loading.IsCompletedSuccessfully)
				{
					_logger?.LogWarning(loading.Exception, L.T("Signaturen konnten nicht aus der Datenbank gelesen werden"));
					ctxSignature.Items.Add(new ToolStripMenuItem(L.T("Signaturen konnten nicht geladen werden")) { Enabled = false });
					return;
				}
				signatures = loading.Result
					.Select(x => new MailSignature(x.Name, x.Html)).ToList();
			}
		}
		catch (Exception ex)
		{
			_logger?.LogWarning(ex, L.T("Signaturen konnten nicht gelesen werden"));
			// Ohne gelesene Signaturen weiter; die Standardsignatur kann trotzdem erscheinen.
			signatures = new List<MailSignature>();
		}

		// Die eingestellte Standardsignatur steht oben, wenn sie nicht schon in der Liste ist.
		if (!string.IsNullOrWhiteSpace(DefaultSignatureHtml)
			&& signatures.All(s => s.Html != DefaultSignatureHtml))
		{
			signatures.Insert(0, new MailSignature(L.T("Standardsignatur"), DefaultSignatureHtml));
		}

		if (signatures.Count == 0)
		{
			ctxSignature.Items.Add(new ToolStripMenuItem(L.T("Keine Signatur hinterlegt")) { Enabled = false });
			return;
		}

		foreach (var signature in signatures)
		{
			var signatureHtml = signature.Html;
			ctxSignature.Items.Add(new ToolStripMenuItem(signature.Name, null, (_, _) =>
			{
				// The flag is set before the replace starts. The replace runs as fire-and-forget,
				// so its exceptions are not observed here.
				_signatureChosen = true;
				_ = ReplaceSignatureAsync(signatureHtml);
			}));
		}
	}

	/// <summary>Ersetzt die bisherige Signatur im Editor durch die gewählte.</summary>
	private async Task ReplaceSignatureAsync(string html)
	{
		// The previous signature HTML is passed to the editor so it can locate and replace it.
		// _currentSignature is updated before the await.
		var oldSignature = _currentSignature;
		_currentSignature = html;
		await editor.ReplaceSignatureAsync(_signatureId, oldSignature, html);
	}

	protected override void OnDpiChanged(DpiChangedEventArgs e)
	{
		base.OnDpiChanged(e);
		// The row heights are rescaled relative to the previous DPI. For example, 96 to 144 DPI
		// gives a scale of 1.5, so a 40-pixel row becomes 60. Repeated changes compound, which
		// brings the row back to its base height when the DPI returns to its old value.
		float scale = (float)e.DeviceDpiNew / e.DeviceDpiOld;
		_ribbonRowHeight *= scale;
		_commandBarRowHeight *= scale;
		_formatBarRowHeight *= scale;
		ApplyRibbonVisibility();
		if (barFormat.Visible)
		{
			// The format bar height is applied again so its row picks up the rescaled value.
			SetFormatBarVisible(true);
		}
	}

	/// <summary>Zeigt entweder das Menüband oder die Befehlsleiste.</summary>
	private void ApplyRibbonVisibility()
	{
		// Layout is suspended so that both row heights change in a single layout pass.
		tlpRoot.SuspendLayout();
		ribbon.Visible = _ribbonVisible;
		barCommand.Visible = !_ribbonVisible;
		// The hidden bar's row gets height 0 so it takes up no space.
		tlpRoot.RowStyles[tlpRoot.GetRow(ribbon)].Height = _ribbonVisible ? _ribbonRowHeight : 0f;
		tlpRoot.RowStyles[tlpRoot.GetRow(barCommand)].Height = _ribbonVisible ? 0f : _commandBarRowHeight;
		tlpRoot.ResumeLayout(true);
		if (_ribbonVisible)
		{
			// Ribbon state is only refreshed while the ribbon is shown.
			UpdateRibbonState();
		}
	}
}
