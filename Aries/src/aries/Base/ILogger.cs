/*
 * Agent logging contract (close, info, error, debug, log file names), a thread entry point for
 * scheduled work, once-only log flags and a parameterless schedule delegate.
 */
namespace aries.Base
{
    public interface ILogger
    {
        void close();
        void info(string logCodeDef, string msg);
        void error(string logCodeDef, string msg);
        void debug(string logCodeDef, string msg);
        string FileName { get; }
        string FirstFileName { get; }
    }

    public interface IScheduleEventHandler
    {
        System.Threading.ParameterizedThreadStart ThreadFunc
        {
            get;
        }
    }

    [System.Flags]
    public enum LoggerWriteOnceFlag : long
    {
        ConnectError = 0x00000001,
        ConnectTried = 0x00000002,
        SplitLog = 0x00000004
    }

    public delegate void ScheduleProcedure();
}
