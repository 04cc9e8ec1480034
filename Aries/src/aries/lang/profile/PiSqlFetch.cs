/*
 * SQL fetch record. Its start time is passed in directly rather than read from an active object.
 */
namespace aries.lang.profile {
	/// <summary> Sql 결과 Fetch </summary>
	public class PiSqlFetch : PiData {
		long _time;
		public int count;

		public PiSqlFetch(long startTime) {
			this.type = TYPE_SQL_FETCH;
			this.STime = startTime;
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
