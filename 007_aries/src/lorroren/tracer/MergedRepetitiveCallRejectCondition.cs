/*
 * Combines reject conditions with a logical AND: it reports a reject only when every condition
 * does, stops at the first that does not, and treats a null or empty list as a reject.
 */
using LorrorenAspNetCoreProxy;

namespace lorroren.tracer
{
    public class MergedRepetitiveCallRejectCondition
    {
        public static bool isReject(AspNetCoreServiceHttpContext serviceContext, params IRepetitiveCallRejectCondition[] conditions)
        {
            if (conditions == null)
                return true;

            foreach (IRepetitiveCallRejectCondition condition in conditions)
            {
                if (!condition.isReject(serviceContext))
                    return false;
            }

            return true;
        }
    }
}
