using System.IO;
using ImageDiagnostics;
using ImageTrim.Core;
using ImageTrim.Localization;
using Xunit;

namespace ImageTrim.Tests
{
    public class SettingsTests : TestData
    {
        [Fact]
        public void SettingsAreKeptAcrossRuns()
        {
            AppConfig config = ConfigStorage.Load();
            config.Language = Lang.German;
            config.LastRecipe = PresetKind.Square;
            config.Quality = 70;
            config.Format = OutputFormat.Png;
            config.OutputDir = Path.Combine(Dir, "out");
            config.LicenseServerUrl = "http://127.0.0.1:1/";

            Assert.True(ConfigStorage.Save(config));
            Assert.True(ConfigStorage.Save(config));
            AppConfig loaded = ConfigStorage.Load();

            Assert.StartsWith(Dir, ConfigStorage.GetConfigFilePath());
            Assert.Equal(Lang.German, loaded.Language);
            Assert.Equal(PresetKind.Square, loaded.LastRecipe);
            Assert.Equal(70, loaded.Quality);
            Assert.Equal(OutputFormat.Png, loaded.Format);
            Assert.Equal(config.OutputDir, loaded.OutputDir);
            Assert.Equal(config.LicenseServerUrl, loaded.LicenseServerUrl);
        }

        [Fact]
        public void UnreadableFileGivesTheDefaults()
        {
            File.WriteAllText(ConfigStorage.GetConfigFilePath(), "{ not json");

            AppConfig loaded = ConfigStorage.Load();

            Assert.Equal(PresetKind.Appraisal, loaded.LastRecipe);
            Assert.Equal(85, loaded.Quality);
            Assert.Equal(200L * 1024, loaded.TargetBytes);
            Assert.Equal(OutputFormat.Original, loaded.Format);
            Assert.True(loaded.KeepOriginalIfLarger);
        }

        [Fact]
        public void OutOfRangeValuesAreRepaired()
        {
            File.WriteAllText(ConfigStorage.GetConfigFilePath(),
                "{\"Version\":0,\"Language\":\" DE-at \",\"Quality\":120,\"TargetBytes\":-5,\"MaxEdge\":-1,\"Suffix\":\"\",\"TrialDaysUsed\":-3}");

            AppConfig loaded = ConfigStorage.Load();

            Assert.Equal(1, loaded.Version);
            Assert.Equal(Lang.German, loaded.Language);
            Assert.Equal(85, loaded.Quality);
            Assert.Equal(0, loaded.TargetBytes);
            Assert.Equal(0, loaded.MaxEdge);
            Assert.Equal(new AppConfig().Suffix, loaded.Suffix);
            Assert.Equal(0, loaded.TrialDaysUsed);
            Assert.Equal(Lang.Auto, AppConfig.Ensure(new AppConfig { Language = "it-IT" }).Language);
            Assert.Equal(10, AppConfig.Ensure(new AppConfig { Quality = 10 }).Quality);
        }

        [Fact]
        public void LanguageFollowsTheChoiceAndFallsBack()
        {
            Lang.Initialize("ja-JP");
            Assert.Equal(Lang.Japanese, Lang.Current);
            Assert.Equal("キャンセル", Lang.Get("Common_Cancel"));
            // The Japanese table lacks App_Name, so the English text stands in.
            Assert.Equal("WELVIZA ImageTrim", Lang.Get("App_Name"));
            Assert.Equal("No_Such_Key", Lang.Get("No_Such_Key"));

            Lang.Initialize("auto");
            Assert.Equal(Lang.Auto, Lang.Preference);
            Assert.Contains(Lang.Current, new[] { Lang.Chinese, Lang.English, Lang.Japanese, Lang.German, Lang.French, Lang.Spanish });

            Assert.Equal(Lang.Auto, Lang.Normalize("it-IT"));
            Assert.Equal(Lang.English, Lang.Normalize("en-GB"));
            Assert.Equal(Lang.Chinese, Lang.Normalize("ZH-tw"));

            Lang.Initialize(Lang.English);
            Assert.Equal("Cancel", Lang.Get("Common_Cancel"));
        }
    }
}
