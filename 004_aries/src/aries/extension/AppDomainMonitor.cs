/*
 * Lets background loops sleep in a way that ends early when the application domain unloads. The
 * static constructor hooks DomainUnload and creates a manual-reset handle. On unload the handler
 * bumps the ARIES_RECYCLED environment counter, then sets the handle. The handle stays set, so
 * every current and later ExitOrSleep call returns true at once.
 */
namespace aries.@extension
{
	using System;
	using System.Threading;
	using aries.@extension;

	public class AppDomainMonitor
	{
		private static readonly EventWaitHandle _ewh;
		
		public static EventWaitHandle ExitEvent { get { return _ewh; } }
		
		static AppDomainMonitor()
		{
			try {
				AppDomain.CurrentDomain.DomainUnload += new EventHandler(CurrentDomain_DomainUnload);
				_ewh = new EventWaitHandle(false, EventResetMode.ManualReset);
			}
			catch { }
		}

		private static void CurrentDomain_DomainUnload(object sender, EventArgs e)
		{
			IncrementAppRecycleCount();

			if( _ewh == null )
				return;

			_ewh.Set();
		}

		public static bool ExitOrSleep(int milliseconds)
		{
			// A negative wait returns false at once and does not sleep.
			if( milliseconds<0 )
				return false;
			
			// If the static constructor threw, the handle is null and this falls back to a plain
			// sleep that always reports false.
			if( _ewh == null )
			{
				Thread.Sleep(milliseconds);
				return false;
			}

			return _ewh.WaitOne(milliseconds, false);
		}

		private static void IncrementAppRecycleCount()
		{
			string name = "ARIES_RECYCLED";
			string value = EnvironmentIndirect.GetEnvironmentVariable(name);
			if( string.IsNullOrEmpty(value) )
			{
				EnvironmentIndirect.SetEnvironmentVariable(name, "1");
			}
			else
			{
				int count;
				// A value that does not parse as an int is left unchanged.
				if( int.TryParse(value, out count) )
				{
					EnvironmentIndirect.SetEnvironmentVariable(name, (count + 1).ToString());
				}
			}
		}
	}
}
