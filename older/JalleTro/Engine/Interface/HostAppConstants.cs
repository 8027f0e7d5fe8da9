namespace JalleTro.Engine.Interface
{
    /// <summary>
    /// Host application 
    /// </summary>
    public static class HostAppConstants
    {
        /// <summary>
        /// Empty value for reference attributes
        /// </summary>
        public const string REFERENCE_EMPTY_VALUE = "EMPTY";

        /// <summary>
        /// Repeating instance REMOVE answer
        /// </summary>
        public const string REPEATING_INSTANCE_REMOVE_ANSWER = "REMOVE";

        /// <summary>
        /// Repeating instance ADD answer
        /// </summary>
        public const string REPEATING_INSTANCE_ADD_ANSWER = "ADD";
        /// <summary>
        /// Spelled "unrecognised"; matching elsewhere must use this exact spelling.
        /// </summary>
        public const string REFERENCE_UNRECOGNIZED_VALUE = "unrecognised";
        /// <summary>
        /// Negative so that it cannot be mistaken for a real zero-based repeating index.
        /// </summary>
        public const int EMPTY_REPEATING_INDEX = -1;
    }
}
