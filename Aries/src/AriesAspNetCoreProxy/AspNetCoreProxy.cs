/*
 * Hooks the agent into an ASP.NET Core application through static entry points that take untyped
 * objects and return quietly when the object is not of the expected type. AspNetCoreProxy adds
 * AgentContextMiddleware and AspNetCoreExceptionProxy adds AgentExceptionMiddleware, each at most
 * once per process through its own static flag. AspNetCoreContextServiceProxy registers
 * HttpContextAccessor and installs GetAspNetCoreAsyncCurrentActiveObject as the agent's way to
 * find the current request's active object, read from the "j_aspnetcore_context" Items entry that
 * AgentContextMiddleware sets.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using aries;
using aries.control;
using aries.lang;
using aries.lang.profile;
using aries.net;
using aries.runtime;
using aries.runtime.tracer;
using aries.runtime.tracer.impl;
using aries.util;

namespace AriesAspNetCoreProxy
{
    public class AspNetCoreProxy
    {
        /// <summary>
        /// Set after the first registration; later calls return without adding the middleware
        /// again.
        /// </summary>
        private static bool _initialized = false;

        public static void Initialize(object appBuilder)
        {
            IApplicationBuilder builder = appBuilder as IApplicationBuilder;
            if (builder == null || _initialized == true)
            {
                // Logs the container type both when the object is not an IApplicationBuilder and
                // when the middleware is already registered.
                if (appBuilder != null) aries.Base.Logger.info("COM015", "Container type: " + appBuilder.GetType().FullName, false);
                return;
            }

            // The middleware is placed at the current point of the pipeline, so it only sees
            // requests that reach this position.
            builder.UseMiddleware<AgentContextMiddleware>();

            _initialized = true;
        }
    }

    public class AspNetCoreExceptionProxy
    {
        private static bool _initialized = false;

        public static void Initialize(object appBuilder)
        {
            IApplicationBuilder builder = appBuilder as IApplicationBuilder;
            if (builder == null || _initialized == true)
            {
                return;
            }

            builder.UseMiddleware<AgentExceptionMiddleware>();

            _initialized = true;
        }
    }

    public class AspNetCoreContextServiceProxy
    {
        public static void Initialize(object services)
        {
            IServiceCollection serviceCollection = services as IServiceCollection;
            if (serviceCollection == null)
            {
                return;
            }

            try 
            {
                serviceCollection.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();
                // The lookup is installed only if the registration above did not throw.
                InterceptionIndirect.GetActiveObjectInstance = new InterceptionIndirect.GetActiveObjectDelegate(GetAspNetCoreAsyncCurrentActiveObject);
            }
            catch (Exception e)
            {
                // Proxy failed
                aries.Base.Logger.info("AN010", $"[ProxyFailed] {e.ToString()}", false);
            }
        }

        /// <summary>
        /// Without an HttpContext, the async non-HTTP item is used. Otherwise the Items entry may
        /// hold an AspNetCoreServiceHttpContext or a ProfileServiceImpl.AsyncNonHttpContext; any
        /// other value, or none, gives null.
        /// </summary>
        public static ActiveObject GetAspNetCoreAsyncCurrentActiveObject()
        {
            // A fresh accessor works because HttpContextAccessor keeps the current HttpContext in
            // static async-local storage shared by all instances.
            HttpContextAccessor httpContextAccessor = new HttpContextAccessor();
            if (httpContextAccessor.HttpContext == null || httpContextAccessor.HttpContext.Items == null)
            {
                if (AsyncNonHttpContextAccessor.Item != null) return AsyncNonHttpContextAccessor.Item.activeObject;
                else return null;
            }

            object aspNetAsyncCtxObj = httpContextAccessor.HttpContext.Items["j_aspnetcore_context"];
            if (aspNetAsyncCtxObj == null) return null;

            AspNetCoreServiceHttpContext aspNetAsyncCtx = aspNetAsyncCtxObj as AspNetCoreServiceHttpContext;
            if (aspNetAsyncCtx != null)
            {
                return aspNetAsyncCtx.activeObject;
            }
            else
            {
                ProfileServiceImpl.AsyncNonHttpContext asyncNonHttpCtx = aspNetAsyncCtxObj as ProfileServiceImpl.AsyncNonHttpContext;
                if (asyncNonHttpCtx != null)
                {
                    return asyncNonHttpCtx.activeObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches only descriptors with IHttpContextAccessor as service type and
        /// HttpContextAccessor as implementation type. Factory or instance registrations have no
        /// ImplementationType and so give false.
        /// </summary>
        public static bool IsInitialized(object services)
        {
            IServiceCollection serviceCollection = services as IServiceCollection;
            if (serviceCollection == null)
            {
                return false;
            }

            foreach (Microsoft.Extensions.DependencyInjection.ServiceDescriptor svc1 in serviceCollection)
            {
                if (svc1.ServiceType == typeof(IHttpContextAccessor)
                    && svc1.ImplementationType == typeof(HttpContextAccessor))
                {
                    return true;
                }
            }

            return false;
        }
    }

}
