/*
 * String keys for a per-method performance entry, each spelled like its member name. loadedTime is
 * a separate key from time, so one does not match the other.
 */
namespace aries.core
{
    public class MethodPerformanceFields
    {
        public const string idx = "idx";
        public const string hash = "hash";
        public const string name = "name";
        public const string count = "count";
        public const string time = "time";
        public const string loadedTime = "loadedTime";
        public const string cpu = "cpu";
        public const string error = "error";
    }
}
