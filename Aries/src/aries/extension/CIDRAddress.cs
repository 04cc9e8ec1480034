/*
 * IPFilter splits a list of strings into exact-text entries and CIDR entries and reports whether
 * an address matches either kind. Text entries are compared in upper case, and the incoming
 * address loses any part from '%' onward first. CIDR entries are tested against a four-byte IPv4
 * buffer. CIDRAddress stores its network address already ANDed with the mask, so each test is one
 * mask and one compare.
 */
using System;
using System.Collections.Generic;
using System.Text;



namespace aries.extension 
{
	using System.Text;

	public class IPFilter
	{
		private readonly int _count;

		public int ConditionCount
		{
			get { return _count; }
		}

		private readonly List<string> _ipTexts = new List<string>();
		private readonly List<CIDRAddress> _cidr = new List<CIDRAddress>();

		public IPFilter()
		{
		}

		public IPFilter(string[] texts)
		{
			if (texts == null)
				return;

			foreach (string item in texts)
			{
				if (string.IsNullOrEmpty(item))
					continue;

				int pos = item.IndexOf('/');
				if (pos == -1)
				{
					// Entries without '/' are kept as text; upper-casing makes hex letters compare
					// without regard to case.
					_ipTexts.Add(item.ToUpper());
				}
				else if (pos == 0)
				{
					// error
				}
				else
				{
					AddCidr(item, pos);
				}
			}

			// Counts only accepted entries; items starting with '/' and CIDR text that fails to
			// parse are left out.
			_count = _ipTexts.Count + _cidr.Count;
		}

		private void AddCidr(string item, int pos)
		{
			string networkPart = item.Substring(0, pos);
			string networkSize = item.Substring(pos + 1);

			CIDRAddress r = CIDRAddress.Parse(networkPart, networkSize);
			if (r != null)
			    _cidr.Add(r);
		}

		public bool Filter(string ipText, byte[] ipBuf)
		{
			if (_ipTexts.Count != 0 && !string.IsNullOrEmpty(ipText) && Filter(ipText))
				return true;

			// CIDR entries are tried only for a four-byte buffer, so longer address buffers never
			// match them.
			if (_cidr.Count != 0 && ipBuf != null && ipBuf.Length == 4 && Filter(ipBuf))
				return true;

			return false;
		}

		private bool Filter(string ipAddress)
		{
			return TextMatcher(ipAddress);
		}

		private bool Filter(byte[] ipAddress)
		{
			return CidrMatcher(ipAddress);
		}

		private bool CidrMatcher(byte[] ipAddress)
		{
			List<CIDRAddress> filters = _cidr;
			for (int i = 0; i < filters.Count; i++)
			{
				if (filters[i].IsMatch(ipAddress))
					return true;
			}
			return false;
		}

		private bool TextMatcher(string ipAddress)
		{
			List<string> filters = _ipTexts;

			int pos = ipAddress.IndexOf('%');
			if (pos != -1)
				ipAddress = ipAddress.Substring(0, pos);

			ipAddress = ipAddress.ToUpper();

			for (int i = 0; i < filters.Count; i++)
			{
				if (filters[i] == ipAddress)
					return true;
			}
			return false;
		}

		public override string ToString()
		{
			var sb = new StringBuilder();

			if (_ipTexts.Count != 0)
			{
				foreach (var text in _ipTexts)
				{
					sb.Append(text + ",");
				}
			}

			if (_cidr.Count != 0)
			{
				foreach (var cidr in _cidr)
				{
					sb.Append(cidr?.ToString() + ",");
				}
			}

			return sb.ToString();
		}
	}

    /// <summary>
    /// Matches IPv4 addresses against a CIDR network.
    /// </summary>
	public class CIDRAddress
	{
		private readonly int _networkAddress;
		private readonly int _postfixMask;

		private CIDRAddress(int networkAddress, int postfixMask)
		{
			_networkAddress = networkAddress & postfixMask;
			_postfixMask = postfixMask;
		}

		public bool IsMatch(byte[] address)
		{
			int host = ToAddress(address);
			return _networkAddress == (host & _postfixMask);
		}

        public static CIDRAddress Parse(string networkPart, string networkSize)
		{
			try
			{
				string[] list = networkPart.Split('.');
				if (list.Length != 4)
					return null;

				int address = ToAddress(list);
				// ToAddress returns 0 for a bad octet, so unparsable text is rejected here
				// together with 0.0.0.0.
				if (address == 0)
					return null;

				int size;
				if (!int.TryParse(networkSize, out size))
					return null;

				// Size is not range-checked; 0 gives an empty mask, which matches every address.
				int mask = ToMask(size);

				return new CIDRAddress(address, mask);
			}
			catch
			{
				// invalid value
			}
			return null;
		}

		private static int ToMask(int size)
		{
			int mask = 0;
			for (int i = 1; i <= size; i++)
			{
				// Sets the top size bits: size 24 gives 0xFFFFFF00.
				mask |= 1 << (32 - i);
			}
			return mask;
		}

		private static int ToAddress(string[] text)
		{
			int value = 0;
			for (int i = 0; i < text.Length; i++)
			{
				byte octet;
				if (!byte.TryParse(text[i], out octet))
					return 0;

				value |= octet << (3 - i) * 8;
			}
			return value;
		}

		private static int ToAddress(byte[] buf)
		{
			if (buf.Length != 4)
				return 0;

			int value = 0;
			for (int i = 0; i < buf.Length; i++)
			{
				value |= buf[i] << (3 - i) * 8;
			}
			return value;
		}

		public override string ToString()
		{
			// Shows the network and the mask in hex, e.g. c0a80100/ffffff00.
			return string.Format("{0:x}/{1:x}", _networkAddress, _postfixMask);
		}
	}
}
