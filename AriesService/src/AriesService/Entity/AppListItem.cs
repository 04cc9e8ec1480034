namespace AriesService.Entity
{
    /// <summary>
    /// One appList_webApp value: an application path and the range of instance ids it takes.
    /// </summary>
    public class AppListItem
    {
        public string Path { get; set; } = "";

        public int StartId { get; set; }

        public int EndId { get; set; }

        /// <summary>
        /// The value written after "appList_webApp = ", e.g. "/LM/W3SVC/1/ROOT/app,10,11".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0},{1},{2}", Path, StartId, EndId);
        }
    }
}
