namespace ImageDiagnostics {

    public enum LicenseStatus {

        Trial,

        TrialExpired,

        Active,

        Expired,

        Invalid

    }

    /// <summary>
    /// Result of LicenseManager.GetLicenseStatus. On the trial path UsedCount holds the days left.
    /// </summary>
    public sealed class LicenseInfo {

        public LicenseStatus Status { get; set; }

        public int UsedCount { get; set; }

        public int MaxCount { get; set; }

        public string Message { get; set; }

        public string LicenseKey { get; set; }

        public bool IsActive { get { return Status == LicenseStatus.Active; } }

        /// <summary>Batch processing is allowed while the licence is active or the trial runs.</summary>
        public bool IsUsable { get { return Status == LicenseStatus.Active || Status == LicenseStatus.Trial; } }

    }

}
