/*
 * Holds two debug helpers. The first is an empty method for marking parameters as used, and its
 * calls are removed outside DEBUG builds. The second writes a received packet's command name,
 * request key, encryption flag and each raw chunk to Trace as one line.
 */
using System.Diagnostics;
using System.Text;
using aries.core;
using aries.net;

namespace aries.@extension;

public class DebugHelper
{
    /// <summary>
    /// Conditional("DEBUG") removes every call site when DEBUG is not defined, so arguments are not
    /// even evaluated.
    /// </summary>
    [Conditional("DEBUG")]
    internal static void UNREFERENCEDPARAMETER<T>(T obj)
    {
    }

    internal static void DumpSocketRecv(InputPacketData p, string typeText, bool asHexBytes = false)
    {
        string cmdname = CmdDef.GetCommandName(p.Cmdkey, p.Subkey);

        var sb = new StringBuilder();
        sb.Append($"<s -> a/{typeText}(enc={p.Encrypted})> {cmdname}, reqkey={p.RequestKey}");
        foreach (var rawData in p.GetPacketContents())
        {
            // The chunks are joined with tabs on a single trace line, with no newline between
            // them.
            sb.Append("\tPacket Size: " + rawData.Length + ", Raw: " + Sender.GetRawDataAsString(rawData, asHexBytes));
        }

        Trace.WriteLine(sb.ToString());
    }

}
