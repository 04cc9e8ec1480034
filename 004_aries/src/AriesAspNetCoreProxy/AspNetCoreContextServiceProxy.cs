/*
 * Registers IHttpContextAccessor in the service collection and installs a lookup that finds the
 * current request's active object. GetAspNetCoreAsyncCurrentActiveObject reads the object that
 * AgentContextMiddleware stored in HttpContext.Items, and falls back to
 * AsyncNonHttpContextAccessor when there is no HTTP context. IsInitialized checks whether the
 * registration has already been made.
 */
using System;
using aries;
using aries.Base;
using aries.control;
using aries.net;
using aries.runtime.tracer;
using aries.runtime.tracer.impl;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using WebContainerProxy;

namespace AriesAspNetCoreProxy
{
    public class AspNetCoreContextServiceProxy
    {
        public static void Initialize(object services)
        {
            var svc = services as IServiceCollection;

            if (svc == null)
            {
                Logger.info("Diag", "ANCCSP.Core.Proxy: svc == null", false);
                return;
            }

            try
            {
                // The singleton accessor lets HttpContext be reached from code that receives no
                // context parameter.
                svc.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();

                // From this point on, ProcessHttpService and other callers use this method to
                // decide whether a trace is already active.
                InterceptionIndirect.GetActiveObjectInstance = GetAspNetCoreAsyncCurrentActiveObject;
            }
            catch (Exception e)
            {
                Logger.info("AN010",
                    string.Format("[ProxyFailed] {0}", e.ToString()), false);
            }
        }

        public static ActiveObject GetAspNetCoreAsyncCurrentActiveObject()
        {
            // A new HttpContextAccessor is created on each call. HttpContextAccessor keeps the
            // current context in async-local state, so a fresh instance still sees the current
            // request.
            var accessor = new HttpContextAccessor();
            if (accessor.HttpContext == null || accessor.HttpContext.Items == null)
            {
                // Outside an HTTP request, the object is taken from the non-HTTP async context
                // instead.
                if (AsyncNonHttpContextAccessor.Item != null)
                {
                    return AsyncNonHttpContextAccessor.Item.activeObject;
                }

                return null;
            }

            // The stored value may be either an HTTP context or a non-HTTP async context; any
            // other type gives null.
            object obj = accessor.HttpContext.Items["j_aspnetcore_context"];
            if (obj == null)
            {
                return null;
            }

            var aspNetCoreServiceHttpContext = obj as AspNetCoreServiceHttpContext;
            if (aspNetCoreServiceHttpContext != null)
            {
                return aspNetCoreServiceHttpContext.activeObject;
            }

            var asyncNonHttpContext = obj as ProfileServiceImpl.AsyncNonHttpContext;
            if (asyncNonHttpContext != null)
            {
                return asyncNonHttpContext.activeObject;
            }

            return null;
        }

        /// <summary>
        /// Returns true only when a registration pairs IHttpContextAccessor with exactly
        /// HttpContextAccessor; an argument that is not an IServiceCollection gives false.
        /// </summary>
        public static bool IsInitialized(object services)
        {
            var svc = services as IServiceCollection;
            if (svc != null)
            {
                foreach (var serviceDescriptor in svc)
                {
                    if (serviceDescriptor.ServiceType == typeof(IHttpContextAccessor) &&
                        serviceDescriptor.ImplementationType == typeof(HttpContextAccessor))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
