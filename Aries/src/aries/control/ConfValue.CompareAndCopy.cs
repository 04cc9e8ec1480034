/*
 * Compares and copies configuration values for ConfValue. IsSameConfigValue chooses a comparison
 * from the runtime type of source: boxed equality for primitives, ArrayEqualsInAnySequence for
 * certain arrays and for NoLockSet or List contents turned into arrays, string equality, or
 * ConfigStringDictionary's own Equals. CopyExtensionConfigs replays this instance's extension
 * options into a target through the target's OverwriteValue.
 */
using System.Collections.Generic;
using System.Linq;
using aries.util;
using aries.@extension;
using aries.config;

namespace aries.control;

public partial class ConfValue
{
    public static bool IsSameConfigValue(object source, object target)
    {
        // Checked before GetType, which would throw on null. Two nulls count as the same value.
        if (source == null) 
        {
            if (target == null) return true;
            return false;
        }

        var type = source.GetType();

        // object.Equals also compares types, so int 5 against long 5 gives false. decimal and enum
        // values are not primitive and end at the final false.
        if (type.IsPrimitive) {
            return object.Equals(source,target);
        }

        // Array types other than these three fall through to the final false.
        if (type.IsArray)
        {
            if (source is int[] intSource) 
            {
                return intSource.ArrayEqualsInAnySequence(target as int[]);
            }

            if (source is string[] stringArraySource)
            {
                return stringArraySource.ArrayEqualsInAnySequence(target as string[]);

            }

            if (source is StarPatternMatch[] patternSource)
            {
                return patternSource.ArrayEqualsInAnySequence(target as StarPatternMatch[]);

            }
        
        }
        

        // A target of any other type becomes null through the as cast, so the comparison is false.
        if (source is string stringSource) {
            return stringSource == (target as string);
        }

        if (source is NoLockSet<string>)
        {
            var arraySource = (source as NoLockSet<string>).ToArray();
            var arrayTarget = (target as NoLockSet<string>)?.ToArray();

            return arraySource.ArrayEqualsInAnySequence(arrayTarget);
        }

        if (source is ConfigStringDictionary) {
            return (source as ConfigStringDictionary).Equals(target);
        }

        if (source is List<string>)
        {
            return ((List<string>)source).ToArray().ArrayEqualsInAnySequence((target as List<string>)?.ToArray());
        }

        return false;
    }

    /// <summary>
    /// For each key this instance holds, removes target's entry for that key, then passes the
    /// values to target.OverwriteValue in list order. Keys that only target holds are left
    /// untouched.
    /// </summary>
    internal void CopyExtensionConfigs(ConfValue target)
    {
        foreach(var extension in _extensionOptions)
        {
            if(target._extensionOptions.ContainsKey(extension.Key))
            {
                target._extensionOptions.Remove(extension.Key);
            }
            foreach(var value in extension.Value)
            {
                target.OverwriteValue(extension.Key, value);
            }
        }
    }

    /// <summary>
    /// Appends to the key's list, creating it on first use. Duplicates are kept: adding 1 twice
    /// under a gives a: [1, 1].
    /// </summary>
    private void AddExtensionValue(Dictionary<string, List<string>> dict, string key, string value)
    {
        if(dict.ContainsKey(key))
        {
            var list = dict[key];
            list.Add(value);
            return;
        }

        dict[key] = new List<string> { value };
    }

    public class DEBUGFLAGS
    {
        public const string LogAll = "All";
        public const string LogFileLoaded = "LogFile.Loaded";
        public const string SessionConnected = "Session.Connected";
        public const string SessionDisconnected = "Session.Disconnected";
        public const string SessionRequest = "Session.Request";
        public const string AgentFiles = "Agent.Files";
        public const string NamedPipe = "NamedPipe.Perf";
        public const string NativeClassLoaded = "Native.ClassLoaded";
        public const string RejitModified = "Rejit.Modified";
        public const string WCFShowHandler = "WCF.showHandler";
        public const string ThreadStack = "Core.ThreadStack";
        public const string DebugDump = "DebugDump.Info";
    }


}
