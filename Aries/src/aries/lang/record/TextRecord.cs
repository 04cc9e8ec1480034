/*
 * Builds the text record body at construction, a div byte, the key and the text, and copies it out
 * when the record is written.
 */
using System.IO;

namespace aries.lang.record
{
	public class TextRecord:AbstractRecord
	{
		private readonly MemoryStream _ms = new MemoryStream();

        public TextRecord(byte div, int key, string text)
        {
			recordType = RecordFields.TYPE_TEXT;
            ByteOrder.LittleToBig.WriteByte(_ms, div);
            ByteOrder.LittleToBig.WriteInt32(_ms, key);
			// div 2 selects the long-string writer, 9 the tiny one, and any other value the
			// default string writer.
			switch(div)
			{
				case 2 :
                    ByteOrder.LittleToBig.WriteLongString(_ms, text);
					break;
				case 9 :
                    ByteOrder.LittleToBig.WriteTinyString(_ms, text);
					break;
				default:
                    ByteOrder.LittleToBig.WriteString(_ms, text);
					break;
			}
		}

        protected internal override void write(Stream streamOut)
		{
		    ProtocolExtension.CopyTo(_ms, streamOut);
		}
	}
}
