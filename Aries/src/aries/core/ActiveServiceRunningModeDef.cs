/*
 * Byte codes 0 to 2 for an active service's running mode, with 0 as NONE.
 */
namespace aries.core
{
    public class ActiveServiceRunningModeDef {
        
		public const byte NONE = 0;
		
		public const byte SQL = 1;
		
		public const byte EXTERNALCALL = 2;
    }
}
