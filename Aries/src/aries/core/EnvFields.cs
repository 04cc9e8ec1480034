namespace aries.core
{
        /**
         * Field count: 3<br/>
         * Java's field line: key, type, value
         */
    public class EnvFields    //do not modify!
    {
        /// <summary>
        /// Keeps the field order key, type, value, so it must be kept in step with the constants
        /// below when editing.
        /// </summary>
        public static readonly string[] names = { key, type, value };
        public const string key = "key";
        public const string type = "type";
        public const string value = "value";
    }
}
