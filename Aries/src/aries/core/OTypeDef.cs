namespace aries.core
{
    public class OTypeDef    //do not modify!
    {
        /// <summary>
        /// Lower-case names in code order, so names[otype - 1] gives the name, for example SQL=4
        /// gives "sql".
        /// </summary>
        public static readonly string[] names = { "system", "business", "service", "sql", "txcall", "caf" };
        
    	//--------------
    	//Category metrics
        public const byte SYSTEM = 1;
        public const byte BUSINESS = 2;
        public const byte SERVICE = 3;
        public const byte SQL = 4;
        public const byte TXCALL = 5;
        public const byte CAF = 6;

        /// <summary>
        /// Gets the name.
        /// </summary>
		/// <param name="value">The value.</param>
		/// <returns>
		/// The name.
		/// </returns>
		public static string getName(byte value) {
			// Returns upper-case names, which differ from the lower-case names array.
			switch (value) {
                case SYSTEM: return "SYSTEM";
                case BUSINESS: return "BUSINESS";
                case SERVICE: return "SERVICE";
                case SQL: return "SQL";
                case TXCALL: return "TXCALL";
                case CAF: return "CAF";
                default: return "(null)";
            }
		}
		
		/**
		 * Determines if the specified object type is composited.
		 */
		public static bool isComposited(byte otype) {
			// Only SYSTEM, BUSINESS and CAF count as composited; everything else, unknown values
			// included, returns false.
			switch (otype) {
			case SYSTEM:
			case BUSINESS:
			case CAF:
				return true;
			}
			return false;
		}
    }
}
