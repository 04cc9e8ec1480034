/*
 * Holds the starting value of every configuration option and the per-instance fields that begin
 * with those values. The static DEFAULT_ members come in three kinds. Literal values are const.
 * Values read from another type or computed by a call are static readonly and fixed at type
 * initialization. Arrays and collections are plain static fields that can be reassigned at
 * runtime. Most instance fields are initialized from the matching DEFAULT_ member before any
 * constructor body runs, so a fresh instance carries the defaults until its fields are assigned. A
 * handful of static nullable members start null and are shared by every instance, while _isDirty
 * and _confKind belong to each instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using aries.util;
using aries.config;
using aries.lang;
using System.Diagnostics.CodeAnalysis;

#nullable enable

namespace aries.control
{
    public partial class ConfValue
    {
        /// <summary>
        /// Static, so one dictionary reference is shared by every ConfValue; it stays null until
        /// assigned, and the nullable annotation means every reader has to handle the null case
        /// before looking up a key.
        /// </summary>
        private static Dictionary<string, string>? _envOptionSet;

        /// <summary>
        /// Array defaults declared public static without readonly can be replaced at runtime by any
        /// code. Instance fields take only the array reference at construction, so replacing a
        /// default afterwards does not reach instances that already exist.
        /// </summary>
        public static string[]
            DEFAULT_APPLIST_WEBAPP = Array.Empty<string>();

        /// <summary>
        /// Const values are substituted into each referencing assembly at compile time, so a change
        /// here reaches other assemblies only after they are rebuilt. The static readonly fields
        /// below are read at runtime instead.
        /// </summary>
        public const bool DEFAULT_APPLIST_AUTOSELECT = true;
        public static string[] DEFAULT_APPLIST_EXCLUDE_WEBAPP = Array.Empty<string>();
        /// <summary>
        /// Read from Constant once, during type initialization; being readonly, it cannot be
        /// reassigned afterwards.
        /// </summary>
        public static readonly string DEFAULT_CUSTOM_ID_RULESET = Constant.APPLIST_KIND_NONE;

        /// <summary>
        /// Array.Empty&lt;string&gt;() returns one cached zero-length array per element type, so
        /// this default and every other empty string[] default here are the same object; with
        /// length 0 there is no element that could be overwritten.
        /// </summary>
        public static string[] DEFAULT_POSTGRESQL = Array.Empty<string>();

        public static string[] DEFAULT_ODPNET = Array.Empty<string>();
        public static string[] DEFAULT_ODPNETMANAGED = Array.Empty<string>();
        public static string[] DEFAULT_MICROSOFTDATASQLCLIENT = Array.Empty<string>(); // list of .Net resource driver file name
        public static string[] DEFAULT_SQLXML = Array.Empty<string>();
        public static string[] DEFAULT_DB2 = Array.Empty<string>();
        public static string[] DEFAULT_SQLSERVERCE = Array.Empty<string>();
        public static string[] DEFAULT_SKIPMETHOD = Array.Empty<string>();
        public static string[] DEFAULT_EXCLUDEWELLKNOWNMODULE = Array.Empty<string>();
        public static string[] DEFAULT_SAPNCO = Array.Empty<string>();

        public const bool DEFAULT_ENABLE_SAPNCO = false;
        public static string[] DEFAULT_SYBASEASECLIENT = Array.Empty<string>();
        public static string[] DEFAULT_INTERSYSTEMSCACHE = Array.Empty<string>();
        public const int DEFAULT_LOGGER_BUFFER_SIZE = 8291;

        public const bool DEFAULT_ENABLE_ORACLE_MANAGED_PERF_COUNTER = false;

        public const bool DEFAULT_ENABLE_RESOURCE_MODIFICATION_DIRECTORY_UNIT_TRACE = true;

        /// <summary>
        /// 60 * 1000 is folded to 60000 at compile time; other timings in this file written as N *
        /// 1000 carry millisecond comments, for example 8 * 1000 marked as 8 seconds.
        /// </summary>
        public const int DEFAULT_RESOURCE_MODIFICATION_DIRECTORY_CHECK_INTERVAL = 60 * 1000;
        public static string[] DEFAULT_RESOURCE_MODIFICATION_CHECK_DIRECTORY = Array.Empty<string>();

        public static string[] DEFAULT_RESOURCE_MODIFICATION_CHECK_EXCLUDE_DIRECTORY = Array.Empty<string>();

        public static string[] DEFAULT_RESOURCE_MODIFICATION_CHECK_FILE_EXTENSION = Array.Empty<string>();

        public static string[] DEFAULT_NOT_STORED_MODIFICATION_CHECK_DIRECTORY = Array.Empty<string>();

        public const int DEFAULT_RESOURCE_MODIFICATION_CHECK_DIRECTORY_DEPTH_LIMIT = 10;

        /// <summary>
        /// Path.Combine joins Constant.logDir and the file name once, at type initialization; with
        /// a log directory of "logs" on Windows the result is "logs\modified.resource.cache", and
        /// since strings are immutable a later change to Constant.logDir does not alter this value.
        /// </summary>
        public static readonly string DEFAULT_RESOURCE_MODIFICATION_CHECK_DIRECTORY_CACHE_FILE = Path.Combine(Constant.logDir, "modified.resource.cache");
        public const bool DEFAULT_ENABLE_RESOURCE_MODIFICATION_DIRECTORY_BY_HOTDEPLOY = false;
        /// <summary>
        /// VersionInfo.getProgramVersion() runs once during type initialization, so an exception
        /// thrown there would surface as a TypeInitializationException on the first use of
        /// ConfValue.
        /// </summary>
        public static readonly string DEFAULT_FAKE_VERSION = VersionInfo.getProgramVersion();
        public static readonly string DEFAULT_STOP_ON_JIT = Constant.EMPTY;
        public const int DEFAULT_STOP_SECONDS = 0;
        public static readonly string DEFAULT_STOP_DUMP_ACTION = Constant.EMPTY;
        public static readonly string DEFAULT_STOP_ON_EXCEPTION = Constant.EMPTY;
        public static string[] DEFAULT_AUTO_ASSIGNED_ID = Array.Empty<string>();
        public static readonly string DEFAULT_ARIES_RESOLVE_MODULE = Constant.EMPTY;

        public const bool DEFAULT_ENABLE_WITH_DEBUGGER = false;
        public const bool DEFAULT_ENABLE_REJIT = true;
        public const bool DEFAULT_DEBUG = false;
        /// <summary>
        /// The int[] counterpart of the empty string defaults; Array.Empty&lt;int&gt;() is a
        /// different cached instance from the string[] one.
        /// </summary>
        public static int[] DEFAULT_DUMP_PACKET_INDEX = Array.Empty<int>();
        public static string[] DEFAULT_DUMP_PACKET_EXPECTED = Array.Empty<string>();

        public const bool DEFAULT_ENABLE_DOTNET_CORE_EVENT_TRACE = false;
        public const int DEFAULT_LOGTIMER = 300;
        /// <summary>
        /// new() builds one NoLockSet&lt;string&gt; at type initialization, taking its type from
        /// the field declaration; being static and not readonly, the field can later point to a
        /// different set.
        /// </summary>
        public static NoLockSet<string> DEFAULT_DEBUGFLAG = new();
        public static readonly string DEFAULT_DEBUGCOMMAND = Constant.EMPTY;

        public const bool DEFAULT_IGNORE_LOADED_TYPE_FILTER = false;
        public const bool DEFAULT_ENABLE_SELFMON = false;
        public const bool DEFAULT_ENABLE_LOG_CHANGE_OPTION = false;

        public const bool DEFAULT_ENABLE_DB_POOL_TRACE = true;
        public const bool DEFAULT_RECORDER_ACTIVESERVICESUMMARY = true;
        public const bool DEFAULT_RECORDER_AGENTTHROUGHTPUT = true;
        public const bool DEFAULT_RECORDER_SYSTEMCPU = true;
        /// <summary>
        /// Each *DEBUG recorder flag defaults to false while its base flag defaults to true, for
        /// example SYSTEMCPU true against SYSTEMCPUDEBUG false, and likewise for core CPU, heap
        /// usage and system memory.
        /// </summary>
        public const bool DEFAULT_RECORDER_SYSTEMCPUDEBUG = false;
        public const bool DEFAULT_RECORDER_SYSTEMCORECPU = true;
        public const bool DEFAULT_RECORDER_SYSTEMCORECPUDEBUG = false;
        public const bool DEFAULT_RECORDER_DBCONNECTIONRECORDER = true;
        public const bool DEFAULT_RECORDER_HEAPUSAGE = true;
        public const bool DEFAULT_RECORDER_HEAPUSAGEDEBUG = false;
        public const bool DEFAULT_RECORDER_SYSMEM = true;
        public const bool DEFAULT_RECORDER_SYSMEMDEBUG = false;
        public const bool DEFAULT_RECORDER_PLATFORMOBJECT = true;
        public const bool DEFAULT_RECORDER_THREADCOUNT = true;
        public const bool DEFAULT_RECORDER_DISKORPARTITIONCOLLECTOR = true;


        public static readonly string DEFAULT_STARTUP_URL = "http://localhost";
        public const int DEFAULT_STARTUP_DURATION = 60; // 60sec
        public const int DEFAULT_STARTUP_CONCURRENT = 1;

        public const int DEFAULT_ADAPTER_REVISION = 0;

        /// <summary>
        /// Both adapter service names come from Constant at type initialization, one for HTTP and
        /// one for TCP, and only the readonly references are fixed here.
        /// </summary>
        public static readonly string DEFAULT_ADAPTER_HTTP_SERVICE = Constant.ADAPTER_HTTP_SERVICE;
        public static readonly string DEFAULT_ADAPTER_SERVICE = Constant.ADAPTER_TCP_SERVICE;

        public const bool DEFAULT_DEBUG_ADAPTER_LOAD = false;

        public const bool DEFAULT_ENABLE_DEFAULT_HANDLER = false;
        public const bool DEFAULT_VIEWSTATE_TRACE = true;
        public const int DEFAULT_VIEWSTATE_TRACE_THRESHOLD = 1000; // 1s
        public const bool DEFAULT_DUMP_HTTP_QUERY = true;
        public const bool DEFAULT_DUMP_DIAGNOSTICS_TRACE_OUTPUT = false;

        public const bool DEFAULT_OUTPUT_EXCEPTION_MESSAGE = true;
        public const bool DEFAULT_IGNORE_ABORT_EXCEPTION = false;

        public const bool DEFAULT_SEND_TRANSACTION_IN_APPLICATION_THREAD = false;

        public static readonly string DEFAULT_APPLICATION_START_POINT = "@+0 StartApplication";

        public const bool DEFAULT_ASYNC_TASK_TRACE = false;

        public const bool DEFAULT_COMPLUS_TRACE = false;
        public const bool DEFAULT_COMPLUS_INPLACE_CALL_TRACE = true;
        public const bool DEFAULT_ENABLE_COMPLUS_AS_EXTERNAL_CALL = false;
        public const bool DEFAULT_ENABLE_COMPLUS_CTOR_DISPOSE = false;
        public const bool DEFAULT_DISABLE_COMPLUS_RESOURCE_LEAK = true;
        public const bool DEFAULT_NETREMOTING_TRACE = false;

        public const bool DEFAULT_WEBREQUEST_TRACE = false;

        public const bool DEFAULT_ASPCOMPAT_TRACE = false;
        public const bool DEFAULT_XMLDOC_TRACE = false;

        public const bool DEFAULT_XMLDOC_TRACE_CONTENT = false;

        /// <summary>
        /// Zero-length StarPatternMatch array from Array.Empty, which becomes the starting value of
        /// xmldoc_trace_content_url_patterns for each instance.
        /// </summary>
        public static StarPatternMatch[] DEFAULT_XMLDOC_TRACE_CONTENT_URL_PATTERNS = Array.Empty<StarPatternMatch>();

        public const int DEFAULT_XMLDOC_TRACE_CONTENT_MAX_LENGTH = 512;

        public const bool DEFAULT_TRACE_SOCKET = true;

        public const bool DEFAULT_ENABLE_SOCKET_WRAPPER = true;

        public const bool DEFAULT_SMTP_SEND_TRACE = true;

        public const bool DEFAULT_WCF_TRACE = true;
        public const bool DEFAULT_ENABLE_GUID_IN_WCF = true;

        /// <summary>
        /// Created once at type initialization with StringComparer.OrdinalIgnoreCase, which
        /// compares strings by character code while ignoring case, and with Strings.STRING_EMPTY as
        /// the second constructor argument.
        /// </summary>
        public static ConfigStringDictionary DEFAULT_WCF_PARAMS = new(StringComparer.OrdinalIgnoreCase, Strings.STRING_EMPTY);

        public const int DEFAULT_LOADREQUEST_TRACE_THRESHOLD = 1000; // 1s
        public const int DEFAULT_LOGTRACE_THRESHOLD = 100; // 100ms

        // arguments default value.
        public const int DEFAULT_ARIES_SERVICE_PORT = 49578;
        /// <summary>
        /// These three defaults are 0, the same value an int field would hold with no initializer
        /// at all.
        /// </summary>
        public const int DEFAULT_SET_MIN_WORKER_THREADS = 0;
        public const int DEFAULT_SET_MIN_IOCP_THREADS = 0;
        public const int DEFAULT_SET_SERVICE_POINT_MANAGER = 0;

        /// <summary>
        /// A negative short default, while DEFAULT_INST_ID and DEFAULT_ALTERNATIVE_INST_ID start at
        /// 0; short covers -32768 to 32767.
        /// </summary>
        public const short DEFAULT_DOMAIN_ID = -1;

        public const short DEFAULT_INST_ID = 0;
        public const short DEFAULT_ALTERNATIVE_INST_ID = 0;

        public static readonly string DEFAULT_SERVER_ADDRESS = "127.0.0.1";
        public const int DEFAULT_SERVER_PORT = 5000;
        public const int DEFAULT_SERVER_ALIVE_CHECK_UDP_PORT = 0;

        public const short DEFAULT_INST_ID_POOL = 1;

        public const bool DEFAULT_DAILY_PROFILER_LOG = false;

        public static readonly string DEFAULT_LOG_ENCODING = Constant.LOG_ASCII_ENCODING;
        public const bool DEFAULT_LOG_ROTATION = true;
        public const short DEFAULT_LOG_MAX_AGE = 0;
        /// <summary>
        /// A static long that is neither const nor readonly, so it can be reassigned at runtime;
        /// log_max_size receives a copy of whatever value it holds when each instance is created,
        /// and later reassignment does not touch existing instances.
        /// </summary>
        public static long DEFAULT_LOG_MAX_SIZE = Bits.MB;

        /// <summary>
        /// The same Constant.logDir value also feeds the resource cache file path and the dump
        /// directory path; all three are captured once at type initialization.
        /// </summary>
        public static readonly string DEFAULT_LOG_DIR = Constant.logDir;

        public const bool DEFAULT_ENABLE = true;

        public const bool DEFAULT_ENABLE_JIT = true;

        public static readonly string DEFAULT_INST_NAME = Constant.EMPTY;
        public const bool DEFAULT_ADD_HOSTNAME_TO_APPLICATION_NAME = false;
        public const bool DEFAULT_TOPOLOGY_MODE = true;
        /// <summary>
        /// Header key read from WmonCons at type initialization and fixed afterwards.
        /// </summary>
        public static readonly string DEFAULT_TOPOLOGY_HTTP_HEADER_KEY = WmonCons.COOKIE_VALREBEX;

        public const bool DEFAULT_ENABLE_HTTP_ONLY_FOR_WMONID_COOKIE = false;
        public const bool DEFAULT_ENABLE_SECURE_FOR_WMONID_COOKIE = false;
        public const int DEFAULT_EXPIRE_DATE_FOR_WMONID_COOKIE = 365; // 1year

        public const bool DEFAULT_ENABLE_NETWORK_ENCRYPT = false;

        public const int DEFAULT_TCP_IO_TIMEOUT = 8 * 1000; // 8sec
        public const int DEFAULT_TCP_SEND_BUFFER_SIZE = 16 * 1024; // 16k
        public const int DEFAULT_SEND_THREAD_COUNT = 1;
        public const int DEFAULT_RESP_THREAD_COUNT = 1;
        public const bool DEFAULT_ENABLE_SHERPA_ORACLE = false;
        public const bool DEFAULT_ENABLE_SHERPA_MSSQL = false;
        public const bool DEFAULT_ENABLE_SHERPA_MSSQL_STORED_PROCEDURE = false;

        public const int DEFAULT_MIN_SQL_TIME_TO_COLLECT = 0; // 0 ms
        public const int DEFAULT_MIN_SQL_FETCH_TIME_TO_COLLECT = 0; // 0 ms
        public const int DEFAULT_MIN_SQL_TIME_TO_COLLECT_PARAMETER = 0; // 0 ms
        public const bool DEFAULT_COLLECT_DB_OPEN_CLOSE_MESSAGE = true;

        public const int DEFAULT_MAX_NUMBER_OF_METHOD = 30000;
        public const int DEFAULT_MAX_NUMBER_OF_TEXT = 20000;
        public const int DEFAULT_MAX_NUMBER_OF_SQL = 10000;
        public const int DEFAULT_MAX_NUMBER_OF_STACK = 30000;
        public const bool DEFAULT_ENABLE_CONNECTION_LEAK_TRACE = false;
        public const int DEFAULT_SQL_FETCH_WARNING_COUNT = 10000;
        public const int DEFAULT_STACKTRACE_BY_SQLTIME = 0; // 0ms
        public const bool DEFAULT_ENABLE_PARSE_SQL = true;
        public const bool DEFAULT_ENABLE_PARSE_SQL_TABLENAME = false;

        /// <summary>
        /// Unlike the empty defaults, this array has one element, ObjectType.PROFILE_ALL.
        /// url_additional_request_keys starts as a reference to this same array, so writing an
        /// element through either name changes what both see.
        /// </summary>
        public static string[] DEFAULT_URL_ADDITIONAL_REQUEST_KEYS = {
                ObjectType.PROFILE_ALL
        };

        public static readonly string DEFAULT_WMONID_COOKIE_DOMAIN = Constant.EMPTY;
        public const bool DEFAULT_USING_REMOTE_ADDRESS_FOR_WMONID = false;
        /// <summary>
        /// The header key, its delimiter and the index form one group of defaults:
        /// WmonCons.HTTP_X_FORWARDED_FOR, Constant.COMMA and 0, each fixed at type initialization.
        /// </summary>
        public static readonly string DEFAULT_REMOTE_ADDRESS_HEADER_KEY = WmonCons.HTTP_X_FORWARDED_FOR;
        public static readonly string DEFAULT_REMOTE_ADDRESS_HEADER_KEY_DELIMITER = Constant.COMMA;
        public const int DEFAULT_REMOTE_ADDRESS_HEADER_KEY_IDX = 0;

        public const bool DEFAULT_ENABLE_TRACE_HTTP_USER_AGENT = true;

        public static readonly string DEFAULT_GUID_HTTP_HEADER_KEY = WmonCons.HTTP_X_VALREBEX_GUID;
        public const bool DEFAULT_ENABLE_GUID_FROM_TXID = false;
        public const int DEFAULT_GUID_MAX_LENGTH = -1;

        public const bool DEFAULT_ENABLE_METHOD_EXCEPTION_EVENT = false;
        public const bool DEFAULT_ENABLE_SQL_EXCEPTION_EVENT = true;
        public const bool DEFAULT_ENABLE_EXTERNALCALL_EXCEPTION_EVENT = true;

        public const bool DEFAULT_ENABLE_SQL_TRACE = true;
        public const bool DEFAULT_ENABLE_MONGODB_TRACE = true;
        /// <summary>
        /// One NoLockSet&lt;string&gt; created at type initialization; ignore_sql_trace_service
        /// starts with the value held here.
        /// </summary>
        public static NoLockSet<string> DEFAULT_IGNORE_SQL_TRACE_SERVICE = new();
        public const bool DEFAULT_ENABLE_MULTI_TIER_TRACE = true;
        public const int DEFAULT_MONGODB_COLLECT_OBJECT_BASE_LENGTH = 50;
        public const int DEFAULT_MONGODB_COLLECT_OBJECT_BASE_ELAPSED_TIME = 50; // 50ms

        public static string[]
            DEFAULT_PROFILE_HTTP_HEADER = Array.Empty<string>();

        public const bool DEFAULT_PROFILE_HTTP_HEADER_ALL = false;
        public static string[]
            DEFAULT_PROFILE_HTTP_PARAMETER = Array.Empty<string>();

        /// <summary>
        /// Two-element array of WmonCons content types; http_post_request_tracking_list starts with
        /// this same array object, so element writes through either name are visible through both.
        /// </summary>
        public static string[] DEFAULT_HTTP_POST_REQUEST_TRACKING_LIST = { WmonCons.HTTP_CONTENT_TYPE_JSON, WmonCons.HTTP_CONTENT_TYPE_X_WWW_FORM_URLENCODED };

        public const int DEFAULT_PROFILE_HTTP_VALUE_LENGTH = 40;

        public static string[]
            DEFAULT_IGNORE_URL_POST_REQUEST_PARSING_PREFIX = Array.Empty<string>();

        public static string[] DEFAULT_IGNORE_URL_POSTFIX = Array.Empty<string>();
        /// <summary>
        /// One NoLockSet&lt;string&gt; created at type initialization and used as the starting
        /// value of the ignore_url instance field.
        /// </summary>
        public static NoLockSet<string> DEFAULT_IGNORE_URL = new();
        public static string[] DEFAULT_IGNORE_URL_PREFIX = Array.Empty<string>();
        public static string[] DEFAULT_IGNORE_COMPLUS_CALL_PATTERN = Array.Empty<string>();
        public static string[] DEFAULT_IGNORE_USER_AGENT_HEADER = Array.Empty<string>();
        public const bool DEFAULT_ENABLE_REJECT_LOG = true;
        public const bool DEFAULT_INCLUDE_QUERY_STRING_IN_REJECT_LOG = true;
        public const int DEFAULT_REQUEST_REJECT_TYPE = 0;
        public static readonly string DEFAULT_REQUEST_REJECT_MESSAGE = "Request rejected by Valrebex";
        public static readonly string DEFAULT_REQUEST_REJECT_REDIRECT_URL = Constant.EMPTY;
        public static string[] DEFAULT_IP_FILTER = Array.Empty<string>();
        /// <summary>
        /// Three entries, each 60; as a non-empty static int[] without readonly, both the reference
        /// and its elements can be changed by any code that reaches it.
        /// </summary>
        public static int[] DEFAULT_ACTIVE_INTERVAL = { 60, 60, 60 };
        public const int DEFAULT_DUMP_ACTIVE_SERVICE = 100;
        public const int DEFAULT_DUMP_ACTIVE_SERVICE_OVER_COUNT = 3;
        public const bool DEFAULT_ENABLE_VALREBEX_FRONT = false;
        public static readonly string DEFAULT_VALREBEX_FRONT_JS = Constant.EMPTY;
        public static readonly string DEFAULT_VALREBEX_FRONT_RESPONSE_URL = Constant.EMPTY;
        public const bool DEFAULT_ENABLE_VALREBEX_FRONT_HOSTING_URL = false;
        public static readonly string DEFAULT_VALREBEX_FRONT_HOSTING_URL = Constant.EMPTY;
        public const bool DEFAULT_VALREBEX_FRONT_ONLY = false;
        public static readonly string DEFAULT_VALREBEX_FRONT_ENCODING = Constant.HTTP_ENCODING;

        // default socket queue size
        public const int DEFAULT_SEND_RECV_QUEUE_MAX_SIZE = 10 * 1024;
        /// <summary>
        /// Path.Combine places "dump" under Constant.logDir using Path.DirectorySeparatorChar, so a
        /// log directory "logs" gives "logs\dump" on Windows and "logs/dump" on Linux.
        /// </summary>
        public static readonly string DEFAULT_SERVICE_DUMP_DIR = Path.Combine(Constant.logDir, "dump");

        public const int DEFAULT_SERVICE_DUMP_CALLSTACK_LIMIT = 50;
        public const bool DEFAULT_ENABLE_AUTO_STACK_TRACE = false;
        public const int DEFAULT_AUTO_STACK_TRACE_THRESHOLD = 8 * 1000; // 8000 ms
        public const int DEFAULT_AUTO_STACK_TRACE_INTERVAL = 1000;
        public const int DEFAULT_AUTO_STACK_TRACE_COLLECT_COUNT = 25;
        public const bool DEFAULT_CALLSTACK_SOURCEINFO = false;
        public const int DEFAULT_CALLSTACK_MAX_INSTANT_QUEUE = 2000;
        public const int DEFAULT_CALLSTACK_MAX_AUTO_QUEUE = 1000;
        public const int DEFAULT_CALLSTACK_TIMEOUT = 2000; // 2s

        public static readonly string DEFAULT_KUBERNETES_CLUSTER = Constant.EMPTY;
        public static readonly string DEFAULT_KUBERNETES_NAMESPACE = Constant.EMPTY;

        public static readonly string DEFAULT_REPLACE_URL_REGEX = Constant.EMPTY;

        public const int DEFAULT_PROFILE_MAX_SIZE = 1000;
        public const bool DEFAULT_PROFILE_METHOD_CPU = false;
        public const bool DEFAULT_PROFILE_DB_CPU = true;
        public const bool DEFAULT_PROFILE_EXTERNALCALL_CPU = true;
        public const bool DEFAULT_PROFILE_CPU = true;
        public const bool DEFAULT_PROFILE_COMPILER_GENERATED = false;
        public const bool DEFAULT_PROFILE_GETSET_PROPERTY = false;
        public const bool DEFAULT_PROFILE_DYNAMIC = true;
        /// <summary>
        /// Stored as a byte through an explicit cast of
        /// RejectRule.REPETITIVE_CALL_REJECT_TYPE_MISUSED; static and not readonly, so it can be
        /// reassigned at runtime.
        /// </summary>
        public static byte DEFAULT_REPETITIVE_CALL_REJECT_TYPE = (byte)RejectRule.REPETITIVE_CALL_REJECT_TYPE_MISUSED;
        public const bool DEFAULT_REPETITIVE_CALL_CHECK_ONLY_TRANSACTION_WITHOUT_WMONID = false;
        public const bool DEFAULT_ENABLE_REPETITIVE_CALL_OBSERVATION = false;
        public static string[] DEFAULT_REPETITIVE_CALL_ALLOWED_IP_ADDRESS = Array.Empty<string>();
        public static string[] DEFAULT_REPETITIVE_CALL_BLOCKED_IP_ADDRESS = Array.Empty<string>();
        public const int DEFAULT_REPETITIVE_CALL_LIMIT_COUNT = 30;
        public const bool DEFAULT_REPETITIVE_CALL_CHECK_ONLY_SAME_URL_CALL = false;
        public static readonly string DEFAULT_REPETITIVE_CALL_REJECT_REDIRECT_URL = Constant.EMPTY;
        public const int DEFAULT_REPETITIVE_CALL_CHECK_SECOND_TIME = 30;
        public static readonly string DEFAULT_REPETITIVE_CALL_REJECT_MESSAGE = "Repetitive call rejected by Valrebex";
        public const int DEFAULT_PROFILE_METHOD_PARAMETER_VALUE_LENGTH = 80;
        public const int DEFAULT_PROFILE_METHOD_RETURN_VALUE_LENGTH = 80;

        public static string[]
            DEFAULT_SERVICE_USER_PARAM = Array.Empty<string>();

        public static string[] DEFAULT_SERVICE_GUID_PARAM = Array.Empty<string>();

        public static string[]
            DEFAULT_SERVICE_USER_RETURN = Array.Empty<string>();

        public static string[] DEFAULT_SERVICE_GUID_RETURN = Array.Empty<string>();

        public static string[]
            DEFAULT_TRANSACTION_CLIENT_IP_PARAMETER = Array.Empty<string>();

        public static string[] DEFAULT_TRANSACTION_CLIENT_IP_RETURN = Array.Empty<string>();
        public const int DEFAULT_SQL_PROFILE_BIND_PARAM_LENGTH = 50;
        public const bool DEFAULT_SERVICE_APPEND_NAMING_USE_FIRST_EXECUTE = false;
        public const bool DEFAULT_PROFILE_EXTERNALCALL_NESTED = false;
        /// <summary>
        /// (char)0 is the NUL character '\0', the same value a char field holds without an
        /// initializer; all four NTYPE defaults share it and can each be reassigned.
        /// </summary>
        public static char DEFAULT_PROFILE_SERVICE_NTYPE = (char)0;
        public static char DEFAULT_PROFILE_EXTERNALCALL_NTYPE = (char)0;
        public static char DEFAULT_PROFILE_SERVICE_APPEND_NTYPE = (char)0;
        public static char DEFAULT_SERVICE_APPEND_NAMING_NTYPE = (char)0;
        /// <summary>
        /// The method, service, external-call and append-naming groups each have class, super,
        /// interface and pattern lists plus the matching ignore lists, and every one of them starts
        /// as the cached empty array.
        /// </summary>
        public static string[] DEFAULT_PROFILE_METHOD_CLASS = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_METHOD_SUPER = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_METHOD_INTERFACE = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_METHOD_PATTERN = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_METHOD_IGNORE_CLASS = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_METHOD_IGNORE_SUPER = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_METHOD_IGNORE_INTERFACE = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_METHOD_IGNORE_PATTERN = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_METHOD_ACCESS = Array.Empty<string>();

        public static string[] DEFAULT_PROFILE_METHOD_PARAM = Array.Empty<string>();

        public static string[]
            DEFAULT_PROFILE_METHOD_RETURN = Array.Empty<string>();

        public static string[] DEFAULT_PROFILE_SERVICE_CLASS = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_SERVICE_SUPER = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_SERVICE_INTERFACE = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_SERVICE_PATTERN = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_SERVICE_IGNORE_CLASS = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_SERVICE_IGNORE_SUPER = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_SERVICE_IGNORE_INTERFACE = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_SERVICE_IGNORE_PATTERN = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_SERVICE_ACCESS = Array.Empty<string>();

        public static string[] DEFAULT_PROFILE_SERVICE_NAME_PARAM = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_SERVICE_NAME_RETURN = Array.Empty<string>();

        public static string[] DEFAULT_PROFILE_EXTERNALCALL_NAME_PARAM = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_EXTERNALCALL_NAME_RETURN = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_EXTERNALCALL_CLASS = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_EXTERNALCALL_SUPER = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_EXTERNALCALL_INTERFACE = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_EXTERNALCALL_PATTERN = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_EXTERNALCALL_IGNORE_CLASS = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_EXTERNALCALL_IGNORE_SUPER = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_EXTERNALCALL_IGNORE_INTERFACE = Array.Empty<string>();
        public static string[] DEFAULT_PROFILE_EXTERNALCALL_IGNORE_PATTERN = Array.Empty<string>();

        public static string[] DEFAULT_SERVICE_APPEND_NAMING_PARAM = Array.Empty<string>();
        public static string[] DEFAULT_SERVICE_APPEND_NAMING_RETURN = Array.Empty<string>();
        public static string[] DEFAULT_SERVICE_APPEND_NAMING_PATTERN = Array.Empty<string>();
        public static string[] DEFAULT_SERVICE_APPEND_NAMING_CLASS = Array.Empty<string>();
        public static string[] DEFAULT_SERVICE_APPEND_NAMING_SUPER = Array.Empty<string>();
        public static string[] DEFAULT_SERVICE_APPEND_NAMING_INTERFACE = Array.Empty<string>();
        public static string[] DEFAULT_SERVICE_APPEND_NAMING_IGNORE_CLASS = Array.Empty<string>();
        public static string[] DEFAULT_SERVICE_APPEND_NAMING_IGNORE_SUPER = Array.Empty<string>();
        public static string[] DEFAULT_SERVICE_APPEND_NAMING_IGNORE_INTERFACE = Array.Empty<string>();
        public static string[] DEFAULT_SERVICE_APPEND_NAMING_IGNORE_PATTERN = Array.Empty<string>();

        public static readonly string DEFAULT_SERVICE_NAMING_BY_HTTP_HEADER = Constant.EMPTY;

        public static string[] DEFAULT_APPEND_SERVICE_NAMING_BY_HTTP_HEADER = Array.Empty<string>();

        #region get config command line argument value

        /// <summary>
        /// Instance initializers run in declaration order before any constructor body. Static
        /// members are already initialized by then, so every DEFAULT_ read here is filled in.
        /// appList_webApp, appList_exclude_webApp and auto_assigned_id are public, while fields
        /// written without an access modifier are private.
        /// </summary>
        public string[] appList_webApp = DEFAULT_APPLIST_WEBAPP;
        public string[] appList_exclude_webApp = DEFAULT_APPLIST_EXCLUDE_WEBAPP;
        string custom_id_ruleset = DEFAULT_CUSTOM_ID_RULESET;

        /// <summary>
        /// The string[] driver fields from here through InterSystemsCache all begin as the one
        /// cached zero-length array.
        /// </summary>
        string[]
            PostgreSQL = DEFAULT_POSTGRESQL;

        string[] ODPNET = DEFAULT_ODPNET;
        string[] ODPNETManaged = DEFAULT_ODPNETMANAGED;
        string[]
            MicrosoftDataSqlClient = DEFAULT_MICROSOFTDATASQLCLIENT;

        string[] SqlXml = DEFAULT_SQLXML;
        string[] DB2 = DEFAULT_DB2;
        string[] SqlServerCe = DEFAULT_SQLSERVERCE;
        string[] skipMethod = DEFAULT_SKIPMETHOD;
        string[] excludeWellknownModule = DEFAULT_EXCLUDEWELLKNOWNMODULE;
        string[] SAPNCO = DEFAULT_SAPNCO;
        bool enable_sapnco = DEFAULT_ENABLE_SAPNCO;
        string[] SybaseAseClient = DEFAULT_SYBASEASECLIENT;
        string[] InterSystemsCache = DEFAULT_INTERSYSTEMSCACHE;

        bool enable_oracle_managed_perf_counter = DEFAULT_ENABLE_ORACLE_MANAGED_PERF_COUNTER;
        string[] resource_modification_check_directory = DEFAULT_RESOURCE_MODIFICATION_CHECK_DIRECTORY;
        string[] resource_modification_check_exclude_directory = DEFAULT_RESOURCE_MODIFICATION_CHECK_EXCLUDE_DIRECTORY;
        string[] not_stored_modification_check_directory = DEFAULT_NOT_STORED_MODIFICATION_CHECK_DIRECTORY;
        bool enable_resource_modification_directory_by_hotdeploy = DEFAULT_ENABLE_RESOURCE_MODIFICATION_DIRECTORY_BY_HOTDEPLOY;
        /// <summary>
        /// Starts with the version string captured once in DEFAULT_FAKE_VERSION, not a fresh call
        /// per instance.
        /// </summary>
        string fake_version = DEFAULT_FAKE_VERSION;
        string stop_on_jit = DEFAULT_STOP_ON_JIT;
        int stop_seconds = DEFAULT_STOP_SECONDS;
        string stop_dump_action = DEFAULT_STOP_DUMP_ACTION;
        string stop_on_exception = DEFAULT_STOP_ON_EXCEPTION;
        /// <summary>
        /// Public, so outside code may replace this array; its starting value is the shared empty
        /// DEFAULT_AUTO_ASSIGNED_ID array.
        /// </summary>
        public string[] auto_assigned_id = DEFAULT_AUTO_ASSIGNED_ID;
        bool enable_with_debugger = DEFAULT_ENABLE_WITH_DEBUGGER;
        bool debug = DEFAULT_DEBUG;
        string[] dump_packet_expected = DEFAULT_DUMP_PACKET_EXPECTED;
        bool enable_dotnet_core_event_trace = DEFAULT_ENABLE_DOTNET_CORE_EVENT_TRACE;
        string debugCommand = DEFAULT_DEBUGCOMMAND;
        bool ignore_loaded_type_filter = DEFAULT_IGNORE_LOADED_TYPE_FILTER;
        bool enable_selfmon = DEFAULT_ENABLE_SELFMON;
        bool enable_log_change_option = DEFAULT_ENABLE_LOG_CHANGE_OPTION;

        bool recorder_SystemCpuDebug = DEFAULT_RECORDER_SYSTEMCPUDEBUG;
        bool recorder_SystemCoreCpuDebug = DEFAULT_RECORDER_SYSTEMCORECPUDEBUG;
        bool recorder_HeapUsageDebug = DEFAULT_RECORDER_HEAPUSAGEDEBUG;
        bool recorder_SysMemDebug = DEFAULT_RECORDER_SYSMEMDEBUG;
        string startup_url = DEFAULT_STARTUP_URL;
        int adapter_revision = DEFAULT_ADAPTER_REVISION;
        string adapter_http_service = DEFAULT_ADAPTER_HTTP_SERVICE;
        string adapter_service = DEFAULT_ADAPTER_SERVICE;
        bool debug_adapter_load = DEFAULT_DEBUG_ADAPTER_LOAD;

        bool enable_default_handler = DEFAULT_ENABLE_DEFAULT_HANDLER;
        bool dump_diagnostics_trace_output = DEFAULT_DUMP_DIAGNOSTICS_TRACE_OUTPUT;
        bool ignore_abort_exception = DEFAULT_IGNORE_ABORT_EXCEPTION;
        bool send_transaction_in_application_thread = DEFAULT_SEND_TRANSACTION_IN_APPLICATION_THREAD;
        string application_start_point = DEFAULT_APPLICATION_START_POINT;
        bool async_task_trace = DEFAULT_ASYNC_TASK_TRACE;
        bool complus_trace = DEFAULT_COMPLUS_TRACE;
        bool enable_complus_as_external_call = DEFAULT_ENABLE_COMPLUS_AS_EXTERNAL_CALL;
        bool enable_complus_ctor_dispose = DEFAULT_ENABLE_COMPLUS_CTOR_DISPOSE;
        bool netremoting_trace = DEFAULT_NETREMOTING_TRACE;
        bool webrequest_trace = DEFAULT_WEBREQUEST_TRACE;
        bool aspcompat_trace = DEFAULT_ASPCOMPAT_TRACE;
        bool xmldoc_trace = DEFAULT_XMLDOC_TRACE;
        bool xmldoc_trace_content = DEFAULT_XMLDOC_TRACE_CONTENT;
        StarPatternMatch[]
            xmldoc_trace_content_url_patterns
                = DEFAULT_XMLDOC_TRACE_CONTENT_URL_PATTERNS;

        // arguments
        int set_min_worker_threads = DEFAULT_SET_MIN_WORKER_THREADS;
        int set_min_iocp_threads = DEFAULT_SET_MIN_IOCP_THREADS;
        int set_service_point_manager = DEFAULT_SET_SERVICE_POINT_MANAGER;

        /// <summary>
        /// A short holds -32768 to 32767. A literal int in range converts implicitly, but an int
        /// variable needs an explicit (short) cast. In an unchecked context that cast wraps
        /// out-of-range values, so 40000 becomes -25536.
        /// </summary>
        short inst_id = DEFAULT_INST_ID;
        short alternative_inst_id = DEFAULT_ALTERNATIVE_INST_ID;

        int server_alive_check_udp_port = DEFAULT_SERVER_ALIVE_CHECK_UDP_PORT;

        bool daily_profiler_log = DEFAULT_DAILY_PROFILER_LOG;
        short log_max_age = DEFAULT_LOG_MAX_AGE;
        long log_max_size = DEFAULT_LOG_MAX_SIZE;
        string log_dir = DEFAULT_LOG_DIR;
        string inst_name = DEFAULT_INST_NAME;
        bool add_hostname_to_application_name = DEFAULT_ADD_HOSTNAME_TO_APPLICATION_NAME;
        /// <summary>
        /// Derived per instance rather than from a DEFAULT_ constant. Each ConfValue reads
        /// Config.ServerProtocol when constructed and stores true only if it differs from
        /// Constant.DEFAULT_PROTOCOL. The bool is a copy, so a later protocol change does not
        /// update it.
        /// </summary>
        bool enable_http_only_for_wmonid_cookie = Config.ServerProtocol != Constant.DEFAULT_PROTOCOL;
        bool enable_secure_for_wmonid_cookie = DEFAULT_ENABLE_SECURE_FOR_WMONID_COOKIE;
        bool enable_network_encrypt = DEFAULT_ENABLE_NETWORK_ENCRYPT;
        bool enable_sherpa_oracle = DEFAULT_ENABLE_SHERPA_ORACLE;
        bool enable_sherpa_mssql = DEFAULT_ENABLE_SHERPA_MSSQL;
        bool enable_sherpa_mssql_stored_procedure = DEFAULT_ENABLE_SHERPA_MSSQL_STORED_PROCEDURE;

        int min_sql_time_to_collect = DEFAULT_MIN_SQL_TIME_TO_COLLECT;
        int min_sql_fetch_time_to_collect = DEFAULT_MIN_SQL_FETCH_TIME_TO_COLLECT;
        int min_sql_time_to_collect_parameter = DEFAULT_MIN_SQL_TIME_TO_COLLECT_PARAMETER;
        bool enable_connection_leak_trace = DEFAULT_ENABLE_CONNECTION_LEAK_TRACE;
        int stacktrace_by_sqltime = DEFAULT_STACKTRACE_BY_SQLTIME;
        bool enable_parse_sql_tablename = DEFAULT_ENABLE_PARSE_SQL_TABLENAME;
        /// <summary>
        /// Holds the same one-element array as DEFAULT_URL_ADDITIONAL_REQUEST_KEYS; assigning a new
        /// array to this field changes one instance, whereas writing an element changes the default
        /// and every instance still sharing it.
        /// </summary>
        string[] url_additional_request_keys = DEFAULT_URL_ADDITIONAL_REQUEST_KEYS;
        string wmonid_cookie_domain = DEFAULT_WMONID_COOKIE_DOMAIN;
        bool using_remote_address_for_wmonid = DEFAULT_USING_REMOTE_ADDRESS_FOR_WMONID;
        string remote_address_header_key = DEFAULT_REMOTE_ADDRESS_HEADER_KEY;
        string remote_address_header_key_delimiter = DEFAULT_REMOTE_ADDRESS_HEADER_KEY_DELIMITER;
        int remote_address_header_key_idx = DEFAULT_REMOTE_ADDRESS_HEADER_KEY_IDX;
        bool enable_guid_from_txid = DEFAULT_ENABLE_GUID_FROM_TXID;
        bool enable_method_exception_event = DEFAULT_ENABLE_METHOD_EXCEPTION_EVENT;
        /// <summary>
        /// Starts with the value held by DEFAULT_IGNORE_SQL_TRACE_SERVICE at the moment the
        /// instance is constructed.
        /// </summary>
        NoLockSet<string> ignore_sql_trace_service = DEFAULT_IGNORE_SQL_TRACE_SERVICE;
        string[] profile_http_header = DEFAULT_PROFILE_HTTP_HEADER;
        bool profile_http_header_all = DEFAULT_PROFILE_HTTP_HEADER_ALL;
        string[] profile_http_parameter = DEFAULT_PROFILE_HTTP_PARAMETER;
        string[] http_post_request_tracking_list = DEFAULT_HTTP_POST_REQUEST_TRACKING_LIST;
        string[] ignore_url_post_request_parsing_prefix = DEFAULT_IGNORE_URL_POST_REQUEST_PARSING_PREFIX;
        string[] ignore_url_postfix = DEFAULT_IGNORE_URL_POSTFIX;
        NoLockSet<string> ignore_url = DEFAULT_IGNORE_URL;
        string[] ignore_url_prefix = DEFAULT_IGNORE_URL_PREFIX;
        string[] ignore_complus_call_pattern = DEFAULT_IGNORE_COMPLUS_CALL_PATTERN;
        string[] ignore_user_agent_header = DEFAULT_IGNORE_USER_AGENT_HEADER;
        int request_reject_type = DEFAULT_REQUEST_REJECT_TYPE;
        string[] ip_filter = DEFAULT_IP_FILTER;

        bool enable_valrebex_front = DEFAULT_ENABLE_VALREBEX_FRONT;
        string valrebex_front_js = DEFAULT_VALREBEX_FRONT_JS;
        string valrebex_front_response_url = DEFAULT_VALREBEX_FRONT_RESPONSE_URL;
        bool enable_valrebex_front_hosting_url = DEFAULT_ENABLE_VALREBEX_FRONT_HOSTING_URL;
        string valrebex_front_hosting_url = DEFAULT_VALREBEX_FRONT_HOSTING_URL;
        bool valrebex_front_only = DEFAULT_VALREBEX_FRONT_ONLY;

        bool enable_auto_stack_trace = DEFAULT_ENABLE_AUTO_STACK_TRACE;
        bool callstack_sourceinfo = DEFAULT_CALLSTACK_SOURCEINFO;
        string kubernetes_cluster = DEFAULT_KUBERNETES_CLUSTER;
        string kubernetes_namespace = DEFAULT_KUBERNETES_NAMESPACE;
        string replace_url_regex = DEFAULT_REPLACE_URL_REGEX;
        bool profile_method_cpu = DEFAULT_PROFILE_METHOD_CPU;
        bool profile_compiler_generated = DEFAULT_PROFILE_COMPILER_GENERATED;
        bool profile_getset_property = DEFAULT_PROFILE_GETSET_PROPERTY;
        bool repetitive_call_check_only_transaction_without_wmonid = DEFAULT_REPETITIVE_CALL_CHECK_ONLY_TRANSACTION_WITHOUT_WMONID;
        bool enable_repetitive_call_observation = DEFAULT_ENABLE_REPETITIVE_CALL_OBSERVATION;
        string[] repetitive_call_allowed_ip_address = DEFAULT_REPETITIVE_CALL_ALLOWED_IP_ADDRESS;
        string[] repetitive_call_blocked_ip_address = DEFAULT_REPETITIVE_CALL_BLOCKED_IP_ADDRESS;
        bool repetitive_call_check_only_same_url_call = DEFAULT_REPETITIVE_CALL_CHECK_ONLY_SAME_URL_CALL;
        string repetitive_call_reject_redirect_url = DEFAULT_REPETITIVE_CALL_REJECT_REDIRECT_URL;
        string repetitive_call_reject_message = DEFAULT_REPETITIVE_CALL_REJECT_MESSAGE;
        bool service_append_naming_use_first_execute = DEFAULT_SERVICE_APPEND_NAMING_USE_FIRST_EXECUTE;
        bool profile_externalcall_nested = DEFAULT_PROFILE_EXTERNALCALL_NESTED;
        /// <summary>
        /// The six parameter and return name fields, for user, GUID and client IP, each begin as
        /// the shared empty array from their DEFAULT_ member.
        /// </summary>
        string[] service_user_param = DEFAULT_SERVICE_USER_PARAM;
        string[] service_guid_param = DEFAULT_SERVICE_GUID_PARAM;
        string[] service_user_return = DEFAULT_SERVICE_USER_RETURN;
        string[] service_guid_return = DEFAULT_SERVICE_GUID_RETURN;
        string[] transaction_client_ip_parameter = DEFAULT_TRANSACTION_CLIENT_IP_PARAMETER;
        string[] transaction_client_ip_return = DEFAULT_TRANSACTION_CLIENT_IP_RETURN;
        /// <summary>
        /// The profile_* and service_append_naming_* list fields mirror their DEFAULT_ members
        /// one-to-one, and all of them begin as the same cached zero-length array.
        /// </summary>
        string[] profile_method_class = DEFAULT_PROFILE_METHOD_CLASS;
        string[] profile_method_super = DEFAULT_PROFILE_METHOD_SUPER;
        string[] profile_method_interface = DEFAULT_PROFILE_METHOD_INTERFACE;
        string[] profile_method_pattern = DEFAULT_PROFILE_METHOD_PATTERN;
        string[] profile_method_ignore_class = DEFAULT_PROFILE_METHOD_IGNORE_CLASS;
        string[] profile_method_ignore_super = DEFAULT_PROFILE_METHOD_IGNORE_SUPER;
        string[] profile_method_ignore_interface = DEFAULT_PROFILE_METHOD_IGNORE_INTERFACE;
        string[] profile_method_ignore_pattern = DEFAULT_PROFILE_METHOD_IGNORE_PATTERN;
        string[] profile_method_access = DEFAULT_PROFILE_METHOD_ACCESS;
        string[] profile_method_param = DEFAULT_PROFILE_METHOD_PARAM;
        string[] profile_method_return = DEFAULT_PROFILE_METHOD_RETURN;
        string[] profile_service_class = DEFAULT_PROFILE_SERVICE_CLASS;
        string[] profile_service_super = DEFAULT_PROFILE_SERVICE_SUPER;
        string[] profile_service_interface = DEFAULT_PROFILE_SERVICE_INTERFACE;
        string[] profile_service_pattern = DEFAULT_PROFILE_SERVICE_PATTERN;
        string[] profile_service_ignore_class = DEFAULT_PROFILE_SERVICE_IGNORE_CLASS;
        string[] profile_service_ignore_super = DEFAULT_PROFILE_SERVICE_IGNORE_SUPER;
        string[] profile_service_ignore_interface = DEFAULT_PROFILE_SERVICE_IGNORE_INTERFACE;
        string[] profile_service_ignore_pattern = DEFAULT_PROFILE_SERVICE_IGNORE_PATTERN;
        string[] profile_service_access = DEFAULT_PROFILE_SERVICE_ACCESS;
        string[] profile_service_name_param = DEFAULT_PROFILE_SERVICE_NAME_PARAM;
        string[] profile_service_name_return = DEFAULT_PROFILE_SERVICE_NAME_RETURN;
        string[] profile_externalcall_name_param = DEFAULT_PROFILE_EXTERNALCALL_NAME_PARAM;
        string[] profile_externalcall_name_return = DEFAULT_PROFILE_EXTERNALCALL_NAME_RETURN;
        string[] profile_externalcall_class = DEFAULT_PROFILE_EXTERNALCALL_CLASS;
        string[] profile_externalcall_super = DEFAULT_PROFILE_EXTERNALCALL_SUPER;
        string[] profile_externalcall_interface = DEFAULT_PROFILE_EXTERNALCALL_INTERFACE;
        string[] profile_externalcall_pattern = DEFAULT_PROFILE_EXTERNALCALL_PATTERN;
        string[] profile_externalcall_ignore_class = DEFAULT_PROFILE_EXTERNALCALL_IGNORE_CLASS;
        string[] profile_externalcall_ignore_super = DEFAULT_PROFILE_EXTERNALCALL_IGNORE_SUPER;
        string[] profile_externalcall_ignore_interface = DEFAULT_PROFILE_EXTERNALCALL_IGNORE_INTERFACE;
        string[] profile_externalcall_ignore_pattern = DEFAULT_PROFILE_EXTERNALCALL_IGNORE_PATTERN;
        string[] service_append_naming_param = DEFAULT_SERVICE_APPEND_NAMING_PARAM;
        string[] service_append_naming_return = DEFAULT_SERVICE_APPEND_NAMING_RETURN;
        string[] service_append_naming_pattern = DEFAULT_SERVICE_APPEND_NAMING_PATTERN;
        string[] service_append_naming_class = DEFAULT_SERVICE_APPEND_NAMING_CLASS;
        string[] service_append_naming_super = DEFAULT_SERVICE_APPEND_NAMING_SUPER;
        string[] service_append_naming_interface = DEFAULT_SERVICE_APPEND_NAMING_INTERFACE;
        string[] service_append_naming_ignore_class = DEFAULT_SERVICE_APPEND_NAMING_IGNORE_CLASS;
        string[] service_append_naming_ignore_super = DEFAULT_SERVICE_APPEND_NAMING_IGNORE_SUPER;
        string[] service_append_naming_ignore_interface = DEFAULT_SERVICE_APPEND_NAMING_IGNORE_INTERFACE;
        string[] service_append_naming_ignore_pattern = DEFAULT_SERVICE_APPEND_NAMING_IGNORE_PATTERN;
        string service_naming_by_http_header = DEFAULT_SERVICE_NAMING_BY_HTTP_HEADER;
        string[] append_service_naming_by_http_header = DEFAULT_APPEND_SERVICE_NAMING_BY_HTTP_HEADER;
        #endregion

        /// <summary>
        /// Per-instance flag that is false for every newly created ConfValue; being non-static,
        /// each instance keeps its own value.
        /// </summary>
        bool _isDirty = false;

        /// <summary>
        /// Static and nullable, so one value is shared across all instances and stays null until
        /// assigned; both this and _totalDefaultOptions need a null check before use.
        /// </summary>
        static TMAP? _advancedDefaultOptions;
        static TMAP? _totalDefaultOptions;

        /// <summary>
        /// Readonly with no initializer, so it holds the default ConfFileType value until a
        /// constructor assigns it, and it cannot change once construction completes.
        /// </summary>
        readonly ConfFileType _confKind;

        /// <summary>
        /// A format string with one placeholder: string.Format(HEADER, "main") yields "#
        /// [main.start]" and FOOTER yields "# [main.end]", so a marker pair differs only in its
        /// suffix.
        /// </summary>
        private const string HEADER = "# [{0}.start]";
        /// <summary>
        /// The square brackets need no escaping for string.Format; only a literal curly brace other
        /// than the {0} placeholder would have to be doubled.
        /// </summary>
        private const string FOOTER = "# [{0}.end]";
    }
}
