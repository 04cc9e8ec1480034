/*
 * Runs a Windows service that listens on a local socket for short "command:argument" requests from
 * clients. The listener is a Unix domain socket where SocketExtension reports support, otherwise
 * TCP on the loopback address. OnStart builds the listener and then starts four background
 * threads: one accepts requests and writes back "bool:result", one periodically calls startup URLs
 * read from config files, one builds performance counters for process ids queued by get_perf
 * requests, and one runs the custom id rule manager. InitializeService finds the install folder
 * through the COR_PROFILER registration, and a file watcher on its config folder rebuilds the URL
 * list. The loops stop when OnStop sets _exitEvent; the request loop also stops after an install
 * request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.ComponentModel;
using Microsoft.Win32;
using aries.@extension;
using aries.Agent.Util;

namespace AriesService
{
    public class MainService : ServiceBase
    {
        /// <summary>
        /// Used as the event log source for both Logger and the direct EventLog.WriteEntry calls;
        /// CreateEventSource registers it in OnStart before any thread writes to it.
        /// </summary>
        public const string ServiceEventSource = "AriesAgent";

        /// <summary>
        /// Manual reset, so a single Set in OnStop releases every loop waiting on it at once, and
        /// any later WaitOne also returns true right away.
        /// </summary>
        private EventWaitHandle _exitEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
        private Thread _pipeThread;
        private Thread _callThread;
        private Thread _perfThread;
        private Thread _customIdRuleThread;
        private const string SERVICENAME = "AriesService";
        /// <summary>
        /// Time of the last config change that was acted on; _watcher_Changed uses it to drop
        /// events that arrive within one second of it.
        /// </summary>
        private DateTime _lastChanged = DateTime.MinValue;
        private CustomRuleManager _ruleManager;
        private string _confFolderPath = "";
        private string _appPath = "";
        /// <summary>
        /// Day of the last log cleanup; MinValue makes the first CleanupDirectory pass run at once,
        /// and later passes run only when the date changes.
        /// </summary>
        private DateTime _oldDay = DateTime.MinValue;
        private IContainer components;

        /// <summary>
        /// Counters built for one CLR process, keyed in _perfList by process id.
        /// </summary>
        public class PerfItems
        {
            public string InstanceName { get; internal set; } = "";
            public PerformanceCounter GcFinalizer;
        }

        /// <summary>
        /// Process id to ready counters. It is filled by the perf thread and read by get_perf
        /// requests, so every access locks it.
        /// </summary>
        private readonly Dictionary<int, PerfItems> _perfList = new Dictionary<int, PerfItems>();
        /// <summary>
        /// Queue of process ids waiting for a counter, used as a set (the value is always true).
        /// get_perf adds to it and RefreshInstanceName drains it.
        /// </summary>
        private readonly Dictionary<int, bool> _newPerfId = new Dictionary<int, bool>();
        private System.Net.Sockets.Socket _serverSocket;
        /// <summary>
        /// Set only by CallServiceMain when stop is signalled before any URL list exists; the perf,
        /// rule and call loops check it before each wait.
        /// </summary>
        private bool _exitService;
        private FileSystemWatcher _watcher;
        /// <summary>
        /// Replaced as a whole list by RefreshCallList and never changed in place, so
        /// CallServiceMain can iterate a snapshot without a lock. It stays null until the first
        /// successful refresh.
        /// </summary>
        private List<CallUrlItem> _urls;

        public MainService()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which sets the name to "Service1".
            ServiceName = SERVICENAME;
        }

        protected override void OnStart(string[] args)
        {
            Logger.LogLevel = (LogType) Properties.Settings.Default.logLevel;
            Logger.EventSourceName = ServiceEventSource;

            CreateEventSource(ServiceEventSource);
            Logger.Debug = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ARIES_SVC_DEBUG"));

            // Up to five attempts to create the listener. A failed attempt is swallowed and
            // followed by a one-second wait. If all five fail, _serverSocket stays null and
            // PipeServiceMain skips its accept loop.
            int retryCount = 5;
            while (retryCount-- > 0)
            {
                try
                {
                    _serverSocket = CreateServer(Properties.Settings.Default.port);
                    // Logs the attempt index: on the first try retryCount has already been
                    // decremented from 5 to 4, so 4 - 4 = 0.
                    Logger.OutputDebugText(string.Format("Server created: {0}", 4 - retryCount));
                    break;
                }
                catch
                {
                }
                Thread.Sleep(1000);
            }

            _pipeThread = new Thread(PipeServiceMain)
            {
                Name = "ServiceThread_Pipe",
                IsBackground = true
            };
            _pipeThread.Start();

            _callThread = new Thread(CallServiceMain)
            {
                Name = "ServiceThread_Call",
                IsBackground = true
            };
            _callThread.Start();

            _perfThread = new Thread(PerfServiceMain)
            {
                Name = "PerfThread_Call",
                IsBackground = true
            };
            _perfThread.Start();

            // The threads above already run, so CallServiceMain simply waits until
            // InitializeService (through the watcher refresh) publishes _urls. A failure here,
            // such as a missing profiler registry key, is only traced.
            try
            {
                InitializeService();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }

            // Started after InitializeService so that _ruleManager is already set; when it is
            // still null, CustomIdRuleMain returns at once.
            _customIdRuleThread = new Thread(CustomIdRuleMain)
            {
                Name = "CustomIdRuleMain_Call",
                IsBackground = true
            };
            _customIdRuleThread.Start();
        }

        private System.Net.Sockets.Socket CreateServer(int port)
        {
            System.Net.Sockets.Socket serverSocket;
            if (SocketExtension.TryGetUnixDomainSocketSupported(out serverSocket))
            {
                if (serverSocket == null)
                {
                    return null;
                }

                string socketPath = MakeSureSocketDirectory(ProfilerInterop.UnixDomainSocketFilePath);
                try
                {
                    // Binding a Unix domain socket fails when the file already exists, so a file
                    // left by an earlier run is removed first.
                    if (File.Exists(socketPath))
                    {
                        File.Delete(socketPath);
                    }
                }
                catch
                {
                }

                try
                {
                    var unixEndPoint = new aries.@extension.UnixEndPoint(socketPath);
                    serverSocket.Bind(unixEndPoint);
                    // Grants the world SID full control of the socket file so that clients running
                    // under other accounts can connect to it.
                    SetFileAccessControl(socketPath);

                    Logger.OutputDebugText(string.Format("UnixDomainSocket Endpoint: {0}, {1}", unixEndPoint, OSVERSIONINFOEXW.GetOSVersion()));
                }
                catch (Exception ex)
                {
                    Logger.OutputDebugText("UnixDomainSocket Endpoint: " + ex);
                }
            }
            else
            {
                serverSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                var endPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, port);
                serverSocket.Bind(endPoint);
                Logger.OutputDebugText(string.Format("IP Endpoint: {0}, {1}", endPoint, OSVERSIONINFOEXW.GetOSVersion()));
            }

            if (serverSocket == null)
            {
                return null;
            }

            // Backlog of 5 pending connections; requests are handled one at a time by
            // PipeServiceMain.
            serverSocket.Listen(5);
            return serverSocket;
        }

        private void SetFileAccessControl(string socketPath)
        {
            var security = new System.Security.AccessControl.FileSecurity();
            var worldSid = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
            security.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(worldSid, System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
            security.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(worldSid, System.Security.AccessControl.FileSystemRights.ChangePermissions, System.Security.AccessControl.AccessControlType.Allow));

            
            File.SetAccessControl(socketPath, security);
        }

        /// <summary>
        /// Expands environment variables in the path and creates its directory with world
        /// full-control rules. Returns the expanded file path for binding.
        /// </summary>
        private string MakeSureSocketDirectory(string filePath)
        {
            string path = Environment.ExpandEnvironmentVariables(filePath);
            
            string directoryPath = Path.GetDirectoryName(path);
            if (directoryPath == null)
            {
                directoryPath = "";
            }

            var security = new System.Security.AccessControl.DirectorySecurity();
            var worldSid = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
            security.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(worldSid, System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
            security.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(worldSid, System.Security.AccessControl.FileSystemRights.ChangePermissions, System.Security.AccessControl.AccessControlType.Allow));

            Directory.CreateDirectory(directoryPath, security);
            return path;
        }

        /// <summary>
        /// The argument is used as the log name, so in OnStart both the source and the log are
        /// named "AriesAgent".
        /// </summary>
        private void CreateEventSource(string serviceName)
        {
            try
            {
                if (!EventLog.SourceExists(ServiceEventSource))
                {
                    EventLog.CreateEventSource(ServiceEventSource, serviceName);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Runs the rule manager every five seconds until stop is signalled. WaitOne returns true
        /// only when _exitEvent is set.
        /// </summary>
        private void CustomIdRuleMain(object obj)
        {
            if (_ruleManager == null)
            {
                return;
            }

            while (!_exitService)
            {
                if (_exitEvent.WaitOne(5000))
                {
                    break;
                }

                _ruleManager.Run();
            }
        }

        /// <summary>
        /// Once a second, turns queued process ids into counters.
        /// </summary>
        private void PerfServiceMain(object obj)
        {
            while (!_exitService)
            {
                if (_exitEvent.WaitOne(1000))
                {
                    break;
                }

                RefreshInstanceName();
            }
        }

        /// <summary>
        /// Takes a snapshot of the queued ids and maps them to ".NET CLR Memory" instance names.
        /// For each mapped id it builds a counter, stores it in _perfList and removes the id from
        /// the queue.
        /// </summary>
        internal void RefreshInstanceName()
        {
            List<int> plist = new List<int>();
            lock (_newPerfId)
            {
                if (_newPerfId.Count == 0)
                {
                    return;
                }

                // Copies the keys so that the slow counter enumeration below runs without holding
                // the lock, letting get_perf requests keep queueing ids meanwhile.
                plist.AddRange(_newPerfId.Keys);
            }

            Dictionary<int, string> finalPlist = new Dictionary<int, string>();
            Dictionary<int, string> instanceNames = GetProcessInstanceName();
            foreach (int key in plist)
            {
                Logger.LogIf(LogType.Perf_PrepareCounter, "Q-RefreshInstanceName: " + key);

                string instanceName;
                instanceNames.TryGetValue(key, out instanceName);
                // An id with no matching instance stays queued and is retried on the next
                // one-second pass.
                if (!string.IsNullOrEmpty(instanceName))
                {
                    finalPlist.Add(key, instanceName);
                }
            }

            foreach (KeyValuePair<int, string> item in finalPlist)
            {
                Logger.LogIf(LogType.Perf_PrepareCounter, "Q-CreatePerformanceCounter: " + item.Key);
                PerfItems performanceCounter = CreatePerformanceCounter(item.Value);
                if (performanceCounter != null)
                {
                    lock (_perfList)
                    {
                        // The id is dequeued only after its counter is stored, so a get_perf
                        // request always finds it in one dictionary or the other.
                        _perfList.Add(item.Key, performanceCounter);
                    }
                    lock (_newPerfId)
                    {
                        _newPerfId.Remove(item.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when creating the counter throws, so RefreshInstanceName leaves that id
        /// queued for a retry.
        /// </summary>
        private PerfItems CreatePerformanceCounter(string instanceName)
        {
            var items = new PerfItems();
            try
            {
                items.InstanceName = instanceName;

                // GC
                items.GcFinalizer = new PerformanceCounter
                {
                    CategoryName = ".NET CLR Memory",
                    CounterName = "Finalization Survivors",
                    ReadOnly = true,
                    InstanceName = instanceName
                };
                
            }
            catch
            {
                return null;
            }
            return items;
        }

        /// <summary>
        /// Builds a process id to instance name map by reading each instance's "Process ID"
        /// counter. Returns an empty map when the category cannot be enumerated.
        /// </summary>
        private Dictionary<int,string> GetProcessInstanceName()
        {
            string gcCategoryName = ".NET CLR Memory";
            var gcCategory = new PerformanceCounterCategory(gcCategoryName);
            Dictionary<int, string> gcList = new Dictionary<int, string>();
            string[] instanceNames;
            try
            {
                instanceNames = gcCategory.GetInstanceNames();
            }
            catch
            {
                return gcList;
            }

            foreach (string instanceName in instanceNames)
            {
                try
                {
                    using (var gcProc = new PerformanceCounter(gcCategoryName, "Process ID", instanceName, true))
                    {
                        // The raw value of the "Process ID" counter is the process id of that
                        // instance.
                        int procId = (int) gcProc.RawValue;
                        // If two instances report the same id, Add throws and the catch below
                        // skips the later one, so the first instance wins.
                        gcList.Add(procId, instanceName);

                        Logger.LogIf(LogType.Perf_PrepareCounter, "GetProcessInstanceName: " + procId + ", " + instanceName);
                    }
                }
                catch
                {
                }
            }

            return gcList;
        }

        /// <summary>
        /// Waits until a URL list exists, then each second calls every item and runs the daily log
        /// cleanup.
        /// </summary>
        private void CallServiceMain(object obj)
        {
            Logger.OutputDebugText("CallServiceMain started");

            // _urls is set by RefreshCallList. If it is never set (no COR_PROFILER, no config
            // folder or no rule manager), this loop waits here until stop.
            while (_urls == null)
            {
                if (_exitEvent.WaitOne(1000))
                {
                    // Stop arrived before any URL list; the flag also ends the perf and rule loops
                    // on their next check.
                    _exitService = true;
                    break;
                }
            }

            Logger.OutputDebugText("ServiceMain - CallLoop started");
            // Interval in seconds, passed to each item's Call and used for the one-second wait
            // below.
            int sleepTime = 1;
            while (!_exitService)
            {
                // Local snapshot, since RefreshCallList may replace _urls from a watcher thread
                // during the loop.
                var urls = _urls;
                if (urls != null)
                {
                    foreach (CallUrlItem urlItem in urls)
                    {
                        urlItem.Call(sleepTime);
                    }
                }

                if (_exitEvent.WaitOne(sleepTime * 1000))
                {
                    break;
                }

                CleanupDirectory();
            }

            Logger.OutputDebugText("CallServiceMain ended");
        }

        private void CleanupDirectory()
        {
            //일단위로 수행
            DateTime curTime = DateTime.Now;
            // Runs once per calendar day. For example, a pass at 23:59 and the next at 00:00 have
            // different dates, so the second one cleans.
            if (_oldDay.Date == curTime.Date)
            {
                return;
            }

            _oldDay = curTime;

            // Both folders sit under _appPath, the install folder found in InitializeService.
            string logsFolder   = Path.Combine(_appPath, "logs");
            string profileFolder = Path.Combine(logsFolder, "profiler");
            CleanupDirectory(curTime, logsFolder);
            CleanupDirectory(curTime, profileFolder);
        }

        /// <summary>
        /// Deletes top-level files in the folder that are older than logfile_maxage days. A missing
        /// folder, or a file that cannot be read or deleted, is silently skipped.
        /// </summary>
        private void CleanupDirectory(DateTime current, string folder)
        {
            try
            {
                // Setting 값 변경을 즉각 반영하기 위해
                Properties.Settings.Default.Reload();
                int maxAge = Properties.Settings.Default.logfile_maxage;
                foreach (var file in Directory.GetFiles(folder))
                {
                    try
                    {
                        var fileInfo = new FileInfo(file);
                        // Truncated to whole days. With the default maxAge of 5, a file 6.5 days
                        // old gives 6 > 5 and is deleted; one 5.9 days old gives 5 and is kept.
                        int diff = (int) (current - fileInfo.LastWriteTime).TotalDays;
                        if (diff > maxAge)
                        {
                            fileInfo.Delete();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Accepts one connection at a time, reads one command, replies once and closes. Exceptions
        /// inside the loop are written to the event log and the loop continues.
        /// </summary>
        private void PipeServiceMain(object obj)
        {
            EventLog.WriteEntry(ServiceEventSource, "[" + ServiceName + "(" + GetVersion() + ", logLevel = " + Logger.LogLevel + ")] PipeServiceMain started");
            
            try
            {
                //Event 를 사용한 방식을 사용할 경우
                //접근 가능한 권한 관련 설정이 필요하다.
                var ews = new System.Security.AccessControl.EventWaitHandleSecurity();
                ews.AddAccessRule(new System.Security.AccessControl.EventWaitHandleAccessRule(
                    new System.Security.Principal.SecurityIdentifier(
                        System.Security.Principal.WellKnownSidType.WorldSid, null),
                    System.Security.AccessControl.EventWaitHandleRights.Modify |
                    System.Security.AccessControl.EventWaitHandleRights.Synchronize,
                    System.Security.AccessControl.AccessControlType.Allow));
                bool bResult;
                // A new name per run; the Global\ prefix places the event in the machine-wide
                // namespace so that processes in other sessions can open it.
                var strEventName = string.Format(@"Global\{0}", Guid.NewGuid());

                // Created in the signalled state. Its name is handed to the installer through the
                // WAIT_EVENT variable, and it is set again when the loop ends.
                var waitEvent = new EventWaitHandle(true, EventResetMode.ManualReset, strEventName, out bResult, ews);
                Logger.OutputDebugText("event created == " + strEventName);
                // OnStop closes the socket and nulls this field; the Accept call then throws, the
                // catch logs it, and this check ends the loop.
                while (_serverSocket != null)
                {
                    try
                    {
                        Logger.LogIf(LogType.NamedPipe, "waiting pipe(of client)");
                        // Blocks until a client connects.
                        using (var client = _serverSocket.Accept())
                        {
                            if (client == null)
                            {
                                Logger.LogIf(LogType.NamedPipe, "client == (null)");
                                continue;
                            }

                            string rawCommand = SocketExtension.ReadString(client);
                            Logger.LogIf(LogType.NamedPipe, "Read from client: " + rawCommand);
                            // Empty and colon-free requests get no reply; the connection is just
                            // closed.
                            if (string.IsNullOrEmpty(rawCommand))
                            {
                                continue;
                            }

                            string[] commands = rawCommand.Split(':');
                            // At least one colon is required; a bare "get_perf" is ignored.
                            if (commands.Length <= 1)
                            {
                                continue;
                            }

                            string command = commands[0];
                            string outResult = "";

                            bool bOk = false;
                            Logger.OutputDebugText("command == " + command);
                            switch (command)
                            {
                                case "install":
                                    bOk = RunInstaller(commands[1],
                                        strEventName,
                                        out outResult);
                                    break;
                                case "rename":
                                    // Rename takes everything after the first colon, so a path
                                    // that contains a colon survives. For example,
                                    // "rename:C:\a\b.log" splits into three parts, but the path is
                                    // "C:\a\b.log".
                                    int nPos = rawCommand.IndexOf(':');
                                    string filePath = rawCommand.Substring(nPos + 1);
                                    bOk = RenameFile(filePath, out outResult);
                                    break;
                                case "get_perf":
                                    Logger.LogIf(LogType.Perf_NamedPipe, "GetPerformanceData/0: " + rawCommand);
                                    bOk = GetPerformanceData(commands[1], out outResult);
                                    Logger.LogIf(LogType.Perf_NamedPipe, "GetPerformanceData/1: " + bOk);
                                    break;
                                case "recycle_iis":
                                    break;
                                case "recycle_complus":
                                    break;
                                case "recycle_service":
                                    break;
                            }
                            Logger.OutputDebugText(string.Format("command == {0}, result == {1}, outResult = {2}", command, bOk, outResult));
                            // Reply is the bool text and the result, such as "True:0:12" for
                            // get_perf or "False:" when a handler fails.
                            SocketExtension.WriteString(client, bOk + ":" + outResult);
                            Logger.OutputDebugText("command == " + command + ", closing...");
                            client.Close();
                            Logger.OutputDebugText("command == " + command + ", closed.");
                            // After an install request the loop ends, the listener is closed and
                            // the wait event is set, so the service accepts no more requests.
                            if (command == "install")
                            {
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        EventLog.WriteEntry(ServiceEventSource, "ServiceMain: " + ex);
                    }
                }

                if (_serverSocket != null)
                {
                    _serverSocket.Close();
                }
                waitEvent.Set();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Replies "0:N", where N is the finalization survivors count of the process. On the first
        /// request for a pid it queues the pid and replies "-1:-1" until the perf thread has built
        /// a counter. Always returns true; an unparsable pid leaves "0:0".
        /// </summary>
        private bool GetPerformanceData(string pid, out string perfData)
        {
            perfData = "0:0";
            int gcFinalizers = 0;
            int iPid;
            PerfItems counter;

            try
            {
                iPid = int.Parse(pid);
                counter = null;
                lock (_perfList)
                {
                    _perfList.TryGetValue(iPid, out counter);
                }

                if (counter == null)
                {
                    Logger.LogIf(LogType.Perf_NamedPipe, "Q-PreparePerfCounter");
                    PreparePerfCounter(iPid);
                    perfData = "-1:-1";

                    return true;
                }

                bool hasError = false;
                try
                {
                    if (counter.GcFinalizer != null)
                    {
                        Logger.LogIf(LogType.Perf_NamedPipe, "Get-PerfCounter: GcFinalizer");
                        // hasError is true only while RawValue is read, so only a failed read
                        // clears the list below.
                        hasError = true;
                        gcFinalizers = (int) counter.GcFinalizer.RawValue;
                        hasError = false;
                        Logger.LogIf(LogType.Perf_NamedPipe, "Get-PerfCounter: GcFinalizer: " + gcFinalizers);
                    }
                }
                catch (Exception ex)
                {
                    // Error 인 경우 목록 clear
                    if (hasError)
                    {
                        lock (_perfList)
                        {
                            // Drops every counter, so the next request for any pid goes through
                            // PreparePerfCounter again and the counter is rebuilt.
                            _perfList.Clear();
                        }
                    }


                    Logger.LogIf(LogType.Perf_NamedPipe, "Get-PerfCounter: " + ex);
                    return true;
                }

                perfData = string.Format("0:{0}", gcFinalizers);
            }
            catch (Exception ex)
            {
                Logger.LogIf(LogType.Perf_NamedPipe, "GetPerformanceData: " + ex);
            }
            
            return true;
        }

        /// <summary>
        /// Queues a pid for RefreshInstanceName, skipping one that is already queued so that Add
        /// does not throw on a repeated request.
        /// </summary>
        private void PreparePerfCounter(int processId)
        {
            bool isNew = false;
            lock (_newPerfId)
            {
                _newPerfId.TryGetValue(processId, out isNew);
            }
            if (isNew)
            {
                return;
            }

            lock (_newPerfId)
            {
                _newPerfId.Add(processId, true);
            }
        }

        private string GetVersion()
        {
            return GetType().Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Renames a file inside the install folder by inserting a timestamp before its extension,
        /// replacing any file already at the new name. Returns true only if the new file exists
        /// afterwards.
        /// </summary>
        private bool RenameFile(string filePath, out string outResult)
        {
            outResult = "";
            try
            {
                string fullPath = Path.GetFullPath(filePath);
                string basePath = string.IsNullOrEmpty(_appPath) ? "" : Path.GetFullPath(_appPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // The trailing separator stops sibling folders from matching: with _appPath
                // "D:\agent", "D:\agent2\x.log" is rejected. An empty _appPath gives an empty
                // basePath and rejects every path.
                if (basePath.Length <= 1 || !fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                filePath = fullPath;

                string postfix = GetDateTimeText();
                string ext = Path.GetExtension(filePath);
                // For example, "D:\agent\logs\a.log" becomes "D:\agent\logs\a.<timestamp>.log".
                string newPath = Path.Combine(Path.GetDirectoryName(filePath) ?? "", Path.GetFileNameWithoutExtension(filePath) + "." + postfix + ext);

                Trace.WriteLine("Rename: " + filePath + " to " + newPath);
                if (File.Exists(newPath))
                {
                    // File.Move fails when the target exists, so the old one is removed first.
                    File.Delete(newPath);
                }
                File.Move(filePath, newPath);

                return File.Exists(newPath);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            
            return false;
        }

        /// <summary>
        /// Finds Installer.exe, checks that its public key matches this assembly's key, and starts
        /// it without waiting for it. On success, logFilePath receives the installer's expected log
        /// file name.
        /// </summary>
        private bool RunInstaller(string arg, string eventName, out string logFilePath)
        {
            string agentPath = Path.GetDirectoryName(GetType().Assembly.Location) ?? "";
            const string installerName = "Installer.exe";
            logFilePath = "";

            string installerPath = FindInstallerPath(agentPath, installerName);
            if (string.IsNullOrEmpty(installerPath))
            {
                EventLog.WriteEntry(ServiceEventSource, "No installer file");
                return false;
            }

            EventLog.WriteEntry(ServiceEventSource, "InstallPath: " + installerPath);

            // The installer is launched only when its public key is byte-for-byte equal to the
            // running assembly's key.
            bool checkInstaller = CheckInstaller(installerPath);
            Trace.WriteLine(installerPath + ": " + checkInstaller);

            if (!checkInstaller)
            {
                EventLog.WriteEntry(ServiceEventSource, "CheckInstaller: False");
                return false;
            }

            try
            {
                DateTime t = DateTime.Now;
                // Zero-padded, 24-hour timestamp such as yyyyMMdd_HHmmss. It is passed as the
                // upgrade argument and reused in the log name, so both match.
                string postfix = string.Format("{0:0000}{1:00}{2:00}_{3:00}{4:00}{5:00}", t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second);

                string workingDir = Path.GetDirectoryName(installerPath) ?? "";

                // Environment variables on ProcessStartInfo take effect only when UseShellExecute
                // is false.
                var startInfo = new ProcessStartInfo
                {
                    FileName = installerPath,
                    WorkingDirectory = workingDir,
                    UseShellExecute = false,
                    Arguments = string.Format("/upgrade={0}", postfix),
                    EnvironmentVariables =
                    {
                        {"WAIT_EVENT", eventName}
                    }
                };

                Process.Start(startInfo);
                EventLog.WriteEntry(ServiceEventSource, "InstallStart: " + installerPath);
                // A bare file name; the client resolves it against the installer's directory.
                logFilePath = string.Format("{0}.{1}_upgrade.log", installerName, postfix);

            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks one level and then two levels above the given folder. For example, for
        /// "D:\agent\svc" it tries "D:\agent\Installer.exe" and then "D:\Installer.exe". Returns an
        /// empty string when neither exists or path handling throws.
        /// </summary>
        private string FindInstallerPath(string appPath, string installerName)
        {

            try
            {
                string parentPath = Path.Combine(appPath, "..");
                appPath = Path.Combine(parentPath, installerName);

                if (!File.Exists(appPath))
                {
                    parentPath = Path.Combine(parentPath, "..");
                    appPath = Path.Combine(parentPath, installerName);
                }

                if (File.Exists(appPath))
                {
                    return Path.GetFullPath(appPath);
                }
            }
            catch
            {
                // ignored
            }

            return string.Empty;
        }

        /// <summary>
        /// Loads the file's bytes as an assembly only to read its public key. A file that is not an
        /// assembly throws and gives false.
        /// </summary>
        private bool CheckInstaller(string appPath)
        {
            try
            {
                if (!File.Exists(appPath))
                {
                    return false;
                }

                Assembly raw = Assembly.Load(File.ReadAllBytes(appPath));
                if (raw == null)
                {
                    return false;
                }

                byte[] installerPublicKey = raw.GetName().GetPublicKey();
                byte[] myPublicKey = Assembly.GetExecutingAssembly().GetName().GetPublicKey();

                return IsSameByteStream(installerPublicKey, myPublicKey);
            }
            catch
            {
                // ignored
            }
            return false;
        }

        /// <summary>
        /// Element-wise equality. Two nulls are equal; a single null or a length difference is not.
        /// </summary>
        private bool IsSameByteStream(byte[] content1, byte[] content2)
        {
            if (content1 == null && content2 == null)
            {
                return true;
            }

            if (content1 == null || content2 == null)
            {
                return false;
            }

            if (content1.Length != content2.Length)
            {
                return false;
            }

            for (int i = 0; i < content1.Length; ++i)
            {
                if (content1[i] != content2[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Closing the socket breaks the blocking Accept, and setting _exitEvent wakes every
        /// waiting loop. Errors in either step are ignored so that both always run.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                if (_serverSocket != null)
                {
                    _serverSocket.Close();
                }
            }
            catch
            {
            }
            _serverSocket = null;
            
            try
            {
                if (_exitEvent != null)
                {
                    _exitEvent.Set();
                }
            }
            catch
            {
            }
            _exitEvent = null;
        }

        /// <summary>
        /// Reads the profiler CLSID from COR_PROFILER and finds the profiler DLL's registered path
        /// in HKCR. It takes the parent of that DLL's folder as _appPath and its "config" subfolder
        /// as the config folder. It then creates the rule manager and watches the config files.
        /// Returns early, leaving _urls null, when the variable is unset or the folder is missing.
        /// </summary>
        private void InitializeService()
        {
            string corProfiler = Environment.GetEnvironmentVariable("COR_PROFILER");
            Logger.OutputDebugText(string.Format("COR_PROFILER={0}", corProfiler));
            if (string.IsNullOrEmpty(corProfiler))
            {
                return;
            }

            string keyName = string.Format("CLSID\\{0}\\InprocServer32", corProfiler);
            string installPath = string.Empty;

            Logger.OutputDebugText(keyName);
            using (RegistryKey coreProfilerKey = Registry.ClassesRoot.OpenSubKey(keyName))
            {
                // For example, a default value of "D:\agent\bin\p.dll" gives "D:\agent\bin\..",
                // which resolves to "D:\agent"; the config folder is then "D:\agent\config".
                installPath = Path.Combine(Path.GetDirectoryName(coreProfilerKey.GetValue(string.Empty, string.Empty) as string) ?? "", @"..");
                installPath = Path.GetFullPath(installPath);
                _appPath = installPath;
                installPath = Path.Combine(installPath, "config");
            }

            Logger.OutputDebugText(installPath);
            if (!Directory.Exists(installPath))
            {
                Logger.OutputDebugText("CONFIG Directory not found: " + installPath);
                return;
            }

            _confFolderPath = installPath;
            try
            {
                // Failures are swallowed, so _ruleManager may stay null, and RefreshCallList then
                // never publishes a list.
                _ruleManager = new CustomRuleManager(_confFolderPath);
                _ruleManager.Initialize();
            }
            catch
            {
            }

            // The "*.conf*" filter matches both client files (x.conf) and server overrides
            // (x.conf.server, x.conf.A.server).
            _watcher = new FileSystemWatcher(_confFolderPath, "*.conf*")
            {
                IncludeSubdirectories = true
            };
            _watcher.Changed += _watcher_Changed;
            _watcher.Deleted += _watcher_Changed;
            _watcher.EnableRaisingEvents = true;
            // Builds the first list right away rather than waiting for a file change.
            _watcher_Changed(this, null);
            Logger.OutputDebugText(installPath + ": Watcher-Enabled");
        }

        /// <summary>
        /// Coalesces bursts of change events: any event within one second of the last handled one
        /// is dropped. The dropped changes are still read, because each rebuild rescans every file.
        /// </summary>
        private void _watcher_Changed(object sender, FileSystemEventArgs e)
        {
            if ((DateTime.Now - _lastChanged).TotalSeconds <= 1)
            {
                return;
            }

            _lastChanged = DateTime.Now;

            RefreshCallList();
        }

        /// <summary>
        /// Rescans every *.conf under the config folder and publishes the items that have valid URL
        /// settings. If the scan throws partway through, the items found so far are still
        /// published.
        /// </summary>
        private void RefreshCallList()
        {
            List<CallUrlItem> list = new List<CallUrlItem>();

            try
            {
                // This return skips the assignment at the end, so _urls stays as it was.
                if (_ruleManager == null)
                {
                    return;
                }

                // Cleared first; GetCallUrl turns it back on when any client config asks for
                // "firstAppOnly".
                _ruleManager.Enable = false;
                Logger.OutputDebugText("CONF PATH: " + _confFolderPath);

                foreach (string confPath in Directory.GetFiles(_confFolderPath, "*.conf", SearchOption.AllDirectories))
                {
                    string serverConfPath = FindServerConfPath(confPath);
                    CallUrlItem item = GetCallUrl(confPath, serverConfPath);
                    if (item != null)
                    {
                        list.Add(item);

                        Logger.OutputDebugText("Found: " + confPath + ", " + serverConfPath);
                        Logger.OutputDebugText("   startup_url: " + item);
                    }
                    else
                    {
                        Logger.OutputDebugText("NO URL: " + confPath + ", " + serverConfPath);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.OutputDebugText(ex.ToString());
            }

            _urls = list;
        }

        /// <summary>
        /// For "app.conf" it searches the same folder for "app.conf.*.server" and returns the first
        /// match, or an empty string when there is none.
        /// </summary>
        private string FindServerConfPath(string filePath)
        {
            string newFileName = Path.GetFileName(Path.ChangeExtension(filePath, "conf.*.server"));
            string[] files = Directory.GetFiles(Path.GetDirectoryName(filePath) ?? "", newFileName, SearchOption.TopDirectoryOnly);
            foreach (string file in files)
            {
                return file;
            }

            return "";
        }

        /// <summary>
        /// Reads a client config and applies server overrides. Returns null when there is no
        /// wildcard-matched server file or when the merged values are unusable. If reading throws,
        /// the exception is logged and the item filled so far is returned.
        /// </summary>
        internal CallUrlItem GetCallUrl(string clientConfPath, string serverConfPath)
        {
            var item = new CallUrlItem();

            try
            {
                var confProp = new JavaProperties();
                confProp.load(clientConfPath);

                string customIdRuleSet = confProp.GetAsString("custom_id_ruleset", null) ?? "";
                // This runs before the server-file check, so a client config without a server file
                // can still enable the rule manager.
                if (customIdRuleSet == "firstAppOnly" && _ruleManager != null)
                {
                    _ruleManager.Enable = true;
                }

                if (string.IsNullOrEmpty(serverConfPath) || !File.Exists(serverConfPath))
                {
                    return null;
                }

                List<string> clientUrls = confProp.GetList("startup_url");
                // Defaults apply when the key is absent: pool 0, which fails the check below,
                // duration 60 and concurrency 1.
                int clientIdPool = confProp.GetAsInteger("inst_id_pool", 0);
                int duration = confProp.GetAsInteger("startup_duration", 60);
                int concurrent = confProp.GetAsInteger("startup_concurrent", 1);

                if (File.Exists(serverConfPath))
                {
                    var serverConfProp = new JavaProperties();
                    serverConfProp.load(serverConfPath);

                    MergeFromServerConf(serverConfProp, ref clientUrls, ref clientIdPool, ref duration, ref concurrent);
                }

                // The exact "<name>.conf.server" file is merged last, so its values win over the
                // wildcard match.
                serverConfPath = Path.ChangeExtension(clientConfPath, "conf.server");
                if (File.Exists(serverConfPath))
                {
                    var serverConfProp = new JavaProperties();
                    serverConfProp.load(serverConfPath);

                    MergeFromServerConf(serverConfProp, ref clientUrls, ref clientIdPool, ref duration, ref concurrent);
                }

                // The URL list, inst_id_pool and concurrency must all be present and positive.
                if (clientUrls == null || clientUrls.Count == 0 || clientIdPool <= 0 || concurrent <= 0)
                {
                    return null;
                }

                // Only zero is rejected; a negative duration passes.
                if (duration == 0)
                {
                    return null;
                }

                item.ConfPath = clientConfPath;
                item.Count = concurrent;
                item.Duration = duration;
                item.Urls.AddRange(clientUrls);
            }
            catch (Exception ex)
            {
                Logger.OutputDebugText(ex.ToString());
            }

            return item;
        }

        /// <summary>
        /// Only the URLs, duration and concurrency are overridden. Server URLs replace the list
        /// only when non-empty. Duration and concurrency change only when the key has non-empty
        /// text; for example, a client duration of 60 stays 60 when the server file lacks the key.
        /// </summary>
        private void MergeFromServerConf(JavaProperties confProp, ref List<string> targetUrls,
            ref int idpool, ref int duration, ref int concurrent)
        {
            List<string> serverUrls = confProp.GetAsStringList("startup_url");
            if (serverUrls != null && serverUrls.Count > 0)
            {
                targetUrls = serverUrls;
            }

            string serverStartupDuration = confProp.GetAsString("startup_duration", null) ?? "";
            if (!string.IsNullOrEmpty(serverStartupDuration))
            {
                duration = confProp.GetAsInteger("startup_duration", 60);
            }

            string serverStartupConcurrent = confProp.GetAsString("startup_concurrent", null) ?? "";
            if (!string.IsNullOrEmpty(serverStartupConcurrent))
            {
                concurrent = confProp.GetAsInteger("startup_concurrent", 1);
            }
        }

        /// <summary>
        /// Timestamp inserted into renamed file names by RenameFile.
        /// </summary>
        private static string GetDateTimeText()
        {
            return DateTime.Now.ToString("yyyyMMdd_hhmmss");
        }

        /// <summary>
        /// Disposes the component container created in InitializeComponent, then lets ServiceBase
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = "Service1";
        }
    }
}
