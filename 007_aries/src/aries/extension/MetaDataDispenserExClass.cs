/*
 * Wraps the unmanaged metadata dispenser COM object so callers can open a module's metadata scope
 * on Windows. The constructor creates the object from its class ID and queries it for
 * IMetaDataDispenserEx. IsInitialized reports whether that query succeeded. OpenScope returns
 * false instead of throwing whenever the platform, the path or the object is unusable, and Dispose
 * releases the COM reference.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32;

namespace aries.extension
{
    public class MetaDataDispenserExClass : IDisposable
    {
        /// <summary>
        /// The raw activated COM object, kept so that Dispose can release its runtime-callable
        /// wrapper.
        /// </summary>
        object? _dispenser = null;
        /// <summary>
        /// The same object viewed through the extended dispenser interface; it stays null when
        /// activation or the interface query fails.
        /// </summary>
        IMetaDataDispenserEx? _dispenserEx = null;

        public bool IsInitialized
        {
            get
            {
                return _dispenserEx != null;
            }
        }

        public void Dispose()
        {
            try
            {
                // Only genuine COM wrappers are released, and the surrounding catch swallows any
                // release failure, so Dispose never throws.
                if (_dispenser != null && Marshal.IsComObject(_dispenser))
                {
                    // ReleaseComObjectはWindowsでのみ呼び出す
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        Marshal.ReleaseComObject(_dispenser);
                    }

                    _dispenser = null;
                }
            }
            catch { }
        }

        [System.Runtime.Versioning.SupportedOSPlatform("windows")]
        public MetaDataDispenserExClass()
        {
            Initialize();
        }

        [System.Runtime.Versioning.SupportedOSPlatform("windows")]
        void Initialize()
        {
            // Windows以外の読込みはスキップ
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return;

            // CLSID_CorMetaDataDispenser
            Guid rclsid = new Guid("E5CB7A31-7512-11D2-89CE-0080C792E5D8");

            try
            {
                // A class ID that cannot be resolved gives null, which leaves the instance
                // uninitialized without logging.
                Type? type = Type.GetTypeFromCLSID(rclsid);
                if (type == null)
                {
                    return;
                }

                _dispenser = Activator.CreateInstance(type);

                if (_dispenser == null)
                {
                    return;
                }

                // The as-cast performs a COM interface query; if the query fails, _dispenserEx is
                // null and IsInitialized is false, with no exception.
                _dispenserEx = _dispenser as IMetaDataDispenserEx;
            }
            catch (Exception ex)
            {
                Base.LogImpl.TraceOutput(ex.ToString());
            }
        }

        /// <summary>
        /// Get MetaDataEx Interface pointer to opened scope
        /// </summary>
        /// <param name="szScope">[IN] Pathname to scope to open</param>
        /// <param name="dwOpenFlags">[IN] Flags to open scope with</param>
        /// <param name="riid">[IN] The interface to obtain for scope</param>
        /// <param name="ppIUnk">[OUT] Pointer to set to newly opened interface</param>
        /// <returns>true if OpenScope on IMetaDataDispenserEx succeeded</returns>
        public bool OpenScope(string szScope, uint dwOpenFlags, ref Guid riid,
            [MarshalAs(UnmanagedType.Interface)]out object? ppIUnk)
        {
            // This is assigned first so the out parameter is null on every early false return.
            ppIUnk = null;

            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return false;
            }

            if (string.IsNullOrEmpty(szScope))
            {
                return false;
            }

            if (_dispenserEx == null || !this.IsInitialized)
            {
                return false;
            }

            bool ret = false;
            try
            {
                uint hr = _dispenserEx.OpenScope(szScope, dwOpenFlags, ref riid, out ppIUnk);
                // Only an HRESULT of exactly 0 counts as success; any other value, or an exception
                // from the call, gives false.
                ret = hr == 0;
            }
            catch { }

            return ret;
        }
    }
}
