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

        protected internal abstract void write(Stream out_Renamed);

        /// <summary>
        /// Returns the bytes written, measured from the stream length, which assumes the caller is
        /// appending at the end.
        /// </summary>
        public int writeBytes(System.IO.Stream out_Renamed)
		{
			long initpos = out_Renamed.Length;

			// The record type goes first so a reader can tell which body comes next.
			ByteUtil.writeShort(out_Renamed, recordType);

			write(out_Renamed);

			return (int) (out_Renamed.Length - initpos);
		}
	}
}
