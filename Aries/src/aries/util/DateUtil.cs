/*
 * Formats times as date/time text. The quoted '/' is a literal, so the culture's date separator
 * never replaces it.
 */
using System;
using aries.@extension;

namespace aries.util
{
    public class DateUtil
    {
        public static string CurrentTimeText
        {
            get
            {
                return System.DateTime.Now.ToString("yyyy-MM-dd'/'HH:mm:ss");
            }
        }

        public static string GetCurrentUtcTimeText(long utcMillis)
        {
            return TimeUtil.UtcMillisToDateTime(utcMillis).ToString("yyyy-MM-dd'/'HH:mm:ss");
        }
    }
}
