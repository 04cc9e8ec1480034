using aries.lang.record;

namespace aries.runtime.recorder
{
	/// <summary>
	/// A source of performance figures. PerformanceRecorderManager keeps the recorders whose
	/// prepare() succeeds and calls process() every interval() seconds with the realtime record of
	/// that second.
	/// </summary>
	public interface IPerformanceRecorder
	{
		bool prepare();

		void process(long now, RealtimeObjectRecord rtData);

		/// <summary>Seconds between two process() calls.</summary>
		int interval();

		void reset();
	}
}
