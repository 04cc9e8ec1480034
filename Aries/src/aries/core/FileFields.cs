namespace aries.core
{
        /**
         * Field count: 6<br/>
         * Java's field line: key, time, name, mode, size, clazz
         */
    public class FileFields    //do not modify!
    {
        /// <summary>
        /// Keeps the six fields in wire order; adding a constant without adding it here leaves it
        /// out of the list.
        /// </summary>
        public static readonly string[] names = { key, time, name, mode, size, clazz };
        public const string key = "key";
        public const string time = "time";
        public const string name = "name";
        public const string mode = "mode";
        public const string size = "size";
        public const string clazz = "clazz";
    }
}
