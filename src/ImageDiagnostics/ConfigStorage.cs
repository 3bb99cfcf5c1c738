/*
 * Locates the settings folder and reads and writes the settings object as JSON there. Every path
 * comes from GetDataDirectory, so the environment-variable override moves both the config file and
 * the error log. Load never throws: a missing, unreadable or unparsable file yields a new default
 * object, and parsed data passes through AppConfig.Ensure. Save writes a temporary file and swaps
 * it into place, returning false instead of throwing.
 */
using System;



using System.IO;


using System.Text;

using StringTables;





namespace ImageDiagnostics {
    public static class ConfigStorage {



        /// <summary>应用显示名。</summary>

        public const string AppName = "WELVIZA ImageTrim";



        /// <summary>应用数据根目录，可由环境变量覆盖（测试友好）。</summary>

        public static string GetDataDirectory() {

            string override_ = Environment.GetEnvironmentVariable(StringPool.Text4());

            // A null, empty or whitespace-only variable counts as unset, so the per-user local
            // application data folder is used.
            if (!string.IsNullOrWhiteSpace(override_)) return override_;

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringPool.Text52());

        }



        /// <summary>配置文件路径。</summary>

        public static string GetConfigFilePath() { return Path.Combine(GetDataDirectory(), StringPool.Text53()); }



        /// <summary>读取配置；文件不存在/损坏时返回默认值，绝不抛出。</summary>

        public static ImageTrim.Core.AppConfig Load() {

            try {

                if (!File.Exists(GetConfigFilePath())) return new ImageTrim.Core.AppConfig();

                string text = File.ReadAllText(GetConfigFilePath(), Encoding.UTF8);

                // The 4,194,304-character limit caps how much JSON the serializer accepts; a
                // larger file throws and falls into the catch, giving defaults.
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = 4194304 };

                var parsed = serializer.Deserialize<ImageTrim.Core.AppConfig>(text);

                return ImageTrim.Core.AppConfig.Ensure(parsed);

            } catch (Exception ex) {

                ErrorLog.Write(StringPool.Text54(), ex);

                return new ImageTrim.Core.AppConfig();

            }

        }



        /// <summary>原子写入配置：先写临时文件，再 Move 覆盖，避免半写损坏。</summary>

        public static bool Save(ImageTrim.Core.AppConfig config) {
            try {

                // Serializes saves within this process so two threads never write the same
                // temporary file at once.
                lock (saveLock) {

                    Directory.CreateDirectory(GetDataDirectory());

                    var serializer = new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = 4194304 };

                    string json = serializer.Serialize(ImageTrim.Core.AppConfig.Ensure(config));

                    string temp = GetConfigFilePath() + StringPool.Text55();

                    File.WriteAllText(temp, json, new UTF8Encoding(false));

                    // File.Replace needs an existing destination, so a first save moves the
                    // temporary file into place instead.
                    if (File.Exists(GetConfigFilePath()))

                        File.Replace(temp, GetConfigFilePath(), null);

                    else

                        File.Move(temp, GetConfigFilePath());

                    return true;

                }

            } catch (Exception ex) {

                ErrorLog.Write(StringPool.Text56(), ex);

                return false;

            }

        }



        // 配置保存锁。

        private static readonly object saveLock = new object();

    }

}
