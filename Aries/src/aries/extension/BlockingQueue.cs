using System.Collections;
using System.Collections.Generic;
using System.Threading;

using aries.Base;
using aries.control;

namespace aries.extension
{
    /// <summary>
    /// BlockingQueue는 EventWaitHandle을 이용하여 내부에 synchronization을 지원하는 Queue이다.
    /// </summary>
    public class BlockingQueue<T> where T : class
    {
        private readonly Queue<T> _queue;
        /// <summary>
        /// ManualReset keeps the signal set until a consumer resets it, so an Enqueue that happens
        /// before WaitForQueue is not lost.
        /// </summary>
        private readonly EventWaitHandle _ewh = new EventWaitHandle(false, EventResetMode.ManualReset);
        private readonly EventWaitHandle[] _waitsQueue = null;

        /// <summary>
        /// 생성자
        /// </summary>
        public BlockingQueue()
        {
            _queue = new Queue<T>();

            // ExitEvent is read once, here. A queue constructed before ExitEvent exists never
            // wakes on agent exit.
            if (AppDomainMonitor.ExitEvent == null)
            {
                _waitsQueue = new []{ _ewh };
            }
            else
            {
                _waitsQueue = new[] { _ewh, AppDomainMonitor.ExitEvent };
            }
        }	// end of public BlockingQueue()

        /// <summary>
        /// Queue에 새로운 데이터를 넣는다.
        /// </summary>
        /// <param name="data">넣을 데이터</param>
        public void Enqueue(T data)
        {
            lock (((ICollection)_queue).SyncRoot)
            {
                // When the queue is full, new items are dropped and logged rather than blocking
                // the producer. Items already queued are kept.
                if (_queue.Count >= ConfValue.s_send_recv_queue_max_size)
                {
                    Logger.info("AN011", "Packet-loss: " + ConfValue.s_send_recv_queue_max_size, false);
                    return;
                }

                _queue.Enqueue(data);
            }
            // Set is called outside the lock. A Reset in WaitForQueue may clear it, so consumers
            // should drain with Dequeue until it returns null.
            _ewh.Set();
        }	// end of public void Enqueue(T data)

        /// <summary>
        /// Queue의 내용이 들어올 때까지 기다린다.
        /// </summary>
        /// <returns>데이터가 들어오면 참, Agent가 종료되면 거짓</returns>
        public bool WaitForQueue()
        {
            int index = WaitHandle.WaitAny(_waitsQueue);
            // WaitAny returns the lowest signalled index, so data wins over exit when both are
            // signalled. Index 1 exists only when ExitEvent was present.
            if (index == 1)
            {
                return false;       // Agent Exit 
            }

            _ewh.Reset();
            return true;
        }

        /// <summary>
        /// Queue가 비워질 때 까지 최대 timeout만큼 기다린다.
        /// </summary>
        /// <param name="timeout">timeout 밀리세컨드</param>
        /// <returns>비워지면 참, timeout이 지나면 거짓</returns>
        public bool WaitForEmpty(int timeout)
        {
            int sleeptime = 100;
            // The queue is polled every 100 ms. A timeout of 0 or less returns false without
            // checking; for example, 250 gives three checks.
            while (timeout > 0)
            {
                timeout -= sleeptime;
                if (Count == 0) return true;
                Thread.Sleep(sleeptime);
            }
            return false;
        } // end of public bool WaitForEmpty(int timeout)

        /// <summary>
        /// Queue의 Count
        /// </summary>
        public int Count
        {
            get
            {
                // This read is not locked, so the count is only a snapshot.
                return _queue.Count;
            }
        }	// end of public int Count

        /// <summary>
        /// Queue로부터 데이터를 꺼낸다. 데이터가 없으면, null을 반환한다.
        /// </summary>
        /// <returns>꺼낸 데이터, 없을 경우 null</returns>
        public T Dequeue()
        {
            lock (((ICollection)_queue).SyncRoot)
            {
                if (_queue.Count == 0) return default(T);
                return _queue.Dequeue();
            }
        }	// end of public T Dequeue()

        /// <summary>
        /// 큐를 비운다.
        /// </summary>
        internal void Clear()
        {
            lock (((ICollection)_queue).SyncRoot)
            {
                _queue.Clear();
            }
        } // end of internal void Clear()
    }
}
