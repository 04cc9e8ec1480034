/*
 * Profile record for an external call, tagged TYPE_EXTERNAL_CALL and started at the active
 * object's current point time. It holds the OutgoingRemoteCallInfo, a URL, and hash and error-text
 * keys. The call type is kept as a byte behind the XType property. Time and Cpu clamp negatives to
 * zero.
 */
using aries.core;
using aries.runtime.tracer;

namespace aries.lang.profile {
	/// <summary>
	/// 이 EDR9 를 생성하는 RemoteCallProfileOimpl 의 모든 기능이 들어맞도록	작성되지 않음.
	/// HTTP 만주고 받을수 있도록 작성되어 있음.
	/// </summary>
	public class PiExternalCall : PiData {
		public ActiveObject activeObject;
		public OutgoingRemoteCallInfo outgoingRemoteCallInfo;

		byte xtype;
		int _namingHash;
		long _time;
		long _cpu;
		int _methodDescriptionHash;
		public string TxCallUrl;
		int errTextKey;


		public PiExternalCall(ActiveObject o) {
			this.activeObject = o;
			this.type = TYPE_EXTERNAL_CALL;
			this.STime = o.CurrentPointTime;
		}

		public RemoteCallTypeDef XType {
			set {
				// Stored as a byte; the getter casts it back to RemoteCallTypeDef.
				this.xtype = (byte)value;
			}
			get {
				return (RemoteCallTypeDef)this.xtype;
			}
		}

		public int NamingHash {
			get {
				return _namingHash;
			}
			set {
				this._namingHash = value;
			}
		}

		public long Time {
			set {
				this._time = value;
				// A negative elapsed time is stored as 0.
				if (this._time < 0) {
					this._time = 0;
				}
			}
			get {
				return this._time;
			}
		}

		public long Cpu {
			set {
				this._cpu = value;
				if (this._cpu < 0) {
					this._cpu = 0;
				}
			}
			get {
				return this._cpu;
			}
		}

		public int MethodDescHash {
			get {
				return _methodDescriptionHash;
			}
			set {
				this._methodDescriptionHash = value;
			}
		}

		public int ErrTextKey {
			get {
				return errTextKey;
			}
			set {
				this.errTextKey = value;
			}
		}
	}
}
