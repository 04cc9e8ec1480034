/*
 * Holds a single int limit, MAX_THREAD_COUNT, equal to 20.
 */
namespace aries.core
{
    public class NetDef
    {
        public const int MAX_THREAD_COUNT = 20;		// nmaxthread					(default:20)	
    }
}
