/*
 * Records outbound calls (HTTP requests, SMTP sends and method-level calls) as PiExternalCall
 * entries in an ActiveObject's profile. startExternalCall builds the entry, marks the ActiveObject
 * as inside an external call and pushes the entry onto its profile stack, then returns it as an
 * opaque context. endExternalCall takes that context back, fills in elapsed time and CPU, updates
 * the object's call counters and pops the entry. The HTTP helpers wrap this pair: at start they
 * write topology and guid headers onto the outgoing request, and at end they read the same headers
 * back from the response to link the remote agent. The static entry points all go through one
 * shared instance, `_impl`.
 */
using System;
using aries.lang;
using aries.Base;
using aries.lang.profile;
using aries.control;
using aries.core;
using aries.util;
using aries.extension;

namespace aries.runtime.tracer.impl {
    public class ProfileExternalCallImpl: IProfileExternalCall {
        public static string CallContextKey = "__CallContext";
        static readonly ProfileExternalCallImpl _impl = new ProfileExternalCallImpl();

        /// <summary>
        /// Registers a text descriptor under each interception code hash used in this class, so
        /// that a hash stored on a profile entry can be resolved to a method signature.
        /// </summary>
        internal static void SendExternalCallMethod() {
            AgentText.addMethod(InterceptionIndirect.httpWebRequestHandlerCodeHash, "System.Net.HttpWebRequest.GetResponse()System.Net.WebResponse");
            AgentText.addMethod(InterceptionIndirect.systemNetMailSmtpClientSendCodeHash, "System.Net.Mail.SmtpClient.Send(System.Net.Mail.MailMessage)System.Void");
            AgentText.addMethod(InterceptionIndirect.dnsInternalGetHostByAddressCodeHash, "System.Net.Dns.InternalGetHostByAddress(System.Net.IPAddress,System.Bool)System.Net.IPHostEntry");
            AgentText.addMethod(InterceptionIndirect.sapInvokeHandlerCodeHash, "SAP.Middleware.Connector.RfcFunction.Invoke(SAP.Middleware.Connector.RfcDestination)System.Void");
            AgentText.addMethod(InterceptionIndirect.privateCoreLibTaskDelayCodeHash, "System.Threading.Tasks.Task.Delay(System.Int32,System.Threading.CancellationToken)System.Threading.Tasks.Task");
            AgentText.addMethod(InterceptionIndirect.privateCoreLibTaskRunCodeHash, "System.Threading.Tasks.Task.Run()System.Void");
        }

        /// <summary>
        /// Returns the CPU time used on the current thread since `startCpu`. It returns 0 when no
        /// start CPU was captured (0) or external-call CPU profiling is off, and clamps negative
        /// differences to 0.
        /// </summary>
        long getExternalThreadCpuTime(long startCpu) {
            long cpu = 0;
            if (startCpu != 0 && ConfValue.s_profile_externalcall_cpu) {
                cpu = SysPerf.getCurrentThreadCPU(ConfValue.s_profile_cpu) - startCpu;
                if (cpu < 0) {
                    cpu = 0;
                }
            }
            return cpu;
        }
        /// <summary>
        /// Subtracts the offset `scpu` taken when the call began, giving the CPU spent inside the
        /// call; e.g. startCpu 1000, current 1500, scpu 300 gives 200.
        /// </summary>
        long getExternalThreadCpuTime(long startCpu, long scpu) {
            long cpu = 0;
            if (startCpu != 0 && ConfValue.s_profile_externalcall_cpu) {
                cpu = SysPerf.getCurrentThreadCPU(ConfValue.s_profile_cpu) - startCpu - scpu;
                if (cpu < 0) {
                    cpu = 0;
                }
            }
            return cpu;
        }

		/// <summary>
		/// Adapts HttpWebRequest to the generic HTTP start; the header action writes into
		/// `request.Headers`. Any exception yields null, which the end side ignores.
		/// </summary>
		public static object startHttpWebRequestTxCall(ActiveObject o, System.Net.HttpWebRequest request) {
			try {
                return startHttpTxCall(o, request.RequestUri, (arg1, arg2) => {
                    request.Headers.Add(arg1, arg2);
                });
            }
			catch {
			}
			return null;
		}
        public static object startHttpTxCall(ActiveObject o, Uri uri, Action<string, string> addHeaderAction) {
            try {
                if (o == null) {
                    return null;
                }

                object rc = null;

                // An existing HTTP or HTTPS type is kept; any other type is replaced based on the
                // URI scheme, and a null URI gives HTTP.
                if (o.ExternalCallType != RemoteCallTypeDef.HTTP && o.ExternalCallType != RemoteCallTypeDef.HTTPS) {
                    o.ExternalCallType = (uri != null && uri.Scheme == "https") ? RemoteCallTypeDef.HTTPS : RemoteCallTypeDef.HTTP;
                }

                // A call nested inside an already started external call creates no entry, so `rc`
                // stays null. The headers below are still added, using the outgoing key of the
                // enclosing call.
                if (!o.externalCallStarted) {
                    string nameUrl = $"WebReq.{uri.Scheme}://{uri.Host}:{uri.Port}";
                    rc = _impl.startExternalCall(o, o.ExternalCallType, InterceptionIndirect.httpWebRequestHandlerCodeHash, "System.Net.HttpWebRequest.GetResponse()System.Net.WebResponse", AriesCRC32.hash(nameUrl), nameUrl, null);
                    var pie = rc as PiExternalCall;
                    if (pie != null) {
                        // Keeps the full URL for the message written when the call ends.
                        pie.TxCallUrl = uri.ToString();
                    }
                }

                // Headers are written only with a positive instance id, topology mode on and a
                // header key configured. The key, domain and agent values are those set by
                // startExternalCall for non-CUSTOM call types.
                if (AppConfig.InstanceId > 0 && ConfValue.s_topology_mode && !String.IsNullOrEmpty(ConfValue.s_topology_http_header_key)) {
                    // SOAP can only appear here if the adapter's getType reclassified the call
                    // inside startExternalCall, because the check above replaces every other type
                    // with HTTP or HTTPS.
                    if (o.ExternalCallType == RemoteCallTypeDef.SOAP) {
                        addHeaderAction("X-CallTypeId", "1");
                    }
                    addHeaderAction(ConfValue.s_topology_http_header_key, o.outgoingKey.ToString());
                    addHeaderAction("X-DomainId", o.outgoingSid.ToString());
                    addHeaderAction("X-AgentId", o.outgoingAgentId.ToString());
                    addHeaderAction(ConfValue.s_guid_http_header_key, o.guid);
                }

                return rc;
            }
            catch (Exception) {
            }
            return null;
        }

        /// <summary>
        /// With no response, the description is empty and every header lookup returns null, so no
        /// remote agent gets linked.
        /// </summary>
        public static void endHttpWebRequestTxCall(object objContext, Exception ex, System.Net.HttpWebResponse httpResponse) {
            try {
                if (httpResponse == null) {
                    endHttpTxCall(objContext, ex, "", (arg) => null);
                    return;
                }

                endHttpTxCall(objContext, ex, httpResponse.StatusDescription, (arg) => httpResponse.Headers[arg]);
            }
            catch {
            }
        }

        public static void endHttpTxCall(object objContext, Exception ex, string responseDescription, Func<string, string> getHeaderFunc) {
            var pie = objContext as PiExternalCall;
            if (pie == null) {
                return;
            }
            var o = pie.activeObject;
            if (o == null) {
                return;
            }

            try {
                string message = null;
                if (ex == null) {
                    message = "url=" + pie.TxCallUrl + ",response=" + responseDescription;
                }
                else {
                    message = "url=" + pie.TxCallUrl + ",response=" + ex.Message;
                }
                ProfileMessageImpl.addMessage(o, message);
                
                // Reads back the three headers written at start. The callee's identity is recorded
                // only when all three are present and parse as long, short and int; it replaces
                // the pre-call info built from the outgoing key.
                if (ConfValue.s_topology_http_header_key != null) {
                    string topologyKey = getHeaderFunc(ConfValue.s_topology_http_header_key);
                    string sDomainId = getHeaderFunc("X-DomainId");
                    string sAgentId = getHeaderFunc("X-AgentId");
                    if (topologyKey != null && sDomainId != null && sAgentId != null) {
                        long lNid = 0;
                        short iDomainId = 0;
                        int iAgentId = 0;
                        if (long.TryParse(topologyKey, out lNid) && short.TryParse(sDomainId, out iDomainId) && int.TryParse(sAgentId, out iAgentId)) {
                            pie.outgoingRemoteCallInfo = OutgoingRemoteCallInfo.createTxPost(o.ExternalCallType, lNid, iDomainId, iAgentId);
                        }
                    }
                }

                _impl.endExternalCall(null, objContext, ex);
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Uses the CUSTOM type, so no outgoing key or topology info is generated. The recipient
        /// string serves as the call name.
        /// </summary>
        internal static object startSystemNetMailSmtpClientSendTxCall(ActiveObject o, string msgTo) {
            return _impl.startExternalCall(o, RemoteCallTypeDef.CUSTOM, InterceptionIndirect.systemNetMailSmtpClientSendCodeHash, "System.Net.Mail.SmtpClient.Send(System.Net.Mail.MailMessage)System.Void", AriesCRC32.hash(msgTo), msgTo, null);
        }

        /// <summary>
        /// A null context means the start declined to record the call, so there is nothing to
        /// close.
        /// </summary>
        internal static void endSystemNetMailSmtpClientSendTxCall(object a, object objContext, Exception operationException) {
            if (objContext == null) {
                return;
            }

            try {
                _impl.endExternalCall(null, objContext, operationException);
            }
            catch (Exception) {
            }
        }

        public virtual object startExternalCall(ActiveObject o, RemoteCallTypeDef callType, int originHash, string originFullDescriptor, int hash, string name, Parameter param) {
            try {
                if (o == null) {
                    return null;
                }

                // Only one external call is tracked at a time unless nested profiling is enabled;
                // otherwise a second start returns null.
                if (o.externalCallStarted && !ConfValue.s_profile_externalcall_nested) {
                    return null;
                }

                // Makes sure the guid exists, because startHttpTxCall sends it in a header.
                o.CreateGuidForSure();

                // Start time and the CPU offset are captured here; endExternalCall subtracts them
                // to get the call's own time and CPU.
                PiExternalCall p = new PiExternalCall(o) {
                    STime = o.CurrentPointTime,
					SCpu = getExternalThreadCpuTime(o.start_cpu)
				};

				// A zero hash skips descriptor registration but is still stored on the entry.
				if (originHash != 0) {
					AgentText.addMethod(originHash, originFullDescriptor);
				}
				p.MethodDescHash = originHash;

				o.externalCallStarted = true;
				o.status = ActiveServiceStatusCodeDef.EXTERNALCALL_EXECUTING;

				// Non-CUSTOM calls get a fresh id from IdGen. It is stored on the ActiveObject so
				// the HTTP helper can send it, and a pre-call record is built from it.
				if (callType != RemoteCallTypeDef.CUSTOM) {
					long outgoingKey = IdGen.nextLong();
					o.outgoingKey = outgoingKey;
					o.outgoingSid = ConfValue.s_domain_id;
					o.outgoingAgentId = AppConfig.AgentId;
					p.outgoingRemoteCallInfo = OutgoingRemoteCallInfo.createTxPre(callType, outgoingKey);
				}

				// A null or empty name becomes "(null)", so the naming hash and name table always
				// get a value.
				String id = name;
				if (String.IsNullOrEmpty(id)) {
					id = "(null)";
				}
				o.ExternalCallName = id;

				// The adapter may reclassify the call from its name and parameters; a result of
				// NONE keeps the given type.
				RemoteCallTypeDef resolvedXType = aries.runtime.tracer.adapter.ProfileAdapter.ExternalCall.getType(name, param);
				if (resolvedXType != RemoteCallTypeDef.NONE) {
					callType = resolvedXType;
				}
				p.XType = callType;

				p.NamingHash = AriesCRC32.hash(o.ExternalCallName);
				AgentText.addExternalCallName(p.NamingHash, o.ExternalCallName);

				o.externalCall = p;
				o.ExternalCallType = callType; // to drive static error

				// While pushed, later profile entries nest under this one until endExternalCall
				// pops it.
				o.pushProfile(p);
				return p;
			}
			catch {
			}
			return null;
		}

		public virtual void endExternalCall(object rtn, object stat, Exception thr) {
			var pie = stat as PiExternalCall;
			if (pie == null) {
				return;
			}
			var o = pie.activeObject;
			if (o == null) {
				return;
			}

			// Exception text comes from the adapter, falling back to `thr.ToString()` when the
			// adapter returns null or throws. Whether an event is raised depends on the
			// external-call exception flag.
			if (thr != null) {
				string excText = null;
				try {
					excText = aries.runtime.tracer.adapter.ProfileAdapter.ExternalCall.catchError(rtn, stat, thr);
				}
				catch {
				}
				if (excText == null) {
					excText = thr.ToString();
				}
				ActiveObjectErrorRaiser.profileExceptionEvent(o, ErrorTypeDef.EXTERNALCALL_EXCEPTION, excText, ConfValue.s_enable_externalcall_exception_event);
			}

			if (stat == null) {
				return;
			}

            // for incoming call
            o.externalCallStarted = false;

			// change the hash! - by automation extension
			if (o.externalcall_name_changed) {
				// Resets the flag and rehashes the current name, so the entry reports the name as
				// it stood at the end of the call.
				o.externalcall_name_changed = false;
				pie.NamingHash = AriesCRC32.hash(o.ExternalCallName);
				AgentText.addExternalCallName(pie.NamingHash, o.ExternalCallName);
			}
			// Takes the type from the ActiveObject, which may have changed while the call ran.
			pie.XType = o.ExternalCallType;

			// E.g. STime 1000 and current point time 1250 gives Time 250; the same amount is added
			// to the object's total external-call time below.
			pie.Time = o.CurrentPointTime - pie.STime;
			pie.Cpu = getExternalThreadCpuTime(o.start_cpu, pie.SCpu);

			o.externalCallCount++;
			o.externalCallTime += pie.Time;

			// Clearing the call and resetting the type to NONE makes the next startHttpTxCall
			// derive its type again from the URI.
			o.externalCall = null;
			o.ExternalCallType = RemoteCallTypeDef.NONE;

			
			o.popProfile(pie);
            o.status = ActiveObjectStatus.CG_SERVICE;
        }


		/// <summary>
		/// Entry point for method-level calls, always recorded as CUSTOM.
		/// </summary>
		internal static object startMethodExternalCall(ActiveObject o, int orgNameHash, string orgName, int nameHash, string name, Parameter param) {
			return _impl.startExternalCall(o, RemoteCallTypeDef.CUSTOM, orgNameHash, orgName, nameHash, name, param);
		}

		internal static void endExternalCall(object context, object exception) {
			_impl.endExternalCall(null, context, exception as Exception);
		}

		/// <summary>
		/// Returns the first string argument unchanged when it is 80 characters or fewer. Longer
		/// strings are truncated with an ellipsis to the configured return-value length; with no
		/// string argument it returns null.
		/// </summary>
		internal String getFirstStrArg(Parameter param) {
			if (param != null && param.getFirstString() != null) {
				if (param.getFirstString().Length <= 80) {
					return param.getFirstString();
				}
				return StringExtension.truncateWithEllipsis(param.getFirstString(), ConfValue.s_profile_method_return_value_length);
			}

			return null;
		}
	}

}
