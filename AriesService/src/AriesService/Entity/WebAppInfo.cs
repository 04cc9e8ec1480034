namespace AriesService.Entity
{
    /// <summary>
    /// One child application of an IIS site, e.g. Name "a/b", AppPath /LM/W3SVC/1/ROOT/a/b.
    /// </summary>
    public class WebAppInfo
    {
        public string Name { get; set; } = "";

        public string AppPoolId { get; set; } = "";

        public string AppPath { get; set; } = "";

        public override bool Equals(object obj)
        {
            var other = obj as WebAppInfo;
            return other != null && Name == other.Name && AppPoolId == other.AppPoolId && AppPath == other.AppPath;
        }

        public override int GetHashCode()
        {
            // Equal objects share AppPath, so hashing it alone agrees with Equals; a null AppPath
            // hashes like an empty one.
            return (AppPath ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", AppPath, AppPoolId);
        }
    }
}
