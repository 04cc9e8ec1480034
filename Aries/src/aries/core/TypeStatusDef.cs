/*
 * Byte status codes where ALL, 0x03, is LOADED 0x02 combined with NOTLOADED 0x01.
 */
namespace aries.core
{
    public enum TypeStatusDef : byte
    {
        ALL = 0x03,
        LOADED = 0x02,
        NOTLOADED = 0x01,
    }
}
