/*
 * Traces HTTP and non-HTTP service calls for the agent. It derives a service name from the request
 * URI and configured headers, and decides which requests to ignore or to reject. It collects
 * configured headers and parameters into profile lines, and reads cross-tier tracing headers. When
 * a service ends, it builds the per-transaction XView point record and sends it. All settings come
 * from static ConfValue fields, and callers pass header and parameter lookups in as delegates, so
 * the helpers never touch a request object directly. NonHttpServiceTrace pairs startService with
 * endTrace through _activeMeter. PLCObject counts matching requests atomically and records itself
 * on the ActiveObject it admitted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using aries.lang.@record;
using aries.runtime.tracer.adapter;
using aries.runtime.tracer.impl;
using aries.lang.profile;
using aries.control;
using aries.core;
using aries.@extension;
using aries.util;
using aries.Base;
using HttpResponse = Microsoft.AspNetCore.Http.HttpResponse;
using HttpRequest = Microsoft.AspNetCore.Http.HttpRequest;

namespace aries.runtime.tracer.service
{
	/// <summary>
	/// Http Service Tracer 
	/// </summary>
    public class HttpServiceTrace : HttpSuperTrace
    {
	    /// <summary>
	    /// Shared instance built by the static constructor; it stays null if construction throws,
	    /// because that exception is swallowed.
	    /// </summary>
	    private static readonly HttpServiceTrace _instance;

	    /// <summary>
	    /// URL을 retreieve하지 못했을 경우 사용하는 문자열
	    /// </summary>
        public const string NONURI = "Non-URI";

        /// <summary>
        /// Returns the instance created in the static constructor, or null if that creation failed.
        /// </summary>
        public static HttpServiceTrace Instance
        {
            get { return _instance; }
	    }
	    
	    // 클래스를 알아서 객체화 시켜주지 않으니까 반드시 수동으로 할 것.
        static HttpServiceTrace()
        {
            // Any exception from the constructor is discarded, so type initialization itself never
            // fails and Instance simply reads null afterwards.
            try
            {
                _instance = new HttpServiceTrace();
            }
            catch (Exception /*ex*/)
            {
            }
	    }

		/**
		 * 에이전트 설정상 적용에 제외해야할 브라우저 정보를 체크하여 제외시 true 리턴
		 */
	    public static bool checkIgnoreUserAgent(string browser_info)
	    {
		    // A null list means no user-agent filtering is configured, so nothing is ignored.
		    if (ConfValue.s_ignore_user_agent_header == null)
		    {
			    return false;
		    }
		    for (int i = 0; i < ConfValue.s_ignore_user_agent_header.Length; i++)
		    {
			    // Case-insensitive substring match, so an entry "bot" ignores any agent string
			    // containing "Googlebot"; the first hit returns true. browser_info must be
			    // non-null whenever a list is configured, since IndexOf is called on it.
			    if (browser_info.IndexOf(ConfValue.s_ignore_user_agent_header[i], 0,StringComparison.OrdinalIgnoreCase) != -1)
			    {
				    return true;
			    }
		    }
		    return false;
	    }

        /// <summary>
        /// Builds the service name in stages. A configured header may replace the URI, configured
        /// append headers add "+value" pieces, the SOAPAction is appended, and the HOST header is
        /// optionally prefixed. Example: uri "/order", append header value "a1", SOAPAction
        /// "\"urn:svc/Submit\"" and host naming on with HOST "shop:8080" gives
        /// "shop:8080//order+a1/Submit".
        /// </summary>
        public static string extractUriRequest(string uri, Func<string, string> getHeaderFunc)
        {
            //not all containers return request URI - weblogic for example doesn't
            if (string.IsNullOrEmpty(uri))
            {
                // A null or empty URI returns before any header lookup, so header-based naming
                // cannot replace a missing URI.
                return NONURI;
            }

            string soapAction;
            if (!string.IsNullOrEmpty(ConfValue.s_service_naming_by_http_header))
            {
                // A non-empty value of this header replaces the URI entirely; a missing or empty
                // value keeps the URI.
                var headerValue = getHeaderFunc(ConfValue.s_service_naming_by_http_header);
                if (!string.IsNullOrEmpty(headerValue))
                {
                    uri = headerValue;
                }
            }
            // append more values for better service naming
            if (ConfValue.s_append_service_naming_by_http_header != null &&
                ConfValue.s_append_service_naming_by_http_header.Length != 0)
            {
                // Each non-empty key with a non-empty header value adds "+value" in configured
                // order; keys whose header is absent are skipped silently.
                foreach (var key in ConfValue.s_append_service_naming_by_http_header)
                {
                    if (string.IsNullOrEmpty(key))
                    {
                        continue;
                    }
                    var headerValue = getHeaderFunc(key);
                    if (!string.IsNullOrEmpty(headerValue))
                    {
                        uri += ("+" + headerValue);
                    }
                }
            }

            //SOAP인 경우 URL을 별도의 함수로 Wrapping 한다.
            soapAction = getHeaderFunc("SOAPAction");
            if (ConfValue.s_add_hostname_to_application_name)
            {
                // A null HOST value concatenates as an empty string, giving a name that starts
                // with "/".
                string host = getHeaderFunc("HOST");
                return host + "/" + ApplySoapAction(uri, soapAction);
            }
            return ApplySoapAction(uri, soapAction);
        }

        /// <summary>
        /// Appends the SOAP action name to the URI; a null or empty action returns the URI
        /// unchanged. Without a slash the quotes are trimmed from both ends and a "/" is inserted:
        /// "\"Submit\"" adds "/Submit". With a slash, the text from the last slash onward is kept
        /// and only a trailing quote is trimmed: "\"urn:x/Op\"" adds "/Op".
        /// </summary>
        public static string ApplySoapAction(string uri, string soapAction)
        {
            if (!string.IsNullOrEmpty(soapAction))
            {
                //일반화 시키지 않고, action name을 단순히 이어붙이기만 한다

                int idx = soapAction.LastIndexOf('/');
                if (idx == -1)
                { //슬러시가 없으면 걍 다 더해도 되겠지...
                    uri += ("/" + soapAction.Trim('\"'));
                }
                else
                {
                    uri += (soapAction.substring(idx).TrimEnd('\"'));
                }
            }

            return uri;
        }

        /// <summary>
        /// For POST requests, puts configured form parameters in front of o.http_query as
        /// "{k=v&amp;k2=v2}". Only the first value of a multi-valued parameter is used. Each key
        /// has its own try, so one failing lookup does not stop the others. Example: tracking list
        /// [user, id], values u1 and 7, and http_query "a=1" give "{user=u1&amp;id=7}&amp;a=1".
        /// </summary>
        public static void httpPostRequestTracking(string httpMethod, Func<string, string[]> getParamValuesFunc,
            bool canGetParameter,ActiveObject o)
        {
            // Exact, case-sensitive comparison; a method string "post" does not match.
            if (httpMethod == "POST")
            {
                string tracingPostRequest = null;

                string[] tracking_list = ConfValue.s_http_post_request_tracking_list;
                if (tracking_list != null)
                {
                    // canGetParameter is part of the loop condition, so when it is false no
                    // parameter is read and http_query is left untouched.
                    for (int i = 0; canGetParameter && i < tracking_list.Length; i++)
                    {
                        // check if dup
                        if (o.http_query != null && o.http_query.IndexOf(tracking_list[i] + "=") > -1)
                        {
                            continue;
                        }
                        // When ServiceName is null the lifted comparison is false, so the key is
                        // not skipped.
                        if (o.ServiceName?.IndexOf(tracking_list[i] + "=") > -1) //이미 서비스이름에 쿼리스트링으로 들어간경우
                        {
                            continue;
                        }

                        try
                        {
                            var paramValue = getParamValuesFunc(tracking_list[i]);
                            string value = null;
                            if (paramValue != null && paramValue.Length > 0)
                            {
                                value = paramValue[0];
                            }
                            if (value != null)
                            {
                                // Values longer than 80 characters are shortened and marked with
                                // "...".
                                if (value.Length > 80)
                                {
                                    value = value.substring(0, 80) + "...";
                                }
                                tracingPostRequest = tracingPostRequest == null
                                    ? tracking_list[i] + "=" + value
                                    : tracingPostRequest + "&" + tracking_list[i] + "=" + value;
                            }
                        }
                        catch (Exception /*e*/)
                        {
                        }
                    } //for
                } //if
                // Only when at least one value was found; the braces set the tracked POST values
                // apart from the existing query text.
                if (tracingPostRequest != null)
                {
                    o.http_query = o.http_query == null
                        ? "{" + tracingPostRequest + "}"
                        : "{" + tracingPostRequest + "}" + "&" + o.http_query;
                }
            }
        }

        /// <summary>
        /// Builds one profile line "HTTP-HEAD: k1=v1; k2=v2" from the configured header names, in
        /// order. A missing header still appears as "key=", because Append with a null string adds
        /// nothing. The line is added even when no headers are configured, giving just "HTTP-HEAD:
        /// ". An exception drops the whole line.
        /// </summary>
        public static void profileHttpHeader(Func<string, string> getHeaderFunc, ActiveObject o)
        {
            // Profile http header info as method if user configured.
            try
            {
                StringBuilder buf = new StringBuilder();
                buf.Append("HTTP-HEAD: ");
                if (ConfValue.s_profile_http_header != null)
                {
                    for (int i = 0; i < ConfValue.s_profile_http_header.Length; i++)
                    {
                        // The separator goes before every entry after the first, whether or not
                        // its value exists.
                        if (i > 0)
                        {
                            buf.Append("; ");
                        }
                        String headerKey = ConfValue.s_profile_http_header[i];
                        string headerValueString = getHeaderFunc(headerKey);
                        // Values over s_profile_http_value_length are shortened to that length and
                        // followed by "...".
                        if (headerValueString != null && headerValueString.Length > ConfValue.s_profile_http_value_length)
                        {
                            headerValueString = headerValueString.substring(0, ConfValue.s_profile_http_value_length) + "...";
                        }
                        buf.Append(headerKey).Append("=").Append(headerValueString);
                    }
                }
                ProfileUtil.addProfile(o, buf.ToString());
            }
            catch (Exception /*e*/)
            {
            }
        }

        /// <summary>
        /// Get http header value with specific name and attach it to agentObject as profile
        /// </summary>
        /// <param name="activeObject">Aries agent object that profiled method</param>
        /// <param name="keys">header name to retrieve</param>
        /// <param name="getHeaderFunc">lambda to get header value</param>
        /// <param name="title">profile title to record</param>
        public static void profileHttpInfoAll(ActiveObject activeObject, IEnumerator keys, Func<string, string> getHeaderFunc, string title)
        {
            try
            {
                StringBuilder buf = new StringBuilder();
                buf.Append(title + ": ");
                while (keys.MoveNext())
                {
                    // The "as" cast yields null for elements that are not strings, and those
                    // elements are skipped.
                    string headerKey = keys.Current as string;
                    if (headerKey == null)
                    {
                        continue;
                    }
                    string headerValueString = getHeaderFunc(headerKey);
                    if (!string.IsNullOrEmpty(headerValueString))
                    {
                        if (headerValueString.Length > ConfValue.s_profile_http_value_length)
                        {
                            headerValueString = headerValueString.substring(0, ConfValue.s_profile_http_value_length) + "...";
                        }
                        buf.Append(headerKey).Append("=").Append(headerValueString).Append("; ");
                    }
                }
                ProfileUtil.addProfile(activeObject, buf.ToString());
            }
            catch (Exception /*e*/)
            { /* NOP */ }
        }

        /// <summary>
        /// Reads the configured parameters from one of two sources. When parameter access is
        /// allowed, getParamFunc is asked for each key; otherwise the raw query string is parsed by
        /// hand. With neither available, the line holds only "HTTP-PARAM: ". It is still added, and
        /// any exception drops the line.
        /// </summary>
        public static void profileParameter(Func<string, string> getParamFunc, ActiveObject o, bool canGetParameter, string query)
        {
            // Profile http parameter info as method if user configured.
            try
            {
                StringBuilder buf = new StringBuilder();
                buf.Append("HTTP-PARAM: ");
                if (canGetParameter && ConfValue.s_profile_http_parameter != null)
                {
                    for (int i = 0; i < ConfValue.s_profile_http_parameter.Length; i++)
                    {
                        if (i > 0)
                        {
                            buf.Append("; ");
                        }
                        String paramKey = ConfValue.s_profile_http_parameter[i];
                        String paramValueString = getParamFunc(paramKey);
                        if (paramValueString != null)
                        {
                            if (paramValueString.Length > ConfValue.s_profile_http_value_length)
                            {
                                paramValueString = paramValueString.substring(0, ConfValue.s_profile_http_value_length) + "...";
                            }
                            buf.Append(paramKey).Append("=").Append(paramValueString);
                        }
                    }
                }
                else if (query != null && ConfValue.s_profile_http_parameter != null)
                {
                    for (int i = 0; i < ConfValue.s_profile_http_parameter.Length; i++)
                    {
                        string paramKey = ConfValue.s_profile_http_parameter[i];
                        // Plain substring search: the first "key=" anywhere in the query is taken,
                        // including one inside a longer name. Example: query "a=1&id=42&b=2" and
                        // key "id" give start 4, value start 7 and the next '&' at 9, so the value
                        // is "42".
                        int start = query.IndexOf(paramKey + "=");
                        if (start <= -1)
                        {
                            continue;
                        }

                        int paramValueStart = start + paramKey.Length + 1;
                        // A key whose "=" is the last character of the query contributes nothing.
                        if (paramValueStart >= query.Length)
                        {
                            continue;
                        }
                        int end = query.IndexOf('&', paramValueStart);
                        string paramValueString;
                        // With no following '&', the value runs to the end of the query.
                        if (end > -1)
                        {
                            end = end - paramValueStart;
                            paramValueString = query.substring(paramValueStart, end);
                        }
                        else
                        {
                            paramValueString = query.substring(paramValueStart);
                        }
                        if (paramValueString != null)
                        {
                            if (paramValueString.Length > ConfValue.s_profile_http_value_length)
                            {
                                paramValueString = paramValueString.substring(0, ConfValue.s_profile_http_value_length) + "...";
                            }
                            buf.Append(paramKey).Append("=").Append(paramValueString);
                        }
                    }
                }
                ProfileUtil.addProfile(o, buf.ToString());
            }
            catch (Exception /*e*/)
            { }
        }

	    //MVC : multi part 를 지원하지 않음 bypass 처리.
        public static bool isAbleToGetPostParameter(string contentType, string reqkey)
        {
            try
            {
                if (contentType != null && !contentType.StartsWith("application/x-www-form-urlencoded"))
                {
                    return false;
                }
            }
            catch (Exception /*e*/)
            {
                //v17.11.22 이후 : 진행해도 무방하다.
            }

            if (reqkey == null)
            {
                return true;
            }
            var prefix = ConfValue.s_ignore_url_post_request_parsing_prefix;

            if (prefix == null || prefix.Length == 0)
            {
                return true;
            }

            for (int i = 0; i < prefix.Length; i++)
            {
                if (reqkey.StartsWith(prefix[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true when reqkey ends with a configured postfix, equals an entry of
        /// s_ignore_url, or starts with a configured prefix, checked in that order. Example: a
        /// postfix ".css" ignores "/static/site.css". A null reqkey is never ignored, and an
        /// exception during the checks yields false.
        /// </summary>
        public static bool checkIgnoreUriRequest(string reqkey)
        {
            if (reqkey == null)
            {
                return false;
            }

            try
            {
                if (ConfValue.s_ignore_url_postfix != null)
                {
                    for (int i = 0; i < ConfValue.s_ignore_url_postfix.Length; i++)
                    {
                        if (reqkey.EndsWith(ConfValue.s_ignore_url_postfix[i]))
                        {
                            return true;
                        }
                    }
                }

                // Membership test on the whole key, so only an exact entry matches.
                if (ConfValue.s_ignore_url != null && ConfValue.s_ignore_url.contains(reqkey))
                {
                    return true;
                }

                if (ConfValue.s_ignore_url_prefix != null)
                {
                    for (int i = 0; i < ConfValue.s_ignore_url_prefix.Length; i++)
                    {
                        if (reqkey.StartsWith(ConfValue.s_ignore_url_prefix[i]))
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
                /* NOP */
            }
            return false;
        }

	    /// <summary>
	    /// Builds the HTTP_SERVICE point from the finished service method's end time, elapsed time
	    /// and CPU, plus the transaction's attributes. It lets the adapter adjust the record, then
	    /// sends it as a losable low-priority TRANSACTION raw record. Texts are registered with
	    /// AgentText under their hashes, so the record itself carries only hashes. serviceMethod
	    /// must be non-null, since it is dereferenced at once.
	    /// </summary>
	    public static void sendXViewPoint(ActiveObject o, PiMethod serviceMethod)
	    {
		    long cpu = serviceMethod.Cpu;
		    long elapsed = serviceMethod.Time;
		    // The changed name is registered once and the flag is cleared, so later points do not
		    // register it again.
		    if (o.service_name_changed)
		    {
			    o.service_name_changed = false;
			    AgentText.addServiceName(o.ServiceHash, o.ServiceName);
		    }
		    XViewPointRecord r = o.CreatePoint(Core.XViewTypeCode.HTTP_SERVICE, serviceMethod.endTime, elapsed, cpu);
		    if (!String.IsNullOrEmpty(o.login))
		    {
			    // The login is hashed with AriesCRC32 and the hash-to-text pair is registered so
			    // the hash can be resolved later.
			    r.UserHash = AriesCRC32.hash(o.login);
			    AgentText.addLogin(r.UserHash, o.login);
		    }
		    if (o.guid != null)
		    {
			    string guidString = o.guid;
			    // A limit of -1 means no cut. Otherwise at most that many characters are kept: a
			    // limit of 8 on a 20-character guid keeps the first 8, and Math.Min keeps shorter
			    // guids whole. ASCII encoding turns each non-ASCII character into '?'.
			    if (ConfValue.s_guid_max_length != -1)
				    guidString = guidString.Substring(0,Math.Min(ConfValue.s_guid_max_length,guidString.Length));
				r.Guid = Encoding.ASCII.GetBytes(guidString);
		    }
		    if (o.browser_info != null)
		    {
			    r.BrowserHash = AriesCRC32.hash(o.browser_info);
			    AgentText.addBrowser(r.BrowserHash, o.browser_info);
		    }
		    r.ErrorTypeOrZero = o.error_type_or_zero;
		    r.HttpStatusCodeOrZero = o.http_status_code;
		    // Incoming call info is attached only in topology mode and only when incomigType is
		    // still NONE. processTierCall changes that type to INCOMING once all three topology
		    // headers parse.
		    if (ConfValue.s_topology_mode && IncomigOutgoingDef.NONE == o.incomigType)
		    {
			    r.IncomingRemoteCallInfo = IncomingRemoteCallInfo.createService(o.TypeOnService, o.incomingKey, o.incomingSid, o.incomingAgentId);
		    }

			try
			{
				// Adapter exceptions are logged and ignored, so the record is still sent.
				ProfileAdapter.HttpService.interceptServicePerformance(r);
			}
			catch (Exception ex)
			{
				Logger.debug("COM004", "ServiceAdapter Exception: " + ex, true);
			}

		    RawRecord wrapper = new RawRecord(core.AgentSendPriority.LOSABLE_LOW, core.RootRawDataType.TRANSACTION);
		    RawRecord recordElement = RawRecord.CreateFromXViewData(r);
		    wrapper.WriteListRecord(recordElement);
		    NetworkCommand.SendRawRecord(wrapper);
	    }
	}

    /// <summary>
    /// Stateless helpers that read request data only through the delegates passed in and the
    /// ConfValue settings.
    /// </summary>
    public class HttpServiceUtil
    {
        /// <summary>
        /// http user agent 정보를 추출한다.
        /// </summary>
        /// <param name="getHeaderFunc">http request에서 refactor된 함수</param>
        /// <returns></returns>
        public static string getHttpUserAgent(Func<string, string> getHeaderFunc)
        {
            try
            {
                if (ConfValue.s_enable_trace_http_user_agent)
                {
                    return getHeaderFunc("user-agent");
                }
            }
            catch (Exception e)
            {
                Logger.debug("COM005", e.ToString(), true);
            }
            return null;
        }

        /// <summary>
        /// reqid(URL)에 추가 쿼리 파라미터 문자열을 가미하여 요청 id를 리턴한다.
        /// </summary>
        /// <param name="getParamValuesFunc"></param>
        /// <param name="reqid"></param>
        /// <param name="canGetParameter"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public static string getRequestId(Func<string, string[]> getParamValuesFunc, string reqid, bool canGetParameter, string query)
        {
            // Check additional request keys
            string[] requestKeys = ConfValue.s_url_additional_request_keys;
            // Without configured keys the id is returned as given, whatever the other arguments
            // are.
            if (requestKeys == null || requestKeys.Length == 0)
            {
                return reqid;
            }

            bool append = false;
            if (canGetParameter)
            {
                for (int i = 0; i < requestKeys.Length; i++)
                {
                    // Only the first value of a multi-valued parameter is used; null or empty
                    // values are skipped.
                    string[] paramValues = getParamValuesFunc(requestKeys[i]);
                    if (paramValues == null || paramValues.Length == 0)
                    {
                        continue;
                    }
                    var s = paramValues[0];
                    if (s == null || s.Length <= 0)
                    {
                        continue;
                    }
                    // A value longer than 80 characters is shortened through truncateWithEllipsis
                    // to s_profile_method_return_value_length.
                    if (s.Length > 80)
                    {
                        s = s.truncateWithEllipsis(ConfValue.s_profile_method_return_value_length);
                    }
                    // The first value found opens "+(", later ones are joined with "&", and the
                    // closing ")" is added after the loop only when something was appended.
                    if (!append)
                    {
                        reqid = reqid + "+(" + requestKeys[i] + "=" + s;
                        append = true;
                    }
                    else
                    {
                        reqid = reqid + "&" + requestKeys[i] + "=" + s;
                    }
                } // for
            }
            else if (query != null)
            {
                for (int i = 0; i < requestKeys.Length; i++)
                {
                    if (reqid.IndexOf(requestKeys[i] + "=") > -1)
                    {
                        continue;
                    }
                    // When the key is absent, start is -1, and the combined check below skips it.
                    // Example: query "q=x&page=3" and key "page" give start 4 and value cursor 9;
                    // with no '&' after it, the value is "3".
                    int start = query.IndexOf(requestKeys[i] + "=");
                    int valueCursor = start + requestKeys[i].Length + 1;
                    if (start <= -1 || valueCursor >= query.Length)
                    {
                        continue;
                    }
                    int end = query.IndexOf('&', valueCursor);
                    string requestValue;
                    if (end > -1)
                    {
                        end = end - valueCursor;
                        requestValue = query.substring(valueCursor, end);

                    }
                    else
                    {
                        requestValue = query.substring(valueCursor);
                    }

                    if (!append)
                    {
                        reqid = reqid + "+(" + requestKeys[i] + "=" + requestValue;
                        append = true;
                    }
                    else
                    {
                        reqid = reqid + "&" + requestKeys[i] + "=" + requestValue;
                    }
                } // for
            } // if
            // The parenthesis closes only if at least one key was appended.
            if (append)
            {
                reqid += ")";
            }
            return reqid;
        }

        /// <summary>
        /// 다른 WAS로부터의 호출을 추적한다.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="getHeaderFunc"></param>
        /// <param name="addHeaderFunc"></param>
        public static void processTierCall(ActiveObject o, Func<string, string> getHeaderFunc, Action<string, string> addHeaderFunc)
        {
            try
            {
                string gHeader = getHeaderFunc(ConfValue.s_guid_http_header_key);
                if (gHeader != null)
                {
                    // A header that is empty after trimming leaves guid as "" and records no
                    // message.
                    o.guid = gHeader.Trim();
                    if (!String.IsNullOrEmpty(o.guid))
                    {
                        ProfileMessageImpl.startEndTimeMessage(o, "RECV GUID=[" + o.guid + "]");
                    }
                }
                else
                {
                    //uid를 명시적으로 설정하지 않아도, guid에 대한 별도의 설정이 없다면 트잭션 아이디를 guid로 활용하는 옵션(default true)
                    if (ConfValue.s_enable_guid_from_txid)
                    {
                        // The GUID is derived from the transaction id through Long32.encode.
                        o.guid = Long32.encode(o.TxID, false); //txstatics 공간 절약을 위헤 lower case로 기술
                    }
                    else
                    {
                        o.guid = null;
                    }
                }

                if (ConfValue.s_topology_mode)
                {
					try
					{
						string txIdHeader = getHeaderFunc(ConfValue.s_topology_http_header_key);
						string domIdHeader = getHeaderFunc("X-DomainId");
						string agentIdHeader = getHeaderFunc("X-AgentId");

						// Any non-empty X-CallTypeId marks the call as SOAP, whatever its value; a
						// missing or empty one means plain HTTP.
						if (string.IsNullOrEmpty(getHeaderFunc("X-CallTypeId")))
						{
							o.TypeOnService = RemoteCallTypeDef.HTTP;
						}
						else
						{
							o.TypeOnService = RemoteCallTypeDef.SOAP;
						}

						// All three headers must be present. Parsing happens in order, so a
						// failure stops midway, and incomigType becomes INCOMING only after all
						// three parse.
						if (txIdHeader != null && domIdHeader != null && agentIdHeader != null)
						{
							o.incomingKey = long.Parse(txIdHeader);
							// A non-numeric value, or a domain id outside the short range
							// -32768..32767, throws here and is swallowed by the inner catch.
							o.incomingSid = short.Parse(domIdHeader);
							o.incomingAgentId = int.Parse(agentIdHeader);
							o.incomigType = IncomigOutgoingDef.INCOMING;
                            // The received transaction key is passed back through addHeaderFunc
                            // together with this agent's domain id and agent id.
                            addHeaderFunc(ConfValue.s_topology_http_header_key, o.incomingKey.ToString());
                            addHeaderFunc("X-DomainId", ConfValue.s_domain_id.ToString());
                            addHeaderFunc("X-AgentId", AppConfig.AgentId.ToString());
						}
					}
					catch
					{
					}
                }
            }
            catch (Exception /*e*/)
            { }
        }

        /// <summary>
        /// Extracts the WMONID cookie value and converts it with IdGen.base64ToLong; returns 0 when
        /// the header is null or the cookie is absent. Example: "a=1; WMONID=abc123; b=2" gives a
        /// cursor of 5, a value start of 12 and ';' at 18, so "abc123" is converted.
        /// </summary>
        public static long getWmonCookieHeader(string cookieHeader)
        {
            if (cookieHeader != null)
            {
                // check wmonid
                int cursorWmonid = cookieHeader.IndexOf("WMONID=");
                if (cursorWmonid > -1)
                {
                    // 6 is the length of "WMONID", and 1 skips the '='.
                    int cursorStart = cursorWmonid + 6 + 1;
                    int cursorEnd = cookieHeader.IndexOf(';', cursorStart);
                    string wmonid;
                    if (cursorEnd > -1)
                    {
                        wmonid = cookieHeader.substring(cursorStart, cursorEnd - cursorStart);
                    }
                    else
                    {
                        wmonid = cookieHeader.substring(cursorStart);
                    }
                    return IdGen.base64ToLong(wmonid);
                }
            }

            return 0;
        }

        /// <summary>
        /// Picks the client address from a configured header, optionally split by a delimiter at a
        /// configured index, and falls back to hostAddress when no key is configured or the header
        /// is missing. Example: value "c1, p1" with delimiter "," and index 1 gives "p1" after
        /// Trim. ipText receives the chosen text, and the return value is its byte form.
        /// </summary>
        public static byte[] getRemoteAddr(Func<string, string> getHeaderFunc,string hostAddress, out string ipText)
        {
            string remoteAddrString=null;

            ipText = null;
            if (ConfValue.s_remote_address_header_key != null)
            {
                remoteAddrString = getHeaderFunc(ConfValue.s_remote_address_header_key);
                if (ConfValue.s_remote_address_header_key_delimiter != null)
                {
                    if(!string.IsNullOrEmpty(remoteAddrString))
                    {
						string[] parts = remoteAddrString.Split(new string[] { ConfValue.s_remote_address_header_key_delimiter },StringSplitOptions.None);
                        // When the index is out of range, the whole header value is kept.
                        if (parts.Length > ConfValue.s_remote_address_header_key_idx)
                        {
                            remoteAddrString = parts[ConfValue.s_remote_address_header_key_idx].Trim();
                        }
                    }
                }
            }
            // An empty header value is not null, so it is used as it is rather than replaced by
            // hostAddress.
            if (remoteAddrString == null)
            {
                remoteAddrString = hostAddress;
            }
            ipText = remoteAddrString;
            return IpUtil.toBytes(remoteAddrString);
        }

        /// <summary>
        /// The message type writes the configured text as UTF-8 bytes with content type text/html.
        /// The redirect type sends a non-permanent redirect to the configured URL. Any other type
        /// leaves the response untouched.
        /// </summary>
        public static void rejectMessageByConfig(HttpResponse res)
        {
            switch (ConfValue.s_request_reject_type)
            {
                case NumericLiterals.REQUEST_REJECT_TYPE_MESSAGE:
                    res.ContentType = "text/html";
                    var b = Encoding.UTF8.GetBytes(ConfValue.s_request_reject_message);
                    res.Body.Write(b, 0, b.Length);
                    break;
                case NumericLiterals.REQUEST_REJECT_TYPE_SEND_REDIRECT:
                    res.Redirect(ConfValue.s_request_reject_redirect_url, false);
                    break;
            }
        }

        /// <summary>
        /// Front Scriptor를 처리하는 Filter에 의해서 처리
        /// </summary>
		public static void captureClientPerf(HttpRequest req, HttpResponse a)
        {
            try
            {
                Microsoft.AspNetCore.Http.HttpContext ctx = req.HttpContext;
                // 이미 처리됐다면
                if (ctx.Items.ContainsKey("FEM_PROCESSED"))
                {
                    return;
                }
                ctx.Items["FEM_PROCESSED"] = true;

                string txid = req.GetQueryString("txid");
                if (!String.IsNullOrEmpty(txid))
                {
                    long txidLong = long.Parse(txid);
                    int dom = int.Parse(req.GetQueryString("dom"));
                    int render = int.Parse(req.GetQueryString("render"));
                    int dns = int.Parse(req.GetQueryString("dns"));
                    int reqq = int.Parse(req.GetQueryString("req"));
                    int resp = int.Parse(req.GetQueryString("resp"));
                    string appId = req.GetQueryString("appId");
                    string pageLoadId = req.GetQueryString("pageLoadId");
                    RawRecord wrapper = new RawRecord(core.AgentSendPriority.LOSABLE_HIGH, core.RootRawDataType.ARIES_FRONT_MEASURE);
                    RawRecord recordElement = RawRecord.CreateFromFrontMeasure(txidLong, dom, render, dns, reqq, resp, appId,
                        pageLoadId);
                    wrapper.WriteListRecord(recordElement);
                    NetworkCommand.SendRawRecord(wrapper);
                }
            }
            catch (Exception /*e*/)
            {

            }
        }

        /// <summary>
        /// Aries front script를 리턴한다.
        /// </summary>
        /// <param name="resp"></param>
        /// <returns></returns>
        internal static String captureAriesFrontScript(HttpResponse resp)
        {
            try
            {
                resp.ContentType = "application/javascript";
                resp.StatusCode = 200;

                return ConfValue.s_valrebex_front_js;
            }
            catch { }
            return null;
        }
    }


	public class HttpSuperTrace : SuperTrace
    {
        /// <summary>
        /// Decides whether to reject the request. A custom adapter rejection takes precedence;
        /// otherwise PlcUtil.ProcessPLC returns a message, where empty means allowed. Exceptions
        /// from either are logged and treated as not rejected. On rejection the status passes
        /// through REJECTED while the message is written and ends as REJECTED_RESEND, a PLC_REJECT
        /// warning is profiled, and true is returned.
        /// </summary>
        public bool reject(HttpRequest request, HttpResponse response, ActiveObject o)
        {
			// Incremented before the null check, so it runs on every call.
			int total_active_count_ = this.increaseTotalActive();

			string rejectMsg = "";
            if (o == null)
            {
                return false;
            }

            try
			{
				if (ProfileAdapter.HttpService.reject(request, response, o))
				{
					rejectMsg = "PLC REJECTED: CUSTOMIZED";
				}
				else
				{
					rejectMsg = PlcUtil.ProcessPLC(o, total_active_count_);
				}
			}
			catch (Exception ex)
			{
				Logger.debug("COM004", "ServiceAdapter.reject(http) Exception: " + ex, true);
			}

            if (!String.IsNullOrEmpty(rejectMsg))
            {
                try
                {
					//PLC 메세지 에이전트 로그 남겨주기.
					if (ConfValue.s_enable_reject_log)
					{
						if (ConfValue.s_include_query_string_in_reject_log)
						{
							// Logs the message, service name and hash, and the query with its
							// leading '?' removed.
							Logger.info("PLC", String.Format("{0}, {1}({2}), {3}", rejectMsg, o.ServiceName, o.ServiceHash, o.http_query?.TrimStart('?')), false);
						}
						else
						{
							Logger.info("PLC", String.Format("{0}, {1}({2})", rejectMsg, o.ServiceName, o.ServiceHash), false);
						}
					}
                    o.status = core.TransactionStatus.REJECTED;
                    // A false result means the adapter wrote no response, so the configured reject
                    // message or redirect is used.
                    if (!ProfileAdapter.HttpService.rejectMessage(request, response, o))
                    {
                        //에러 메세지 설정을 진행한다.
                        HttpServiceUtil.rejectMessageByConfig(response);
                    }
                }
                //v17.11.22 이전 : 아래 메세지 전달시 Exception이 발생해도 무시처리 함.
                //v17.11.22 이후 : 해당 Exception 발생빈도가 높을 것으로 생각되며, Exception 발생에도 불구하고 에러 기록만 진행해도 무방하므로 별도의 로그는 남기지 않고 무시.
                catch (Exception /*ex*/)
                {
                }
                // Set even when writing the reject response threw, since that exception is
                // swallowed above.
                o.status = core.TransactionStatus.REJECTED_RESEND;
				//추가적으로 에러 프로파일에 출력. 아주 중요함.
				ActiveObjectErrorRaiser.profileWarningEvent(o, (int) core.TransactionErrorCategory.PLC_REJECT, rejectMsg, false);
                return true;
            }
            return false;
	    }
	}


    public class NonHttpServiceTrace : SuperTrace
    {
        private static readonly NonHttpServiceTrace _instance;
        public static NonHttpServiceTrace Instance
        {
            get { return _instance; }
        }

        static NonHttpServiceTrace()
        {
            try
            {
                _instance = new NonHttpServiceTrace();
            }
            catch (Exception /*e*/)
            { }
        }

        /// <summary>
        /// Creates and registers the context for a non-HTTP service. Names matched by
        /// checkIgnoreUriRequest return null before initialization or registration, so callers must
        /// handle null. Adapter start failures are only logged and the service still counts as
        /// started. Tier processing runs only when multi-tier tracing is on and a delegate is
        /// given.
        /// </summary>
        public ActiveObject startService(core.RemoteCallTypeDef callType, int crcOrgClassMethod, string a, string serviceName, Parameter parameter, ProfileServiceImpl.ProcessTierCallDelegate processTierCallFunc, object tierParameter)
        {
            ActiveObject o = ActiveObject.Create();
            string name = ProfileAdapter.ServiceName.getServiceName(serviceName, parameter);
            // The adapter's name is used, or "unknown" when it returns null, so the ignore check
            // always gets a non-null key.
            o.ServiceName = name ?? "unknown";

            if (HttpServiceTrace.checkIgnoreUriRequest(o.ServiceName))
            {
                return null;
            }

            o.Initialize(crcOrgClassMethod);
			o.CheckIgnoreDbcTraceUrl();
            if (ConfValue.s_enable_multi_tier_trace && processTierCallFunc != null)
            {
                processTierCallFunc(o, tierParameter);
            }
		    // The context is opened under o.ContextId, while endTrace closes by
		    // ProfilerInterop.GetThisThreadId().
		    _activeMeter.open(o.ContextId, o);
		    // thread profile 할당을 start() 시점으로 변경 (episode-start 이벤트의 ctxid >= 0 보장을 위해)
		    try
            {
                ProfileAdapter.NonHttpService.start(serviceName, parameter, o);
                AgentText.addServiceName(o.ServiceHash, o.ServiceName);
            }
            catch (Exception ex)
            {
                Logger.debug("COM004", "ServiceAdapter Exception: " + ex, true);
            }
            AgentThroughputMeter.IncrementArrival();
            o.status = core.TransactionStatus.STARTED;
            return o;
        }

        /**
         * 서비스 호출 종료시호출되는 함수.
         */
        public void endTrace(object rtn, object a, Exception tw)
        {
            try
            {
                ActiveObject o = (ActiveObject) _activeMeter.close(ProfilerInterop.GetThisThreadId());
                if (o == null)
                {
                    o = Batch.GetContext();
                    if (o == null)
                    {
                        return;
                    }
                }

                releasePlc(o);

                try
                {
                    ProfileAdapter.NonHttpService.end(rtn, o, tw);
                }
                catch (Exception ex)
                {
                    Logger.debug("COM004", "ServiceAdapter Exception: " + ex, true);
                }

                AddServiceErrorProfile(o, tw);

                //컨텍스트가 사용중이었던 스레드가 해당 프로파일 포인터가 삭제되었다면 서비스 종료후 복원시 nullPointer 가 발생할 수 잇으니
                PiMethod serviceMethodProfile = PopThreadProfile(o);
                // PopThreadProfile runs first because the point needs the service method's
                // timings.
                NetworkCommand.SendProfile(o);

                sendXViewPoint(o, serviceMethodProfile); //스레드의 context가 없어도 서비스 호출에 대해서는 txid를 보내줌.
                AgentThroughputMeter.IncrementServiced();
            }
            catch (Exception ex)
            {
                Logger.debug("COM005", ex.ToString(), true);
            }
        }

        /// <summary>
        /// Mirrors the HTTP sendXViewPoint with type NON_HTTP_SERVICE. A null service method sends
        /// nothing. The guid is sent without a length limit, no browser or status code is set, and
        /// the call info uses ServiceCallType.
        /// </summary>
        private void sendXViewPoint(ActiveObject o, PiMethod serviceMethod)
        {
            if (serviceMethod == null)
            {
                return;
            }
            long cpu = serviceMethod.Cpu;
            long endTime = serviceMethod.endTime;
            long elapsed = serviceMethod.Time;
			
            if (o.service_name_changed)
            {
                o.service_name_changed = false;
                AgentText.addServiceName(o.ServiceHash, o.ServiceName);
            }
            XViewPointRecord r = o.CreatePoint(Core.XViewTypeCode.NON_HTTP_SERVICE, endTime, elapsed, cpu);
            if (!String.IsNullOrEmpty(o.login))
            {
                r.UserHash = AriesCRC32.hash(o.login);
                AgentText.addLogin(r.UserHash, o.login);
            }

            if (o.guid != null)
            {
                r.Guid = Encoding.ASCII.GetBytes(o.guid);
            }
            if (ConfValue.s_topology_mode && IncomigOutgoingDef.NONE == o.incomigType)
            {
                r.IncomingRemoteCallInfo = IncomingRemoteCallInfo.createService(o.ServiceCallType, o.incomingKey, o.incomingSid, o.incomingAgentId);
            }

            r.ErrorTypeOrZero = o.error_type_or_zero;

			try
            {
				//insturmentation 전처리기의 결과를 처리.
				ProfileAdapter.NonHttpService.interceptServicePerformance(r);
            }
            catch (Exception ex)
            {
                Logger.debug("COM004", "ServiceAdapter Exception: " + ex, true);
            }

            RawRecord wrapper = new RawRecord(aries.core.AgentSendPriority.LOSABLE_LOW, core.RootRawDataType.TRANSACTION);
            RawRecord recordElement = RawRecord.CreateFromXViewData(r);
            wrapper.WriteListRecord(recordElement);
            NetworkCommand.SendRawRecord(wrapper);
        }
    }

    /// <summary>
    /// IP/ID/서비스 기반 PLC 체크
    /// </summary>
    public class PLCObject
    {
        /// <summary>
        /// Number of currently admitted matches; changed through Interlocked in validateLimit and
        /// Release.
        /// </summary>
        private int count = 0;
        private readonly int maxCount;
        private readonly StarPatternMatch[] patterns;       // {IP|ID|service}에 대한 패턴 목록
        
        /// <summary>
        /// patterns must be non-null, since ToString and match iterate it directly.
        /// </summary>
        public PLCObject(int maxCount, StarPatternMatch[] patterns)
        {
            this.maxCount = maxCount;
            this.patterns = patterns;
        }

        public override string ToString()
        {
            StringBuilder buf = new StringBuilder();
            buf.AppendFormat("Current {0} / Max {1}, ", count, maxCount);
            var list = patterns;
            foreach (var matcher in list)
            {
                buf.Append(matcher).Append(",");
            }
            return buf.ToString();
        }

        /// <summary>
        /// Increments first, then compares, so with maxCount 2 a third concurrent call sees 3 and
        /// gets false. The object is added to o.matchedPLC even when over the limit, so the
        /// increment is tracked for release either way. The list is created on first use.
        /// </summary>
        public bool validateLimit(ActiveObject o)
        {
            var value=Interlocked.Increment(ref count);
            if (o.matchedPLC == null)
            {
                o.matchedPLC = new List<PLCObject>();
            }
            o.matchedPLC.Add(this);
            return getMaxCount() >= value;
        }

        /// <summary>
        /// Trims leading and trailing '/' before matching, so "/svc/" is tested as "svc". The first
        /// matching pattern returns true, and null never matches.
        /// </summary>
        public bool match(string value)
        {
            if (value == null)
            {
                return false;
            }
            value = value.Trim('/');
            var list = this.patterns;
            foreach (var pattern in list)
            {
                if (pattern.match(value))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Plain read of the counter, without Interlocked.
        /// </summary>
        public int getCurrentMatchCount()
        {
            return this.count;
        }

        public int getMaxCount()
        {
            return this.maxCount;
        }

        /// <summary>
        /// Decrements atomically and resets to 0 if the result went negative, so extra releases do
        /// not leave a negative count.
        /// </summary>
        public void Release()
        {
            if (Interlocked.Decrement(ref count) < 0)
            {
                count = 0;
            }
        }
    }
}
