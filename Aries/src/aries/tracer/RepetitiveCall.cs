/*
 * Mutable counter for one observation key, holding the time-window index it was last reset in and
 * how many calls it has seen there; RepetitiveCallObserver updates it in place.
 */
namespace aries.tracer
{
    public class RepetitiveCall
    {
        private short secondTimeIndex;
        public short invokeCount;

        public short SecondTimeIndex
        {
            get
            {
                return secondTimeIndex;
            }
            set
            {
                secondTimeIndex = value;
            }
        }

        public RepetitiveCall(short secondTimeIndex, short invokeCount)
        {
            this.secondTimeIndex = secondTimeIndex;
            this.invokeCount = invokeCount;
        }
    }
}
