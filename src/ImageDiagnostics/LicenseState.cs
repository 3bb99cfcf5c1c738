namespace ImageDiagnostics {
    /// <summary>
    /// Plain holder of licence and trial values; it performs no checks of its own.
    /// </summary>
    public sealed class LicenseState {

        public bool IsActivated { get { return isActivated; } set { isActivated = value; } }

        public bool IsTrial { get { return isTrial; } set { isTrial = value; } }

        public string LicenseKey { get { return licenseKey; } set { licenseKey = value; } }

        public int TrialDaysUsed { get { return trialDaysUsed; } set { trialDaysUsed = value; } }

        public int TrialDaysLimit { get { return trialDaysLimit; } set { trialDaysLimit = value; } }

        public int GraceDays { get { return graceDays; } set { graceDays = value; } }

        public int FailedChecks { get { return failedChecks; } set { failedChecks = value; } }

        /// <summary>
        /// LastCheckTicks and ExpireTicks hold raw tick counts, unlike the text timestamps kept in
        /// AppConfig.
        /// </summary>
        public long LastCheckTicks { get { return lastCheckTicks; } set { lastCheckTicks = value; } }

        public long ExpireTicks { get { return expireTicks; } set { expireTicks = value; } }

        public int PlanId { get { return planId; } set { planId = value; } }

        public string Email { get { return email; } set { email = value; } }

        public string ServerUrl { get { return serverUrl; } set { serverUrl = value; } }



        private bool isActivated;

        private bool isTrial;

        private string licenseKey;

        private int trialDaysUsed;

        private int trialDaysLimit;

        private int graceDays;

        private int failedChecks;

        private long lastCheckTicks;

        private long expireTicks;

        private int planId;

        private string email;

        private string serverUrl;

    }

}
