/*
 * Tracks sockets in two generations. New sockets go into a young bucket that holds 512, and GC
 * moves the ones still alive into an old list capped at 10000 while pruning dead old entries. GC
 * forces a full pass at least every 30 seconds, even when the young bucket is empty.
 * ForeachOldSocket and GetOldSocketCount read only the old generation.
 */
using System;
using aries.lang.@record;
using aries.core;

namespace aries.runtime
{
	public class BucketManager
	{
		static readonly aries.runtime.BucketYoung _socketYoungBucket;
		static readonly aries.runtime.OldBucketList _socketOldBucket;
		
		static long _keySocket;

		static DateTime _lastFullGC;

		static BucketManager ()
		{
			_socketYoungBucket = new BucketYoung(512);
			_socketOldBucket = new OldBucketList(10000);
			_keySocket = 1;
			try{
				_lastFullGC = DateTime.Now;
			}catch(Exception exc){
			   aries.Base.LogImpl.TraceOutput("BucketManager cctor: " + exc);
			}
		}

		public static void AddYoungSocket(System.Net.Sockets.Socket o, SocketState socketState)
		{
			if ( o == null )
				return;
			// When the young bucket is full, the socket is silently not recorded until a GC
			// empties it.
			_socketYoungBucket.add(new TraceInfoSocket(o, socketState));
		}

		public static void GC()
		{
			bool full = false;
			
			var now = DateTime.Now;
			if ( (now - _lastFullGC).TotalSeconds > 30 ) {
				full = true;
				_lastFullGC = now;
			}
			
			gc(full);
		}

		private static void gc(bool full)
		{
			try{
				int count = _socketYoungBucket.size();
				// With nothing new and no full pass due, the old list is not cleaned either.
				if ( count == 0 && full == false)
					return;

				_socketOldBucket.Clean();
				
				for(int i=0; i < count; i++)
				{
					aries.runtime.TraceInfo o = _socketYoungBucket.get(i);

					if ( o.IsAlive() ){
						_socketOldBucket.Add(o);
					}
                }
                // The young bucket is emptied only after every one of its entries has been
                // checked.
                _socketYoungBucket.clear();
            } catch (Exception){ //ignore

            }
		}
					
					
        public static void ForeachOldSocket(Func<TraceInfoSocket, bool> enumFunc)
        {
            _socketOldBucket.ForEach(enumFunc);
        }

        public static int GetOldSocketCount()
        {
            return _socketOldBucket.Size();
        }
        public static long getSocketKey()
        {
            // The counter starts at 1, so the first key handed out is 2.
            return System.Threading.Interlocked.Increment(ref _keySocket);
        }
    }
}
