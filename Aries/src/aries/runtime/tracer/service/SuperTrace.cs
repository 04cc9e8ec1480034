/*
 * Shared base for service tracers. It keeps a count of active services, releases PLC groups when a
 * service ends, classifies service exceptions into error events, and closes the thread-level
 * profile item. The static constructor starts NetManager once and ignores any failure.
 */
using System;
using System.Threading;
using System.Collections.Concurrent;

using aries.core;
using aries.net;
using aries.util;
using aries.lang;
using aries.control;
using aries.Base;
using aries.lang.profile;
using aries.runtime.tracer.adapter;
using aries.@extension;

namespace aries.runtime.tracer.service
{
	public class SuperTrace
	{
		static SuperTrace()
		{
			try
			{
				NetManager.Initialize();
			}
			catch (Exception) { }
		}

		protected ActiveObjectMeter _activeMeter = ActiveObjectMeter.Instance;
		protected int _num_of_active = 0;
		public int NumberOfActiveService
		{
			get { return _num_of_active; }
		}

		protected SuperTrace()
		{
		}

		protected int increaseTotalActive()
		{
			return Interlocked.Increment(ref _num_of_active);
		}

		protected void releasePlc(ActiveObject o)
		{
			// Clamps the count at 0 when releases outnumber increments, then frees the service's
			// PLC groups.
			if (Interlocked.Decrement(ref _num_of_active) < 0)
			{
				_num_of_active = 0;
			}

			// release plc 
			PlcUtil.ReleasePlc(o);
		}

		 
		public static void AddServiceErrorProfile(ActiveObject o, System.Exception tw)
		{
			// With no exception, only an HTTP 404 status is reported.
			if (tw == null)
			{
				if (o.http_status_code == 404)
				{
					ActiveObjectErrorRaiser.profileExceptionEvent(o, ErrorTypeDef.HTTP_404_ERROR, "NOT FOUND", true);
				}
				return;
			}

			short exceptionEventCaseId = 0;

			// if timeout or aborted, it occurs because of unusual situation - ignorable(?)
			
			if (tw is System.Threading.ThreadAbortException)
			{
				// Aborts are ignored entirely when the configuration says so.
				if (ConfValue.s_ignore_abort_exception) { return; }

				// An abort whose state is HttpApplication's CancelModuleException returns without
				// an event. Other aborts fall through with case id 0.
				try
				{
					if (((System.Threading.ThreadAbortException)tw).ExceptionState != null && ((System.Threading.ThreadAbortException)tw).ExceptionState.GetType().FullName == "System.Web.HttpApplication+CancelModuleException")
					{
						return; // abort intentionally - not error
					}
				}
				catch {}

			}
			else if (tw is System.Net.Sockets.SocketException)
			{
				// Socket exceptions produce no event.
				return;
			}
			else if (tw is System.IO.IOException)
			{
				exceptionEventCaseId = ErrorTypeDef.HTTP_IO_EXCEPTION;
			}
			else if (tw is System.OutOfMemoryException)
			{
				exceptionEventCaseId = ErrorTypeDef.OUT_OF_MEMORY;
			}
			else
			{
				exceptionEventCaseId = ErrorTypeDef.SERVICE_EXCEPTION;
			}

			ActiveObjectErrorRaiser.profileExceptionEvent(o, exceptionEventCaseId, tw.ToString(), true);
		}


		public static PiMethod PopThreadProfile(ActiveObject o)
		{
			if (o.thread_profile_item != null)
			{
				PiMethod item = o.thread_profile_item;
				item.Cpu = o.GetEndOfCpuTime();

				item.endTime = TimeUtil.currentJavaUtcTimeMillis();
				item.Time = item.endTime - o.start_time;

				// workaround
				if (item.Time < item.Cpu)
				{
					// When wall time is below CPU time, endTime and Time are extended by the
					// difference so Time is never less than Cpu; e.g. Time 90 and Cpu 120 gives
					// delta 30 and Time 120.
					long delta = item.Cpu - item.Time;
					item.endTime += delta;
					item.Time += delta;
				}
				// Clearing the item after popping it makes a second call return null instead of
				// popping it twice.
				o.popProfile(item);
				o.thread_profile_item = null;
				return item;
			}
			
			return null;
		}
	}

}
