/*
 * Collects key/value pairs for one object into a private buffer; on serialization it writes a
 * header of creation time in milliseconds, object type 1, the id and the pair count, then the
 * buffered pairs.
 */
using System;
using System.IO;
using aries.util;

namespace aries.lang.record
{
	public class RealtimeObjectRecord : AbstractRecord
	{
		private readonly long time;
		private readonly byte oType;
		private readonly int oid;
		private readonly MemoryStream _ms;
		/// <summary>
		/// Number of set calls; it is written as the header count, so it must match the pairs held
		/// in _ms.
		/// </summary>
		private int count;
	
		public RealtimeObjectRecord(int id)
		{
		    _ms = new MemoryStream();
			count = 0;
			recordType = RecordFields.TYPE_REALTIME_OBJECT;
			oType = 1;
			oid = id;
			// Converts UTC ticks to milliseconds since 1970 (621355968000000000 is the tick
			// count of the Unix epoch); DateTime.UtcNow is UTC time.
			time = (DateTime.UtcNow.Ticks-aries.extension.TimeUtil.Java2NetTime)/TimeSpan.TicksPerMillisecond;
		}


	    public int Count
		{
			get
			{
				return count;
			}
			
		}

        protected internal override void write(Stream outStream)
		{
			ByteOrder.LittleToBig.WriteInt64(outStream, time);
			ByteOrder.LittleToBig.WriteByte(outStream, oType);
			
			ByteOrder.LittleToBig.WriteInt32(outStream, oid);
			ByteOrder.LittleToBig.WriteInt16(outStream, count);
            ProtocolExtension.CopyTo(_ms, outStream);
		}

        public void set(short key, float value)
        {
            set(key, new FLOAT(value));
		}

        public void set(short key, int value)
        {
            set(key, new INT(value));
        }

        /// <summary>
        /// Every overload ends here; each call appends the key and then the value, so repeating a
        /// key adds a second pair.
        /// </summary>
        public void set(short key, TYPE value)
		{
			count++;
            ByteOrder.LittleToBig.WriteInt16(_ms, key);
            value.writeBytesToStream(_ms);
		}
		
	}
	
}
