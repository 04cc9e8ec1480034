/*
 * Chooses, once per process, which delegate supplies the current active object to
 * InterceptionIndirect, and exposes that class's non-HTTP context slot. When the
 * Microsoft.AspNetCore.Http reference cannot be resolved, the lookup falls back to the non-HTTP
 * context item and then to the meter's current object; otherwise the ASP.NET Core proxy is used.
 * GetValue and SetValue read and write the shared slot held by InterceptionIndirect.
 */
using System.Net.Sockets;
using aries.runtime;
using System.Runtime.InteropServices;
using AriesAspNetCoreProxy;
using aries.operation;
using System.Security.Cryptography;
using System.Reflection;
using System.Runtime.Loader;
using AriesStarter;
using Microsoft.AspNetCore.Http;
using aries.setting;

namespace aries.extension
{
    public class AsyncLocalFacade
    {
        private static bool _facadeInitialized = false;
        /// <summary>
        /// Any exception is swallowed and leaves _facadeInitialized false, so a later call tries
        /// the whole setup again.
        /// </summary>
        public static void InitializeAsyncLocal()
        {
            try
            {
                if (_facadeInitialized)
                    return;

                // This is set before the reference lookup, so if the lookup throws, the ASP.NET
                // Core proxy stays as the installed delegate.
                InterceptionIndirect.GetActiveObjectInstance = AriesAspNetCoreProxy.AspNetCoreContextServiceProxy.GetAspNetCoreAsyncCurrentActiveObject;

                Assembly? aspnet = null;
                var microsoftAspNetCoreHttpPath = Interception.GetReferencePath("Microsoft.AspNetCore.Http", out _, out aspnet);
                if (microsoftAspNetCoreHttpPath is null)
                {
                    InterceptionIndirect.GetActiveObjectInstance = AsyncLocalFacade.GetAsyncCurrentActiveObject;
                }
                else
                {
                    InterceptionIndirect.GetActiveObjectInstance = AriesAspNetCoreProxy.AspNetCoreContextServiceProxy.GetAspNetCoreAsyncCurrentActiveObject;
                }
                _facadeInitialized = true;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns the active object from the non-HTTP context item when one exists, otherwise the
        /// meter's current object, which may be null.
        /// </summary>
        public static aries.runtime.tracer.ActiveObject? GetAsyncCurrentActiveObject()
        {
            if (AsyncNonHttpContextAccessor.Item != null)
            {
                return AsyncNonHttpContextAccessor.Item.activeObject;
            }
            else
            {
                aries.runtime.tracer.ActiveObject? activeObject = aries.runtime.tracer.ActiveObjectMeter.CurrentActiveObject;
                if (activeObject != null)
                {
                    return activeObject;
                }
                else
                {
                    return null;
                }
            }
        }
        public static AsyncNonHttpContextAccessor? GetValue()
        {
            // With no slot installed, reads yield null and writes are dropped.
            if (InterceptionIndirect.s_asyncNonHttpContextAccessor == null)
                return null;

            return InterceptionIndirect.s_asyncNonHttpContextAccessor.Value;
        }

        public static void SetValue(AsyncNonHttpContextAccessor? ctx)
        {
            if (InterceptionIndirect.s_asyncNonHttpContextAccessor == null)
                return;

            InterceptionIndirect.s_asyncNonHttpContextAccessor.Value = ctx;
        }
    }
}
