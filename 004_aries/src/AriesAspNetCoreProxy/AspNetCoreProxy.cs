/*
 * Adds AgentContextMiddleware to the pipeline when given an IApplicationBuilder.
 */
using aries.Base;
using aries.control;
using aries.runtime.tracer;
using Microsoft.AspNetCore.Builder;
using WebContainerProxy;

namespace AriesAspNetCoreProxy
{
    public class AspNetCoreProxy
    {
        public static void Initialize(object appBuilder)
        {
            var builder = appBuilder as IApplicationBuilder;

            if (builder == null)
            {
                // For a non-null argument of another type, its type name is logged; null is
                // ignored silently.
                if (appBuilder != null)
                {
                    Logger.info("COM015", "Container type: " + appBuilder.GetType().FullName, false);
                }

                return;
            }

            builder.UseMiddleware<AgentContextMiddleware>();
        }
    }
}
