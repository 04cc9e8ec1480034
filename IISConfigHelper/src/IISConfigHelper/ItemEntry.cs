namespace IISConfigHelper
{
    /// <summary>
    /// One web application of IIS as a row of the grid. Path is the text shown, AppRootPath the
    /// metabase path that appList_webApp names, e.g. /LM/W3SVC/1/ROOT/shop.
    /// </summary>
    public class ItemEntry
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public string AppRootPath { get; set; }

        /// <summary>
        /// False for entries that are no application of their own; the grid leaves them out.
        /// </summary>
        public bool IsApplication { get; set; }
    }
}
