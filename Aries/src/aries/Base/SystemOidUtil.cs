/*
 * Splits an OID's 32-bit value into a host id in the upper 16 bits and an instance id in the lower
 * 16, and formats them as "host:instance", showing -1 as "*".
 */
using System.Text;

namespace aries.Base
{
    public class SystemOidUtil
    {
        public const int ALL_OBJECT = -1;
        public const short ALL_OBJECT_PART = -1;

        /// <summary>
        /// The arithmetic shift keeps the sign: 0x00010005 gives host 1 and instance 5, and -1
        /// gives host -1.
        /// </summary>
        public static short getHostId(OID oid)
        {
            return (short)(oid.Oid >> 16);
        }

        public static short getInstanceId(OID oid)
        {
            return (short)(oid.Oid);
        }

        /// <summary>
        /// Example: -1 formats as "*:*", and 65541 formats as "1:5".
        /// </summary>
        public static string toString(OID oid)
        {
            StringBuilder s = new StringBuilder();
            short hostId = getHostId(oid);
            if (hostId == ALL_OBJECT_PART)
            {
                s.Append("*");
            }
            else
            {
                s.Append(hostId);
            }
            s.Append(":");
            short instanceId = getInstanceId(oid);
            if (instanceId == ALL_OBJECT_PART)
            {
                s.Append("*");
            }
            else
            {
                s.Append(instanceId);
            }
            return s.ToString();
        }
    }

}
