using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using StringTables;

namespace ImageDiagnostics
{
    public static class ImageProbe
    {
        [DllImport("kernel32.dll", EntryPoint = "AttachConsole", SetLastError = true)]
        private static extern bool AttachConsole(int processId);

        private const int AttachParentProcess = -1;

        public static int RunDiagnostics(string[] args)
        {
            var lines = new List<string>();
            int failureCount = 0;
            // Failed checks are counted here. The total decides the summary line and the exit
            // code, so every check must go through this delegate.
            Action<string, bool, string> addResult = delegate(string name, bool passed, string details)
            {
                lines.Add((passed ? StringPool.Text238() : StringPool.Text237()) + name + (string.IsNullOrEmpty(details) ? string.Empty : StringPool.Text239() + details));
                if (!passed) failureCount++;
            };
            try
            {
                // Attaches to the parent process's console so output appears when started from a
                // command prompt. A failure is ignored, and the report is still written to a file.
                AttachConsole(AttachParentProcess);
            }
            catch { }
            // A random eight-character suffix gives each run its own folder, so files from an
            // earlier run cannot affect the checks.
            string workDir = Path.Combine(Path.GetTempPath(), StringPool.Text161() + Guid.NewGuid().ToString(StringPool.Text3()).Substring(0, 8));
            Directory.CreateDirectory(workDir);
            SetWorkDirectoryVariable(workDir);
            try
            {
                string sourcePath = Path.Combine(workDir, StringPool.Text162());
                CreateSampleImage(sourcePath, 1200, 800);
                long sourceLength = new FileInfo(sourcePath).Length;

                // 102400 bytes is 100 KiB. The output passes only if it exists and is no larger
                // than that.
                var sizeLimitOptions = new ExportOptions { TargetBytes = 102400L, Quality = 95 };
                string sizeLimitPath = Path.Combine(workDir, StringPool.Text163(), StringPool.Text164());
                ProcessResult sizeLimitResult = ImageProcessor.ProcessImage(sourcePath, sizeLimitPath, sizeLimitOptions);
                // A length of -1 marks a failed export. It keeps the size check false and stops
                // FileInfo from reading a file that may not exist.
                long sizeLimitLength = sizeLimitResult.Success ? new FileInfo(sizeLimitPath).Length : -1L;
                addResult(StringPool.Text165(), sizeLimitResult.Success && sizeLimitLength > 0L && sizeLimitLength <= 102400L, StringPool.Text166() + sizeLimitLength / 1024L + StringPool.Text167() + sizeLimitResult.Quality);

                var resizeOptions = new ExportOptions { MaxWidth = 400, MaxHeight = 400, Quality = 85, Format = OutputFormat.Jpeg };
                string resizePath = Path.Combine(workDir, StringPool.Text163(), StringPool.Text168());
                ProcessResult resizeResult = ImageProcessor.ProcessImage(sourcePath, resizePath, resizeOptions);
                // A 1200x800 source fitted inside 400x400 keeps its 3:2 shape and becomes 400 by
                // 267. Width and Height are compared with those two numbers.
                addResult(StringPool.Text169(), resizeResult.Success && resizeResult.Width == 400 && resizeResult.Height == 267, resizeResult.Width + StringPool.Text170() + resizeResult.Height);

                var squareOptions = new ExportOptions { CropAspect = 1.0D, Quality = 85, Format = OutputFormat.Jpeg };
                string squarePath = Path.Combine(workDir, StringPool.Text163(), StringPool.Text171());
                ProcessResult squareResult = ImageProcessor.ProcessImage(sourcePath, squarePath, squareOptions);
                // A square crop of 1200x800 keeps the shorter side, so both values must equal 800.
                addResult(StringPool.Text172(), squareResult.Success && squareResult.Width == squareResult.Height && squareResult.Height == 800, squareResult.Width + StringPool.Text170() + squareResult.Height);

                ExportOptions iconOptions = ImagePresets.CreatePresetOptions(PresetKind.RoundedIcon);
                string iconPath = Path.Combine(workDir, StringPool.Text163(), StringPool.Text173());
                ProcessResult iconResult = ImageProcessor.ProcessImage(sourcePath, iconPath, iconOptions);
                bool iconCornersTransparent = false;
                int iconWidth = 0, iconHeight = 0;
                if (iconResult.Success)
                {
                    using (var iconBitmap = new Bitmap(iconPath))
                    {
                        iconWidth = iconBitmap.Width;
                        iconHeight = iconBitmap.Height;
                        // Pixels (1,1) and (width-2,1) lie inside the top-left and top-right
                        // rounded corners. Both must be fully transparent for the rounding to
                        // count as applied.
                        iconCornersTransparent = iconBitmap.GetPixel(1, 1).A == 0 && iconBitmap.GetPixel(iconBitmap.Width - 2, 1).A == 0;
                    }
                }
                addResult(StringPool.Text174(), iconResult.Success && iconWidth == 512 && iconHeight == 512 && iconCornersTransparent, iconWidth + StringPool.Text170() + iconHeight + StringPool.Text175() + iconCornersTransparent);

                ExportOptions faviconOptions = ImagePresets.CreatePresetOptions(PresetKind.IconFile);
                string faviconPath = Path.Combine(workDir, StringPool.Text163(), StringPool.Text176());
                ProcessResult faviconResult = ImageProcessor.ProcessImage(sourcePath, faviconPath, faviconOptions);
                bool hasIconHeader = false;
                int iconImageCount = 0;
                if (faviconResult.Success && File.Exists(faviconPath))
                {
                    byte[] faviconBytes = File.ReadAllBytes(faviconPath);
                    // An ICO file starts with a zero reserved word and then type 1 for an icon,
                    // both little-endian. The image count is the little-endian word at bytes 4 and
                    // 5.
                    hasIconHeader = faviconBytes.Length > 6 && faviconBytes[0] == 0 && faviconBytes[1] == 0 && faviconBytes[2] == 1 && faviconBytes[3] == 0;
                    iconImageCount = faviconBytes.Length > 6 ? faviconBytes[4] | faviconBytes[5] << 8 : 0;
                }
                // The favicon preset must produce an icon holding exactly 7 images.
                addResult(StringPool.Text177(), faviconResult.Success && hasIconHeader && iconImageCount == 7, StringPool.Text178() + iconImageCount + StringPool.Text179() + faviconResult.OutputBytes);

                string smallSourcePath = Path.Combine(workDir, StringPool.Text180());
                CreateSampleImage(smallSourcePath, 320, 240);
                long smallSourceLength = new FileInfo(smallSourcePath).Length;
                // 5L << 20 is 5 MiB, far above the small sample. Nothing should force
                // recompression, and the check allows the output to be at most one byte larger
                // than the source.
                var keepOptions = new ExportOptions { TargetBytes = 5L << 20, Quality = 100, KeepOriginalIfLarger = true, Format = OutputFormat.Jpeg };
                string keepPath = Path.Combine(workDir, StringPool.Text163(), StringPool.Text180());
                ProcessResult keepResult = ImageProcessor.ProcessImage(smallSourcePath, keepPath, keepOptions);
                // The output length is read again for the details text. This throws if the export
                // wrote no file, and the outer catch then records it as a failure.
                addResult(StringPool.Text181(), keepResult.Success && new FileInfo(keepPath).Length <= smallSourceLength + 1L, StringPool.Text182() + smallSourceLength + StringPool.Text183() + new FileInfo(keepPath).Length + StringPool.Text184() + keepResult.KeptOriginal);

                string rotatedSourcePath = Path.Combine(workDir, StringPool.Text185());
                // The rotated sample carries an orientation tag. If it cannot be created, the
                // check is reported as failed rather than skipped.
                bool rotatedCreated = CreateRotatedSampleImage(rotatedSourcePath, 900, 600);
                if (!rotatedCreated)
                {
                    addResult(StringPool.Text186(), false, StringPool.Text187());
                }
                else
                {
                    var rotatedOptions = new ExportOptions { MaxWidth = 2000, MaxHeight = 2000, Quality = 85, Format = OutputFormat.Jpeg };
                    string rotatedPath = Path.Combine(workDir, StringPool.Text163(), StringPool.Text185());
                    ProcessResult rotatedResult = ImageProcessor.ProcessImage(rotatedSourcePath, rotatedPath, rotatedOptions);
                    // The 900x600 pixels are tagged as rotated a quarter turn, so an export that
                    // honours the tag gives 600 by 900. The 2000 limits ensure no scaling changes
                    // those numbers.
                    addResult(StringPool.Text186(), rotatedResult.Success && rotatedResult.Width == 600 && rotatedResult.Height == 900, rotatedResult.Width + StringPool.Text170() + rotatedResult.Height + StringPool.Text188());
                }

                ExportOptions webOptions = ImagePresets.CreatePresetOptions(PresetKind.OnlineOrder);
                string webPath = Path.Combine(workDir, StringPool.Text163(), StringPool.Text189());
                ProcessResult webResult = ImageProcessor.ProcessImage(sourcePath, webPath, webOptions);
                // The Web preset passes only if OutputBytes is below the byte length of the
                // original sample.
                addResult(StringPool.Text190(), webResult.Success && webResult.OutputBytes < sourceLength, (sourceLength / 1024L) + StringPool.Text191() + (webResult.OutputBytes / 1024L) + StringPool.Text146());

                string autoSourcePath = Path.Combine(workDir, StringPool.Text192());
                CreateSampleImage(autoSourcePath, 1200, 800);
                // 81920 bytes is 80 KiB. With Auto format the output extension is printed in the
                // details so the chosen format is visible.
                var autoOptions = new ExportOptions { TargetBytes = 81920L, Quality = 92, Format = OutputFormat.Auto };
                string autoPath = Path.Combine(workDir, StringPool.Text163(), StringPool.Text193());
                ProcessResult autoResult = ImageProcessor.ProcessImage(autoSourcePath, autoPath, autoOptions);
                long autoLength = autoResult.Success && File.Exists(autoPath) ? new FileInfo(autoPath).Length : -1L;
                addResult(StringPool.Text194(), autoResult.Success && autoLength > 0L && autoLength <= 81920L, StringPool.Text166() + autoLength / 1024L + StringPool.Text195() + Path.GetExtension(autoPath));

                string squareSourcePath = Path.Combine(workDir, StringPool.Text163(), StringPool.Text196());
                var squareSourceOptions = new ExportOptions { CropAspect = 1.0D, MaxWidth = 600, MaxHeight = 600, Quality = 90, Format = OutputFormat.Jpeg };
                // The result of this export is not checked. It only makes a 600x600 square input
                // for the rounded-corner check that follows.
                ImageProcessor.ProcessImage(sourcePath, squareSourcePath, squareSourceOptions);
                var roundedOptions = new ExportOptions { CornerPercent = 20, Format = OutputFormat.Png };
                string roundedPath = Path.Combine(workDir, StringPool.Text163(), StringPool.Text197());
                ProcessResult roundedResult = ImageProcessor.ProcessImage(squareSourcePath, roundedPath, roundedOptions);
                bool roundedCornerTransparent = false;
                bool roundedEdgeOpaque = false;
                if (roundedResult.Success)
                {
                    using (var roundedBitmap = new Bitmap(roundedPath))
                    {
                        roundedCornerTransparent = roundedBitmap.GetPixel(1, 1).A == 0;
                        // The middle of the top edge lies outside both corner curves and must stay
                        // opaque. The threshold of 200 leaves room for edge smoothing.
                        roundedEdgeOpaque = roundedBitmap.GetPixel(roundedBitmap.Width / 2, 1).A > 200;
                    }
                }
                addResult(StringPool.Text198(), roundedResult.Success && roundedCornerTransparent && roundedEdgeOpaque, StringPool.Text199() + roundedCornerTransparent + StringPool.Text200() + roundedEdgeOpaque);

                var aspectOptions = new ExportOptions { CropAspect = 4D / 3D, Quality = 88, Format = OutputFormat.Jpeg };
                string aspectPath = Path.Combine(workDir, StringPool.Text163(), StringPool.Text201());
                ProcessResult aspectResult = ImageProcessor.ProcessImage(sourcePath, aspectPath, aspectOptions);
                // Guards against division by zero when the export failed. A ratio of 0 then fails
                // the tolerance test.
                double ratio = aspectResult.Height == 0 ? 0.0 : (double)aspectResult.Width / aspectResult.Height;
                // 4:3 cropped from 1200x800 gives about 1067 by 800, a ratio near 1.334. The 0.02
                // tolerance absorbs rounding to whole pixels.
                addResult(StringPool.Text202(), aspectResult.Success && Math.Abs(ratio - 4D / 3D) < 0.02, aspectResult.Width + StringPool.Text170() + aspectResult.Height + StringPool.Text203() + ratio.ToString(StringPool.Text204()));

                string extensionSourcePath = Path.Combine(workDir, StringPool.Text205());
                CreateSampleImage(extensionSourcePath, 800, 600);
                var jpegTargetOptions = new ExportOptions { TargetBytes = 122880L, Quality = 90 };
                // Only a byte target is set here, and the resolved extension must match
                // StringPool.Text71(). The file header must also prove the output is really JPEG.
                string jpegExtension = ImageProcessor.ResolveOutputExtension(jpegTargetOptions, extensionSourcePath);
                string jpegTargetPath = Path.Combine(workDir, StringPool.Text163(), StringPool.Text206() + jpegExtension);
                ProcessResult jpegTargetResult = ImageProcessor.ProcessImage(extensionSourcePath, jpegTargetPath, jpegTargetOptions);
                bool isJpeg = jpegTargetResult.Success && File.Exists(jpegTargetPath) && IsJpegFile(jpegTargetPath);
                addResult(StringPool.Text207(), jpegExtension == StringPool.Text71() && isJpeg, StringPool.Text208() + jpegExtension + StringPool.Text209() + isJpeg);

                // This is the same 800x600 sample the JPEG check created. Here corners are
                // requested, and the extension must then resolve to StringPool.Text40() with a
                // real PNG inside.
                string pngSourcePath = Path.Combine(workDir, StringPool.Text205());
                var pngTargetOptions = new ExportOptions { TargetBytes = 122880L, CornerPercent = 50 };
                string pngExtension = ImageProcessor.ResolveOutputExtension(pngTargetOptions, pngSourcePath);
                string pngTargetPath = Path.Combine(workDir, StringPool.Text163(), StringPool.Text210() + pngExtension);
                bool isPng = ImageProcessor.ProcessImage(pngSourcePath, pngTargetPath, pngTargetOptions).Success && File.Exists(pngTargetPath) && IsPngFile(pngTargetPath);
                bool pngCornerTransparent = false;
                if (isPng)
                {
                    using (var pngBitmap = new Bitmap(pngTargetPath))
                    {
                        pngCornerTransparent = pngBitmap.GetPixel(1, 1).A == 0;
                    }
                }
                addResult(StringPool.Text211(), pngExtension == StringPool.Text40() && isPng && pngCornerTransparent, StringPool.Text208() + pngExtension + StringPool.Text212() + isPng + StringPool.Text213() + pngCornerTransparent);

                string scanRoot = Path.Combine(workDir, StringPool.Text214());
                string nestedDir = Path.Combine(scanRoot, StringPool.Text215(), StringPool.Text216(), StringPool.Text217());
                Directory.CreateDirectory(nestedDir);
                // One file sits at the root and one is three folders deep, so the scan passes only
                // if it recurses.
                CreateSampleImage(Path.Combine(scanRoot, StringPool.Text218()), 64, 64);
                CreateSampleImage(Path.Combine(nestedDir, StringPool.Text219()), 64, 64);
                var scanErrors = new List<string>();
                var scannedFiles = new List<string>(FileScanner.ExpandPaths(new[] { scanRoot }, scanErrors));
                bool foundTopFile = scannedFiles.Exists(file => Path.GetFileName(file) == StringPool.Text218());
                bool foundNestedFile = scannedFiles.Exists(file => Path.GetFileName(file) == StringPool.Text219());
                addResult(StringPool.Text220(), foundTopFile && foundNestedFile, StringPool.Text221() + scannedFiles.Count + StringPool.Text222() + foundTopFile + StringPool.Text223() + foundNestedFile);

                var mixedErrors = new List<string>();
                // Mixes two entries into one call. At least two files must come back and no errors
                // may be reported.
                var mixedFiles = new List<string>(FileScanner.ExpandPaths(new[] { Path.Combine(workDir, StringPool.Text224()), Path.Combine(workDir, StringPool.Text214()) }, mixedErrors));
                addResult(StringPool.Text225(), mixedFiles.Count >= 2 && mixedErrors.Count == 0, StringPool.Text226() + mixedFiles.Count + StringPool.Text227() + mixedErrors.Count);

                bool scanCompleted = true;
                int missingCount = -1;
                var missingErrors = new List<string>();
                try
                {
                    // A missing path must neither throw nor yield files. The count stays -1 if
                    // ExpandPaths throws.
                    missingCount = new List<string>(FileScanner.ExpandPaths(new[] { Path.Combine(workDir, StringPool.Text228()) }, missingErrors)).Count;
                }
                catch { scanCompleted = false; }
                addResult(StringPool.Text229(), scanCompleted && missingCount == 0, StringPool.Text230() + scanCompleted + StringPool.Text231() + missingCount);
            }
            catch (Exception ex)
            {
                // An unexpected exception counts as one failure, so the exit code is non-zero even
                // if every earlier check passed.
                failureCount++;
                lines.Add(StringPool.Text232() + ex.Message);
                lines.Add(ex.ToString());
            }

            lines.Add(string.Empty);
            lines.Add(failureCount == 0 ? StringPool.Text44() : failureCount + StringPool.Text43());
            string text = string.Join(Environment.NewLine, lines);
            Console.WriteLine();
            Console.WriteLine(StringPool.Text233());
            Console.WriteLine(StringPool.Text46());
            Console.WriteLine(text);
            Console.WriteLine(StringPool.Text234() + workDir);
            try
            {
                // UTF8Encoding(false) writes the report without a byte-order mark. A write failure
                // is ignored because the report was already printed.
                File.WriteAllText(Path.Combine(workDir, StringPool.Text235()), text, new System.Text.UTF8Encoding(false));
            }
            catch { }
            // Exit code 0 means every check passed, and 1 means at least one failed.
            return failureCount == 0 ? 0 : 1;
        }

        private static void SetWorkDirectoryVariable(string directory)
        {
            Environment.SetEnvironmentVariable(StringPool.Text4(), directory);
        }

        /// <summary>
        /// Draws a gradient with translucent dots and a frame, so the JPEG has real detail to
        /// compress rather than a flat colour.
        /// </summary>
        private static void CreateSampleImage(string path, int width, int height)
        {
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                    using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(
                        new Rectangle(0, 0, width, height),
                        Color.FromArgb(14, 116, 144),
                        Color.FromArgb(249, 168, 37),
                        35f))
                    {
                        graphics.FillRectangle(brush, 0, 0, width, height);
                    }

                    using (var dotBrush = new SolidBrush(Color.FromArgb(220, 255, 255, 255)))
                    {
                        for (int dot = 0; dot < 12; dot++)
                            graphics.FillEllipse(dotBrush, width * 0.06f + dot * width * 0.07f, height * 0.25f, width * 0.05f, width * 0.05f);
                    }

                    using (var pen = new Pen(Color.FromArgb(90, 255, 255, 255), Math.Max(2f, width / 300f)))
                    {
                        graphics.DrawRectangle(pen, width * 0.08f, height * 0.55f, width * 0.84f, height * 0.32f);
                    }

                    SaveJpeg(bitmap, path, 92);
                }
            }
        }

        private static bool CreateRotatedSampleImage(string path, int width, int height)
        {
            try
            {
                using (var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
                {
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(Color.FromArgb(30, 41, 59));
                        using (var brush = new SolidBrush(Color.Orange))
                        {
                            graphics.FillRectangle(brush, width / 4, height / 4, width / 2, height / 2);
                        }
                    }

                    SaveJpeg(bitmap, path, 90);
                }

                // Reopens the saved JPEG so the orientation tag is added to a file-backed image.
                // It is saved to a second name because GDI+ keeps the source file locked while the
                // Bitmap is open.
                using (var bitmap = new Bitmap(path))
                {
                    // PropertyItem has no public constructor, so an uninitialized instance is
                    // filled in by hand.
                    var orientation = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
                    // This is EXIF tag 0x0112 (Orientation) of type 3, one 16-bit value. Value 6
                    // means the stored pixels must be turned 90 degrees clockwise for display.
                    orientation.Id = 0x112;
                    orientation.Type = 3;
                    orientation.Len = 2;
                    orientation.Value = new byte[] { 6, 0 };
                    bitmap.SetPropertyItem(orientation);
                    bitmap.Save(path + StringPool.Text236(), ImageFormat.Jpeg);
                }

                // The original is deleted before the move because File.Move does not overwrite an
                // existing file.
                File.Delete(path);
                File.Move(path + StringPool.Text236(), path);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool IsJpegFile(string path)
        {
            try
            {
                byte[] header = ReadHeaderBytes(path, 2);
                // Every JPEG starts with the marker bytes FF D8.
                return header.Length == 2 && header[0] == 0xFF && header[1] == 0xD8;
            }
            catch
            {
                return false;
            }
        }

        private static bool IsPngFile(string path)
        {
            try
            {
                byte[] header = ReadHeaderBytes(path, 4);
                // This is the first four bytes of the PNG signature.
                return header.Length == 4 && header[0] == 0x89 && header[1] == 0x50 && header[2] == 0x4E && header[3] == 0x47;
            }
            catch
            {
                return false;
            }
        }

        private static byte[] ReadHeaderBytes(string path, int count)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                var bytes = new byte[count];
                // A single Read is used, and a short result returns an empty array. Callers then
                // see a length mismatch and report the file as not matching.
                if (stream.Read(bytes, 0, count) != count) return new byte[0];
                return bytes;
            }
        }

        private static void SaveJpeg(Bitmap bitmap, string path, int quality)
        {
            ImageCodecInfo jpegEncoder = null;
            foreach (var encoder in ImageCodecInfo.GetImageEncoders())
            {
                if (encoder.FormatID == ImageFormat.Jpeg.Guid)
                {
                    jpegEncoder = encoder;
                    break;
                }
            }

            using (var parameters = new EncoderParameters(1))
            {
                // The quality parameter must be passed as a long for the GDI+ JPEG encoder.
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                bitmap.Save(path, jpegEncoder, parameters);
            }
        }
    }
}
