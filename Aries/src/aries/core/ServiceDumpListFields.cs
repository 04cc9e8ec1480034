namespace aries.core
{
        /**
         * Field count: 3<br/>
         * Java's field line: fileName, size, lastModified
         */
    public class ServiceDumpListFields    //do not modify!
    {
        /// <summary>
        /// Keeps the three field names in order; it must match the constants below.
        /// </summary>
        public static readonly string[] names = { fileName, size, lastModified };
        public const string fileName = "fileName";
        public const string size = "size";
        public const string lastModified = "lastModified";
    }
}
