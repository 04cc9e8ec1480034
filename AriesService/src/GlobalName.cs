/*
 * Shared pipe name, log folder names, and installer messages; Msg_VersionFormat takes a single
 * string.Format argument.
 */
using System;


public class GlobalName
{
    public const string AriesPipeName = "aries.com.pipe";

    public const string LogProfilerPath = "profiler";
    public const string LogPath = "logs";
    public const string ServiceDump = "service_dump";

    public const string Msg_InstallCompleted = "Installation completed.";
    public const string Msg_VersionFormat = "Version: {0}";
}
