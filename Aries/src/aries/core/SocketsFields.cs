namespace aries.core
{
        /**
         * Field count: 9<br/>
         * Java's field line: key, time, host, port, localport, mode, bytes, stack, newstack
         */
    public class SocketsFields    //do not modify!
    {
        /// <summary>
        /// Keeps the nine field names in order; it must match the constants below.
        /// </summary>
        public static readonly string[] names = { key, time, host, port, localport, mode, bytes, stack, newstack };
        public const string key = "key";
        public const string time = "time";
        public const string host = "host";
        public const string port = "port";
        public const string localport = "localport";
        public const string mode = "mode";
        public const string bytes = "bytes";
        public const string stack = "stack";
        public const string newstack = "newstack";
    }
}
