/*
 * Records outbound calls made during a traced transaction (HTTP, ASMX/SOAP, WCF, COM+, .NET
 * remoting, SMTP and an RFC invoke) as timed profile steps. Each interception hook has a start
 * method and an end method. The start method builds a display name for the target and passes it to
 * the shared instance's startExternalCall. That method creates a PiExternalCall, marks the
 * ActiveObject as being in an external call and pushes the step. The object it returns is the
 * context that the hook must pass back to the matching end method, which ends in endExternalCall
 * to time the step, pop it and restore the business-method status. State shared across these calls
 * lives on the ActiveObject: the started flag, the outgoing key, domain and agent ids, the call
 * type, and the Expando map that counts open WCF and COM+ connections.
 */
using System;
using System.Text;
using System.Collections.Generic;
using aries.profiler;
using aries.runtime.tracer.util;
using aries.lang.profile;
using aries.control;
using aries.core;
using aries.@extension;
using System.Net;
using System.Runtime.Remoting.Messaging;
using System.Security;
using aries.Base;
using System.Web.Services.Protocols;
using System.Runtime.CompilerServices;
namespace aries.runtime.tracer.impl
{
    /// <summary>
    /// The static hooks all route through the single _impl instance, so the per-call state is kept
    /// on the ActiveObject and in the returned PiExternalCall, never in fields of this class.
    /// </summary>
    [SecuritySafeCritical]
    public class ProfileExternalCallImpl : IProfileExternalCall
    {
        /// <summary>
        /// The message property name that ProcessSendGuidInRemoting uses to fetch the
        /// LogicalCallContext from a remoting IMessage.
        /// </summary>
        public static String CallContextKey = "__CallContext";
        /// <summary>
        /// The hooks compare a hash of the intercepted method name against these values instead of
        /// comparing strings, so any name that hashes equal is treated as that method.
        /// </summary>
        private static readonly int _ctorHashCode;
        private static readonly int _disposeHashCode;
        private static readonly int _closeHashCode;
        private static readonly int _abortHashCode;
        private static readonly int _getStateHashCode;
        /// <summary>
        /// The single instance that every static entry point delegates to for startExternalCall and
        /// endExternalCall.
        /// </summary>
        private static readonly ProfileExternalCallImpl _impl = new ProfileExternalCallImpl();

        static ProfileExternalCallImpl()
        {
            // The hashes are computed once here, so later comparisons against the intercepted
            // method name are integer checks.
            _ctorHashCode = aries.util.AriesCRC32.hash(".ctor");
            _disposeHashCode = aries.util.AriesCRC32.hash("Dispose");
            _closeHashCode = aries.util.AriesCRC32.hash("Close");
            _abortHashCode = aries.util.AriesCRC32.hash("Abort");
            _getStateHashCode = aries.util.AriesCRC32.hash("get_State");
        }

        /// <summary>
        /// Registers readable signature text for each interception hash, so that hashes stored
        /// later in MethodDescHash can be shown as method descriptors. startExternalCall also
        /// registers its originHash again each time it runs.
        /// </summary>
        internal static void SendExternalCallMethod()
        {
            AgentText.addMethod(InterceptionIndirect.httpWebRequestHandlerCodeHash, "System.Net.HttpWebRequest.GetResponse()System.Net.WebResponse");
            AgentText.addMethod(InterceptionIndirect.asmxExternalCallHandlerCodeHash, "System.Web.Services.Protocols.SoapHttpClientProtocol.Invoke(System.String,System.Object[])System.Object[]");
            AgentText.addMethod(InterceptionIndirect.wcfExternalCallHandlerCodeHash, "System.ServiceModel.Channels.ServiceChannelProxy.Invoke(System.Runtime.Remoting.Messaging.IMessage)System.Runtime.Remoting.Messaging.IMessage");
            AgentText.addMethod(InterceptionIndirect.complusExternallCallHandlerCodeHash, "System.EnterpriseServices.RemoteServicedComponentProxy.Invoke(System.Runtime.Remoting.Messaging.IMessage)System.Runtime.Remoting.Messaging.IMessage");
            AgentText.addMethod(InterceptionIndirect.netRemoteExternalCallHandlerCodeHash, "System.Runtime.Remoting.Channels.BinaryClientFormatterSink.SyncProcessMessage(System.Runtime.Remoting.Messaging.IMessage)System.Runtime.Remoting.Messaging.IMessage");
            AgentText.addMethod(InterceptionIndirect.systemNetMailSmtpClientSendCodeHash, "System.Net.Mail.SmtpClient.Send(System.Net.Mail.MailMessage)System.Void");
            AgentText.addMethod(InterceptionIndirect.dnsInternalGetHostByAddressCodeHash, "System.Net.Dns.InternalGetHostByAddress(System.Net.IPAddress,System.Bool)System.Net.IPHostEntry");
            AgentText.addMethod(InterceptionIndirect.sapInvokeHandlerCodeHash, "SAP.Middleware.Connector.RfcFunction.Invoke(SAP.Middleware.Connector.RfcDestination)System.Void");
            AgentText.addMethod(InterceptionIndirect.privateCoreLibTaskDelayCodeHash, "System.Threading.Tasks.Task.Delay(System.Int32,System.Threading.CancellationToken)System.Threading.Tasks.Task");
            AgentText.addMethod(InterceptionIndirect.privateCoreLibTaskRunCodeHash, "System.Threading.Tasks.Task.Run()System.Void");
        }

        /// <summary>
        /// Returns the thread CPU used since the transaction's CPU baseline was taken. The result
        /// is 0 when no baseline exists (startCpu is 0) or when external-call CPU profiling is off,
        /// and negative differences are clamped to 0. Example: baseline 1000 and current 1500 give
        /// 500.
        /// </summary>
        private long getExternalThreadCpuTime(long startCpu)
        {
            long externalThreadCPU = 0L;
            if (startCpu != 0L && ConfValue.s_profile_externalcall_cpu)
            {
                externalThreadCPU = SysPerf.getCurrentThreadCPU(ConfValue.s_profile_cpu) - startCpu;
                if (externalThreadCPU < 0L) externalThreadCPU = 0L;
            }
            return externalThreadCPU;
        }

        /// <summary>
        /// Returns the CPU used during the call itself, by also subtracting scpu, the value that
        /// the other overload gave at the start of the call. Example: baseline 1000, scpu 500 and
        /// current 1800 give 1800 - 1000 - 500 = 300, while a current value of 1400 would give
        /// -100, which is clamped to 0.
        /// </summary>
        private long getExternalThreadCpuTime(long startCpu, long scpu)
        {
            long externalThreadCPU = 0L;
            if (startCpu != 0L && ConfValue.s_profile_externalcall_cpu)
            {
                externalThreadCPU = SysPerf.getCurrentThreadCPU(ConfValue.s_profile_cpu) - startCpu - scpu;
                if (externalThreadCPU < 0L) externalThreadCPU = 0L;
            }
            return externalThreadCPU;
        }

        /// <summary>
        /// Opens a SOAP-typed step named "Soap.&lt;Url&gt;.&lt;arg1&gt;". Any exception, such as
        /// one from a null protocol object, results in null, and a null result means no step was
        /// opened.
        /// </summary>
        internal static object startAsmxTxCall(ActiveObject o, System.Web.Services.Protocols.WebClientProtocol webClientProtocol, String arg1)
        {
            try
            {
                if (o == null)
                    return null;

                String soapName = String.Format("Soap.{0}.{1}", webClientProtocol.Url, arg1);
                return _impl.startExternalCall(o, RemoteCallTypeDef.SOAP, InterceptionIndirect.asmxExternalCallHandlerCodeHash,
                    "System.Web.Services.Protocols.SoapHttpClientProtocol.Invoke(System.String,System.Object[])System.Object[]",
                    aries.util.AriesCRC32.hash(soapName), soapName, null);
            }
            catch (Exception)
            {
            }
            return null;
        }

        internal static void endAsmxTxCall(WebClientProtocol a, object objContext, Exception ex)
        {
            // A null context means the start hook opened nothing, so there is nothing to close.
            if (objContext == null) return;
            try
            {
                _impl.endExternalCall(null, objContext, ex);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads AppServerHost and Name from the destination through dynamic binding, so this file
        /// needs no compile-time reference to the destination type. A missing member throws, the
        /// exception is swallowed, and null is returned. The CUSTOM type means startExternalCall
        /// generates no outgoing correlation key.
        /// </summary>
        internal static object startSapTxCall(ActiveObject o, object a, object arg1)
        {
            if (o == null) return null;
            try
            {
                dynamic destination = arg1;
                string sapName = String.Format("SAP.{0}.{1}", destination.AppServerHost, destination.Name);
                return _impl.startExternalCall(o, RemoteCallTypeDef.CUSTOM, InterceptionIndirect.sapInvokeHandlerCodeHash,
                    "SAP.Middleware.Connector.RfcFunction.Invoke(SAP.Middleware.Connector.RfcDestination)System.Void",
                    aries.util.AriesCRC32.hash(sapName), sapName, null);
            }
            catch
            {
            }
            return null;
        }

        internal static void endSapTxCall(object a, Object context, Exception ex)
        {
            // Without a context from the start hook there is no step to close.
            if (context == null) return;
            try
            {
                _impl.endExternalCall(null, context, ex);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adapts HttpWebRequest to the generic HTTP hook by giving it a header writer that adds to
        /// request.Headers. A null request throws inside the try block, and null is returned.
        /// </summary>
        public static Object startHttpWebRequestTxCall(ActiveObject o, HttpWebRequest request)
        {
            try
            {
                return startHttpTxCall(o, request.RequestUri, (arg1, arg2) => request.Headers.Add(arg1, arg2));
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Works for any HTTP client that can provide a URI and a way to add request headers. It
        /// opens a step only when no external call is already open, but it still adds correlation
        /// headers in that case. Those headers then carry the ids set by the outer call's
        /// startExternalCall.
        /// </summary>
        public static Object startHttpTxCall(ActiveObject o, Uri uri, Action<String, String> addHeaderAction)
        {
            try
            {
                if (o == null) return null;
                Object externalCall = null;
                // If an ASMX, SOAP or WCF call already set the type, it is kept so that the HTTP layer
                // underneath does not relabel it. Every other type is replaced with HTTP or HTTPS,
                // chosen by the URI scheme.
                switch (o.ExternalCallType)
                {
                    case RemoteCallTypeDef.ASMX:
                    case RemoteCallTypeDef.SOAP:
                    case RemoteCallTypeDef.WCF:
                        break;
                    default:
                        o.ExternalCallType = (uri != null && uri.Scheme == "https") ? RemoteCallTypeDef.HTTPS : RemoteCallTypeDef.HTTP;
                        break;
                }

                // When a SOAP or WCF call is already open, the HTTP request beneath it is not
                // recorded as a second step, and null is returned.
                if (!o.externalCallStarted)
                {
                    String httpWebName = String.Format("WebReq.{0}://{1}:{2}", uri.Scheme, uri.Host, uri.Port);
                    externalCall = _impl.startExternalCall(o, o.ExternalCallType, InterceptionIndirect.httpWebRequestHandlerCodeHash,
                        "System.Net.HttpWebRequest.GetResponse()System.Net.WebResponse",
                        aries.util.AriesCRC32.hash(httpWebName), httpWebName, null);
                    // startExternalCall can return null, for example when nesting is disabled, so
                    // the URL is attached only when a step object exists.
                    if (externalCall is PiExternalCall)
                    {
                        ((PiExternalCall)externalCall).TxCallUrl = uri.ToString();
                    }
                }

                // Correlation headers are sent only when the instance id is positive, topology
                // mode is on and a header key is configured. The values are the outgoing key,
                // domain id and agent id that startExternalCall stored on the ActiveObject, plus
                // the transaction guid, so the receiving side can link its trace to this call.
                if (AppConfig.InstanceId > 0 && ConfValue.s_topology_mode && !String.IsNullOrEmpty(ConfValue.s_topology_http_header_key))
                {
                    if (o.ExternalCallType == RemoteCallTypeDef.SOAP)
                    {
                        // Marks the outgoing request as a SOAP call for the receiver.
                        addHeaderAction("X-CallTypeId", "1");
                    }

                    addHeaderAction(ConfValue.s_topology_http_header_key, o.outgoingKey.ToString());
                    addHeaderAction("X-DomainId", o.outgoingSid.ToString());
                    addHeaderAction("X-AgentId", o.outgoingAgentId.ToString());
                    addHeaderAction(ConfValue.s_guid_http_header_key, o.guid);
                }

                return externalCall;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// When no response exists, for example when GetResponse threw, an empty description and a
        /// header reader that returns null are passed. The topology parse in endHttpTxCall is then
        /// skipped.
        /// </summary>
        public static void endHttpWebRequestTxCall(Object objContext, Exception ex, HttpWebResponse httpResponse)
        {
            try
            {
                if (httpResponse == null)
                {
                    endHttpTxCall(objContext, ex,
                        "",
                        (arg) => null
                    );
                }
                else
                {
                    // Gives endHttpTxCall the status text and a reader for the response headers.
                    endHttpTxCall(objContext, ex,
                        httpResponse.StatusDescription,
                        (arg) => httpResponse.Headers[arg]
                    );
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds a "url=...,response=..." message to the transaction, using the status description
        /// on success or the exception message on failure. It then reads the correlation ids that
        /// the callee returned and closes the step. A context that is not a PiExternalCall,
        /// including null, returns at once.
        /// </summary>
        public static void endHttpTxCall(Object objContext, Exception ex, String responseDescription, Func<string, string> getHeaderFunc)
        {
            if (!(objContext is PiExternalCall)) return;
            PiExternalCall stat = (PiExternalCall)objContext;
            ActiveObject o = stat.activeObject;
            if (o == null) return;
            try
            {
                StringBuilder message = new StringBuilder();
                if (ex == null)
                {
                    message.Append("url=").Append(stat.TxCallUrl).Append(",response=").Append(responseDescription);
                }
                else
                {
                    message.Append("url=").Append(stat.TxCallUrl).Append(",response=").Append(ex.Message);
                }
                ProfileMessageImpl.addMessage(o, message.ToString());

                // The returned ids are parsed whenever a header key is set, without the
                // instance-id or topology-mode checks that apply on the request side.
                if (ConfValue.s_topology_http_header_key != null)
                {
                    String key = getHeaderFunc(ConfValue.s_topology_http_header_key);
                    String sid = getHeaderFunc("X-DomainId");
                    String agentId = getHeaderFunc("X-AgentId");
                    Int64 iKey; Int16 iSid; Int32 iAgentId;
                    // All three values must be present and must parse into long, short and int
                    // respectively. For example, a domain id of "70000" exceeds the range of
                    // Int16, so no post-call record is stored.
                    if (key != null && sid != null && agentId != null
                    && Int64.TryParse(key, out iKey) && Int16.TryParse(sid, out iSid) && Int32.TryParse(agentId, out iAgentId))
                    {
                        // Records the callee's key, domain id and agent id against this call,
                        // which links the two traces.
                        stat.outgoingRemoteCallInfo = OutgoingRemoteCallInfo.createTxPost(o.ExternalCallType, iKey, iSid, iAgentId);
                    }
                }

                _impl.endExternalCall(null, objContext, ex);
            }
            catch (Exception)
            {
            }
        }

        [SecuritySafeCritical]
        public static Object startWcfTxCall(ActiveObject o, Object thisObject, IMessage arg1)
        {
            // When WCF tracing is turned off in configuration, no step is opened and the proxy
            // connection accounting below is skipped as well.
            if (!ConfValue.s_wcf_trace)
            {
                return null;
            }
            try
            {
                if (o == null) return null;
                // Unlike startExternalCall, which can allow nesting by configuration, this hook
                // never opens a WCF step inside another external call.
                if (o.externalCallStarted) return null;
                IMessage mssg = arg1;
                if (mssg.Properties.Contains(InterceptionIndirect.MethodNameKey))
                {
                    String methodName = mssg.Properties[InterceptionIndirect.MethodNameKey] as String;
                    String typeName = null;
                    String fullName = null;
                    if (mssg.Properties.Contains(InterceptionIndirect.TypeNameKey))
                    {
                        typeName = mssg.Properties[InterceptionIndirect.TypeNameKey] as String;
                    }
                    // Strips the assembly part of an assembly-qualified type name. For example,
                    // "Ns.Svc, Asm" with method "Op" gives "Ns.Svc.Op". Without a type name,
                    // fullName stays null.
                    if (!String.IsNullOrEmpty(typeName))
                    {
                        int leftPos = typeName.IndexOf(",");
                        if (leftPos == -1)
                        {
                            fullName = string.Format("{0}.{1}", typeName, methodName);
                        }
                        else
                        {
                            fullName = string.Format("{0}.{1}", typeName.substring(0, leftPos), methodName);
                        }
                    }

                    Object estat = _impl.startExternalCall(o, RemoteCallTypeDef.WCF, InterceptionIndirect.wcfExternalCallHandlerCodeHash, "System.ServiceModel.Channels.ServiceChannelProxy.Invoke(System.Runtime.Remoting.Messaging.IMessage)System.Runtime.Remoting.Messaging.IMessage",
                        aries.util.AriesCRC32.hash(fullName), fullName, null);
                    if (estat != null)
                    {
                        int methodHash = aries.util.AriesCRC32.hash(methodName);
                        // Tracks open proxies in Expando, keyed by the proxy object. The first
                        // traced call on an unseen proxy counts as an opened connection unless it
                        // is Abort, Close or get_State. A later Abort or Close on a tracked proxy
                        // decrements the count and forgets the proxy. This happens only when a
                        // step was actually opened.
                        if (!o.Expando.ContainsKey(thisObject))
                        {
                            if (methodHash != _abortHashCode && methodHash != _closeHashCode && methodHash != _getStateHashCode)
                            {
                                o.Expando[thisObject] = null;
                                o.IncrementConnection(ConnectionEnumKey.WCF);
                            }
                        }
                        else
                        {
                            if (methodHash == _abortHashCode || methodHash == _closeHashCode)
                            {
                                o.DecrementConnection(ConnectionEnumKey.WCF);
                                o.Expando.Remove(thisObject);
                            }
                        }
                        return estat;
                    }
                }
                return null;
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static void endWcfTxCall(Object a, Object objContext, Exception operationException)
        {
            if (objContext == null) return;
            try
            {
                _impl.endExternalCall(null, objContext, operationException);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Takes the transaction from ActiveObjectMeter.CurrentActiveObject instead of a parameter.
        /// Messages without a method name open nothing and return null.
        /// </summary>
        internal static Object startRemoteComplusTxCall(Object thisObject, IMessage arg1)
        {
            try
            {
                ActiveObject o = ActiveObjectMeter.CurrentActiveObject;
                Object estat = null;
                if (o == null) return null;
                if (arg1.Properties.Contains(InterceptionIndirect.MethodNameKey))
                {
                    String methodName = arg1.Properties[InterceptionIndirect.MethodNameKey] as String;
                    String typeName = null;
                    String fullName = null;
                    if (arg1.Properties.Contains(InterceptionIndirect.TypeNameKey))
                    {
                        typeName = arg1.Properties[InterceptionIndirect.TypeNameKey] as String;
                    }
                    if (!String.IsNullOrEmpty(typeName))
                    {
                        int leftPos = typeName.IndexOf(",");
                        if (leftPos == -1)
                        {
                            fullName = string.Format("{0}.{1}", typeName, methodName);
                        }
                        else
                        {
                            fullName = string.Format("{0}.{1}", typeName.substring(0, leftPos), methodName);
                        }
                    }
                    int methodHash = aries.util.AriesCRC32.hash(methodName);
                    // Unless disabled, a .ctor on an untracked proxy counts as a new COM+
                    // connection, and a Dispose on a tracked proxy removes it. The order matters:
                    // this runs before the filter below, so connections are still counted when
                    // .ctor and Dispose are not traced.
                    if (!ConfValue.s_disable_complus_resource_leak)
                    {
                        if (!o.Expando.ContainsKey(thisObject))
                        {
                            if (methodHash == _ctorHashCode)
                            {
                                o.Expando[thisObject] = null;
                                o.IncrementConnection(ConnectionEnumKey.Complus);
                            }
                        }
                        else
                        {
                            if (methodHash == _disposeHashCode)
                            {
                                o.DecrementConnection(ConnectionEnumKey.Complus);
                                o.Expando.Remove(thisObject);
                            }
                        }
                    }
                    if (!ConfValue.s_enable_complus_ctor_dispose)
                    {
                        if (methodHash == _ctorHashCode || methodHash == _disposeHashCode)
                        {
                            return null;
                        }
                    }
                    // With COM+ treated as external calls, a COMPLUS step is opened and the
                    // transaction guid is put into the remoting call context. Otherwise the call
                    // is recorded as an ordinary method step named, for example,
                    // "REMOTE.Ns.Comp.Run()".
                    if (ConfValue.s_enable_complus_as_external_call)
                    {
                        estat = _impl.startExternalCall(o, RemoteCallTypeDef.COMPLUS, InterceptionIndirect.complusExternallCallHandlerCodeHash, "System.EnterpriseServices.RemoteServicedComponentProxy.Invoke(System.Runtime.Remoting.Messaging.IMessage)System.Runtime.Remoting.Messaging.IMessage",
                            aries.util.AriesCRC32.hash(fullName), fullName, null);
                        ProcessSendGuidInRemoting(o, arg1);
                    }
                    else
                    {
                        String methodfullName = string.Concat("REMOTE.", fullName, "()");
                        int hash = aries.util.AriesCRC32.hash(methodfullName);
                        AgentText.addMethod(hash, methodfullName);
                        estat = ProfileMethodImpl.Instance.startMethod(o, hash);
                    }

                }
                return estat;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Routes the close by the kind of context that the start hook produced: a method-step Stat
        /// goes to endMethod, and anything else goes to endExternalCall.
        /// </summary>
        internal static void endRemoteComplusTxCall(Object a, Object objContext, Exception operationException)
        {
            if (objContext == null) return;
            try
            {
                if (objContext is ProfileMethodImpl.Stat)
                {
                    ProfileMethodImpl.Instance.endMethod(objContext, operationException);
                }
                else
                {
                    _impl.endExternalCall(null, objContext, operationException);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens a COMPLUS step with the fixed name "Dispose". A null transaction gives null from
        /// startExternalCall.
        /// </summary>
        internal static Object startComplusDisposeTxCall(ActiveObject o)
        {
            String fullName = "Dispose";
            return _impl.startExternalCall(o, RemoteCallTypeDef.COMPLUS, InterceptionIndirect.complusExternallCallHandlerCodeHash, "System.EnterpriseServices.RemoteServicedComponentProxy.Invoke(System.Runtime.Remoting.Messaging.IMessage)System.Runtime.Remoting.Messaging.IMessage",
                aries.util.AriesCRC32.hash(fullName), fullName, null);
        }

        /// <summary>
        /// Closes the Dispose step first, then releases the connection if this proxy is tracked in
        /// Expando. A null thisObject skips the release.
        /// </summary>
        internal static void endComplusDisposeTxCall(Object thisObject, Object objContext, Exception operationException)
        {
            if (objContext == null) return;
            try
            {
                if (!(objContext is PiExternalCall)) return;
                PiExternalCall stat = (PiExternalCall)objContext;
                _impl.endExternalCall(null, objContext, operationException);
                ActiveObject o = stat.activeObject;
                if (thisObject != null && o.Expando.ContainsKey(thisObject))
                {
                    o.DecrementConnection(ConnectionEnumKey.Complus);
                    o.Expando.Remove(thisObject);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Traces in-place COM+ calls when enabled in configuration, and skips .ctor and Dispose
        /// unless those are enabled. Without a type name, fullName stays null and fullNameHash
        /// stays 0. The call becomes a COMPLUS step, or a method step prefixed "COMPLUS." when COM+
        /// is not treated as an external call.
        /// </summary>
        internal static Object startComplusTxCall(ActiveObject o, IMessage message)
        {
            if (!ConfValue.s_complus_inplace_call_trace)
            {
                return null;
            }
            String methodName = message.Properties[InterceptionIndirect.MethodNameKey] as String;
            int methodNameHash = aries.util.AriesCRC32.hash(methodName);
            if (!ConfValue.s_enable_complus_ctor_dispose)
            {
                if (methodNameHash == _ctorHashCode || methodNameHash == _disposeHashCode)
                {
                    return null;
                }
            }
            String typeName = null;
            String fullName = null;
            int fullNameHash = 0;
            if (message.Properties.Contains(InterceptionIndirect.TypeNameKey))
            {
                typeName = message.Properties[InterceptionIndirect.TypeNameKey] as String;
            }
            if (!String.IsNullOrEmpty(typeName))
            {
                int leftPos = typeName.IndexOf(",");
                if (leftPos == -1)
                {
                    fullName = string.Format("{0}.{1}", typeName, methodName);
                }
                else
                {
                    fullName = string.Format("{0}.{1}", typeName.Substring(0, leftPos), methodName);
                }
                fullNameHash = aries.util.AriesCRC32.hash(fullName);
            }

            if (ConfValue.s_enable_complus_as_external_call)
            {
                Object estat =
                    _impl.startExternalCall(o, RemoteCallTypeDef.COMPLUS, InterceptionIndirect.complusExternallCallHandlerCodeHash, "System.EnterpriseServices.RemoteServicedComponentProxy.Invoke(System.Runtime.Remoting.Messaging.IMessage)System.Runtime.Remoting.Messaging.IMessage",
                            fullNameHash, fullName, null);
                return estat;
            }
            else
            {
                String methodfullName = string.Concat("COMPLUS.", fullName, "()");
                int hash = aries.util.AriesCRC32.hash(methodfullName);
                AgentText.addMethod(hash, methodfullName);
                return ProfileMethodImpl.Instance.startMethod(o, hash);
            }
        }

        /// <summary>
        /// A method-step context is closed through endMethod. For an external-call context, the
        /// method name is read from the returned message: a Dispose call is closed through
        /// endComplusDisposeTxCall, and any other call is closed here.
        /// </summary>
        internal static void endComplusTxCall(ActiveObject o, Object thisObject, Object objContext, Object returnValue, Exception operationException)
        {
            try
            {
                if (objContext == null || o == null) return;
                if (objContext is ProfileMethodImpl.Stat)
                {
                    ProfileMethodImpl.Instance.endMethod(objContext, operationException);
                }
                else
                {
                    IMessage mssg = returnValue as IMessage;
                    if (mssg.Properties.Contains(InterceptionIndirect.MethodNameKey))
                    {
                        String methodName = mssg.Properties[InterceptionIndirect.MethodNameKey] as String;
                        int methodNameHash = aries.util.AriesCRC32.hash(methodName);
                        if (methodNameHash == _disposeHashCode)
                        {
                            // Passing a null proxy means the connection decrement in
                            // endComplusDisposeTxCall is skipped for this path.
                            endComplusDisposeTxCall(null, objContext, operationException);
                            return;
                        }
                        String typeName = null;
                        if (mssg.Properties.Contains(InterceptionIndirect.TypeNameKey))
                        {
                            typeName = mssg.Properties[InterceptionIndirect.TypeNameKey] as String;
                        }
                        // The external call is closed whether or not the reply carries a type name.
                        _impl.endExternalCall(null, objContext, operationException);

                        // For in-place calls a connection is counted on return from a
                        // successful-looking .ctor, once for each untracked object.
                        if (!ConfValue.s_disable_complus_resource_leak && !o.Expando.ContainsKey(thisObject) && methodNameHash == _ctorHashCode)
                        {
                            o.Expando[thisObject] = null;
                            o.IncrementConnection(ConnectionEnumKey.Complus);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses the recipient string as the step name. The CUSTOM type means no outgoing key is
        /// generated, and a null transaction gives null from startExternalCall.
        /// </summary>
        internal static Object startSystemNetMailSmtpClientSendTxCall(ActiveObject o, String msgTo)
        {
            String fullName = msgTo;
            return _impl.startExternalCall(o, RemoteCallTypeDef.CUSTOM, InterceptionIndirect.systemNetMailSmtpClientSendCodeHash,
                "System.Net.Mail.SmtpClient.Send(System.Net.Mail.MailMessage)System.Void",
                        aries.util.AriesCRC32.hash(fullName), msgTo, null);
        }

        internal static void endSystemNetMailSmtpClientSendTxCall(Object a, Object objContext, Exception operationException)
        {
            if (objContext == null) return;
            try
            {
                _impl.endExternalCall(null, objContext, operationException);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens a step unless the transaction is missing, or a call is already open and nesting is
        /// disabled; in both of those cases it returns null. It records the start time and the CPU
        /// since the baseline, registers the origin descriptor, sets the started flag and the
        /// EXTERNAL_CALL status, and assigns correlation ids to every type except CUSTOM. It then
        /// settles the name and type, pushes the step and returns it as the context for
        /// endExternalCall.
        /// </summary>
        public virtual Object startExternalCall(ActiveObject o, RemoteCallTypeDef callType, int originHash, string originFullDescriptor, int hash, String name, Parameter param)
        {
            try
            {
                if (o == null) return null;
                if (o.externalCallStarted && !ConfValue.s_profile_externalcall_nested) return null;
                o.CreateGuidForSure();
                PiExternalCall stat = new PiExternalCall(o);
                stat.STime = o.CurrentPointTime;
                // Holds the CPU used since the transaction baseline at the moment of the call. The
                // two-argument overload subtracts this value at the end.
                stat.SCpu = getExternalThreadCpuTime(o.start_cpu);
                if (originHash != 0)
                {
                    AgentText.addMethod(originHash, originFullDescriptor);
                }
                stat.MethodDescHash = originHash;
                o.externalCallStarted = true;
                o.status = TxStatus.EXTERNAL_CALL;

                // Each non-CUSTOM call gets a fresh key. The HTTP hook sends this key with the
                // domain and agent ids, and the pre-call record stores the type as it was passed
                // in.
                if (callType != RemoteCallTypeDef.CUSTOM)
                {
                    long key = aries.util.IdGen.nextLong();
                    o.outgoingKey = key;
                    o.outgoingSid = ConfValue.s_domain_id;
                    o.outgoingAgentId = AppConfig.AgentId;
                    stat.outgoingRemoteCallInfo = OutgoingRemoteCallInfo.createTxPre(callType, key);
                }

                String ExternalCallName = name;
                // An empty or null name is shown as "(null)", so the step always has a registered
                // name.
                if (String.IsNullOrEmpty(ExternalCallName))
                {
                    ExternalCallName = "(null)";
                }
                o.ExternalCallName = ExternalCallName;

                // The adapter receives the name as it was given, not the "(null)" fallback. A
                // result other than NONE overrides the call type for the step and the transaction,
                // but not for the pre-call record that was already built.
                RemoteCallTypeDef remoteCallType = aries.runtime.tracer.adapter.ProfileAdapter.ExternalCall.getType(name, param);
                if (remoteCallType != RemoteCallTypeDef.NONE)
                {
                    callType = remoteCallType;
                }
                stat.XType = callType;
                stat.NamingHash = aries.util.AriesCRC32.hash(o.ExternalCallName);
                AgentText.addExternalCallName(stat.NamingHash, o.ExternalCallName);
                o.externalCall = stat;
                o.ExternalCallType = callType;
                o.pushProfile(stat);
                return stat;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Closes a step that startExternalCall opened. A context that is not a PiExternalCall, or
        /// one that has no transaction, is ignored. When an exception is given, it is raised as an
        /// EXTERNAL_CALL error event before the step is closed.
        /// </summary>
        public virtual void endExternalCall(Object rtn, Object stat, Exception thr)
        {
            if (!(stat is PiExternalCall)) return;
            PiExternalCall stat1 = (PiExternalCall)stat;
            ActiveObject o = stat1.activeObject;
            if (o == null) return;
            if (thr != null)
            {
                String statErrorValue = null;
                try
                {
                    // The adapter may format the error from the return value. If it throws or
                    // returns null, the exception's ToString text is used.
                    statErrorValue = aries.runtime.tracer.adapter.ProfileAdapter.ExternalCall.catchError(rtn, stat, thr);
                }
                catch
                {
                }
                if (statErrorValue == null)
                {
                    statErrorValue = thr.ToString();
                }

                ActiveObjectErrorRaiser.profileExceptionEvent(o, ErrorCode.EXTERNAL_CALL, statErrorValue,
                    ConfValue.s_enable_externalcall_exception_event);
            }
            if (stat == null) return;
            o.externalCallStarted = false;
            // The name can be changed while the call is open, so the naming hash is recomputed and
            // registered again at the end.
            if (o.externalcall_name_changed)
            {
                o.externalcall_name_changed = false;
                stat1.NamingHash = aries.util.AriesCRC32.hash(o.ExternalCallName);
                AgentText.addExternalCallName(stat1.NamingHash, o.ExternalCallName);
            }
            // The type is taken from the transaction, so a relabeling done while the call was open
            // is kept on the step.
            stat1.XType = o.ExternalCallType;

            // Elapsed point time: a start of 1200 and an end of 1450 give 250. This value also
            // adds to the transaction's total external-call time and to its call count.
            stat1.Time = o.CurrentPointTime - stat1.STime;
            stat1.Cpu = getExternalThreadCpuTime(o.start_cpu, stat1.SCpu);
            o.externalCallCount++;
            o.externalCallTime += stat1.Time;
            o.externalCall = null;
            // Resetting the type to NONE lets the next startHttpTxCall fall into its default
            // branch and label the call HTTP or HTTPS.
            o.ExternalCallType = RemoteCallTypeDef.NONE;
            o.popProfile(stat1);
            o.status = TxStatus.BIZ_METHOD;
        }

        /// <summary>
        /// In topology mode, puts the transaction guid into the remoting logical call context under
        /// the guid header key. It does this only when no guid is present yet, so a value set
        /// upstream is kept.
        /// </summary>
        private static void ProcessSendGuidInRemoting(ActiveObject o, IMessage message)
        {
            if (o != null && message != null && message.Properties != null && message.Properties.Contains(CallContextKey))
            {
                if (!ConfValue.s_topology_mode) return;

                LogicalCallContext callContext = message.Properties[CallContextKey] as LogicalCallContext;
                if (callContext == null) return;
                String guidStr = callContext.GetData(ConfValue.s_guid_http_header_key) as string;
                if (String.IsNullOrEmpty(guidStr))
                {
                    callContext.SetData(ConfValue.s_guid_http_header_key, o.guid);
                }
            }
        }

        /// <summary>
        /// Opens a NET_REMOTE step named "Rem.&lt;Type&gt;.&lt;Method&gt;". It opens nothing when
        /// the type name is missing, and it then puts the guid into the call context. A null
        /// transaction gives a null step, and ProcessSendGuidInRemoting also checks for null.
        /// </summary>
        internal static Object startNetRemotingTxCall(ActiveObject o, IMessage arg1)
        {
            try
            {
                IMessage mssg = arg1;
                String fullName = null;
                if (mssg.Properties.Contains(InterceptionIndirect.MethodNameKey))
                {
                    String methodName = mssg.Properties[InterceptionIndirect.MethodNameKey] as String;
                    String typeName = null;
                    if (mssg.Properties.Contains(InterceptionIndirect.TypeNameKey))
                    {
                        typeName = mssg.Properties[InterceptionIndirect.TypeNameKey] as String;
                    }
                    if (!String.IsNullOrEmpty(typeName))
                    {
                        int leftPos = typeName.IndexOf(",");
                        if (leftPos == -1)
                        {
                            fullName = string.Format("{0}.{1}", typeName, methodName);
                        }
                        else
                        {
                            fullName = string.Format("{0}.{1}", typeName.substring(0, leftPos), methodName);
                        }
                    }
                }
                if (!String.IsNullOrEmpty(fullName))
                {
                    String fullNameStr = string.Concat("Rem.", fullName);
                    Object estat = _impl.startExternalCall(o, RemoteCallTypeDef.NET_REMOTE, InterceptionIndirect.netRemoteExternalCallHandlerCodeHash, "System.Runtime.Remoting.Channels.BinaryClientFormatterSink.SyncProcessMessage(System.Runtime.Remoting.Messaging.IMessage)System.Runtime.Remoting.Messaging.IMessage",
                        aries.util.AriesCRC32.hash(fullNameStr), fullNameStr, null);
                    ProcessSendGuidInRemoting(o, arg1);
                    return estat;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        internal static void endNetRemotingTxCall(Object context, Object exception)
        {
            // An exception argument that is not an Exception becomes null through the as cast, so
            // the call then closes without an error event.
            _impl.endExternalCall(null, context, exception as Exception);
        }

        /// <summary>
        /// Opens a CUSTOM step for an instrumented method. The parameters are passed on so the
        /// adapter can choose a more specific type.
        /// </summary>
        internal static Object startMethodExternalCall(ActiveObject o, int orgNameHash, String orgName, int nameHash, String name, Parameter param)
        {
            return _impl.startExternalCall(o, RemoteCallTypeDef.CUSTOM, orgNameHash, orgName, nameHash, name, param);
        }

        internal static void endExternalCall(Object context, Object exception)
        {
            // As in endNetRemotingTxCall, a non-Exception argument is treated as no error.
            _impl.endExternalCall(null, context, exception as Exception);
        }

        /// <summary>
        /// Returns the first string argument when it is 80 characters or shorter. A longer one, for
        /// example of 120 characters, goes through truncateWithEllipsis with the configured
        /// return-value length. Null is returned when there is no parameter or no first string.
        /// </summary>
        internal String getFirstStrArg(Parameter param)
        {
            if (param != null && param.getFirstString() != null)
            {
                if (param.getFirstString().Length <= 80)
                    return param.getFirstString();
                else
                    return param.getFirstString().truncateWithEllipsis(ConfValue.s_profile_method_return_value_length);
            }
            else
                return null;
        }
    }
}
