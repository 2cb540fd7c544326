/*
 * Converts image files, whole folder trees and in-memory byte arrays between raster formats, SVG
 * and EPS, and builds fixed-size thumbnails, mostly through Magick.NET, with System.Drawing and
 * the Svg library on some paths. File conversions start in ConvertToTargetFormat or
 * ConvertDirectoryToTargetFormat. These build the target path from the source name plus
 * ToExtension, skip or copy same-format files, and pass every other file by source and target
 * format to one private converter, recording per-file failures in a ConversionResult. Most raster
 * writes and byte conversions go through WriteAs or ToBytesAs, which share PrepareEncoding and its
 * ToMagickFormat mapping, so only Jpg, Jpeg, Png, Bmp and WebP can be encoded there. Folder walks
 * share one static StatusCounter for their progress messages, and the thumbnail and resize helpers
 * fit the longer side to a bound while keeping the aspect ratio.
 */
using ImageMagick;
using System.Drawing.Imaging;

namespace WelnoTix.ObjectExtensions
{
    /// <summary>
    /// Static extension class with no instance state; the one mutable static, the status counter,
    /// is shared by every folder conversion in the process.
    /// </summary>
    public static class ImageFormatExtensions
    {

        /// <summary>
        /// Wandelt einen WelnoTix.ObjectExtensions.TargetImageFormats in das Datei-Extension-Format um
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException"></exception>
        public static string ToExtension(this TargetImageFormats format)
        {
            // Maps each enum value to the lowercase extension used for output names. Jpg and Jpeg
            // both yield ".jpg", so a ".jpeg" file copied into a target subdirectory with target
            // Jpeg lands under a ".jpg" name. Any value not listed, such as an integer cast to the
            // enum, throws ArgumentException.
            return format switch
            {
                TargetImageFormats.Jpg => ".jpg",
                TargetImageFormats.Jpeg => ".jpg",
                TargetImageFormats.Png => ".png",
                TargetImageFormats.Bmp => ".bmp",
                TargetImageFormats.Gif => ".gif",
                TargetImageFormats.Tiff => ".tiff",
                TargetImageFormats.WebP => ".webp",
                TargetImageFormats.Icon => ".ico",
                TargetImageFormats.Svg => ".svg",
                TargetImageFormats.Eps => ".eps",
                _ => throw new ArgumentException($"Unbekanntes Format: {format}")
            };
        }

        /// <summary>
        /// Konvertiert das interne Format in System.Drawing.Imaging.ImageFormat
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static ImageFormat ToSystemImageFormat(this TargetImageFormats format)
        {
            // Only formats that System.Drawing has a built-in ImageFormat for are mapped. WebP,
            // Svg and Eps fall through to the ArgumentException, so callers must send those
            // elsewhere, as the sized SVG renderer does for WebP.
            return format switch
            {
                TargetImageFormats.Jpg => ImageFormat.Jpeg,
                TargetImageFormats.Jpeg => ImageFormat.Jpeg,
                TargetImageFormats.Png => ImageFormat.Png,
                TargetImageFormats.Bmp => ImageFormat.Bmp,
                TargetImageFormats.Gif => ImageFormat.Gif,
                TargetImageFormats.Tiff => ImageFormat.Tiff,
                TargetImageFormats.Icon => ImageFormat.Icon,
                _ => throw new ArgumentException($"Format {format} wird von System.Drawing nicht unterstützt")
            };
        }

        /// <summary>
        /// Ermittelt das innterne Image Format anhand der Dateiendung 
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static TargetImageFormats? FromExtension(string extension)
        {
            // Lowercases first, so ".PNG" and ".png" both give Png. The leading dot is required,
            // as Path.GetExtension returns it: "png" alone gives null. ".tiff" and ".tif" both map
            // to Tiff, while ".jpg" and ".jpeg" stay distinct values, so a ".jpg" file compared
            // with a Jpeg target does not count as the same format. A null argument throws from
            // ToLower.
            return extension.ToLower() switch {
                ".jpg" => TargetImageFormats.Jpg,
                ".jpeg" => TargetImageFormats.Jpeg,
                ".png" => TargetImageFormats.Png,
                ".bmp" => TargetImageFormats.Bmp,
                ".gif" => TargetImageFormats.Gif,
                ".tiff" => TargetImageFormats.Tiff,
                ".tif" => TargetImageFormats.Tiff,
                ".webp" => TargetImageFormats.WebP,
                ".ico" => TargetImageFormats.Icon,
                ".svg" => TargetImageFormats.Svg,
                ".eps" => TargetImageFormats.Eps,
                _ => null
            };
        }

        /// <summary>
        /// Lowercase whitelist that lowercased extensions are checked against. It holds the same
        /// entries as the cases in FromExtension, so every file that passes gets a non-null source
        /// format; adding a format means updating both.
        /// </summary>
        private static readonly string[] SupportedExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tiff", ".tif", ".webp", ".ico", ".svg", ".eps" };



        /// <summary>
        /// Konvertiert eine einzelne Bilddatei in das angegebene Format
        /// </summary>
        /// <param name="sourceFile">Vollständiger Pfad zur Quelldatei</param>
        /// <param name="targetFormat">Zielformat</param>
        /// <param name="targetSubDirectory">Optionales Unterverzeichnis für die Zieldatei</param>
        public static async Task<ConversionResult> ConvertToTargetFormat(
            string sourceFile,
            TargetImageFormats targetFormat,
            string targetSubDirectory = "",
            Action<string>? callback = null)
        {
            // These checks run before the try block, so an empty path or a missing file reaches
            // the caller as an exception, not as a Failed entry.
            if (string.IsNullOrEmpty(sourceFile))
                throw new ArgumentNullException(nameof(sourceFile));

            if (!File.Exists(sourceFile))
                throw new FileNotFoundException($"Die Datei '{sourceFile}' wurde nicht gefunden.", sourceFile);

            // Fresh result per call, with entries keyed by the full source path.
            var result = new ConversionResult();

            try
            {
                // Prüfen ob Quelldatei ein unterstütztes Format hat
                string sourceDirectory = Path.GetDirectoryName(sourceFile)!;
                // Without a subdirectory the output goes next to the source. With one, it is
                // created below the source's own folder, so "thumbs" for a file in "img" writes to
                // "img/thumbs".
                string targetDirectory;

                // Ziel-Verzeichnis ermitteln
                if (string.IsNullOrEmpty(targetSubDirectory))
                    targetDirectory = sourceDirectory;
                else
                {
                    targetDirectory = Path.Combine(sourceDirectory, targetSubDirectory);
                    if (!Directory.Exists(targetDirectory))
                        Directory.CreateDirectory(targetDirectory);
                }

                // Extension des Quellformats prüfen
                string sourceExtension = Path.GetExtension(sourceFile).ToLower();
                // An unsupported extension ends the call here with a Failed entry before any file
                // is written, though the target subdirectory may already have been created above.
                if (!SupportedExtensions.Contains(sourceExtension))
                {
                    result.Failed.Add(sourceFile, $"Nicht unterstütztes Dateiformat: {sourceExtension}");
                    return result;
                }

                // Neuen Dateinamen ohne Extension ermitteln
                string filenameWithoutExtension = Path.GetFileNameWithoutExtension(sourceFile);

                // Ziel-Extension ermitteln
                string targetExtension = targetFormat.ToExtension();

                // Vollständiger Dateiname für die Zieldatei
                string targetFile = Path.Combine(targetDirectory, filenameWithoutExtension + targetExtension);

                // Prüfen ob die Datei bereits im gewünschten Format ist und am gleichen Ort
                TargetImageFormats? sourceFormat = FromExtension(sourceExtension);
                // Skips only when nothing would change: same enum value and same folder. Because
                // Jpg and Jpeg are different values, "a.jpg" with target Jpeg passes this check
                // and is re-encoded to the same "a.jpg" path.
                if (sourceFormat == targetFormat && sourceDirectory == targetDirectory)
                {
                    result.Skipped.Add(sourceFile, "Bereits im Zielformat am Zielort");
                    return result;
                }

                // Progress is reported only after the skip and extension checks, so skipped or
                // rejected files produce no message. In the dispatch below the source format is
                // tested before the target format, so SVG and EPS sources always take their own
                // readers, and same-format pairs are copied before either test.
                callback?.Invoke($"Konvertiere '{Path.GetFileName(sourceFile)}' zu {targetFormat}...");

                // Datei konvertieren
                if (sourceFormat == targetFormat)
                {
                    // Nur kopieren wenn Quell- und Zielformat gleich sind
                    File.Copy(sourceFile, targetFile, true);
                }
                else if (sourceFormat == TargetImageFormats.Svg)
                {
                    // Spezielle SVG-Konvertierung
                    try
                    {
                        // SVG to EPS uses Magick's own SVG reader at 300 DPI; every other target
                        // from SVG renders through the Svg library first.
                        if (targetFormat == TargetImageFormats.Eps)
                        {
                            await ConvertSvgToEpsAsync(sourceFile, targetFile);
                        }
                        else
                        {
                            // With three arguments this resolves to the overload without optional
                            // parameters, which renders at the document's natural size and encodes
                            // through WriteAs, so Gif, Tiff and Icon targets throw
                            // NotSupportedException and end in the catch below.
                            await ConvertFromSvgAsync(sourceFile, targetFile, targetFormat);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The message is prefixed with the kind of conversion, and the early
                        // return keeps the Converted entry and the success message below from
                        // being reached.
                        result.Failed.Add(sourceFile, $"Fehler bei der Konvertierung von SVG: {ex.Message}");
                        return result;
                    }
                }
                else if (sourceFormat == TargetImageFormats.Eps)
                {
                    // Spezielle EPS-Konvertierung
                    try
                    {
                        // The EPS reader's switch has no case for Svg, so an EPS source with
                        // target Svg ends in this catch.
                        await ConvertFromEpsAsync(sourceFile, targetFile, targetFormat);
                    }
                    catch (Exception ex)
                    {
                        result.Failed.Add(sourceFile, $"Fehler bei der Konvertierung von EPS: {ex.Message}");
                        return result;
                    }
                }
                else if (targetFormat == TargetImageFormats.WebP)
                {
                    // Spezielle WebP-Konvertierung
                    try
                    {
                        // Raster sources to WebP take the dedicated path with the best-compression
                        // WebP method. Both its argument checks and its wrapped decode or write
                        // errors end in this catch.
                        await ConvertToWebPAsync(sourceFile, targetFile);
                    }
                    catch (Exception ex)
                    {
                        result.Failed.Add(sourceFile, $"Fehler bei der Konvertierung zu WebP: {ex.Message}");
                        return result;
                    }
                }
                else if (targetFormat == TargetImageFormats.Eps)
                {
                    // Spezielle EPS-Konvertierung
                    try
                    {
                        // Raster to EPS writes with 300 DPI density and LZW compression.
                        await ConvertToEpsAsync(sourceFile, targetFile);
                    }
                    catch (Exception ex)
                    {
                        result.Failed.Add(sourceFile, $"Fehler bei der Konvertierung zu EPS: {ex.Message}");
                        return result;
                    }
                }
                else if (targetFormat == TargetImageFormats.Svg)
                {
                    // Raster to SVG only embeds a PNG copy. There is no inner catch, so errors
                    // reach the outer catch with the bare message.
                    await ConvertToSvgAsync(sourceFile, targetFile);
                }
                else
                {
                    // Normale Bildkonvertierung
                    await ConvertImageAsync(sourceFile, targetFile, targetFormat);
                }
                // Reached only when a branch finished without returning; the entry maps the source
                // path to the written file.
                result.Converted.Add(sourceFile, targetFile);

                //Statusmeldung
                callback?.Invoke($"Erfolgreich konvertiert: {Path.GetFileName(targetFile)}");
            }
            catch (Exception ex)
            {
                // Catches anything from path handling, directory creation, copying or conversion,
                // records the bare message, and still returns the result normally.
                result.Failed.Add(sourceFile, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// One counter shared by every folder conversion, including the recursive calls. Nothing
        /// here resets it, so its numbers keep growing across separate runs in the same process.
        /// </summary>
        private static StatusCounter _statusCounter = new StatusCounter();

        /// <summary>
        /// Konvertiert alle unterstützten Bildformate im angegebenen Verzeichnis in das gewünschte Format
        /// </summary>
        /// <param name="directory">Quellverzeichnis</param>
        /// <param name="targetFormat">Zielformat</param>
        /// <param name="targetSubDirectory">Optionales Unterverzeichnis für Zieldateien</param>
        public static async Task<ConversionResult> ConvertDirectoryToTargetFormat(
            string directory,
            TargetImageFormats targetFormat,
            bool includeSubDirectories = false,
            string targetSubDirectory = "",
            Action<string>? callback = null)
        {
            // Computed per folder, so with recursion each subfolder gets its own target
            // subdirectory beneath itself rather than one shared output folder.
            string targetDirectory;
            if (string.IsNullOrEmpty(targetSubDirectory))
                targetDirectory = directory;
            else
                targetDirectory = Path.Combine(directory, targetSubDirectory);
            // Collects this folder's entries plus, through merging, those of all folders below it.
            var result = new ConversionResult();

            // Bei Unterverzeichniss rekursiv vorgehen
            if (includeSubDirectories)
            {
                // Subfolders are handled depth-first before this folder's own files. The argument
                // checks below run only after this, so with recursion on, an empty or missing path
                // is first seen by Directory.GetDirectories, which throws its own exception.
                var subDirs = Directory.GetDirectories(directory);
                foreach (var subDir in subDirs)
                {
                    // Post-increment: the message shows the count before this subfolder is added,
                    // so the first subfolder of a fresh process reports 0 directories.
                    callback?.Invoke($"Konvertierung  {_statusCounter.DirectoriesProcessed++} Verzeichnisse, {_statusCounter.FilesProcessed} Dateien)...");

                    // Passes the same options down, so the whole tree is converted, and each level
                    // awaits its children one after another.
                    ConversionResult subResult = await ConvertDirectoryToTargetFormat(subDir, targetFormat, includeSubDirectories, targetSubDirectory, callback);
                    // Merging assigns by key, so an existing entry for the same path is
                    // overwritten rather than rejected. Keys are full paths, so files from
                    // different folders do not collide.
                    foreach (var (file, text) in subResult.Converted) result.Converted[file] = text;
                    foreach (var (file, text) in subResult.Skipped) result.Skipped[file] = text;
                    foreach (var (file, text) in subResult.Failed) result.Failed[file] = text;
                }
            }

            // Without recursion these checks run first, and the caller gets ArgumentNullException
            // or DirectoryNotFoundException before any work.
            if (string.IsNullOrEmpty(directory))
                throw new ArgumentNullException(nameof(directory));

            if (!Directory.Exists(directory))
                throw new DirectoryNotFoundException($"Das Verzeichnis '{directory}' wurde nicht gefunden.");

            // Computed once per folder. An unknown enum value throws here, outside the per-file
            // try, so it escapes the whole call.
            string targetExtension = targetFormat.ToExtension();


            // Alle unterstützten Bildformate im Verzeichnis finden
            var imageFiles = Directory.GetFiles(directory)
                .Where(f => SupportedExtensions.Contains(Path.GetExtension(f).ToLower()))
                .ToList();


            // Only top-level files of this folder, filtered by lowercased extension, so "A.JPG" is
            // included. Other files are ignored without any result entry.
            foreach (var sourceFile in imageFiles)
            {
                // Incremented once per candidate before it is tried, so the count includes files
                // later skipped or failed; the message shows the value before the increment.
                callback?.Invoke($"Konvertierung  {_statusCounter.DirectoriesProcessed} Verzeichnisse, {_statusCounter.FilesProcessed++} Dateien)...");

                try
                {
                    // Same target naming as the single-file method: file name without extension
                    // plus the target extension.
                    string sourceExtension = Path.GetExtension(sourceFile).ToLower();
                    string filenameWithoutExtension = Path.GetFileNameWithoutExtension(sourceFile);

                    // Vollständiger Dateiname für die Zieldatei
                    string targetFile = Path.Combine(targetDirectory, filenameWithoutExtension + targetExtension);

                    // Prüfen ob die Datei bereits im gewünschten Format ist
                    TargetImageFormats? sourceFormat = FromExtension(sourceExtension);
                    // Same skip rule as the single-file method; the folder strings are equal when
                    // no target subdirectory was given.
                    if (sourceFormat == targetFormat && directory == targetDirectory)
                    {
                        result.Skipped.Add(sourceFile, "Bereits im Zielformat");
                        continue;
                    }

                    // Datei konvertieren
                    if (sourceFormat == targetFormat)
                    {
                        // Nur kopieren wenn Quell- und Zielformat gleich sind
                        if (!Directory.Exists(targetDirectory))
                            Directory.CreateDirectory(targetDirectory);
                        // Overwrites an existing target. The target folder is created on demand in
                        // each branch, so folders with no supported files never get an empty
                        // target subdirectory.
                        File.Copy(sourceFile, targetFile, true);
                    }
                    else if (sourceFormat == TargetImageFormats.Svg)
                    {
                        // Spezielle SVG-Konvertierung
                        // Stellen wir sicher, dass das Zielverzeichnis existiert
                        if (!Directory.Exists(targetDirectory))
                            Directory.CreateDirectory(targetDirectory);

                        try
                        {
                            // Same split as the single-file method: SVG to EPS through Magick,
                            // other SVG targets through the three-parameter renderer.
                            if (targetFormat == TargetImageFormats.Eps)
                            {
                                await ConvertSvgToEpsAsync(sourceFile, targetFile);
                            }
                            else
                            {
                                await ConvertFromSvgAsync(sourceFile, targetFile, targetFormat);
                            }
                        }
                        catch (Exception ex)
                        {
                            // continue skips the Converted entry for this file but keeps
                            // processing the rest of the folder.
                            result.Failed.Add(sourceFile, $"Fehler bei der Konvertierung von SVG: {ex.Message}");
                            continue;
                        }
                    }
                    else if (sourceFormat == TargetImageFormats.Eps)
                    {
                        // Spezielle EPS-Konvertierung
                        // Stellen wir sicher, dass das Zielverzeichnis existiert
                        if (!Directory.Exists(targetDirectory))
                            Directory.CreateDirectory(targetDirectory);

                        try
                        {
                            // EPS sources to any other target; Svg targets throw in the EPS reader
                            // and land in the catch below.
                            await ConvertFromEpsAsync(sourceFile, targetFile, targetFormat);
                        }
                        catch (Exception ex)
                        {
                            result.Failed.Add(sourceFile, $"Fehler bei der Konvertierung von EPS: {ex.Message}");
                            continue;
                        }
                    }
                    else if (targetFormat == TargetImageFormats.WebP)
                    {
                        // Spezielle WebP-Konvertierung
                        // Stellen wir sicher, dass das Zielverzeichnis existiert
                        if (!Directory.Exists(targetDirectory))
                            Directory.CreateDirectory(targetDirectory);

                        try
                        {
                            // Raster sources to WebP with the best-compression method.
                            await ConvertToWebPAsync(sourceFile, targetFile);
                        }
                        catch (Exception ex)
                        {
                            result.Failed.Add(sourceFile, $"Fehler bei der Konvertierung zu WebP: {ex.Message}");
                            continue;
                        }
                    }
                    else if (targetFormat == TargetImageFormats.Eps)
                    {
                        // Spezielle EPS-Konvertierung
                        // Stellen wir sicher, dass das Zielverzeichnis existiert
                        if (!Directory.Exists(targetDirectory))
                            Directory.CreateDirectory(targetDirectory);

                        try
                        {
                            // Raster to EPS with 300 DPI density and LZW compression.
                            await ConvertToEpsAsync(sourceFile, targetFile);
                        }
                        catch (Exception ex)
                        {
                            result.Failed.Add(sourceFile, $"Fehler bei der Konvertierung zu EPS: {ex.Message}");
                            continue;
                        }
                    }
                    else if (targetFormat == TargetImageFormats.Svg)
                    {
                        // Spezielle SVG-Konvertierung
                        // Stellen wir sicher, dass das Zielverzeichnis existiert
                        if (!Directory.Exists(targetDirectory))
                            Directory.CreateDirectory(targetDirectory);
                        // No inner catch: errors here fall to the per-file catch with the bare
                        // message.
                        await ConvertToSvgAsync(sourceFile, targetFile);
                    }
                    else
                    {
                        // Normale Bildkonvertierung
                        if (!Directory.Exists(targetDirectory))
                            Directory.CreateDirectory(targetDirectory);
                        // General raster path. Gif, Tiff and Icon targets throw
                        // NotSupportedException in WriteAs, and the per-file catch records them.
                        await ConvertImageAsync(sourceFile, targetFile, targetFormat);
                    }
                    // Only reached when the branch neither threw nor continued.
                    result.Converted.Add(sourceFile, targetFile);
                }
                catch (Exception ex)
                {
                    // The per-file catch keeps one bad file from stopping the loop over the rest.
                    result.Failed.Add(sourceFile, ex.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Führt die eigentliche Bildkonvertierung durch
        /// </summary>
        private static async Task ConvertImageAsync(string sourceFile, string targetFile, TargetImageFormats targetFormat)
        {
            // Prüfen ob Quelldatei SVG oder EPS ist
            string sourceExtension = Path.GetExtension(sourceFile).ToLower();
            // Both file conversion methods route SVG and EPS sources and SVG or EPS targets before
            // calling here, so these branches only act when other code calls this method. Their
            // order still lets the source format win over the target format.
            if (sourceExtension == ".svg")
            {
                // Bei SVG zu anderen Formaten müssen wir direkt die SVG-Konvertierung nutzen
                await ConvertFromSvgAsync(sourceFile, targetFile, targetFormat);
                return;
            }
            else if (sourceExtension == ".eps")
            {
                // Bei EPS zu anderen Formaten müssen wir direkt die EPS-Konvertierung nutzen
                await ConvertFromEpsAsync(sourceFile, targetFile, targetFormat);
                return;
            }

            // Bei anderen Formaten als Quelle, die zu SVG oder EPS konvertiert werden sollen
            if (targetFormat == TargetImageFormats.Svg)
            {
                await ConvertToSvgAsync(sourceFile, targetFile);
                return;
            }
            else if (targetFormat == TargetImageFormats.Eps)
            {
                await ConvertToEpsAsync(sourceFile, targetFile);
                return;
            }

            // Decoding and encoding run on a thread-pool task. Quality 90 is set for JPEG and WebP
            // only; Png and Bmp get no quality setting.
            await Task.Run(() =>
            {
                // Disposing releases the Magick image's native memory once the write finishes,
                // also when it throws.
                using (var image = new MagickImage(sourceFile))
                {
                    WriteAs(image, targetFile, targetFormat, 90, 90, $"Format {targetFormat} wird nicht unterstützt");
                }
            });
        }

        

        /// <summary>
        /// Only five values map. Gif, Tiff, Icon, Svg and Eps return null, which PrepareEncoding
        /// turns into NotSupportedException and which CreateThumbnailAsync checks up front.
        /// </summary>
        private static MagickFormat? ToMagickFormat(TargetImageFormats format)
        {
            return format switch
            {
                TargetImageFormats.Jpg or TargetImageFormats.Jpeg => MagickFormat.Jpeg,
                TargetImageFormats.Png => MagickFormat.Png,
                TargetImageFormats.Bmp => MagickFormat.Bmp,
                TargetImageFormats.WebP => MagickFormat.WebP,
                _ => (MagickFormat?)null
            };
        }

        /// <summary>
        /// Shared by WriteAs and ToBytesAs, so file and byte output get identical settings. It
        /// mutates the passed image: it sets the output format, and the quality only for lossy
        /// formats.
        /// </summary>
        private static MagickFormat PrepareEncoding(
            MagickImage image,
            TargetImageFormats format,
            int jpegQuality,
            int webpQuality,
            string unsupportedMessage,
            bool bestWebP = false)
        {
            MagickFormat magickFormat = ToMagickFormat(format)
                ?? throw new NotSupportedException(unsupportedMessage);
            // Fails before touching the image if the format has no mapping, with the caller's
            // message as the exception text.
            image.Format = magickFormat;

            // Quality is applied only for JPEG and WebP, the two lossy targets of the mapping.
            if (magickFormat == MagickFormat.Jpeg)
                image.Quality = (uint)jpegQuality;
            else if (magickFormat == MagickFormat.WebP)
            {
                image.Quality = (uint)webpQuality;
                // The WebP coder's "method" define set to 6 selects the slowest, best-compressing
                // encoder effort; it is applied only when bestWebP is requested.
                if (bestWebP)
                    image.Settings.SetDefine(MagickFormat.WebP, "method", "6");
            }

            return magickFormat;
        }

        /// <summary>
        /// Passes the prepared format again explicitly to Write, so the encoder follows the
        /// requested format rather than the target file's extension.
        /// </summary>
        private static void WriteAs(
            MagickImage image,
            string targetFile,
            TargetImageFormats format,
            int jpegQuality,
            int webpQuality,
            string unsupportedMessage,
            bool bestWebP = false)
        {
            MagickFormat magickFormat = PrepareEncoding(image, format, jpegQuality, webpQuality, unsupportedMessage, bestWebP);
            image.Write(targetFile, magickFormat);
        }

        /// <summary>
        /// Same preparation as WriteAs but returns the encoded bytes. bestWebP is left false, so
        /// byte WebP output uses the default method.
        /// </summary>
        private static byte[] ToBytesAs(
            MagickImage image,
            TargetImageFormats format,
            int jpegQuality,
            int webpQuality,
            string unsupportedMessage)
        {
            MagickFormat magickFormat = PrepareEncoding(image, format, jpegQuality, webpQuality, unsupportedMessage);
            return image.ToByteArray(magickFormat);
        }

        /// <summary>
        /// Copies all four channels byte for byte, so a transparent Color stays transparent in
        /// Magick.
        /// </summary>
        private static MagickColor ToMagickColor(System.Drawing.Color color)
            => MagickColor.FromRgba(color.R, color.G, color.B, color.A);

        /// <summary>
        /// Konvertiert SVG zu einem anderen Format
        /// </summary>
        private static Task ConvertFromSvgAsync(string svgFile, string targetFile, TargetImageFormats targetFormat)
        {
            // Renders with the Svg library at the document's natural size, then hands the GDI
            // bitmap to Magick through an in-memory PNG and encodes it with WriteAs.
            return Task.Run(() =>
            {
                // SVG wird geöffnet und als Bitmap gerendert
                Svg.SvgDocument svgDoc = Svg.SvgDocument.Open(svgFile);

                using (var bitmap = svgDoc.Draw())
                {
                    // Über MagickImage ins Zielformat konvertieren
                    using (var ms = new MemoryStream())
                    {
                        bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        // Rewinds after Save; otherwise MagickImage would start reading at the end
                        // of the stream and find no data.
                        ms.Position = 0;

                        using (var magickImage = new MagickImage(ms))
                        {
                            // Only Jpg, Jpeg, Png, Bmp and WebP succeed here; any other target
                            // throws NotSupportedException from PrepareEncoding.
                            WriteAs(magickImage, targetFile, targetFormat, 90, 90, $"Format {targetFormat} wird nicht unterstützt");
                        }
                    }
                }
            });
        }
               

        /// <summary>
        /// Konvertiert ein Bild zu SVG
        /// </summary>
        private static Task ConvertToSvgAsync(string sourceFile, string svgFile)
        {
            // Produces an SVG that only embeds a PNG copy of the pixels as a base64 data URI.
            // Nothing is traced into vector shapes, and base64 makes the embedded data about a
            // third larger than the PNG.
            return Task.Run(() =>
            {
                using (var image = new MagickImage(sourceFile))
                {
                    // Konvertiere das Bild zu einem Binärformat und dann zu SVG
                    var imageBytes = image.ToByteArray(MagickFormat.Png);

                    // Erstelle SVG-XML mit eingebettetem Bild
                    string base64Image = Convert.ToBase64String(imageBytes);
                    // The width and height attributes use the decoded pixel size, so a 640x480
                    // source gives a 640 by 480 SVG canvas with the image filling it.
                    string svgContent = $@"<?xml version=""1.0"" encoding=""UTF-8""?>
<svg xmlns=""http://www.w3.org/2000/svg"" 
     xmlns:xlink=""http://www.w3.org/1999/xlink""
     width=""{image.Width}"" 
     height=""{image.Height}"">
    <image width=""{image.Width}"" 
           height=""{image.Height}"" 
           xlink:href=""data:image/png;base64,{base64Image}""/>
</svg>";

                    // WriteAllText writes UTF-8, matching the declared encoding, and replaces an
                    // existing file.
                    File.WriteAllText(svgFile, svgContent);
                }
            });
        }

        /// <summary>
        /// Konvertiert ein Bild zu WebP
        /// </summary>
        private static async Task ConvertToWebPAsync(string sourceFile, string targetFile)
        {
            // These checks throw before the try, so they are not wrapped. Any decode or write
            // error becomes an InvalidOperationException with the original as its inner exception.
            if (string.IsNullOrEmpty(sourceFile))
                throw new ArgumentNullException(nameof(sourceFile));

            if (string.IsNullOrEmpty(targetFile))
                throw new ArgumentNullException(nameof(targetFile));

            if (!File.Exists(sourceFile))
                throw new FileNotFoundException($"Die Datei '{sourceFile}' wurde nicht gefunden.", sourceFile);

            try
            {
                // Runs on the thread pool so the caller's thread is not blocked during encoding.
                await Task.Run(() =>
                {
                    using (var image = new MagickImage(sourceFile))
                    {
                        // Quality 90 with the best-compression method. The "WebP" message would
                        // only be used if WebP had no mapping, which ToMagickFormat provides.
                        WriteAs(image, targetFile, TargetImageFormats.WebP, 90, 90, "WebP", bestWebP: true);
                    }
                });
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Fehler beim Konvertieren von '{sourceFile}' zu WebP: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Konvertiert SVG in das Zielformat mit optionaler Größe
        /// </summary>
        private static Task ConvertFromSvgAsync(string sourceFile, string targetFile, TargetImageFormats targetFormat, int? width = null, int? height = null)
        {
            // The argument checks run inside the task, so they surface when the task is awaited,
            // not at call time, and they are not wrapped by the inner catch.
            return Task.Run(() =>
            {
                if (string.IsNullOrEmpty(sourceFile))
                    throw new ArgumentNullException(nameof(sourceFile));

                if (string.IsNullOrEmpty(targetFile))
                    throw new ArgumentNullException(nameof(targetFile));

                if (!File.Exists(sourceFile))
                    throw new FileNotFoundException($"Die SVG-Datei '{sourceFile}' wurde nicht gefunden.", sourceFile);

                try
                {
                    // Öffne SVG
                    Svg.SvgDocument svgDoc = Svg.SvgDocument.Open(sourceFile);

                    // Bestimme Dimensionen
                    int imageWidth = width ?? (svgDoc.Width.Value > 0 ? (int)svgDoc.Width.Value : 512);
                    // Explicit sizes win. Otherwise the SVG's declared size is truncated to int,
                    // and a value of zero or less falls back to 512: a declared width of 300.7
                    // gives 300.
                    int imageHeight = height ?? (svgDoc.Height.Value > 0 ? (int)svgDoc.Height.Value : 512);

                    // Rendere zu Bitmap
                    using (var bitmap = svgDoc.Draw(imageWidth, imageHeight))
                    {
                        // ToSystemImageFormat throws for WebP, so WebP goes through Magick with
                        // the best method. Every other target is saved by GDI, which rejects Svg
                        // and Eps through the same mapping.
                        if (targetFormat == TargetImageFormats.WebP)
                        {
                            // Spezielle WebP-Konvertierung
                            using (var ms = new MemoryStream())
                            {
                                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                // Rewind so Magick reads the PNG from its start.
                                ms.Position = 0;

                                using (var magickImage = new MagickImage(ms))
                                {
                                    // Same WebP settings as the raster WebP path: quality 90 and
                                    // method 6.
                                    WriteAs(magickImage, targetFile, TargetImageFormats.WebP, 90, 90, "WebP", bestWebP: true);
                                }
                            }
                        }
                        else
                        {
                            // Standard-Format
                            System.Drawing.Imaging.ImageFormat imageFormat = targetFormat.ToSystemImageFormat();
                            // GDI picks the encoder from the ImageFormat object, not from the
                            // target file's extension.
                            bitmap.Save(targetFile, imageFormat);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failure after the checks is wrapped with the target format in the
                    // message and the original as inner exception.
                    throw new InvalidOperationException($"Fehler beim Konvertieren von SVG zu {targetFormat}: {ex.Message}", ex);
                }
            });
        }

        /// <summary>
        /// Konvertiert ein Bild zu EPS
        /// </summary>
        private static Task ConvertToEpsAsync(string sourceFile, string targetFile)
        {
            // The argument checks run inside the task and outside the try, so they surface
            // unwrapped when awaited.
            return Task.Run(() =>
            {
                if (string.IsNullOrEmpty(sourceFile))
                    throw new ArgumentNullException(nameof(sourceFile));

                if (string.IsNullOrEmpty(targetFile))
                    throw new ArgumentNullException(nameof(targetFile));

                if (!File.Exists(sourceFile))
                    throw new FileNotFoundException($"Die Datei '{sourceFile}' wurde nicht gefunden.", sourceFile);

                // Density sets the stated resolution for the EPS output: at 300 DPI a 3000 pixel
                // wide image describes a 10 inch wide page. LZW compression is set before the
                // write.
                try
                {
                    // Image laden
                    using (var image = new MagickImage(sourceFile))
                    {
                        // EPS-Settings konfigurieren
                        image.Format = MagickFormat.Eps;

                        // Bessere Qualität für EPS
                        image.Density = new Density(300, 300); // 300 DPI für hochqualitative Druckdaten

                        // EPS-spezifische Einstellungen
                        image.Settings.Compression = CompressionMethod.LZW;

                        // Speichern
                        image.Write(targetFile);
                    }
                }
                catch (Exception ex)
                {
                    // Wrapping keeps the source path and the original exception for the caller's
                    // catch.
                    throw new InvalidOperationException($"Fehler beim Konvertieren von '{sourceFile}' zu EPS: {ex.Message}", ex);
                }
            });
        }

        /// <summary>
        /// Konvertiert ein EPS-Bild zu einem anderen Format
        /// </summary>
        private static Task ConvertFromEpsAsync(string sourceFile, string targetFile, TargetImageFormats targetFormat)
        {
            // Same check placement as the other task-based converters: inside the task, before the
            // try.
            return Task.Run(() =>
            {
                if (string.IsNullOrEmpty(sourceFile))
                    throw new ArgumentNullException(nameof(sourceFile));

                if (string.IsNullOrEmpty(targetFile))
                    throw new ArgumentNullException(nameof(targetFile));

                if (!File.Exists(sourceFile))
                    throw new FileNotFoundException($"Die EPS-Datei '{sourceFile}' wurde nicht gefunden.", sourceFile);

                // Density goes into the read settings because EPS is rasterized while it is read:
                // at 300 DPI a 2 inch wide page becomes about 600 pixels wide. sRGB is requested
                // for the decoded pixels.
                try
                {
                    // EPS-Datei mit optimalen Einstellungen laden
                    var readSettings = new MagickReadSettings
                    {
                        Density = new Density(300, 300), // Hohe Density für bessere Qualität
                        ColorSpace = ColorSpace.sRGB     // Wichtig für korrekte Farben in anderen Formaten
                    };

                    // The read settings apply during decoding; setting them on the image
                    // afterwards would not change the rasterized size.
                    using (var image = new MagickImage(sourceFile, readSettings))
                    {
                        // Format setzen
                        switch (targetFormat)
                        {
                            // Unlike PrepareEncoding, this mapping also covers Gif, Tiff and Icon.
                            // Svg and Eps reach the default and throw, and the catch below wraps
                            // that.
                            case TargetImageFormats.Jpg:
                            case TargetImageFormats.Jpeg:
                                image.Format = MagickFormat.Jpeg;
                                break;
                            case TargetImageFormats.Png:
                                image.Format = MagickFormat.Png;
                                break;
                            case TargetImageFormats.Bmp:
                                image.Format = MagickFormat.Bmp;
                                break;
                            case TargetImageFormats.Gif:
                                image.Format = MagickFormat.Gif;
                                break;
                            case TargetImageFormats.Tiff:
                                image.Format = MagickFormat.Tiff;
                                break;
                            case TargetImageFormats.WebP:
                                image.Format = MagickFormat.WebP;
                                break;
                            case TargetImageFormats.Icon:
                                image.Format = MagickFormat.Ico;
                                break;
                            default:
                                throw new NotSupportedException($"Format {targetFormat} wird nicht unterstützt");
                        }

                        // Qualitätseinstellungen für verlustbehaftete Formate
                        if (targetFormat == TargetImageFormats.Jpeg || targetFormat == TargetImageFormats.Jpg ||
                            targetFormat == TargetImageFormats.WebP)
                        {
                            // Quality is set only for the lossy targets; the other formats keep
                            // Magick's defaults.
                            image.Quality = 90;
                        }

                        image.Write(targetFile);
                    }
                }
                catch (Exception ex)
                {
                    // Wraps any read, mapping or write failure with the target format in the
                    // message.
                    throw new InvalidOperationException($"Fehler beim Konvertieren von EPS zu {targetFormat}: {ex.Message}", ex);
                }
            });
        }

        /// <summary>
        /// Konvertiert speziell ein SVG zu einer EPS-Datei
        /// </summary>
        private static Task ConvertSvgToEpsAsync(string svgFile, string epsFile)
        {
            // Unlike the other SVG paths, Magick reads the SVG itself here and the Svg library is
            // not used.
            return Task.Run(() =>
            {
                if (string.IsNullOrEmpty(svgFile))
                    throw new ArgumentNullException(nameof(svgFile));

                if (string.IsNullOrEmpty(epsFile))
                    throw new ArgumentNullException(nameof(epsFile));

                if (!File.Exists(svgFile))
                    throw new FileNotFoundException($"Die SVG-Datei '{svgFile}' wurde nicht gefunden.", svgFile);

                try
                {
                    // SVG mit optimalen Einstellungen laden
                    var readSettings = new MagickReadSettings
                    {
                        Density = new Density(300, 300), // Hohe Density für bessere Qualität
                        BackgroundColor = MagickColors.Transparent // Transparenter Hintergrund
                    };

                    // Reading at 300 DPI over a transparent background; the EPS gets LZW
                    // compression before it is written.
                    using (var image = new MagickImage(svgFile, readSettings))
                    {
                        // EPS-Format setzen
                        image.Format = MagickFormat.Eps;

                        // EPS-spezifische Einstellungen
                        image.Settings.Compression = CompressionMethod.LZW;

                        // Speichern
                        image.Write(epsFile);
                    }
                }
                catch (Exception ex)
                {
                    // Wrapped so the calling dispatch can record a single message.
                    throw new InvalidOperationException($"Fehler beim Konvertieren von SVG zu EPS: {ex.Message}", ex);
                }
            });
        }


        /// <summary>
        /// Scales every top-level .webp file into a "200" subfolder as a 200x200 thumbnail and
        /// returns how many succeeded. Per-file errors are printed to the console and do not stop
        /// the loop.
        /// </summary>
        public static int ScaleWebPImages(string sourceDirectory)
        {
            // Prüfe ob Quell-Verzeichnis existiert
            if (!Directory.Exists(sourceDirectory))
            {
                // Only the source folder is checked; the target folder is created below.
                throw new DirectoryNotFoundException($"Verzeichnis nicht gefunden: {sourceDirectory}");
            }

            // Erstelle Ziel-Verzeichnis
            string targetDirectory = Path.Combine(sourceDirectory, "200");
            // CreateDirectory does nothing if the folder exists; existing files with the same
            // names get replaced.
            Directory.CreateDirectory(targetDirectory);

            // Hole alle WebP-Dateien im Verzeichnis (nur Hauptverzeichnis, keine Unterverzeichnisse)
            string[] webpFiles = Directory.GetFiles(sourceDirectory, "*.webp", SearchOption.TopDirectoryOnly);

            int processedCount = 0;

            // The file list is read with TopDirectoryOnly, so thumbnails already in the "200"
            // folder are never read back as input.
            foreach (string sourceFile in webpFiles)
            {
                try
                {
                    string fileName = Path.GetFileName(sourceFile);
                    string targetFile = Path.Combine(targetDirectory, fileName);

                    ProcessSingleImage(sourceFile, targetFile);
                    // Counted only after the write succeeded.
                    processedCount++;

                    Console.WriteLine($"✓ Verarbeitet: {fileName}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"✗ Fehler bei {Path.GetFileName(sourceFile)}: {ex.Message}");
                }
            }

            return processedCount;
        }

        /// <summary>
        /// Fits the longer side to 180 pixels, centers the result on a white 200x200 canvas and
        /// writes it as WebP.
        /// </summary>
        private static void ProcessSingleImage(string sourcePath, string targetPath)
        {
            using (var original = new MagickImage(sourcePath))
            {
                // Berechne Zielgröße: längere Seite maximal 180 Pixel
                const int maxSize = 180;

                
                    int width, height;

                    // Landscape and square images take the width branch: 400x300 gives 180x135,
                    // and 300x400 gives 135x180.
                    if (!(original.Width < original.Height))
                    {
                        // Breite ist größer oder gleich Höhe - Breite ist längere Seite
                        width = maxSize;
                        height = (int)Math.Round((double)original.Height / original.Width * maxSize);
                    }
                    else
                    {
                        // Höhe ist größer - Höhe ist längere Seite
                        height = maxSize;
                        width = (int)Math.Round((double)original.Width / original.Height * maxSize);
                    }

                    // IgnoreAspectRatio forces the exact computed size instead of letting Magick
                    // fit it again. Math.Max keeps a strip like 10000x20 from collapsing to height
                    // 0, since 20/10000*180 rounds to 0.
                    original.Resize(new MagickGeometry((uint)Math.Max(1, width), (uint)Math.Max(1, height))
                    {
                        IgnoreAspectRatio = true
                    });

                    // Erstelle weißes 200x200 Zielbild
                    using (var target = new MagickImage(MagickColors.White, 200, 200))
                    {
                        // Berechne Position für Zentrierung
                        int offsetX = (200 - width) / 2 ;
                        // Integer division floors odd margins: a height of 135 gives (200-135)/2 =
                        // 32 rows above and 33 below. Over blends any transparency onto the white
                        // canvas.
                        int offsetY = (200 - height) / 2 ;

                        // Kopiere skaliertes Bild in die Mitte des weißen Bildes
                        target.Composite(original, offsetX, offsetY, CompositeOperator.Over);

                        // Speichere als WebP
                        target.Write(targetPath, MagickFormat.WebP);
                    }
                
            }
        }

        // Alternative async Version
        public static async Task<int> ProcessWebPImagesAsync(string sourceDirectory)
        {
            // Same work as ScaleWebPImages, but all files run at once on the thread pool, so
            // console lines may appear in any order.
            if (!Directory.Exists(sourceDirectory))
            {
                throw new DirectoryNotFoundException($"Verzeichnis nicht gefunden: {sourceDirectory}");
            }

            string targetDirectory = Path.Combine(sourceDirectory, "200");
            Directory.CreateDirectory(targetDirectory);

            string[] webpFiles = Directory.GetFiles(sourceDirectory, "*.webp", SearchOption.TopDirectoryOnly);

            int processedCount = 0;

            // Select is lazy: the tasks start when Task.WhenAll enumerates them. Each lambda
            // catches its own errors and returns false, so a failing file never faults the
            // combined task.
            var tasks = webpFiles.Select(async sourceFile =>
            {
                try
                {
                    string fileName = Path.GetFileName(sourceFile);
                    string targetFile = Path.Combine(targetDirectory, fileName);

                    await Task.Run(() => ProcessSingleImage(sourceFile, targetFile));

                    Console.WriteLine($"✓ Verarbeitet: {fileName}");
                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"✗ Fehler bei {Path.GetFileName(sourceFile)}: {ex.Message}");
                    return false;
                }
            });

            bool[] results = await Task.WhenAll(tasks);
            // The count of successes is derived from the returned flags.
            return results.Count(r => r);
        }


        /// <summary>
        /// gibt Bilddaten unabhängig vom Quellformat als Byte-Array zurück
        /// </summary>
        /// <param name="sourceBytes">Bilddaten als Byte-Array</param>
        /// <param name="targetFormat">Zielformat (einheitliches WelnoTix-Format)</param>
        /// <param name="jpegQuality">Qualität für JPEG-Ausgabe (1-100)</param>
        /// <param name="webpQuality">Qualität für WebP-Ausgabe (1-100)</param>
        /// <param name="backgroundForTransparency">
        /// Optionale Hintergrundfarbe beim Ziel JPEG falls die Quelle Transparenz hat.
        /// Wird ignoriert wenn Ziel nicht JPEG ist.
        /// </param>
        /// <returns>Bilddaten im gewünschten Zielformat</returns>
        public static async Task<byte[]> ConvertImageAsync(
    byte[] sourceBytes,
    TargetImageFormats targetFormat,
    int jpegQuality = 90,
    int webpQuality = 90,
    System.Drawing.Color? backgroundForTransparency = null)
        {
            // Null or empty input is rejected. Because the method is async, the ArgumentException
            // arrives through the returned task.
            if (sourceBytes == null || sourceBytes.Length == 0)
                throw new ArgumentException("Quell-Bytes dürfen nicht leer sein.", nameof(sourceBytes));

            // Image verarbeiten
            return await Task.Run<byte[]>(() =>
            {
                // Magick detects the input format from the bytes themselves, so no source format
                // is needed.
                using (var inputStream = new MemoryStream(sourceBytes))
                using (var image = new MagickImage(inputStream))
                {
                    bool isJpeg = targetFormat == TargetImageFormats.Jpeg
                                  || targetFormat == TargetImageFormats.Jpg;

                    // Only for JPEG targets with a color given. JPEG has no alpha, so the image is
                    // first composited over a solid canvas of the same size; without a color,
                    // transparency is left to the encoder.
                    if (isJpeg && backgroundForTransparency is not null)
                    {
                        // The cast reads the value of the nullable, which is known to be non-null
                        // here.
                        using (var background = new MagickImage(ToMagickColor((System.Drawing.Color)backgroundForTransparency), image.Width, image.Height))
                        {
                            background.Composite(image, 0, 0, CompositeOperator.Over);
                            return ToBytesAs(background, targetFormat, jpegQuality, webpQuality, $"Format {targetFormat} wird in der Byte[]-Konvertierung nicht unterstützt.");
                        }
                    }

                    // Non-JPEG targets and JPEG without a background color are encoded directly.
                    // Gif, Tiff, Icon, Svg and Eps throw NotSupportedException.
                    return ToBytesAs(image, targetFormat, jpegQuality, webpQuality, $"Format {targetFormat} wird in der Byte[]-Konvertierung nicht unterstützt.");
                }
            });
        }

        /// <summary>
        /// Erzeugt aus Bilddaten (beliebiges Format) ein quadratisches Thumbnail im Zielformat.
        /// 
        /// Ablauf:
        /// 1. Bild aus Bytes öffnen
        /// 2. Längere Seite = maxSize Pixel (z. B. 180)
        /// 3. Kürzere Seite proportional
        /// 4. In canvasSize x canvasSize (z. B. 200x200) Hintergrund (Standard Weiß)
        /// 5. Skalierte Bild zentrieren
        /// 6. Rückgabe als Byte[] im Zielformat (WelnoTix.ObjectExtensions-Format, nicht Magick!)
        /// </summary>
        public static async Task<byte[]> CreateThumbnailAsync(
            byte[] sourceBytes,
            TargetImageFormats targetFormat,
            int maxSize = 180,
            int canvasSize = 200,
            int jpegQuality = 90,
            int webpQuality = 90,
            System.Drawing.Color? backgroundColor = null)
        {
            // Validation happens before the task starts; in this async method its exceptions are
            // delivered through the returned task.
            if (sourceBytes == null || sourceBytes.Length == 0)
                throw new ArgumentException("Quell-Bytes dürfen nicht leer sein.", nameof(sourceBytes));
            if (maxSize <= 0) throw new ArgumentOutOfRangeException(nameof(maxSize));
            if (canvasSize <= 0) throw new ArgumentOutOfRangeException(nameof(canvasSize));

            // White is the default background, so transparent thumbnails get a white fill.
            System.Drawing.Color bgColor = backgroundColor ?? System.Drawing.Color.White;

            // Bmp is rejected explicitly even though the mapping supports it, so only Jpg, Jpeg,
            // Png and WebP pass.
            if (targetFormat == TargetImageFormats.Bmp || ToMagickFormat(targetFormat) is null)
                throw new NotSupportedException($"Thumbnail-Zielformat {targetFormat} nicht unterstützt.");

            return await Task.Run<byte[]>(() =>
            {
                
                // Magick detects the input format from the bytes.
                using (var inputMs = new MemoryStream(sourceBytes))
                using (var image = new MagickImage(inputMs))
                {
                    
                        int width, height;
                        // Same sizing rule as the fixed WebP thumbnails: with the defaults, a
                        // 1000x500 image becomes 180x90.
                        if (!(image.Width < image.Height))
                        {
                            width = maxSize;
                            height = (int)Math.Round((double)image.Height / image.Width * maxSize);
                        }
                        else
                        {
                            height = maxSize;
                            width = (int)Math.Round((double)image.Width / image.Height * maxSize);
                        }
                        // The clamp keeps extreme strips from a zero dimension, for example
                        // 5000x10 whose height rounds to 0.
                        if (width < 1) width = 1;
                        if (height < 1) height = 1;

                        // The exact size is forced so the offsets computed below match the image.
                        image.Resize(new MagickGeometry((uint)width, (uint)height)
                        {
                            IgnoreAspectRatio = true
                        });

                        // The casts to uint are valid because the size was checked to be positive.
                        using (var canvas = new MagickImage(ToMagickColor(bgColor), (uint)canvasSize, (uint)canvasSize))
                        {
                            // For 180x90 on 200 the offsets are 10 and 55. If maxSize exceeds
                            // canvasSize the offsets go negative: 250 on 200 gives -25.
                            int offsetX = (canvasSize - width) / 2;
                            int offsetY = (canvasSize - height) / 2;
                            canvas.Composite(image, offsetX, offsetY, CompositeOperator.Over);

                            // Encoded with the caller's quality values; the earlier check ensures
                            // the format has a mapping.
                            return ToBytesAs(
                                canvas,
                                targetFormat,
                                jpegQuality,
                                webpQuality,
                                $"Thumbnail-Zielformat {targetFormat} nicht unterstützt.");
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Fits into a square box of width by width.
        /// </summary>
        public static System.Drawing.Image? GetSizedImage(this System.Drawing.Image? img, int width)
        {
            return GetSizedImage(img, width, width);
        }

        public static System.Drawing.Image? GetSizedImage(this System.Drawing.Image? img, int width, int height)
        {
            if (img is null) return null;

            int nh = img.Height;
            int nw = img.Width;
            // Portrait images are bound by height; landscape and square images only by width, so
            // the other bound is not checked: 800x600 with (100, 50) gives 100x75.
            if (img.Height > img.Width)
            {
                // For 600x800 into height 100: the ratio 100/800 is 0.125, so nw =
                // round(600*0.125) = 75.
                nw = (int)Math.Round((double)(img.Width * ((float)height / (float)img.Height)), 0);
                nh = height;
            }
            else
            {
                nh = (int)Math.Round((double)(img.Height * ((float)width / (float)img.Width)), 0);
                nw = width;
            }

            // Returns a new image; the input is neither modified nor disposed.
            return ResizeImage(img, nw, nh);
        }

        /// <summary>
        /// The caller owns the returned Bitmap and must dispose it. A width or height of zero or
        /// less makes the Bitmap constructor throw.
        /// </summary>
        public static System.Drawing.Image ResizeImage(System.Drawing.Image image, int width, int height)
        {
            var destRect = new System.Drawing.Rectangle(0, 0, width, height);
            var destImage = new System.Drawing.Bitmap(width, height);

            // Copies the source DPI, so the new image keeps the same stated resolution.
            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var graphics = System.Drawing.Graphics.FromImage(destImage))
            {
                // SourceCopy replaces destination pixels, alpha included, instead of blending them
                // with the blank bitmap.
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
                {
                    // TileFlipXY mirrors edge pixels when sampling beyond the border, which avoids
                    // a faint fringe at the edges during high-quality interpolation.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;
        }

        /// <summary>
        /// Liest ohne vollständiges Decoding nur die Dimensionen (verwendet MagickImageInfo).
        /// </summary>
        public static (int width, int height) GetImageDimensionsFromBytes(byte[] sourceBytes)
        {
            // Null or empty input is rejected before Magick is called.
            if (sourceBytes == null || sourceBytes.Length == 0)
                throw new ArgumentException("Quell-Bytes dürfen nicht leer sein.", nameof(sourceBytes));

            try
            {
                // MagickImageInfo reads the size from the header data rather than decoding the
                // full image.
                var info = new MagickImageInfo(sourceBytes);
                return ((int)info.Width, (int)info.Height);
            }
            catch (MagickException ex)
            {
                // Only MagickException is wrapped; any other exception propagates as is.
                throw new InvalidOperationException("Bildformat konnte nicht erkannt werden.", ex);
            }
        }



        /// <summary>
        /// Mutable counters used only in the folder conversion's progress messages.
        /// </summary>
        private class StatusCounter
        {
            /// <summary>
            /// Incremented once per subfolder visited.
            /// </summary>
            public int DirectoriesProcessed { get; set; } = 0;
            /// <summary>
            /// Incremented once per candidate file, whether it later converts, is skipped or fails.
            /// </summary>
            public int FilesProcessed { get; set; } = 0;
        }
    }
}
