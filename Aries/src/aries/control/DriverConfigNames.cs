namespace aries.control
{
    // Each CNAME is the configuration key of one list setting, taken from AgentConfigDef so the
    // default maps and the parsers use the same text.

    public static class ODPNetConfig
    {
        /// <summary>
        /// This compiles only while AgentConfigDef.ODPNET is itself a compile-time constant. Every
        /// CNAME below depends on the same rule.
        /// </summary>
        public const string CNAME = AgentConfigDef.ODPNET;
    }

    public static class ODPNetManagedConfig
    {
        public const string CNAME = AgentConfigDef.ODPNETManaged;
    }

    public static class MicrosoftDataSqlClientConfig
    {
        public const string CNAME = AgentConfigDef.MicrosoftDataSqlClient;
    }

    public static class SqlXmlConfig
    {
        public const string CNAME = AgentConfigDef.SqlXml;
    }

    public static class DB2Config
    {
        public const string CNAME = AgentConfigDef.DB2;
    }

    public static class SqlServerCeConfig
    {
        public const string CNAME = AgentConfigDef.SqlServerCe;
    }

    /// <summary>
    /// skipMethod and excludeWellknownModule are not drivers, but they follow the same
    /// one-key-per-list-setting pattern.
    /// </summary>
    public static class SkipMethodConfig
    {
        public const string CNAME = AgentConfigDef.skipMethod;
    }

    public static class ExcludeWellknownModuleConfig
    {
        public const string CNAME = AgentConfigDef.excludeWellknownModule;
    }

    public static class SAPNCOConfig
    {
        public const string CNAME = AgentConfigDef.SAPNCO;
    }

    public static class SybaseAseClientConfig
    {
        public const string CNAME = AgentConfigDef.SybaseAseClient;
    }

    public static class InterSystemsCacheConfig
    {
        public const string CNAME = AgentConfigDef.InterSystemsCache;
    }
}
