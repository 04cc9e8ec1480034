using aries.core;

namespace aries.runtime.recorder
{
    /// <summary>
    /// Realtime metric keys written by the recorders; each name carries its number, which is the
    /// key itself and the same as the MxDef constant it is set from.
    /// </summary>
    public class KEY
    {
        public const short M_406 = MxDef.heap_used;          // 406
        public const short M_408 = MxDef.finalize_pending;   // 408
        public const short M_409 = MxDef.nonheap_used;       // 409
        public const short M_416 = MxDef.threadpool_used;    // 416
        public const short M_422 = MxDef.sys_mem;            // 422
        public const short M_423 = MxDef.sys_mem_rate;       // 423
        public const short M_424 = MxDef.proc_mem;           // 424
        public const short M_425 = MxDef.heap_detail_sun;    // 425
        public const short M_426 = MxDef.heap_committed;     // 426
    }
}
