/*
 * Attaches completion handling to asynchronous SQL reader tasks whose concrete generic type is
 * known only at run time. Reflection finds and caches a two-argument ContinueWith for each task
 * type. The continuation then reports the reader, or the fault, to ProfileSQLImpl.queryEnd.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using aries.runtime.tracer.impl;
using System.Threading.Tasks;
using System.Data.Common;

namespace aries
{
    class TaskTypeCache
    {
        /// <summary>
        /// Keyed by the concrete task type, so the reflective method search runs once per type.
        /// </summary>
        static ConcurrentDictionary<Type, MethodInfo> _cacheMethodInfo = new ConcurrentDictionary<Type, MethodInfo>();

        public static void SqlClientTypeCallContinueWith(
            object thisObject,
            object objContext,
            object exception,
            object returnValue)
        {
            var e = exception as Exception;
            var returnValueType = returnValue.GetType();
            var continueWithMethod = GetContinueWithMethodInfo(returnValueType);
            if (continueWithMethod == null)
                return;

            // Receives the completed task; the reader is read from Result only when the task
            // neither faulted nor was canceled, and otherwise stays null.
            Action<object> continueWithAction = readerArg =>
            {
                System.Data.IDataReader reader = null;
                try
                {
                    if ((bool)returnValueType.GetProperty("IsFaulted").GetValue(returnValue, null)) e = returnValueType.GetProperty("Exception").GetValue(returnValue, null) as Exception;
                    else if (!(bool)returnValueType.GetProperty("IsCanceled").GetValue(returnValue, null)) reader = readerArg.GetType().GetProperty("Result").GetValue(readerArg, null) as System.Data.IDataReader;
                    // Errors raised while reporting are swallowed inside the continuation so they
                    // do not surface on the completing thread.
                    ProfileSQLImpl.queryEnd(objContext, thisObject, e, QueryType.ExecuteReader | QueryType.Async, reader);
                }
                catch
                {
                }
            };
            // The options argument makes the handler run synchronously when the task completes.
            continueWithMethod.Invoke(returnValue, new object[] { continueWithAction, TaskContinuationOptions.ExecuteSynchronously });
        }
        public static MethodInfo GetContinueWithMethodInfo(Type type)
        {
            if (_cacheMethodInfo.ContainsKey(type))
                return _cacheMethodInfo[type];

            var methods = type.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            foreach (var m in methods)
            {
                if (m.Name != "ContinueWith")
                    continue;
                var parameters = m.GetParameters();
                // The second parameter is matched by type name only; the first matching method
                // found is cached.
                if (parameters.Length != 2 || parameters[1].ParameterType.Name != "TaskContinuationOptions")
                    continue;
                _cacheMethodInfo[type] = m;
                break;
            }

            return _cacheMethodInfo[type];
        }

    }
}
