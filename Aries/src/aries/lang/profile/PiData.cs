/*
 * Base of the profile records, carrying a type code byte, idx and pidx, and the start time and
 * CPU. The category codes are multiples of 0x10, from 0x10 up to 240 (0xF0). ERROR and FLAG_ERROR
 * share the value 0x01. Both setters clamp negatives to zero.
 */
namespace aries.lang.profile {
	/// <summary>
	/// Pi* 의 부모 클래스.
	/// 이 PiData 파생 객체들은 TYPE data에 write 되어 보내진다.
	/// </summary>
	public abstract class PiData {

		//상세(PI 로그) 타입들
		public const byte TYPE_METHOD = 0x10;
		public const byte TYPE_EXTERNAL_CALL = 0x20;
		public const byte TYPE_SQL_EXEC = 0x30;
		public const byte TYPE_SQL_FETCH = 0x40;
		public const byte TYPE_MESSAGE = 0x50;
		public const byte TYPE_DBMESSAGE = 0x60;
		public const byte TYPE_SECTION = 0x70;
		public const byte TYPE_FILE = unchecked((byte)0x80);
		public const byte TYPE_SOCKET = unchecked((byte)0x90);
		public const byte TYPE_EXCEPTION = unchecked((byte)0xA0);
		public const byte TYPE_THREAD = unchecked((byte)0xB0);
		public const byte TYPE_METHOD_PARAM = 208;
		public const byte TYPE_METHOD_RETURN = 224;
		// topology(서비스인스턴스와의 연결정보)
		public const byte TYPE_TOPOLOGY = 240;
		// Flag
		public const byte FLAG_ERROR = unchecked((byte)0x01);
		public const byte FLAG_EXTRA = 0x02;
		// error type
		public const byte ERROR = unchecked((byte)0x01);
		/// <summary>
		/// Holds one of the TYPE_* codes, or ERROR in PiError.
		/// </summary>
		public byte type;
		public int idx;
		public int pidx;
		private long _stime;
		private long _scpu;

		public long STime {
			set {
				this._stime = value;
				// The same clamp applies to SCpu: any negative value is stored as 0.
				if (this._stime < 0) {
					this._stime = 0;
				}
			}
			get {
				return this._stime;
			}
		}

		public long SCpu {
			set {
				this._scpu = value;
				if (this._scpu < 0) {
					this._scpu = 0;
				}
			}
			get {
				return this._scpu;
			}
		}
	}
}
