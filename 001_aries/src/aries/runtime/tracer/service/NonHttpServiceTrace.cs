/*
 * Traces non-HTTP service calls in two steps. startService builds an ActiveObject, names it, and
 * returns null if the name matches the URL ignore rules. Otherwise it may apply tier-call data and
 * registers the object in _activeMeter under its ContextId. endTrace closes the entry keyed by the
 * current thread id, falling back to the batch context. It then runs the plug-in end hook, records
 * any error, pops and sends the thread profile, and finally sends one performance record through
 * sendXViewPoint.
 */
using System;
using System.Text;
using aries.core;
using aries.control;
using aries.extension;
using aries.lang.record;
using aries.lang.profile;
using aries.Base;
using aries.lang.var;
using aries.io;
using System.Threading;
using System.Web;
using aries.util;
using aries.extension;
using aries.runtime.tracer.adapter;
using aries.runtime.tracer.impl;

namespace aries.runtime.tracer.service
{
    /// <summary>
    ///  DotNet에서는 Nonhttp Service는 대표적으로 remoting이 있다.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    public class NonHttpServiceTrace : SuperTrace
    {
        private static readonly NonHttpServiceTrace _instance;
        public static NonHttpServiceTrace Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// If construction throws, the exception is discarded and Instance returns null.
        /// </summary>
        static NonHttpServiceTrace()
        {
            // Gets or create the static instance
            try
            {
                _instance = new NonHttpServiceTrace();
            }
            catch (Exception ignore)
            {

            }
        }

        public ActiveObject startService(RemoteCallTypeDef callType, int crcOrgClassMethod, String jap, String serviceName, aries.Base.Parameter parameter,
             ProfileServiceImpl.ProcessTierCallDelegate processTierCallFunc, object tierParameter)
        {
            ActiveObject activeObject = ActiveObject.Create();

            string sn = ProfileAdapter.ServiceName.getServiceName(serviceName, parameter);
            // A null name from the adapter becomes "unknown", so the ignore check below never
            // receives null.
            activeObject.ServiceName = sn == null ? "unknown" : sn;

            // The login is read only for WCF calls, and only when an HttpContext with a User
            // exists; any failure leaves login unset.
            if (callType == RemoteCallTypeDef.WCF)
            {
                try
                {
                    HttpContext ctx = HttpContext.Current;
                    if (ctx != null && ctx.User != null)
                    {
                        activeObject.login = HttpContext.Current.User.Identity.Name;
                    }
                }
                catch
                {
                }
            }

            // Applies the HTTP ignore rules (suffix, exact match, prefix) to the service name.
            // Returning here comes before Initialize and registration, so nothing is left open for
            // endTrace.
            if (HttpServiceTrace.checkIgnoreUriRequest(activeObject.ServiceName))
            {
                return null;
            }

            activeObject.Initialize(crcOrgClassMethod, 0);

            activeObject.CheckIgnoreDbcTraceUrl();

            //
            // http w/ TierCall trace (for httpclient)
            //
            if (ConfValue.s_enable_multi_tier_trace && processTierCallFunc != null)
            {
                // Runs only when multi-tier tracing is enabled and a delegate was supplied;
                // tierParameter is passed through unchanged.
                processTierCallFunc(activeObject, tierParameter);
            }

            //
            // ActiveObject 등록 - start
            //
            _activeMeter.open(activeObject.ContextId, activeObject);

            // 기본 Profiler Plug-in 호출
            try
            {
                ProfileAdapter.NonHttpService.start(serviceName, parameter, activeObject);
                // Shares the try with the plug-in start, so if start throws, the name is not
                // registered here. sendXViewPoint registers it again only when
                // service_name_changed is set.
                AgentText.addServiceName(activeObject.ServiceHash, activeObject.ServiceName);
            }
            catch (Exception pe)
            {
                Logger.debug("COM004", "ServiceAdapter Exception: " + pe.ToString(), true);
            }

            AgentThroughputMeter.IncrementArrival();
            activeObject.status = 20;
            return activeObject;
        }

        public void endTrace(object rtn, object a, Exception tw)
        {
            // 기본 Profiler Plug-in 호출별도로 구현할 필요는 없다.

            try
            {
                Thread curThread = Thread.CurrentThread;

                // Looks up by the current thread id rather than by a passed context. When no entry
                // is found, the batch context is used instead, and if that is also null nothing is
                // sent.
                ActiveObject activeObject = (ActiveObject)_activeMeter.close(ProfilerInterop.GetThisThreadId());
                if (activeObject == null)   // not sent to parent side
                {
                    activeObject = aries.extension.Batch.GetContext();
                    if (activeObject == null)
                        return;
                }

                // Runs before the plug-in end hook and before the profile is popped.
                releasePlc(activeObject);

                try
                {
                    ProfileAdapter.NonHttpService.end(rtn, activeObject, tw);
                }
                catch (Exception pe)
                {
                    Logger.debug("COM004", "ServiceAdapter Exception: " + pe.ToString(), true);
                }

                AddServiceErrorProfile(activeObject, tw);

                // PROFILE에 기록된 PLC를 금회 TX의 ID FIX시간과 금회 TX ID로 매핑 (이 후에는 PLC객체는 반환된다.)
                // 매핑이후에는  PLC객체는 반환된다.
                PiMethod serviceMethod = PopThreadProfile(activeObject);

                //profile data를 전송한다.
                NetworkCommand.SendProfile(activeObject);

                //MethodPerformance 를 전송한다.
                sendXViewPoint(activeObject, serviceMethod);

                AgentThroughputMeter.IncrementServiced();


            }
            catch (Exception e)
            {
                Logger.debug("COM005", e.ToString(), true);
            }
        }

        private void sendXViewPoint(ActiveObject o, PiMethod serviceMethod)
        {
            // Without a popped service method, no performance record is sent.
            if (serviceMethod == null) return;
            long cpu = serviceMethod.Cpu;
            long fromTime = serviceMethod.endTime;
            long elapsedTime = serviceMethod.Time;

            if (o.service_name_changed)
            {
                o.service_name_changed = false;
                AgentText.addServiceName(o.ServiceHash, o.ServiceName);
            }

            // The point's time, elapsed time and CPU all come from the popped service method.
            XViewPointRecord xViewPointRecord = o.CreatePoint(4, fromTime, elapsedTime, cpu);
            if (!string.IsNullOrEmpty(o.login))
            {
                xViewPointRecord.UserHash = AriesCRC32.hash(o.login);
                AgentText.addLogin(xViewPointRecord.UserHash, o.login);
            }
            if (o.guid != null)
            {
                // The whole guid is encoded as ASCII; no s_guid_max_length cap is applied here.
                xViewPointRecord.Guid = Encoding.ASCII.GetBytes(o.guid);
            }
            if (ConfValue.s_topology_mode)
            {
                if (o.incomigType == IncomigOutgoingDef.INCOMING)
                {
                    // Incoming tier info is attached only in topology mode and only when tier
                    // processing marked the call INCOMING.
                    xViewPointRecord.IncomingRemoteCallInfo = IncomingRemoteCallInfo.createService(o.ServiceCallType, o.incomingKey, o.incomingSid, o.incomingAgentId);
                }
            }
            xViewPointRecord.ErrorTypeOrZero = o.error_type_or_zero;

            try
            {
                // The interceptor sees the record before it is serialized; its exceptions are
                // logged and do not stop the send.
                ProfileAdapter.NonHttpService.interceptServicePerformance(xViewPointRecord);
            }
            catch (Exception pe)
            {
                Logger.debug("COM004", "ServiceAdapter Exception: " + pe.ToString(), true);
            }

            // The performance record is wrapped in a low-priority, losable TRANSACTION list
            // record.
            RawRecord rawRecord = new RawRecord(AgentSendPriority.LOSABLE_LOW, RootRawDataType.TRANSACTION);
            RawRecord performanceRecord = RawRecord.CreateFromXViewData(xViewPointRecord);
            rawRecord.WriteListRecord(performanceRecord);
            NetworkCommand.SendRawRecord(rawRecord);

        }
    }
}
