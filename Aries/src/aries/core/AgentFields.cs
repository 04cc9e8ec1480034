/*
 * String keys for the fields of an agent record, and each value equals its member name.
 */
namespace aries.core
{
    public class AgentFields    //do not modify!
    {
        /// <summary>
        /// This holds the text "domain_id", but SessionFields.domain_id holds "sid", so the two do
        /// not match.
        /// </summary>
        public const string domain_id = "domain_id";
        public const string agent = "agent";
        public const string shortName = "shortName";
        public const string longName = "longName";
        public const string statWired = "statWired";
        public const string statLive = "statLive";
        public const string statExpired = "statExpired";
        public const string lastLiveTime = "lastLiveTime";
        public const string lastDeadTime = "lastDeadTime";
        public const string sessionCount = "sessionCount";
        public const string invalidCount = "invalidCount";
    }
}
