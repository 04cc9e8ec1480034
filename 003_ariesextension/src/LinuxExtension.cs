using System;
using System.Runtime.InteropServices;

namespace aries.extension
{
    /// <summary>
    /// A timespec is a structure which holds a length of time.
    /// </summary>
    public struct timespec
    {
        /// <summary>
        /// Both fields are 64-bit, matching the timespec layout on 64-bit Linux.
        /// </summary>
        private long tv_sec;  /* seconds */
        private long tv_nsec; /* and nanoseconds */

        /// <summary>
        /// Get the total milliseconds.
        /// </summary>
        /// <returns></returns>
        public long gettotalmillisec()
        {
            // Nanoseconds are truncated to whole milliseconds, e.g. 2 s and 1,999,999 ns give
            // 2001.
            return (tv_sec * 1000) + (tv_nsec / 1000000);
        }
    }

    /// <summary>
    /// Thin bindings to the dynamic loader in libdl.so.2, used to load native libraries and resolve
    /// symbols by name.
    /// </summary>
    public class LinuxExtension
    {
        /// <summary>
        /// Open the shared object FILENAME and map it into the current process.
        /// Flags are RTLD_LAZY or RTLD_NOW.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        [DllImport("libdl.so.2", CharSet = CharSet.Ansi, EntryPoint = "dlopen")]
        internal extern static IntPtr dlopen(string filePath, RTLD flag);

        /// <summary>
        /// Return a string describing the last dynamic linker error, or null if
        /// there has been no error since the last call.
        /// </summary>
        /// <returns></returns>
        [DllImport("libdl.so.2", CharSet = CharSet.Ansi, EntryPoint = "dlerror")]
        internal extern static IntPtr dlerror();

        /// <summary>
        /// Find the run-time address in the shared object HANDLE refers to
        /// of the symbol called NAME.
        /// </summary>
        /// <returns></returns>
        [DllImport("libdl.so.2", CharSet = CharSet.Ansi, EntryPoint = "dlsym")]
        internal extern static IntPtr dlsym(IntPtr handle, string symbol);

        /// <summary>
        /// Unmap and close a shared object opened by `dlopen'.
        /// The handle cannot be used again after calling `dlclose'.
        /// </summary>
        /// <param name="pHandle"></param>
        /// <returns></returns>
        [DllImport("libdl.so.2", CharSet = CharSet.Ansi, EntryPoint = "dlclose")]
        internal extern static int dlclose(IntPtr pHandle);
    }
}
