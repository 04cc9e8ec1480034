namespace aries.core
{
        /**
         * Field count: 4<br/>
         * Java's field line: path, name, lastModified, length
         */
    public class AgentLogInfoFields    //do not modify!
    {
        /// <summary>
        /// Keeps the same four names as FileInfoFields, in the same order.
        /// </summary>
        public static readonly string[] names = { path, name, lastModified, length };
        public const string path = "path";
        public const string name = "name";
        public const string lastModified = "lastModified";
        public const string length = "length";
    }
}
