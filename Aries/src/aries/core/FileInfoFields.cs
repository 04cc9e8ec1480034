/*
 * Keys for a file entry. The four values match AgentLogInfoFields, but this class has no names
 * array.
 */
namespace aries.core
{
    public class FileInfoFields    //do not modify!
    {
        public const string path = "path";
        public const string name = "name";
        public const string lastModified = "lastModified";
        public const string length = "length";
    }
}
