namespace aries
{
    public class SocketState
    {
        public long	readBytes  ;
	    public long	writeBytes ;
        public runtime.TraceInfoSocket infoSocket;

        /// <summary>
        /// 신규 스택정보인지 여부(최초로 보낸 증분 스택인지 여부).
        /// </summary>
        public bool NewStack;

        /// <summary>
        /// 보낼 증분 스택 정보 반환. (최초 보낼시에는 전체 스택이 반환 된다. (증분의 base가 되기 위해))
        /// </summary>
        public string Stack;

        public SocketState()
        {
        }

        /// <summary>
        /// Resets the counters and socket info for reuse. NewStack and Stack keep their values.
        /// </summary>
        internal void ClearValue()
        {
            readBytes = 0;
            writeBytes = 0;
            infoSocket = null;
        }
    }
}
