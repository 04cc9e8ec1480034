/*
 * String keys for the properties a session reports about a monitored server and its process. Each
 * is spelled like its member name, except domain_id.
 */
namespace aries.core
{
    public class SessionFields    //do not modify!
    {
        //
        // properties of the server
        //
        public const string domain_id = "sid";
        /// <summary>
        /// domain_id above holds the text "sid", so code must use the constant, not the literal
        /// "domain_id". inst_id matches its name and equals ParameterFields.inst_id.
        /// </summary>
        public const string inst_id = "inst_id";
        public const string language_type = "language_type";
        public const string addr = "addr";
        public const string status = "status";
        public const string name = "name";
        public const string desc = "desc";

        //
        // properties of a process
        //
        public const string hostName = "hostName";
        public const string inst_name = "inst_name";
        public const string arch = "arch";
        public const string os = "os";
        public const string proc = "proc";
        public const string pid = "pid";
        public const string agentProcessKey = "agentProcessKey";
        public const string agentLocalIpAddress = "agentLocalIpAddress";
        public const string monitor = "monitor";

        public const string confFilePath = "confFilePath";

        public const string version = "version";
        public const string defaultConfigMap = "defaultConfigMap";

        public const string appPath = "appPath";
        public const string networkSecurityKey = "networkSecurityKey";

        /// <summary>
        /// The five keys starting with k8s are independent strings with no shared parent key.
        /// </summary>
        public const string k8sCluster = "k8sCluster";
        public const string k8sNameSpace = "k8sNameSpace";
        public const string k8sContainerId = "k8sContainerId";
        public const string k8sPodUid = "k8sPodUid";
        public const string k8sContainerName = "k8sContainerName";
    }
}
