/*
 * String keys for one loaded-class entry. idx and name have the same text as in
 * MethodPerformanceFields.
 */
namespace aries.core
{
    public class LoadedClassesFields
    {
        public const string idx = "idx";
        public const string name = "name";
        public const string superClass = "superClass";
        public const string interfaces = "interfaces";
        public const string classloader = "classloader";
    }
}
