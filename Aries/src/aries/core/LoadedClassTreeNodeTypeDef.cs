/*
 * Byte codes for node levels in a loaded-class tree, from root to method.
 */
namespace aries.core
{
    public class LoadedClassTreeNodeTypeDef {
    	public const byte NONE = 0; // Root
    	public const byte PACKAGE = 1;
        public const byte CLASS = 2;
        public const byte METHOD = 3;
    }
}
