/*
 * Builds and finishes the agent's ActiveObject record for one ASP.NET Core request. startTrace
 * works as a chain: it resolves the service URI and returns null for ignored URIs, an
 * IGNORE_REQUEST cookie, filtered client addresses and ignored user agents. It then opens the
 * record in the shared _activeMeter and adds service name, visitor id, tier-call headers and
 * profiled headers and parameters. Every null return comes before the record is opened, so a
 * rejected request leaves nothing to close. endTrace closes the record by the same context id,
 * runs the adapter end hook, records status and error, and sends the profile.
 */
using System;
using Microsoft.AspNetCore.Http;
using aries.control;
using aries.core;
using aries.runtime;
using aries.runtime.tracer;
using aries.runtime.tracer.service;
using aries.lang.profile;
using aries.util;

namespace AriesAspNetCoreProxy
{
    public class AspNetCoreServiceTrace : HttpSuperTrace
    {
        /// <summary>
        /// One shared instance; Postprocess passes its endTrace as the delegate that finishes a
        /// service.
        /// </summary>
        private static readonly AspNetCoreServiceTrace _instance = new AspNetCoreServiceTrace();
        public static AspNetCoreServiceTrace Instance
        {
            get { return _instance; }
        }

        public ActiveObject startTrace(int contextId, int hash, string fullDescriptor, HttpRequest req, HttpResponse res)
        {
            ActiveObject activeObject = ActiveObject.Create();

            string uriRequest = HttpServiceTrace.extractUriRequest(req.Path.Value, (string headerKey) => 
            { 
                return req.Headers[headerKey]; 
            });

            // Ignore rules see the URI before UrlReplacer rewrites it.
            bool ignoreRequest = HttpServiceTrace.checkIgnoreUriRequest(uriRequest);

            // If cookie "IGNORE_REQUEST" exists then ignore  
            string cookie;
            // Only the cookie's presence matters; its value is never read.
            if(req.Cookies.TryGetValue("IGNORE_REQUEST", out cookie))
            { 
                ignoreRequest = true; 
            }
            if (ignoreRequest) return null;

            uriRequest = aries.runtime.tracer.adapter.UrlReplacer.Rewrite(uriRequest);

            activeObject.TypeOnService = RemoteCallTypeDef.HTTP;
            activeObject.ServiceName = uriRequest;


            string userAddressFromHeader;
            // The address taken from headers comes back through userAddressFromHeader, and both it
            // and the connection address go to the IP filter.
            activeObject.ipaddr = HttpServiceUtil.getRemoteAddr(
                (string headerKey) => { return req.Headers[headerKey]; },
                GetUserHostAddress(req), out userAddressFromHeader);

            if (AppConfig.IpFilter.Filter(userAddressFromHeader, activeObject.ipaddr))
            {
                return null;
            }

            activeObject.http_query = req.QueryString.Value;
            AgentText.addMethod(hash, fullDescriptor);
            // Initialize runs before _activeMeter.open, which keys the record by
            // activeObject.ContextId.
            activeObject.Initialize(hash, contextId);

            activeObject.http_method = req.Method;
            activeObject.browser_info = HttpServiceUtil.getHttpUserAgent(
                (string headerKey) => { return req.Headers[headerKey]; });
            // Still before the record is opened, so dropping it here needs no cleanup.
            if (HttpServiceTrace.checkIgnoreUserAgent(activeObject.browser_info)) return null;

            // From here the record stays in the meter until endTrace closes it with the context
            // id.
            _activeMeter.open(activeObject.ContextId, activeObject);

            if (ConfValue.s_enable_valrebex_front == true)
            {
                // Stores TxID, start time and domain id, then NOT_SEND when s_valrebex_front_only
                // is true or else the response URL, e.g. "42,1000,7,NOT_SEND".
                req.HttpContext.Items["fem.idlist"] = string.Format("{0},{1},{2},",
                    activeObject.TxID, activeObject.start_time, ConfValue.s_domain_id) +
                    (ConfValue.s_valrebex_front_only == true ? "NOT_SEND" : ConfValue.s_valrebex_front_response_url);
            }

            activeObject.wmonid = getSafeWmonID(req, res);

            // Post body parameters are consulted only when content type and service name allow it.
            // The same flag feeds request-id resolution, parameter profiling and POST tracking
            // below.
            bool isAbleGetPostParameter = HttpServiceTrace.isAbleToGetPostParameter(req.ContentType, activeObject.ServiceName);
            // The service name may be replaced by a request id built from parameter values, so it
            // is registered under ServiceHash only afterwards.
            activeObject.ServiceName = HttpServiceUtil.getRequestId(
                (string paramKey) => { return GetParamValues(req, paramKey); }
                , activeObject.ServiceName, isAbleGetPostParameter, activeObject.http_query);
            AgentText.addServiceName(activeObject.ServiceHash, activeObject.ServiceName);

            activeObject.CheckIgnoreDbcTraceUrl();

            if (ConfValue.s_enable_multi_tier_trace)
            {
                // Reads incoming headers and may add headers to the response.
                HttpServiceUtil.processTierCall(activeObject,
                    (string headerKey) => { return req.Headers[headerKey]; },
                    (string paramKey, string paramValue) => { res.Headers.Add(paramKey, paramValue); }
                    );
            }

            // Profiles either every header or, when the configured list is non-empty, only the
            // listed ones.
            if (ConfValue.s_profile_http_header_all)
            {
                HttpServiceTrace.profileHttpInfoAll(activeObject, req.Headers.Keys.GetEnumerator(),
                    (string headerKey) => { return req.Headers[headerKey]; }, "HTTP-HEAD");
            }
            else if (ConfValue.s_profile_http_header != null && ConfValue.s_profile_http_header.Length > 0)
            {
                HttpServiceTrace.profileHttpHeader((string headerKey) => { return req.Headers[headerKey]; }, activeObject);
            }
            // Parameters are profiled only when some are configured.
            if (ConfValue.s_profile_http_parameter != null && ConfValue.s_profile_http_parameter.Length > 0)
            {
                HttpServiceTrace.profileParameter((string paramKey) => { return GetParamValue(req, paramKey); }
                    , activeObject, isAbleGetPostParameter, activeObject.http_query);
            }
            if (ConfValue.s_http_post_request_tracking_list != null)
            {
                HttpServiceTrace.httpPostRequestTracking(req.Method,
                    (string paramKey) => { return GetParamValues(req, paramKey); }
                    , isAbleGetPostParameter, activeObject);
            }

            // Counts an arrival; endTrace counts the matching serviced request only when it runs
            // through to its end.
            AgentThroughputMeter.IncrementArrival();

            activeObject.status = ActiveObjectStatus.CG_SERVICE;
            
            return activeObject;            
        }

        public void endTrace(object a, aries.runtime.tracer.impl.ProfileServiceImpl.ServiceContext ctx, Exception tw)
        {
            AspNetCoreServiceHttpContext jctx = ctx as AspNetCoreServiceHttpContext;
            if (jctx == null) return;

            HttpRequest req = jctx.Request;
            HttpResponse res = jctx.Response;
            int contextId = jctx.ContextId;

            try
            {
                ActiveObject activeObject = (ActiveObject)_activeMeter.close(contextId);
                // No record in the meter for this id means there is nothing to report.
                if (activeObject == null) return;

                releasePlc(activeObject);

                // A failing adapter hook is logged at debug level and the profile is still sent.
                try
                {
                    aries.runtime.tracer.adapter.ProfileAdapter.HttpService.end(req, res, activeObject, tw);
                }
                catch (Exception e2)
                {
                    aries.Base.Logger.debug("COM004", "ServiceAdapter Exception: " + e2.ToString(), true);
                }

                // Read after the pipeline has finished, so it reflects the final response.
                activeObject.http_status_code = res.StatusCode;
                SuperTrace.AddServiceErrorProfile(activeObject, tw);
                PiMethod rootPiMethod = SuperTrace.PopThreadProfile(activeObject);

                NetworkCommand.SendProfile(activeObject);

                HttpServiceTrace.sendXViewPoint(activeObject, rootPiMethod);

                AgentThroughputMeter.IncrementServiced();
            }
            catch (Exception e3)
            {
                // Other failures are logged under COM005 and not rethrown, so ending a trace never
                // throws into the request.
                aries.Base.Logger.debug("COM005", e3.ToString(), true);
            }
        }

        /// <summary>
        /// Returns the CRC32 hash of the remote address when s_using_remote_address_for_wmonid is
        /// on, otherwise the WMONID cookie value.
        /// </summary>
        public static long getSafeWmonID(HttpRequest req, HttpResponse res)
        {
            if (ConfValue.s_using_remote_address_for_wmonid == true)
            {
                return aries.util.AriesCRC32.hash(AspNetCoreServiceTrace.GetUserHostAddress(req));
            }
            else
            {
                return getWymonId(req, res);
            }
        }

        /// <summary>
        /// Returns the WMONID parsed from the Cookie header when it is non-zero. Otherwise it
        /// issues a new WMONID cookie and returns 0, so a first-time visitor is identified only
        /// from the next request on. Parse and cookie errors are ignored.
        /// </summary>
        public static long getWymonId(HttpRequest req, HttpResponse res)
        {
            try
            {
                string cookieHeader = req.Headers["Cookie"];
                long wmonid_long = HttpServiceUtil.getWmonCookieHeader(cookieHeader);
                if (wmonid_long != 0)
                {
                    return wmonid_long;
                }
            }
            catch (Exception) { }

            string newWmonId = IdGen.NewId;
            try
            {
                CookieOptions opt = new CookieOptions();
                // With a positive setting, e.g. 30, the cookie expires 30 days from now in UTC;
                // otherwise no expiry is set and it is a session cookie.
                if (ConfValue.s_expire_date_for_wmonid_cookie > 0)
                {
                    opt.Expires = DateTime.UtcNow + TimeSpan.FromDays(ConfValue.s_expire_date_for_wmonid_cookie);
                }
                opt.Path = "/";
                opt.HttpOnly = ConfValue.s_enable_http_only_for_wmonid_cookie;
                opt.Secure = ConfValue.s_enable_secure_for_wmonid_cookie;
                string wmonid_domain = ConfValue.s_wmonid_cookie_domain;
                // Domain is set only when configured; otherwise the browser scopes the cookie to
                // the request host.
                if (wmonid_domain != null) opt.Domain = wmonid_domain;
                res.Cookies.Append("WMONID", newWmonId, opt);
            }
            catch (Exception) { }

            return 0;
        }

        public static string GetUserHostAddress(HttpRequest req) 
        {
            return req.HttpContext.Connection.RemoteIpAddress.ToString();
        }

        /// <summary>
        /// The query string wins. A missing or empty query value falls back to the form, so an id
        /// sent only as form field id=5 gives "5".
        /// </summary>
        public static string GetParamValue(HttpRequest req, string paramKey)
        {
            string qs = aries.NetCoreExtension.GetQueryString(req, paramKey);
            if (string.IsNullOrEmpty(qs) == false)
            {
                return qs;
            }
            else
            {
                return aries.NetCoreExtension.GetFormString(req, paramKey);
            }
        }

        /// <summary>
        /// Returns all query values when the key is present, else form values when the request has
        /// a form content type, else null. Reading req.Form makes ASP.NET Core read the request
        /// body.
        /// </summary>
        public static string[] GetParamValues(HttpRequest req, string paramKey)
        {
            Microsoft.Extensions.Primitives.StringValues qsValues;
            if (req.Query.TryGetValue(paramKey, out qsValues))
            {
                return qsValues.ToArray();
            }
            
            if (req.HasFormContentType == true && req.Form.TryGetValue(paramKey, out qsValues))
            {
                return qsValues.ToArray();
            }

            return null;
        }
    }
}
