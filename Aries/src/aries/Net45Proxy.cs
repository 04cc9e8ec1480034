/*
 * Hooks HttpClientHandler sends into the profiler's external-call tracing. The preprocess step
 * starts an HTTP call record for the outgoing request and lets the tracer add headers to it. The
 * postprocess step waits for the returned task to finish and then ends the record with the
 * exception, reason phrase and a response-header reader.
 */
using System;
using System.Collections.Generic;

using System.Data.Common;
namespace aries
{
    public class Net45Proxy
    {
        /// <summary>
        /// Intentionally empty; no setup is performed.
        /// </summary>
        public static void Initialize(object objTag)
        {
        }

        [System.Security.SecuritySafeCritical]
        public static object HttpClientHandlerSendAsync4000_Preprocess(aries.runtime.tracer.ActiveObject o, Object arg)
        {
            var request = arg as System.Net.Http.HttpRequestMessage;
            if (request == null) return null;
            // Returns the tracer's result, or null when the argument is not an HttpRequestMessage;
            // the setter lets the tracer add headers to the outgoing request.
            return aries.runtime.tracer.impl.ProfileExternalCallImpl.startHttpTxCall(o, request.RequestUri, CreateHeaderSetter(request));
        }
        static Action<string, string> CreateHeaderSetter(System.Net.Http.HttpRequestMessage request)
        { return (arg1, arg2) => { request.Headers.Add(arg1, arg2); }; }

        [System.Security.SecuritySafeCritical]
        public static void HttpClientHandlerSendAsync4000_Postprocess(Object thisObject, Object objContext, Object exception, Object returnValue)
        {
            var task = returnValue as System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage>;
            // Nothing is recorded unless the result is a response task and a call context exists.
            if (task == null || objContext == null) return;
            try
            {
                // ExecuteSynchronously runs the completion handler on the thread that completes
                // the task, right as the send finishes.
                task.ContinueWith(new Action<System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage>>(delegate (System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> notUsed) 
                    {
                        if ((thisObject as System.Net.Http.HttpClientHandler) == null)
                            return;

                        var e = exception as Exception;
                        System.Net.Http.HttpResponseMessage httpResponse = null;
                        // A faulted task's AggregateException replaces any exception passed in;
                        // Result is read only when the task neither faulted nor was canceled.
                        if (task.IsFaulted)
                        { e = task.Exception; }
                        else if (!task.IsCanceled)
                        { httpResponse = task.Result; }
    
                        // On a fault or cancellation there is no response, so an empty reason
                        // phrase and a lookup returning null for every header are reported.
                        if (httpResponse == null)
                        {
                            aries.runtime.tracer.impl.ProfileExternalCallImpl.endHttpTxCall(objContext, e, "",
                                new System.Func<string, string>(delegate (string arg) { return null; }));
                        }
                        else
                        {
                            aries.runtime.tracer.impl.ProfileExternalCallImpl.endHttpTxCall(objContext, e, httpResponse.ReasonPhrase,
                                new System.Func<string, string>(delegate (string arg)
                                {
                                    IEnumerable<string> values;
                                    // Only the first value of a header in
                                    // HttpResponseMessage.Headers is returned; content headers are
                                    // not searched.
                                    if (httpResponse.Headers.TryGetValues(arg, out values))
                                        return System.Linq.Enumerable.FirstOrDefault<string>(values);
                                    return null;
                                }));
                        }
                    }), System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
            }
            catch
            {
            }
        }

    }


}
