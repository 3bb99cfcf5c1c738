/*
 * Keeps interface text for six languages in per-language string tables and works out which
 * language is in use. The static constructor does three things: it reads the Windows UI culture
 * once through DetectSystem, fills every table through Build and Extras, and points _current at
 * the detected language, so lookups already work if Initialize is never called. Initialize later
 * applies a stored preference. Normalize turns that preference into Auto or one of the six codes,
 * Auto resolves back to the detected language, and the UI culture is switched to match. Get reads
 * the table that Table picks for _current, then falls back to English, then Chinese, then the key
 * itself, and FormatText applies string.Format to Get's result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ImageTrim.Localization
{
    /// <summary>
    /// Interface language. Follows the <b>Windows</b> display language by
    /// default, or the language the user picked.
    ///
    /// Texts live in a code table. There is no compile-time check that a
    /// key exists, so <see cref="Get"/> falls back to English and then
    /// Chinese rather than showing a blank.
    /// </summary>
    public static class Lang
    {
        /// <summary>
        /// The sentinel preference that means "use the detected Windows language". Normalize and
        /// Initialize compare against it, and it never becomes Current, because Initialize replaces
        /// it with the detected code.
        /// </summary>
        public const string Auto = "auto";
        /// <summary>
        /// Each language code below is exactly the string Map returns. As a result, _current always
        /// equals one of these constants and Table's comparisons always find it.
        /// </summary>
        public const string Chinese = "zh-CN";
        public const string English = "en-US";
        public const string Japanese = "ja-JP";
        public const string German = "de-DE";
        public const string French = "fr-FR";
        public const string Spanish = "es-ES";

        /// <summary>Picker entries as (code, caption). Captions stay in their own language so a reader can always find their way back.</summary>
        public static readonly string[][] Options = new[]
        {
            new[] { Auto, "Auto" },
            new[] { Chinese, "中文" },
            new[] { English, "English" },
            new[] { Japanese, "日本語" },
            new[] { German, "Deutsch" },
            new[] { French, "Français" },
            new[] { Spanish, "Español" },
        };

        /// <summary>
        /// The Chinese table, filled only by Add. It is also the last fallback in Get. All six
        /// tables compare keys ordinally, so keys are case-sensitive: Get("common_ok") misses
        /// "Common_OK" in every table and returns "common_ok" itself.
        /// </summary>
        private static readonly Dictionary<string, string> Zh = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// The English table, filled by Add together with Chinese. Get consults it second for any
        /// key the current table lacks, so it is the text most non-Chinese users see when a
        /// translation is absent.
        /// </summary>
        private static readonly Dictionary<string, string> En = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// The Japanese, German, French and Spanish tables are filled only by Ex in Extras. Keys
        /// never passed to Ex, such as App_Name, Format_Jpeg and Format_Png, are absent from these
        /// four tables and resolve to the English text through Get.
        /// </summary>
        private static readonly Dictionary<string, string> Ja = new Dictionary<string, string>(StringComparer.Ordinal);
        private static readonly Dictionary<string, string> De = new Dictionary<string, string>(StringComparer.Ordinal);
        private static readonly Dictionary<string, string> Fr = new Dictionary<string, string>(StringComparer.Ordinal);
        private static readonly Dictionary<string, string> Es = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// Runs once, on first use of any Lang member, after the static field initializers have
        /// created Options and the six empty dictionaries. The order matters: _system must be
        /// detected before it can be copied into _current, and Build must fill the tables before
        /// any Get can return translated text.
        /// </summary>
        static Lang()
        {
            // Until Initialize is called, the preference reads as Auto. That matches the language
            // chosen below, which is the detected system language.
            _preference = Auto;
            // _current holds a valid code while the tables are built, although neither
            // DetectSystem nor Build reads it.
            _current = English;
            // _system is readonly and assigned only here, so the detected language is fixed once
            // per process. A later change to the Windows display language is not re-read by this
            // class.
            _system = DetectSystem();
            // Build fills Zh and En and then calls Extras for the other four tables. No other
            // shown code writes to the dictionaries after this.
            Build();
            _current = _system;                 // Get() works before Initialize()
        }

        /// <summary>The language actually in use right now: one of the six codes, never Auto.</summary>
        public static string Current { get { return _current; } }

        /// <summary>What the user picked: Auto or one of the codes.</summary>
        public static string Preference { get { return _preference; } }

        /// <summary>
        /// True only when the resolved language is Chinese. Because _current always holds one of
        /// the exact code constants, the case-insensitive comparison behaves like an exact match.
        /// </summary>
        public static bool IsChinese
        {
            get { return string.Equals(_current, Chinese, StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// Auto or one of the six codes, always as returned by Normalize.
        /// </summary>
        private static string _preference;
        /// <summary>
        /// Always one of the six codes, never Auto. Table and IsChinese read it on every call, so
        /// changing it switches all later lookups at once.
        /// </summary>
        private static string _current;
        private static readonly string _system;

        /// <summary>
        /// The Windows display language only; anything that cannot be read
        /// becomes English.
        /// </summary>
        private static string DetectSystem()
        {
            // Any exception while reading the current UI culture is swallowed and treated like an
            // unreadable name, which ends in English below.
            try
            {
                // Name is a culture tag such as "ja-JP". The invariant culture has an empty name,
                // so it skips Map and falls through to English.
                string ui = CultureInfo.CurrentUICulture.Name;
                // Example: "zh-TW" maps to Chinese and "pt-BR" maps to English, because Map checks
                // only the language prefix.
                if (!string.IsNullOrEmpty(ui)) return Map(ui);
            }
            catch { }
            return English;
        }

        /// <summary>
        /// Applies a stored preference and should be called once the saved setting is known. It can
        /// be called again to switch language. The next Get or FormatText then uses the new table,
        /// but strings returned earlier keep their old text.
        /// </summary>
        public static void Initialize(string preference)
        {
            // Null, blank or unrecognised input becomes Auto, so a corrupt stored value reverts to
            // the system language rather than failing.
            _preference = Normalize(preference);
            // Auto resolves to the language detected at startup. Any other normalized value is
            // already one of the six codes. Example: "de-AT" normalizes to "de-DE", which then
            // becomes Current.
            _current = _preference == Auto ? _system : _preference;
            // Sets CurrentUICulture to the chosen code. If the culture cannot be created, the
            // exception is ignored and only _current changes. CurrentCulture, which FormatText
            // uses for formatting, is not touched here.
            try { CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo(_current); }
            catch { }
        }

        /// <summary>Collapse Windows' many regions to six translations; anything unknown becomes English.</summary>
        public static string Map(string name)
        {
            // Null becomes an empty string, and invariant lower-casing makes "ZH-cn" and "zh-CN"
            // equal. The checks are plain prefix tests, so any name starting with these two
            // letters maps to that language.
            string n = (name ?? string.Empty).ToLowerInvariant();
            // Chinese regional and script variants such as "zh-TW", "zh-HK" and "zh-Hans" all
            // collapse to zh-CN.
            if (n.StartsWith("zh")) return Chinese;
            if (n.StartsWith("ja")) return Japanese;
            if (n.StartsWith("de")) return German;
            if (n.StartsWith("fr")) return French;
            if (n.StartsWith("es")) return Spanish;
            // Everything else becomes English, including "en-GB", "pt-BR", the empty string and
            // null.
            return English;
        }

        /// <summary>A stored preference that is not one of the accepted values falls back to Auto.</summary>
        public static string Normalize(string preference)
        {
            // Null, empty or whitespace-only preferences mean Auto.
            if (string.IsNullOrWhiteSpace(preference)) return Auto;
            string p = preference.Trim();
            // Auto is matched case-insensitively after trimming, so " AUTO " is accepted as Auto.
            if (string.Equals(p, Auto, StringComparison.OrdinalIgnoreCase)) return Auto;
            // Unlike Map, an unlisted language yields Auto here rather than English. "pt-BR"
            // normalizes to Auto and so follows the system language, while Map("pt-BR") gives
            // English.
            string lower = p.ToLowerInvariant();
            if (!(lower.StartsWith("zh") || lower.StartsWith("ja") || lower.StartsWith("de")
                  || lower.StartsWith("fr") || lower.StartsWith("es") || lower.StartsWith("en")))
                return Auto;
            // Known prefixes go through Map, which collapses regional variants: "en-GB" gives
            // English, "fr-CA" gives French, and " de-AT " is trimmed and gives German. The en
            // prefix is listed above only so that English is not rejected as unknown.
            return Map(p);
        }

        /// <summary>
        /// Finds the caption in Options with a case-insensitive match, so "ja-jp" returns the
        /// Japanese caption. An unknown code is returned unchanged, and null comes back as null.
        /// These captions are fixed strings and do not go through Get.
        /// </summary>
        public static string DisplayName(string code)
        {
            foreach (var o in Options) if (string.Equals(o[0], code, StringComparison.OrdinalIgnoreCase)) return o[1];
            return code;
        }

        /// <summary>Localized string for <paramref name="key"/>. Missing keys fall back to English, then Chinese, then the key itself.</summary>
        public static string Get(string key)
        {
            // A null or empty key returns an empty string rather than the key.
            if (string.IsNullOrEmpty(key)) return string.Empty;
            string v;
            // First try the table for the current language. Table always returns one of the six
            // dictionaries, never null.
            if (Table().TryGetValue(key, out v)) return v;
            // Missing keys: prefer English and only then Chinese, so
            // something readable always appears instead of an empty label.
            if (En.TryGetValue(key, out v)) return v;
            // Chinese is reached only for keys found in neither the current table nor English. In
            // the shown tables every Add writes both, so this matters only for a key that exists
            // in Zh alone.
            if (Zh.TryGetValue(key, out v)) return v;
            // Returning the key makes a missing entry show up in the interface under its key name,
            // for example "Main_Unknown", instead of as a blank label.
            return key;
        }

        /// <summary>Formatted form of <see cref="Get(string)"/>; formats in the current culture so numbers are right per language.</summary>
        public static string FormatText(string key, params object[] args)
        {
            // The template comes from Get, so it already carries the full language fallback. A
            // missing key yields the key itself as the format string.
            string fmt = Get(key);
            // With no arguments the template is returned unformatted, braces included:
            // FormatText("Main_Added") returns "{0} added" in English. A null passed as the whole
            // params array also ends here.
            if (args == null || args.Length == 0) return fmt;
            // Example: in English, FormatText("Status_Running", 3, 10) yields "Working on 3 of
            // 10". A template that references an index beyond the arguments, or has stray braces,
            // throws FormatException, and the raw template is returned instead.
            try { return string.Format(CultureInfo.CurrentCulture, fmt, args); }
            catch { return fmt; }
        }

        /// <summary>
        /// Writes the Chinese and English text for one key through the indexer. A second Add with
        /// the same key overwrites the earlier text instead of throwing.
        /// </summary>
        private static void Add(string key, string zh, string en) { Zh[key] = zh; En[key] = en; }
        /// <summary>
        /// Writes the other four languages for one key, overwriting on duplicates like Add. A key
        /// used in Ex but never in Add would have no English or Chinese fallback.
        /// </summary>
        private static void Ex(string key, string ja, string de, string fr, string es)
        {
            Ja[key] = ja; De[key] = de; Fr[key] = fr; Es[key] = es;
        }

        /// <summary>
        /// Maps _current to its dictionary. Any value that matches none of the five listed codes,
        /// English included, gets the English table.
        /// </summary>
        private static Dictionary<string, string> Table()
        {
            if (string.Equals(_current, Chinese, StringComparison.OrdinalIgnoreCase)) return Zh;
            if (string.Equals(_current, Japanese, StringComparison.OrdinalIgnoreCase)) return Ja;
            if (string.Equals(_current, German, StringComparison.OrdinalIgnoreCase)) return De;
            if (string.Equals(_current, French, StringComparison.OrdinalIgnoreCase)) return Fr;
            if (string.Equals(_current, Spanish, StringComparison.OrdinalIgnoreCase)) return Es;
            return En;
        }

        /// <summary>
        /// Fills Zh and En in one pass, then Extras fills the other four tables. Keys are grouped
        /// by screen. Every translation of a template must keep the same placeholder indices as the
        /// English text, because callers pass one argument list whatever the language.
        /// </summary>
        private static void Build()
        {
            // ---- App / chrome ----
            Add("App_Name", "WELVIZA ImageTrim", "WELVIZA ImageTrim");
            // App_Name, just above, is the same in both languages and has no Ex entry, so every
            // language shows that text.
            Add("App_Tagline", "压缩、缩放、裁剪；图标和头像一步到位", "Compress, resize and crop. Icons and avatars in one step.");
            Add("Common_Cancel", "取消", "Cancel");
            Add("Common_Close", "关闭", "Close");
            Add("Common_OK", "确定", "OK");
            Add("Common_Browse", "浏览…", "Browse…");

            // ---- Main window: view 1, nothing loaded yet ----
            Add("Main_DropTitle", "把图片或文件夹拖到这里", "Drop images or a folder here");
            // Lists the accepted file types as plain text. It must be kept in step by hand with
            // Main_NoImages and with the versions in Extras.
            Add("Main_DropSub", "JPG、PNG、BMP、GIF、TIFF；子文件夹会一并读入；也能 Ctrl+V 粘贴截图", "JPG, PNG, BMP, GIF, TIFF. Subfolders included. Ctrl+V pastes a screenshot.");
            Add("Main_AddFiles", "选择图片", "Choose images");
            Add("Main_AddFolder", "选择文件夹", "Choose folder");
            Add("Main_Paste", "粘贴截图", "Paste screenshot");
            Add("Main_PasteHint", "把剪贴板里的图片加进来（Ctrl+V）", "Add the image on the clipboard (Ctrl+V)");
            Add("Main_Remove", "移除选中", "Remove selected");
            Add("Main_NoSelection", "先选中要移除的文件", "Select the files to remove first");
            // {0} is a count filled in through FormatText.
            Add("Main_Added", "已加入 {0} 张", "{0} added");
            // Two placeholders: {0} is the number added and {1} the number skipped, and every
            // translation keeps that meaning for each index.
            Add("Main_AddedSome", "已加入 {0} 张，跳过 {1} 个不支持的文件", "{0} added, {1} unsupported files skipped");
            Add("Main_NoImages", "这里没有找到支持的图片（JPG、PNG、BMP、GIF、TIFF）", "No supported images in there (JPG, PNG, BMP, GIF, TIFF)");
            // {0} counts folders that could not be read.
            Add("Main_NoImagesUnreadable", "没找到支持的图片，另有 {0} 个文件夹读不了（权限不足或路径过长）", "No supported images. {0} folder(s) could not be read (permissions or path too long)");
            Add("Main_Clear", "清空", "Clear");
            // {0} is the number of files in the list.
            Add("Main_ListHead", "{0} 张", "{0} files");
            Add("Col_Name", "文件", "File");
            Add("Col_Original", "原始", "Original");
            Add("Col_Result", "处理后", "Result");
            Add("Col_Status", "状态", "Status");

            // ---- Main window: view 2, list + settings ----
            Add("Main_RecipeHead", "快捷方案", "Recipes");
            Add("Main_RecipeHint", "选一个，参数已经填好", "Pick one — the settings are already set");
            Add("Main_ParamHead", "参数", "Parameters");
            Add("Main_Target", "目标体积", "Target size");
            // Target_None, Edge_None, Crop_None and Corner_None each label the no-change choice of
            // the matching setting.
            Add("Target_None", "不限制", "No limit");
            Add("Main_Quality", "质量上限", "Quality cap");
            Add("Main_MaxEdge", "长边上限", "Long edge");
            Add("Edge_None", "不缩放", "No resize");
            Add("Main_Format", "输出格式", "Output format");
            Add("Format_Keep", "跟随原图", "Same as source");
            // Format_Jpeg and Format_Png are the same in both languages and have no Ex entry.
            // Japanese, German, French and Spanish therefore show these English strings through
            // Get's fallback.
            Add("Format_Jpeg", "JPEG", "JPEG");
            Add("Format_Png", "PNG", "PNG");
            Add("Main_Crop", "裁剪比例", "Crop");
            Add("Crop_None", "不裁剪", "No crop");
            Add("Main_Corner", "圆角", "Corners");
            Add("Corner_None", "直角", "Square");
            Add("Corner_Small", "小圆角", "Slightly rounded");
            Add("Corner_Medium", "中圆角", "Rounded");
            Add("Corner_Large", "大圆角", "Very rounded");
            Add("Corner_Circle", "正圆", "Circle");
            // Only shows an example of the suffix. This text does not build any file name.
            Add("Main_SuffixHint", "例如 web → 文件名-web.jpg；留空则不加后缀", "e.g. web → name-web.jpg. Leave empty for no suffix.");
            Add("Note_TargetPng", "目标体积只有 JPEG 能做到，这批会输出为 JPEG。", "Only JPEG can hit a target size, so these will be written as JPEG.");
            Add("Note_CornerNoTarget", "圆角要保留四角透明，输出 PNG，所以这次不按目标体积压。", "Rounded corners need a PNG to stay transparent, so the target size is skipped.");
            Add("Main_Output", "输出位置", "Output");
            Add("Out_SourceFolder", "源文件旁边", "Next to the source");
            // The folder name _imagetrim appears literally in every translation, so renaming the
            // folder also means editing the caption in each language.
            Add("Out_Subfolder", "源文件下的 _imagetrim 文件夹", "In a _imagetrim folder beside the source");
            Add("Out_Custom", "指定文件夹", "A folder I choose");
            Add("Out_Suffix", "文件名后缀", "File name suffix");
            Add("Out_EmptyDir", "还没有选择输出文件夹", "No output folder chosen yet");
            Add("Action_Start", "开始处理", "Start");
            Add("Action_Cancel", "停止", "Stop");
            Add("Action_OpenOutput", "打开输出文件夹", "Open output folder");

            // ---- Progress / results ----
            Add("Status_Ready", "选好方案，把图拖进来就行", "Pick a recipe, then drop your images in");
            // {0} is the current position and {1} the total.
            Add("Status_Running", "正在处理 {0} / {1}", "Working on {0} of {1}");
            // {0} is a file count and {1} a second value inserted as given. Each translation keeps
            // {1} as the last part.
            Add("Status_Done", "完成：{0} 张，{1}", "Done — {0} files, {1}");
            Add("Status_DonePlain", "完成：{0} 张", "Done — {0} files");
            // {0} is inserted as given, with no formatting of its own in any language.
            Add("Status_Saved", "省了 {0}", "saved {0}");
            Add("Status_Skipped", "已保留原图", "Kept original");
            Add("Status_Failed", "失败", "Failed");
            Add("Status_Queued", "排队中", "Queued");
            Add("Status_Working", "处理中", "Working");
            Add("Status_GifFirstFrame", "GIF 只取首帧", "GIF: first frame only");
            Add("Status_Loading", "正在读取文件…", "Reading files…");
            // {0} is the number finished and {1} the total, the same order as Status_Running.
            Add("Status_Canceled", "已停止：完成 {0} / {1}", "Stopped — {0} of {1} done");

            // ---- Header strip ----
            Add("Main_Trial", "试用 · 剩 {0} 天", "Trial · {0} days left");
            Add("Main_Pro", "已激活", "Activated");
            Add("Main_Free", "免费版", "Free");
            Add("Main_BadgeHintPro", "批量处理已解锁。单张压缩、缩放、裁剪、圆角和图标一直免费。", "Batch is unlocked. Single-file compress, resize, crop, corners and icons stay free.");
            Add("Main_BadgeHintFree", "单张压缩、缩放、裁剪、圆角头像和图标都免费；只有批量处理需要激活。", "Single-file compress, resize, crop, rounded avatars and icons are free. Only batch needs a license.");
            Add("Main_VersionHint", "当前版本", "Current version");
            Add("Main_TrialEnded", "试用已结束 · 单张仍可用", "Trial ended · single files still work");
            Add("Main_Buy", "购买", "Buy");
            Add("Main_Activate", "激活", "Activate");
            Add("Main_Settings", "设置", "Settings");
            Add("Main_ProOnly", "批量处理需要激活；单张的压缩、缩放、裁剪、圆角和图标始终可用。", "Batch needs a license. Single-file compress, resize, crop, corners and icons stay free.");
            Add("Main_EmptyList", "列表是空的", "Nothing here yet");
            Add("Main_RemovedUnsupported", "已跳过 {0} 个不支持的文件", "{0} unsupported files were skipped");
            Add("Recipe_Compress", "压到指定体积", "Compress to a size");
            Add("Recipe_CompressSub", "邮件、上传、报名表常卡在 200KB", "Email, uploads and forms often cap at 200 KB");
            Add("Recipe_Web", "网页配图 1600", "Web image 1600");
            Add("Recipe_WebSub", "长边 1600，清晰与体积的平衡点", "1600 px long edge — the usual sweet spot");
            Add("Recipe_Social", "社交方图 1080", "Square post 1080");
            Add("Recipe_SocialSub", "居中裁成 1:1，直接发", "Centre-cropped to 1:1, ready to post");
            Add("Recipe_Avatar", "圆角头像 512", "Round avatar 512");
            Add("Recipe_AvatarSub", "正圆、透明底，PNG", "Circle, transparent background, PNG");
            Add("Recipe_Icon", "应用图标 ICO", "App icon ICO");
            Add("Recipe_IconSub", "16–256 七档，打包成一个 .ico", "Seven sizes from 16 to 256 in one .ico");
            Add("Recipe_Shop", "电商方图 800", "Shop image 800");
            Add("Recipe_ShopSub", "白底 1:1，符合主图惯例", "White background, 1:1, as marketplaces expect");
            Add("Recipe_Email", "邮件附件 1024", "Email attachment 1024");
            Add("Recipe_EmailSub", "长边 1024，通常落在 300KB 内", "1024 px long edge, usually under 300 KB");

            // ---- Failures surfaced per file ----
            Add("Err_TooLarge", "图片太大或格式不受支持", "The image is too large or unsupported");
            Add("Err_NoClipboard", "剪贴板里没有图片", "No image on the clipboard");
            Add("Err_Failed", "处理失败", "Could not process this file");
            Add("Err_Unsupported", "不支持的格式", "Unsupported format");
            Add("Err_NoOutput", "请先选择输出文件夹", "Choose an output folder first");
            Add("Err_NoFiles", "请先添加图片", "Add some images first");

            // ---- Settings window ----
            Add("Settings_Title", "设置", "Settings");
            Add("Settings_Language", "语言", "Language");
            Add("Settings_LangAuto", "跟随系统", "System default");
            Add("Settings_LangNote", "切换后界面立即刷新。", "The interface reloads right away.");
            Add("Settings_About", "关于", "About");
            // {0} is inserted as given in every language.
            Add("Settings_Version", "版本 {0}", "Version {0}");
            Add("Settings_Site", "打开官网", "Visit website");
            Add("Settings_License", "授权", "License");
            Add("Settings_Machine", "本机机器码", "Machine code");
            Add("Settings_MachineNote", "官网购买后，把邮件里的授权码粘到下面，机器码会自动上传。", "Buy on the website, then paste the key from your email. The machine code is sent automatically.");
            Add("Settings_Email", "下单邮箱（可选）", "Order email (optional)");
            Add("Settings_Key", "授权码", "License key");
            // The key pattern is the same literal in every language, and Ex repeats it unchanged.
            Add("Settings_KeyHint", "XXXX-XXXX-XXXX-XXXX-XXXX", "XXXX-XXXX-XXXX-XXXX-XXXX");
            Add("Settings_Activate", "激活", "Activate");
            Add("Settings_Release", "解绑本机", "Release this computer");
            Add("Settings_Verify", "立即联网验证", "Verify now");
            Add("Settings_Connecting", "正在连接…", "Contacting the server…");
            Add("Settings_Buy", "去官网购买", "Buy on the website");
            Add("Settings_Saved", "已保存", "Saved");

            // ---- License server replies ----
            Add("Lic_Activated", "已激活，感谢支持", "Activated — thank you");
            // {0} is a number of days.
            Add("Lic_TrialLeft", "试用期剩余 {0} 天", "Trial: {0} days left");
            Add("Lic_TrialEnded", "试用已结束", "The trial has ended");
            Add("Lic_Invalid", "授权已失效：已退款、已解绑或已到期。", "This license is no longer valid — refunded, released or expired.");
            // {0} is a day count. The text quotes the Settings_Verify button label, so renaming
            // that button means editing this message in each language too.
            Add("Lic_Unverified", "已超过 {0} 天连不上授权服务器，批量功能已暂停。联网后点「立即联网验证」即可恢复。", "We could not reach the license server for {0} days, so batch is paused. Go online and choose Verify now.");
            // Two placeholders: {0} is inserted as the expiry text and {1} as the number of days
            // left. Translations may reorder words but keep these indices.
            Add("Lic_ActiveUntil", "已激活 · {0} 到期（剩 {1} 天）", "Activated · expires {0} ({1} days left)");
            Add("Lic_GraceLeft", "授权已到期，还能离线使用 {0} 天", "License expired — {0} days of offline use left");

            // From here to the end of Build the entries have no placeholders, so Get alone is
            // enough for them.
            Add("Lic_Empty", "请先输入授权码", "Enter your license key first");
            // Repeats the pattern shown by Settings_KeyHint, so both must change together.
            Add("Lic_BadFormat", "授权码格式应为 XXXX-XXXX-XXXX-XXXX-XXXX", "A key looks like XXXX-XXXX-XXXX-XXXX-XXXX");
            Add("Lic_NetFail", "连不上授权服务器，请检查网络后重试。", "Cannot reach the license server. Check your connection.");
            Add("Lic_Ok", "激活成功", "Activated");
            Add("Lic_ActivateFail", "激活失败，请确认授权码来自购买邮件。", "Activation failed. Make sure the key comes from your purchase email.");
            Add("Lic_NoOnlineKey", "本机还没有激活，没有可解绑的设备。", "This computer is not activated yet.");
            Add("Lic_Released", "本机已解绑，可以在另一台电脑上激活了。", "Released. You can activate on another computer now.");
            Add("Lic_ReleaseFail", "解绑失败，请稍后重试或联系客服。", "Release failed. Try again later or contact support.");
            Add("Lic_VerifiedAgain", "验证通过，授权已恢复。", "Verified — your license is active again.");
            Add("Lic_KeyNotFound", "没有这个授权码，请检查是否复制完整。", "No such license key. Check that you copied all of it.");
            Add("Lic_KeyExpired", "这个授权码已过期。", "This license key has expired.");
            Add("Lic_KeyRefunded", "这个授权码已退款，无法继续使用。", "This license key was refunded.");
            Add("Lic_KeyRevoked", "这个授权码已被停用，请联系客服。", "This license key has been revoked. Please contact support.");
            Add("Lic_Limit", "设备名额已用完，请先在旧电脑上解绑。", "All device slots are taken. Release the license on the old computer first.");
            Add("Lic_EmailMismatch", "邮箱与购买时填写的不一致。", "That email does not match the one used at checkout.");
            Add("Lic_Busy", "操作太频繁，请稍后再试。", "Too many requests. Please wait a moment.");
            Add("Lic_NotIncluded", "这个授权码不包含本产品。", "This key does not include this product.");
            // Extras runs last. It writes only to the other four dictionaries, so its position has
            // no effect on Zh or En.
            Extras();
        }

        /// <summary>Japanese, German, French and Spanish texts; keys missing here fall back through <see cref="Get"/>.</summary>
        private static void Extras()
        {
            // ---- App / chrome ----
            Ex("App_Tagline", "圧縮・リサイズ・切り抜き。アイコンとアバターも一発で。", "Komprimieren, skalieren, zuschneiden. Symbole und Avatare in einem Schritt.", "Compresser, redimensionner, recadrer. Icônes et avatars en une étape.", "Comprimir, redimensionar y recortar. Iconos y avatares en un paso.");
            // Each Ex call takes Japanese, German, French and Spanish in that fixed order.
            // Swapping two arguments puts text into the wrong table without any error.
            Ex("Common_Cancel", "キャンセル", "Abbrechen", "Annuler", "Cancelar");
            Ex("Common_Close", "閉じる", "Schließen", "Fermer", "Cerrar");
            // Japanese, German and French keep "OK" as is, while Spanish translates it.
            Ex("Common_OK", "OK", "OK", "OK", "Aceptar");
            Ex("Common_Browse", "参照…", "Durchsuchen…", "Parcourir…", "Examinar…");

            // ---- Main window: view 1 ----
            Ex("Main_DropTitle", "画像かフォルダをここにドロップ", "Bilder oder Ordner hier ablegen", "Déposez des images ou un dossier ici", "Suelta imágenes o una carpeta aquí");
            Ex("Main_DropSub", "JPG・PNG・BMP・GIF・TIFF。サブフォルダも読み込みます。Ctrl+V でスクリーンショットも貼れます", "JPG, PNG, BMP, GIF, TIFF. Unterordner inklusive. Strg+V fügt einen Screenshot ein.", "JPG, PNG, BMP, GIF, TIFF. Sous-dossiers inclus. Ctrl+V colle une capture.", "JPG, PNG, BMP, GIF, TIFF. Incluye subcarpetas. Ctrl+V pega una captura.");
            Ex("Main_AddFiles", "画像を選ぶ", "Bilder wählen", "Choisir des images", "Elegir imágenes");
            Ex("Main_AddFolder", "フォルダを選ぶ", "Ordner wählen", "Choisir un dossier", "Elegir carpeta");
            Ex("Main_Paste", "スクショを貼る", "Screenshot einfügen", "Coller une capture", "Pegar captura");
            Ex("Main_PasteHint", "クリップボードの画像を追加（Ctrl+V）", "Das Bild aus der Zwischenablage hinzufügen (Strg+V)", "Ajouter l'image du presse-papiers (Ctrl+V)", "Añadir la imagen del portapapeles (Ctrl+V)");
            Ex("Main_Remove", "選択を削除", "Auswahl entfernen", "Retirer la sélection", "Quitar selección");
            Ex("Main_NoSelection", "先に削除するファイルを選んでください", "Zuerst die Dateien auswählen", "Sélectionnez d'abord les fichiers", "Selecciona primero los archivos");
            // Every translation keeps {0} as the count, matching the English template.
            Ex("Main_Added", "{0} 件追加しました", "{0} hinzugefügt", "{0} ajoutés", "{0} añadidos");
            // {0} is the number added and {1} the number skipped, the same indices as the English
            // template.
            Ex("Main_AddedSome", "{0} 件追加、未対応の {1} 件をスキップ", "{0} hinzugefügt, {1} nicht unterstützte übersprungen", "{0} ajoutés, {1} non pris en charge ignorés", "{0} añadidos, {1} no compatibles omitidos");
            Ex("Main_NoImages", "対応画像が見つかりません（JPG・PNG・BMP・GIF・TIFF）", "Keine unterstützten Bilder gefunden (JPG, PNG, BMP, GIF, TIFF)", "Aucune image prise en charge (JPG, PNG, BMP, GIF, TIFF)", "No se encontraron imágenes compatibles (JPG, PNG, BMP, GIF, TIFF)");
            Ex("Main_NoImagesUnreadable", "対応画像が見つかりません。ほかに {0} 個のフォルダーが読めませんでした（権限またはパス長）", "Keine unterstützten Bilder. {0} Ordner waren nicht lesbar (Rechte oder Pfadlänge)", "Aucune image. {0} dossiers illisibles (droits ou chemin trop long)", "Sin imágenes. {0} carpetas no se pudieron leer (permisos o ruta demasiado larga)");
            Ex("Main_Clear", "クリア", "Leeren", "Vider", "Vaciar");
            // {0} is the number of files.
            Ex("Main_ListHead", "{0} 枚", "{0} Dateien", "{0} fichiers", "{0} archivos");
            Ex("Col_Name", "ファイル", "Datei", "Fichier", "Archivo");
            Ex("Col_Original", "元のサイズ", "Original", "Original", "Original");
            Ex("Col_Result", "処理後", "Ergebnis", "Résultat", "Resultado");
            Ex("Col_Status", "状態", "Status", "État", "Estado");

            // ---- Main window: view 2 ----
            Ex("Main_RecipeHead", "クイック設定", "Rezepte", "Recettes", "Recetas");
            Ex("Main_RecipeHint", "選ぶだけで設定が入ります", "Eins wählen — alles voreingestellt", "Choisissez-en une — tout est réglé", "Elige una: ya está configurado");
            Ex("Main_ParamHead", "パラメータ", "Parameter", "Paramètres", "Parámetros");
            Ex("Main_Target", "目標サイズ", "Zielgröße", "Taille cible", "Tamaño objetivo");
            Ex("Target_None", "制限なし", "Kein Limit", "Sans limite", "Sin límite");
            Ex("Main_Quality", "画質の上限", "Qualität", "Qualité", "Calidad");
            Ex("Main_MaxEdge", "長辺の上限", "Lange Kante", "Côté long", "Lado largo");
            Ex("Edge_None", "縮小しない", "Nicht skalieren", "Ne pas redimensionner", "No redimensionar");
            // Format_Jpeg and Format_Png are not given here, so those two captions fall back to
            // the English table.
            Ex("Main_Format", "出力形式", "Format", "Format", "Formato");
            Ex("Format_Keep", "元のまま", "Wie Quelle", "Comme la source", "Igual que el original");
            Ex("Main_Crop", "トリミング", "Zuschnitt", "Recadrage", "Recorte");
            Ex("Crop_None", "トリミングなし", "Kein Zuschnitt", "Sans recadrage", "Sin recorte");
            Ex("Main_Corner", "角丸", "Ecken", "Coins", "Esquinas");
            Ex("Corner_None", "角なし", "Eckig", "Angles droits", "Esquinas rectas");
            Ex("Corner_Small", "小さめの角丸", "Leicht gerundet", "Légèrement arrondi", "Ligeramente redondeado");
            Ex("Corner_Medium", "中くらいの角丸", "Gerundet", "Arrondi", "Redondeado");
            Ex("Corner_Large", "大きめの角丸", "Stark gerundet", "Très arrondi", "Muy redondeado");
            Ex("Corner_Circle", "正円", "Kreis", "Cercle", "Círculo");
            Ex("Main_SuffixHint", "例: web → name-web.jpg。空欄なら付けません", "z. B. web → name-web.jpg. Leer lassen für keinen Zusatz.", "ex. web → name-web.jpg. Vide pour aucun suffixe.", "p. ej. web → name-web.jpg. Vacío para no añadir nada.");
            Ex("Note_TargetPng", "目標サイズは JPEG でのみ達成できるため、JPEG で出力します", "Die Zielgröße erreicht nur JPEG, daher wird als JPEG ausgegeben.", "Seul le JPEG atteint une taille cible : la sortie sera en JPEG.", "Solo el JPEG alcanza un tamaño objetivo: la salida será JPEG.");
            Ex("Note_CornerNoTarget", "角丸は四隅の透明を保つため PNG で出力します。そのため今回は目標サイズを使いません。", "Für transparente Ecken braucht es PNG – die Zielgröße wird daher übersprungen.", "Les coins arrondis exigent un PNG : la taille cible est ignorée.", "Las esquinas redondeadas necesitan PNG: se omite el tamaño objetivo.");
            Ex("Main_Output", "出力先", "Ausgabe", "Sortie", "Salida");
            Ex("Out_SourceFolder", "元ファイルの隣", "Neben dem Original", "À côté de l'original", "Junto al original");
            // _imagetrim is kept literally in all four languages.
            Ex("Out_Subfolder", "元ファイルの _imagetrim フォルダ", "Im Ordner _imagetrim daneben", "Dans un dossier _imagetrim", "En una carpeta _imagetrim");
            Ex("Out_Custom", "指定フォルダ", "Eigener Ordner", "Un dossier choisi", "Una carpeta elegida");
            Ex("Out_Suffix", "ファイル名の接尾辞", "Dateinamen-Zusatz", "Suffixe du nom", "Sufijo del nombre");
            Ex("Out_EmptyDir", "出力フォルダが未選択です", "Noch kein Ausgabeordner", "Aucun dossier de sortie", "Sin carpeta de salida");
            Ex("Action_Start", "処理を開始", "Starten", "Démarrer", "Empezar");
            Ex("Action_Cancel", "停止", "Stoppen", "Arrêter", "Detener");
            Ex("Action_OpenOutput", "出力フォルダを開く", "Ausgabeordner öffnen", "Ouvrir le dossier", "Abrir la carpeta");

            // ---- Progress / results ----
            Ex("Status_Ready", "設定を選んで、画像をドロップ", "Rezept wählen, Bilder ablegen", "Choisissez une recette, déposez vos images", "Elige una receta y suelta tus imágenes");
            // Japanese reorders the words but keeps {0} as the current position and {1} as the
            // total.
            Ex("Status_Running", "{0} / {1} を処理中", "Arbeite an {0} von {1}", "Traitement {0} sur {1}", "Procesando {0} de {1}");
            // {1} stays last in each language, as in the English template.
            Ex("Status_Done", "完了：{0} 枚、{1}", "Fertig — {0} Dateien, {1}", "Terminé — {0} fichiers, {1}", "Listo — {0} archivos, {1}");
            Ex("Status_DonePlain", "完了：{0} 枚", "Fertig — {0} Dateien", "Terminé — {0} fichiers", "Listo — {0} archivos");
            Ex("Status_Saved", "{0} 節約", "{0} gespart", "{0} économisés", "{0} ahorrados");
            Ex("Status_Skipped", "元を保持", "Original behalten", "Original conservé", "Original conservado");
            Ex("Status_Failed", "失敗", "Fehlgeschlagen", "Échec", "Falló");
            Ex("Status_Queued", "待機中", "Wartet", "En attente", "En cola");
            Ex("Status_Working", "処理中", "Läuft", "En cours", "Procesando");
            Ex("Status_GifFirstFrame", "GIF は先頭フレームのみ", "GIF: nur erstes Bild", "GIF : première image", "GIF: solo el primer cuadro");
            Ex("Status_Loading", "ファイルを読み込み中…", "Dateien werden gelesen…", "Lecture des fichiers…", "Leyendo archivos…");
            // Each language keeps {0} as the number done and {1} as the total.
            Ex("Status_Canceled", "停止しました：{0} / {1} 完了", "Gestoppt — {0} von {1} erledigt", "Arrêté — {0} sur {1}", "Detenido — {0} de {1}");

            // ---- Header strip ----
            Ex("Main_Trial", "試用 · 残り {0} 日", "Test · {0} Tage", "Essai · {0} jours", "Prueba · {0} días");
            Ex("Main_Pro", "ライセンス済み", "Aktiviert", "Activé", "Activado");
            Ex("Main_Free", "無料版", "Kostenlos", "Gratuit", "Gratis");
            Ex("Main_BadgeHintPro", "一括処理が使えます。1 枚ずつの圧縮・リサイズ・切り抜き・角丸・アイコンはいつでも無料です。", "Stapel ist freigeschaltet. Einzelne Dateien bleiben immer kostenlos.", "Le lot est débloqué. Un fichier à la fois reste toujours gratuit.", "El lote está desbloqueado. Un archivo a la vez sigue siempre gratis.");
            Ex("Main_BadgeHintFree", "1 枚ずつの圧縮・リサイズ・切り抜き・丸型アバター・アイコンは無料。認証が要るのは一括処理だけです。", "Einzelne Dateien sind kostenlos. Nur die Stapelverarbeitung braucht eine Lizenz.", "Un fichier à la fois est gratuit. Seul le traitement par lots demande une licence.", "Un archivo a la vez es gratis. Solo el procesamiento por lotes necesita licencia.");
            Ex("Main_VersionHint", "現在のバージョン", "Aktuelle Version", "Version actuelle", "Versión actual");
            Ex("Main_TrialEnded", "試用終了 · 1 枚ずつは使えます", "Test abgelaufen · einzelne Dateien gehen noch", "Essai terminé · les fichiers seuls fonctionnent", "Prueba terminada · archivos sueltos sí");
            Ex("Main_Buy", "購入", "Kaufen", "Acheter", "Comprar");
            Ex("Main_Activate", "認証", "Aktivieren", "Activer", "Activar");
            Ex("Main_Settings", "設定", "Einstellungen", "Réglages", "Ajustes");
            Ex("Main_ProOnly", "一括処理には認証が必要です。1 枚ずつの圧縮・リサイズ・切り抜き・角丸・アイコンは無料で使えます。", "Nur der Stapel braucht eine Lizenz. Einzelne Dateien bleiben immer frei.", "Seul le lot demande une licence. Un fichier à la fois reste gratuit.", "Solo el lote necesita licencia. Un archivo a la vez sigue gratis.");
            Ex("Main_EmptyList", "まだ何もありません", "Noch nichts hier", "Rien pour l'instant", "Nada todavía");
            Ex("Main_RemovedUnsupported", "未対応の {0} 件を飛ばしました", "{0} nicht unterstützte Dateien übersprungen", "{0} fichiers non pris en charge ignorés", "{0} archivos no compatibles omitidos");
            Ex("Recipe_Compress", "指定サイズに圧縮", "Auf Größe komprimieren", "Compresser à une taille", "Comprimir a un tamaño");
            Ex("Recipe_CompressSub", "メールや申請フォームは 200KB 止まりが多い", "Mail und Formulare enden oft bei 200 KB", "Mail et formulaires bloquent souvent à 200 Ko", "El correo y los formularios suelen cortar en 200 KB");
            // Several captions here match the English wording. That is a translation choice;
            // lookups still read these tables first.
            Ex("Recipe_Web", "Web 用 1600", "Web 1600", "Web 1600", "Web 1600");
            Ex("Recipe_WebSub", "長辺 1600。画質と容量の妥協点", "1600 px lange Kante — der übliche Kompromiss", "1600 px de côté long — le compromis habituel", "1600 px de lado largo: el equilibrio habitual");
            Ex("Recipe_Social", "SNS 正方形 1080", "Quadrat 1080", "Carré 1080", "Cuadrado 1080");
            Ex("Recipe_SocialSub", "中央で 1:1 に切り抜き、そのまま投稿", "Mittig auf 1:1 — direkt posten", "Recadré au centre en 1:1, prêt à publier", "Recortado al centro 1:1, listo para publicar");
            Ex("Recipe_Avatar", "丸いアバター 512", "Runder Avatar 512", "Avatar rond 512", "Avatar redondo 512");
            Ex("Recipe_AvatarSub", "正円・透過背景の PNG", "Kreis, transparenter Hintergrund, PNG", "Cercle, fond transparent, PNG", "Círculo, fondo transparente, PNG");
            Ex("Recipe_Icon", "アプリアイコン ICO", "App-Symbol ICO", "Icône d'application ICO", "Icono de aplicación ICO");
            Ex("Recipe_IconSub", "16〜256 の 7 サイズを 1 つの .ico に", "Sieben Größen von 16 bis 256 in einer .ico", "Sept tailles de 16 à 256 dans un seul .ico", "Siete tamaños de 16 a 256 en un solo .ico");
            Ex("Recipe_Shop", "EC 用 800", "Shop 800", "Boutique 800", "Tienda 800");
            Ex("Recipe_ShopSub", "白背景 1:1。出品画像の定番", "Weißer Hintergrund, 1:1 — wie Marktplätze es wollen", "Fond blanc, 1:1, comme l'exigent les marketplaces", "Fondo blanco, 1:1, como piden las plataformas");
            Ex("Recipe_Email", "メール添付 1024", "Mail-Anhang 1024", "Pièce jointe 1024", "Adjunto 1024");
            Ex("Recipe_EmailSub", "長辺 1024、たいてい 300KB 未満", "1024 px, meist unter 300 KB", "1024 px, souvent sous 300 Ko", "1024 px, normalmente bajo 300 KB");

            // ---- Failures surfaced per file ----
            Ex("Err_TooLarge", "画像が大きすぎるか、形式が未対応です", "Bild zu groß oder Format nicht unterstützt", "Image trop grande ou format non pris en charge", "Imagen demasiado grande o formato no compatible");
            Ex("Err_NoClipboard", "クリップボードに画像がありません", "Kein Bild in der Zwischenablage", "Aucune image dans le presse-papiers", "No hay imagen en el portapapeles");
            Ex("Err_Failed", "処理できませんでした", "Konnte nicht verarbeitet werden", "Traitement impossible", "No se pudo procesar");
            Ex("Err_Unsupported", "未対応の形式", "Nicht unterstütztes Format", "Format non pris en charge", "Formato no compatible");
            Ex("Err_NoOutput", "出力フォルダを選んでください", "Bitte Ausgabeordner wählen", "Choisissez un dossier de sortie", "Elige una carpeta de salida");
            Ex("Err_NoFiles", "先に画像を追加してください", "Bitte zuerst Bilder hinzufügen", "Ajoutez d'abord des images", "Añade imágenes primero");

            // ---- Settings window ----
            Ex("Settings_Title", "設定", "Einstellungen", "Réglages", "Ajustes");
            Ex("Settings_Language", "言語", "Sprache", "Langue", "Idioma");
            Ex("Settings_LangAuto", "システムに従う", "Systemsprache", "Langue du système", "Idioma del sistema");
            Ex("Settings_LangNote", "切り替えるとすぐ反映されます。", "Die Oberfläche lädt sofort neu.", "L'interface se recharge aussitôt.", "La interfaz se recarga al instante.");
            Ex("Settings_About", "このアプリについて", "Über", "À propos", "Acerca de");
            // Every language keeps the single {0} placeholder.
            Ex("Settings_Version", "バージョン {0}", "Version {0}", "Version {0}", "Versión {0}");
            Ex("Settings_Site", "公式サイトを開く", "Website öffnen", "Ouvrir le site", "Abrir el sitio");
            Ex("Settings_License", "ライセンス", "Lizenz", "Licence", "Licencia");
            Ex("Settings_Machine", "この PC のマシンコード", "Maschinencode", "Code machine", "Código de equipo");
            Ex("Settings_MachineNote", "公式サイトで購入し、メールのキーを下に貼り付けてください。マシンコードは自動で送られます。", "Auf der Website kaufen, dann den Schlüssel aus der Mail einfügen. Der Maschinencode geht automatisch mit.", "Achetez sur le site, puis collez la clé reçue par mail. Le code machine est envoyé automatiquement.", "Compra en el sitio y pega la clave del correo. El código de equipo se envía solo.");
            Ex("Settings_Email", "注文メール（任意）", "Bestell-E-Mail (optional)", "E-mail de commande (facultatif)", "Correo del pedido (opcional)");
            Ex("Settings_Key", "ライセンスキー", "Lizenzschlüssel", "Clé de licence", "Clave de licencia");
            // Identical in all languages, like the English and Chinese entries.
            Ex("Settings_KeyHint", "XXXX-XXXX-XXXX-XXXX-XXXX", "XXXX-XXXX-XXXX-XXXX-XXXX", "XXXX-XXXX-XXXX-XXXX-XXXX", "XXXX-XXXX-XXXX-XXXX-XXXX");
            Ex("Settings_Activate", "認証", "Aktivieren", "Activer", "Activar");
            Ex("Settings_Release", "この PC を解除", "Diesen PC freigeben", "Libérer ce PC", "Liberar este equipo");
            Ex("Settings_Verify", "今すぐ確認", "Jetzt prüfen", "Vérifier maintenant", "Verificar ahora");
            Ex("Settings_Connecting", "接続中…", "Verbinde…", "Connexion…", "Conectando…");
            Ex("Settings_Buy", "公式サイトで購入", "Auf der Website kaufen", "Acheter sur le site", "Comprar en el sitio");
            Ex("Settings_Saved", "保存しました", "Gespeichert", "Enregistré", "Guardado");

            // ---- License server replies ----
            Ex("Lic_TrialLeft", "試用は残り {0} 日", "Test: {0} Tage übrig", "Essai : {0} jours restants", "Prueba: quedan {0} días");
            Ex("Lic_TrialEnded", "試用は終了しました", "Der Test ist beendet", "L'essai est terminé", "La prueba ha terminado");
            Ex("Lic_Empty", "ライセンスキーを入力してください", "Bitte Lizenzschlüssel eingeben", "Saisissez votre clé", "Introduce tu clave");
            Ex("Lic_NetFail", "サーバーに接続できません。ネットワークを確認してください。", "Server nicht erreichbar. Verbindung prüfen.", "Serveur injoignable. Vérifiez la connexion.", "No se puede conectar. Revisa la red.");
            Ex("Lic_Ok", "認証しました", "Aktiviert", "Activé", "Activado");
            // The Lic_ entries here are ordered differently from Build. Order does not matter,
            // because each call writes by key.
            Ex("Lic_Activated", "認証済み。ありがとうございます", "Aktiviert — danke", "Activé — merci", "Activado — gracias");
            Ex("Lic_Released", "解除しました。別の PC で認証できます。", "Freigegeben. Jetzt auf einem anderen PC aktivierbar.", "Libéré. Vous pouvez activer ailleurs.", "Liberado. Ya puedes activar en otro equipo.");
            Ex("Lic_Invalid", "ライセンスは無効です。返金・解除・期限切れのいずれかです。", "Diese Lizenz ist nicht mehr gültig – erstattet, freigegeben oder abgelaufen.", "Cette licence n'est plus valide : remboursée, libérée ou expirée.", "Esta licencia ya no es válida: reembolsada, liberada o caducada.");
            // {0} is a day count as in the English template. The quoted button label matches each
            // language's own Settings_Verify text.
            Ex("Lic_Unverified", "ライセンスサーバーに {0} 日以上つながっていないため、一括処理を停止しています。ネット接続後に「今すぐ確認」を押すと復帰します。", "Der Lizenzserver war {0} Tage nicht erreichbar, daher ist der Stapel pausiert. Online gehen und „Jetzt prüfen“ wählen.", "Le serveur de licences est injoignable depuis {0} jours : le lot est suspendu. Reconnectez-vous puis choisissez « Vérifier maintenant ».", "No se pudo contactar con el servidor de licencias durante {0} días, así que el lote está en pausa. Conéctate y elige «Verificar ahora».");
            // {0} is the expiry and {1} the days left. Word order differs by language, but the
            // indices do not.
            Ex("Lic_ActiveUntil", "認証済み · {0} まで（残り {1} 日）", "Aktiv · läuft am {0} ab ({1} Tage übrig)", "Activée · expire le {0} ({1} jours restants)", "Activada · caduca el {0} ({1} días restantes)");
            // {0} is a number of days.
            Ex("Lic_GraceLeft", "ライセンスの期限が切れました。オフラインで {0} 日間使えます。", "Lizenz abgelaufen – noch {0} Tage Offline-Nutzung.", "Licence expirée — encore {0} jours d'utilisation hors ligne.", "Licencia caducada: quedan {0} días de uso sin conexión.");
            Ex("Lic_BadFormat", "ライセンスキーは XXXX-XXXX-XXXX-XXXX-XXXX の形式です", "Ein Schlüssel sieht so aus: XXXX-XXXX-XXXX-XXXX-XXXX", "Une clé ressemble à XXXX-XXXX-XXXX-XXXX-XXXX", "Una clave tiene el formato XXXX-XXXX-XXXX-XXXX-XXXX");
            Ex("Lic_ActivateFail", "認証に失敗しました。購入メールのキーか確認してください。", "Aktivierung fehlgeschlagen. Prüfen Sie, ob der Schlüssel aus der Kauf-E-Mail stammt.", "Échec de l'activation. Vérifiez que la clé vient de l'e-mail d'achat.", "No se pudo activar. Comprueba que la clave venga del correo de compra.");
            Ex("Lic_NoOnlineKey", "この PC はまだ認証されていないため、解除する端末がありません。", "Dieser PC ist noch nicht aktiviert, es gibt nichts freizugeben.", "Cet ordinateur n'est pas encore activé : rien à libérer.", "Este equipo aún no está activado, no hay nada que liberar.");
            Ex("Lic_ReleaseFail", "解除に失敗しました。しばらくしてから再試行するか、サポートに連絡してください。", "Freigabe fehlgeschlagen. Später erneut versuchen oder den Support kontaktieren.", "Échec de la libération. Réessayez plus tard ou contactez le support.", "No se pudo liberar. Inténtalo más tarde o contacta con el soporte.");
            Ex("Lic_VerifiedAgain", "確認できました。ライセンスは再び有効です。", "Bestätigt – die Lizenz ist wieder aktiv.", "Vérifiée : votre licence est de nouveau active.", "Verificada: tu licencia vuelve a estar activa.");
            Ex("Lic_KeyNotFound", "そのライセンスキーは存在しません。最後までコピーしたか確認してください。", "Diesen Schlüssel gibt es nicht. Prüfen Sie, ob Sie alles kopiert haben.", "Cette clé n'existe pas. Vérifiez que vous avez tout copié.", "Esa clave no existe. Comprueba que la has copiado entera.");
            Ex("Lic_KeyExpired", "このライセンスキーは期限切れです。", "Dieser Schlüssel ist abgelaufen.", "Cette clé a expiré.", "Esta clave ha caducado.");
            Ex("Lic_KeyRefunded", "このライセンスキーは返金済みのため使用できません。", "Dieser Schlüssel wurde erstattet und ist nicht mehr nutzbar.", "Cette clé a été remboursée et ne peut plus être utilisée.", "Esta clave fue reembolsada y ya no se puede usar.");
            Ex("Lic_KeyRevoked", "このライセンスキーは無効化されました。サポートに連絡してください。", "Dieser Schlüssel wurde gesperrt. Bitte den Support kontaktieren.", "Cette clé a été révoquée. Contactez le support.", "Esta clave ha sido revocada. Contacta con el soporte.");
            Ex("Lic_Limit", "端末の上限に達しています。先に古い PC で解除してください。", "Alle Geräteplätze sind belegt. Geben Sie die Lizenz zuerst auf dem alten PC frei.", "Tous les emplacements sont pris. Libérez la licence sur l'ancien ordinateur.", "No quedan plazas de dispositivo. Libera la licencia en el equipo anterior.");
            Ex("Lic_EmailMismatch", "購入時に入力したメールアドレスと一致しません。", "Diese E-Mail weicht von der beim Kauf verwendeten ab.", "Cet e-mail ne correspond pas à celui utilisé lors de l'achat.", "Ese correo no coincide con el usado en la compra.");
            Ex("Lic_Busy", "操作が多すぎます。少し待ってから再試行してください。", "Zu viele Anfragen. Bitte kurz warten.", "Trop de requêtes. Patientez un instant.", "Demasiadas solicitudes. Espera un momento.");
            // The last entry. Any key added to Build without a matching Ex line shows its English
            // text in these four languages.
            Ex("Lic_NotIncluded", "このライセンスキーには本製品が含まれていません。", "Dieser Schlüssel enthält dieses Produkt nicht.", "Cette clé ne couvre pas ce produit.", "Esta clave no incluye este producto.");
        }
    }
}
