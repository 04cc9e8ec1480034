/*
 * Provides paired Preprocess/Postprocess hooks that run before and after intercepted calls:
 * XmlDocument load and save, SqlXml command execution, SqlCe connection and reader lifetime, and a
 * generic method profile driven by an integer flag word. Whatever a Preprocess returns is handed
 * back to the matching Postprocess as its context, and a null return leaves that Postprocess with
 * nothing to finish. Profile_Preprocess splits the service name from its parameter spec, may start
 * a non-HTTP service, an external call or a method record on the current ActiveObject, and packs
 * them into a MethodProfileContext. Profile_Postprocess then closes them using the return value
 * and exception. Helpers rename services from arguments or return values, shorten names by an
 * ntype letter, and build field getter and setter delegates from emitted IL for Socket state.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Reflection.Emit;
using System.Security;
using System.Web;

using aries.runtime.tracer;
using aries.core;
using aries.control;
using aries.@extension;
using aries.Base;
using aries.net;
using aries.net.socket;
using aries.runtime.tracer.impl;
using aries.util;
using aries.lang.profile;
using aries.res;
using aries.runtime.tracer.service;

namespace aries {
    public partial class Interception {

/* 2003 START: XmlDocument.Load() */
public static object SystemXmlXmlDocumentLoadXml2000_Preprocess(object a, ref bool _0, string arg1)
{
	// Each XmlDocument hook first checks this trace switch, so turning it off makes every
	// Preprocess here return null and every Postprocess do nothing.
	if(!ConfValue.s_xmldoc_trace) return null;

	ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance();
	if(activeObject == null) return null;

	// The message context is set before any message is added and is cleared in the matching
	// Postprocess, which is why the ActiveObject is returned as the context.
	ProfileMessageImpl.SetContext(activeObject, ProfileMessageContext.LoadXmlReader);

	// Content is logged only when content tracing is on and the string is non-empty; otherwise
	// only the length is logged.
	if(ConfValue.s_xmldoc_trace_content && !string.IsNullOrEmpty(arg1)) {
		// Content longer than the configured maximum is neither logged nor replaced by a length
		// message. For example, with a maximum of 100, a 150-character string produces no message
		// at all.
		if(ConfValue.s_xmldoc_trace_content_max_length >= arg1.Length) {
			bool capture = false;

			// A null pattern list means every service captures content; otherwise the first
			// pattern that matches the current service name enables capture.
			if(ConfValue.s_xmldoc_trace_content_url_patterns != null) {
				foreach(StarPatternMatch pattern in ConfValue.s_xmldoc_trace_content_url_patterns) {
					if(pattern.match(activeObject.ServiceName)) {
						capture = true;
						break;
					}
				}
			} else {
				capture = true;
			}

			if(capture) {
				ProfileMessageImpl.addMessage(activeObject, string.Format("LoadXml [Length {0}] {1}", arg1.Length, arg1));
			}
		}
	} else{
		ProfileMessageImpl.addMessage(activeObject, string.Format("LoadXml [Length = {0}]", arg1.Length));

	}
	return activeObject;
}

public static void SystemXmlXmlDocumentLoadXml2000_Postprocess(object a, object context, object _1)
{
	// A null context means Preprocess skipped this call, so there is no message context to clear.
	if(context == null) return;

	ActiveObject activeObject = context as ActiveObject;
	ProfileMessageImpl.ClearContext(activeObject);
}
/* 2003 END: XmlDocument.Load() */




/* 2004 START: XmlDocument.Load(File) */
public static object SystemXmlXmlDocumentLoadFromFile2000_Preprocess(object a, ref bool _0, string arg1)
{
	if(!ConfValue.s_xmldoc_trace) return null;

	// Only a non-empty path sets the context and logs the file name. The ActiveObject returned
	// here becomes the context that Postprocess clears.
	if(!string.IsNullOrEmpty(arg1)) {
		ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance();
		ProfileMessageImpl.SetContext(activeObject, ProfileMessageContext.LoadXmlReader);
		ProfileMessageImpl.addMessage(activeObject, "LoadXml [File = " + arg1 + "]");
		return activeObject;
	}
	return null;
}

public static void SystemXmlXmlDocumentLoadFromFile2000_Postprocess(object a, object context, object _1)
{
	if(context == null) return;

	ActiveObject activeObject = context as ActiveObject;
	ProfileMessageImpl.ClearContext(activeObject);
}
/* 2004 END: XmlDocument.Load(File) */




/* 2005 START: XmlDocument.Load(XmlReader) */
public static object SystemXmlXmlDocumentLoadFromXmlReader2000_Preprocess(object a, ref bool _0, XmlReader arg1)
{
	if(!ConfValue.s_xmldoc_trace) return null;

	if(arg1 != null) {
		// This overload passes the message context together with the message instead of setting it
		// for the call, so returning null leaves nothing for the empty Postprocess to undo.
		ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), ProfileMessageContext.LoadXmlReader, "LoadXml [XmlReader]");
	}
	return null;
}

public static void SystemXmlXmlDocumentLoadFromXmlReader2000_Postprocess(object a, object _0, object _1)
{
}
/* 2005 END: XmlDocument.Load(XmlReader) */




/* 2006 START: XmlDocument.Save(File) */
public static object SystemXmlXmlDocumentSaveToFile2000_Preprocess(object a, ref bool _0, string arg1)
{
	if(!ConfValue.s_xmldoc_trace) return null;

	// Save hooks only log the target kind and never set a message context, so they always return
	// null.
	if(!string.IsNullOrEmpty(arg1)) {
		ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), "SaveTo [File = " + arg1 + "]");
	}
	return null;
}

public static void SystemXmlXmlDocumentSaveToFile2000_Postprocess(object a, object _0, object _1)
{
}
/* 2006 END: XmlDocument.Save(File) */




/* 2007 START: XmlDocument.Save(Stream) */
public static object SystemXmlXmlDocumentSaveToStream2000_Preprocess(object a, ref bool _0, Stream arg1)
{
	if(!ConfValue.s_xmldoc_trace) return null;

	if(arg1 != null) {
		ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), "SaveTo [Stream]");
	}
	return null;
}

public static void SystemXmlXmlDocumentSaveToStream2000_Postprocess(object a, object _0, object _1)
{
}
/* 2007 END: XmlDocument.Save(Stream) */




/* 2008 START: XmlDocument.Save(XmlWriter) */
public static object SystemXmlXmlDocumentSaveToXmlWriter2000_Preprocess(object a, ref bool _0, XmlWriter arg1)
{
	if(!ConfValue.s_xmldoc_trace) return null;

	if(arg1 != null) {
		ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), "SaveTo [XmlWriter]");
	}
	return null;
}

public static void SystemXmlXmlDocumentSaveToXmlWriter2000_Postprocess(object a, object _0, object _1)
{
}
/* 2008 END: XmlDocument.Save(XmlWriter) */




		/* CLR 4.0 START */
		internal static GetSystemNetSocketsSocketsocketStateCallbackDelegate2000 GetSystemNetSocketsSocketsocketStateCallback2000 {
			// Double-checked locking: the cached delegate is read without a lock, and the second
			// check inside the lock keeps two threads from both building it.
			get {
				if(_getSystemNetSocketsSocketsocketStateCallback2000 == null) {
					lock(InterceptionIndirect._lock_getSystemNetSocketsSocketsocketStateCallback2000) {
						if(_getSystemNetSocketsSocketsocketStateCallback2000 == null) {
							Assembly systemAssembly = null;
							// Loaded assemblies are searched by the simple name "System". If that
							// assembly is not loaded yet, the cache stays null and the search
							// repeats on the next access.
							foreach(Assembly found in AppDomain.CurrentDomain.GetAssemblies()) {
								if(found.GetName().Name == "System") {
									systemAssembly = found;
									break;
								}
							}

							if(systemAssembly != null) {
								// The type name is qualified with the found assembly's full name
								// so that Type.GetType resolves Socket from that exact assembly.
								string qualifiedName = Assembly.CreateQualifiedName(systemAssembly.FullName, "System.Net.Sockets.Socket");
								Type foundType = Type.GetType(qualifiedName);
								// The field is named by Interception.socketStateField2000 and
								// typed as object. If the field is missing, the result is null, so
								// the lookup runs again on a later access.
								_getSystemNetSocketsSocketsocketStateCallback2000 = GetPropertyExtensionCallback<GetSystemNetSocketsSocketsocketStateCallbackDelegate2000>(foundType, Interception.socketStateField2000, typeof(object)) as GetSystemNetSocketsSocketsocketStateCallbackDelegate2000;
							}
						}
					}
				}
				return _getSystemNetSocketsSocketsocketStateCallback2000;
			}
		}

		/// <summary>
		/// Uses the same lazy pattern as the getter with its own lock object, producing a delegate
		/// that writes the field instead of reading it.
		/// </summary>
		internal static SetSystemNetSocketsSocketsocketStateCallbackDelegate2000 SetSystemNetSocketsSocketsocketStateCallback2000 {
			get {
				if(_setSystemNetSocketsSocketsocketStateCallback2000 == null) {
					lock(InterceptionIndirect._lock_setSystemNetSocketsSocketsocketStateCallback2000) {
						if(_setSystemNetSocketsSocketsocketStateCallback2000 == null) {
							Assembly systemAssembly = null;
							foreach(Assembly found in AppDomain.CurrentDomain.GetAssemblies()) {
								if(found.GetName().Name == "System") {
									systemAssembly = found;
									break;
								}
							}

							if(systemAssembly != null) {
								string qualifiedName = Assembly.CreateQualifiedName(systemAssembly.FullName, "System.Net.Sockets.Socket");
								Type foundType = Type.GetType(qualifiedName);
								_setSystemNetSocketsSocketsocketStateCallback2000 = SetPropertyExtensionCallback<SetSystemNetSocketsSocketsocketStateCallbackDelegate2000>(foundType, Interception.socketStateField2000, typeof(object)) as SetSystemNetSocketsSocketsocketStateCallbackDelegate2000;
							}
						}
					}
				}
				return _setSystemNetSocketsSocketsocketStateCallback2000;
			}
		}
		/* CLR 4.0 END */



		/* for SqlXml Profile START */
		public static object SqlXmlCommandInnerExecute2000_Preprocess(object thisObject, ref bool _0, Stream _1) {
			ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance();
			// Whatever querySqlXmlStart returns comes back as objContext to querySqlXmlEnd,
			// together with any exception the command threw.
			return ProfileSQLImpl.querySqlXmlStart(activeObject, thisObject);
		}

		public static void SqlXmlCommandInnerExecute2000_Postprocess(object thisObject, object objContext, object exception) {
			ProfileSQLImpl.querySqlXmlEnd(objContext, thisObject, exception as Exception);
		}
		/* for SqlXml Profile END */

	
		/* for SqlCe ADO.NET CE START */
		public static object SqlCeConnectionOpen2000_Preprocess(object thisObject, ref bool _0) {
			ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.connOpenStart(activeObject, thisObject);
		}

		public static void SqlCeConnectionOpen2000_Postprocess(object thisObject, object context, object exception) {
			// The topology callback is handed to connOpenEnd so endpoint information can be
			// attached to the connection that was opened.
			ProfileSQLImpl.connOpenEnd(context, exception as Exception, processSqlCeConnectionTopologyInfo);
		}

		private static void processSqlCeConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection) {
			OutgoingRemoteCallInfo outgoingRemoteCallInfo = o.GetDBConnectionEndpointInfo(dbConnection);
			// An endpoint already recorded for this connection is kept; only a missing one is
			// filled in.
			if(outgoingRemoteCallInfo != null) return;

			// The endpoint is recorded as the local machine name with port 1433, SQL Server's
			// default TCP port, under the MSSQL call type.
			IpPort ipPort = new IpPort(EnvironmentIndirect.MachineName, 1433);
			outgoingRemoteCallInfo = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.MSSQL, ipPort);
			o.SetDBConnectionEndpointInfo(dbConnection, outgoingRemoteCallInfo);
		}



		public static object SqlCeConnectionClose2000_Preprocess(object thisObject, ref bool _0) {
			ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.connCloseStart(activeObject, thisObject);
		}

		public static void SqlCeConnectionClose2000_Postprocess(object thisObject, object context, object a) {
			ProfileSQLImpl.connCloseEnd(context, thisObject);
		}


		public static object SqlCeConnectionDispose2000_Preprocess(object thisObject, ref bool _0, System.Boolean arg1) {
			// Dispose(true) is profiled like Close. Dispose(false) returns null, so the matching
			// Postprocess returns at its null check.
			if(arg1) {
				ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance();
				return ProfileSQLImpl.connCloseStart(activeObject, thisObject);
			}
			return null;
		}

		public static void SqlCeConnectionDispose2000_Postprocess(object thisObject, object context, object a) {
			if(context == null) return;

			ProfileSQLImpl.connCloseEnd(context, thisObject);
		}


		/* SqlCeReader 는 MARS(Multiple Active Record-Sets) 같은 기능을 지원하지 않으므로, ReaderDispose() 가 호출되면 바로 Close Profile 로 처리해야 한다. */
		public static object SqlCeReaderDispose2000_Preprocess(object a, ref bool _1, System.Boolean _2) {
			return null;
		}

		public static void SqlCeReaderDispose2000_Postprocess(object thisObject, object a, object _0) {
			// Preprocess records nothing, so the current ActiveObject is looked up here, after
			// Dispose has run, to close the result set.
			ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance();
			ProfileSQLImpl.rsCloseEnd(activeObject, thisObject);
		}
		/* for SqlCe ADO.NET CE END */



		/* for Component High-Availability START */
		public static object ComponentFinalize2000_Preprocess(object a, ref bool _0) {
			// Both finalize hooks are no-ops: the Preprocess returns no context and the
			// Postprocess ignores its arguments.
			return null;
		}

		public static void ComponentFinalize2000_Postprocess(object a, object _0, object _1) {
		}
		/* for Component High-Availability END */

		public static Delegate GetPropertyExtensionCallback<DelegateType>(System.Type thisType, string fieldName, System.Type propertyType) {
			// Only public instance fields are found. A missing field returns null, which leaves
			// the caller's cached delegate null.
			FieldInfo field = thisType.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public);
			if(field == null) return null;

			// The dynamic method is associated with Interception and takes the target as object,
			// returning the field as propertyType. DelegateType must have the same shape for
			// CreateDelegate to succeed.
			DynamicMethod method = new DynamicMethod(
				"Get" + fieldName + "Property", 
				propertyType,
				new Type[] { typeof (System.Object) }, 
				typeof (Interception));
			ILGenerator il = method.GetILGenerator();
			il.DeclareLocal(propertyType);
			il.Emit(OpCodes.Ldarg_0); 	// Load first parameter to stack
			il.Emit(OpCodes.Isinst, thisType); // Cast it as expectation type
			il.Emit(OpCodes.Ldfld, field); 	// Load the field value
			il.Emit(OpCodes.Stloc_0);   // Store it in the local
			il.Emit(OpCodes.Ldloc_0);   // Load the local back
			il.Emit(OpCodes.Ret);   // Return it
            return method.CreateDelegate(typeof(DelegateType));
		}


		public static Delegate SetPropertyExtensionCallback<DelegateType>(System.Type thisType, string fieldName, System.Type propertyType) {
			FieldInfo field = thisType.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public);
			if(field == null) return null;

			// The setter signature is (object target, propertyType value) returning void, and the
			// requested delegate type must match it.
			DynamicMethod method = new DynamicMethod(
				"Set" + fieldName + "Property",
				typeof (void),
				new Type[] { typeof (System.Object), propertyType }, 
				typeof (Interception));
			ILGenerator il = method.GetILGenerator();
			il.Emit(OpCodes.Ldarg_0); 	// Load first parameter to stack
			il.Emit(OpCodes.Isinst, thisType); // Cast it as expectation type
			il.Emit(OpCodes.Ldarg_1); 	// Load second parameter to stack
			il.Emit(OpCodes.Stfld, field); 	// Store the second parameter in the field
	        il.Emit(OpCodes.Ret);   // Return
            return method.CreateDelegate(typeof(DelegateType));
		}



		/// <summary>
		/// Tests profileType bit flags to decide what to start; every flag test in this file also
		/// requires bit 0x1. Returns a MethodProfileContext for Profile_Postprocess, or null when
		/// nothing needs finishing. Any exception inside is swallowed and yields null.
		/// </summary>
		[SecuritySafeCritical]
		public static object Profile_Preprocess(object thisObject, string serviceNameWithParamInfo, int profileType, long reserved, object[] args) {

			try {
				string serviceName = serviceNameWithParamInfo;
				string paramInfo = null;

				// Splits at the first '|'. For example, "Ns.Cls.Run(Int32)|tsn=0|uid=1" gives the
				// service name "Ns.Cls.Run(Int32)" and paramInfo "tsn=0|uid=1". Without a '|',
				// paramInfo stays null and every GetText lookup returns "".
				if(serviceNameWithParamInfo != null) {
					int separatorChar = serviceNameWithParamInfo.IndexOf('|');
					if(separatorChar != -1) {
						serviceName = serviceNameWithParamInfo.Substring(0, separatorChar);
						paramInfo = serviceNameWithParamInfo.Substring(separatorChar + 1);
					}
				}
		

				// The context starts with the current ActiveObject, which may be null and may be
				// replaced below by a newly started service's ActiveObject.
				MethodProfileContext objContext = new MethodProfileContext() {
					profileType = profileType,
					activeObject = InterceptionIndirect.GetActiveObjectInstance()
				};
				ActiveObject activeObject = objContext.activeObject;

				// Flag 0x401 marks this method as the entry point of a service.
				bool IsOutboundMainService = (profileType & 0x401) == 0x401;

				#region [Outbound Service] starts Service.
				if(IsOutboundMainService && (serviceName != null)) {
					// In batch mode, a NetManager session is needed first. After waiting up to
					// 5000 ms without one, the call is not profiled at all.
					bool isBatchMode = ProfilerInterop.IsBatchMode();
					if(isBatchMode) {
						if(!NetManager.WaitForSession(5000)) { // Wait maximum 5 secs
							Logger.info("BATCH1", "Can't get Session for Batch process", false);
							return null;
						}
					}

					int serviceHash = AriesCRC32.hash(serviceName);
					AgentText.addMethod(serviceHash, serviceName);
					
					string realServiceName = null;
					int realServiceHash = 0;
					// With no current transaction, the base name is the signature shortened by the
					// configured ntype; with one, the transaction's existing name is used.
					if(activeObject == null) {
						realServiceName = ApplyNtypeOption(ConfValue.s_profile_service_ntype, serviceName);
					} else {
						realServiceName = activeObject.ServiceName;
					}

					// A name built from arguments (tsn= or tsa=) overrides either base name; an
					// empty result leaves it unchanged.
					string resultServiceName = ApplyServiceNameParamChange(realServiceName, args, profileType, paramInfo);
					if(!string.IsNullOrEmpty(resultServiceName)) {
						realServiceName = resultServiceName;
					}

					if(!string.IsNullOrEmpty(realServiceName)) {
						if(activeObject == null) {
							Parameter param = Parameter.FromArgObjectList(thisObject, args);
							ProfileServiceImpl.ServiceContext serviceContext = null;
							// Signatures ending in ")System.Threading.Tasks.Task" start an async
							// service whose end waits for the returned task; all others start a
							// synchronous service.
							if(serviceNameWithParamInfo == null ||
						  	  !serviceName.EndsWith(")System.Threading.Tasks.Task")) { 

								ProfileServiceImpl.ServiceNonHttpContext txServerState = ProfileServiceProxy.ServiceImpl.startService(RemoteCallTypeDef.CUSTOM, serviceHash, serviceName, realServiceHash, realServiceName, null, null, null) as ProfileServiceImpl.ServiceNonHttpContext;
								if(txServerState != null) {
									serviceContext = txServerState;
									objContext.ServerContext = txServerState;
								}
							} else {
								ProfileServiceImpl.AsyncNonHttpContext asyncServerContext = ProfileServiceProxy.ServiceImpl.startAsyncService(RemoteCallTypeDef.CUSTOM, serviceHash, serviceName, realServiceHash, realServiceName, null, null, null) as ProfileServiceImpl.AsyncNonHttpContext;
								if(asyncServerContext != null) {
									serviceContext = asyncServerContext;
									objContext.AsyncServerContext = asyncServerContext;
									// The async context is also stored in
									// AsyncNonHttpContextAccessor, and
									// MethodProfile_AsyncPostprocess_Task removes it again.
									AsyncNonHttpContextAccessor.SetContext(asyncServerContext);
								}
							}

							if(serviceContext != null) {
								// User, guid and client IP taken from arguments go onto the new
								// service's ActiveObject, which then becomes the context's
								// ActiveObject.
								ApplyServiceUserGuidClientIpParam(serviceContext.activeObject, args, profileType, paramInfo);
								objContext.activeObject = serviceContext.activeObject;
	
								if(isBatchMode) {
									AddBatchContext(objContext, serviceContext);
								}
							}
						} else {
							// Inside an existing transaction, no new service starts; the
							// transaction is renamed and the new name is registered with its hash.
							realServiceHash = AriesCRC32.hash(realServiceName);
							activeObject.ServiceName = realServiceName;
							AgentText.addServiceName(realServiceHash, realServiceName);
						}
					}

					// This path always returns the context, even when no service was started, and
					// skips the external call and method steps below.
					return objContext;

				}
				
				// Everything after this point needs an existing transaction.
				if(activeObject == null) return null;
				#endregion



				string newServiceName = "";

                // When the use-first-execute option is on and the name has already changed, the
                // argument-based rename is skipped; the append step below still runs.
                if(!ConfValue.s_service_append_naming_use_first_execute || !activeObject.service_name_changed)
				newServiceName = ApplyServiceNameParamChange(activeObject.ServiceName, args, profileType, paramInfo) ?? "";

				// An appended method name (flag 0x81) wins over an argument-based rename. For
				// example, "/order" with method "A.B.Save(Int32)" and ntype 'M' becomes
				// "/order+Save".
				string appendedName = ApplyServiceAppendName(activeObject.ServiceName, serviceName, profileType);
				if(!string.IsNullOrEmpty(appendedName)) {
					newServiceName = appendedName;
				}

				if(!string.IsNullOrEmpty(newServiceName)) {
					activeObject.ServiceName = newServiceName;
				}
				AgentText.addServiceName(activeObject.ServiceHash, activeObject.ServiceName);

				ApplyServiceUserGuidClientIpParam(activeObject, args, profileType, paramInfo);

				#region [Outbound External Call] starts External Call
				bool nested = false;
				// Flag 0x100001 requests an external call, and 0x200001 takes its name from the
				// arguments selected by "tcn=".
				if((profileType & 0x100001) == 0x100001) {
					string externalCallName = null;

					if(args != null) {
						bool includeName = (profileType & 0x200001) == 0x200001;
						if(includeName) {
							externalCallName = GetText(args, "tcn=", "", paramInfo, false, ConfValue.s_profile_method_parameter_value_length);
						}
					}

					if(!string.IsNullOrEmpty(externalCallName)) {
						activeObject.ExternalCallName = externalCallName;
					}

					// While an external call is already running and nesting is disabled, no second
					// call starts. The context is then kept only if flag 0x400001 asks Postprocess
					// to set the call name from the return value.
					if(activeObject.externalCallStarted && !ConfValue.s_profile_externalcall_nested) {
						nested = ((profileType & 0x400001) == 0x400001);
					} else {
                        if (serviceName != null)
                        {

                            int calledMethodHash = AriesCRC32.hash(serviceName);
                            // Both the raw signature with its hash and the ntype-shortened name
                            // with its own hash are passed to the external call start.
                            externalCallName = ApplyNtypeOption(ConfValue.s_profile_externalcall_ntype, serviceName);
                            int ntypedCalledMethodHash = AriesCRC32.hash(externalCallName);
                            objContext.txClientState = ProfileExternalCallImpl.startMethodExternalCall(activeObject, calledMethodHash, serviceName, ntypedCalledMethodHash, externalCallName, null) as PiExternalCall;
                            if (objContext.txClientState != null)
                            {
                                nested = true; // External Call start는 method API를 프로파일 하는 상태에서 호출에 대해서만 들어오므로.
                            }
                        }
					}
				}
				#endregion



				#region [ Method ] starts Method
				// Flag 0x5 requests a method record. Its arguments, picked by "txm=" and joined
				// with commas inside brackets, are added as a parameter profile keyed by the
				// method hash.
				if((serviceName != null) && ((profileType & 0x5) == 0x5)) {
					int serviceMethodHash = AriesCRC32.hash(serviceName);
					AgentText.addMethod(serviceMethodHash, serviceName);

					objContext.methodState = ProfileMethodImpl.Instance.startMethod(activeObject, serviceMethodHash) as ProfileMethodImpl.Stat;
					if(objContext.methodState != null) {
						if(args != null) {
							PiMethodParameter piMethodParameter = new PiMethodParameter(activeObject) {
								key = serviceMethodHash
							};
					
							string text = GetText(args, "txm=", ",", paramInfo, true, ConfValue.s_profile_method_parameter_value_length);

							piMethodParameter.param = text;
							activeObject.addProfile(piMethodParameter);
						}

						nested = true;
					}
			    }
				#endregion

				// Clears the bits set in the constant from profileType. If any bit other than bit
				// 0 remains, the context is returned even when nothing nested was started.
				bool isOutboundMainServicePostProcessNeeded = (uint)(profileType & ~0x55BEEFAA) > 1;

				// Returning null here makes Profile_Postprocess return at once.
				if(!nested && !isOutboundMainServicePostProcessNeeded) return null;
		
				return objContext;

			} catch { /* agent exception is ignored!! */ }
			return null;
		}

		/// <summary>
		/// Registers the context with Batch and logs the process command line. Batch.RemoveContext
		/// runs when the service ends in Profile_Postprocess.
		/// </summary>
		private static void AddBatchContext(MethodProfileContext context, ProfileServiceImpl.ServiceContext ctx) {
			ActiveObject activeObject = context.activeObject;
			if(activeObject == null) return;

			Batch.AddContext(context);

			ProfileMessageImpl.addMessage(activeObject, "[CMD: " + Environment.CommandLine + "]");
			if(NetManager.SocketClient != null) {
				activeObject.ipaddr = IpUtil.toBytes(NetManager.SocketClient.LocalHostAddress);
			}
		}

		private static string GetNtypeFullName(string methodName) {
			// Cuts at the last '(' so the parameter list is dropped: "A.B.Run(Int32)" becomes
			// "A.B.Run".
			int parameterBracketIndex = methodName.LastIndexOf('(');
			if(parameterBracketIndex == -1) return methodName;

			return methodName.Substring(0, parameterBracketIndex);
		}

		/// <summary>
		/// 'F' keeps the full signature. For "A.B.C.Run(Int32)", 'M' gives "Run", 'C' gives "C",
		/// and any other letter gives "C.Run". A name with no period is returned without its
		/// parameters.
		/// </summary>
		private static string ApplyNtypeOption(char ntype, string fullName) {
			if(ntype == 'F') return fullName;

			string nameWithoutParameter = GetNtypeFullName(fullName);		

			int lastBeforePeriodIndex = nameWithoutParameter.LastIndexOf('.');
			if(lastBeforePeriodIndex != -1) {
				if(ntype == 'M') { // Method
					return nameWithoutParameter.Substring(lastBeforePeriodIndex + 1);
				} else {
					// Finds the period before the last one. When there is no earlier period, the
					// class or package part starts at index 0.
					int secondTryIndex = nameWithoutParameter.LastIndexOf('.', lastBeforePeriodIndex - 1);
					if(secondTryIndex == -1) {
						secondTryIndex = 0;
					} else { 
						++secondTryIndex;
					}
		
					if(ntype == 'C') { // Class
						return nameWithoutParameter.Substring(secondTryIndex, lastBeforePeriodIndex - secondTryIndex);
					}

					// Package
					return nameWithoutParameter.Substring(secondTryIndex);
				}
			}
			return nameWithoutParameter;
		}


		/// <summary>
		/// Flags 0x10000001, 0x40000001 and 0x8001 pick the uid=, gid= and cip= arguments. Login
		/// and guid are requested with brackets, so uid=0 with first argument "kim" sets login to
		/// "(kim)". Empty text leaves each field unchanged.
		/// </summary>
		private static void ApplyServiceUserGuidClientIpParam(ActiveObject o, object[] args, int profileType, string paramInfo) {
			if(o == null) return;

			bool includeName = (profileType & 0x10000001) == 0x10000001;
			if(includeName) {
				string text = GetText(args, "uid=", "", paramInfo, true, -1);
				if(!string.IsNullOrEmpty(text)) {
					o.login = text;
				}
			}

			includeName = (profileType & 0x40000001) == 0x40000001;
			if(includeName) {
				string text = GetText(args, "gid=", "", paramInfo, true, -1);
				if(!string.IsNullOrEmpty(text)) {
					o.guid = text;
				}
			}

			includeName = (profileType & 0x8001) == 0x8001;
			if(includeName) {
				string text = GetText(args, "cip=", "", paramInfo, false, -1);
				if(!string.IsNullOrEmpty(text)) {
					o.ipaddr = IpUtil.toBytes(text);
				}
			}

		}


		/// <summary>
		/// tsn= (flag 0x801) replaces the name outright; otherwise tsa= (flag 0x21) appends "+" and
		/// the chosen arguments. For example, "/pay" with tsa=0 and first argument 7 gives
		/// "/pay+7". An empty string means no change.
		/// </summary>
		private static string ApplyServiceNameParamChange(string orgName, object[] args, int profileType, string paramInfo) {

			if(args != null) {
				bool includeName = (profileType & 0x801) == 0x801;
				if(includeName) {
					string text = GetText(args, "tsn=", "", paramInfo, false, ConfValue.s_profile_method_parameter_value_length);
					if(!string.IsNullOrEmpty(text)) {
						return text;
					}
				}

				bool groupingByParameter = (profileType & 0x21) == 0x21;
				if(groupingByParameter) {
					string text = orgName + "+" + GetText(args, "tsa=", "", paramInfo, false, ConfValue.s_profile_method_parameter_value_length) ;
					if(!string.IsNullOrEmpty(text)) {
						return text;
					}
				}
			}
			return "";
		}

		private static string ApplyServiceAppendName(string serviceName, string methodName, int profileType) {
			bool appendByNtype = (profileType & 0x81) == 0x81;
			if(appendByNtype) {
				// A null method name is treated as "", which falls through to return "".
				string appendName = ApplyNtypeOption(ConfValue.s_service_append_naming_ntype, methodName ?? "");
				if(!string.IsNullOrEmpty(appendName)) {
					return string.Format(serviceName + "+" + appendName);
				}  
			}
			return "";
		}

		/// <summary>
		/// paramInfo holds "key=spec" entries separated by '|'. Spec "a" selects all arguments;
		/// otherwise it is a comma-separated list of argument indexes.
		/// </summary>
		private static string GetText(object[] args, string prefix, string separator, string paramInfo, bool includeBracket, int maxLengthPerEach) {
			if(args == null || args.Length == 0) {
				return "";
			}

			if(string.IsNullOrEmpty(paramInfo)) {
				return "";
			}
			

			int index = paramInfo.IndexOf(prefix);
			if(index == -1) {
				return "";
			}

			index += prefix.Length;
			int separatorChar = paramInfo.IndexOf('|', index);
			if(separatorChar == -1) {
				separatorChar = paramInfo.Length;
			}
		    	    
			// Takes the text between the prefix and the next '|' or the end, e.g. "1,2" from
			// "tsn=0|tsa=1,2".
			string validParamText = paramInfo.Substring(index, separatorChar - index);

			bool nameDeclared = false;

			if(validParamText == "a") {
				return ArgToString(args, separator, includeBracket, maxLengthPerEach);
			}

			// Non-numeric entries are skipped, and if none parses the result is "". With args
			// ["x","y","z"], spec "2,0", separator "," and brackets, the result is "(z,x)".
			string[] tmpArr = validParamText.Split(',');
			int length = tmpArr.Length;

			int [] orderedNumber = new int[length];

			for(int i=0; i<length; ++i) {
                int n;
                bool isNumeric = int.TryParse(tmpArr[i], out n);
                if (isNumeric)
                {
                    orderedNumber[i] = n;
					nameDeclared = true;
                } else {
                    orderedNumber[i] = -1;
                } 
			}

			if(!nameDeclared) return "";
		
			StringBuilder sb = new StringBuilder();
			bool firstToken = true;
			if(includeBracket) sb.Append("(");
			for(int i = 0; i < orderedNumber.Length; ++i) {
				if(orderedNumber[i] != -1) {
					if(!firstToken) {
						sb.Append(separator);
					} else {
						firstToken = false;
					}

					// An index outside args throws, and the catch in Profile_Preprocess swallows
					// it.
					object objValue = args[orderedNumber[i]];
					AppendArg(sb, objValue, maxLengthPerEach);
				}
			}
			if(includeBracket) sb.Append(")");
			return sb.ToString();
		}

		/// <summary>
		/// A null value prints "null", and -1 means no length limit. Otherwise, text longer than
		/// maxLength is shortened with the ellipsis extension.
		/// </summary>
		private static void AppendArg(StringBuilder sb, object objValue, int maxLength) {
			if(objValue == null) {
				sb.Append("null");
				return;
			}

			if(maxLength == -1) {
				sb.Append(objValue);
				return;
			}
			
			string textValue = objValue.ToString() ?? "";
			if(textValue.Length > maxLength) {
				textValue = textValue.truncateWithEllipsis(maxLength);
			}
			sb.Append(textValue);
		}

		/// <summary>
		/// Joins every argument in order with the separator, applying the same per-argument length
		/// rule as the indexed path.
		/// </summary>
		private static string ArgToString(object[] args, string separator, bool includeBracket, int maxLengthPerEach) {
			StringBuilder sb = new StringBuilder();
			bool firstToken = true;
			if(includeBracket) sb.Append("(");

			for(int i = 0; i < args.Length; ++i) {
				if(!firstToken) {
					sb.Append(separator);
				} else {
					firstToken = false;
				}
				object objValue = args[i];

				AppendArg(sb, objValue, maxLengthPerEach);
			}
			if(includeBracket) sb.Append(")");

			return sb.ToString();
		}


		/// <summary>
		/// Closes what Profile_Preprocess started, using the context it returned. A null context or
		/// a missing ActiveObject ends at once, and any exception inside is swallowed.
		/// </summary>
		[SecuritySafeCritical]
		public static void Profile_Postprocess(object context, object exception, object returnValue) {
			try {
				MethodProfileContext objContext = context as MethodProfileContext;
				if(objContext == null) { 	
					return; 
				}
				ActiveObject activeObject = objContext.activeObject;
				if(activeObject == null) { 	
					return; 
				}

				// The return text is truncated to the configured length. Flag 0x1001 replaces the
				// service name with it; otherwise 0x41 appends it, so "/order" returning 42
				// becomes "/order+42", unless the first-execute rule blocks the change.
				if(returnValue != null) {
					string returnText = (returnValue.ToString() ?? "").truncate(ConfValue.s_profile_method_return_value_length);
					bool serviceNameReplace = (objContext.profileType & 0x1001) == 0x1001;
	
					if(serviceNameReplace) {
						activeObject.ServiceName = returnText;
						
					} else {
						bool serviceNameAppend = (objContext.profileType & 0x41) == 0x41;
						
						if(serviceNameAppend && !(ConfValue.s_service_append_naming_use_first_execute && activeObject.service_name_changed)) {
							activeObject.ServiceName = string.Format("{0}+{1}", activeObject.ServiceName, returnText);
						}
					}

					ApplyServiceUserGuidClientIpReturn(activeObject, returnValue, objContext.profileType);
				}


				// A context that started a service never holds method or external call state,
				// because Preprocess returned before those steps; so ending the service and
				// leaving Batch is all that remains.
				if(objContext.ServerContext != null) {
					// NON HTTP Service End Call **************************************************
					ProfileServiceProxy.ServiceImpl.endService(null, objContext.ServerContext, exception as Exception, NonHttpServiceTrace.Instance.endTrace);
					Batch.RemoveContext();
					// **************************************************
					return;

				} else if(objContext.AsyncServerContext != null) {
					MethodProfile_AsyncPostprocess(objContext, exception as Exception, returnValue);
					Batch.RemoveContext();
					return;
				}


				#region [Method] End method profile
				if(objContext.methodState != null) {
					// Flag 0x15 also records the return value, shown as "(null)" when absent,
					// under the method hash.
					if((objContext.profileType & 0x15) == 0x15) {
						PiMethodReturn piMethodReturn = new PiMethodReturn(activeObject) {
							key = objContext.methodState.hash,
							ret = (returnValue==null)? "(null)":(returnValue.ToString()).truncateWithEllipsis( ConfValue.s_profile_method_return_value_length)
						};

						activeObject.addProfile(piMethodReturn);
					}

					// When an external call was started for the same invocation, the exception
					// goes to the external call only and the method ends without it.
					ProfileMethodImpl.Instance.endMethod(objContext.methodState, objContext.txClientState != null ? null : exception as Exception);
				}
				#endregion


				#region [Outbound External Call] End post-process for external call
				// With flag 0x400001, the truncated return text becomes the ActiveObject's
				// external call name.
				if((objContext.profileType & 0x400001) == 0x400001) {
					string text = returnValue == null ? "(null)" : (returnValue.ToString()).truncate(ConfValue.s_profile_method_return_value_length);
					int isrc = AriesCRC32.hash(text);

					activeObject.ExternalCallName = text;
				}
				#endregion



				#region [Outbound External Call] End Service.

				if(objContext.txClientState != null) {
					ProfileExternalCallImpl.endExternalCall(objContext.txClientState, exception);
				}
				#endregion
			} catch { /* agent exception is ignored!! */ }
		}


		/// <summary>
		/// A non-Task return ends the service now. A Task ends it in a continuation, run
		/// synchronously with the completing task where possible. A faulted task's exception
		/// replaces the one passed in. An ObjectDisposedException ends the service with no return
		/// value.
		/// </summary>
		[SecuritySafeCritical]
		public static void MethodProfile_AsyncPostprocess(MethodProfileContext objContext, Exception exception, object returnValue) {
			System.Threading.Tasks.Task task = null;

			Exception ex = exception;

			try {
				task = returnValue as System.Threading.Tasks.Task;
				if(task == null) {
					MethodProfile_AsyncPostprocess_Task(objContext, ex, returnValue);
				} else {
					if(objContext == null) return;

					try {
						try {
						    if(task.IsFaulted) {
								ex = task.Exception;
							}
						} catch {
						}
						task.ContinueWith((System.Threading.Tasks.Task connObj) => { 
							MethodProfile_AsyncPostprocess_Task(objContext, connObj.IsFaulted ? connObj.Exception : ex, returnValue); 
						}, System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
					} catch {
					}
				}
			} catch(ObjectDisposedException) {
				MethodProfile_AsyncPostprocess_Task(objContext, ex, null);
			}
		}

		/// <summary>
		/// Ends the async service with the final result, then clears the per-request item and the
		/// accessor context that Profile_Preprocess set.
		/// </summary>
		[SecuritySafeCritical]
		private static void MethodProfile_AsyncPostprocess_Task(MethodProfileContext objContext, Exception ex, object returnValue) {
			// NON HTTP Service End Call **************************************************
			ProfileServiceProxy.ServiceImpl.endService(returnValue, objContext.AsyncServerContext, ex, AsyncNonHttpServiceTrace.Instance.endTrace);
			if(HttpContext.Current != null) {
				HttpContext.Current.Items["j_aspnetcore_context"] = null;
			}
			AsyncNonHttpContextAccessor.RemoveContext();
			// **************************************************
		}

		/// <summary>
		/// The return value's text sets login (0x20000001), guid (0x80000001, written unchecked
		/// because it uses the sign bit of int) or client IP (0x10001). Unlike the argument path,
		/// no brackets are added.
		/// </summary>
		private static void ApplyServiceUserGuidClientIpReturn(ActiveObject o, object returnValue, int profileType) {
			if(o == null || returnValue == null) return;
			string returnText = returnValue.ToString() ?? "";

			if((profileType & 0x20000001) == 0x20000001) {
				o.login = returnText;
			}
			if((profileType & unchecked((int)0x80000001)) == unchecked((int)0x80000001)) {
				o.guid = returnText;
			}
			if((profileType & 0x10001) == 0x10001) {
				o.ipaddr = IpUtil.toBytes(returnText);
			}
		}
    }
}
