/*
 * Holds integer indexes for named fields of two event kinds, with -1 marking an unset one.
 * HasAllIndex is true only when no field is -1, so a new instance, whose fields start at 0,
 * already reports true.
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
            return
                GenerationSize0 != -1 &&
                GenerationSize1 != -1 &&
                GenerationSize2 != -1 &&
                GenerationSize3 != -1;
        }
    }

    public class GCEndEventNamesIndex
    {
        public int Count;
        public int Depth;
        public int ClrInstanceID;

        public bool HasAllIndex()
        {
            return
                Count != -1 &&
                Depth != -1 &&
                ClrInstanceID != -1;
        }
    }
}
