/*
 * Resolves module ids to loaded assemblies through two static tables shared by all instances.
 * RehashAssemblyList rebuilds an exact table from the AppDomain's assemblies, and Get checks that
 * table first. On a miss, Get counts it and falls back to a table built from AddMatch votes. It
 * returns an assembly from that table only after its vote exceeds the threshold.
 */
using aries.Base;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Linq;

namespace aries.extension
{
    public class TypeToAssemblyCache
    {
        /// <summary>
        /// A candidate's vote must exceed this before Get returns it and before its name is
        /// recorded in _cached.
        /// </summary>
        private static int _minVote = 30;
        private class AssemblyInfo
        {
            public int Vote;
            public Assembly Assembly;
            public override string ToString()
            {
                return String.Format("({0}).{1}", Vote, Assembly.FullName);
            }
        }
        
        private static Dictionary<long, AssemblyInfo> _dict = new Dictionary<long, AssemblyInfo>();

        
        private static Dictionary<long, Assembly> _moduleIdToAssembly = new Dictionary<long, Assembly>();
       
        private static object _syncLock = new object();
        /// <summary>
        /// Holds the full names whose votes passed the threshold; AddMatch never lets these names
        /// start a new candidate or replace an existing one.
        /// </summary>
        private static HashSet<string> _cached = new HashSet<string>();
        
        public static int MissedCached { get { return _missedCache; } }
        private static int _missedCache = 0;

        public Assembly Get(long assemblyId)
        {
            lock (_moduleIdToAssembly)
            {
                if (_moduleIdToAssembly.ContainsKey(assemblyId))
                    return _moduleIdToAssembly[assemblyId];
            }

            // Counted with Interlocked outside both locks because callers may run concurrently;
            // RehashAssemblyList only reads this count for logging and never resets it.
            Interlocked.Increment(ref _missedCache);

            lock (_syncLock)
            {
                if (_dict.ContainsKey(assemblyId))
                {
                    AssemblyInfo aInfo = _dict[assemblyId];
                    // With a threshold of 30, a candidate needs 31 matching AddMatch calls (the
                    // first sets 1, then 30 increments) before it is returned.
                    if (aInfo.Vote <= _minVote) return null;
                    return aInfo.Assembly;
                }
                else return null;                
            }
        }

        internal void RehashAssemblyList()
        {
            if (_missedCache != 0)
            {
                Logger.info(string.Format("LoadedClass.AssemblyCacheMiss: {0}", _missedCache));
            }
            lock (_moduleIdToAssembly)
            {
            try
            {
                _moduleIdToAssembly.Clear();
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    long mId = LoadedClass.GetModuleID(asm.ManifestModule.ModuleHandle);
                    // Modules whose id comes back as zero are skipped; an exception ends the
                    // rebuild silently and keeps only the entries added so far.
                    if (mId != 0)
                        _moduleIdToAssembly[mId] = asm;
                }
            }
            catch { }
            }

        }
        public void AddMatch(long manifestModuleId, Assembly asm)
        {
            lock (_syncLock)
            {
                if (!_dict.ContainsKey(manifestModuleId))
                {
                    if (!_cached.Contains(asm.FullName))
                        _dict[manifestModuleId] = new AssemblyInfo { Vote = 1, Assembly = asm };

                    return;
                }

                AssemblyInfo aInfo = _dict[manifestModuleId];
                if (aInfo.Assembly.FullName == asm.FullName)
                {
                    aInfo.Vote += 1;
                    if (aInfo.Vote > _minVote) 
                    {
                        _cached.Add(aInfo.Assembly.FullName);
                    }
                }
                else if (!_cached.Contains(asm.FullName))
                {
                    // A different assembly reported for the same id resets the count to 1, unless
                    // that assembly's name has already passed the threshold.
                    aInfo.Vote = 1;
                    aInfo.Assembly = asm;
                }
            }
        }
    }
}
