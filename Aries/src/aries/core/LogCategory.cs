/*
 * Log categories valued 0 to 3 in order: ALL, INFO, DEBUG, ERROR.
 */
namespace aries.core
{
    public enum LogCategory
    {
        ALL, INFO, DEBUG, ERROR
    }
}
