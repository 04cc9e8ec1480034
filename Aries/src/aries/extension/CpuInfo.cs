using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace aries.extension
{
	/// <summary>
	/// Processor topology: physical packages (sockets), physical cores and logical processors.
	/// </summary>
	public static class CpuInfo
	{
		/// <summary>
		/// On Windows the counts come from GetLogicalProcessorInformation, on Linux from
		/// /proc/cpuinfo. A count that cannot be read is left as follows: packages 0, cores equal to
		/// the logical count, and the logical count Environment.ProcessorCount.
		/// </summary>
		public static void GetCoreCount(out int cpuCount, out int coreCount, out int logicalCount)
		{
			cpuCount = 0;
			coreCount = 0;
			logicalCount = 0;

			try
			{
				if (ProfilerInterop.IsWindowsPlatform)
				{
					ReadWindows(ref cpuCount, ref coreCount, ref logicalCount);
				}
				else if (ProfilerInterop.IsLinuxPlatform)
				{
					ReadLinux(ref cpuCount, ref coreCount, ref logicalCount);
				}
			}
			catch (Exception)
			{
			}

			if (logicalCount <= 0)
			{
				logicalCount = Environment.ProcessorCount;
			}
			if (coreCount <= 0)
			{
				coreCount = logicalCount;
			}
		}

		static void ReadWindows(ref int cpuCount, ref int coreCount, ref int logicalCount)
		{
			uint length = 0;
			SafeNativeMethod.GetLogicalProcessorInformation(IntPtr.Zero, ref length);
			if (length == 0)
			{
				return;
			}

			IntPtr buffer = Marshal.AllocHGlobal((int)length);
			try
			{
				if (!SafeNativeMethod.GetLogicalProcessorInformation(buffer, ref length))
				{
					return;
				}

				int size = Marshal.SizeOf(typeof(SYSTEM_LOGICAL_PROCESSOR_INFORMATION));
				for (int offset = 0; offset + size <= (int)length; offset += size)
				{
					var info = (SYSTEM_LOGICAL_PROCESSOR_INFORMATION)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + offset), typeof(SYSTEM_LOGICAL_PROCESSOR_INFORMATION));
					switch (info.Relationship)
					{
						case LOGICAL_PROCESSOR_RELATIONSHIP.RelationProcessorPackage:
							cpuCount++;
							break;
						case LOGICAL_PROCESSOR_RELATIONSHIP.ProcessorCore:
							coreCount++;
							// Each set bit of the mask is one logical processor of this core.
							for (ulong mask = info.ProcessorMask.ToUInt64(); mask != 0; mask &= mask - 1)
							{
								logicalCount++;
							}
							break;
					}
				}
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

		/// <summary>
		/// Each "processor" line is one logical processor; packages are the distinct "physical id"
		/// values and cores the distinct (physical id, core id) pairs. Kernels that omit these
		/// fields (for example on many ARM systems) leave packages and cores unknown.
		/// </summary>
		static void ReadLinux(ref int cpuCount, ref int coreCount, ref int logicalCount)
		{
			HashSet<string> packages = new HashSet<string>();
			HashSet<string> cores = new HashSet<string>();
			string physicalId = null;

			foreach (string line in File.ReadAllLines("/proc/cpuinfo"))
			{
				int colon = line.IndexOf(':');
				if (colon < 0)
				{
					continue;
				}
				string key = line.Substring(0, colon).Trim();
				string value = line.Substring(colon + 1).Trim();

				if (key == "processor")
				{
					logicalCount++;
					physicalId = null;
				}
				else if (key == "physical id")
				{
					physicalId = value;
					packages.Add(value);
				}
				else if (key == "core id" && physicalId != null)
				{
					cores.Add(physicalId + ":" + value);
				}
			}

			cpuCount = packages.Count;
			coreCount = cores.Count;
		}
	}
}
