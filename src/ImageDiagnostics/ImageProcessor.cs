using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace ImageDiagnostics
{
    /// <summary>
    /// The image engine behind the batch, the icon writer and the self-test.
    /// </summary>
    public static class ImageProcessor
    {
        // EXIF Orientation: values 2 to 8 say how the stored pixels must be turned for display.
        private const int OrientationTag = 0x0112;

        // The lowest JPEG quality tried for a byte target before the dimensions are reduced.
        private const int MinTargetQuality = 30;

        private static readonly string[] SupportedExtensions = { ".jpg", ".jpeg", ".jpe", ".png", ".bmp", ".gif", ".tif", ".tiff" };

        public static bool IsSupportedImage(string path)
        {
            string extension = Path.GetExtension(path ?? string.Empty);
            return Array.Exists(SupportedExtensions, e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Width and height as the picture is shown, after its EXIF orientation; false for a file that
        /// does not open as a picture.
        /// </summary>
        public static bool TryReadImageInfo(string path, out int width, out int height, out long bytes)
        {
            width = 0;
            height = 0;
            bytes = 0;
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var image = Image.FromStream(stream, false, false))
                {
                    // Orientations 5 to 8 turn the picture a quarter, so its sides swap.
                    bool quarterTurn = ReadOrientation(image) >= 5;
                    width = quarterTurn ? image.Height : image.Width;
                    height = quarterTurn ? image.Width : image.Height;
                    bytes = stream.Length;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The picture turned upright as its EXIF orientation says, as 32-bit ARGB; the file is
        /// closed again before this returns.
        /// </summary>
        public static Bitmap LoadOrientedBitmap(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var image = Image.FromStream(stream))
            {
                var bitmap = new Bitmap(image);
                RotateFlipType turn = ToRotateFlip(ReadOrientation(image));
                if (turn != RotateFlipType.RotateNoneFlipNone) bitmap.RotateFlip(turn);
                return bitmap;
            }
        }

        /// <summary>
        /// The largest centred rectangle of the width:height ratio aspect; 0 or less keeps the whole
        /// picture. For example, 1200 x 800 at 4:3 gives 1067 x 800 at x 66.
        /// </summary>
        public static Rectangle CalculateCropRect(int width, int height, double aspect)
        {
            if (aspect <= 0) return new Rectangle(0, 0, width, height);
            if ((double)width / height > aspect)
            {
                int cropWidth = Math.Max(1, Math.Min(width, (int)Math.Round(height * aspect)));
                return new Rectangle((width - cropWidth) / 2, 0, cropWidth, height);
            }
            int cropHeight = Math.Max(1, Math.Min(height, (int)Math.Round(width / aspect)));
            return new Rectangle(0, (height - cropHeight) / 2, width, cropHeight);
        }

        public static Bitmap ResampleBitmap(Bitmap source, int width, int height)
        {
            var result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(result))
            using (var attributes = new ImageAttributes())
            {
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                // Mirrored edges keep the border pixels from fading into transparency.
                attributes.SetWrapMode(WrapMode.TileFlipXY);
                graphics.DrawImage(source, new Rectangle(0, 0, width, height), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
            }
            return result;
        }

        /// <summary>
        /// A copy with transparent, smoothed corners whose radius is percent of the shorter side; 50
        /// makes a circle of a square.
        /// </summary>
        public static Bitmap ApplyRoundedCorners(Bitmap source, int percent)
        {
            int width = source.Width, height = source.Height;
            float diameter = Math.Min(width, height) * Math.Min(50, percent) / 50f;
            var result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(result))
            using (var path = new GraphicsPath())
            using (var brush = new TextureBrush(source))
            {
                graphics.Clear(Color.Transparent);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                path.AddArc(0, 0, diameter, diameter, 180, 90);
                path.AddArc(width - diameter, 0, diameter, diameter, 270, 90);
                path.AddArc(width - diameter, height - diameter, diameter, diameter, 0, 90);
                path.AddArc(0, height - diameter, diameter, diameter, 90, 90);
                path.CloseFigure();
                graphics.FillPath(brush, path);
            }
            return result;
        }

        /// <summary>
        /// Icon sizes give .ico; corners give .png, since only PNG keeps them transparent (a target
        /// size is then skipped); a target size gives .jpg, since only JPEG can hit one; otherwise the
        /// chosen format, and Original keeps the source's own extension.
        /// </summary>
        public static string ResolveOutputExtension(ExportOptions options, string sourcePath)
        {
            if (options.HasIconSizes()) return ".ico";
            if (options.CornerPercent > 0) return ".png";
            if (options.TargetBytes > 0) return ".jpg";
            switch (options.Format)
            {
                case OutputFormat.Png:
                    return ".png";
                case OutputFormat.Original:
                    return Path.GetExtension(sourcePath);
                default:
                    return ".jpg";
            }
        }

        /// <summary>
        /// Writes destPath and never throws. On failure ErrorKey holds the Lang key to show and
        /// ErrorDetail the detail to log; Quality is the JPEG quality used, and KeptOriginal tells
        /// that the source was copied as it was.
        /// </summary>
        public static ProcessResult ProcessImage(string sourcePath, string destPath, ExportOptions options)
        {
            var result = new ProcessResult();
            int width, height;
            long sourceBytes;
            if (!TryReadImageInfo(sourcePath, out width, out height, out sourceBytes))
                return Fail(result, "Err_Unsupported", "Not a readable image: " + sourcePath);
            result.SourceBytes = sourceBytes;
            try
            {
                string directory = Path.GetDirectoryName(destPath);
                if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
                if (options.HasIconSizes())
                {
                    IconWriter.CreateIcon(sourcePath, destPath, options.IconSizes, options.CornerPercent, options.Background, out width, out height);
                }
                else
                {
                    ImageFormat format = FormatOf(ResolveOutputExtension(options, sourcePath));
                    bool changed;
                    using (Bitmap picture = Transform(sourcePath, options, out changed))
                    {
                        Size size = picture.Size;
                        int quality = 0;
                        byte[] data = format.Guid == ImageFormat.Jpeg.Guid ? EncodeJpeg(picture, options, ref size, out quality) : Encode(picture, format, 0);
                        // Keeps the original when nothing but the encoding would change and the new
                        // file in the same format is not smaller.
                        if (options.KeepOriginalIfLarger && !changed && data.Length >= sourceBytes && format.Guid == FormatOf(Path.GetExtension(sourcePath)).Guid)
                        {
                            File.Copy(sourcePath, destPath, true);
                            result.KeptOriginal = true;
                        }
                        else
                        {
                            File.WriteAllBytes(destPath, data);
                            result.Quality = quality;
                        }
                        width = size.Width;
                        height = size.Height;
                    }
                }
            }
            catch (OutOfMemoryException ex)
            {
                return Fail(result, "Err_TooLarge", ex.Message);
            }
            catch (Exception ex)
            {
                return Fail(result, "Err_Failed", ex.Message);
            }
            result.Success = true;
            result.OutputPath = destPath;
            result.OutputBytes = new FileInfo(destPath).Length;
            result.Width = width;
            result.Height = height;
            return result;
        }

        private static ProcessResult Fail(ProcessResult result, string langKey, string detail)
        {
            result.ErrorKey = langKey;
            result.ErrorDetail = detail;
            return result;
        }

        /// <summary>
        /// Turned upright, cropped to CropAspect, shrunk to fit MaxWidth x MaxHeight (0 leaves a side
        /// unbounded, and nothing is enlarged) and rounded; changed tells whether any of that applied.
        /// </summary>
        private static Bitmap Transform(string sourcePath, ExportOptions options, out bool changed)
        {
            changed = false;
            Bitmap picture = LoadOrientedBitmap(sourcePath);
            try
            {
                if (options.CropAspect > 0)
                {
                    Rectangle crop = CalculateCropRect(picture.Width, picture.Height, options.CropAspect);
                    if (crop.Size != picture.Size)
                    {
                        picture = Replace(picture, picture.Clone(crop, PixelFormat.Format32bppArgb));
                        changed = true;
                    }
                }
                double scale = 1.0;
                if (options.MaxWidth > 0) scale = Math.Min(scale, (double)options.MaxWidth / picture.Width);
                if (options.MaxHeight > 0) scale = Math.Min(scale, (double)options.MaxHeight / picture.Height);
                if (scale < 1.0)
                {
                    picture = Replace(picture, ResampleBitmap(picture, Math.Max(1, (int)Math.Round(picture.Width * scale)), Math.Max(1, (int)Math.Round(picture.Height * scale))));
                    changed = true;
                }
                if (options.CornerPercent > 0)
                {
                    picture = Replace(picture, ApplyRoundedCorners(picture, options.CornerPercent));
                    changed = true;
                }
                return picture;
            }
            catch
            {
                picture.Dispose();
                throw;
            }
        }

        private static Bitmap Replace(Bitmap old, Bitmap next)
        {
            old.Dispose();
            return next;
        }

        /// <summary>
        /// A JPEG flattened on Background at Quality. With a byte target that this misses, the highest
        /// lower quality whose file fits; where even MinTargetQuality does not fit, smaller dimensions
        /// until it does. size returns the dimensions written.
        /// </summary>
        private static byte[] EncodeJpeg(Bitmap picture, ExportOptions options, ref Size size, out int quality)
        {
            Bitmap current = new Bitmap(picture.Width, picture.Height, PixelFormat.Format24bppRgb);
            try
            {
                using (var graphics = Graphics.FromImage(current))
                {
                    graphics.Clear(options.Background);
                    graphics.DrawImage(picture, new Rectangle(0, 0, picture.Width, picture.Height));
                }
                while (true)
                {
                    size = current.Size;
                    quality = options.Quality;
                    byte[] data = Encode(current, ImageFormat.Jpeg, quality);
                    if (options.TargetBytes <= 0 || data.Length <= options.TargetBytes) return data;
                    byte[] best = null;
                    int low = MinTargetQuality, high = options.Quality - 1;
                    while (low <= high)
                    {
                        int middle = (low + high) / 2;
                        byte[] attempt = Encode(current, ImageFormat.Jpeg, middle);
                        if (attempt.Length <= options.TargetBytes)
                        {
                            best = attempt;
                            quality = middle;
                            low = middle + 1;
                        }
                        else
                        {
                            high = middle - 1;
                        }
                    }
                    if (best != null) return best;
                    // A single pixel cannot get smaller, so its file is taken as it is.
                    if (current.Width == 1 && current.Height == 1) return data;
                    current = Replace(current, ResampleBitmap(current, Math.Max(1, current.Width * 3 / 4), Math.Max(1, current.Height * 3 / 4)));
                }
            }
            finally
            {
                current.Dispose();
            }
        }

        private static byte[] Encode(Image image, ImageFormat format, int quality)
        {
            using (var stream = new MemoryStream())
            {
                if (format.Guid == ImageFormat.Jpeg.Guid)
                {
                    ImageCodecInfo codec = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid);
                    using (var parameters = new EncoderParameters(1))
                    {
                        parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                        image.Save(stream, codec, parameters);
                    }
                }
                else
                {
                    image.Save(stream, format);
                }
                return stream.ToArray();
            }
        }

        private static ImageFormat FormatOf(string extension)
        {
            switch ((extension ?? string.Empty).ToLowerInvariant())
            {
                case ".png":
                    return ImageFormat.Png;
                case ".bmp":
                    return ImageFormat.Bmp;
                case ".gif":
                    return ImageFormat.Gif;
                case ".tif":
                case ".tiff":
                    return ImageFormat.Tiff;
                default:
                    return ImageFormat.Jpeg;
            }
        }

        private static int ReadOrientation(Image image)
        {
            if (Array.IndexOf(image.PropertyIdList, OrientationTag) < 0) return 1;
            byte[] value = image.GetPropertyItem(OrientationTag).Value;
            if (value == null || value.Length < 2) return 1;
            int littleEndian = value[0] | value[1] << 8;
            return littleEndian >= 1 && littleEndian <= 8 ? littleEndian : value[0] << 8 | value[1];
        }

        private static RotateFlipType ToRotateFlip(int orientation)
        {
            switch (orientation)
            {
                case 2: return RotateFlipType.RotateNoneFlipX;
                case 3: return RotateFlipType.Rotate180FlipNone;
                case 4: return RotateFlipType.Rotate180FlipX;
                case 5: return RotateFlipType.Rotate90FlipX;
                case 6: return RotateFlipType.Rotate90FlipNone;
                case 7: return RotateFlipType.Rotate270FlipX;
                case 8: return RotateFlipType.Rotate270FlipNone;
                default: return RotateFlipType.RotateNoneFlipNone;
            }
        }
    }
}
