/*
 * Claims a named event per instance id, so that only one holder of an id succeeds while its handle
 * stays open. GlobalAddAtom returns true only when this call created the event and keeps it in
 * _ewh. GlobalDeleteAtom closes that handle to release the name.
 */
using System.Data.OleDb;
using System.Security;
using System.Threading;

namespace aries.@extension
{
	[SecuritySafeCritical]
	public class AtomAsHandle
	{
		[SecuritySafeCritical]
		public bool GlobalAddAtom(int instanceId)
		{
			string name = string.Format(this._formatText, instanceId);
			bool flag = false;
			EventWaitHandle eventWaitHandle = null;
			try
			{
				eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, name, out flag);
				if (flag)
				{
					this.GlobalDeleteAtom();
					this._ewh = eventWaitHandle;
					return true;
				}
				if (eventWaitHandle != null)
				{
					eventWaitHandle.Close();
				}
			}
			catch
			{
			}
			return false;
		}

		public void GlobalDeleteAtom()
		{
			if (this._ewh != null)
			{
				try
				{
					this._ewh.Close();
				}
				catch
				{
				}
			}
			this._ewh = null;
		}

		private EventWaitHandle _ewh;

		private readonly string _formatText = "aries_atom_{0}.lock";
	}
}
