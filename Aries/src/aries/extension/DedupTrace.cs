/*
 * Writes trace lines while dropping a message identical to the last one written when it repeats
 * within 60 seconds.
 */
using System;
using System.Diagnostics;

namespace aries.@extension;

internal class DedupTrace
{
    private static string _oldMessage = "";
    private static DateTime _lastWritten = DateTime.MinValue;

    public static void WriteLine(string txt)
    {
        DateTime curr = DateTime.Now;
        if (txt == _oldMessage)
        {
            // Dropped repeats do not reset the timer, so a message repeated every second is still
            // written about once a minute.
            if ((curr - _lastWritten).TotalSeconds < 60)
            { //write every 1 min
                return;
            }
        }

        Trace.WriteLine(txt);

        _oldMessage = txt;
        _lastWritten = curr;
    }
}
