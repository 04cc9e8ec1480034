using System;
using System.IO;
using aries.Base;
using aries.net;


namespace aries.lang.@record {
	public class ErrorRecord : AbstractRecord {
		readonly MemoryStream _ms = new MemoryStream();
		
		/// <param name="detailMessageHashOrZero">error message의 hash값(TextManager에 등록된다)</param>
		/// <param name="errorSource">
		/// <p>1(ERROR_SOURCE_TYPEDEF.TX),</p>
		/// <p>2(ERROR_SOURCE_TYPEDEF.CALL),</p>
		/// <p>3(ERROR_SOURCE_TYPEDEF.COLLECTOR)</p>
		/// </param>
		/// <param name="sourceServiceHashOrZero">method의 hash값(TextManager에 등록된다)</param>
		public ErrorRecord(short errorType, byte errorSource,
				int detailMessageHashOrZero, long sourceTxidOrZero, OID sourceInstanceOid,
				int sourceServiceHashOrZero) {
			recordType = RecordFields.TYPE_ERROR;
			// Error time is always written as 0, widened to the 8-byte slot.
			int err_time = 0;
			_ms.WriteInt64(err_time, true);
			_ms.WriteInt16(errorType, true);
			_ms.WriteByte(errorSource, true);
			//미사용 필드.
			_ms.WriteString("", true);	// title.
			//end 미사용 필드
			_ms.WriteInt32(detailMessageHashOrZero, true);
			_ms.WriteInt64(sourceTxidOrZero, true);
			// Only the Oid part of sourceInstanceOid is written.
			_ms.WriteInt32(sourceInstanceOid.Oid, true);
			_ms.WriteInt32(sourceServiceHashOrZero, true);

			//미사용 필드.
			_ms.WriteTinyBytes(ByteOrder.EmptyBytes, true);	//stackTrace.
			//end 미사용 필드

			_ms.WriteFloat(-1, true);	// error reserved
		}

		protected internal override void write(Stream streamOut) {
			ProtocolExtension.CopyTo(_ms, streamOut);
		}
	}
}
