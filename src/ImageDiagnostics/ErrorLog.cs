/*
 * Appends timestamped, leveled lines to a log file in the settings data folder, with an optional
 * exception's text on the following lines. Before each write, a log larger than 1 MB is renamed to
 * a single rolled file, replacing any earlier one, so at most two log files exist. Any failure
 * inside logging is swallowed.
 */
using System;


using System.Globalization;

using System.IO;

using System.Linq;

using System.Text;

using StringTables;





namespace ImageDiagnostics {
    public static class ErrorLog {



        private const long MaxLogBytes = 1048576L; // 1 MB 滚动



        /// <summary>诊断日志文件路径。</summary>

        private static string GetLogPath() { return Path.Combine(ConfigStorage.GetDataDirectory(), StringPool.Text57()); }



        /// <summary>记录一条诊断信息（含可选异常）。</summary>

        public static void Write(string message) { Append(StringPool.Text58(), message, null); }

        public static void Write(string message, Exception error) { Append(StringPool.Text59(), message, error); }



        private static void Append(string level, string message, Exception error) {

            try {

                Directory.CreateDirectory(ConfigStorage.GetDataDirectory());

                var info = new FileInfo(GetLogPath());

                // The size check runs before appending, so the live file can pass the limit by one
                // entry: at 1,048,570 bytes a 100-byte line is still appended, and the file rolls
                // on the next write.
                if (info.Exists && info.Length > MaxLogBytes) {

                    string rolled = GetLogPath() + StringPool.Text60();

                    if (File.Exists(rolled)) File.Delete(rolled);

                    File.Move(GetLogPath(), rolled);

                }

                var sb = new StringBuilder();

                sb.Append(DateTime.Now.ToString(StringPool.Text61(), CultureInfo.InvariantCulture));

                sb.Append(StringPool.Text62()).Append(level).Append(StringPool.Text63()).Append(message);

                if (error != null) { sb.AppendLine(); sb.Append(error); }

                File.AppendAllText(GetLogPath(), sb.ToString() + Environment.NewLine, Encoding.UTF8);

            } catch {

                // 诊断日志自身失败必须静默

            }

        }

    }

}
