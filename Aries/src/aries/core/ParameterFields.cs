/*
 * Lists the string keys for request parameters, one const per key, each holding text equal to its
 * member name. Several keys repeat text from other key classes, such as login in
 * ActiveServiceFields and start in TablePropertyFields, so constants from either class compare
 * equal. Because the values are const, their text is compiled into each referencing assembly.
 */
namespace aries.core
{
    public class ParameterFields    //do not modify!
    {
        /** session | date | domain_id | inst_id | thread | */
        /** session */
        public const string id = "id";
        /** session */
        public const string session = "session";
        /** date */
        public const string time = "time";
        /** domain_id */
        public const string domain_id = "domain_id";
        /** inst_id */
        public const string inst_id = "inst_id";
        /** date */
        public const string data = "data";
        /** date */
        public const string fileName = "fileName";
        /** thread */
        public const string thread = "thread";


        /** thread | date | domain_id | inst_id | txid | */
        /** txid */
        public const string txid = "txid";


        /** date | agent_id | session */
        /** session */
        public const string priority = "priority";


        /** authenticate */
        public const string usr = "usr";
        /** authenticate */
        public const string pwd = "pwd";


        /** date | domain_id | inst_id | stack */
        /** stack */
        public const string hash = "hash";


        /** date | domain_id | inst_id | sql */
        /** sql */
        public const string table = "table";
        /** sql */
        public const string crud = "crud";


        /** date | domain_id | inst_id | header_referer */
        /** header_referer */
        public const string url = "url";


        /** date | domain_id | inst_id | params */
        /** parmas */
        public const string service = "service";


        /** domain_id | inst_id | mxid */
        public const string function = "function";

        /** date  */
        public const string mxid = "mxid";

        /** date  */
        public const string skey = "skey";

        /** date  */
        public const string year = "year";

        /** date  */
        public const string month = "month";

        /** date  */
        public const string shour = "shour";

        /** date  */
        public const string ehour = "ehour";

        /// <summary>
        /// stime, etime, sdate and edate are separate keys from startTime, endTime, startTimeInDay
        /// and endTimeInDay below. Each text matches only its own constant.
        /// </summary>
        public const string stime = "stime";
        public const string etime = "etime";
        public const string sdate = "sdate";
        public const string edate = "edate";

        /** date */
        public const string otype = "otype";
        /** date */
        public const string oid = "oid";
        /** date */
        public const string oids = "oids";
        /** date */
        public const string date = "date";
        /// <summary>
        /// agent has the same text as AgentFields.agent, while expired differs from
        /// AgentFields.statExpired.
        /// </summary>
        public const string mode = "mode";
        public const string agent = "agent";
        public const string expired = "expired";

        /// <summary>
        /// shortName and longName share their text with the AgentFields constants of the same name,
        /// so they compare equal.
        /// </summary>
        public const string startTime = "startTime";
        public const string endTime = "endTime";
        public const string shortName = "shortName";
        public const string longName = "longName";

        /// <summary>
        /// keys and key are distinct strings, as are oids and oid above and rowFunctions and
        /// rowFunction below. A lookup by the singular form does not match the plural.
        /// </summary>
        public const string keys = "keys";
        public const string start = "start";
        public const string key = "key";
        /// <summary>
        /// These two keys hold the same text as the constants of the same name in
        /// TablePropertyFields.
        /// </summary>
        public const string collection_minimum_trace_count = "collection_minimum_trace_count";
        public const string collection_auto_stack_trace_count = "collection_auto_stack_trace_count";
        public const string clear = "clear";

        /// <summary>
        /// clazz has the same text as ClassFields.clazz and FileFields.clazz.
        /// </summary>
        public const string clazz = "clazz";
        public const string order = "order";
        public const string loop = "loop";
        public const string index = "index";

        public const string minResponseTime = "minResponseTime";
        public const string login = "login";

        /// <summary>
        /// guid has the same text as ActiveServiceFields.guid.
        /// </summary>
        public const string limit = "limit";
        public const string guid = "guid";

        /// <summary>
        /// instance and instanceOids below are distinct keys, as are index and the idx key in
        /// LoadedClassesFields.
        /// </summary>
        public const string instance = "instance";

        /// <summary>
        /// The three bad_response keys differ only by suffix and are matched separately.
        /// </summary>
        public const string bad_response_service = "bad_response_service";
        public const string bad_response_sql = "bad_response_sql";
        public const string bad_response_txcall = "bad_response_txcall";
        /// <summary>
        /// The text is singular, so a key spelled with Minutes would not match.
        /// </summary>
        public const string intervalInMinute = "intervalInMinute";

        public const string startRow = "startRow";
        public const string rowLimit = "rowLimit";

        public const string queryList = "queryList";

        public const string rowFunctions = "rowFunctions";

        public const string rowFunction = "rowFunction";

        public const string countLimit = "countLimit";

        public const string startTimeInDay = "startTimeInDay";
        public const string endTimeInDay = "endTimeInDay";

        public const string columnList = "columnList";

        public const string preferDotCount = "preferDotCount";

        public const string urlPattern = "urlPattern";

        public const string instanceOids = "instanceOids";

        public const string methodPattern = "methodPattern";

        public const string languageType = "languageType";

        public const string apiName = "apiName";

        public const string level = "level";

        public const string value = "value";

        public const string fullMethodDescription = "fullMethodDescription";
        public const string useReturnForExtraction = "useReturnForExtraction";
        public const string parameterIndexForExtraction = "parameterIndexForExtraction";

        public const string captureReturn = "captureReturn";
        public const string captureAllParameters = "captureAllParameters";

        /// <summary>
        /// parameterIndexToCapture is a separate key from parameterIndexForExtraction above, though
        /// both names mention a parameter index.
        /// </summary>
        public const string parameterIndexToCapture = "parameterIndexToCapture";

        public const string loadedClassTreeNodeType = "loadedClassTreeNodeType";
        public const string appliedInstanceOidList = "appliedInstanceOidList";
        public const string returnUrlForCollecting = "returnUrlForCollecting";
        public const string monitoringUrlPatterns = "monitoringUrlPatterns";

        /// <summary>
        /// The four backup and retention keys are separate names. autoBackup and
        /// autoBackupTimeOffsetFromDayStart are distinct keys despite the shared prefix.
        /// </summary>
        public const string autoBackupTimeOffsetFromDayStart = "autoBackupTimeOffsetFromDayStart";
        public const string autoBackup = "autoBackup";
        public const string keepingDayCountForRealtimeData = "keepingDayCountForRealtimeData";
        public const string keepingDayCountForStatisticData = "keepingDayCountForStatisticData";

        public const string textType = "textType";
    }
}
