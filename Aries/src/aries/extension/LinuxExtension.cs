/*
 * Binds the Linux dynamic-loader calls in libdl.so.2, so managed code can open a shared library,
 * look up a symbol, read the last error and close the handle. RTLD holds the flag bits passed to
 * dlopen, and they can be combined.
 */
namespace aries.@extension
{
	using System;
	using System.Net.Sockets;
	using System.Runtime.InteropServices;

	using Microsoft.Extensions.Primitives;

	using aries.control;

	public enum RTLD
	{
		/* Values for dlopen's WHEN argument.  */
		RTLD_DEFAULT	= 0x00000,
		RTLD_LAZY		= 0x00001,
		RTLD_NOW		= 0x00002,
		/// <summary>
		/// Covers the low two bits, which choose lazy or immediate binding.
		/// </summary>
		RTLD_BINDING_MASK    = 0x3	/* Mask of binding time value.  */,
		RTLD_NOLOAD		= 0x00004,
		RTLD_DEEPBIND	= 0x00008,
		RTLD_GLOBAL		= 0x00100,
		RTLD_LOCAL		= 0x00000,
		RTLD_NODELETE	= 0x01000	
	}

	public class LinuxExtension
	{
		[DllImport("libdl.so.2", CharSet = CharSet.Ansi)] internal static extern IntPtr dlopen(string filePath, RTLD flag);
		[DllImport("libdl.so.2", CharSet = CharSet.Ansi)] internal static extern IntPtr dlerror();
		[DllImport("libdl.so.2", CharSet = CharSet.Ansi)] internal static extern IntPtr dlsym(IntPtr handle, string symbol);
		[DllImport("libdl.so.2", CharSet = CharSet.Ansi)] internal static extern int dlclose(IntPtr pHandle);
	}
}
