namespace aries.@extension.emit
{
	/// <summary>Second byte of the two-byte IL opcodes that follow the 0xFE prefix.</summary>
	public enum OpPrefix1Codes : byte
	{
		arglist = 0x00,
		ceq = 0x01,
		cgt = 0x02,
		cgt_un = 0x03,
		clt = 0x04,
		clt_un = 0x05,
		ldftn = 0x06,
		ldvirtftn = 0x07,
		ldarg = 0x09,
		ldarga = 0x0A,
		starg = 0x0B,
		ldloc = 0x0C,
		ldloca = 0x0D,
		stloc = 0x0E,
		localloc = 0x0F,
		endfilter = 0x11,
		unaligned = 0x12,
		volatile_ = 0x13,
		tail_ = 0x14,
		initobj = 0x15,
		constrained_ = 0x16,
		cpblk = 0x17,
		initblk = 0x18,
		rethrow = 0x1A,
		SizeOf = 0x1C,
		refanytype = 0x1D,
		readonly_ = 0x1E,
	}

	/// <summary>Names and inline operand sizes of the 0xFE-prefixed opcodes.</summary>
	public class OpCodePrefix1Literal
	{
		private static readonly string[] _names = new string[256];
		private static readonly int[] _operandSizes = new int[256];

		static OpCodePrefix1Literal()
		{
			Add(OpPrefix1Codes.arglist, "arglist", 0);
			Add(OpPrefix1Codes.ceq, "ceq", 0);
			Add(OpPrefix1Codes.cgt, "cgt", 0);
			Add(OpPrefix1Codes.cgt_un, "cgt.un", 0);
			Add(OpPrefix1Codes.clt, "clt", 0);
			Add(OpPrefix1Codes.clt_un, "clt.un", 0);
			Add(OpPrefix1Codes.ldftn, "ldftn", 4);
			Add(OpPrefix1Codes.ldvirtftn, "ldvirtftn", 4);
			Add(OpPrefix1Codes.ldarg, "ldarg", 2);
			Add(OpPrefix1Codes.ldarga, "ldarga", 2);
			Add(OpPrefix1Codes.starg, "starg", 2);
			Add(OpPrefix1Codes.ldloc, "ldloc", 2);
			Add(OpPrefix1Codes.ldloca, "ldloca", 2);
			Add(OpPrefix1Codes.stloc, "stloc", 2);
			Add(OpPrefix1Codes.localloc, "localloc", 0);
			Add(OpPrefix1Codes.endfilter, "endfilter", 0);
			Add(OpPrefix1Codes.unaligned, "unaligned.", 1);
			Add(OpPrefix1Codes.volatile_, "volatile.", 0);
			Add(OpPrefix1Codes.tail_, "tail.", 0);
			Add(OpPrefix1Codes.initobj, "initobj", 4);
			Add(OpPrefix1Codes.constrained_, "constrained.", 4);
			Add(OpPrefix1Codes.cpblk, "cpblk", 0);
			Add(OpPrefix1Codes.initblk, "initblk", 0);
			Add(OpPrefix1Codes.rethrow, "rethrow", 0);
			Add(OpPrefix1Codes.SizeOf, "sizeof", 4);
			Add(OpPrefix1Codes.refanytype, "refanytype", 0);
			Add(OpPrefix1Codes.readonly_, "readonly.", 0);
		}

		private static void Add(OpPrefix1Codes code, string name, int operandSize)
		{
			_names[(byte)code] = name;
			_operandSizes[(byte)code] = operandSize;
		}

		/// <summary>The IL mnemonic, or the byte in hex for a code the table does not hold.</summary>
		public string this[OpPrefix1Codes code] => _names[(byte)code] ?? $"0x{(byte)code:x2}";

		/// <summary>Bytes of inline operand after the opcode; switch tables and the prefix byte are read by the caller.</summary>
		public int GetOperandSize(OpPrefix1Codes code) => _operandSizes[(byte)code];
	}
}
