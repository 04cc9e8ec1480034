/*
 * Passes a service context's request, response and active object to
 * AspNetCoreServiceTrace.Instance.reject; a null context is never rejected.
 */
using AriesAspNetCoreProxy;

namespace aries.tracer
{
    class HttpServiceRejector : IServiceRejector
    {
        private HttpServiceRejector()
        {
        }

        public bool reject(AspNetCoreServiceHttpContext hx)
        {
            if (hx == null)
            {
                return false;
            }

            return AspNetCoreServiceTrace.Instance.reject(hx.Request, hx.Response, hx.activeObject);
        }

        public static IServiceRejector Instance = new HttpServiceRejector();
    }
}
