namespace aries.core
{
        /**
         * Field count: 5<br/>
         * Java's field line: id,name,cpu,stat,stack
         */
    public class ThreadDetailFields    //do not modify!
    {
        /// <summary>
        /// Keeps the five field names in order; ThreadListFields is the same list without stack.
        /// </summary>
        public static readonly string[] names = { id, name, cpu, stat, stack };
        public const string id = "id";
        public const string name = "name";
        public const string cpu = "cpu";
        public const string stat = "stat";
        public const string stack = "stack";
    }
}
