/*
 * Method return record whose ret defaults to an empty string.
 */
using aries.runtime.tracer;

namespace aries.lang.profile {
	public class PiMethodReturn : PiData {
		public int key;
		public string ret = "";

		public PiMethodReturn(ActiveObject o) {
			this.STime = o.CurrentPointTime;
			this.type = TYPE_METHOD_RETURN;
		}
	}
}
