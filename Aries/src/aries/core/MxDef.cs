/*
 * Gives each metric a short numeric id, grouped by hundreds: 100s for domain counts, 120s for
 * alive agents, 200s for active work, 300s for service, SQL, txcall, fetch and client totals, 400s
 * for process and system resources, and 600s for arrival rate and business detail. getName turns
 * an id back into its member name and returns "(null)" when no case matches. Every id is a short,
 * so it must lie between -32768 and 32767.
 */
namespace aries.core
{
    public class MxDef    //do not modify!
    {
    	//--------------
    	//category metrics,domain
		public const short loaded_class = 100;
		/// <summary>
		/// sla_items and sla_value take 101 and 102. No constant here has 103, and active_user
		/// below takes 104, so numeric order does not follow declaration order.
		/// </summary>
		public const short sla_items = 101;
		public const short sla_value = 102;
		/// <summary>
		/// The event ids 110 to 113 are declared before active_user through visit_day at 104 to
		/// 109. Ids only need to be unique, not ascending.
		/// </summary>
		public const short rt_event = 110;
		public const short event_warning_count = 111;
		public const short event_error_count = 112;
		public const short event_fatal_count = 113;
		public const short active_user = 104;
		public const short user_req_rate = 105;
		public const short user_req_interval = 106;
		public const short concurrent_user = 107;
		public const short visit_hour = 108;
		public const short visit_day = 109;

		//category metrics,agent	
		public const short alive_agent = 121;
		public const short alive_host_count = 122;
		public const short alive_inst_count = 123;
		
		//category metrics,process
		public const short active_service = 201;
		public const short active_sql = 202;
		public const short active_txcall = 203;

		/// <summary>
		/// Service totals run from 301 to 309, and 310 is skipped. The heavy_service ids 311 to 316
		/// mirror service_count, service_time, service_sql_time, service_txcall_time,
		/// service_fetch_time and service_cpu in that order.
		/// </summary>
		public const short service_count = 301;
		public const short service_time = 302;
		public const short service_err_count = 303;
		public const short service_slow_count = 304;
		public const short service_sql_time = 305;
		public const short service_txcall_time = 306;
		public const short service_fetch_time = 307;
		public const short service_rate = 308;
		public const short service_cpu = 309;
		public const short heavy_service_count = 311;
		public const short heavy_service_time = 312;
		public const short heavy_service_sql_time = 313;
		public const short heavy_service_txcall_time = 314;
		public const short heavy_service_fetch_time = 315;
		public const short heavy_service_cpu = 316;

		/// <summary>
		/// SQL, txcall, fetch and client each take their own tens block: 321, 331, 341 and 351.
		/// Count, time, error count and slow count sit at offsets 1 to 4 where they exist.
		/// </summary>
		public const short sql_count = 321;
		public const short sql_time = 322;
		public const short sql_err_count = 323;
		public const short sql_slow_count = 324;

		public const short txcall_count = 331;
		public const short txcall_time = 332;
		public const short txcall_err_count = 333;
		public const short txcall_slow_count = 334;

		public const short fetch_count = 341;
		public const short fetch_time = 342;
		
		public const short client_count = 351;
		public const short client_time = 352;
		//end of process category
		
		//--------------
		//category metrics,agent	
		public const short proc_cpu = 401;
		public const short sys_cpu = 402;

		/// <summary>
		/// gc_time_usage takes 407 but is declared with the gc ids. 405 and 406 come next in the
		/// file.
		/// </summary>
		public const short gc_time  = 403;
		public const short gc_count = 404;
		public const short gc_time_usage = 407;

		/// <summary>
		/// heap_detail here and threadpool_used at 416 are marked hidden, but both still get names
		/// from getName.
		/// </summary>
		public const short heap_detail = 405; // hidden

		/// <summary>
		/// heap_committed takes 426, after heap_detail_sun at 425, while heap_used keeps 406.
		/// </summary>
		public const short heap_committed = 426;
		public const short heap_used = 406;

		public const short finalize_pending = 408;

		public const short nonheap_used = 409;

		/// <summary>
		/// Thread ids 410 to 412 and the collection, file and socket counts 413 to 415 are
		/// consecutive. 417 has no name.
		/// </summary>
		public const short thread_daemon = 410;
		public const short thread_current = 411;
		public const short thread_started = 412;

		public const short collection_count = 413;
		public const short file_count = 414;
		public const short socket_count = 415;
		public const short threadpool_used = 416; // hidden

		public const short sys_cpu_detail = 418;
		public const short sys_cpu_core_detail = 419;
		/// <summary>
		/// dbc_count and dbc_active take 420 and 421, then the system and process memory ids take
		/// 422 to 424.
		/// </summary>
		public const short dbc_count = 420;
		public const short dbc_active = 421;
		
		public const short sys_mem = 422;
		public const short sys_mem_rate = 423;
		public const short proc_mem = 424;

		public const short heap_detail_sun = 425;
		//end of agent category


		//--------------
		//category metrics,agent	
		public const short agent_arrival_rate = 601;

		//category metrics,biz
		public const short biz_service_detail_rate = 621;
		/// <summary>
		/// The business detail ids take 621 and 622, after agent_arrival_rate at 601.
		/// </summary>
		public const short biz_service_detail_time = 622;

        /// <summary>
        /// Gets the name.
        /// </summary>
		/// <param name="value">The value.</param>
		/// <returns>
		/// The name.
		/// </returns>
		public static string getName(short value) {
			// Each case label is a constant from this class, and C# rejects duplicate case values
			// at compile time. So a new metric whose id collides with an existing one will not
			// build once it is added here. A metric declared above but not added here makes
			// getName return "(null)" for it.
			switch (value) {
                case loaded_class: return "loaded_class";
                case sla_items: return "sla_items";
                case sla_value: return "sla_value";
                case rt_event: return "rt_event";
                case event_warning_count: return "event_warning_count";
                case event_error_count: return "event_error_count";
                case event_fatal_count: return "event_fatal_count";
                case active_user: return "active_user";
                case user_req_rate: return "user_req_rate";
                case user_req_interval: return "user_req_interval";
                case concurrent_user: return "concurrent_user";
                case visit_hour: return "visit_hour";
                case visit_day: return "visit_day";
                case alive_agent: return "alive_agent";
                case alive_host_count: return "alive_host_count";
                case alive_inst_count: return "alive_inst_count";
                case active_service: return "active_service";
                case active_sql: return "active_sql";
                case active_txcall: return "active_txcall";
                case service_count: return "service_count";
                case service_time: return "service_time";
                case service_err_count: return "service_err_count";
                case service_slow_count: return "service_slow_count";
                case service_sql_time: return "service_sql_time";
                case service_txcall_time: return "service_txcall_time";
                case service_fetch_time: return "service_fetch_time";
                case service_rate: return "service_rate";
                case service_cpu: return "service_cpu";
                case heavy_service_count: return "heavy_service_count";
                case heavy_service_time: return "heavy_service_time";
                case heavy_service_sql_time: return "heavy_service_sql_time";
                case heavy_service_txcall_time: return "heavy_service_txcall_time";
                case heavy_service_fetch_time: return "heavy_service_fetch_time";
                case heavy_service_cpu: return "heavy_service_cpu";
                case sql_count: return "sql_count";
                case sql_time: return "sql_time";
                case sql_err_count: return "sql_err_count";
                case sql_slow_count: return "sql_slow_count";
                case txcall_count: return "txcall_count";
                case txcall_time: return "txcall_time";
                case txcall_err_count: return "txcall_err_count";
                case txcall_slow_count: return "txcall_slow_count";
                case fetch_count: return "fetch_count";
                case fetch_time: return "fetch_time";
                case client_count: return "client_count";
                case client_time: return "client_time";
                case proc_cpu: return "proc_cpu";
                case sys_cpu: return "sys_cpu";
                case gc_time: return "gc_time";
                case gc_count: return "gc_count";
                case gc_time_usage: return "gc_time_usage";
                case heap_detail: return "heap_detail";
                case heap_committed: return "heap_committed";
                case heap_used: return "heap_used";
                case finalize_pending: return "finalize_pending";
                case nonheap_used: return "nonheap_used";
                case thread_daemon: return "thread_daemon";
                case thread_current: return "thread_current";
                case thread_started: return "thread_started";
                case collection_count: return "collection_count";
                case file_count: return "file_count";
                case socket_count: return "socket_count";
                case threadpool_used: return "threadpool_used";
                case sys_cpu_detail: return "sys_cpu_detail";
                case sys_cpu_core_detail: return "sys_cpu_core_detail";
                case dbc_count: return "dbc_count";
                case dbc_active: return "dbc_active";
                case sys_mem: return "sys_mem";
                case sys_mem_rate: return "sys_mem_rate";
                case proc_mem: return "proc_mem";
                case heap_detail_sun: return "heap_detail_sun";
                case agent_arrival_rate: return "agent_arrival_rate";
                case biz_service_detail_rate: return "biz_service_detail_rate";
                case biz_service_detail_time: return "biz_service_detail_time";
                // For example, getName(426) returns "heap_committed", and getName(103) matches no
                // case and lands here.
                default: return "(null)";
            }
		}
    }
}
