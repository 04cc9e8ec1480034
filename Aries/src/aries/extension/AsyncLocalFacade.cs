/*
 * Hooks an async-local context into InterceptionIndirect. InitializeAsyncLocal installs
 * GetAsyncCurrentActiveObject as the active-object lookup and, if none exists yet, creates an
 * AsyncLocalProxy. GetValue and SetValue read and write through that proxy, and both do nothing
 * when it is absent.
 */
using System;
using System.Security;
using System.Web;
using aries.runtime.tracer;
using aries.runtime.tracer.impl;

namespace aries.extension
{
    public class AsyncLocalFacade
    {
        /// <summary>
        /// Set only when this class creates the proxy. If a proxy already existed, every call
        /// assigns the delegate again.
        /// </summary>
        private static bool _facadeInitialized = false;

        public static void InitializeAsyncLocal()
        {
            try
            {
                if (_facadeInitialized)
                    return;

                InterceptionIndirect.GetActiveObjectInstance = new InterceptionIndirect.GetActiveObjectDelegate(GetAsyncCurrentActiveObject);
                if (InterceptionIndirect.s_asyncNonHttpContextAccessorAsObject == null)
                {
                    InterceptionIndirect.s_asyncNonHttpContextAccessorAsObject = new AsyncLocalProxy();
                    _facadeInitialized = true;
                }
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Tries the async accessor's item first, then ActiveObjectMeter.CurrentActiveObject, then
        /// a service context stored in HttpContext.Items under "j_aspnetcore_context". It returns
        /// null when none of these gives a value.
        /// </summary>
        public static ActiveObject GetAsyncCurrentActiveObject()
        {
            if (AsyncNonHttpContextAccessor.Item != null)
            {
                return AsyncNonHttpContextAccessor.Item.activeObject;
            }

            ActiveObject current = ActiveObjectMeter.CurrentActiveObject;
            if (current != null)
                return current;

            HttpContext httpContext = HttpContext.Current;
            if (httpContext == null)
                return null;

            if (!httpContext.Items.Contains("j_aspnetcore_context"))
                return null;

            // The "as" cast gives null when the stored item is some other type, so the method
            // returns null instead of throwing.
            ProfileServiceImpl.ServiceContext serviceContext = httpContext.Items["j_aspnetcore_context"] as ProfileServiceImpl.ServiceContext;
            if(serviceContext != null)
                return serviceContext.activeObject;

            return null;
        }

        public static AsyncNonHttpContextAccessor GetValue()
        {
            if (InterceptionIndirect.s_asyncNonHttpContextAccessorAsObject == null)
                return null;
            return InterceptionIndirect.s_asyncNonHttpContextAccessorAsObject.CurrentContext;
        }

        public static void SetValue(AsyncNonHttpContextAccessor ctx)
        {
            if (InterceptionIndirect.s_asyncNonHttpContextAccessorAsObject == null)
                return;
            InterceptionIndirect.s_asyncNonHttpContextAccessorAsObject.SetValue(ctx);
        }
    }
}
