/*
 * String keys for the fields that describe a class, each spelled like its member name. clazz
 * matches ParameterFields.clazz, and superClass and interfaces match LoadedClassesFields.
 */
namespace aries.core
{
    /// <summary>
    /// Fields for class.
    /// </summary>
    public class ClassFields    //do not modify!
    {
        public const string clazz = "clazz";
        public const string superClass = "superClass";
        public const string interfaces = "interfaces";
        public const string methods = "methods";
        public const string loader = "loader";
        public const string ignore = "ignore";
        public const string isHook = "isHook";
    }
}
