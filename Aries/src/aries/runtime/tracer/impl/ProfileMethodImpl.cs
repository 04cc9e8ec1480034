/*
 * Times individual methods as PiMethod profile entries. startMethod creates an entry, pushes it
 * within the profile limit and returns a Stat context. endMethod uses that context to fill in
 * elapsed time and CPU, report any exception, and pop the entry.
 */
using System;
using aries.lang.profile;
using aries.control;
using aries.lang;
using aries.core;
using aries.util;
using aries.runtime.tracer.adapter;

namespace aries.runtime.tracer.impl
{
	public class ProfileMethodImpl
	{
		public static ProfileMethodImpl Instance = new ProfileMethodImpl();

		public class Stat
		{
			public PiMethod pi;
			public int hash;
			public long stime;
			public long scpu;
			public ActiveObject activeObject;
		}

		/// <summary>
		/// Public so that message entries share it. It returns 0 when start CPU is 0 or method CPU
		/// profiling is off, and clamps negative values to 0.
		/// </summary>
		public static long getMethodThreadCpuTime(long startCpu)
		{
			long cpu = 0;
			if (startCpu != 0 && ConfValue.s_profile_method_cpu) {
				cpu = SysPerf.getCurrentThreadCPU(ConfValue.s_profile_cpu) - startCpu;
				if (cpu < 0) {
					cpu = 0;
				}
			}
			return cpu;
		}

		long getMethodThreadCpuTime(long startCpu, long scpu)
		{
			long cpu = 0;
			if (startCpu != 0 && ConfValue.s_profile_method_cpu) {
				cpu = SysPerf.getCurrentThreadCPU(ConfValue.s_profile_cpu) - startCpu - scpu;
				if (cpu < 0) {
					cpu = 0;
				}
			}
			return cpu;
		}

		public virtual object startMethod(ActiveObject o, int hash)
		{
			Stat stat = new Stat();

			if (o == null) {
				return null;
			}

			stat.hash = hash;
			stat.pi = new PiMethod(o);
			stat.pi.key = hash;
			stat.pi.SCpu = getMethodThreadCpuTime(o.start_cpu);
			stat.activeObject = o;

			// If the limited push refuses the entry, null is returned and endMethod ignores it, so
			// nothing is popped that was never pushed.
			if (!o.pushLimitedProfile(stat.pi)) {
				return null;
			}

			return stat;
		}

		public virtual void endMethod(object stat, Exception thr)
		{
			var s = stat as Stat;
			if (s == null) {
				return;
			}

			ActiveObject o = s.activeObject;
			if (o == null) {
				return;
			}

			PiMethod p = s.pi;
			p.Time = o.CurrentPointTime - p.STime;
			// Subtracts the CPU offset taken at start, giving the method's own CPU time.
			p.Cpu = getMethodThreadCpuTime(o.start_cpu, p.SCpu);

			if (thr != null) {
				string excText = null;
				try {
					// extension point
					excText = ProfileAdapter.Method.catchError(thr);
				}
				catch {
				}
				if (excText == null) {
					excText = thr.ToString();
				}
				// Exception text comes from the adapter, falling back to `thr.ToString()`; event
				// raising depends on the method exception flag.
				ActiveObjectErrorRaiser.profileExceptionEvent(o, ErrorTypeDef.METHOD_EXCEPTION, excText, ConfValue.s_enable_method_exception_event);
			}

			o.popProfile(p);
		}
	}
}
