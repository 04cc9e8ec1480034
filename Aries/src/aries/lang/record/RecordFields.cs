/*
 * Defines the numeric record type codes and GetName, which maps a code back to its constant's
 * name. The codes are grouped by hundreds: 100s for realtime and raw data, 200s for xview,
 * front-end and DB connection, 300s for summaries, text, errors and events, and 400s for logs,
 * self monitoring and agent info. TYPE_UNKNOWN is 1. C# rejects duplicate case labels, so every
 * constant listed in the switch must be distinct.
 */
namespace aries.lang.@record {
	public class RecordFields {
		public const short TYPE_UNKNOWN = 1;

		/// <summary>
		/// The parameter is an int, so the short constants widen to match. For example, 313 returns
		/// "TYPE_ERROR", and an unlisted code such as 999 returns an empty string.
		/// </summary>
		public static string GetName(int typeCode) {
			switch (typeCode) {
				case TYPE_UNKNOWN:
					return "TYPE_UNKNOWN";
				case TYPE_LOADED_CLASS:
					return "TYPE_LOADED_CLASS";
				case TYPE_REALTIME_SERIES:
					return "TYPE_REALTIME_SERIES";
				case TYPE_REALTIME_METRICS:
					return "TYPE_REALTIME_METRICS";
				case TYPE_REALTIME_OBJECT:
					return "TYPE_REALTIME_OBJECT";
				case TYPE_XVIEW_POINT:
					return "TYPE_XVIEW_POINT";
				case TYPE_XVIEW_PROFILE:
					return "TYPE_XVIEW_PROFILE";
				case TYPE_XVIEW_POINT_FULL:
					return "TYPE_XVIEW_POINT_FULL";
				case TYPE_FRONT_END_MEASURE:
					return "TYPE_FRONT_END_MEASURE";
				case TYPE_DB_CONNECTION:
					return "TYPE_DB_CONNECTION";
				case TYPE_ACTIVE_SERVICE_SUMMARY:
					return "TYPE_ACTIVE_SERVICE_SUMMARY";
				case TYPE_TEXT:
					return "TYPE_TEXT";
				case TYPE_DELTA:
					return "TYPE_DELTA";
				case TYPE_SLA_RESULT:
					return "TYPE_SLA_RESULT";
				case TYPE_SERVICE_PERF:
					return "TYPE_SERVICE_PERF";
				case TYPE_SERVICE_SQLTX:
					return "TYPE_SERVICE_SQLTX";
				case TYPE_VISIT_USER:
					return "TYPE_VISIT_USER";
				case TYPE_THREAD_DUMP_LIST:
					return "TYPE_THREAD_DUMP_LIST";
				case TYPE_THREAD_DUMP_DATA:
					return "TYPE_THREAD_DUMP_DATA";
				case TYPE_CAF_SUMMARY:
					return "TYPE_CAF_SUMMARY";
				case TYPE_SQLTX:
					return "TYPE_SQLTX";
				case TYPE_ERROR:
					return "TYPE_ERROR";
				case TYPE_NEW_EVENT:
					return "TYPE_NEW_EVENT";
				case TYPE_LOG_AGENT:
					return "TYPE_LOG_AGENT";
				case TYPE_LOG_SERVER:
					return "TYPE_LOG_SERVER";
				case TYPE_SELF_MON:
					return "TYPE_SELF_MON";
				case TYPE_AGENT_INFO:
					return "TYPE_AGENT_INFO";
				// A new constant returns "" here until a matching case is added above.
				default:
					return "";
			}
		}

		// 대량의 raw data 처리 관련
		/// <summary> 실시간 클래스 로딩 정보 </summary>
		public const short TYPE_LOADED_CLASS = 100;
		/// <summary> 실시간 과거 시계열 처리 정보 </summary>
		public const short TYPE_REALTIME_SERIES = 101;
		/// <summary>
		/// Numbering continues in order within each hundred band.
		/// </summary>
		public const short TYPE_REALTIME_METRICS = 102;
		public const short TYPE_REALTIME_OBJECT = 103;
		/// <summary> xview query 처리 정보 </summary>
		public const short TYPE_XVIEW_POINT = 201;
		public const short TYPE_XVIEW_PROFILE = 202;
		public const short TYPE_XVIEW_POINT_FULL = 203;
		/// <summary> 사용자 PC 성능 정보 </summary>
		public const short TYPE_FRONT_END_MEASURE = 204;
		/// <summary>
		/// There is no constant for 205, so it falls to the default case.
		/// </summary>
		public const short TYPE_DB_CONNECTION = 206;
		/// <summary> 실시간 active service 정보 </summary>
		public const short TYPE_ACTIVE_SERVICE_SUMMARY = 301;
		/// <summary> error / deadlock / lock / warning </summary>
		public const short TYPE_TEXT = 302;
		/// <summary>
		/// There is no constant for 303 either.
		/// </summary>
		public const short TYPE_DELTA = 304;
		public const short TYPE_SLA_RESULT = 305;
		public const short TYPE_SERVICE_PERF = 306;
		public const short TYPE_SERVICE_SQLTX = 307;
		public const short TYPE_VISIT_USER = 308;
		public const short TYPE_THREAD_DUMP_LIST = 309;
		public const short TYPE_THREAD_DUMP_DATA = 310;
		public const short TYPE_CAF_SUMMARY = 311;
		public const short TYPE_SQLTX = 312;
		public const short TYPE_ERROR = 313;
		public const short TYPE_NEW_EVENT = 314;
		/// <summary>
		/// The 400 band starts here and runs to TYPE_AGENT_INFO at 404.
		/// </summary>
		public const short TYPE_LOG_AGENT = 401;
		public const short TYPE_LOG_SERVER = 402;
		public const short TYPE_SELF_MON = 403;
		public const short TYPE_AGENT_INFO = 404;
	}
}
