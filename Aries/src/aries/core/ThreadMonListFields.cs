/*
 * Three string keys for a thread monitor list, each equal to its member name.
 */
namespace aries.core
{
    public class ThreadMonListFields    //do not modify!
    {
        public const string started = "started";
        public const string deadlock = "deadlock";
        public const string current = "current";
    }
}
