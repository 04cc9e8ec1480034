using System;

namespace AriesService
{
    /// <summary>
    /// Kinds of event-log output; the setting logLevel holds a set of them, e.g. the default 10 is
    /// Perf_NamedPipe | CustomRule.
    /// </summary>
    [Flags]
    public enum LogType
    {
        None = 0,
        NamedPipe = 1,
        Perf_NamedPipe = 2,
        Perf_PrepareCounter = 4,
        CustomRule = 8
    }
}
