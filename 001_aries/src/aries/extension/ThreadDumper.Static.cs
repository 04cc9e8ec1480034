/*
 * Takes a snapshot of the system-wide handle table by calling NtQuerySystemInformation with
 * SystemExtendedHandleInformation into an unmanaged buffer that WindowsHandleInfo owns. The
 * constructor fills the buffer at once. The indexer marshals single entries out of it on demand.
 * Dispose frees the buffer, and after that the indexer returns default entries. If the query does
 * not succeed, no buffer is kept and HandleCount stays 0.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using aries.Base;
namespace aries.@extension
{
    [SecuritySafeCritical]
    public class WindowsHandleInfo : IDisposable
    {
        private int _handleCount = 0;
        /// <summary>
        /// Byte offset of the Handles array inside SYSTEM_HANDLE_INFORMATION_EX, measured with
        /// Marshal.OffsetOf so the indexer does not depend on the header's layout.
        /// </summary>
        private int _handleOffset = 0;
        public int HandleCount { get { return _handleCount; } }
        private IntPtr _ptr = IntPtr.Zero;


        public WindowsHandleInfo()
        {
            Initialize();
        }

        [SecuritySafeCritical]
        public void Dispose()
        {
            if (_ptr == IntPtr.Zero)
            {
                return;
            }
            Marshal.FreeHGlobal(_ptr);
            _ptr = IntPtr.Zero;
        }

        public unsafe _SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX this[int index]
        {
            get
            {
                if (_ptr == IntPtr.Zero)
                {
                    return new _SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX();
                }

                // Entry address is buffer start + Handles offset + index × entry size, so index 2
                // lies two entry sizes past the array start. The arithmetic width follows
                // IntPtr.Size so that 64-bit addresses are not truncated.
                IntPtr new_ptr;
                if (IntPtr.Size == 8)
                {
                    IntPtr new_ptrx = new IntPtr(_ptr.ToInt64() + _handleOffset);
                    new_ptr = new IntPtr(new_ptrx.ToInt64() + (sizeof(_SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX) * index));
                }
                else
                {
                    IntPtr new_ptrx = new IntPtr(_ptr.ToInt32() + _handleOffset);
                    new_ptr = new IntPtr(new_ptrx.ToInt32() + (sizeof(_SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX) * index));
                }

                _SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX res =
                    (_SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX)Marshal.PtrToStructure(new_ptr, typeof(_SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX));
                return res;
            }
        }

        [SecuritySafeCritical]
        private void Initialize()
        {
            // Starts with 4096 bytes. While the call reports STATUS_INFO_LENGTH_MISMATCH, it
            // writes the size it needs into length, and the buffer is freed and reallocated at
            // that size before the retry.
            int length = 0x1000;
            IntPtr ptr = Marshal.AllocHGlobal(length);
            NT_STATUS status;
            while ((status = SafeNativeMethod.NtQuerySystemInformation(SYSTEM_INFORMATION_CLASS.SystemExtendedHandleInformation, ptr, length, out length)) == NT_STATUS.STATUS_INFO_LENGTH_MISMATCH)
            {
                Marshal.FreeHGlobal(ptr);
                ptr = Marshal.AllocHGlobal(length);
            }

            if (status == NT_STATUS.STATUS_SUCCESS)
            {
                // The first pointer-sized field of the result holds the entry count.
                _handleCount = Marshal.ReadIntPtr(ptr).ToInt32();
                _handleOffset = Marshal.OffsetOf(typeof(SYSTEM_HANDLE_INFORMATION_EX), "Handles").ToInt32();
                _ptr = ptr;
            }
            else
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
}
