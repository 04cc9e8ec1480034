/*
 * Provides a no-op IProfileService. Both startService overloads return null, rboolean returns
 * false, rint returns 0 and rObject returns null. The remaining methods do nothing, and none of
 * the delegates passed in are ever invoked.
 */
using System;
using aries.Base;
using aries.core;
using aries.runtime.tracer.impl;

namespace aries.lang.profile {
	public class ProfileDummyImpl : IProfileService {
		public object startService(int hash, string name, object request, object response,
			ProfileServiceImpl.ProcessHttpServiceDelegate processHttpService) {
			return null;
		}

		public object startService(RemoteCallTypeDef callType, int hash, string name, int parameterHash, string parameterText, Parameter parameter, ProfileServiceImpl.ProcessTierCallDelegate processTierCall, object state) {
			return null;
		}

		public void endService(object state, object returnValue, Exception exception, ProfileServiceImpl.ProcessEndTraceDelegate endTrace) {
		}

		/// <summary>
		/// The constant results are false, 0 and null for rboolean, rint and rObject respectively.
		/// </summary>
		public bool rboolean(object value) {
			return false;
		}

		public int rint(object value) {
			return 0;
		}

		public object rObject(object value) {
			return null;
		}

		public void setGuidByParam(int hash, string name, Parameter parameter) {
		}

		public void setGuidByReturn(int hash, string name, object returnValue) {
		}

		public void setUserByParam(int hash, string name, Parameter parameter) {
		}

		public void setUserByReturn(int hash, string name, object returnValue) {
		}

		public void sendGuidByHttp(int hash, string name, Parameter parameter) {
		}
	}
}
