/*
 * Abstract base for string array values, exposing the element count and replacement of an element
 * by index.
 */
using System;

namespace aries.lang
{

	public abstract class  STRINGA:TYPE
	{
        public abstract int Length
        {
            get;
        }
		public abstract void set(Int32 idx, String n);
	}
}
