/*
 * Rewrites HTML so that each img tag with a base64 data URI of png, jpeg, gif or bmp is re-encoded
 * at the size it is shown, multiplied by a scale factor. Shrink hands each img tag to ShrinkTag.
 * ShrinkTag decodes the image and takes the shown width from a CSS px value, then from an
 * attribute, then from the aspect ratio or a default. It then redraws the image and chooses
 * between PNG and, for fully opaque results, a quality-85 JPEG. A tag is replaced only when the
 * new bytes are fewer than the old ones, and a failure keeps that tag unchanged.
 */
using System.Linq;

namespace WelnoTix.MailClient.IxneVio.UI
{
    /// <summary>
    /// Verkleinert in Base64 eingebettete Signaturbilder vor dem Uebertrag auf
    /// die angezeigte Breite mal Skalierung. Bilder werden nie hochskaliert und
    /// nur ersetzt, wenn das Ergebnis kleiner ist.
    /// </summary>
    internal static partial class TransferImages
    {
        /// <summary>
        /// Width assumed when the tag gives no width and no height; the same value is inserted as a
        /// width attribute into such tags.
        /// </summary>
        private const int DefaultWidth = 600;

        [System.Text.RegularExpressions.GeneratedRegex("<img\\b[^>]*>", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
        private static partial System.Text.RegularExpressions.Regex ImgTag();

        /// <summary>
        /// Group 1 is the format and group 2 the payload, which ends at the first double quote, so
        /// single-quoted src values are not matched.
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex("src\\s*=\\s*\"data:image/(png|jpe?g|gif|bmp);base64,([^\"]+)\"", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
        private static partial System.Text.RegularExpressions.Regex DataSrc();

        /// <summary>
        /// The lookahead rejects values such as "50%" or "120.5" as a whole, because backtracking
        /// to fewer digits leaves a digit after the match.
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex("\\bwidth\\s*=\\s*\"?(\\d+)(?![\\d.%])", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
        private static partial System.Text.RegularExpressions.Regex WidthAttribute();

        [System.Text.RegularExpressions.GeneratedRegex("\\bheight\\s*=\\s*\"?(\\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
        private static partial System.Text.RegularExpressions.Regex HeightAttribute();

        /// <summary>
        /// The required semicolon, quote or whitespace before "width" keeps properties like
        /// "max-width" from matching; fractional px values are allowed.
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex("[;\"\\s]width\\s*:\\s*(\\d+(?:\\.\\d+)?)px", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
        private static partial System.Text.RegularExpressions.Regex WidthStyle();

        [System.Text.RegularExpressions.GeneratedRegex("[;\"\\s]height\\s*:\\s*(\\d+(?:\\.\\d+)?)px", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
        private static partial System.Text.RegularExpressions.Regex HeightStyle();

        public static string Shrink(string html, double scale)
        {
            return ImgTag().Replace(html, m =>
            {
                // Bad base64, an unreadable image or a missing JPEG encoder affects only this tag:
                // the message is logged and the tag is returned as it was.
                try
                {
                    return ShrinkTag(m.Value, scale);
                }
                catch (System.Exception ex)
                {
                    WelnoTix.MailClient.IxneVio.Services.Log.Info(
                        "Signaturbild verkleinern: " + ex.Message);
                    return m.Value;
                }
            });
        }

        private static string ShrinkTag(string tag, double scale)
        {
            var match = DataSrc().Match(tag);
            // Tags without an embedded data image, such as linked images, pass through untouched.
            if (match.Success == false)
                return tag;

            var bytes = System.Convert.FromBase64String(match.Groups[2].Value);
            using (var source = System.Drawing.Image.FromStream(
                new System.IO.MemoryStream(bytes)))
            {
                // Winzige Bilder und kleine GIFs bleiben unveraendert.
                if (source.Width < 2 || source.Height < 2
                    || (source.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Gif)
                        && bytes.Length < 4096))
                    return tag;

                // The CSS px value wins over the attribute; Number yields null for missing or
                // non-positive values.
                var width = Number(WidthStyle(), tag) ?? Number(WidthAttribute(), tag);
                var height = Number(HeightStyle(), tag) ?? Number(HeightAttribute(), tag);
                // Example: only height="50" on a 400×200 source gives 50*400/200 = 100; with no
                // size on a 900-wide source it gives min(900, 600) = 600.
                var shownWidth = width ?? (height is { } h
                    ? h * source.Width / source.Height
                    : System.Math.Min(source.Width, DefaultWidth));

                // Example: a shown width of 100.4 at scale 2 gives ceiling(200.8) = 201. The clamp
                // to the source width means an image is never enlarged.
                var htmlWidth = (int)System.Math.Ceiling(shownWidth * scale);
                if (htmlWidth >= source.Width)
                    htmlWidth = source.Width;
                // Keeps the aspect ratio, for example 400×200 drawn at width 200 gives height 100,
                // and never goes below one pixel.
                var pixelHeight = System.Math.Max(1,
                    (int)System.Math.Round(source.Height * (double)htmlWidth / source.Width));
                using (var resized = new System.Drawing.Bitmap(
                    htmlWidth, pixelHeight,
                    System.Drawing.Imaging.PixelFormat.Format32bppPArgb))
                {
                    using (var g = System.Drawing.Graphics.FromImage(resized))
                    {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        g.Clear(System.Drawing.Color.Transparent);
                        using (var attributes = new System.Drawing.Imaging.ImageAttributes())
                        {
                            // Mirroring at the edges stops the bicubic filter from blending border
                            // pixels with transparent space outside the image.
                            attributes.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                            g.DrawImage(source,
                                new System.Drawing.Rectangle(0, 0, htmlWidth, pixelHeight),
                                0, 0, source.Width, source.Height,
                                System.Drawing.GraphicsUnit.Pixel, attributes);
                        }
                    }
                    var png = Encode(resized, System.Drawing.Imaging.ImageFormat.Png);
                    byte[] encoded = png;
                    string type = "png";
                    // Bilder ohne Transparenz als JPEG, falls das kleiner ist.
                    if (HasTransparency(resized) == false)
                    {
                        var jpeg = Jpeg(resized);
                        if (jpeg.Length < png.Length)
                        {
                            encoded = jpeg;
                            type = "jpeg";
                        }
                    }
                    // If neither encoding is smaller than the original bytes, the tag stays as it
                    // was, so the HTML never grows.
                    if (encoded.Length >= bytes.Length)
                        return tag;
                    // Only the src attribute is swapped; size attributes and styles stay, so the
                    // image is still shown at the same size.
                    var replaced = tag.Replace(match.Value,
                        $"src=\"data:image/{type};base64," + System.Convert.ToBase64String(encoded) + "\"");
                    // A tag without any usable size gets the width it would have been shown at.
                    // Offset 4 is right after "<img", which ImgTag guarantees. The separate regex
                    // check skips tags whose width Number rejected, such as percentages or zero.
                    if (width == null && height == null
                        && System.Text.RegularExpressions.Regex.IsMatch(tag, "\\bwidth\\s*=", System.Text.RegularExpressions.RegexOptions.IgnoreCase) == false)
                        replaced = replaced.Insert(4, $" width=\"{System.Math.Min(source.Width, DefaultWidth)}\"");
                    return replaced;
                }
            }
        }

        /// <summary>
        /// Parses group 1 with the invariant culture; no match, an unparsable value, or a value of
        /// zero or below all count as absent.
        /// </summary>
        private static double? Number(System.Text.RegularExpressions.Regex regex, string tag)
        {
            var match = regex.Match(tag);
            return match.Success
                && double.TryParse(match.Groups[1].Value,
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out var value)
                && value > 0 ? value : null;
        }

        private static byte[] Encode(System.Drawing.Image image,
            System.Drawing.Imaging.ImageFormat format)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                image.Save(ms, format);
                return ms.ToArray();
            }
        }

        private static byte[] Jpeg(System.Drawing.Bitmap image)
        {
            // A 24-bit canvas cleared to white has no alpha channel; it is only used for images
            // that HasTransparency found fully opaque.
            using (var flat = new System.Drawing.Bitmap(image.Width, image.Height,
                System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                using (var g = System.Drawing.Graphics.FromImage(flat))
                {
                    g.Clear(System.Drawing.Color.White);
                    g.DrawImageUnscaled(image, 0, 0);
                }
                // First throws if no JPEG encoder is registered; Shrink catches this and keeps the
                // tag.
                var codec = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders()
                    .First(c => c.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);
                using (var parameters = new System.Drawing.Imaging.EncoderParameters(1))
                {
                    parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(
                        System.Drawing.Imaging.Encoder.Quality, 85L);
                    using (var ms = new System.IO.MemoryStream())
                    {
                        flat.Save(ms, codec, parameters);
                        return ms.ToArray();
                    }
                }
            }
        }

        private static bool HasTransparency(System.Drawing.Bitmap image)
        {
            // Locking as premultiplied 32-bit ARGB puts the alpha value at byte 3 of every 4-byte
            // pixel.
            var data = image.LockBits(
                new System.Drawing.Rectangle(0, 0, image.Width, image.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            try
            {
                // Copies one row at a time because Stride can include padding beyond Width*4
                // bytes.
                var bytes = new byte[data.Width * 4];
                for (var y = 0; y < data.Height; y++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(
                        data.Scan0 + y * data.Stride, bytes, 0, bytes.Length);
                    // Stops at the first pixel whose alpha is below 255.
                    for (var x = 3; x < bytes.Length; x += 4)
                        if (bytes[x] < 255)
                            return true;
                }
                return false;
            }
            finally
            {
                // Unlocking in finally releases the bits even after the early return inside the
                // loop.
                image.UnlockBits(data);
            }
        }
    }
}
