using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace aries.extension
{
	/// <summary>
	/// Win32 and NT entry points. They exist only on Windows, so every caller checks the platform
	/// before calling.
	/// </summary>
	internal static class SafeNativeMethod
	{
		[DllImport("kernel32.dll")]
		internal static extern bool IsDebuggerPresent();

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		internal static extern void OutputDebugString(string lpOutputString);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool CloseHandle(IntPtr hObject);

		[DllImport("kernel32.dll")]
		internal static extern IntPtr GetCurrentProcess();

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern IntPtr OpenProcess(ProcessAccessRights dwDesiredAccess, bool bInheritHandle, int dwProcessId);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern IntPtr OpenThread(ThreadAccess dwDesiredAccess, bool bInheritHandle, uint dwThreadId);

		/// <summary>Times are FILETIME values, 100 ns units; kernel time includes idle time.</summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool GetSystemTimes(out FILETIME lpIdleTime, out FILETIME lpKernelTime, out FILETIME lpUserTime);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool GetProcessTimes(IntPtr hProcess, out FILETIME lpCreationTime, out FILETIME lpExitTime, out FILETIME lpKernelTime, out FILETIME lpUserTime);

		/// <summary>Each FILETIME is received as one 64-bit count of 100 ns units.</summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool GetThreadTimes(IntPtr hThread, out long lpCreationTime, out long lpExitTime, out long lpKernelTime, out long lpUserTime);

		/// <summary>
		/// With a zero buffer it fails with ERROR_INSUFFICIENT_BUFFER and sets returnLength to the
		/// size needed.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool GetLogicalProcessorInformation(IntPtr buffer, ref uint returnLength);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool DuplicateHandle(IntPtr hSourceProcessHandle, IntPtr hSourceHandle, IntPtr hTargetProcessHandle, out IntPtr lpTargetHandle, uint dwDesiredAccess, bool bInheritHandle, DuplicateHandleOptions dwOptions);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern uint GetFileType(IntPtr hFile);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern uint GetFinalPathNameByHandle(IntPtr hFile, StringBuilder lpszFilePath, uint cchFilePath, uint dwFlags);

		[DllImport("ntdll.dll")]
		internal static extern NT_STATUS NtQuerySystemInformation(SYSTEM_INFORMATION_CLASS SystemInformationClass, IntPtr SystemInformation, int SystemInformationLength, out int ReturnLength);

		[DllImport("dbghelp.dll", SetLastError = true)]
		internal static extern bool MiniDumpWriteDump(IntPtr hProcess, int processId, SafeFileHandle hFile, uint dumpType, IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);
	}
}
