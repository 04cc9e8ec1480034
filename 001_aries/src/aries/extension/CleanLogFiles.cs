/*
 * Deletes old files by last-write age in days from four places: the log folder, its profiler
 * subfolder, its parent folder and the extension temp folder. When daily profiler logs are on, it
 * also removes profiler logs named after the process and today's date, whatever their age. Errors
 * on single files are swallowed, so one locked file does not stop the sweep.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace aries.extension 
{
	using aries.Base;

	public class CleanLogFiles
	{
		public static void Clean()
		{
            short log_max_age = aries.control.ConfValue.s_log_max_age;
			string targetFolder = aries.control.AppConfig.LogDir;
			if (string.IsNullOrEmpty(targetFolder))
				return;

			string profilerFolder = Path.Combine(targetFolder, "profiler");
			string metricFolder = Path.Combine(targetFolder, "..");
			string extensionFolder = Path.Combine(ApplicationConfiguration.ApplicationPath, "extension");
			string tempFolder = Path.Combine(extensionFolder, "temp");

            // An age of zero turns off age-based cleaning; the daily-log step below still runs.
            if(log_max_age != 0)
            {
			    Clean(targetFolder, "*.log", log_max_age);
			    Clean(profilerFolder, "*.log", log_max_age);
			    Clean(metricFolder, "*.log", log_max_age);
				Clean(tempFolder, "*.dll", log_max_age);

				Logger.info("COM013", string.Format("CleanLogFiles({0}, {1}: age={2}, size={3})",
					targetFolder, profilerFolder, log_max_age, aries.control.ConfValue.s_log_max_size), false);
            }

            //일자별 로그 파일
            if (aries.control.ConfValue.s_daily_profiler_log)
            {
				string patternToDelete = string.Format("{0}_{1}", InterceptionIndirect.ProcessName, DateTime.Now.ToString("yyyyMMdd"));

                // Passing -1 makes the helper delete every match without checking its age.
                Clean(profilerFolder, patternToDelete + "*.log", -1);
            }
		}

        static void Clean(string targetFolder, string patternToDelete, short log_max_age)
        {
            if (Directory.Exists(targetFolder) == false)
                return;

            DateTime now = DateTime.Now;

            foreach (var file in Directory.GetFiles(targetFolder, patternToDelete))
            {
                try
                {
                    DateTime fileLastWrite = File.GetLastWriteTime(file);
                    // Whole days since last write, truncated: a file written 2.9 days ago counts
                    // as 2, so with a maximum age of 3 it is kept.
                    int p = (int)(now - fileLastWrite).TotalDays;

                    if (log_max_age == -1 || p >= log_max_age)
                    {
                        File.Delete(file);
                    }
                }
                catch
                {
                }
            }
        }
	}
}
