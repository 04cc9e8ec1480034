using System;


namespace aries.extension
{
    using System.Diagnostics;

    /// <summary>
    /// dump.wcf 로그 파일을 40M 되는 거 봄, Trace는 중복 읽기 메시지 그대로 남기도록 하고 각 프로파일 스레드에서 호출
    /// </summary>
    class DedupTrace
    {
        static string _oldMessage = "";
        static DateTime _lastWritten = DateTime.MinValue;

        /// <summary>
        /// A message equal to the previous one is skipped within 60 seconds of its last write. A
        /// different message is always written.
        /// </summary>
        public static void WriteLine(string txt)
        {
            DateTime now = DateTime.Now;

            if (txt == _oldMessage)
            {
                if ((now - _lastWritten).TotalSeconds < 60)
                    return;
            }

            Trace.WriteLine(txt);
            _oldMessage = txt;
            _lastWritten = now;
        }
    }
}
