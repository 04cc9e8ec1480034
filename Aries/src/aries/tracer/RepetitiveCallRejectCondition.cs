/*
 * Small predicates that together decide whether a call is checked for repetitive calling.
 * MergedRepetitiveCallRejectCondition requires every one to return true and stops at the first
 * false. The observer-backed condition both counts the call and reports a block, while the others
 * read configuration or the call context. Each condition is used through its static Instance.
 */
using aries.runtime.tracer.impl;
using ServiceContext = aries.runtime.tracer.impl.ProfileServiceImpl.ServiceContext;

namespace aries.tracer
{
    public interface IRepetitiveCallRejectCondition
    {
        bool isReject(ServiceContext serviceContext);
    }

    public class RepetitiveCallRejectCondition : IRepetitiveCallRejectCondition
    {
        public bool isReject(ServiceContext serviceContext)
        {
            // Observing has side effects: it counts the call and may add an auto-block entry and
            // mark the active object.
            return isRejectCondition(RepetitiveCallObserver.Instance.observe(serviceContext.activeObject));
        }
        private static bool isRejectCondition(byte observationResult)
        {
            // Results 4 and 5 reject; allowed, skipped and unblocked calls pass.
            return observationResult == RepetitiveCallObserver.RESULT_FOUND_AUTO_BLOCK || observationResult == RepetitiveCallObserver.RESULT_FOUND_CONFIG_BLOCK;
        }
    }

    /// <summary>
    /// This class is not a condition itself; it only exposes a RepetitiveCallRejectCondition as
    /// Instance.
    /// </summary>
    public class RepetitiveCallRejectByObserver
    {
        public RepetitiveCallRejectByObserver()
        {
        }

        public static IRepetitiveCallRejectCondition Instance = new RepetitiveCallRejectCondition();
    }

    public class RepetitiveCallRejectByEnableOption : IRepetitiveCallRejectCondition
    {
        private RepetitiveCallRejectByEnableOption()
        {
        }

        public bool isReject(ServiceContext serviceContext)
        {
            return aries.control.ConfValue.s_enable_repetitive_call_observation;
        }

        public static IRepetitiveCallRejectCondition Instance = new RepetitiveCallRejectByEnableOption();
    }

    public class RepetitiveCallRejectByCheckOnlyZeroWmonId : IRepetitiveCallRejectCondition
    {
        private RepetitiveCallRejectByCheckOnlyZeroWmonId()
        {
        }

        public bool isReject(ServiceContext serviceContext)
        {
            // With the only-without-wmonid option off, every call qualifies. With it on, only
            // calls whose active object exists and has wmonid 0 qualify.
            return !aries.control.ConfValue.s_repetitive_call_check_only_transaction_without_wmonid 
                || (serviceContext.activeObject != null && serviceContext.activeObject.wmonid == 0);
        }

        public static IRepetitiveCallRejectCondition Instance = new RepetitiveCallRejectByCheckOnlyZeroWmonId();
    }

    public class RepetitiveCallRejectByServiceType : IRepetitiveCallRejectCondition
    {
        private const int SERVICE_TYPE_HTTP = 1;

        public RepetitiveCallRejectByServiceType()
        {
        }

        public bool isReject(ServiceContext serviceContext)
        {
            // Only service type 1 qualifies.
            return serviceContext.type == SERVICE_TYPE_HTTP;
        }

        public static IRepetitiveCallRejectCondition Instance = new RepetitiveCallRejectByServiceType();
    }

    public class RepetitiveCallRejectByRedirectPage : IRepetitiveCallRejectCondition
    {
        private RepetitiveCallRejectByRedirectPage()
        {
        }

        public bool isReject(ServiceContext serviceContext)
        {
            aries.runtime.tracer.ActiveObject AO = serviceContext.activeObject;
            if (AO == null)
            {
                // A missing active object still qualifies here; the observer then returns
                // SKIPPED_BY_NULL_AO, so the call isn't rejected.
                return true;
            }
            if (AO.ServiceName == null)
            {
                return true;
            }
            // Requests for the page that rejected clients are sent to are neither counted nor
            // redirected again.
            if (AO.ServiceName.Equals(aries.control.ConfValue.s_repetitive_call_reject_redirect_url))
            {
                return false; // prevent loop and allow rejecting repetitive call
            }
            return true;
        }
        
        public static IRepetitiveCallRejectCondition Instance = new RepetitiveCallRejectByRedirectPage();
    }

    public class MergedRepetitiveCallRejectCondition
    {
        public MergedRepetitiveCallRejectCondition()
        {
        }
        
        public static bool isReject(ServiceContext serviceContext, params IRepetitiveCallRejectCondition[] conditions)
        {
            // A null list counts as reject, unlike MergedServiceRejector, which treats null as no
            // rejection. An empty list also returns true.
            if (conditions == null)
            {
                return true;
            }
            foreach (var c in conditions)
            {
                if (!c.isReject(serviceContext))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
