/*
 * Keeps a lock-guarded list of trace entries capped at a maximum. Add drops new entries once the
 * cap is reached. Clean rebuilds the list with only the non-null entries that are still alive.
 * ForEach visits only socket entries, in order, until the callback returns false, and it holds the
 * lock while the callback runs.
 */
using System;
using System.Collections.Generic;

namespace aries.runtime
{
    public class OldBucketList
    {
        readonly List<TraceInfo> _list;
        readonly int _max;

        public OldBucketList(int max)
        {
            _list = new List<TraceInfo>();
            _max = max;
        }

        public int Size()
        {
            lock (_list)
            {
                return _list.Count;
            }
        }

        public void Clean()
        {
            lock (_list)
            {
            	List<TraceInfo> aliveList = new List<TraceInfo> (_list.Count);
                
                for (int i=0; i<_list.Count; i++)
                {
                	TraceInfo o = _list[i];
                	if ( o == null )
                		continue;
                	
                    if (o.IsAlive())
                    {
                        aliveList.Add(o);
                    }
                }

                // The list is replaced in place, because the field is readonly and other methods
                // lock on this same object.
                _list.Clear();
                _list.AddRange(aliveList);

            }
        }

        public void Add(TraceInfo o)
        {
            lock (_list)
            {
                // When the list is at its cap, the entry is discarded without notice.
                if (_max <= _list.Count)
                    return;
                _list.Add(o);
            }
        }
        
        public void ForEach(Func<TraceInfoSocket, bool> enumFunc)
        {
            lock (_list)
            {
            	foreach ( var o in _list ) {
            		TraceInfoSocket s = o as TraceInfoSocket;
            		if ( s != null ) {
                        if (enumFunc(s) == false)
                            break;
            		}
            	}
            }
        }
        public override string ToString()
        {
        	return String.Format("Size: {0}",_list.Count);
        }
    }
}
