/*
 * Defines the string keys for the fields of one active service, and each value is spelled exactly
 * like its member name. These are C# const fields, so their text is copied into every assembly
 * that references them at compile time. A changed value reaches a caller only after that caller is
 * rebuilt.
 */
namespace aries.core
{
    public class ActiveServiceFields    //do not modify!
    {
        public const string serviceName = "serviceName";
        public const string elapsed = "elapsed";
        public const string browser = "browser";
        public const string ipaddr = "ipaddr";
        public const string httpMethod = "httpMethod";
        public const string httpQuery = "httpQuery";
        /// <summary>
        /// login has the same text as ParameterFields.login, so the two constants compare equal as
        /// strings.
        /// </summary>
        public const string login = "login";
        public const string sqlHash = "sqlHash";
        public const string sqlParam1 = "sqlParam1";
        public const string sqlParam2 = "sqlParam2";
        public const string sqlCurTime = "sqlCurTime";
        public const string externalCallType = "externalCallType";
        public const string externalCallHash = "externalCallHash";
        public const string externalCallCurTime = "externalCallCurTime";
        /// <summary>
        /// guid also appears with the same text in ParameterFields.
        /// </summary>
        public const string guid = "guid";
        public const string txid = "txid";
        public const string sqlCount = "sqlCount";
        public const string sqlTime = "sqlTime";
        public const string externalCallCount = "externalCallCount";
        public const string externalCallTime = "externalCallTime";
        public const string fetchCount = "fetchCount";
        public const string dbc = "dbc";
        public const string errorCode = "errorCode";
        public const string stack = "stack";
        public const string cpuTime = "cpuTime";
        public const string threadSuspended = "threadSuspended";
        public const string captureTime = "captureTime";
        public const string agentStartTime = "agentStartTime";
        public const string async = "async";
    }
}
