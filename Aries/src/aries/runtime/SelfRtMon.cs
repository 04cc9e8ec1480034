/*
 * Holds process-wide static counters on the agent's own health and runs an optional diagnostics
 * reporter. Other code updates the counters and adds to the realtime byte total. StartDiagFunc
 * waits five seconds and starts a background thread only when ARIES_DIAG is "1". If ARIES_DIAG_SRV
 * is set, that thread posts key=value lines to the URL every ten seconds. The lines carry these
 * counters, a bytes-per-second rate and all diagnostic text buffered since the last post. The
 * server's reply can switch diagnostic buffering on or off or reload the adapters.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using aries.control;
using aries.@extension;

namespace aries.runtime
{
    /// <summary>
    /// Agent自身のステータスを監視する  
    /// </summary>
    public class SelfRtMon
    {
        /// <summary>
        /// ActiveServiceSummary stores a packed value here: the active object count in the high 32
        /// bits and the ASP.NET Core active count in the low 32 bits.
        /// </summary>
        private static long _invalidActiveServiceCount = 0;
        private static DateTime _last_service_time = DateTime.UtcNow;
        private static int _rtTotalData;
        
        public static long InvalidActiveServiceCount {
            get { return _invalidActiveServiceCount;}
            set { _invalidActiveServiceCount = value;}
        }

        /// <summary>
        /// This running total is only ever added to. DiagThread reads it twice, ten seconds apart,
        /// to derive a rate.
        /// </summary>
        public static void IncrementRealtimeTotalData(int incSize)
        {
            _rtTotalData += incSize;
        }

        public static DateTime LastServiceTime {
            get { return _last_service_time;}
            set { _last_service_time = value;}
        }
        

        private static bool _threadCheck;
        private static int _eventInstanceCount;

        public static int InvalidStateSignal = 0;

        public static bool ThreadCheck {
            get { return _threadCheck;}
            set { _threadCheck = value;}
        }

        public static int EventInstanceCount {
            get { return _eventInstanceCount;}
            set { _eventInstanceCount = value;}
        }
        
        private static int _retryConnection = 0;

        public static int RetryConnection {
            get { return _retryConnection;}
        }

        public static void IncrementRetryConnection()
        {
            _retryConnection++;
        }
        

        private static bool _enableDiagnosticsLog = false;
        private static readonly StringBuilder _sb = new StringBuilder();
        private static readonly Dictionary<string, string> _diag = new Dictionary<string, string>();

        
        
        public static void EnableDiagnosticsLog(bool enable)
        {
            _enableDiagnosticsLog = enable;
        }
        /// <summary>
        /// Keyed diagnostics: a later write with the same key replaces the earlier text until
        /// ReadDiagLog drains the dictionary. Writes are dropped while diagnostics are disabled.
        /// </summary>
        public static void WriteDiagLog(string key, string txt)
        {
            if (!_enableDiagnosticsLog)
                return;
            lock (_diag)
           {
                _diag[key] = txt;
            }
        }
        
        public static void WriteDiagLog(string txt, bool crLf)
        {
            if (!_enableDiagnosticsLog)
                return;
            
            lock (_sb)
            {
                // The size check runs before the append. Once the buffer holds 1024*1024
                // characters, new text is discarded until ReadDiagLog empties it, and the last
                // accepted append can push the buffer past that size.
                if (_sb.Length >= 1024 * 1024)
                    return;
                _sb.Append(txt);
                if (crLf)
                    _sb.AppendLine();
            }
        }
        
        /// <summary>
        /// Drains both buffers. Free-form text comes first, followed by one "key: value" line per
        /// non-empty keyed entry. While diagnostics are disabled it returns "" and leaves any
        /// buffered text in place.
        /// </summary>
        public static String ReadDiagLog()
        {
            if (!_enableDiagnosticsLog)
                return "";
            var d = new StringBuilder();
            lock (_diag)
            {
                foreach (var key in _diag.Keys)
                {
                    var v = _diag[key];
                    if (string.IsNullOrEmpty(v))
                        continue;
                    d.AppendLine($"{key}: {v}");
                }
                _diag.Clear();
            }
                
            lock (_sb)
            {
                var ret = _sb.ToString();
                var ret2 = d.ToString();
                // Removes exactly the characters just read, inside the same lock, so a writer
                // cannot slip text in between the read and the removal.
                _sb.Remove(0, ret.Length);
                return ret + ret2;
            }
        }
        
        private static bool _checkDiaginostics = false;
        private static System.Threading.Thread _diagnosticsThread = null;

        /// <summary>
        /// Blocks the calling thread for five seconds before reading ARIES_DIAG, and only the exact
        /// value "1" enables the reporter. The null check stops a second call from starting another
        /// thread. Any exception is swallowed.
        /// </summary>
        public static void StartDiagFunc(object arg)
        {
            System.Threading.Thread.Sleep(5000);

            try
            {
                _checkDiaginostics = EnvironmentIndirect.GetEnvironmentVariable("ARIES_DIAG") == "1";
                if (_checkDiaginostics && _diagnosticsThread == null)
                {
                    _diagnosticsThread = new System.Threading.Thread(DiagThread);
                    _diagnosticsThread.IsBackground = true;
                    _diagnosticsThread.Name = command.handler.ThreadMon.ThreadNamePrefix + "Diag.Thread";
                    _diagnosticsThread.Start();
                }
            }
            catch
            {
                ;
            }
        }

        private static void DiagThread(object obj)
        {
            // Without ARIES_DIAG_SRV the thread ends at once. Otherwise it turns buffering on
            // first, so the first post already carries diagnostic text.
            var diagUrl = EnvironmentIndirect.GetEnvironmentVariable("ARIES_DIAG_SRV");
            if (String.IsNullOrEmpty(diagUrl))
                return;
            EnableDiagnosticsLog(true);
            var json = new StringBuilder();
            var taken = 0;
            var diff = 0;
            var rate = 0;
            while (true)
            {
                taken = _rtTotalData;
                System.Threading.Thread.Sleep(10000);
                diff = _rtTotalData - taken;
                // Example: the total goes from 5000 to 25000 during the sleep, so diff is 20000
                // and rate is 2000 bytes per second. Integer division drops any remainder.
                rate = diff/10;

                // The builder is reused; setting its length to zero clears the previous round's
                // body.
                json.Length = 0;
                try
                {
                    json.AppendFormat("AppDomainIdentifier={0}", AppConfig.NetInstanceId).AppendLine();
                    // A nonzero alternative instance id is reported in place of
                    // AppConfig.InstanceId.
                    if (ConfValue.s_alternative_inst_id != 0)
                    {
                        json.AppendFormat("InstanceId={0}", ConfValue.s_alternative_inst_id).AppendLine();
                    }
                    else
                    {
                        json.AppendFormat("InstanceId={0}", AppConfig.InstanceId).AppendLine();
                    }
                    json.AppendFormat("DomainId={0}", ConfValue.s_domain_id).AppendLine();
                    json.AppendFormat("# of RetryConnection={0}", RetryConnection).AppendLine();
                    json.AppendFormat("SessionState={0}", net.NetManager.Instance.NetworkState).AppendLine();
                    json.AppendFormat("MachineName={0}", EnvironmentIndirect.MachineName).AppendLine();
                    json.AppendFormat("Pid={0}", InterceptionIndirect.ProcessId).AppendLine();
                    
                    // Sent as DateTime ticks, that is 100-nanosecond units since 0001-01-01.
                    json.AppendFormat("LastServiced={0}", LastServiceTime.Ticks).AppendLine();
                    json.AppendFormat("AppDomains={0}", recorder.PerformanceRecorderManager.GetAppDomainList()).AppendLine();
                    json.AppendFormat("ResetFaceCheck={0}", false).AppendLine();
                    json.AppendFormat("JitLogFileName={0}", EnvironmentIndirect.GetEnvironmentVariable("ARIES_JITLOG")).AppendLine();
                    string agentLogFileName = System.IO.Path.GetFileName(Base.Logger.FirstLogFileName);
                    json.AppendFormat("AgentLogFileName={0}", agentLogFileName).AppendLine();
                    json.AppendFormat("ThreadCheck={0}", _threadCheck).AppendLine();
                    json.AppendFormat("RtBytesPerSecond={0}", rate).AppendLine();
                    json.AppendFormat("EventInstanceCount={0}", _eventInstanceCount).AppendLine();
                    json.AppendFormat("TotalAdapterLoaded={0}", tracer.adapter.ProfileAdapter.ExtensionCache.Count).AppendLine();
                    json.AppendFormat("InvalidActiveServiceCount={0}", _invalidActiveServiceCount).AppendLine();
                    json.AppendFormat("ServiceRate={0}", recorder.AgentThroughtput.ServiceRate).AppendLine();
                    json.AppendFormat("InvalidStateSignal={0}", InvalidStateSignal).AppendLine();
                    
                    // ReadDiagLog empties both buffers, so each post carries only the text
                    // gathered since the previous post.
                    json.AppendFormat("DiagDetails={0}", ReadDiagLog()).AppendLine();
                }
                catch (Exception ex)
                {
                    // When any field throws, the lines built so far stay in the body, the
                    // exception text is appended, and the body is still posted.
                    json.Append("Diag.Exception: " + ex.ToString());
                }

                try
                {
                    using (var wc = new System.Net.WebClient())
                    {
                        wc.Encoding = System.Text.Encoding.UTF8;
                        // The reply is split on spaces. A command is acted on only when the first
                        // token is "OK" and a second token follows; other replies are ignored.
                        // Upload errors are swallowed so the loop keeps going.
                        var result = wc.UploadString(diagUrl, json.ToString());
                        var parts = result.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length > 1 && parts[0] == "OK")
                        {
                            if (parts[1] == "enable_diag")
                            {
                               EnableDiagnosticsLog(true);
                            }
                            else if (parts[1] == "disable_diag")
                            {
                                EnableDiagnosticsLog(false);
                            }
                            else if (parts[1] == "reload_adapter")
                            {
                                aries.runtime.tracer.adapter.ProfileAdapter.LoadAdapter();
                            }
                        }
                    }
                }
                catch
                {
                    ;
                }
            }
        }
    }
}
