/*
 * Holds a node type byte, a name, a super class name and a lazily created interface list; ToString
 * shows the type and the name.
 */
using System.Collections.Generic;
using System.Net.Sockets;

namespace aries.extension
{
	public class ClassInfo
	{
		public byte NodeType;
		public string Name;
		List<string> _interfaces;

		public List<string> Interfaces
		{
			get
			{
				if (_interfaces == null)
				{
					_interfaces = new List<string>();
				}
				return _interfaces;
			}
		}

		public string SuperClassName;

		public override string ToString()
		{
			return string.Format("{0}: {1}", NodeType, Name);
		}
	}
}
