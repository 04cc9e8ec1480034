namespace aries.lang
{
	/// <summary>
	/// Tag byte written before every value on the wire; TYPE.next reads it back.
	/// NULL is 0, the single byte a null map value is written as (ByteOrder.NullBytes).
	/// </summary>
	public enum ProtocolTYPE : byte
	{
		NULL = 0,

		BYTE = 1,
		SHORT = 2,
		INT3 = 3,
		INT = 4,
		LONG5 = 5,
		LONG = 8,

		FLOAT = 11,
		DOUBLE = 12,

		TINY_STRING = 31,
		STRING = 32,
		LONG_STRING = 33,

		TINY_BYTES = 36,
		BYTES = 37,
		LONG_BYTES = 38,

		TINY_STRINGS = 41,
		STRINGS = 42,
		LONG_STRINGS = 43,

		SHORTS = 52,
		INTS = 54,
		LONG5S = 55,
		LONGS = 58,
		FLOATS = 61,
		DOUBLES = 62,

		TLIST = 71,
		// ActiveService.Deserialize reads a TMAP's fields itself after checking its tag for 0x32.
		TMAP = 0x32,
		TABLE = 73,
		TYPE_MAP = 74,
	}

	/// <summary>
	/// Tags written by the Stream* writers and ProtocolExtension. They are read back by TYPE.next,
	/// so each one is the ProtocolTYPE of the same layout.
	/// </summary>
	public enum TypeCode : byte
	{
		Empty = ProtocolTYPE.NULL,
		Boolean = ProtocolTYPE.BYTE,
		Byte = ProtocolTYPE.BYTE,
		Int16 = ProtocolTYPE.SHORT,
		UInt24 = ProtocolTYPE.INT3,
		Int32 = ProtocolTYPE.INT,
		Int64 = ProtocolTYPE.LONG,
		Single = ProtocolTYPE.FLOAT,
		TinyString = ProtocolTYPE.TINY_STRING,
		String = ProtocolTYPE.STRING,
		TinyBytes = ProtocolTYPE.TINY_BYTES,
		Bytes = ProtocolTYPE.LONG_BYTES,
		Strings = ProtocolTYPE.STRINGS,
		StringList = ProtocolTYPE.STRINGS,
		Ints = ProtocolTYPE.INTS,
		TList = ProtocolTYPE.TLIST,
		TMap = ProtocolTYPE.TMAP,
		Table = ProtocolTYPE.TABLE,
	}

	public enum CollectionEnumMode
	{
		KEYS,
		ENTRIES,
	}

	/// <summary>
	/// A single number value; the array types implement NUMBERA instead.
	/// </summary>
	public interface NUMBER
	{
		byte byteValue();
		int intValue();
		long longValue();
		double doubleValue();
	}
}
