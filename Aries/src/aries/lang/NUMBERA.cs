/*
 * Abstract base for numeric array values, exposing the element count and each element widened to
 * Int64.
 */
using System;

namespace aries.lang
{
    public abstract class NUMBERA:TYPE
    {
        public abstract int Length
        {
            get;
        }
        public abstract Int64 longValue(Int32 idx);
	}
}
