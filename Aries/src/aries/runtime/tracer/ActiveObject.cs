/*
 * Holds the tracing state of one running service: its thread binding, start time and CPU, counters
 * for SQL, fetch and external calls, per-key connection balances, and a tree of profile entries.
 * Create builds the object with the configured profile limit. Initialize then binds the thread,
 * takes the time and CPU baselines, opens the root method entry and draws a transaction id. Each
 * profile entry gets a sequential index and a parent index: pushProfile opens a node, popProfile
 * closes and records it, and addProfile records a leaf. Recorded entries fill a 512-slot buffer
 * that is shipped whole when full, and remain returns the unsent rest.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;

using aries.@extension;
using aries.control;
using aries.core;
using aries.lang.profile;
using aries.lang.record;
using aries.runtime.tracer.adapter;
using aries.runtime.tracer.impl;
using aries.runtime.tracer.service;
using aries.util;

namespace aries.runtime.tracer
{
    /**
    * 각각의 서비스에 대한 객체.
    */
    [SecuritySafeCritical]
    public class ActiveObject
    {
        public bool ProfileCpu
        {
            get { return _profileCpu; }
        }

        private ProfileMessageContext _profileMessageContext;

        public ProfileMessageContext ProfileMessageContext
        {
            get { return _profileMessageContext; }
            set { _profileMessageContext = value; }
        }

        private bool _profileCpu;
        private bool _autoStackTraceDone;

        /// <summary>
        /// Per-key balance of opened minus closed connections; HasConnectionLeak reports a key only
        /// while its balance is positive.
        /// </summary>
        private readonly Dictionary<ConnectionEnumKey, int> _leakConnections = new Dictionary<ConnectionEnumKey, int>();

        /// <summary>
        /// returns service elapsed cpu
        /// </summary>
        public long getThreadCpuTime()
        {
            // A start CPU of zero or less means no baseline was taken, so no elapsed CPU is
            // reported.
            if (start_cpu <= 0) {
                return 0;
            }
            // Reads CPU through the profiler for the stored context id rather than the calling
            // thread, and returns the difference without clamping.
            return ProfilerInterop.getThreadCpuTime(_profileCpu, ContextId) - start_cpu;
        }

        public XViewPointRecord CreatePoint(byte pointType, long endTime, long elapsedTime, long cpuTime)
        {
            // Copies the current counters and identifiers into a new record; the counters keep
            // running, so the record is a snapshot at call time.
            return new XViewPointRecord
                       {
                           XType = pointType,
                           EndTime = endTime,
                           ElapsedTime = elapsedTime,
                           CpuTime = cpuTime,
                           SysOid = AppConfig.AgentId,
                           ServiceHash = ServiceHash,
                           SqlCount = sql_count,
                           SqlTime = sql_time,
                           ExternalCallCount = externalCallCount,
                           ExternalCallTime = externalCallTime,
                           FetchCount = fetch_count,
                           FetchTime = fetch_time,
                           Txid = TxID,
                           Ipaddr = ipaddr,
                           Wmonid = wmonid
                       };
        }

        public void IncrementConnection(ConnectionEnumKey key)
        {
            // The first increment of a key stores 1, because incrementing through the indexer
            // would throw on a missing key.
            if (!_leakConnections.ContainsKey(key)) {
                _leakConnections[key] = 1;
            } else {
                _leakConnections[key]++;
            }
        }

        public void DecrementConnection(ConnectionEnumKey key)
        {
            // Decrements for never-seen keys are ignored; a seen key can drop below zero, and
            // HasConnectionLeak then reports false.
            if (!_leakConnections.ContainsKey(key)) {
                return;
            }
            _leakConnections[key]--;
        }

        public bool HasConnectionLeak(ConnectionEnumKey key)
        {
            return _leakConnections.ContainsKey(key) && _leakConnections[key] > 0;
        }

        public int runningSherpaOracleSequence = -1;
        public int runningProfileNumberOrN1 = -1;

        public long CurrentPointTime
        {
            get
            {
                // Milliseconds since start_time, clamped at zero; with start 1000 and a clock
                // reading of 990 this returns 0 rather than -10.
                long l = ((aries.extension.TimeUtil.currentJavaUtcTimeMillis() - start_time));
                return l >= 0 ? l : 0;
            }
        }

        public RemoteCallTypeDef TypeOnService = RemoteCallTypeDef.CUSTOM;


        /// <summary>
        /// Returns true at most once per object, only when auto stack traces are enabled and
        /// elapsed time is strictly above the threshold. With threshold 3000 and start 10000, a
        /// current time of 13000 gives false and 13001 gives true, after which the latch keeps
        /// returning false.
        /// </summary>
        internal bool NeedStackTrace(long currentTime)
        {
            if (!ConfValue.s_enable_auto_stack_trace) return false;
            if (_autoStackTraceDone) return false;
            long l = currentTime - start_time;
            long s = ConfValue.s_auto_stack_trace_threshold;
            if (l <= s) {
                return false;
            }
            _autoStackTraceDone = true;
            return true;
        }

        public long GetEndOfCpuTime()
        {
            // Unlike getThreadCpuTime, this measures the calling thread through SysPerf and clamps
            // a negative difference to zero.
            long l = SysPerf.getCurrentThreadCPU(_profileCpu) - start_cpu;
            return l >= 0 ? l : 0;
        }

        /// <summary>
        /// Limit checked by pushLimitedProfile; Create replaces this default with the configured
        /// value.
        /// </summary>
        private int profile_max_size = 1024;

        /// <summary>
        /// Recorded entries not yet sent; the array is replaced by a new one each time it fills.
        /// </summary>
        private PiData[] _profile_entry = new PiData[profile_buffer_size];

        public const int profile_buffer_size = 512;
        /// <summary>
        /// Count of successful pushLimitedProfile calls; nothing here decrements it.
        /// </summary>
        private int profile_current_size;
        /// <summary>
        /// Number of entries in the current buffer, which is also the next slot to write.
        /// </summary>
        private int _profile_pos;
        /// <summary>
        /// Next index to hand out; indices keep growing across buffer flushes.
        /// </summary>
        public int profile_this_idx;
        /// <summary>
        /// Index of the currently open entry, which becomes the parent of the next entry; -1 before
        /// the root is pushed.
        /// </summary>
        public int profile_parent_idx = -1;

        private Dictionary<object, Dictionary<ExpandoEnumKey, long>> _expando;

        public Dictionary<object, Dictionary<ExpandoEnumKey, long>> Expando
        {
            get
            {
                // Created on first access, so objects that never use it carry no dictionary.
                if (_expando == null) {
                    _expando = new Dictionary<object, Dictionary<ExpandoEnumKey, long>>();
                }
                return _expando;
            }
        }

        private Dictionary<ExpandoEnumKey, int> _expandoFlags;

        public Dictionary<ExpandoEnumKey, int> ExpandoFlags
        {
            get
            {
                if (_expandoFlags == null) {
                    _expandoFlags = new Dictionary<ExpandoEnumKey, int>();
                }
                return _expandoFlags;
            }
        }

        private bool promotedToAsync;
        public int recursiveCallMaxCount = 10;

        private int context_id;
        private Thread _thread;

        public int ContextId
        {
            get { return context_id; }
        }

        public Thread Thread
        {
            get { return _thread; }
        }

        public bool threadSuspended;

        public bool IsPromotedToAsync
        {
            get { return promotedToAsync; }
        }

        [SecuritySafeCritical]
        public void PromoteToAsync(int contextId)
        {
            // Only a non-zero context id marks the object as promoted; passing 0 clears the flag
            // and rebinds to the calling thread.
            promotedToAsync = (contextId != 0);
            SetCurrentThread(contextId);
        }

        /// <summary>
        /// invoked at first time and asynchronous time
        /// </summary>
        /// <param name="contextId">0 at first execution</param>
        [SecuritySafeCritical]
        private void SetCurrentThread(int contextId)
        {
            // CPU profiling follows configuration only for the first, same-thread execution; an
            // asynchronous context never profiles CPU.
            _profileCpu = contextId == 0 ? ConfValue.s_profile_cpu : false;
            if (contextId == 0) {
                // With id 0 the native id of the calling thread becomes the context id and that
                // thread is captured; a non-zero id leaves the captured thread unchanged and marks
                // the object asynchronous.
                contextId = ProfilerInterop.GetThisThreadId();
                _thread = Thread.CurrentThread;
            } else {
                _isAsync = true;
            }
            context_id = contextId;
        }

        private long txid;

        public long TxID
        {
            get { return txid; }
            internal set { txid = value; }
        }

        public IncomigOutgoingDef incomigType = IncomigOutgoingDef.NONE;
        public string runningDataSourceName;
        public string runningConnectionName;
        public List<InlineParameter> inlineParameters;
        public List<BoundParameter> boundParameters;
        public string runningSherpaOracleInstanceName;
        public string guid;
        public string login;
        public long wmonid;

        private bool _isAsync;

        public bool IsAsync
        {
            get { return _isAsync; }
        }

        /// <summary>
        /// Endpoint info keyed by the connection object itself, written by
        /// SetDBConnectionEndpointInfo and read by GetDBConnectionEndpointInfo.
        /// </summary>
        private readonly Dictionary<object, OutgoingRemoteCallInfo> _dbEndpointInfo =
            new Dictionary<object, OutgoingRemoteCallInfo>();


        /// <summary>
        /// Wall-clock start in milliseconds and baseline thread CPU, both set by pushThreadProfile;
        /// CurrentPointTime, NeedStackTrace and the CPU methods measure from them.
        /// </summary>
        public long start_time;
        public long start_cpu;

        private int service_hash;
        private string service_name;

        public bool service_name_changed;
        public string http_query;
        public int status;
        public short error_type_or_zero; //0이면 에러 아님.
        public int http_status_code;
        public byte[] ipaddr;

        public int sql_hash;
        public int sql_count;
        public long sql_time;
        public long sql_start_time;
        public int fetch_count;
        public long fetch_time;
        public PiExternalCall externalCall;
        public PiSql sqlCall;
        public string sql;

        private byte externalCallType;

        public RemoteCallTypeDef ExternalCallType
        {
            // Stored in a byte, so only enum values 0 to 255 survive the round trip.
            get { return (RemoteCallTypeDef)externalCallType; }
            set { externalCallType = (byte)value; }
        }

        private string externalCallName;

        public string ExternalCallName
        {
            get { return externalCallName; }
            set {
                // A change is flagged only when a non-null name is replaced by one that differs by
                // ordinal comparison; the first assignment never flags, and nothing here clears
                // the flag.
                if (externalCallName != null) {
                    if (!string.Equals(externalCallName, value, StringComparison.Ordinal))
                        externalcall_name_changed = true;
                }
                externalCallName = value;
            }
        }

        public bool externalcall_name_changed;
        public bool externalCallStarted;
        public int externalCallCount;
        public long externalCallTime;


        public PiData[] ProfileEntries
        {
            get { return _profile_entry; }
        }

        public int ProfilePos
        {
            get { return _profile_pos; }
        }

        private object _profileIndexLock = new object();

        /// <summary>
        /// Private so that instances come only from Create, which applies the configured profile
        /// limit and the initializing status.
        /// </summary>
        private ActiveObject()
        { }

        public static ActiveObject Create()
        {
            return new ActiveObject { profile_max_size = ConfValue.s_profile_max_size, status = ActiveServiceStatusCodeDef.INITIALIZING };
        }


        /// <summary>
        /// start thread entry
        /// </summary>
        public void Initialize(int hash, int contextId = 0)
        {
            // Thread binding comes first because it sets _profileCpu, which pushThreadProfile
            // reads when taking the CPU baseline.
            SetCurrentThread(contextId);
            pushThreadProfile(hash);
            txid = IdGen.nextLong();
        }


        private void pushThreadProfile(int hashCode)
        {
            // Baselines are taken before the root entry is pushed, so the root spans the whole
            // service.
            start_time = TimeUtil.currentJavaUtcTimeMillis();
            start_cpu = SysPerf.getCurrentThreadCPU(_profileCpu);

            PiMethod pThread = new PiMethod(this) { key = hashCode };
            // As the first push, the root gets index 0 and parent -1 and becomes the parent of
            // later entries; it is also kept in thread_profile_item.
            pushProfile(pThread);
            thread_profile_item = pThread;
        }

        private void addAndSend(PiData pi)
        {
            // Callers hold _profileIndexLock. When the 512th slot is filled, the full array goes
            // to SendProfile and a fresh array replaces it, so entries leave in chunks of 512 and
            // the peek methods see only the current chunk.
            _profile_entry[_profile_pos++] = pi;

            if (_profile_pos >= ActiveObject.profile_buffer_size) {
                PiData[] prof = _profile_entry;
                _profile_entry = new PiData[ActiveObject.profile_buffer_size];
                _profile_pos = 0;

                NetworkCommand.SendProfile(service_hash, txid, prof, prof.Length);
            }
        }

        public PiMethod thread_profile_item;


        public void addProfile(PiData pi)
        {
            lock (_profileIndexLock) {
                // Records a leaf: it takes the next index and the open parent, but the open parent
                // stays unchanged.
                pi.idx = profile_this_idx;
                pi.pidx = profile_parent_idx;
                profile_this_idx++;
                addAndSend(pi);
            }
        }

        public bool pushLimitedProfile(PiData pi)
        {
            lock (_profileIndexLock) {
                // The check is strict, so with a limit of 1024 pushes succeed while the count is 0
                // through 1024, giving 1025 successes before false is returned.
                if (profile_max_size < profile_current_size) return false;
                profile_current_size++;
                pushProfile(pi);
                return true;
            }
        }

        public void pushProfile(PiData pi)
        {
            lock (_profileIndexLock) {
                // Opens a node without storing it: the entry becomes the parent of what follows
                // and reaches the buffer only when popped, so nested entries are recorded after
                // their children.
                pi.idx = profile_this_idx;
                pi.pidx = profile_parent_idx;

                profile_parent_idx = profile_this_idx;
                profile_this_idx++;
            }
        }

        /**
         * to compare current state with last elment, use this method.
         */
        public PiData peekProfile(int nPos)
        {
            lock (_profileIndexLock) {
                // nPos 0 is the last recorded entry and 1 the one before; null when the current
                // buffer holds no more than nPos entries.
                return _profile_pos <= nPos ? null : _profile_entry[_profile_pos - 1 - nPos];
            }
        }
        public PiData peekLastProfile()
        {
            lock (_profileIndexLock) {
                return _profile_pos <= 0 ? null : _profile_entry[_profile_pos - 1];
            }
        }
        public PiData peekLastProfile(int skip)
        {
            lock (_profileIndexLock) {
                return _profile_pos <= skip ? null : _profile_entry[_profile_pos - skip - 1];
            }
        }

        public void popProfile(PiData pi)
        {
            popProfile(pi, false);
        }

        public void popProfile(PiData pi, bool dropProfile)
        {
            if (dropProfile) {
                // Dropping rewinds the index counter to the entry's own index, so that index and
                // any handed out after it are reused, and nothing is recorded.
                profile_this_idx = pi.idx;
                profile_parent_idx = pi.pidx;
            } else {
                lock (_profileIndexLock) {
                    // Closing restores the parent that was open when the entry was pushed, then
                    // records the entry.
                    profile_parent_idx = pi.pidx;
                    addAndSend(pi);
                }
            }
        }

        internal PiData[] remain()
        {
            lock (_profileIndexLock) {
                int len = _profile_pos;
                PiData[] entry = _profile_entry;
                // Null for an empty buffer; otherwise a copy of the unsent entries, leaving the
                // buffer itself in place.
                if (len == 0) {
                    return null;
                } else {
                    PiData[] p = new PiData[len];
                    if (len != 0) {
                        Array.Copy(entry, 0, p, 0, len);
                    }
                    return p;
                }

            }
        }



        public int ServiceHash
        {
            get { return service_hash; }
        }

        public string ServiceName
        {
            get { return service_name; }

            set
            {
                // Null or empty names are ignored, keeping the previous name and hash.
                if (string.IsNullOrEmpty(value))
                    return;

                // Rewriting runs only when the name differs from the stored one, and an empty
                // rewrite result falls back to the given name. The hash is recomputed from the
                // final name on every non-empty assignment.
                if (!string.Equals(service_name, value)) {
                    if (service_name != null) {
                        service_name_changed = true;
                    }
                    string replacedValue = UrlReplacer.Rewrite(value);
                    if (!String.IsNullOrEmpty(replacedValue)) {
                        value = replacedValue;
                    }
                }

                service_name = value;
                service_hash = aries.util.AriesCRC32.hash(value);
            }
        }
        internal void CreateGuidForSure()
        {
            // Runs only in topology mode when no guid exists yet; the guid is the txid in
            // lowercase hex, so txid 255 gives "ff", and a message entry records it.
            if (ConfValue.s_topology_mode && string.IsNullOrEmpty(guid)) {
                guid = txid.ToString("x");
                ProfileMessageImpl.startEndTimeMessage(this, "GUID=[" + guid + "]");
            }
        }

        public string http_method;
        public string browser_info;
        public bool ignore_db_trace;
        public List<PLCObject> matchedPLC;
        public long incomingKey;
        public short incomingSid;
        public int incomingAgentId;
        public long outgoingKey;
        public short outgoingSid;
        public int outgoingAgentId;

        private bool _isRemotingServer;
        private RemoteCallTypeDef _serviceCallType;
        private int userId;

        public bool IsRemotingServer
        {
            get { return _isRemotingServer; }
            set { _isRemotingServer = value; }
        }

        public object ServiceContext { get; set; }

        public RemoteCallTypeDef ServiceCallType
        {
            get { return _serviceCallType; }
            set { _serviceCallType = value; }
        }

        public int UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        public OutgoingRemoteCallInfo GetDBConnectionEndpointInfo(object dbConnection)
        {
            // Null for a connection with no stored info.
            return !_dbEndpointInfo.ContainsKey(dbConnection) ? null : _dbEndpointInfo[dbConnection];
        }

        internal void SetDBConnectionEndpointInfo(object dbConnection, OutgoingRemoteCallInfo callInfo)
        {
            _dbEndpointInfo[dbConnection] = callInfo;
        }

        public void CheckIgnoreDbcTraceUrl()
        {
            if (ConfValue.s_ignore_sql_trace_service != null) {
                // A null service name is matched as an empty string; the flag is only ever set
                // here, never cleared.
                if (ConfValue.s_ignore_sql_trace_service.contains(ServiceName ?? "")) {
                    ignore_db_trace = true;
                }
            }
        }
    }
}
