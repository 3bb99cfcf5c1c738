/*
 * Holds one export's settings as a mutable set of plain properties with no validation. The
 * constructor sets Quality to 82 and Background to white; every other setting starts at its type's
 * default (zero, false, null, or OutputFormat's zero value).
 */
using System.Drawing;



namespace ImageDiagnostics {
    public sealed class ExportOptions {

        private int maxWidth;

        private int maxHeight;

        private long targetBytes;

        private int quality;

        private double cropAspect;

        private int cornerPercent;

        private OutputFormat format;

        private bool flatten;

        private Color background;

        private int[] iconSizes;

        private bool keepOriginalIfLarger;



        public ExportOptions() {

            Quality = 82;

            Background = Color.White;

        }



        public int MaxWidth { get { return maxWidth; } set { maxWidth = value; } }

        public int MaxHeight { get { return maxHeight; } set { maxHeight = value; } }

        public long TargetBytes { get { return targetBytes; } set { targetBytes = value; } }

        public int Quality { get { return quality; } set { quality = value; } }

        public double CropAspect { get { return cropAspect; } set { cropAspect = value; } }

        public int CornerPercent { get { return cornerPercent; } set { cornerPercent = value; } }

        public OutputFormat Format { get { return format; } set { format = value; } }

        public bool Flatten { get { return flatten; } set { flatten = value; } }

        public Color Background { get { return background; } set { background = value; } }

        public int[] IconSizes { get { return iconSizes; } set { iconSizes = value; } }

        public bool KeepOriginalIfLarger { get { return keepOriginalIfLarger; } set { keepOriginalIfLarger = value; } }



        /// <summary>
        /// MemberwiseClone is shallow: the clone shares the same IconSizes array, so changing its
        /// elements through either object changes both; assign a new array to separate them.
        /// </summary>
        public ExportOptions Clone() { return (ExportOptions)MemberwiseClone(); }

        /// <summary>
        /// Null and zero-length arrays both count as having no sizes.
        /// </summary>
        public bool HasIconSizes() { return IconSizes != null && IconSizes.Length > 0; }

    }

}
