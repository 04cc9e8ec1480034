/*
 * Static facade over a single ILogger created in the static constructor. It prefers
 * ThreadSafeLogger and falls back to LogImpl when that constructor throws and no instance remains.
 * info drops a message identical to the previous one if it arrives within comval.s_logTimer
 * seconds of the last write. info also rebuilds the logger when the day of the month changes, so
 * rotated file names are recomputed. error and debug go straight to the instance.
 */
using System;
using aries.util;
using comval = aries.control.ConfValue;
using System.Security;

namespace aries.Base
{
    [SecuritySafeCritical]
    public class Logger
    {
        static Logger()
        {
            // MinValue has Day 1, so the first info call rebuilds the logger unless it happens on
            // the 1st of a month.
            _lastMessageWritten = DateTime.MinValue;
            New(false);
        }

        internal static string FirstLogFileName
        {
            get { return _instance.FirstFileName; }
        }

        private static ILogger _instance;
        /// <summary>
        /// With close true, the current instance is closed and nulled first. With close false, a
        /// throwing ThreadSafeLogger constructor leaves the previous instance in place and the
        /// LogImpl fallback is skipped.
        /// </summary>
        public static void New(bool close)
        {
            if (close)
            {
                Close();
            }
            try
            {
                _instance = new ThreadSafeLogger();
            }
            catch
            {
                // no problem
            }
            try
            {
                if (_instance == null)
                {
                    _instance = new LogImpl();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// finally clears the instance even when close throws, so nothing is logged until New runs
        /// again.
        /// </summary>
        public static void Close()
        {
            try
            {
                if (_instance != null)
                {
                    _instance.close();
                }
            }
            catch
            {
                return;
            }
            finally
            {
                _instance = null;
            }
        }

        public static void info(string msg)
        {
            info("ANF001", msg, false);
        }

        public static void newLine()
        {
            // Checks for null, like the other methods.
            if (_instance != null)
            {
                _instance.info(null, "");
            }
        }

        /// <summary>
        /// Once every bit of flag is recorded in _onceFlag, later calls with it return without
        /// logging; the set is never cleared here.
        /// </summary>
        public static void writeOnce(LoggerWriteOnceFlag flag, string code, string msg)
        {
            if ((_onceFlag & flag) == flag)
            {
                return;
            }
            _onceFlag |= flag;
            info(code, msg, false);
        }

        private static DateTime _lastMessageWritten;
        private static string _lastMessage;
        private static LoggerWriteOnceFlag _onceFlag;

        /// <summary>
        /// Example with s_logTimer 10: the same text sent 4 seconds after it was last written
        /// returns false, and after 10 seconds it is written again.
        /// </summary>
        public static bool info(string agentLogCodeDef, string msg, bool outputDebugConsole)
        {
            bool success = false;
            try
            {
                DateTime dnow = DateTime.Now;
                if (dnow.Day != _lastMessageWritten.Day)
                {
                    New(true);
                    _lastMessageWritten = DateTime.MinValue;
                    _lastMessage = string.Empty;
                }
                // The window is measured from the last actual write, because a suppressed call
                // returns before the timestamp is updated.
                if (_lastMessage == msg)
                {
                    if ((dnow - _lastMessageWritten).TotalSeconds < comval.s_logTimer)
                    {
                        return success;
                    }
                }
                // success is true only when an instance exists, but the time and text are recorded
                // either way.
                if (_instance != null)
                {
                    _instance.info(agentLogCodeDef, msg);
                    success = true;
                }
                _lastMessageWritten = dnow;
                _lastMessage = msg;
            }
            catch
            {
            }
            return success;
        }

        public static void error(string code, string msg, bool outputDebugConsole)
        {
            if (_instance != null)
            {
                _instance.error(code, msg);
            }
        }

        public static void debug(string code, string msg, bool outputDebugConsole)
        {
            if (_instance != null)
            {
                _instance.debug(code, msg);
            }
        }
    }
}
