using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace aries.extension
{
	/// <summary>
	/// Writes a full memory dump of a process. Callers judge success by whether the file exists,
	/// so a failed attempt leaves no file behind.
	/// </summary>
	public static class MinidumpWriter
	{
		// MINIDUMP_TYPE.MiniDumpWithFullMemory
		const uint MiniDumpWithFullMemory = 0x00000002;

		// prctl(2) option that names the process allowed to ptrace the caller when the Yama
		// security module restricts ptrace to descendants.
		const int PR_SET_PTRACER = 0x59616d61;

		[DllImport(GlobalConstants.LIBC_FILENAME, SetLastError = true)]
		static extern int prctl(int option, IntPtr arg2, IntPtr arg3, IntPtr arg4, IntPtr arg5);

		/// <summary>
		/// On Windows the dump is written with MiniDumpWriteDump. Elsewhere the runtime's createdump
		/// tool, which sits in the runtime directory, is run for a full dump; a runtime without it
		/// (for example Mono) produces no dump. Returns true when the dump file was written.
		/// </summary>
		public static bool MakeDump(string path, int pid)
		{
			try
			{
				if (ProfilerInterop.IsWindowsPlatform)
				{
					return WriteWindowsDump(path, pid);
				}
				return RunCreateDump(path, pid);
			}
			catch (Exception)
			{
				return false;
			}
		}

		static bool WriteWindowsDump(string path, int pid)
		{
			bool written = false;
			using (Process process = Process.GetProcessById(pid))
			{
				try
				{
					using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
					{
						written = SafeNativeMethod.MiniDumpWriteDump(process.Handle, pid, stream.SafeFileHandle, MiniDumpWithFullMemory, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
					}
				}
				finally
				{
					if (!written)
					{
						File.Delete(path);
					}
				}
			}
			return written;
		}

		static bool RunCreateDump(string path, int pid)
		{
			string createdump = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "createdump");
			if (!File.Exists(createdump))
			{
				return false;
			}

			ProcessStartInfo startInfo = new ProcessStartInfo
			{
				FileName = createdump,
				// -u: full dump, --name: output file.
				Arguments = "-u --name \"" + path.Replace("\"", "\\\"") + "\" " + pid.ToString(),
				UseShellExecute = false,
				CreateNoWindow = true,
				// Its progress messages must not reach the monitored application's console.
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};

			bool self;
			using (Process current = Process.GetCurrentProcess())
			{
				self = pid == current.Id;
			}
			using (Process process = Process.Start(startInfo))
			{
				if (self)
				{
					// createdump is a child of this process, and a child may not ptrace its parent
					// under Yama unless the parent names it. Where Yama is absent this fails
					// harmlessly.
					prctl(PR_SET_PTRACER, new IntPtr(process.Id), IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
				}
				// Both pipes are drained so that a full pipe cannot stall the tool.
				process.BeginErrorReadLine();
				process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				if (self)
				{
					prctl(PR_SET_PTRACER, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
				}
				return process.ExitCode == 0 && File.Exists(path);
			}
		}
	}
}
