/*
 * Keeps an AsyncNonHttpContextAccessor in the logical call context under one random key per
 * AppDomain. Because logical call context data flows into threads and asynchronous continuations
 * started afterwards, a value set through SetValue is seen through CurrentContext in that flow.
 */
using System;

using System.Security.Permissions;
using System.Runtime.Remoting.Messaging;

using aries.Base;

using aries.net;

namespace aries.@extension
{
    public class AsyncLocalProxy 
    {
        private static readonly string _idContext = Guid.NewGuid().ToString("N");

        private AsyncNonHttpContextAccessor _currentContext
        {
            [System.Security.SecuritySafeCritical]
            get
            {
                // The as-cast yields null when nothing was stored under the key.
                return CallContext.LogicalGetData(_idContext) as AsyncNonHttpContextAccessor;
            }
            [System.Security.SecuritySafeCritical]
            set
            {
                CallContext.LogicalSetData(_idContext, value);
            }
        }

        [System.Security.SecuritySafeCritical]
        public void SetValue(AsyncNonHttpContextAccessor context)
        {
            _currentContext = context;
        }

        public AsyncNonHttpContextAccessor CurrentContext
        {
            [System.Security.SecuritySafeCritical]
            get
            {
                return _currentContext;
            }
        }
    }
}
