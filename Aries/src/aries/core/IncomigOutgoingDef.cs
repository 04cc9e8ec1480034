/*
 * Call direction (incoming, outgoing, outgoing SQL or none), valued 0 to 3.
 */
namespace aries.core
{
    public enum IncomigOutgoingDef
    {
        INCOMING, OUTGOING,
        SQLOUTGOING,
        NONE
    }
}
