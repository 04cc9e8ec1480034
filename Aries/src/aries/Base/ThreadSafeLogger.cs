using System;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;


using aries.core;
using aries.control;
using aries.extension;
using aries.util;

using System.Runtime.InteropServices;
using aries.lang;


namespace aries.Base
{
    /// <summary>
    /// High-performance version of the Logger
    /// </summary>
    internal class ThreadSafeLogger : ILogger
    {
    	/// <summary>
    	/// _totalWrittenBytes counts bytes in the current file. It starts from the file's existing
    	/// length on open and is compared with s_log_max_size before each write.
    	/// </summary>
    	private long _totalWrittenBytes = 0;
    	private FileStream _fsLog;
        private SafeFileHandle _out;

        /// <summary>
        /// Combines path and encoding, so open() keeps the current handle only when both are
        /// unchanged.
        /// </summary>
        private string fileKey;

    	/// <summary>
    	/// Time in milliseconds of the last trace warning, so a failing log directory or file is
    	/// reported at most once every 60 seconds.
    	/// </summary>
    	private long last_log = 0;

        /// <summary>
        /// ログ出力開始
        /// </summary>
        internal ThreadSafeLogger()
        {
            // open() returns true only when the file had no bytes before opening, so header info
            // goes only into a fresh file.
            if (open()) {

            	if (string.IsNullOrEmpty(AgentInstancePrefix)) {
            		WriteGlobalEnvironmentInfo();
            	} else {
            		WriteInstanceEnvironmentInfo();
            	}
            }
        }

        private void WriteGlobalEnvironmentInfo()
        {
        }
        private void WriteInstanceEnvironmentInfo()
        {
        }

        /// <summary>
        /// Both handle kinds are released and close errors are swallowed, so state is always reset.
        /// The byte count returns to zero and is reseeded by the next open(); _fileName is kept.
        /// </summary>
        public void close()
        {
            lock (_lock) {
            if (_fsLog != null)
            {
                try
                {
                    _fsLog.Close();
                }
                catch (Exception)
                {
                    // ignore
                }
                _fsLog = null;
            }
            if (_out != null)
            {
                try
                {
                    _out.Close();
                }
                catch (Exception)
                {
                    // ignore
                }
            }
            _out = null;
            _totalWrittenBytes = 0;
            }
        }

        /// <summary>
        /// Instance ids -1 and 0 give no suffix; any other id n gives "_n", e.g. 3 gives "_3".
        /// </summary>
        private string AgentInstancePrefix
        {
        	get {
	        	if (AppConfig.InstanceId == -1 || AppConfig.InstanceId == 0) {
	        		return string.Empty;
	        	}
	            return string.Format("_{0}", AppConfig.InstanceId);
        	}
        }

        /// <summary>
        /// Domain ids follow the same rule, so domain 2 and instance 3 with rotation give
        /// "agent_yyyyMMdd_2_3.log".
        /// </summary>
        private string DomainIdPrefix
        {
        	get {
	        	if (ConfValue.s_domain_id == -1 || ConfValue.s_domain_id == 0) {
	        		return string.Empty;
	        	}
	            return string.Format("_{0}", ConfValue.s_domain_id);
        	}
        }

        /// <summary>
        /// 現在のファイル名
        /// </summary>
        public string FileName
        {
        	get {
        		return _fileName;
        	}
        }

        /// <summary>
        /// 最初に使ったファイル名
        /// </summary>
        public string FirstFileName
        {
        	get {
        		return _firstFileName;
        	}
        }

        /// <summary>
        /// ログ出力設定のオープン
        /// </summary>
        /// <returns> 成功/失敗 </returns>
        private bool open()
        {
        	// Returns true only when a file was opened with zero existing bytes. It returns false
        	// when there is no log directory, the key is unchanged, the directory is missing, or
        	// the open fails.
        	string fileName = null;

        	// 共通ログディレクトリを取得する。
            string logDir = AppConfig.LogDir;
        	bool newFileCreated = false;
            if (logDir == null)
            {
                return false;
            }

	        try
            {
	            // ログ読み込み時のエンコード設定
	            string encoding = ConfValue.s_log_encoding;
	        	
	        	// The local date is part of the rotating name, so the first call on a new day
	        	// yields a new key and switches files.
	        	if (ConfValue.s_log_rotation) {
                    fileName = Path.Combine(logDir, "agent_" + DateTime.Now.ToString("yyyyMMdd")) + DomainIdPrefix + AgentInstancePrefix + ".log";
	        	} else {
                    fileName = Path.Combine(logDir, "agent" + DomainIdPrefix + AgentInstancePrefix + ".log");
	        	}
	        	string key = fileName + ":" + encoding;

	        	// The skip applies only while a handle is open; after a failure or close() the
	        	// same file is opened again.
	        	if (_fsLog != null || _out != null) {
	        		if (key.Equals(fileKey)) {
	        			// no need to change.
	        			return false;
	        		}
	        	}
	        	fileKey = key;

	            // Creating the directory can throw, which lands in the catch below and leaves no
	            // handle open.
	            if (!Directory.Exists(logDir)) {
	            	Directory.CreateDirectory(logDir);
	            }

            	// 共通ログの出力を画面表示に変更する場合、ここをコメントアウトしてください。
            	if (!Directory.Exists(logDir)) {
	            	long now = aries.extension.TimeUtil.currentJavaUtcTimeMillis();
	            	// Warnings are limited to one per 60,000 ms.
	            	if (now > last_log + 60 * 1000) {
	            		last_log = now;
	            		LogImpl.TraceOutput("Please check the log dir: " + logDir);
	            	}
	                return false;
	            }

            	// 共通ログファイルが切り替わるときは、該当する共通ログファイルをクローズ。
            	close();

	            NativeFileFlag flags = NativeFileFlag.FILE_ATTRIBUTE_NORMAL;
	
	            SafeFileHandle hFile = null;
	            FileStream fsLog = null;
	            // Both paths append and share read and write, so other processes can read the log
	            // while it is open.
	            if (ProfilerInterop.IsWindowsPlatform) {
	            	// Get already exist file size before opening
	            	try {
	            		// Seeding from the existing length makes the size limit cover content
	            		// written by earlier runs; an unreadable size counts as zero.
	            		_totalWrittenBytes = GetFileSize(fileName);
	            	} catch {
	            		_totalWrittenBytes = 0;
	            	}
                    // OPEN_ALWAYS creates a missing file and opens an existing one.
                    // FILE_APPEND_DATA puts every write at the end.
                    hFile = CreateFile(
                        fileName,
                        NativeFileAccess.FILE_APPEND_DATA,
                        NativeFileShare.FILE_SHARE_READ | NativeFileShare.FILE_SHARE_WRITE,
                        IntPtr.Zero,
                        NativeFileMode.OPEN_ALWAYS,
                        flags,
                        IntPtr.Zero);
                    if (hFile.IsInvalid) {
                        throw new IOException("CreateFile failed", Marshal.GetHRForLastWin32Error());
                    }
	            } else {
	            	// Get already exist file size before opening
	            	try {
	            		_totalWrittenBytes = GetFileSize(fileName);
	            	} catch {
	            		_totalWrittenBytes = 0;
	            	}
                    fsLog = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
	            }
	            // A zero length means a new or empty file; this becomes the return value.
	            newFileCreated = _totalWrittenBytes == 0;
	
	            // An unknown encoding name leaves _enc as it was, which is UTF-8 until one
	            // succeeds.
	            if (encoding != null) {
	                try {
                        Encoding enc = Encoding.GetEncoding(encoding);
		                if (enc != null) {
		                	// write log message with the encoding
		                	_enc = enc;
		                }
	                } catch {
	                }
	            }

        		_fsLog = fsLog;
        		_out = hFile;
	            _fileName = fileName;
	            // _firstFileName is static, so it holds the first name across all instances. It is
	            // set only when an instance suffix is in use.
	            if (_firstFileName == null && !string.IsNullOrEmpty(AgentInstancePrefix)) {
	            	_firstFileName = fileName;
	            }

	        } catch (Exception e) {
	        	// With both handles null, print() sends every line to trace output until a later
	        	// open() succeeds.
	        	close();
	        	_fsLog = null;
	        	_out = null;
            	long now = aries.extension.TimeUtil.currentJavaUtcTimeMillis();
            	if (now > last_log + 60 * 1000) {
            		last_log = now;
            		LogImpl.TraceOutput(string.Format("Please check the logfile: {0} : {1}", fileName, e));
            	}
	        }
        	return newFileCreated;
        }

		private long GetFileSize(string fileName)
		{
			// A missing file counts as zero bytes, i.e. new.
			if (!File.Exists(fileName)){
				return 0;
			}
			FileInfo info = new FileInfo(fileName);
			return info.Length;
		}

        /// <summary>
        /// An empty code writes the message alone. Otherwise the line is "pid,time [code] message",
        /// e.g. "1234,&lt;time&gt; [I001] start".
        /// </summary>
        private void print(int logType, string code, string message)
        {
            // メッセージを作成して呼び出す
            string str;

            string date = DateUtil.CurrentTimeText;
            if (string.IsNullOrEmpty(code)) {
            str = message + Environment.NewLine;
            } else {
                str = string.Format("{0},{1} [{2}] {3}{4}", 
	            	InterceptionIndirect.ProcessId,
				    date,
				    code,
				    message ,
				    Environment.NewLine);
            }

            lock (_lock) {
            if(_fsLog != null || _out != null) {
                try {
                    byte[] line = _enc.GetBytes(str);

                    // A limit of 0 means no limit. The check runs before the write, so with max
                    // 1000 and 990 written a 50-byte line still goes out (1040), and every later
                    // line is dropped until close() resets the count.
                    if (ConfValue.s_log_max_size != 0 && _totalWrittenBytes >= ConfValue.s_log_max_size) {
                        return;
                    }

                    if (_fsLog != null) {
                        _fsLog.Write(line, 0, line.Length);
                        // Flushing to disk on every line keeps lines written before a process
                        // crash.
                        _fsLog.Flush(true); // It'll slow down? It might be safe, when application caused the crash.
                    } else if (_out != null) {
                        uint cbWritten;
                        NativeOverlapped lp_ol = default(NativeOverlapped);
                        WriteFile(_out.DangerousGetHandle(), line, (uint)line.Length, out cbWritten, ref lp_ol);
                    }
                    // Counts encoded bytes, not characters.
                    _totalWrittenBytes += line.Length;
                } catch (Exception e) {
                    // After a write failure both handles are closed, so later lines go to trace
                    // output until open() runs again.
                    LogImpl.TraceOutput(e.Message + ": " + str);
                    close();
                }
            } else {
                LogImpl.TraceOutput(str);
            }
            }
        }

        private readonly object _lock = new object();
        private Encoding _enc = Encoding.UTF8;
        private string _fileName;

        private static string _firstFileName;

        private void log(LogCategory category, string code, string s)
        {
            print((int) category, code, s);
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
        /// ファイル I/O 要求の作成
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern SafeFileHandle CreateFile(
            string fileName,
            [MarshalAs(UnmanagedType.U4)] NativeFileAccess fileAccess,
            [MarshalAs(UnmanagedType.U4)] NativeFileShare fileShare,
            IntPtr securityAttributes,
            [MarshalAs(UnmanagedType.U4)] NativeFileMode creationDisposition,
            NativeFileFlag flags,
            IntPtr template);

        /// <summary>
        /// 指定した場所への書き込みを開始
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool WriteFile(
            IntPtr hFile,
            byte[] lpBuffer,
            uint nNumberOfBytesToWrite,
            out uint lpNumberOfBytesWritten,
            [In] ref NativeOverlapped lpOverlapped);

        /// <summary>
        /// Win32 access-right bits, passed to CreateFile as a 32-bit mask.
        /// </summary>
        [Flags]
        internal enum NativeFileAccess : uint
        {
            FILE_SPECIAL = 0,

            /// <summary>
            /// Specifies write access that is limited to appending data to the file.
            /// </summary>
            FILE_APPEND_DATA = (1 << 2),
            /// <summary>
            /// Specifies the right to read data from the file or named pipe.
            /// </summary>
            FILE_READ_DATA = 1,
            /// <summary>
            /// Specifies the right to write data to the file or named pipe. This enables write but not truncation (FILE_APPEND_DATA flag also needed to enforce no truncation)
            /// </summary>
            FILE_WRITE_DATA = 2,

            /// <summary>
            /// Specifies the right to read file extended attributes.
            /// </summary>
            FILE_READ_EA = (1 << 3),
            /// <summary>
            /// Specifies the right to write file extended attributes.
            /// </summary>
            FILE_WRITE_EA = (1 << 4),
            /// <summary>
            /// Specifies the right to read file attributes.
            /// </summary>
            FILE_READ_ATTRIBUTES = (1 << 7),
            /// <summary>
            /// Specifies the right to write file attributes.
            /// </summary>
            FILE_WRITE_ATTRIBUTES = (1 << 8),

            /// <summary>
            /// The right to delete the object.
            /// </summary>
            DELETE = (1 << 16),
            /// <summary>
            /// The right to read the information in the object's security descriptor, not including the information in the system access control list (SACL).
            /// </summary>
            READ_CONTROL = (1 << 17),
            /// <summary>
            /// The right to modify the discretionary access control list (DACL) in the object's security descriptor.
            /// </summary>
            WRITE_DAC = (1 << 18),
            /// <summary>
            /// The right to change the owner in the object's security descriptor.
            /// </summary>
            WRITE_OWNER = (1 << 19),
            /// <summary>
            /// The right to use the object for synchronization. This enables a thread to wait until the object is in the signaled state. Some object types do not support this access right.
            /// </summary>
            SYNCHRONIZE = (1 << 20),
            /// <summary>
            /// Combines DELETE, READ_CONTROL, WRITE_DAC, and WRITE_OWNER access.
            /// </summary>
            STANDARD_RIGHTS_REQUIRED = (1 << 19) | (1 << 18) | (1 << 17) | (1 << 16),

            /// <summary>
            /// Currently defined to equal READ_CONTROL.
            /// </summary>
            STANDARD_RIGHTS_READ = (1 << 17),
            /// <summary>
            /// Currently defined to equal READ_CONTROL.
            /// </summary>
            STANDARD_RIGHTS_WRITE = (1 << 17),
            /// <summary>
            /// Currently defined to equal READ_CONTROL.
            /// </summary>
            STANDARD_RIGHTS_EXECUTE = (1 << 17),
            /// <summary>
            /// Combines DELETE, READ_CONTROL, WRITE_DAC, WRITE_OWNER, and SYNCHRONIZE access.
            /// </summary>
            STANDARD_RIGHTS_ALL = (1 << 20) | (1 << 19) | (1 << 18) | (1 << 17) | (1 << 16),
            SPECIFIC_RIGHTS_ALL = 0x0000ffff,

            FILE_GENERIC_READ = (1 << 17) | (1 << 7) | (1 << 3) | 1 | (1 << 0) | (1 << 20),
            FILE_GENERIC_WRITE = (1 << 17) | (1 << 8) | (1 << 4) | 2 | 4 | (1 << 20),

            SPECIAL = 0,
        }
        /// <summary>
        /// Win32 creation dispositions; only OPEN_ALWAYS is used here.
        /// </summary>
        internal enum NativeFileMode : uint
        {
            CREATE_NEW = 1,
            CREATE_ALWAYS = 2,
            OPEN_EXISTING = 3,
            OPEN_ALWAYS = 4,
            TRUNCATE_EXISTING = 5,
        }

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
            FILE_FLAG_FIRST_PIPE_INSTANCE = 0x00080000
        }

        [Flags]
        internal enum NativeFileShare : uint
        {
            /// <summary>
            /// Prevents other processes from opening a file or device if they request delete, read, or write access.
            /// </summary>
            NONE = 0u,
            /// <summary>
            /// Enables subsequent open operations on an object to request read access. 
            /// </summary>
            FILE_SHARE_READ = 1u,
            /// <summary>
            /// Enables subsequent open operations on an object to request write access.
            /// </summary>
            FILE_SHARE_WRITE = 2u,
            /// <summary>
            /// Enables subsequent open operations on an object to request delete access. 
            /// </summary>
            FILE_SHARE_DEELETE = 4u,
        }
    }
}
