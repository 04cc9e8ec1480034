/*
 * No-op IAdapterGuid: both hooks return null for every object, method name, argument set and
 * return value.
 */
using System;
using System.Security;
using System.Security.Permissions;

using aries.Base;
using aries.net;
using aries.util;

namespace aries.runtime.tracer.adapter
{
    public class DefaultGuid : IAdapterGuid
    {
        public String setGuidByParam(ActiveObject o, String classMethod, Parameter args)
        {
            return null;
        }

        public String setGuidByReturn(ActiveObject o, String classMethod, Object rtn)
        {
            return null;
        }
    }
}
