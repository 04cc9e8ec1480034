/*
 * Byte codes for where an error came from: 1 for agent, 4 for service.
 */
namespace aries.core
{
    public class ErrorSourceDef {
    	public const byte AGENT = 1;
    	public const byte SERVICE = 4;
    }
}
