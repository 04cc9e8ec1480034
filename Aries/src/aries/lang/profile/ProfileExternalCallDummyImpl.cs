/*
 * Provides a no-op IProfileExternalCall. startExternalCall returns null, and endExternalCall and
 * every naming and appendNaming overload do nothing.
 */
using System;
using aries.Base;
using aries.core;
using aries.runtime.tracer;

namespace aries.lang.profile {
	public class ProfileExternalCallDummyImpl : IProfileExternalCall {
		public object startExternalCall(ActiveObject activeObject, RemoteCallTypeDef callType, int methodHash,
			string methodName, int parameterHash, string parameterText, Parameter parameter) {
			return null;
		}

		public void endExternalCall(object state, object returnValue, Exception exception) {
		}

		public void naming(int hash, string name, Parameter parameter) {
		}

		public void naming(int hash, string name, object returnValue) {
		}

		public void appendNaming(int hash, string name) {
		}

		public void appendNaming(int hash, string name, Parameter parameter) {
		}

		public void appendNaming(int hash, string name, object returnValue) {
		}
	}
}
