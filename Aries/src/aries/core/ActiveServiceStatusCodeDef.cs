/*
 * Integer status codes for an active service. getName turns a code into its upper-case label, and
 * a lowercase names array lists the same ten states in declaration order. The file also holds byte
 * result codes for a repetitive-call observation.
 */
namespace aries.core
{
    public class ActiveServiceStatusCodeDef {
        
        /// <summary>
        /// The array is indexed 0 to 9 by position, not by code value. For example, names[2] is
        /// "run" while RUN is 20, so map a code to its position before indexing.
        /// </summary>
        public static readonly string[] names = { "none", "initializing", "run", "rejecting", "rejected", "repetitive_call_rejected", "sql_connecting", "sql_executing", "sql_rs_open", "externalcall_executing" };
        
    	public const int NONE = 0;
		
		public const int INITIALIZING = 10;
		
        public const int RUN = 20;

        public const int REJECTING = 21;

        public const int REJECTED = 22;

        public const int REPETITIVE_CALL_REJECTED = 23;

        public const int SQL_CONNECTING = 50;

        public const int SQL_EXECUTING = 54;

        public const int SQL_RS_OPEN = 56;

        public const int EXTERNALCALL_EXECUTING = 70;

        /// <summary>
        /// Gets the name.
        /// </summary>
		/// <param name="value">The value.</param>
		/// <returns>
		/// The name.
		/// </returns>
		public static string getName(int value) {
			// The switch matches exact values only. getName(21) gives "REJECTING", while
			// getName(25) falls to the default and gives "(null)".
			switch (value) {
                case NONE: return "NONE";
                case INITIALIZING: return "INITIALIZING";
                case RUN: return "RUN";
                case REJECTING: return "REJECTING";
                case REJECTED: return "REJECTED";
                case REPETITIVE_CALL_REJECTED: return "REPETITIVE_CALL_REJECTED";
                case SQL_CONNECTING: return "SQL_CONNECTING";
                case SQL_EXECUTING: return "SQL_EXECUTING";
                case SQL_RS_OPEN: return "SQL_RS_OPEN";
                case EXTERNALCALL_EXECUTING: return "EXTERNALCALL_EXECUTING";
                default: return "(null)";
            }
		}
    }
        
    /// <summary>
    /// Byte results 1 to 5; three of them are ALLOWED variants, followed by BLOCKED and DETECTED.
    /// </summary>
    public class RepetitiveCallObservationResult {
    	public const byte ALLOWED = 1;
        public const byte ALLOWED_BY_CONFIG = 2;
        public const byte ALLOWED_BY_NOT_COLLECT_IP = 3;
        public const byte BLOCKED = 4;
        public const byte DETECTED = 5;
    }
}
