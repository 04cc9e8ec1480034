/*
 * Byte codes for handling repeated calls: message 1, redirect 2, no reject 3.
 */
namespace aries.core
{
    public enum RepetitiveCallRejectTypeDef : byte
    {
        MESSAGE = 1,
        SEND_REDIRECT = 2,
        NO_REJECT = 3,
    }
}
