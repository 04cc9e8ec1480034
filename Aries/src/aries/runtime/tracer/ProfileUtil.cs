/*
 * Adds a message entry as a leaf under the service's currently open profile node, timed from the
 * service start; addProfile also records CPU while addNullProfile leaves it unset. A null service
 * is ignored.
 */
using aries.lang.profile;
using aries.runtime.tracer.impl;

namespace aries.runtime.tracer
{
	public class ProfileUtil
	{
		public static void addProfile(ActiveObject o, string msg)
		{
		    if (o == null)
		    {
				return;
			}
            PiMessage msgp = new PiMessage(o);
            msgp.STime = o.CurrentPointTime;
		    msgp.SCpu = ProfileMethodImpl.getMethodThreadCpuTime(o.start_cpu);
            msgp.message = msg;
            o.addProfile(msgp);
		}

        public static void addNullProfile(ActiveObject o, string msg)
        {
            if (o == null) {
                return;
            }
            PiMessage msgp = new PiMessage(o);
            msgp.STime = o.CurrentPointTime;
            msgp.message = msg;
            o.addProfile(msgp);
        }
    }
}
