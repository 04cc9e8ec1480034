/*
 * Holds the caller of an incoming HTTP request, namely the request key, domain id and caller oid.
 * It is created only through createService. The call type is accepted but not stored.
 */
using aries.core;

namespace aries.lang.@record {
	/// <summary> HTTP Caller의 정보를 보존하기 위한 클래스 </summary>
	public class IncomingRemoteCallInfo {
		/// <summary> 실제 레코드상의 사이즈 </summary>
		public const int RecordSize = 8 + 2 + 4 + 1;

		private readonly long _callKey; // NOT NULL
		private readonly short _domainId; // NOT NULL
		private readonly int _callerOid; // NOT NULL

		public static IncomingRemoteCallInfo createService(RemoteCallTypeDef callType,
			long httpRequestKey, short callerSid, int callerOid) {
			// A missing caller, such as callerOid 0 or a negative value, yields null instead of an
			// object.
			if (callerOid <= 0) {
				return null;
			}
			// The type passed to the constructor is always HTTP, whatever callType was given.
			return new IncomingRemoteCallInfo(RemoteCallTypeDef.HTTP,
				httpRequestKey, callerSid, callerOid);
		}

		public long CallKey {
			get {
				return _callKey;
			}
		}

		public short DomainId {
			get {
				return _domainId;
			}
		}

		public int CallerOid {
			get {
				return _callerOid;
			}
		}

		private IncomingRemoteCallInfo(RemoteCallTypeDef callType,
			long httpRequestKey, short httpCallerSidOrZero, int httpCallerOidOrZero) {
			this._callKey = httpRequestKey;
			this._domainId = httpCallerSidOrZero;
			this._callerOid = httpCallerOidOrZero;
		}
	}
}
