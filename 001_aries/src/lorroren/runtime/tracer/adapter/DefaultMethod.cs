using System;
using System.Security;
using System.Security.Permissions;

using lorroren.Base;
using lorroren.net;
using lorroren.util;

namespace lorroren.runtime.tracer.adapter
{
    /// <summary>
    /// The default method adapter captures no parameters, return values or errors.
    /// </summary>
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
