/*
 * Holds SQL parameter information. BoundParameter pairs a readonly key and type byte with a
 * mutable value, character span and reserved flag. InlineParameter holds a value and a single
 * character index, both readonly.
 */
using aries.net;

namespace aries.lang.profile {
	/// <summary> DB PreparedStatement의 Parameter 바인딩 정보 </summary>
	public class BoundParameter {
		public readonly string key;
		/// <summary>
		/// value and the span fields can be reassigned after construction, but key and type cannot.
		/// </summary>
		public string value;
		public readonly byte type;		
		public int startCharIndexOrN1;
		public int endCharIndexOrN1;
		public bool reserved;
		
		public BoundParameter(string key, string value,  byte type,
				int startCharIndexOrN1, int endCharIndexOrN1, bool reserved) {
			this.value= value;
			this.key = key;
			this.type = type;
			this.startCharIndexOrN1 = startCharIndexOrN1;
			this.endCharIndexOrN1 = endCharIndexOrN1;
			this.reserved = reserved;
		}		
	}

	/// <summary> SQL문안에 Inline 형태로 표시된 파라미터 정보 </summary>
	public class InlineParameter {
		public readonly string value;
		public readonly int charIndexOrN1;
		
		public InlineParameter(string value, int charIndexOrN1) {
			this.value = value;
			this.charIndexOrN1 = charIndexOrN1;
		}
	}
}
