using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace agent.installer
{
    internal static class Program
    {
        private const string UpgradeOption = "/upgrade=";
        private static string _logFilePath;

        // Started by the service on "install:" as: Installer.exe /upgrade=<yyyyMMdd_HHmmss>, with WAIT_EVENT set and its own folder as working directory.
        private static int Main(string[] args)
        {
            string postfix = args.Where(a => a.StartsWith(UpgradeOption, StringComparison.OrdinalIgnoreCase))
                .Select(a => a.Substring(UpgradeOption.Length))
                .FirstOrDefault();
            if (string.IsNullOrEmpty(postfix))
            {
                Console.WriteLine("Usage: Installer.exe /upgrade=<yyyyMMdd_HHmmss>");
                return 1;
            }

            // The agent drops the package here and reads the log from here: this folder is the install folder.
            string installPath = AppDomain.CurrentDomain.BaseDirectory;
            _logFilePath = Path.Combine(installPath, $"Installer.exe.{postfix}_upgrade.log");

            string version = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version ?? "";
            WriteFileLog(string.Format(GlobalName.Msg_VersionFormat, version));

            WaitForService(Environment.GetEnvironmentVariable("WAIT_EVENT"));

            try
            {
                // The newest zip is the package the agent uploaded last.
                FileInfo package = new DirectoryInfo(installPath).GetFiles("*.zip")
                    .OrderByDescending(f => f.LastWriteTimeUtc)
                    .FirstOrDefault();
                if (package == null)
                {
                    WriteFileLog($"Package not found: {Path.Combine(installPath, "*.zip")}");
                    return 1;
                }

                WriteFileLog($"Package: {package.FullName}");
                Extension.ExtractToDirectory(package.FullName, installPath, true);
                WriteFileLog(GlobalName.Msg_InstallCompleted);
                return 0;
            }
            catch (Exception ex)
            {
                WriteFileLog($"Installation failed: {ex.GetType().Name}: {ex.Message}");
                return 1;
            }
        }

        // The service sets the event after closing its socket. Named events do not cross processes under Mono: then go on.
        private static void WaitForService(string eventName)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            try
            {
                using EventWaitHandle waitEvent = EventWaitHandle.OpenExisting(eventName);
                bool set = waitEvent.WaitOne(TimeSpan.FromSeconds(30));
                WriteFileLog($"WaitEvent: {eventName} {(set ? "set" : "timed out")}");
            }
            catch (Exception ex)
            {
                WriteFileLog($"WaitEvent: {eventName} not opened ({ex.GetType().Name})");
            }
        }

        public static void WriteFileLog(string text)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}";
            Console.WriteLine(line);
            File.AppendAllText(_logFilePath, line + Environment.NewLine);
        }
    }
}
