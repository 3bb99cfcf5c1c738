/*
 * Settings dialog that edits the shared AppConfig: it shows a language list, the machine
 * fingerprint, the license email and key, and the version. A language pick is saved and applied at
 * once, and LanguageChanged tells the caller afterwards. Activate, release and verify each run
 * LicenseManager on a worker thread between two SetBusy calls, then show the returned message and
 * rebuild the license state through RefreshStateText. The _loading flag keeps the constructor's
 * own combo selection from counting as a user change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ImageDiagnostics;
using ImageTrim.Core;
using ImageTrim.Localization;
using L = ImageTrim.Localization.Lang;

namespace ImageTrim.UI
{
    public partial class SettingsWindow : Window
    {
        private readonly AppConfig _config;
        private LicenseInfo _state;
        /// <summary>
        /// Stays true until the constructor ends, so selecting the saved language during setup does
        /// not trigger the save and reinitialise in OnLanguageChanged.
        /// </summary>
        private bool _loading = true;

        public bool LanguageChanged { get; private set; }

        public SettingsWindow(AppConfig config, LicenseInfo state)
        {
            _config = config;
            _state = state;
            InitializeComponent();

            // Each option array is read with the code at index 0 and the display text at index 1.
            foreach (string[] opt in L.Options)
                LangCombo.Items.Add(new LangOption(opt[1], opt[0]));
            // Matches entries against the normalized stored code; if none match, the first entry
            // is selected below.
            string current = L.Normalize(_config.Language);
            foreach (object item in LangCombo.Items)
            {
                LangOption opt = item as LangOption;
                if (opt != null && opt.Code == current) { LangCombo.SelectedItem = opt; break; }
            }
            if (LangCombo.SelectedIndex < 0) LangCombo.SelectedIndex = 0;

            MachineBox.Text = LicenseManager.GetMachineFingerprint();
            EmailBox.Text = _config.LicenseEmail ?? string.Empty;
            KeyBox.Text = _config.LicenseKey ?? string.Empty;
            VersionText.Text = L.FormatText("Settings_Version", GetVersion());
            RefreshStateText();
            _loading = false;
        }

        /// <summary>
        /// Reports the assembly version in three parts, for example 1.2.3 from 1.2.3.0. Any failure
        /// falls back to the fixed string.
        /// </summary>
        private static string GetVersion()
        {
            try { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3); }
            catch { return "0.1.0"; }
        }

        /// <summary>
        /// Re-reads the status from LicenseManager, but sets the controls from whether a key is
        /// stored rather than from that status. With a key, release and verify are enabled and the
        /// key and email boxes are locked. Without one, only activate and the boxes are usable.
        /// </summary>
        private void RefreshStateText()
        {
            _state = LicenseManager.GetLicenseStatus(_config);
            LicenseStateText.Text = _state.Message ?? string.Empty;
            bool activated = !string.IsNullOrWhiteSpace(_config.LicenseKey);
            ReleaseButton.IsEnabled = activated;
            VerifyButton.IsEnabled = activated;
            ActivateButton.IsEnabled = true;
            KeyBox.IsEnabled = !activated;
            EmailBox.IsEnabled = !activated;
        }

        private void OnLanguageChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_loading) return;
            LangOption opt = LangCombo.SelectedItem as LangOption;
            if (opt == null) return;
            _config.Language = opt.Code;
            ConfigStorage.Save(_config);
            L.Initialize(opt.Code);
            LanguageChanged = true;
            LicenseMessage.Text = L.Get("Settings_LangNote");
        }

        /// <summary>
        /// The key and email are read on the UI thread before Task.Run, because the worker must not
        /// touch the text boxes. The trimmed email, or null when it is blank, is saved before
        /// activation starts.
        /// </summary>
        private async void OnActivate(object sender, RoutedEventArgs e)
        {
            string key = KeyBox.Text;
            string email = EmailBox.Text;
            _config.LicenseEmail = string.IsNullOrWhiteSpace(email) ? null : email.Trim();
            ConfigStorage.Save(_config);
            SetBusy(true, L.Get("Settings_Connecting"));
            string message = null;
            // The lambda captures message, and the out parameter assigns it on the worker. It is
            // read only after the await, once the task has finished.
            bool ok = await System.Threading.Tasks.Task.Run(() => LicenseManager.Activate(_config, key, out message));
            SetBusy(false, null);
            // On success the box shows _config.LicenseKey as it stands after activation, not the
            // text that was typed.
            if (ok) KeyBox.Text = _config.LicenseKey;
            LicenseMessage.Text = message;
            RefreshStateText();
        }

        private async void OnRelease(object sender, RoutedEventArgs e)
        {
            // Any answer other than OK returns before anything is changed.
            if (MessageBox.Show(this, L.Get("Settings_Release") + "?", L.Get("App_Name"),
                MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK) return;
            SetBusy(true, L.Get("Settings_Connecting"));
            string message = null;
            bool ok = await System.Threading.Tasks.Task.Run(() => LicenseManager.Deactivate(_config, out message));
            SetBusy(false, null);
            if (ok) KeyBox.Text = string.Empty;
            LicenseMessage.Text = message;
            RefreshStateText();
        }

        private async void OnVerify(object sender, RoutedEventArgs e)
        {
            SetBusy(true, L.Get("Settings_Connecting"));
            string message = null;
            // The result is discarded, so only the message and the refreshed status show the
            // outcome.
            await System.Threading.Tasks.Task.Run(() => LicenseManager.Revalidate(_config, out message));
            SetBusy(false, null);
            LicenseMessage.Text = message;
            RefreshStateText();
        }

        /// <summary>
        /// Passing null keeps the current message. Leaving busy enables all three buttons without
        /// regard to the license, so every caller follows with RefreshStateText to restore the
        /// key-dependent states.
        /// </summary>
        private void SetBusy(bool busy, string message)
        {
            ActivateButton.IsEnabled = !busy;
            ReleaseButton.IsEnabled = !busy;
            VerifyButton.IsEnabled = !busy;
            LangCombo.IsEnabled = !busy;
            if (message != null) LicenseMessage.Text = message;
        }

        private void OnSite(object sender, RoutedEventArgs e)
        {
            // A failure to open the site is written to the error log and not shown to the user.
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://tools.example/imagetrim") { UseShellExecute = true }); }
            catch (Exception ex) { ErrorLog.Write("", ex); }
        }

        private void OnClose(object sender, RoutedEventArgs e) { Close(); }

        // 窗体的预览滚轮事件；交给 WheelRouter 转发到鼠标下方可滚动的容器
        private void OnPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            WheelRouter.OnPreviewMouseWheel(sender, e);
        }

        /// <summary>
        /// Combo entry whose ToString supplies the displayed language name, while Code holds the
        /// value saved to the config.
        /// </summary>
        private sealed class LangOption
        {
            private readonly string _text;
            public readonly string Code;
            public LangOption(string text, string code) { _text = text; Code = code; }
            public override string ToString() { return _text; }
        }
    }
}
