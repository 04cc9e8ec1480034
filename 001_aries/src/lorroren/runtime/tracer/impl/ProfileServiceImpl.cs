/*
 * Starts and ends traces of incoming service calls. The startService overloads and
 * startAsyncService return null when the current thread already has an ActiveObject or no network
 * session is open. Otherwise they build a ServiceContext subtype (HTTP, non-HTTP, or async
 * non-HTTP with a generated id), attach the traced ActiveObject and return it as an opaque token.
 * The HTTP path runs through a caller-supplied delegate, which ProcessHttpService fits, and that
 * method also applies the rejector filters. endService takes the token back, may raise a
 * connection-leak warning, and then hands control to the caller's end-trace delegate. rboolean,
 * rint and rObject forward to the non-HTTP adapter and return defaults on failure.
 */
using System;
using System.IO;
using lorroren.Base;
using System.Web;
using lorroren.runtime.tracer;
using lorroren.runtime.agent.wmi;
using lorroren.management.client.config;
using lorroren.control;
using lorroren.core;
using lorroren.net;
using lorroren.util;
using lorroren.tracer;
using lorroren.runtime.tracer.service;
using lorroren.lang.profile;
using lorroren.runtime.tracer.support;
using lorroren.runtime.tracer.adapter;

namespace lorroren.runtime.tracer.impl
{
	public class ProfileServiceImpl : IProfileService
	{
	    /// <summary>
	    /// Singleton tracers captured once per instance and used by the non-HTTP and async start
	    /// paths.
	    /// </summary>
	    public readonly NonHttpServiceTrace _nonHttpServiceTrace = NonHttpServiceTrace.Instance;
	    public readonly AsyncNonHttpServiceTrace _asyncNonHttpServiceTrace = AsyncNonHttpServiceTrace.Instance;
	    
	    public ProfileServiceImpl() {}
	       
        public class ServiceContext {
            public const int NON_HTTP_REQUEST = 0;
            public const int HTTP_REQUEST     = 1;
            
            /// <summary>
            /// The discriminator that reject switches on. Only HTTP_REQUEST contexts are run
            /// through rejectors.
            /// </summary>
            public int type;
            public ActiveObject activeObject;
            /// <summary>
            /// Holds the rejectors' verdict for an HTTP context, as set by ProcessHttpService.
            /// </summary>
            public bool plcFiltered;
        }
        
        public class ServiceHttpContext : ServiceContext {
            private readonly HttpRequest _request;
	        private readonly HttpResponse _response;
	        
            public ServiceHttpContext(HttpRequest req, HttpResponse resp){
                _request = req;
                _response = resp;
                type = HTTP_REQUEST;
            }

            public HttpRequest Request {
                get { return _request; }
            }
            
            public HttpResponse Response {
                get { return _response; }
            }
        }

        public class ServiceNonHttpContext : ServiceContext {
            public string classMethod;
            public Parameter args;
            
            public ServiceNonHttpContext(){
                type = NON_HTTP_REQUEST;
            }
        }

        public class AsyncNonHttpContext : ServiceContext {
            public string classMethod;
            public Parameter args;
            private readonly int _contextId;
            
            /// <summary>
            /// The id is shared with the async tracer's startService, so the context and the trace
            /// carry the same value.
            /// </summary>
            public AsyncNonHttpContext(int id){
                type = NON_HTTP_REQUEST;
                _contextId = id;
            }

            public int ContextId {
                get { return _contextId; }
            }
        }

        /// <summary>
        /// Registers the framework dispatch method signatures under the handler code hashes held by
        /// InterceptionIndirect.
        /// </summary>
        public static void SendServiceMethod() {
            AgentText.addMethod(InterceptionIndirect.wcfServiceHandlerCodeHash, "System.ServiceModel.Dispatcher.SyncMethodInvoker.Invoke(System.Object,System.Object[],System.Object)System.Object");
            AgentText.addMethod(InterceptionIndirect.blazorServiceHandlerCodeHash, "Microsoft.AspNetCore.Components.EventCallbackWorkItem.InvokeAsync<T>(System.MulticastDelegate, T)System.Threading.Tasks.Task");
            AgentText.addMethod(InterceptionIndirect.complusServiceHandlerCodeHash, "System.EnterpriseServices.RemoteServicedComponentProxy.Invoke(System.Runtime.Remoting.Messaging.IMessage)System.Runtime.Remoting.Messaging.IMessage");
            AgentText.addMethod(InterceptionIndirect.netRemoteServiceHandlerCodeHash, "System.Runtime.Remoting.Channels.BinaryServerFormatterSink.ProcessMessage(System.Runtime.Remoting.Channels.IServerChannelSinkStack,System.Runtime.Remoting.Messaging.IMessage,System.Runtime.Remoting.Channels.ITransportHeaders,System.IO.Stream,System.Runtime.Remoting.Messaging.IMessage,System.Runtime.Remoting.Channels.ITransportHeaders,System.IO.Stream)System.Runtime.Remoting.Channels.ServerProcessing");
        }

        public delegate ServiceContext ProcessHttpServiceDelegate(int hash, string fullDescriptor, object request, object response);
	    public delegate void               ProcessTierCallDelegate(ActiveObject o, object serviceSpecificContext);
	    public delegate void               ProcessEndTraceDelegate(object p0, ServiceContext ctx, Exception tw);

        public object startService(int hash, 
	                                   string fullDescriptor, 
	                                   object request, 
	                                   object response, 
	                                   ProcessHttpServiceDelegate httpServiceFunc) {
            // A service call nested inside one already traced on this thread is not traced again.
            if (InterceptionIndirect.GetActiveObjectInstance() != null) return null;
            if (!NetManager.IsSessionOpened) return null;
            return httpServiceFunc(hash, fullDescriptor, request, response);
        }

        public static ServiceHttpContext ProcessHttpService(
	                                           int hash, 
	                                           string fullDescriptor, 
	                                           object request, 
	                                           object response){
	        // The casts throw if the objects are not System.Web request and response types, and
	        // nothing here catches that.
	        ServiceHttpContext ctx = new ServiceHttpContext((HttpRequest)request, (HttpResponse)response);
	        // A request whose lorroren-fem-enabled header is "true" (in any case) only has client
	        // performance captured and gets no trace, so null is returned.
	        if ("true".Equals(ctx.Request.Headers.Get("lorroren-fem-enabled"), StringComparison.OrdinalIgnoreCase)) {
	            HttpServiceUtil.captureClientPerf(ctx.Request, ctx.Response);
	            return null;
	        }
	        ctx.activeObject = HttpServiceTrace.Instance.startTrace(hash, fullDescriptor, ctx.Request, ctx.Response);
	        if (ctx.activeObject == null) {
	            return null;
	        }
	        // Links the ActiveObject back to its context before reject runs, so rejectors see a
	        // fully linked context.
	        ctx.activeObject.ServiceContext = ctx;
	        ctx.activeObject.ServiceCallType = RemoteCallTypeDef.HTTP;
	        // When reject returns false it also sets the status to BEGIN. The context is returned
	        // either way, with the verdict kept in plcFiltered.
	        ctx.plcFiltered = reject(RemoteCallTypeDef.HTTP, ctx);
            return ctx;
        }
		
		public object startService(RemoteCallTypeDef callType,
									int originHash, 
									string originFullDescriptor,
									int  fullDescriptorHash, 
									string fullDescriptor, 
									 Parameter parameter, 
									  ProcessTierCallDelegate processTierCallFunc,
									   object tierParameter){ 
            ActiveObject o2 = InterceptionIndirect.GetActiveObjectInstance();
            if(o2 != null) return null;
            if(!NetManager.IsSessionOpened) return null;
            
            ServiceNonHttpContext ctx = new ServiceNonHttpContext();
            ctx.activeObject = _nonHttpServiceTrace.startService(callType, originHash, originFullDescriptor, fullDescriptor, parameter, processTierCallFunc, tierParameter);
            if(ctx.activeObject == null) return null;
            ctx.activeObject.ServiceContext = ctx;
            ctx.activeObject.ServiceCallType = callType;
            // Non-HTTP calls skip reject, so the BEGIN status is set here directly.
            ctx.activeObject.status = ActiveObjectStatus.BEGIN;
            ctx.activeObject.TypeOnService = callType;
            ctx.classMethod = fullDescriptor;
            return ctx;
        }
        
        public object startAsyncService(RemoteCallTypeDef callType,
                                   int originHash, 
                                   string originFullDescriptor,
                                   int  fullDescriptorHash, 
                                   string fullDescriptor, 
                                   Parameter parameter, 
                                   ProcessTierCallDelegate processTierCallFunc, 
                                   object tierParameter){
                                                    
            ActiveObject o2 = InterceptionIndirect.GetActiveObjectInstance();
            if(o2 != null) return null;
            if(!NetManager.IsSessionOpened) return null;
            
		    int id = IdGen.next(32);
		    
            AsyncNonHttpContext ctx = new AsyncNonHttpContext(id);
            ctx.activeObject = _asyncNonHttpServiceTrace.startService(id, callType, originHash, originFullDescriptor, fullDescriptor, parameter, processTierCallFunc, tierParameter);
            if(ctx.activeObject == null) return null;
            // Unlike the synchronous non-HTTP path, the ActiveObject's ServiceContext is not
            // assigned here.
            ctx.activeObject.ServiceCallType = callType;
            ctx.activeObject.status = ActiveObjectStatus.BEGIN;
            ctx.activeObject.TypeOnService = callType;
            ctx.classMethod = fullDescriptor;

            return ctx;
        }

	    /// <summary>
	    /// Does nothing when the token is null or not a ServiceContext, as when a start method
	    /// returned null. In that case endTraceFunc is not called either. Exceptions from the leak
	    /// check or from endTraceFunc are logged under COM005 and swallowed.
	    /// </summary>
	    public void endService(object rtn, object stat, Exception thr, ProcessEndTraceDelegate endTraceFunc) {
            ServiceContext ctx = stat as ServiceContext;
	        if (ctx == null) return;
	        try {
                if(ctx.activeObject != null) { 
                    ActiveObject o = ctx.activeObject;
                    // Warns only when connection leak tracing is enabled and an SQL leak is
                    // detected. This happens before endTraceFunc runs.
                    if(ConfValue.s_enable_connection_leak_trace && o.HasConnectionLeak(ConnectionEnumKey.SQL)){
                        ActiveObjectErrorRaiser.profileWarningEvent(o, ProfileEventCode.WarningConnectionLeak, null, false);
                    }
                }
                endTraceFunc(rtn, ctx, thr);
            } catch(Exception e) {
                Logger.info("COM005", e.ToString(), false);
            }
        }

        /// <summary>
        /// Returns false for null tokens, non-ServiceContext tokens, and non-HTTP contexts. An
        /// exception also yields false, because a true verdict returns before any later step can
        /// throw.
        /// </summary>
        public static bool reject(RemoteCallTypeDef callType, object stat) {
            bool rejected = false;
            if (stat != null) {
                try {
                    ServiceContext ctx = stat as ServiceContext;
                    if (ctx == null) return rejected;
                    switch (ctx.type) {
                        case ServiceContext.HTTP_REQUEST: {
                            ServiceHttpContext httpCtx = ctx as ServiceHttpContext;
                            // The merged rejector combines the HTTP rejector and the
                            // repetitive-call rejector.
                            rejected = MergedServiceRejector.reject(httpCtx, new IServiceRejector[] {HttpServiceRejector.Instance, RepetitiveCallServiceRejector.Instance});
                            break;
                        }
                    }
                    if (rejected) return true;
                    // A context that was not rejected moves to BEGIN status.
                    if (ctx.activeObject != null) ctx.activeObject.status = ActiveObjectStatus.BEGIN;
                } catch (Exception) {}
            }
            return rejected;
        }      
        
        /// <summary>
        /// Forwards to the non-HTTP adapter. Any exception is logged under COM004 and the default
        /// is returned: false here, 0 for rint and null for rObject.
        /// </summary>
        public bool rboolean(object stat){
            try {
                return ProfileAdapter.NonHttpService.rboolean(stat);
            } catch (Exception e) {
                Logger.debug("COM004", "ServiceAdapter Exception: " + e.ToString(), true);
            }
            return false;
        }
        public int rint(object stat){
            try {
                return ProfileAdapter.NonHttpService.rint(stat);
            } catch (Exception e) {
                Logger.debug("COM004", "ServiceAdapter Exception: " + e.ToString(), true);
            }
            return 0;
        }
        public object rObject(object stat){
            try {
                return ProfileAdapter.NonHttpService.rObject(stat);
            } catch (Exception e) {
                Logger.debug("COM004", "ServiceAdapter Exception: " + e.ToString(), true);
            }
            return null;
        }       
	}
}
