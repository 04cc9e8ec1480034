namespace aries
{
    public enum DataProviderType
    {
        Unknown = 0,
        /// <summary>
        /// Shares 0 with Unknown, so converting 0 back to a name cannot tell the two apart.
        /// </summary>
        DontCare = 0,
        MicrosoftSql = 1,
        Odbc = 2,
        Oledb = 3,
        SystemDataOracle = 4,
        SqlCe = 5,
        Oracle = 6,
        CorelabOracle = 7,
        Npgsql = 8,
        MySql = 9,
        DB2 = 10,
        AseClient = 11,
        Cache = 12,
        /// <summary>
        /// An Oracle command of a driver other than System.Data.OracleClient.
        /// </summary>
        OtherUnknownOracleDriver = 13,
    }
}
