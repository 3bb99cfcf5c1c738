using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using StringTables;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImageTrim.Tests
{
    /// <summary>
    /// A fresh data folder (set through StringPool.Text4(), as ImageProbe does) and pictures the tests draw.
    /// </summary>
    public abstract class TestData : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "imagetrim-test-" + Guid.NewGuid().ToString("N"));

        protected TestData()
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable(StringPool.Text4(), Dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(StringPool.Text4(), null);
            try { Directory.Delete(Dir, true); } catch { }
        }

        /// <summary>A gradient with noise, so that JPEG sizes react to quality, saved as JPEG (92) or PNG.</summary>
        protected string DrawPicture(string name, int width, int height)
        {
            string path = Path.Combine(Dir, name);
            var random = new Random(width * 7 + height);
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                using (var brush = new LinearGradientBrush(new Rectangle(0, 0, width, height), Color.Teal, Color.Orange, 35f))
                    graphics.FillRectangle(brush, 0, 0, width, height);
                for (int i = 0; i < width * height / 8; i++)
                    bitmap.SetPixel(random.Next(width), random.Next(height), Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
                // A red block marks the stored top-left corner.
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.FillRectangle(Brushes.Red, 0, 0, width / 10, height / 10);
                Save(bitmap, path);
            }
            return path;
        }

        protected static void Save(Bitmap bitmap, string path)
        {
            if (Path.GetExtension(path) == ".png") { bitmap.Save(path, ImageFormat.Png); return; }
            ImageCodecInfo codec = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (var parameters = new EncoderParameters(1))
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, 92L);
                bitmap.Save(path, codec, parameters);
            }
        }

        protected static bool StartsWith(string path, params byte[] signature)
        {
            byte[] data = File.ReadAllBytes(path);
            if (data.Length < signature.Length) return false;
            for (int i = 0; i < signature.Length; i++) if (data[i] != signature[i]) return false;
            return true;
        }

        protected static readonly byte[] Jpeg = { 0xFF, 0xD8 };
        protected static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47 };
        protected static readonly byte[] Ico = { 0, 0, 1, 0 };
    }
}
