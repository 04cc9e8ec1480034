/*
 * Bridges to the native profiler library for thread, app-domain, loaded-class, rejit, GC-time,
 * detour and configuration calls. Each native export is imported twice, from the 32-bit and the
 * 64-bit DLL, and a private helper picks one by IntPtr.Size. Most public and internal wrappers
 * pass the static _clrId and catch exceptions, returning 0, false, an empty collection or nothing.
 * List results arrive in pinned managed byte buffers that are parsed here, either as fixed-size
 * ClrThreadInfo records or as a run of null-terminated UTF-16 strings.
 */
using System;
using System.Linq;
using System.Data.OleDb;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Security;
using System.Security.Permissions;
using aries.control;
using aries.net;

namespace aries.@extension
{
	[SecuritySafeCritical]
	[ReflectionPermission(SecurityAction.Assert, Unrestricted = true)]
	public class ProfilerInterop
	{
		/// <summary>
		/// Mirrors one native thread record with 1-byte packing. The 40-character UTF-16 name makes
		/// Marshal.SizeOf report 4 + 4 + 80 = 88 bytes. GetThreadStatus2 uses that size both as the
		/// record size passed to native code and as the stride when walking the buffer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
		public struct ClrThreadInfo
		{
			public int UnmanagedThreadId;

			public int CreatedReason;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
			public string threadName;
		}

		/// <summary>
		/// Exports come in pairs: the plain name binds AriesProfiler.dll for 32-bit processes, and
		/// the 64 suffix binds the same entry point in AriesProfiler64.dll.
		/// </summary>
		[DllImport("AriesProfiler.dll")]
		private static extern long GetStartedThreadCount(int clrId);

		[DllImport("AriesProfiler64.dll", EntryPoint = "GetStartedThreadCount")]
		private static extern long GetStartedThreadCount64(int clrId);

		[DllImport("AriesProfiler.dll")]
		private unsafe static extern IntPtr GetThreadStatus2(int clrId, byte* pByteBuffer, int bufLen, int recordSize, out int bufCount, out int totalThreadCount);

		[DllImport("AriesProfiler64.dll", EntryPoint = "GetThreadStatus2")]
		private unsafe static extern IntPtr GetThreadStatus2_64(int clrId, byte* pByteBuffer, int bufLen, int recordSize, out int bufCount, out int totalThreadCount);

		/// <summary>
		/// Gives the OS id of the calling thread, which is the id OpenThread in
		/// GetWindowsThreadTime expects, not a managed thread id.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
		public static extern int GetOSThreadId();

		[DllImport("AriesProfiler.dll")]
		private static extern long GetAppDomainID(int clrId);

		[DllImport("AriesProfiler64.dll", EntryPoint = "GetAppDomainID")]
		private static extern long GetAppDomainID64(int clrId);

		[DllImport("AriesProfiler.dll")]
		private static extern int IsLoadedClass(int clrId, long appDomainId, long typeId);

		[DllImport("AriesProfiler64.dll", EntryPoint = "IsLoadedClass")]
		private static extern int IsLoadedClass64(int clrId, long appDomainId, long typeId);

		[DllImport("AriesProfiler.dll")]
		private unsafe static extern IntPtr GetLoadedClass2(int clrId, long appDomainId, int lastIndex, byte* pByteBuffer, int bufLen, out int outIndex);

		[DllImport("AriesProfiler64.dll", EntryPoint = "GetLoadedClass2")]
		private unsafe static extern IntPtr GetLoadedClass2_64(int clrId, long appDomainId, int lastIndex, byte* pByteBuffer, int bufLen, out int outIndex);

		[DllImport("AriesProfiler.dll")]
		private static extern int IsRejitEnabled(int clrId);

		[DllImport("AriesProfiler64.dll", EntryPoint = "IsRejitEnabled")]
		private static extern int IsRejitEnabled64(int clrId);

		[DllImport("AriesProfiler.dll", CharSet = CharSet.Unicode)]
		private static extern void RefreshProfileSet(int clrId, string serverConfig);

		[DllImport("AriesProfiler64.dll", EntryPoint = "RefreshProfileSet", CharSet = CharSet.Unicode)]
		private static extern void RefreshProfileSet64(int clrId, string serverConfig);

		[DllImport("AriesProfiler.dll")]
		private static extern void RequestRejitArray(int clrId, int count, long[] moduleId, int[] methodId);

		[DllImport("AriesProfiler64.dll", EntryPoint = "RequestRejitArray")]
		private static extern void RequestRejitArray64(int clrId, int count, long[] moduleId, int[] methodId);

		[DllImport("AriesProfiler.dll")]
		private static extern bool IsBatchMode(int clrId);

		[DllImport("AriesProfiler64.dll", EntryPoint = "IsBatchMode")]
		private static extern bool IsBatchMode64(int clrId);

		[DllImport("AriesProfiler.dll")]
		private static extern long GetGCTime(int clrId);

		[DllImport("AriesProfiler64.dll", EntryPoint = "GetGCTime")]
		private static extern long GetGCTime64(int clrId);

		[DllImport("AriesProfiler.dll")]
		private static extern void TryGetFunctionInfo(int clrId, [MarshalAs(UnmanagedType.Interface)] [In] object objDataImport, [In] long functionID, out long moduleID, out bool jitted, out bool mayChanged, out bool added, out bool removed);

		[DllImport("AriesProfiler64.dll", EntryPoint = "TryGetFunctionInfo")]
		private static extern void TryGetFunctionInfo64(int clrId, [MarshalAs(UnmanagedType.Interface)] [In] object objDataImport, [In] long functionID, out long moduleID, out bool jitted, out bool mayChanged, out bool added, out bool removed);

		[DllImport("AriesProfiler.dll")]
		private static extern int EnableDetour(int clrId, int enable);

		[DllImport("AriesProfiler64.dll", EntryPoint = "EnableDetour")]
		private static extern int EnableDetour64(int clrId, int enable);

		[DllImport("AriesProfiler.dll", CharSet = CharSet.Unicode)]
		private static extern void SetConfValue(int clrId, string key, string value);

		[DllImport("AriesProfiler64.dll", EntryPoint = "SetConfValue", CharSet = CharSet.Unicode)]
		private static extern void SetConfValue64(int clrId, string key, string value);

		public static bool IsWindowsPlatform
		{
			get
			{
				return _platform == SupportedPlatform.Windows;
			}
		}

		public static bool IsInContainer
		{
			get
			{
				return _isInContainer;
			}
		}

		public static bool IsLinuxPlatform
		{
			get
			{
				return _platform == SupportedPlatform.Linux;
			}
		}

		/// <summary>
		/// On Windows %ALLUSERSPROFILE% is expanded from the environment; elsewhere a fixed path
		/// under /var/run is used.
		/// </summary>
		public static string UnixDomainSocketFilePath
		{
			get
			{
				string result;
				if (IsWindowsPlatform)
				{
					result = Environment.ExpandEnvironmentVariables("%ALLUSERSPROFILE%\\valrebex_aries\\ariesd.sock");
				}
				else
				{
					result = "/var/run/valrebex_aries/ariesd.sock";
				}
				return result;
			}
		}

		static ProfilerInterop()
		{
			try
			{
				// Packs the runtime version as major in the high 16 bits and minor in the low 16,
				// so 4.0 gives 4 << 16 = 262144. If this throws, the id stays 0.
				_clrId = (Environment.Version.Major << 16 | Environment.Version.Minor);
			}
			catch
			{
			}
		}

		/// <summary>
		/// The native call returns two 32-bit counts in one long, so 0x0000000500000003 yields
		/// threadCount 5 and threadStarted 3. A failure leaves counts at 0, so both outputs are 0.
		/// </summary>
		public static void GetStartedThreadCount(out int threadCount, out int threadStarted)
		{
			threadCount = 0;
			threadStarted = 0;
			long counts = 0L;
			try
			{
				counts = GetWindowsStartedThreadCount(_clrId);
			}
			catch
			{
			}
			// -4294967296L is 0xFFFFFFFF00000000, so only the high half is kept before the shift.
			threadCount = (int)((counts & -4294967296L) >> 32);
			threadStarted = (int)(counts & 4294967295L);
		}

		private static long GetWindowsStartedThreadCount(int clrId)
		{
			long result;
			// IntPtr.Size is 4 in a 32-bit process, which selects the 32-bit DLL; any other size
			// selects the 64-bit one.
			if (IntPtr.Size == 4)
			{
				result = GetStartedThreadCount(clrId);
			}
			else
			{
				result = GetStartedThreadCount64(clrId);
			}
			return result;
		}

		private unsafe static IntPtr GetWindowsThreadStatus2(int clrId, byte* pByteBuffer, int bufLen, int recordSize, out int bufCount, out int created)
		{
			IntPtr result;
			if (IntPtr.Size == 4)
			{
				result = GetThreadStatus2(clrId, pByteBuffer, bufLen, recordSize, out bufCount, out created);
			}
			else
			{
				result = GetThreadStatus2_64(clrId, pByteBuffer, bufLen, recordSize, out bufCount, out created);
			}
			return result;
		}

		public unsafe static Dictionary<long, string> GetThreadStatus2(out long totalThreadCreated)
		{
			totalThreadCreated = 0L;
			Dictionary<long, string> dictionary = new Dictionary<long, string>();
			int created = 0;
			int recordSize = 0;
			recordSize = Marshal.SizeOf(typeof(ProfilerInterop.ClrThreadInfo));
			int threadCount = Process.GetCurrentProcess().Threads.Count;
			// Allows twice the current OS thread count in records, so 30 threads give 60 × 88 =
			// 5280 bytes; native code reports how many it filled in recordCount.
			int bufLen = recordSize * (threadCount * 2);
			byte[] array = new byte[bufLen];
			try
			{
				fixed (byte* pByteBuffer = array)
				{
					int recordCount;
					GetWindowsThreadStatus2(_clrId, pByteBuffer, bufLen, recordSize, out recordCount, out created);
					IntPtr ptr = new IntPtr((void*)pByteBuffer);
					// Walks recordCount records of recordSize bytes each. A duplicate thread id
					// makes Dictionary.Add throw, and the catch below keeps what was collected so
					// far.
					for (int i = 0; i < recordCount; i++)
					{
						object obj = Marshal.PtrToStructure(ptr, typeof(ProfilerInterop.ClrThreadInfo));
						if (obj == null)
						{
							break;
						}
						ProfilerInterop.ClrThreadInfo clrThreadInfo = (ProfilerInterop.ClrThreadInfo)obj;
						dictionary.Add((long)clrThreadInfo.UnmanagedThreadId, clrThreadInfo.threadName);
						ptr = new IntPtr(ptr.ToInt64() + (long)recordSize);
					}
				}
			}
			catch
			{
			}
			finally
			{
				// Runs even after a failure, so the caller gets the created count native code
				// reported, or 0 if the call never returned.
				totalThreadCreated = (long)created;
			}
			return dictionary;
		}

		private static long GetWindowsThreadTime(int tid)
		{
			IntPtr thread = IntPtr.Zero;
			long result;
			try
			{
				thread = SafeNativeMethod.OpenThread(ThreadAccess.QUERY_INFORMATION, false, (uint)tid);
				long creationTime;
				long userTime;
				long kernelTime;
				long exitTime;
				if (thread != IntPtr.Zero && SafeNativeMethod.GetThreadTimes(thread, out creationTime, out exitTime, out kernelTime, out userTime))
				{
					// GetThreadTimes reports 100-nanosecond units, and dividing by 10000 gives
					// milliseconds. Each part is truncated before adding, so kernel 25,000,000 and
					// user 5,004,000 give 2500 + 500 = 3000.
					result = kernelTime / 10000L + userTime / 10000L;
				}
				else
				{
					result = 0L;
				}
			}
			finally
			{
				// The handle is closed whether or not the times could be read; a failed open
				// leaves it zero and the result 0.
				if (thread != IntPtr.Zero)
				{
					SafeNativeMethod.CloseHandle(thread);
				}
			}
			return result;
		}

		public static long getThreadCpuTime(bool profileCpu, int tid = 0)
		{
			long result;
			if (!profileCpu)
			{
				result = 0L;
			}
			else
			{
				// A tid of 0 or less means the calling thread, looked up by its OS id.
				if (tid <= 0)
				{
					tid = GetThisThreadId();
				}
				result = GetWindowsThreadTime(tid);
			}
			return result;
		}

		[SecuritySafeCritical]
		public static int GetThisThreadId()
		{
			return ProfilerInterop.GetOSThreadId();
		}

		private static long GetWindowsAppDomainID(int clrId)
		{
			long result;
			if (IntPtr.Size == 4)
			{
				result = GetAppDomainID(clrId);
			}
			else
			{
				result = GetAppDomainID64(clrId);
			}
			return result;
		}

		internal static long GetAppDomainID()
		{
			long result;
			try
			{
				result = GetWindowsAppDomainID(_clrId);
			}
			catch
			{
				// Callers see 0 when the native library cannot be called.
				result = 0;
			}
			return result;
		}

		private static bool IsWindowsLoadedClass(int clrId, long appDomainId, long typeId)
		{
			bool result;
			if (IntPtr.Size == 4)
			{
				// Only a native return of exactly 1 counts as loaded; any other value is false.
				result = (1 == IsLoadedClass(clrId, appDomainId, typeId));
			}
			else
			{
				result = (1 == IsLoadedClass64(clrId, appDomainId, typeId));
			}
			return result;
		}

		internal static bool IsLoadedClass(long appDomainId, long typeId)
		{
			bool result;
			try
			{
				result = IsWindowsLoadedClass(_clrId, appDomainId, typeId);
			}
			catch
			{
				result = false;
			}
			return result;
		}

		private unsafe static IntPtr GetWindowsLoadedClass2(int clrId, long appDomainId, int lastIndex, byte* pByteBuffer, int bufLen, out int outIndex)
		{
			IntPtr result;
			if (IntPtr.Size == 4)
			{
				result = GetLoadedClass2(clrId, appDomainId, lastIndex, pByteBuffer, bufLen, out outIndex);
			}
			else
			{
				result = GetLoadedClass2_64(clrId, appDomainId, lastIndex, pByteBuffer, bufLen, out outIndex);
			}
			return result;
		}

		internal unsafe static List<LoadClassItem> GetLoadedClass2(long appDomainId, int lastIndex, out int outIndex)
		{
			IntPtr cursor = IntPtr.Zero;
			List<LoadClassItem> list = new List<LoadClassItem>();
			// Preset to lastIndex, so the out value is defined even if the native call throws.
			outIndex = lastIndex;
			int bufLen = 8192;
			byte[] array = new byte[bufLen];
			try
			{
				fixed (byte* pByteBuffer = array)
				{
					// The zero-initialised 8192-byte buffer is filled by native code, which takes
					// lastIndex and reports outIndex. The buffer is parsed below as
					// null-terminated UTF-16 entries "hexId,typeName", and an empty string ends
					// the list.
					GetWindowsLoadedClass2(_clrId, appDomainId, lastIndex, pByteBuffer, bufLen, out outIndex);
					cursor = new IntPtr((void*)pByteBuffer);
					while (true)
					{
						string text = PullString(ref cursor);
						if (string.IsNullOrEmpty(text))
						{
							break;
						}
						int comma = text.IndexOf(',');
						if (comma != -1)
						{
							long id;
							// The part before the first comma is read as hex, so
							// "1A2B,System.String" gives module id 6699 and type "System.String".
							// Entries without a comma or with a non-hex id are skipped.
							if (long.TryParse(StringExtension.substring(text, 0, comma), NumberStyles.HexNumber, null, out id))
							{
								list.Add(new LoadClassItem(id, StringExtension.substring(text, comma + 1, -1)));
							}
						}
					}
					return list;
				}
			}
			catch
			{
			}
			return list;
		}

		internal static bool IsRejitEnabled()
		{
			bool result = false;
			// The configuration switch is checked first, so the native library is not called when
			// rejit is turned off.
			if (!ConfValue.s_enable_rejit)
			{
				result = false;
			}
			else
			{
				try
				{
					result = IsWindowsRejitEnabled(_clrId);
				}
				catch
				{
				}
			}
			return result;
		}

		private static bool IsWindowsRejitEnabled(int clrId)
		{
			bool result;
			if (IntPtr.Size == 4)
			{
				result = (IsRejitEnabled(clrId) == 1);
			}
			else
			{
				result = (IsRejitEnabled64(clrId) == 1);
			}
			return result;
		}

		private static void RefreshWindowsProfileSet(int clrId, string serverConfig)
		{
			if (IntPtr.Size == 4)
			{
				RefreshProfileSet(clrId, serverConfig);
			}
			else
			{
				RefreshProfileSet64(clrId, serverConfig);
			}
		}

		internal static void RefreshProfileSet(string serverConfig)
		{
			try
			{
				// The call is dropped silently unless NetManager reports an opened session.
				if (NetManager.Instance.NetworkState == NetworkState.SessionOpened)
				{
					RefreshWindowsProfileSet(_clrId, serverConfig);
				}
			}
			catch
			{
			}
		}

		private static void RequestWindowsRejitArray(int clrId, int count, List<long> newModuleIdList, List<int> newFuncIdList)
		{
			if (IntPtr.Size == 4)
			{
				ProfilerInterop.RequestRejitArray(clrId, count, newModuleIdList.ToArray(), newFuncIdList.ToArray());
			}
			else
			{
				RequestRejitArray64(clrId, count, newModuleIdList.ToArray(), newFuncIdList.ToArray());
			}
		}

		internal static void RequestRejitArray(List<long> newModuleIdList, List<int> newFuncIdList)
		{
			int count = newModuleIdList.Count;
			// Module and method ids are paired by index, so lists of different lengths are ignored
			// without any native call.
			if (count == newFuncIdList.Count)
			{
				try
				{
					RequestWindowsRejitArray(_clrId, count, newModuleIdList, newFuncIdList);
				}
				catch
				{
				}
			}
		}

		internal static bool IsBatchMode()
		{
			bool result;
			try
			{
				result = IsWindowsBatchMode(_clrId);
			}
			catch
			{
				result = false;
			}
			return result;
		}

		private static bool IsWindowsBatchMode(int clrId)
		{
			bool result;
			if (IntPtr.Size == 4)
			{
				result = IsBatchMode(clrId);
			}
			else
			{
				result = IsBatchMode64(clrId);
			}
			return result;
		}

		internal static long GetGCTime()
		{
			long windowsGCTime;
			try
			{
				windowsGCTime = GetWindowsGCTime(_clrId);
			}
			catch
			{
				windowsGCTime = 0L;
			}
			return windowsGCTime;
		}

		private static long GetWindowsGCTime(int clrId)
		{
			long result;
			if (IntPtr.Size == 4)
			{
				result = GetGCTime(clrId);
			}
			else
			{
				result = GetGCTime64(clrId);
			}
			return result;
		}

		private static void TryGetWindowsFunctionInfo(int clrId, object metaImport, long functionID, out long moduleID, out bool jitted, out bool mayChanged, out bool added, out bool removed)
		{
			if (IntPtr.Size == 4)
			{
				TryGetFunctionInfo(clrId, metaImport, functionID, out moduleID, out jitted, out mayChanged, out added, out removed);
			}
			else
			{
				TryGetFunctionInfo64(clrId, metaImport, functionID, out moduleID, out jitted, out mayChanged, out added, out removed);
			}
		}

		internal static bool TryGetFunctionInfo(object metaImport, long functionID, out long moduleID, out bool jitted, out bool mayChanged, out bool added, out bool removed)
		{
			moduleID = 0L;
			jitted = false;
			mayChanged = false;
			added = false;
			removed = false;
			try
			{
				TryGetWindowsFunctionInfo(_clrId, metaImport, functionID, out moduleID, out jitted, out mayChanged, out added, out removed);
				// Success depends only on a non-zero module id; the flags are passed through as
				// native code set them.
				return moduleID != 0L;
			}
			catch
			{
			}
			return false;
		}

		private static void EnableWindowsDetour(int clrId, int enable)
		{
			if (IntPtr.Size == 4)
			{
				EnableDetour(clrId, enable);
			}
			else
			{
				EnableDetour64(clrId, enable);
			}
		}

		internal static void EnableDetour(bool enable)
		{
			// The native side takes the flag as 1 or 0.
			int flag = enable ? 1 : 0;
			try
			{
				EnableWindowsDetour(_clrId, flag);
			}
			catch
			{
			}
		}

		private static string PullString(ref IntPtr ptr)
		{
			// Reads one null-terminated UTF-16 string and moves ptr past it and its terminator by
			// (length + 1) × 2 bytes, so "ab" advances 6 bytes. An empty string leaves ptr in
			// place, which is how GetLoadedClass2 finds the end.
			string text = Marshal.PtrToStringUni(ptr);
			if (string.IsNullOrEmpty(text))
			{
				text = "";
			}
			else
			{
				ptr = new IntPtr(ptr.ToInt64() + (long)((text.Length + 1) * 2));
			}
			return text;
		}

		public static string GetBuildTime()
		{
			return EnvironmentIndirect.GetEnvironmentVariable("ARIES_BUILDTIME");
		}

		private static void SetNativeConfValue(int clrId, string key, string value)
		{
			if (IntPtr.Size == 4)
			{
				SetConfValue(clrId, key, value);
			}
			else
			{
				SetConfValue64(clrId, key, value);
			}
		}

		internal static void SetNativeConfValue(string key, string value)
		{
			try
			{
				// As with RefreshProfileSet, values are pushed only while the session is open.
				if (NetManager.Instance.NetworkState == NetworkState.SessionOpened)
				{
					SetNativeConfValue(_clrId, key, value);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Identifies the runtime to the native library and is passed as the first argument of
		/// every native call.
		/// </summary>
		private static readonly int _clrId;

		/// <summary>
		/// Set once from the running OS: Linux when the platform is Unix, Windows otherwise.
		/// </summary>
		private static readonly SupportedPlatform _platform = (Environment.OSVersion.Platform == PlatformID.Unix) ? SupportedPlatform.Linux : SupportedPlatform.Windows;

		private static readonly bool _isInContainer = false;
	}
}
