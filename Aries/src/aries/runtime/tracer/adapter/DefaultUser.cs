/*
 * No-op IAdapterUser: both hooks return null for every input, so no user is derived from method
 * arguments or return values.
 */
using System;
using System.Security;
using System.Security.Permissions;

using aries.Base;
using aries.net;
using aries.util;

namespace aries.runtime.tracer.adapter
{
    public class DefaultUser : IAdapterUser
    {
        public String setUserByParam(String classMethod, Parameter args)
        {
            return null;
        }

        public String setUserByReturn(String classMethod, Object rtn)
        {
            return null;
        }
    }
}
