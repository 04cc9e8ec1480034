/*
 * Plain holders for GC figures. The two index classes each report whether all of their int fields
 * differ from -1. GCStats keeps sizes in bytes, and timespec holds seconds plus nanoseconds.
 */
namespace aries.@extension
{

	public class GCHeapStatsEventNamesIndex
	{
		public int GenerationSize0;
		public int GenerationSize1;
		public int GenerationSize2;
		public int GenerationSize3;

		public bool HasAllIndex()
		{
			return GenerationSize0 != -1 && GenerationSize1 != -1 && GenerationSize2 != -1 && GenerationSize3 != -1;
		}
	}

	public class GCEndEventNamesIndex
	{
		public int Count;
		public int Depth;
		public int ClrInstanceID;

		public bool HasAllIndex()
		{
			return Count != -1 && Depth != -1 && ClrInstanceID != -1;
		}
	}

	public struct GCStats
	{
		public ulong GenerationSize0;
		public ulong GenerationSize1;
		public ulong GenerationSize2;
		public ulong LargeObjectHeapSize;

		public override string ToString()
		{
			// The large-object heap size is added into the Gen2 figure. Sizes are shown as whole
			// kilobytes, so 1500 bytes shows as 1KB.
			return string.Format("Gen0({0}KB), Gen1({1}KB), Gen2({2}KB)", KB(GenerationSize0), KB(GenerationSize1), KB(GenerationSize2 + LargeObjectHeapSize));
		}

		private long KB(ulong size)
		{
			return (long)(size / 1024);
		}
	}

	public struct timespec
	{
		private long tv_sec;
		private long tv_nsec;

		public long gettotalmillisec()
		{
			// Example: 2 s and 500,000,000 ns give 2500 ms. Any part below a millisecond is
			// dropped.
			return tv_sec * 1000 + tv_nsec / 1000000;
		}
	}
}
