/*
 * Derives how a contact is drawn and addressed: initials, a name-based colour, an index letter
 * with accents stripped, decoded photos, and a shrunk JPEG for storage. DrawAvatar combines these,
 * painting either a round-cropped photo or a coloured circle with initials or a group icon.
 * Decoded photos and category swatches live in process-wide concurrent dictionaries shared by
 * every caller. Recipients flattens contacts and groups into a de-duplicated address list.
 */
using WelnoTix.MailClient.IxneVio.Model;

using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.Globalization;
using System.Text;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Visual language of a contact: initials, a stable colour from its name, a photo and
/// the card painter.
/// </summary>
public static class ContactVisuals
{
    /// <summary>
    /// Twenty-six letters plus '#', the same set of values LetterOf can return.
    /// </summary>
    public const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ#";

    /// <summary>
    /// ColorFor indexes this by hash modulo its length, so adding or reordering colours changes the
    /// colour of every contact.
    /// </summary>
    private static readonly Color[] Palette =
    [
        Color.FromArgb(0, 120, 110), Color.FromArgb(196, 120, 0), Color.FromArgb(86, 104, 170),
        Color.FromArgb(160, 72, 120), Color.FromArgb(58, 128, 60), Color.FromArgb(170, 80, 50),
        Color.FromArgb(40, 110, 150), Color.FromArgb(120, 96, 60), Color.FromArgb(110, 80, 160),
        Color.FromArgb(0, 96, 88)
    ];

    /// <summary>
    /// Keyed by contact Id; the stamp decides whether the stored image still matches the contact's
    /// photo.
    /// </summary>
    static readonly ConcurrentDictionary<string, (long stamp, System.Drawing.Image image)> PhotoCache = new();

    /// <summary>
    /// Groups take one letter from FileAs; people take given name plus surname, else the first two
    /// words of FileAs. Example: no names and FileAs "Müller, Eric" gives "ME". "?" is returned
    /// when nothing is found.
    /// </summary>
    public static string Initials(ContactItem c)
    {
        // First character of the trimmed text, upper-cased; empty for null or blank text.
        string First(string s) => string.IsNullOrWhiteSpace(s) ? string.Empty : s.Trim().Substring(0, 1).ToUpperInvariant();
        if (c.IsGroup) return First(c.FileAs);

        string initials = First(c.GivenName) + First(c.Surname);
        if (initials.Length > 0) return initials;

        initials = string.Concat(c.FileAs.Split([' ', ',', '.', '-'], StringSplitOptions.RemoveEmptyEntries).Take(2).Select(First));
        return initials.Length > 0 ? initials : "?";
    }

    public static Color ColorFor(string key)
    {
        int hash = 17;
        // Case-insensitive because each char is upper-cased; overflow wraps in the default
        // unchecked context. A null or empty key leaves hash at 17, and 17 % 10 picks Palette[7].
        foreach (char ch in key ?? string.Empty) hash = hash * 31 + char.ToUpperInvariant(ch);
        // Clearing the sign bit keeps the modulo non-negative for wrapped hashes.
        return Palette[(hash & 0x7FFFFFFF) % Palette.Length];
    }

    public static char LetterOf(ContactItem c) => LetterOf(c.FileAs);

    public static char LetterOf(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return '#';

        // Without the diacritic: "Éric Müller" is an M, not an É.
        string folded = text.Trim().Normalize(NormalizationForm.FormD);
        // Only the first base character decides. "Émile" decomposes into E plus a combining
        // accent, the accent is skipped, and 'E' is returned; "3M" gives '#'.
        foreach (char ch in folded)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.NonSpacingMark) continue;
            char letter = char.ToUpperInvariant(ch);
            return letter is >= 'A' and <= 'Z' ? letter : '#';
        }
        return '#';
    }

    public static Image? GetPhoto(ContactItem c)
    {
        if (c.Photo is null || c.Photo.Length == 0) return null;

        // A cached image is reused only while both the modification time and the photo length
        // match.
        long stamp = c.ModifiedUtc.Ticks ^ c.Photo.Length;
        if (PhotoCache.TryGetValue(c.Id, out var slot) && slot.stamp == stamp) return slot.image;

        // Past 800 entries the whole cache is dropped at once instead of evicting single entries.
        if (PhotoCache.Count > 800) PhotoCache.Clear();
        // A null result is cached too, so an undecodable photo is not decoded again until its
        // stamp changes.
        var image = LoadImage(c.Photo);
        PhotoCache[c.Id] = (stamp, image);
        return image;
    }

    public static Image? LoadImage(byte[] data)
    {
        // Empty or undecodable data yields null instead of an exception.
        if (data is null || data.Length == 0) return null;
        try
        {
            using var stream = new MemoryStream(data);
            using var probe = System.Drawing.Image.FromStream(stream);

            // The stream must not escape the bitmap, GDI keeps decoding from it.
            return new Bitmap(probe);
        }
        catch { return null; }
    }

    /// <summary>
    /// The photo as small JPEG, big enough for the avatar (256 px): keeps the record
    /// small and keeps every client decoding the same few kilobytes.
    /// </summary>
    public static byte[]? ToJpeg(Image source, int max = 256)
    {
        // Capped at 1 so small photos are never enlarged. Example: 1024×768 with max 256 gives
        // factor 0.25 and a 256×192 result.
        double factor = Math.Min(1, (double)max / Math.Max(source.Width, source.Height));
        // Max(1, …) keeps very narrow images from rounding to a zero dimension.
        int width = Math.Max(1, (int)Math.Round(source.Width * factor));
        int height = Math.Max(1, (int)Math.Round(source.Height * factor));

        using var bitmap = new Bitmap(width, height);
        using (var g = Graphics.FromImage(bitmap))
        {
            g.Clear(Color.White); // Alpha → JPEG has none: without it transparent becomes black.
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            g.DrawImage(source, new Rectangle(0, 0, width, height));
        }

        using var stream = new MemoryStream();

        // Quality 88: the standard 75 would make photos look blocky.
        var codec = ImageCodecInfo.GetImageEncoders().FirstOrDefault(c => c.FormatID == ImageFormat.Jpeg.Guid);
        // Falls back to the encoder's default quality when no JPEG codec with parameters is found.
        if (codec is not null)
        {
            using var encoder = new EncoderParameters(1);
            encoder.Param[0] = new EncoderParameter(global::System.Drawing.Imaging.Encoder.Quality, 88L);
            bitmap.Save(stream, codec, encoder);
        }
        else bitmap.Save(stream, ImageFormat.Jpeg);

        return stream.ToArray();
    }

    public static void DrawAvatar(Graphics g, Rectangle r, ContactItem c)
    {
        // Both branches restore this state, so the caller's clip and render settings survive.
        var state = g.Save();
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

        if (GetPhoto(c) is { } photo)
        {
            // Cover crop: fill the circle's bounding box and clip it round.
            using var clip = new System.Drawing.Drawing2D.GraphicsPath();
            clip.AddEllipse(r);
            g.SetClip(clip);

            // The larger ratio makes the photo cover the whole box. Example: a 200×100 photo in a
            // 40×40 box scales by 0.4 to 80×40, is offset −20 in x, and the clip trims the sides.
            float scale = Math.Max((float)r.Width / photo.Width, (float)r.Height / photo.Height);
            float pw = photo.Width * scale, ph = photo.Height * scale;
            g.DrawImage(photo, r.X + (r.Width - pw) / 2f, r.Y + (r.Height - ph) / 2f, pw, ph);
            g.ResetClip();

            using var ring = new Pen(Theme.Border);
            g.DrawEllipse(ring, r);
            g.Restore(state);
            return;
        }

        // A person's colour follows FileAs, so the same name always gets the same circle colour.
        using (var brush = new SolidBrush(c.IsGroup ? Theme.AccentDark : ColorFor(c.FileAs)))
            g.FillEllipse(brush, r);

        if (c.IsGroup)
        {
            // A quarter inset on each side leaves the icon the middle half of the circle.
            float inset = r.Width / 4f;
            AppIcons.Draw(g, AppIcon.People, new RectangleF(r.X + inset, r.Y + inset, r.Width - 2 * inset, r.Height - 2 * inset), Color.White);
        }
        else
        {
            // 36% of the avatar height, never below 6 px.
            using var font = new Font("Segoe UI Semibold", Math.Max(6f, r.Height * 0.36f), FontStyle.Regular, GraphicsUnit.Pixel);
            TextRenderer.DrawText(g, Initials(c), font, r, Color.White,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);
        }

        g.Restore(state);
    }

    /// <summary>A category colour from the name, default: medium grey.</summary>
    public static Color CategoryColor(IReadOnlyDictionary<string, Color> colors, string name)
        => colors is not null && colors.TryGetValue(name, out var c) ? c : Color.FromArgb(150, 156, 158);

    /// <summary>
    /// Blank parts are dropped, giving "Title · Department", either one alone, or an empty string.
    /// </summary>
    public static string JobLine(ContactItem c)
        => string.Join(" · ", new[] { c.JobTitle, c.Department }.Where(s => !string.IsNullOrWhiteSpace(s)));

    /// <summary>
    /// Preference order is business, mobile, then home; empty when all are blank.
    /// </summary>
    public static string MainPhone(ContactItem c)
        => new[] { c.BusinessPhone, c.MobilePhone, c.HomePhone }.FirstOrDefault(s => !string.IsNullOrWhiteSpace(s)) ?? string.Empty;

    /// <summary>Resolves contacts (and groups) into unique mail recipients.</summary>
    public static List<AddressInfo> Recipients(IEnumerable<ContactItem> contacts)
    {
        // Group members are taken as they are; people without a primary address are skipped.
        var list = new List<AddressInfo>();
        foreach (var c in contacts)
        {
            if (c.IsGroup)
                list.AddRange(c.Members.Where(m => !string.IsNullOrWhiteSpace(m.Address)));
            else if (c.PrimaryEmail.Length > 0)
                list.Add(new AddressInfo(DisplayForMail(c), c.PrimaryEmail));
        }
        // Addresses are compared trimmed and lower-cased, and the first occurrence wins. A contact
        // listed before a group therefore keeps its own display name.
        return list.GroupBy(a => a.Address.Trim().ToLowerInvariant()).Select(g => g.First()).ToList();
    }

    public static string DisplayForMail(ContactItem c) => Services.ContactText.DisplayForMail(c);

    /// <summary>A 16px category swatch, memoised per colour.</summary>
    public static Bitmap CategorySwatch(Color color)
        => Swatches.GetOrAdd(color.ToArgb(), argb =>
        {
            // The bitmap stays in the cache for the life of the process; the square is 11 px with
            // a 2 px margin.
            var bmp = new Bitmap(16, 16);
            using var g = Graphics.FromImage(bmp);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using var path = Theme.RoundedRect(new Rectangle(2, 2, 11, 11), 3);
            using var brush = new SolidBrush(Color.FromArgb(argb));
            g.FillPath(brush, path);
            return bmp;
        });

    /// <summary>
    /// Keyed by the colour's ARGB value, so equal colours share one bitmap.
    /// </summary>
    static readonly ConcurrentDictionary<int, Bitmap> Swatches = new();

    /// <summary>Deep copy via JSON, picture included.</summary>
    public static ContactItem Clone(ContactItem c)
        => System.Text.Json.JsonSerializer.Deserialize<ContactItem>(System.Text.Json.JsonSerializer.Serialize(c))!;
}
