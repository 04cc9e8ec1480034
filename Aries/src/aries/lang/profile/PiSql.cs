using System.Collections.Generic;
using aries.runtime.tracer;

namespace aries.lang.profile {
	
	/// <summary>
	/// DB 연동 로그처리 클래스
	/// </summary>
	/// <remarks>
	/// statement, prepared, callable statement, batch statement, resultset 에 대해서 사용된다.
	/// </remarks>
	public class PiSql : PiData {
		/// <summary>
		/// Holds the owning ActiveObject and the outgoing-call info.
		/// </summary>
		public ActiveObject activeObject;
		public OutgoingRemoteCallInfo outgoingRemoteCallInfo;

		// SQL로깅처리 통합
		// 응답 시간 most top n을 처리하기 위해서 sqltx에도 sql 정보를 저장해서 보낸다.
		public List<InlineParameter> inlineParameters = new List<InlineParameter>(); // pooled record-object :
		/// <summary>
		/// Both lists start empty per instance.
		/// </summary>
		public List<BoundParameter> boundParameters = new List<BoundParameter>(); // pooled record-object :
		private bool _isStoredProcedure;
		/// <summary>
		/// true by default; becomes false in the addBatch case.
		/// </summary>
		private bool _isSync = true; // addBatch를 호출한 ActiveObject는 false가 된다.
		private bool _hasOutputParameter;
		// 추가된 정보(2017-10-25)
		public int sherpaOracleSequence = -1;
		public string sherpaOracleInstanceName = "";
		public byte executeMethod;
		// results.
		public int key;
		long _time;
		long _cpu;
		public int dbc;
		public object temp_param1; // Looback 버퍼 
		public int errTextKey;
		public string dataSourceOrConnectionName;

		public PiSql(ActiveObject o) {
			this.type = TYPE_SQL_EXEC;
			this.activeObject = o;
			this.STime = o.CurrentPointTime;
		}

		public bool IsStoredProcedure {
			get {
				return _isStoredProcedure;
			}
			set {
				this._isStoredProcedure = value;
			}
		}

		public bool IsSync {
			get {
				return this._isSync;
			}
			set {
				this._isSync = value;
			}
		}

		public bool HasOutputParameter {
			get {
				return this._hasOutputParameter;
			}
			set {
				this._hasOutputParameter = value;
			}
		}

		/// <summary>
		/// Time and Cpu clamp negatives to 0.
		/// </summary>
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
