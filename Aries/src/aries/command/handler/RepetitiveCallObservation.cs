/*
 * Collects each blocked call that the RepetitiveCallObserver singleton enumerates into a TLIST of
 * maps, one per entry, and writes that list to the result stream.
 */
using System.IO;

using aries.lang;
using aries.net;
using aries.runtime;
using aries.runtime.tracer;
using aries.tracer;

namespace aries.command.handler
{
    public class RepetitiveCallObservation
    {

        public RepetitiveCallObservation()
        {
        }

        public void getSummary(MemoryStream resultStream, InputPacketData request)
        {
            var list = new TLIST();

            RepetitiveCallObserver.Instance.enumerateBlockedCall((entry) => {
                list.add(summaryToTMAP(entry));
            });

            list.writeBytesToStream(resultStream);
        }

        /// <summary>
        /// Stores ipAddress and blockingUrl as LONG_STRING, the creation time in milliseconds as
        /// LONG, and createdByConfig as BOOL.
        /// </summary>
        private TMAP summaryToTMAP(RepetitiveCallMetadata entry)
        {
            var tmap = new TMAP();
            tmap.put("ipAddress", new LONG_STRING(entry.ipAddress));
            tmap.put("createdTimeMillis", new LONG(entry.createdTimeMillis));
            tmap.put("createdByConfig", new BOOL(entry.createdByConfig));
            tmap.put("blockingUrl", new LONG_STRING(entry.blockingUrl));
            return tmap;
        }
    }
}
