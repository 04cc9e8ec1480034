/*
 * Middleware that saves any exception from later middleware in HttpContext.Items under
 * "j_aspnetcore_context_error", where AgentContextMiddleware.Postprocess picks it up, and then
 * rethrows it.
 */
using System;
using System.Threading.Tasks;
using aries;
using aries.Base;
using aries.control;
using aries.runtime.tracer;
using aries.runtime.tracer.impl;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AriesAspNetCoreProxy
{
    public class AgentExceptionMiddleware
    {
        private readonly RequestDelegate _next;

        public AgentExceptionMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            try
            {
                await _next(context);
            }
            catch (Exception e)
            {
                // The error is saved only if Items is available; otherwise it passes through
                // unrecorded.
                if (context != null && context.Items != null)
                {
                    context.Items["j_aspnetcore_context_error"] = e;
                }

                // Rethrowing keeps normal error handling in place; this middleware only records
                // the exception.
                throw;
            }
        }
    }
}
