/*
 * Builds OID values by packing a host id into the upper 16 bits and an instance id into the lower
 * 16. createInstanceOid fixes the host part at 1, and createHostOid fixes the instance part at 0.
 * Ids of 0 or -1 are refused: the instance version throws, and the host version logs the problem
 * and returns null.
 */
namespace aries.Base
{
    public class SystemOidFactory
    {
        // shall be unique within the single host !
        public static OID createInstanceOid(short instanceId)
        {
            // 0 and -1 mean no instance, and the method throws ArgumentException for them.
            if (instanceId == 0 || instanceId == -1)
                throw new System.ArgumentException();

            // used as a hash-key !
            return new OID(compose(1, instanceId));
        }

        // shall be unique globally !
        public static OID? createHostOid(short hostId)
        {
            if (hostId == 0 || hostId == -1)
            {
                // Logged with debug-console output on, which sends the message to syslog as well
                // as the log.
                Logger.error(AgentLogCodeDef.NoHostIDSpecified, "HostID: " + hostId, true);
                return null;
            }

            return new OID(compose(hostId, 0));
        }

        private static int compose(short hostId, short instanceId)
        {
            // Host 1 and instance 5 give 0x00010005, which is 65541. The mask turns a negative
            // instance id into its 16-bit pattern, so -2 becomes 0xFFFE. A negative host id makes
            // the whole result negative.
            return (hostId << 16 | (instanceId & 0xffff));
        }
    }
}
