/*
 * Flag values for what the agent profiles. Every value except MPT_None includes MPT_Enable (0x1),
 * and variants add bits to a base, e.g. MPT_MethodParameter 0xD is MPT_Method 0x5 plus 0x8.
 */
using System;

namespace aries
{
    [Flags]
    public enum MethodProfileType
    {
        //profile
        MPT_None = 0x00000000,
        MPT_Enable = 0x00000001,

        //real profile
        MPT_Method = 0x00000005,
        MPT_MethodParameter = 0x0000000D,
        MPT_MethodReturn = 0x00000015,

        //real service profile
        MPT_TxServer = 0x00000401,
        MPT_TxClient = 0x00100001,

        //Custom
        MPT_Custom = 0x02000001,
        /// <summary>
        /// MPT_Custom plus 0x04000000; MPT_CustomReturn adds 0x08000000 instead.
        /// </summary>
        MPT_CustomParameter = 0x06000001,
        MPT_CustomReturn = 0x0A000001,

        //Request
        MPT_UserParam = 0x10000001,
        MPT_UserReturn = 0x20000001,
        MPT_GuidParam = 0x40000001,
        /// <summary>
        /// 0x80000001 exceeds the int range, so the unchecked cast lets it wrap to a negative int.
        /// </summary>
        MPT_GuidReturn = unchecked((int)0x80000001),
        MPT_ClientIpParam = 0x00008001,
        MPT_ClientIpReturn = 0x00010001,
        MPT_TxServerParameter = 0x00000801,
        MPT_TxServerReturn = 0x00001001,
        MPT_TxClientParameter = 0x00200001,
        MPT_TxClientReturn = 0x00400001,

        MPT_TxServerAppendParameter = 0x00000021,
        MPT_TxServerAppendReturn = 0x00000041,
        MPT_TxServerAppendName = 0x00000081,

        // Return Message
        MPT_Return = unchecked((int)0xAA411055)
    }
}
