using System;
using System.IO;
using System.Runtime.InteropServices;

namespace aries.extension
{
	/// <summary>syslog(3) severity levels; the numbers are the ones defined in syslog.h.</summary>
	public enum SyslogPriority
	{
		LOG_EMERG = 0,
		LOG_ALERT = 1,
		LOG_CRIT = 2,
		LOG_ERR = 3,
		LOG_WARNING = 4,
		LOG_NOTICE = 5,
		LOG_INFO = 6,
		LOG_DEBUG = 7,
	}

	/// <summary>
	/// Platform helpers for the parts of the agent that have no managed API: the system log and
	/// the location of the native profiler library.
	/// </summary>
	public static class AriesLibExtension
	{
		const int LOG_PID = 0x01;
		const int LOG_USER = 1 << 3;

		[DllImport(GlobalConstants.LIBC_FILENAME)]
		static extern void openlog(IntPtr ident, int option, int facility);

		[DllImport(GlobalConstants.LIBC_FILENAME)]
		static extern void syslog(int priority, string format, string message);

		static readonly object _syslogLock = new object();

		// openlog keeps the ident pointer instead of copying it, so the string is allocated once
		// and never freed.
		static IntPtr _syslogIdent = IntPtr.Zero;

		/// <summary>
		/// On Linux the text goes to syslog under the product name with the user facility; it is
		/// passed as the argument of a "%s" format so that '%' in the text is not interpreted. On
		/// Windows it goes to OutputDebugString. Failures are swallowed, because this is the last
		/// resort for reporting errors.
		/// </summary>
		public static void WriteSyslog(SyslogPriority priority, string text)
		{
			try
			{
				if (ProfilerInterop.IsLinuxPlatform)
				{
					lock (_syslogLock)
					{
						if (_syslogIdent == IntPtr.Zero)
						{
							_syslogIdent = Marshal.StringToHGlobalAnsi(GlobalConstants.PRODUCT_NAME);
							openlog(_syslogIdent, LOG_PID, LOG_USER);
						}
					}
					syslog((int)priority, "%s", text ?? "");
				}
				else
				{
					SafeNativeMethod.OutputDebugString(text ?? "");
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The profiler library the runtime was told to load, CORECLR_PROFILER_PATH_64 (or _32)
		/// before CORECLR_PROFILER_PATH. When a library of that file name is mapped into this
		/// process, the mapped path from /proc/self/maps is returned, since that is the file the
		/// runtime actually loaded. Otherwise the configured path is returned if the file exists,
		/// and null when nothing is known.
		/// </summary>
		public static string GetCoreProfilerPath()
		{
			string path = EnvironmentIndirect.GetEnvironmentVariable((IntPtr.Size == 4) ? "CORECLR_PROFILER_PATH_32" : "CORECLR_PROFILER_PATH_64");
			if (string.IsNullOrEmpty(path))
			{
				path = EnvironmentIndirect.GetEnvironmentVariable("CORECLR_PROFILER_PATH");
			}
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}

			try
			{
				string fileName = Path.GetFileName(path);
				foreach (string line in File.ReadAllLines("/proc/self/maps"))
				{
					// The pathname is the last column and is the only one that starts with '/'.
					int index = line.IndexOf('/');
					if (index < 0)
					{
						continue;
					}
					string mapped = line.Substring(index);
					if (string.Equals(Path.GetFileName(mapped), fileName, StringComparison.Ordinal))
					{
						return mapped;
					}
				}
			}
			catch (Exception)
			{
			}

			return File.Exists(path) ? Path.GetFullPath(path) : null;
		}
	}
}
