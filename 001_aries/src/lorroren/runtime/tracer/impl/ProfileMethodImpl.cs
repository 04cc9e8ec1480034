/*
 * Measures single method calls for an ActiveObject's profile. startMethod creates a PiMethod keyed
 * by the method hash, records its starting CPU offset and pushes it onto the object's limited
 * profile stack. The Stat token it returns must be passed to endMethod, which computes elapsed
 * time and CPU, raises an exception event when an exception is given, and pops the same PiMethod.
 * CPU figures are 0 unless the object has a nonzero start_cpu and method CPU profiling is
 * configured.
 */
using System;
using lorroren.control;
using lorroren.runtime.tracer;
using lorroren.runtime.tracer.adapter;
using lorroren.lang.profile;

namespace lorroren.runtime.tracer.impl
{
	public class ProfileMethodImpl
	{
        public static ProfileMethodImpl Instance = new ProfileMethodImpl();
	    public class Stat {
	        public PiMethod pi;
	        public int hash;
	        public long stime;
	        public long scpu;
	        public ActiveObject activeObject;
	    }
	    /// <summary>
	    /// Returns the thread CPU used since startCpu, clamped at 0 so a negative difference never
	    /// appears.
	    /// </summary>
	    public static long getMethodThreadCpuTime(long startCpu) {
	        long res = 0;
	        if((startCpu != 0) && ConfValue.s_profile_method_cpu){
	                res = SysPerf.getCurrentThreadCPU(ConfValue.s_profile_cpu) - startCpu;
	                if(res < 0) res = 0;
	        }
	        return res;
	    }
        /// <summary>
        /// Also subtracts scpu, so the result is the CPU spent inside the method: current 500,
        /// startCpu 100 and scpu 150 give 250.
        /// </summary>
        private long getMethodThreadCpuTime(long startCpu, long scpu) {
            long res = 0;
            if((startCpu != 0) && ConfValue.s_profile_method_cpu){
                    res = SysPerf.getCurrentThreadCPU(ConfValue.s_profile_cpu) - startCpu - scpu;
                    if(res < 0) res = 0;
            }
            return res;
        }  
        public virtual object startMethod(ActiveObject o, int hash) {
            Stat stat = new Stat();
            if (o == null) return null;
            stat.hash = hash;
            stat.pi = new PiMethod(o);
            stat.pi.key = hash;
            stat.pi.SCpu = getMethodThreadCpuTime(o.start_cpu);
            stat.activeObject = o;
            // If the push is refused, null is returned, and endMethod then does nothing because
            // the token is not a Stat.
            if (!o.pushLimitedProfile(stat.pi)) return null;
            return stat;
        }     
        public virtual void endMethod(object stat, System.Exception thr) {
            Stat s = stat as Stat;
            if(s == null) return;
            ActiveObject o = s.activeObject;
            if (o == null) return;
            PiMethod pi = s.pi;
            pi.Time = o.CurrentPointTime - pi.STime; 
            pi.Cpu = getMethodThreadCpuTime(o.start_cpu, pi.SCpu);                   
            if (thr != null) {
                string str = null;
                try { str = ProfileAdapter.Method.catchError(thr); } catch {}
                // A failing or null adapter formatting falls back to the exception's own ToString.
                if (str == null) str = thr.ToString();
                ActiveObjectErrorRaiser.profileExceptionEvent(o, ProfileEventCode.ExceptionThrowOutByMethod,str, ConfValue.s_enable_method_exception_event);
            }            
            o.popProfile(pi);
        }                   
	}
}
