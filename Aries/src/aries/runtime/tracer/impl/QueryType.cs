/*
 * Bit flags for a database call: the low 16 bits hold its kind, bits 16 to 23 hold options.
 */
#region

using System;

#endregion

namespace aries.runtime.tracer.impl
{
    [Flags]
    public enum QueryType
    {
        ExecuteNonQuery = 1,
        ExecuteScalar = 2,
        ExecuteReader = 4,
        QueryMask = 0x0000FFFF,
        OptionMask = 0x00FF0000,
        /// <summary>
        /// Async falls inside OptionMask, so ExecuteReader | Async is 0x00100004, and masking that
        /// with QueryMask gives back 4.
        /// </summary>
        Async = 0x00100000
    }
}
