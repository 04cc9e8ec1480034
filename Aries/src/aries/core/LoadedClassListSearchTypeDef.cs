/*
 * Byte codes 1–3 selecting how a loaded-class search applies its keyword.
 */
namespace aries.core
{
    public enum LoadedClassListSearchTypeDef : byte
    {
        CLASS_NAME_CONTAINS_KEYWORD = 1,
        SUPER_CLASS_MATCH_KEYWORD = 2,
        INTERFACE_MATCH_KEYWORD = 3,
    }
}
