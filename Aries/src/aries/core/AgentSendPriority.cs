/*
 * Send priorities, essential or losable, each high or low, valued 0 to 3.
 */
namespace aries.core
{
    public enum AgentSendPriority
    {
        ESSENTIAL_HIGH,
        ESSENTIAL_LOW,
        LOSABLE_HIGH,
        LOSABLE_LOW,
    }
}
