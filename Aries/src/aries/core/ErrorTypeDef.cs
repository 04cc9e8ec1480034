/*
 * Short error type codes: 0 for none, built-in codes from 1001 to 1023, and five custom codes from
 * 2000 to 2004.
 */
namespace aries.core
{
    public class ErrorTypeDef {
    	
    	public const short NONE = 0;
    	public const short SERVICE_EXCEPTION = 1001;
    	public const short BAD_RESPONSE_TIME = 1002;
    	public const short OUT_OF_MEMORY = 1003;
    	public const short DB_CONNECTION_UNCLOSED = 1004;
    	public const short DB_STMT_UNCLOSED = 1005;
    	public const short DB_RS_UNCLOSED = 1006;
    	public const short HTTP_IO_EXCEPTION = 1007;
    	//DB에러는 1010번대를 사용한다.
    	public const short PLC_REJECTED = 1009;
    	public const short RESOURCE_EXHAUSTED = 1010;
        public const short DEADLOCK = 1011;
        public const short METHOD_EXCEPTION = 1012;
        public const short SQL_TOOMANY_FETCH = 1013;
        public const short EXTERNALCALL_EXCEPTION = 1014;
        /// <summary>
        /// No constant in this class takes 1008, 1016 to 1019, or 1021.
        /// </summary>
        public const short DB_CONNECTION_FAIL = 1015;
        public const short SQL_EXCEPTION = 1020;
        public const short HTTP_404_ERROR = 1022;
        public const short REPETITIVE_CALL = 1023;
    	/// <summary>
    	/// The custom codes take 2000 to 2004. Any new code must fit a short, so it must not exceed
    	/// 32767.
    	/// </summary>
    	public const short CUSTOM_ERROR_1 = 2000;
    	public const short CUSTOM_ERROR_2 = 2001;
    	public const short CUSTOM_ERROR_3 = 2002;
    	public const short CUSTOM_ERROR_4 = 2003;
    	public const short CUSTOM_ERROR_5 = 2004;
    }
}
