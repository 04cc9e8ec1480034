/*
 * Holds the string codes the agent attaches to its log entries, grouped by prefix: agent-level
 * conditions, components, SQL, performance, parser and command handlers. Each one is a public
 * const that callers such as AppConfig pass straight to Logger.info or Logger.debug as the first
 * argument. No method or shared state is involved.
 */
using lorroren.extension;
using lorroren.lang;
using lorroren.Base;
using lorroren.runtime;
using lorroren.rewriter;
using System.Windows;

namespace lorroren.Base
{
    /// <summary>
    /// Because these are const, their values are copied into each assembly that uses them when it
    /// is compiled. A changed value only reaches callers that are rebuilt, and anything that
    /// matches logs by code text must change together with it.
    /// </summary>
    public class AgentLogCodeDef
    {
        /// <summary>
        /// AppConfig uses CannotLoadConf from this group when refreshConfiguration throws while
        /// loading the local file.
        /// </summary>
        public const string CannotConnectToDataServer = "AN001";
        public const string NoAgentSpecified = "AN002";
        public const string NoHostIDSpecified = "AN003";
        public const string CannotLoadConf = "AN005";
        public const string SessionFailed = "AN006";
        public const string CompileErrorOnAdapter = "AN007";
        public const string NoCtorOnAdapter = "AN008";
        public const string FailedExtensionAdapter = "AN009";
        public const string FailedAspNetCoreExtension = "AN010";
        public const string PacketDropped = "AN011";
        public const string EventHandlerRunError = "AN012";
        public const string UrlReplaceRunError = "AN013";
        public const string FailedNet45Extension = "AN014";
        /// <summary>
        /// DebugInfo is the code AppConfig uses when it logs a change of server host, port, domain
        /// or encryption.
        /// </summary>
        public const string DebugInfo = "ANF001";
        public const string VerboseInfo = "ANF002";
        public const string GeneralError = "ANF003";

        // COM
        public const string Comp_NetManager = "COM001";
        public const string Comp_Socket = "COM002";
        /// <summary>
        /// AppConfig logs under Comp_Configuration for config loads, invalid lines and IP filter
        /// output. CanMonitor writes the same value as the literal "COM003", so both must change
        /// together.
        /// </summary>
        public const string Comp_Configuration = "COM003";
        public const string Comp_ServiceAdapter = "COM004";
        public const string Comp_ServiceTrace = "COM005";
        public const string Comp_ServiceDumpWorker = "COM006";
        public const string Comp_Receiver = "COM007";
        public const string Comp_RuntimeMain = "COM008";
        public const string Comp_AgentText = "COM009";
        public const string Comp_AgentThroughputMeter = "COM010";
        public const string Comp_ActiveServiceSummary = "COM011";
        public const string Comp_Responder = "COM012";
        public const string Comp_Scheduler = "COM013";
        public const string Comp_ThreadDumper = "COM014";
        public const string Comp_InternalModuleExtension = "COM015";
        public const string Comp_AgentCheck = "COM016";

        // CLR
        public const string Comp_ClrExtension = "CLR001";

        // REH
        public const string Comp_ResourceHistory = "REH001";

        public const string Comp_Batch = "BATCH1";

        // SQL:
        public const string Sql_SqlGetValue = "SQL001";

        // PLC:
        public const string PLC_Rejected = "PLC";

        public const string PerfHandler = "PERF000";
        public const string PerfHandler_HeapUsage = "PERF001";
        public const string PerfCounter = "PERF002";

        /// <summary>
        /// AppConfig passes "Diag" as a literal rather than through this constant, so changing the
        /// value here would not reach those calls.
        /// </summary>
        public const string Agent_DiagInfo = "Diag";

        // Parser: B0
        public const string SqlParser_InvalidInlineParameter = "B018";

        // CM: CM1, CM5(ActiveService), CM6, CM7
        public const string CommandHandler_AgentControl = "CM100";
        public const string CommandHandler_AgentPendingConfig = "CM105";
        public const string CommandHandler_AgentConfig = "CM120";
        public const string CommandHandler_AgentModule = "CM140";
        public const string CommandHandler_AgentCheck = "CM150";
        public const string CommandHandler_AgentNowStat = "CM160";
        public const string CommandHandler_AgentInfo = "CM170";
        public const string CommandHandler_ActiveService = "CM500";
        public const string CommandHandler_AgentThread = "CM632";
        public const string CommandHandler_AgentTextControl = "CM721";
        public const string CommandHandler_RepetitiveCallObservation = "CM738";
    }
}
