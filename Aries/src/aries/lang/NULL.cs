/*
 * Represents the protocol null value. It carries no payload, so writeStream writes nothing and
 * toObject needs no reader. Every NULL instance equals every other and hashes to 0, which keeps
 * Equals and GetHashCode consistent.
 */
using System;
using aries.net;

namespace aries.lang
{
	public class NULL:TYPE
	{
		public NULL ()
		{
		}

        public override ProtocolTYPE Type
        {
            get { return ProtocolTYPE.NULL; }
        }
        protected override void writeStream(System.IO.MemoryStream outStream)
        {
        }
        public override float NumberValue
        {
            get { return 0; }
        }
        public override string ToString()
        {
            return "null";
        }
        /// <summary>
        /// Returns a null string, while ToString returns the text "null".
        /// </summary>
        public override string StringValue
        {
            get { return null; }
        }
        public override int GetHashCode()
        {
            return 0;
        }
        public override bool Equals(Object obj)
        {
            if (obj is NULL)
            {
                return true;
            }
            return false;
        }

        
        public static TYPE toObject()
        {
            return new NULL();
        }
	}
}
