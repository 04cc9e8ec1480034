/*
 * Appends agent log lines to a file through a raw Win32 handle, opened with CreateFile and written
 * with WriteFile. Text is encoded as UTF-8 unless a valid encoding name is configured. File names
 * follow the same pattern as LogImpl: log directory, optional date stamp, then domain and instance
 * suffixes. The constructor's open records the file's current size and reports whether it started
 * empty. print adds to that byte count and stops writing once a configured maximum is reached. A
 * write failure closes the handle, and later output is skipped.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using aries.extension;
using aries.core;
using aries.util;
using conf = aries.control.AppConfig;
using comval = aries.control.ConfValue;
using System.Security;

namespace aries.Base
{
    [SecuritySafeCritical]
    class ThreadSafeLogger : ILogger
    {
        /// <summary>
        /// P/Invoke for Win32 CreateFile; each enum argument is marshalled as a 32-bit unsigned
        /// value.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static public extern SafeFileHandle CreateFile(
          string fileName,
          [MarshalAs(UnmanagedType.U4)] NativeFileAccess fileAccess,
          [MarshalAs(UnmanagedType.U4)] NativeFileShare fileShare,
          IntPtr securityAttributes,
          [MarshalAs(UnmanagedType.U4)] NativeFileMode creationDisposition,
          NativeFileFlag flags,
          IntPtr template);

        /// <summary>
        /// Win32 WriteFile, taking an OVERLAPPED structure by reference and the handle as a raw
        /// IntPtr from the SafeFileHandle.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool WriteFile(
          IntPtr hFile,
          byte[] lpBuffer,
          uint nNumberOfBytesToWrite,
          out uint lpNumberOfBytesWritten,
          [In] ref NativeOverlapped lpOverlapped);

        /// <summary>
        /// Bytes in the file as this logger knows them: set from the file size in open, increased
        /// by each write, and reset to 0 by close.
        /// </summary>
        private long _totalWrittenBytes = 0;

        [SecuritySafeCritical]
        internal ThreadSafeLogger()
        {
            // open returns true only when the target file had size 0, so the environment header
            // methods run only for a new or empty file; both have empty bodies.
            if (open() == true)
            {
                // With no instance suffix (instance id 0 or -1), the global variant is chosen.
                if (string.IsNullOrEmpty(AgentInstancePrefix) == true)
                {
                    WriteGlobalEnvironmentInfo();
                }
                else
                {
                    WriteInstanaceEnvironmentInfo();
                }
            }
        }

        private void WriteGlobalEnvironmentInfo()
        {
        }

        private void WriteInstanaceEnvironmentInfo()
        {
        }

        /// <summary>
        /// Close errors are swallowed, and the handle and byte count are cleared either way.
        /// </summary>
        [SecuritySafeCritical]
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
            _totalWrittenBytes = 0;
        }

        /// <summary>
        /// Empty for instance ids 0 and -1, otherwise an underscore suffix such as "_3" for id 3.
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
        /// Same rule for the domain id: 0 or -1 gives no suffix.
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
        /// Path and encoding of the open handle; open returns early when they are unchanged and a
        /// handle is held.
        /// </summary>
        private string fileKey;

        private long last_log;
        private SafeFileHandle _out;
        private String _fileName;
        public string FileName
        {
            get { return _fileName; }
        }

        /// <summary>
        /// Shared by all instances; set from the first opened file that has an instance suffix and
        /// not changed afterwards.
        /// </summary>
        private static string _firstFileName;
        public string FirstFileName
        {
            get { return _firstFileName; }
        }

        /// <summary>
        /// avoid Encoding.Default, because its return value will change depend on the OS language version.
        /// </summary>
        private Encoding _enc = Encoding.UTF8;


        /// <summary>
        /// Returns false when there is no log directory, the file is unchanged, the directory
        /// cannot be made, or an exception occurs. Returns true only when the target file was
        /// missing or empty.
        /// </summary>
        private bool open()
        {
            string fileName = null;
            string dirName = conf.LogDir;
            bool isNewFile = false;
            if (dirName == null)
            {
                return false;
            }
            try
            {
                string sLogEnc = comval.s_log_encoding;

                if (comval.s_log_rotation)
                {
                    fileName = Path.Combine(dirName, "agent_" + DateTime.Now.ToString("yyyyMMdd")) + DomainIdPrefix + AgentInstancePrefix + ".log";
                }
                else
                {
                    fileName = Path.Combine(dirName, "agent" + DomainIdPrefix + AgentInstancePrefix + ".log");
                }
                string writer_key = fileName + ":" + sLogEnc;
                // Keeps the current handle when path and encoding match, and reports the file as
                // not new.
                if (_out != null && writer_key == fileKey)
                {
                    return false;
                }
                fileKey = writer_key;


                if (!Directory.Exists(dirName))
                {
                    Directory.CreateDirectory(dirName);
                }

                // Checked again after the create attempt; if the directory is still missing,
                // nothing is opened.
                bool dirExists1 = Directory.Exists(dirName);
                if (dirExists1 == false)
                {
                    long mills = TimeUtil.currentJavaUtcTimeMillis();
                    if (mills > last_log + 60000)
                    {
                        last_log = mills;
                    }
                    return false;
                }

                // Closing first also zeroes the byte count, which the size lookup below then
                // replaces; a failure after this point leaves no handle.
                close();
                NativeFileFlag defaultFlag = (NativeFileFlag.FILE_ATTRIBUTE_NORMAL);
                SafeFileHandle fs = null;

                try
                {
                    // Starting from the existing size makes the size limit count bytes already in
                    // the file.
                    _totalWrittenBytes = GetFileSize(fileName);
                }
                catch
                {
                    // if file doesn't exsit, file size is 0.
                    _totalWrittenBytes = 0;
                }
                // Requests append-only access. OPEN_ALWAYS creates the file if it is missing, and
                // read/write sharing lets other handles use it at the same time.
                fs = CreateFile(
                    fileName,
                    NativeFileAccess.FILE_APPEND_DATA,
                    (NativeFileShare.FILE_SHARE_READ | NativeFileShare.FILE_SHARE_WRITE),
                    IntPtr.Zero,
                    NativeFileMode.OPEN_ALWAYS,
                    defaultFlag,
                    IntPtr.Zero
                    );

                // A size of 0 covers both a missing file and an empty one.
                if (_totalWrittenBytes == 0)
                {
                    isNewFile = true;
                }

                // An invalid encoding name is ignored and the previous encoding stays, which is
                // UTF-8 on first use.
                if (sLogEnc != null)
                {
                    try
                    {
                        Encoding enc = Encoding.GetEncoding(sLogEnc);
                        if (enc != null)
                        {
                            this._enc = enc;
                        }
                    }
                    catch
                    {
                    }
                }
                this._out = fs;


                _fileName = fileName;
                if (_firstFileName == null && string.IsNullOrEmpty(AgentInstancePrefix) == false)
                {
                    _firstFileName = fileName;
                }
            }
            catch (Exception)
            {
                close();
                _out = null;
                long mills = TimeUtil.currentJavaUtcTimeMillis();
                if (mills > last_log + 60000)
                {
                    last_log = mills;
                }
            }

            return isNewFile;
        }

        /// <summary>
        /// Returns 0 for a missing file, so a first-time open counts as new.
        /// </summary>
        private long GetFileSize(string fileName)
        {
            if(File.Exists(fileName) == false)
            {
                return 0;
            }
            else
            {
                return new FileInfo(fileName).Length;
            }
        }

        /// <summary>
        /// Without a code, only the message and a newline are written, with no process id or time.
        /// With a code the line is "pid,time [code] message". logType does not appear in the
        /// output.
        /// </summary>
        private void print(int logType, string code, string message)
        {
            string log_string;
            string dateString = DateUtil.CurrentTimeText;
            if (String.IsNullOrEmpty(code))
            {
                log_string = message + Environment.NewLine;
            }
            else
            {
                log_string = String.Format("{0},{1} [{2}] {3}{4}", InterceptionIndirect.ProcessId, dateString, code, message, Environment.NewLine);
            }

            if (_out != null)
            {
                try
                {
                    byte[] bytes = _enc.GetBytes(log_string);
                    // A limit of 0 disables the cap. With a limit of 1000 and a count of 900, a
                    // 200-byte line is still written and the count becomes 1100, after which every
                    // line is dropped.
                    if (comval.s_log_max_size != 0)
                    {
                        if (_totalWrittenBytes >= comval.s_log_max_size)
                        {
                            return;
                        }
                    }
                    if (_out != null)
                    {
                        NativeOverlapped overlapped = new NativeOverlapped();
                        uint numWritten;
                        WriteFile(this._out.DangerousGetHandle(), bytes, (uint)bytes.Length, out numWritten, ref overlapped);
                    }
                    _totalWrittenBytes = _totalWrittenBytes + bytes.Length;
                }
                catch (Exception)
                {
                    // A write failure closes the handle, and later prints skip output because _out
                    // stays null.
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
        /// Access-right bits for CreateFile; open uses only FILE_APPEND_DATA.
        /// </summary>
        [Flags]
        internal enum NativeFileAccess : UInt32
        {
            FILE_SPECIAL = 0x0000,

            FILE_APPEND_DATA = 0x0004,
            FILE_READ_DATA = 0x0001,
            FILE_WRITE_DATA = 0x0002,

            FILE_READ_ATTRIBUTES = 0x0080,
            FILE_WRITE_ATTRIBUTES = 0x0100,

            FILE_READ_EA = 0x0008,
            FILE_WRITE_EA = 0x0010,

            DELETE = 0x00010000,
            READ_CONTROL = 0x00020000,
            WRITE_DAC = 0x00040000,
            WRITE_OWNER = 0x00080000,
            SYNCHRONIZE = 0x00100000,

            STANDARD_RIGHTS_REQUIRED = 0x000F0000,

            STANDARD_RIGHTS_READ = 0x00020000,
            STANDARD_RIGHTS_WRITE = 0x00020000,
            STANDARD_RIGHTS_EXECUTE = 0x00020000,

            STANDARD_RIGHTS_ALL = 0x001F0000,
            SPECIFIC_RIGHTS_ALL = 0x0000FFFF,

            FILE_GENERIC_READ = STANDARD_RIGHTS_READ | FILE_READ_DATA | FILE_READ_ATTRIBUTES | FILE_READ_EA | SYNCHRONIZE,
            FILE_GENERIC_WRITE = STANDARD_RIGHTS_WRITE | FILE_WRITE_DATA | FILE_WRITE_ATTRIBUTES | FILE_WRITE_EA | FILE_APPEND_DATA | SYNCHRONIZE,

            SPECIAL = 0
        }

        /// <summary>
        /// Attribute and flag bits for CreateFile; open passes only FILE_ATTRIBUTE_NORMAL.
        /// </summary>
        [Flags]
        internal enum NativeFileFlag : uint
        {
            FILE_ATTRIBUTE_READONLY = 0x00000001,
            FILE_ATTRIBUTE_HIDDEN = 0x00000002,
            FILE_ATTRIBUTE_SYSTEM = 0x00000004,
            FILE_ATTRIBUTE_DIRECTORY = 0x00000010,
            FILE_ATTRIBUTE_ARCHIVE = 0x00000020,
            FILE_ATTRIBUTE_DEVICE = 0x00000040,
            FILE_ATTRIBUTE_NORMAL = 0x00000080,
            FILE_ATTRIBUTE_TEMPORARY = 0x00000100,
            FILE_ATTRIBUTE_SPARSE_FILE = 0x00000200,
            FILE_ATTRIBUTE_REPARSE_POINT = 0x00000400,
            FILE_ATTRIBUTE_COMPRESSED = 0x00000800,
            FILE_ATTRIBUTE_OFFLINE = 0x00001000,
            FILE_ATTRIBUTE_NOT_CONTENT_INDEXED = 0x00002000,
            FILE_ATTRIBUTE_ENCRYPTED = 0x00004000,
            FILE_FLAG_WRITE_THROUGH = 0x80000000,
            FILE_FLAG_OVERLAPPED = 0x40000000,
            FILE_FLAG_NO_BUFFERING = 0x20000000,
            FILE_FLAG_RANDOM_ACCESS = 0x10000000,
            FILE_FLAG_SEQUENTIAL_SCAN = 0x08000000,
            FILE_FLAG_DELETE_ON_CLOSE = 0x04000000,
            FILE_FLAG_BACKUP_SEMANTICS = 0x02000000,
            FILE_FLAG_POSIX_SEMANTICS = 0x01000000,
            FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000,
            FILE_FLAG_OPEN_NO_RECALL = 0x00100000,
            FILE_FLAG_FIRST_PIPE_INSTANCE = 0x00080000,
        }

        /// <summary>
        /// Share modes for CreateFile; open combines read and write sharing.
        /// </summary>
        [Flags]
        internal enum NativeFileShare : uint
        {
            NONE = 0x00000000,
            FILE_SHARE_READ = 0x00000001,
            FILE_SHARE_WRITE = 0x00000002,
            FILE_SHARE_DEELETE = 0x00000004
        }

        /// <summary>
        /// Creation dispositions for CreateFile; open uses OPEN_ALWAYS, which opens an existing
        /// file or creates a new one.
        /// </summary>
        internal enum NativeFileMode : uint
        {
            CREATE_NEW = 1,
            CREATE_ALWAYS = 2,
            OPEN_EXISTING = 3,
            OPEN_ALWAYS = 4,
            TRUNCATE_EXISTING = 5,
        }
    }
    
}
