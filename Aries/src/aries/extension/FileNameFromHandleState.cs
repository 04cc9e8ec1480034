/*
 * Carries the handle and the results of one file-name lookup between a waiting caller and the code
 * doing the lookup. The waiter blocks in WaitOne with a timeout, and the worker fills FileName and
 * RetValue and then calls Set. The event is manual-reset, so once set it stays signaled for any
 * later wait.
 */
using System;
using System.Security;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using aries.control;
namespace aries.extension
{
    class FileNameFromHandleState : IDisposable
    {
        ManualResetEvent _mr;
        readonly IntPtr _handle;
        string _fileName = null;
        bool _retValue;

        public IntPtr Handle
        {
            get { return _handle; }
        }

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

        public FileNameFromHandleState(IntPtr handle)
        {
            _mr = new ManualResetEvent(false);
            _handle = handle;
        }
        public bool WaitOne(int wait)
        {
            return _mr.WaitOne(wait, false);
        }

        public void Set()
        {
            if (_mr == null)
            {
                return;
            }
            _mr.Set();
        }

        /// <summary>
        /// After Dispose the event is released, and Set becomes a no-op.
        /// </summary>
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
