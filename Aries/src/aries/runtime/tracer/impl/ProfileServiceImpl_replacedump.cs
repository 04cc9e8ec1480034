/*
 * Turns intercepted service entry and exit into traces. At start, a trace begins only when
 * NetManager.IsSessionOpened is true and the thread has no active object yet. The context object
 * returned by a start method is what endService and reject later receive as stat, so its
 * ServiceContext type decides what they do. endService checks for an SQL connection leak before
 * handing the context to the caller's end-trace delegate. The rboolean, rint and rObject helpers
 * forward to ProfileAdapter.NonHttpService and fall back to default values when it throws.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security;
using System.Linq.Expressions;
using System.Dynamic;
using System.Collections.Concurrent; 
using System.Resources;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Diagnostics.Tracing;
using System.Net.Http;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Web;
using Microsoft.Win32;
using Microsoft.AspNetCore.Http;
using aries.Base;
using aries.control;
using aries.lang.profile;
using aries.runtime.tracer.adapter;
using HttpRequest = Microsoft.AspNetCore.Http.HttpRequest;
using HttpResponse = Microsoft.AspNetCore.Http.HttpResponse;

namespace aries.runtime.tracer.impl
{
	public class ProfileServiceImpl : IProfileService
	{
        /* ------------------------ Class's Fields ------------------------ */
        public readonly aries.runtime.tracer.service.NonHttpServiceTrace _nonHttpServiceTrace = aries.runtime.tracer.service.NonHttpServiceTrace.Instance;
        public readonly aries.runtime.tracer.service.AsyncNonHttpServiceTrace _asyncNonHttpServiceTrace = aries.runtime.tracer.service.AsyncNonHttpServiceTrace.Instance;

        /* ------------------------ Class's Constructors & Destructor ------------------------ */
        public ProfileServiceImpl() {}

        /* ------------------------ Class's Methods ------------------------ */
        public static void SendServiceMethod()
        {
            // Each InterceptionIndirect hash is registered with a readable method signature, so a
            // handler hash reported later can be shown as that signature.
            AgentText.addMethod(InterceptionIndirect.wcfServiceHandlerCodeHash,
                                "System.ServiceModel.Dispatcher.SyncMethodInvoker.Invoke(System.Object,System.Object[],System.Object)System.Object");
            AgentText.addMethod(InterceptionIndirect.blazorServiceHandlerCodeHash,
                                "Microsoft.AspNetCore.Components.EventCallbackWorkItem.InvokeAsync<T>(System.MulticastDelegate, T)System.Threading.Tasks.Task");
            AgentText.addMethod(InterceptionIndirect.complusServiceHandlerCodeHash,
                                "System.EnterpriseServices.RemoteServicedComponentProxy.Invoke(System.Runtime.Remoting.Messaging.IMessage)System.Runtime.Remoting.Messaging.IMessage");
			AgentText.addMethod(InterceptionIndirect.netRemoteServiceHandlerCodeHash,
                                "System.Runtime.Remoting.Channels.BinaryServerFormatterSink.ProcessMessage(System.Runtime.Remoting.Channels.IServerChannelSinkStack,System.Runtime.Remoting.Messaging.IMessage,System.Runtime.Remoting.Channels.ITransportHeaders,System.IO.Stream,System.Runtime.Remoting.Messaging.IMessage,System.Runtime.Remoting.Channels.ITransportHeaders,System.IO.Stream)System.Runtime.Remoting.Channels.ServerProcessing");
        }

        // AspNetCore
        public object startService(int hash, string fullDescriptor, object request, object response, ProcessHttpServiceDelegate httpServiceFunc)
        {
            // A non-null active object means this call runs inside a service that is already
            // traced, so it is skipped and the outer trace keeps going. Building the HTTP context
            // is left to the delegate.
            if(InterceptionIndirect.GetActiveObjectInstance() != null || !aries.net.NetManager.IsSessionOpened) {
				return null; // ignore the nested service call
			}

            return httpServiceFunc(hash, fullDescriptor, request, response);
        }

	    // WCF/Blazor/.Net Remoting
		public object startService(aries.core.RemoteCallTypeDef callType, int originHash, string originFullDescriptor, int fullDescriptorHash, string fullDescriptor, aries.Base.Parameter parameter, ProcessTierCallDelegate processTierCallFunc, object tierParameter)
		{
            // This synchronous overload shares the async path, so WCF, Blazor and .NET Remoting
            // calls all get an AsyncNonHttpContext.
            return startAsyncService(callType, originHash, originFullDescriptor, fullDescriptorHash, fullDescriptor, parameter, processTierCallFunc, tierParameter);
		}

        public object startAsyncService(aries.core.RemoteCallTypeDef callType, int originHash, string originFullDescriptor, int fullDescriptorHash, string fullDescriptor, aries.Base.Parameter parameter, ProcessTierCallDelegate processTierCallFunc, object tierParameter)
        {
            // Same nesting and session check as the HTTP overload, so a call inside an already
            // traced service starts no second trace.
            if(InterceptionIndirect.GetActiveObjectInstance() != null || !aries.net.NetManager.IsSessionOpened) {
				return null; // ignore the nested service call
			}

            // The same id is stored in the context and passed to the trace service, which links
            // the two.
            int id = aries.util.IdGen.next(32);
            AsyncNonHttpContext ctx = new AsyncNonHttpContext(id)
            {
                activeObject = _asyncNonHttpServiceTrace.startService(id, callType, originHash, originFullDescriptor, fullDescriptor, parameter, processTierCallFunc, tierParameter),
                classMethod = fullDescriptor
            };

            // When the trace service declines to start, no context is returned and the later
            // endService call returns at its type check.
            if(ctx.activeObject == null) {
                return null;
            }

            // The call type is kept in both ServiceCallType and TypeOnService, and status is set
            // to CG_SERVICE before the context goes back to the interceptor.
            ctx.activeObject.ServiceCallType = callType;
            ctx.activeObject.status = ActiveObjectStatus.CG_SERVICE;
            ctx.activeObject.TypeOnService = callType;
            return ctx;
        }

        public void endService(object rtn, object stat, Exception thr, ProcessEndTraceDelegate endTraceFunc)
		{
            // stat is the object a start method returned. Null or any other type ends here without
            // running the end-trace delegate.
            ServiceContext svcContext = stat as ServiceContext;
            if(svcContext == null) return;

            try {
                var ao = svcContext.activeObject;
                if(ao != null) {
                    // The leak warning is raised on the active object before endTraceFunc runs, so
                    // it is recorded before the trace is finished by the delegate.
                    if(ConfValue.s_enable_connection_leak_trace && ao.HasConnectionLeak(ConnectionEnumKey.SQL)) {
                        ActiveObjectErrorRaiser.profileWarningEvent(ao, aries.core.ErrorTypeDef.DB_CONNECTION_UNCLOSED);
			        }
                }

                endTraceFunc(rtn, svcContext, thr);
            } catch(System.Exception e) {
                // Failures in the leak check or the end delegate are logged and not rethrown, so
                // the intercepted call's own result and exception are left as they were.
                Logger.info("COM005", e.ToString());
            }
		}

        /// <summary>
        /// Returns true only for HTTP contexts that the merged HTTP and repetitive-call rejectors
        /// reject. Non-HTTP contexts are never rejected, and any exception leaves the result false.
        /// </summary>
        public static bool reject(aries.core.RemoteCallTypeDef callType, object stat)
        {
            bool ret = false;
            if(stat != null) {
                try {
                    ServiceContext svcContext = stat as ServiceContext;
                    if(svcContext == null) {
                        return ret;
                    }

                    // http service call
                    if(svcContext.type == ServiceContext.HTTP_REQUEST) {
                        ret = aries.tracer.MergedServiceRejector.reject(
                            svcContext as AriesAspNetCoreProxy.AspNetCoreServiceHttpContext,
                            new aries.tracer.IServiceRejector[] {
                                aries.tracer.HttpServiceRejector.Instance,
                                aries.tracer.RepetitiveCallServiceRejector.Instance,
                            });
                    }
                    // A rejected service returns here, before its status is refreshed.
                    if(ret) return true;
                    if(svcContext.activeObject != null) {
                        // refresh the ao's status to 20
                        svcContext.activeObject.status = ActiveObjectStatus.CG_SERVICE;
                    }
				}
				catch(Exception) {}
            }
            return ret;
        }

        public bool rboolean(object stat)
        {
            try{
				// Forwards to the adapter. On any exception it logs at debug level and returns
				// false.
				return ProfileAdapter.NonHttpService.rboolean(stat);
			}
			catch(Exception e) {
				Logger.debug("COM004", "ServiceAdapter Exception: " + e.ToString(), false);
			}
			return false;
        }

        public int rint(object stat)
        {
            try{
				// Same pattern as rboolean, with 0 as the fallback value.
				return ProfileAdapter.NonHttpService.rint(stat);
			}
			catch(Exception e) {
				Logger.debug("COM004", "ServiceAdapter Exception: " + e.ToString(), false);
			}
			return 0;
        }

        public object rObject(object stat)
        {
            try{
				// Same pattern as rboolean, with null as the fallback value.
				return ProfileAdapter.NonHttpService.rObject(stat);
			}
			catch(Exception e) {
				Logger.debug("COM004", "ServiceAdapter Exception: " + e.ToString(), false);
			}
			return null;
        }

        /* ------------------------ Class's PrivateClasses ------------------------ */
        public class ServiceContext
        {
            // request type
            public const int NON_HTTP_REQUEST = 0;
            /// <summary>
            /// reject compares type against HTTP_REQUEST to decide whether the HTTP rejectors run.
            /// </summary>
            public const int HTTP_REQUEST = 1;
            public int type;
            public ActiveObject activeObject;
            public bool plcFiltered;
        }

        public class ServiceHttpContext : ServiceContext
        {
            public ServiceHttpContext(HttpRequest req, HttpResponse resp)
            {
                // Only the type is set, which marks the context as HTTP so reject applies the HTTP
                // rejectors.
                type = ServiceContext.HTTP_REQUEST;
            }
        }

        public class AsyncNonHttpContext : ServiceContext
        {
            public string classMethod;
            public Parameter args;
            /// <summary>
            /// Set once from the id made in startAsyncService and exposed read-only through
            /// ContextId.
            /// </summary>
            readonly int _contextId;
			public AsyncNonHttpContext(int id)
            {
                type = ServiceContext.NON_HTTP_REQUEST;
                _contextId = id;
            }

            public int ContextId {
				get {return _contextId;}
            }
        }

        /* ------------------------ Class's Delegate ------------------------ */
        public delegate ServiceContext ProcessHttpServiceDelegate(int hash, string fullDescriptor, object request, object response); 
        /// <summary>
        /// Receives the new active object and the caller's tierParameter.
        /// </summary>
        public delegate void ProcessTierCallDelegate(ActiveObject o, object serviceSpecificContext);
        /// <summary>
        /// endService calls it with the service's return value, the context and any exception,
        /// after the leak check.
        /// </summary>
        public delegate void ProcessEndTraceDelegate(object p0, ServiceContext ctx, Exception tw);
    }

    /// <summary>
    /// One ProfileServiceImpl is created when the type initializes, and every caller gets that
    /// shared instance through ServiceImpl.
    /// </summary>
    public static class ProfileServiceProxy
    {
        /* ------------------------ Class's Fields ------------------------ */
        static readonly ProfileServiceImpl _serviceImpl = new ProfileServiceImpl();

        /* ------------------------ Class's Properties ------------------------ */
        public static ProfileServiceImpl ServiceImpl {
            get {return _serviceImpl;}
        }
    }
}
