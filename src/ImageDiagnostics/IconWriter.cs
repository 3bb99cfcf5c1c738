/*
 * Builds a multi-size .ico file from one image. CreateIcon normalizes the size list, crops the
 * loaded image with aspect 1.0, resamples that crop to each size (rounding the corners when
 * asked), and encodes each result as PNG; WriteIcoFile then writes the header, one directory entry
 * per image and the PNG payloads back to back. The size list and the encoded images must have
 * equal counts and line up index by index.
 */
using System;

using System.Collections.Generic;

using System.Drawing;

using System.Drawing.Imaging;

using System.IO;

using System.Linq;






namespace ImageDiagnostics {
    public static class IconWriter {



        /// <summary>标准 Windows ICO 尺寸。</summary>

        public static readonly int[] DefaultSizes = new int[] { 16, 24, 32, 48, 64, 128, 256 };



        public static void CreateIcon(string sourcePath, string outputPath, int[] requestedSizes, int cornerPercent, Color background, out int width, out int height) {

            var sizes = NormalizeSizes(requestedSizes);

            var entries = new List<byte[]>(sizes.Count);

            using (var source = ImageProcessor.LoadOrientedBitmap(sourcePath)) {

                var crop = ImageProcessor.CalculateCropRect(source.Width, source.Height, 1.0);

                using (var canvas = source.Clone(crop, PixelFormat.Format32bppArgb)) {

                    foreach (int size in sizes) {

                        using (var bmp = ImageProcessor.ResampleBitmap(canvas, size, size)) {

                            if (cornerPercent > 0) {

                                using (var rounded = ImageProcessor.ApplyRoundedCorners(bmp, cornerPercent)) entries.Add(EncodePng(rounded));

                            } else {

                                entries.Add(EncodePng(bmp));

                            }

                        }

                    }

                    // The sizes are sorted ascending, so the last is the largest; for [16, 32,
                    // 256] the reported size is 256×256.
                    width = sizes[sizes.Count - 1];

                    height = sizes[sizes.Count - 1];

                }

            }

            // The file is opened only after every size has been encoded, so a failure earlier
            // leaves any existing output untouched.
            WriteIcoFile(outputPath, sizes, entries);

        }



        /// <summary>规整尺寸列表：裁到 [1, 256]，去重，升序；为空时用默认尺寸。</summary>

        private static List<int> NormalizeSizes(int[] requested) {

            var hs = new HashSet<int>();

            var list = new List<int>();

            var src = (requested == null || requested.Length == 0) ? DefaultSizes : requested;

            foreach (var raw in src) {

                // Each size is clamped to 1..256 because an ICO entry stores width and height in
                // one byte; requested {300, 16, 16, 0} becomes 256, 16, 1 after the duplicate is
                // dropped, then sorts to [1, 16, 256].
                int s = Math.Max(1, Math.Min(256, raw));

                if (hs.Add(s)) list.Add(s);

            }

            list.Sort();

            if (list.Count == 0) list.AddRange(DefaultSizes);

            return list;

        }



        /// <summary>单 PNG 编码，存储成 ICO entry（PNG-in-ICO, Vista+）。</summary>

        private static byte[] EncodePng(Bitmap bitmap) {

            using (var ms = new MemoryStream()) {

                bitmap.Save(ms, ImageFormat.Png);

                return ms.ToArray();

            }

        }



        /// <summary>写 .ico 头 + entries + payload。</summary>

        internal static void WriteIcoFile(string path, IList<int> sizes, IList<byte[]> images) {

            string dir = Path.GetDirectoryName(path);

            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);

            // The first payload starts right after the header and directory; with the seven
            // default sizes that is 6 + 112 = 118, and each later offset adds the previous PNG's
            // length.
            int count = sizes.Count;

            // header(6) + dir entries(16 × count) + payloads

            int offset = 6 + 16 * count;

            // FileMode.Create truncates an existing file of the same name.
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))

            using (var bw = new BinaryWriter(fs)) {

                bw.Write((ushort)0);     // reserved

                bw.Write((ushort)1);     // type = ICO

                bw.Write((ushort)count); // image count

                for (int x = 0; x < count; x++) {

                    int size = sizes[x];

                    // One byte cannot hold 256, so the format writes 0 to mean 256.
                    bw.Write((byte)(size >= 256 ? 0 : size)); // width 256 → 0

                    bw.Write((byte)(size >= 256 ? 0 : size)); // height 256 → 0

                    bw.Write((byte)0);                         // color count

                    bw.Write((byte)0);     // reserved

                    bw.Write((ushort)1);   // planes

                    bw.Write((ushort)32);  // bpp

                    bw.Write((uint)images[x].Length); // bytes

                    bw.Write((uint)offset);      // file offset

                    offset += images[x].Length;

                }

                foreach (var png in images) bw.Write(png);

            }

        }



    }

}
