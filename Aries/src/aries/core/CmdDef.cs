/*
 * Routes an incoming packet to a handler method by the pair of its group code and sub-code,
 * collects the handler's reply bytes in a memory stream and turns them into the response packet.
 * GetCommandKey packs each pair into one int, and process switches on that int to call a method on
 * one of the handler objects held by a single private instance. After the handler runs, process
 * looks the key up in a configured list of keys to trace. For a traced key it logs a readable name
 * from GetCommandName and a hex dump from GetBytesDump, and compares the dump with an expected
 * string at the same position. The short and byte constants give the group codes and sub-codes
 * behind those keys.
 */
using aries.command.handler;
using aries.control;
using aries.Base;
using aries.net;
using System;

namespace aries.core
{
	// Packet command processing 
	public class CmdDef
	{
		/// <summary>
		/// No group or sub-code below uses 0, so a pair with 0 in either part finds no case in
		/// process and gets an empty name from GetCommandName.
		/// </summary>
		public const byte NONE = 0;
		
		/// <summary>
		/// Group codes are shorts and sub-codes are bytes. A sub-code is unique only inside its
		/// group (10 here and 10 for AgentList_setName), so only the pair identifies a command.
		/// GetCommandKey places the group in the bits from 16 up, so this group's base key is 100
		/// &lt;&lt; 16 = 6553600 and AgentControl_gc dispatches as 6553610.
		/// </summary>
		public const short AgentControl = 100;
		public const byte  AgentControl_gc = 10;
		/// <summary>
		/// This pair has a name in GetCommandName but no case in process (its key 6553650 is not
		/// listed there), so such a packet gets a reply built from an empty stream.
		/// </summary>
		public const byte  AgentControl_threaddump_jmx = 50;
		public const byte  AgentControl_servicedump = 60;
		public const byte  AgentControl_servicedump_list = 61;
		public const byte  AgentControl_servicedump_get = 62;
		public const byte  AgentControl_servicedump_delete = 63;
		/// <summary>
		/// 6553600 + 66 = 6553666, the key process uses for this sub-code.
		/// </summary>
		public const byte  AgentControl_createMemoryDump = 66;
		/// <summary>
		/// 105 &lt;&lt; 16 = 6881280, so the single sub-code 10 of this group dispatches as
		/// 6881290.
		/// </summary>
		public const short AgentPendingConfig = 105;
		public const byte  AgentPendingConfig_applyPendingAdvancedAgentOptions = 10;
		/// <summary>
		/// No key in process falls in this group's range, 7208960 (110 &lt;&lt; 16) through
		/// 7209215. These pairs are only turned into names for trace logs.
		/// </summary>
		public const short AgentList = 110;
		public const byte  AgentList_setName = 10;
		public const byte  AgentList_sessionList = 20;
		public const byte  AgentList_allList = 30;
		public const byte  AgentList_instanceList = 31;
		public const byte  AgentList_workList = 40;
		public const byte  AgentList_dailyList = 50;
		public const byte  AgentList_listInPeriod = 51;
		public const byte  AgentList_shortNames = 52;
		public const byte  AgentList_longNames = 54;
		public const byte  AgentList_numOfInst = 61;
		public const byte  AgentList_numOfHost = 62;
		public const byte  AgentList_remove = 63;
		public const byte  AgentList_expired = 64;
		/// <summary>
		/// Base key 120 &lt;&lt; 16 = 7864320. process handles sub-codes 70, 71, 80, 81, 102, 105,
		/// 106 and 107 (7864390 through 7864427). setAgentId, duplicateAgentId, 58, 59, 100, 103
		/// and 104 get names only.
		/// </summary>
		public const short AgentConfig = 120;
		public const byte  AgentConfig_setAgentId = 10;
		public const byte  AgentConfig_duplicateAgentId = 11;
		public const byte  AgentConfig_setTargetServletFilterSetting = 58;
		public const byte  AgentConfig_setTargetServiceProfileSetting = 59;
		/// <summary>
		/// The declaration order does not follow the numbers (70 and 80 come before 71 and 81);
		/// every switch matches by value, so the order here has no effect.
		/// </summary>
		public const byte  AgentConfig_setTargetGuidExtractionSetting = 70;
		public const byte  AgentConfig_setTargetUserIdExtractionSetting = 80;
		public const byte  AgentConfig_setApplyPendingTargetGuidExtractionSetting = 71;
		public const byte  AgentConfig_setApplyPendingTargetUserIdExtractionSetting = 81;
		public const byte  AgentConfig_setPendingAdvancedAgentOptions = 107;
		public const byte  AgentConfig_setFrontEndMonitoringSetting = 100;
		public const byte  AgentConfig_setAdvancedConfig = 102;
		public const byte  AgentConfig_getAriesConf = 103;
		public const byte  AgentConfig_setAriesConf = 104;
		public const byte  AgentConfig_getAgentOwnConfig = 105;
		public const byte  AgentConfig_getAppliedConfig = 106;
		/// <summary>
		/// Base key 140 &lt;&lt; 16 = 9175040. Only upload (30) has a case in process, as 9175070.
		/// reloadRt and reloadCtr are named only.
		/// </summary>
		public const short AgentModule = 140;
		public const byte  AgentModule_reloadRt = 10;
		public const byte  AgentModule_reloadCtr = 20;
		public const byte  AgentModule_upload = 30;
		/// <summary>
		/// Base key 150 &lt;&lt; 16 = 9830400, so jar dispatches as 9830410 and env as 9830420.
		/// </summary>
		public const short AgentCheck = 150;
		public const byte  AgentCheck_jar = 10;
		public const byte  AgentCheck_env = 20;
		/// <summary>
		/// Base key 160 &lt;&lt; 16 = 10485760. files (10), the four socket sub-codes 20 to 23, and
		/// 50, 60, 70 and 80 have cases in process. For example, download_class is 10485760 + 70 =
		/// 10485830.
		/// </summary>
		public const short AgentNowStat = 160;
		public const byte  AgentNowStat_files = 10;
		public const byte  AgentNowStat_sockets = 20;
		public const byte  AgentNowStat_sockets_single = 21;
		public const byte  AgentNowStat_sockets_newStack = 22;
		public const byte  AgentNowStat_sockets_stackClear = 23;
		/// <summary>
		/// The collection sub-codes 30 to 36 have names in GetCommandName but no case in process.
		/// </summary>
		public const byte  AgentNowStat_collections = 30;
		public const byte  AgentNowStat_collections_single = 31;
		public const byte  AgentNowStat_collections_newStack = 32;
		public const byte  AgentNowStat_collections_newStackAll = 33;
		public const byte  AgentNowStat_collections_stackClear = 34;
		public const byte  AgentNowStat_collections_setCtrValue = 35;
		public const byte  AgentNowStat_collections_setCtrValueInMemory = 36;
		public const byte  AgentNowStat_class_types = 50;
		public const byte  AgentNowStat_disassembled_class = 60;
		public const byte  AgentNowStat_download_class = 70;
		public const byte  AgentNowStat_invalid_resource_modification_check_directories = 80;
		/// <summary>
		/// Base key 170 &lt;&lt; 16 = 11141120. Each of the twelve sub-codes of this group has a
		/// case in process; for example, getConfigFile is 11141120 + 33 = 11141153. No sub-code 24
		/// is defined, so key 11141144 reaches no handler.
		/// </summary>
		public const short AgentInfo = 170;
		public const byte  AgentInfo_getPendingUpgradeInfo = 21;
		public const byte  AgentInfo_getLogList = 22;
		public const byte  AgentInfo_getLog = 23;
		public const byte  AgentInfo_searchLoadedClassAsList = 25;
		public const byte  AgentInfo_searchChildLoadedClassNodes = 26;
		public const byte  AgentInfo_searchClassFromDirectoryOrFile = 27;
		public const byte  AgentInfo_searchModifiedFile = 28;
		public const byte  AgentInfo_getLogListByPeriod = 29;
		public const byte  AgentInfo_isPendingAdvancedAgentOptions = 30;
		public const byte  AgentInfo_getDiskUsageByFileSystem = 31;
		public const byte  AgentInfo_getConfigFileList = 32;
		public const byte  AgentInfo_getConfigFile = 33;
		/// <summary>
		/// ServerInfo and ServletFilter have names only; none of their keys (from 175 &lt;&lt; 16
		/// and 180 &lt;&lt; 16) appears in process.
		/// </summary>
		public const short ServerInfo = 175;
		public const byte  ServerInfo_getDataServerVersion = 10;
		public const short ServletFilter = 180;
		public const byte  ServletFilter_list = 10;
		public const byte  ServletFilter_save = 20;
		/// <summary>
		/// Base key 500 &lt;&lt; 16 = 32768000. list (10) has no case in process, while sub-codes
		/// 20 through 90 do; for example, resume is 32768090.
		/// </summary>
		public const short ActiveService = 500;
		public const byte  ActiveService_list = 10;
		public const byte  ActiveService_detail = 20;
		public const byte  ActiveService_threadkill = 30;
		public const byte  ActiveService_getProfiles = 51;
		public const byte  ActiveService_interrupt = 60;
		public const byte  ActiveService_priority_change = 70;
		public const byte  ActiveService_suspend = 80;
		public const byte  ActiveService_resume = 90;
		/// <summary>
		/// From this group up to ServerUpgrade, only AgentThread has cases in process. A traced key
		/// from the other groups logs its name together with the dump of an empty reply.
		/// </summary>
		public const short EventData = 510;
		public const byte  EventData_getCurrentObjectIconEventLevelStatus = 40;
		public const short RealtimeData = 520;
		public const byte  RealtimeData_lastAll = 10;
		public const byte  RealtimeData_last4mx = 20;
		public const byte  RealtimeData_last4storekey = 30;
		public const byte  RealtimeData_last4multiStorekey = 40;
		public const byte  RealtimeData_loadSeries = 50;
		public const byte  RealtimeData_loadMiltiSeries = 60;
		public const byte  RealtimeData_5min = 70;
		public const short VisitUserData = 530;
		public const byte  VisitUserData_realtime = 10;
		public const byte  VisitUserData_database = 20;
		public const short StandardDB = 550;
		public const byte  StandardDB_1min = 10;
		public const byte  StandardDB_1hour = 20;
		public const byte  StandardDB_5min = 30;
		public const byte  StandardDB_oids = 40;
		public const byte  StandardDB_month1hour = 50;
		public const byte  StandardDB_multiQuery = 60;
		public const byte  StandardDB_getMergedDataGroupByInterval = 61;
		public const byte  StandardDB_getObjectRankListOrderByMergedData = 62;
		public const byte  StandardDB_searchForSummary = 63;
		/// <summary>
		/// Sub-codes here are declared out of numeric order (13 before 12). Matching is by value,
		/// so this does not change any name lookup.
		/// </summary>
		public const short ScalarData = 560;
		public const byte  ScalarData_visitDay = 10;
		public const byte  ScalarData_visitHour = 11;
		public const byte  ScalarData_visitDayInMonth = 13;
		public const byte  ScalarData_hitDay = 12;
		public const byte  ScalarData_event = 20;
		public const byte  ScalarData_cafDay = 30;
		public const byte  ScalarData_monthPeakVisitDay = 31;
		public const byte  ScalarData_monthPeakHitDay = 32;
		public const short TextData = 570;
		public const byte  TextData_service = 10;
		public const byte  TextData_sql = 20;
		public const byte  TextData_txcall = 30;
		public const byte  TextData_error = 40;
		public const byte  TextData_method = 50;
		public const byte  TextData_userId = 60;
		public const byte  TextData_browser = 70;
		public const byte  TextData_search = 80;
		/// <summary>
		/// SimpleDBA and DBManager have adjacent group codes, yet their keys cannot overlap. 580
		/// &lt;&lt; 16 = 38010880 and 581 &lt;&lt; 16 = 38076416 are 65536 apart, and a byte
		/// sub-code adds at most 255.
		/// </summary>
		public const short SimpleDBA = 580;
		public const byte  SimpleDBA_realtime = 11;
		public const byte  SimpleDBA_active = 12;
		public const byte  SimpleDBA_delta = 14;
		public const byte  SimpleDBA_service = 15;
		public const byte  SimpleDBA_serviceSql = 16;
		public const byte  SimpleDBA_serviceTxcall = 17;
		public const byte  SimpleDBA_sla = 18;
		public const byte  SimpleDBA_sdumpList = 19;
		public const byte  SimpleDBA_sdumpData = 20;
		public const byte  SimpleDBA_visit = 21;
		public const byte  SimpleDBA_text = 22;
		public const byte  SimpleDBA_xview = 23;
		public const byte  SimpleDBA_standard = 24;
		public const byte  SimpleDBA_daily = 25;
		public const short DBManager = 581;
		public const byte  DBManager_realtime = 11;
		public const byte  DBManager_standard = 12;
		public const short DeltaViewData = 590;
		public const byte  DeltaViewData_realtime = 10;
		public const byte  DeltaViewData_database = 20;
		public const byte  DeltaViewData_databaseKeys = 30;
		public const short XViewData = 600;
		public const byte  XViewData_profile = 11;
		public const byte  XViewData_searchAll = 12;
		public const byte  XViewData_searchAllWithText = 13;
		public const byte  XViewData_searchByTxid = 14;
		public const byte  XViewData_searchWithTextByTxid = 15;
		public const byte  XViewData_searchByKeys = 16;
		public const byte  XViewData_searchWithTextByKeys = 17;
		public const byte  XViewData_searchByGuid = 18;
		public const byte  XViewData_searchByLogin = 19;
		public const byte  XViewData_searchByTerm = 20;
		public const byte  XViewData_realtime = 21;
		public const byte  XViewData_realtimeWithText = 22;
		public const short FrontEndMeasure = 601;
		public const byte  FrontEndMeasure_searchByTxId = 10;
		public const short CafManager = 610;
		public const byte  CafManager_pathname = 10;
		public const byte  CafManager_cafname = 20;
		public const byte  CafManager_list = 30;
		public const byte  CafManager_save = 31;
		public const byte  CafManager_deleteCaf = 32;
		public const byte  CafManager_deletePath = 33;
		/// <summary>
		/// Sub-codes of this group run from 25 to 35 with no gaps; each value maps to one name in
		/// GetCommandName.
		/// </summary>
		public const short EventRule = 621;
		public const byte  EventRule_getCommonErrorEventRuleList = 25;
		public const byte  EventRule_setCommonErrorEventRule = 26;
		public const byte  EventRule_setIndividualErrorEventRule = 27;
		public const byte  EventRule_removeIndividualErrorEventRule = 28;
		public const byte  EventRule_getIndividualErrorEventRuleList = 29;
		public const byte  EventRule_getCommonMetricEventRuleList = 30;
		public const byte  EventRule_setCommonMetricEventRule = 31;
		public const byte  EventRule_removeCommonMetricEventRule = 32;
		public const byte  EventRule_getIndividualMetricEventRuleList = 33;
		public const byte  EventRule_setIndividualMetricEventRule = 34;
		public const byte  EventRule_removeIndividualMetricEventRule = 35;
		/// <summary>
		/// SLARule and BadResponseRule reuse sub-codes 11 to 13, and only the group separates them.
		/// SLARule_list packs to 40763392 + 11 = 40763403, and BadResponseRule_list packs to
		/// 40828928 + 11 = 40828939.
		/// </summary>
		public const short SLARule = 622;
		public const byte  SLARule_list = 11;
		public const byte  SLARule_save = 12;
		public const byte  SLARule_delete = 13;
		public const short BadResponseRule = 623;
		public const byte  BadResponseRule_list = 11;
		public const byte  BadResponseRule_save = 12;
		public const byte  BadResponseRule_delete = 13;
		public const byte  BadResponseRule_saveConfig = 14;
		public const short BizGroup = 624;
		public const byte  BizGroup_list = 11;
		public const byte  BizGroup_getTreeTable = 12;
		public const byte  BizGroup_saveBulk = 13;
		public const byte  BizGroup_names = 15;
		public const byte  BizGroup_shortNames = 16;
		public const byte  BizGroup_level1Oids = 18;
		public const byte  BizGroup_dailyList = 20;
		public const byte  BizGroup_setTreeTable = 21;
		public const byte  BizGroup_validateTreeTable = 22;
		public const short DeltaRule = 625;
		public const byte  DeltaRule_list = 11;
		public const byte  DeltaRule_save = 12;
		public const byte  DeltaRule_delete = 13;
		public const byte  DeltaRule_enable = 14;
		/// <summary>
		/// Base key 631 &lt;&lt; 16 = 41353216; this group has names only.
		/// </summary>
		public const short AgentHeap = 631;
		public const byte  AgentHeap_gcInfo = 10;
		public const byte  AgentHeap_memPool = 20;
		public const byte  AgentHeap_data = 30;
		/// <summary>
		/// Base key 632 &lt;&lt; 16 = 41418752, so list dispatches as 41418762 and detail as
		/// 41418772.
		/// </summary>
		public const short AgentThread = 632;
		public const byte  AgentThread_list = 10;
		public const byte  AgentThread_detail = 20;
		public const short JvmTiJni = 633;
		public const byte  JvmTiJni_topLoadedClasses = 10;
		public const byte  JvmTiJni_topLoadedObjects = 20;
		public const byte  JvmTiJni_topLoadedObjectsLimit = 30;
		public const byte  JvmTiJni_dumpHeap = 40;
		public const byte  JvmTiJni_loadRealtimeDumpData = 50;
		public const short ServerThread = 640;
		public const byte  ServerThread_list = 10;
		public const byte  ServerThread_detail = 20;
		public const byte  ServerThread_detailList = 30;
		public const short ServerMonDB = 641;
		public const byte  ServerMonDB_read = 10;
		/// <summary>
		/// The largest group, with sub-codes 10 to 55. All fit in a byte, so each still packs into
		/// the low bits of the key without touching the group bits.
		/// </summary>
		public const short Statistics = 650;
		public const byte  Statistics_crud = 10;
		public const byte  Statistics_hitDay = 11;
		public const byte  Statistics_visitDay = 12;
		public const byte  Statistics_appls = 21;
		public const byte  Statistics_sqls = 22;
		public const byte  Statistics_txcalls = 23;
		public const byte  Statistics_applHour = 24;
		public const byte  Statistics_applDay = 25;
		public const byte  Statistics_sqlHour = 26;
		public const byte  Statistics_sqlDay = 27;
		public const byte  Statistics_txcallHour = 28;
		public const byte  Statistics_txcallDay = 29;
		public const byte  Statistics_applSql = 30;
		public const byte  Statistics_applTxcall = 31;
		public const byte  Statistics_sqlAppl = 32;
		public const byte  Statistics_txcallAppl = 33;
		public const byte  Statistics_serviceNameSearch = 40;
		public const byte  Statistics_serviceDBSearch = 41;
		public const byte  Statistics_getErrorCount = 42;
		public const byte  Statistics_getErrorCountGroupByInterval = 43;
		public const byte  Statistics_getErrorCountGroupByObject = 44;
		public const byte  Statistics_getErrorCountGroupByErrorType = 45;
		public const byte  Statistics_getErrorCountGroupByObjectAndErrorTypeOrderByCount = 46;
		public const byte  Statistics_getEventCount = 47;
		public const byte  Statistics_getEventCountGroupByInterval = 48;
		public const byte  Statistics_getEventList = 49;
		public const byte  Statistics_getEventCountGroupByObject = 50;
		public const byte  Statistics_getEventCountGroupByType = 51;
		public const byte  Statistics_getEventCountGroupByLevel = 52;
		public const byte  Statistics_getEventCountOrderByCount = 53;
		public const byte  Statistics_getMergedServiceRecordGroupByNameOrderByField = 54;
		public const byte  Statistics_getMetricProgressForPerformanceBrowser = 55;
		public const short LicenseKey = 701;
		public const byte  LicenseKey_list = 10;
		public const byte  LicenseKey_save = 20;
		public const byte  LicenseKey_delete = 30;
		public const byte  LicenseKey_apply = 40;
		public const byte  LicenseKey_reload = 50;
		public const short Topology = 710;
		public const byte  Topology_getRemoteCallExistenceInLastAmountOfTime = 30;
		public const short ServerUpgrade = 711;
		public const byte  ServerUpgrade_upgrade = 10;
		/// <summary>
		/// The lowest group code, declared after larger ones. Its keys are 65536 + 1 = 65537 and
		/// 65538, and the switches match by value regardless of declaration order.
		/// </summary>
		public const short Session = 1;
		public const byte  Session_CreateAgentSession = 1;
		public const byte  Session_CreateViewSession = 2;
		/// <summary>
		/// Base key 721 &lt;&lt; 16 = 47251456, so reset dispatches as 47251457.
		/// </summary>
		public const short AgentTextControl = 721;
		public const byte  AgentTextControl_reset = 1;
		/// <summary>
		/// Named only; process has no case for keys 47316993 and 47316994.
		/// </summary>
		public const short AgentDataPut = 722;
		public const byte  AgentDataPut_putRecord = 1;
		public const byte  AgentDataPut_putRawRecord = 2;
		/// <summary>
		/// Base key 738 &lt;&lt; 16 = 48365568, so getSummary dispatches as 48365569.
		/// </summary>
		public const short RepetitiveCallObservation = 738;
		public const byte  RepetitiveCallObservation_getSummary = 1;
		
		/// <summary>
		/// Built once when the type initializes. process reaches every handler only through this
		/// object, so each handler is created once and reused by every packet it serves.
		/// </summary>
		private static readonly CmdDef _instance = new CmdDef();

		/// <summary>
		/// One handler object per group that process dispatches to: eleven fields for the eleven
		/// groups with cases there. The types are written in full because inside this class a bare
		/// AgentControl resolves to the short constant of that name, not to the handler class.
		/// </summary>
		public aries.command.handler.AgentControl _agentControl = new aries.command.handler.AgentControl();
		public aries.command.handler.AgentPendingConfig _agentPendingConfig = new aries.command.handler.AgentPendingConfig();
		public aries.command.handler.AgentConfig _agentConfig = new aries.command.handler.AgentConfig();
		public aries.command.handler.AgentModule _agentModule = new aries.command.handler.AgentModule();
		public aries.command.handler.AgentCheck _agentCheck = new aries.command.handler.AgentCheck();
		public aries.command.handler.AgentNowStat _agentNowStat = new aries.command.handler.AgentNowStat();
		public aries.command.handler.AgentInfo _agentInfo = new aries.command.handler.AgentInfo();
		public aries.command.handler.ActiveService _activeService = new aries.command.handler.ActiveService();
		public aries.command.handler.AgentThread _agentThread = new aries.command.handler.AgentThread();
		public aries.command.handler.AgentTextControl _agentTextControl = new aries.command.handler.AgentTextControl();
		public aries.command.handler.RepetitiveCallObservation _repetitiveCallObservation = new aries.command.handler.RepetitiveCallObservation();
		
		/// <summary>
		/// Private, so _instance stays the only CmdDef and the only owner of these handler objects.
		/// </summary>
		private CmdDef() {}

		/// <summary>
		/// Expects a non-null packet, since its codes are read at once. The chosen handler method
		/// receives both the stream and the packet, and writes its reply bytes into the stream. A
		/// key with no case leaves the stream empty, and that empty stream is still passed to
		/// CreateResponse. Tracing runs after the handler and only logs, so it never alters the
		/// returned reply.
		/// </summary>
		public static InputPacketData process(InputPacketData p) {
			// Computed once and used twice: for the dispatch switch and for the lookup in the
			// trace list. Both therefore use the same packed form.
			int key = GetCommandKey(p);
			// A fresh stream per call, so each packet's reply is collected in its own buffer.
			System.IO.MemoryStream output = new System.IO.MemoryStream();
			
			// Case labels are literal packed keys, equal to group * 65536 + sub-code; for example,
			// AgentControl_gc is 100 * 65536 + 10 = 6553610. They are not tied to the constants
			// above, so changing a constant or adding a command needs a matching edit here. The
			// order of the cases does not matter.
			switch (key) {
				case 6553610: _instance._agentControl.gc(output, p); break;
				case 6553660: _instance._agentControl.servicedump(output, p); break;
				case 6553661: _instance._agentControl.servicedump_list(output, p); break;
				case 6553662: _instance._agentControl.servicedump_get(output, p); break;
				case 6553663: _instance._agentControl.servicedump_delete(output, p); break;
				case 6553666: _instance._agentControl.createMemoryDump(output, p); break;
				case 6881290: _instance._agentPendingConfig.applyPendingAdvancedAgentOptions(output, p); break;
				case 7864390: _instance._agentConfig.setTargetGuidExtractionSetting(output, p); break;
				// 7864320 + 80 = 7864400 for setTargetUserIdExtractionSetting, listed before its
				// pending counterpart 7864401.
				case 7864400: _instance._agentConfig.setTargetUserIdExtractionSetting(output, p); break; 
				case 7864391: _instance._agentConfig.setApplyPendingTargetGuidExtractionSetting(output, p); break;
				case 7864401: _instance._agentConfig.setApplyPendingTargetUserIdExtractionSetting(output, p); break;
				case 7864427: _instance._agentConfig.setPendingAdvancedAgentOptions(output, p); break;
				case 7864422: _instance._agentConfig.setAdvancedConfig(output, p); break;				
				case 7864425: _instance._agentConfig.getAgentOwnConfig(output, p); break;
				case 7864426: _instance._agentConfig.getAppliedConfig(output, p); break;				
				case 9175070: _instance._agentModule.upload(output, p); break;
				case 9830410: _instance._agentCheck.jar(output, p); break;
				case 9830420: _instance._agentCheck.env(output, p); break;
				case 10485770: _instance._agentNowStat.files(output, p); break;
				case 10485780: _instance._agentNowStat.sockets(output, p); break;
				case 10485781: _instance._agentNowStat.sockets_single(output, p); break;
				case 10485782: _instance._agentNowStat.sockets_newStack(output, p); break;
				case 10485783: _instance._agentNowStat.sockets_stackClear(output, p); break;
				// Sub-codes 50 through 80 of AgentNowStat: 10485760 plus 50, 60, 70 and 80.
				case 10485810: _instance._agentNowStat.class_types(output, p); break;				
				case 10485820: _instance._agentNowStat.disassembled_class(output, p); break;				
				case 10485830: _instance._agentNowStat.download_class(output, p); break;				
				case 10485840: _instance._agentNowStat.invalid_resource_modification_check_directories(output, p); break;				
				case 11141141: _instance._agentInfo.getPendingUpgradeInfo(output, p); break;
				case 11141142: _instance._agentInfo.getLogList(output, p); break;
				case 11141143: _instance._agentInfo.getLog(output, p); break;
				case 11141145: _instance._agentInfo.searchLoadedClassAsList(output, p); break;
				case 11141146: _instance._agentInfo.searchChildLoadedClassNodes(output, p); break;
				case 11141147: _instance._agentInfo.searchClassFromDirectoryOrFile(output, p); break;
				case 11141148: _instance._agentInfo.searchModifiedFile(output, p); break;
				case 11141149: _instance._agentInfo.getLogListByPeriod(output, p); break;
				case 11141150: _instance._agentInfo.isPendingAdvancedAgentOptions(output, p); break;
				case 11141151: _instance._agentInfo.getDiskUsageByFileSystem(output, p); break;
				case 11141152: _instance._agentInfo.getConfigFileList(output, p); break;
				case 11141153: _instance._agentInfo.getConfigFile(output, p); break;
				// ActiveService keys start at 32768020 here, since sub-code 10 (list) is not
				// routed.
				case 32768020: _instance._activeService.detail(output, p); break;
				case 32768030: _instance._activeService.threadkill(output, p); break;
				case 32768051: _instance._activeService.getProfiles(output, p); break;
				case 32768060: _instance._activeService.interrupt(output, p); break;
				case 32768070: _instance._activeService.priority_change(output, p); break;
				case 32768080: _instance._activeService.suspend(output, p); break;
				case 32768090: _instance._activeService.resume(output, p); break;
				case 41418762: _instance._agentThread.list(output, p); break;
				case 41418772: _instance._agentThread.detail(output, p); break;
				// 721 * 65536 + 1 = 47251457.
				case 47251457: _instance._agentTextControl.reset(output, p); break;
				// 738 * 65536 + 1 = 48365569.
				case 48365569: _instance._repetitiveCallObservation.getSummary(output, p); break;
			}
			
			// The trace list holds keys in the same packed form as GetCommandKey. IndexOf returns
			// the first matching position or -1, so if a key appears twice only its first position
			// is used. That position also selects the expected dump below.
			int	dumpIdx = Array.IndexOf(ConfValue.s_dump_packet_index, key);

			if (dumpIdx != -1) {
				// Built from the packet's own codes rather than from the key, and it is an empty
				// string for pairs that GetCommandName does not list.
				string packetName = GetCommandName(p.Cmdkey, p.Subkey);
				// GetBuffer returns the stream's underlying array, which can be longer than the
				// bytes written. Passing output.Length limits the dump to the reply itself.
				string hex = GetBytesDump(output.GetBuffer(), output.Length);
				
				// The logged line reads "[Packet: " plus the name, "] ", and the hex dump; for
				// example, "[Packet: AgentControl_gc] " followed by the dump.
				Logger.info("Diag", "[Packet: " + packetName + "] " + hex, false);
				
				// The expected list runs parallel to the trace list by position. It may be null or
				// shorter, and then the traced key is only logged, not compared. The length check
				// keeps dumpIdx inside the array.
				if (ConfValue.s_dump_packet_expected != null && ConfValue.s_dump_packet_expected.Length > dumpIdx) {
					// Plain string equality against the dump as GetBytesDump returns it. An
					// expected entry must use the same uppercase, hyphen-separated form and, for
					// long replies, the same 1000-character cut.
					if (ConfValue.s_dump_packet_expected[dumpIdx] != hex) {
						Logger.info("Diag", "ERROR! NOT_EXPECTED_PACKET", false);
					}
				}
			}
			
			// The response is built whether or not a handler ran and whether or not the dump
			// matched.
			return p.CreateResponse(output);
		}
		
		/// <summary>
		/// Two-level lookup: the outer switch picks the group and the inner switch picks the
		/// sub-code, and each name is the identifier of its sub-code constant. An unknown group, or
		/// a known group with an unknown sub-code (which hits the break and leaves the outer
		/// switch), yields the empty string at the end. For example, (170, 33) gives
		/// "AgentInfo_getConfigFile", while (170, 24) gives "". A new constant needs a case here to
		/// show by name in trace logs.
		/// </summary>
		public static string GetCommandName(short level1, byte level2) {
			switch (level1) {
				case AgentControl:
					switch (level2) {
						case AgentControl_gc: return "AgentControl_gc";
						case AgentControl_threaddump_jmx: return "AgentControl_threaddump_jmx";
						case AgentControl_servicedump: return "AgentControl_servicedump";
						case AgentControl_servicedump_list: return "AgentControl_servicedump_list";
						case AgentControl_servicedump_get: return "AgentControl_servicedump_get";
						case AgentControl_servicedump_delete: return "AgentControl_servicedump_delete";
						case AgentControl_createMemoryDump: return "AgentControl_createMemoryDump";
					}
					// Reached only when no inner case matched; it leaves the outer switch so the
					// method falls through to the empty-string result.
					break;
				case AgentPendingConfig:
					switch (level2) {
						case AgentPendingConfig_applyPendingAdvancedAgentOptions: return "AgentPendingConfig_applyPendingAdvancedAgentOptions";
					}
					break;
				case AgentList:
					switch (level2) {
						case AgentList_setName: return "AgentList_setName";
						case AgentList_sessionList: return "AgentList_sessionList";
						case AgentList_allList: return "AgentList_allList";
						case AgentList_instanceList: return "AgentList_instanceList";
						case AgentList_workList: return "AgentList_workList";
						case AgentList_dailyList: return "AgentList_dailyList";
						case AgentList_listInPeriod: return "AgentList_listInPeriod";
						case AgentList_shortNames: return "AgentList_shortNames";
						case AgentList_longNames: return "AgentList_longNames";
						case AgentList_numOfInst: return "AgentList_numOfInst";
						case AgentList_numOfHost: return "AgentList_numOfHost";
						case AgentList_remove: return "AgentList_remove";
						case AgentList_expired: return "AgentList_expired";
					}
					break;
				case AgentConfig:
					switch (level2) {
						case AgentConfig_setAgentId: return "AgentConfig_setAgentId";
						case AgentConfig_duplicateAgentId: return "AgentConfig_duplicateAgentId";
						case AgentConfig_setTargetServletFilterSetting: return "AgentConfig_setTargetServletFilterSetting";
						case AgentConfig_setTargetServiceProfileSetting: return "AgentConfig_setTargetServiceProfileSetting";
						case AgentConfig_setTargetGuidExtractionSetting: return "AgentConfig_setTargetGuidExtractionSetting";
						case AgentConfig_setTargetUserIdExtractionSetting: return "AgentConfig_setTargetUserIdExtractionSetting";
						case AgentConfig_setApplyPendingTargetGuidExtractionSetting: return "AgentConfig_setApplyPendingTargetGuidExtractionSetting";
						case AgentConfig_setApplyPendingTargetUserIdExtractionSetting: return "AgentConfig_setApplyPendingTargetUserIdExtractionSetting";
						case AgentConfig_setPendingAdvancedAgentOptions: return "AgentConfig_setPendingAdvancedAgentOptions";
						case AgentConfig_setFrontEndMonitoringSetting: return "AgentConfig_setFrontEndMonitoringSetting";
						case AgentConfig_setAdvancedConfig: return "AgentConfig_setAdvancedConfig";
						case AgentConfig_getAriesConf: return "AgentConfig_getAriesConf";
						case AgentConfig_setAriesConf: return "AgentConfig_setAriesConf";
						case AgentConfig_getAgentOwnConfig: return "AgentConfig_getAgentOwnConfig";
						case AgentConfig_getAppliedConfig: return "AgentConfig_getAppliedConfig";
					}
					break;
				case AgentModule:
					switch (level2) {
						case AgentModule_reloadRt: return "AgentModule_reloadRt";
						case AgentModule_reloadCtr: return "AgentModule_reloadCtr";
						case AgentModule_upload: return "AgentModule_upload";
					}
					break;
				case AgentCheck:
					switch (level2) {
						case AgentCheck_jar: return "AgentCheck_jar";
						case AgentCheck_env: return "AgentCheck_env";
					}
					break;
				case AgentNowStat:
					switch (level2) {
						case AgentNowStat_files: return "AgentNowStat_files";
						case AgentNowStat_sockets: return "AgentNowStat_sockets";
						case AgentNowStat_sockets_single: return "AgentNowStat_sockets_single";
						case AgentNowStat_sockets_newStack: return "AgentNowStat_sockets_newStack";
						case AgentNowStat_sockets_stackClear: return "AgentNowStat_sockets_stackClear";
						case AgentNowStat_collections: return "AgentNowStat_collections";
						case AgentNowStat_collections_single: return "AgentNowStat_collections_single";
						case AgentNowStat_collections_newStack: return "AgentNowStat_collections_newStack";
						case AgentNowStat_collections_newStackAll: return "AgentNowStat_collections_newStackAll";
						case AgentNowStat_collections_stackClear: return "AgentNowStat_collections_stackClear";
						case AgentNowStat_collections_setCtrValue: return "AgentNowStat_collections_setCtrValue";
						case AgentNowStat_collections_setCtrValueInMemory: return "AgentNowStat_collections_setCtrValueInMemory";
						case AgentNowStat_class_types: return "AgentNowStat_class_types";
						case AgentNowStat_disassembled_class: return "AgentNowStat_disassembled_class";
						case AgentNowStat_download_class: return "AgentNowStat_download_class";
						case AgentNowStat_invalid_resource_modification_check_directories: return "AgentNowStat_invalid_resource_modification_check_directories";						
					}
					break;
				case AgentInfo:
					switch (level2) {						
						case AgentInfo_getPendingUpgradeInfo: return "AgentInfo_getPendingUpgradeInfo";
						case AgentInfo_getLogList: return "AgentInfo_getLogList";
						case AgentInfo_getLog: return "AgentInfo_getLog";
						case AgentInfo_searchLoadedClassAsList: return "AgentInfo_searchLoadedClassAsList";
						case AgentInfo_searchChildLoadedClassNodes: return "AgentInfo_searchChildLoadedClassNodes";
						case AgentInfo_searchClassFromDirectoryOrFile: return "AgentInfo_searchClassFromDirectoryOrFile";
						case AgentInfo_searchModifiedFile: return "AgentInfo_searchModifiedFile";
						case AgentInfo_getLogListByPeriod: return "AgentInfo_getLogListByPeriod";
						case AgentInfo_isPendingAdvancedAgentOptions: return "AgentInfo_isPendingAdvancedAgentOptions";
						case AgentInfo_getDiskUsageByFileSystem: return "AgentInfo_getDiskUsageByFileSystem";
						case AgentInfo_getConfigFileList: return "AgentInfo_getConfigFileList";
						case AgentInfo_getConfigFile: return "AgentInfo_getConfigFile";
					}
					break;
				case ServerInfo:
					switch (level2) {
						case ServerInfo_getDataServerVersion: return "ServerInfo_getDataServerVersion";
					}
					break;
				case ServletFilter:
					switch (level2) {
						case ServletFilter_list: return "ServletFilter_list";
						case ServletFilter_save: return "ServletFilter_save";
					}
					break;
				case ActiveService:
					switch (level2) {
						case ActiveService_list: return "ActiveService_list";
						case ActiveService_detail: return "ActiveService_detail";
						case ActiveService_threadkill: return "ActiveService_threadkill";
						case ActiveService_getProfiles: return "ActiveService_getProfiles";
						case ActiveService_interrupt: return "ActiveService_interrupt";
						case ActiveService_priority_change: return "ActiveService_priority_change";
						case ActiveService_suspend: return "ActiveService_suspend";
						case ActiveService_resume: return "ActiveService_resume";
					}
					break;
				case EventData:
					switch (level2) {
						case EventData_getCurrentObjectIconEventLevelStatus: return "EventData_getCurrentObjectIconEventLevelStatus";
					}
					break;
				case RealtimeData:
					switch (level2) {
						case RealtimeData_lastAll: return "RealtimeData_lastAll";
						case RealtimeData_last4mx: return "RealtimeData_last4mx";
						case RealtimeData_last4storekey: return "RealtimeData_last4storekey";
						case RealtimeData_last4multiStorekey: return "RealtimeData_last4multiStorekey";
						case RealtimeData_loadSeries: return "RealtimeData_loadSeries";
						case RealtimeData_loadMiltiSeries: return "RealtimeData_loadMiltiSeries";
						case RealtimeData_5min: return "RealtimeData_5min";
					}
					break;
				case VisitUserData:
					switch (level2) {
						case VisitUserData_realtime: return "VisitUserData_realtime";
						case VisitUserData_database: return "VisitUserData_database";
					}
					break;
				case StandardDB:
					switch (level2) {
						case StandardDB_1min: return "StandardDB_1min";
						case StandardDB_1hour: return "StandardDB_1hour";
						case StandardDB_5min: return "StandardDB_5min";
						case StandardDB_oids: return "StandardDB_oids";
						case StandardDB_month1hour: return "StandardDB_month1hour";
						case StandardDB_multiQuery: return "StandardDB_multiQuery";
						case StandardDB_getMergedDataGroupByInterval: return "StandardDB_getMergedDataGroupByInterval";
						case StandardDB_getObjectRankListOrderByMergedData: return "StandardDB_getObjectRankListOrderByMergedData";
						case StandardDB_searchForSummary: return "StandardDB_searchForSummary";
					}
					break;
				case ScalarData:
					switch (level2) {
						case ScalarData_visitDay: return "ScalarData_visitDay";
						case ScalarData_visitHour: return "ScalarData_visitHour";
						case ScalarData_visitDayInMonth: return "ScalarData_visitDayInMonth";
						case ScalarData_hitDay: return "ScalarData_hitDay";
						case ScalarData_event: return "ScalarData_event";
						case ScalarData_cafDay: return "ScalarData_cafDay";
						case ScalarData_monthPeakVisitDay: return "ScalarData_monthPeakVisitDay";
						case ScalarData_monthPeakHitDay: return "ScalarData_monthPeakHitDay";						
					}
					break;
				case TextData:
					switch (level2) {
						case TextData_service: return "TextData_service";
						case TextData_sql: return "TextData_sql";
						case TextData_txcall: return "TextData_txcall";
						case TextData_error: return "TextData_error";
						case TextData_method: return "TextData_method";
						case TextData_userId: return "TextData_userId";
						case TextData_browser: return "TextData_browser";
						case TextData_search: return "TextData_search";

					}
					break;
				case SimpleDBA:
					switch (level2) {
						case SimpleDBA_realtime: return "SimpleDBA_realtime";
						case SimpleDBA_active: return "SimpleDBA_active";
						case SimpleDBA_delta: return "SimpleDBA_delta";
						case SimpleDBA_service: return "SimpleDBA_service";
						case SimpleDBA_serviceSql: return "SimpleDBA_serviceSql";
						case SimpleDBA_serviceTxcall: return "SimpleDBA_serviceTxcall";
						case SimpleDBA_sla: return "SimpleDBA_sla";
						case SimpleDBA_sdumpList: return "SimpleDBA_sdumpList";
						case SimpleDBA_sdumpData: return "SimpleDBA_sdumpData";
						case SimpleDBA_visit: return "SimpleDBA_visit";
						case SimpleDBA_text: return "SimpleDBA_text";
						case SimpleDBA_xview: return "SimpleDBA_xview";
						case SimpleDBA_standard: return "SimpleDBA_standard";
						case SimpleDBA_daily: return "SimpleDBA_daily";
					}
					break;
				case DBManager:
					switch (level2) {
						case DBManager_realtime: return "DBManager_realtime";
						case DBManager_standard: return "DBManager_standard";
						
					}
					break;
				case DeltaViewData:
					switch (level2) {
						case DeltaViewData_realtime: return "DeltaViewData_realtime";
						case DeltaViewData_database: return "DeltaViewData_database";
						case DeltaViewData_databaseKeys: return "DeltaViewData_databaseKeys";
					}
					break;
				case XViewData:
					switch (level2) {
						case XViewData_profile: return "XViewData_profile";
						case XViewData_searchAll: return "XViewData_searchAll";
						case XViewData_searchAllWithText: return "XViewData_searchAllWithText";
						case XViewData_searchByTxid: return "XViewData_searchByTxid";
						case XViewData_searchWithTextByTxid: return "XViewData_searchWithTextByTxid";
						case XViewData_searchByKeys: return "XViewData_searchByKeys";
						case XViewData_searchWithTextByKeys: return "XViewData_searchWithTextByKeys";
						case XViewData_searchByGuid: return "XViewData_searchByGuid";
						case XViewData_searchByLogin: return "XViewData_searchByLogin";
						case XViewData_searchByTerm: return "XViewData_searchByTerm";
						case XViewData_realtime: return "XViewData_realtime";
						case XViewData_realtimeWithText: return "XViewData_realtimeWithText";
					}
					break;
				case FrontEndMeasure:
					switch (level2) {
						case FrontEndMeasure_searchByTxId: return "FrontEndMeasure_searchByTxId";
					}
					break;
				case CafManager:
					switch (level2) {
						case CafManager_pathname: return "CafManager_pathname";
						case CafManager_cafname: return "CafManager_cafname";
						case CafManager_list: return "CafManager_list";
						case CafManager_save: return "CafManager_save";
						case CafManager_deleteCaf: return "CafManager_deleteCaf";
						case CafManager_deletePath: return "CafManager_deletePath";
					}
					break;
				case EventRule:
					switch (level2) {
						case EventRule_getCommonErrorEventRuleList: return "EventRule_getCommonErrorEventRuleList";
						case EventRule_setCommonErrorEventRule: return "EventRule_setCommonErrorEventRule";
						case EventRule_setIndividualErrorEventRule: return "EventRule_setIndividualErrorEventRule";
						case EventRule_removeIndividualErrorEventRule: return "EventRule_removeIndividualErrorEventRule";
						case EventRule_getIndividualErrorEventRuleList: return "EventRule_getIndividualErrorEventRuleList";
						case EventRule_getCommonMetricEventRuleList: return "EventRule_getCommonMetricEventRuleList";
						case EventRule_setCommonMetricEventRule: return "EventRule_setCommonMetricEventRule";
						case EventRule_removeCommonMetricEventRule: return "EventRule_removeCommonMetricEventRule";
						case EventRule_getIndividualMetricEventRuleList: return "EventRule_getIndividualMetricEventRuleList";
						case EventRule_setIndividualMetricEventRule: return "EventRule_setIndividualMetricEventRule";
						case EventRule_removeIndividualMetricEventRule: return "EventRule_removeIndividualMetricEventRule";
					}
					break;
				case SLARule:
					switch (level2) {
						case SLARule_list: return "SLARule_list";
						case SLARule_save: return "SLARule_save";
						case SLARule_delete: return "SLARule_delete";
					}
					break;
				case BadResponseRule:
					switch (level2) {
						case BadResponseRule_list: return "BadResponseRule_list";
						case BadResponseRule_save: return "BadResponseRule_save";
						case BadResponseRule_delete: return "BadResponseRule_delete";
						case BadResponseRule_saveConfig: return "BadResponseRule_saveConfig";
					}
					break;
				case BizGroup:
					switch (level2) {
						case BizGroup_list: return "BizGroup_list";
						case BizGroup_getTreeTable: return "BizGroup_getTreeTable";
						case BizGroup_saveBulk: return "BizGroup_saveBulk";
						case BizGroup_names: return "BizGroup_names";
						case BizGroup_shortNames: return "BizGroup_shortNames";
						case BizGroup_level1Oids: return "BizGroup_level1Oids";
						case BizGroup_dailyList: return "BizGroup_dailyList";
						case BizGroup_setTreeTable: return "BizGroup_setTreeTable";
						case BizGroup_validateTreeTable: return "BizGroup_validateTreeTable";
					}
					break;
				case DeltaRule:
					switch (level2) {
						case DeltaRule_list: return "DeltaRule_list";
						case DeltaRule_save: return "DeltaRule_save";
						case DeltaRule_delete: return "DeltaRule_delete";
						case DeltaRule_enable: return "DeltaRule_enable";
					}
					break;
				case AgentHeap:
					switch (level2) {
						case AgentHeap_gcInfo: return "AgentHeap_gcInfo";
						case AgentHeap_memPool: return "AgentHeap_memPool";
						case AgentHeap_data: return "AgentHeap_data";
					}
					break;
				case AgentThread:
					switch (level2) {
						case AgentThread_list: return "AgentThread_list";
						case AgentThread_detail: return "AgentThread_detail";
					}
					break;
				case JvmTiJni:
					switch (level2) {
						case JvmTiJni_topLoadedClasses: return "JvmTiJni_topLoadedClasses";
						case JvmTiJni_topLoadedObjects: return "JvmTiJni_topLoadedObjects";
						case JvmTiJni_topLoadedObjectsLimit: return "JvmTiJni_topLoadedObjectsLimit";
						// Matches by value like every other case; the space before the colon has
						// no effect.
						case JvmTiJni_dumpHeap : return "JvmTiJni_dumpHeap";
						case JvmTiJni_loadRealtimeDumpData: return "JvmTiJni_loadRealtimeDumpData";
					}
					break;
				case ServerThread:
					switch (level2) {
						case ServerThread_list: return "ServerThread_list";
						case ServerThread_detail: return "ServerThread_detail";
						case ServerThread_detailList: return "ServerThread_detailList";
					}
				break;
				case ServerMonDB:
					switch (level2) {
						case ServerMonDB_read: return "ServerMonDB_read";
					}
					break;
				case Statistics:
					switch (level2) {
						case Statistics_crud: return "Statistics_crud";
						case Statistics_hitDay: return "Statistics_hitDay";
						case Statistics_visitDay: return "Statistics_visitDay";
						case Statistics_appls: return "Statistics_appls";
						case Statistics_sqls: return "Statistics_sqls";
						case Statistics_txcalls: return "Statistics_txcalls";
						case Statistics_applHour: return "Statistics_applHour";
						case Statistics_applDay: return "Statistics_applDay";
						case Statistics_sqlHour: return "Statistics_sqlHour";
						case Statistics_sqlDay: return "Statistics_sqlDay";
						case Statistics_txcallHour: return "Statistics_txcallHour";
						case Statistics_txcallDay: return "Statistics_txcallDay";
						case Statistics_applSql: return "Statistics_applSql";
						case Statistics_applTxcall: return "Statistics_applTxcall";
						case Statistics_sqlAppl: return "Statistics_sqlAppl";
						case Statistics_txcallAppl: return "Statistics_txcallAppl";
						case Statistics_serviceNameSearch: return "Statistics_serviceNameSearch";
						case Statistics_serviceDBSearch: return "Statistics_serviceDBSearch";
						case Statistics_getErrorCount: return "Statistics_getErrorCount";
						case Statistics_getErrorCountGroupByInterval: return "Statistics_getErrorCountGroupByInterval";
						case Statistics_getErrorCountGroupByObject: return "Statistics_getErrorCountGroupByObject";
						case Statistics_getErrorCountGroupByErrorType: return "Statistics_getErrorCountGroupByErrorType";
						case Statistics_getErrorCountGroupByObjectAndErrorTypeOrderByCount: return "Statistics_getErrorCountGroupByObjectAndErrorTypeOrderByCount";
						case Statistics_getEventCount: return "Statistics_getEventCount";
						case Statistics_getEventCountGroupByInterval: return "Statistics_getEventCountGroupByInterval";
						case Statistics_getEventList: return "Statistics_getEventList";
						case Statistics_getEventCountGroupByObject: return "Statistics_getEventCountGroupByObject";
						case Statistics_getEventCountGroupByType: return "Statistics_getEventCountGroupByType";
						case Statistics_getEventCountGroupByLevel: return "Statistics_getEventCountGroupByLevel";
						case Statistics_getEventCountOrderByCount: return "Statistics_getEventCountOrderByCount";
						case Statistics_getMergedServiceRecordGroupByNameOrderByField: return "Statistics_getMergedServiceRecordGroupByNameOrderByField";
						case Statistics_getMetricProgressForPerformanceBrowser: return "Statistics_getMetricProgressForPerformanceBrowser";
					}
				break;
				case LicenseKey:
					switch (level2) {
						case LicenseKey_list: return "LicenseKey_list";
						case LicenseKey_save: return "LicenseKey_save";
						case LicenseKey_delete: return "LicenseKey_delete";
						case LicenseKey_apply: return "LicenseKey_apply";
						case LicenseKey_reload: return "LicenseKey_reload";
					}
					break;
				case Topology:
					switch (level2) {
						case Topology_getRemoteCallExistenceInLastAmountOfTime: return "Topology_getRemoteCallExistenceInLastAmountOfTime";
					}
					break;
				case ServerUpgrade:
					switch (level2) {
						case ServerUpgrade_upgrade: return "ServerUpgrade_upgrade";
					}
					break;
				// Group code 1, the smallest; its sub-codes 1 and 2 are looked up like any other
				// group.
				case Session:
					switch (level2) {
						case Session_CreateAgentSession: return "Session_CreateAgentSession";
						case Session_CreateViewSession: return "Session_CreateViewSession";
					}
					break;
				case AgentTextControl:
					switch (level2) {
						case AgentTextControl_reset: return "AgentTextControl_reset";
					}
					break;
				case AgentDataPut:
					switch (level2) {
						case AgentDataPut_putRecord: return "AgentDataPut_putRecord";
						case AgentDataPut_putRawRecord: return "AgentDataPut_putRawRecord";
					}
					break;
				case RepetitiveCallObservation:
					switch (level2) {
						case RepetitiveCallObservation_getSummary: return "RepetitiveCallObservation_getSummary";
					}
					break;	
			}
			// Fallback for every pair not listed above, including group or sub-code 0.
			return "";
		}
		
		/// <summary>
		/// Shifts the group code 16 bits up and ORs in the sub-code. A byte sub-code only fills
		/// bits 0 to 7, so there is no carry, and any group code from 0 to 32767 gives a
		/// non-negative int (32767 &lt;&lt; 16 = 2147418112). For example, (632, 20) gives 41418752
		/// | 20 = 41418772, the key for AgentThread_detail.
		/// </summary>
		public static int GetCommandKey(InputPacketData p) {
			return (p.Cmdkey << 16) | p.Subkey;
		}
				
		/// <summary>
		/// BitConverter.ToString writes each byte as two uppercase hex digits, with hyphens between
		/// bytes, so n bytes become 3n − 1 characters. Results of 1000 characters or more are cut
		/// to the first 1000. For example, 333 bytes give 998 characters and stay whole, while 334
		/// bytes give 1001 characters and are cut to end with the first digit of the 334th byte.
		/// The buffer must hold at least length bytes, and length is narrowed to int.
		/// </summary>
		public static string GetBytesDump(byte[] buffer, long length) {
			string hex = BitConverter.ToString(buffer, 0, (int) length);
	
			// Caps the size of each trace log line; the expected-dump comparison in process sees
			// this same cut string.
			if (hex.Length >= 1000) {
				return hex.Substring(0, 1000);
			}
	
			return hex;
		}
	}
}
