namespace ImageDiagnostics {
    /// <summary>
    /// What ImageProcessor.ProcessImage did with one picture; it performs no checks of its own.
    /// </summary>
    public sealed class ProcessResult {

        public bool Success { get { return success; } set { success = value; } }

        public bool KeptOriginal { get { return keptOriginal; } set { keptOriginal = value; } }

        public string OutputPath { get { return outputPath; } set { outputPath = value; } }

        public int TrialDaysUsed { get { return trialDaysUsed; } set { trialDaysUsed = value; } }

        public int TrialDaysLimit { get { return trialDaysLimit; } set { trialDaysLimit = value; } }

        public int Width { get { return width; } set { width = value; } }

        public int Height { get { return height; } set { height = value; } }

        /// <summary>
        /// SourceBytes and OutputBytes are file sizes in bytes, of the source and of the file written.
        /// </summary>
        public long SourceBytes { get { return sourceBytes; } set { sourceBytes = value; } }

        public long OutputBytes { get { return outputBytes; } set { outputBytes = value; } }

        public int Quality { get { return quality; } set { quality = value; } }

        public string ErrorKey { get { return errorKey; } set { errorKey = value; } }

        public string ErrorDetail { get { return errorDetail; } set { errorDetail = value; } }



        private bool success;

        private bool keptOriginal;

        private string outputPath;

        private int trialDaysUsed;

        private int trialDaysLimit;

        private int width;

        private int height;

        private long sourceBytes;

        private long outputBytes;

        private int quality;

        private string errorKey;

        private string errorDetail;

    }

}
