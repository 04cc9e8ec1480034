using System;
using System.Reflection;

namespace aries.control
{
    /// <summary>
    /// Shared literals the configuration defaults start from.
    /// </summary>
    public static class Constant
    {
        public const string EMPTY = "";
        public const string COMMA = ",";

        /// <summary>
        /// Name of the log folder under the install directory, the same "logs" folder AppConfig
        /// builds its log directory from. It is a relative name, so reading it needs no other
        /// type to be initialised first.
        /// </summary>
        public static readonly string logDir = "logs";

        /// <summary>
        /// No custom id rule set. The service acts only on a named rule set, so empty means none.
        /// </summary>
        public const string APPLIST_KIND_NONE = "";

        /// <summary>
        /// No adapter file. The adapter loader skips an empty name and keeps the built-in HTTP and
        /// non-HTTP service adapters.
        /// </summary>
        public const string ADAPTER_HTTP_SERVICE = "";
        public const string ADAPTER_TCP_SERVICE = "";

        /// <summary>
        /// Encoding name for the agent log file. UTF-8 keeps plain ASCII text byte for byte.
        /// </summary>
        public const string LOG_ASCII_ENCODING = "utf-8";

        /// <summary>
        /// Encoding name for captured HTTP responses; the front-end code uses UTF-8 unless the
        /// configured name differs from this default.
        /// </summary>
        public const string HTTP_ENCODING = "utf-8";

        /// <summary>
        /// The protocol id this agent sends in its session handshake.
        /// </summary>
        public const string DEFAULT_PROTOCOL = aries.runtime.NetworkCommand.FaceId;
    }

    /// <summary>
    /// Cookie, header and content-type names used by the HTTP defaults.
    /// </summary>
    public static class WmonCons
    {
        /// <summary>
        /// The default topology header key, the same text as
        /// AgentBaseConfigValueDef.topology_http_header_key.
        /// </summary>
        public const string COOKIE_VALREBEX = aries.core.AgentBaseConfigValueDef.topology_http_header_key;
        public const string HTTP_X_FORWARDED_FOR = "X-Forwarded-For";
        public const string HTTP_X_VALREBEX_GUID = "_J_GUID_";
        public const string HTTP_CONTENT_TYPE_JSON = "application/json";
        public const string HTTP_CONTENT_TYPE_X_WWW_FORM_URLENCODED = "application/x-www-form-urlencoded";
    }

    public static class Strings
    {
        public const string STRING_EMPTY = "";
    }

    public static class Bits
    {
        /// <summary>
        /// One mebibyte, 1024 * 1024 = 1048576 bytes.
        /// </summary>
        public const long MB = 1024L * 1024L;
    }

    public static class ObjectType
    {
        /// <summary>
        /// Like the key holders in this folder, the value is the member name itself.
        /// </summary>
        public const string PROFILE_ALL = "PROFILE_ALL";
    }

    /// <summary>
    /// Values of repetitive_call_reject_type.
    /// </summary>
    public enum RejectRule : byte
    {
        /// <summary>
        /// 1: the rejected call gets repetitive_call_reject_message written as the response.
        /// </summary>
        REPETITIVE_CALL_REJECT_TYPE_MISUSED = 1
    }

    /// <summary>
    /// Connection facts the configuration defaults depend on.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Protocol id of the server the agent talks to. It starts as Constant.DEFAULT_PROTOCOL.
        /// </summary>
        public static string ServerProtocol { get; set; } = Constant.DEFAULT_PROTOCOL;
    }

    public static class VersionInfo
    {
        private static string _programVersion;

        /// <summary>
        /// The file version of this agent assembly, read once and cached. Without a file version
        /// attribute it gives "0.0.0.0", the same fallback as NetManager.VersionText.
        /// </summary>
        public static string getProgramVersion()
        {
            if (string.IsNullOrEmpty(_programVersion))
            {
                string version = null;
                try
                {
                    var attribute = Attribute.GetCustomAttribute(typeof(VersionInfo).Assembly, typeof(AssemblyFileVersionAttribute)) as AssemblyFileVersionAttribute;
                    version = attribute?.Version;
                }
                catch (Exception)
                {
                }
                _programVersion = string.IsNullOrEmpty(version) ? "0.0.0.0" : version;
            }
            return _programVersion;
        }
    }
}
