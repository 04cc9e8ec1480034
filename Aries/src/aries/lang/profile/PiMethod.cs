/*
 * Method profile record tagged TYPE_METHOD. It reads the active object's time but does not keep a
 * reference to it. Time and Cpu clamp negatives to zero, but endTime is stored as given.
 */
using aries.runtime.tracer;

namespace aries.lang.profile {
	public class PiMethod : PiData {
		public int key;
		long _time;
		long _cpu;
		public int errTextKey;
		public long endTime;
		public bool auto;

		public PiMethod(ActiveObject o) {
			this.type = TYPE_METHOD;
			this.STime = o.CurrentPointTime;
		}

		public long Time {
			set {
				this._time = value;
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
	}
}
