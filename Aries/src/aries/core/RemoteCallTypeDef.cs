/*
 * Byte call-type codes. Implicit members continue from the last explicit one, so ORACLE–MSSQL are
 * 22–27 and SOAP–INTERSYSTEMS_CACHE are 32–36, matching DatabaseProviderDef's shared codes.
 */
namespace aries.core
{
    public enum RemoteCallTypeDef : byte
    {
        // Standard : ~19
        PROMOTED = 250,
        NONE = 0,
        CUSTOM = 11,
        HTTP = 12,
        MONGODB = 17,
        HTTPS = 18,
        SAP = 19,
        UNKNOWN_SQL_DATABASE = 21,
        ORACLE,
        DB2,
        MYSQL,
        POSTGRESQL,
        CUBRID,
        MSSQL,
        WCF = 31,
        SOAP,
        NET_REMOTE,
        COMPLUS,
        SYBASE,
        INTERSYSTEMS_CACHE,
    }
}
