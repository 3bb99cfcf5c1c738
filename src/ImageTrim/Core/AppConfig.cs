/*
 * Holds the persisted user settings that the settings storage serializes as JSON. The constructor
 * supplies the defaults, and Ensure repairs an instance after loading and before saving;
 * properties absent from the JSON keep the constructor's values. Ensure checks only language,
 * quality, target size, longest edge, suffix, trial days and version, so the crop, corner, format
 * and license fields pass through unchanged.
 */
using ImageTrim.Localization;

using StringTables;

using System;



namespace ImageTrim.Core {

    public sealed class AppConfig {


        public int Version { get; set; }


        public string Language { get; set; }

        public ImageDiagnostics.PresetKind LastRecipe { get; set; }

        public int Quality { get; set; }

        public long TargetBytes { get; set; }

        public int MaxEdge { get; set; }

        public double CropAspect { get; set; }

        public int CornerPercent { get; set; }

        public ImageDiagnostics.OutputFormat Format { get; set; }

        public bool IntoSubfolder { get; set; }

        public string OutputDir { get; set; }

        public string Suffix { get; set; }

        public bool KeepOriginalIfLarger { get; set; }

        public string TrialStartUtc { get; set; }

        public int TrialDaysUsed { get; set; }

        public string LicenseKey { get; set; }

        public string LicenseExpireUtc { get; set; }

        public string LicenseLastCheckUtc { get; set; }

        public string LicenseInvalidUtc { get; set; }

        public string LicensePlanKey { get; set; }

        public string LicenseEmail { get; set; }

        public string LicenseServerUrl { get; set; }



        public AppConfig() {

            Version = 1;

            Language = StringPool.Text50();

            LastRecipe = ImageDiagnostics.PresetKind.Appraisal;

            Quality = 85;

            // 200 × 1024 = 204,800 bytes.
            TargetBytes = 200L * 1024L;

            MaxEdge = 1600;

            CropAspect = 0.0;

            CornerPercent = 0;

            Format = ImageDiagnostics.OutputFormat.Original;

            IntoSubfolder = false;

            Suffix = StringPool.Text51();

            KeepOriginalIfLarger = true;

            TrialDaysUsed = 0;

        }

        public static AppConfig Ensure(AppConfig config) {

            // Ensure mutates and returns the same instance, creating a new one only for null.
            if (config == null) config = new AppConfig();

            if (string.IsNullOrWhiteSpace(config.Language)) config.Language = StringPool.Text50();

            config.Language = Lang.Normalize(config.Language);

            // Out-of-range quality resets to 85 rather than clamping: 5 and 101 both become 85,
            // while 10 and 100 are kept.
            if (config.Quality < 10 || config.Quality > 100) config.Quality = 85;

            // Negative sizes become 0; zero and positive values are left as they are.
            if (config.TargetBytes < 0) config.TargetBytes = 0;

            if (config.MaxEdge < 0) config.MaxEdge = 0;

            if (string.IsNullOrEmpty(config.Suffix)) config.Suffix = StringPool.Text51();

            if (config.TrialDaysUsed < 0) config.TrialDaysUsed = 0;

            if (config.Version < 1) config.Version = 1;

            return config;

        }



    }

}
