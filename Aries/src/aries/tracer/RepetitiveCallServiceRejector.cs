/*
 * Decides whether an incoming HTTP request is a repetitive call and, if so, answers it according
 * to the configured reject type. reject first evaluates five condition instances through
 * MergedRepetitiveCallRejectCondition and acts on the response only when they call for rejection,
 * so a reject type that does not act leaves the request unrejected.
 */
using AriesAspNetCoreProxy;
using aries.control;

using Microsoft.AspNetCore.Http;

using System.Text;

namespace aries.tracer;

public class RepetitiveCallServiceRejector : IServiceRejector
{
    public static RepetitiveCallServiceRejector Instance = new();

    private RepetitiveCallServiceRejector() { }

    public bool reject(AspNetCoreServiceHttpContext? hx)
    {
        if (hx is null) return false;

        var isRejectCondition = satisfyingRejectCondition(hx);

        return isRejectCondition && sendMessageOrRedirect(hx.Response);
    }

    private bool sendMessageOrRedirect(HttpResponse? response)
    {
        // Type 1 writes the configured message as HTML and blocks until the write completes. Type
        // 2 issues a temporary redirect (permanent is false). Type 3 and any other value return
        // false, so reject reports no rejection.
        switch (ConfValue.s_repetitive_call_reject_type)
        {
            case 1:
                if (response is null) return true;

                response.ContentType = "text/html";
                var encoded = Encoding.UTF8.GetBytes(ConfValue.s_repetitive_call_reject_message);
                response.Body.WriteAsync(encoded, 0, encoded.Length).GetAwaiter().GetResult();
                return true;
            case 2:
                response!.Redirect(ConfValue.s_repetitive_call_reject_redirect_url, false);
                return true;
            case 3:
                return false;
            default:
                return false;
        }
    }

    private static bool satisfyingRejectCondition(AspNetCoreServiceHttpContext serviceContext) { 
        return MergedRepetitiveCallRejectCondition.isReject(serviceContext, 
            RepetitiveCallRejectByEnableOption.Instance, 
            RepetitiveCallRejectByCheckOnlyZeroWmonId.Instance                                                           ,
            RepetitiveCallRejectByServiceType.Instance,
            RepetitiveCallRejectByRedirectPage.Instance,
            RepetitiveCallRejectByObserver.Instance);
    }
}
