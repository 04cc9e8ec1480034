namespace aries.control;


/// <summary>
/// Decides which keys are left out when the agent configuration is saved to a file.
/// </summary>
internal class AgentConfigSaveFile
{
    public static bool Ignore(string key)
    {
        // Only valrebex_front_js is skipped right now. Any other key, including null, is saved.
        switch (key)
        {
            case AgentConfigDef.valrebex_front_js:
                return true;
        }
        return false;
    }
}
