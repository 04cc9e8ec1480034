/*
 * Wraps a COM metadata dispenser. The constructor creates the COM object from a fixed class ID and
 * keeps it as IMetaDataDispenserEx, and OpenScope forwards calls to that interface. Failures
 * during creation are swallowed, so callers must check IsInitialized or OpenScope's result.
 * Dispose releases the COM object.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
namespace aries.extension
{
    public class MetaDataDispenserExClass : IDisposable
    {
        /// <summary>
        /// The raw COM object that Dispose releases; _dispenserEx below refers to the same object
        /// through the interface and stays null if creation or the cast fails.
        /// </summary>
        private object _dispenser = null;
        private IMetaDataDispenserEx _dispenserEx = null;
        public bool IsInitialized
        {
            get
            {
                return (_dispenserEx != null);
            }
        }
        [SecuritySafeCritical]
        public void Dispose()
        {
            try
            {
                // ReleaseComObject is only valid on a COM wrapper, hence the IsComObject check;
                // any exception during release is ignored.
                if (_dispenser != null && Marshal.IsComObject(_dispenser))
                {
                    Marshal.ReleaseComObject(_dispenser);
                    _dispenser = null;
                }
            }
            catch
            {
            }
        }
        public MetaDataDispenserExClass()
        {
            Initialize();
        }
        [SecuritySafeCritical]
        private void Initialize()
        {
            try
            {
                Guid guid = new Guid("E5CB7A31-7512-11D2-89CE-0080C792E5D8");
                Type type = Type.GetTypeFromCLSID(guid);
                if (type == null)
                {
                    return;
                }
                _dispenser = Activator.CreateInstance(type);
                if (_dispenser == null)
                {
                    return;
                }
                // The as-cast gives null when the object lacks the interface, which leaves
                // IsInitialized false.
                _dispenserEx = _dispenser as IMetaDataDispenserEx;
            }
            catch (Exception)
            {
            }
        }
        public bool OpenScope(string szScope, UInt32 dwOpenFlags, ref Guid riid, 
            [MarshalAs(UnmanagedType.Interface)] out object ppIUnk)
        {
            ppIUnk = null;
            if (string.IsNullOrEmpty(szScope))
            {
                return false;
            }
            if (_dispenserEx == null || !IsInitialized)
            {
                return false;
            }
            bool isSucc = false;
            try
            {
                UInt32 ret = _dispenserEx.OpenScope(szScope, dwOpenFlags, ref riid, out ppIUnk);
                // Only a zero status counts as success; a nonzero status or a thrown exception
                // gives false.
                isSucc = (ret == 0);
            }
            catch
            {
            }
            return isSucc;
        }
    }// end class
}// end namespace
