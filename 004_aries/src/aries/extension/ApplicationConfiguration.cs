/*
 * Exposes facts about the hosting process and domain as static properties. The current directory
 * is captured once, when the type initializes. The application path, COM+ flag and site path are
 * worked out on first read and kept in static fields. An empty path is not kept, so a later read
 * tries again.
 */
namespace aries.@extension
{
	using System;
	using System.IO;
	using System.Web;

	using aries.control;
	using aries.@extension.IIS;

	using static aries.control.AppConfig;

	public class ApplicationConfiguration
	{
		private static readonly string _initialCurrentDirectory = "";
		private static string _applicationPath = "";
		private static bool? _isComplusApplication;
		private static string _sitePath = "";

		internal static string GetNetFrameworkDirectory()
		{
			return "";
		}

		public static string InitialCurrentDirectory
		{
			get { return _initialCurrentDirectory; }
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
			// Example: a domain named "app(1)/x" in process 42 becomes "app[1]_x[42]".
			return AppDomain.CurrentDomain.FriendlyName.ToString().Replace('(', '[').Replace(')', ']').Replace('#', '_').Replace('/', '_').Replace('\\', '_') + "[" + InterceptionIndirect.ProcessId.ToString() + "]";
		}

		internal static string ProcessName
		{
			get { return InterceptionIndirect.ProcessName; }
		}

		public static string ApplicationPath
		{
			get
			{
				if (string.IsNullOrEmpty(_applicationPath))
				{
					var profilerPath = AppConfig.GetProfilerPath();
					if (string.IsNullOrEmpty(profilerPath))
						return "";
					
					// Takes the grandparent directory of the profiler file, so "/opt/a/bin/p.so"
					// gives "/opt/a".
					var path = Path.GetDirectoryName(Path.GetDirectoryName(profilerPath));
					if (string.IsNullOrEmpty(path))
						return "";

					_applicationPath = new DirectoryInfo(path).FullName;
				}
				return _applicationPath;
			}
		}

		public static bool IsComplusApplication
		{
			get
			{
				if (!_isComplusApplication.HasValue)
				{
					// Any non-empty COMPLUS_GUID counts as a COM+ application, and the result,
					// true or false, is kept after the first read.
					_isComplusApplication = false;
					string env = EnvironmentIndirect.GetEnvironmentVariable("COMPLUS_GUID");
					if (!string.IsNullOrEmpty(env))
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
						// If BaseDirectory throws, the empty value is returned and the next read
						// tries again.
						_sitePath = AppDomain.CurrentDomain.BaseDirectory;
					}
					catch { }
				}
				return _sitePath;
			}
		}
	}
}
