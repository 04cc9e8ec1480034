/*
 * Immutable record stored with each blocked-address entry: the client IP, the creation time in
 * milliseconds, whether the entry came from configuration rather than detection, and the blocked
 * service name, which config entries leave empty.
 */
namespace aries.tracer
{
    public class RepetitiveCallMetadata
    {
        public readonly string ipAddress;
        public readonly long createdTimeMillis;
        public readonly bool createdByConfig;
        public readonly string blockingUrl;

        public RepetitiveCallMetadata(string ipAddress, long createdTimeMillis, bool createdByConfig, string blockingUrl)
        {
            this.ipAddress = ipAddress;
            this.createdTimeMillis = createdTimeMillis;
            this.createdByConfig = createdByConfig;
            this.blockingUrl = blockingUrl;
        }
    }
}
