/*
 * Keeps one AsyncNonHttpContext inside the accessor stored at
 * InterceptionIndirect.s_asyncNonHttpContextAccessor.Value, so static code can read it through
 * Item. SetContext installs an accessor only when the slot is empty. RemoveContext clears the slot
 * so that a later SetContext can install a new context.
 */
using aries.runtime.tracer.impl;

namespace aries
{
    public class AsyncNonHttpContextAccessor
    {
        private ProfileServiceImpl.AsyncNonHttpContext _context;

        public AsyncNonHttpContextAccessor(ProfileServiceImpl.AsyncNonHttpContext ctx)
        {
            this._context = ctx;
        }

        public static ProfileServiceImpl.AsyncNonHttpContext Item
        {
            // Returns null when no accessor has been installed in the slot.
            get
            {
                // if the orgiin is null, return null
                if (null == InterceptionIndirect.s_asyncNonHttpContextAccessor.Value)
                    return null;

                // return local _context
                return InterceptionIndirect.s_asyncNonHttpContextAccessor.Value._context;
            }
        }

        public static void SetContext(ProfileServiceImpl.AsyncNonHttpContext ctx)
        {
            // if the orgiin is null,
            // set value from input context paramete
            AsyncNonHttpContextAccessor accessor = InterceptionIndirect.s_asyncNonHttpContextAccessor.Value;

            // The accessor already in the slot wins: calling SetContext again without
            // RemoveContext keeps the first context and drops ctx.
            if (null == accessor)
            {
                InterceptionIndirect.s_asyncNonHttpContextAccessor.Value = new AsyncNonHttpContextAccessor(ctx);
            }
        }

        public static void RemoveContext()
        {
            InterceptionIndirect.s_asyncNonHttpContextAccessor.Value = null;
        }
        
    }
}
