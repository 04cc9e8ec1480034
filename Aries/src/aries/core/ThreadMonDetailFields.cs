/*
 * String keys for one thread's monitoring details, spelled like their member names. threadId,
 * threadName, stackTrace and state differ in text from ThreadDetailFields' id, name, stack and
 * stat, so keys from the two classes do not match. This class also has no names array.
 */
namespace aries.core
{
    /// <summary>
    /// Fields for thread monitor details.
    /// </summary>
    public class ThreadMonDetailFields    //do not modify!
    {
        public const string threadId = "threadId";
        public const string threadCpuTime = "threadCpuTime";
        public const string threadUserTime = "threadUserTime";
        public const string blockedCount = "blockedCount";
        public const string blockedTime = "blockedTime";
        public const string waitedCount = "waitedCount";
        public const string waitedTime = "waitedTime";
        public const string lockOwnerId = "lockOwnerId";
        public const string lockName = "lockName";
        public const string lockOwnerName = "lockOwnerName";
        public const string threadName = "threadName";
        public const string stackTrace = "stackTrace";
        public const string state = "state";
    }
}
