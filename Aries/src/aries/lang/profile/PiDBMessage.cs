/*
 * Profile record for a database message event. It is tagged TYPE_DBMESSAGE and stamped with the
 * active object's current point time at construction. Time and Cpu clamp negative values to zero.
 */
using aries.runtime.tracer;
using System.Data;

namespace aries.lang.profile {
	public class PiDBMessage : PiData {
		public ActiveObject activeObject;
		public byte xtype;  // Invalidate/reload : 0x10 | initialize: 0x20
		public string message;
		long _time;
		long _cpu;
		public long txid;
		private bool _isSync = true;	// addBatch를 호출한 resultset 객체를 즙하는 경우에는 false가 된다.
		public IDbConnection DbConnection;

		public PiDBMessage(ActiveObject o) {
			this.type = TYPE_DBMESSAGE;
			this.activeObject = o;
			this.STime = o.CurrentPointTime;
		}

		public long Time {
			set {
				this._time = value;
				// A negative input, such as -5 from a skewed clock difference, is stored as 0.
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

		public bool IsSync {
			get {
				return _isSync;
			}
			set {
				this._isSync = value;
			}
		}
	}
}
