/*
 * Keeps a list of mail attachments and shows one tile for each attachment that is not inline,
 * while inline images stay in the list without a tile. Every change to the list goes through
 * RebuildTiles, which throws away all tiles, builds new ones wired to remove, open and save, asks
 * the parent to lay out again and raises AttachmentsChanged. OnLayout places the tiles in rows.
 * GetPreferredSize reports the height of at most two rows, or zero when there are no tiles. Tiles
 * only raise events; the strip does the file work, opening through a temporary copy and saving
 * through a dialog.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using WelnoTix.Localization;
using MimeKit;

namespace WelnoTix.MailClient.Winform.Controls;

/// <summary>
/// Leiste mit Anhangs-Kacheln (Chip-Layout). Schrumpft auf 0 Höhe, wenn nichts anhängt.
/// Inline-Bilder werden mitgeführt, aber nicht als Kachel gezeigt.
/// </summary>
[ToolboxItem(true)]
public class AttachmentStrip : Panel
{
	/// <summary>Öffnet den Anhang schon beim Einzel-Klick statt erst beim Doppelklick.</summary>
	public static bool OpenWithSingleClick { get; set; }

	/// <summary>
	/// OnLayout and GetPreferredSize both use these values, so the height they compute and the
	/// positions they set stay in step when one is changed.
	/// </summary>
	private const int TileWidth = 218;
	private const int TileHeight = 48;
	private const int Gap = 6;
	private const int MaxRows = 2;

	/// <summary>
	/// Holds inline images as well; the list order is the tile order, and inline images added later
	/// come last.
	/// </summary>
	private readonly List<EmailAttachment> _attachments = new();

	public AttachmentStrip()
	{
		SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		BackColor = MailTheme.HeaderBackground;
		AutoScroll = true;
		AllowDrop = true;
		Padding = new Padding(8, 6, 8, 6);
	}

	[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public IReadOnlyList<EmailAttachment> Attachments => _attachments;

	/// <summary>
	/// Inline images count toward the total, and a null Content counts as zero; the sum is a long
	/// so that many large attachments cannot overflow an int.
	/// </summary>
	[Browsable(false)]
	public long TotalSize => _attachments.Sum(a => (long)(a.Content?.Length ?? 0));

	/// <summary>
	/// Equals the number of tiles that RebuildTiles creates.
	/// </summary>
	[Browsable(false)]
	public int VisibleCount => _attachments.Count(a => !a.IsInline);

	public event EventHandler? AttachmentsChanged;

	public void Add(EmailAttachment? attachment)
	{
		if (attachment is null || string.IsNullOrWhiteSpace(attachment.FileName))
			return;

		_attachments.Add(attachment);
		RebuildTiles();
	}

	/// <summary>
	/// The whole file is read into memory now, so later changes to the file on disk do not reach
	/// the attachment; an exception while reading goes to the caller.
	/// </summary>
	public EmailAttachment? AddFile(string path)
	{
		if (!File.Exists(path))
			return null;

		var info = new FileInfo(path);
		var attachment = new EmailAttachment
		{
			FileName = info.Name,
			Content = File.ReadAllBytes(path),
			ContentType = MimeTypes.FromFileName(info.Name),
		};
		_attachments.Add(attachment);
		RebuildTiles();
		return attachment;
	}

	public void Remove(EmailAttachment attachment)
	{
		// Only an attachment that was actually in the list causes a rebuild and an
		// AttachmentsChanged event.
		if (_attachments.Remove(attachment))
			RebuildTiles();
	}

	public void ClearAttachments()
	{
		_attachments.Clear();
		RebuildTiles();
	}

	/// <summary>Inline-Bilder (vom HTML-Editor hochgeladene Grafiken) zu den Anhängen rechnen.</summary>
	public void SetInlineImages(IEnumerable<EmailAttachment> inlineImages)
	{
		// Replaces all earlier inline entries instead of adding to them, so calling this again
		// with the current set of images leaves no duplicates.
		_attachments.RemoveAll(a => a.IsInline);
		_attachments.AddRange(inlineImages);
		RebuildTiles();
	}

	/// <summary>
	/// Always rebuilds from scratch; each handler captures its attachment object rather than an
	/// index, so removing one tile cannot make another tile act on the wrong entry.
	/// </summary>
	private void RebuildTiles()
	{
		SuspendLayout();

		// Alte Kacheln entfernen und freigeben.
		foreach (var obsolete in Controls.OfType<AttachmentTile>().ToList())
		{
			Controls.Remove(obsolete);
			obsolete.Dispose();
		}

		foreach (var attachment in _attachments.Where(a => !a.IsInline))
		{
			var tile = new AttachmentTile(attachment);
			tile.RemoveRequested += (_, _) => Remove(attachment);
			tile.OpenRequested += (_, _) => OpenAttachment(attachment);
			tile.SaveRequested += (_, _) => SaveAttachment(attachment);
			Controls.Add(tile);
		}

		ResumeLayout(true);
		PerformLayout();
		// Die Höhe hängt an der Kachelzahl — das Layout des Elternelements neu anstoßen.
		Parent?.PerformLayout(this, nameof(Height));
		// Also raised for ClearAttachments on an empty list, since the rebuild does not check
		// whether anything changed.
		AttachmentsChanged?.Invoke(this, EventArgs.Empty);
	}

	protected override void OnLayout(LayoutEventArgs levent)
	{
		var x = Padding.Left;
		var y = Padding.Top;
		// The first tile of a row is always placed, so a strip narrower than one tile still shows
		// one tile per row. With a client width of 460 and padding of 8 on each side, tile two
		// ends at 448, which is within 452, but tile three would end at 672 and wraps, which gives
		// two tiles per row.
		var maxRight = Math.Max(TileWidth, ClientSize.Width - Padding.Horizontal);

		foreach (var tile in Controls.OfType<AttachmentTile>())
		{
			if (x > Padding.Left && x + TileWidth > maxRight + Padding.Left)
			{
				x = Padding.Left;
				y += TileHeight + Gap;
			}

			tile.SetBounds(x, y, TileWidth, TileHeight);
			x += TileWidth + Gap;
		}

		base.OnLayout(levent);
	}

	public override Size GetPreferredSize(Size proposedSize)
	{
		var count = Controls.OfType<AttachmentTile>().Count();
		if (count == 0)
			return new Size(proposedSize.Width, 0);

		// A proposed width of 40 or less is not treated as a real offer, so the current Width is
		// used instead.
		var width = proposedSize.Width > 40 ? proposedSize.Width : Width;
		// Uses the same fit rule as OnLayout: n tiles fit when n*(218+6) ≤ width−16+6. Width 460
		// gives 450/224 = 2 tiles per row; five tiles make 3 rows, two of them shown, so the
		// height is 2*48+6+12 plus the scroll bar.
		var perRow = Math.Max(1, (width - Padding.Horizontal + Gap) / (TileWidth + Gap));
		var rows = (int)Math.Ceiling(count / (double)perRow);
		var shown = Math.Min(rows, MaxRows);
		// Bei mehr Anhängen als zwei Zeilen sichtbar: Scrollleiste einrechnen.
		var overflow = rows > MaxRows ? SystemInformation.HorizontalScrollBarHeight : 0;
		return new Size(width, shown * TileHeight + (shown - 1) * Gap + Padding.Vertical + overflow);
	}

	private void OpenAttachment(EmailAttachment attachment)
	{
		try
		{
			// Each open gets a new GUID folder, so two attachments with the same name do not
			// collide and a copy that is already open in another program is not overwritten.
			var tempDir = Path.Combine(Path.GetTempPath(), "WelnoTixMail", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(tempDir);
			var root = Path.GetFullPath(tempDir);
			// GetFileName drops any directory part of the name, and the StartsWith check rejects
			// any name that still resolves outside the new folder.
			var path = Path.GetFullPath(Path.Combine(root, Path.GetFileName(attachment.FileName)));
			if (!path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
				throw new IOException(L.T("Ungültiger Dateiname: {0}", attachment.FileName));
			File.WriteAllBytes(path, attachment.Content);
			Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
		}
		catch (Exception ex)
		{
			MessageBox.Show(L.T("Der Anhang konnte nicht geöffnet werden: {0}", ex.Message),
				L.T("Anhang"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
	}

	private void SaveAttachment(EmailAttachment attachment)
	{
		using var dialog = new SaveFileDialog { FileName = attachment.FileName, Title = L.T("Anhang speichern") };
		if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
			return;

		// The dialog has already asked about overwriting the name it returned, so this code asks
		// again only when KeepExtension changed that name.
		var path = KeepExtension(dialog.FileName, attachment.FileName);
		if (path != dialog.FileName && File.Exists(path) &&
			MessageBox.Show(FindForm(), L.T("„{0}“ ist bereits vorhanden. Ersetzen?", Path.GetFileName(path)),
				L.T("Anhang speichern"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
			return;

		try
		{
			File.WriteAllBytes(path, attachment.Content);
		}
		catch (Exception ex)
		{
			MessageBox.Show(L.T("Der Anhang konnte nicht gespeichert werden: {0}", ex.Message),
				L.T("Anhang"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
	}

	/// <summary>Die Speicher-Dialoge setzen die Endung je Typ gesondert und hinten dran — ohne
	/// eine konkret gewählte Dateiart bleibt der Name ohne Endung. Die ursprüngliche Endung des
	/// Anhangs bleibt erhalten, sofern sie nicht bereits vom Namen gedeckt ist.</summary>
	private static string KeepExtension(string path, string originalName)
	{
		var wanted = Path.GetExtension(originalName);
		var current = Path.GetExtension(path);
		// Attachment "a.pdf" saved as "a" gets ".pdf" added, and "a." becomes "a.pdf" through the
		// TrimEnd below. "a.txt" becomes "a.txt.pdf" because its MIME type differs from the one
		// for ".pdf". A saved name with the extension ".jpeg" for an original with ".jpg" stays as
		// it is, since both map to the same type.
		if (wanted.Length <= 1 || current.Equals(wanted, StringComparison.OrdinalIgnoreCase))
			return path;

		// Dialoge übersetzen nur Endungen, die sie kennen; eine unbekannte steht unverändert im
		// Namen ("meldung.200420131") und ist damit genauso falsch wie gar keine.
		var mime = MimeKit.MimeTypes.GetMimeType(originalName);
		// When the original extension maps to application/octet-stream, this check never passes,
		// so the original extension is added unless the saved name already ends with it.
		if (current.Length > 1 && mime != "application/octet-stream" &&
			MimeKit.MimeTypes.GetMimeType(path).Equals(mime, StringComparison.OrdinalIgnoreCase))
			return path;

		return path.TrimEnd('.') + wanted;
	}

	protected override void OnDragEnter(DragEventArgs drgevent)
	{
		base.OnDragEnter(drgevent);
		// Only file drops are accepted, and they are copied; other dragged data shows the no-drop
		// cursor.
		drgevent.Effect = drgevent.Data?.GetDataPresent(DataFormats.FileDrop) == true
			? DragDropEffects.Copy
			: DragDropEffects.None;
	}

	protected override void OnDragDrop(DragEventArgs drgevent)
	{
		base.OnDragDrop(drgevent);
		if (drgevent.Data?.GetData(DataFormats.FileDrop) is not string[] files)
			return;
		// Folders and missing paths are skipped, and each file triggers its own rebuild and
		// AttachmentsChanged event.
		foreach (var file in files.Where(File.Exists))
			AddFile(file);
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		using var line = new Pen(MailTheme.Border);
		// Draws the separator line along the top edge against the content above.
		e.Graphics.DrawLine(line, 0, 0, Width, 0);
	}
}

/// <summary>Einzelne Anhangs-Kachel mit Endungs-Kachel, Dateiname, Grösse und Entfernen-Knopf.</summary>
internal class AttachmentTile : Control
{
	private readonly EmailAttachment _attachment;
	private bool _hover;
	private bool _hoverClose;
	/// <summary>
	/// Set in OnSizeChanged and used both to test where the mouse is and to paint the remove
	/// button.
	/// </summary>
	private Rectangle _closeBounds;

	public AttachmentTile(EmailAttachment attachment)
	{
		_attachment = attachment;
		SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		Font = MailTheme.UiFont;
		Cursor = Cursors.Hand;

		// The menu raises the same events as the mouse actions, so the strip's handlers serve
		// both.
		var menu = new ContextMenuStrip();
		MailTheme.Apply(menu);
		menu.Items.Add(L.T("Öffnen"), null, (_, _) => OpenRequested?.Invoke(this, EventArgs.Empty));
		menu.Items.Add(L.T("Speichern unter..."), null, (_, _) => SaveRequested?.Invoke(this, EventArgs.Empty));
		menu.Items.Add(new ToolStripSeparator());
		menu.Items.Add(L.T("Entfernen"), null, (_, _) => RemoveRequested?.Invoke(this, EventArgs.Empty));
		ContextMenuStrip = menu;
	}

	public event EventHandler? RemoveRequested;
	public event EventHandler? OpenRequested;
	public event EventHandler? SaveRequested;

	protected override void OnSizeChanged(EventArgs e)
	{
		base.OnSizeChanged(e);
		// For a tile 218 wide this places a 16-pixel square at x 194, y 6.
		_closeBounds = new Rectangle(Width - 24, 6, 16, 16);
	}

	protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); _hover = true; Invalidate(); }
	protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); _hover = false; _hoverClose = false; Invalidate(); }

	protected override void OnMouseMove(MouseEventArgs e)
	{
		base.OnMouseMove(e);
		var close = _closeBounds.Contains(e.Location);
		if (close != _hoverClose) { _hoverClose = close; Invalidate(); }
	}

	protected override void OnMouseClick(MouseEventArgs e)
	{
		base.OnMouseClick(e);
		if (e.Button != MouseButtons.Left)
			return;
		// A left click on the remove area always removes the attachment; anywhere else it opens
		// the attachment only when single-click opening is on.
		if (_closeBounds.Contains(e.Location))
			RemoveRequested?.Invoke(this, EventArgs.Empty);
		else if (AttachmentStrip.OpenWithSingleClick)
			OpenRequested?.Invoke(this, EventArgs.Empty);
	}

	protected override void OnMouseDoubleClick(MouseEventArgs e)
	{
		base.OnMouseDoubleClick(e);
		// The remove area is left out here, so a quick double click on it does not also open the
		// attachment.
		if (!AttachmentStrip.OpenWithSingleClick && !_closeBounds.Contains(e.Location))
			OpenRequested?.Invoke(this, EventArgs.Empty);
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		var g = e.Graphics;
		var rect = new Rectangle(0, 0, Width - 1, Height - 1);
		MailTheme.FillRounded(g, rect, 4, _hover ? Color.White : MailTheme.TileBackground, MailTheme.Border);

		// Endungs-Kachel links.
		var ext = Path.GetExtension(_attachment.FileName).TrimStart('.').ToUpperInvariant();
		if (ext.Length > 4)
			ext = ext[..4];
		var badge = new Rectangle(8, (Height - 30) / 2, 30, 30);
		MailTheme.FillRounded(g, badge, 4, ColorForExtension(ext));
		TextRenderer.DrawText(g, ext.Length == 0 ? "?" : ext, MailTheme.SmallFont, badge, Color.White,
			TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

		var textLeft = badge.Right + 8;
		// With a tile width of 218 the text starts at 46 and ends at 190, a width of 144; Math.Max
		// keeps at least 10 pixels on very narrow tiles.
		var textWidth = _closeBounds.Left - 4 - textLeft;
		var nameRect = new Rectangle(textLeft, 7, Math.Max(10, textWidth), 17);
		TextRenderer.DrawText(g, _attachment.FileName, MailTheme.UiFont, nameRect, MailTheme.Text,
			TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
		var sizeRect = new Rectangle(textLeft, nameRect.Bottom, nameRect.Width, 15);
		TextRenderer.DrawText(g, MimeTypes.FormatSize(_attachment.Content?.Length ?? 0), MailTheme.SmallFont,
			sizeRect, MailTheme.TextMuted, TextFormatFlags.VerticalCenter);

		if (_hover)
		{
			if (_hoverClose)
				MailTheme.FillRounded(g, _closeBounds, 8, Color.FromArgb(240, 224, 222));
			MailIcons.Draw(g, MailIcon.Remove, _closeBounds, _hoverClose ? MailTheme.Danger : MailTheme.TextMuted);
		}
	}

	/// <summary>Die Endungs-Kachel trägt je Dateiart eine eigene Farbe, so lässt sich der Typ
	/// auch ohne Lesen der Endung erkennen.</summary>
	private static Color ColorForExtension(string ext) => ext switch
	{
		"PDF" => Color.FromArgb(0xC4, 0x3B, 0x2E),
		"DOC" or "DOCX" or "RTF" or "ODT" => Color.FromArgb(0x2B, 0x57, 0x9A),
		"XLS" or "XLSX" or "CSV" or "ODS" => Color.FromArgb(0x21, 0x73, 0x46),
		"PPT" or "PPTX" => Color.FromArgb(0xC6, 0x59, 0x11),
		"ZIP" or "RAR" or "7Z" => Color.FromArgb(0x9A, 0x72, 0x14),
		"PNG" or "JPG" or "JPEG" or "GIF" or "BMP" or "WEBP" or "TIF" or "TIFF" => Color.FromArgb(0x78, 0x48, 0xA0),
		"EML" or "MSG" => Color.FromArgb(0x0F, 0x6C, 0xBD),
		"LOG" or "TXT" or "XML" or "JSON" => Color.FromArgb(0x5A, 0x60, 0x68),
		_ => Color.FromArgb(0x70, 0x75, 0x7A),
	};
}
