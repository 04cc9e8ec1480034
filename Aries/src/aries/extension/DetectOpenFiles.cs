using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace aries.extension
{
	/// <summary>
	/// Lists the files a process holds open: on Linux from the /proc/&lt;pid&gt;/fd links, on
	/// Windows from the system handle table. Each path is listed once.
	/// </summary>
	public static class DetectOpenFiles
	{
		const uint FILE_TYPE_DISK = 0x0001;
		const uint FILE_NAME_NORMALIZED = 0x0;
		// A name query on a synchronous pipe can block until its pending read finishes, so each
		// handle is queried on a worker and abandoned after this many milliseconds.
		const int NameQueryTimeout = 100;

		[DllImport(GlobalConstants.LIBC_FILENAME, SetLastError = true)]
		static extern IntPtr readlink(string path, byte[] buf, IntPtr bufsiz);

		/// <summary>
		/// Returns a FileInfo for each open regular file and, when includeDirectories is set, a
		/// DirectoryInfo for each open directory. Sockets, pipes and deleted files are skipped. An
		/// unreadable process yields an empty list.
		/// </summary>
		public static IEnumerable<FileSystemInfo> GetOpenFilesEnumerator(int pid, bool includeDirectories)
		{
			List<string> paths = new List<string>();
			try
			{
				if (ProfilerInterop.IsWindowsPlatform)
				{
					CollectWindowsPaths(pid, paths);
				}
				else
				{
					CollectLinuxPaths(pid, paths);
				}
			}
			catch (Exception)
			{
			}

			List<FileSystemInfo> result = new List<FileSystemInfo>();
			HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
			foreach (string path in paths)
			{
				if (!seen.Add(path))
				{
					continue;
				}
				if (File.Exists(path))
				{
					result.Add(new FileInfo(path));
				}
				else if (includeDirectories && Directory.Exists(path))
				{
					result.Add(new DirectoryInfo(path));
				}
			}
			return result;
		}

		static void CollectLinuxPaths(int pid, List<string> paths)
		{
			byte[] buffer = new byte[4096];
			foreach (string fd in Directory.GetFiles("/proc/" + pid.ToString() + "/fd"))
			{
				// A descriptor closed since the listing gives -1 and is skipped.
				long length = readlink(fd, buffer, new IntPtr(buffer.Length)).ToInt64();
				if (length <= 0)
				{
					continue;
				}
				string target = Encoding.UTF8.GetString(buffer, 0, (int)length);
				// Only file system objects have absolute targets; others read like "socket:[123]".
				if (target.StartsWith("/", StringComparison.Ordinal))
				{
					paths.Add(target);
				}
			}
		}

		static void CollectWindowsPaths(int pid, List<string> paths)
		{
			IntPtr process = SafeNativeMethod.OpenProcess(ProcessAccessRights.PROCESS_DUP_HANDLE, false, pid);
			if (process == IntPtr.Zero)
			{
				return;
			}

			int length = 0x10000;
			IntPtr buffer = Marshal.AllocHGlobal(length);
			try
			{
				NT_STATUS status;
				// The table can grow between calls, so the buffer is enlarged until it fits.
				while ((status = SafeNativeMethod.NtQuerySystemInformation(SYSTEM_INFORMATION_CLASS.SystemExtendedHandleInformation, buffer, length, out int needed)) == NT_STATUS.STATUS_INFO_LENGTH_MISMATCH)
				{
					Marshal.FreeHGlobal(buffer);
					length = Math.Max(needed, length * 2);
					buffer = Marshal.AllocHGlobal(length);
				}
				if (status != NT_STATUS.STATUS_SUCCESS)
				{
					return;
				}

				long count = Marshal.ReadIntPtr(buffer).ToInt64();
				int offset = Marshal.OffsetOf(typeof(SYSTEM_HANDLE_INFORMATION_EX), "Handles").ToInt32();
				int entrySize = Marshal.SizeOf(typeof(_SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX));
				// The table covers every process, so only the two needed fields are read per entry.
				int pidOffset = Marshal.OffsetOf(typeof(_SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX), "UniqueProcessId").ToInt32();
				int handleOffset = Marshal.OffsetOf(typeof(_SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX), "HandleValue").ToInt32();
				IntPtr currentProcess = SafeNativeMethod.GetCurrentProcess();

				for (long i = 0; i < count; i++)
				{
					IntPtr entryPtr = new IntPtr(buffer.ToInt64() + offset + i * entrySize);
					if (Marshal.ReadIntPtr(entryPtr, pidOffset).ToInt64() != pid)
					{
						continue;
					}

					IntPtr duplicate;
					if (!SafeNativeMethod.DuplicateHandle(process, Marshal.ReadIntPtr(entryPtr, handleOffset), currentProcess, out duplicate, 0, false, DuplicateHandleOptions.DUPLICATE_SAME_ACCESS))
					{
						continue;
					}

					string name = QueryDiskFileName(duplicate);
					if (name != null)
					{
						paths.Add(name);
					}
				}
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
				SafeNativeMethod.CloseHandle(process);
			}
		}

		/// <summary>
		/// Runs the query on a pool thread and waits a short time. The worker owns the duplicated
		/// handle and closes it when it finishes, so a query that is abandoned still releases it if
		/// it ever returns.
		/// </summary>
		static string QueryDiskFileName(IntPtr handle)
		{
			using (FileNameFromHandleState state = new FileNameFromHandleState(handle))
			{
				ThreadPool.QueueUserWorkItem(QueryDiskFileNameWorker, state);
				if (!state.WaitOne(NameQueryTimeout) || !state.RetValue)
				{
					return null;
				}
				return state.FileName;
			}
		}

		static void QueryDiskFileNameWorker(object o)
		{
			FileNameFromHandleState state = (FileNameFromHandleState)o;
			try
			{
				if (SafeNativeMethod.GetFileType(state.Handle) == FILE_TYPE_DISK)
				{
					StringBuilder name = new StringBuilder(1024);
					uint length = SafeNativeMethod.GetFinalPathNameByHandle(state.Handle, name, (uint)name.Capacity, FILE_NAME_NORMALIZED);
					if (length > 0 && length < name.Capacity)
					{
						state.FileName = ToDosPath(name.ToString());
						state.RetValue = true;
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				SafeNativeMethod.CloseHandle(state.Handle);
				try
				{
					// The waiter may have given up and disposed the state already.
					state.Set();
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>Strips the \\?\ prefix: \\?\C:\a becomes C:\a and \\?\UNC\s\x becomes \\s\x.</summary>
		static string ToDosPath(string path)
		{
			if (path.StartsWith(@"\\?\UNC\", StringComparison.OrdinalIgnoreCase))
			{
				return @"\\" + path.Substring(8);
			}
			if (path.StartsWith(@"\\?\", StringComparison.Ordinal))
			{
				return path.Substring(4);
			}
			return path;
		}
	}
}
