/*
 * Draws a narrow vertical strip of the letters A to Z plus '#' and reports the letter under the
 * pointer through LetterClicked. The control's height is split into equal slots with a 4-pixel
 * margin at top and bottom, and the same slot arithmetic is used for painting and hit-testing.
 * Hover state is kept in _hover and repainted on each change. AvailableLetters only changes
 * colouring: unlisted letters are drawn grey but can still be clicked. A press fires the event
 * once, and dragging with the left button fires it again each time the pointer enters a different
 * slot.
 */
using System.ComponentModel;
using System.Globalization;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Carries the clicked character, which is always one of the characters in Letters.
/// </summary>
public class LetterClickedEventArgs(char letter) : EventArgs
{
    public char Letter { get; } = letter;
}

public delegate void LetterClickedEventHandler(object? sender, LetterClickedEventArgs e);

/// <summary>
///   Alphabet-Leiste am rechten Rand der Kontaktliste: ein Klick auf einen
///   Buchstaben meldet diesen über <see cref="LetterClicked"/>.
/// </summary>
public class AlphabetBar : Control
{
    /// <summary>
    /// Index into Letters of the slot under the pointer, or -1 when the pointer is outside every
    /// slot.
    /// </summary>
    private int _hover = -1;
    private HashSet<char> _available = [];

    public AlphabetBar()
    {
        // Turning off Selectable and TabStop means the bar does not take focus when clicked and is
        // skipped by tab navigation.
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint
            | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        SetStyle(ControlStyles.Selectable, false);
        TabStop = false;
    }

    public event LetterClickedEventHandler? LetterClicked;

    /// <summary>
    ///   Buchstaben, zu denen es tatsächlich Kontakte gibt. Leer = alle Buchstaben
    ///   als belegt anzeigen.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IEnumerable<char> AvailableLetters
    {
        get => _available;
        set
        {
            // The input is copied into a fresh set, and null becomes an empty set, which means
            // every letter is drawn as available.
            _available = new HashSet<char>(value ?? []);
            Invalidate();
        }
    }

    private static string Letters => "ABCDEFGHIJKLMNOPQRSTUVWXYZ#";

    /// <summary>
    /// Height 278 gives (278 - 8) / 27 = 10 pixels per slot; the floor of 1 stops division by zero
    /// in IndexAt on very small controls.
    /// </summary>
    private float SlotHeight => Math.Max(1f, (ClientSize.Height - 8f) / Letters.Length);

    private int IndexAt(int y)
    {
        // The cast truncates toward zero, so with slots of at least 4 pixels the top margin also
        // maps to slot 0; with 10-pixel slots, y = 30 gives 26 / 10 = 2, which is 'C'.
        int index = (int)((y - 4) / SlotHeight);
        return index < 0 || index >= Letters.Length ? -1 : index;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.Clear(BackColor);
        float slot = SlotHeight;
        // Im knappen Raster wird nur jeder zweite Buchstabe beschriftet.
        int step = slot < 11 ? 2 : 1;
        for (int i = 0; i < Letters.Length; i++)
        {
            // The height is rounded up so neighbouring slots overlap instead of leaving gaps when
            // the slot height is fractional.
            Rectangle slotRect = new(0, (int)(4 + i * slot), ClientSize.Width, (int)Math.Ceiling(slot));
            if (i == _hover)
            {
                using Brush hot = new SolidBrush(Theme.Selection);
                g.FillRectangle(hot, slotRect);
            }

            // At step 2 only even indices (A, C, E, …) get a label, but the hovered slot is always
            // labelled so the user sees the letter they would pick.
            if (i % step != 0 && i != _hover)
                continue;
            char letter = Letters[i];
            // Ausgegraut werden nur die Buchstaben, zu denen es keine Kontakte gibt.
            bool match = _available.Count == 0 || _available.Contains(letter);
            Color color = match ? Theme.AccentDark : Color.FromArgb(180, 186, 188);
            TextRenderer.DrawText(g, letter.ToString(CultureInfo.CurrentCulture), Theme.SmallFont, slotRect, color,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine
                | TextFormatFlags.NoPadding);
        }

        using Pen lead = new(Theme.Border);
        // Separator line along the left edge, next to the list.
        g.DrawLine(lead, 0, 0, 0, ClientSize.Height);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        int index = IndexAt(e.Y);
        // Only a change of slot causes a repaint and an event, so moving within one slot while
        // dragging does not fire repeatedly.
        if (index != _hover)
        {
            _hover = index;
            Invalidate();
            // Klick-und-Ziehen meldet jeden überstrichenen Buchstaben.
            if (e.Button == MouseButtons.Left && index >= 0)
                LetterClicked?.Invoke(this, new LetterClickedEventArgs(Letters[index]));
        }
        // The hand cursor appears only over a valid slot, matching where a click would fire.
        Cursor = index >= 0 ? Cursors.Hand : Cursors.Default;
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        // Clearing the hover here removes the highlight; OnMouseMove is not called once the
        // pointer has left.
        _hover = -1;
        Invalidate();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        int index = IndexAt(e.Y);
        // The press fires immediately, and later slot changes during the same drag are reported by
        // OnMouseMove.
        if (e.Button == MouseButtons.Left && index >= 0)
            LetterClicked?.Invoke(this, new LetterClickedEventArgs(Letters[index]));
    }
}
