using System.Security;
using System.Threading;

namespace aries.runtime.tracer
{

    [SecuritySafeCritical]
    public class AgentThroughputMeter
	{
		private static long _arrival;
		private static long _serviced;

		public static long ArrivalCount
		{
			get { return _arrival; }
		}

		public static long ServicedCount
		{
			get { return _serviced; }
		}

		public static void IncrementArrival()
		{
		    Interlocked.Increment(ref _arrival);
		}

		public static void IncrementServiced()
		{
		    Interlocked.Increment(ref _serviced);
		}

		/// <summary>
		/// 서비스 타임아웃 시간과 기존 보낸 패킷이 웹응답시간에 모두 포함되는 구조에서는
		/// 서비스가 모두 전송될 시간이 명확하지 않으므로, 요청수 미만으로 서비스가 안된 경우, 시간이 걸릴
		/// 경우 걸릴수 있으므로, 첫번째 서비스가 전송되자마자, 전체 서비스가 전송된다고 보면 안되는 상황.
		/// </summary>
		public static bool WaitForAllServiced(int timeout)
		{
			int sleepInterval = 100;
			while (timeout > 0)
			{
				timeout -= sleepInterval;
				if (_serviced >= ActiveObjectMeter.ServiceOccurred)
				{
					return true;
				}
				Thread.Sleep(sleepInterval);
			}
			return false;
		}
	}
}
