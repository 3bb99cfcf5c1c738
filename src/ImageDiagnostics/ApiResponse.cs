namespace ImageDiagnostics
{
    /// <summary>
    /// One reply of the licence service, as LicenseClient reads it. A reply with an error status is
    /// not a failure: the service answered, and its text is in ResponseBody.
    /// </summary>
    public sealed class ApiResponse
    {
        /// <summary>No usable reply: no connection, a time-out or an unreadable answer.</summary>
        public bool IsFailed { get; set; }
        /// <summary>The service answered and accepted the request.</summary>
        public bool IsSuccess { get; set; }
        /// <summary>The activation or release was granted.</summary>
        public bool IsLicensed { get; set; }
        /// <summary>The key is active for this machine.</summary>
        public bool IsActivated { get; set; }
        /// <summary>The service's reply text.</summary>
        public string ResponseBody { get; set; }
        /// <summary>The licence expiry the service returns, as UTC text.</summary>
        public string ErrorMessage { get; set; }
        /// <summary>The licence plan the service returns.</summary>
        public string LicenseKey { get; set; }
    }
}
