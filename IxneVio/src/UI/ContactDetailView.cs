/*
 * Draws a scrollable contact card and measures it with the same code. Render runs twice for this:
 * with draw false from UpdateLayoutSize, to size AutoScrollMinSize, and with draw true from
 * OnPaint, shifted by the scroll position. Each pass rebuilds _links, storing hit rectangles in
 * unscrolled content coordinates. LinkAt maps mouse points back into those coordinates, and the
 * mouse handlers use the resulting index both for the hover underline and to raise LinkClicked.
 * Group contacts list their members; other contacts list mail, phone, address and extra fields;
 * categories and notes follow for both.
 */
using System.ComponentModel;
using System.Globalization;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Kontaktdetails mit Outlook-ähnlicher Kartenansicht – Name, Anzeige der Modellfelder
/// (Telefon, Adressen, Job, Web, Notizen …) und Gruppenmitglieder. E-Mail-Adressen und
/// Webseiten sind anklickbar und lösen <see cref="LinkClicked"/> aus.
/// </summary>
public class ContactDetailView : ScrollableControl
{
    /// <summary>
    /// Shared by every instance for the lifetime of the process.
    /// </summary>
    private static readonly Font NameFont = new("Segoe UI Semibold", 15f);
    private static readonly Font SectionFont = new("Segoe UI Semibold", 9f);

    private ContactItem? _contact;
    /// <summary>
    /// Cleared and refilled by every Render call, so entries always match the last pass. Y values
    /// have the scroll offset removed, so a rectangle stays valid while the view scrolls.
    /// </summary>
    private readonly List<(Rectangle Bounds, ContactLinkEventArgs Link)> _links = [];
    /// <summary>
    /// Index into _links, or -1 when no link is hovered; Row compares it with each link's index to
    /// choose the underlined font.
    /// </summary>
    private int _hoverLink = -1;

    public ContactDetailView()
    {
        // ResizeRedraw repaints on every size change, because widths and wrapping depend on
        // ClientSize.
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint
               | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        AutoScroll = true;
    }

    /// <summary>Anklicken eines Links (E-Mail, Webseite).</summary>
    public event ContactLinkEventHandler? LinkClicked;

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ContactItem? Contact
    {
        get => _contact;
        set
        {
            // Scrolling resets to the top before measuring, so a newly shown contact always starts
            // at its header.
            _contact = value;
            AutoScrollPosition = Point.Empty;
            UpdateLayoutSize();
            Invalidate();
        }
    }

    /// <summary>
    /// Kategorie-Farben der Kategorienliste.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IReadOnlyDictionary<string, Color>? CategoryColors { get; set; }

    [DefaultValue("Kein Kontakt ausgewählt")]
    public string EmptyText
    {
        get => _emptyText;
        // Null becomes an empty string, so OnPaint never draws a null text.
        set { _emptyText = value ?? string.Empty; Invalidate(); }
    }
    private string _emptyText = L.T("Kein Kontakt ausgewählt");

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        UpdateLayoutSize();        // Breite ändert die Höhe
        Invalidate();
    }

    protected override void OnScroll(ScrollEventArgs se)
    {
        base.OnScroll(se);
        // Render offsets everything by AutoScrollPosition, so the whole client area has to be
        // repainted after a scroll.
        Invalidate();
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);   // scrollt AutoScrollMinSize
        Invalidate();
    }

    private void UpdateLayoutSize()
    {
        // No measuring happens until the handle exists, and OnHandleCreated repeats it then. With
        // no contact the scroll area collapses.
        if (!IsHandleCreated || _contact == null)
        {
            AutoScrollMinSize = Size.Empty;
            return;
        }
        using var g = CreateGraphics();
        // Offset 0 and no drawing turn Render into a pure height measurement; width 0 in the size
        // prevents horizontal scrolling.
        int h = Render(g, draw: false, offsetY: 0);
        AutoScrollMinSize = new Size(0, h);
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        UpdateLayoutSize();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.Clear(BackColor);
        if (_contact == null)
        {
            // The empty text is centred in a fixed band starting 40 px from the top.
            TextRenderer.DrawText(e.Graphics, EmptyText, Font, new Rectangle(0, 40, ClientSize.Width, 40),
                Theme.TextMuted, TextFormatFlags.HorizontalCenter | TextFormatFlags.WordBreak);
            return;
        }
        // AutoScrollPosition.Y is zero or negative, so the content moves up as the user scrolls
        // down.
        Render(e.Graphics, draw: true, offsetY: AutoScrollPosition.Y);
    }

    /// <summary>
    /// Zeichnet bzw. vermisst die Karte. Liefert die Gesamthöhe, sammelt die
    /// anklickbaren Werte in <see cref="_links"/> (Koordinaten um den Scrollversatz bereinigt).
    /// </summary>
    private int Render(Graphics g, bool draw, int offsetY)
    {
        // Both callers have already checked _contact for null.
        var c = _contact!;
        _links.Clear();
        // Content spans x 20 to 20 + width. For a 400 px client, width is 360 and the right edge
        // is 380; it never drops below 160.
        int width = Math.Max(160, ClientSize.Width - 40);
        // y starts at offsetY, so drawing happens in client coordinates; the return value
        // subtracts offsetY again.
        int y = offsetY;

        var flags = TextFormatFlags.Left | TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix;

        // --- Kopf: Hintergrundband + Name ------------------------------------
        if (draw)
        {
            using var band = new SolidBrush(Theme.AccentLight);
            g.FillRectangle(band, 0, y, ClientSize.Width, 132);
            // Avatar am dezenten Band, unabhängig von der Texthöhe darunter.
            ContactVisuals.DrawAvatar(g, new Rectangle(20, y + 18, 96, 96), c);
        }
        // Name/Jobline/Firma beginnen rechts des Avatars.
        int textLeft = 132;
        int textWidth = Math.Max(60, ClientSize.Width - textLeft - 20);
        int hy = y + 22;
        // The name wraps but is capped at 56 px. The measured height plus 2 px moves hy down for
        // the next line.
        hy += Measured(g, draw, c.FileAs, NameFont, Theme.Text, textLeft, hy, textWidth, flags | TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis, 56) + 2;
        if (c.IsGroup)
        {
            // hy is not advanced because nothing follows the group line.
            Measured(g, draw, c.Members.Count == 1 ? L.T("Kontaktgruppe · 1 Mitglied") : L.T("Kontaktgruppe · {0} Mitglieder", c.Members.Count), Font, Theme.TextMuted, textLeft, hy, textWidth, flags, 20);
        }
        else
        {
            string job = ContactVisuals.JobLine(c);
            if (job.Length > 0)
            {
                hy += Measured(g, draw, job, Font, Theme.Text, textLeft, hy, textWidth, flags | TextFormatFlags.EndEllipsis, 20) + 2;
            }
            if (c.Company.Length > 0)
            {
                Measured(g, draw, c.Company, Font, Theme.TextMuted, textLeft, hy, textWidth, flags | TextFormatFlags.EndEllipsis, 20);
            }
        }
        // The header is a fixed 144 px. The text caps stay inside the 132 px band: 22 + 56 + 2 +
        // 20 + 2 + 20 = 122.
        y += 144;

        // --- Gruppenmitglieder -------------------------------------------------
        if (c.IsGroup)
        {
            // Each member becomes an e-mail link; an empty name falls back to the label "E-Mail".
            Section(L.T("Mitglieder"), AppIcon.People);
            if (c.Members.Count == 0)
            {
                // Gruppe ohne zugeordnete Mitglieder.
                Row(string.Empty, L.T("(keine Mitglieder)"), null);
            }
            foreach (var m in c.Members)
            {
                Row(m.Name.Length > 0 ? m.Name : "E-Mail", m.Address, new ContactLinkEventArgs(ContactLinkKind.Email, m.Address, m.Name));
            }
            y += 8;
        }
        else
        {
            // --- Kommunikation: nur tatsächlich vorhandene Werte -------------------
            var mails = c.Emails.Where(e => !string.IsNullOrWhiteSpace(e)).ToList();
            // Numbering counts only non-blank addresses, so the rows read "E-Mail", "E-Mail 2" and
            // so on even when blanks were skipped.
            if (mails.Count > 0)
            {
                Section("E-Mail", AppIcon.Mail);
                for (int i = 0; i < mails.Count; i++)
                {
                    Row(i == 0 ? "E-Mail" : L.T("E-Mail {0}", i + 1), mails[i], new ContactLinkEventArgs(ContactLinkKind.Email, mails[i], ContactVisuals.DisplayForMail(c)));
                }
                y += 8;
            }

            // Label/value pairs are kept in a fixed order, and blank numbers are filtered out
            // before the section is decided.
            var phones = new[]
            {
                (L.T("Geschäftlich"), c.BusinessPhone), (L.T("Mobil"), c.MobilePhone), (L.T("Privat"), c.HomePhone), (L.T("Fax geschäftlich"), c.BusinessFax)
            }.Where(p => !string.IsNullOrWhiteSpace(p.Item2)).ToList();
            if (phones.Count > 0)
            {
                Section(L.T("Telefon"), AppIcon.Phone);
                foreach (var (label, value) in phones)
                {
                    // The filter above guarantees the value is not null here.
                    Row(label, value!, null);   // Telefonnummern -> kein Link
                }
                y += 8;
            }

            if (!c.BusinessAddress.IsEmpty || !c.HomeAddress.IsEmpty)
            {
                Section(L.T("Adressen"), AppIcon.Location);
                if (!c.BusinessAddress.IsEmpty)
                {
                    Row(L.T("Geschäftlich"), c.BusinessAddress.ToString(), null);
                }
                if (!c.HomeAddress.IsEmpty)
                {
                    Row(L.T("Privat"), c.HomeAddress.ToString(), null);
                }
                y += 8;
            }

            // The section appears only if at least one of its three fields has a value; inside it
            // the order is nickname, web page, birthday.
            if (!string.IsNullOrWhiteSpace(c.WebPage) || c.Birthday.HasValue || c.Nickname.Length > 0)
            {
                Section(L.T("Weitere Angaben"), AppIcon.Info);
                if (c.Nickname.Length > 0)
                {
                    Row(L.T("Spitzname"), c.Nickname, null);
                }
                if (!string.IsNullOrWhiteSpace(c.WebPage))
                {
                    // The page address serves as both link target and display text.
                    Row(L.T("Webseite"), c.WebPage!, new ContactLinkEventArgs(ContactLinkKind.Web, c.WebPage, c.WebPage));
                }
                if (c.Birthday.HasValue)
                {
                    Row(L.T("Geburtstag"), FormatBirthday(c.Birthday.Value), null);
                }
                y += 8;
            }
        }

        // --- Kategorien als farbige Chips --------------------------------------
        if (c.Categories.Count > 0)
        {
            Section(L.T("Kategorien"), AppIcon.Category);
            // Chips start at x 42, aligned with the section title.
            int chipX = 42;
            foreach (var cat in c.Categories)
            {
                var size = TextRenderer.MeasureText(g, cat, Theme.SmallFont, Size.Empty, flags);
                var pill = new Rectangle(chipX, y, size.Width + 16, 20);
                // A chip wraps when it would pass the right edge, unless it is first in its row,
                // so an over-wide chip stays put. Example: right edge 380, chipX 300, text 70 →
                // pill 86 wide, right 386 → moves to x 42, y + 24.
                if (pill.Right > 20 + width && chipX > 42)
                {
                    chipX = 42;
                    y += 24;
                    pill = new Rectangle(chipX, y, size.Width + 16, 20);
                }
                if (draw)
                {
                    var color = ContactVisuals.CategoryColor(CategoryColors, cat);
                    using var pillPath = Theme.RoundedRect(pill, 9);
                    // Alpha 40 gives a light tint of the category colour, with a full-strength
                    // outline drawn around it.
                    using var fill = new SolidBrush(Color.FromArgb(40, color));
                    using var pen = new Pen(color);
                    // Anti-aliasing applies only to the rounded outline and is set back to None
                    // afterwards.
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.FillPath(fill, pillPath);
                    g.DrawPath(pen, pillPath);
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                    TextRenderer.DrawText(g, cat, Theme.SmallFont, pill, Theme.Text, flags | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                }
                // Leaves a 6 px gap before the next chip.
                chipX = pill.Right + 6;
            }
            // Adds the last row's 20 px height plus 10 px spacing.
            y += 30;
        }

        // --- Freitext: Notizen -------------------------------------------------
        if (!string.IsNullOrWhiteSpace(c.Notes))
        {
            Section(L.T("Notizen"), AppIcon.Notes);
            int px = 42;
            // Notes fill the space from x 42 to the content's right edge, at least 60 px.
            int pw = Math.Max(60, 20 + width - px);
            int ph = TextRenderer.MeasureText(g, c.Notes, Font, new Size(pw, int.MaxValue), flags | TextFormatFlags.WordBreak).Height + 4;
            if (draw)
            {
                TextRenderer.DrawText(g, c.Notes, Font, new Rectangle(px, y, pw, ph), Theme.Text, flags | TextFormatFlags.WordBreak);
            }
            y += ph + 8;
        }

        // Gives the content height plus a 12 px bottom margin; a contact with only a header yields
        // 144 + 12 = 156.
        return y - offsetY + 12;

        // --- lokale Helfer -----------------------------------------------------
        void Section(string title, AppIcon icon)
        {
            // Only drawing depends on draw; the y step below runs in both passes so measuring and
            // painting stay in agreement.
            if (draw)
            {
                AppIcons.Draw(g, icon, new RectangleF(20, y + 1, 16, 16), Theme.Accent);
                TextRenderer.DrawText(g, title, SectionFont, new Point(42, y + 1), Theme.AccentDark, flags);
                using var p = new Pen(Theme.Border);
                // The rule runs from 8 px after the title to the right edge, at the title's
                // mid-height.
                g.DrawLine(p, 42 + TextRenderer.MeasureText(title, SectionFont).Width + 8, y + 10,
                    20 + width, y + 10);
            }
            y += 24;
        }

        void Row(string label, string value, ContactLinkEventArgs? link)
        {
            // The label is drawn in a 104 px box at x 42, ending at 146; values start at 152. For
            // width 360, valueW is 20 + 360 − 152 = 228.
            int labelW = 152;
            int valueX = labelW;
            int valueW = Math.Max(60, 20 + width - valueX);

            // Label mit Ellipsis, Wert rechts daneben.
            if (draw)
            {
                TextRenderer.DrawText(g, label, Font, new Rectangle(42, y, 104, 20), Theme.TextMuted,
                    flags | TextFormatFlags.EndEllipsis);
            }

            if (link != null)
            {
                // Link rows are single-line, 20 px high. The hit area is the measured text width
                // capped at valueW, so clicks beside the text do nothing.
                var measured = TextRenderer.MeasureText(g, value, Font, new Size(valueW, 20),
                    flags | TextFormatFlags.SingleLine);
                var linkBounds = new Rectangle(valueX, y, Math.Min(valueW, measured.Width), 20);
                int idx = _links.Count;
                // The stored rectangle drops offsetY, matching the coordinates LinkAt computes.
                _links.Add((new Rectangle(linkBounds.X, linkBounds.Y - offsetY, linkBounds.Width, linkBounds.Height), link));
                if (draw)
                {
                    // Unterstreichung nur bei Hover – sonst wirkt jeder Wert als Link.
                    using var hoverFont = idx == _hoverLink ? new Font(Font, FontStyle.Underline) : null;
                    // hoverFont is null unless this link is hovered, and then the regular Font is
                    // used.
                    TextRenderer.DrawText(g, value, hoverFont ?? Font, new Rectangle(valueX, y, valueW, 20),
                        Theme.Accent, flags | TextFormatFlags.EndEllipsis);
                }
                y += 20 + 2;
            }
            else
            {
                // Plain values wrap across lines and take at least one 20 px row.
                int vh = Math.Max(20, TextRenderer.MeasureText(g, value, Font, new Size(valueW, int.MaxValue),
                    flags | TextFormatFlags.WordBreak).Height + 2);
                if (draw)
                {
                    TextRenderer.DrawText(g, value, Font, new Rectangle(valueX, y, valueW, vh), Theme.Text,
                        flags | TextFormatFlags.WordBreak);
                }
                y += vh + 2;
            }
        }
    }

    /// <summary>Zeichnet bzw. vermisst Text linksbündig; liefert die genutzte Höhe.</summary>
    private static int Measured(Graphics g, bool draw, string text, Font font, Color color, int x, int y, int w, TextFormatFlags flags, int maxH)
    {
        // The height is capped at maxH, and the text is drawn into that capped box, so longer text
        // is cut off or ends in an ellipsis.
        int h = Math.Min(maxH, TextRenderer.MeasureText(g, text, font, new Size(w, int.MaxValue), flags).Height);
        if (draw)
        {
            TextRenderer.DrawText(g, text, font, new Rectangle(x, y, w, h), color, flags);
        }
        return h;
    }

    /// <summary>
    /// Geburtstag in der aktuellen Kultur formatiert; Daten bis zum Jahr 1604 werden
    /// ohne Jahr angezeigt. Enthält das Datum ein echtes Geburtsjahr, wird das Alter ergänzt.
    /// </summary>
    public static string FormatBirthday(DateTime d)
    {
        // Years up to 1604 show only day and month.
        if (d.Year <= 1604)
        {
            return d.ToString("d. MMMM", CultureInfo.CurrentCulture);
        }
        var today = DateTime.Today;
        // One year is taken off if this year's birthday is still ahead. The day is clamped to the
        // month length: born 29 Feb 2000 and today 28 Feb 2023 gives 23, while 27 Feb 2023 gives
        // 22.
        int age = today.Year - d.Year - (today < new DateTime(today.Year, d.Month, Math.Min(d.Day, DateTime.DaysInMonth(today.Year, d.Month))) ? 1 : 0);
        string base_ = d.ToString("d. MMMM yyyy", CultureInfo.CurrentCulture);
        // An age below 0 or of 130 and above is left out.
        return age is < 0 or >= 130 ? base_ : $"{base_} ({age} Jahre)";
    }

    /// <summary>Liefert den Link-Index unter <paramref name="client"/> oder -1.</summary>
    private int LinkAt(Point client)
    {
        // AutoScrollPosition.Y is negative when scrolled, so subtracting it adds the scroll
        // distance. Scrolled 100 px, a client y of 50 becomes content y 150.
        var p = new Point(client.X, client.Y - AutoScrollPosition.Y);
        // The first matching rectangle wins.
        for (int i = 0; i < _links.Count; i++)
        {
            if (_links[i].Bounds.Contains(p))
            {
                return i;
            }
        }
        return -1;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        int link = LinkAt(e.Location);
        Cursor = link >= 0 ? Cursors.Hand : Cursors.Default;
        // A repaint happens only when the hovered index changes, not on every move.
        if (link != _hoverLink)
        {
            _hoverLink = link;
            Invalidate();
        }
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        if (_hoverLink >= 0)
        {
            _hoverLink = -1;
            Invalidate();
        }
    }

    protected override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);
        // Only left clicks trigger links.
        if (e.Button != MouseButtons.Left)
        {
            return;
        }
        int link = LinkAt(e.Location);
        if (link >= 0)
        {
            // The event carries the arguments stored for that link during the last Render.
            LinkClicked?.Invoke(this, _links[link].Link);
        }
    }
}
