/*
 * User message profile record, tagged TYPE_MESSAGE and stamped with the active object's current
 * point time; Time clamps negatives to zero.
 */
using aries.runtime.tracer;

namespace aries.lang.profile {
	/// <summary> 사용자 호출 로그 </summary>
	public class PiMessage : PiData {
		public ActiveObject activeObject;

		public string message;
		long _time;

		public PiMessage(ActiveObject o) {
			this.activeObject = o;
			this.type = TYPE_MESSAGE;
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
	}
}
