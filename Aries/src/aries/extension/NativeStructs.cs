using System;
using System.Runtime.InteropServices;

namespace aries.extension
{
	// Win32 and NT declarations used through SafeNativeMethod; they are filled only on Windows.

	public enum SupportedPlatform
	{
		Windows,
		Linux,
	}

	/// <summary>SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION, one per logical processor, in 100 ns units.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION
	{
		public long IdleTime;
		public long KernelTime;
		public long UserTime;
		public long DpcTime;
		public long InterruptTime;
		public uint InterruptCount;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct MEMORYSTATUSEX
	{
		public uint dwLength;
		public uint dwMemoryLoad;
		public ulong ullTotalPhys;
		public ulong ullAvailPhys;
		public ulong ullTotalPageFile;
		public ulong ullAvailPageFile;
		public ulong ullTotalVirtual;
		public ulong ullAvailVirtual;
		public ulong ullAvailExtendedVirtual;

		/// <summary>GlobalMemoryStatusEx requires dwLength to hold the size of the structure.</summary>
		public void Initialize()
		{
			dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct _SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX
	{
		public IntPtr Object;
		public IntPtr UniqueProcessId;
		public IntPtr HandleValue;
		public uint GrantedAccess;
		public ushort CreatorBackTraceIndex;
		public ushort ObjectTypeIndex;
		public uint HandleAttributes;
		public uint Reserved;
	}

	public enum PROCESSOR_CACHE_TYPE
	{
		CacheUnified,
		CacheInstruction,
		CacheData,
		CacheTrace,
	}

	/// <summary>NTSTATUS codes returned by the ntdll calls.</summary>
	public enum NT_STATUS : uint
	{
		STATUS_SUCCESS = 0x00000000,
		STATUS_UNSUCCESSFUL = 0xC0000001,
		STATUS_INFO_LENGTH_MISMATCH = 0xC0000004,
	}

	/// <summary>Information classes passed to NtQuerySystemInformation.</summary>
	public enum SYSTEM_INFORMATION_CLASS
	{
		SystemProcessorPerformanceInformation = 8,
		SystemExtendedHandleInformation = 64,
	}

	/// <summary>Thread access rights for OpenThread.</summary>
	[Flags]
	public enum ThreadAccess : uint
	{
		QUERY_INFORMATION = 0x0040,
	}

	/// <summary>Process access rights for OpenProcess.</summary>
	[Flags]
	public enum ProcessAccessRights : uint
	{
		PROCESS_DUP_HANDLE = 0x0040,
		PROCESS_QUERY_INFORMATION = 0x0400,
	}

	/// <summary>
	/// One record of GetLogicalProcessorInformation. The union that follows Relationship is
	/// not read, so it is kept as two 64-bit slots to give the native size (24 bytes on 32-bit,
	/// 32 bytes on 64-bit).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct SYSTEM_LOGICAL_PROCESSOR_INFORMATION
	{
		public UIntPtr ProcessorMask;
		public LOGICAL_PROCESSOR_RELATIONSHIP Relationship;
		public ulong Reserved0;
		public ulong Reserved1;
	}
}
