/*
 * Serializes browser timing data into a private MemoryStream inside the constructor, in a fixed
 * field order. write later copies those bytes to the output, so the values are fixed at
 * construction.
 */
using System.IO;
using aries.Base;
using aries.net;

namespace aries.lang.@record {
	public class FrontEndMeasureRecord : AbstractRecord {
		readonly MemoryStream _ms = new MemoryStream();

		public FrontEndMeasureRecord(long txid, int domTime, int renderTime, int dnsTime,
				int requestTime, int responseTime,
				int ajaxCount, StreamSTRINGS ajaxUrl, StreamINTS ajaxStartTime,
				StreamINTS ajaxElapseTimeOrNagativeOne) {
			recordType = RecordFields.TYPE_FRONT_END_MEASURE;

			_ms.WriteInt64(txid, true);
			_ms.WriteInt32(domTime, true);
			_ms.WriteInt32(renderTime, true);
			_ms.WriteInt32(dnsTime, true);
			_ms.WriteInt32(requestTime, true);
			_ms.WriteInt32(responseTime, true);

			// ajaxCount is written as given and is not compared with the lengths of the three
			// arrays that follow.
			_ms.WriteInt32(ajaxCount, true);
			ajaxUrl.WriteBytes(_ms);
			ajaxStartTime.WriteBytes(_ms);
			ajaxElapseTimeOrNagativeOne.WriteBytes(_ms);

			// A single zero byte closes the layout after the three ajax arrays.
			_ms.WriteByte(0, true);
		}

		protected internal override void write(Stream out_) {
			ProtocolExtension.CopyTo(_ms, out_);
		}
	}
}
