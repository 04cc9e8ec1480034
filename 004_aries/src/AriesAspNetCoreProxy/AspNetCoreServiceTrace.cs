/*
 * Traces ASP.NET Core HTTP requests for the profiler. startTrace builds an ActiveObject from the
 * request, registers it in _activeMeter under its context id and returns it. endTrace later closes
 * that same entry, records the status code and errors, and sends the profile. startTrace returns
 * null without registering anything when the URI, an IGNORE_REQUEST cookie, the remote IP filter
 * or the user-agent rules mark the request as skipped. The static helpers supply the visitor id (a
 * WMONID cookie or a hash of the remote address), the client address, and query or form parameter
 * lookups.
 */
using System;

using AriesCore = aries;
using AriesControl = aries.control;
using AriesUtil = aries.util;
using AriesProfiler = aries.runtime.tracer;
using AriesProfilerService = aries.runtime.tracer.service;
using AriesProfilerAdapter = aries.runtime.tracer.adapter;
using AriesPiAgentCore = aries.runtime;
using AriesCrypt = aries.crypt;
using AriesStaticApi = aries.stat;
using AriesAgent = aries.agent;
using AriesLang = aries.lang;
using AriesBase = aries.Base;
using aries.runtime.tracer.service;
using System.Net.Mail;
/// <summary>NetCore</summary>
namespace AriesAspNetCoreProxy
{
    public class AspNetCoreServiceTrace : AriesProfilerService.HttpSuperTrace
    {
        /// <summary>
        /// Single shared instance, created when the type is first initialized; all per-request
        /// state lives in the ActiveObject, not in this object.
        /// </summary>
        private static readonly AspNetCoreServiceTrace _instance = new AspNetCoreServiceTrace();

        public static AspNetCoreServiceTrace Instance
        {
            get { return _instance; }
        }

        public AriesProfiler.ActiveObject startTrace(int contextId, int hash, string fullDescriptor, Microsoft.AspNetCore.Http.HttpRequest req, Microsoft.AspNetCore.Http.HttpResponse res)
        {
            var activeObj = AriesProfiler.ActiveObject.Create();
            // Header lookups are passed as delegates so the shared tracing code can read ASP.NET
            // Core headers without depending on HttpRequest.
            var uriRequest = AriesProfilerService.HttpServiceTrace.extractUriRequest(req.Path.Value, (h) => { return req.Headers[h]; });
            var ignoreUriRequest = AriesProfilerService.HttpServiceTrace.checkIgnoreUriRequest(uriRequest);
            string ingoreRequestValue = null;
            // The presence of the cookie is enough to skip the request; its value is ignored.
            if (req.Cookies.TryGetValue("IGNORE_REQUEST", out ingoreRequestValue))
            {
                ignoreUriRequest = true;
            }
            if (ignoreUriRequest)
            {
                return null;
            }
            // The rewritten URI, not the raw path, becomes the initial service name and is what
            // later steps match against.
            uriRequest = AriesProfilerAdapter.UrlReplacer.Rewrite(uriRequest);
            activeObj.TypeOnService = AriesCore.core.RemoteCallTypeDef.HTTP;
            activeObj.ServiceName = uriRequest;

            string realRemoteIp = null;
            // getRemoteAddr may take the address from headers; the socket address is passed as the
            // fallback, and the header-derived address is returned separately for the filter
            // below.
            activeObj.ipaddr = AriesProfilerService.HttpServiceUtil.getRemoteAddr((h) => { return req.Headers[h]; }, GetUserHostAddress(req), out realRemoteIp);
            if (AriesControl.AppConfig.IpFilter.Filter(realRemoteIp, activeObj.ipaddr))
            {
                return null;
            }

            activeObj.http_query = req.QueryString.Value;

            // The method descriptor is registered before Initialize so the hash is known when the
            // object is set up.
            aries.runtime.tracer.AgentText.addMethod(hash, fullDescriptor);
            activeObj.Initialize(hash, contextId);
            activeObj.http_method = req.Method;

            activeObj.browser_info = aries.runtime.tracer.service.HttpServiceUtil.getHttpUserAgent((h) => { return req.Headers[h]; });
            // This rejection happens after Initialize but before the object is registered with
            // _activeMeter, so endTrace will find nothing for this context.
            if (aries.runtime.tracer.service.HttpServiceTrace.checkIgnoreUserAgent(activeObj.browser_info))
            {
                return null;
            }

            // From here on, endTrace can find this object through its ContextId.
            _activeMeter.open(activeObj.ContextId, activeObj);

            if (AriesControl.ConfValue.s_enable_valrebex_front)
            {
                // Stores "TxID,start_time,domain_id," plus either NOT_SEND or the response URL;
                // for example TxID 5, start 100 and domain 1 in front-only mode gives
                // "5,100,1,NOT_SEND".
                req.HttpContext.Items["fem.idlist"] = string.Format("{0},{1},{2},", activeObj.TxID, activeObj.start_time, AriesControl.ConfValue.s_domain_id) +
                    ((AriesControl.ConfValue.s_valrebex_front_only) ? "NOT_SEND" : AriesControl.ConfValue.s_valrebex_front_response_url);
            }

            activeObj.wmonid = getSafeWmonID(req, res);

            // Computed once and reused by the request id, parameter profiling and POST tracking
            // steps below.
            var isParamAble = aries.runtime.tracer.service.HttpServiceTrace.isAbleToGetPostParameter(req.ContentType, activeObj.ServiceName);
            // The service name may be extended with request parameters, so its hash is registered
            // only after this call.
            activeObj.ServiceName = aries.runtime.tracer.service.HttpServiceUtil.getRequestId((paramKey) => { return GetParamValues(req, paramKey); }, activeObj.ServiceName, isParamAble, activeObj.http_query);
            aries.runtime.tracer.AgentText.addServiceName(activeObj.ServiceHash, activeObj.ServiceName);

            activeObj.CheckIgnoreDbcTraceUrl();

            if (AriesControl.ConfValue.s_enable_multi_tier_trace)
            {
                // Tier information read from request headers may cause headers to be added to the
                // response.
                aries.runtime.tracer.service.HttpServiceUtil.processTierCall(activeObj, (h) => { return req.Headers[h]; }, (key, value) => { res.Headers.Add(key, value); });
            }

            if (AriesControl.ConfValue.s_profile_http_header_all == true)
            {
                // Profiling every header takes precedence; the configured header list is used only
                // when that switch is off.
                AriesProfilerService.HttpServiceTrace.profileHttpInfoAll(activeObj, req.Headers.Keys.GetEnumerator(), (h) => { return req.Headers[h]; }, "HTTP-HEAD");
            }
            else if (AriesControl.ConfValue.s_profile_http_header != null && AriesControl.ConfValue.s_profile_http_header.Length > 0)
            {
                aries.runtime.tracer.service.HttpServiceTrace.profileHttpHeader((h) => { return req.Headers[h]; }, activeObj);
            }

            if (AriesControl.ConfValue.s_profile_http_parameter != null && AriesControl.ConfValue.s_profile_http_parameter.Length > 0)
            {
                // Parameter profiling uses the single-value lookup, while the request id and POST
                // tracking use the multi-value lookup.
                aries.runtime.tracer.service.HttpServiceTrace.profileParameter((paramKey) => { return GetParamValue(req, paramKey); }, activeObj, isParamAble, activeObj.http_query);
            }

            if (AriesControl.ConfValue.s_http_post_request_tracking_list != null)
            {
                aries.runtime.tracer.service.HttpServiceTrace.httpPostRequestTracking(req.Method, (paramKey) => { return GetParamValues(req, paramKey); }, isParamAble, activeObj);
            }

            AriesProfiler.AgentThroughputMeter.IncrementArrival();
            activeObj.status = AriesCore.LifecycleStatus.ACTIVATED_SERVICE;
            return activeObj;
        }

        /// <summary>
        /// Only contexts of type AspNetCoreServiceHttpContext are handled; any other context is
        /// ignored.
        /// </summary>
        public void endTrace(object o, AriesProfiler.impl.ProfileServiceImpl.ServiceContext ctx, Exception tw)
        {
            var serviceCtx = ctx as AspNetCoreServiceHttpContext;
            if (serviceCtx == null)
                return;

            var req = serviceCtx.Request;
            var res = serviceCtx.Response;
            int contextId = serviceCtx.ContextId;
            try
            {

                // Closing removes the entry, so a second endTrace for the same context, or one
                // whose startTrace returned null, stops here.
                var mtd = (AriesProfiler.ActiveObject)_activeMeter.close(contextId);
                if (mtd == null)
                    return;

                releasePlc(mtd);

                // A failing adapter is logged under COM004 and does not stop the profile from
                // being sent.
                try
                {
                    AriesProfilerAdapter.ProfileAdapter.HttpService.end(req, res, mtd, tw);
                }
                catch (Exception e)
                {
                    AriesBase.Logger.debug("COM004", "ServiceAdapter Exception: " + e.ToString(), true);
                }

                // The status code is read after the adapter's end call, so it reflects the
                // response at this point.
                mtd.http_status_code = res.StatusCode;
                SuperTrace.AddServiceErrorProfile(mtd, tw);

                // The popped thread profile is passed to the XView point sender after the profile
                // itself has been sent.
                AriesLang.profile.PiMethod thrPfl = SuperTrace.PopThreadProfile(mtd);

                AriesPiAgentCore.NetworkCommand.SendProfile(mtd);

                aries.runtime.tracer.service.HttpServiceTrace.sendXViewPoint(mtd, thrPfl);
                AriesProfiler.AgentThroughputMeter.IncrementServiced();
            }
            catch (Exception e)
            {
                AriesBase.Logger.debug("COM005", e.ToString(), true);
            }
        }

        #region s_using_remote_address_for_wmonid
        /// <summary>
        /// With the remote-address option on, the id is a CRC32 of the client address string, so
        /// all requests from one address share an id and no cookie is set.
        /// </summary>
        public static long getSafeWmonID(Microsoft.AspNetCore.Http.HttpRequest req, Microsoft.AspNetCore.Http.HttpResponse res)
        {
            if (AriesControl.ConfValue.s_using_remote_address_for_wmonid == true)
            {
                return AriesUtil.AriesCRC32.hash(GetUserHostAddress(req));
            }
            else
            {
                return getWymonId(req, res);
            }
        }

        public static long getWymonId(Microsoft.AspNetCore.Http.HttpRequest req, Microsoft.AspNetCore.Http.HttpResponse res)
        {
            try
            {
                // A cookie value that parses to nonzero is reused; parse failures fall through to
                // issuing a new cookie.
                var requestWmonId = AriesProfilerService.HttpServiceUtil.getWmonCookieHeader(req.Headers["Cookie"]);
                if (requestWmonId != 0)
                {
                    return requestWmonId;
                }
            }
            catch (Exception)
            {
            }

            var newWmonId = AriesUtil.IdGen.NewId;
            try
            {
                Microsoft.AspNetCore.Http.CookieOptions wmonidOption = new Microsoft.AspNetCore.Http.CookieOptions();
                // A positive setting is a lifetime in days (365 gives one year from now); zero or
                // less leaves Expires unset, so the browser treats it as a session cookie.
                if (AriesControl.ConfValue.s_expire_date_for_wmonid_cookie > 0)
                {
                    wmonidOption.Expires = DateTime.UtcNow + TimeSpan.FromDays(AriesControl.ConfValue.s_expire_date_for_wmonid_cookie);
                }
                wmonidOption.Path = "/";
                wmonidOption.HttpOnly = AriesControl.ConfValue.s_enable_http_only_for_wmonid_cookie;
                wmonidOption.Secure = AriesControl.ConfValue.s_enable_secure_for_wmonid_cookie;
                string cookieDomain = AriesControl.ConfValue.s_wmonid_cookie_domain;

                // Without a configured domain, the browser scopes the cookie to the request host.
                if (cookieDomain != null)
                    wmonidOption.Domain = cookieDomain;

                // Cookie failures are swallowed so that tracing never breaks the response.
                res.Cookies.Append("WMONID", newWmonId, wmonidOption);
            }
            catch (Exception)
            {

            }
            return 0;
        }
        #endregion

        #region get user's host address
        public static string GetUserHostAddress(Microsoft.AspNetCore.Http.HttpRequest req)
        {
            var connection = req.HttpContext.Connection;
            return connection.RemoteIpAddress.ToString();
        }
        #endregion

        #region to get query values
        /// <summary>
        /// A query value wins only if it is non-empty, so "?id=" with a form field id=7 yields "7".
        /// </summary>
        public static string GetParamValue(Microsoft.AspNetCore.Http.HttpRequest req, string paramKey)
        {

            var paramValue = aries.NetCoreExtension.GetQueryString(req, paramKey);
            if (string.IsNullOrEmpty(paramValue) == false)
                return paramValue;

            return aries.NetCoreExtension.GetFormString(req, paramKey);
        }

        public static string[] GetParamValues(Microsoft.AspNetCore.Http.HttpRequest req, string paramKey)
        {
            Microsoft.Extensions.Primitives.StringValues values;
            // Unlike GetParamValue, a query key present with an empty value is returned as is,
            // with no form fallback.
            if (req.Query.TryGetValue(paramKey, out values))
            {
                return values.ToArray();
            }
            // HasFormContentType is checked first because reading Form on a non-form request
            // throws; null means the key is in neither source.
            if (req.HasFormContentType && req.Form.TryGetValue(paramKey, out values))
            {
                return values.ToArray();
            }
            return null;
        }
        #endregion
    }
}
