/*
 * Shared literals: a single space and three request header names that begin with X-.
 */
namespace aries.core
{
    public class Constants    //do not modify!
    {
        public const string SPACE = " ";
        public const string X_DOMAIN_ID = "X-DomainId";
        public const string X_AGENT_ID = "X-AgentId";
        public const string X_CALLTYPE_ID = "X-CallTypeId";
    }
}
