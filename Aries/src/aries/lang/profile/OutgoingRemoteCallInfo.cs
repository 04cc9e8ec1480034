/*
 * Describes one outgoing remote call. It can only be built through four factory methods, each of
 * which fills a different subset of fields and sets the rest to zero or null. The private
 * constructor stores the RemoteCallTypeDef as a byte. Equals compares all six fields, while
 * GetHashCode mixes only three of them.
 */
using aries.control;
using aries.core;

namespace aries.lang.profile {
	/// <summary>
	/// 이 클래스는 Agent 코드에 존재하는 ProfileExternalCallImpl의 일부 기능을
	/// 담당하기 위해 필요한 최소한의 정보만 가지고 있다.
	/// </summary>
	public class OutgoingRemoteCallInfo {
		public byte remoteCallType;
		public readonly IpPort remoteIpPortOrNull;
		public readonly long httpRequestKeyOrZero;
		public readonly short receiverSidOrZero;
		public readonly int receiverInstanceOidOrZero;
		public readonly int fullMethodDescriptionHashKeyOrZero;

		/// <summary>
		/// The receiver sid is read from ConfValue.s_domain_id at call time; the instance oid and
		/// the method hash stay zero.
		/// </summary>
		public static OutgoingRemoteCallInfo createTxPre(RemoteCallTypeDef callType, long httpRequestKey) {
			short receiverSidOrZero = ConfValue.s_domain_id;
			int receiverInstanceOidOrZero = 0;
			int fullMethodDescriptionHashKeyOrZero = 0;
			return new OutgoingRemoteCallInfo(
				callType, null, httpRequestKey, receiverSidOrZero, receiverInstanceOidOrZero,
				fullMethodDescriptionHashKeyOrZero
			);
		}

		/// <summary>
		/// The caller supplies the receiver sid and oid; only the method hash stays zero.
		/// </summary>
		public static OutgoingRemoteCallInfo createTxPost(RemoteCallTypeDef callType, long httpRequestKey, short receiverSid, int receiverInstanceOid) {
			int fullMethodDescriptionHashKeyOrZero = 0;
			return new OutgoingRemoteCallInfo(
				callType, null,
				httpRequestKey, receiverSid, receiverInstanceOid, fullMethodDescriptionHashKeyOrZero
			);
		}

		/// <summary>
		/// Only the type and the endpoint are set, and every key field is zero.
		/// </summary>
		public static OutgoingRemoteCallInfo createRemoteIpPortCapturingCall(RemoteCallTypeDef type, IpPort remoteIpPort) {
			long httpRequestKeyOrZero = 0;
			return new OutgoingRemoteCallInfo(
				type, remoteIpPort, httpRequestKeyOrZero, 0, 0, 0
			);
		}

		/// <summary>
		/// The type is fixed to CUSTOM, and only the method hash is meaningful.
		/// </summary>
		public static OutgoingRemoteCallInfo createCustomExternalCall(int fullMethodDescriptionHashKey) {
			RemoteCallTypeDef remoteCallType = RemoteCallTypeDef.CUSTOM;
			IpPort remoteIpPortOrNul = null;
			long httpRequestKeyOrZero = 0;
			short receiverSidOrZero = 0;
			int receiverInstanceOidOrZero = 0;
			return new OutgoingRemoteCallInfo(
				remoteCallType, remoteIpPortOrNul, httpRequestKeyOrZero,
				receiverSidOrZero, receiverInstanceOidOrZero,
				fullMethodDescriptionHashKey
			);
		}

		private OutgoingRemoteCallInfo(RemoteCallTypeDef remoteCallType, IpPort remoteIpPortOrNull,
									   long httpRequestKey, short receiverSid, int receiverInstanceOidOrZero,
									   int fullMethodDescriptionHashKeyOrZero) {
			// The type is stored as a byte, and it stays writable after construction.
			this.remoteCallType = (byte)remoteCallType;
			this.remoteIpPortOrNull = remoteIpPortOrNull;
			this.httpRequestKeyOrZero = httpRequestKey;
			this.receiverSidOrZero = receiverSid;
			this.receiverInstanceOidOrZero = receiverInstanceOidOrZero;
			this.fullMethodDescriptionHashKeyOrZero = fullMethodDescriptionHashKeyOrZero;
		}

		/// <summary>
		/// Only the request key, the sid and the method hash feed the hash. For example, every
		/// ip-port capturing info has all three at zero and hashes to ((23*31)*31)*31 = 685193,
		/// leaving Equals to tell them apart.
		/// </summary>
		public override int GetHashCode() {
			int hashCode = 23;
			hashCode = hashCode * 31 + httpRequestKeyOrZero.GetHashCode();
			hashCode = hashCode * 31 + receiverSidOrZero.GetHashCode();
			hashCode = hashCode * 31 + fullMethodDescriptionHashKeyOrZero.GetHashCode();
			return hashCode;
		}

		public override bool Equals(object obj) {
			OutgoingRemoteCallInfo o = obj as OutgoingRemoteCallInfo;
			// The endpoint is compared with IpPort.Equals. Two infos built from
			// distinct but equal IpPort objects are equal.
			if (o == null || this.remoteCallType != o.remoteCallType ||
				!object.Equals(this.remoteIpPortOrNull, o.remoteIpPortOrNull) ||
				this.httpRequestKeyOrZero != o.httpRequestKeyOrZero ||
				this.receiverSidOrZero != o.receiverSidOrZero ||
				this.receiverInstanceOidOrZero != o.receiverInstanceOidOrZero ||
				this.fullMethodDescriptionHashKeyOrZero != o.fullMethodDescriptionHashKeyOrZero
				) {
				return false;
			}
			return true;
		}
	}
}
