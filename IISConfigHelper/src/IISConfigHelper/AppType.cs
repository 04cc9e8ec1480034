/*
 * Lists application kinds; NONE comes first, so it is the zero default.
 */
namespace IISConfigHelper
{
    public enum AppType { NONE, EXE, IIS, COMPLUS, NTSERVICE }
}
