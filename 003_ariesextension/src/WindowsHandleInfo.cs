/*
 * Takes a snapshot of the system's extended handle table through NtQuerySystemInformation at
 * construction and keeps it in one unmanaged buffer, which the indexer reads from until Dispose
 * frees it. FileNameFromHandleState pairs a handle with a manual-reset event and result fields, so
 * one thread can wait a bounded time for another to fill in and signal the result.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;

namespace aries.extension
{
    public class WindowsHandleInfo : IDisposable
    {
        private int _handleCount = 0;
        public int HandleCount => _handleCount;
        private int _handleOffset = 0;
        private IntPtr _ptr = IntPtr.Zero;

        public WindowsHandleInfo()
        {
            Initialize();
        }

        public void Dispose()
        {
            if (_ptr == IntPtr.Zero)
                return;

            Marshal.FreeHGlobal(_ptr);
            _ptr = IntPtr.Zero;
        }

        /// <summary>
        /// Copies entry index out of the buffer at base plus the Handles field offset plus index
        /// times the entry size; for index 2 that is base + offset + 2 * sizeof(entry). The index
        /// is not checked against HandleCount, so callers must keep it in 0..HandleCount-1. With no
        /// buffer, as after a failed query or after Dispose, a default entry is returned.
        /// </summary>
        unsafe public _SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX this[int index]
        {
            get
            {
                if (_ptr == IntPtr.Zero)
                    return new _SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX();

                IntPtr ptrSHIE;
                if (IntPtr.Size == 8)
                {
                    var ptr = new IntPtr(_ptr.ToInt64() + _handleOffset);
                    ptrSHIE = new IntPtr(ptr.ToInt64() + sizeof(_SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX) * index);
                }
                else
                {
                    var ptr = new IntPtr(_ptr.ToInt32() + _handleOffset);
                    ptrSHIE = new IntPtr(ptr.ToInt32() + sizeof(_SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX) * index);
                }
                _SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX objSHIE = (_SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX)Marshal.PtrToStructure(ptrSHIE, typeof(_SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX));

                return objSHIE;
            }
        }

        private void Initialize()
        {
            // Starts with 4 KB and, while the call reports a length mismatch, frees the buffer and
            // retries with the size the call asked for.
            var length = 0x1000;
            IntPtr ptr = Marshal.AllocHGlobal(length);
            NT_STATUS rStatus;
            while ((uint)(rStatus = SafeNativeMethod.NtQuerySystemInformation(SYSTEM_INFORMATION_CLASS.SystemExtendedHandleInformation, ptr, length, out var wantedLength)) ==
                (uint)NT_STATUS.STATUS_INFO_LENGTH_MISMATCH)
            {
                Marshal.FreeHGlobal(ptr);
                length = wantedLength;
                ptr = Marshal.AllocHGlobal(length);
            }

            if (rStatus == NT_STATUS.STATUS_SUCCESS)
            {
                // The count is read as a pointer-sized value at the start of the buffer.
                _handleCount = Marshal.ReadIntPtr(ptr).ToInt32();
                _handleOffset = Marshal.OffsetOf(typeof(SYSTEM_HANDLE_INFORMATION_EX), "Handles").ToInt32();
                _ptr = ptr;
            }
            else
            {
                // On failure nothing is kept: _ptr stays zero and HandleCount stays 0.
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
    internal class FileNameFromHandleState : IDisposable
    {
        //电子信号量，解决线程同步问题 
        private ManualResetEvent _mr;
        //文件句柄 
        private readonly IntPtr _handle;
        //文件名 
        private string _fileName;
        //函数返回值 
        private bool _retValue;

        //只读属性.返回文件句柄 
        public IntPtr Handle => _handle;

        //可存取属性.返回或设置文件名 
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public bool RetValue
        {
            get { return _retValue; }
            set { _retValue = value; }
        }

        //构造函数.初始化.参数:句柄 
        public FileNameFromHandleState(IntPtr handle)
        {
            _mr = new ManualResetEvent(false);
            _handle = handle;
        }
        /// <summary>
        /// Blocks up to wait milliseconds and returns true only if Set was called first; the event
        /// is created unsignaled and is never reset here.
        /// </summary>
        public bool WaitOne(int wait)
        {
            return _mr.WaitOne(wait, false);
        }
        public void Set()
        {
            _mr?.Set();
        }

        public void Dispose()
        {
            if (_mr != null)
            {
                _mr.Close();
                _mr = null;
            }
        }
    }

}
