/*
 * Converts between .NET DateTime ticks and Java-style millisecond timestamps by shifting by a
 * fixed tick offset and scaling by 10,000 ticks per millisecond.
 */
using System;

namespace aries.extension
{
    public static class TimeUtil
    {
        public const long Java2NetTime = 621355968000000000L;

        public static long currentJavaUtcTimeMillis()
        {
            // Integer division truncates toward zero, so 15,000 ticks past the offset yields 1 ms.
            return (DateTime.UtcNow.Ticks - Java2NetTime) / 10000;
        }

        internal static DateTime UtcMillisToDateTime(long milliseconds)
        {
            return MillisToDateTime(milliseconds, DateTimeKind.Utc);
        }

        public static long ToJavaTimeMillis(this DateTime time)
        {
            return (time.Ticks - Java2NetTime) / 10000;
        }

        internal static DateTime MillisToDateTime(long milliseconds, DateTimeKind dateTimeKind)
        {
            return new DateTime(milliseconds * 10000 + Java2NetTime, dateTimeKind);
        }
    }
}
