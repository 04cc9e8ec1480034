/*
 * Debug aids: an empty generic parameter sink, compiled away outside DEBUG builds, and a dump that
 * writes a received packet's command name, encryption flag, request key and each content chunk's
 * size and raw text to Trace.
 */
using System.Text;
using System.Diagnostics;

using aries.core;
using aries.runtime.tracer.impl;
using aries.runtime.tracer;
using aries.net;
using aries.control;

namespace aries.extension
{
	public class DebugHelper
	{
		[Conditional("DEBUG")]
		internal static void UNREFERENCEDPARAMETER<T>(T obj)
		{
		}

		internal static void DumpSocketRecv(InputPacketData p, string typeText, bool asHexBytes = false)
		{
			string a = CmdDef.GetCommandName(p.Cmdkey, p.Subkey);
			var b = new StringBuilder();
			b.Append("<s -> a/" + typeText + string.Format("(enc={0})> {1}, reqkey={2}", p.Encrypted, a, p.RequestKey));

            var packets = p.GetPacketContents();
            foreach (var packet in packets)
            {
			    b.Append("\tPacket Size: " + packet.Length + ", Raw: " + Sender.GetRawDataAsString(packet, asHexBytes));
            }

			Trace.WriteLine(b.ToString());
		}
	}
}
