/*
 * Runs the observer for the current request and rejects only on a repetitive call or a
 * blocked-list hit; allowed, unknown-host and unlimited results pass. Each call to isReject counts
 * toward the limit. RepetitiveCallRejectByObserver exposes a shared instance.
 */
using lorroren.runtime.tracer;
using LorrorenAspNetCoreProxy;

namespace lorroren.tracer
{
    public class RepetitiveCallRejectCondition : IRepetitiveCallRejectCondition
    {
        public bool isReject(AspNetCoreServiceHttpContext serviceContext)
        {
            byte result = RepetitiveCallObserver.Instance.observe();
            return isRejectCondition(result);
        }

        private static bool isRejectCondition(byte observationResult)
        {
            return observationResult == (byte)ObservationResult.UNSAFETY_REQUEST_REPETITIVE
                || observationResult == (byte)ObservationResult.UNSAFETY_REQUEST_AUTOMATICALLY_BLOCKED;
        }
    }

    public class RepetitiveCallRejectByObserver
    {
        public static IRepetitiveCallRejectCondition Instance = new RepetitiveCallRejectCondition();
    }
}
