/*
 * A one-method contract that answers, for a service HTTP context, whether to reject it.
 */
#region

using AriesAspNetCoreProxy;

#endregion

namespace aries.tracer
{
    public interface IServiceRejector
    {
        bool reject(AspNetCoreServiceHttpContext hx);
    }
}
