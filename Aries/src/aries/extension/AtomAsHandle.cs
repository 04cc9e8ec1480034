using System;
using System.IO;
using System.Threading;

using aries.Base;

namespace aries.extension
{
    /// <summary>
    /// Atom을 이용하여 하나의 Agent만 실행되도록 하기 위한 기능, Global 차원에서 동작한다. 그래서 AppDomain별로 인스턴스를 만들필요는 없다.
    /// </summary>
    public class AtomAsHandle
    {
        // 락 파일의 형식 aries_atom_인스턴스아이디.lock
        private readonly string _formatText = "aries_atom_{0}.lock";

        /// <summary>
        /// Only one of _ewh and _fwh is set, depending on the platform. GlobalDeleteAtom releases
        /// whichever is held.
        /// </summary>
        private EventWaitHandle _ewh = null;
        private FileStream _fwh = null;

        /// <summary>
        /// AppDomain이 뜰 때에 호출해서 Atom으로 만들어준다.
        /// 한번만 호출되게 되어 있다.(Process에서 관리되므로 여러번 호출되면 잘못된 결과가 발생하게 된다.)
        /// </summary>
        /// <param name="instanceId">인스턴스 아이디..</param>
        /// <returns>등록되었으면, true, 이미 등록되어 있으면 false</returns>
        public bool GlobalAddAtom(int instanceId)
        {
            // recordDomain_instance ID, 인스턴스별로 고유해야 하기 때문에 전역이 강해야 한다.
            var txt = string.Format(_formatText, instanceId);

            bool createNew = false;

            EventWaitHandle ewh = null;
            FileStream fwh = null;

            try
            {
                // 커널에 새로운 atom명칭으로 Global이 강한걸 이용해서 유일하게 만든다.
                if (ProfilerInterop.IsWindowsPlatform)
                {
                    // A named kernel event is visible to every process on the machine. createNew
                    // is false when another process already owns the same instance ID.
                    ewh = new EventWaitHandle(false, EventResetMode.AutoReset, txt, out createNew);
                }
                else
                {
                    if (!Directory.Exists(@"/var/run/valrebex_aries"))
                    {
                        Directory.CreateDirectory(@"/var/run/valrebex_aries");
                    }
                    string lockFileName = Path.Combine(@"/var/run/valrebex_aries", txt);
                    try
                    {
                        // FileShare.None refuses a second open of the same file while this stream
                        // stays open, so holding the stream is what keeps the lock.
                        fwh = new FileStream(lockFileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None);
                        // The constructor either returns a stream or throws, so reaching this
                        // point means the lock was taken.
                        if (fwh != null)
                        {
                            createNew = true;
                        }
                    }
                    // Only a lock file that could not be created (directory not writable) goes to
                    // the outer handler; an existing lock file we may not open stays taken.
                    catch (UnauthorizedAccessException) when (!File.Exists(lockFileName))
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // A sharing violation lands here and leaves createNew false, so the method
                        // returns false without rethrowing.
                        LogImpl.TraceOutput($"GlobalAddAtom.Exception {lockFileName}, {ex}");
                    }
                }

                if (createNew)
                {
                    // This releases any handle from an earlier successful call before storing the
                    // new one. Calling again with a different ID moves the lock to that ID.
                    GlobalDeleteAtom();		// 추가했던 객체가 있다면, Atom에서 등록을 제거한다.

                    _ewh = ewh;		// 성공했을 경우 handle을 계속 보유한다.
                    _fwh = fwh;

                    return true;
                }
                else
                {
                    // Closing the duplicate handle leaves the other owner's lock in place.
                    if (ewh != null)
                    {
                        ewh.Close();
                    }
                    if (fwh != null)
                    {
                        fwh.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // On Linux, when the lock directory cannot be created or written, the instance is
                // still treated as unique so the agent starts. Duplicate instances are not
                // prevented in that case.
                if (ex is UnauthorizedAccessException && ProfilerInterop.IsLinuxPlatform)
                {
                    Logger.info("Diag", "Unauthorized Access: /var/run/valrebex_aries, inst_id_pool may not work", false);
                    return true;
                }

                Logger.info("Diag", ex.ToString(), false);
            }

            // 어떠한 경우에도 성공하지 못하면 거짓이다.
            return false;
        }

        /// <summary>
        /// AppDomain이 내려갈 때에 호출해서 Atom을 삭제한다.
        /// 한번만 호출되게 되어 있다.(Process에서 관리되므로 여러번 호출되면 잘못된 결과가 발생하게 된다.)
        /// </summary>
        public void GlobalDeleteAtom()
        {
            if (_ewh != null)
            {
                try
                {
                    _ewh.Close();
                }
                catch { }
            }
            // Resetting to null makes a second call a no-op.
            _ewh = null;

            if (_fwh != null)
            {
                _fwh.Close();
            }
            _fwh = null;
        }
    }
}
