/*
 * Static entry point for agent logging over one shared ILogger. The static constructor builds that
 * logger, trying ThreadSafeLogger first and LogImpl second. info drops a message identical to the
 * previous one that arrives within ConfValue.s_logTimer seconds, and it rebuilds the logger when
 * the day of the month changes. error and debug skip both steps, and every method does nothing
 * while no logger exists. writeOnce writes a message only the first time its flag bits are seen.
 */
using aries.control;
using aries.@extension;
using aries.util;
using System;

namespace aries.Base
{
    public class Logger
    {
        private static ILogger _instance;

        static Logger()
        {
            // DateTime.MinValue has Day 1, so the first info call rebuilds the logger unless that
            // call also falls on the first of a month.
            _lastMessageWritten = DateTime.MinValue;

            New(false);
        }

        internal static string FirstLogFileName
        {
            get
            {
                return _instance.FirstFileName;
            }
        }

        /// <summary>
        /// If ThreadSafeLogger throws, LogImpl is tried. If both fail after Close, _instance stays
        /// null and all writes are skipped. With close false, a failure keeps whatever instance was
        /// there before.
        /// </summary>
        public static void New(bool close)
        {
            if (close)
                Close();

            try { _instance = new ThreadSafeLogger(); } catch { }
            try { if (_instance == null) _instance = new LogImpl(); }
            catch (Exception e)
            {
                LogImpl.TraceOutput("Logger cctor: " + e.ToString());
            }
        }

        public static void Close()
        {
            try
            {
                if (_instance != null)
                    _instance.close();
            }
            catch { }
            finally
            {
                // Cleared even if close throws, so a broken logger is never reused.
                _instance = null;
            }
        }

        public static void info(string msg)
        {
            info(AgentLogCodeDef.DebugInfo, msg, false);
        }

        public static void newLine()
        {
            // Checks for null, like info, error and debug.
            if (_instance != null)
                _instance.info(null, "");
        }

        private static DateTime _lastMessageWritten;

        private static string _lastMessage;

        public static void writeOnce(LoggerWriteOnceFlag flag, string code, string msg)
        {
            // A flag counts as seen only when all of its bits are set. After flag A has been
            // written, A|B still writes once and then marks both bits.
            if ((_onceFlag & flag) == flag)
            {
                return;
            }

            _onceFlag |= flag;
            info(code, msg, false);
        }

        private static LoggerWriteOnceFlag _onceFlag;

        public static bool info(string agentLogCodeDef, string msg)
        {
            return info(agentLogCodeDef, msg, false);
        }

        public static void error(string code, string msg)
        {
            error(code, msg, false);
        }

        public static void debug(string code, string msg)
        {
            debug(code, msg, false);
        }

        /// <summary>
        /// Returns true only when the message was passed to the logger. A suppressed repeat, a null
        /// logger or a swallowed exception all return false.
        /// </summary>
        public static bool info(string agentLogCodeDef, string msg, bool outputDebugConsole)
        {
            bool writeLog = false;

            try
            {
                DateTime now = DateTime.Now;

                // Only the day of the month is compared, and a change rebuilds the logger so a
                // rotated file name picks up the new date.
                if (now.Day != _lastMessageWritten.Day)
                {
                    // a new day opens a new log
                    Logger.New(true);

                    // Resetting these means the first message of the new day is never dropped as a
                    // repeat.
                    _lastMessageWritten = DateTime.MinValue;

                    _lastMessage = string.Empty;
                }

                // Repeats are detected by message text alone, whatever their code.
                if (_lastMessage == msg)
                {
                    if ((now - _lastMessageWritten).TotalSeconds < ConfValue.s_logTimer)
                    {
                        return writeLog;
                    }
                }

                if (outputDebugConsole)
                {
                    LogImpl.TraceOutput("[" + agentLogCodeDef + "] " + msg);
                }

                if (_instance != null)
                {
                    _instance.info(agentLogCodeDef, msg);
                    writeLog = true;
                }

                // Updated only after a write, so dropped repeats do not extend the window. With
                // s_logTimer 10, a message repeated every second is written about every 10
                // seconds.
                _lastMessageWritten = now;
                _lastMessage = msg;
            }
            catch { }

            return writeLog;
        }

        public static void error(string code, string msg, bool outputDebugConsole)
        {
            if (outputDebugConsole)
            {
                LogImpl.TraceOutput("[" + code + "] " + msg);
            }

            if (_instance != null)
            {
                _instance.error(code, msg);
            }
        }

        public static void debug(string code, string msg, bool outputDebugConsole)
        {
            if (outputDebugConsole)
            {
                LogImpl.TraceOutput("[" + code + "] " + msg);
            }

            if (_instance != null)
            {
                _instance.debug(code, msg);
            }
        }
    }
}
