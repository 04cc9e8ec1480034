/*
 * Default IAdapterMethod that captures nothing: every hook returns null, whatever the method,
 * arguments, return value or exception.
 */
using System;
using System.Security;
using System.Security.Permissions;

using aries.Base;
using aries.net;
using aries.util;

namespace aries.runtime.tracer.adapter
{
    public class DefaultMethod : IAdapterMethod
    {
        public String captureParam(String classMethod, Parameter args)
        {
            return null;
        }

        public String captureReturn(String classMethod, Object rtn)
        {
            return null;
        }

        public String catchError(Exception t)
        {
            return null;
        }
    }
}
