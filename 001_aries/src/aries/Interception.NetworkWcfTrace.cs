using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Net.Sockets;
using System.Net.Mail;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Services;
using System.Security.Permissions;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Web;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml;
using aries.runtime.tracer.impl;
using aries.runtime.tracer;
using aries.lang.profile;
using aries.command;
using aries.Base;
using aries.control;
using aries.core;
using aries.runtime.tracer.service;
using aries.command.handler;
using aries.log.impl;
using aries.runtime;
using aries.runtime.tracer.range;
using aries.io.impl;
using aries.io;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using aries.util;
using System.Net;
using aries.command.struts.errors;
using aries.@extension;


namespace aries
{
  public partial class Interception
  {
    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 2000
    /// </summary>
    /// <remarks>
    /// Do profiling for Remote call
    /// This function is called by interception library and the function of this function is to override remoting call.
    /// Two key tasks will be done in this interceptor
    /// a. Parse the message in the IMethodCallMessage. IMethodCallMessage contains the IDictionary which contains all the information for invocation. After parsing the IMethodCallMessage, the active object will contain the service name built from the type name and method name.
    /// b. Get Unique ID from the logical call context which is passed on with the message.
    /// </remarks>
    ///
    [SecuritySafeCritical]
    public static object StackBuilderSinkSyncProcessMessage2000_Preprocess(
      object a, ref bool _0,
      IMessage arg1)
    {
      try
      {
        // Only runs when the per-call ActiveObject under IsRemotingServerKey exists and is flagged
        // as a remoting server. Other remoting messages pass through untouched.
        ActiveObject o = CallContext.GetData(IsRemotingServerKey) as ActiveObject;
        if (o == null) return null;
        if (!o.IsRemotingServer) return null;

        IMethodCallMessage m = arg1 as IMethodCallMessage;
        if (m == null) return null;

        if (!m.Properties.Contains(InterceptionIndirect.MethodNameKey)) return null;
        if (!m.Properties.Contains(InterceptionIndirect.TypeNameKey)) return null;

        String method = m.Properties[InterceptionIndirect.MethodNameKey] as String;
        String type = m.Properties[InterceptionIndirect.TypeNameKey] as String;
        String serviceName = null;
        if (!String.IsNullOrEmpty(type))
        {
          // The type name may be assembly-qualified. Only the part before the first comma is kept,
          // so "A.B.Svc, MyAsm" with method "Get" yields "A.B.Svc.Get".
          int idx = type.IndexOf(",");
          if (idx == -1)
          {
            serviceName = String.Format("{0}.{1}", type,
			  method);
          }
          else
          {
            serviceName = String.Format("{0}.{1}", StringExtension.substring(type, 0, idx),
			  method);
          }
        }
        // ServiceName is set to null when the type name is null or empty.
        o.ServiceName = serviceName;

        // RECV GUID
        Object objCallContext = m.Properties[InterceptionIndirect.CallContextKey];
        if (objCallContext != null)
        {
          LogicalCallContext callContext = objCallContext as LogicalCallContext;
          if (callContext != null)
          {
            String guid = callContext.GetData(ConfValue.s_guid_http_header_key) as String;
            if (!String.IsNullOrEmpty(guid))
            {
              o.guid = guid;

              ProfileMessageImpl.startEndTimeMessage(o, "RECV GUID=[" + guid + "]");
            }
          }
        }
      }
      catch
      {
        // ignored
      }
      // Always returns null, so no context reaches the postprocess step, which does nothing. Every
      // exception above is swallowed, so the remoting call is never affected.
      return null;
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 2000
    /// </summary>
    ///
    public static void StackBuilderSinkSyncProcessMessage2000_Postprocess(
      Object a, Object _0, Object _1, Object _2) {}


    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 3000
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for WCF call
    /// This function is called by interception library and the function of this function is to override WCF call.
    /// The important thing in this interceptor is to attach at the very beginning of WCF call to get WCF information.
    /// The profiling context is created to retrieve HHTP header to get Unique ID.
    /// </remarks>
    ///
    /// <returns>
    /// ServiceNonHttpContext
    /// </returns>
    ///
    public static object ServiceModelInvoke3000_Preprocess(
      object a, ref bool bEndProcess, object arg1, object[] arg2, ref object[] _3)
    {
      if (!ConfValue.s_wcf_trace) return null;
      String ipaddr = null;
      try
      {
        OperationContext operationContext = OperationContext.Current;
        if (operationContext == null) return null;
        string action = operationContext.IncomingMessageHeaders.Action;

        if (!String.IsNullOrEmpty(action))
        {
          int index = action.LastIndexOf('/');
          if (index != -1)
          {
            // Keeps only the last path segment of the action. For example "urn:svc/IOrder/Submit"
            // becomes "Submit", giving a wcfName such as "/OrderService.svc/Submit".
            action = StringExtension.substring(action, index + 1, -1);
          }
        }

        // To.AbsolutePath is used without a null check; a missing To header throws, and the outer
        // catch returns null, so the call is not profiled.
        string wcfName = String.Format("{0}/{1}", operationContext.IncomingMessageHeaders.To.AbsolutePath,
          action);

        MessageProperties messageProperties = operationContext.IncomingMessageProperties;
        try
        {
          // The key is the full type name of RemoteEndpointMessageProperty. It is looked up by
          // name and converted in a separate non-inlined helper, which keeps that type out of this
          // method's body.
          if (messageProperties.ContainsKey("System.ServiceModel.Channels.RemoteEndpointMessageProperty"))
          {
            var v = messageProperties["System.ServiceModel.Channels.RemoteEndpointMessageProperty"];
            if (v != null)
            {
              ipaddr = GetClientIPAddressText(v);
            }
          }
        }
        catch
        {
        }

        Parameter r = Parameter.FromArgObjectList(arg1, arg2);

        // The returned context is kept only if it is a ServiceNonHttpContext. Any other type or a
        // null result leaves the call untraced. processWcfTierCall receives the trimmed action as
        // its service-specific context.
        ProfileServiceImpl.ServiceNonHttpContext serviceContext =
          ProfileServiceProxy.ServiceImpl.startService(RemoteCallTypeDef.WCF,
            InterceptionIndirect.wcfServiceHandlerCodeHash,
            "System.ServiceModel.Dispatcher.SyncMethodInvoker.Invoke(System.Object,System.Object[],System.Object)System.Object",
            AriesCRC32.hash(wcfName),
            wcfName,
            r,
            processWcfTierCall, action) as ProfileServiceImpl.ServiceNonHttpContext;

        if (serviceContext == null) return null;
        try
        {

          // ipaddr stays null when the endpoint property is missing or its lookup failed; what
          // toBytes and hash do with null is decided in those helpers.
          serviceContext.activeObject.ipaddr = IpUtil.toBytes(ipaddr);
          if (ConfValue.s_using_remote_address_for_wmonid) {
            serviceContext.activeObject.wmonid = AriesCRC32.hash(ipaddr);
          }
          // When the service is filtered, the method returns before the parameter scan. The
          // context is still returned, so the postprocess step can close the service.
          bEndProcess = serviceContext.plcFiltered;
          if (bEndProcess) return serviceContext;

          if (!String.IsNullOrEmpty(action))
          {
            string wcfParam = ConfValue.s_wcf_params.GetValue(action);
            // A message is scanned only in the Read state. In any other state the call is skipped
            // and no parameter is logged.
            if (wcfParam != null && operationContext.RequestContext !=
                null && operationContext.RequestContext.RequestMessage !=
                null && operationContext.RequestContext.RequestMessage.State ==
                MessageState.Read)
            {
              // Message.ToString gives the message text, and only the first element whose local
              // name equals the configured parameter name is logged. Namespaces are ignored, so
              // the first match in header or body wins.
              String message = operationContext.RequestContext.RequestMessage.ToString();

              using (StringReader sr = new StringReader(message))
              {
                using (XmlTextReader xr = new XmlTextReader(sr))
                {
                  // Setting XmlResolver to null means external DTDs and entities are never fetched
                  // while the message text is parsed.
                  xr.XmlResolver = null;
                  while (xr.Read())
                  {
                    if (xr.NodeType == XmlNodeType.Element &&
                        xr.LocalName ==
                        wcfParam)
                    {
                      string data = xr.ReadInnerXml();

                      ProfileMessageImpl.startEndTimeMessage(serviceContext.activeObject, "WCF_PARAM=[" + data + "]");
                      break;
                    }
                  }
                }
              }
            }
          }
        }
        catch (Exception e)
        {
          // ignored
        }

        return serviceContext;
      }
      catch (Exception e) { } // ignored
      return null;
    }

    /// <summary>
    /// Callback that startService runs to read the incoming trace GUID and topology values for a
    /// WCF call. It relies on OperationContext.Current still being the call that the preprocess
    /// step saw. Any failure ends the method silently.
    /// </summary>
    public static void processWcfTierCall(ActiveObject o, Object serviceSpecificContext)
    {
      try
      {
        OperationContext operationContext = OperationContext.Current;
        MessageProperties messageProperties = operationContext.IncomingMessageProperties;

        bool isHttpRequest = messageProperties.ContainsKey("httpRequest");
        HttpRequestMessageProperty request = null;
        if (isHttpRequest) request = messageProperties["httpRequest"] as HttpRequestMessageProperty;


        string action = serviceSpecificContext as String;
        // The action is passed in from the preprocess step. An empty action means the Action
        // header was empty, which is handled as plain HTTP (the trace values are read from HTTP
        // headers). Otherwise the values are read from SOAP message headers in the agent's
        // namespace.
        if (String.IsNullOrEmpty(action))
        {
          // ==================================================================
          // basic http
          // ==================================================================
          if (request != null)
          {

            o.guid = request.Headers.Get(ConfValue.s_guid_http_header_key);
            string topo = request.Headers.Get(ConfValue.s_topology_http_header_key);
            string did = request.Headers.Get("X-DomainId");
            string aid = request.Headers.Get("X-AgentId");

            // found a trace
            if (topo != null && did != null && aid != null)
            {
              // The call is treated as inbound only when all three headers are present. A
              // non-numeric or out-of-range value throws here (short.Parse for the domain id
              // accepts only -32768..32767), and the outer catch then skips the ContentLength and
              // GUID messages below.
              o.incomingAgentId = int.Parse(aid);
              o.incomingKey = long.Parse(topo);
              o.incomingSid = short.Parse(did);
              // inbound call!
              o.incomigType = IncomigOutgoingDef.INCOMING;

              /* outbound: make sure the downstream services know we are the caller */
              try
              {
                // With topology mode on, the same key, the local domain id and this agent's id are
                // put on the response, so the calling side can record this process as its peer.
                if (ConfValue.s_topology_mode)
                {
                  var props = operationContext.OutgoingMessageProperties;
                  HttpResponseMessageProperty p1 = new HttpResponseMessageProperty();
                  // This replaces any "httpResponse" property already set on the outgoing message.
                  // Headers added to the property before this line would be lost; the ones added
                  // below go onto the stored instance.
                  props["httpResponse"] = p1;
                  p1.Headers.Add(ConfValue.s_topology_http_header_key,
                    o.incomingKey.ToString());
                  p1.Headers.Add("X-DomainId",
                    ConfValue.s_domain_id.ToString());
                  p1.Headers.Add("X-AgentId", AppConfig.AgentId.ToString());
                }
              }
              catch
              {
              }
            }

          } // if (request != null)
        }
        else
        {
          // ==================================================================
          // SOAP
          // ==================================================================

          int index = operationContext.IncomingMessageHeaders.FindHeader(ConfValue.s_guid_http_header_key,
            aries.InterceptionIndirect.AriesUuidKeyNS);
          if (index != -1)
          {
            string guid = operationContext.IncomingMessageHeaders.GetHeader<string>(ConfValue.s_guid_http_header_key,
              aries.InterceptionIndirect.AriesUuidKeyNS);
            if (!String.IsNullOrEmpty(guid))
            {
              o.guid = guid;
            }
          }

          // inbound or not ? header contains trace info ?
          try
          {
            // Every lookup below is inside one try, so a missing topology header skips the domain
            // and agent lookups, and a parse failure there drops the rest of the SOAP trace
            // headers without failing the call.
            index = operationContext.IncomingMessageHeaders.FindHeader(ConfValue.s_topology_http_header_key,
              aries.InterceptionIndirect.AriesUuidKeyNS);
            if (index != -1)
            {
              string topo = operationContext.IncomingMessageHeaders.GetHeader<string>(
                ConfValue.s_topology_http_header_key,
                InterceptionIndirect.AriesUuidKeyNS);
              if (!String.IsNullOrEmpty(topo))
              {
                // long.Parse throws on a non-numeric value; the enclosing catch swallows it,
                // leaving incomingKey unset and the call not marked INCOMING.
                o.incomingKey = long.Parse(topo);
              }

              index = operationContext.IncomingMessageHeaders.FindHeader("X-DomainId", InterceptionIndirect.AriesUuidKeyNS);
              if (index != -1)
              {
                string did = operationContext.IncomingMessageHeaders.GetHeader<string>("X-DomainId",
                  InterceptionIndirect.AriesUuidKeyNS);
                if (!String.IsNullOrEmpty(did))
                {
                  o.incomingSid = short.Parse(did);
                }

                index = operationContext.IncomingMessageHeaders.FindHeader("X-AgentId", InterceptionIndirect.AriesUuidKeyNS);
                if (index != -1)
                {
                  string aid = operationContext.IncomingMessageHeaders.GetHeader<string>("X-AgentId",
                    InterceptionIndirect.AriesUuidKeyNS);
                  if (!String.IsNullOrEmpty(aid))
                  {
                    o.incomingAgentId = int.Parse(aid);
                    // inbound call
                    o.incomigType = IncomigOutgoingDef.INCOMING;

                    /* outbound: make sure the downstream services know we are the caller */
                    if (ConfValue.s_topology_mode)
                    {
                      // The values are written as typed SOAP headers (long, the domain id and the
                      // agent id), not as strings. They are read back above with
                      // GetHeader<string>, so a peer must read them with a type that matches.
                      var hdr = MessageHeader.CreateHeader(ConfValue.s_topology_http_header_key,
                        InterceptionIndirect.AriesUuidKeyNS, o.incomingKey);
                      operationContext.OutgoingMessageHeaders.Add(hdr);
                      hdr = MessageHeader.CreateHeader("X-DomainId",
                        InterceptionIndirect.AriesUuidKeyNS, ConfValue.s_domain_id);
                      operationContext.OutgoingMessageHeaders.Add(hdr);
                      hdr = MessageHeader.CreateHeader("X-AgentId",
                        InterceptionIndirect.AriesUuidKeyNS, AppConfig.AgentId);
                      operationContext.OutgoingMessageHeaders.Add(hdr);
                    }
                  }
                }
              }
            }
          }
          catch
          {
          }
        }

        if (request != null)
        {
          String contentLength = request.Headers[
            System.Net.HttpRequestHeader.ContentLength];
          ProfileMessageImpl.startEndTimeMessage(o, "ContentLength: " + contentLength);
        }

        if (!String.IsNullOrEmpty(o.guid))
        {
          ProfileMessageImpl.startEndTimeMessage(o, "RECV GUID=[" + o.guid + "]");
        }
      }
      catch (Exception e) { } // ignored
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 3000
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for WCF call
    /// This function is called by injected code after the function of this function is finished with the returned value.
    /// If the context is a service context, the service profiling is ended.
    /// </remarks>
    ///
    public static void ServiceModelInvoke3000_Postprocess(
      Object a, Object context, Object exception, Object returnValue)
    {
      try {
        // Anything that is not a ServiceContext (for example the null returned when tracing is
        // off) is ignored, so endService runs only for calls whose preprocess step started one.
        ProfileServiceImpl.ServiceContext serviceContext = context as ProfileServiceImpl.ServiceContext;
        if (serviceContext == null) return;

        ActiveObject o = serviceContext.activeObject;
        if (o == null) return;

        Exception e = exception as Exception;

        try
        {
          // The service instance type and assembly path are logged only when the "WCF.showHandler"
          // test option is on. A failure there does not stop endService.
          if (ConfValue.LogTest("WCF.showHandler"))
          {
            OperationContext operationContext = OperationContext.Current;
            object svcInstance = operationContext.InstanceContext.GetServiceInstance();
            if (svcInstance !=
                null)
            {
              Type t = svcInstance.GetType();
              ProfileMessageImpl.startEndTimeMessage(o, t.FullName + ": " + t.Assembly.Location);
            }
          }
        }
        catch
        {
        }

        ProfileServiceProxy.ServiceImpl.endService(returnValue, context, e, NonHttpServiceTrace.Instance.endTrace);

      }
      catch (Exception e) { } // ignored
    }

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 3010
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for outgoing WCF call
    /// This function is called by interception library before the WCF proxy call is invoked.
    /// </remarks>
    ///
    [SecuritySafeCritical]
    public static object ServiceChannelProxyInvoke3000_Preprocess(
      Object thisObject, ref bool _0,
      IMessage arg1)
    {
      ActiveObject o = ActiveObjectMeter.CurrentActiveObject;
      return ProfileExternalCallImpl.startWcfTxCall(o, thisObject, arg1);
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 3010
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for outgoing WCF call
    /// This function is called by injected code after the function of this function is finished with the returned value.
    /// If no exception was passed, the exception of the returned message is used.
    /// </remarks>
    ///
    [SecuritySafeCritical]
    public static void ServiceChannelProxyInvoke3000_Postprocess(
      Object thisObject, Object context, Object exception, Object returnValue)
    {
      ReturnMessage return_msg = returnValue as ReturnMessage;
      Exception e = exception as Exception;
      // A remoting ReturnMessage can carry the fault instead of throwing it. The exception is
      // taken from it only when no exception was passed in directly.
      if (return_msg != null && e == null)
      {
        e = return_msg.Exception;
      }
      ProfileExternalCallImpl.endWcfTxCall(thisObject, context, e);
    }


    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 3020
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for WCF call
    /// This function is called by interception library when a channel factory is opening.
    /// An endpoint behavior is added so that the Unique ID is sent with the outgoing call.
    /// </remarks>
    ///
    /// <returns>
    /// null
    /// </returns>
    ///
    public static object ChannelFactoryOnOpening3000_Preprocess(
      Object thisObject, ref bool _0)
    {
      try {
        // The GUID is forwarded only when WCF tracing and GUID-in-WCF are both enabled. Without a
        // current ActiveObject, nothing is attached.
        if (!ConfValue.s_wcf_trace || !ConfValue.s_enable_guid_in_wcf) return null;
        ActiveObject o = ActiveObjectMeter.CurrentActiveObject;
        if (o == null) return null;

        ChannelFactory cf = thisObject as ChannelFactory;
        // The cast is unchecked. A non-ChannelFactory object gives null and throws here, and the
        // catch swallows it. Each opening of the factory adds another inspector that holds the
        // ActiveObject current at that time.
        cf.Endpoint.Behaviors.Add(new GuidClientContextInspector(o));
      } catch (Exception e) { } // ignored
      return null;
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 3020
    /// </summary>
    ///
    public static void ChannelFactoryOnOpening3000_Postprocess(
      Object a, Object _0, Object _1) {}
    /// <summary>
    /// Kept out of line so that the RemoteEndpointMessageProperty type is resolved only when this
    /// helper is actually called.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static String GetClientIPAddressText(Object result)
    {
      String ipAddress = String.Empty;
      RemoteEndpointMessageProperty remoteEndpointMessageProperty = result as RemoteEndpointMessageProperty;
      if (remoteEndpointMessageProperty != null) ipAddress = remoteEndpointMessageProperty.Address;
      // Falls back to resolving the channel's remote host through DNS when the property has no
      // address, and takes the first address returned. That lookup can block, and it goes through
      // the DNS interceptor below.
      if (String.IsNullOrEmpty(ipAddress))
      {
        if (OperationContext.Current.Channel != null &&
            OperationContext.Current.Channel.RemoteAddress != null)
        {
          string host = OperationContext.Current.Channel.RemoteAddress.Uri.Host;
          var ips = Dns.GetHostAddresses(host);
          ipAddress = (ips != null && ips.Length > 0) ? ips[0].ToString() : string.Empty;
        }
      }
      return ipAddress;
    }

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 4000
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for Write(Object) of TraceInternal class
    /// This function is called by injected code before the function of this function is executed.
    /// </remarks>
    ///
    /// <returns>
    /// null
    /// </returns>
    ///
    public static object TraceInternalWriteObject2000_Preprocess(
      object a, ref bool _0, Object arg1)
    {
      if (ConfValue.s_dump_diagnostics_trace_output)
      {
        if (arg1 != null)
        {
          // ToString may return null; "" is passed instead, so addMessage never receives a null
          // text here.
          ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), arg1.ToString() ?? "");
        }
      }
      return null;
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 4000
    /// </summary>
    ///
    /// <remarks>
    /// This function is called by injected code after the function of this function is finished.
    /// </remarks>
    ///
    public static void TraceInternalWriteObject2000_Postprocess(
      object a, object _0,
      object _1) {}

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 4010
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for Write(String) of TraceInternal class
    /// This function is called by injected code before the function of this function is executed.
    /// </remarks>
    ///
    /// <returns>
    /// null
    /// </returns>
    ///
    public static object TraceInternalWriteString2000_Preprocess(
      object a, ref bool _0, String arg1)
    {
      if (ConfValue.s_dump_diagnostics_trace_output)
      {
        // arg1 is passed as is and may be null, unlike the Object overloads, which check it first.
        ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), arg1);
      }
      return null;
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 4010
    /// </summary>
    ///
    /// <remarks>
    /// This function is called by injected code after the function of this function is finished.
    /// </remarks>
    ///
    public static void TraceInternalWriteString2000_Postprocess(
      object a, object _0,
      object _1) {}

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 4020
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for Write(Object, String) of TraceInternal class
    /// This function is called by injected code before the function of this function is executed.
    /// </remarks>
    ///
    /// <returns>
    /// null
    /// </returns>
    ///
    public static object TraceInternalWriteObjectString2000_Preprocess(
      object a, ref bool _0, Object arg1, String arg2)
    {
      if (ConfValue.s_dump_diagnostics_trace_output)
      {
        // The arguments are swapped in the format: arg1 (the category) goes first and arg2 (the
        // message) second. For example, category "Db" and message "retry" give "Db: retry".
        string t = String.Format("{1}: {0}", arg2, arg1);
        ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), t);
      }
      return null;
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 4020
    /// </summary>
    ///
    /// <remarks>
    /// This function is called by injected code after the function of this function is finished.
    /// </remarks>
    ///
    public static void TraceInternalWriteObjectString2000_Postprocess(
      object a, object _0, object _1) {}

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 4030
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for Write(String, String) of TraceInternal class
    /// This function is called by injected code before the function of this function is executed.
    /// </remarks>
    ///
    /// <returns>
    /// null
    /// </returns>
    ///
    public static object TraceInternalWriteStringString2000_Preprocess(
      object a, ref bool _0, String arg1, String arg2)
    {
      if (ConfValue.s_dump_diagnostics_trace_output)
      {
        string t = String.Format("{1}: {0}", arg2, arg1);
        ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), t);
      }
      return null;
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 4030
    /// </summary>
    ///
    /// <remarks>
    /// This function is called by injected code after the function of this function is finished.
    /// </remarks>
    ///
    public static void TraceInternalWriteStringString2000_Postprocess(
      object a, object _0, object _1) {}

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 4040
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for WriteLine(Object) of TraceInternal class
    /// This function is called by injected code before the function of this function is executed.
    /// </remarks>
    ///
    /// <returns>
    /// null
    /// </returns>
    ///
    public static object TraceInternalWriteLineObject2000_Preprocess(
      object a, ref bool _0, Object arg1)
    {
      if (ConfValue.s_dump_diagnostics_trace_output)
      {
        if (arg1 != null)
        {
          ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), arg1.ToString() ?? "");
        }
      }

      return null;
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 4040
    /// </summary>
    ///
    /// <remarks>
    /// This function is called by injected code after the function of this function is finished.
    /// </remarks>
    ///
    public static void TraceInternalWriteLineObject2000_Postprocess(
      object a, object _0,
      object _1) {}

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 4050
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for WriteLine(String) of TraceInternal class
    /// This function is called by injected code before the function of this function is executed.
    /// </remarks>
    ///
    /// <returns>
    /// null
    /// </returns>
    ///
    public static object TraceInternalWriteLineString2000_Preprocess(
      object a, ref bool _0, String arg1)
    {
      if (ConfValue.s_dump_diagnostics_trace_output)
      {
        ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), arg1);
      }
      return null;
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 4050
    /// </summary>
    ///
    /// <remarks>
    /// This function is called by injected code after the function of this function is finished.
    /// </remarks>
    ///
    public static void TraceInternalWriteLineString2000_Postprocess(
      object a, object _0,
      object _1) {}

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 4060
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for WriteLine(Object, String) of TraceInternal class
    /// This function is called by injected code before the function of this function is executed.
    /// </remarks>
    ///
    /// <returns>
    /// null
    /// </returns>
    ///
    public static object TraceInternalWriteLineObjectString2000_Preprocess(
      object a, ref bool _0, Object arg1, String arg2)
    {
      if (ConfValue.s_dump_diagnostics_trace_output)
      {
        string t = String.Format("{1}: {0}", arg2, arg1);
        ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), t);
      }
      return null;
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 4060
    /// </summary>
    ///
    /// <remarks>
    /// This function is called by injected code after the function of this function is finished.
    /// </remarks>
    ///
    public static void TraceInternalWriteLineObjectString2000_Postprocess(
      object a, object _0, object _1) {}

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 4070
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for WriteLine(String, String) of TraceInternal class
    /// This function is called by injected code before the function of this function is executed.
    /// </remarks>
    ///
    /// <returns>
    /// null
    /// </returns>
    ///
    public static object TraceInternalWriteLineStringString2000_Preprocess(
      object a, ref bool _0, String arg1, String arg2)
    {
      if (ConfValue.s_dump_diagnostics_trace_output)
      {
        string t = String.Format("{1}: {0}", arg2, arg1);
        ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), t);
      }
      return null;
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 4070
    /// </summary>
    ///
    /// <remarks>
    /// This function is called by injected code after the function of this function is finished.
    /// </remarks>
    ///
    public static void TraceInternalWriteLineStringString2000_Postprocess(
      object a, object _0, object _1) {}

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 5000
    /// </summary>
    public static object SocketReceive2000_Preprocess(
      object a, ref bool _1, Byte[] _2, Int32 _3, Int32 _4,
      SocketFlags _5, ref SocketError _6)
    {
      return null;
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 5000
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for socket communication (read)
    /// This function is called by injected code after the function of this function is finished.
    /// </remarks>
    ///
    public static void SocketReceive2000_Postprocess(
    object thisObject,
      object a, object _0,
      int returnValue)
    {
      if (!ConfValue.s_enable_socket_wrapper) return;

      ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
      if (o == null) return;

      try
      {
        object rcvd = GetSystemNetSocketsSocketsocketStateCallback2000(thisObject);
        SocketState state = rcvd as SocketState;
        if (state == null) return;
        // The caller's stack is captured only on the first receive or send after NewStack is set,
        // so later I/O on the same socket does not pay for another stack walk.
        if (state.NewStack)
        {
          state.NewStack = false;

          state.Stack = ThreadMon.GetCurrentCallStack();
        }

        // returnValue is the byte count of this call and is summed across calls. A long-lived
        // socket therefore keeps growing this total until ClearValue runs on reconnect.
        state.readBytes += returnValue;
      }
      catch { }
    }

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 5010
    /// </summary>
    public static object SocketSend2000_Preprocess(
      object a, ref bool _1, Byte[] _2, Int32 _3, Int32 _4,
      SocketFlags _5, ref SocketError _6)
    {
      return null;
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 5010
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for socket communication (write)
    /// This function is called by injected code after the function of this function is finished.
    /// </remarks>
    ///
    public static void SocketSend2000_Postprocess(
    object thisObject,
      object a, object _0,
      int returnValue)
    {
      if (!ConfValue.s_enable_socket_wrapper) return;

      ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
      if (o == null) return;

      try
      {
        object rcvd = GetSystemNetSocketsSocketsocketStateCallback2000(thisObject);
        SocketState state = rcvd as SocketState;
        if (state == null) return;
        if (state.NewStack)
        {
          state.NewStack = false;

          state.Stack = ThreadMon.GetCurrentCallStack();
        }

        state.writeBytes += returnValue;
      }
      catch { }
    }

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 5020
    /// </summary>
    public static object SocketDoConnect2000_Preprocess(
      object a, ref bool _0, EndPoint _1, object _2)
    {
      if (!ConfValue.s_enable_socket_wrapper) return null;

      // Two overloads share this body. The timed message started here is closed by
      // SocketDoConnect2000_Postprocess only when the connect succeeded.
      return ProfileMessageImpl.startTimeMessage(
        InterceptionIndirect.GetActiveObjectInstance(), null);
    }

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 5030
    /// </summary>
    public static object SocketDoConnect2000_Preprocess(
      object a,
      ref bool _0,
      EndPoint _1, SocketAddress _2)
    {
      if (!ConfValue.s_enable_socket_wrapper) return null;

      return ProfileMessageImpl.startTimeMessage(
        InterceptionIndirect.GetActiveObjectInstance(), null);
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 5020/5030 for 'public void DoConnect(EndPoint endPointSnapshot, SocketAddress socketAddress)' 
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for socket communication (connect)
    /// This function is called by injected code after the function of this function is finished.
    /// </remarks>
    ///
    public static void SocketDoConnect2000_Postprocess(
    object thisObject,
      object context, object exception)
    {
      try
      {
        PiMessage m1 = context as PiMessage;
        if (m1 == null) return;

        // On a failed connect, or a socket that is not connected afterwards, the method returns
        // without calling endTimeMessage, so no SOCKET line is recorded.
        if (exception != null) return;

        Socket socket = thisObject as Socket;
        if (socket == null) return;
        if (!socket.Connected) return;

        if (ConfValue.s_enable_socket_wrapper)
        {
          var t = GetSystemNetSocketsSocketsocketStateCallback2000(thisObject);
          // The first successful connect creates the per-socket state and registers it with
          // BucketManager. A reconnect on the same socket reuses the existing state and resets its
          // counters.
          if (t == null)
          {
            SocketState t2 = new SocketState();
            aries.runtime.BucketManager.AddYoungSocket(thisObject as Socket, t2);
            SetSystemNetSocketsSocketsocketStateCallback2000(thisObject, t2);
          }
          else
          {
            SocketState t2 = t as SocketState;
            if (t2 != null)
            {
              t2.ClearValue();
            }
          }
        }

        IPEndPoint ipendPointRemote = null;
        IPEndPoint ipendPointLocal = null;
        try
        {
          ipendPointRemote = socket.RemoteEndPoint as System.Net.IPEndPoint;
          ipendPointLocal = socket.LocalEndPoint as System.Net.IPEndPoint;
        }
        catch
        {

        }

        // If either endpoint is missing, or reading them threw, the started message is never
        // ended.
        if (ipendPointRemote == null) return;
        if (ipendPointLocal == null) return;

        // uid is the socket's hash code. It is printed so this entry can be matched with the
        // ASYNC-SOCKET entry for the same object.
        String msg = string.Format("SOCKET[addr={0},port={1},localport={2}] uid={3}",
          ipendPointRemote.Address.ToString(), ipendPointRemote.Port,
          ipendPointLocal.Port,
          socket.GetHashCode());
        m1.message = msg;

        ProfileMessageImpl.endTimeMessage(m1, exception as Exception, 0);

      }
      catch { }
    }

    public static void SocketBeginConnect2000(
      object thisObject, String ipAddress, int port)
    {
      if (!ConfValue.s_enable_socket_wrapper) return;

      ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
      if (o == null) return;

      // message not timed message ...
      String msg = string.Format("ASYNC-SOCKET[addr={0},port={1}] uid={2}", ipAddress, port, thisObject.GetHashCode());
      ProfileMessageImpl.addMessage(o, msg);
    }

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 5040
    /// </summary>
    public static object SocketBegin1Connect2000_Preprocess(
      object thisObject, ref bool _0, EndPoint arg1,
      AsyncCallback _2, object _3)
    {
      IPEndPoint dest = arg1 as IPEndPoint;
      if (dest == null) return null;

      if (dest.Address == null) return null;

      try
      {
        SocketBeginConnect2000(thisObject, dest.Address.ToString(), dest.Port);
      }
      catch
      {
      }

      return null;
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 5040
    /// </summary>
    ///
    public static void SocketBegin1Connect2000_Postprocess(
      Object a, Object _0,
      Object _1,
      Object _2) {}

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 5050
    /// </summary>
    public static object SocketBegin2Connect2000_Preprocess(
      object thisObject, ref bool _0, String arg1, int arg2,
      AsyncCallback _3, object _4)
    {
      SocketBeginConnect2000(thisObject, arg1, arg2);
      return null;
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 5050
    /// </summary>
    ///
    public static void SocketBegin2Connect2000_Postprocess(
      Object a, Object _0,
      Object _1,
      Object _2) {}

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 5060
    /// </summary>
    public static object SocketBegin3Connect2000_Preprocess(
      object thisObject, ref bool _0, IPAddress[] arg1, int arg2,
      AsyncCallback _3, object _4)
    {
      // Only the first address is logged, even though the connect may fall back to the others.
      if (arg1 == null || arg1.Length == 0 || arg1[0] == null) return null;
      try
      {
        SocketBeginConnect2000(thisObject, arg1[0].ToString(), arg2);
      }
      catch
      {
      }
      return null;
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 5060
    /// </summary>
    ///
    public static void SocketBegin3Connect2000_Postprocess(
      Object a, Object _0,
      Object _1,
      Object _2) {}

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 6000
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for new http call using HttpWebRequest
    /// This function is called by interception library before HttpWebRequest.GetResponse is executed
    /// and starts the profiling of the outgoing call.
    /// </remarks>
    ///
    public static object HttpWebRequestGetResponse2000_Preprocess(
    object thisObject,
      ref bool _0)
    {
      HttpWebRequest request = thisObject as HttpWebRequest;
      if (request == null) return null;

      // The request type is checked before the config flag; both must hold, and a current
      // ActiveObject must exist, before an outgoing call is started.
      if (!ConfValue.s_webrequest_trace) return null;

      ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
      if (o == null) return null;

      return ProfileExternalCallImpl.startHttpWebRequestTxCall(o, request);
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 6000
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for new http call using HttpWebRequest
    /// This function is called by injected code after the function of this function is finished with the returned value.
    /// </remarks>
    ///
    public static void HttpWebRequestGetResponse2000_Postprocess(
      Object a, Object context,
      Object exception, Object returnValue)
    {
      ProfileExternalCallImpl.endHttpWebRequestTxCall(context,
        exception as Exception, returnValue as System.Net.HttpWebResponse);
    }

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 7000
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for DNS host name resolution
    /// This function is called by injected code before the function of this function is executed.
    /// </remarks>
    ///
    public static object DnsInternalGetHostByName_Preprocess(
    object thisObject,
      ref bool bEndProcess, String arg1, bool arg2)
    {
      ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
      if (o == null) return null;

      if (arg1 == null) return null;

      return startDnsMethodCall(o, arg1);
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 7000/7010/7020
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for DNS host name resolution
    /// This function is called by injected code after the function of this function is executed.
    /// </remarks>
    ///
    public static void DnsInternalGetHostByName_Postprocess(
    object thisObject,
      Object context,
      Object exception, Object returnValue)
    {
      endDnsMethodCall(context, exception);
    }

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 7010
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for DNS host name resolution
    /// This function is called by injected code before the function of this function is executed.
    /// </remarks>
    ///
    public static object DnsInternalGetHostByAddress_Preprocess(
      Object a,
      ref bool _0, IPAddress arg1, bool _2)
    {
      ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
      if (o == null) return null;

      if (arg1 == null) return null;

      return startDnsMethodCall(o, arg1.ToString());
    }

    public static void DnsInternalGetHostByAddress_Postprocess(
      Object a, Object context,
      Object exception, Object _0)
    {
      endDnsMethodCall(context, exception);
    }

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 7020
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for DNS host name resolution
    /// This function is called by injected code before the function of this function is executed.
    /// </remarks>
    ///
    public static object DnsInternalGetHostByAddress2_Preprocess(
      Object a,
      ref bool _0, Object arg1)
    {
      ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
      if (o == null) return null;

      if (arg1 == null) return null;

      return startDnsMethodCall(o, arg1.ToString() ?? "");
    }

    public static void DnsInternalGetHostByAddress2_Postprocess(
      Object a, Object context,
      Object exception, Object _0)
    {
      endDnsMethodCall(context, exception);
    }

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 8000
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for SMTP communication
    /// This function is called by injected code before the function of this function is executed.
    /// </remarks>
    ///
    public static object SystemNetMailSmtpClientSend_Preprocess(
    object thisObject,
      ref bool bEndProcess, MailMessage arg1)
    {
      try
      {
        if (arg1 == null) return null;
        if (!ConfValue.s_smtp_send_trace) return null;

        ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
        if (o == null) return null;

        // Recipients are cut to the return-value length limit. A message with no To list is
        // recorded under the plain name "SmtpClient".
        String methodName = arg1.To == null
          ? "SmtpClient"
          : "[SMTP.Call] " + StringExtension.truncateWithEllipsis(arg1.To.ToString(), ConfValue.s_profile_method_return_value_length);

        return ProfileExternalCallImpl.startSystemNetMailSmtpClientSendTxCall(o, methodName);
      }
      catch
      {
      }

      return null;
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 8000
    /// </summary>
    public static void SystemNetMailSmtpClientSend_Postprocess(
      object thisObject,
      Object context, Object exception)
    {
      ProfileExternalCallImpl.endSystemNetMailSmtpClientSendTxCall(thisObject, context,
        exception as Exception);
    }

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 9000
    /// </summary>
    public static object StartWithCreateProcess4000_Preprocess(
      object thisObject, ref bool bEndProcess,
      ProcessStartInfo arg1)
    {
      // The start info itself is passed on as the context, so the postprocess step can read
      // FileName and Arguments once the start result is known.
      return arg1;
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 9000
    /// </summary>
    public static void StartWithCreateProcess4000_Postprocess(
    object thisObject,
      Object context, Object exception,
      Boolean returnValue)
    {
      ProcessStartInfo ps = context as ProcessStartInfo;
      if (ps == null) return;

      ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
      if (o == null) return;

      // Arguments are cut to the parameter-value length limit before they are logged.
      String spa = StringExtension.truncateWithEllipsis(ps.Arguments, ConfValue.s_profile_method_parameter_value_length);
      String message = string.Format("CHILD-PROC[name={0}, arg={1}, result={2}]", ps.FileName, spa, returnValue);
      ProfileMessageImpl.addMessage(o, message);
    }
    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 10000
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for MSSQL Connection.Open
    /// This function is called by interception library.
    /// This function will override MSSQL Connection.Open call.
    /// </remarks>
    ///
    public static object SqlConnectionOpen2000_Preprocess(object thisObject, ref bool _0)
    {
      ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();

      // The ActiveObject may be null here; connOpenStart handles that case.
      return ProfileSQLImpl.connOpenStart(o, thisObject);
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 10000
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for MSSQL Connection.Open
    /// This function is called by injected code after the function of this function is finished.
    /// </remarks>
    ///
    public static void SqlConnectionOpen2000_Postprocess(
      object thisObject, object objContext, object exception)
    {
      ProfileSQLImpl.connOpenEnd(objContext, exception as Exception,
        processMssqlConnectionTopologyInfo);
    }

    public static void processMssqlConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection)
    {
      try
      {
        if (dbConnection == null) return;
        // Endpoint info is parsed once per connection object and reused after that. A connection
        // string that cannot be parsed (null from the parser) is tried again on every open.
        OutgoingRemoteCallInfo s = o.GetDBConnectionEndpointInfo(dbConnection);
        if (s != null) return;
        s = parseConnectionString(dbConnection.ConnectionString);
        if (s == null) return;

        o.SetDBConnectionEndpointInfo(dbConnection, s);

      }
      catch
      {
      }
    }

    /// <summary>
    /// Preprocess method for interceptor defined in Aries.dll.config with configuration id 10010
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for MSSQL Connection.Close
    /// This function is called by interception library.
    /// This function will override MSSQL Connection.Close call.
    /// </remarks>
    ///
    public static object SqlConnectionClose2000_Preprocess(object thisObject, ref bool _0)
    {
      ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();

      return ProfileSQLImpl.connCloseStart(o, thisObject);
    }

    /// <summary>
    /// Postprocess method for interceptor defined in Aries.dll.config with configuration id 10010
    /// </summary>
    ///
    /// <remarks>
    /// Do profiling for MSSQL Connection.Close
    /// This function is called by injected code after the function of this function is finished.
    /// </remarks>
    ///
    public static void SqlConnectionClose2000_Postprocess(
      object thisObject, object objContext, object a)
    {
      ProfileSQLImpl.connCloseEnd(objContext, thisObject);
    }
  }
}
