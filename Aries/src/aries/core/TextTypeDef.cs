/*
 * Byte codes for kinds of text, from 1 to 11.
 */
namespace aries.core
{
    public class TextTypeDef
    {
        public const byte METHOD = 1;
        public const byte SQL = 2;
        public const byte DETAIL_MSG = 3;
        public const byte SERVICE = 4;
        public const byte EXTERNALCALL = 5;
        public const byte BROWSER_INFO = 6;
        /// <summary>
        /// No constant takes 7, so THREAD_STACK takes 8 after BROWSER_INFO at 6.
        /// </summary>
        public const byte THREAD_STACK = 8;
        public const byte USER_ID = 9;
        public const byte DBC = 10;
        public const byte STACK_TRACE = 11;
    }
}
