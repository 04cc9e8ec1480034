/*
 * Attaches completion callbacks to task-like return values through reflection, so that tracing
 * ends when an asynchronous HTTP handler call or SQL reader call finishes. Each public handler
 * takes the intercepted call's receiver, a trace context, the exception captured at the call, and
 * the return value. It then finds a two-argument ContinueWith overload whose second parameter is
 * TaskContinuationOptions and invokes it with a continuation that reports the end of the
 * operation. Found overloads are cached per runtime type in a static concurrent dictionary shared
 * by all callers. When no overload matches, nothing is attached.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Data;
using System.Web;
using System.Collections.Concurrent;


namespace aries
{
    class TaskTypeCache
    {
        /// <summary>
        /// Maps a return value's runtime type to its chosen ContinueWith overload. Types with no
        /// match get no entry, so they are searched again on every call.
        /// </summary>
        static ConcurrentDictionary<Type, MethodInfo> _cacheMethodInfo = new ConcurrentDictionary<Type, MethodInfo>();

        /// <summary>
        /// The continuation ignores the completed task it receives and reports only the exception
        /// captured when the call returned, not any fault the task ends with later.
        /// </summary>
        public static void HttpServerHandlerTypeCallContinueWith(object thisObject, object objContext,
                object exception, object returnValue)
        {
            // returnValue must not be null, since GetType on null throws before anything is
            // attached.
            Type returnValueType = returnValue.GetType();
            MethodInfo miContinueWith = GetContinueWithMethodInfo(returnValueType);
            if (miContinueWith == null) return;

            Action<object> continuationAction = (obj) =>
            {
                Exception exAction = exception as Exception;

                aries.runtime.tracer.impl.ProfileServiceProxy.ServiceImpl.endService(null, objContext,
                    exAction,
                    aries.runtime.tracer.service.HttpServiceTrace.Instance.endTrace);

                // Only for 'HttpRequestAsync instance state' 
                if (HttpContext.Current != null && HttpContext.Current.Items != null)
                {
                    HttpContext.Current.Items["j_aspnetcore_context"] = null;
                }

                return;
            };

            // ExecuteSynchronously asks for the continuation to run on the thread that completes
            // the task.
            miContinueWith.Invoke(returnValue,
                new object[] { continuationAction, TaskContinuationOptions.ExecuteSynchronously });
        }

        /// <summary>
        /// Unlike the HTTP handler, this continuation inspects the task's own state to report the
        /// real outcome.
        /// </summary>
        public static void SqlClientTypeCallContinueWith(object thisObject, object objContext,
                object exception, object returnValue)
        {
            // Captured by the lambda and overwritten inside it when the task faults.
            Exception exAction = exception as Exception;
            Type returnValueType = returnValue.GetType();
            MethodInfo miContinueWith = GetContinueWithMethodInfo(returnValueType);
            if (miContinueWith == null) return;

            Action<object> continuationAction = (readerArg) =>
            {
                IDataReader dataReaderAction = null;
                // Any exception from the reflection calls or from queryEnd is swallowed inside the
                // continuation.
                try
                {
                    // Result is only read when the task did not fault and was not canceled, since
                    // reading it on a faulted or canceled task throws.
                    if ((bool)returnValueType.GetProperty("IsFaulted").GetValue(returnValue, null))
                    {
                        // A faulted task's Exception replaces the exception captured at the call.
                        // A canceled task reports neither a reader nor a new exception.
                        exAction = returnValueType.GetProperty("Exception").GetValue(returnValue, null) as Exception;
                    }
                    else if (!(bool)returnValueType.GetProperty("IsCanceled").GetValue(returnValue, null))
                    {
                        // Result is read from the antecedent passed to the continuation. A result
                        // that is not an IDataReader becomes null through the as cast.
                        dataReaderAction = readerArg.GetType().GetProperty("Result").GetValue(readerArg, null) as IDataReader;
                    }

                    aries.runtime.tracer.impl.ProfileSQLImpl.queryEnd(objContext, thisObject, exAction,
                            aries.runtime.tracer.impl.QueryType.ExecuteReader | aries.runtime.tracer.impl.QueryType.Async,
                            dataReaderAction);
                }
                catch
                {
                }

                return;
            };

            miContinueWith.Invoke(returnValue,
                new object[] { continuationAction, TaskContinuationOptions.ExecuteSynchronously });
        }

        /// <summary>
        /// Matches a public instance method named ContinueWith with exactly two parameters, where
        /// the second parameter's type name is TaskContinuationOptions. The first match that
        /// GetMethods yields is cached and the loop stops.
        /// </summary>
        public static MethodInfo GetContinueWithMethodInfo(Type type)
        {
            if (_cacheMethodInfo.ContainsKey(type)) return _cacheMethodInfo[type];

            foreach (MethodInfo mi in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (mi.Name != "ContinueWith") continue;

                ParameterInfo[] param = mi.GetParameters();
                if (param.Length != 2) continue;
                if (param[1].ParameterType.Name != "TaskContinuationOptions") continue;

                _cacheMethodInfo[type] = mi;

                break;
            }

            MethodInfo found;
            // Yields null when no entry was stored, which the handlers take as the signal to
            // attach nothing.
            _cacheMethodInfo.TryGetValue(type, out found);
            return found;
        }
    }
}
