/*
 * Exposes environment queries as static properties that cache their first non-empty result, so
 * later reads skip the system call. Missing environment variables come back as an empty string
 * rather than null, and the caches treat empty as not yet loaded.
 */
namespace aries.extension
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;

	public class EnvironmentIndirect
	{
		static bool? _isIgnoreConfigFile;

		public static bool IsIgnoreConfigFile
		{
			get
			{
				if (_isIgnoreConfigFile == null)
				{
					string value = EnvironmentIndirect.GetEnvironmentVariable("ARIES_IGNORE_CONF_FILE");
					// Only the exact value "1" enables this; unset or any other text means false,
					// and the result is kept for the life of the process.
					_isIgnoreConfigFile = value == "1";
				}
				return _isIgnoreConfigFile.Value;
			}
		}

		static string _machineName = "";

		public static string MachineName
		{
			get
			{
				if (string.IsNullOrEmpty(_machineName))
				{
					_machineName = Environment.MachineName;
				}
				return _machineName;
			}
		}

		static string[] _emptyStringArray = new string[0];

		public static string[] EmptyStringArray
		{
			get { return _emptyStringArray; }
		}

		static string _osVersion = "";

		public static string OSVersion
		{
			get
			{
				if (string.IsNullOrEmpty(_osVersion))
				{
					_osVersion = Environment.OSVersion.ToString();
				}
				return _osVersion;
			}
		}

		static string _currentClrVersion = "";

		public static string CurrentClrVersion
		{
			get
			{
				if (string.IsNullOrEmpty(_currentClrVersion))
				{
					_currentClrVersion = Environment.Version.ToString();
				}
				return _currentClrVersion;
			}
		}

		public static string InteropAssemblyPath
		{
			get
			{
				// Falls back to the ARIES_PROXY_DLL_PATH variable when the assembly has no
				// location; if both are empty, the lookup runs again on the next read.
				if (string.IsNullOrEmpty(_interopAssemblyPath))
				{
					_interopAssemblyPath = typeof(Interception).Assembly.Location;
					if (string.IsNullOrEmpty(_interopAssemblyPath))
					{
						_interopAssemblyPath = GetEnvironmentVariable("ARIES_PROXY_DLL_PATH");
					}
				}
				return _interopAssemblyPath;
			}
		}

		static string _interopAssemblyPath = "";

		public static ICollection GetEnvironmentVariables()
		{
			// Reads only process-level variables and returns just their names.
			IDictionary variables = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Process);

			return variables.Keys;
		}

		public static string GetEnvironmentVariable(string envName)
		{
			return Environment.GetEnvironmentVariable(envName) ?? "";
		}

		public static void SetEnvironmentVariable(string envName, string value)
		{
			Environment.SetEnvironmentVariable(envName, value);
		}

		static string _is64BitProcess = "";

		public static string Is64BitProcess
		{
			get
			{
				if (string.IsNullOrEmpty(_is64BitProcess))
				{
					// Stored as the text "True" or "False", so the empty-string check still works
					// as the not-yet-loaded marker.
					_is64BitProcess = Environment.Is64BitProcess.ToString();
				}
				return _is64BitProcess;
			}
		}
	}
}
