/*
 * Keeps a list of image files and a set of export parameters, then batch-processes the files into
 * resized, cropped or recompressed copies. At construction the combos and recipe list are filled,
 * then the saved config is pushed into the controls. From then on, every control change is written
 * straight back to AppConfig and saved. Picking a recipe loads that preset's values into the
 * controls, and the _syncing flag stops those programmatic writes from re-firing the change
 * handlers. Files come in through dialogs, drag-drop or paste, and all of them go through
 * AddPathsAsync, which scans on a background task and appends rows on the UI thread. Start
 * snapshots the list and runs ImageProcessor on a background task, sending row and progress
 * updates back through OnUi, while _running and _loading gate the buttons and handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageDiagnostics;
using ImageTrim.Core;
using ImageTrim.Localization;

namespace ImageTrim.UI
{
    /// <summary>主窗口。代码隐藏以「控件可能为空」的防御式访问为主，避免 Loaded 时序问题。</summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Normalized by AppConfig.Ensure before anything reads it. Every parameter or output-mode
        /// change writes into this object and calls ConfigStorage.Save, so it always mirrors the
        /// controls.
        /// </summary>
        private readonly AppConfig _config;
        /// <summary>
        /// When a list is carried over, the new window uses the same collection instance, so rows
        /// keep their result text and output paths.
        /// </summary>
        private readonly ObservableCollection<FileItem> _files; // 可关闭窗口时带到下一个（语言切换）
        /// <summary>
        /// Re-read by RefreshLicense. OnStart uses IsUsable to refuse batches of more than one
        /// file, and the settings dialog receives it as is.
        /// </summary>
        private LicenseInfo _state;
        /// <summary>
        /// Set around every programmatic selection so the SelectionChanged/Checked handlers return
        /// early. Without it, BuildRecipes or a recipe switch would persist half-applied values one
        /// combo at a time.
        /// </summary>
        private bool _syncing;       // 程序化赋值时不触发持久化
        /// <summary>
        /// True from the start of StartProcessing until its finally block. While it is set, the
        /// Start button acts as Cancel and the parameter controls and list buttons are disabled.
        /// </summary>
        private bool _running;
        /// <summary>
        /// A second AddPathsAsync call while this is set is rejected with a loading status, not
        /// queued.
        /// </summary>
        private bool _loading;       // 拖入/粘贴读取文件夹中
        /// <summary>
        /// A fresh source is created for each batch and nulled when the batch ends; OnStart and
        /// OnClosed cancel it while a batch runs.
        /// </summary>
        private CancellationTokenSource _cancel;
        private string _customDir;   // 自定义输出目录（持久化）
        /// <summary>
        /// Directory of the last successfully written output in this session; OnOpenOutput prefers
        /// it over a computed location.
        /// </summary>
        private string _lastOutputDir;
        /// <summary>
        /// The border brush defined in XAML, captured at construction so the drag hover highlight
        /// can be undone.
        /// </summary>
        private Brush _dropIdleBrush;

        /// <summary>
        /// Starts with an empty file list.
        /// </summary>
        public MainWindow(AppConfig config) : this(config, null) { }

        public MainWindow(AppConfig config, ObservableCollection<FileItem> carryOver)
        {
            _config = AppConfig.Ensure(config);
            InitializeComponent();
            // A carried-over list is reused directly; otherwise the window starts empty.
            _files = carryOver ?? new ObservableCollection<FileItem>();
            FileList.ItemsSource = _files;
            _customDir = _config.OutputDir;
            // Captured before any drag handler can replace the border brush.
            _dropIdleBrush = DropZone.BorderBrush;

            // Runs on every window creation, including the one made by a language switch.
            CleanPastedTemp();
            // Must come before ApplyConfigToControls, because the Select* helpers search these
            // combo items.
            BuildCombos();
            // The recipe selection is set under _syncing, so the preset does not overwrite
            // anything; ApplyConfigToControls then restores the saved custom values, so saved
            // parameters win over the recipe's preset on startup.
            BuildRecipes();
            ApplyConfigToControls();
            ShowVersion();
            // Reads the locally known status synchronously so the badge is correct before the
            // network check finishes.
            RefreshLicense();
            // 许可证每日复核走网络：放到后台，结束后刷新徽标
            Task.Run(() => { LicenseManager.RefreshIfStale(_config); Dispatcher.BeginInvoke(new Action(RefreshLicense)); });
            UpdateListHead();
            UpdateEmptyHint();
            UpdateStatus(Lang.Get("Status_Ready"));
            // Runs last so enabled states reflect the recipe, corner and format that were just
            // restored.
            SyncParamAvailability();
        }

        // ------------------------------------------------------------------
        // 下拉项构建
        // ------------------------------------------------------------------

        /// <summary>下拉里的选项：ComboBox 先要 ToString，再进了选项自己带着值，不再靠脆弱的 Content 强转。</summary>
        private sealed class TargetOption
        {
            private readonly string _text;
            /// <summary>
            /// Target output size in bytes; 0 means no target, and StartProcessing also forces 0
            /// when a corner radius is chosen.
            /// </summary>
            public readonly long Bytes;
            public TargetOption(string text, long bytes) { _text = text; Bytes = bytes; }
            public override string ToString() { return _text; }
        }

        /// <summary>
        /// Long-edge pixel limit; StartProcessing copies the same value into both MaxWidth and
        /// MaxHeight, and 0 means no limit.
        /// </summary>
        private sealed class EdgeOption
        {
            private readonly string _text;
            public readonly int Edge;
            public EdgeOption(string text, int edge) { _text = text; Edge = edge; }
            public override string ToString() { return _text; }
        }

        private sealed class CropOption
        {
            private readonly string _text;
            /// <summary>
            /// Width divided by height, e.g. 16:9 is about 1.778 and 9:16 is 0.5625; SelectCrop
            /// matches it within 0.001 because these are computed doubles.
            /// </summary>
            public readonly double Aspect; // 0 = 原比例
            public CropOption(string text, double aspect) { _text = text; Aspect = aspect; }
            public override string ToString() { return _text; }
        }

        /// <summary>
        /// Percent is the corner radius setting; any value above 0 switches the target-size option
        /// off for the batch and raises a note in SyncParamAvailability.
        /// </summary>
        private sealed class CornerOption
        {
            private readonly string _text;
            public readonly int Percent;
            public CornerOption(string text, int percent) { _text = text; Percent = percent; }
            public override string ToString() { return _text; }
        }

        private sealed class FormatOption
        {
            private readonly string _text;
            /// <summary>
            /// Original keeps each file's own format; Png also disables the quality slider.
            /// </summary>
            public readonly OutputFormat Format;
            public FormatOption(string text, OutputFormat format) { _text = text; Format = format; }
            public override string ToString() { return _text; }
        }

        /// <summary>左侧配方条目。</summary>
        public sealed class RecipeItem
        {
            /// <summary>
            /// Preset identity, compared against LastRecipe in config and by
            /// SelectRecipe/CurrentRecipe.
            /// </summary>
            public PresetKind Kind { get; set; }
            /// <summary>
            /// Display-only strings: Glyph comes straight from the preset label, while Name and Sub
            /// are resource keys resolved through Lang.Get.
            /// </summary>
            public string Glyph { get; set; }
            public string Name { get; set; }
            public string Sub { get; set; }
        }

        /// <summary>
        /// Item 0 of every combo is the "none" option with value 0 (or Original), so each
        /// SelectedIndex = 0 fallback elsewhere means "no constraint".
        /// </summary>
        private void BuildCombos()
        {
            TargetCombo.Items.Add(new TargetOption(Lang.Get("Target_None"), 0));
            // Binary units: 100 KB is 102400 bytes, matching how FormatBytes renders sizes.
            TargetCombo.Items.Add(new TargetOption("100 KB", 100L * 1024));
            TargetCombo.Items.Add(new TargetOption("200 KB", 200L * 1024));
            TargetCombo.Items.Add(new TargetOption("300 KB", 300L * 1024));
            TargetCombo.Items.Add(new TargetOption("500 KB", 500L * 1024));
            TargetCombo.Items.Add(new TargetOption("1 MB", 1024L * 1024));
            // 2 MB is 2048 × 1024 = 2097152 bytes.
            TargetCombo.Items.Add(new TargetOption("2 MB", 2048L * 1024));

            EdgeCombo.Items.Add(new EdgeOption(Lang.Get("Edge_None"), 0));
            EdgeCombo.Items.Add(new EdgeOption("512 px", 512));
            EdgeCombo.Items.Add(new EdgeOption("640 px", 640));
            EdgeCombo.Items.Add(new EdgeOption("800 px", 800));
            EdgeCombo.Items.Add(new EdgeOption("1024 px", 1024));
            EdgeCombo.Items.Add(new EdgeOption("1080 px", 1080));
            EdgeCombo.Items.Add(new EdgeOption("1600 px", 1600));
            EdgeCombo.Items.Add(new EdgeOption("2048 px", 2048));
            EdgeCombo.Items.Add(new EdgeOption("2560 px", 2560));

            CropCombo.Items.Add(new CropOption(Lang.Get("Crop_None"), 0));
            CropCombo.Items.Add(new CropOption("1 : 1", 1));
            CropCombo.Items.Add(new CropOption("4 : 3", 4.0 / 3.0));
            CropCombo.Items.Add(new CropOption("3 : 2", 1.5));
            CropCombo.Items.Add(new CropOption("16 : 9", 16.0 / 9.0));
            CropCombo.Items.Add(new CropOption("9 : 16", 9.0 / 16.0));

            CornerCombo.Items.Add(new CornerOption(Lang.Get("Corner_None"), 0));
            CornerCombo.Items.Add(new CornerOption(Lang.Get("Corner_Small"), 8));
            CornerCombo.Items.Add(new CornerOption(Lang.Get("Corner_Medium"), 16));
            CornerCombo.Items.Add(new CornerOption(Lang.Get("Corner_Large"), 33));
            // 50 percent is the value labelled as a circle.
            CornerCombo.Items.Add(new CornerOption(Lang.Get("Corner_Circle"), 50));

            FormatCombo.Items.Add(new FormatOption(Lang.Get("Format_Keep"), OutputFormat.Original));
            FormatCombo.Items.Add(new FormatOption(Lang.Get("Format_Jpeg"), OutputFormat.Jpeg));
            FormatCombo.Items.Add(new FormatOption(Lang.Get("Format_Png"), OutputFormat.Png));
        }

        /// <summary>
        /// Builds one row per preset in the order ImagePresets.AllPresets yields them, then
        /// reselects the last used recipe.
        /// </summary>
        private void BuildRecipes()
        {
            var items = new List<RecipeItem>();
            foreach (PresetKind r in ImagePresets.AllPresets)
            {
                items.Add(new RecipeItem
                {
                    Kind = r,
                    Glyph = ImagePresets.GetPresetLabel(r),
                    Name = Lang.Get(ImagePresets.GetPresetName(r)),
                    Sub = Lang.Get(ImagePresets.GetPresetFolderName(r)),
                });
            }
            // Under _syncing, the selection below does not run OnRecipeChanged, so the preset
            // values do not overwrite the saved parameters at startup.
            _syncing = true;
            try
            {
                RecipeList.ItemsSource = items;
                // Cleared first so the fallback below can tell whether LastRecipe matched any row.
                RecipeList.SelectedIndex = -1;
                foreach (var it in items)
                {
                    if (it.Kind == _config.LastRecipe)
                    {
                        RecipeList.SelectedItem = it;
                        break;
                    }
                }
                // A LastRecipe that is no longer in the list falls back to the first preset.
                if (RecipeList.SelectedIndex < 0) RecipeList.SelectedIndex = 0;
            }
            finally
            {
                _syncing = false;
            }
        }

        // ------------------------------------------------------------------
        // 从配置写入控件 / 从控件读取
        // ------------------------------------------------------------------

        private void ApplyConfigToControls()
        {
            // All of these assignments raise change events, which must not save half-restored
            // values back into config.
            _syncing = true;
            try
            {
                SelectTarget(_config.TargetBytes);
                // A stored quality of 0 or below is treated as unset and shows 82; the text is
                // written here too, because OnQualityChanged may not run if the value does not
                // change.
                QualitySlider.Value = _config.Quality <= 0 ? 82 : _config.Quality;
                QualityText.Text = ((int)QualitySlider.Value).ToString(CultureInfo.InvariantCulture);
                SelectEdge(_config.MaxEdge);
                SelectCrop(_config.CropAspect);
                SelectCorner(_config.CornerPercent);
                SelectFormat(_config.Format);
                SuffixBox.Text = _config.Suffix ?? string.Empty;
                // Custom mode requires a stored directory and subfolder mode off; a stored
                // OutputDir with IntoSubfolder true still selects the subfolder option.
                bool custom = !string.IsNullOrEmpty(_customDir) && !_config.IntoSubfolder;
                RbSub.IsChecked = _config.IntoSubfolder;
                RbCustom.IsChecked = custom;
                // Exactly one of the three radio buttons ends up checked: subfolder, custom, or
                // source folder as the remaining case.
                RbSource.IsChecked = !_config.IntoSubfolder && !custom;
            }
            finally
            {
                _syncing = false;
            }
            // With no custom directory, the box shows the placeholder text instead of a path.
            OutputBox.Text = string.IsNullOrEmpty(_customDir)
                ? Lang.Get("Out_EmptyDir")
                : _customDir;
        }

        /// <summary>
        /// Selects the option with exactly this byte count; an unknown positive value is inserted
        /// just after "none" instead of being replaced.
        /// </summary>
        private void SelectTarget(long bytes)
        {
            foreach (object it in TargetCombo.Items)
            {
                var t = it as TargetOption;
                if (t != null && t.Bytes == bytes)
                {
                    TargetCombo.SelectedItem = t;
                    return;
                }
            }
            // 历史里带出一个下拉里没有的值：插一个，不篡改用户选择
            if (bytes <= 0)
            {
                TargetCombo.SelectedIndex = 0;
                return;
            }
            // Example: 153600 bytes is not in the list, so "150.0 KB" is inserted at index 1 and
            // selected; later calls with the same value find that inserted item.
            var added = new TargetOption(FormatBytes(bytes), bytes);
            TargetCombo.Items.Insert(1, added);
            TargetCombo.SelectedItem = added;
        }

        /// <summary>
        /// Same approach as SelectTarget: 720 is not listed, so it would appear as "720 px" right
        /// after "none".
        /// </summary>
        private void SelectEdge(int edge)
        {
            foreach (object it in EdgeCombo.Items)
            {
                var e = it as EdgeOption;
                if (e != null && e.Edge == edge)
                {
                    EdgeCombo.SelectedItem = e;
                    return;
                }
            }
            if (edge <= 0)
            {
                EdgeCombo.SelectedIndex = 0;
                return;
            }
            var added = new EdgeOption(edge + " px", edge);
            EdgeCombo.Items.Insert(1, added);
            EdgeCombo.SelectedItem = added;
        }

        /// <summary>
        /// Unlike target and edge, an aspect that is not in the list is not added and falls back to
        /// "none".
        /// </summary>
        private void SelectCrop(double aspect)
        {
            foreach (object it in CropCombo.Items)
            {
                var c = it as CropOption;
                if (c != null && Math.Abs(c.Aspect - aspect) < 0.001)
                {
                    CropCombo.SelectedItem = c;
                    return;
                }
            }
            CropCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// An unlisted percent falls back to "none" (0), which also lifts the corner/target
        /// restriction.
        /// </summary>
        private void SelectCorner(int percent)
        {
            foreach (object it in CornerCombo.Items)
            {
                var c = it as CornerOption;
                if (c != null && c.Percent == percent)
                {
                    CornerCombo.SelectedItem = c;
                    return;
                }
            }
            CornerCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// An unlisted format falls back to Original.
        /// </summary>
        private void SelectFormat(OutputFormat format)
        {
            foreach (object it in FormatCombo.Items)
            {
                var f = it as FormatOption;
                if (f != null && f.Format == format)
                {
                    FormatCombo.SelectedItem = f;
                    return;
                }
            }
            FormatCombo.SelectedIndex = 0;
        }

        // ------------------------------------------------------------------
        // 许可状态 / 版本
        // ------------------------------------------------------------------
        private void ShowVersion()
        {
            // Shows major.minor.build; Version.Build is -1 when the assembly version has only two
            // parts, so Math.Max turns 2.3 into "v2.3.0".
            Version v = typeof(MainWindow).Assembly.GetName().Version;
            VersionText.Text = v == null
                ? "—"
                : string.Format(CultureInfo.InvariantCulture, "v{0}.{1}.{2}", v.Major, v.Minor, Math.Max(0, v.Build));
        }

        /// <summary>
        /// Three badge states: active shows Pro, Trial shows the used count, and every other status
        /// shows Free with the trial-ended hint.
        /// </summary>
        private void RefreshLicense()
        {
            _state = LicenseManager.GetLicenseStatus(_config);
            if (_state.IsActive)
            {
                SetBadge(Lang.Get("Main_Pro"), "#047857", "#10B981", "#ECFDF5", "#A7F3D0",
                    Lang.Get("Main_BadgeHintPro"));
            }
            else if (_state.Status == LicenseStatus.Trial)
            {
                SetBadge(Lang.FormatText("Main_Trial", _state.UsedCount), "#92400E", "#F59E0B", "#FFFBEB", "#FDE68A",
                    Lang.Get("Main_BadgeHintFree"));
            }
            else
            {
                SetBadge(Lang.Get("Main_Free"), "#475569", "#94A3B8", "#F1F5F9", "#E2E8F0",
                    Lang.Get("Main_TrialEnded") + "\n" + Lang.Get("Main_BadgeHintFree"));
            }
            // The buy button hides only for an active license, while the Pro-only note depends on
            // IsUsable, so a trial that is still usable shows the button but not the note.
            BuyButton.Visibility = _state.IsActive ? Visibility.Collapsed : Visibility.Visible;
            ProNote.Visibility = _state.IsUsable ? Visibility.Collapsed : Visibility.Visible;
            ProNote.Text = Lang.Get("Main_ProOnly");
        }

        /// <summary>
        /// Colors are passed as hex strings and converted on every call; the tooltip carries the
        /// longer explanation.
        /// </summary>
        private void SetBadge(string text, string fg, string dot, string bg, string border, string tip)
        {
            LicenseText.Text = text;
            LicenseText.Foreground = BrushFrom(fg);
            LicenseDot.Fill = BrushFrom(dot);
            LicenseBadge.Background = BrushFrom(bg);
            LicenseBadge.BorderBrush = BrushFrom(border);
            LicenseBadge.ToolTip = tip;
        }

        private static Brush BrushFrom(string hex)
        {
            // BrushConverter parses "#RRGGBB" strings into a solid brush.
            return (Brush)new BrushConverter().ConvertFromString(hex);
        }

        // ------------------------------------------------------------------
        // 预览专用：仅 CI 截图，填入示意数据，不动任何持久化与真实文件
        // ------------------------------------------------------------------

        internal void FillDemoRows()
        {
            // Replaces the shared list in place. These rows have no DestPath, so double-clicking
            // one falls back to the bare file name in Path.
            _files.Clear();
            _files.Add(new FileItem { Path = "IMG_2481.jpg", Name = "IMG_2481.jpg", OriginalText = "4032×3024 · 4.6 MB", ResultText = "1.1 MB", StatusText = "-76%" });
            _files.Add(new FileItem { Path = "IMG_2482.jpg", Name = "IMG_2482.jpg", OriginalText = "4032×3024 · 5.1 MB", ResultText = "1.2 MB", StatusText = "-77%" });
            _files.Add(new FileItem { Path = "IMG_2483.jpg", Name = "IMG_2483.jpg", OriginalText = "3024×4032 · 3.8 MB", ResultText = "0.9 MB", StatusText = "-76%" });
            _files.Add(new FileItem { Path = "screenshot.png", Name = "screenshot.png", OriginalText = "2560×1440 · 2.4 MB", ResultText = "612 KB", StatusText = "-75%" });
            _files.Add(new FileItem { Path = "IMG_2484.jpg", Name = "IMG_2484.jpg", OriginalText = "4032×3024 · 4.9 MB", ResultText = "1.2 MB", StatusText = "-76%" });
            _files.Add(new FileItem { Path = "banner-2400.jpg", Name = "banner-2400.jpg", OriginalText = "2400×1200 · 1.9 MB", ResultText = "468 KB", StatusText = "-76%" });
            // File names follow the current UI language so screenshots match the localized
            // interface.
            string h1 = Lang.IsChinese ? "产品图-01.png" : "product-shot-01.png";
            string h2 = Lang.IsChinese ? "微信截图_02.png" : "chat-capture_02.png";
            _files.Add(new FileItem { Path = h1, Name = h1, OriginalText = "3000×3000 · 6.2 MB", ResultText = "1.5 MB", StatusText = "-75%" });
            _files.Add(new FileItem { Path = h2, Name = h2, OriginalText = "1920×1080 · 1.1 MB", ResultText = "274 KB", StatusText = "-76%" });
            UpdateListHead();
            UpdateEmptyHint();
        }

        /// <summary>
        /// Scene 2 shows the square recipe; scene 3 shows a finished batch with a saved total; any
        /// other value shows the just-added state.
        /// </summary>
        internal void PrepareDemoShot(int scene)
        {
            FillDemoRows();
            if (scene == 2)
            {
                SelectRecipe(PresetKind.Square);
            }
            else if (scene == 3)
            {
                SelectRecipe(PresetKind.OnlineOrder);
                Progress.Value = 1;
                UpdateStatus(Lang.FormatText("Status_Done", _files.Count, Lang.FormatText("Status_Saved", FormatBytes(23900000L))));
            }
            else
            {
                SelectRecipe(PresetKind.OnlineOrder);
                UpdateStatus(Lang.FormatText("Main_Added", _files.Count));
            }
            // Forces a layout pass so a capture taken right after this call sees the updated
            // controls.
            UpdateLayout();
        }

        /// <summary>
        /// Does not set _syncing, so changing SelectedIndex runs the list's selection handlers
        /// exactly as a user click would; a recipe missing from the list leaves the selection
        /// alone.
        /// </summary>
        private void SelectRecipe(PresetKind recipe)
        {
            for (int i = 0; i < RecipeList.Items.Count; i++)
            {
                var it = RecipeList.Items[i] as RecipeItem;
                if (it != null && it.Kind == recipe)
                {
                    RecipeList.SelectedIndex = i;
                    return;
                }
            }
        }

        private PresetKind CurrentRecipe
        {
            get
            {
                var item = RecipeList.SelectedItem as RecipeItem;
                // With nothing selected, OnlineOrder is assumed, so callers always get a concrete
                // preset.
                return item == null ? PresetKind.OnlineOrder : item.Kind;
            }
        }

        // ------------------------------------------------------------------
        // 配方：选中即预设（可退回）；参数看得见、改得动
        // ------------------------------------------------------------------
        private void OnRecipeChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores the selection changes made by BuildRecipes and SelectRecipe-free startup
            // code.
            if (_syncing) return;
            PresetKind r = CurrentRecipe;
            // A fresh options object per switch, so earlier edits to controls are discarded in
            // favor of the preset.
            ExportOptions spec = ImagePresets.CreatePresetOptions(r);
            // Each Select call below would otherwise fire its own handler and save a half-applied
            // mix of old and new values.
            _syncing = true;
            try
            {
                SelectTarget(spec.TargetBytes);
                // The combo holds one long-edge value, so a preset limited to 1080 × 1920 shows as
                // 1920.
                SelectEdge(Math.Max(spec.MaxWidth, spec.MaxHeight)); // 长边在左下拉里
                SelectCrop(spec.CropAspect);
                SelectCorner(spec.CornerPercent);
                // Icon presets are shown as PNG whatever their Format field says.
                SelectFormat(spec.HasIconSizes() ? OutputFormat.Png : spec.Format);
                // A preset quality of 0 leaves the slider where the user had it.
                if (spec.Quality > 0)
                {
                    QualitySlider.Value = spec.Quality;
                    QualityText.Text = spec.Quality.ToString(CultureInfo.InvariantCulture);
                }
            }
            finally
            {
                _syncing = false;
            }
            // The recipe is saved first, then availability is recomputed for it, then
            // PersistParams saves the control values the preset just set.
            _config.LastRecipe = r;
            ConfigStorage.Save(_config);
            SyncParamAvailability();
            PersistParams();
        }

        /// <summary>
        /// IconFile is the only recipe that locks parameters, and only the corner combo stays
        /// editable for it; everything is locked while a batch runs.
        /// </summary>
        private void SyncParamAvailability()
        {
            bool fixedRecipe = CurrentRecipe == PresetKind.IconFile;
            // True whenever a non-fixed recipe has a corner radius, regardless of the chosen
            // format.
            bool cornerOnPng = !fixedRecipe && SelectedCorner > 0;
            TargetCombo.IsEnabled = !_running && !fixedRecipe;
            // Quality does not apply to PNG output, so the slider is disabled for it.
            QualitySlider.IsEnabled = !_running && !fixedRecipe && !(SelectedFormat == OutputFormat.Png);
            EdgeCombo.IsEnabled = !_running && !fixedRecipe;
            CropCombo.IsEnabled = !_running && !fixedRecipe;
            CornerCombo.IsEnabled = !_running;
            FormatCombo.IsEnabled = !_running && !fixedRecipe;
            SuffixBox.IsEnabled = !_running && !fixedRecipe;
            // The corner note is checked first, so with a target, a corner and PNG all set, only
            // the corner message shows.
            if (!fixedRecipe && SelectedTarget > 0 && cornerOnPng)
            {
                ParamNote.Text = Lang.Get("Note_CornerNoTarget");
                ParamNote.Visibility = Visibility.Visible;
            }
            else if (!fixedRecipe && SelectedTarget > 0 && SelectedFormat == OutputFormat.Png)
            {
                ParamNote.Text = Lang.Get("Note_TargetPng");
                ParamNote.Visibility = Visibility.Visible;
            }
            else
            {
                ParamNote.Visibility = Visibility.Collapsed;
            }
        }

        // ------------------------------------------------------------------
        // 自定义参数：下拉 / 滑块 / 复选 → 立即持久化（与窗口之间唯一的读写口径）
        // ------------------------------------------------------------------
        private void OnTargetChanged(object sender, SelectionChangedEventArgs e)
        {
            // Target, corner and format changes also affect enabled states and notes, so they
            // resync; edge and crop changes only persist.
            if (_syncing) return;
            PersistParams();
            SyncParamAvailability();
        }

        private void OnEdgeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_syncing) return;
            PersistParams();
        }

        private void OnCropChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_syncing) return;
            PersistParams();
        }

        private void OnCornerChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_syncing) return;
            PersistParams();
            SyncParamAvailability();
        }

        private void OnFormatChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_syncing) return;
            PersistParams();
            SyncParamAvailability();
        }

        private void OnQualityChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while InitializeComponent is still assigning named fields,
            // before QualityText exists.
            if (QualityText == null) return;
            // The label follows the slider even during programmatic changes; only the saving is
            // skipped under _syncing.
            QualityText.Text = ((int)e.NewValue).ToString(CultureInfo.InvariantCulture);
            if (_syncing) return;
            PersistParams();
        }

        private void OnSuffixChanged(object sender, TextChangedEventArgs e)
        {
            // Same early-event guard as the slider: TextChanged can arrive before SuffixBox is
            // assigned.
            if (_syncing || SuffixBox == null) return;
            PersistParams();
        }

        /// <summary>
        /// Writes all seven control-backed fields together and saves once, so config never holds a
        /// mix of old and new values; the suffix is stored raw and only normalized when a batch
        /// starts.
        /// </summary>
        private void PersistParams()
        {
            _config.TargetBytes = SelectedTarget;
            _config.MaxEdge = SelectedEdge;
            _config.CropAspect = SelectedCrop;
            _config.CornerPercent = SelectedCorner;
            _config.Format = SelectedFormat;
            _config.Quality = (int)QualitySlider.Value;
            _config.Suffix = SuffixBox.Text ?? string.Empty;
            ConfigStorage.Save(_config);
        }

        /// <summary>
        /// A null or foreign selection reads as 0, i.e. no target.
        /// </summary>
        private long SelectedTarget
        {
            get { var t = TargetCombo.SelectedItem as TargetOption; return t == null ? 0 : t.Bytes; }
        }

        private int SelectedEdge
        {
            get { var e = EdgeCombo.SelectedItem as EdgeOption; return e == null ? 0 : e.Edge; }
        }

        private double SelectedCrop
        {
            get { var c = CropCombo.SelectedItem as CropOption; return c == null ? 0 : c.Aspect; }
        }

        private int SelectedCorner
        {
            get { var c = CornerCombo.SelectedItem as CornerOption; return c == null ? 0 : c.Percent; }
        }

        private OutputFormat SelectedFormat
        {
            // With no selection, Original is reported, matching the combo's first item.
            get { var f = FormatCombo.SelectedItem as FormatOption; return f == null ? OutputFormat.Original : f.Format; }
        }

        // ------------------------------------------------------------------
        // 输出位置
        // ------------------------------------------------------------------
        private void OnOutputModeChanged(object sender, RoutedEventArgs e)
        {
            // Checked events fire during InitializeComponent, when the fields and config may not
            // be ready yet.
            if (_syncing || _config == null || RbSub == null || RbSource == null || RbCustom == null) return;
            _config.IntoSubfolder = RbSub.IsChecked == true;
            // OutputDir is cleared whenever custom mode is left, while _customDir keeps the path
            // for the rest of the session; after a restart the path comes back only if custom mode
            // was the last choice.
            _config.OutputDir = RbCustom.IsChecked == true ? _customDir : null;
            ConfigStorage.Save(_config);
        }

        /// <summary>
        /// Choosing a folder switches to custom mode and saves immediately; cancelling the dialog
        /// changes nothing.
        /// </summary>
        private void OnBrowseOutput(object sender, RoutedEventArgs e)
        {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.Description = Lang.Get("Main_Output");
                dlg.SelectedPath = string.IsNullOrEmpty(_customDir) ? string.Empty : _customDir;
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                _customDir = dlg.SelectedPath;
                _config.OutputDir = _customDir;
                _config.IntoSubfolder = false;
                ConfigStorage.Save(_config);
                OutputBox.Text = _customDir;
                // The handler would run on this check and save again, so it is suppressed; the
                // config was already saved above.
                _syncing = true;
                RbCustom.IsChecked = true;
                _syncing = false;
            }
        }

        // ------------------------------------------------------------------
        // 文件清单：选择 / 拖放 / 粘贴
        // ------------------------------------------------------------------
        private void OnAddFiles(object sender, RoutedEventArgs e)
        {
            // The "All files" choice lets anything through, but AddPathsAsync counts unsupported
            // files as skipped.
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Multiselect = true,
                Filter = "Images|*.jpg;*.jpeg;*.jpe;*.png;*.bmp;*.gif;*.tif;*.tiff|All files|*.*"
            };
            if (dlg.ShowDialog(this) == true)
            {
                AddPathsAsync(dlg.FileNames);
            }
        }

        private void OnAddFolder(object sender, RoutedEventArgs e)
        {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The folder goes through the same FileScanner expansion as dropped folders.
                    AddPathsAsync(new[] { dlg.SelectedPath });
                }
            }
        }

        /// <summary>列表没必要整屏轮子：滚到列表里会连带把外面的参数也翻走，体验极差。</summary>
        private void OnPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            WheelRouter.OnPreviewMouseWheel(sender, e);
        }

        private void OnPaste(object sender, RoutedEventArgs e)
        {
            // Blocked while a batch or a scan is running, matching the remove and clear buttons.
            if (_running || _loading) return;
            // Copied files win over bitmap data when the clipboard holds both.
            List<string> files = TryGetClipboardFiles();
            if (files != null && files.Count > 0)
            {
                AddPathsAsync(files);
                return;
            }
            // Falls back to clipboard bitmap data saved as a temporary PNG file.
            string saved = TrySaveClipboardImage();
            if (saved == null)
            {
                UpdateStatus(Lang.Get("Err_NoClipboard"));
                return;
            }
            AddPathsAsync(new[] { saved });
        }

        /// <summary>
        /// Returns null both when there is no file list and when clipboard access throws; the
        /// exception is logged and the caller treats both the same.
        /// </summary>
        private static List<string> TryGetClipboardFiles()
        {
            try
            {
                if (!Clipboard.ContainsFileDropList()) return null;
                var list = new List<string>();
                foreach (string p in Clipboard.GetFileDropList()) list.Add(p);
                return list;
            }
            catch (Exception ex)
            {
                ErrorLog.Write("", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the path of a new PNG in the paste temp folder, or null when there is no image
        /// or saving fails.
        /// </summary>
        private string TrySaveClipboardImage()
        {
            try
            {
                if (!Clipboard.ContainsImage()) return null;
                BitmapSource bmp = Clipboard.GetImage();
                if (bmp == null) return null;
                string root = Path.Combine(Path.GetTempPath(), "welviza-imagetrim-paste");
                Directory.CreateDirectory(root);
                // Local time down to milliseconds, so two pastes within the same second get
                // different files.
                string name = "paste-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + ".png";
                string path = Path.Combine(root, name);
                var enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bmp));
                // The using block closes the stream, so the file is complete before AddPathsAsync
                // reads it.
                using (FileStream fs = File.Create(path)) enc.Save(fs);
                return path;
            }
            catch (Exception ex)
            {
                ErrorLog.Write("", ex);
                return null;
            }
        }

        /// <summary>
        /// Deletes pasted PNGs whose last write is more than a day old, then removes the folder if
        /// no files remain.
        /// </summary>
        private static void CleanPastedTemp()
        {
            try
            {
                string root = Path.Combine(Path.GetTempPath(), "welviza-imagetrim-paste");
                if (!Directory.Exists(root)) return;
                DateTime cutoff = DateTime.Now.AddDays(-1);
                foreach (string f in Directory.GetFiles(root, "*.png"))
                {
                    try
                    {
                        // A per-file try lets one locked file be skipped without stopping the
                        // rest.
                        if (File.GetLastWriteTime(f) < cutoff) File.Delete(f);
                    }
                    catch { /* 清理失败忽略 */ }
                }
                // Only files are counted; Directory.Delete with false fails if any entry remains,
                // and that failure ends in the outer catch.
                if (Directory.GetFiles(root).Length == 0) Directory.Delete(root, false);
            }
            catch { /* 忽略 */ }
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Only file drops are accepted, as copies; other data shows the no-drop cursor.
            bool has = e.Data.GetDataPresent(DataFormats.FileDrop);
            e.Effects = has ? DragDropEffects.Copy : DragDropEffects.None;
            // 悬停高亮：边框换成强调色
            DropZone.BorderBrush = has ? (Brush)FindResource("AccentBrush") : _dropIdleBrush;
            // Marked handled so the drag effect set here is the one WPF uses.
            e.Handled = true;
        }

        // 悬停高亮是视觉细节：文件真被拖进来时 DragEnter 与 DragOver 都会到，只走 DragOver 一条路
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            OnDragOver(sender, e);
        }

        /// <summary>
        /// Restores the brush captured at construction.
        /// </summary>
        private void OnDragLeave(object sender, DragEventArgs e)
        {
            DropZone.BorderBrush = _dropIdleBrush;
        }

        /// <summary>拖入：Drop 事件直接挂在主窗口上，沿冒泡一路兜到窗口。</summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            // The highlight is cleared first, so it also goes away when the drop carries nothing
            // usable.
            DropZone.BorderBrush = _dropIdleBrush;
            e.Handled = true;
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
            var paths = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (paths == null || paths.Length == 0) return;
            ErrorLog.Write("拖放 " + paths.Length + " 项：" + string.Join(" | ", paths));
            AddPathsAsync(paths);
        }

        /// <summary>读取/添加是异步的：目录一大，同步读会把界面卡死。</summary>
        private async void AddPathsAsync(IEnumerable<string> paths)
        {
            if (_loading)
            {
                UpdateStatus(Lang.Get("Status_Loading"));
                return;
            }
            // Materialized on the UI thread before the background task, so the caller's sequence
            // is enumerated only once.
            var input = new List<string>(paths);
            if (input.Count == 0) return;

            _loading = true;
            UpdateStatus(Lang.Get("Status_Loading"));
            // The drop zone is disabled during the scan, and UpdateListHead sees _loading and
            // disables remove and clear.
            DropZone.IsEnabled = false;
            UpdateListHead();

            List<FileItem> found = null;
            int skipped = 0;
            // Filled by FileScanner.ExpandPaths; only its count is used, for the log and the
            // no-images message.
            var unreadable = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                await Task.Run(delegate
                {
                    // Case-insensitive duplicate check against the rows already listed and against
                    // earlier files in this same scan, because every accepted path is added to the
                    // set.
                    var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (FileItem fi in _files) existing.Add(fi.Path);
                    var added = new List<FileItem>();
                    int skip = 0;
                    foreach (string file in FileScanner.ExpandPaths(input, unreadable))
                    {
                        // Unsupported files count as skipped; duplicates are dropped without being
                        // counted.
                        if (!ImageProcessor.IsSupportedImage(file)) { skip++; continue; }
                        // The path enters the set before its header is read, so a file that fails
                        // to read is counted once even if it appears twice.
                        if (!existing.Add(file)) continue;
                        int w, h;
                        long bytes;
                        if (!ImageProcessor.TryReadImageInfo(file, out w, out h, out bytes)) { skip++; continue; }
                        // GIFs get a status saying only the first frame is used; everything else
                        // shows as queued.
                        string kind = string.Equals(Path.GetExtension(file), ".gif", StringComparison.OrdinalIgnoreCase)
                            ? Lang.Get("Status_GifFirstFrame")
                            : Lang.Get("Status_Queued");
                        added.Add(new FileItem
                        {
                            Path = file,
                            Name = Path.GetFileName(file),
                            OriginalText = w + "×" + h + " · " + FormatBytes(bytes),
                            ResultText = "—",
                            StatusText = kind,
                        });
                    }
                    // Results leave the task through captured locals and are applied after the
                    // await, back on the UI thread.
                    found = added;
                    skipped = skip;
                });
            }
            catch (Exception ex)
            {
                // On failure found stays null, so nothing is added and the no-images message
                // follows.
                ErrorLog.Write("", ex);
            }
            finally
            {
                // Reset in finally so a failed scan cannot leave the window stuck in the loading
                // state.
                _loading = false;
                DropZone.IsEnabled = true;
            }

            if (found != null)
            {
                // The bound collection is changed only here, on the UI thread.
                foreach (FileItem item in found) _files.Add(item);
            }
            UpdateListHead();
            UpdateEmptyHint();
            int addedCount = found == null ? 0 : found.Count;
            // 进文件才记一次：只写文件个数，不含任何路径
            ErrorLog.Write("读取完成：加入 " + addedCount + "，跳过文件 " + skipped + "，读不了目录 " + unreadable.Count);
            // Example: 10 files dropped, 3 of them unsupported, gives the "added 7, skipped 3"
            // message; with 0 added, the message mentions unreadable entries only when there were
            // any.
            if (addedCount == 0)
            {
                UpdateStatus(unreadable.Count > 0
                    ? Lang.FormatText("Main_NoImagesUnreadable", unreadable.Count)
                    : Lang.Get("Main_NoImages"));
            }
            else if (skipped > 0)
            {
                UpdateStatus(Lang.FormatText("Main_AddedSome", addedCount, skipped));
            }
            else
            {
                UpdateStatus(Lang.FormatText("Main_Added", addedCount));
            }
        }

        private void OnRemoveSelected(object sender, RoutedEventArgs e)
        {
            if (_running || _loading) return;
            // Copied out first, because removing rows changes SelectedItems while it would be
            // enumerated.
            var selected = new List<FileItem>();
            foreach (object it in FileList.SelectedItems)
            {
                var item = it as FileItem;
                if (item != null) selected.Add(item);
            }
            if (selected.Count == 0)
            {
                UpdateStatus(Lang.Get("Main_NoSelection"));
                return;
            }
            foreach (FileItem item in selected) _files.Remove(item);
            UpdateListHead();
            UpdateEmptyHint();
        }

        private void OnClear(object sender, RoutedEventArgs e)
        {
            if (_running || _loading) return;
            _files.Clear();
            UpdateListHead();
            UpdateEmptyHint();
            UpdateStatus(Lang.Get("Status_Ready"));
        }

        private void UpdateListHead()
        {
            ListHead.Text = Lang.FormatText("Main_ListHead", _files.Count);
            // Remove and clear need an idle window and at least one row.
            bool ok = !_running && !_loading && _files.Count > 0;
            RemoveButton.IsEnabled = ok;
            ClearButton.IsEnabled = ok;
        }

        private void UpdateEmptyHint()
        {
            EmptyHint.Visibility = _files.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>双击条目：在资源管理器选中（优先定位到处理后的成品）。</summary>
        private void OnListDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var item = FileList.SelectedItem as FileItem;
            if (item == null) return;
            // Opens the processed file when it exists on disk, otherwise the source file.
            string target = !string.IsNullOrEmpty(item.DestPath) && File.Exists(item.DestPath) ? item.DestPath : item.Path;
            try
            {
                // explorer.exe with /select, opens the containing folder with the file
                // highlighted; the path is quoted so spaces survive.
                Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + target + "\"") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ErrorLog.Write("", ex);
            }
        }

        // ------------------------------------------------------------------
        // 批处理引擎 + 开始 / 取消
        // ------------------------------------------------------------------
        private void OnStart(object sender, RoutedEventArgs e)
        {
            // While a batch runs, the same button requests cancellation, which takes effect
            // between files.
            if (_running)
            {
                if (_cancel != null) _cancel.Cancel();
                return;
            }
            if (_loading)
            {
                UpdateStatus(Lang.Get("Status_Loading"));
                return;
            }
            if (_files.Count == 0)
            {
                UpdateStatus(Lang.Get("Err_NoFiles"));
                return;
            }
            // Without a usable license, a batch of exactly one file is still allowed.
            if (!_state.IsUsable && _files.Count > 1)
            {
                MessageBox.Show(this, Lang.Get("Main_ProOnly"), Lang.Get("App_Name"),
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Custom mode with no folder chosen yet cannot build output paths.
            if (RbCustom.IsChecked == true && string.IsNullOrEmpty(_customDir))
            {
                UpdateStatus(Lang.Get("Err_NoOutput"));
                return;
            }
            StartProcessing();
        }

        /// <summary>
        /// Every control value is read here on the UI thread before Task.Run, because the worker
        /// must not touch controls.
        /// </summary>
        private async void StartProcessing()
        {
            // _running must be true before SetBusy, since SetBusy ends with SyncParamAvailability,
            // which reads it.
            _running = true;
            _cancel = new CancellationTokenSource();
            StartButton.Content = Lang.Get("Action_Cancel");
            SetBusy(true);

            PresetKind recipe = CurrentRecipe;
            ExportOptions baseSpec = ImagePresets.CreatePresetOptions(recipe);
            // Icon presets keep their own sizes and format; only the corner radius is taken from
            // the controls.
            if (!baseSpec.HasIconSizes())
            {
                // Example: Small corners (8) with a 200 KB target run with TargetBytes 0, so no
                // size target applies.
                baseSpec.TargetBytes = SelectedCorner > 0 ? 0 : SelectedTarget; // 圆角与目标体积互斥
                baseSpec.MaxWidth = SelectedEdge;
                // The same value on both axes bounds the longer side, whatever the orientation.
                baseSpec.MaxHeight = SelectedEdge;
                baseSpec.Quality = (int)QualitySlider.Value;
                baseSpec.Format = SelectedFormat;
                baseSpec.CropAspect = SelectedCrop;
                baseSpec.CornerPercent = SelectedCorner;
            }
            else
            {
                baseSpec.CornerPercent = SelectedCorner; // 圆角不属于任何预设，随时可叠
            }
            // These three strings are the only modes BuildDestPath distinguishes.
            string mode = RbCustom.IsChecked == true ? "custom" : (RbSub.IsChecked == true ? "sub" : "source");
            string customDir = _customDir;
            // Normalized once per batch, so every file gets the same suffix.
            string suffix = NormalizeSuffix(SuffixBox.Text);
            int total = _files.Count;
            Progress.Maximum = total;
            Progress.Value = 0;
            // 处理中用清单快照，不受清单改动影响
            var snapshot = new List<FileItem>(_files);
            int done = 0;
            long saved = 0;
            int failed = 0;
            bool canceled = false;

            try
            {
                // The token passed to Task.Run only stops the task if it is cancelled before it
                // starts; once running, the loop checks the flag before each file, and the current
                // file always finishes.
                await Task.Run(delegate
                {
                    for (int i = 0; i < snapshot.Count; i++)
                    {
                        if (_cancel.IsCancellationRequested) break; // 取消按条粒度生效
                        FileItem item = snapshot[i];
                        int seq = i + 1;
                        // Dispatcher.Invoke blocks until applied, so the working status shows
                        // before the file is processed.
                        OnUi(delegate
                        {
                            item.StatusText = Lang.Get("Status_Working");
                            UpdateStatus(Lang.FormatText("Status_Running", seq, total));
                        });
                        // File.Exists is checked per item at this point, so outputs written
                        // earlier in the same batch already count as taken names.
                        string dest = BuildDestPath(item.Path, baseSpec, mode, customDir, suffix);
                        ProcessResult r = ImageProcessor.ProcessImage(item.Path, dest, baseSpec);
                        if (r.Success)
                        {
                            string resultText = FormatBytes(r.OutputBytes);
                            // When the processor kept the original, the row says skipped instead
                            // of showing a size change.
                            string statusText = r.KeptOriginal ? Lang.Get("Status_Skipped") : Delta(r.SourceBytes, r.OutputBytes);
                            string destPath = r.OutputPath;
                            OnUi(delegate
                            {
                                item.ResultText = resultText;
                                item.StatusText = statusText;
                                item.DestPath = destPath;
                            });
                            // Only reductions add to the saved total; an output larger than its
                            // source adds 0.
                            saved += Math.Max(0, r.SourceBytes - r.OutputBytes);
                            _lastOutputDir = Path.GetDirectoryName(dest);
                        }
                        else
                        {
                            failed++;
                            // The error key is localized when present, otherwise a generic failure
                            // text is used; the detail only goes to the log.
                            OnUi(delegate { item.StatusText = Lang.Get(r.ErrorKey ?? "Err_Failed"); });
                            ErrorLog.Write("处理失败：" + item.Path + " " + r.ErrorDetail, null);
                        }
                        done++;
                        OnUi(delegate { Progress.Value = done; });
                    }
                }, _cancel.Token);
            }
            catch (OperationCanceledException)
            {
                canceled = true;
            }
            catch (Exception ex)
            {
                ErrorLog.Write("", ex);
                UpdateStatus(Lang.Get("Err_Failed"));
            }
            finally
            {
                // Cancelling through the flag ends the loop without an exception, so the flag is
                // checked again here.
                canceled = canceled || (_cancel != null && _cancel.IsCancellationRequested);
                _running = false;
                _cancel = null;
                SetBusy(false);
                StartButton.Content = Lang.Get("Action_Start");
                // Canceled shows done/total; a clean run shows the bytes saved (or a plain count
                // if none were saved); partial failure appends the failed count; with nothing done
                // and no cancel, the current status stays, e.g. the error text set above.
                if (canceled)
                    UpdateStatus(Lang.FormatText("Status_Canceled", done, total));
                else if (failed == 0 && done > 0)
                    UpdateStatus(saved > 0 ? Lang.FormatText("Status_Done", done, Lang.FormatText("Status_Saved", FormatBytes(saved))) : Lang.FormatText("Status_DonePlain", done));
                else if (done > 0)
                    UpdateStatus(Lang.FormatText("Status_DonePlain", done) + " · " + Lang.Get("Status_Failed") + " " + failed);
                UpdateListHead();
            }
        }

        /// <summary>工作线程回到 UI 线程。</summary>
        private void OnUi(Action action)
        {
            // On a worker thread Invoke runs synchronously, so row updates keep their order
            // relative to the loop.
            if (Dispatcher.CheckAccess()) action();
            else Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Relies on _running already having its new value, because the final SyncParamAvailability
        /// derives the parameter control states from it.
        /// </summary>
        private void SetBusy(bool busy)
        {
            FileList.IsEnabled = !busy;
            RecipeList.IsEnabled = !busy;
            DropZone.IsEnabled = !busy;
            SettingsButton.IsEnabled = !busy;
            OpenOutputButton.IsEnabled = !busy;
            RemoveButton.IsEnabled = !busy && _files.Count > 0;
            ClearButton.IsEnabled = !busy && _files.Count > 0;
            SyncParamAvailability();
        }

        // ------------------------------------------------------------------
        // 纯逻辑
        // ------------------------------------------------------------------
        private static string NormalizeSuffix(string raw)
        {
            // Example: " small v2 " is trimmed, loses the space to become "smallv2", and gets a
            // leading dash: "-smallv2". "_web" is kept as is, and input made only of invalid
            // characters gives an empty suffix.
            if (string.IsNullOrWhiteSpace(raw)) return string.Empty;
            string s = raw.Trim();
            foreach (char c in Path.GetInvalidFileNameChars()) s = s.Replace(c.ToString(), string.Empty);
            s = s.Replace(" ", string.Empty);
            if (s.Length == 0) return string.Empty;
            if (s[0] != '-' && s[0] != '_') s = "-" + s;
            return s;
        }

        /// <summary>输出路径：不覆盖源文件，同名时追加序号。</summary>
        private static string BuildDestPath(string source, ExportOptions spec, string mode, string customDir, string suffix)
        {
            string dir;
            // Custom mode with an empty directory falls through to the source folder.
            if (mode == "custom" && !string.IsNullOrEmpty(customDir))
            {
                dir = customDir;
            }
            else if (mode == "sub")
            {
                // The subfolder sits next to each source file, so files from different folders go
                // to different subfolders.
                dir = Path.Combine(Path.GetDirectoryName(source) ?? string.Empty, "_imagetrim");
            }
            else
            {
                dir = Path.GetDirectoryName(source) ?? string.Empty;
            }
            string name = Path.GetFileNameWithoutExtension(source);
            string ext = ImageProcessor.ResolveOutputExtension(spec, source);
            // Icon presets ignore the suffix.
            string tag = spec.HasIconSizes() ? string.Empty : (suffix ?? string.Empty);
            string dest = Path.Combine(dir, name + tag + ext);
            // With no suffix and an unchanged extension, the output name would equal the source;
            // example: photo.jpg in source mode becomes photo-imagetrim.jpg.
            if (string.Equals(dest, source, StringComparison.OrdinalIgnoreCase))
                dest = Path.Combine(dir, name + "-imagetrim" + ext);
            int n = 2;
            // Numbering uses name plus suffix: if photo-small.jpg exists, photo-small-2.jpg and
            // then -3 are tried; in the fallback case above, an existing photo-imagetrim.jpg leads
            // to photo-2.jpg.
            while (File.Exists(dest)) { dest = Path.Combine(dir, name + tag + "-" + n + ext); n++; }
            return dest;
        }

        private static string Delta(long from, long to)
        {
            // A zero or unknown source size has no meaningful percentage.
            if (from <= 0) return "—";
            // Example: 4,600,000 to 1,100,000 bytes is 1 − 0.239 = 0.761, which rounds to 76 and
            // shows "-76%"; 100 to 120 bytes gives −20 and shows "+20%".
            long pct = (long)Math.Round((1 - (double)to / from) * 100);
            if (pct > 0) return "-" + pct.ToString(CultureInfo.InvariantCulture) + "%";
            if (pct < 0) return "+" + (-pct).ToString(CultureInfo.InvariantCulture) + "%";
            return "0%";
        }

        // ------------------------------------------------------------------
        // 字符串/状态
        // ------------------------------------------------------------------
        private static string FormatBytes(long bytes)
        {
            // Binary thresholds: 1536 shows "1.5 KB", 1048576 shows "1.0 MB"; there is no larger
            // unit, so 5 GB shows "5120.0 MB".
            if (bytes < 1024) return bytes + " B";
            if (bytes < 1024L * 1024) return (bytes / 1024.0).ToString("0.0", CultureInfo.InvariantCulture) + " KB";
            return (bytes / (1024.0 * 1024.0)).ToString("0.0", CultureInfo.InvariantCulture) + " MB";
        }

        private void UpdateStatus(string text)
        {
            StatusText.Text = text;
        }

        // ------------------------------------------------------------------
        // 窗口级快捷键 + 设置/购买/删除
        // ------------------------------------------------------------------
        private void OnWindowKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // While a text box has focus, V and O are left to the box with any modifiers, so
            // Ctrl+V pastes text there instead of images.
            if (System.Windows.Input.Keyboard.FocusedElement is TextBox)
            {
                // 后缀框里给 Ctrl+V / Ctrl+O 让路给文字编辑（其余瞬移键如 Del 不会进文字框，保持原行为）
                if (e.Key == System.Windows.Input.Key.V || e.Key == System.Windows.Input.Key.O) return;
            }
            // The modifiers must equal Control exactly, so Ctrl+Shift+V is not treated as paste.
            if (e.Key == System.Windows.Input.Key.V
                && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                OnPaste(null, null);
                e.Handled = true;
                return;
            }
            if (e.Key == System.Windows.Input.Key.O
                && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                OnAddFiles(null, null);
                e.Handled = true;
                return;
            }
            // Delete only acts when focus is inside the file list and no batch is running.
            if (e.Key == System.Windows.Input.Key.Delete
                && FileList.IsKeyboardFocusWithin && !_running)
            {
                OnRemoveSelected(null, null);
                e.Handled = true;
            }
        }

        private void OnSettings(object sender, RoutedEventArgs e)
        {
            // Modal; the settings window receives the shared config and the current license state.
            var win = new SettingsWindow(_config, _state);
            win.Owner = this;
            win.ShowDialog();
            // On a language change, a new window is built with the same config and file list, and
            // it becomes Application.Current.MainWindow before this one closes.
            if (win.LanguageChanged)
            {
                // 语言切换：带着清单到新窗口，原窗口随即关闭
                var next = new MainWindow(_config, _files);
                Application.Current.MainWindow = next;
                next.Show();
                Close();
                return;
            }
            // Settings may have changed the license, so the badge is rebuilt and its message, if
            // any, is shown.
            RefreshLicense();
            UpdateStatus(_state.Message ?? Lang.Get("Status_Ready"));
        }

        private void OnBuy(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the purchase page through shell execute in the default browser; failures
                // are only logged.
                Process.Start(new ProcessStartInfo("https://tools.example/imagetrim") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ErrorLog.Write("", ex);
            }
        }

        /// <summary>打开输出目录：优先用上次处理的输出位置，否则按当前输出方式推算。</summary>
        private void OnOpenOutput(object sender, RoutedEventArgs e)
        {
            // The folder of the last output wins; otherwise it is derived from the first row and
            // the current output mode.
            string dir = _lastOutputDir;
            if (string.IsNullOrEmpty(dir))
            {
                FileItem first = _files.Count > 0 ? _files[0] : null;
                if (first != null)
                {
                    dir = RbCustom.IsChecked == true ? _customDir
                        : (RbSub.IsChecked == true ? Path.Combine(Path.GetDirectoryName(first.Path) ?? string.Empty, "_imagetrim")
                            : Path.GetDirectoryName(first.Path));
                }
            }
            // A folder that does not exist yet, such as a subfolder before any run, shows the
            // empty-folder text.
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                UpdateStatus(Lang.Get("Out_EmptyDir"));
                return;
            }
            try
            {
                Process.Start(new ProcessStartInfo("explorer.exe", "\"" + dir + "\"") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ErrorLog.Write("", ex);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Requests cancellation of a running batch; the worker stops before the next file, and
            // the config is saved one last time.
            if (_cancel != null) _cancel.Cancel();
            ConfigStorage.Save(_config);
            base.OnClosed(e);
        }
    }
}
