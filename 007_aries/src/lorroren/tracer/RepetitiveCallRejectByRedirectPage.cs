/*
 * Rejects every request except one whose service name equals the configured reject redirect URL; a
 * missing active object or null service name also counts as a reject. Inside an AND chain this
 * exempts that redirect page from the check.
 */
using LorrorenAspNetCoreProxy;
using lorroren.control;
using lorroren.runtime.tracer;

namespace lorroren.tracer
{
    public class RepetitiveCallRejectByRedirectPage : IRepetitiveCallRejectCondition
    {
        private RepetitiveCallRejectByRedirectPage()
        {
        }

        public bool isReject(AspNetCoreServiceHttpContext serviceContext)
        {
            ActiveObject ao = serviceContext.activeObject;
            if (ao == null)
                return true;

            if (ao.ServiceName == null)
                return true;

            if (ao.ServiceName.Equals(ConfValue.s_repetitive_call_reject_redirect_url))
                return false;

            return true;
        }

        public static IRepetitiveCallRejectCondition Instance = new RepetitiveCallRejectByRedirectPage();
    }
}
