/*
 * Default IAdapterService with no effect. It refuses no call, and its result hooks return false, 0
 * and null for any state object. Its start, end and performance hooks do nothing.
 */
using System;
using System.Security;
using System.Security.Permissions;

using aries.Base;
using aries.net;
using aries.util;

namespace aries.runtime.tracer.adapter
{
    public class DefaultService : IAdapterService
    {
        public bool reject(String classMethod, Parameter arg)
        {
            return false;
        }

        public bool rboolean(Object stat)
        {
            return false;
        }

        public int rint(Object stat)
        {
            return 0;
        }

        public Object rObject(Object stat)
        {
            return null;
        }

        public void start(String classMethod, Parameter args, Object activeObject)
        {
        }

        public void end(Object rtn, Object activeObject, Exception tw)
        {
        }

        public void interceptServicePerformance(Object xvpoint)
        {
        }
    }
}
