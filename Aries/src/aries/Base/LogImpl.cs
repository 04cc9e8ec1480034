/*
 * Writes agent log lines to a file under AppConfig.LogDir and falls back to syslog through
 * TraceOutput whenever no file writer is open. The constructor opens the file once. Its name
 * depends on log rotation (date in the name), the domain id and the instance id, and the writer
 * uses the configured encoding. Each message becomes one line of the form "pid,time [code]
 * message". A failed open is reported to syslog at most once a minute, and a failed write closes
 * the writer so that later lines go to syslog.
 */
using aries.control;
using aries.@extension;
using System;
using System.IO;
using System.Text;
using aries.util;
using aries.core;

namespace aries.Base
{
    public class LogImpl : ILogger
    {
        /// <summary>
        /// Null means no file is open, and print then sends lines to syslog instead.
        /// </summary>
        private StreamWriter _out;

        /// <summary>
        /// Path and encoding joined with ':'. open compares it with the new key to avoid reopening
        /// a file it already writes.
        /// </summary>
        private string fileKey;

        /// <summary>
        /// Time in milliseconds of the last open-failure report. It limits those reports to one per
        /// minute for each LogImpl.
        /// </summary>
        private long last_log;

        private string _fileName = "";

        /// <summary>
        /// Static, so it is shared by all LogImpl objects. It is set once, to the first path opened
        /// while an instance suffix applies, and Logger.FirstLogFileName reads it.
        /// </summary>
        private static string _firstFileName = "";

        internal LogImpl()
        {
            open();
        }

        public void close()
        {
            if (_out != null)
            {
                try
                {
                    _out.Close();
                }
                catch (Exception)
                {
                }
            }
            _out = null;
        }

        private string AgentInstancePrefix
        {
            get
            {
                // Both 0 and -1 count as no instance, which gives no suffix. InstanceId 3 gives
                // "_3".
                if (AppConfig.InstanceId == -1 || AppConfig.InstanceId == 0)
                {
                    return string.Empty;
                }
                else
                {
                    return string.Format("_{0}", AppConfig.InstanceId);
                }
            }
        }

        private string DomainIdPrefix
        {
            get
            {
                // Same rule as the instance suffix: domain id 7 gives "_7", and 0 or -1 give
                // nothing.
                if (ConfValue.s_domain_id == -1 || ConfValue.s_domain_id == 0)
                {
                    return string.Empty;
                }
                else
                {
                    return string.Format("_{0}", ConfValue.s_domain_id);
                }
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
        }

        public string FirstFileName
        {
            get
            {
                return _firstFileName;
            }
        }

        private void open()
        {
            string path = null;

            // no log directory: fall back to trace output
            string dir = AppConfig.LogDir;
            if (dir == null)
            {
                return;
            }

            try
            {
                string encoding = ConfValue.s_log_encoding;
                if (ConfValue.s_log_rotation)
                {
                    // With domain 7 and instance 3 the name is "agent_" plus the yyyyMMdd date
                    // plus "_7_3.log". Without rotation it is "agent_7_3.log".
                    path = Path.Combine(
                        dir,
                        "agent_" + DateTime.Now.ToString("yyyyMMdd")
                     ) + DomainIdPrefix + AgentInstancePrefix + ".log";
                }
                else
                {
                    path = Path.Combine(
                        dir,
                        "agent" + DomainIdPrefix + AgentInstancePrefix + ".log"
                     );
                }

                string currentFileKey = path + ":" + encoding;

                // Returns early only when a writer is already open on the same path and encoding.
                if (_out != null && currentFileKey == this.fileKey)
                {
                    // In case of re-direct to the same file, new-stream should not be provided !
                    return;
                }
                // The key is stored before the directory checks, so it is recorded even if the
                // open later fails.
                fileKey = currentFileKey;

                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // Checked again because CreateDirectory can return without leaving a usable
                // directory. The report is limited to one per minute.
                if (!Directory.Exists(dir))
                {
                    long now = TimeUtil.currentJavaUtcTimeMillis();
                    const long min = 60 * 1000;
                    if (now > last_log + min)
                    {
                        last_log = now;
                        TraceOutput("Please check the log dir: " + dir);
                    }
                    return;
                }

                // Append keeps earlier lines, and FileShare.ReadWrite lets other writers and
                // readers open the same file while this stream holds it.
                FileStream fileStream = new FileStream(
                    path,
                    FileMode.Append,
                    FileAccess.Write,
                    FileShare.ReadWrite
                    );

                StreamWriter writer;
                if (encoding != null)
                {
                    Encoding enc = System.Text.Encoding.Default;
                    try
                    {
                        // An unknown encoding name throws and is caught, which leaves
                        // Encoding.Default in place.
                        System.Text.Encoding tmp = System.Text.Encoding.GetEncoding(encoding);
                        if (tmp != null) enc = tmp;
                    }
                    catch { }

                    writer = new StreamWriter(fileStream, enc);
                }
                else
                {
                    writer = new StreamWriter(fileStream);
                }

                // Each WriteLine reaches the file at once, so nothing is lost if the process ends
                // without calling close.
                writer.AutoFlush = true;

                // Any previous writer is closed only after the new one exists, just before the
                // swap.
                this.close();

                _out = writer;
                _fileName = path;

                if (string.IsNullOrEmpty(_firstFileName) && !string.IsNullOrEmpty(AgentInstancePrefix))
                {
                    _firstFileName = path;
                }
            }
            catch (Exception e)
            {
                // Any failure in open leaves no writer, so later messages go to syslog.
                this.close();
                _out = null;

                long now = TimeUtil.currentJavaUtcTimeMillis();
                const long min = 60 * 1000;
                if (now > last_log + min)
                {
                    last_log = now;
                    TraceOutput("Please check the logfile: " + path + " : " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Code "AN001" and message "x" give "pid,time [AN001] x". A null or empty code leaves out
        /// the brackets, so Logger.newLine produces "pid,time " followed by nothing.
        /// </summary>
        private void print(int category, string code, string message)
        {
            string msg;
            string date = DateUtil.CurrentTimeText;

            if (string.IsNullOrEmpty(code))
            {
                msg = string.Format(
                    "{0},{1} {2}",
                    InterceptionIndirect.ProcessId,
                    date,
                    message
                    );
            }
            else
            {
                msg = string.Format(
                    "{0},{1} [{2}] {3}",
                    InterceptionIndirect.ProcessId,
                    date,
                    code,
                    message
                    );
            }

            if (_out != null)
            {
                try
                {
                    _out.WriteLine(msg);
                }
                catch (System.Exception e)
                {
                    // The failed line goes to syslog together with the exception message. Closing
                    // the writer sends all later lines to syslog too.
                    TraceOutput(e.Message + ": " + msg);
                    this.close();
                }
            }
            else
            {
                TraceOutput(msg);
            }
        }

        /// <summary>
        /// log output to file, or to trace output without a file
        /// </summary>
        private void log(LogCategory category, string code, string s)
        {
            print((int)category, code, s);

            // Output to debug console is ignored at ILogger !
        }

        public void info(string code, string msg)
        {
            log(LogCategory.INFO, code, msg);
        }

        public void debug(string code, string msg)
        {
            log(LogCategory.DEBUG, code, msg);
        }

        public void error(string code, string msg)
        {
            log(LogCategory.ERROR, code, msg);
        }

        /// <summary>
        /// Static so it can be used before any logger exists. It writes to syslog at LOG_INFO
        /// priority.
        /// </summary>
        public static void TraceOutput(string text)
        {
            AriesLibExtension.WriteSyslog(SyslogPriority.LOG_INFO, text);
        }
    }
}
