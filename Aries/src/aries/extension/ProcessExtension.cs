/*
 * Reports the version of a loaded assembly, chosen by simple name, combining its assembly version
 * with its file version attribute when the two differ.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace aries.extension
{
    class ProcessExtension
    {
        /// <summary>
        /// Takes the first assembly in the current domain whose simple name matches exactly. It
        /// returns empty when none is loaded, the assembly version alone when the file version is
        /// missing or equal, and "A (F)" when assembly version A differs from file version F. After
        /// an exception it returns whatever rt holds, possibly null.
        /// </summary>
        public static string GetModuleVersion(string name)
        {
            Assembly asm = null;
            string version = null;
            string rt = null;
            try
            {
                foreach (Assembly asm2 in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (asm2.GetName().Name == name)
                    {
                        asm = asm2;
                        version = GetFileVersion(asm2);
                        break;
                    }
                }

                if (asm == null)
                {
                    return string.Empty;
                }

                rt = asm.GetName().Version.ToString();
                if (!string.IsNullOrEmpty(version) && version != rt)
                {
                    return rt + " (" + version + ")";
                }
            }
            catch
            {
            }

            return rt;
        }

        /// <summary>
        /// AssemblyファイルバージョンAttributeからバージョン情報を取得する
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        private static string GetFileVersion(Assembly assembly)
        {
            // Only attributes declared on the assembly itself are checked; the first file-version
            // attribute found is returned, or null if there is none.
            foreach (Object attr in assembly.GetCustomAttributes(false))
            {
                if (attr is AssemblyFileVersionAttribute versionAttribute)
                {
                    return versionAttribute.Version;
                }
            }
            return null;
        }
    }
}
