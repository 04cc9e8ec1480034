/*
 * Base for records serialized as the record type code followed by a subclass body; writeBytes
 * returns the bytes appended, taken from the change in stream length.
 */
using System.IO;
using aries.util;
namespace aries.lang.record
{
    public abstract class AbstractRecord : IRecord
    {
		protected internal short recordType = 0;
		
		public virtual short RecordType
		{
			get
			{
				return recordType;
			}
			
		}

        protected internal abstract void write(Stream outStream);

        public int writeBytes(System.IO.Stream outStream)
		{
			long initpos = outStream.Length;

			ByteUtil.writeShort(outStream, recordType);

			write(outStream);

			return (int) (outStream.Length - initpos);
		}
	}
}
