/*
 * Deletes old log files when configured. When the max age is non-zero, it removes *.log files in
 * the log folder, its profiler subfolder and its parent folder, plus *.dll files in the
 * application's extension temp folder, once their last write is at least that many days old. A max
 * age of 0 turns age-based deletion off. When daily profiler logs are enabled, it also deletes
 * every profiler log whose name starts with the process name and today's date, regardless of age.
 */
using aries.Base;
using aries.control;
using System.IO;

namespace aries.@extension {
    /// <summary>
    /// ファイル遡及日数を超えているログファイルを削除する
    /// </summary>
    public class CleanLogFiles {
        public static void Clean() {
            short log_max_age = ConfValue.s_log_max_age;
            string logdir = AppConfig.LogDir;
            if (string.IsNullOrEmpty(logdir)) {
                return;
            }
            // Cleanup regular logs
            string profilerLogDir = Path.Combine(logdir, "profiler");
            string parentLogDir = Path.Combine(logdir, "..");
            string extensionPath = Path.Combine(ApplicationConfiguration.ApplicationPath, "extension");
            string extensionTempPath = Path.Combine(extensionPath, "temp");

            if (log_max_age != 0) {
                Clean(logdir, "*.log", log_max_age);
                Clean(profilerLogDir, "*.log", log_max_age);
                Clean(parentLogDir, "*.log", log_max_age);
                Clean(extensionTempPath, "*.dll", log_max_age);

                Logger.info("COM013", $"CleanLogFiles({logdir}, {profilerLogDir}: age={log_max_age}, size={ConfValue.s_log_max_size})", false);
            }

            // Cleanup daily profiler logs
            if (ConfValue.s_daily_profiler_log) {
                var logfilename = $"{InterceptionIndirect.ProcessName}_{System.DateTime.Now.ToString("yyyyMMdd")}";
                Clean(profilerLogDir, logfilename + "*.log", -1);
            }
        }

        /// <summary>
        /// Age is the number of whole days since the last write, truncated, so with a max age of 3
        /// a file 2.9 days old is kept and one 3.0 days old is deleted. A max age of -1 deletes
        /// every match. A file that fails is skipped, so the rest are still processed.
        /// </summary>
        private static void Clean(string targetFolder, string patternToDelete, short log_max_age) {
            if (!Directory.Exists(targetFolder)) {
                return; // ignore error
            }

            System.DateTime currentTime = System.DateTime.Now;
            string[] oldLogFiles = Directory.GetFiles(targetFolder, patternToDelete);
            foreach (string oldLogFile in oldLogFiles) {
                try {
                    System.DateTime fileTime = File.GetLastWriteTime(oldLogFile);
                    int elapsedDays = (int)(currentTime - fileTime).TotalDays;
                    if (log_max_age == -1 || elapsedDays >= log_max_age) {
                        File.Delete(oldLogFile);
                    }
                } catch { }
            }
        }
    }
}
