/*
 * Mutable per-key counter for the repetitive-call check; the observer keeps it in its invocation
 * cache and updates the window index and call count in place.
 */
namespace lorroren.tracer
{
    public class RepetitiveCall
    {
        private short secondTimeIndex;
        public short invokeCount;

        public RepetitiveCall(short secondTimeIndex, short invokeCount)
        {
            this.secondTimeIndex = secondTimeIndex;
            this.invokeCount = invokeCount;
        }

        public short SecondTimeIndex { get { return secondTimeIndex; } set { this.secondTimeIndex = value; } }
    }
}
