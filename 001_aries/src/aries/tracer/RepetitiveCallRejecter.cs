/*
 * Decides whether an incoming service call is turned away. MergedServiceRejector asks each
 * rejector in turn and stops at the first one that rejects. RepetitiveCallServiceRejector rejects
 * only when every repetitive-call condition holds and the configured reject type writes a message
 * or redirects. HttpServiceRejector hands the request, response and active object to
 * HttpServiceTrace.
 */
using System.Web;
using aries.runtime.tracer.impl;
using aries.runtime.tracer.service;

namespace aries.tracer
{
    public class MergedServiceRejector
    {
        private MergedServiceRejector() // static-use-only
        {
        }
        
        /// <summary>
        /// A null rejector array means nothing rejects. The order of rejectors matters, because
        /// later ones aren't asked once one rejects.
        /// </summary>
        public static bool reject(ProfileServiceImpl.ServiceHttpContext serviceContext, params IServiceRejector[] rejectors)
        {
            if (rejectors == null) {
                return false;
            }
            foreach (var c in rejectors) {
                if (c.reject(serviceContext)) {
                    return true;
                }
            }
            return false;
        }
    }
    
    public class RepetitiveCallServiceRejector : IServiceRejector
    {
		private const int SERVICE_REJECT_TYPE_MESSAGE = 1;
		private const int SERVICE_REJECT_TYPE_REDIRECT = 2;
		private const int SERVICE_REJECT_TYPE_PASS = 3;

		public static RepetitiveCallServiceRejector Instance = new RepetitiveCallServiceRejector();

		private RepetitiveCallServiceRejector() // singleton-only
		{
		}
		
        public bool reject(ProfileServiceImpl.ServiceHttpContext hx) {
            if (hx == null) {
                return false;
            }
			// The && keeps sendMessageOrRedirect from touching the response unless every condition
			// holds.
			return satisfyingRejectCondition(hx) && sendMessageOrRedirect(hx.Response);
		}
		
		private bool sendMessageOrRedirect(HttpResponse response) {
			// Type 3 and any unknown value return false, so the call goes through even though the
			// observer may already have marked the active object and raised its warning.
			switch (aries.control.ConfValue.s_repetitive_call_reject_type)
			{
			case SERVICE_REJECT_TYPE_MESSAGE:
				// With no response to write to, the call still counts as rejected.
				if (response == null) {
					return true;
				}
				response.ContentType = ("text/html");
				response.Output.WriteLine(aries.control.ConfValue.s_repetitive_call_reject_message);
				return true;
			case SERVICE_REJECT_TYPE_REDIRECT:
				if (response == null) {
					return true;
				}
				response.Redirect(aries.control.ConfValue.s_repetitive_call_reject_redirect_url, 
						false // suppress throwing to prevent blocking to send a message 
				);
				return true;
			case SERVICE_REJECT_TYPE_PASS:
				return false;
			default:
				return false;
			}
        }

        private static bool satisfyingRejectCondition(ProfileServiceImpl.ServiceHttpContext serviceContext) {
            // Conditions are checked left to right and stop at the first false. The observer,
            // which counts calls and may auto-block, therefore runs last and only for enabled HTTP
            // calls that pass the wmonid check and aren't for the redirect page.
            return MergedRepetitiveCallRejectCondition.isReject(
                serviceContext, 
                RepetitiveCallRejectByEnableOption.Instance, 
                RepetitiveCallRejectByCheckOnlyZeroWmonId.Instance,
                RepetitiveCallRejectByServiceType.Instance,
                RepetitiveCallRejectByRedirectPage.Instance, 
                RepetitiveCallRejectByObserver.Instance);
        }
    }

    internal class HttpServiceRejector : IServiceRejector
    {
		public static IServiceRejector Instance = new HttpServiceRejector();

		private HttpServiceRejector()  // singleton-only
		{
		}
		
        /// <summary>
        /// A null context is never rejected; otherwise the decision belongs to HttpServiceTrace.
        /// </summary>
        public bool reject(ProfileServiceImpl.ServiceHttpContext hx) {
            if (hx == null) {
                return false;
            }
			return HttpServiceTrace.Instance.reject(hx.Request, hx.Response, hx.activeObject);
        }        
	}
}
