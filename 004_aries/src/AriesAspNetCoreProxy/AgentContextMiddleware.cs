/*
 * ASP.NET Core middleware that opens a trace for each request, runs the rest of the pipeline, and
 * then closes the trace. Invoke calls Preprocess first. Preprocess can end front-end monitoring
 * requests early or wrap the response body. It then starts a service through ProfileServiceProxy,
 * passing ProcessHttpService as the delegate that builds the AspNetCoreServiceHttpContext. That
 * context is stored in HttpContext.Items under "j_aspnetcore_context", and the presence of the key
 * also marks the request as already being traced. Postprocess ends the service, passing along any
 * exception that AgentExceptionMiddleware saved under "j_aspnetcore_context_error", and then
 * removes the Items entry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using aries;
using aries.Base;
using aries.control;
using aries.core;
using aries.net;
using aries.runtime.tracer;
using aries.runtime.tracer.impl;
using aries.runtime.tracer.service;
using aries.util;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using WebContainerProxy;

namespace AriesAspNetCoreProxy
{
	public class AgentContextMiddleware
	{
		private readonly RequestDelegate _next;

		public AgentContextMiddleware(RequestDelegate next)
		{
			_next = next;
		}

		public async Task Invoke(HttpContext context)
		{
			bool bEndProcess = false;
			string responseText = null;
			AspNetCoreServiceHttpContext jctx = Preprocess(context, ref bEndProcess, ref responseText);

			// A request rejected by the policy check gets its trace closed at once and never
			// reaches the next middleware. Nothing is written to the response here.
			if (jctx != null && jctx.plcFiltered)
			{
				Postprocess(jctx);
				return;
			}

			// Front-end requests stop here. responseText is set only on the script-serving path,
			// so the client performance capture path writes nothing.
			if (bEndProcess)
			{
				if (!string.IsNullOrEmpty(responseText))
				{
					await context.Response.WriteAsync(responseText);
				}

				return;
			}

			// Postprocess runs on both success and failure so the trace is always ended, and the
			// bare throw keeps the original exception and stack.
			try
			{
				await _next(context);

				if (jctx != null)
				{
					Postprocess(jctx);
				}
			}
			catch (Exception)
			{
				if (jctx != null)
				{
					Postprocess(jctx);
				}

				throw;
			}
		}

		private AspNetCoreServiceHttpContext Preprocess(HttpContext context, ref bool bEndProcess, ref string responseText)
		{
			// If the key is already in Items, a trace is already open for this request, so null is
			// returned and no second trace starts. bEndProcess stays false, so the request still
			// goes on to the next middleware.
			if (context == null || context.Items == null || context.Items.ContainsKey("j_aspnetcore_context"))
			{
				return null;
			}

			// Any failure while handling front-end requests is swallowed, and tracing continues as
			// normal.
			if (ConfValue.s_enable_valrebex_front)
			{
				try
				{
					string headerText = NetCoreExtension.GetHeaderString(context.Request, KeyLiterals.VALREBEX_FRONT_END_FLAG_HEADER_KEY);
					// The header is compared with "true" ignoring case, so "TRUE" also ends the
					// request after capturing client performance.
					if (StringLiterals.CONSTANT_TRUE.Equals(headerText, StringComparison.OrdinalIgnoreCase))
					{
						HttpServiceUtil.captureClientPerf(context.Request, context.Response);
						bEndProcess = true;
						return null;
					}
					else if (ConfValue.s_enable_valrebex_front_hosting_url &&
							  !string.IsNullOrEmpty(NetCoreExtension.GetQueryString(context.Request, KeyLiterals.VALREBEX_FRONT_END_SCRIPT_QUERY_KEY)))
					{
						responseText = HttpServiceUtil.captureAriesFrontScript(context.Response);
						bEndProcess = true;
						return null;
					}
					else
					{
						var responseEncoding = System.Text.Encoding.UTF8;
						// The configured encoding is looked up only when it differs from the
						// default; otherwise UTF-8 is used.
						if (ConfValue.s_valrebex_front_encoding != ConfValue.DEFAULT_VALREBEX_FRONT_ENCODING)
						{
							responseEncoding = System.Text.Encoding.GetEncoding(ConfValue.s_valrebex_front_encoding);
						}
						context.Response.Body = new ResponseCaptureStream(context.Response.Body, context, responseEncoding);
					}
				}
				catch
				{
				}
			}

			try
			{
				// Every request hashes the same fixed descriptor, so all requests share one hash.
				string desc = "Microsoft.AspNetCore.ProcessRequest()System.Void";
				int hash = AriesCRC32.hash(desc);

				// The result is cast with "as", so if startService returns any other type, jctx is
				// null and no trace is attached.
				AspNetCoreServiceHttpContext jctx = ProfileServiceProxy.ServiceImpl.startService(hash, desc, context.Request, context.Response, new ProfileServiceImpl.ProcessHttpServiceDelegate(ProcessHttpService)) as AspNetCoreServiceHttpContext;
				if (jctx != null)
				{
					jctx.HttpContext = context;
					context.Items["j_aspnetcore_context"] = jctx;

					// When query dumping is on, a message such as "[GET] host/path?q=1 (Len == 0)"
					// is recorded. A missing Content-Length counts as 0.
					if (ConfValue.s_dump_http_query)
					{
						HttpRequest request = context.Request;
						ProfileMessageImpl.startEndTimeMessage(jctx.activeObject, string.Format("[{0}] {1}{2}{3} (Len == {4})", jctx.activeObject.http_method, request.Host, request.Path, request.QueryString, request.ContentLength.GetValueOrDefault()));
					}
				}

				return jctx;
			}
			catch
			{
			}

			return null;
		}

		internal AspNetCoreServiceHttpContext ProcessHttpService(int hash, string fullDescriptor, object request, object response)
		{
			// No trace starts when an active object already exists for the current flow or when no
			// network session is open.
			if (InterceptionIndirect.GetActiveObjectInstance.Invoke() != null || !NetManager.IsSessionOpened)
			{
				return null;
			}

			int contextId = IdGen.next(32);
			var jctx = new AspNetCoreServiceHttpContext(contextId)
			{
				Request = (HttpRequest)request, Response = (HttpResponse)response, type = RemoteCallTypeDef.HTTP
			};

			jctx.activeObject = AspNetCoreServiceTrace.Instance.startTrace(contextId, hash, fullDescriptor, jctx.Request, jctx.Response);

			if (jctx.activeObject == null)
			{
				return null;
			}

			// The reject result is stored so that Invoke can skip the pipeline for filtered
			// requests.
			jctx.plcFiltered = ProfileServiceImpl.reject(RemoteCallTypeDef.HTTP, jctx);

			return jctx;
		}

		private void Postprocess(AspNetCoreServiceHttpContext jctx)
		{
			try
			{
				if (jctx == null)
				{
					return;
				}

				HttpContext httpContext = jctx.HttpContext;

				Exception error = null;

				// The saved error can be read only when an HttpContext was attached to jctx.
				bool isValidHttpContext = httpContext != null && httpContext.Items != null;
				if (isValidHttpContext == true && httpContext.Items.ContainsKey("j_aspnetcore_context_error"))
				{
					error = httpContext.Items["j_aspnetcore_context_error"] as Exception;
				}

				ProfileServiceProxy.ServiceImpl.endService(null, jctx, error, new ProfileServiceImpl.ProcessEndTraceDelegate(AspNetCoreServiceTrace.Instance.endTrace));

				if (isValidHttpContext == true)
				{
					httpContext.Items.Remove("j_aspnetcore_context");
				}
			}
			catch (Exception e)
			{
				Logger.info("COM005", e.ToString(), false);
			}
		}
	}
}
