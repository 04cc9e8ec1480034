/*
 * Byte codes 1 to 4 for the monitored runtime's language.
 */
namespace aries.core
{
    public class LanguageTypeDef
    {
    	public const byte JAVA = 1;
        public const byte DOT_NET = 2;
        public const byte PHP = 3;
        public const byte PYTHON = 4;
    }
}
