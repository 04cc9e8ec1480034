/*
 * Tracks running services process-wide: a table maps context ids to ActiveObject, a thread-static
 * field holds the calling thread's current object, and a counter counts every open. open registers
 * an object and, for thread-bound objects not promoted to async, makes it current; close removes
 * the entry and clears the calling thread's current object.
 */
using System.Collections;
using System.Threading;

using aries.util;

namespace aries.runtime.tracer
{
	/**
	* 서비스 스래드들을 자료구조로 표현해주는 클래스.
	*/
	public class ActiveObjectMeter
	{
		#region Static Methods
		static ActiveObjectMeter()
		{
		    // Exceptions are swallowed, so a failure here leaves the instance or the table null.
		    try {
		        _instance = new ActiveObjectMeter();
		        _activelist = new ContextHashtable(1009, 1.0f);
		    } catch (System.Exception) {
		    }
		}

        public static ActiveObjectMeter Instance
		{
			get { return _instance; }
		}


        private static readonly ActiveObjectMeter _instance;
        private static readonly ContextHashtable _activelist; //hash
        
        private static int _serviceOccurred;
        public static int ServiceOccurred
        {
            get { return ActiveObjectMeter._serviceOccurred; }
        }

        public static ActiveObject CurrentActiveObject
        {
            get { return _activeObject; }
        }

        [ThreadStatic]
        private static ActiveObject _activeObject;

        #endregion Static Methods
        public IEnumerator elements()
		{
			return _activelist.elements();
		}

        public bool containsKey(int unmanagedThreadId)
		{
            return _activelist.containsKey(unmanagedThreadId);
		}

        public ActiveObject get(int unmanagedThreadId)
		{
            return _activelist.get(unmanagedThreadId) as ActiveObject;
		}

		/**
		 * @return null or previous value
		 */
		public object open(int contextId, ActiveObject o)
		{
		    // Promoted objects and objects without a captured thread are registered but never
		    // become the thread-static current object.
		    if (o.Thread != null && !o.IsPromotedToAsync) {
                _activeObject = o;
            }

            // Counts every open and is never decremented; AgentThroughputMeter compares it with
            // the serviced count.
            Interlocked.Increment(ref _serviceOccurred);

            return _activelist.put(contextId, o);
		}

        public object close(int contextId)
		{
            // Cleared on the calling thread whichever context id is being closed.
            _activeObject = null;
			return _activelist.remove(contextId);
		}

		public int getActiveObjectCount()
		{
			return _activelist.size();
		}
	}
}
