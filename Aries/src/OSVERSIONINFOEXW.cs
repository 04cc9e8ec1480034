using System;
using System.Runtime.InteropServices;

/// <summary>
/// The Windows OSVERSIONINFOEXW structure, filled by RtlGetVersion. Unlike GetVersionEx and
/// Environment.OSVersion on .NET Framework, RtlGetVersion is not capped by the application
/// manifest, so it reports the real Windows version.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct OSVERSIONINFOEXW
{
    public uint dwOSVersionInfoSize;
    public uint dwMajorVersion;
    public uint dwMinorVersion;
    public uint dwBuildNumber;
    public uint dwPlatformId;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
    public string szCSDVersion;
    public ushort wServicePackMajor;
    public ushort wServicePackMinor;
    public ushort wSuiteMask;
    public byte wProductType;
    public byte wReserved;

    [DllImport("ntdll.dll")]
    private static extern int RtlGetVersion(ref OSVERSIONINFOEXW lpVersionInformation);

    /// <summary>
    /// On Windows the version comes from RtlGetVersion as major.minor.build.revision, where the
    /// revision holds the service pack as (major &lt;&lt; 16) | minor, the same packing
    /// Environment.OSVersion uses. Elsewhere, or if the call fails, Environment.OSVersion.Version
    /// is returned.
    /// </summary>
    public static Version GetOSVersion()
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            try
            {
                var info = new OSVERSIONINFOEXW();
                info.dwOSVersionInfoSize = (uint)Marshal.SizeOf(typeof(OSVERSIONINFOEXW));
                // STATUS_SUCCESS is 0.
                if (RtlGetVersion(ref info) == 0)
                {
                    return new Version((int)info.dwMajorVersion, (int)info.dwMinorVersion, (int)info.dwBuildNumber,
                        (info.wServicePackMajor << 16) | info.wServicePackMinor);
                }
            }
            catch (Exception)
            {
            }
        }
        return Environment.OSVersion.Version;
    }
}
