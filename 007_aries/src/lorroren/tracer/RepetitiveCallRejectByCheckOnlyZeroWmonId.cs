/*
 * Rejects when the only-without-wmonid option is off, or when the active object exists and its
 * wmonid is 0; with the option on, a missing active object or a nonzero wmonid is not rejected.
 */
using LorrorenAspNetCoreProxy;

namespace lorroren.tracer
{
    public class RepetitiveCallRejectByCheckOnlyZeroWmonId : IRepetitiveCallRejectCondition
    {
        private RepetitiveCallRejectByCheckOnlyZeroWmonId()
        {
        }

        public bool isReject(AspNetCoreServiceHttpContext serviceContext)
        {
            return !(control.ConfValue.s_repetitive_call_check_only_transaction_without_wmonid)
                    || (serviceContext.activeObject != null && serviceContext.activeObject.wmonid == 0);
        }

        public static IRepetitiveCallRejectCondition Instance = new RepetitiveCallRejectByCheckOnlyZeroWmonId();
    }
}
