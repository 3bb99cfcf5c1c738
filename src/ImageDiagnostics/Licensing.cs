/*
 * Works out the app's license or trial state from the saved config plus a per-user registry
 * record, and handles activation, deactivation and periodic revalidation against the license
 * server through LicenseClient. Each server result is written back with ConfigStorage.Save.
 * GetLicenseStatus is a local read, apart from starting or advancing the trial record. The machine
 * fingerprint sent with every server call is a hash of hardware and volume identifiers, computed
 * once per process and then cached. ImagePresets turns each PresetKind into display strings and a
 * ready-made ExportOptions.
 */
using System;
using System.Globalization;
using System.IO;
using System.Management;
using System.Text;
using ImageTrim.Core;
using ImageTrim.Localization;
using Microsoft.Win32;
using StringTables;

namespace ImageDiagnostics
{
    public static class LicenseManager
    {
        public const int TrialDays = 7;
        public const int ExpiryGraceDays = 30;
        public const int TrialWarningDays = 7;
        public const int CheckIntervalHours = 24;
        const string RegistryPath = @"Software\WELVIZA\ImageTrim";
        const string TrialStartValueName = "TrialStart";
        const string TrialUsedValueName = "TrialUsed";
        /// <summary>
        /// Holds the fingerprint once computed, so WMI and volume queries run at most once per
        /// process unless they all produce an empty result.
        /// </summary>
        static string cachedFingerprint;
        public static LicenseInfo GetLicenseStatus(AppConfig config)
        {
            LicenseInfo info = new LicenseInfo();
            // Ensure lets callers pass a null or partial config. The other public methods read
            // config directly and need a non-null one.
            config = AppConfig.Ensure(config);
            if (string.IsNullOrWhiteSpace(config.LicenseKey))
            {
                info.LicenseKey = GetMachineFingerprint();
                DateTime trialStart = GetTrialStart(config);
                // The stored count can only grow. For example, a trial started 2.7 days ago with 1
                // stored day gives floor 2 and max(1, 2) = 2. If the clock is set back so the
                // elapsed time is -3 days, the stored count still wins.
                int usedDays = Math.Max(config.TrialDaysUsed, (int)Math.Floor((DateTime.UtcNow - trialStart).TotalDays));
                if (usedDays < 0) usedDays = 0;
                // Saves the count and mirrors it to the registry only when it has advanced, so a
                // repeated status check in the same day writes nothing.
                if (usedDays > config.TrialDaysUsed)
                {
                    config.TrialDaysUsed = usedDays;
                    ConfigStorage.Save(config);
                    WriteTrialUsedToRegistry(usedDays);
                }
                // UsedCount carries the days remaining, not the days used. With 2 days used, 7 - 2
                // = 5 and the status is Trial with 5. From 7 used days on, the result is
                // TrialExpired with 0.
                int remainingDays = 7 - usedDays;
                if (remainingDays <= 0)
                {
                    info.Status = LicenseStatus.TrialExpired;
                    info.UsedCount = 0;
                    info.Message = Lang.Get(StringPool.Text95());
                }
                else
                {
                    info.Status = LicenseStatus.Trial;
                    info.UsedCount = remainingDays;
                    info.Message = Lang.FormatText(StringPool.Text96(), new object[] { remainingDays });
                }
                return info;
            }
            info.LicenseKey = GetMachineFingerprint();
            // A non-empty invalid marker, set by Revalidate on a permanent rejection, overrides
            // any expiry date until a successful Activate or Revalidate clears it.
            if (!string.IsNullOrWhiteSpace(config.LicenseInvalidUtc))
            {
                info.Status = LicenseStatus.Invalid;
                info.Message = Lang.Get(StringPool.Text97());
                return info;
            }
            DateTime expireUtc = ParseUtc(config.LicenseExpireUtc);
            // A missing or unparseable expiry counts as a license with no end date, reported as
            // Active with an unbounded UsedCount.
            if (expireUtc == DateTime.MinValue)
            {
                info.Status = LicenseStatus.Active;
                info.UsedCount = int.MaxValue;
                info.Message = Lang.Get(StringPool.Text98());
                return info;
            }
            // Past the expiry the license stays Active for a 30-day grace window. Only after that
            // does it become Expired.
            if (DateTime.UtcNow > expireUtc.AddDays(30d))
            {
                info.Status = LicenseStatus.Expired;
                info.Message = Lang.FormatText(StringPool.Text99(), new object[] { 30 });
                return info;
            }
            info.Status = LicenseStatus.Active;
            // Days are rounded up. Expiry 2.3 days away gives 3. Expiry 5.5 days ago gives
            // ceil(-5.5) = -5, so UsedCount is 0 and MaxCount is ceil(24.5) = 25 grace days. In
            // that case the grace message is chosen. Half a day past expiry rounds to 0, which
            // still picks the expiry-date message.
            int daysLeft = (int)Math.Ceiling((expireUtc - DateTime.UtcNow).TotalDays);
            info.UsedCount = daysLeft < 0 ? 0 : daysLeft;
            info.MaxCount = Math.Max(0, (int)Math.Ceiling((expireUtc.AddDays(30d) - DateTime.UtcNow).TotalDays));
            info.Message = daysLeft >= 0 ? Lang.FormatText(StringPool.Text101(), new object[] { FormatLocal(expireUtc), daysLeft }) : Lang.FormatText(StringPool.Text100(), new object[] { info.MaxCount });
            return info;
        }
        public static bool Activate(AppConfig config, string licenseKey, out string message)
        {
            message = null;
            // Trims and upper-cases the key, so the format check and the stored key do not depend
            // on the case or surrounding spaces the user typed.
            string normalizedKey = NormalizeKey(licenseKey);
            if (string.IsNullOrEmpty(normalizedKey))
            {
                message = Lang.Get(StringPool.Text102());
                return false;
            }
            if (!IsValidKeyFormat(normalizedKey))
            {
                message = Lang.Get(StringPool.Text103());
                return false;
            }
            string fingerprint = GetMachineFingerprint();
            ApiResponse response = LicenseClient.ActivateLicense(config, normalizedKey, fingerprint, config.LicenseEmail);
            // IsFailed marks a call that produced no usable server answer and gets its own generic
            // message. A reply that does not grant a license is handled separately below.
            if (response.IsFailed)
            {
                message = Lang.Get(StringPool.Text104());
                return false;
            }
            if (!response.IsSuccess || !response.IsLicensed)
            {
                // TranslateServerError returns the raw body when nothing matches, so the fallback
                // text appears only for a blank body.
                message = TranslateServerError(response.ResponseBody) ?? Lang.Get(StringPool.Text105());
                return false;
            }
            // Only a granted license reaches this point. The invalid marker is cleared so
            // GetLicenseStatus stops reporting Invalid.
            config.LicenseKey = normalizedKey;
            config.LicenseExpireUtc = response.ErrorMessage;
            config.LicensePlanKey = response.LicenseKey;
            config.LicenseLastCheckUtc = DateTime.UtcNow.ToString(StringPool.Text106(), CultureInfo.InvariantCulture);
            config.LicenseInvalidUtc = null;
            ConfigStorage.Save(config);
            message = Lang.Get(StringPool.Text107());
            return true;
        }
        public static bool Deactivate(AppConfig config, out string message)
        {
            message = null;
            // Without a stored key there is nothing to release, and no server call is made.
            if (string.IsNullOrWhiteSpace(config.LicenseKey))
            {
                message = Lang.Get(StringPool.Text108());
                return false;
            }
            ApiResponse response = LicenseClient.RenewLicense(config, config.LicenseKey, GetMachineFingerprint(), config.LicenseEmail);
            if (response.IsFailed)
            {
                message = Lang.Get(StringPool.Text104());
                return false;
            }
            if (!response.IsSuccess || !response.IsLicensed)
            {
                message = TranslateServerError(response.ResponseBody) ?? Lang.Get(StringPool.Text109());
                return false;
            }
            // All stored license fields are dropped, so the next GetLicenseStatus falls through to
            // the trial branch.
            config.LicenseKey = null;
            config.LicenseExpireUtc = null;
            config.LicensePlanKey = null;
            config.LicenseInvalidUtc = null;
            ConfigStorage.Save(config);
            message = Lang.Get(StringPool.Text110());
            return true;
        }
        public static bool Revalidate(AppConfig config, out string message)
        {
            message = null;
            if (string.IsNullOrWhiteSpace(config.LicenseKey))
            {
                message = Lang.Get(StringPool.Text108());
                return false;
            }
            ApiResponse response = LicenseClient.CheckLicense(config, config.LicenseKey, GetMachineFingerprint());
            if (response.IsFailed)
            {
                message = Lang.Get(StringPool.Text104());
                return false;
            }
            // A rejected check records the invalid marker only for reply bodies that
            // IsPermanentFailure recognises. Other rejections return false but leave the stored
            // license untouched, so a passing error does not lock the app.
            if (!response.IsSuccess || !response.IsActivated)
            {
                string translated = TranslateServerError(response.ResponseBody);
                if (translated != null && IsPermanentFailure(response.ResponseBody))
                {
                    config.LicenseInvalidUtc = DateTime.UtcNow.ToString(StringPool.Text106(), CultureInfo.InvariantCulture);
                    ConfigStorage.Save(config);
                }
                message = translated ?? Lang.Get(StringPool.Text97());
                return false;
            }
            // A passing check refreshes the expiry and last-check time and lifts any earlier
            // invalid marker.
            config.LicenseExpireUtc = response.ErrorMessage;
            config.LicenseLastCheckUtc = DateTime.UtcNow.ToString(StringPool.Text106(), CultureInfo.InvariantCulture);
            config.LicenseInvalidUtc = null;
            ConfigStorage.Save(config);
            message = Lang.Get(StringPool.Text111());
            return true;
        }
        public static void RefreshIfStale(AppConfig config, int intervalHours = 24)
        {
            if (string.IsNullOrWhiteSpace(config.LicenseKey)) return;
            DateTime lastCheck = ParseUtc(config.LicenseLastCheckUtc);
            // A last-check time that is missing or unparseable gives MinValue and forces a check.
            // With the default 24 hours, a check 10 hours ago is skipped and one 30 hours ago runs
            // Revalidate. The message from that call is discarded.
            if (lastCheck != DateTime.MinValue && (DateTime.UtcNow - lastCheck).TotalHours < intervalHours) return;
            string message;
            Revalidate(config, out message);
        }
        /// <summary>
        /// The registry value takes precedence over the config value. A config value is copied into
        /// the registry, and when neither exists the trial starts now and is written to both.
        /// Calling this therefore starts a trial as a side effect.
        /// </summary>
        public static DateTime GetTrialStart(AppConfig config)
        {
            DateTime registryStart = ReadTrialStartFromRegistry();
            if (registryStart != DateTime.MinValue)
            {
                return registryStart;
            }
            DateTime configStart = ParseUtc(config.TrialStartUtc);
            if (configStart != DateTime.MinValue)
            {
                WriteTrialStartToRegistry(configStart);
                return configStart;
            }
            DateTime now = DateTime.UtcNow;
            config.TrialStartUtc = now.ToString(StringPool.Text106(), CultureInfo.InvariantCulture);
            ConfigStorage.Save(config);
            WriteTrialStartToRegistry(now);
            return now;
        }
        public static string GetMachineFingerprint()
        {
            if (!string.IsNullOrEmpty(cachedFingerprint))
            {
                return cachedFingerprint;
            }
            string processorId = QueryWmi(StringPool.Text112(), StringPool.Text113());
            string productUuid = QueryWmi(StringPool.Text114(), StringPool.Text115());
            string volumeSerial = GetVolumeSerial();
            // Joins the three identifiers with a fixed separator. A missing one becomes empty, so
            // the fingerprint still forms from whatever sources answered.
            string source = (processorId ?? string.Empty) + StringPool.Text116() + (productUuid ?? string.Empty) + StringPool.Text116() + (volumeSerial ?? string.Empty);
            // When every source is empty, the hash input is a fixed prefix plus the OS product
            // name, or the machine name when that cannot be read.
            if (string.IsNullOrEmpty(processorId) && string.IsNullOrEmpty(productUuid) && string.IsNullOrEmpty(volumeSerial))
            {
                source = StringPool.Text117() + GetOsProductName();
            }
            byte[] hash;
            using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
            {
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
            }
            StringBuilder builder = new StringBuilder(19);
            // Uses only the first 8 bytes of the SHA-256 digest. A dash goes before bytes 2, 4 and
            // 6, which gives four groups of two bytes.
            for (int index = 0; index < 8; index++)
            {
                if (index > 0 && index % 2 == 0)
                {
                    builder.Append('-');
                }
                builder.Append(hash[index].ToString(StringPool.Text118(), CultureInfo.InvariantCulture));
            }
            cachedFingerprint = builder.ToString();
            return cachedFingerprint;
        }
        public static DateTime ParseUtc(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return DateTime.MinValue;
            // A string with no zone is taken as UTC, and one with an offset is converted to UTC.
            // Blank or unparseable input gives MinValue, which every caller here treats as "not
            // set".
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d))
                return d;
            return DateTime.MinValue;
        }
        public static string FormatLocal(DateTime value)
        {
            // When the local conversion throws, the value is formatted as given, without
            // conversion.
            try { var l = value.ToLocalTime(); return l.ToString(StringPool.Text119(), CultureInfo.InvariantCulture); }
            catch { return value.ToString(StringPool.Text119(), CultureInfo.InvariantCulture); }
        }
        static string NormalizeKey(string key) { return string.IsNullOrWhiteSpace(key) ? null : key.Trim().ToUpperInvariant(); }
        static bool IsValidKeyFormat(string key)
        {
            // Removes the two separator strings and then needs exactly 20 characters, all letters
            // or digits. A 19-character remainder fails. char.IsLetterOrDigit also accepts
            // non-ASCII letters.
            string compact = key.Replace(StringPool.Text72(), string.Empty).Replace(StringPool.Text120(), string.Empty); if (compact.Length != 20) return false;
            foreach (char c in compact) { if (!char.IsLetterOrDigit(c)) return false; }
            return true;
        }
        static string TranslateServerError(string body)
        {
            // Patterns are tested in order on the lower-cased body, and the first match picks the
            // localized message. A non-blank body that matches nothing is returned verbatim.
            if (string.IsNullOrWhiteSpace(body)) return null;
            string lower = body.ToLowerInvariant();
            if (lower.Contains(StringPool.Text121())) return Lang.Get(StringPool.Text122());
            if (lower.Contains(StringPool.Text123())) return Lang.Get(StringPool.Text124());
            if (lower.Contains(StringPool.Text125())) return Lang.Get(StringPool.Text126());
            if (lower.Contains(StringPool.Text127())) return Lang.Get(StringPool.Text128());
            if (lower.Contains(StringPool.Text129())) return Lang.Get(StringPool.Text130());
            if (lower.Contains(StringPool.Text79())) return Lang.Get(StringPool.Text131());
            if (lower.Contains(StringPool.Text132())) return Lang.Get(StringPool.Text133());
            if (lower.Contains(StringPool.Text134()) || lower.Contains(StringPool.Text135())) return Lang.Get(StringPool.Text136());
            return body;
        }
        static bool IsPermanentFailure(string body)
        {
            // Decides which rejections Revalidate records as lasting. The check shares four
            // patterns with TranslateServerError and adds two of its own.
            if (string.IsNullOrWhiteSpace(body)) return false;
            string lower = body.ToLowerInvariant();
            return lower.Contains(StringPool.Text123()) ||
                   lower.Contains(StringPool.Text125()) ||
                   lower.Contains(StringPool.Text127()) ||
                   lower.Contains(StringPool.Text121()) ||
                   lower.Contains(StringPool.Text137()) ||
                   lower.Contains(StringPool.Text138());
        }
        static string QueryWmi(string query, string propertyName)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    // Returns the first result whose property is non-null and non-empty after
                    // trimming. Any WMI error, or no such result, gives null.
                    foreach (ManagementBaseObject item in results)
                    {
                        object value = item[propertyName];
                        if (value != null)
                        {
                            string text = value.ToString().Trim();
                            if (text.Length > 0)
                            {
                                return text;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }
        static string GetVolumeSerial()
        {
            try
            {
                // Takes the drive root of the system folder, with a fixed root as the fallback
                // when that path has none.
                string root = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
                if (string.IsNullOrEmpty(root))
                    root = StringPool.Text139();

                uint serial, maxComponentLength, fileSystemFlags;
                StringBuilder volumeName = new StringBuilder(64);
                StringBuilder fileSystemName = new StringBuilder(64);
                // Calls the Win32 GetVolumeInformation function. Only the serial is used, and the
                // name buffers are there to satisfy the call. A false return or any exception
                // gives null.
                if (NativeMethods.GetVolumeInformation(
                        root,
                        volumeName, volumeName.Capacity,
                        out serial, out maxComponentLength, out fileSystemFlags,
                        fileSystemName, fileSystemName.Capacity))
                {
                    return serial.ToString(StringPool.Text140(), CultureInfo.InvariantCulture);
                }
            }
            catch
            {
            }
            return null;
        }
        static string GetOsProductName()
        {
            try
            {
                // Opens the 64-bit registry view so the value is read from the same place whatever
                // the process bitness. A missing key or value, or any error, falls back to the
                // machine name.
                using (RegistryKey view = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey key = view.OpenSubKey(StringPool.Text141()))
                {
                    if (key != null)
                    {
                        object value = key.GetValue(StringPool.Text142());
                        if (value != null)
                        {
                            return value.ToString();
                        }
                    }
                }
            }
            catch
            {
            }
            return Environment.MachineName;
        }
        static DateTime ReadTrialStartFromRegistry()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(StringPool.Text143()))
                {
                    if (key != null)
                    {
                        object value = key.GetValue(StringPool.Text144());
                        long ticks;
                        // The value must parse as a positive tick count. Anything else, or any
                        // registry error, gives MinValue, and GetTrialStart then falls back to the
                        // config value.
                        if (value != null && long.TryParse(value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks) && ticks > 0L)
                        {
                            return new DateTime(ticks, DateTimeKind.Utc);
                        }
                    }
                }
            }
            catch
            {
            }
            return DateTime.MinValue;
        }
        static void WriteTrialStartToRegistry(DateTime start)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(StringPool.Text143()))
                {
                    if (key != null)
                    {
                        // The start is stored as a string of UTC ticks so
                        // ReadTrialStartFromRegistry can rebuild the exact instant. Write errors
                        // are swallowed, which leaves the config copy as the only record.
                        key.SetValue(StringPool.Text144(), start.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture), RegistryValueKind.String);
                    }
                }
            }
            catch
            {
            }
        }
        static void WriteTrialUsedToRegistry(int usedDays)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(StringPool.Text143()))
                {
                    if (key != null)
                    {
                        // Stored as an invariant-culture string. Failures are swallowed in the
                        // same way as the trial start write.
                        key.SetValue(StringPool.Text145(), usedDays.ToString(CultureInfo.InvariantCulture), RegistryValueKind.String);
                    }
                }
            }
            catch
            {
            }
        }
    }
    public static class ImagePresets
    {
        /// <summary>
        /// The order of this array is the order in which the presets are listed.
        /// </summary>
        public static readonly PresetKind[] AllPresets = new PresetKind[]
        {
            PresetKind.Appraisal,
            PresetKind.OnlineOrder,
            PresetKind.Square,
            PresetKind.RoundedIcon,
            PresetKind.IconFile,
            PresetKind.WhiteBackground,
            PresetKind.Standard
        };
        public static string GetPresetLabel(PresetKind kind)
        {
            switch (kind)
            {
                case PresetKind.Appraisal:
                    return StringPool.Text146();
                case PresetKind.OnlineOrder:
                    return StringPool.Text147();
                case PresetKind.Square:
                    return StringPool.Text148();
                case PresetKind.RoundedIcon:
                    return StringPool.Text149();
                case PresetKind.IconFile:
                    return StringPool.Text150();
                case PresetKind.WhiteBackground:
                    return StringPool.Text151();
                // Standard has no case of its own and gets the default label, as does any
                // undefined value.
                default:
                    return StringPool.Text152();
            }
        }

        public static string GetPresetName(PresetKind kind)
        {
            switch (kind)
            {
                case PresetKind.Appraisal:
                    return StringPool.Text153();
                case PresetKind.OnlineOrder:
                    return StringPool.Text154();
                case PresetKind.Square:
                    return StringPool.Text155();
                case PresetKind.RoundedIcon:
                    return StringPool.Text156();
                case PresetKind.IconFile:
                    return StringPool.Text157();
                case PresetKind.WhiteBackground:
                    return StringPool.Text158();
                case PresetKind.Standard:
                    return StringPool.Text159();
                // An undefined value falls back to the Appraisal name.
                default:
                    return StringPool.Text153();
            }
        }

        public static string GetPresetFolderName(PresetKind kind)
        {
            // The folder name is the preset name plus a fixed suffix, so it follows any change to
            // GetPresetName.
            return GetPresetName(kind) + StringPool.Text160();
        }

        public static ExportOptions CreatePresetOptions(PresetKind kind)
        {
            ExportOptions options = new ExportOptions();
            // Only the fields for the chosen preset are set, and the rest keep ExportOptions
            // defaults. An undefined kind returns the defaults unchanged.
            switch (kind)
            {
                case PresetKind.Appraisal:
                    // Aims for 204,800 bytes. The output is allowed to stay at the original when
                    // recompressing would make it larger.
                    options.TargetBytes = 200 * 1024L;
                    options.Quality = 88;
                    options.Format = OutputFormat.Auto;
                    options.KeepOriginalIfLarger = true;
                    break;
                case PresetKind.OnlineOrder:
                    options.MaxWidth = 1600;
                    options.MaxHeight = 1600;
                    options.Quality = 82;
                    options.Format = OutputFormat.Jpeg;
                    break;
                case PresetKind.Square:
                    options.CropAspect = 1d;
                    options.MaxWidth = 1080;
                    options.MaxHeight = 1080;
                    options.Quality = 85;
                    options.Format = OutputFormat.Jpeg;
                    break;
                case PresetKind.RoundedIcon:
                    // An aspect value of 1 with equal 512 limits gives a square PNG. A
                    // CornerPercent of 50 is passed to the rounding step.
                    options.CropAspect = 1d;
                    options.MaxWidth = 512;
                    options.MaxHeight = 512;
                    options.CornerPercent = 50;
                    options.Format = OutputFormat.Png;
                    break;
                case PresetKind.IconFile:
                    // Only the icon sizes are set, so format, quality and dimensions stay at their
                    // defaults.
                    options.IconSizes = IconWriter.DefaultSizes;
                    break;
                case PresetKind.WhiteBackground:
                    options.CropAspect = 1d;
                    options.MaxWidth = 800;
                    options.MaxHeight = 800;
                    options.Quality = 88;
                    options.Format = OutputFormat.Jpeg;
                    // A white background is set together with a JPEG format that has no
                    // transparency.
                    options.Background = System.Drawing.Color.White;
                    break;
                case PresetKind.Standard:
                    options.MaxWidth = 1024;
                    options.MaxHeight = 1024;
                    // Caps the output at 1024 pixels on each side and aims for 307,200 bytes.
                    options.TargetBytes = 300 * 1024L;
                    options.Quality = 85;
                    options.Format = OutputFormat.Jpeg;
                    break;
            }
            return options;
        }
    }
}
