namespace aries.core
{
    public class SqlExDef {
        /// <summary>
        /// Holds one name, while the only code is 5, so the code cannot be used directly as an
        /// index into this array.
        /// </summary>
        public static readonly string[] names = { "pstmt_exe_qry" };
        
    	public const byte PSTMT_EXE_QRY = 5;

        /// <summary>
        /// Gets the name.
        /// </summary>
		/// <param name="value">The value.</param>
		/// <returns>
		/// The name.
		/// </returns>
		public static string getName(byte value) {
			switch (value) {
                case PSTMT_EXE_QRY: return "PSTMT_EXE_QRY";
                default: return "(null)";
            }
		}
    }
}
