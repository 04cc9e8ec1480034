/*
 * Adds AgentExceptionMiddleware to the pipeline when given an IApplicationBuilder, and does
 * nothing for any other argument, including null.
 */
using aries.Base;
using aries.control;
using aries.runtime.tracer;
using Microsoft.AspNetCore.Builder;
using WebContainerProxy;

namespace AriesAspNetCoreProxy
{
	public class AspNetCoreExceptionProxy
	{
		public static void Initialize(object appBuilder)
		{
			var builder = appBuilder as IApplicationBuilder;

			if (builder == null)
			{
				return;
			}

			builder.UseMiddleware<AgentExceptionMiddleware>();
		}
	}
}
