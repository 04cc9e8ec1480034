/*
 * Reports whether a configuration key is skipped; exactly one literal key returns true.
 */
using System.Windows.Forms;
using aries.Agent.Util;


namespace aries.control
{
    class AgentConfigSaveFile
    {
        public static bool Ignore(string key)
        {
            if (key == "jennifer_front_js")
                return true;
            return false;
        }

    }
}
