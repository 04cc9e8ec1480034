/*
 * Static logging shared by the whole process: event-log output filtered by a bit mask, plus trace
 * output controlled by a single flag.
 */
using System.Diagnostics;

namespace AriesService
{
    public class Logger
    {
        private static LogType _logLevel = LogType.None;

        public static LogType LogLevel
        {
            get { return _logLevel; }
            set { _logLevel = value; }
        }

        private static string _eventSourceName = "";
        public static string EventSourceName
        {
            set { _eventSourceName = value; }
        }

        public static void LogIf(LogType type, string txt)
        {
            // An entry is written only if every bit of type is also set in the level; for example,
            // a level that includes CustomRule lets CustomRule entries through.
            if ((_logLevel & type) == type)
            {
                EventLog.WriteEntry(_eventSourceName, txt);
            }
        }

        private static bool _debug = false;
        public static bool Debug
        {
            get { return _debug; }
            set { _debug = value; }
        }

        public static void OutputDebugText(string text)
        {
            if (_debug)
            {
                Trace.WriteLine(text);
            }
        }
    }
}
