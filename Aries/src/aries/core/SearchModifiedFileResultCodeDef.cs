namespace aries.core
{
    public class SearchModifiedFileResultCodeDef {
    	/// <summary>
        /// All searched.
        /// </summary>
        public const byte SEARCHED_ALL = 1;
        /// <summary>
        /// The searched time limited.
        /// </summary>
        public const byte SEARCHED_TIME_LIMITED = 2;
        /// <summary>
        /// The searched count limited.
        /// </summary>
        public const byte SEARCHED_COUNT_LIMITED = 3;
        /// <summary>
        /// Returned when the directory is not allowed to be searched, so no results are listed.
        /// </summary>
        public const byte NOT_SEARCHED_RESTRICTED_DIRECTORY = 4;
    }
}
