/*
 * Reports a reject only for service contexts whose type is 1; any other type makes an AND chain
 * pass.
 */
using LorrorenAspNetCoreProxy;

namespace lorroren.tracer
{
    public class RepetitiveCallRejectByServiceType : IRepetitiveCallRejectCondition
    {
        public bool isReject(AspNetCoreServiceHttpContext serviceContext)
        {
            return serviceContext.type == 1;
        }

        public static IRepetitiveCallRejectCondition Instance = new RepetitiveCallRejectByServiceType();
    }
}
