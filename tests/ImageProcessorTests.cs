using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ImageDiagnostics;
using StringTables;
using Xunit;

namespace ImageTrim.Tests
{
    public class ImageProcessorTests : TestData
    {
        /// <summary>Each recipe as StartProcessing runs it: preset options, output name, ProcessImage.</summary>
        [Theory]
        [InlineData(PresetKind.Appraisal, ".jpg", 1200, 800)]
        [InlineData(PresetKind.OnlineOrder, ".jpg", 1200, 800)]
        [InlineData(PresetKind.Square, ".jpg", 800, 800)]
        [InlineData(PresetKind.RoundedIcon, ".png", 512, 512)]
        [InlineData(PresetKind.IconFile, ".ico", 256, 256)]
        [InlineData(PresetKind.WhiteBackground, ".jpg", 800, 800)]
        [InlineData(PresetKind.Standard, ".jpg", 1024, 683)]
        public void RecipeWritesItsSizeAndFormat(PresetKind kind, string extension, int width, int height)
        {
            string source = DrawPicture("photo.png", 1200, 800);
            ExportOptions options = ImagePresets.CreatePresetOptions(kind);
            string dest = Path.Combine(Dir, "out", "photo" + ImageProcessor.ResolveOutputExtension(options, source));

            ProcessResult result = ImageProcessor.ProcessImage(source, dest, options);

            Assert.True(result.Success, result.ErrorDetail);
            Assert.Equal(extension, Path.GetExtension(dest));
            Assert.Equal(dest, result.OutputPath);
            Assert.Equal(new FileInfo(dest).Length, result.OutputBytes);
            Assert.Equal(new[] { width, height }, new[] { result.Width, result.Height });
            if (options.TargetBytes > 0) Assert.True(result.OutputBytes <= options.TargetBytes);
            if (extension == ".ico")
            {
                byte[] icon = File.ReadAllBytes(dest);
                Assert.True(StartsWith(dest, Ico));
                Assert.Equal(7, icon[4] | icon[5] << 8);
                return;
            }
            Assert.True(StartsWith(dest, extension == ".png" ? Png : Jpeg));
            using (var output = new Bitmap(dest))
            {
                Assert.Equal(new Size(width, height), output.Size);
                if (options.CornerPercent > 0) Assert.Equal(0, output.GetPixel(1, 1).A);
            }
        }

        [Fact]
        public void ByteTargetLowersQualityFirstThenDimensions()
        {
            string source = DrawPicture("noisy.jpg", 1200, 800);

            ProcessResult lowered = ImageProcessor.ProcessImage(source, Path.Combine(Dir, "a.jpg"), new ExportOptions { TargetBytes = 200 * 1024, Quality = 95 });
            Assert.True(lowered.Success);
            Assert.InRange(lowered.OutputBytes, 1, 200 * 1024);
            Assert.InRange(lowered.Quality, 30, 94);
            Assert.Equal(1200, lowered.Width);

            ProcessResult shrunk = ImageProcessor.ProcessImage(source, Path.Combine(Dir, "b.jpg"), new ExportOptions { TargetBytes = 20 * 1024, Quality = 95 });
            Assert.True(shrunk.Success);
            Assert.InRange(shrunk.OutputBytes, 1, 20 * 1024);
            Assert.InRange(shrunk.Width, 1, 1199);
            Assert.Equal(1.5, (double)shrunk.Width / shrunk.Height, 1);
        }

        [Fact]
        public void OriginalIsKeptWhenOnlyTheEncodingWouldChange()
        {
            string source = DrawPicture("small.jpg", 320, 240);
            var keep = new ExportOptions { TargetBytes = 5L << 20, Quality = 100, KeepOriginalIfLarger = true, Format = OutputFormat.Jpeg };

            ProcessResult kept = ImageProcessor.ProcessImage(source, Path.Combine(Dir, "kept.jpg"), keep);
            Assert.True(kept.Success && kept.KeptOriginal);
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Path.Combine(Dir, "kept.jpg")));

            ExportOptions resized = keep.Clone();
            resized.MaxWidth = 300;
            ProcessResult written = ImageProcessor.ProcessImage(source, Path.Combine(Dir, "resized.jpg"), resized);
            Assert.False(written.KeptOriginal);
            Assert.Equal(new[] { 300, 225 }, new[] { written.Width, written.Height });
            Assert.True(written.OutputBytes > written.SourceBytes);

            keep.KeepOriginalIfLarger = false;
            Assert.False(ImageProcessor.ProcessImage(source, Path.Combine(Dir, "plain.jpg"), keep).KeptOriginal);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ExifOrientationTurnsThePicture(bool bigEndian)
        {
            string source = DrawPicture("turned.jpg", 900, 600);
            File.WriteAllBytes(source, WithOrientation(File.ReadAllBytes(source), 6, bigEndian));

            int width, height;
            long bytes;
            Assert.True(ImageProcessor.TryReadImageInfo(source, out width, out height, out bytes));
            Assert.Equal(new[] { 600, 900 }, new[] { width, height });
            Assert.Equal(new FileInfo(source).Length, bytes);

            string dest = Path.Combine(Dir, "out", "upright.png");
            ProcessResult result = ImageProcessor.ProcessImage(source, dest, new ExportOptions { Format = OutputFormat.Png });
            Assert.Equal(new[] { 600, 900 }, new[] { result.Width, result.Height });
            // Turned a quarter clockwise, the stored top-left corner (red) is now the top-right one.
            using (var output = new Bitmap(dest))
            {
                Color topRight = output.GetPixel(595, 5), topLeft = output.GetPixel(5, 5);
                Assert.True(topRight.R > 200 && topRight.G < 60, topRight.ToString());
                Assert.False(topLeft.R > 200 && topLeft.G < 60, topLeft.ToString());
            }
        }

        [Fact]
        public void CropKeepsTheLargestCentredRectangleOfTheRatio()
        {
            Assert.Equal(new Rectangle(200, 0, 800, 800), ImageProcessor.CalculateCropRect(1200, 800, 1.0));
            Assert.Equal(new Rectangle(66, 0, 1067, 800), ImageProcessor.CalculateCropRect(1200, 800, 4.0 / 3.0));
            Assert.Equal(new Rectangle(0, 375, 800, 450), ImageProcessor.CalculateCropRect(800, 1200, 16.0 / 9.0));
            Assert.Equal(new Rectangle(0, 0, 1200, 800), ImageProcessor.CalculateCropRect(1200, 800, 0));
        }

        [Fact]
        public void RoundedCornersAreTransparentWithAnOpaqueEdgeBetween()
        {
            string source = DrawPicture("square.jpg", 600, 600);
            var options = new ExportOptions { CornerPercent = 20, TargetBytes = 1024 };
            string dest = Path.Combine(Dir, "out", "rounded" + ImageProcessor.ResolveOutputExtension(options, source));

            Assert.True(ImageProcessor.ProcessImage(source, dest, options).Success);
            using (var output = new Bitmap(dest))
            {
                Assert.Equal(0, output.GetPixel(1, 1).A);
                Assert.Equal(0, output.GetPixel(598, 598).A);
                Assert.True(output.GetPixel(300, 1).A > 200);
                Assert.Equal(255, output.GetPixel(300, 300).A);
            }
        }

        [Fact]
        public void IconHoldsEachRequestedSizeOnceInOrder()
        {
            string source = DrawPicture("logo.png", 300, 200);
            var options = new ExportOptions { IconSizes = new[] { 48, 16, 300, 16 } };
            string dest = Path.Combine(Dir, "logo.ico");

            ProcessResult result = ImageProcessor.ProcessImage(source, dest, options);

            Assert.True(result.Success);
            Assert.Equal(256, result.Width);
            byte[] icon = File.ReadAllBytes(dest);
            Assert.True(StartsWith(dest, Ico));
            Assert.Equal(3, icon[4] | icon[5] << 8);
            // Entry widths 16, 48 and 256 (stored as 0); each offset points at a PNG payload.
            Assert.Equal(new byte[] { 16, 48, 0 }, new[] { icon[6], icon[22], icon[38] });
            Assert.Equal(54, BitConverter.ToInt32(icon, 6 + 12));
            for (int entry = 0; entry < 3; entry++)
                Assert.Equal(0x89, icon[BitConverter.ToInt32(icon, 6 + 16 * entry + 12)]);
        }

        [Fact]
        public void OutputExtensionFollowsIconCornersTargetThenFormat()
        {
            Assert.Equal(".ico", ImageProcessor.ResolveOutputExtension(new ExportOptions { IconSizes = new[] { 32 }, CornerPercent = 10 }, "a.png"));
            Assert.Equal(".png", ImageProcessor.ResolveOutputExtension(new ExportOptions { CornerPercent = 10, TargetBytes = 100 }, "a.jpg"));
            Assert.Equal(".jpg", ImageProcessor.ResolveOutputExtension(new ExportOptions { TargetBytes = 100, Format = OutputFormat.Png }, "a.png"));
            Assert.Equal(".png", ImageProcessor.ResolveOutputExtension(new ExportOptions { Format = OutputFormat.Png }, "a.jpg"));
            Assert.Equal(".jpg", ImageProcessor.ResolveOutputExtension(new ExportOptions { Format = OutputFormat.Auto }, "a.png"));
            Assert.Equal(".gif", ImageProcessor.ResolveOutputExtension(new ExportOptions(), "a.gif"));
        }

        [Fact]
        public void FileThatIsNotAPictureFailsWithItsLangKey()
        {
            string fake = Path.Combine(Dir, "fake.jpg");
            File.WriteAllText(fake, "not a picture");

            ProcessResult result = ImageProcessor.ProcessImage(fake, Path.Combine(Dir, "out.jpg"), new ExportOptions());

            Assert.False(result.Success);
            Assert.Equal("Err_Unsupported", result.ErrorKey);
            Assert.False(File.Exists(Path.Combine(Dir, "out.jpg")));
        }

        /// <summary>
        /// Adding files as AddPathsAsync does. The folder walk searches with StringPool entries, and the
        /// pool's stand-in makes each its own name, so only a file and folders so named are walked.
        /// </summary>
        [Fact]
        public void AddingFilesExpandsFoldersAndSkipsWhatIsNoPicture()
        {
            string picture = DrawPicture("photo.jpg", 64, 48);
            string text = Path.Combine(Dir, "notes.txt");
            File.WriteAllText(text, "text");
            string nested = Path.Combine(Dir, "tree", StringPool.Text243(), StringPool.Text243());
            Directory.CreateDirectory(nested);
            File.WriteAllText(Path.Combine(nested, StringPool.Text240()), "deep");
            var errors = new List<string>();

            List<string> found = FileScanner.ExpandPaths(new[] { picture, text, Path.Combine(Dir, "missing.jpg"), Path.Combine(Dir, "tree") }, errors).ToList();

            Assert.Equal(new[] { picture, text, Path.Combine(nested, StringPool.Text240()) }, found);
            Assert.Empty(errors);
            Assert.Equal(new[] { picture }, found.Where(ImageProcessor.IsSupportedImage));
            Assert.True(ImageProcessor.IsSupportedImage("A.TIFF"));
            int width, height;
            long bytes;
            Assert.True(ImageProcessor.TryReadImageInfo(picture, out width, out height, out bytes));
            Assert.Equal(new long[] { 64, 48, new FileInfo(picture).Length }, new long[] { width, height, bytes });
            Assert.False(ImageProcessor.TryReadImageInfo(text, out width, out height, out bytes));
        }

        /// <summary>A JPEG with an EXIF APP1 segment holding only the orientation tag, in either byte order.</summary>
        private static byte[] WithOrientation(byte[] jpeg, byte orientation, bool bigEndian)
        {
            byte[] app1 = bigEndian
                ? new byte[]
                {
                    0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0,
                    (byte)'M', (byte)'M', 0, 42, 0, 0, 0, 8,
                    0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, orientation, 0, 0,
                    0, 0, 0, 0
                }
                : new byte[]
                {
                    0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0,
                    (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0,
                    1, 0, 0x12, 0x01, 3, 0, 1, 0, 0, 0, orientation, 0, 0, 0,
                    0, 0, 0, 0
                };
            return jpeg.Take(2).Concat(app1).Concat(jpeg.Skip(2)).ToArray();
        }
    }
}
