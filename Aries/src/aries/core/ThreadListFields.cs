namespace aries.core
{
        /**
         * Field count: 4<br/>
         * Java's field line: id,name,cpu,stat
         */
    public class ThreadListFields    //do not modify!
    {
        /// <summary>
        /// Keeps the four field names in order; they are the first four of ThreadDetailFields.
        /// </summary>
        public static readonly string[] names = { id, name, cpu, stat };
        public const string id = "id";
        public const string name = "name";
        public const string cpu = "cpu";
        public const string stat = "stat";
    }
}
