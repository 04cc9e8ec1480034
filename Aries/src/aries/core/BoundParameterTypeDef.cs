/*
 * Byte tags for a bound parameter's type: 1 for string, 2 for numeric.
 */
namespace aries.core
{
    public class BoundParameterTypeDef {
    	public const byte STRING = 1;
    	public const byte NUMERIC = 2;
    }
}
