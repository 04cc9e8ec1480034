/*
 * Builds OIDs by packing a host id into the upper 16 bits and an instance id into the lower 16.
 */
using aries.control;
using conf = aries.control.AppConfig;

namespace aries.Base
{
    public class SystemOidFactory
    {
        /// <summary>
        /// Instance OIDs always use host 1; for example instance 5 gives 0x00010005, which is
        /// 65541. Ids 0 and -1 throw.
        /// </summary>
        public static OID createInstanceOid(short instanceId)
        {
            if (instanceId == 0 || instanceId == -1)
            {
                throw new System.ArgumentException();
            }
            return new OID(compose((short)1 /* host oid : 1 */, instanceId));
        }

        /// <summary>
        /// Host ids 0 and -1 are logged and return null instead of throwing.
        /// </summary>
        public static OID? createHostOid(short hostId)
        {
            if (hostId == 0 || hostId == -1)
            {
                Logger.error("AN003", "HostID: " + hostId, true);
                return null;
            }
            return new OID(compose(hostId, (short)0 ));
        }

        private static int compose(short hostId, short instanceId)
        {
            // Masking with 0xffff stops a negative instance id from filling the host bits with
            // ones.
            return (int)(hostId) << 16 /* OID = 4byte, so first 2byte is hostID.*/ | instanceId & 0xffff;
        }
    }
}
