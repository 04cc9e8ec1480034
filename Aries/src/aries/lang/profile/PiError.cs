/*
 * Error profile record whose type is PiData.ERROR (0x01) rather than a TYPE_* category code.
 */
namespace aries.lang.profile {
	public class PiError : PiData {
		public short errorType;
		public int messageTextKeyOrZero;

		public PiError(long stime, long scpu, short errorType, int messageTextKeyOrZero) {
			this.type = PiData.ERROR;
			this.STime = stime;
			this.SCpu = scpu;
			this.errorType = errorType;
			this.messageTextKeyOrZero = messageTextKeyOrZero;
		}
	}
}
