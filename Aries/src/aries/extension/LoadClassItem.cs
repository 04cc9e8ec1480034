/*
 * Holds one loaded type reported by the native profiler, with its module id parsed from hex, and
 * prints as "name in id".
 */
using System.Data.OleDb;
using System.Net.Sockets;

namespace aries.@extension
{
	public class LoadClassItem
	{
		public long ManifestModuleID
		{
			get
			{
				return _manifestModuleID;
			}
		}

		public LoadClassItem()
		{
		}

		public LoadClassItem(long id, string fullTypeName)
		{
			_manifestModuleID = id;
			FullTypeName = fullTypeName;
		}

		public override string ToString()
		{
			return string.Format("{0} in {1}", FullTypeName, ManifestModuleID);
		}

		private long _manifestModuleID;

		public string FullTypeName = "";
	}
}
