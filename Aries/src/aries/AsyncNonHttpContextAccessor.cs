/*
 * Keeps one AsyncNonHttpContext in the static InterceptionIndirect.s_asyncNonHttpContextAccessor
 * slot by wrapping it in an accessor instance. SetContext fills an empty slot, Item reads it back
 * (null when the slot is empty) and RemoveContext empties it.
 */
namespace aries
{
    public class AsyncNonHttpContextAccessor
    {
        private runtime.tracer.impl.ProfileServiceImpl.AsyncNonHttpContext _context;

        public AsyncNonHttpContextAccessor(runtime.tracer.impl.ProfileServiceImpl.AsyncNonHttpContext ctx)
        {
            _context = ctx;
        }

        public static runtime.tracer.impl.ProfileServiceImpl.AsyncNonHttpContext Item
        {
            get => InterceptionIndirect.s_asyncNonHttpContextAccessor.Value?._context;
        }

        public static void SetContext(runtime.tracer.impl.ProfileServiceImpl.AsyncNonHttpContext ctx)
        {
            // ??= keeps the first context, so a second SetContext before RemoveContext is ignored.
            InterceptionIndirect.s_asyncNonHttpContextAccessor.Value ??= new AsyncNonHttpContextAccessor(ctx);
        }

        public static void RemoveContext()
        {
            InterceptionIndirect.s_asyncNonHttpContextAccessor.Value = null;
        }
    }
}
