using System;
using System.Collections;
using System.Text;
using aries.core;
using aries.control;
using aries.extension;
using aries.lang.record;
using aries.lang.profile;
using aries.Base;
using aries.lang.var;
using aries.io;
using System.Web;
using System.Collections.Generic;
using Aries.apache.httpclient;
using aries.runtime.tracer.adapter;
using aries.runtime.tracer.impl;
using aries.runtime.tracer.dbc;
using System.Net;
using aries.runtime.tracer.@internal;
using aries.util;
using aries.extension;
using aries.valrebex.support;
#if !Core2
using System.Web.Services.Protocols;
using System.Web.SessionState;
#endif


namespace aries.runtime.tracer.service
{
    /// <summary>
    /// Http Service Enterying를 trace한다.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    public class HttpServiceTrace : HttpSuperTrace
    {
        public const string NONURI = "Non-URI";
        private static readonly HttpServiceTrace _instance;
        public static HttpServiceTrace Instance
        {
            get { return _instance; }
        }

        static HttpServiceTrace()
        {
            // Gets or create the static instance
            try
            {
                _instance = new HttpServiceTrace();
            }
            catch (Exception ignore)
            {

            }
        }

        /// <summary>
        /// Trace시작지점을 알린다.
        /// 단 본 method가 service method의 시작 지점을 수행하는 것은 아니다. plugin이 처리하도록 한다.
        /// </summary>
        public ActiveObject startTrace(int hash, string fullDescriptor, HttpRequest req, HttpResponse res)
        {
            // 모든 service method는 일종의 context를 생성하여야 한다.
            ActiveObject activeObject = ActiveObject.Create();
            //1. request String 추출
            //(1) web server에 의한 정적 자원 참조 분석
            String reqkey = extractUriRequest(req.Url.LocalPath, req.Headers.Get);
            bool checkignore = checkIgnoreUriRequest(reqkey);

            HttpCookie ignorecookie;
            if ((ignorecookie = req.Cookies["IGNORE_REQUEST"]) != null)
            {
                checkignore = true;
            }
            if (checkignore)
            {
                return null;
            }

            try
            {
                activeObject.login = HttpContext.Current.User.Identity.Name;
            }
            catch
            {
            }

            // Http Service의 경우 항상 HTTP Type
            activeObject.TypeOnService = RemoteCallTypeDef.HTTP;
            activeObject.ServiceName = reqkey;

            //2. Service IP 추출
            string ipText;
            activeObject.ipaddr = HttpServiceUtil.getRemoteAddr(req.Headers.Get, req.UserHostAddress, out ipText);
            // ip filter  configuration 에 따라서
            if (AppConfig.IpFilter.Filter(ipText, activeObject.ipaddr)) //calls with matched ip will be ignored.
            {
                return null;
            }

            //3. Service Parameter 추출 (Query)
            activeObject.http_query = req.Url.Query;

            //4. Context Set
            AgentText.addMethod(hash, fullDescriptor);
            activeObject.Initialize(hash, 0);

            //5. Method Set
            activeObject.http_method = req.HttpMethod;

            //
            //6. Browser Information 추출
            //
            activeObject.browser_info = HttpServiceUtil.getHttpUserAgent(req.Headers.Get);
            if (checkIgnoreUserAgent(activeObject.browser_info))
                return null;

            //
            // 7. ActiveObject 등록 - start
            //
            _activeMeter.open(activeObject.ContextId, activeObject);

            // Valrebex Front를 위한 TxId 정보 셋팅
            if (ConfValue.s_enable_valrebex_front)
            {
                HttpContext.Current.Items["fem.idlist"] = string.Format("{0},{1},{2},", activeObject.TxID, activeObject.start_time, ConfValue.s_domain_id) +
                                                            (ConfValue.s_valrebex_front_only ? "NOT_SEND" : ConfValue.s_valrebex_front_response_url);
            }

            //
            // 8. WMONID 추출
            //
            activeObject.wmonid = HttpServiceUtil.getSafeWmonID(req, res);


            //
            // 9. service name(=unique url) 추출
            //
            bool canGetPostParameter = isAbleToGetPostParameter(req.ContentType, activeObject.ServiceName);
            activeObject.ServiceName = HttpServiceUtil.getRequestId(req.Params.GetValues, activeObject.ServiceName, canGetPostParameter, activeObject.http_query);
            AgentText.addServiceName(activeObject.ServiceHash, activeObject.ServiceName);

            activeObject.CheckIgnoreDbcTraceUrl();

            //
            // 10. TierCall 처리
            //
            if (ConfValue.s_enable_multi_tier_trace)
            {
                HttpServiceUtil.processTierCall(activeObject, req.Headers.Get, res.AddHeader);
            }

            //
            // Profile HTTP header 
            // 
            if (ConfValue.s_profile_http_header_all)
            {
                profileHttpInfoAll(activeObject, req.Headers.Keys.GetEnumerator(), req.Headers.Get, "HTTP-HEAD");
            }
            else if (!(ConfValue.s_profile_http_header == null || ConfValue.s_profile_http_header.Length == 0))
            {
                profileHttpHeader(req.Headers.Get, activeObject);
            }

            //
            // Profile HTTP parameters
            // 
            if (!(ConfValue.s_profile_http_parameter == null || ConfValue.s_profile_http_parameter.Length == 0))
            {
                profileParameter(req.Params.Get, activeObject, canGetPostParameter, activeObject.http_query);
            }

            //
            // Http Post request tracking
            // 
            if (ConfValue.s_http_post_request_tracking_list != null)
            {
                httpPostRequestTracking(req.HttpMethod, req.Params.GetValues, canGetPostParameter, activeObject);
            }

            // 기본 Profiler Plug-in 호출
            try
            {
                ProfileAdapter.HttpService.start(req, res, activeObject);
            }
            catch (Exception pe)
            {
                Logger.debug("COM004", "ServiceAdapter Exception: " + pe.ToString(), true);
            }

            AgentThroughputMeter.IncrementArrival();
            activeObject.status = 20;
            return activeObject;
        }

        public static bool checkIgnoreUserAgent(string browser_info)
        {
            string[] ignore_user_agent_header = ConfValue.s_ignore_user_agent_header;
            if (ignore_user_agent_header == null) return false;
            if (browser_info == null) return false;
            foreach (string s in ignore_user_agent_header)
            {
                if (browser_info.IndexOf(s, 0, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    return true;
                }
            }
            return false;
        }

        public static string extractUriRequest(string uri, Func<string, string> getHeaderFunc)
        {
            if (String.IsNullOrEmpty(uri))
            {
                return NONURI;
            }

            //사용자 별로 HTTP 헤더 키 별로 ServiceName을 추출한다.
            if (!String.IsNullOrEmpty(ConfValue.s_service_naming_by_http_header))
            {
                var custom_name = getHeaderFunc.Invoke(ConfValue.s_service_naming_by_http_header);
                if (!String.IsNullOrEmpty(custom_name))
                {
                    uri = custom_name;
                }
            }
            if ((ConfValue.s_append_service_naming_by_http_header != null) && (ConfValue.s_append_service_naming_by_http_header.Length > 0))
            {
                foreach (string key in ConfValue.s_append_service_naming_by_http_header)
                {
                    if (!String.IsNullOrEmpty(key))
                    {
                        var value = getHeaderFunc.Invoke(key);
                        if (!String.IsNullOrEmpty(value))
                        {
                            uri = uri + '+' + value;
                        }
                    }
                }
            }

            // service desc가 지정된 경우
            var soapAction = getHeaderFunc.Invoke("SOAPAction");
            if (ConfValue.s_add_hostname_to_application_name)
            {
                var host = getHeaderFunc.Invoke("HOST");
                return host + '/' + ApplySoapAction(uri, soapAction);
            }
            return ApplySoapAction(uri, soapAction);
        }

        public static string ApplySoapAction(string uri, string soapAction)
        {
            if (!String.IsNullOrEmpty(soapAction))
            {
                int found;
                if ((found = soapAction.LastIndexOf('/')) == -1)
                {
                    uri += '/' + soapAction.Trim('"');
                }
                else
                {
                    uri += soapAction.substring(found, -1).TrimEnd(new[] { '"' });
                }
            }
            return uri;
        }

        public static void httpPostRequestTracking(string httpMethod, Func<string, string[]> getParamValuesFunc, bool canGetParameter, ActiveObject o)
        {
            if (httpMethod == "POST")
            {
                string urlTrackingInfo = null;
                string[] httpPostrequestTracking = ConfValue.s_http_post_request_tracking_list;
                if (httpPostrequestTracking != null)
                    for (int i = 0; i < httpPostrequestTracking.Length && canGetParameter; i++)
                    {
                        if (o.http_query != null && o.http_query.IndexOf(httpPostrequestTracking[i] + "=") > -1)
                        {
                            continue;
                        }
                        if (o.ServiceName?.IndexOf(httpPostrequestTracking[i] + "=") > -1)
                        {
                            continue;
                        }
                        try
                        {
                            string[] values = getParamValuesFunc.Invoke(httpPostrequestTracking[i]);
                            if (values != null && values.Length > 0)
                            {
                                string value = values[0];
                                if (value.Length > 80)
                                {
                                    value = value.substring(0, 80) + "...";
                                }
                                if ((urlTrackingInfo == null))
                                {
                                    urlTrackingInfo = httpPostrequestTracking[i] + '=' + value;
                                }
                                else
                                {
                                    urlTrackingInfo = urlTrackingInfo + '&' + httpPostrequestTracking[i] + '=' + value;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            //nothing
                        }
                    }
                if ((urlTrackingInfo != null))
                {
                    o.http_query = o.http_query == null ? "{" + urlTrackingInfo + "}" : ("{" + urlTrackingInfo + "}&") + o.http_query;
                }
            }
        }

        /// <summary>
        /// 지정된 http header를 프로파일 한다.
        /// s_profile_http_header 설정에 지정된 키를 즉, HTTP 헤더의 내용을 PROFILE에 기록한다.
        /// </summary>
        public static void profileHttpHeader(Func<string, string> getHeaderFunc, ActiveObject o)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("HTTP-HEAD: ");
                if (ConfValue.s_profile_http_header != null)
                {
                    for (int i = 0; i < ConfValue.s_profile_http_header.Length; i++)
                    {
                        if (i > 0) sb.Append("; ");
                        string key = ConfValue.s_profile_http_header[i];
                        string value = getHeaderFunc.Invoke(key);
                        if (value != null && value.Length > ConfValue.s_profile_http_value_length)
                            value = value.substring(0, ConfValue.s_profile_http_value_length) + "...";
                        sb.Append(key).Append("=").Append(value);
                    }
                }
                ProfileUtil.addProfile(o, sb.ToString());
            }
            catch (Exception)
            {
                // ignore
            }
        }

        public static void profileHttpInfoAll(ActiveObject activeObject, IEnumerator keys, Func<String, String> getHeaderFunc, string title)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(title + ": ");
                while (keys.MoveNext())
                {
                    string key = keys.Current as string;
                    if (key != null)
                    {
                        var value = getHeaderFunc.Invoke(key);
                        if (!String.IsNullOrEmpty(value))
                        {
                            if (value.Length > ConfValue.s_profile_http_value_length)
                                value = value.substring(0, ConfValue.s_profile_http_value_length) + "...";
                            sb.Append(key).Append("=").Append(value).Append("; ");
                        }
                    }
                }
                ProfileUtil.addProfile(activeObject, sb.ToString());
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// 지정된 http parameter를 프로파일 한다.
        /// s_profile_http_parameter 설정에 지정된 키를 즉, HTTP PARAMETER의 내용을 PROFILE에 기록한다.
        /// </summary>
        public static void profileParameter(Func<String, String> getParamFunc, ActiveObject o, bool canGetParameter, string query)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("HTTP-PARAM: ");
                if (canGetParameter && ConfValue.s_profile_http_parameter != null)
                {
                    for (int i = 0; i < ConfValue.s_profile_http_parameter.Length; i++)
                    {
                        if (i > 0) sb.Append("; ");
                        string key = ConfValue.s_profile_http_parameter[i];
                        string value = getParamFunc.Invoke(key);
                        if (value != null)
                        {
                            if (value.Length > ConfValue.s_profile_http_value_length)
                                value = value.substring(0, ConfValue.s_profile_http_value_length) + "...";
                            sb.Append(key).Append("=").Append(value);
                        }
                    }
                }
                else if (query != null && ConfValue.s_profile_http_parameter != null)
                {
                    for (int i = 0; i < ConfValue.s_profile_http_parameter.Length; i++)
                    {
                        var _key = ConfValue.s_profile_http_parameter[i];
                        var start = query.IndexOf(_key + "=");
                        var valuestart = start + _key.Length + 1;

                        if (start > -1 && valuestart < query.Length)
                        {
                            var end = query.IndexOf('&', valuestart);

                            String value = null;
                            if (end > -1)
                            {
                                end -= valuestart;
                                value = query.substring(valuestart, end);
                            }
                            else
                            {
                                value = query.substring(valuestart, -1);
                            }

                            if (value != null && value.Length > ConfValue.s_profile_http_value_length)
                                value = value.substring(0, ConfValue.s_profile_http_value_length) + "...";

                            sb.Append(_key).Append("=").Append(value);
                        }
                    }
                }

                ProfileUtil.addProfile(o, sb.ToString());
            }
            catch (Exception e)
            {
                // ignore
            }
        }

        /// <summary>
        /// 설정에 따라서 post record를 파싱할 수 있는지 여부를 결정한다. true이면 파싱이 가능하다.
        /// Content Type과 옵션 ignore_url_post_request_parsing_prefix 를 확인해서 가능여부를 판단한다.
        /// </summary>
        public static bool isAbleToGetPostParameter(string contentType, string reqkey)
        {
            //Content Type이 urlencoded 인지 확인한다.
            try
            {
                if (contentType != null && !contentType.StartsWith("application/x-www-form-urlencoded"))
                {
                    return false;
                }
            }
            catch (Exception)
            {
            }
            if (reqkey == null)
            {
                return true;
            }
            //
            // ignore_url_post_request_parsing_prefix 와 같이 설정된 문자열로 시작하는 url request정보에 post record가 있는 경우 파싱하지 않는다.
            // postrequest parsing을 무시 처리하도록 하는 url을 지정
            {
                String[] ignore_url = ConfValue.s_ignore_url_post_request_parsing_prefix;
                if (ignore_url == null || ignore_url.Length == 0)
                    return true;
                for (int i = 0; i < ignore_url.Length; i++)
                {
                    if (reqkey.StartsWith(ignore_url[i]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 주어진 reqkey가 무시해야할 URL인지 결정
        /// </summary>
        /// <param name="reqkey"></param>
        /// <returns>true if reqkey should be ignored</returns>
        public static bool checkIgnoreUriRequest(string reqkey)
        {
            // if null passed, then do not ignore it.
            if (reqkey == null) return false;
            try
            {
                if (ConfValue.s_ignore_url_postfix != null)
                {
                    String[] ignore_url = ConfValue.s_ignore_url_postfix;
                    for (int i = 0; i < ignore_url.Length; i++)
                    {
                        if (reqkey.EndsWith(ignore_url[i]))
                        {
                            return true;
                        }
                    }
                }
                if (ConfValue.s_ignore_url != null)
                {
                    if (ConfValue.s_ignore_url.contains(reqkey))
                    {
                        return true;
                    }
                }
                if (ConfValue.s_ignore_url_prefix != null)
                {
                    String[] ignore_url = ConfValue.s_ignore_url_prefix;
                    for (int i = 0; i < ignore_url.Length; i++)
                    {
                        if (reqkey.StartsWith(ignore_url[i]))
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Trace의 종료지점을 알린다.
        /// 단 본 method가 service method의 시작 지점을 수행하는 것은 아니다. plugin이 처리하도록 한다.
        /// </summary>
        public void endTrace(object a, object ctx, Exception tw)
        {
            ProfileServiceImpl.ServiceHttpContext sctx = ctx as ProfileServiceImpl.ServiceHttpContext;
            if (sctx == null)
                return;

            HttpRequest req = sctx.Request;
            HttpResponse res = sctx.Response;

            int ent = 0;
            if (sctx.activeObject != null)
                ent = sctx.activeObject.ContextId;
            if (ent == 0)
                ent = ProfilerInterop.GetThisThreadId();

            // shutdown의 기능수행..
            try
            {
                ActiveObject activeObject = (ActiveObject)_activeMeter.close(ent);

                if (activeObject == null)
                {
                    return;
                }
                releasePlc(activeObject);

                try
                {
                    //기본 plugin호출
                    ProfileAdapter.HttpService.end(req, res, activeObject, tw);
                }
                catch (Exception pe)
                {
                    Logger.debug("COM004", "ServiceAdapter Exception: " + pe.ToString(), true);
                }

                activeObject.http_status_code = res.StatusCode;
                AddServiceErrorProfile(activeObject, tw);

                PiMethod serviceMethod = PopThreadProfile(activeObject);

                //profile data를 전송한다.
                NetworkCommand.SendProfile(activeObject);

                //MethodPerformance 를 전송한다.
                sendXViewPoint(activeObject, serviceMethod);

                AgentThroughputMeter.IncrementServiced();
            }
            catch (Exception e)
            {
                Logger.debug("COM005", e.ToString(), true);
            }
        }

        public static void sendXViewPoint(ActiveObject o, PiMethod serviceMethod)
        {
            long cpu = serviceMethod.Cpu;
            long elapsedTime = serviceMethod.Time;

            if (o.service_name_changed)
            {
                o.service_name_changed = false;
                AgentText.addServiceName(o.ServiceHash, o.ServiceName);
            }

            XViewPointRecord xViewPointRecord = o.CreatePoint(2, serviceMethod.endTime, elapsedTime, cpu);
            if (!string.IsNullOrEmpty(o.login))
            {
                xViewPointRecord.UserHash = AriesCRC32.hash(o.login);
                AgentText.addLogin(xViewPointRecord.UserHash, o.login);
            }
            if (o.guid != null)
            {
                var guidOrg = o.guid;
                if (ConfValue.s_guid_max_length != -1)
                {
                    guidOrg = guidOrg.Substring(0, Math.Min(ConfValue.s_guid_max_length, guidOrg.Length));
                }
                xViewPointRecord.Guid = Encoding.ASCII.GetBytes(guidOrg);
            }
            if (o.browser_info != null)
            {
                xViewPointRecord.BrowserHash = AriesCRC32.hash(o.browser_info);
                AgentText.addBrowser(xViewPointRecord.BrowserHash, o.browser_info);
            }
            xViewPointRecord.ErrorTypeOrZero = o.error_type_or_zero;
            xViewPointRecord.HttpStatusCodeOrZero = o.http_status_code;
            if (ConfValue.s_topology_mode)
            {
                if (o.incomigType == IncomigOutgoingDef.INCOMING)
                {
                    xViewPointRecord.IncomingRemoteCallInfo = IncomingRemoteCallInfo.createService(o.TypeOnService, o.incomingKey, o.incomingSid, o.incomingAgentId);
                }
            }

            try
            {
                ProfileAdapter.HttpService.interceptServicePerformance(xViewPointRecord);
            }
            catch (Exception pe)
            {
                Logger.debug("COM004", "ServiceAdapter Exception: " + pe.ToString(), true);
            }

            RawRecord rawRecord = new RawRecord(AgentSendPriority.LOSABLE_LOW, RootRawDataType.TRANSACTION);
            RawRecord performanceRecord = RawRecord.CreateFromXViewData(xViewPointRecord);
            rawRecord.WriteListRecord(performanceRecord);
            NetworkCommand.SendRawRecord(rawRecord);
        }
    }


    // --------------------------------------------이하 UTILITY 함수--------------------------------------------
    [System.Security.SecuritySafeCritical]
    public class HttpServiceUtil
    {
        public static string getHttpUserAgent(Func<string, string> getHeaderFunc)
        {
            // browser user agent 분석
            try
            {
                if (ConfValue.s_enable_trace_http_user_agent)
                {
                    return getHeaderFunc.Invoke("user-agent");
                }
            }
            catch (Exception e)
            {
                Logger.debug("COM005", e.ToString(), true);
            }
            return null;
        }

        public static string getRequestId(Func<string, string[]> getParamValuesFunc, string reqid, bool canGetParameter, string query)
        {
            // Http POST의 경우 Service de URI에 Query 정보를 추출하여 생성한다.
            String[] additionalKeys = ConfValue.s_url_additional_request_keys;
            if (additionalKeys == null || additionalKeys.Length == 0)
            {
                return reqid;
            }

            bool isFirst = false;
            if (canGetParameter)
            {
                for (int i = 0; i < additionalKeys.Length; i++)
                {
                    string[] values = getParamValuesFunc.Invoke(additionalKeys[i]);
                    if (values != null && values.Length > 0)
                    {
                        string value = values[0];
                        if (value != null && value.Length > 0)
                        {
                            if (value.Length > 80)
                            {
                                value = value.truncateWithEllipsis(ConfValue.s_profile_method_return_value_length);
                            }

                            if (!isFirst)
                            {
                                reqid = reqid + "+(" + additionalKeys[i] + '=' + value;
                                isFirst = true;
                            }
                            else
                            {
                                reqid = reqid + '&' + additionalKeys[i] + '=' + value;
                            }
                        }
                    }
                }
            }
            else if (query != null)
            {
                //QueryString부분을 수동으로 추출해본다.
                for (int i = 0; i < additionalKeys.Length; i++)
                {
                    if (reqid.IndexOf(additionalKeys[i] + "=") > -1)
                    {
                        continue;
                    }
                    var start = query.IndexOf(additionalKeys[i] + "=");
                    var valuestart = start + additionalKeys[i].Length + 1;
                    if (start > -1 && valuestart < query.Length)
                    {
                        var end = query.IndexOf('&', valuestart);
                        string value;
                        if (end > -1)
                        {
                            end -= valuestart;
                            value = query.substring(valuestart, end);
                        }
                        else
                        {
                            value = query.substring(valuestart, -1);
                        }

                        if (!isFirst)
                        {
                            reqid = reqid + "+(" + additionalKeys[i] + '=' + value;
                            isFirst = true;
                        }
                        else
                        {
                            reqid = reqid + '&' + additionalKeys[i] + '=' + value;
                        }
                    }
                }
            }
            if (isFirst)
            {
                reqid += ")";
            }
            return reqid;
        }

        public static void processTierCall(ActiveObject o, Func<string, string> getHeaderFunc, Action<string, string> addHeaderFunc)
        {
            // 이전 tier로부터 guid를 수신하는 경우 여기에 key값이 기록된다.
            try
            {
                var jac_guid = getHeaderFunc.Invoke(ConfValue.s_guid_http_header_key);
                if (jac_guid != null)
                {
                    o.guid = jac_guid.Trim();
                    if (!String.IsNullOrEmpty(o.guid))
                    {
                        ProfileMessageImpl.startEndTimeMessage(o, "RECV GUID=[" + o.guid + "]");
                    }
                }
                else if (ConfValue.s_enable_guid_from_txid)
                {
                    o.guid = Long32.encode(o.TxID, false);
                }
                else
                {
                    o.guid = null;
                }

                //Topology mode가 켜져있을 때, Tier통신 정보를 생성한다.
                if (ConfValue.s_topology_mode)
                {
                    try
                    {
                        string jac_tier = getHeaderFunc.Invoke(ConfValue.s_topology_http_header_key);
                        string jac_sid = getHeaderFunc.Invoke("X-DomainId");
                        string jac_agent = getHeaderFunc.Invoke("X-AgentId");
                        string ct = getHeaderFunc.Invoke("X-CallTypeId");
                        if (String.IsNullOrEmpty(ct))
                        {
                            o.TypeOnService = RemoteCallTypeDef.HTTP;
                        }
                        else
                        {
                            o.TypeOnService = RemoteCallTypeDef.SOAP;
                        }

                        if ((jac_tier != null) && (jac_sid != null) && (jac_agent != null))
                        {
                            o.incomingKey = long.Parse(jac_tier);
                            o.incomingSid = short.Parse(jac_sid);
                            o.incomingAgentId = int.Parse(jac_agent);
                            o.incomigType = IncomigOutgoingDef.INCOMING; //그래프에 표시하려면 INCOMING으로 해야한다.

                            // 응답메시지 및 CONTEXT에 자신의 agentId를 기록
                            // 유니크ID 생성 규칙 때문에 도메인 정보에 대한 정보가 필요
                            addHeaderFunc.Invoke(ConfValue.s_topology_http_header_key, o.incomingKey.ToString());
                            addHeaderFunc.Invoke("X-DomainId", ConfValue.s_domain_id.ToString());
                            addHeaderFunc.Invoke("X-AgentId", AppConfig.AgentId.ToString());
                        }
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }
            catch (Exception e)
            {
                // ignore
            }
        }

        public static long getWmonCookieHeader(string cookieHeader)
        {
            /*
             * WMONID는 13자리로 구성하며, 구성요소는 [A-Za-z0-9_-] 로 구성 한다.
             *  WMONID가 존재하면 그 값을 죽은 값이던, 변조된 값이던 상관없이 그 값 그대로 응답한다.
             */
            if (cookieHeader != null)
            {
                string wmonCookie;
                var start = cookieHeader.IndexOf("WMONID=");
                if (start > -1)
                {
                    var valueStart = start + "WMONID".Length + 1;
                    var end = cookieHeader.IndexOf(';', valueStart);
                    if (end > -1)
                    {
                        wmonCookie = cookieHeader.substring(valueStart, end - valueStart);
                    }
                    else
                    {
                        wmonCookie = cookieHeader.substring(valueStart, -1);
                    }
                    return IdGen.base64ToLong(wmonCookie);
                }
            }
            return 0;
        }

        /// <summary>
        /// wise 설정에 따른 응답 메시지 출력 처리 내용
        /// 0 : request_reject_message 문자열로 출력
        /// 1 :	request_reject_redirect_url 페이지로 리다이렉트 시킴
        /// </summary>
        /// <param name="res"></param>
        public static void rejectMessageByConfig(HttpResponse res)
        {
            int s_request_reject_type = ConfValue.s_request_reject_type;
            switch (s_request_reject_type)
            {
                case 0:
                    res.ContentType = "text/html";
                    res.Output.WriteLine(ConfValue.s_request_reject_message);
                    break;
                case 1:
                    res.Redirect(ConfValue.s_request_reject_redirect_url, false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// AriesFront-end 성능 정보를 저장.
        /// </summary>
        /// <param name="req">Request</param>
        /// <param name="resp">Response</param>
        public static void captureClientPerf(HttpRequest req, HttpResponse resp)
        {
            try
            {
                HttpContext currentContext = HttpContext.Current;
                if (currentContext.Items.Contains("FEM_PROCESSED"))
                {
                    return;
                }
                currentContext.Items["FEM_PROCESSED"] = true;

                string capturedTxid = req.QueryString["txid"];

                if (!string.IsNullOrEmpty(capturedTxid))
                {
                    long txid = long.Parse(capturedTxid);
                    int dom = int.Parse(req.QueryString["dom"]);
                    int render = int.Parse(req.QueryString["render"]);
                    int dns = int.Parse(req.QueryString["dns"]);
                    int reqLag = int.Parse(req.QueryString["req"]);
                    int respLag = int.Parse(req.QueryString["resp"]);
                    string appId = req.QueryString["appId"];
                    string pageLoadId = req.QueryString["pageLoadId"];

                    RawRecord rawrecord = new RawRecord(AgentSendPriority.LOSABLE_HIGH, RootRawDataType.ARIES_FRONT_MEASURE);
                    RawRecord afvRecord = RawRecord.CreateFromFrontMeasure(txid, dom, render, dns, reqLag, respLag, appId, pageLoadId);
                    rawrecord.WriteListRecord(afvRecord);
                    NetworkCommand.SendRawRecord(rawrecord);
                }
            }
            catch (Exception e)
            {
                // ignore
            }

            //응답을 정상적으로 처리하기 위한 프로세스.
            try
            {
                //정상출력을 위한 조치
                resp.StatusCode = 200;
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.SuppressContent = true;
                HttpContext.Current.ApplicationInstance.CompleteRequest();
            }
            catch
            {
            }
        }

        /// <summary>
        ///  Ajax 로 임포트한 자바스크립트 소스를 대신 전송한다.
        /// </summary>
        /// <param name="resp"></param>
        internal static void captureAriesFrontScript(HttpResponse resp)
        {
            //자바스크립트 컨텐츠 타입을 선언하고 컨텐츠를 전송한다.
            try
            {
                resp.ContentType = "application/javascript";
                resp.Write(ConfValue.s_valrebex_front_js);

                //정상출력을 위한 조치
                resp.StatusCode = 200;
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.SuppressContent = true;
                HttpContext.Current.ApplicationInstance.CompleteRequest();
            }
            catch (Exception e)
            {
                // ignore
            }
        }

        /// <summary>
        /// WMONID를 설정 & 추출하기 위한 메소드 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="res"></param>
        /// <returns></returns>
        public static long getSafeWmonID(HttpRequest req, HttpResponse res)
        {
            if (ConfValue.s_using_remote_address_for_wmonid)
            {
                return AriesCRC32.hash(req.UserHostAddress);
            }

            return getWymonId(req, res);
        }

        public static long getWymonId(HttpRequest req, HttpResponse res)
        {
            /*
             * WMONID는 13자리로 구성하며, 구성요소는 [A-Za-z0-9_-] 로 구성 한다.
             *  WMONID가 존재하면 그 값을 죽은 값이던, 변조된 값이던 상관없이  그 값 그대로 응답한다.
             */

            try
            {
                // 유효한 전역 사용자 식별자 생성
                String header = req.Headers.Get("Cookie");
                long wmonid = getWmonCookieHeader(header);
                if (wmonid != 0)   // cookie도 있는지 확인하고 있는지 확인
                {
                    return wmonid;
                }
            }
            catch (Exception)
            {
            }
            //WMONID가 없으면 생성하고 넣어준다.
            var id = IdGen.NewId;
            try
            {
                HttpCookie cookie = new HttpCookie("WMONID", id);
                if (ConfValue.s_expire_date_for_wmonid_cookie > 0)
                {
                    cookie.Expires = System.DateTime.UtcNow + TimeSpan.FromDays(ConfValue.s_expire_date_for_wmonid_cookie);
                }
                cookie.Path = "/";
                cookie.HttpOnly = ConfValue.s_enable_http_only_for_wmonid_cookie;
                cookie.Secure = ConfValue.s_enable_secure_for_wmonid_cookie;
                var cookieDomain = ConfValue.s_wmonid_cookie_domain;
                if (cookieDomain != null)
                {
                    cookie.Domain = cookieDomain;
                }
                res.Cookies.Add(cookie);
            }
            catch (Exception e)
            {
                // ignore
            }
            return 0;
        }

        public static byte[] getRemoteAddr(Func<string, string> getHeaderFunc, string hostAddress, out string ipText)
        {
            string ip = null;
            ipText = null;
            if (ConfValue.s_remote_address_header_key != null)
            {
                ip = getHeaderFunc.Invoke(ConfValue.s_remote_address_header_key);
                if (ConfValue.s_remote_address_header_key_delimiter != null && !String.IsNullOrEmpty(ip))
                {
                    string[] splits = ip.Split(new[] { ConfValue.s_remote_address_header_key_delimiter }, StringSplitOptions.None);
                    if (splits.Length > ConfValue.s_remote_address_header_key_idx)
                    {
                        ip = splits[ConfValue.s_remote_address_header_key_idx].Trim();
                    }
                }
            }
            if (ip == null)
            {
                ip = hostAddress;
            }
            ipText = ip;
            return IpUtil.toBytes(ip);
        }
    }
}
