namespace aries.core
{
    /// <summary>
    /// Database message definitions.
    /// </summary>
    public class DBMessageDef {
        /// <summary>
        /// Open the specified connection.
        /// </summary>
        public const byte OPEN = 1;
        /// <summary>
        /// close a connection.
        /// </summary>
    	public const byte CLOSE = 2;
        /// <summary>
        /// Commit database transaction.
        /// </summary>
    	public const byte COMMIT = 3;
        /// <summary>
        /// Rollback a database transaction.
        /// </summary>
    	public const byte ROLLBACK = 4;
        /// <summary>
        /// A database message definition that turns off the automatic commit.
        /// </summary>
    	public const byte AUTO_COMMIT_FALSE = 5;
        /// <summary>
        /// The program closed the database connection started in the other thread.
        /// </summary>
    	public const byte ANOTHER_THREAD_CONNECTION_CLOSE = 6;
        /// <summary>
        /// When rolling back an error, ignore the fact that there is a connection opened an uncommitted state.
        /// </summary>
    	public const byte IGNORE_ROLLBACK_UNCOMMITED_ERROR = 7;
        /// <summary>
        /// Warning due to an erroneous DB connection that has been closed by an illegal access.
        /// </summary>
    	public const byte WARNING_ILLEGAL_ACCESS_CONNECTION = 8;
    }
}
