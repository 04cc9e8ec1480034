/*
 * Byte codes that are not in numeric order: the AP codes 3 and 4 come after the HTTP codes 5 and
 * 6, and 21 stands apart.
 */
namespace aries.core
{
    public class XViewPointDef
    {
        public const byte XVIEW_JAVA_HTTP = 1;
        public const byte XVIEW_NET_HTTP = 2;
        public const byte XVIEW_PHP_HTTP = 5;
        public const byte XVIEW_PYTHON_HTTP = 6;
        public const byte XVIEW_JAVA_AP = 3;
        public const byte XVIEW_NET_AP = 4;
        public const byte XVIEW_TP_MONITOR = 21;
    }
}
