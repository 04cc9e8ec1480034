/*
 * A single check that decides, from a service call's HTTP context, whether to refuse that call.
 */
#region


using AriesAspNetCoreProxy;

#endregion

namespace aries.tracer
{
    public interface IRepetitiveCallRejectCondition
    {
        /// <summary>
        /// 判断是否拒绝
        /// </summary>
        bool isReject(AspNetCoreServiceHttpContext serviceContext);
    }
}
