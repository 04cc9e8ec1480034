/*
 * Writes agent log lines through a StreamWriter opened in append mode. The file name is built from
 * the configured log directory, an optional date stamp, and domain and instance suffixes. open
 * runs once, from the constructor. The writer key (path plus encoding) decides whether an
 * already-open writer can be kept. print prefixes each line with the process id and the current
 * time text. A failed write closes the writer, and since nothing in this class calls open again,
 * later messages are dropped.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using aries.extension;
using aries.core;
using aries.util;
using conf = aries.control.AppConfig;
using comval = aries.control.ConfValue;
using System.Security;

namespace aries.Base
{
    public class LogImpl : ILogger
    {
        private static string _firstFileName = "";
        private StreamWriter _out;
        private string _fileName = "";
        internal LogImpl()
        {
            open();
        }

        /// <summary>
        /// Close errors are swallowed and _out is cleared either way, so a second call, or a call
        /// on a logger that never opened, only resets the field.
        /// </summary>
        public void close()
        {
            if (_out != null)
            {
                try
                {
                    _out.Close();
                }
                catch (Exception) { }
            }
            _out = null;
        }

        /// <summary>
        /// Empty for instance ids 0 and -1, otherwise an underscore suffix; for example InstanceId
        /// 3 gives "_3".
        /// </summary>
        private string AgentInstancePrefix
        {
            get
            {
                if (conf.InstanceId == -1 || conf.InstanceId == 0)
                {
                    return String.Empty;
                }
                return String.Format("_{0}", conf.InstanceId);
            }
        }

        /// <summary>
        /// Same rule for the domain id: 0 or -1 gives no suffix, and 7 gives "_7".
        /// </summary>
        private string DomainIdPrefix
        {
            get
            {
                if (comval.s_domain_id == -1 || comval.s_domain_id == 0)
                {
                    return String.Empty;
                }
                return String.Format("_{0}", comval.s_domain_id);
            }
        }
        /// <summary>
        /// Path plus encoding of the current writer; open compares it so it does not reopen the
        /// same file with the same encoding.
        /// </summary>
        private string fileKey;

        /// <summary>
        /// Millisecond timestamp of the last recorded open failure, advanced at most once per 60
        /// seconds.
        /// </summary>
        private long last_log;

        public string FileName
        {
            get { return _fileName; }
        }

        public string FirstFileName
        {
            get { return _firstFileName; }
        }

        private void open()
        {
            string fileName = null;
            string dirName = conf.LogDir;
            if (dirName == null)
            {
                return;
            }
            try
            {
                string sLogEnc = comval.s_log_encoding;

                // With rotation the name is agent_<yyyyMMdd> followed by the domain and instance
                // suffixes and ".log". Without rotation it is agent plus the same suffixes, and
                // each suffix is omitted when its id is 0 or -1.
                if (comval.s_log_rotation)
                {
                    fileName = Path.Combine(dirName, "agent_" + DateTime.Now.ToString("yyyyMMdd")) + DomainIdPrefix + AgentInstancePrefix + ".log";
                }
                else
                {
                    fileName = Path.Combine(dirName, "agent" + DomainIdPrefix + AgentInstancePrefix + ".log");
                }
                string writer_key = fileName + ":" + sLogEnc;
                // A live writer for the same path and encoding is kept as is.
                if (_out != null && writer_key == fileKey)
                {
                    return;
                }
                fileKey = writer_key;


                if (!Directory.Exists(dirName))
                {
                    Directory.CreateDirectory(dirName);
                }

                // Checked again after the create attempt; if the directory is still absent,
                // nothing is opened and _out keeps its old value.
                bool dirExists1 = Directory.Exists(dirName);
                if (dirExists1 == false)
                {
                    long mills = TimeUtil.currentJavaUtcTimeMillis();
                    if (mills > last_log + 60000)
                    {
                        last_log = mills;
                    }
                    return;
                }
                // Append mode writes after any existing content, and read/write sharing lets other
                // handles open the same file at the same time.
                System.IO.FileStream fs1 = new FileStream(fileName, FileMode.Append, System.IO.FileAccess.Write, FileShare.ReadWrite);
                StreamWriter fs;
                if (sLogEnc != null)
                {
                    // An unknown encoding name throws inside the inner try and is ignored, so
                    // Encoding.Default stays in use.
                    Encoding encodingType = Encoding.Default;
                    try
                    {
                        Encoding enc = Encoding.GetEncoding(sLogEnc);
                        if (enc != null)
                        {
                            encodingType = enc;
                        }
                    }
                    catch
                    {
                    }
                    fs = new StreamWriter(fs1, encodingType);
                }
                else
                {
                    fs = new StreamWriter(fs1);
                }
                // AutoFlush pushes each WriteLine to the file at once, so lines are not lost in
                // the buffer if the process ends.
                fs.AutoFlush = true;
                // Any previous writer is closed before the new one replaces it.
                close();
                _out = fs;
                _fileName = fileName;
                if (_firstFileName == null && string.IsNullOrEmpty(AgentInstancePrefix) == false)
                {
                    _firstFileName = fileName;
                }
            }
            catch (Exception)
            {
                // Any exception during opening leaves the logger without a writer, so later prints
                // write nothing.
                close();
                _out = null;
                long mills = TimeUtil.currentJavaUtcTimeMillis();
                if (mills > last_log + 60000)
                {
                    last_log = mills;
                }
            }
        }

        /// <summary>
        /// Produces "pid,time message", or "pid,time [code] message" when a code is given; category
        /// does not appear in the output.
        /// </summary>
        private void print(int category, string code, string message)
        {
            string log_string;
            string dateString = DateUtil.CurrentTimeText;
            if (String.IsNullOrEmpty(code))
            {
                log_string = String.Format("{0},{1} {2}", InterceptionIndirect.ProcessId, dateString, message);
            }
            else
            {
                log_string = String.Format("{0},{1} [{2}] {3}", InterceptionIndirect.ProcessId, dateString, code, message);
            }

            if (_out != null)
            {
                try
                {
                    _out.WriteLine(log_string);
                }
                catch (Exception)
                {
                    // A failed write closes the stream, and later prints see _out as null and skip
                    // writing.
                    close();
                }
            }
        }

        private void log(LogCategory category, string code, string s)
        {
            print((int)category, code, s);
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
        /// Because of the Conditional attribute, calls are compiled away unless DEBUG is defined;
        /// otherwise the text goes to the debugger output.
        /// </summary>
        [SecuritySafeCritical]
        [Conditional("DEBUG")]
        public static void TraceOutput(string text)
        {
            SafeNativeMethod.OutputDebugString(text);
        }
    }
}
