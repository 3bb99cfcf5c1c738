using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using ImageDiagnostics;
using ImageTrim.Core;
using ImageTrim.Localization;
using LicenseServerStandIn;
using Microsoft.Win32;
using StringTables;
using Xunit;

namespace ImageTrim.Tests
{
    /// <summary>LicenseManager as SettingsWindow calls it, against the refusing stand-in on a loopback port.</summary>
    public class LicensingTests : TestData
    {
        private const string WellFormedKey = "abcde12345fghij67890";

        [Fact]
        public void FreshConfigurationIsInItsTrial()
        {
            // The trial start is read from the registry first, under the names the code uses.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(StringPool.Text143()))
                key.SetValue(StringPool.Text144(), DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture));

            LicenseInfo info = LicenseManager.GetLicenseStatus(ConfigStorage.Load());

            Assert.Equal(LicenseStatus.Trial, info.Status);
            Assert.Equal(LicenseManager.TrialDays, info.UsedCount);
            Assert.True(info.IsUsable);
            Assert.False(info.IsActive);
        }

        [Fact]
        public void StandInRefusesActivationReleaseAndCheck()
        {
            using (var server = new LicenseServer(FreePort()))
            {
                AppConfig config = ConfigStorage.Load();
                config.LicenseServerUrl = server.Url;
                string message;

                Assert.False(LicenseManager.Activate(config, WellFormedKey, out message));
                Assert.Equal(LicenseServer.Reason, message);
                Assert.Null(config.LicenseKey);
                Assert.Null(ConfigStorage.Load().LicenseKey);

                config.LicenseKey = WellFormedKey.ToUpperInvariant();
                Assert.False(LicenseManager.Revalidate(config, out message));
                Assert.Equal(LicenseServer.Reason, message);
                Assert.Null(config.LicenseInvalidUtc);
                Assert.False(LicenseManager.Deactivate(config, out message));
                Assert.Equal(LicenseServer.Reason, message);
                Assert.NotNull(config.LicenseKey);
            }
        }

        [Fact]
        public void ErrorPathsGiveTheirMessages()
        {
            AppConfig config = ConfigStorage.Load();
            config.LicenseServerUrl = "http://127.0.0.1:" + FreePort() + "/";
            string message;

            Assert.False(LicenseManager.Activate(config, "   ", out message));
            Assert.Equal(Lang.Get(StringPool.Text102()), message);
            Assert.False(LicenseManager.Activate(config, "ABCD-1234", out message));
            Assert.Equal(Lang.Get(StringPool.Text103()), message);
            Assert.False(LicenseManager.Activate(config, WellFormedKey, out message));
            Assert.Equal(Lang.Get(StringPool.Text104()), message);
            Assert.False(LicenseManager.Deactivate(config, out message));
            Assert.Equal(Lang.Get(StringPool.Text108()), message);
            Assert.False(LicenseManager.Revalidate(config, out message));
            Assert.Equal(Lang.Get(StringPool.Text108()), message);
        }

        [Fact]
        public void StatusFollowsTrialDaysInvalidMarkAndExpiry()
        {
            AppConfig config = ConfigStorage.Load();
            config.TrialDaysUsed = LicenseManager.TrialDays;
            LicenseInfo info = LicenseManager.GetLicenseStatus(config);
            Assert.Equal(LicenseStatus.TrialExpired, info.Status);
            Assert.Equal(0, info.UsedCount);
            Assert.False(info.IsUsable);

            config.LicenseKey = WellFormedKey;
            config.LicenseInvalidUtc = Utc(0);
            config.LicenseExpireUtc = Utc(10);
            Assert.Equal(LicenseStatus.Invalid, LicenseManager.GetLicenseStatus(config).Status);

            config.LicenseInvalidUtc = null;
            info = LicenseManager.GetLicenseStatus(config);
            Assert.Equal(LicenseStatus.Active, info.Status);
            Assert.True(info.IsActive && info.IsUsable);
            Assert.Equal(10, info.UsedCount);

            config.LicenseExpireUtc = Utc(-5);
            info = LicenseManager.GetLicenseStatus(config);
            Assert.Equal(LicenseStatus.Active, info.Status);
            Assert.Equal(new[] { 0, LicenseManager.ExpiryGraceDays - 5 }, new[] { info.UsedCount, info.MaxCount });

            config.LicenseExpireUtc = Utc(-LicenseManager.ExpiryGraceDays - 1);
            info = LicenseManager.GetLicenseStatus(config);
            Assert.Equal(LicenseStatus.Expired, info.Status);
            Assert.False(info.IsUsable);
        }

        private static string Utc(int days)
        {
            return DateTime.UtcNow.AddDays(days).AddMinutes(-1).ToString("o", CultureInfo.InvariantCulture);
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
