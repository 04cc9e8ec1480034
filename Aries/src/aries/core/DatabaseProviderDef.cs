/*
 * Byte database codes. ORACLE through ORACLEManaged count on from 21 as 22–28, and SystemData
 * follows ODBC as 101.
 */
namespace aries.core
{
    public enum DatabaseProviderDef : byte
    {
        MONGODB = 17,
        UNKNOWN_SQL_DATABASE = 21,
        // Ubuntu next
        ORACLE,
        DB2,
        MYSQL,
        POSTGRESQL,
        CUBRID,
        // Window next
        MSSQL,
        ORACLEManaged,
        // Custom
        ODBC = 100,
        SystemData,
        INTERSYSTEMS_CACHE = 36,
    }
}
