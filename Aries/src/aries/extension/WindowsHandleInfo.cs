using System;
using System.Runtime.InteropServices;

namespace aries.@extension
{
    public class WindowsHandleInfo : IDisposable
    {
        public int HandleCount { get { return _handleCount; } }

        private int _handleCount;
        private int _handleOffset;

        // Ptr to Unmanaged Memory
        private IntPtr _ptr = IntPtr.Zero;

        /// <summary>
        /// Constructor
        /// </summary>
        public WindowsHandleInfo()
        {
            Initialize();
        }

        // Cleanup
        public void Dispose()
        {
            if (_ptr == IntPtr.Zero) return;

            System.Runtime.InteropServices.Marshal.FreeHGlobal(_ptr);
            _ptr = IntPtr.Zero;
        }

        // Typesafe Indexed Property, return structure at index i
        public unsafe _SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX this[int index]
        {
            get
            {
                // Before a successful query, or after Dispose, every index yields an all-zero
                // entry.
                if (_ptr == IntPtr.Zero) return default(_SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX);

                IntPtr newIntPtr;
                // Start at _handleOffset + (index * sizeof(_SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX))
                if (IntPtr.Size == 8)
                {
                    var temp = new IntPtr(_ptr.ToInt64() + _handleOffset);
                    newIntPtr = new IntPtr(temp.ToInt64() + sizeof(_SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX) * index);
                }
                else
                {
                    var temp = new IntPtr(_ptr.ToInt32() + _handleOffset);
                    newIntPtr = new IntPtr(temp.ToInt32() + sizeof(_SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX) * index);
                }

                return (_SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX)System.Runtime.InteropServices.Marshal.PtrToStructure(newIntPtr, typeof(_SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX));
            }
        }

        // Iterate and Marshal the Unmanaged blob returned 
        private void Initialize()
        {
            const int maxHandle = 4096;
            // Grow the buffer until SafeNativeMethod.NtQuerySystemInformation
            // no longer reports a length mismatch
            var allocSize = maxHandle;
            var ntstatus = NT_STATUS.STATUS_UNSUCCESSFUL;
            var ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(allocSize);
            // On a length mismatch the native call reports the size it needs in length, which is
            // used for the next buffer; the loop repeats if the table grew meanwhile.
            while ((ntstatus = SafeNativeMethod.NtQuerySystemInformation(SYSTEM_INFORMATION_CLASS.SystemExtendedHandleInformation, ptr, allocSize, out var length)) == NT_STATUS.STATUS_INFO_LENGTH_MISMATCH)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
                allocSize = length;
                ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(allocSize);
            }  // end while                          
            if (ntstatus == NT_STATUS.STATUS_SUCCESS)
            {
                // The first field is pointer-sized, so the count is read with ReadIntPtr before
                // narrowing to int.
                _handleCount = System.Runtime.InteropServices.Marshal.ReadIntPtr(ptr).ToInt32();
                // Offset past handle count to the SYSTEM_HANDLE_INFORMATION_EX Handles array
                _handleOffset = System.Runtime.InteropServices.Marshal.OffsetOf(typeof(SYSTEM_HANDLE_INFORMATION_EX), "Handles").ToInt32();
                // Keep the buffer in _ptr
                _ptr = ptr;
            }
            else
            {
                // Query failed, so we cleanup and return
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            }
        }
    }
}
