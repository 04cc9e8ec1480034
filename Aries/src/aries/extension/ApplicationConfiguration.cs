/*
 * Answers process-wide questions: the runtime install folder, the starting working directory,
 * instance naming, the application root above the profiler, COM+ hosting and the site path. Most
 * lookups are cached in static fields after the first non-empty result. Empty results are not
 * stored, so those lookups run again on the next call. The static constructor reads the starting
 * directory once, at the class's first use.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Data;
using System.Data.OleDb;
using System.Net.Sockets;
using System.Security;
using System.Web;
using aries.control;
using System.Runtime.InteropServices;

namespace aries.@extension
{
	[SecuritySafeCritical]
	public class ApplicationConfiguration
	{
		internal static string GetNetFrameworkDirectory()
		{
			// Only the registry path is cached; the fallback below is not stored, so the key is
			// opened again on each call.
			if (string.IsNullOrEmpty(_netFrameworkDirectory))
			{
				string name = "Software\\Microsoft\\.NetFramework";
				RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(name, false);
				// A runtime without the framework's registry key (Mono) names its own directory.
				if (registryKey == null) return RuntimeEnvironment.GetRuntimeDirectory();
				string path = registryKey.GetValue("InstallRoot").ToString();
				// For example, runtime 4.0.30319 gives "v4.0.30319\" joined under InstallRoot.
				string path2 = string.Format("v{0}.{1}.{2}\\", Environment.Version.Major, Environment.Version.Minor, Environment.Version.Build);
				_netFrameworkDirectory = Path.Combine(path, path2);
			}
			return _netFrameworkDirectory;
		}

		public static string InitialCurrentDirectory
		{
			get
			{
				return _initialCurrentDirectory;
			}
		}

		public static string TemporaryInstanceId
		{
			get
			{
				return InterceptionIndirect.ProcessStartTime.ToString("yyyyMMdd-hhmmss") + "," + AppDomain.CurrentDomain.FriendlyName;
			}
		}

		static ApplicationConfiguration()
		{
			_initialCurrentDirectory = Environment.CurrentDirectory;
		}

		internal static string GetInstanceName()
		{
			// For example, friendly name "app(1)#x" in process 42 gives "app[1]_x[42]".
			string str = AppDomain.CurrentDomain.FriendlyName.ToString().Replace('(', '[').Replace(')', ']').Replace('#', '_').Replace('/', '_').Replace('\\', '_');
			return str + "[" + InterceptionIndirect.ProcessId + "]";
		}

		internal static string ProcessName
		{
			get
			{
				return InterceptionIndirect.ProcessName;
			}
		}

		public static string ApplicationPath
		{
			get
			{
				if (string.IsNullOrEmpty(_applicationPath))
				{
					string profilerPath = AppConfig.GetProfilerPath();
					if (string.IsNullOrEmpty(profilerPath))
					{
						return "";
					}
					// Goes up two folders from the profiler file, so "C:\A\bin\p.dll" gives
					// "C:\A"; the "" results returned below are not cached.
					string directoryName = Path.GetDirectoryName(Path.GetDirectoryName(profilerPath));
					if (string.IsNullOrEmpty(directoryName))
					{
						return "";
					}
					DirectoryInfo directoryInfo = new DirectoryInfo(directoryName);
					_applicationPath = directoryInfo.FullName;
				}
				return _applicationPath;
			}
		}

		public static bool IsComplusApplication
		{
			get
			{
				// Nullable so the environment check runs once; any non-empty COMPLUS_GUID marks a
				// COM+ application.
				if (_isComplusApplication == null)
				{
					_isComplusApplication = false;
					string environmentVariable = EnvironmentIndirect.GetEnvironmentVariable("COMPLUS_GUID");
					if (!string.IsNullOrEmpty(environmentVariable))
					{
						_isComplusApplication = true;
					}
				}
				return _isComplusApplication.Value;
			}
		}

		public static string SitePath
		{
			get
			{
				if (string.IsNullOrEmpty(_sitePath))
				{
					try
					{
						// A non-null AppDomainAppId means ASP.NET hosts this domain. An exception
						// leaves the cache empty, and "" is returned until a later call succeeds.
						if (HttpRuntime.AppDomainAppId != null)
						{
							_sitePath = HttpRuntime.AppDomainAppPath;
						}
						else
						{
							_sitePath = AppDomain.CurrentDomain.BaseDirectory;
						}
					}
					catch
					{
					}
				}
				return _sitePath;
			}
		}

		private static string _netFrameworkDirectory = "";

		private static readonly string _initialCurrentDirectory = "";

		private static string _applicationPath = "";

		private static bool? _isComplusApplication;

		private static string _sitePath = "";
	}
}
