namespace IISConfigHelper
{
    /// <summary>
    /// One process the agent runs in, with its own conf file: an IIS application pool, a COM+
    /// application, an NT service or a running .NET process.
    /// </summary>
    public class AppPoolItemEntry
    {
        public string Name { get; set; }

        public AppType AppType { get; set; }

        /// <summary>
        /// How many instance ids the entry takes: the pool's worker processes, the COM+
        /// application's concurrent processes, or inst_id_pool of a service's conf.
        /// </summary>
        public int WebGardenCount { get; set; }

        /// <summary>
        /// The executable of a service or a process; empty for IIS and COM+.
        /// </summary>
        public string FilePath { get; set; }
    }
}
