/*
 * Wraps each ASP.NET Core request that reaches this middleware in an agent profiling context.
 * Preprocess runs first: it skips requests whose HttpContext.Items already hold
 * "j_aspnetcore_context", may answer front-end measurement requests itself, may wrap the response
 * body in a capture stream, and then starts a service whose context is built by ProcessHttpService
 * and stored under that key. Invoke then does one of three things: it ends a rejected request at
 * once, writes a short-circuit reply, or runs the rest of the pipeline. Postprocess ends the
 * service with any exception stored under "j_aspnetcore_context_error" and removes the Items key.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace AriesAspNetCoreProxy
{
    public class AgentContextMiddleware
    {
        private readonly RequestDelegate _next;

        public AgentContextMiddleware(RequestDelegate next) {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            // Preprocess fills both flags. bEndProcess means the request is answered here without
            // calling the rest of the pipeline, and responseText is the optional body for that
            // answer.
            bool bEndProcess = false;
            string responseText = null;
            AspNetCoreServiceHttpContext jctx = Preprocess(context, ref bEndProcess, ref responseText);
            try
            {
                // A context rejected by ProfileServiceImpl.reject (plcFiltered) never reaches
                // _next. Its trace is ended straight away and the response is left as it is.
                if (jctx != null && jctx.plcFiltered == true)
                {
                    Postprocess(jctx);
                }
                else
                {
                    // Only the short-circuit branches of Preprocess set bEndProcess, and they
                    // return a null context, so there is no trace to end here.
                    if (bEndProcess)
                    {
                        if (!string.IsNullOrEmpty(responseText))
                        {
                            await context.Response.WriteAsync(responseText);
                        }
                    }
                    else
                    {
                        await _next(context);
                        if (jctx != null) Postprocess(jctx);
                    }
                }
            }
            catch (Exception)
            {
                // Ends the trace when the downstream pipeline throws, then rethrows with the
                // original stack so outer error handling still sees the exception.
                if (jctx != null) Postprocess(jctx);
                throw;
            }
        }


        /// <summary>
        /// Returns the started context, or null, in which case the request runs untraced. Failures
        /// while starting the service are swallowed for that reason.
        /// </summary>
        internal static AspNetCoreServiceHttpContext Preprocess(HttpContext context, ref bool bEndProcess, ref string responseText)
        {
            if (context == null || context.Items == null) return null;

            // The key is set only after a context is started, so its presence means one is already
            // open for this HttpContext. Returning null keeps a second trace from starting, and
            // Invoke then neither ends nor removes the first one.
            if (context.Items.ContainsKey("j_aspnetcore_context")) return null;

            if (aries.control.ConfValue.s_enable_valrebex_front == true)
            {
                try {
                    string femFlagInMSInternal = aries.NetCoreExtension.GetHeaderString(context.Request, "aries-fem-enabled");
                    // A header value of "true", in any case, marks a measurement request: client
                    // performance is captured and the request ends with no response text and no
                    // trace.
                    if ("true".Equals(femFlagInMSInternal, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        aries.runtime.tracer.service.HttpServiceUtil.captureClientPerf(context.Request, context.Response);
                        bEndProcess = true;
                        return null;
                    }

                    if (aries.control.ConfValue.s_enable_valrebex_front_hosting_url == true)
                    {
                        string defaultScript = aries.NetCoreExtension.GetQueryString(context.Request, "VALREBEX_FRONT_SCRIPT");
                        // Any non-empty VALREBEX_FRONT_SCRIPT query value makes the middleware
                        // answer with the script text instead of running the application.
                        if (string.IsNullOrEmpty(defaultScript) == false) {
                            responseText = aries.runtime.tracer.service.HttpServiceUtil.captureAriesFrontScript(context.Response);
                            bEndProcess = true;
                            return null;
                        }
                    }

                    System.Text.Encoding enc = System.Text.Encoding.UTF8;
                    // UTF-8 is kept unless the configured encoding differs from the default.
                    // Encoding.GetEncoding throws for an unknown name, and the empty catch then
                    // leaves the body unwrapped.
                    if (aries.control.ConfValue.s_valrebex_front_encoding != aries.control.ConfValue.DEFAULT_VALREBEX_FRONT_ENCODING)
                    {
                        enc = System.Text.Encoding.GetEncoding(aries.control.ConfValue.s_valrebex_front_encoding);
                    }

                    context.Response.Body = new aries.ResponseCaptureStream(context.Response.Body, context, enc);
                } catch {
                }
            }

            try
            {
                string fullDesc = "Microsoft.AspNetCore.ProcessRequest()System.Void";
                // The fixed descriptor is hashed with CRC32, so every request is reported under
                // the same method id.
                int hash = aries.util.AriesCRC32.hash(fullDesc);
                // ProcessHttpService is handed over as the delegate that builds the context. The
                // as cast yields null for any other result type.
                AspNetCoreServiceHttpContext jctx = aries.runtime.tracer.impl.ProfileServiceProxy.ServiceImpl.startService(hash, fullDesc, context.Request, context.Response, new aries.runtime.tracer.impl.ProfileServiceImpl.ProcessHttpServiceDelegate(ProcessHttpService)) as AspNetCoreServiceHttpContext;
                if (jctx != null)
                {
                    // Storing the context in Items lets GetAspNetCoreAsyncCurrentActiveObject find
                    // the active object later and lets the check above detect re-entry.
                    jctx.HttpContext = context; context.Items["j_aspnetcore_context"] = jctx;
                    if (aries.control.ConfValue.s_dump_http_query == true)
                    {
                        HttpRequest req = context.Request;
                        // Records, e.g., "[GET] host/path?x=1 (Len == 0)", where a missing
                        // Content-Length shows as 0.
                        aries.runtime.tracer.impl.ProfileMessageImpl.startEndTimeMessage(jctx.activeObject, $"[{jctx.activeObject.http_method}] {req.Host}{req.Path}{req.QueryString} (Len == {req.ContentLength ?? 0})");
                    }
                }
                return jctx;
            }
            catch
            {
            }
            return null;
        }


        /// <summary>
        /// Returns null when an active object already exists for the current flow, when the network
        /// session is not open, or when startTrace ignores the request. The id from IdGen.next(32)
        /// serves as both the context id and the trace id.
        /// </summary>
        internal static AspNetCoreServiceHttpContext ProcessHttpService(int hash, string fullDescriptor, object request, object response)
        {
            if (aries.InterceptionIndirect.GetActiveObjectInstance() != null || aries.net.NetManager.IsSessionOpened == false) return null;

            int nextContextId = aries.util.IdGen.next(32);

            Microsoft.AspNetCore.Http.HttpRequest req = (Microsoft.AspNetCore.Http.HttpRequest)request;
            Microsoft.AspNetCore.Http.HttpResponse res = (Microsoft.AspNetCore.Http.HttpResponse)response;

            AspNetCoreServiceHttpContext ctx = new AspNetCoreServiceHttpContext(nextContextId);
            ctx.Request = req;
            ctx.Response = res;
            ctx.type = aries.runtime.tracer.impl.ProfileServiceImpl.ServiceContext.HTTP_REQUEST;
            ctx.activeObject = AspNetCoreServiceTrace.Instance.startTrace(nextContextId, hash, fullDescriptor, req, res);
            if (ctx.activeObject == null) return null;

            ctx.plcFiltered = aries.runtime.tracer.impl.ProfileServiceImpl.reject(aries.core.RemoteCallTypeDef.HTTP, ctx);

            return ctx;
        }

        /// <summary>
        /// Ends the service for a context started by Preprocess, passing
        /// AspNetCoreServiceTrace.endTrace to finish the record. A stored value that is not an
        /// Exception counts as no error. Failures are logged as COM005 and never thrown.
        /// </summary>
        internal static void Postprocess(AspNetCoreServiceHttpContext jctx)
        {
            try {
                if (jctx == null) return;
                HttpContext httpCtx = jctx.HttpContext;

                Exception exception = null;
                bool httpCtxAvailable = httpCtx != null && httpCtx.Items != null;
                if (httpCtxAvailable == true && httpCtx.Items.ContainsKey("j_aspnetcore_context_error")) {
                    exception = httpCtx.Items["j_aspnetcore_context_error"] as Exception;
                }

                aries.runtime.tracer.impl.ProfileServiceProxy.ServiceImpl.endService(null, jctx, exception, new aries.runtime.tracer.impl.ProfileServiceImpl.ProcessEndTraceDelegate(AspNetCoreServiceTrace.Instance.endTrace));
                // Removing the key lets a later Preprocess on the same HttpContext start a new
                // trace instead of treating it as re-entry.
                if (httpCtxAvailable) httpCtx.Items.Remove("j_aspnetcore_context");
            } catch(Exception e) {
                aries.Base.Logger.info("COM005", e.ToString(), false);
            }
        }

    }
}
