using aries.runtime.tracer;

namespace aries.lang.profile {
	/// <summary>
	/// Method parameter entry. param defaults to "()" when nothing is recorded.
	/// </summary>
	public class PiMethodParameter : PiData {
		public int key; // 라인 번호 key 또는 pcKey
		public string param = "()"; // parameter 값

		public PiMethodParameter(ActiveObject o) {
			this.type = TYPE_METHOD_PARAM;
			this.STime = o.CurrentPointTime;
		}
	}
}
