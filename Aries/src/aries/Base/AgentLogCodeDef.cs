/*
 * Defines the string codes that tag agent log lines. Callers pass one of these to Logger or
 * ILogger as the code argument, and LogImpl prints a non-empty code in square brackets after the
 * process id and time. The prefixes group the codes by area: AN for agent-level failures, ANF for
 * general debug, verbose and error output, COM, CLR, REH and BATCH for components, PERF for
 * performance handling, and CM for command handlers.
 */
namespace aries.Base
{
    /// <summary>
    /// Holds only constants, so every value is compiled into the code that uses it and a changed
    /// value needs those callers rebuilt.
    /// </summary>
    public class AgentLogCodeDef
    {
        public const string CannotConnectToDataServer = "AN001";

        public const string NoAgentSpecified = "AN002";

        public const string NoHostIDSpecified = "AN003";

        /// <summary>
        /// configuration loading error
        /// </summary>
        public const string CannotLoadConf = "AN005";

        /// <summary>
        /// beginning a new session is failed
        /// </summary>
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
        /// Logger.info(string) with no code argument uses this code, so untagged informational
        /// messages carry it.
        /// </summary>
        public const string DebugInfo = "ANF001";

        public const string VerboseInfo = "ANF002";

        public const string GeneralError = "ANF003";

        /// <summary>
        /// The Comp_ codes name the component a message comes from, not a kind of failure.
        /// </summary>
        public const string Comp_NetManager = "COM001";

        public const string Comp_Socket = "COM002";

        public const string Comp_Configuration = "COM003";

        public const string Comp_ServiceAdapter = "COM004";

        public const string Comp_ServiceTrace = "COM005";

        /// <summary>
        /// dump worker error
        /// </summary>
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

        public const string Comp_ClrExtension = "CLR001";

        public const string Comp_ResourceHistory = "REH001";

        public const string Comp_Batch = "BATCH1";

        public const string Sql_SqlGetValue = "SQL001";

        /// <summary>
        /// rejection by probe level configuration
        /// </summary>
        public const string PLC_Rejected = "PLC";

        public const string PerfHandler = "PERF000";

        public const string PerfHandler_HeapUsage = "PERF001";

        public const string PerfCounter = "PERF002";

        public const string Agent_DiagInfo = "Diag";

        public const string SqlParser_InvalidInlineParameter = "B018";

        /// <summary>
        /// Each CommandHandler_ code reuses the CM number of the command it handles, so log lines
        /// can be matched to commands.
        /// </summary>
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
