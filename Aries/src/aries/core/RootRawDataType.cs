/*
 * Implicit members count on from each explicit value, so TRANSACTION is 6, DB_CONNECTION_COUNT 13,
 * ACCUMULATED_GC_COUNT 18 and ARIES_FRONT_MEASURE 23.
 */
namespace aries.core
{
    public enum RootRawDataType
    {
        ACTIVE_SERVICE_LIST = 5,
        TRANSACTION,
        PROFILE_LIST,
        SEPARATED_CPU_TIME_BETA,
        DEPLOY_EVENT,
        DEPLOY_RESOURCE,
        STACK_TRACE,
        SEPARATED_CPU_TIME,
        DB_CONNECTION_COUNT,
        ACCUMULATED_GC_TIME = 17,
        ACCUMULATED_GC_COUNT,
        DISK_OR_PARTITION = 22,
        ARIES_FRONT_MEASURE,
    }
}
