using System;
using aries.net;

namespace aries.lang
{
	/// <summary>
	/// One unsigned byte on the wire, read back by toObject.
	/// </summary>
	public class BYTE : TYPE, NUMBER
	{
		public byte _value;

		public BYTE() : this((byte)0)
		{
		}

		public BYTE(byte value)
		{
			_value = value;
		}

		/// <summary>
		/// true is sent as 1, false as 0.
		/// </summary>
		public BYTE(bool value) : this(value ? (byte)1 : (byte)0)
		{
		}

		public override ProtocolTYPE Type
		{
			get { return ProtocolTYPE.BYTE; }
		}

		public override string StringValue
		{
			get { return _value.ToString(); }
		}

		public override float NumberValue
		{
			get { return _value; }
		}

		public override string ToString()
		{
			return StringValue;
		}

		protected override void writeStream(System.IO.MemoryStream outStream)
		{
			outStream.WriteByte(_value);
		}

		protected override void writeEmpty(System.IO.MemoryStream outStream)
		{
			outStream.WriteByte(0);
		}

		public override int GetHashCode()
		{
			// The value itself is the hash, so hashes range over 0 to 255 and equal values always
			// hash alike.
			return _value;
		}

		public override bool Equals(Object obj)
		{
			BYTE v = obj as BYTE;
			if (v == null)
			{
				return false;
			}
			return this._value == v._value;
		}

		/// <summary>
		/// Any nonzero byte counts as true, so a value of 2 reads as true even though the bool
		/// constructor only stores 1.
		/// </summary>
		public bool boolValue()
		{
			return _value != 0;
		}

		public Byte byteValue()
		{
			return _value;
		}

		public Int32 intValue()
		{
			return _value;
		}

		public Int64 longValue()
		{
			return _value;
		}

		public Double doubleValue()
		{
			return _value;
		}

		public static TYPE toObject(MemoryStreamReader reader)
		{
			return new BYTE(reader.ReadByte());
		}
	}

	/// <summary>
	/// Bytes with a 2-byte length, between TINY_BYTES (1-byte length) and LONG_BYTES (4-byte length).
	/// </summary>
	public class BYTES : TYPE
	{
		public byte[] _value;

		public BYTES() : this(ByteOrder.EmptyBytes)
		{
		}

		public BYTES(byte[] value)
		{
			_value = value ?? ByteOrder.EmptyBytes;
			// Anything longer than 32767 bytes is cut to its first 32767, so a 40000-byte array
			// keeps 32767; this keeps the short length written by writeStream non-negative.
			if (_value.Length > short.MaxValue)
			{
				_value = new byte[short.MaxValue];
				Array.Copy(value, _value, short.MaxValue);
			}
		}

		public override ProtocolTYPE Type
		{
			get { return ProtocolTYPE.BYTES; }
		}

		public override string ToString()
		{
			return "byte[]";
		}

		public override float NumberValue
		{
			get { return 0f; }
		}

		public override string StringValue
		{
			get { return aries.util.CharEncoding.getString(_value); }
		}

		protected override void writeStream(System.IO.MemoryStream outStream)
		{
			// The cast only stays in range while _value was set through the constructor.
			aries.util.ByteUtil.writeShort(outStream, (short)_value.Length);
			outStream.Write(_value, 0, _value.Length);
		}

		protected override void writeEmpty(System.IO.MemoryStream outStream)
		{
			aries.util.ByteUtil.writeShort(outStream, 0);
		}

		public override int GetHashCode()
		{
			// The hash is built from the contents, so it matches the element comparison in Equals.
			int h = 0;
			for (int i = 0; i < _value.Length; i++)
				h = unchecked(h * 31 + _value[i]);
			return h;
		}

		public override bool Equals(Object obj)
		{
			BYTES target = obj as BYTES;
			if (target == null || target._value.Length != _value.Length) return false;
			for (int i = 0; i < _value.Length; i++)
				if (_value[i] != target._value[i]) return false;
			return true;
		}

		public static TYPE toObject(MemoryStreamReader reader)
		{
			// The 2-byte length is read first, then that many bytes.
			return new BYTES(reader.ReadBytes(reader.ReadShortAsInt()));
		}
	}
}
