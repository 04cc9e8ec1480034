/*
 * Reports a reject exactly when repetitive-call observation is enabled in configuration, so inside
 * an AND chain it switches the whole check on or off.
 */
using LorrorenAspNetCoreProxy;

namespace lorroren.tracer
{
    public class RepetitiveCallRejectByEnableOption : IRepetitiveCallRejectCondition
    {
        private RepetitiveCallRejectByEnableOption()
        {
        }

        public bool isReject(AspNetCoreServiceHttpContext serviceContext)
        {
            return control.ConfValue.s_enable_repetitive_call_observation;
        }

        public static IRepetitiveCallRejectCondition Instance = new RepetitiveCallRejectByEnableOption();
    }
}
