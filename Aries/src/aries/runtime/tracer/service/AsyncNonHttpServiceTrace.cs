/*
 * Traces a non-HTTP service call whose start and end arrive as separate calls. startService builds
 * an ActiveObject, registers it in _activeMeter under its context id, notifies the service adapter
 * and counts an arrival. endTrace later looks that object up by the id carried in an
 * AsyncNonHttpContext, sends its profile, and builds and sends a transaction record from the
 * popped thread profile's timing. The two calls share state only through _activeMeter, so endTrace
 * returns early unless an object is open under the same id. Adapter failures are logged at debug
 * level and do not stop the trace.
 */
using System.Diagnostics.CodeAnalysis;
using aries.lang.@record;
using aries.lang.profile;
using aries.control;
using aries.@extension;
using aries.core;
using aries.util;
using aries.runtime.tracer.impl;

namespace aries.runtime.tracer.service
{

    public class AsyncNonHttpServiceTrace : SuperTrace
    {
        /// <summary>
        /// Status value written to the ActiveObject as the last step of startService.
        /// </summary>
        private const int ASYNC_NONHTTPSERVICE_START = 20;
        /// <summary>
        /// Point kind passed to CreatePoint when endTrace builds the closing view point.
        /// </summary>
        private const int POINT_SERVICE_OUT = 4;

        /// 
        /// singleton instance
        /// 
        [AllowNull]
        private static readonly AsyncNonHttpServiceTrace _instance;
        /// <summary>
        /// Stays null if the constructor call in the static constructor threw, because that
        /// exception is swallowed.
        /// </summary>
        public static AsyncNonHttpServiceTrace Instance => _instance;

        static AsyncNonHttpServiceTrace()
        {
            try
            {
                _instance = new AsyncNonHttpServiceTrace();
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Order matters here: the name is resolved and Initialize runs before the tier callback
        /// and _activeMeter.open, so both see a named, initialized object. The object stays in the
        /// meter until endTrace closes it by context id.
        /// </summary>
        public ActiveObject startService(int contextId, RemoteCallTypeDef callType, int crcOrgClassMethod, string orgClassMethod, string serviceName, Base.Parameter parameter, ProfileServiceImpl.ProcessTierCallDelegate processTierCallFunc, object tierParameter)
        {
            ActiveObject ao = ActiveObject.Create();

            // A null result becomes "unknown"; the adapter's start call below still receives the
            // raw serviceName, not this resolved one.
            string serviceName0 = adapter.ProfileAdapter.ServiceName.getServiceName(serviceName, parameter);
            ao.ServiceName = serviceName0 == null ? "unknown" : serviceName0;
            ao.Initialize(crcOrgClassMethod, contextId);
            ao.CheckIgnoreDbcTraceUrl();

            // The tier callback runs only when multi-tier tracing is enabled and a callback was
            // supplied; tierParameter is handed to it as given.
            if (ConfValue.s_enable_multi_tier_trace && processTierCallFunc != null)
            {
                processTierCallFunc(ao, tierParameter);
            }
            // Registered under ao.ContextId; endTrace can reach this object only through that same
            // id.
            _activeMeter.open(ao.ContextId, ao);

            try
            {
                adapter.ProfileAdapter.NonHttpService.start(serviceName, parameter, ao);
                AgentText.addServiceName(ao.ServiceHash, ao.ServiceName);
            }
            catch (System.Exception e)
            {
                Base.Logger.debug("COM004", "ServiceAdapter Exception: " + e.ToString(), true);
            }

            // Counted after the adapter block, so an arrival is recorded even when the adapter
            // threw.
            AgentThroughputMeter.IncrementArrival();
            ao.status = ASYNC_NONHTTPSERVICE_START;

            return ao;
        }

        /// <summary>
        /// Returns silently when ctx is not an AsyncNonHttpContext, when nothing is open under its
        /// id, or when no thread profile is popped. rtn and tw go to the adapter's end hook, and tw
        /// also feeds the error profile.
        /// </summary>
        public void endTrace(object? rtn, object? ctx, System.Exception? tw)
        {
            if (!(ctx is ProfileServiceImpl.AsyncNonHttpContext asyncCtx))
            {
                return;
            }
            int contextId = asyncCtx.ContextId;
            ///////////////////////////////////////////////////////////////////
            try
            {
                ActiveObject? ao = (ActiveObject?)_activeMeter.close(contextId);
                if (ao == null)
                {
                    return;
                }
                releasePlc(ao);

                //////////////////////////////////////////////////////////////////////

                try
                {
                    adapter.ProfileAdapter.NonHttpService.end(rtn, ao, tw);
                }
                catch (System.Exception e)
                {
                    Base.Logger.debug("COM004", "ServiceAdapter Exception: " + e.ToString(), true);
                }
                SuperTrace.AddServiceErrorProfile(ao, tw);

                PiMethod? piMethod = SuperTrace.PopThreadProfile(ao);

                // Sent before the null check below, so the profile goes out even when no
                // transaction record follows.
                NetworkCommand.SendProfile(ao);

                if (piMethod == null)
                {
                    return;
                }
                //performance
                long threadCpuTime = piMethod.Cpu;
                long endTime = piMethod.endTime;
                long age = piMethod.Time;

                // The popped profile's CPU time, end time and elapsed time become the point's
                // measures.
                XViewPointRecord vp = ao.CreatePoint(
                    POINT_SERVICE_OUT, endTime, age, threadCpuTime);

                // The login is stored as a hash on the point, and the text is registered with
                // AgentText under that hash.
                if (!string.IsNullOrEmpty(ao.login))
                {
                    vp.UserHash = AriesCRC32.hash(ao.login);
                    AgentText.addLogin(vp.UserHash, ao.login);
                }
                if (ao.guid != null)
                {
                    vp.Guid = System.Text.Encoding.ASCII.GetBytes(ao.guid);
                }

                // Incoming call info is attached only in topology mode and when incomigType is
                // NONE.
                if (ConfValue.s_topology_mode && ao.incomigType == IncomigOutgoingDef.NONE)
                {
                    vp.IncomingRemoteCallInfo = IncomingRemoteCallInfo.createService(ao.ServiceCallType, ao.incomingKey, ao.incomingSid, ao.incomingAgentId);
                }
                vp.ErrorTypeOrZero = ao.error_type_or_zero;

                try
                {
                    adapter.ProfileAdapter.NonHttpService.interceptServicePerformance(vp);
                }
                catch (System.Exception e)
                {
                    Base.Logger.debug("COM004", "ServiceAdapter Exception: " + e.ToString(), true);
                }

                // The point becomes one list entry inside a transaction record sent at low,
                // losable priority.
                RawRecord rr = new RawRecord(AgentSendPriority.LOSABLE_LOW, RootRawDataType.TRANSACTION);
                RawRecord rst = RawRecord.CreateFromXViewData(vp);
                rr.WriteListRecord(rst);

                NetworkCommand.SendRawRecord(rr);
                // Reached only after the send; any exception in this block is swallowed, so a
                // failure earlier skips this count.
                AgentThroughputMeter.IncrementServiced();
            }
            catch (System.Exception)
            {
            }
        }


    }
}
