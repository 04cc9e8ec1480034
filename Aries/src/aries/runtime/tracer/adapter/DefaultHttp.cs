/*
 * Pass-through IAdapterHttpService. Both reject checks return false, so no request is refused, and
 * the start, end and performance hooks do nothing.
 */
using System;
using System.Security;
using System.Security.Permissions;

using aries.Base;
using aries.net;
using aries.util;

namespace aries.runtime.tracer.adapter
{
    public class DefaultHttp : IAdapterHttpService
    {
        public bool reject(Object request, Object response, Object activeObject)
        {
            return false;
        }

        public bool rejectMessage(Object request, Object response, Object activeObject)
        {
            return false;
        }

        public void start(Object request, Object response, Object activeObject)
        {
        }

        public void end(Object request, Object response, Object activeObject, Exception t)
        {
        }

        public void interceptServicePerformance(Object xvpoint)
        {
        }
    }
}
