/*
 * Maps a module id to the Assembly it belongs to, using static tables that every instance shares.
 * RehashAssemblyList rebuilds an exact table from the manifest modules of the assemblies loaded in
 * the current AppDomain, and Get consults that table first. On a miss, Get counts the miss and
 * falls back to a voted table that AddMatch builds from repeated observations. An entry in the
 * voted table is returned only once it has gathered more than _minVote consistent votes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace aries.@extension
{
    public class TypeToAssemblyCache
    {
        class AssemblyInfo
        {
            public int Vote;
            public Assembly Assembly;

            public override string ToString()
            {
                return string.Format("({0}).{1}", Vote, Assembly.FullName);
            }
        }


        /// <summary>
        /// Threshold a vote count must exceed: an entry needs 31 matching AddMatch calls before Get
        /// returns it.
        /// </summary>
        static int _minVote = 30;
        static Dictionary<long, AssemblyInfo> _dict = new Dictionary<long, AssemblyInfo> { };
        static Dictionary<long, Assembly> _moduleIdToAssembly = new Dictionary<long, Assembly>();
        static object _syncLock = new object();
        /// <summary>
        /// Full names of assemblies whose vote passed the threshold. Such names never start a new
        /// voted entry or take over an existing one in AddMatch.
        /// </summary>
        static HashSet<String> _cached = new HashSet<String>();
        static int _missedCache = 0;
        public static int MissedCached { get { return _missedCache; } }

        public Assembly Get(long assemblyId)
        {
            // The exact table is locked on itself and the voted table on _syncLock, so rehashing
            // and voting do not block each other.
            lock (_moduleIdToAssembly)
            {
                if (_moduleIdToAssembly.ContainsKey(assemblyId))
                {
                    return _moduleIdToAssembly[assemblyId];
                }
            }

            System.Threading.Interlocked.Increment(ref _missedCache);
            lock (_syncLock)
            {
                if (_dict.ContainsKey(assemblyId))
                {
                    var ai = _dict[assemblyId];
                    if (ai.Vote <= _minVote)
                    {
                        return null;
                    }

                    return ai.Assembly;
                }
                else
                {
                    return null;
                }
            }

        }

        internal void RehashAssemblyList()
        {
            if (MissedCached != 0)
            {
                Base.Logger.info(string.Format("LoadedClass.AssemblyCacheMiss: {0}", MissedCached));
            }

            lock (_moduleIdToAssembly)
            {
                try
                {
                    // The table is cleared before rebuilding, and modules whose id comes back as 0
                    // are skipped. If enumeration throws, the empty catch leaves the table partly
                    // filled until the next rehash.
                    _moduleIdToAssembly.Clear();

                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        long moduleId = LoadedClass.GetModuleID(asm.ManifestModule.ModuleHandle);
                        if (moduleId == 0)
                            continue;
                        _moduleIdToAssembly[moduleId] = asm;
                    }

                }
                catch
                {

                }
            }
        }

        public void AddMatch(long manifestModuleId, Assembly asm)
        {
            lock (_syncLock)
            {
                // Example: the first call for id 5 with assembly A creates vote 1, and thirty more
                // calls with A raise it to 31. That exceeds 30, so A's name is added to _cached. A
                // call with a different assembly B resets the entry to B with vote 1, unless B's
                // name is already cached.
                if (!_dict.ContainsKey(manifestModuleId))
                {
                    if (!_cached.Contains(asm.FullName))
                    {
                        _dict[manifestModuleId] = new AssemblyInfo
                        {
                            Vote = 1,
                            Assembly = asm,
                        };
                    }
                }
                else
                {
                    var ai = _dict[manifestModuleId];
                    if (ai.Assembly.FullName == asm.FullName)
                    {
                        ai.Vote++;
                        if (ai.Vote > _minVote)
                        {
                            _cached.Add(ai.Assembly.FullName);
                        }
                    }
                    else if (!_cached.Contains(asm.FullName))
                    {
                        ai.Vote = 1;
                        ai.Assembly = asm;
                    }
                }
            }
        }
    }
}
